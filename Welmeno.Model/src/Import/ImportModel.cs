/*
 * Holds the state behind the import window: style and label-set name lists read from the Civil
 * document, the alignment, kilometer alignment and point collections, the import path, the pivot
 * method and cant type choices, and three text filters. The constructor reads the name lists,
 * calls PointUDPHandling.CreateWelmeNoClassification, and wraps each ObservableCollection in its
 * default ICollectionView. It attaches FilterAlignmentWithHideAndShow to the alignment view only.
 * Setting any of the three filter properties refreshes that view, which reruns the predicate for
 * every item. Most other setters raise PropertyChanged so that bound controls update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Welmeno.Model.Common;

namespace Welmeno.Model.Import {
    /// <summary>
    /// This class contains the properies and processes for the inport windows
    /// </summary>
    public class ImportModel : INotifyPropertyChanged {
        #region Fields
        /// <summary>
        /// View over AlignmentCollection that carries the filter predicate; it is replaced only
        /// through the AlignmentObjects setter, which raises a change notification.
        /// </summary>
        private ICollectionView _AlignmentObjects;

        private IEnumerable<TopoPointObject> _PointObjects;
        private string _ImportPath;
        private string _filterProjectName;
        private string _filterPhaseConstruction;
        private string _filterPhaseDemolition;
        private PivotMethodType _PivotMethod;
        private AddhocCANTType _addhocCANTType;
        /// <summary>
        /// This field is public, so code that writes it directly bypasses the IsFunctionAvailable
        /// setter and raises no PropertyChanged.
        /// </summary>
        public Visibility _isFunctionAvailable;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Items added here appear in AlignmentObjects because that view is this collection's
        /// default view, and FilterAlignmentWithHideAndShow decides whether each one is shown.
        /// </summary>
        public ObservableCollection<WelmeNoObject> AlignmentCollection { get; set; }
        public ICollectionView AlignmentObjects {
            get => this._AlignmentObjects;
            set {
                this._AlignmentObjects = value;
                this.NotifyPropertyChanged("AlignmentObjects");
            }
        }

        public ObservableCollection<WelmeNoObject> KilometerAlignmentCollection { get; set; }
        /// <summary>
        /// Plain auto-property with no change notification; the view it holds has no filter
        /// attached.
        /// </summary>
        public ICollectionView KilometerAlignmentObjects { get; set; }
        public IEnumerable<TopoPointObject> PointObjects {
            get => this._PointObjects;
            set {
                this._PointObjects = value;
                this.NotifyPropertyChanged("PointObjects");
            }
        }

        /// <summary>
        /// The six name lists are filled once in the constructor; they are auto-properties, so
        /// replacing them later raises no PropertyChanged.
        /// </summary>
        public IEnumerable<string> AlignmentLabelSets { get; set; }
        public IEnumerable<string> AlignmentStyles { get; set; }
        public IEnumerable<string> ProfileLabelSets { get; set; }
        public IEnumerable<string> ProfileStyles { get; set; }
        public IEnumerable<string> PointStyles { get; set; }
        public IEnumerable<string> PointLabelStyles { get; set; }

        public string ImportPath {
            get => this._ImportPath;
            set {
                this._ImportPath = value;
                this.NotifyPropertyChanged("ImportPath");
            }
        }

        /// <summary>
        /// The filter setters raise no PropertyChanged; instead they call Refresh on
        /// AlignmentObjects, so the predicate reads the new value for every item.
        /// </summary>
        public string FilterProjectName {
            get => this._filterProjectName;
            set {
                this._filterProjectName = value;
                // AlignmentObjects is assigned in the constructor, so Refresh always has a view to
                // act on once construction has finished.
                this.AlignmentObjects.Refresh();
            }
        }
        /// <summary>
        /// Same pattern as FilterProjectName: the new text is stored before Refresh, because the
        /// predicate reads it from the property.
        /// </summary>
        public string FilterPhaseConstruction {
            get => this._filterPhaseConstruction;
            set {
                this._filterPhaseConstruction = value;
                this.AlignmentObjects.Refresh();
            }
        }
        /// <summary>
        /// Same pattern as the other two filters; an empty or null value means the demolition phase
        /// is not tested.
        /// </summary>
        public string FilterPhaseDemolition {
            get => this._filterPhaseDemolition;
            set {
                this._filterPhaseDemolition = value;
                this.AlignmentObjects.Refresh();
            }
        }
        /// <summary>
        /// The constructor sets the initial value from its PreSetType argument.
        /// </summary>
        public PivotMethodType PivotMethod {
            get => this._PivotMethod;
            set {
                this._PivotMethod = value;
                this.NotifyPropertyChanged("PivotMethod");
            }
        }
        /// <summary>
        /// The constructor sets the initial value from its PreSetcanttype argument.
        /// </summary>
        public AddhocCANTType CANTType {
            get => this._addhocCANTType;
            set {
                this._addhocCANTType = value;
                this.NotifyPropertyChanged("CANTType");
            }
        }

        /// <summary>
        /// Starts as Visible in the constructor.
        /// </summary>
        public Visibility IsFunctionAvailable {
            get => this._isFunctionAvailable;
            set {
                this._isFunctionAvailable = value;
                this.NotifyPropertyChanged("IsFunctionAvailable");
            }
        }
        #endregion Properties

        #region Events
        /// <summary>
        /// Raised through NotifyPropertyChanged by the notifying setters above.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ImportModel(CivilDocument currentDocument, PivotMethodType PreSetType, AddhocCANTType PreSetcanttype) {
            // Each list is read from the current document once, so styles added to the drawing
            // later do not show up until a new ImportModel is created.
            this.AlignmentStyles = CivilHelper.GetAlignmentStyleNames(currentDocument);
            this.AlignmentLabelSets = CivilHelper.GetAlignmentlabelSetNames(currentDocument);
            this.ProfileStyles = CivilHelper.GetProfileStyleNames(currentDocument);
            this.ProfileLabelSets = CivilHelper.GetProfilelabelSetNames(currentDocument);
            this.PointStyles = CivilHelper.GetPointStyleNames(currentDocument);
            this.PointLabelStyles = CivilHelper.GetPointLabelStyleNames(currentDocument);

            // Called before the collections are created, so the classification exists before any
            // objects are added.
            PointUDPHandling.CreateWelmeNoClassification(currentDocument);

            this.AlignmentCollection = new ObservableCollection<WelmeNoObject>();
            // GetDefaultView returns the same view for the same collection, so anything else that
            // takes the default view of AlignmentCollection shares this filter.
            this.AlignmentObjects = CollectionViewSource.GetDefaultView(this.AlignmentCollection);
            // The hide-and-show predicate, not FilterAlignment, decides what this view shows; it
            // runs for each item when the filter is set and again on every Refresh.
            this.AlignmentObjects.Filter = FilterAlignmentWithHideAndShow; // Filters the items in the CollectionViewSource

            this.KilometerAlignmentCollection = new ObservableCollection<WelmeNoObject>();
            // No filter is attached to this view, so it shows every item in
            // KilometerAlignmentCollection.
            this.KilometerAlignmentObjects = CollectionViewSource.GetDefaultView(this.KilometerAlignmentCollection);

            this.IsFunctionAvailable = Visibility.Visible;

            // These values are assigned through the setters, so PropertyChanged fires for both
            // properties.
            this.PivotMethod = PreSetType;
            this.CANTType = PreSetcanttype;
        }
        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// Make it possible to filter type objects using a filter predicate
        /// See <see href="http://stackoverflow.com/questions/3922700/filtering-with-icollectionview"/> for more details..
        /// </summary>
        private bool FilterAlignment(object o) {
            // Unlike FilterAlignmentWithHideAndShow, the name matches anywhere in the alignment
            // name (Contains), while phases match only as prefixes. This version has no "~"
            // inversion. The cast is outside the try, so an item that is not a WelmeNoObject
            // throws instead of being hidden.
            WelmeNoObject railObject = (WelmeNoObject)o;

            // A null PhaseConstruction, PhaseDemolition or Name on an item throws inside the try
            // and ends in the catch, which hides that item.
            try {
                // With no filter text at all, every item is shown.
                if(string.IsNullOrEmpty(this.FilterProjectName) && string.IsNullOrEmpty(this.FilterPhaseConstruction) && string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    return true;
                }
                // The branches below cover the remaining seven empty and non-empty combinations,
                // and each non-empty filter must match; for example, project filter "ab" keeps the
                // name "Track AB 1" because both sides are lowercased before Contains.
                if(string.IsNullOrEmpty(this.FilterProjectName) && string.IsNullOrEmpty(this.FilterPhaseConstruction) && !string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    // StartsWith here, so demolition filter "f2" keeps "F2-b" but not "XF2".
                    return railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                }
                if(string.IsNullOrEmpty(this.FilterProjectName) && !string.IsNullOrEmpty(this.FilterPhaseConstruction) && string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    return railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower());
                }
                if(string.IsNullOrEmpty(this.FilterProjectName) && !string.IsNullOrEmpty(this.FilterPhaseConstruction) && !string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    return railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower()) &&
                           railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                }
                if(!string.IsNullOrEmpty(this.FilterProjectName) && string.IsNullOrEmpty(this.FilterPhaseConstruction) && string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    return railObject.Name.ToLower().Contains(this.FilterProjectName.ToLower());
                }
                if(!string.IsNullOrEmpty(this.FilterProjectName) && string.IsNullOrEmpty(this.FilterPhaseConstruction) && !string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    return railObject.Name.ToLower().Contains(this.FilterProjectName.ToLower()) &&
                           railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                }
                if(!string.IsNullOrEmpty(this.FilterProjectName) && !string.IsNullOrEmpty(this.FilterPhaseConstruction) && string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    return railObject.Name.ToLower().Contains(this.FilterProjectName.ToLower()) &&
                           railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower());
                }
                if(!string.IsNullOrEmpty(this.FilterProjectName) && !string.IsNullOrEmpty(this.FilterPhaseConstruction) && !string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    return railObject.Name.ToLower().Contains(this.FilterProjectName.ToLower()) &&
                           railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower()) &&
                           railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                }

                return true;
            }
            catch {
                // Any exception hides the item rather than stopping the refresh of the whole view.
                return false;
            }
        }

        /// <summary>
        /// Similar to the <see cref="ImportModel.FilterAlignment"/> method, but now with a hide and show option.
        /// A filter value that starts with "~" hides the matching objects instead of showing them.
        /// </summary>
        private bool FilterAlignmentWithHideAndShow(object o)
        {
            // The cast is outside the try, so an item that is not a WelmeNoObject throws instead
            // of being hidden.
            WelmeNoObject railObject = (WelmeNoObject)o;

            try
            {
                // With all three filters empty, every item is shown.
                if(string.IsNullOrEmpty(this.FilterProjectName) && string.IsNullOrEmpty(this.FilterPhaseConstruction) && string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    return true;
                }

                #region For Demolition filter
                // Each region handles one combination of non-empty filters; within a region, each
                // filter that starts with "~" has that character removed and its prefix test
                // negated.
                if(string.IsNullOrEmpty(this.FilterProjectName) && string.IsNullOrEmpty(this.FilterPhaseConstruction) && !string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    if(this.FilterPhaseDemolition.ToLower().StartsWith("~")) // 0000 1.1.in.es.ex
                    {
                        // Example: "~f2" becomes "f2", so an item with PhaseDemolition "F2-b" is
                        // hidden and "F3" is shown; a filter of just "~" becomes "",
                        // StartsWith("") is always true, and every item is hidden.
                        return !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                    }
                    return railObject.PhaseDemolition.ToLower().StartsWith( // 1111 1.1.in.es.ex
                        this.FilterPhaseDemolition.ToLower());
                }
                #endregion For Demolition filter

                #region For Construction filter
                if(string.IsNullOrEmpty(this.FilterProjectName) && !string.IsNullOrEmpty(this.FilterPhaseConstruction) && string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    // The "~" test is done without ToLower here; the character has no case, so the
                    // result is the same as in the demolition branch.
                    if(this.FilterPhaseConstruction.StartsWith("~")) // 0000 1.1.in.es.ex
                    {
                        return !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1));
                    }
                    return railObject.PhaseConstruction.ToLower().StartsWith( // 1111 1.1.in.es.ex
                        this.FilterPhaseConstruction.ToLower());
                }
                #endregion For Construction filter

                #region For Construction and Demolition filter
                // Both phase filters are set: the four branches follow the four combinations of
                // "~" prefixes, and the final return handles the case where both are prefixed.
                if(string.IsNullOrEmpty(this.FilterProjectName) && !string.IsNullOrEmpty(this.FilterPhaseConstruction) && !string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    if(!this.FilterPhaseConstruction.StartsWith("~") && !this.FilterPhaseDemolition.StartsWith("~")) // 1111 1.1.in.es.ex
                    {
                        return railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower()) &&
                               railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                    }

                    // 1010 1.1.in.es.in
                    if(!this.FilterPhaseConstruction.StartsWith("~") && this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        // The demolition part is negated with its "~" removed, while the
                        // construction part must match as a prefix.
                        return railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower()) &&
                           !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                    }

                    // 0101 1.1.in.in.ex
                    if(this.FilterPhaseConstruction.StartsWith("~") && !this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        // The construction part is negated with its "~" removed, while the
                        // demolition part must match as a prefix.
                        return !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1)) &&
                               railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                    }

                    // 0000 1.1.in.in.in
                    return !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1)) &&
                           !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                }
                #endregion For Construction and Demolition filter

                #region For Naam filter
                // The name is matched with StartsWith here, unlike the Contains test in
                // FilterAlignment, so "ab" keeps "AB-12" but not "Track AB".
                if(!string.IsNullOrEmpty(this.FilterProjectName) && string.IsNullOrEmpty(this.FilterPhaseConstruction) && string.IsNullOrEmpty(this.FilterPhaseDemolition)) // 0001
                {
                    if(this.FilterProjectName.ToLower().StartsWith("~")) // 0000 1.1.in.es.ex
                    {
                        // Example: "~test" hides every name beginning with "test", "Test" or
                        // "TEST", because both sides are lowercased before the comparison.
                        return !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1));
                    }
                    return railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()); // 1110 2.1.in.es.ex
                }
                #endregion For Naam filter

                #region For Name and Demolition filter
                // Name and demolition filters are set: four branches for the four "~"
                // combinations, with the last return covering both prefixed.
                if(!string.IsNullOrEmpty(this.FilterProjectName) && string.IsNullOrEmpty(this.FilterPhaseConstruction) && !string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    if(!this.FilterProjectName.StartsWith("~") && !this.FilterPhaseDemolition.StartsWith("~")) // 1111 2.1.in.es.ex
                    {
                        return railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()) &&
                               railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                    }

                    // 1101 2.1.in.es.in
                    if(!this.FilterProjectName.StartsWith("~") && this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        return railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()) &&
                               !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                    }

                    // 0011 2.1.in.in.ex
                    if(this.FilterProjectName.StartsWith("~") && !this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        return !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1)) &&
                               railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                    }

                    // 0000 2.1.in.in.in
                    return !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1)) &&
                           !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                }
                #endregion For Name and Demolition filter

                #region For Name and Construction filter
                // Name and construction filters are set, following the same four-branch pattern as
                // the name and demolition region.
                if(!string.IsNullOrEmpty(this.FilterProjectName) && !string.IsNullOrEmpty(this.FilterPhaseConstruction) && string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    if(!this.FilterProjectName.StartsWith("~") && !this.FilterPhaseConstruction.StartsWith("~")) // 1111 2.1.in.es.ex
                    {
                        return  railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()) &&
                                railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower());
                    }

                    // 1011 2.1.in.es.in
                    if(!this.FilterProjectName.StartsWith("~") && this.FilterPhaseConstruction.StartsWith("~"))
                    {
                        return  railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()) &&
                                !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1));
                    }

                    // 0111 2.1.in.in.ex
                    if(this.FilterProjectName.StartsWith("~") && !this.FilterPhaseConstruction.StartsWith("~"))
                    {
                        return  !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1)) &&
                                railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower());
                    }

                    // 0000 2.1.in.in.in
                    return  !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1)) &&
                            !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1));
                   
                }
                #endregion For Name and Construction filter

                #region For Name, Construction and Demolition
                // All three filters are set: eight branches, one for each combination of "~"
                // prefixes, are checked in turn, and the final return covers all three prefixed.
                if(!string.IsNullOrEmpty(this.FilterProjectName) && !string.IsNullOrEmpty(this.FilterPhaseConstruction) && !string.IsNullOrEmpty(this.FilterPhaseDemolition))
                {
                    // 1111 3.1.in.es.ex
                    if(!this.FilterProjectName.StartsWith("~") && !this.FilterPhaseConstruction.StartsWith("~") && !this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        return  railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()) &&
                                railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower()) &&
                                railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                    }
                    // 1101 3.1.in.es.in
                    if(!this.FilterProjectName.StartsWith("~") && !this.FilterPhaseConstruction.StartsWith("~") && this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        return  railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()) &&
                                railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower()) &&
                                !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                    }
                    // 1011 3.1.in.in.ex
                    if(!this.FilterProjectName.StartsWith("~") && this.FilterPhaseConstruction.StartsWith("~") && !this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        return  railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()) &&
                                !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1)) &&
                                railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                    }
                    // 1001 3.1.in.in.in
                    if(!this.FilterProjectName.StartsWith("~") && this.FilterPhaseConstruction.StartsWith("~") && this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        return  railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower()) &&
                                !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1)) &&
                                !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                    }
                    // 0111 3.1.es.es.ex
                    if(this.FilterProjectName.StartsWith("~") && !this.FilterPhaseConstruction.StartsWith("~") && !this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        // Only the name filter is inverted here; both phase filters must match as
                        // prefixes.
                        return !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1)) &&
                               railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower()) &&
                               railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                    }
                    // 0101 3.1.es.es.in
                    if(this.FilterProjectName.StartsWith("~") && !this.FilterPhaseConstruction.StartsWith("~") && this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        return !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1)) &&
                               railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower()) &&
                               !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                    }
                    // 0011 3.1.in.in.ex
                    if(this.FilterProjectName.StartsWith("~") && this.FilterPhaseConstruction.StartsWith("~") && !this.FilterPhaseDemolition.StartsWith("~"))
                    {
                        return !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1)) &&
                               !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1)) &&
                               railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower());
                    }
                    // 0000 3.1.es.es.es
                    return !railObject.Name.ToLower().StartsWith(this.FilterProjectName.ToLower().Remove(0, 1)) &&
                           !railObject.PhaseConstruction.ToLower().StartsWith(this.FilterPhaseConstruction.ToLower().Remove(0, 1)) &&
                           !railObject.PhaseDemolition.ToLower().StartsWith(this.FilterPhaseDemolition.ToLower().Remove(0, 1));
                }
                #endregion For Name, Construction and Demolition

                return true;
            }
            catch {
                // As in FilterAlignment, an exception such as a null Name or phase hides the item.
                return false;
            }
        }

        /// <summary>
        /// Method that implements the <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        /// <param name="propertyName">Using <see cref="CallerMemberName"/> we get the name of the calling method as a reference.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
            // The event is raised only when at least one handler is attached; the setters pass the
            // property name explicitly, so the CallerMemberName default is not used by them.
            if(this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Private Methods
    }
}
