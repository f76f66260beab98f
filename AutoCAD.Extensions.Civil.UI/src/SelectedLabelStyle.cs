/*
 * Holds the display name of one label style, read from the database when an id is given.
 */
using Autodesk.Civil.DatabaseServices.Styles;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Civil.UI;

public class SelectedLabelStyle : ISelectedDbObject<LabelStyle>
{
  public void UpdateFromObjectId(ObjectId<LabelStyle> labelStyleId)
  {
    // A Null id skips the lookup and leaves the name as it was, which is empty on a new instance.
    if (!labelStyleId.IsNull)
    {
      TransactionHelper.Wrap(ta =>
      {
        using var labelStyle = labelStyleId.GetObject(ta);
        LabelStyleName = labelStyle.Name;
      });
    }
  }

  /// <summary>
  /// Starts empty so binding never sees null before the first valid id.
  /// </summary>
  public string LabelStyleName { get; private set; } = string.Empty;
}
