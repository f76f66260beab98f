/*
 * Holds the state of an import dialog as bindable properties: the chosen TRA and GRA file paths
 * and their parsed entities, alignment and profile names, target layers, Civil 3D styles, pivot
 * and cant options, and a reference alignment. Each setter raises PropertyChanged so bound
 * controls refresh. The constructor loads the drawing's style and layer lists and then restores
 * earlier choices from application settings by matching saved names, falling back to layer zero or
 * the first style. SaveSettings writes those names back. Assigning parsed TRA or GRA data also
 * fills the alignment or profile name, and IsTrackBased drives IsVisibleAlignment.
 */
using Autodesk.AutoCAD.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Autodesk.AutoCAD.Geometry;
using System.Windows;
using AutoCAD.Extensions.Detail.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Syleto.Import.CivilHelper;

namespace Syleto.Import
{
    public class ImportModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Private Variables

        private string _importPath;
        private string _importPathProfile;
        private string _alignmentName;
        private string _profileName;
        private ObjectId<LayerTableRecord> _AlignmentLayer;
        private ObjectId<LayerTableRecord> _profileLayer;
        private ObjectId _selectedAlignmentStyle;
        private ObjectId _selectedlabelStyle;
        private ObjectId _selectedProfileStyle;
        /// <summary>
        /// Both enums are persisted in settings by member name, written by SaveSettings and parsed
        /// back by the constructor.
        /// </summary>
        private PivotMethodType _pivotMethod;
        private AddhocCANTType _addhocCANTType;
        private TraHelper.TraEntities _traEntities;
        private GraHelper.GraEntities _graData;
        private ObjectId<Alignment> _referenceAlignment;
        private bool _isTrackBased;
        #endregion
        #region Public Properties
        public string ImportPath
        {
            get
            {
                return _importPath;
            }
            set
            {
                _importPath = value;
                NotifyPropertyChanged();
            }
        }
        public string ImportPathProfile
        {
            get
            {
                return _importPathProfile;

            }
            set
            {
                _importPathProfile = value;
                NotifyPropertyChanged();
            }
        }
        public string AlignmentName
        {
            get
            {
                return _alignmentName;
            }
            set
            {
                _alignmentName = value;
                NotifyPropertyChanged();
            }
        }
        public string ProfileName
        {
            get
            {
                return _profileName;
            }
            set
            {
                _profileName = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Layer ids mapped to layer names; the constructor turns saved layer names into ids
        /// through it and SaveSettings turns the chosen ids back into names, so it must be filled
        /// before either step runs.
        /// </summary>
        public Dictionary<ObjectId, string> AllLayers { get; set; }
        public ObjectId<LayerTableRecord> AlignmentLayer
        {
            get
            {
                return _AlignmentLayer;
            }
            set
            {
                _AlignmentLayer = value;
                NotifyPropertyChanged();
            }
        }
        public ObjectId<LayerTableRecord> ProfileLayer
        {
            get
            {
                return _profileLayer;
            }
            set
            {
                _profileLayer = value;
                NotifyPropertyChanged();
            }
        }
        public Dictionary<ObjectId, string> AlignmentStyles { get; set; }
        public ObjectId SelectedAlignmentStyle
        {
            get
            {
                return _selectedAlignmentStyle;
            }
            set
            {
                _selectedAlignmentStyle = value;
                NotifyPropertyChanged();
            }
        }
        public Dictionary<ObjectId, string> AlignmentLabelStyles { get; set; }
        public ObjectId SelectedlabelStyle
        {
            get
            {
                return _selectedlabelStyle;
            }
            set
            {
                _selectedlabelStyle = value;
                NotifyPropertyChanged();
            }
        }
        public Dictionary<ObjectId, string> ProfileStyles { get; set; }
        public ObjectId SelectedProfileStyle
        {
            get
            {
                return _selectedProfileStyle;
            }
            set
            {
                _selectedProfileStyle = value;
                NotifyPropertyChanged();
            }
        }
        public PivotMethodType PivotMethod
        {
            get
            {
                return _pivotMethod;
            }
            set
            {
                _pivotMethod = value;
                NotifyPropertyChanged();
            }
        }
        public AddhocCANTType CANTType
        {
            get
            {
                return _addhocCANTType;
            }
            set
            {
                _addhocCANTType = value;
                NotifyPropertyChanged();
            }
        }
        public TraHelper.TraEntities TraEntities
        {
            get
            {
                return _traEntities;
            }
            set
            {
                _traEntities = value;
                NotifyPropertyChanged();
                // A non-null file overwrites AlignmentName with the name read from it, replacing
                // any name typed earlier; assigning null clears the entities but keeps the current
                // name.
                if (_traEntities != null)
                {
                    this.AlignmentName = _traEntities.Name;
                    NotifyPropertyChanged("AlignmentName");
                }
            }
        }
        public GraHelper.GraEntities GraData
        {
            get
            {
                return _graData;
            }
            set
            {
                _graData = value;
                NotifyPropertyChanged();
                // Same rule for profiles: non-null GRA data replaces ProfileName, null leaves it
                // unchanged.
                if (_graData != null)
                {
                    this.ProfileName = _graData.Name;
                    NotifyPropertyChanged("ProfileName");
                }
            }
        }
        public ObjectId<Alignment> ReferenceAlignment
        {
            get
            {
                return _referenceAlignment;
            }
            set
            {
                _referenceAlignment = value;
                NotifyPropertyChanged();
            }
        }
        public bool IsTrackBased
        {
            get
            {
                return _isTrackBased;
            }
            set
            {
                _isTrackBased = value;
                NotifyPropertyChanged();
                // Hidden keeps the bound controls' layout space while hiding them, so switching
                // the flag off does not reflow the dialog.
                if (!_isTrackBased)
                    this.IsVisibleAlignment = Visibility.Hidden;
                else
                    this.IsVisibleAlignment = Visibility.Visible;
                NotifyPropertyChanged("IsVisibleAlignment");
            }
        }

        private Visibility _isVisibleAlignment { get; set; }
        public Visibility IsVisibleAlignment
        {
            get
            {
                return _isVisibleAlignment;
            }
            set
            {
                _isVisibleAlignment = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region Constructor
        public ImportModel()
        {
            // Set first so IsVisibleAlignment starts in step with the stored flag.
            this.IsTrackBased = Properties.Settings.Default.IsTrackBased;
            // The style and layer lists are filled once, here; they are plain auto-properties
            // without change notification, so replacing one later does not refresh bound controls
            // by itself.
            var doc = CivilApplication.ActiveDocument;
            var db = HostApplicationServices.WorkingDatabase;
            this.AlignmentStyles = DrawingHelper.GetAlignmentStyles(doc);
            this.AlignmentLabelStyles = DrawingHelper.GetAlignmentlabelStyles(doc);
            this.ProfileStyles = DrawingHelper.GetProfileStyles(doc);
            this.AllLayers = DrawingHelper.GetLayerIDS();
            // Enum.Parse is case-sensitive and throws on a stored string that is neither a member
            // name nor a number, including an empty one, which makes the constructor fail.
            this.PivotMethod = (PivotMethodType)Enum.Parse(typeof(PivotMethodType), Properties.Settings.Default.PivotMethod);
            this.CANTType = (AddhocCANTType)Enum.Parse(typeof(AddhocCANTType), Properties.Settings.Default.CantType);

            // A stored name that is blank or not among AllLayers falls back to layer zero;
            // otherwise the first id whose name matches is used, so with duplicate names the
            // dictionary's enumeration order decides. Example: saved "Rails" present gives its id,
            // saved "" gives db.LayerZero.
            this.AlignmentLayer = (ObjectId<LayerTableRecord>)(!this.AllLayers.ContainsValue(Properties.Settings.Default.AlignmentLayer) || string.IsNullOrWhiteSpace(Properties.Settings.Default.AlignmentLayer) ? db.LayerZero : this.AllLayers.FirstOrDefault(l => l.Value == Properties.Settings.Default.AlignmentLayer).Key);

            // Same name-to-id lookup for the profile layer.
            this.ProfileLayer = (ObjectId<LayerTableRecord>)(!this.AllLayers.ContainsValue(Properties.Settings.Default.ProfileLayer) || string.IsNullOrWhiteSpace(Properties.Settings.Default.ProfileLayer) ? db.LayerZero : this.AllLayers.FirstOrDefault(l => l.Value == Properties.Settings.Default.ProfileLayer).Key);

            // Styles fall back to the first entry rather than a fixed default; First throws when
            // the list is empty, so each style list must hold at least one style.
            this.SelectedlabelStyle = !this.AlignmentLabelStyles.ContainsValue(Properties.Settings.Default.AlignmentLabelStyle) || string.IsNullOrWhiteSpace(Properties.Settings.Default.AlignmentLabelStyle) ? this.AlignmentLabelStyles.First().Key : this.AlignmentLabelStyles.FirstOrDefault(l => l.Value == Properties.Settings.Default.AlignmentLabelStyle).Key;
            
            // Same lookup against the alignment style list.
            this.SelectedAlignmentStyle = !this.AlignmentStyles.ContainsValue(Properties.Settings.Default.AlignmentStyle) || string.IsNullOrWhiteSpace(Properties.Settings.Default.AlignmentStyle) ? this.AlignmentStyles.First().Key : this.AlignmentStyles.FirstOrDefault(l => l.Value == Properties.Settings.Default.AlignmentStyle).Key;

            // Same lookup against the profile style list.
            this.SelectedProfileStyle = !this.ProfileStyles.ContainsValue(Properties.Settings.Default.ProfileStyle) || string.IsNullOrWhiteSpace(Properties.Settings.Default.ProfileStyle) ? this.ProfileStyles.First().Key : this.ProfileStyles.FirstOrDefault(l => l.Value == Properties.Settings.Default.ProfileStyle).Key;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Stores display names, not ObjectIds, because the constructor restores each choice by
        /// matching names in a freshly built list.
        /// </summary>
        public void SaveSettings()
        {
            Properties.Settings.Default.PivotMethod = PivotMethod.ToString();
            Properties.Settings.Default.CantType = CANTType.ToString();
            // If the selected id is not a key, TryGetValue leaves the name null and null is
            // stored; the constructor later treats that as blank and uses the fallback.
            this.AllLayers.TryGetValue(this.AlignmentLayer, out string alignmentlayer);
            Properties.Settings.Default.AlignmentLayer = alignmentlayer;
            this.AlignmentStyles.TryGetValue(this.SelectedAlignmentStyle, out string alignmentstyle);
            Properties.Settings.Default.AlignmentStyle = alignmentstyle;
            this.AlignmentLabelStyles.TryGetValue(this.SelectedlabelStyle, out string alignmentlabelstyle);
            Properties.Settings.Default.AlignmentLabelStyle = alignmentlabelstyle;
            this.AllLayers.TryGetValue(this.ProfileLayer, out string profilelayer);
            Properties.Settings.Default.ProfileLayer = profilelayer;
            this.ProfileStyles.TryGetValue(this.SelectedProfileStyle, out string profilestyle);
            Properties.Settings.Default.ProfileStyle = profilestyle;
            Properties.Settings.Default.IsTrackBased = this.IsTrackBased;
            // None of the values written above persist until Save is called.
            Properties.Settings.Default.Save();

        }
        public event PropertyChangedEventHandler PropertyChanged;
        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }





}
