/*
 * List box item for one label style id, using a SelectedLabelStyle to expose the style's name for
 * display.
 */
using Autodesk.Civil.DatabaseServices.Styles;
using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class LabelStyleListBoxItem : ListBoxItem<LabelStyle>
{
  public LabelStyleListBoxItem(ObjectId<LabelStyle> labelStyleId) : base(labelStyleId, new SelectedLabelStyle()) {}

  /// <summary>
  /// Read through the base's selectedDBObject; the cast depends on the SelectedLabelStyle given in
  /// the constructor.
  /// </summary>
  public string LabelStyleName => ((SelectedLabelStyle)selectedDBObject).LabelStyleName;

  static LabelStyleListBoxItem() => UpdateMetadata(typeof(LabelStyleListBoxItem));
}
