/*
 * Lets the user pick a .TRA or .GRA file and loads it into an ImportModel. Both methods open in
 * the last used folder, and only a dialog result of true updates the model and settings;
 * cancelling leaves everything untouched.
 */
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace Syleto.Import
{
    public class Importer
    {
        public static void ExecuteTraBinarySelection(ImportModel _ImportModel)
        {
            Microsoft.Win32.OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "*.TRA|*.TRA";
            dlg.Title = "Select .TRA File";
            // A stored folder that no longer exists is ignored and the dialog opens at its default
            // location.
            if (System.IO.Directory.Exists(Properties.Settings.Default.ImportDirectoryName))
            {
                dlg.InitialDirectory = Properties.Settings.Default.ImportDirectoryName;
            }
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                _ImportModel.ImportPath = dlg.FileName;
                // The folder is saved before parsing, so it is remembered even if reading the file
                // throws.
                Properties.Settings.Default.ImportDirectoryName = Path.GetDirectoryName(_ImportModel.ImportPath);
                Properties.Settings.Default.Save();
               // Setting TraEntities after ImportPath makes the model copy the file's stored name
               // into AlignmentName.
               _ImportModel.TraEntities = new TraHelper.TraEntities(_ImportModel.ImportPath);
            }  
        }

        public static void ExecuteGraBinarySelection(ImportModel _ImportModel)
        {
            Microsoft.Win32.OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "*.GRA|*.GRA";
            dlg.Title = "Select .GRA File";
            if (System.IO.Directory.Exists(Properties.Settings.Default.ImportDirectoryName))
            {
                dlg.InitialDirectory = Properties.Settings.Default.ImportDirectoryName;
            }
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                _ImportModel.ImportPathProfile = dlg.FileName;
                Properties.Settings.Default.ImportDirectoryName = Path.GetDirectoryName(_ImportModel.ImportPathProfile);
                Properties.Settings.Default.Save();
                _ImportModel.GraData = new GraHelper.GraEntities(_ImportModel.ImportPathProfile);
            }
        }
    }
}
