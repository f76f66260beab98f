using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Welmeno.Model.Common;
using Welmeno.Model.Import;

namespace Welmeno.Import
{
    /// <summary>
    /// The command that starts the import: the model of the active drawing, the import window (its
    /// browse button reads the .xtr file), then the checked alignments, kilometer alignments and
    /// points are created when the window is closed with OK.
    /// </summary>
    public class WelmenoImportCommands
    {
        [CommandMethod("WELMENOIMPORT")]
        public static void WelmenoImportCommand()
        {
            ImportModel model = new ImportModel(CivilApplication.ActiveDocument, PivotMethodType.LowSideRail, AddhocCANTType.None);
            ImportWindow window = new ImportWindow(model);
            if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalWindow(window) == true)
            {
                WelmenoImport.CreateCivilObject(model.AlignmentObjects, model.PivotMethod, model.CANTType);
                WelmenoImport.CreateCivilObject(model.KilometerAlignmentObjects, model.PivotMethod, model.CANTType);
                if (model.PointObjects != null)
                {
                    WelmenoImport.CreateCivilObject(model.PointObjects.ToList());
                }
            }
        }
    }
}
