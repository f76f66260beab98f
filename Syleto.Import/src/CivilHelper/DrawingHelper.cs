/*
 * Collects id-to-name maps of the civil document's alignment styles, alignment label set styles
 * and profile styles, and of the active drawing's layers. It also finds the folder holding the
 * drawing. Each map is read inside a TransactionHelper.Wrap transaction. The style maps are
 * rebuilt from a name-sorted sequence, and the layers keep their table order.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using AutoCAD.Extensions.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Syleto.Import.CivilHelper
{
    public class DrawingHelper
    {
        public static Dictionary<ObjectId, string> GetAlignmentStyles(Autodesk.Civil.ApplicationServices.CivilDocument doc)
        {
            Dictionary<ObjectId, string> Names = new Dictionary<ObjectId, string>();
            TransactionHelper.Wrap(ta =>
            {
                // An exception here, such as a style that does not cast, ends the loop. The
                // entries read so far are kept and returned.
                try
                {
                    foreach (var mlStyleId in (doc.Styles.AlignmentStyles))
                    {
                        AlignmentStyle mlStyle = ta.GetObject(mlStyleId, OpenMode.ForRead) as AlignmentStyle;
                        Names.Add(mlStyleId, mlStyle.Name);
                    }
                }
                catch
                {
                }
            }, false);
            // Rebuilds the dictionary from the entries sorted by name, which keeps ObjectId as the
            // key.
            return Names.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
        }
        public static Dictionary<ObjectId, string> GetAlignmentlabelStyles(Autodesk.Civil.ApplicationServices.CivilDocument doc)
        {
            Dictionary<ObjectId, string> Names = new Dictionary<ObjectId, string>();
            TransactionHelper.Wrap(ta =>
            {
                try
                {
                    foreach (var mlStyleId in doc.Styles.LabelSetStyles.AlignmentLabelSetStyles)
                    {
                        AlignmentLabelSetStyle mlStyle = ta.GetObject(mlStyleId, OpenMode.ForRead) as AlignmentLabelSetStyle;
                        Names.Add(mlStyleId, mlStyle.Name);
                    }
                }
                catch
                {
                }
            }, false);
            return Names.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
        }
        public static Dictionary<ObjectId, string> GetProfileStyles(Autodesk.Civil.ApplicationServices.CivilDocument doc)
        {
            Dictionary<ObjectId, string> Names = new Dictionary<ObjectId, string>();
            TransactionHelper.Wrap(ta =>
            {
                try
                {
                    foreach (var mlStyleId in (doc.Styles.ProfileStyles))
                    {
                        ProfileStyle mlStyle = ta.GetObject(mlStyleId, OpenMode.ForRead) as ProfileStyle;
                        Names.Add(mlStyleId, mlStyle.Name);
                    }
                }
                catch
                {
                }
            }, false);
            return Names.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
        }
        public static Dictionary<ObjectId, string> GetLayerIDS()
        {
            Dictionary<ObjectId, string> IDS = new Dictionary<ObjectId, string>();
            // Reads the layers of the active document's database, not of
            // HostApplicationServices.WorkingDatabase.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            TransactionHelper.Wrap(ta =>
            {
                LayerTable LayerTable = ta.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                // Every layer is listed, with no filtering. A failure partway through returns the
                // layers collected so far.
                try
                {
                    foreach (ObjectId layerId in LayerTable)
                    {
                        LayerTableRecord layerTableRecord = (LayerTableRecord)ta.GetObject(layerId,
                            OpenMode.ForRead);
                        IDS.Add(layerTableRecord.ObjectId, layerTableRecord.Name);
                    }
                }
                catch
                {

                }
            }, false);
            return IDS;
        }
        public static string GetDrawingDirectoryPath()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            var host = HostApplicationServices.Current;
            string directory = "";
            try
            {
                // FindFile resolves the drawing's name to a full path, and GetDirectoryName
                // reduces it to its folder.
                directory = (host.FindFile(doc.Name, doc.Database, FindFileHint.Default));
                directory = Path.GetDirectoryName(directory);
            }
            catch
            {
                
                // Any exception while resolving the path gives the user's My Documents folder
                // instead.
                directory = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments );
            }

            return directory;
        }

    }
}
