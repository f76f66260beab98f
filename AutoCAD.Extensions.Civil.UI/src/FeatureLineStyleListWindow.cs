/*
 * Window that lists feature line styles by hosting a new FeatureLineStyleListBox in the generic
 * ListWindow.
 */
using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public class FeatureLineStyleListWindow : ListWindow<FeatureLineStyle>
{
  public FeatureLineStyleListWindow() : base(new FeatureLineStyleListBox()) {}
}
