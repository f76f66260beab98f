using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AutoCAD.Extensions.Geometry;
using System;

namespace AutoCAD.Extensions.EditorInput
{
    /// <summary>
    /// Provides extension methods for the <see cref="Editor"/> class.
    /// </summary>
    public static class EditorExtensions
    {
        /// <summary>
        /// Zooms to the specified entities in the AutoCAD editor.
        /// </summary>
        /// <param name="editor">The AutoCAD editor.</param>
        /// <param name="entities">The array of entities to zoom to.</param>
        /// <returns>The extents of the zoomed entities.</returns>
        public static Extents3d ZoomTo(this Editor editor, params ObjectId[] entities)
        {
            // A null array returns the empty extents and leaves the view unchanged.
            if (entities == null)
            {
                return new Extents3d();
            }
            var extents = entities.GetExtents();
            // When no entity contributed extents, the view is left as is.
            if (!extents.IsEqualTo(new Extents3d()))
            {
                // Only X and Y size the view, centred on the midpoint. For example, extents
                // (0,0,0) to (10,4,2) give centre (5,2), width 10 and height 4.
                var size = extents.MaxPoint - extents.MinPoint;
                using ViewTableRecord view = new()
                {
                    CenterPoint = Point3dExtensions.Centroid(new Point3d[] { extents.MinPoint, extents.MaxPoint }).To2d(),
                    Width = Math.Abs(size.X),
                    Height = Math.Abs(size.Y),
                };
                editor.SetCurrentView(view);
            }
            return extents;
        }
    }
}
