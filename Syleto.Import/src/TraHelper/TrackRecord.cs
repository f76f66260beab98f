/*
 * Holds one element of a track alignment: signed start and end radius, start point, tangent angle,
 * chainage, a numeric element id, length, start and end cant, and derived end values. The id
 * drives interpretation: GetEntityType sorts it into line, arc, spiral or station jump,
 * GetCivilSpiralType picks the Civil 3D spiral form, and GetSyletoSpiralID maps a Civil 3D spiral
 * back to an id. Other helpers convert angles, turn signed radii into magnitudes with zero as
 * infinite, and read turn direction from radius signs.
 */
#region using
using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
#endregion

namespace Syleto.Import.TraHelper
{
    public class TrackRecord
    {
        #region Public Properties
        /// <summary>
        /// Signed radii: zero means straight and the sign gives the turn direction, as read by
        /// IsClockwise.
        /// </summary>
        public double startRadius;
        public double endRadius;
        public double Y;
        public double X;
        public double tangentAngle;
        public double chainage;
        /// <summary>
        /// Element code; the constructors cast it from int, so a value outside short's range wraps
        /// unless checked arithmetic is on.
        /// </summary>
        public short id;
        public double length;
        public double startCant;
        public double endCant;
        public float c;
        public bool IsAdded;
        /// <summary>
        /// RawStation is set by two constructors and the End values only by the longest one;
        /// IsClockWise, RadiusIn and RadiusOut are not set in this class and stay false and zero
        /// unless callers fill them.
        /// </summary>
        public bool IsClockWise { get; set; }
        public double RadiusIn { get; set; }
        public double RadiusOut { get; set; }
        public double RawStation { get; set; }
        public Point2d EndPoint { get; set; }
        public double EndDirection { get; set; }
        public double EndJumpedStation { get; set; }
        #endregion
        #region Constructors
        public TrackRecord()
        {
            this.startRadius = 0.0;
            this.endRadius = 0.0;
            this.Y = 0.0;
            this.X = 0.0;
            this.tangentAngle = 0.0;
            this.chainage = 0.0;
            this.id = 0;
            this.length = 0.0;
            this.startCant = 0.0;
            this.endCant = 0.0;
            this.c = 0f;
        }

        public TrackRecord(double radiusIn, double radiusOut, double startX, double startY, double startangle, double station, int iD, double Length, double StartCANT, double EndCANT, double rawStation, Point2d endPoint, double endAngle, double endJumpStation)
        {
            this.startRadius = radiusIn;
            this.endRadius = radiusOut;
            this.Y = startY;
            this.X = startX;
            this.tangentAngle = startangle;
            this.chainage = station;
            this.id = (short)iD;
            this.length = Length;
            this.startCant = StartCANT;
            this.endCant = EndCANT;
            this.c = 0f;
            this.RawStation = rawStation;
            this.EndPoint = endPoint;
            this.EndDirection = endAngle;
            this.EndJumpedStation = endJumpStation;
        }
        public TrackRecord(double radiusIn, double radiusOut, double startX, double startY, double startangle, double station, int iD)
        {
            this.startRadius = radiusIn;
            this.endRadius = radiusOut;
            this.Y = startY;
            this.X = startX;
            this.tangentAngle = startangle;
            this.chainage = station;
            this.id = (short)iD;
            this.length = 0.0;
            this.startCant = 0.0;
            this.endCant = 0.0;
            this.c = 0f;
        }

