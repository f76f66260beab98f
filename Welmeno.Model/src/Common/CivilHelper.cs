/*
 * Reads Civil 3D style, label-set, profile, point-group and layer data, and adds entities to the
 * drawing's current space. Most methods open their own transaction through TransactionHelper.Wrap
 * and read each object ForRead. The Id lookups instead take the caller's Transaction, so they must
 * run inside one the caller already opened. Name lists are sorted before they are returned, and
 * GetPointStyleName and GetPointLabelStyleName pick their match from those sorted lists. Most
 * lookups swallow exceptions in an empty catch, so a failure gives a partial list, an empty string
 * or a null ObjectId rather than an exception.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Civil = Autodesk.Civil.DatabaseServices;

namespace Welmeno.Model.Common
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state beyond the active Civil
    /// document and the database they read.
    /// </summary>
    public class CivilHelper
    {
        /// <summary>
        /// Collects alignment style names in the order the style collection yields them, then sorts
        /// them. If reading one style throws, the loop stops and the names gathered so far are
        /// still sorted and returned. With no styles the list is empty.
        /// </summary>
        public static List<string> GetAlignmentStyleNames(CivilDocument doc)
        {
            List<string> Names = new List<string>();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    foreach (ObjectId i in doc.Styles.AlignmentStyles)
                    {
                        AlignmentStyle als = (AlignmentStyle)ta.GetObject(i, OpenMode.ForRead);
                        Names.Add(als.Name);
                    }
                }
                catch
                {
                }
            }
            );
            Names.Sort();
            return Names;
        }

        /// <summary>
        /// Same pattern as GetAlignmentStyleNames, but over alignment label-set styles. An
        /// exception ends the loop silently, and the partial list is returned sorted.
        /// </summary>
        public static List<string> GetAlignmentlabelSetNames(CivilDocument doc)
        {
            List<string> Names = new List<string>();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    foreach (ObjectId i in doc.Styles.LabelSetStyles.AlignmentLabelSetStyles)
                    {
                        AlignmentLabelSetStyle als = (AlignmentLabelSetStyle)ta.GetObject(i, OpenMode.ForRead);
                        Names.Add(als.Name);
                    }
                }
                catch
                {
                }
            }
            );
            Names.Sort();

            return Names;
        }

        /// <summary>
        /// Same pattern over profile label-set styles, returning a sorted list that may be partial
        /// if a read throws.
        /// </summary>
        public static List<string> GetProfilelabelSetNames(CivilDocument doc)
        {
            List<string> Names = new List<string>();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    foreach (ObjectId i in doc.Styles.LabelSetStyles.ProfileLabelSetStyles)
                    {
                        ProfileLabelSetStyle pls = (ProfileLabelSetStyle)ta.GetObject(i, OpenMode.ForRead);
                        Names.Add(pls.Name);
                    }
                }
                catch
                {
                }
            }
            );
            Names.Sort();

            return Names;
        }

        /// <summary>
        /// Same pattern over profile styles, returning a sorted list that may be partial if a read
        /// throws.
        /// </summary>
        public static List<string> GetProfileStyleNames(CivilDocument doc)
        {
            List<string> Names = new List<string>();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    foreach (ObjectId i in doc.Styles.ProfileStyles)
                    {
                        ProfileStyle prs = (ProfileStyle)ta.GetObject(i, OpenMode.ForRead);
                        Names.Add(prs.Name);
                    }
                }
                catch
                {
                }
            }
            );
            Names.Sort();

            return Names;
        }

        /// <summary>
        /// Supplies GetPointStyleName, which treats the sorted order as priority when several
        /// styles match a code.
        /// </summary>
        public static List<string> GetPointStyleNames(CivilDocument doc)
        {
            List<string> Names = new List<string>();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    foreach (ObjectId i in doc.Styles.PointStyles)
                    {
                        PointStyle prs = (PointStyle)ta.GetObject(i, OpenMode.ForRead);
                        Names.Add(prs.Name);
                    }
                }
                catch
                {
                }
            }
            );
            // Uses the default string comparer, so styles yielded as Standard, Basic come back as
            // Basic, Standard, and that first entry becomes GetPointStyleName's fallback.
            Names.Sort();

            return Names;
        }

        /// <summary>
        /// Reads point label styles from LabelStyles.PointLabelStyles.LabelStyles and supplies
        /// GetPointLabelStyleName, with the same sorting and partial-list behaviour as the other
        /// name lists.
        /// </summary>
        public static List<string> GetPointLabelStyleNames(CivilDocument doc)
        {
            List<string> Names = new List<string>();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    foreach (ObjectId i in doc.Styles.LabelStyles.PointLabelStyles.LabelStyles)
                    {
                        LabelStyle prs = (LabelStyle)ta.GetObject(i, OpenMode.ForRead);
                        Names.Add(prs.Name);
                    }
                }
                catch
                {
                }
            }
            );

            Names.Sort();
            return Names;
        }

        /// <summary>
        /// Resolves a style name for a point code from the active Civil document, rebuilding the
        /// full sorted list of point style names on every call.
        /// </summary>
        public static string GetPointStyleName(string PointCode)
        {
            string StyleName = "";

            List<string> PointStyleNames = GetPointStyleNames(Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument);

            // Picks the first style whose name starts with "ZENMETOR_" plus the code. This is a
            // prefix match on an already sorted list, so code "1" also matches "ZENMETOR_12…" and
            // the alphabetically first match is taken. A null code acts like an empty one and
            // matches any "ZENMETOR_" style.
            StyleName = PointStyleNames.Where(n => n.StartsWith("ZENMETOR_" + PointCode)).FirstOrDefault();
            // With no prefix match, the alphabetically first point style is used. For example,
            // code 7 with styles Basic and ZENMETOR_3 yields Basic. If the document has no point
            // styles, both lookups give null, so null is returned rather than the empty string.
            if (string.IsNullOrEmpty(StyleName))
            {
                StyleName = PointStyleNames.FirstOrDefault();
            }
            return StyleName;
        }

        /// <summary>
        /// Mirrors GetPointStyleName for point label styles, with the same prefix rule and the same
        /// fallback to the first sorted name, or to null when there are none.
        /// </summary>
        public static string GetPointLabelStyleName(string PointCode)
        {
            string StyleName = "";

            List<string> PointLabelStyleNames = GetPointLabelStyleNames(Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument);

            StyleName = PointLabelStyleNames.Where(n => n.StartsWith("ZENMETOR_" + PointCode)).FirstOrDefault();
            if (string.IsNullOrEmpty(StyleName))
            {
                StyleName = PointLabelStyleNames.FirstOrDefault();
            }
            return StyleName;
        }

        /// <summary>
        /// Appends an already built entity to the current space obtained through the helper's
        /// ToCurrentSpace, then registers it with the transaction. There is no catch here, so
        /// errors reach the caller.
        /// </summary>
        public static void AddEntity(Entity entity)
        {
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                ObjectId id = ta.ToCurrentSpace(true).AppendEntity(entity);
                ta.AddNewlyCreatedDBObject(entity, true);
            }
            );
        }

        /// <summary>
        /// Builds a line between the two points and appends it to the working database's current
        /// space, opened ForWrite inside the transaction. Exceptions are not caught.
        /// </summary>
        public static void AddLine(Point3d startPoint, Point3d endPoint)
        {
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                // creating a new line
                Line newLine = new Line(startPoint, endPoint);

                // getting the Block where we need to add the line
                BlockTableRecord blckTblRcrd = (BlockTableRecord)ta.GetObject(HostApplicationServices.WorkingDatabase.CurrentSpaceId, OpenMode.ForWrite);

                // finaly appending the newly created line to the Block table record, and adding it to the transaction manager
                blckTblRcrd.AppendEntity(newLine);
                // Registering the appended line with the transaction lets it be handled together
                // with the transaction's other objects; appending alone does not do this.
                ta.AddNewlyCreatedDBObject(newLine, true);
            }
            );
        }

        /// <summary>
        /// Lists the names of the profiles attached to the given alignment, in the order
        /// GetProfileIds returns them. Unlike the style lists, this one is not sorted. An id that
        /// is not an alignment makes the cast throw; that exception is swallowed and the result is
        /// an empty list.
        /// </summary>
        public static List<string> GetProfileNames(ObjectId alignmentID)
        {
            List<string> Names = new List<string>();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);
                    Civil.Alignment al = (Civil.Alignment)ta.GetObject(alignmentID, OpenMode.ForRead);
                    foreach (ObjectId i in al.GetProfileIds())
                    {
                        Autodesk.Civil.DatabaseServices.Profile pr = (Autodesk.Civil.DatabaseServices.Profile)ta.GetObject(i, OpenMode.ForRead);
                        Names.Add(pr.Name);
                    }
                }
                catch
                {
                }
            }
            );
            return Names;
        }

        /// <summary>
        /// Scans every profile of the alignment without stopping at a match, so if several profiles
        /// share the name, the last one wins. With no match, or if the alignment can't be read, the
        /// result is a null ObjectId whose IsNull is true.
        /// </summary>
        public static ObjectId GetProfileByName(ObjectId alignmentID, string Name)
        {
            ObjectId Profileid = new ObjectId();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);
                    Civil.Alignment al = (Civil.Alignment)ta.GetObject(alignmentID, OpenMode.ForRead);
                    foreach (ObjectId i in al.GetProfileIds())
                    {
                        Autodesk.Civil.DatabaseServices.Profile pr = (Autodesk.Civil.DatabaseServices.Profile)ta.GetObject(i, OpenMode.ForRead);
                        if (pr.Name == Name)
                        {
                            Profileid = i;
                        }
                    }
                }
                catch
                {
                }
            }
            );
            return Profileid;
        }

        /// <summary>
        /// Runs in the caller's open transaction. A null or empty name selects the first alignment
        /// style in collection order, not the first by name. A name match is exact and
        /// case-sensitive. No match, or any exception such as indexing an empty collection, returns
        /// a null ObjectId.
        /// </summary>
        public static ObjectId GetAlignmentStyleId(Transaction ta, string Name)
        {
            try
            {
                CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);

                if (string.IsNullOrEmpty(Name))
                {
                    return doc.Styles.AlignmentStyles[0];
                }

                foreach (ObjectId i in doc.Styles.AlignmentStyles)
                {
                    AlignmentStyle als = (AlignmentStyle)ta.GetObject(i, OpenMode.ForRead);
                    if (als.Name == Name)
                    {
                        return i;
                    }
                }
            }
            catch
            {
            }

            return new ObjectId();
        }

        /// <summary>
        /// Same lookup as GetAlignmentStyleId, but over alignment label-set styles. An empty name
        /// gives the first entry, and a missing name or an exception gives a null ObjectId.
        /// </summary>
        public static ObjectId GetAlignmentlabelSetId(Transaction ta, string Name)
        {
            try
            {
                CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);

                if (string.IsNullOrEmpty(Name))
                {
                    return doc.Styles.LabelSetStyles.AlignmentLabelSetStyles[0];
                }

                foreach (ObjectId i in doc.Styles.LabelSetStyles.AlignmentLabelSetStyles)
                {
                    AlignmentLabelSetStyle als = (AlignmentLabelSetStyle)ta.GetObject(i, OpenMode.ForRead);
                    if (als.Name == Name)
                    {
                        return i;
                    }
                }
            }
            catch
            {
            }

            return new ObjectId();
        }

        /// <summary>
        /// Same lookup over profile styles. An empty name gives the first entry in collection
        /// order, and no exact match or an exception gives a null ObjectId.
        /// </summary>
        public static ObjectId GetProfileStyleId(Transaction ta, string Name)
        {
            try
            {
                CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);

                if (string.IsNullOrEmpty(Name))
                {
                    return doc.Styles.ProfileStyles[0];
                }

                foreach (ObjectId i in doc.Styles.ProfileStyles)
                {
                    ProfileStyle als = (ProfileStyle)ta.GetObject(i, OpenMode.ForRead);
                    if (als.Name == Name)
                    {
                        return i;
                    }
                }
            }
            catch
            {
            }

            return new ObjectId();
        }

        /// <summary>
        /// Same lookup over profile label-set styles. An empty name gives the first entry, and a
        /// failure gives a null ObjectId.
        /// </summary>
        public static ObjectId GetProfilelabelSetId(Transaction ta, string Name)
        {
            try
            {
                CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);

                if (string.IsNullOrEmpty(Name))
                {
                    return doc.Styles.LabelSetStyles.ProfileLabelSetStyles[0];
                }

                foreach (ObjectId i in doc.Styles.LabelSetStyles.ProfileLabelSetStyles)
                {
                    ProfileLabelSetStyle als = (ProfileLabelSetStyle)ta.GetObject(i, OpenMode.ForRead);
                    if (als.Name == Name)
                    {
                        return i;
                    }
                }
            }
            catch
            {
            }

            return new ObjectId();
        }

        /// <summary>
        /// Returns the name of the first profile label-set style in collection order, using the
        /// caller's transaction. It returns an empty string if there is none or the style can't be
        /// read. GetProfilelabelSetId resolves an empty name to this same first entry.
        /// </summary>
        public static string GetProfilelabelSetName(Transaction ta)
        {
            try
            {
                CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);

                ProfileLabelSetStyle als = (ProfileLabelSetStyle)ta.GetObject(doc.Styles.LabelSetStyles.ProfileLabelSetStyles[0], OpenMode.ForRead);

                return als.Name;

            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Opens its own transaction to read the first profile style's name. The name stays empty
        /// if the collection is empty or the read throws. GetProfileStyleId picks this same style
        /// for an empty name.
        /// </summary>
        public static string GetProfileStyleName()
        {
            var name = "";
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);
                    ProfileStyle als = (ProfileStyle)ta.GetObject(doc.Styles.ProfileStyles[0], OpenMode.ForRead);
                    name = als.Name;
                }
                catch
                {
                }
            }
            );
            return name;
        }

        /// <summary>
        /// Reads the first alignment style's name in its own transaction, or returns an empty
        /// string on failure. This is the style GetAlignmentStyleId returns for an empty name.
        /// </summary>
        public static string GetAlignmentStyleName()
        {
            var name = "";

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);
                    AlignmentStyle als = (AlignmentStyle)ta.GetObject(doc.Styles.AlignmentStyles[0], OpenMode.ForRead);
                    name = als.Name;
                }
                catch
                {
                }
            }
            );
            return name;
        }

        /// <summary>
        /// Reads the first alignment label-set style's name in its own transaction, or returns an
        /// empty string on failure. This matches the default that GetAlignmentlabelSetId picks.
        /// </summary>
        public static string GetAlignmentLabelSetName()
        {
            string Name = "";
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);
                    AlignmentLabelSetStyle als = (AlignmentLabelSetStyle)ta.GetObject(doc.Styles.LabelSetStyles.AlignmentLabelSetStyles[0], OpenMode.ForRead);
                    Name = als.Name;
                }
                catch
                {
                }
            }
            );
            return Name;
        }

        /// <summary>
        /// Looks up a point style by exact name in the caller's transaction. GetPointStyleName uses
        /// prefix matching on a sorted list; here, an empty name instead means the first style in
        /// collection order, which need not be the alphabetically first.
        /// </summary>
        public static ObjectId GetPointStyle(Transaction ta, string Name)
        {
            try
            {
                CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);

                if (string.IsNullOrEmpty(Name))
                {
                    return doc.Styles.PointStyles[0];
                }

                foreach (ObjectId i in doc.Styles.PointStyles)
                {
                    PointStyle als = (PointStyle)ta.GetObject(i, OpenMode.ForRead);
                    if (als.Name == Name)
                    {
                        return i;
                    }
                }
            }
            catch
            {
            }

            return new ObjectId();
        }

        /// <summary>
        /// Same exact-name lookup over point label styles. An empty name gives the first entry in
        /// collection order, and a miss or an exception gives a null ObjectId.
        /// </summary>
        public static ObjectId GetPointLabelStyle(Transaction ta, string Name)
        {
            try
            {
                CivilDocument doc = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);

                if (string.IsNullOrEmpty(Name))
                {
                    return doc.Styles.LabelStyles.PointLabelStyles.LabelStyles[0];
                }

                foreach (ObjectId i in doc.Styles.LabelStyles.PointLabelStyles.LabelStyles)
                {
                    LabelStyle als = (LabelStyle)ta.GetObject(i, OpenMode.ForRead);
                    if (als.Name == Name)
                    {
                        return i;
                    }
                }
            }
            catch
            {
            }

            return new ObjectId();
        }

        /// <summary>
        /// Builds one ExportablePoints from each point group's name, in collection order. An
        /// exception ends the loop, and the partial list is returned.
        /// </summary>
        public static List<Model.Export.ExportablePoints> GetPointGroups(CivilDocument doc)
        {
            List<Model.Export.ExportablePoints> Names = new List<Model.Export.ExportablePoints>();

            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                try
                {
                    Autodesk.Civil.DatabaseServices.PointGroupCollection collection = doc.PointGroups;
                    foreach (ObjectId pointGroupId in collection)
                    {
                        // The drawing's built-in all-points group is left out by comparing ids
                        // with AllPointsPointGroupId, so only the named groups are listed.
                        if (pointGroupId != collection.AllPointsPointGroupId)
                        {
                            Autodesk.Civil.DatabaseServices.PointGroup polGroup = (Autodesk.Civil.DatabaseServices.PointGroup)ta.GetObject(pointGroupId, OpenMode.ForRead);
                            Names.Add(new Model.Export.ExportablePoints(polGroup.Name));
                        }
                    }
                }
                catch
                {
                }
            }
            );

            return Names;
        }

        /// <summary>
        /// Gathers the ObjectId of every record in the layer table of the active MDI document's
        /// database. That database can differ from the WorkingDatabase used elsewhere in this
        /// class. There is no catch, so a read error propagates to the caller.
        /// </summary>
        public static List<AutoCAD.Extensions.DatabaseServices.ObjectId<LayerTableRecord>> GetLayerIDS()
        {
            List<AutoCAD.Extensions.DatabaseServices.ObjectId<LayerTableRecord>> IDS = new List<AutoCAD.Extensions.DatabaseServices.ObjectId<LayerTableRecord>>();

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                // Layer Table de la base de données
                LayerTable acLyrTbl;
                // The as cast yields null instead of throwing, and the null check then leaves the
                // list empty.
                acLyrTbl = ta.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (acLyrTbl != null)
                {
                    foreach (ObjectId acObjId in acLyrTbl)
                    {
                        LayerTableRecord acLyrTblRec;
                        acLyrTblRec = ta.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;
                        IDS.Add(acLyrTblRec.ObjectId);
                    }
                }
            }
            );
            return IDS;
        }
    }
}
