/*
 * Combo box item for one point description key id, with a SelectedPointDescriptionKey that
 * provides its display name.
 */
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class PointDescriptionKeyComboBoxItem : ComboBoxItem<PointDescriptionKey>
{
  public PointDescriptionKeyComboBoxItem(ObjectId<PointDescriptionKey> pointDescriptionKeyId)
    : base(pointDescriptionKeyId, new SelectedPointDescriptionKey()) {}

  /// <summary>
  /// Shows the key's DisplayName as stored by SelectedPointDescriptionKey; the cast relies on the
  /// object given to the base.
  /// </summary>
  public string PointDescriptionKeyName => ((SelectedPointDescriptionKey)selectedDBObject).PointDescriptionKeyName;

  static PointDescriptionKeyComboBoxItem() => UpdateMetadata(typeof(PointDescriptionKeyComboBoxItem));
}