        /// <summary>
        /// Radii and angle stay zero here, so GetRadiusIn and GetRadiusOut return infinity and
        /// IsClockwise returns true.
        /// </summary>
        public TrackRecord (int iD,double x,double y,double station, double Length, double rawStation)
        {
            this.startRadius = 0.0;
            this.endRadius = 0.0;
            this.Y = y;
            this.X = x;
            this.tangentAngle = 0.0;
            this.chainage =station;
            this.id = (short)iD;
            this.length = Length;
            this.startCant = 0.0;
            this.endCant = 0.0;
            this.c = 0f;
            this.RawStation = rawStation;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Ids 0 and 5 both map to Line; every id outside 0 to 11 is NotValid.
        /// </summary>
        public TraEntityType GetEntityType()
        {
            switch(this.id)
            {
                case 0:
                    return TraEntityType.Line;
                case 1:
                    return TraEntityType.Arc;
                case 5:
                    return TraEntityType.Line;
                case 6:
                    return TraEntityType.StationJump;
                case 2:
                case 3:
                case 4:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                    return TraEntityType.Spiral;
                default:
                    return TraEntityType.NotValid;
            }
            
        }

        /// <summary>
        /// Ids 3 and 7 share JapaneseCubic and 4 and 8 share Bloss; any other id, including line
        /// and arc ids, falls back to Clothoid, so the result is meaningful only for ids
        /// GetEntityType reports as Spiral.
        /// </summary>
        public SpiralType GetCivilSpiralType()
        {
            switch (this.id)
            {
                case 2:
                    return SpiralType.Clothoid;
                case 3:
                    return SpiralType.JapaneseCubic;
                case 4:
                    return SpiralType.Bloss;
                case 7:
                    return SpiralType.JapaneseCubic;
                case 8:
                    return SpiralType.Bloss;
                case 9:
                    return SpiralType.SineHalfWaveDiminishTangent;
                case 10:
                    return SpiralType.BiQuadratic;
                case 11:
                    return SpiralType.Sinusoidal;
                default:
                    return SpiralType.Clothoid;
            }
            
        }
        /// <summary>
        /// Not an exact inverse of GetCivilSpiralType: ids 7 and 8 are never produced, and
        /// CubicParabola and unknown types become 2. Example: id 7 gives JapaneseCubic, which maps
        /// back to 3.
        /// </summary>
        public static int GetSyletoSpiralID(SpiralType type)
        {
            switch (type)
            {
                case SpiralType.Clothoid:
                    return 2;
                case SpiralType.CubicParabola:
                    return 2;
                case SpiralType.SineHalfWaveDiminishTangent:
                    return 9;
                case SpiralType.Bloss:
                    return 4;
                case SpiralType.Sinusoidal:
                    return 11;
                case SpiralType.BiQuadratic:
                    return 10;
                case SpiralType.JapaneseCubic:
                    return 3;
                default:
                    return 2;

            }
        }
        /// <summary>
        /// Computes a = π/2 − tangentAngle and applies at most one full-turn correction, so the
        /// result lies in [0, 2π) only for tangentAngle in (−7π/2, 5π/2]. Example: 0 gives π/2; π
        /// gives −π/2, corrected to 3π/2.
        /// </summary>
        public double GetAngle()
        {
            double a = (Math.PI / 2.0) - this.tangentAngle;
            if (a >= 2.0 * Math.PI)
                a -= 2.0 * Math.PI;
            else if (a < 0.0)
                a += 2.0 * Math.PI;

            return a;
        }

        /// <summary>
        /// Same formula on an AutoCAD angle; since π/2 − (π/2 − x) = x, passing GetAngle's result
        /// back returns the original tangent angle whenever it was in [0, 2π).
        /// </summary>
        public double GetTraAngle(double autocadangle)
        {
            double a = (Math.PI / 2.0) - (autocadangle);
            if (a >= 2.0 * Math.PI)
                a -= 2.0 * Math.PI;
            else if (a < 0.0)
                a += 2.0 * Math.PI;

            return a;
        }
        /// <summary>
        /// True when neither radius is negative, so a straight with both radii zero also counts as
        /// clockwise. Example: 500/0 gives true, 300/−300 gives false.
        /// </summary>
        public bool IsClockwise()
        {
            if (!(this.startRadius < 0.0) && !(this.endRadius < 0.0))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Zero stands for an infinite radius; otherwise the sign is dropped. Example: −800 gives
        /// 800, 0 gives positive infinity.
        /// </summary>
        public double GetRadiusIn()
        {
            if (this.startRadius != 0)
                return Math.Abs(this.startRadius);
            else
                return Double.PositiveInfinity;
        }
        public double GetRadiusOut()
        {
            if (this.endRadius != 0)
                return Math.Abs(this.endRadius);
            else
                return Double.PositiveInfinity;
        } 
        #endregion

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator in any locale; values are printed
        /// space-separated in declaration order, Y before X.
        /// </summary>
        public override string ToString()
        {
            string strRecord = $"{this.startRadius.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"   {this.endRadius.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"    {this.Y.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"    {this.X.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"     {this.tangentAngle.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"     {this.chainage.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"     {this.id.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"      {this.length.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"      {this.startCant.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"      {this.endCant.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
                $"      {this.c.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
            return strRecord;
        }
    }
}
