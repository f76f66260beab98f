using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Detail.DatabaseServices;

/// <summary>
/// Supplies a given list of ids to a list box, each entry showing the object's member named by
/// displayMemberPath (e.g. "Name"); used by the list of Editor.GetEntityId.
/// </summary>
public class ListedObjects<T> : ISelectDBObject<T> where T : DBObject
{
  readonly IEnumerable<ObjectId<T>> _ids;
  readonly string _displayMemberPath;

  public ListedObjects(IEnumerable<ObjectId<T>> ids, string displayMemberPath)
  {
    _ids = ids;
    _displayMemberPath = displayMemberPath;
  }

  public DependencyObject GetContainerForComboBoxItemOverride() =>
    new ComboBoxItem<T>(ObjectId<T>.Null, new ListedObject<T>(_displayMemberPath));

  public DependencyObject GetContainerForListBoxItemOverride() =>
    new ListBoxItem<T>(ObjectId<T>.Null, new ListedObject<T>(_displayMemberPath));

  public void PrepareContainerForItemOverride(ISelectDBObjectItem<T> element, ObjectId<T> item) => element.ObjectId = item;

  public IEnumerable<ObjectId<T>> ProvideItemsSource() => _ids.ToArray();
}

/// <summary>
/// The text of one listed object: the value of its member displayMemberPath, empty until a non-null id
/// has been read.
/// </summary>
public class ListedObject<T> : ISelectedDbObject<T> where T : DBObject
{
  readonly string _displayMemberPath;

  public ListedObject(string displayMemberPath) => _displayMemberPath = displayMemberPath;

  public string Text { get; private set; } = string.Empty;

  public void UpdateFromObjectId(ObjectId<T> id)
  {
    if (!id.IsNull)
      Text = id.TheId.GetValue<object>(_displayMemberPath)?.ToString() ?? string.Empty;
  }

  public override string ToString() => Text;
}
