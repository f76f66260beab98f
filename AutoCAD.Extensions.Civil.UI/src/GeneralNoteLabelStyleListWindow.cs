/*
 * Window listing general note label styles through a new GeneralNoteLabelStyleListBox hosted in
 * ListWindow.
 */
using Autodesk.Civil.DatabaseServices.Styles;

namespace AutoCAD.Extensions.Civil.UI;

public class GeneralNoteLabelStyleListWindow : ListWindow<LabelStyle>
{
  public GeneralNoteLabelStyleListWindow() : base(new GeneralNoteLabelStyleListBox()) {}
}
