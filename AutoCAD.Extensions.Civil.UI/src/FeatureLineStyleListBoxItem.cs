/*
 * List box item bound to one feature line style id, built on the generic ListBoxItem with a
 * SelectedFeatureLineStyle that supplies its display name.
 */
using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public class FeatureLineStyleListBoxItem : ListBoxItem<FeatureLineStyle>
{
  public FeatureLineStyleListBoxItem(ObjectId<FeatureLineStyle> featureLineStyleId) : base(
    featureLineStyleId,
    new SelectedFeatureLineStyle()) {}

  /// <summary>
  /// Relies on selectedDBObject being the SelectedFeatureLineStyle given to the base, otherwise the
  /// cast throws.
  /// </summary>
  public string FeatureLineStyleName => ((SelectedFeatureLineStyle)selectedDBObject).FeatureLineStyleName;

  static FeatureLineStyleListBoxItem() => UpdateMetadata(typeof(FeatureLineStyleListBoxItem));
}
