/*
 * Manages the WelmenoAlignment property set in the active drawing. AddProperties creates its
 * definition, with eleven text and integer properties, once per drawing. ADD attaches a set of
 * that definition to an alignment and fills it from a HorizontalAlignment, and
 * GetExtendedProperties reads the values back into a WelmeNoObjectProjectInfo. The definition must
 * exist before ADD runs, since GetPropertySetDefinitionID finds it only by name and otherwise
 * yields a default ObjectId. Writing and reading both match each property by its name string, so a
 * property renamed in the definition list must also be renamed in both of those methods.
 */
using System;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using System.Collections.Specialized;
using AutoCADApplication = Autodesk.AutoCAD.ApplicationServices.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

namespace Welmeno.Model.Common
{
    /// <summary>
    /// Creates the WelmenoAlignment property set definition, attaches it to alignments, and writes
    /// and reads its values.
    /// </summary>
    public class WelmenoAlignmentExtendedDataProperties
    {
        /// <summary>
        /// The definition is stored under this name in the drawing's property set definition
        /// dictionary, and every method here finds it again by the same name.
        /// </summary>
        public const string propSetDefName = "WelmenoAlignment";



        /// <summary>
        /// Each step runs in its own Wrap call. The set must be attached before
        /// AddPropertiesToAlignment runs, because that method only writes to sets that are already
        /// on the alignment.
        /// </summary>
        public static void ADD(ObjectId AlignmentID, HorizontalAlignment WelmeNoObject)
        {
            ObjectId psdId = GetPropertySetDefinitionID();
            ApplyPropertySetDefinition(AlignmentID, psdId);
            AddPropertiesToAlignment(AlignmentID, WelmeNoObject);
        }
        /// <summary>
        /// Obtenir l'Objectid de la propriété  WelmenoAlignment
        /// </summary>
        /// <returns></returns>
        public static ObjectId GetPropertySetDefinitionID()
        {
            ObjectId PsetID;

            // The search uses the active document's database, whatever drawing AlignmentID belongs
            // to.
            Database db = AutoCADApplication.DocumentManager.MdiActiveDocument.Database;
            DictionaryPropertySetDefinitions dictPropSetDef = new DictionaryPropertySetDefinitions(db);
            // Starts as the default ObjectId, which is what the caller gets when no record carries
            // the name.
            PsetID = new ObjectId();
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                // Walks the definition records until one named WelmenoAlignment is found.
                foreach (ObjectId objId in dictPropSetDef.Records)
                {
                    try
                    {
                        // The as cast gives null for a record that is not a PropertySetDefinition;
                        // reading Name then throws, and the empty catch skips that record.
                        PropertySetDefinition propDef = ta.GetObject(objId, OpenMode.ForRead) as PropertySetDefinition;

                        if (propDef.Name == propSetDefName)
                        {
                            PsetID = objId;
                            // Leaves only the lambda, not the method; PsetID, captured by the
                            // lambda, carries the found id out to the return below.
                            return;
                        }
                    }
                    catch { }
                }
            });
            return PsetID;
        }
        /// <summary>
        /// Appliquer la property set sur l'objet de l'alignement
        /// </summary>
        /// <param name="objectID"></param>
        /// <param name="PropertySetID"></param>
        public static void ApplyPropertySetDefinition(ObjectId objectID, ObjectId PropertySetID)
        {
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                // The object is opened for write because adding a property set changes it.
                Autodesk.AutoCAD.DatabaseServices.DBObject dbObj = ta.GetObject(objectID, OpenMode.ForWrite);
                PropertyDataServices.AddPropertySet(dbObj, PropertySetID);
            });
        }

        /// <summary>
        /// Réaliser l'ajout des propriétés sur la DB si il n'éxistent pas
        /// </summary>
        public static void AddProperties()
        {
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                // Any exception inside, whether from the dictionary lookup or from building a
                // definition, ends the method without reaching the caller. A failed creation
                // therefore shows up only later, when GetPropertySetDefinitionID finds nothing.
                try
                {
                    // Récupérer la Database et l'éditeur
                    Document doc = AutoCADApplication.DocumentManager.MdiActiveDocument;
                    Database Bdd = doc.Database;
                    Editor ed = doc.Editor;

                    // Créer ou récupérer les propriétés
                    DictionaryPropertySetDefinitions dictPropSetDef = new DictionaryPropertySetDefinitions(Bdd);
                    // Returns early when the definition already exists, so calling this again on
                    // the same drawing creates no duplicate.
                    if (dictPropSetDef.Has(propSetDefName, ta))
                    {                        return; }

                    // Créer toutes les propriétés et leur type
                    var definizioni = new[]
                    {
                        Tuple.Create("Gauge", DataType.Text),
                        Tuple.Create("Quality", DataType.Text),
                        Tuple.Create("ProjectName", DataType.Text),
                        Tuple.Create("ProjectDescription", DataType.Text),
                        Tuple.Create("ProjectCreator",  DataType.Text),
                        new Tuple<string, DataType>("PhaseConstructionNumber",  DataType.Integer),
                        new Tuple<string, DataType>("PhaseConstructionDescription",  DataType.Text),
                        new Tuple<string, DataType>("PhaseConstructionComment",  DataType.Text),
                        new Tuple<string, DataType>("PhaseDemolitionNumber",  DataType.Integer),
                        new Tuple<string, DataType>("PhaseDemolitionDescription",  DataType.Text),
                        new Tuple<string, DataType>("PhaseDemolitionComment",  DataType.Text),
                    };

                    // Définition générale des propriétés
                    PropertySetDefinition pSetDef = new PropertySetDefinition();
                    pSetDef.SetToStandard(Bdd);
                    pSetDef.SubSetDatabaseDefaults(Bdd);
                    pSetDef.Description = "Property Set For Welmeno Alignment";


                    // Appliquer les propriétés à l'entité
                    StringCollection collectionValues = new StringCollection();
                    pSetDef.SetAppliesToFilter(collectionValues, false);

                    // Itérer dans la liste des données
                    foreach (var def in definizioni)
                    {

                        // Définition des propriétes 
                        PropertyDefinition propDef = new PropertyDefinition();
                        propDef.SetToStandard(Bdd);
                        propDef.SubSetDatabaseDefaults(Bdd);
                        propDef.Name = def.Item1;
                        propDef.DataType = def.Item2;
                        // Each property gets a default that matches its type: 0 for the two
                        // Integer entries, PhaseConstructionNumber and PhaseDemolitionNumber, and
                        // an empty string for the nine Text entries. A new set reads those
                        // defaults until something is written.
                        if (def.Item2 == DataType.Integer)
                        {
                            propDef.DefaultData = 0;

                        }
                        else if (def.Item2 == DataType.Text)
                        {
                            propDef.DefaultData = "";
                        }
                        // The property definitions are added in list order, and all of them are
                        // added before the set definition itself is stored.
                        pSetDef.Definitions.Add(propDef);

                    }
                    // Ajouter l'ensemble des propriétes dans la DB
                    dictPropSetDef.AddNewRecord(propSetDefName, pSetDef);
                    // The new definition is added to the dictionary first and only then registered
                    // with the transaction as a newly created object.
                    ta.AddNewlyCreatedDBObject(pSetDef, true);

                }
                catch (Exception) { }
            });
        }
        /// <summary>
        /// Ajouter les valeurs propriétés de l'objet Welmeno à l'alignement
        /// </summary>
        /// <param name="AlignmentID"></param>
        /// <param name="WelmeNoObject"></param>
        public static void AddPropertiesToAlignment(ObjectId AlignmentID, HorizontalAlignment WelmeNoObject)
        {

            // The alignment and every property set on it are opened for write. Sets of other
            // definitions are opened too but left unchanged, because only the name test below
            // selects the set to fill.
            AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
            {
                // Itérer sur les entités existantes
                foreach (ObjectId objId in PropertyDataServices.GetPropertySets((Alignment)ta.GetObject(AlignmentID,Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite)))
                {
                    // Lire l'élément
                    PropertySet pSetLoop = ta.GetObject(objId, OpenMode.ForWrite, false, false) as PropertySet;

                    // Récupérer les définitions
                    PropertySetDefinition pSetDef = ta.GetObject(pSetLoop.PropertySetDefinition, OpenMode.ForWrite) as PropertySetDefinition;

                    // Vérifier que c'est la bonne propriété par rapport a Welmeno
                    if (pSetDef.Name == propSetDefName)
                    {
                        // Lire dans toutes les définitions
                        foreach (PropertyDefinition propDef in pSetDef.Definitions)
                        {

                            // PropertyNameToId turns the definition's name into the id that GetAt
                            // and SetAt need, so each value lands under the property the loop is
                            // visiting.
                            int propId = pSetLoop.PropertyNameToId(propDef.Name);
                            object LoopValues = pSetLoop.GetAt(propId);

                            // A phase number is written only when the phase object exists. With no
                            // phase, the stored value stays as it was (0 on a fresh set), and if
                            // reading the number throws, 0 is written instead.
                            if (propDef.Name == "PhaseConstructionNumber")

                                try { if (WelmeNoObject.PhaseConstruction != null)
                                    {
                                        pSetLoop.SetAt(propId, WelmeNoObject.PhaseConstruction.Number);

                                    }
                                        }
                                catch { pSetLoop.SetAt(propId, 0); }
                            // The demolition phase number follows the same rule: nothing is
                            // written when the phase is null, and 0 is written when reading it
                            // throws.
                            if (propDef.Name == "PhaseDemolitionNumber")
                                try { if (WelmeNoObject.PhaseDemolition != null)
                                    {
                                        pSetLoop.SetAt(propId, WelmeNoObject.PhaseDemolition.Number);
                                    }
                                } catch { pSetLoop.SetAt(propId, 0); }
                            // A throw here, for example when ProjectInfo is null, is caught and
                            // leaves the stored project name unchanged; the description and
                            // creator below behave the same way.
                            if (propDef.Name == "ProjectName")
                                try
                                {   

                                    pSetLoop.SetAt(propId, WelmeNoObject.ProjectInfo.Name);
                                }
                                catch{ }
                            // Gauge and Quality are passed to SetAt as they are, with no
                            // conversion to text; if SetAt throws, the catch keeps the old value.
                            if (propDef.Name == "Gauge")
                                try
                                {

                                    pSetLoop.SetAt(propId, WelmeNoObject.Gauge);
                                }
                                catch { }
                            if (propDef.Name == "Quality")
                                try
                                {

                                    pSetLoop.SetAt(propId, WelmeNoObject.Quality);
                                }
                                catch { }
                            if (propDef.Name == "ProjectDescription")
                                try
                                {

                                    pSetLoop.SetAt(propId, WelmeNoObject.ProjectInfo.Description);
                                }
                                catch { }
                            if (propDef.Name == "ProjectCreator")
                                try
                                {

                                    pSetLoop.SetAt(propId, WelmeNoObject.ProjectInfo.Creator);
                                }
                                catch { }

                            // The description and comment of each phase follow the number rule but
                            // have no fallback: a missing phase or a throw leaves the stored text
                            // as it was.
                            if (propDef.Name == "PhaseConstructionDescription")
                                try
                                {
                                    if (WelmeNoObject.PhaseConstruction != null)
                                    {
                                        pSetLoop.SetAt(propId, WelmeNoObject.PhaseConstruction.Description);
                                    }
                                }
                                catch { }
                            if (propDef.Name == "PhaseDemolitionDescription")
                                try
                                {
                                    if (WelmeNoObject.PhaseDemolition != null)
                                    {
                                        pSetLoop.SetAt(propId, WelmeNoObject.PhaseDemolition.Description);
                                    }
                                }
                                catch { }
                            if (propDef.Name == "PhaseConstructionComment")
                                try
                                {
                                    if (WelmeNoObject.PhaseConstruction != null)
                                    {
                                        pSetLoop.SetAt(propId, WelmeNoObject.PhaseConstruction.Comment);
                                    }
                                }
                                catch { }
                            if (propDef.Name == "PhaseDemolitionComment")
                                try
                                {
                                    if (WelmeNoObject.PhaseDemolition != null)
                                    {
                                        pSetLoop.SetAt(propId, WelmeNoObject.PhaseDemolition.Comment);
                                    }
                                }
                                catch { }
                        }
                        // Only the first WelmenoAlignment set found is written; this return ends
                        // the whole lambda, not just the inner loop.
                        return;
                    }
                }

            });
        }
        /// <summary>
        /// Obtenir les extension Data Properties de Welmeno d'un alignment donné en param
        /// </summary>
        /// <param name="AlignmentID"></param>
        /// <param name="ta"></param>
        /// <returns></returns>
        public static Model.Common.WelmeNoObjectProjectInfo GetExtendedProperties(ObjectId AlignmentID, Transaction ta)
        {

            // Uses the caller's transaction and opens for read only, so an alignment on a locked
            // layer is read too. An alignment without this set yields a fresh object with no values
            // read.
            Model.Common.WelmeNoObjectProjectInfo WelmeNoObject = new WelmeNoObjectProjectInfo();
            // Itérer sur les entités existantes
            foreach (ObjectId objId in PropertyDataServices.GetPropertySets((Alignment)ta.GetObject(AlignmentID, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)))
            {
                // Lire l'élément UserProperty Object
                PropertySet pSetLoop = ta.GetObject(objId, OpenMode.ForRead, false, false) as PropertySet;

                // Récupérer les définitions
                PropertySetDefinition pSetDef = ta.GetObject(pSetLoop.PropertySetDefinition, OpenMode.ForRead) as PropertySetDefinition;
                // Vérifier que c'est la bonne propriété par rapport a Welmeno
                if (pSetDef.Name == propSetDefName)
                {
                    // Lire dans toutes les définitions
                    foreach (PropertyDefinition propDef in pSetDef.Definitions)
                    {
                        // obtenir les properties
                        int propId = pSetLoop.PropertyNameToId(propDef.Name);
                        // The raw value is read once per definition and then converted by
                        // whichever name test matches. Unlike the write side, this loop continues
                        // over every set, so with two WelmenoAlignment sets on one alignment, the
                        // later set's values overwrite the earlier ones.
                        object value = pSetLoop.GetAt(propId);
                        // si Gauge
                        if (propDef.Name == "Gauge")
                        {
                            try
                            {
                                // value.ToString() throws on a null value, and the catch then
                                // leaves Gauge unset. The Convert.ToString calls below instead
                                // give an empty string for null.
                                WelmeNoObject.Gauge = value.ToString();
                            }
                            catch { }
                        }
                        //si Quality
                        if (propDef.Name == "Quality")
                        {
                            try
                            {
                                WelmeNoObject.Quality = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si ProjectName
                        if (propDef.Name == "ProjectName")
                        {
                            try
                            {
                                // The name is stored as ProjectName on the returned object, while
                                // the write side takes it from ProjectInfo.Name of the
                                // HorizontalAlignment.
                                WelmeNoObject.ProjectName = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si ProjectDescription
                        if (propDef.Name == "ProjectDescription")
                        {
                            try
                            {
                                WelmeNoObject.ProjectDescription = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si ProjectCreator
                        if (propDef.Name == "ProjectCreator")
                        {
                            try
                            {
                                WelmeNoObject.Projectcreator = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si PhaseConstructionNumber
                        if (propDef.Name == "PhaseConstructionNumber")
                        {
                            // Lire la valeur
                            try
                            {
                                // Phase numbers are kept as strings here and turned into integers
                                // after the loop; for example, a stored 3 becomes "3" here and
                                // then 3 below.
                                WelmeNoObject.PhaseConstructionNumber = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si PhaseConstructionDescription
                        if (propDef.Name == "PhaseConstructionDescription")
                        {
                            // Lire la valeur
                            try
                            {
                                // A null PhaseConstruction would make this assignment throw; the
                                // catch keeps the loop going and leaves the description unset.
                                WelmeNoObject.PhaseConstruction.Description = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si PhaseConstructionComment
                        if (propDef.Name == "PhaseConstructionComment")
                        {

                            // Lire la valeur
                            try
                            {
                                WelmeNoObject.PhaseConstruction.Comment = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si PhaseDemolitionNumber
                        if (propDef.Name == "PhaseDemolitionNumber")
                        {

                            // Lire la valeur
                            try
                            {
                                WelmeNoObject.PhaseDemolitionNumber = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si PhaseDemolitionDescription
                        if (propDef.Name == "PhaseDemolitionDescription")
                        {

                            // Lire la valeur
                            try
                            {
                                // The demolition description and comment follow the same pattern
                                // as the construction ones above, with any throw caught and the
                                // field left unset.
                                WelmeNoObject.PhaseDemolition.Description = Convert.ToString(value);
                            }
                            catch { }
                        }
                        // si PhaseDemolitionComment
                        if (propDef.Name == "PhaseDemolitionComment")
                        {

                            // Lire la valeur
                            try
                            {
                                WelmeNoObject.PhaseDemolition.Comment = Convert.ToString(value);
                            }
                            catch { }
                        }
                    }
                }
            }
            // Skipped when the number was never read or was read as an empty string. A non-numeric
            // string makes Convert.ToInt32 throw FormatException, and since no catch surrounds
            // this conversion, the exception reaches the caller.
            if (!string.IsNullOrEmpty(WelmeNoObject.PhaseConstructionNumber))
            {
                WelmeNoObject.PhaseConstruction.Number = Convert.ToInt32(WelmeNoObject.PhaseConstructionNumber);

            }
            // The same conversion for the demolition phase; for example, "12" gives
            // PhaseDemolition.Number 12.
            if (!string.IsNullOrEmpty(WelmeNoObject.PhaseDemolitionNumber))
            {
                WelmeNoObject.PhaseDemolition.Number = Convert.ToInt32(WelmeNoObject.PhaseDemolitionNumber);

            }




            return WelmeNoObject;
        }



    }
}
