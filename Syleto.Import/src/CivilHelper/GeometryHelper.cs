/*
 * Finds where two directed lines cross in plan. GetPIPoint turns each point and angle into a
 * segment running ApproximateLength both ways along that angle, then has GetIntersectionPoint
 * intersect the two segments with both extended. GetIntersectionPoint gathers every crossing of
 * two entities and returns the one nearest to a reference point, or the farthest one. Any failure
 * returns the origin.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace Syleto.Import.CivilHelper
{
    public class GeometryHelper
    {
        public static Point3d GetPIPoint(Point3d StartPoint, double StartAngle, Point3d EndPoint, double EndAngle, double ApproximateLength)
        {
            // Angles are radians measured from the X axis about Z. For example, StartAngle 0,
            // length 100 and start (0,0) give a segment from (100,0) to (-100,0).
            Vector3d vect = Vector3d.XAxis;
            vect = vect.RotateBy(StartAngle, Vector3d.ZAxis);
            Vector3d vect1 = vect.MultiplyBy(ApproximateLength);
            vect = Vector3d.XAxis;
            vect = vect.RotateBy(StartAngle, Vector3d.ZAxis);
            Vector3d vect2 = vect.MultiplyBy(-ApproximateLength);
            Point3d point1 = StartPoint.Add(vect1);
            Point3d point2 = StartPoint.Add(vect2);
            using Line LineSt = new(point1, point2);
            vect = Vector3d.XAxis;
            vect = vect.RotateBy(EndAngle, Vector3d.ZAxis);
            Vector3d vect3 = vect.MultiplyBy(ApproximateLength);
            vect = Vector3d.XAxis;
            vect = vect.RotateBy(EndAngle, Vector3d.ZAxis);
            Vector3d vect4 = vect.MultiplyBy(-ApproximateLength);
            Point3d point3 = EndPoint.Add(vect3);
            Point3d point4 = EndPoint.Add(vect4);
            using Line LineEnd = new(point3, point4);
            // Two straight lines meet at most once, so StartPoint as the reference only matters as
            // a tie-breaker. Parallel lines give no crossing, Min throws on the empty list, and
            // the catch returns the origin.
            return GetIntersectionPoint(LineEnd, LineSt, StartPoint);
        }

        public static Point3d GetIntersectionPoint(Entity E1, Entity E2, Point3d PointToCompare, bool IsCloseTo = true)
        {
            try
            {
                double Distance = 0;
                Point3dCollection ct = [];
                // ExtendBoth treats both entities as unbounded, so the segment length only has to
                // be nonzero, not long enough to reach the crossing.
                E1.IntersectWith(E2, Intersect.ExtendBoth, ct, 0, 0);
                List<Point3d> Points = [];
                foreach (Point3d ce in ct)
                {
                    Points.Add(ce);
                }

                if (IsCloseTo)
                {
                    Distance = Points.Select(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z))).Min();

                }
                else if (IsCloseTo == false)
                {
                    Distance = Points.Select(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z))).Max();

                }

                // The exact equality holds because the distances are computed in the same way as
                // in the Min or Max step above.
                return Points.Where(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z)) == Distance).FirstOrDefault();
            }
            catch
            {
                return Point3d.Origin;
            }
        }
    }
}
