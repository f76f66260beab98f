/*
 * Label style combo box limited to general note label styles, read from the document that is
 * active at construction.
 */
using Autodesk.Civil.ApplicationServices;

namespace AutoCAD.Extensions.Civil.UI;

public class GeneralNoteLabelStyleComboBox : LabelStyleComboBox
{
  public GeneralNoteLabelStyleComboBox() : base(CivilApplication.ActiveDocument.Styles.LabelStyles
    .GeneralNoteLabelStyles) {}
}
