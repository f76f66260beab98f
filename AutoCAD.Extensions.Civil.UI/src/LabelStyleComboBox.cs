/*
 * Abstract combo box for label styles: each subclass chooses the LabelStyleCollection, which is
 * wrapped in a SelectLabelStyle.
 */
using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public abstract class LabelStyleComboBox : ComboBox<LabelStyle>
{
  protected LabelStyleComboBox(LabelStyleCollection labelStyles) : base(new SelectLabelStyle(labelStyles)) {}

  static LabelStyleComboBox() => UpdateMetadata(typeof(LabelStyleComboBox));
}
