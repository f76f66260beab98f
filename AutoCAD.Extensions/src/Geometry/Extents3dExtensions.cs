/*
 * Merges the bounding boxes of database objects into one box inside a transaction from
 * TransactionHelper.Wrap; the model-space variant opens the model-space block record and passes
 * its object ids through the same loop. Null ids, non-entities and entities whose extents throw
 * are skipped.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using AutoCAD.Extensions.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoCAD.Extensions.Geometry
{
    /// <summary>
    /// Extension methods for <see cref="Extents3d"/>.
    /// </summary>
    public static class Extents3dExtensions
    {
        /// <summary>
        /// Gets the extents of multiple entities.
        /// </summary>
        /// <param name="objectIds"></param>
        /// <returns></returns>
        public static Extents3d GetExtents(this IEnumerable<ObjectId> objectIds) => TransactionHelper.Wrap(ta =>
        {
            // A default Extents3d marks "nothing found yet"; it is returned unchanged if no entity
            // contributes, which ZoomTo checks for before changing the view.
            Extents3d extents = new();
            foreach (ObjectId objectId in objectIds)
            {
                if (!objectId.IsNull)
                {
                    if (ta.GetObject(objectId, OpenMode.ForRead) is Entity entity)
                    {
                        // An AutoCAD exception from GeometricExtents drops only that entity, and
                        // the loop continues with the rest.
                        try
                        {
                            // The first entity replaces the empty marker instead of being added to
                            // it, so the marker's own points never enter the union.
                            if (extents.IsEqualTo(new Extents3d()))
                                extents = entity.GeometricExtents;
                            else
                                extents.AddExtents(entity.GeometricExtents);
                        }
                        catch (AcException)
                        { }
                    }
                }
            }
            return extents;
        });

        /// <summary>
        /// Gets the extents of the entities in model space.
        /// </summary>
        /// <param name="db"></param>
        /// <exception cref="AcException"></exception>
        /// <returns></returns>
        [Obsolete("Use Database.ExtMin and Database.ExtMax instead.")]
        public static Extents3d GetModelSpaceExtents(this Database db) => db.Wrap(ta => ((BlockTableRecord)ta.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)!
        ).Cast<ObjectId>().GetExtents());
    }
}
