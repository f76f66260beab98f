using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Welmeno.Model.Export;

namespace Welmeno.Export
{
    /// <summary>
    /// The command that starts the export: the model of the active drawing, the export window, then
    /// the export itself when the window is closed with OK.
    /// </summary>
    public class WelmenoExportCommands
    {
        [CommandMethod("WELMENOEXPORT")]
        public static void WelmenoExportCommand()
        {
            ExportModel model = new ExportModel(CivilApplication.ActiveDocument);
            ExportWindow window = new ExportWindow(model);
            if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalWindow(window) == true)
            {
                WelmenoExport.Execute(model);
            }
        }
    }
}
