/*
 * Combo box item bound to one feature line style id, built on the generic ComboBoxItem with a
 * SelectedFeatureLineStyle that supplies the name it shows.
 */
using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public class FeatureLineStyleComboBoxItem : ComboBoxItem<FeatureLineStyle>
{
  public FeatureLineStyleComboBoxItem(ObjectId<FeatureLineStyle> featureLineStyleId) : base(
    featureLineStyleId,
    new SelectedFeatureLineStyle()) {}

  /// <summary>
  /// Casts the base's selectedDBObject to SelectedFeatureLineStyle, the type this constructor
  /// passes in, and reads its name.
  /// </summary>
  public string FeatureLineStyleName => ((SelectedFeatureLineStyle)selectedDBObject).FeatureLineStyleName;

  static FeatureLineStyleComboBoxItem() => UpdateMetadata(typeof(FeatureLineStyleComboBoxItem));
}
