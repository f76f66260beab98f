/*
 * Holds the display name of one point description key, refreshed when a non-Null id is supplied.
 */
using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

using Autodesk.Civil.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class SelectedPointDescriptionKey : ISelectedDbObject<PointDescriptionKey>
{
  public void UpdateFromObjectId(ObjectId<PointDescriptionKey> pointDescriptionKeyId)
  {
    // The name is read only for a non-Null id. A Null id keeps the previous value.
    if (!pointDescriptionKeyId.IsNull)
    {
      TransactionHelper.Wrap(ta =>
      {
        using var pointDescriptionKey = pointDescriptionKeyId.GetObject(ta);
        // Shows DisplayName rather than a Name property.
        PointDescriptionKeyName = pointDescriptionKey.DisplayName;
      });
    }
  }

  public string PointDescriptionKeyName { get; private set; } = string.Empty;
}
