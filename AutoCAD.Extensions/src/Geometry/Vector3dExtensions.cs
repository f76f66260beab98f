using Autodesk.AutoCAD.Geometry;

namespace AutoCAD.Extensions.Geometry
{
    /// <summary>
    /// Provides extension methods for <see cref="Vector3d"/> objects.
    /// </summary>
    public static class Vector3dExtensions
    {
        /// <summary>
        /// Calculates the angle of a 3D vector in the XY plane.
        /// </summary>
        /// <param name="vector">The 3D vector.</param>
        /// <returns>The angle of the vector in radians.</returns>
        public static double GetAngle2d(this Vector3d vector) => new Vector2d(vector.X, vector.Y).Angle;
    }
}
