/*
 * Combo box of point groups, with items and containers supplied by a SelectPointGroup.
 */
using Autodesk.Civil.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class PointGroupComboBox : ComboBox<PointGroup>
{
  public PointGroupComboBox() : base(new SelectPointGroup()) {}

  static PointGroupComboBox() => UpdateMetadata(typeof(PointGroupComboBox));
}
