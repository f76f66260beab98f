using System.Collections.Generic;
using System.Linq;

using System.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Civil.UI;

/// <summary>
/// Lists the feature line styles of the active Civil document, sorted by name.
/// </summary>
public class SelectFeatureLineStyle : ISelectDBObject<FeatureLineStyle>
{
  /// <summary>
  /// Containers start with a null id; PrepareContainerForItemOverride gives each one its item.
  /// </summary>
  public DependencyObject GetContainerForComboBoxItemOverride() =>
    new FeatureLineStyleComboBoxItem(ObjectId<FeatureLineStyle>.Null);

  public DependencyObject GetContainerForListBoxItemOverride() =>
    new FeatureLineStyleListBoxItem(ObjectId<FeatureLineStyle>.Null);

  public void PrepareContainerForItemOverride(ISelectDBObjectItem<FeatureLineStyle> element,
    ObjectId<FeatureLineStyle> item) => element.ObjectId = item;

  /// <summary>
  /// ToArray keeps the sort inside the transaction, because each style is opened in ta to read its
  /// name.
  /// </summary>
  public IEnumerable<ObjectId<FeatureLineStyle>> ProvideItemsSource() =>
    TransactionHelper.Wrap(ta => CivilApplication.ActiveDocument.Styles.FeatureLineStyles
      .Select(id => new ObjectId<FeatureLineStyle>(id))
      .OrderBy(id =>
      {
        using var style = id.GetObject(ta);
        return style.Name;
      })
      .ToArray());
}
