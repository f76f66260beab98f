using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AutoCAD.Extensions.Geometry
{
    /// <summary>
    /// Provides extension methods for <see cref="Plane"/> objects.
    /// </summary>
    public static class PlaneExtensions
    {
        /// <summary>
        /// Calculates the intersection points between a plane and a curve.
        /// </summary>
        /// <param name="plane">The plane to intersect with the curve.</param>
        /// <param name="curve">The curve to intersect with the plane.</param>
        /// <returns>A collection of intersection points between the plane and the curve.</returns>
        public static Point3dCollection IntersectWith(this Plane plane, Curve curve)
        {
            Point3dCollection result = [];
            // Every point of the projected curve lies in the plane. Its intersections with the
            // original curve are therefore exactly the points where the original meets the plane.
            using var projectedCurve = curve.GetProjectedCurve(plane, plane.Normal);
            // The two zero arguments are the graphics system markers, meaning no subentity is
            // selected.
            curve.IntersectWith(projectedCurve, Intersect.OnBothOperands, result, System.IntPtr.Zero, System.IntPtr.Zero);
            return result;
        }
    }
}
