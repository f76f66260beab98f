using System.ComponentModel;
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
    /// Class that contains the properties for a point group.
    /// </summary>
    public class ExportablePoints : INotifyPropertyChanged {
        #region Fields
        private bool _IsChecked;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets the name of the point group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExportablePoints"/> is selected.
        /// </summary>
        public bool IsChecked {
            get => this._IsChecked;
            set {
                // Raised so that bound check boxes follow changes made in code.
                this._IsChecked = value;
                this.NotifyPropertyChanged("IsChecked");
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of this <see cref="ExportablePoints"/> class.
        /// </summary>
        /// <param name="name">The name of the point group.</param>
        public ExportablePoints(string name) {
            this.Name = name;
            // Point groups start selected, like alignments.
            this.IsChecked = true;
        }
        #endregion Constructors

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events

        #region Private Methods
        /// <summary>
        /// Method that implements the <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        /// <param name="propertyName">Using <see cref="CallerMemberName"/> we get the name of the calling method as a reference.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
            // Skipped while nothing has subscribed, which is the case during construction.
            if(this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Private Methods
    }
}
