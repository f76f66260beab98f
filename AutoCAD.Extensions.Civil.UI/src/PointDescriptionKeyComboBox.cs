/*
 * Combo box of point description keys, filled by a SelectPointDescriptionKey passed to the generic
 * base.
 */
using Autodesk.Civil.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class PointDescriptionKeyComboBox : ComboBox<PointDescriptionKey>
{
  public PointDescriptionKeyComboBox() : base(new SelectPointDescriptionKey()) {}

  static PointDescriptionKeyComboBox() => UpdateMetadata(typeof(PointDescriptionKeyComboBox));
}
