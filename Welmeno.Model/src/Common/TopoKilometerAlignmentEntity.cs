/*
 * Turns kilometre-file rows, Civil 3D alignment curves and sub-entities, and station equations
 * into alignment elements. Each element holds a start height and left and right band widths next
 * to the base geometry, or it holds a chainage jump. Text rows come in two forms: four fields for
 * a jump, or nine to eleven fields for geometry. For curves and sub-entities, the base constructor
 * fills the fields in its own convention first. This class's private overloads then overwrite
 * them, setting height and bands to 0 and giving lines and arcs a NaN end radius.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Linq;

namespace Welmeno.Model.Common
{
    /// <summary>
    /// Kilometre-file element: a station, height and band widths ahead of the geometry, or a
    /// chainage jump.
    /// </summary>
    public class TopoKilometerAlignmentEntity : TopoAlignmentEntity
    {
        /// <summary>
        /// Start height, read from field index 2 of the geometry row; every curve and sub-entity
        /// conversion sets it to 0.
        /// </summary>
        public double HeightAtBeginning { get; set; }
        /// <summary>
        /// Read from field index 3 of the geometry row; 0 when built from a curve or sub-entity.
        /// </summary>
        public double LeftBand { get; set; }
        /// <summary>
        /// Read from field index 4 of the geometry row; 0 when built from a curve or sub-entity.
        /// </summary>
        public double RightBand { get; set; }
        /// <summary>
        /// Set only by the four-field jump row and by an increasing station equation; every other
        /// constructor leaves it null.
        /// </summary>
        public MilageJump MilageJump { get; set; }

        /// <summary>
        /// Mileage-jump form: prefix, old chainage, new chainage, jump length; a parse error is
        /// swallowed and MilageJump stays null.
        /// </summary>
        public TopoKilometerAlignmentEntity(string[] alignmentEntitystring) : base(alignmentEntitystring)
        {
            // A short array or a non-numeric field throws inside here and is swallowed, so nothing
            // after the failing line runs.
            try
            {
                // Type is set before any number is parsed, so a row that fails to parse still
                // carries its type. Prefix is not assigned in this form and stays null.
                this.Type = GetAlignmentEntityType(alignmentEntitystring[0]);
                double oldMilage = Convert.ToDouble(alignmentEntitystring[1], System.Globalization.CultureInfo.InvariantCulture);
                double newMilage = Convert.ToDouble(alignmentEntitystring[2], System.Globalization.CultureInfo.InvariantCulture);
                double mjLength = Convert.ToDouble(alignmentEntitystring[3], System.Globalization.CultureInfo.InvariantCulture);
                this.MilageJump = new MilageJump(oldMilage, newMilage, mjLength);
                this.IsAlreadyAdded = false;
                // Set only after all three numbers parse, so a failed row keeps false here.
                this.IsKilometerAlignmentEntity = true;
            }
            catch
            {

            }
        }

        /// <summary>
        /// The base constructor parses these same fields in the seven-field layout first, so it
        /// needs at least seven entries, and every value it sets is overwritten here.
        /// </summary>
        public TopoKilometerAlignmentEntity(string[] alignmentEntitystring,int entityID,string lineNumber) : base(alignmentEntitystring,entityID,lineNumber)
        {
            this.Prefix = alignmentEntitystring[0];
            this.Type = GetAlignmentEntityType(alignmentEntitystring[0]);
            // The fields shift by four against the base layout, so the value the base took as
            // easting is really the station. Index 8 is read, so at least nine fields are needed.
            this.StartStation = Convert.ToDouble(alignmentEntitystring[1], System.Globalization.CultureInfo.InvariantCulture);
            this.HeightAtBeginning = Convert.ToDouble(alignmentEntitystring[2], System.Globalization.CultureInfo.InvariantCulture);
            this.LeftBand = Convert.ToDouble(alignmentEntitystring[3], System.Globalization.CultureInfo.InvariantCulture);
            this.RightBand = Convert.ToDouble(alignmentEntitystring[4], System.Globalization.CultureInfo.InvariantCulture);
            this.Easting = Convert.ToDouble(alignmentEntitystring[5], System.Globalization.CultureInfo.InvariantCulture);
            this.Northing = Convert.ToDouble(alignmentEntitystring[6], System.Globalization.CultureInfo.InvariantCulture);
            this.Azimuth = Convert.ToDouble(alignmentEntitystring[7], System.Globalization.CultureInfo.InvariantCulture);
            this.Length = Convert.ToDouble(alignmentEntitystring[8], System.Globalization.CultureInfo.InvariantCulture);
            this.StartRadius = 0;
            this.EndRadius = 0;

            // Ten fields give one radius used at both ends, eleven give separate start and end
            // radii, and any other count leaves the element without curvature.
            if(alignmentEntitystring.Count() == 10)
            {
                this.StartRadius = Convert.ToDouble(alignmentEntitystring[9], System.Globalization.CultureInfo.InvariantCulture);
                this.EndRadius = this.StartRadius;

            }
            else if(alignmentEntitystring.Count() == 11)
            {
                this.StartRadius = Convert.ToDouble(alignmentEntitystring[9], System.Globalization.CultureInfo.InvariantCulture);
                this.EndRadius = Convert.ToDouble(alignmentEntitystring[10], System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                this.StartRadius = 0;
                this.EndRadius = 0;
            }
            // EntityID and LineNumber were already set by the base constructor; LineNumber is kept
            // from there.
            this.EntityID = entityID;
            this.IsAlreadyAdded = false;
            // Both values are derived again because the base built them from indices 1 to 3, which
            // in this layout hold station, height and left band. Example: 50 gon gives 50 * PI /
            // 200 = PI / 4.
            this.StartPoint = new Point3d(this.Easting, this.Northing, 0);
            this.AzimuthAngleRadians = this.Azimuth * (Math.PI / 200.0);
            this.IsKilometerAlignmentEntity = true;

        }

        /// <summary>
        /// Repeats the assignments the base constructor already made with the same arguments.
        /// </summary>
        public TopoKilometerAlignmentEntity(string prefix, TopoAlignmentEntityType type, double easting, double northing, double azimuth, double length, double startRadius, double endRadius, int entityID, double startStation) : base(prefix, type,  easting,  northing,  azimuth,  length,  startRadius,  endRadius,  entityID,  startStation)
        {
            this.Prefix = prefix;
            this.Type = type;
            this.Easting = easting;
            this.Northing = northing;
            this.Azimuth = azimuth;
            this.Length = length;
            this.StartRadius = startRadius;
            this.EndRadius = endRadius;
            this.EntityID = entityID;
            this.StartStation = startStation;
        }

        /// <summary>
        /// The base constructor has already filled the fields; this pass overwrites them in the
        /// kilometre layout.
        /// </summary>
        public TopoKilometerAlignmentEntity(AlignmentCurve curve) : base(curve)
        {
            // Dispatch uses the entity-type enum, while the base uses type tests. A curve that
            // matches none of the three keeps the values the base set.
            if (curve.EntityType == AlignmentEntityType.Line)
            {
                // Inside this class the call binds to the private overload below, not to the base
                // one. Unlike the base line and arc versions, it does not catch exceptions.
                this.SetValuesForLine(curve);
            }
            else if (curve.EntityType == AlignmentEntityType.Arc)
            {
                this.SetValuesForArc(curve);
            }
            else if (curve.EntityType == AlignmentEntityType.Spiral)
            {
                this.SetValuesForSpiral(curve);
            }
        }

        /// <summary>
        /// Neither this path nor the base sub-entity path sets EntityID, so it stays 0.
        /// </summary>
        public TopoKilometerAlignmentEntity(AlignmentSubEntity curve) : base(curve)
        {
            if (curve.SubEntityType == AlignmentSubEntityType.Line)
            {
                this.SetValuesForLine(curve);
            }
            else if(curve.SubEntityType == AlignmentSubEntityType.Arc)
            {
                this.SetValuesForArc(curve);
            }
            else if (curve.SubEntityType == AlignmentSubEntityType.Spiral)
            {
                this.SetValuesForSpiral(curve);
            }
        }

        /// <summary>
        /// Only increasing station equations become a chainage jump; any other kind leaves every
        /// field at its default.
        /// </summary>
        public TopoKilometerAlignmentEntity(StationEquation stationEquation) : base(stationEquation)
        {
            // A station equation of any other type also leaves IsKilometerAlignmentEntity false
            // and MilageJump null.
            if (stationEquation.EquationType == StationEquationType.Increasing)
            {
                this.SetValuesForMilageJump(stationEquation);
            }
        }

        private void SetValuesForLine(AlignmentCurve curve)
        {
            this.Prefix = "D";
            this.Type = TopoAlignmentEntityType.StraightLineD;
            AlignmentLine line = (AlignmentLine)curve;
            // StartStation comes from the curve itself, so the element keeps Civil 3D chainage
            // rather than a parsed one.
            this.StartStation = line.StartStation;
            this.HeightAtBeginning = 0;
            this.LeftBand = 0;
            this.RightBand = 0;
            // Coordinates are rounded to five decimals, so 1234.567891 becomes 1234.56789.
            this.Easting = Math.Round(curve.StartPoint.X, 5);
            this.Northing = Math.Round(curve.StartPoint.Y, 5);
            // Direction is in radians; PI gives PI * 200 / PI = 200 gon.
            this.Azimuth = Math.Round((line.Direction * 200) / Math.PI, 5);
            this.Length = Math.Round(curve.Length, 5);
            this.StartRadius = 0;
            // NaN, not 0, marks an end radius that is not given, unlike the base class, which
            // stores 0.
            this.EndRadius = Double.NaN;
            this.EntityID = curve.EntityId;
        }

        private void SetValuesForArc(AlignmentCurve curve)
        {
            this.Prefix = "C";
            this.Type = TopoAlignmentEntityType.ArcC;
            AlignmentArc arc = (AlignmentArc)curve;
            bool clockwise = arc.Clockwise;
            this.StartStation = arc.StartStation;
            this.HeightAtBeginning = 0;
            this.LeftBand = 0;
            this.RightBand = 0;
            this.Easting = Math.Round(arc.StartPoint.X, 5);
            this.Northing = Math.Round(arc.StartPoint.Y, 5);
            this.Azimuth = Math.Round((arc.StartDirection * 200) / Math.PI, 5);
            this.Length = Math.Round(arc.Length, 5);
            if (clockwise)
            {
                // Example: a radius of 250 stays 250 when clockwise and becomes -250 when
                // counter-clockwise.
                this.StartRadius = Math.Round(arc.Radius, 5);
            }
            else
            {
                this.StartRadius = Math.Round(arc.Radius * -1, 5);
            }
            // An arc here carries only a start radius; the end is marked NaN.
            this.EndRadius = Double.NaN;
            this.EntityID = curve.EntityId;
        }

        private void SetValuesForSpiral(AlignmentCurve curve)
        {
            this.Prefix = "R";
            this.Type = TopoAlignmentEntityType.TransitionCurveR;
            AlignmentSpiral spiral = (AlignmentSpiral)curve;
            this.StartStation = spiral.StartStation;
            this.HeightAtBeginning = 0;
            this.LeftBand = 0;
            this.RightBand = 0;
            this.Easting = Math.Round(spiral.StartPoint.X, 5);
            this.Northing = Math.Round(spiral.StartPoint.Y, 5);
            this.Azimuth = Math.Round((spiral.StartDirection * 200) / Math.PI, 5);
            this.Length = Math.Round(spiral.Length, 5);
            // Example: an infinite RadiusIn and a RadiusOut of 300 give a start radius of 0 and an
            // end radius of 300. A left-hand spiral then turns the end radius into -300.
            if (Double.IsInfinity(spiral.RadiusIn))
            {
                this.StartRadius = 0;
            }
            else
            {
                this.StartRadius = Math.Round(spiral.RadiusIn, 5);
            }
            // The spiral end radius is a number or 0, never NaN, unlike the line and arc
            // overloads.
            if (Double.IsInfinity(spiral.RadiusOut))
            {
                this.EndRadius = 0;
            }
            else
            {
                this.EndRadius = Math.Round(spiral.RadiusOut, 5);
            }
            if (spiral.Direction.Equals(SpiralDirectionType.DirectionLeft))
            {
                this.StartRadius = this.StartRadius * -1;
                this.EndRadius = this.EndRadius * -1;
            }
            // IsKilometerAlignmentEntity is not set on any curve path, so it keeps its default of
            // false.
            this.EntityID = curve.EntityId;
        }

        private void SetValuesForMilageJump(StationEquation equation)
        {
            // "/" is the prefix that the base type lookup maps back to MilageJump, so the element
            // reads the same way as a parsed jump row.
            this.Prefix = "/";
            this.Type = TopoAlignmentEntityType.MilageJump;
            // The jump sits at the back chainage. Example: back 1200, ahead 1250 gives
            // StartStation 1200 and MilageJump(1200, 1250, 0).
            this.StartStation = equation.StationBack;
            // The jump length is always 0 when it comes from a station equation.
            this.MilageJump = new MilageJump(equation.StationBack, equation.StationAhead, 0);
        }

        /// <summary>
        /// EntityID is not set here, so it keeps the value the base constructor gave it.
        /// </summary>
        private void SetValuesForLine(AlignmentSubEntity curve)
        {
            this.Prefix = "D";
            this.Type = TopoAlignmentEntityType.StraightLineD;
            // The cast needs the sub-entity to really be a line. The constructor only calls this
            // for the Line sub-entity type, which keeps the cast valid.
            AlignmentSubEntityLine line = (AlignmentSubEntityLine)curve;
            this.StartStation = line.StartStation;
            this.HeightAtBeginning = 0;
            this.LeftBand = 0;
            this.RightBand = 0;
            this.Easting = Math.Round(curve.StartPoint.X, 5);
            this.Northing = Math.Round(curve.StartPoint.Y, 5);
            this.Azimuth = Math.Round((line.Direction * 200) / Math.PI, 5);
            this.Length = Math.Round(curve.Length, 5);
            this.StartRadius = 0;
            // The same NaN end-radius convention as the curve overload.
            this.EndRadius = Double.NaN;
        }

        /// <summary>
        /// Clockwise gives a positive radius, counter-clockwise a negative one.
        /// </summary>
        private void SetValuesForArc(AlignmentSubEntity curve)
        {
            this.Prefix = "C";
            this.Type = TopoAlignmentEntityType.ArcC;
            AlignmentSubEntityArc arc = (AlignmentSubEntityArc)curve;
            bool clockwise = arc.Clockwise;
            this.StartStation = arc.StartStation;
            this.HeightAtBeginning = 0;
            this.LeftBand = 0;
            this.RightBand = 0;
            this.Easting = Math.Round(arc.StartPoint.X, 5);
            this.Northing = Math.Round(arc.StartPoint.Y, 5);
            // StartDirection in radians is turned into gon and rounded to five decimals, as for
            // curves.
            this.Azimuth = Math.Round((arc.StartDirection * 200) / Math.PI, 5);
            this.Length = Math.Round(arc.Length, 5);
            if (clockwise)
            {
                this.StartRadius = Math.Round(arc.Radius, 5);
            }
            else
            {
                this.StartRadius = Math.Round(arc.Radius * -1, 5);
            }
            // Only the start radius carries the size and sign of the arc.
            this.EndRadius = Double.NaN;
        }

        private void SetValuesForSpiral(AlignmentSubEntity curve)
        {
            this.Prefix = "R";
            this.Type = TopoAlignmentEntityType.TransitionCurveR;
            AlignmentSubEntitySpiral spiral = (AlignmentSubEntitySpiral)curve;
            this.StartStation = spiral.StartStation;
            this.HeightAtBeginning = 0;
            this.LeftBand = 0;
            this.RightBand = 0;
            this.Easting = Math.Round(spiral.StartPoint.X, 5);
            this.Northing = Math.Round(spiral.StartPoint.Y, 5);
            this.Azimuth = Math.Round((spiral.StartDirection * 200) / Math.PI, 5);
            this.Length = Math.Round(spiral.Length, 5);
            // Infinity is mapped to 0 before the sign flip, so a straight end never turns into
            // negative infinity.
            if (Double.IsInfinity(spiral.RadiusIn))
            {
                this.StartRadius = 0;
            }
            else
            {
                this.StartRadius = Math.Round(spiral.RadiusIn, 5);
            }
            if (Double.IsInfinity(spiral.RadiusOut))
            {
                this.EndRadius = 0;
            }
            else
            {
                this.EndRadius = Math.Round(spiral.RadiusOut, 5);
            }
            // A left-hand spiral flips the sign, as in the base class.
            if (spiral.Direction.Equals(SpiralDirectionType.DirectionLeft))
            {
                this.StartRadius = this.StartRadius * -1;
                this.EndRadius = this.EndRadius * -1;
            }
        }

        /// <summary>
        /// Only the type name is returned, so elements with different geometry print the same.
        /// </summary>
        public override string ToString()
        {
            return this.Type.ToString();
        }
    }
}
