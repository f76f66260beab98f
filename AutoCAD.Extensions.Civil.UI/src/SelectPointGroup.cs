/*
 * Strategy supplying the active document's point groups to the generic combo and list boxes,
 * making Null-id containers that are then bound to each group id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Civil.UI;

public class SelectPointGroup : ISelectDBObject<PointGroup>
{
  /// <summary>
  /// Containers start with a Null id until PrepareContainerForItemOverride binds them.
  /// </summary>
  public DependencyObject GetContainerForComboBoxItemOverride() =>
    new PointGroupComboBoxItem(ObjectId<PointGroup>.Null);

  public DependencyObject GetContainerForListBoxItemOverride() =>
    new PointGroupListBoxItem(ObjectId<PointGroup>.Null);

  public void PrepareContainerForItemOverride(ISelectDBObjectItem<PointGroup> element,
    ObjectId<PointGroup> item) => element.ObjectId = item;

  /// <summary>
  /// Select is lazy: the ids are wrapped in ObjectId&lt;PointGroup&gt; only when the result is
  /// enumerated. They keep the collection's own order, with no sorting.
  /// </summary>
  public IEnumerable<ObjectId<PointGroup>> ProvideItemsSource() =>
    CivilApplication.ActiveDocument.PointGroups.Select(pgId => new ObjectId<PointGroup>(pgId));
}
