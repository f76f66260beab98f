/*
 * Holds one element of a vertical profile, either a straight grade or a circular curve, in a plane
 * where X is station and Y is elevation. It is built either from a split text row or from a Civil
 * 3D ProfileEntity, and both paths store Gradient per mille (grade × 1000) and the curve side as
 * the sign of Radius. The text constructor also sets StartPoint, Theta and, for grades, EndPoint;
 * the ProfileEntity constructor sets none of these, so callers must supply them before any
 * geometry method runs. The CalculatePI methods then fill PIPOINT and EndPoint, and for arcs
 * ArcLength, using temporary AutoCAD Line, Circle and Arc objects that are disposed within the
 * same call.
 */
using System;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCAD.Extensions.Geometry;


namespace Welmeno.Model.Common
{
    public class VerticalAlignmentEntity
    {
        public string Prefix { get; set; }

        public VerticalAlignmentEntityType Type { get; set; }

        public double Station { get; set; }

        public double Length { get; set; }

        /// <summary>
        /// Set only by the CalculatePIThroughTheComplexMethod overloads, from the arc they build.
        /// </summary>
        public double ArcLength { get; set; }

        /// <summary>
        /// Per mille: a grade of 0.02 is stored as 20, and CalculateEndOrPVIPoint turns it back
        /// into an angle with atan(Gradient/1000).
        /// </summary>
        public double Gradient { get; set; }

        /// <summary>
        /// Signed radius. Entities built from a profile store crest curves as negative; the
        /// geometry takes the side of the circle centre from the sign and the size from Math.Abs(Radius).
        /// </summary>
        public double Radius { get; set; }

        public double Altitude { get; set; }

        public int EntityID { get; set; }

        public Point2d StartPoint { get; set; }

        public Point2d EndPoint { get; set; }

        public int InternalEntityID { get; set; }

        /// <summary>
        /// Angle of the incoming grade in radians. Only CalculateEndOrPVIPoint sets it, so it stays
        /// 0 for entities made from a ProfileEntity unless a caller assigns it.
        /// </summary>
        public double Theta { get; set; }

        /// <summary>
        /// Intersection point of the tangents, written by the CalculatePI methods only.
        /// </summary>
        public Point2d PIPOINT { get; set; }


        public string LineNumber { get; set; }


        /// <summary>
        /// The row must hold at least six fields in this order: prefix, station, length, gradient,
        /// radius and altitude. Numbers are parsed with the invariant culture, so "." is the
        /// decimal separator, and text that is not a number throws.
        /// </summary>
        public VerticalAlignmentEntity(string[] alignmentEntitystring, int entityID,string lineNumber)
        {
            LineNumber = lineNumber;

            Prefix = alignmentEntitystring[0];
            // Prefix keeps the raw text, but any prefix other than "d" or "c" is typed as
            // StraightLined.
            Type = GetVerticalAlignmentEntityType(alignmentEntitystring[0]);
            Station = Convert.ToDouble(alignmentEntitystring[1], System.Globalization.CultureInfo.InvariantCulture);
            Length = Convert.ToDouble(alignmentEntitystring[2], System.Globalization.CultureInfo.InvariantCulture);
            Gradient = Convert.ToDouble(alignmentEntitystring[3], System.Globalization.CultureInfo.InvariantCulture);
            Radius = Convert.ToDouble(alignmentEntitystring[4], System.Globalization.CultureInfo.InvariantCulture);
            Altitude = Convert.ToDouble(alignmentEntitystring[5], System.Globalization.CultureInfo.InvariantCulture);
            StartPoint=new Point2d (Station ,Altitude);
            EntityID = entityID;
            // Runs after StartPoint and Gradient are set because it reads both. It fills Theta for
            // every type but EndPoint only for straight grades.
            CalculateEndOrPVIPoint();
        }

        /// <summary>
        /// Only Circular and Tangent entities fill the properties; any other entity type leaves
        /// every property at its default.
        /// </summary>
        public VerticalAlignmentEntity(ProfileEntity profileEntity)
        { 
        if (profileEntity.EntityType == ProfileEntityType.Circular)
        {
            SetValuesForCircularArc(profileEntity);
        }
        else if (profileEntity.EntityType == ProfileEntityType.Tangent)
        {
            SetValuesForTangent(profileEntity);
        }

        }

