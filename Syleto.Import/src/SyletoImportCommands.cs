// Syleto.Import reads Application as the core one, so the host application of acmgd is reached through an alias.
extern alias acmgd;

using Autodesk.AutoCAD.Runtime;
using Syleto.Import.CivilHelper;

namespace Syleto.Import
{
    /// <summary>
    /// The command that starts the import: the model of the active drawing, the import window (its
    /// browse buttons read the .TRA and .GRA files), then, when the window is closed with OK, the
    /// choices are kept and the rail alignment and its layout profile are created.
    /// </summary>
    public class SyletoImportCommands
    {
        [CommandMethod("SYLETOIMPORT")]
        public static void SyletoImport()
        {
            ImportModel model = new ImportModel();
            ImportWindow window = new ImportWindow(model);
            if (acmgd::Autodesk.AutoCAD.ApplicationServices.Application.ShowModalWindow(window) == true)
            {
                model.SaveSettings();
                var alignmentId = AlignmentHelper.CreateCivilAlignmentFromTraEntities(model);
                ProfileHelper.CreateCivilProfileFromGra(model, alignmentId);
            }
        }
    }
}
