using Autodesk.Civil.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

/// <summary>
/// Drop-down entry that shows the name of one alignment.
/// </summary>
public class AlignmentComboBoxItem : ComboBoxItem<Alignment>
{
  public AlignmentComboBoxItem(ObjectId<Alignment> alignmentId) : base(alignmentId, new SelectedAlignment()) {}

  /// <summary>
  /// The cast relies on the constructor supplying a SelectedAlignment.
  /// </summary>
  public string AlignmentName => ((SelectedAlignment)selectedDBObject).AlignmentName;

  static AlignmentComboBoxItem() => UpdateMetadata(typeof(AlignmentComboBoxItem));
}
