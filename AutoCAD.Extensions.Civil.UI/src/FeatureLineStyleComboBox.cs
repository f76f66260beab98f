/*
 * Combo box of feature line styles: it hands a new SelectFeatureLineStyle to the generic ComboBox
 * base, and the static constructor calls UpdateMetadata for this type.
 */
using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public class FeatureLineStyleComboBox : ComboBox<FeatureLineStyle>
{
  public FeatureLineStyleComboBox() : base(new SelectFeatureLineStyle()) {}

  static FeatureLineStyleComboBox() => UpdateMetadata(typeof(FeatureLineStyleComboBox));
}