        private void SetValuesForTangent(ProfileEntity e)
        {
            Prefix = "d";

            Type = VerticalAlignmentEntityType.StraightLined;

            var tangentEntity = (ProfileTangent)e;

            // All values are rounded to 5 decimals.
            Station = Math.Round(e.StartStation,5);

            Length = Math.Round(e.Length,5);

            // Multiplied by 1000 to match the per-mille gradients of text rows.
            Gradient = Math.Round(tangentEntity.Grade*1000,5);

            Radius = 0;

            Altitude = Math.Round(e.StartElevation,5);

        }

        private void SetValuesForCircularArc(ProfileEntity e)
        {
            Prefix = "c";
            Type = VerticalAlignmentEntityType.Arcc;

            var cEntity = (ProfileCircular)e;

            Station = Math.Round(e.StartStation, 5);

            Length = Math.Round(e.Length, 5);

            // The incoming grade is stored, because the curve geometry starts along this direction
            // at StartPoint.
            Gradient = Math.Round(cEntity.GradeIn*1000, 5);

            Radius = Math.Round(cEntity.Radius,5);

            // A crest is stored with a negative radius, which puts the circle centre below the
            // incoming grade.
            if (cEntity.CurveType == VerticalCurveType.Crest)
                Radius = -Radius;

            Altitude = Math.Round( e.StartElevation,5);
        }

