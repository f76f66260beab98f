using Autodesk.Civil.DatabaseServices.Styles;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Civil.UI;

public class SelectedFeatureLineStyle : ISelectedDbObject<FeatureLineStyle>
{
  /// <summary>
  /// A null id leaves the previous name unchanged, which is empty if no id was set before.
  /// </summary>
  public void UpdateFromObjectId(ObjectId<FeatureLineStyle> featureLineStyleId)
  {
    if (!featureLineStyleId.IsNull)
    {
      TransactionHelper.Wrap(ta =>
      {
        using var style = featureLineStyleId.GetObject(ta);
        FeatureLineStyleName = style.Name;
      });
    }
  }

  /// <summary>
  /// Empty until a non-null id has been read.
  /// </summary>
  public string FeatureLineStyleName { get; private set; } = string.Empty;
}
