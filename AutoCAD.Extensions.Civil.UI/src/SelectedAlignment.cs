using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Civil.UI;

/// <summary>
/// Holds the name of one alignment for binding.
/// </summary>
public class SelectedAlignment : ISelectedDbObject<Alignment>
{
  public void UpdateFromObjectId(ObjectId<Alignment> alignmentId)
  {
    if (!alignmentId.IsNull)
    {
      TransactionHelper.Wrap(ta =>
      {
        using var alignment = alignmentId.GetObject(ta);
        AlignmentName = alignment.Name;
      });
    }
  }

  /// <summary>
  /// Empty until a non-null id has been read.
  /// </summary>
  public string AlignmentName { get; private set; } = string.Empty;
}
