/*
 * Strategy supplying point description keys to the generic combo and list boxes: it makes
 * containers with a Null id, sets the id when preparing each one, and reads all key ids from the
 * working database.
 */
using System.Collections.Generic;
using System.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Civil.UI;

public class SelectPointDescriptionKey : ISelectDBObject<PointDescriptionKey>
{
  /// <summary>
  /// Each container starts empty, and PrepareContainerForItemOverride assigns its key id.
  /// </summary>
  public DependencyObject GetContainerForComboBoxItemOverride() =>
    new PointDescriptionKeyComboBoxItem(ObjectId<PointDescriptionKey>.Null);

  public DependencyObject GetContainerForListBoxItemOverride() =>
    new PointDescriptionKeyListBoxItem(ObjectId<PointDescriptionKey>.Null);

  public void PrepareContainerForItemOverride(ISelectDBObjectItem<PointDescriptionKey> element,
    ObjectId<PointDescriptionKey> item) => element.ObjectId = item;

  /// <summary>
  /// Read from HostApplicationServices.WorkingDatabase when called, so the result depends on the
  /// database that is current then.
  /// </summary>
  public IEnumerable<ObjectId<PointDescriptionKey>> ProvideItemsSource() =>
    HostApplicationServices.WorkingDatabase.GetAllPointDescriptionKeyIds();
}
