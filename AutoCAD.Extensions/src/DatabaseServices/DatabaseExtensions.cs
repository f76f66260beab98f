/*
 * Queries the entities of a database's model space by layer name or by runtime class. Each query
 * opens model space read-only through TransactionHelper.Wrap and materialises the matching ids
 * with ToList before the lambda returns. The generic GetAllObjectIdsOfType maps the entity type to
 * its RXClass and wraps the non-generic result in typed ids.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;

namespace AutoCAD.Extensions.DatabaseServices
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// Model space only; the result is read inside the transaction, while model space is
        /// still open.
        /// </summary>
        public static IEnumerable<ObjectId> FilterByLayers(this Autodesk.AutoCAD.DatabaseServices.Database db, IEnumerable<string> layerFilter)
            => TransactionHelper.Wrap(db, (Transaction ta) =>
            {
                // An id is kept when any filter name equals its layer name by case-sensitive
                // ordinal comparison; an empty filter gives an empty list.
                var modelSpace = ta.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) as BlockTableRecord;
                return modelSpace
                       .Cast<ObjectId>()
                       .Where(id => layerFilter.Any(layerName => layerName == id.GetLayerName())).ToList();
            });

        /// <summary>
        /// Matches the class and its subclasses; like FilterByLayers the filtering runs inside the
        /// transaction.
        /// </summary>
        public static IEnumerable<ObjectId> GetAllObjectIdsOfType(this Autodesk.AutoCAD.DatabaseServices.Database db, RXClass type)
            => TransactionHelper.Wrap(db, (Transaction ta) =>
            {
                var modelSpace = ta.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) as BlockTableRecord;
                return modelSpace
                       .Cast<ObjectId>()
                       .Where(id => id.ObjectClass.IsDerivedFrom(type)).ToList();
            });

        public static IEnumerable<ObjectId<T>> GetAllObjectIdsOfType<T>(this Autodesk.AutoCAD.DatabaseServices.Database db)
            where T : Entity
        {
            var type = RXObject.GetClass(typeof(T));
            // The Select is lazy, so each typed id is wrapped during enumeration, but the
            // underlying list is already fixed.
            return db.GetAllObjectIdsOfType(type)
                     .Select(id => new ObjectId<T>(id));
        }
    }
}
