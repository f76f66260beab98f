/*
 * List box of feature line styles: it passes a new SelectFeatureLineStyle to the generic ListBox
 * base and calls UpdateMetadata statically.
 */
using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public class FeatureLineStyleListBox : ListBox<FeatureLineStyle>
{
  public FeatureLineStyleListBox() : base(new SelectFeatureLineStyle()) {}

  static FeatureLineStyleListBox() => UpdateMetadata(typeof(FeatureLineStyleListBox));
}
