using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
    /// Class that contains the properties for an alignment.
    /// </summary>
    public class ExportableAlignment : INotifyPropertyChanged {
        #region Fields
        private bool _IsChecked;
        private IEnumerable<string> _ProfileNames;
        private string _selectedProfile;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets the name of the Alignment.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the description of the Alignment.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExportableAlignment"/> is selected.
        /// </summary>
        public bool IsChecked {
            get => this._IsChecked;
            set {
                this._IsChecked = value;
                this.NotifyPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Gets or sets the profile names.
        /// </summary>
        public IEnumerable<string> ProfileNames {
            get => this._ProfileNames;
            set {
                this._ProfileNames = value;
                this.NotifyPropertyChanged("ProfileNames");
            }
        }

        /// <summary>
        /// Gets or sets the selected profile.
        /// </summary>
        public string SelectedProfile {
            get => this._selectedProfile;
            set {
                this._selectedProfile = value;
                // The lookup goes through ObjectID, so ObjectID must already hold the alignment.
                // ProfileID is computed again on every set, even when the same name is set twice.
                this.ProfileID = CivilHelper.GetProfileByName(this.ObjectID, this._selectedProfile); // Find the Profile ID from the Name of the Profile
                this.NotifyPropertyChanged("SelectedProfile");
            }
        }

        /// <summary>
        /// Gets or sets the alignment object identifier.
        /// </summary>
        public ObjectId ObjectID { get; set; }

        /// <summary>
        /// Gets or sets the profile identifier.
        /// </summary>
        public ObjectId ProfileID { get; set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of this <see cref="ExportableAlignment"/> class.
        /// </summary>
        /// <param name="objectId">The ObjectId of Alignment.</param>
        public ExportableAlignment(ObjectId objectId) {
            // ProfileID keeps the default ObjectId until a profile is selected. Name and
            // Description are left for the caller to fill in.
            this.ObjectID = objectId;
            // Alignments start selected.
            this.IsChecked = true;
            // Profile names come from the objectId argument passed to this constructor.
            this.ProfileNames = CivilHelper.GetProfileNames(objectId);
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
            if(this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Private Methods
    }
}
