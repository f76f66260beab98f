using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Welmeno.Model.Common;

namespace Welmeno.Model.Export {
    /// <summary>
    /// Holds the rail alignments, kilometer alignments and point groups offered for export, and a
    /// proposed output file path.
    /// </summary>
    public class ExportModel : INotifyPropertyChanged {
        #region Fields
        private string _FilePath;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets the alignment names.
        /// </summary>
        public IEnumerable<ExportableAlignment> Alignments { get; set; }
        public IEnumerable<ExportableAlignment> KilometerAlignments { get; set; }
        public IEnumerable<ExportablePoints> PointGroups { get; set; }

        /// <summary>
        /// Gets or sets the export path and file name (with default file extention .xtr).
        /// </summary>
        public string FilePath {
            get => this._FilePath;
            set {
                this._FilePath = value;
                this.NotifyPropertyChanged("FilePath");
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of this <see cref="ExportModel"/> class.
        /// </summary>
        public ExportModel(Autodesk.Civil.ApplicationServices.CivilDocument doc) {
            this.Alignments = AlignmentHandling.GetAlignments(doc);
            this.KilometerAlignments = AlignmentHandling.GetKilometerAlignments(doc);
            // The drawing's own extension is replaced. For example, "track.dwg" in a folder
            // becomes "track.xtr" in the same folder.
            this.FilePath = System.IO.Path.ChangeExtension(this.GetFilePath(), ".xtr");
            this.PointGroups = CivilHelper.GetPointGroups(doc);
            PointUDPHandling.CreateWelmeNoClassification(doc);
        }
        #endregion Constructors
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events

        #region Private Methods
        /// <summary>
        /// Gets the active drawing path, if the drwaing if not saved, the user documents folder will be chosen.
        /// </summary>
        /// <returns>The full path where the current drawing is located.</returns>
        private string GetFilePath() {
            // The path comes from the active drawing, not from the CivilDocument passed to the
            // constructor.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            HostApplicationServices Services = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current;
            string fullpath = "";

            try {
                // FindFile throws when the drawing file cannot be found, as for a drawing that was
                // never saved.
                fullpath = Services.FindFile(doc.Name, doc.Database, FindFileHint.Default);
            }
            catch {
                // Fallback is the Documents folder plus the drawing name. For example,
                // "Drawing1.dwg" there, which the constructor turns into "Drawing1.xtr".
                fullpath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\" + doc.Name;  // <- not saved
            }

            return fullpath;
        }

        /// <summary>
        /// Method that implements the <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        /// <param name="propertyName">Using <see cref="CallerMemberName"/> we get the name of the calling method as a reference.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
            if(this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Private Methods
    }
}
