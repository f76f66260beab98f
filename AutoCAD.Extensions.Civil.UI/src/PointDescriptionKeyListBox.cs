/*
 * List box of point description keys, backed by a new SelectPointDescriptionKey in the generic
 * ListBox base.
 */
using Autodesk.Civil.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class PointDescriptionKeyListBox : ListBox<PointDescriptionKey>
{
  public PointDescriptionKeyListBox() : base(new SelectPointDescriptionKey()) {}

  static PointDescriptionKeyListBox() => UpdateMetadata(typeof(PointDescriptionKeyListBox));
}
