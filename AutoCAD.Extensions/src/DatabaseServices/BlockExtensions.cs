/*
 * Looks up, imports and inserts block definitions in an AutoCAD drawing database. Each lookup
 * opens the block table read-only inside a TransactionHelper.Wrap call and turns a missing name
 * into a null id. Both import methods call HasBlock first, so a block that already exists is
 * returned without reading any file. ImportBlockFromDwg copies one named block out of a side
 * database read from a DWG, while ImportDwgAsBlock inserts a whole DWG as a block named after its
 * file. TryInsertBlockReference places a reference to an existing block in model space and fills
 * its attributes from a tag-to-text dictionary.
 */
using AutoCAD.Extensions.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace AutoCAD.Extensions.DatabaseServices
{
    public static class BlockExtensions
    {
        /// <summary>
        /// Returns the block's id, or a null id when the name is not in the block table, so callers
        /// must test the result for null; HasBlock gives the same id through its out parameter and
        /// adds a bool.
        /// </summary>
        [Obsolete("Use HasBlock instead. Obsolete since 01.08.2019.")]
        public static ObjectId<BlockTableRecord> ExistsBlock(this Database db, string blockName)
            => (ObjectId<BlockTableRecord>)TransactionHelper.Wrap(db, (Transaction _) =>
            {
                var blockTable = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                if (blockTable.Has(blockName))
                    return blockTable[blockName];
                return ObjectId.Null;
            });

        /// <summary>
        /// The assignment inside the expression both fills the out parameter and feeds IsNull, so
        /// the out value is the found id or a null id, and the result is true exactly when that id
        /// is not null.
        /// </summary>
        public static bool HasBlock(this Database db, string blockName, out ObjectId<BlockTableRecord> blockTableRecord)
            => !(blockTableRecord = (ObjectId<BlockTableRecord>)TransactionHelper.Wrap(db, (Transaction _) =>
            {
                var blockTable = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                if (blockTable.Has(blockName))
                    return blockTable[blockName];
                return ObjectId.Null;
            })).IsNull;

        public static ObjectId<BlockTableRecord> ImportBlockFromDwg(this Document doc, FileInfo dwg, string blockName)
        {
            // An existing block of that name takes precedence: the file is neither checked nor
            // read, so a block of the same name in the DWG does not replace it.
            if (doc.Database.HasBlock(blockName, out var blockTableRecord))
                return blockTableRecord;

            // A missing file yields a null id rather than an exception, unlike ImportDwgAsBlock.
            if (!dwg.Exists)
                return ObjectId<BlockTableRecord>.Null;

            return (ObjectId<BlockTableRecord>)TransactionHelper.Wrap(doc.Database, (Transaction _) =>
            {
                // The document lock is taken before the block table is opened for write and is
                // held until the clone has finished.
                using (var doclck = doc.LockDocument())
                {
                    using (var blockTable = doc.Database.BlockTableId
                                                        .GetObject(OpenMode.ForWrite)
                                                        as BlockTable)
                    {
                        // The side database is built without a default drawing and without a
                        // document. It is disposed when this using scope ends, after the nested
                        // Wrap has returned the id.
                        using var importFromDb = new Database(false, true);
                        // The source is opened read-only with read sharing, and the true argument
                        // allows code-page conversion.
                        importFromDb.ReadDwgFile(dwg.FullName, FileOpenMode.OpenForReadAndReadShare, true, string.Empty);
                        return TransactionHelper.Wrap(importFromDb, (Transaction __) =>
                        {
                            // The block is looked up in the source database; when it is absent
                            // there, nothing is cloned and the result is a null id.
                            if (importFromDb.HasBlock(blockName, out var id))
                            {
                                var objectIdsToCopy = new ObjectIdCollection(new[]
                                {
                                    id.TheId,
                                });
                                // The block record and the objects it references are copied into
                                // the target block table. DuplicateRecordCloning.Replace
                                // overwrites a record of the same name, and the final false
                                // requests no deferred translation.
                                importFromDb.WblockCloneObjects(
                                    objectIdsToCopy,
                                    blockTable.ObjectId,
                                    new IdMapping(),
                                    DuplicateRecordCloning.Replace,
                                    false);
                                // The id is read back by name from the target table after the
                                // clone, not taken from the IdMapping.
                                return blockTable[blockName];
                            }
                            return ObjectId.Null;
                        });
                    }
                }
            });
        }

        public static ObjectId ImportDwgAsBlock(this Document doc, FileInfo import)
        {
            // The block name is the file name without its extension, e.g. Valve.dwg gives Valve.
            var blockName = Path.GetFileNameWithoutExtension(import.Name);
            if (doc.Database.HasBlock(blockName, out var blockTableRecord))
                return (ObjectId)blockTableRecord;

            // The extension is lower-cased before the comparison, so .DWG also passes; a missing
            // file or any other extension throws ArgumentException instead of returning a null id.
            if (!import.Exists || import.Extension.ToLower() != ".dwg")
                throw new ArgumentException($"Ungültigen Zeichnungspfad übergeben", nameof(import));

            return TransactionHelper.Wrap(doc.Database, (Transaction _) =>
            {
                using (var importDb = new Database(false, true))
                {
                    // Unlike ImportBlockFromDwg, the source file is opened here with full sharing
                    // and without code-page conversion.
                    importDb.ReadDwgFile(
                        import.FullName,
                        FileOpenMode.OpenForReadAndAllShare,
                        false,
                        string.Empty);

                    using (doc.LockDocument())
                    {
                        // Database.Insert copies the whole source drawing into a new block
                        // definition named blockName and returns its id; true leaves the source
                        // database intact.
                        return doc.Database.Insert(blockName, importDb, true);
                    }
                }
            });
        }

        /// <summary>
        /// Returns a null id and creates nothing when the block name is unknown. Attribute values
        /// are matched by tag, and tags absent from the dictionary keep the definition's default
        /// text.
        /// </summary>
        public static ObjectId<BlockReference> TryInsertBlockReference(this Document doc, string blockName, Autodesk.AutoCAD.Geometry.Point3d position, IDictionary<string, string> attributes, string layerToInsertOn = null)
            => TransactionHelper.Wrap(doc.Database, (Transaction ta) =>
            {
                var blockTable = doc.Database.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;

                if (blockTable.Has(blockName))
                {
                    var blockId = blockTable[blockName];
                    var br = new BlockReference(position, blockId);

                    if (!string.IsNullOrWhiteSpace(layerToInsertOn))
                    {
                        // The layer goes through CreateLayer before its name is assigned to the
                        // reference.
                        doc.Database.CreateLayer(layerToInsertOn);
                        br.Layer = layerToInsertOn;
                    }

                    using (doc.LockDocument())
                    {
                        var modelSpaceId = SymbolUtilityServices.GetBlockModelSpaceId(doc.Database);
                        var modelSpace = modelSpaceId.GetObject(OpenMode.ForWrite) as BlockTableRecord;
                        // The reference is appended to model space and registered with the
                        // transaction first, so its attributes are appended to a reference that is
                        // already in the database.
                        var brId = modelSpace.AppendEntity(br);
                        ta.AddNewlyCreatedDBObject(br, true);

                        // Each entity of the block definition is opened; only AttributeDefinitions
                        // produce attribute references, and the null check skips all other
                        // entities.
                        foreach (var id in blockId.GetObject(OpenMode.ForRead) as BlockTableRecord)
                        {
                            var ad = id.GetObject(OpenMode.ForRead) as AttributeDefinition;
                            if (ad != null)
                            {
                                var arnew = new AttributeReference();
                                arnew.SetPropertiesFrom(ad);
                                // The attribute is positioned with the reference's BlockTransform,
                                // so its placement follows the inserted reference's position,
                                // rotation and scale.
                                arnew.SetAttributeFromBlock(ad, br.BlockTransform);
                                // The lookup uses the exact tag as the key, under the dictionary's
                                // own comparer.
                                if (attributes.ContainsKey(arnew.Tag))
                                    arnew.TextString = attributes[arnew.Tag];
                                br.AttributeCollection.AppendAttribute(arnew);
                                ta.AddNewlyCreatedDBObject(arnew, true);
                            }
                        }

                        return new ObjectId<BlockReference>(brId);
                    }
                }
                else
                    return ObjectId<BlockReference>.Null;
            });
    }
}
