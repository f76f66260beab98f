/*
 * Abstract list box for label styles: subclasses pass the collection to show, and SelectLabelStyle
 * lists and sorts it.
 */
using System.Windows.Controls;

using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public abstract class LabelStyleListBox : ListBox<LabelStyle>
{
  protected LabelStyleListBox(LabelStyleCollection labelStyles) : base(new SelectLabelStyle(labelStyles)) {}

  static LabelStyleListBox() => UpdateMetadata(typeof(LabelStyleListBox));
}
