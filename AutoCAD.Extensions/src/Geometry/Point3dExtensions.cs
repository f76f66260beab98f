using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Linq;

namespace AutoCAD.Extensions.Geometry
{
    /// <summary>
    /// Provides extension methods for <see cref="Point3d"/> objects.
    /// </summary>
    public static class Point3dExtensions
    {
        /// <summary>
        /// Calculates the 2D distance between two 3D points.
        /// </summary>
        /// <param name="point">The first 3D point.</param>
        /// <param name="other">The second 3D point.</param>
        /// <returns>The 2D distance between the two points.</returns>
        public static double Distance2dTo(this Point3d point, Point3d other)
        {
            // The Z difference is ignored; for example, (0,0,0) to (3,4,10) gives 5.
            Vector3d res = other - point;
            return new Vector2d(res.X, res.Y).Length;
        }
        /// <summary>
        /// Converts a <see cref="Point3d"/> to a <see cref="Point2d"/>.
        /// </summary>
        /// <param name="p">The <see cref="Point3d"/> to convert.</param>
        /// <returns>The converted <see cref="Point2d"/>.</returns>
        public static Point2d To2d(this Point3d p) => new(p.X, p.Y);
        /// <summary>
        /// Converts a <see cref="Point2d"/> to a <see cref="Point3d"/>.
        /// </summary>
        /// <param name="p">The <see cref="Point2d"/> to convert.</param>
        /// <returns>The converted <see cref="Point3d"/>.</returns>
        public static Point3d To3d(this Point2d p) => new(p.X, p.Y, 0.0);
        /// <summary>
        /// Adds two <see cref="Point3d"/> objects together.
        /// </summary>
        /// <param name="left">The left <see cref="Point3d"/>.</param>
        /// <param name="right">The right <see cref="Point3d"/>.</param>
        /// <returns>The sum of the two points.</returns>
        private static Point3d add(this Point3d left, Point3d right) => new(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        /// <summary>
        /// Calculates the centroid (average point) of a collection of <see cref="Point3d"/> objects.
        /// </summary>
        /// <param name="points">The collection of <see cref="Point3d"/> objects.</param>
        /// <returns>The centroid (average point).</returns>
        public static Point3d Centroid(params Point3d[] points)
        {
            // Coordinates are summed component by component, starting at the origin. For example,
            // (0,0,0) and (2,4,6) sum to (2,4,6), which gives the centroid (1,2,3).
            var sum = points.Aggregate(Point3d.Origin, (a, p) => a.add(p));
            // An empty array divides 0 by 0 in double arithmetic, giving NaN coordinates rather
            // than an exception.
            return new(sum.X / points.Count(), sum.Y / points.Count(), sum.Z / points.Count());
        }
    }
}
