/*
 * Strategy that lists the offset alignments belonging to a base alignment. The combo box sets
 * BaseAlignmentId and OnlyDynamicUpdate, and ProvideItemsSource reads them on each call, so they
 * must be set before the list is built. It supplies combo box items only.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Civil.UI;

public class SelectOffsetAlignment : ISelectDBObject<Alignment>
{
  /// <summary>
  /// Null means no base alignment is chosen yet, and the items source is then empty.
  /// </summary>
  public ObjectId<Alignment> BaseAlignmentId { get; set; }

  /// <summary>
  /// Passed to GetChildOffsetAlignmentIds to filter the children it returns.
  /// </summary>
  public bool OnlyDynamicUpdate { get; set; }

  public DependencyObject GetContainerForComboBoxItemOverride() =>
    new AlignmentComboBoxItem(ObjectId<Alignment>.Null);

  /// <summary>
  /// List boxes are not supported and this method throws.
  /// </summary>
  public DependencyObject GetContainerForListBoxItemOverride() => throw new System.NotSupportedException();

  public void PrepareContainerForItemOverride(ISelectDBObjectItem<Alignment> element,
    ObjectId<Alignment> item) => element.ObjectId = item;

  /// <summary>
  /// A Null base id gives an empty sequence without a database query; otherwise the children come
  /// from the extension method using the current flag.
  /// </summary>
  public IEnumerable<ObjectId<Alignment>> ProvideItemsSource() =>
    BaseAlignmentId.IsNull
      ? Enumerable.Empty<ObjectId<Alignment>>()
      : BaseAlignmentId.GetChildOffsetAlignmentIds(OnlyDynamicUpdate);
}
