/*
 * Gathers one alignment record: its horizontal, vertical, cant and kilometer sub-alignments plus
 * display settings, which raise PropertyChanged so bound views follow edits. A record is built
 * from a name, from the split fields of a text line with project lookup, or from a Civil 3D
 * alignment. Entities then arrive either as text rows, routed by their first field in AddEntity,
 * or as Civil 3D objects through the Add methods. The Sort methods order entities by start
 * station. The Write methods emit tab-separated rows in list order with invariant-culture numbers.
 * For kilometer output, AddInitialHeights must run before writing so each row carries a profile
 * height.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using System.ComponentModel;
using Welmeno.Model.Properties;
using System.Globalization;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using System.Runtime.CompilerServices;

namespace Welmeno.Model.Common
{
    public class WelmeNoObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties. Each setter stores the value and raises
        /// PropertyChanged even when the value is unchanged.
        /// </summary>
        private string _Name;
        private int _Count;
        private string _Description;
        private bool _IsChecked;
        private bool _IsCheckedTangent;
        private string _AlignmentStyle;
        private string _AlignmentLabelSetStyle;
        private string _ProfileStyle;
        private string _ProfileLabelStyle;
        private ObjectId<LayerTableRecord> _AlignmentLayer;
        private string _phaseConstruction;
        private string _phaseDemolition;

        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
                NotifyPropertyChanged();
            }
        }

        public int Count
        {
            get
            {
                return _Count;
            }

            set
            {
                _Count = value;
                NotifyPropertyChanged();
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }

            set
            {
                _Description = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }

            set
            {
                _IsChecked = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsCheckedTangent
        {
            get
            {
                return _IsCheckedTangent;
            }

            set
            {
                _IsCheckedTangent = value;
                NotifyPropertyChanged();
            }
        }

        public string AlignmentStyle
        {
            get
            {
                return _AlignmentStyle;
            }

            set
            {
                _AlignmentStyle = value;
                NotifyPropertyChanged();
            }
        }

        public string AlignmentLabelSetStyle
        {
            get
            {
                return _AlignmentLabelSetStyle;
            }

            set
            {
                _AlignmentLabelSetStyle = value;
                NotifyPropertyChanged();
            }
        }

        public string ProfileStyle
        {
            get
            {
                return _ProfileStyle;
            }

            set
            {
                _ProfileStyle = value;
                NotifyPropertyChanged();
            }
        }

        public string ProfileLabelStyle
        {
            get
            {
                return _ProfileLabelStyle;
            }

            set
            {
                _ProfileLabelStyle = value;
                NotifyPropertyChanged();
            }
        }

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

        /// <summary>
        /// The four sub-alignment properties and ObjectProjectInfo are plain auto-properties, so
        /// replacing them raises no notification.
        /// </summary>
        public HorizontalAlignment Alignment
        {
            get;
            set;
        }

        public VerticalAlignment VerticalAlignment
        {
            get;
            set;
        }

        public CantAlignment CantAlignment
        {
            get;
            set;
        }

        public KilometerAlignment KilometerAlignment { get; set; }

        public WelmeNoObjectProjectInfo ObjectProjectInfo { get; set; }

        public string PhaseConstruction
        {
            get
            {
                return _phaseConstruction;
            }

            set
            {
                _phaseConstruction = value;
                NotifyPropertyChanged();
            }
        }

        public string PhaseDemolition
        {
            get
            {
                return _phaseDemolition;
            }

            set
            {
                _phaseDemolition = value;
                NotifyPropertyChanged();
            }
        }

        public WelmeNoObject(string name, string description, string alignmentStyle, string alignmentLabelSetStyle,string profilestyle)
        {
            // Every constructor reads HostApplicationServices.WorkingDatabase, so a drawing
            // database must be current when an object is created.
            AlignmentLayer = HostApplicationServices.WorkingDatabase.LayerZero;
            Alignment = new HorizontalAlignment(name, description);
            KilometerAlignment = new KilometerAlignment(name, description);
            VerticalAlignment = new VerticalAlignment(name);
            CantAlignment = new CantAlignment(name);
            // Name is taken from the built horizontal alignment rather than from the argument, so
            // both report the same name.
            Name = Alignment.Name;
            Description = description;
            IsChecked = true;
            IsCheckedTangent = true;
            AlignmentStyle = alignmentStyle;
            AlignmentLabelSetStyle = alignmentLabelSetStyle;
            ProfileStyle = profilestyle;
        }

        /// <summary>
        /// Expects split fields: index 1 holds "construction/demolition" phase numbers and index 2
        /// the name. Index 3 holds the gauge and index 4 the quality, both optional. An array with
        /// fewer than three entries throws at index 2.
        /// </summary>
        public WelmeNoObject(string[] elements, string alignmentStyle, string alignmentLabelSetStyle, string profilestyle, List<ProjectInfo> Projects)
        {
            // Created first because the phase, project, gauge and quality steps below fill it in.
            ObjectProjectInfo = new WelmeNoObjectProjectInfo();
            string _nameAlignment = elements[2];
            if (string.IsNullOrEmpty(elements[2]))
            {
                // Only the alignment name falls back to the resource text. The description and
                // project name below still use the raw, possibly empty, field.
                _nameAlignment = Resources.EmptyFolder;
            }
            string _descriptionAlignment = elements[2];
            AlignmentLayer = HostApplicationServices.WorkingDatabase.LayerZero;
            KilometerAlignment = new KilometerAlignment(_nameAlignment, _descriptionAlignment);
            VerticalAlignment = new VerticalAlignment(_nameAlignment);
            CantAlignment = new CantAlignment(_nameAlignment);
            Description = _descriptionAlignment;
            IsChecked = true;
            IsCheckedTangent = true;
            AlignmentStyle = alignmentStyle;
            AlignmentLabelSetStyle = alignmentLabelSetStyle;
            ProfileStyle = profilestyle;

            // Construction Demolition
            ObjectProjectInfo.PhaseConstructionNumber = elements[1].GetUntilOrEmpty();
            // Field 1 is split at its first slash, so "12/7" gives "12" and "7". A value with no
            // slash, such as "12", or one starting with a slash, such as "/7", leaves both numbers
            // empty.
            ObjectProjectInfo.PhaseDemolitionNumber = elements[1].GetAfterOrEmpty();

            //  Projekt Name from Description
            ObjectProjectInfo.ProjectName = elements[2];

            // Number 3
            if (elements.Length >= 4)
            {
                // A missing field 3 or 4 becomes an empty string, never null, so later code can
                // rely on a string.
                ObjectProjectInfo.Gauge = elements[3];
            }
            else
            {
                ObjectProjectInfo.Gauge = "";
            }

            // Number 4
            if (elements.Length >= 5)
            {
                ObjectProjectInfo.Quality = elements[4];
            }
            else
            {
                ObjectProjectInfo.Quality = "";
            }

            // Check if Project is in Project Database if yes get the Project
            ObjectProjectInfo.ProjectInfo = Projects.Where(p => p.Name == ObjectProjectInfo.ProjectName).FirstOrDefault();
            // The project match is by exact, case-sensitive name. With duplicate names the first
            // project in the list wins, and a null list makes the LINQ call throw.
            if (ObjectProjectInfo.ProjectInfo != null)
            {
                // Get Construction and Demolition Phase and project
                ObjectProjectInfo.PhaseConstruction = ObjectProjectInfo.ProjectInfo.Phases.Where(p => int.TryParse(ObjectProjectInfo.PhaseConstructionNumber, out int number) && p.Number == number).FirstOrDefault();
                // The TryParse sits inside the predicate, so a number that is not an integer, such
                // as an empty string, matches no phase and the phase stays null.
                ObjectProjectInfo.PhaseDemolition = ObjectProjectInfo.ProjectInfo.Phases.Where(p => int.TryParse(ObjectProjectInfo.PhaseDemolitionNumber, out int number) && p.Number == number).FirstOrDefault();

                // Check Phases and write them
                if (ObjectProjectInfo.PhaseConstruction != null)
                {
                    // Shown as number, dash, description, so phase 12 becomes "12-" followed by
                    // its description.
                    PhaseConstruction = ObjectProjectInfo.PhaseConstruction.Number.ToString() +  "-" + ObjectProjectInfo.PhaseConstruction.Description;
                }
                else
                {
                    // "0" means the project is known but has no phase with this number, or the
                    // field gives no number.
                    PhaseConstruction = "0";
                }

                if(ObjectProjectInfo.PhaseDemolition != null)
                {
                    PhaseDemolition = ObjectProjectInfo.PhaseDemolition.Number.ToString() + "-" + ObjectProjectInfo.PhaseDemolition.Description;
                }
                else
                {
                    PhaseDemolition = "0";
                }
            }
            else
            {
                // With no known project, the raw number strings from field 1 are shown as they
                // are, and may be empty.
                PhaseConstruction = ObjectProjectInfo.PhaseConstructionNumber;
                PhaseDemolition = ObjectProjectInfo.PhaseDemolitionNumber;
            }

            // Aligment aktuell erzeugen mit dem namen
            Alignment = new HorizontalAlignment(_nameAlignment, _descriptionAlignment,ObjectProjectInfo.ProjectInfo, ObjectProjectInfo.PhaseConstruction,ObjectProjectInfo.PhaseDemolition, ObjectProjectInfo.Gauge,ObjectProjectInfo.Quality);
            // The horizontal alignment is built last because it needs the resolved project, both
            // phases, gauge and quality. Name is set only after this.
            Name = Alignment.Name;
        }
        /// <summary>
        /// Builds from an existing Civil 3D alignment. IsCheckedTangent, the style strings, the
        /// phases and ObjectProjectInfo keep their field defaults here.
        /// </summary>
        public WelmeNoObject(Alignment alignment)
        {
            AlignmentLayer = HostApplicationServices.WorkingDatabase.LayerZero;
            Alignment = new HorizontalAlignment(alignment.Name, alignment.Description);
            KilometerAlignment = new KilometerAlignment(alignment.Name, alignment.Description);
            VerticalAlignment = new VerticalAlignment(alignment.Name);
            CantAlignment = new CantAlignment(alignment.Name);
            Name = Alignment.Name;
            Description = alignment.Description;
            IsChecked = true;
        }
        /// <summary>
        /// Routes a text row by its first field, case-sensitively. "D", "C" and "R" go to the
        /// kilometer alignment when IsKilometerAlignment is set, and to the horizontal alignment
        /// otherwise. "d" and "c" go to the vertical profile, "Q" to cant, and "/" to the kilometer
        /// alignment with its third argument true. Any other identifier is ignored, and an empty
        /// array throws.
        /// </summary>
        public void AddEntity(string[] EntityString, string LineNumber,bool IsKilometerAlignment = false)
        {
            string _entityIdentifier = EntityString[0];
            if ((_entityIdentifier == "D" || _entityIdentifier == "C" || _entityIdentifier == "R")&& IsKilometerAlignment)
            {
                KilometerAlignment.AddEntity(EntityString, LineNumber.ToString(), false);
            }
            else if (_entityIdentifier == "D" || _entityIdentifier == "C" || _entityIdentifier == "R")
            {
                Alignment.AddEntity(EntityString, LineNumber.ToString());
            }
            // Vertical Alignment
            else if (_entityIdentifier == "d" || _entityIdentifier == "c")
            {
                VerticalAlignment.AddEntity(EntityString, LineNumber.ToString());
            }
            // CANT Alignment
            else if (_entityIdentifier == "Q")
            {
                CantAlignment.AddEntity(EntityString, LineNumber.ToString());
            }
            else if (_entityIdentifier == "/")
            {
                KilometerAlignment.AddEntity(EntityString, LineNumber.ToString(),true);
            }
        }

        public void AddAlignmentEntities(List<AlignmentCurve> Curves)
        {
            foreach (AlignmentCurve entity in Curves)
            {
                // Only lines, arcs and spirals are kept. Other curve kinds are skipped here,
                // whereas the kilometer version below takes every curve.
                if (entity is AlignmentLine || entity is AlignmentArc || entity is AlignmentSpiral)
                {
                    Alignment.AddEntity(entity);
                }
            }
        }

        public void AddAlignmentSubEntities(List<AlignmentSubEntity> Curves)
        {
            foreach (AlignmentSubEntity subentity in Curves)
            {
                Alignment.AddEntity(subentity);
            }
        }

        public void AddProfileEntities(List<ProfileEntity> entities)
        {
            foreach (ProfileEntity entity in entities)
            {
                VerticalAlignment.AddEntity(entity);
            }
        }

        public void AddCANTEntities(Alignment alignment)
        {
            CantAlignment.AddEntity(alignment);
        }



        public void SortAlignmentEntities()
        {
            // LINQ orderby is a stable sort, so entities with equal start stations keep the order
            // they were added in.
            var sortedlist = from s in Alignment.Entities
                             orderby s.StartStation
                             select s;
            // A new list replaces the old one, so any reference held to the previous list no
            // longer tracks this alignment.
            Alignment.Entities = sortedlist.ToList();
            return;
        }

        /// <summary>
        /// Writes one row per entity in the current list order: prefix, easting, northing, azimuth,
        /// length, start radius and end radius. Invariant culture keeps "." as the decimal
        /// separator on any locale.
        /// </summary>
        public void WriteAlignmentEntities(StreamWriter sw)
        {
            foreach (TopoAlignmentEntity entity in Alignment.Entities)
            {
                {
                    sw.WriteLine(entity.Prefix + "\t" + entity.Easting.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.Northing.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                        entity.Azimuth.ToString(System.Globalization.CultureInfo.InvariantCulture)  + "\t" + entity.Length.ToString(System.Globalization.CultureInfo.InvariantCulture)  +
                        "\t" +entity.StartRadius.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.EndRadius.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                }
        }

        /// <summary>
        /// Fields: prefix, station, length, gradient, radius, altitude. As in the horizontal
        /// writer, an exception here stops the loop.
        /// </summary>
        public void WriteProfileEntities(StreamWriter sw)
        {
            // Rows follow list order; unlike the horizontal and kilometer lists, this one has no
            // sort step here.
            foreach (VerticalAlignmentEntity entity in VerticalAlignment.Entities)
            {
                //c       567.158511507718          -70.3570644134490          8.492       14.880     
                
                sw.WriteLine(entity.Prefix +"\t"+ entity.Station.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t"+entity.Length.ToString(System.Globalization.CultureInfo.InvariantCulture)+
                    "\t"+ entity.Gradient.ToString(System.Globalization.CultureInfo.InvariantCulture)+"\t"+entity.Radius.ToString(System.Globalization.CultureInfo.InvariantCulture)+"\t"+entity.Altitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Writes one row per cant entity: prefix, Metraege, length, start cant, end cant and
        /// speed.
        /// </summary>
        public void WriteCANTEntities(StreamWriter sw)
        {
            foreach (CantAlignmentEntity entity in CantAlignment.Entities)
            {
                sw.WriteLine(entity.Prefix + "\t" + entity.Metraege.ToString(CultureInfo.InvariantCulture) + "\t" + entity.Length.ToString(CultureInfo.InvariantCulture) +
                    "\t" + entity.StartCant.ToString(CultureInfo.InvariantCulture) + "\t" + entity.EndCant.ToString(CultureInfo.InvariantCulture) + "\t" + entity.Speed.ToString(CultureInfo.InvariantCulture));
            }
        }

        //Kilometrieung Alignment & Sprungstellen
        public void AddKilometerAlignmentEntities(List<AlignmentCurve> Curves)
        {
            foreach (AlignmentCurve entity in Curves)
            {
                    KilometerAlignment.AddEntity(entity);
            }
        }

        public void AddKilometerAlignmentSubEntities(List<AlignmentSubEntity> Curves)
        {
            foreach (AlignmentSubEntity subentity in Curves)
            {
                    KilometerAlignment.AddEntity(subentity);
            }   
        }

        /// <summary>
        /// Station equations are added to the same list as the curves, so
        /// SortKilometerAlignmentEntities interleaves jumps with curves by start station.
        /// </summary>
        public void AddMilageJumpsEntities(StationEquationCollection Jumps)
        {
            foreach (StationEquation entity in Jumps)
            {
                KilometerAlignment.AddEntity(entity);
            }
        }

        public void SortKilometerAlignmentEntities()
        {
            var sortedlist = from s in KilometerAlignment.Entities
                             orderby s.StartStation
                             select s;
            KilometerAlignment.Entities = sortedlist.ToList();
            return;
        }

        /// <summary>
        /// Each entity's HeightAtBeginning becomes the profile elevation at its start station. This
        /// must run before WriteKilometerAlignmentEntities, which writes that height.
        /// </summary>
        public void AddInitialHeights(Profile profile)
        {
            foreach (TopoKilometerAlignmentEntity entity in KilometerAlignment.Entities)
            {
                entity.HeightAtBeginning = profile.ElevationAt(entity.StartStation);
            }
        }

        public void WriteKilometerAlignmentEntities(StreamWriter sw)
        {
            foreach (TopoKilometerAlignmentEntity entity in KilometerAlignment.Entities)
            {
                // Ordinary rows carry prefix, station, height, left and right band, easting,
                // northing, azimuth, length and start radius. End radius is appended only when it
                // is a number, giving 11 fields instead of 10.
                if (entity.Type != TopoAlignmentEntityType.MilageJump)
                {
                    if (Double.IsNaN(entity.EndRadius) == true)
                    {
                        sw.WriteLine(entity.Prefix + "\t" + entity.StartStation.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.HeightAtBeginning.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                       entity.LeftBand.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.RightBand.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                       entity.Easting.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.Northing.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                       entity.Azimuth.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.Length.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                       "\t" + entity.StartRadius.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sw.WriteLine(entity.Prefix + "\t" + entity.StartStation.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.HeightAtBeginning.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                       entity.LeftBand.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.RightBand.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                       entity.Easting.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.Northing.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                       entity.Azimuth.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.Length.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                       "\t" + entity.StartRadius.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.EndRadius.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    // Mileage jump rows hold just four fields: prefix, incoming station, outgoing
                    // station and grade.
                    sw.WriteLine(entity.Prefix + "\t" + entity.MilageJump.Incoming.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.MilageJump.Outgoing.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + entity.MilageJump.Grade.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        
        #region private helper functions
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Count setter raises the
        /// event for "Count" without passing it.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion



    }

    /// <summary>
    /// Extension methods that split a string at the first separator, used to divide the phase field
    /// into construction and demolition numbers.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// Returns the text before the first stopAt. A null or blank text, a missing separator, or
        /// a separator at position 0 gives an empty string, so "12/7" gives "12" and "/7" gives "".
        /// </summary>
        public static string GetUntilOrEmpty(this string text, string stopAt = "/")
        {
            if (!String.IsNullOrWhiteSpace(text))
            {
                int charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

                if (charLocation > 0)
                {
                    return text.Substring(0, charLocation);
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns everything after the first stopAt, so "12/7/3" gives "7/3". The same cases give
        /// an empty string. The result starts one character past the separator's start, so only a
        /// one-character stopAt is fully skipped.
        /// </summary>
        public static string GetAfterOrEmpty(this string text, string stopAt = "/")
        {
            if (!String.IsNullOrWhiteSpace(text))
            {
                int charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

                if (charLocation > 0)
                {
                    return text.Substring(charLocation +1);
                }
            }

            return String.Empty;
        }
    }
}
