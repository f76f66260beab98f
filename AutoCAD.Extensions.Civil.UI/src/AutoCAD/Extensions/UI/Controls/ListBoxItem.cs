using System;
using System.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.UI.Controls;

/// <summary>
/// List entry for one object. Its content is selectedDBObject, which holds what the entry shows;
/// the ContentTemplate of the entry's style (Themes/Generic.xaml) picks the member to show.
/// </summary>
public class ListBoxItem<T> : System.Windows.Controls.ListBoxItem, ISelectDBObjectItem<T> where T : DBObject
{
  protected readonly ISelectedDbObject<T> selectedDBObject;
  ObjectId<T> _objectId;

  public ListBoxItem(ObjectId<T> objectId, ISelectedDbObject<T> selectedDBObject)
  {
    this.selectedDBObject = selectedDBObject;
    ObjectId = objectId;
  }

  /// <summary>
  /// Setting the id reads the object into selectedDBObject; the content is set through null so that
  /// the shown text is rebuilt, as selectedDBObject stays the same object.
  /// </summary>
  public ObjectId<T> ObjectId
  {
    get => _objectId;
    set
    {
      _objectId = value;
      selectedDBObject.UpdateFromObjectId(value);
      Content = null;
      Content = selectedDBObject;
    }
  }

  protected static void UpdateMetadata(Type type) =>
    DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
}
