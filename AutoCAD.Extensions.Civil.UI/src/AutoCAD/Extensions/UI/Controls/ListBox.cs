using System;
using System.Linq;
using System.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.UI.Controls;

/// <summary>
/// List box of database objects: its items are ObjectId&lt;T&gt; values that the strategy supplies, and
/// the strategy builds and fills the item containers. The list is loaded when the control is initialized.
/// </summary>
public class ListBox<T> : System.Windows.Controls.ListBox where T : DBObject
{
  protected readonly ISelectDBObject<T> _selectDBObject;

  public ListBox(ISelectDBObject<T> selectDBObject) => _selectDBObject = selectDBObject;

  /// <summary>
  /// Gives the type its own default style (Themes/Generic.xaml).
  /// </summary>
  protected static void UpdateMetadata(Type type) =>
    DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));

  protected void updateItemsSource() => ItemsSource = _selectDBObject.ProvideItemsSource().ToList();

  protected override void OnInitialized(EventArgs e)
  {
    base.OnInitialized(e);
    updateItemsSource();
  }

  protected override DependencyObject GetContainerForItemOverride() => _selectDBObject.GetContainerForListBoxItemOverride();

  protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
  {
    base.PrepareContainerForItemOverride(element, item);
    _selectDBObject.PrepareContainerForItemOverride((ISelectDBObjectItem<T>)element, (ObjectId<T>)item);
  }
}
