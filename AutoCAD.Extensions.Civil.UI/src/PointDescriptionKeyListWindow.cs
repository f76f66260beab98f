/*
 * Window listing point description keys via a new PointDescriptionKeyListBox in ListWindow.
 */
using Autodesk.Civil.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI;

public class PointDescriptionKeyListWindow : ListWindow<PointDescriptionKey>
{
  public PointDescriptionKeyListWindow() : base(new PointDescriptionKeyListBox()) {}
}
