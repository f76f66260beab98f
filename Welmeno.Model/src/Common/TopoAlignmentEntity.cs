/*
 * Holds one horizontal alignment element (a straight line, arc, transition spiral or mileage jump)
 * in a common form: start coordinates, azimuth in gon, length, and signed start and end radii.
 * Values come from a parsed text record, from explicit arguments, or from a Civil 3D
 * AlignmentCurve or AlignmentSubEntity. The two Civil 3D constructors dispatch on the runtime type
 * to a matching SetValuesFor method. Those methods round coordinates, lengths, radii and azimuth
 * to five decimals and convert radians to gon as value * 200 / π. They also encode turning
 * direction as the radius sign: positive for clockwise and negative for counter-clockwise or
 * left-hand.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using System;

namespace Welmeno.Model.Common
{
    public class TopoAlignmentEntity
    {
        /// <summary>
        /// Prefix is the record code as read or assigned, and Type is its parsed meaning; the two
        /// can disagree when an unknown prefix falls back to StraightLineD.
        /// </summary>
        public string Prefix { get; set; }
        public TopoAlignmentEntityType Type { get; set; }
        public double Easting { get; set; }
        public double Northing { get; set; }
        /// <summary>
        /// Azimuth is in gon, where a full turn is 400; AzimuthAngleRadians holds the same angle in
        /// radians.
        /// </summary>
        public double Azimuth { get; set; }
        public double Length { get; set; }
        public double StartRadius { get; set; }
        public double EndRadius { get; set; }
        public int EntityID { get; set; }
        public int InterEntityID { get; set; }
        public bool IsAlreadyAdded { get; set; }
        /// <summary>
        /// StartPoint and AzimuthAngleRadians are filled only by the string-array constructor that
        /// takes an ID; the other constructors leave them at their defaults.
        /// </summary>
        public Point3d StartPoint { get; set; }
        public double AzimuthAngleRadians { get; set; }
        public double StartStation { get; set; }
        public bool IsKilometerAlignmentEntity { get; set; }
        public string LineNumber { get; set; }

        public TopoAlignmentEntity(string[] alignmentEntitystring)
        {
        }
        public TopoAlignmentEntity(StationEquation stationEquation) { }

        /// <summary>
        /// Expects at least seven fields in the order prefix, easting, northing, azimuth in gon,
        /// length, start radius, end radius, and ignores any extra fields. Numbers are parsed with
        /// the invariant culture, so a decimal point is required, and a missing field or unparsable
        /// number throws instead of defaulting.
        /// </summary>
        public TopoAlignmentEntity(string[] alignmentEntitystring,int entityID,string lineNumber)
        {
            this.Prefix = alignmentEntitystring[0];
            this.Type = GetAlignmentEntityType(alignmentEntitystring[0]);
            this.Easting = Convert.ToDouble(alignmentEntitystring[1], System.Globalization.CultureInfo.InvariantCulture);
            this.Northing = Convert.ToDouble(alignmentEntitystring[2], System.Globalization.CultureInfo.InvariantCulture);
            this.Azimuth = Convert.ToDouble(alignmentEntitystring[3], System.Globalization.CultureInfo.InvariantCulture);
            this.Length = Convert.ToDouble(alignmentEntitystring[4], System.Globalization.CultureInfo.InvariantCulture);
            this.StartRadius = Convert.ToDouble(alignmentEntitystring[5], System.Globalization.CultureInfo.InvariantCulture);
            this.EndRadius = Convert.ToDouble(alignmentEntitystring[6], System.Globalization.CultureInfo.InvariantCulture);
            this.EntityID = entityID;
            this.IsAlreadyAdded = false;
            // The start point is placed in the plane z = 0.
            this.StartPoint = new Point3d(this.Easting, this.Northing, 0);
            // Gon to radians: an azimuth of 100 gon gives 100 * π / 200 = π/2.
            this.AzimuthAngleRadians = this.Azimuth * (Math.PI / 200.0);
            this.LineNumber = lineNumber;

        }

        /// <summary>
        /// Copies the arguments exactly as given, with no rounding or unit conversion, so the
        /// azimuth must already be in gon.
        /// </summary>
        public TopoAlignmentEntity(string prefix, TopoAlignmentEntityType type, double easting, double northing, double azimuth, double length, double startRadius, double endRadius, int entityID,double startStation)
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
        /// Checks the three curve kinds in turn; a curve of any other type sets nothing, leaving
        /// every field at its default.
        /// </summary>
        public TopoAlignmentEntity(AlignmentCurve curve)
        {
            if (curve is AlignmentLine)
            {
                this.SetValuesForLine(curve);
            }
            else if (curve is AlignmentArc)
            {
                this.SetValuesForArc(curve);
            }
            else if (curve is AlignmentSpiral)
            {
                this.SetValuesForSpiral(curve);
            }
        }

        public TopoAlignmentEntity(AlignmentSubEntity curve)
        {
            if (curve is AlignmentSubEntityLine)
            {
                this.SetValuesForLine(curve);
            }
            else if (curve is AlignmentSubEntityArc)
            {
                this.SetValuesForArc(curve);
            }
            else if (curve is AlignmentSubEntitySpiral)
            {
                this.SetValuesForSpiral(curve);
            }
        }

        /// <summary>
        /// Any exception from the cast or a property read is swallowed, so fields assigned before
        /// the failure keep their values and the rest stay at their defaults.
        /// </summary>
        private void SetValuesForLine(AlignmentCurve curve)
        {
            try
            {
                this.Prefix = "D";
                this.Type = TopoAlignmentEntityType.StraightLineD;
                AlignmentLine line = (AlignmentLine)curve;
                this.Easting = Math.Round(curve.StartPoint.X, 5);
                this.Northing = Math.Round(curve.StartPoint.Y, 5);
                this.Length = Math.Round(curve.Length, 5);
                this.StartRadius = 0;
                this.EndRadius = 0;
                // Direction is in radians; for example, π/4 becomes (π/4 * 200) / π = 50 gon.
                this.Azimuth = Math.Round((line.Direction * 200) / Math.PI, 5);
                this.StartStation = curve.StartStation;
                this.EntityID = curve.EntityId;
            }
            catch
            {

            }
        }

        private void SetValuesForArc(AlignmentCurve curve)
        {
            try
            {
                this.Prefix = "C";
                this.Type = TopoAlignmentEntityType.ArcC;
                AlignmentArc arc = (AlignmentArc)curve;
                this.Easting = Math.Round(curve.StartPoint.X, 5);
                this.Northing = Math.Round(curve.StartPoint.Y, 5);
                this.Length = Math.Round(curve.Length, 5);
                // An arc has a single radius, so start and end get the same value; a
                // counter-clockwise arc of radius 250 gives -250 for both.
                if (arc.Clockwise)
                {
                    this.StartRadius = Math.Round(arc.Radius, 5);
                }
                else
                {
                    this.StartRadius = Math.Round(arc.Radius * -1, 5);
                }
                if (arc.Clockwise)
                {
                    this.EndRadius = Math.Round(arc.Radius, 5);
                }
                else
                {
                    this.EndRadius = Math.Round(arc.Radius * -1, 5);
                }
                this.Azimuth = Math.Round((arc.StartDirection * 200) / Math.PI, 5);
                this.StartStation = curve.StartStation;
                this.EntityID = curve.EntityId;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Unlike the line and arc conversions, this one has no try/catch, so a failure here
        /// propagates out of the constructor.
        /// </summary>
        private void SetValuesForSpiral(AlignmentCurve curve)
        {
            this.Prefix = "R";
            this.Type = TopoAlignmentEntityType.TransitionCurveR;
            var spiral = (AlignmentSpiral)curve;
            this.Easting = Math.Round(curve.StartPoint.X, 5);
            this.Northing = Math.Round(curve.StartPoint.Y, 5);
            this.Length = Math.Round(curve.Length, 5);
            // An infinite radius marks a straight end and is stored as 0; for example, RadiusIn
            // infinite and RadiusOut 500 give 0 and 500 before the sign step.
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
            // A left-hand (counter-clockwise) spiral flips the sign after rounding, so a 0 stays 0 and a
            // finite radius becomes negative.
            if (spiral.Direction.Equals(SpiralDirectionType.DirectionLeft))
            {
                this.StartRadius = this.StartRadius * -1;
                this.EndRadius = this.EndRadius * -1;
            }
            this.Azimuth = Math.Round((spiral.StartDirection * 200) / Math.PI, 5);
            this.StartStation = curve.StartStation;
            this.EntityID = curve.EntityId;
        }

        /// <summary>
        /// Uses the same mapping as the AlignmentCurve overload, but has no try/catch and does not
        /// set EntityID, which stays 0.
        /// </summary>
        private void SetValuesForLine(AlignmentSubEntity curve)
        {
            this.Prefix = "D";
            this.Type = TopoAlignmentEntityType.StraightLineD;
            AlignmentSubEntityLine line = (AlignmentSubEntityLine)curve;
            this.Easting = Math.Round(curve.StartPoint.X, 5);
            this.Northing = Math.Round(curve.StartPoint.Y, 5);
            this.Length = Math.Round(curve.Length, 5);
            this.StartRadius = 0;
            this.EndRadius = 0;
            this.Azimuth = Math.Round((line.Direction * 200) / Math.PI, 5);
            this.StartStation = curve.StartStation;
        }

        /// <summary>
        /// Clockwise gives positive radii and counter-clockwise gives negative ones, as for whole
        /// curves; exceptions propagate and EntityID stays 0.
        /// </summary>
        private void SetValuesForArc(AlignmentSubEntity curve)
        {
            this.Prefix = "C";
            this.Type = TopoAlignmentEntityType.ArcC;
            AlignmentSubEntityArc arc = (AlignmentSubEntityArc)curve;
            this.Easting = Math.Round(curve.StartPoint.X, 5);
            this.Northing = Math.Round(curve.StartPoint.Y, 5);
            this.Length = Math.Round(curve.Length, 5);
            if (arc.Clockwise)
            {
                this.StartRadius = Math.Round(arc.Radius, 5);
            }
            else
            {
                this.StartRadius = Math.Round(arc.Radius * -1, 5);
            }
            if (arc.Clockwise)
            {
                this.EndRadius = Math.Round(arc.Radius, 5);
            }
            else
            {
                this.EndRadius = Math.Round(arc.Radius * -1, 5);
            }
            this.Azimuth = Math.Round((arc.StartDirection * 200) / Math.PI, 5);
            this.StartStation = curve.StartStation;
        }

        /// <summary>
        /// Mirrors the AlignmentCurve spiral conversion, including 0 for infinite radii and the
        /// sign flip for left-hand spirals; EntityID stays 0.
        /// </summary>
        private void SetValuesForSpiral(AlignmentSubEntity curve)
        {
            this.Prefix = "R";
            this.Type = TopoAlignmentEntityType.TransitionCurveR;
            AlignmentSubEntitySpiral spiral = (AlignmentSubEntitySpiral)curve;
            this.Easting = Math.Round(curve.StartPoint.X, 5);
            this.Northing = Math.Round(curve.StartPoint.Y, 5);
            this.Length = Math.Round(curve.Length, 5);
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
            if (spiral.Direction.Equals(SpiralDirectionType.DirectionLeft))
            {
                this.StartRadius = this.StartRadius * -1;
                this.EndRadius = this.EndRadius * -1;
            }
            this.Azimuth = Math.Round((spiral.StartDirection * 200) / Math.PI, 5);
            this.StartStation = curve.StartStation;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so any other string, including lower-case letters
        /// or null, falls to the default branch and yields StraightLineD.
        /// </summary>
        public static TopoAlignmentEntityType GetAlignmentEntityType(string entityType)
        {
            switch (entityType)
            {
                case "D":
                    return TopoAlignmentEntityType.StraightLineD;
                case "C":
                    return TopoAlignmentEntityType.ArcC;
                case "R":
                    return TopoAlignmentEntityType.TransitionCurveR;
                case "/":
                    return TopoAlignmentEntityType.MilageJump;
                default:
                    return TopoAlignmentEntityType.StraightLineD;
            }
        }

        /// <summary>
        /// Returns only the enum name, for example "ArcC", with no coordinates.
        /// </summary>
        public override string ToString()
        {
            return this.Type.ToString();
        }
    }
}
