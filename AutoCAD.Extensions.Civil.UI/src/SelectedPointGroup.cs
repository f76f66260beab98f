/*
 * Holds the name of one point group, read inside a wrapped transaction when a non-Null id is
 * given.
 */
using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

using Autodesk.Civil.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class SelectedPointGroup : ISelectedDbObject<PointGroup>
{
  public void UpdateFromObjectId(ObjectId<PointGroup> pointGroupId)
  {
    // A Null id leaves PointGroupName unchanged, which is empty before the first lookup.
    if (!pointGroupId.IsNull)
    {
      TransactionHelper.Wrap(ta =>
      {
        using var pointGroup = pointGroupId.GetObject(ta);
        PointGroupName = pointGroup.Name;
      });
    }
  }

  public string PointGroupName { get; private set; } = string.Empty;
}