        /// <summary>
        /// For a grade, Length is laid along the slope. For example, start (100, 50), Length 200
        /// and Gradient 20 give Theta ≈ 0.019997 and EndPoint ≈ (299.96, 54.00).
        /// </summary>
        private void CalculateEndOrPVIPoint()
        {
            Theta = Math.Atan(Gradient/1000);
            if (Type == VerticalAlignmentEntityType.StraightLined)
            {

                var dirToEnd = Vector2d.XAxis;
                dirToEnd = dirToEnd.RotateBy(Theta);
                var dispToEnd = dirToEnd.MultiplyBy(Length);
                EndPoint = StartPoint.Add(dispToEnd);
            }

        }
        /// <summary>
        /// Draws one line along this entity's grade and one along NextEntity's grade from its
        /// start, and intersects them to get the PI. NextEntity.Theta must already be set. EndPoint
        /// is then moved onto the next entity's start, which replaces the value from
        /// CalculateEndOrPVIPoint.
        /// </summary>
        public void CalculatePIThroughSimpleAlgorithm(VerticalAlignmentEntity NextEntity)
        {

            var p1 = StartPoint;
            var dir1 = Vector2d.XAxis;
            dir1 =  dir1 .RotateBy (Theta);
            var p1_End = p1.Add(dir1.MultiplyBy(Length));


            using var l1 = new Line(StartPoint.To3d(), p1_End.To3d());


            var p2 = NextEntity.StartPoint;

            var dir2 = Vector2d.XAxis;
            dir2 = dir2.RotateBy(NextEntity.Theta);
            var p2_End = p2.Add(dir2.MultiplyBy(Length));



            using var l2 = new Line(NextEntity.StartPoint.To3d(), p2_End.To3d());


            var PIInterSection = CivilAlignment.GetIntersectionPointExtended(l1, l2);


            PIPOINT= PIInterSection.To2d();

            EndPoint = NextEntity.StartPoint;
        }
        public void CalculatePIThroughTheComplexMethod()
        {
            // The circle centre is placed at Radius along the left normal of the incoming grade:
            // above it for a sag, below it for a crest (negative radius).
            var dirToCircleCenter = Vector3d.XAxis.RotateBy(Theta + Math.PI / 2, Vector3d.ZAxis);
            // A positive (sag) Radius places the centre above the grade and a negative (crest) one
            // below it. With Theta 0 and Radius -1000, the centre is 1000 below StartPoint.
            var dispToCircleCenter = dirToCircleCenter.MultiplyBy(Radius);
            var circleCenter = StartPoint.To3d().Add(dispToCircleCenter);

            //jeheti circle
            using var c1 = new Circle();
            c1.Radius = Math.Abs(Radius);
            c1.Center = circleCenter;


            //taraz khat horizontal=>ayandeye biray khate horizontal de empty istgah

            var P1 = StartPoint.Add(Vector2d.XAxis.MultiplyBy(Length));
            // P1 is Length away horizontally, so here Length is a station span. A 100-unit
            // vertical line at that station is crossed with the circle to get the curve's end
            // elevation.
            var P2 = P1.Add(Vector2d.YAxis.MultiplyBy(100));
            using var endStationLine = new Line(P1.To3d(), P2.To3d());

            //eshtrak taraz khat ba anyeye estegah mozod az taraf
            var endStationIntersection = CivilAlignment.GetIntersectionPointExtended(endStationLine, c1, StartPoint.To3d(), true).To2d();

            // X is kept exactly at the end station, and only Y comes from the intersection.
            EndPoint = new Point2d(P1.X, endStationIntersection.Y);

            var start_Angle = circleCenter.To2d().GetVectorTo(StartPoint).Angle;
            var End_Angle = circleCenter.To2d().GetVectorTo(EndPoint).Angle;
            Arc cur = null;
            // The arc runs counterclockwise from its start angle, so the smaller of the two
            // radius-vector angles goes first.
            if (End_Angle > start_Angle)
            {
                 cur = new Arc(circleCenter, Math.Abs(Radius), start_Angle, End_Angle);

            }
            else
            {
                cur = new Arc(circleCenter, Math.Abs(Radius), End_Angle, start_Angle);
            }
            // The tangent length is T = R·tan(Δ/2). With R 1000 and Δ 0.04 rad, T ≈ 20.003, and
            // the PI lies that far from StartPoint along the incoming grade.
            var finalOffsetDistance = Math.Abs(Math.Abs(Radius) * Math.Tan(cur .TotalAngle/ 2));
            var dirOffset_distance = Vector2d.XAxis;
            dirOffset_distance = dirOffset_distance.RotateBy(Theta);
            var dispOffset_Distance=dirOffset_distance.MultiplyBy(finalOffsetDistance);
            var offsetPoint = StartPoint.Add(dispOffset_Distance);

            PIPOINT = offsetPoint;
            // Equals R·Δ, which is 40 for the example above.
            ArcLength = cur .Length ;
            // cur is not in a using declaration, so it is disposed here.
            cur.Dispose();
        }
        /// <summary>
        /// Same construction as the parameterless overload, but StartPoint is replaced first, so
        /// the centre, EndPoint and PI all derive from the given point.
        /// </summary>
        public void CalculatePIThroughTheComplexMethod(Point2d  startPoint)
        {
            StartPoint = startPoint;
            var dirToCircleCenter = Vector3d.XAxis.RotateBy(Theta + Math.PI / 2, Vector3d.ZAxis);
            var dispToCircleCenter = dirToCircleCenter.MultiplyBy(Radius);
            var circleCenter = StartPoint.To3d().Add(dispToCircleCenter);

            //jeheti circle
            using var c1 = new Circle();
            c1.Radius = Math.Abs(Radius);
            c1.Center = circleCenter;


            //taraz khat horizontal=>ayandeye biray khate horizontal de empty istgah

            var P1 = StartPoint.Add(Vector2d.XAxis.MultiplyBy(Length));
            var P2 = P1.Add(Vector2d.YAxis.MultiplyBy(100));
            using var endStationLine = new Line(P1.To3d(), P2.To3d());

            //eshtrak taraz khat ba anyeye estegah mozod az taraf
            var endStationIntersection = CivilAlignment.GetIntersectionPointExtended(endStationLine, c1, StartPoint.To3d(), true).To2d();

            EndPoint = new Point2d(P1.X, endStationIntersection.Y);

            var start_Angle = circleCenter.To2d().GetVectorTo(StartPoint).Angle;
            var End_Angle = circleCenter.To2d().GetVectorTo(EndPoint).Angle;
            Arc cur = null;
            if (End_Angle > start_Angle)
            {
                cur = new Arc(circleCenter, Math.Abs(Radius), start_Angle, End_Angle);

            }
            else
            {
                cur = new Arc(circleCenter, Math.Abs(Radius), End_Angle, start_Angle);
            }
            var finalOffsetDistance = Math.Abs(Math.Abs(Radius) * Math.Tan(cur.TotalAngle / 2));
            var dirOffset_distance = Vector2d.XAxis;
            dirOffset_distance = dirOffset_distance.RotateBy(Theta);
            var dispOffset_Distance = dirOffset_distance.MultiplyBy(finalOffsetDistance);
            var offsetPoint = StartPoint.Add(dispOffset_Distance);

            PIPOINT = offsetPoint;
            ArcLength = cur.Length;
            cur.Dispose();
        }
        /// <summary>
        /// EndStation is absolute. With StartPoint.X 500 and EndStation 540, the vertical line sits
        /// at 540, and Length is not used.
        /// </summary>
        public void CalculatePIThroughTheComplexMethod(double EndStation)
        {
            var dirToCircleCenter = Vector3d.XAxis.RotateBy(Theta + Math.PI / 2, Vector3d.ZAxis);
            var dispToCircleCenter = dirToCircleCenter.MultiplyBy(Radius);
            var circleCenter = StartPoint.To3d().Add(dispToCircleCenter);

            //jeheti circle
            using var c1 = new Circle();
            c1.Radius = Math.Abs(Radius);
            c1.Center = circleCenter;


            //taraz khat horizontal=>ayandeye biray khate horizontal de empty istgah

            var P1 = StartPoint.Add(Vector2d.XAxis.MultiplyBy(EndStation-StartPoint.X));
            var P2 = P1.Add(Vector2d.YAxis.MultiplyBy(100));
            using var endStationLine = new Line(P1.To3d(), P2.To3d());

            //eshtrak taraz khat ba anyeye estegah mozod az taraf
            var endStationIntersection = CivilAlignment.GetIntersectionPointExtended(endStationLine, c1, StartPoint.To3d(), true).To2d();

            EndPoint = new Point2d(P1.X, endStationIntersection.Y);

            var start_Angle = circleCenter.To2d().GetVectorTo(StartPoint).Angle;
            var End_Angle = circleCenter.To2d().GetVectorTo(EndPoint).Angle;
            Arc cur = null;
            if (End_Angle > start_Angle)
            {
                cur = new Arc(circleCenter, Math.Abs(Radius), start_Angle, End_Angle);

            }
            else
            {
                cur = new Arc(circleCenter, Math.Abs(Radius), End_Angle, start_Angle);
            }
            var finalOffsetDistance = Math.Abs(Math.Abs(Radius) * Math.Tan(cur.TotalAngle / 2));
            var dirOffset_distance = Vector2d.XAxis;
            dirOffset_distance = dirOffset_distance.RotateBy(Theta);
            var dispOffset_Distance = dirOffset_distance.MultiplyBy(finalOffsetDistance);
            var offsetPoint = StartPoint.Add(dispOffset_Distance);

            PIPOINT = offsetPoint;
            ArcLength = cur.Length;
            cur.Dispose();
        }
        /// <summary>
        /// The match is case-sensitive. "D", null and any other text all fall to StraightLined.
        /// </summary>
        public static VerticalAlignmentEntityType GetVerticalAlignmentEntityType(string entityType)
        {
            switch (entityType)
            {
                case "d":
                    return VerticalAlignmentEntityType.StraightLined;
                case "c":
                    return VerticalAlignmentEntityType.Arcc;
                default: return VerticalAlignmentEntityType.StraightLined;
            }
        }

        /// <summary>
        /// Gives the enum name, for example "Arcc".
        /// </summary>
        public override string ToString()
        {
            return Type.ToString();
        }
    }

    /// <summary>
    /// StraightLined pairs with the "d" prefix and Arcc with "c".
    /// </summary>
    public enum VerticalAlignmentEntityType
    {
        StraightLined,
        Arcc
    }
    public enum TopoAlignmentEntityType
    {
        StraightLineD,
        ArcC,
        TransitionCurveR,
        MilageJump
    }
}
