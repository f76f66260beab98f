using System.Collections.Generic;
using System.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.UI.Controls;

/// <summary>
/// The strategy behind a ComboBox&lt;T&gt; or ListBox&lt;T&gt;: it supplies the ids to list and builds
/// the item containers for them.
/// </summary>
public interface ISelectDBObject<T> where T : DBObject
{
  DependencyObject GetContainerForComboBoxItemOverride();

  DependencyObject GetContainerForListBoxItemOverride();

  void PrepareContainerForItemOverride(ISelectDBObjectItem<T> element, ObjectId<T> item);

  IEnumerable<ObjectId<T>> ProvideItemsSource();
}

/// <summary>
/// An item container that shows one object.
/// </summary>
public interface ISelectDBObjectItem<T> where T : DBObject
{
  ObjectId<T> ObjectId { get; set; }
}

/// <summary>
/// Reads what an item shows (e.g. the name) from the object with the given id.
/// </summary>
public interface ISelectedDbObject<T> where T : DBObject
{
  void UpdateFromObjectId(ObjectId<T> id);
}
