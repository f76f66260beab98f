/*
 * Strategy that supplies label style items to the generic combo and list boxes. It holds one
 * LabelStyleCollection, makes empty item containers for either control, binds each container to an
 * id, and lists the ids sorted by style name.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Civil.DatabaseServices.Styles;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;

namespace AutoCAD.Extensions.Civil.UI;

public class SelectLabelStyle : ISelectDBObject<LabelStyle>
{
  /// <summary>
  /// Fixed at construction; every ProvideItemsSource call reads this same collection.
  /// </summary>
  readonly LabelStyleCollection _labelStyles;

  public SelectLabelStyle(LabelStyleCollection labelStyles)
  {
    _labelStyles = labelStyles;
  }

  /// <summary>
  /// Containers start with a Null id; PrepareContainerForItemOverride sets the real id afterwards.
  /// </summary>
  public DependencyObject GetContainerForComboBoxItemOverride() =>
    new LabelStyleComboBoxItem(ObjectId<LabelStyle>.Null);

  public DependencyObject GetContainerForListBoxItemOverride() =>
    new LabelStyleListBoxItem(ObjectId<LabelStyle>.Null);

  public void PrepareContainerForItemOverride(ISelectDBObjectItem<LabelStyle> element,
    ObjectId<LabelStyle> item) => element.ObjectId = item;

  /// <summary>
  /// Opens each style in one transaction to sort by name, so styles named B then A come out as A,
  /// B. ToArray runs inside the wrapped transaction, so every style is read before it closes.
  /// </summary>
  public IEnumerable<ObjectId<LabelStyle>> ProvideItemsSource() =>
    TransactionHelper.Wrap(ta => _labelStyles
      .OrderBy(lsId =>
      {
        // Each style is disposed right after its name is read.
        using var labelStyle = (LabelStyle)ta.GetObject(lsId, OpenMode.ForRead);
        return labelStyle.Name;
      })
      .Select(lsId => new ObjectId<LabelStyle>(lsId))
      .ToArray());
}
