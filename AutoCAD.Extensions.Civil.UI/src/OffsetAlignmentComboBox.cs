/*
 * Combo box of the offset alignments under one base alignment. Two dependency properties, the base
 * alignment id and a flag limiting the list to dynamically updating offsets, are copied into the
 * SelectOffsetAlignment strategy held by the base. Once the control is initialized, each change
 * also rebuilds the items source, so the list follows the bound values. The static constructor
 * registers both properties before calling UpdateMetadata.
 */
using System.Windows;

using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class OffsetAlignmentComboBox : ComboBox<Alignment>
{
  /// <summary>
  /// Defaults to ObjectId&lt;Alignment&gt;.Null, so the strategy yields no items until a base
  /// alignment is set.
  /// </summary>
  public static readonly DependencyProperty BaseAlignmentIdProperty;
  /// <summary>
  /// Registered without an explicit default, so WPF uses false for this bool.
  /// </summary>
  public static readonly DependencyProperty OnlyDynamicUpdateProperty;

  public ObjectId<Alignment> BaseAlignmentId
  {
    get => (ObjectId<Alignment>)GetValue(BaseAlignmentIdProperty);
    set => SetValue(BaseAlignmentIdProperty, value);
  }

  /// <summary>
  /// Change callback: it ignores values that are not ObjectId&lt;Alignment&gt;, then updates the
  /// strategy and, if initialized, refreshes the list.
  /// </summary>
  private static void BaseAlignmentIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    if (d is OffsetAlignmentComboBox comboBox && e.NewValue is ObjectId<Alignment> baseAlignmentId)
    {
      // The strategy must hold the new id before the refresh below, because it reads this id when
      // building the items.
      comboBox.SelectOffsetAlignment.BaseAlignmentId = baseAlignmentId;

      // While the control is still initializing, only the strategy changes and no refresh is made
      // here.
      if (comboBox.IsInitialized)
      {
        comboBox.updateItemsSource();
      }
    }
  }

  public bool OnlyDynamicUpdate
  {
    get => (bool)GetValue(OnlyDynamicUpdateProperty);
    set => SetValue(OnlyDynamicUpdateProperty, value);
  }

  /// <summary>
  /// Same pattern as the base id callback: copy the flag into the strategy first, then refresh only
  /// after initialization.
  /// </summary>
  private static void OnlyDynamicUpdateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    if (d is OffsetAlignmentComboBox comboBox && e.NewValue is bool onlyDynamicUpdate)
    {
      comboBox.SelectOffsetAlignment.OnlyDynamicUpdate = onlyDynamicUpdate;

      if (comboBox.IsInitialized)
      {
        comboBox.updateItemsSource();
      }
    }
  }

  /// <summary>
  /// Typed view of the base's _selectDBObject; the cast holds because the constructor passes a
  /// SelectOffsetAlignment.
  /// </summary>
  private SelectOffsetAlignment SelectOffsetAlignment => (SelectOffsetAlignment)_selectDBObject;

  public OffsetAlignmentComboBox() : base(new SelectOffsetAlignment()) {}

  static OffsetAlignmentComboBox()
  {
    // The change callback runs only when the value differs from this Null default, so leaving the
    // id unset never triggers it.
    BaseAlignmentIdProperty = DependencyProperty.Register(nameof(BaseAlignmentId), typeof(ObjectId<Alignment>),
      typeof(OffsetAlignmentComboBox),
      new PropertyMetadata(ObjectId<Alignment>.Null, BaseAlignmentIdChanged));
    // Without a change away from false, OnlyDynamicUpdateChanged never runs and the strategy keeps
    // its own value.
    OnlyDynamicUpdateProperty = DependencyProperty.Register(nameof(OnlyDynamicUpdate), typeof(bool),
      typeof(OffsetAlignmentComboBox), new PropertyMetadata(OnlyDynamicUpdateChanged));

    UpdateMetadata(typeof(OffsetAlignmentComboBox));
  }
}
