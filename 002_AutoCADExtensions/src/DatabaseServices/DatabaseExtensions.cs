using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;

namespace AutoCAD.Extensions.DatabaseServices
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// Model space only; the result is a lazy query built inside the transaction, so layer
        /// names are read when enumerated.
        /// </summary>
        public static IEnumerable<ObjectId> FilterByLayers(this Autodesk.AutoCAD.DatabaseServices.Database db, IEnumerable<string> layerFilter)
            => TransactionHelper.Wrap(db, (Transaction ta) =>
            {
                var modelSpace = ta.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) as BlockTableRecord;
                return modelSpace
                       .Cast<ObjectId>()
                       .Where(id => layerFilter.Any(layerName => layerName == id.GetLayerName()));
            });

        /// <summary>
        /// Matches the class and its subclasses; like FilterByLayers the filtering runs when the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<ObjectId> GetAllObjectIdsOfType(this Autodesk.AutoCAD.DatabaseServices.Database db, RXClass type)
            => TransactionHelper.Wrap(db, (Transaction ta) =>
            {
                var modelSpace = ta.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) as BlockTableRecord;
                return modelSpace
                       .Cast<ObjectId>()
                       .Where(id => id.ObjectClass.IsDerivedFrom(type));
            });

        public static IEnumerable<ObjectId<T>> GetAllObjectIdsOfType<T>(this Autodesk.AutoCAD.DatabaseServices.Database db)
            where T : Entity
        {
            var type = RXObject.GetClass(typeof(T));
            return db.GetAllObjectIdsOfType(type)
                     .Select(id => new ObjectId<T>(id));
        }
    }
}
