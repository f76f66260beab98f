using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoCAD.Extensions.DatabaseServices
{
    /// <summary>
    /// Extension methods for Autodesk.AutoCAD.DatabaseServices.LayerTableRecord
    /// </summary>
    public static class LayerExtensions
    {
        /// <summary>
        /// Checks if the database contains a layer with the name equal to <paramref name="layer"/> ' name, if not it is added to it.
        /// </summary>
        /// <returns>The layerId of the the new or existing layer record</returns>
        public static ObjectId<LayerTableRecord> AddLayer(this Database db, LayerTableRecord layer) => db.Wrap(ta =>
        {
            // A layer with the same name is kept and its id returned; the given record is then not
            // added and stays outside the database.
            var layerId = db.HasLayer(layer.Name);
            if (!layerId.IsNull)
                return layerId;

            // Add sets the layer table as owner; only then can the record be registered with the
            // transaction.
            var id = (db.LayerTableId.GetObject(OpenMode.ForWrite) as LayerTable).Add(layer);
            ta.AddNewlyCreatedDBObject(layer, true);
            return new ObjectId<LayerTableRecord>(id);
        });

        /// <summary>
        /// Checks if the database contains a layer with the <paramref name="name"/>, if ot it is added to it.
        /// If <paramref name="name"/> is empty, ObjectId.Null gets returned
        /// </summary>
        /// <returns>The layerId of the the new or existing layer record</returns>
        public static ObjectId<LayerTableRecord> CreateLayer(this Database db, string name)
        {
            // Null, empty and whitespace names give a null id and create nothing.
            if (!string.IsNullOrWhiteSpace(name))
            {
                return db.Wrap(_ =>
                {
                    LayerTableRecord layer = new LayerTableRecord();
                    // The new layer copies the settings of the current layer and then takes its
                    // own name, so it starts looking like the current layer.
                    layer.CopyFrom(db.GetCurrentLayer());
                    layer.Name = name;

                    return db.AddLayer(layer);
                });
            }

            return ObjectId<LayerTableRecord>.Null;
        }

        /// <summary>
        /// Returns all LayerIds of the database
        /// </summary>
        /// <param name="db">The database</param>
        /// <returns>List of LayerTableRecordIds. List is sorted by name</returns>
        public static List<ObjectId<LayerTableRecord>> GetAllLayerIds(this Database db) => db.Wrap(ta =>
        {
            var layerTable = db.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            if (layerTable == null)
                return new List<ObjectId<LayerTableRecord>>();

            // Each record is opened again only to read its name for sorting; the result is ordered
            // by name.
            return layerTable.Cast<ObjectId>().Select(layerId => new ObjectId<LayerTableRecord>(layerId))
                .OrderBy<ObjectId<LayerTableRecord>, string>((ObjectId<LayerTableRecord> layerId) =>
            {
                using (var layer = layerId.GetObject(ta, OpenMode.ForRead))
                    return layer.Name;
            }).ToList();
        });

        /// <summary>
        /// Gets all LayerTable Records  opened with the transaction in the database
        /// </summary>
        public static IEnumerable<LayerTableRecord> GetAllLayers(this Database db)
        {
            // The records are opened with the top transaction, which must exist and must outlive
            // any use of the returned records.
            TransactionHelper.Check(nameof(GetAllLayers));

            LayerTable layerTable = db.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            List<LayerTableRecord> layerTableRecords = new List<LayerTableRecord>();
            foreach (ObjectId layerId in layerTable)
            {
                layerTableRecords.Add(layerId.GetObject(OpenMode.ForRead) as LayerTableRecord);
            }

            return layerTableRecords;
        }

        /// <summary>
        /// Gets the current LayerTableRecord from the CurrentLayer property
        /// </summary>
        public static LayerTableRecord GetCurrentLayer(this Database db, OpenMode mode = OpenMode.ForRead)
        {
            TransactionHelper.Check(nameof(GetCurrentLayer));
            // Opens the current layer with the top transaction, so it must stay open while the
            // record is used.
            return db.Clayer.GetObject(mode) as LayerTableRecord;
        }

        /// <summary>
        /// Gets the LayerName of the ObjectId.
        /// </summary>
        /// <returns>The layer of the Object.If is not an entity,it returns null</returns>
        public static string GetLayerName(this ObjectId objectId) => objectId.Database.Wrap(ta =>
        {
            using (var obj = ta.GetObject(objectId, OpenMode.ForRead))
            {
                // Only entities have a layer; any other object, such as a table record, gives
                // null.
                if (obj is Entity e)
                    return e.Layer;
            }

            return null;
        });

        /// <summary>
        /// Checks if the database contains a layer with the <paramref name="layerName"/>.
        /// </summary>
        /// <returns>The layerId of the existing layer record, or ObjectId.Null if there is none</returns>
        public static ObjectId<LayerTableRecord> HasLayer(this Database db, string layerName) => db.Wrap(_ =>
        {
            var layerTable = db.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            // The lookup goes by name, the same way AddLayer tests for duplicates.
            return layerTable.Has(layerName) ? new ObjectId<LayerTableRecord>(layerTable[layerName]) : ObjectId<LayerTableRecord>.Null;
        });
    }
}
