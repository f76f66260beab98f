/*
 * Combo box item for one label style id, paired with a SelectedLabelStyle that holds the style's
 * name.
 */
using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public class LabelStyleComboBoxItem : ComboBoxItem<LabelStyle>
{
  public LabelStyleComboBoxItem(ObjectId<LabelStyle> labelStyleId) : base(labelStyleId, new SelectedLabelStyle()) {}

  /// <summary>
  /// The cast expects the SelectedLabelStyle passed to the base constructor.
  /// </summary>
  public string LabelStyleName => ((SelectedLabelStyle)selectedDBObject).LabelStyleName;

  static LabelStyleComboBoxItem() => UpdateMetadata(typeof(LabelStyleComboBoxItem));
}
