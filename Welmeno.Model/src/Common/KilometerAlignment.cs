/*
 * Builds kilometer alignments, whose TopoKilometerAlignmentEntity items live in their own list,
 * and stores three kilometer values on a Civil 3D alignment as an AEC property set.
 * AddingKilometerAlignmentProperties creates the set definition if the drawing lacks it; ADD then
 * looks that definition up, attaches it to one alignment and writes the values. GetKilometerValues
 * reads them back inside a transaction the caller supplies. A value that fails to write or convert
 * is skipped by an empty catch, so the earlier or default value stays. MilageJump and
 * KilometerValues are plain data holders.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Welmeno.Model.Common;

public class KilometerAlignment : HorizontalAlignment
{
    /// <summary>
    /// Hides the base list with new: code holding this object as a HorizontalAlignment sees the
    /// base Entities, which the methods of this class never fill.
    /// </summary>
    public new List<TopoKilometerAlignmentEntity> Entities { get; set; }
    /// <summary>
    /// Starts at 1, as in the base class, so the first string-array entity is numbered 1.
    /// </summary>
    private int EntityCount { get; set; }

    /// <summary>
    /// The base constructor cleans the name; the own counter and list are set here because they
    /// hide the base ones.
    /// </summary>
    public KilometerAlignment(string name, string description) : base(name, description)
    {
        EntityCount = 1;
        IsKilometerAlignment = true;
        Entities = new List<TopoKilometerAlignmentEntity>();
    }

    /// <summary>
    /// A mileage jump row is built without a number, yet the counter still advances, so rows
    /// normal, jump, normal get numbers 1, none and 3.
    /// </summary>
    public void AddEntity(string[] alignmentEntitystring, string LineNumber, bool IsMilageJump)
    {
        if (!IsMilageJump)
        {
            Entities.Add(new TopoKilometerAlignmentEntity(alignmentEntitystring, EntityCount, LineNumber));
        }
        else
        {
            Entities.Add(new TopoKilometerAlignmentEntity(alignmentEntitystring));
        }
        EntityCount++;
    }

    public new void AddEntity(AlignmentCurve curve)
    {
        // Only line, arc and spiral curves are kept; a curve of any other type is dropped without
        // notice.
        if (curve.EntityType == AlignmentEntityType.Line || curve.EntityType == AlignmentEntityType.Arc ||
            curve.EntityType == AlignmentEntityType.Spiral)
        {
            Entities.Add(new TopoKilometerAlignmentEntity(curve));
        }
    }

    public void AddEntity(StationEquation milageJump)
    {
        // Station equations are added without a number and do not touch the counter.
        Entities.Add(new TopoKilometerAlignmentEntity(milageJump));
    }

    public new void AddEntity(AlignmentSubEntity curve)
    {
        // Unlike the curve overload, sub-entities are added without any type check.
        Entities.Add(new TopoKilometerAlignmentEntity(curve));
    }

    public override string ToString()
    {
        return Name;
    }
}

/// <summary>
/// Holds an incoming value, an outgoing value and a grade, set in the constructor and settable
/// later.
/// </summary>
public class MilageJump
{
    public double Incoming { get; set; }
    public double Outgoing { get; set; }
    public double Grade { get; set; }

    public MilageJump(double incoming, double outgoing, double grade)
    {
        Incoming = incoming;
        Outgoing = outgoing;
        Grade = grade;
    }
}

public class KilometerAlignmentExtendedData
{
    /// <summary>
    /// Order matters: the definition must exist and be attached before its values can be written.
    /// If AddingKilometerAlignmentProperties has not run, the lookup returns ObjectId.Null.
    /// </summary>
    public static void ADD(ObjectId AlignmentID, KilometerAlignment WelmeNoObject)
    {
        var PropSetDefID = GetPropertySetDefinitionID();
        ApplyPropertySetDefinition(AlignmentID, PropSetDefID);
        AddPropertiesToAlignment(AlignmentID, WelmeNoObject);
    }

    /// <summary>
    /// Scans every property set definition in the active drawing's dictionary and returns the id of
    /// the first one named propSetDefName, or ObjectId.Null if none matches.
    /// </summary>
    public static ObjectId GetPropertySetDefinitionID()
    {
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var db = doc.Database;
        var dictPropSetDef = new Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions(db);
        ObjectId PsetID = ObjectId.Null;
        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
        {
            foreach (ObjectId id in dictPropSetDef.Records)
            {
                try
                {
                    // A record that is not a PropertySetDefinition gives null and a
                    // NullReferenceException on Name, which the empty catch swallows so the scan
                    // moves on; the return below leaves only the lambda, ending the scan at the
                    // first match.
                    var pSetDef = (ta.GetObject(id, OpenMode.ForRead)) as Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition;
                    if (pSetDef.Name == propSetDefName)
                    {
                        PsetID = id;
                        return;
                    }
                }
                catch
                {
                }
            }
        }); return PsetID;
    }

    public static void ApplyPropertySetDefinition(ObjectId objectID, ObjectId PropertySetID)
    {
        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
        {
            // The target is opened for write, so this throws for an object that cannot be opened
            // that way.
            Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.AddPropertySet((ta.GetObject(objectID, OpenMode.ForWrite)), PropertySetID);
        });
    }

    /// <summary>
    /// Creates the WelmenoKilometerAlignment definition with KilometerLine, Kilometeraxis and
    /// IsKilometerAlignment; an existing definition of that name is left as it is, even if its
    /// properties differ.
    /// </summary>
    public static void AddingKilometerAlignmentProperties()
    {
        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            var DictPropSetDef = new Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions(db);
            // Returning here lets the method be called again without adding a second record under
            // the same name.
            if (DictPropSetDef.Has(propSetDefName, ta))
            {
                return;
            }

            var propNamesDatatypes = new[]
            {
                new Tuple<string,Autodesk.Aec.PropertyData.DataType>("KilometerLine", Autodesk.Aec.PropertyData.DataType.Integer),
                new Tuple<string,Autodesk.Aec.PropertyData.DataType>("Kilometeraxis",Autodesk.Aec.PropertyData.DataType.Text),
                new Tuple<string,Autodesk.Aec.PropertyData.DataType>("IsKilometerAlignment",Autodesk.Aec.PropertyData.DataType.TrueFalse),
            };

            //Adding a new Property Set Defination to the Dictionary
            try
            {
                // Any exception while building or registering the definition ends the method
                // without rethrowing, so callers learn of it only when a later lookup returns
                // ObjectId.Null.
                Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition pSetDef = new Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition();
                pSetDef.SetToStandard(db);
                pSetDef.SubSetDatabaseDefaults(db);
                pSetDef.Description = "Property Set For Welmeno Kilometer Alignment";
                var validClasses = new System.Collections.Specialized.StringCollection();
                pSetDef.SetAppliesToFilter(validClasses, false);

                //Adding new Property Definations to the Property Set Defination
                Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition propDef1 = new Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition();
                propDef1.SetToStandard(db);
                propDef1.SubSetDatabaseDefaults(db);
                propDef1.Name = "KilometerLine";
                propDef1.DataType = Autodesk.Aec.PropertyData.DataType.Integer;
                // The defaults 0, empty text and false match what GetKilometerValues returns when
                // a value cannot be read.
                propDef1.DefaultData = 0;
                pSetDef.Definitions.Add(propDef1);

                Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition propDef2 = new Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition();
                propDef2.SetToStandard(db);
                propDef2.SubSetDatabaseDefaults(db);
                propDef2.Name = "Kilometeraxis";
                propDef2.DataType = Autodesk.Aec.PropertyData.DataType.Text;
                propDef2.DefaultData = "";
                pSetDef.Definitions.Add(propDef2);


                Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition propDef3 = new Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition();
                propDef3.SetToStandard(db);
                propDef3.SubSetDatabaseDefaults(db);
                propDef3.Name = "IsKilometerAlignment";
                propDef3.DataType = Autodesk.Aec.PropertyData.DataType.TrueFalse;
                propDef3.DefaultData = false;
                pSetDef.Definitions.Add(propDef3);

                // The record is stored under propSetDefName, the name both the lookup and the
                // readers compare against; AddNewlyCreatedDBObject then hands the new object to
                // the transaction.
                DictPropSetDef.AddNewRecord(propSetDefName, pSetDef);
                ta.AddNewlyCreatedDBObject(pSetDef, true);
            }
            catch
            {
                return;
            }
        });
    }

    /// <summary>
    /// Sole name tying the definition, the lookup, the writer and the reader together; sets written
    /// under another value would no longer be found.
    /// </summary>
    public const string propSetDefName = "WelmenoKilometerAlignment";

    /// <summary>
    /// Finds the attached set whose definition is named propSetDefName, writes one value per
    /// property and stops after that first match; with no such set attached, nothing is written.
    /// </summary>
    public static void AddPropertiesToAlignment(ObjectId AlignmentID, KilometerAlignment WelmeNoObject)
    {
        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
        {
            // Opens the alignment for write, so it must be writable here, unlike in
            // GetKilometerValues.
            ObjectIdCollection propSetIds = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.GetPropertySets(ta.GetObject(AlignmentID, OpenMode.ForWrite));

            foreach (ObjectId id in propSetIds)
            {
                var ps = (ta.GetObject(id, OpenMode.ForWrite, false, false)) as Autodesk.Aec.PropertyData.DatabaseServices.PropertySet;
                Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition psd = (ta.GetObject(ps.PropertySetDefinition, OpenMode.ForWrite) as Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition);

                if (psd.Name == propSetDefName)
                {
                    foreach (Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition def in psd.Definitions)
                    {
                        int PropertyId = ps.PropertyNameToId(def.Name);
                        var v1 = ps.GetAt(PropertyId);
                        switch (def.Name.ToString())
                        {
                            case "KilometerLine":
                                try
                                {
                                    // The alignment name must be an integer string: "42" stores
                                    // 42, while "K42" makes Convert throw and the property keeps
                                    // its earlier value.
                                    ps.SetAt(PropertyId, Convert.ToInt32(WelmeNoObject.Name));
                                }
                                catch
                                {
                                }
                                break;

                            case "Kilometeraxis":
                                try
                                {
                                    ps.SetAt(PropertyId, WelmeNoObject.Description);
                                }
                                catch
                                {
                                }
                                break;

                            case "IsKilometerAlignment":
                                try
                                {
                                    ps.SetAt(PropertyId, WelmeNoObject.IsKilometerAlignment);
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                    return;
                }
            }
        });
    }

    /// <summary>
    /// Reads from every attached set named propSetDefName without stopping, so if several match,
    /// the last one's values win.
    /// </summary>
    public static KilometerValues GetKilometerValues(Transaction ta, ObjectId AlignmentID)
    {
        // An alignment without the set returns 0, empty text and false, and any value that fails
        // to convert keeps its default here.
        KilometerValues KilometerValues = new KilometerValues(0, "", false);

        // Opens the alignment and its sets for read only, so an alignment on a locked layer is read
        // too.
        ObjectIdCollection propSetIds = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.GetPropertySets(ta.GetObject(AlignmentID, OpenMode.ForRead));

        foreach (ObjectId id in propSetIds)
        {
            var ps = (ta.GetObject(id, OpenMode.ForRead, false, false)) as Autodesk.Aec.PropertyData.DatabaseServices.PropertySet;
            Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition psd = (ta.GetObject(ps.PropertySetDefinition, OpenMode.ForRead) as Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition);

            if (psd.Name == propSetDefName)
            {
                foreach (Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition def in psd.Definitions)
                {
                    int PropertyId = ps.PropertyNameToId(def.Name);
                    var v1 = ps.GetAt(PropertyId);
                    switch (def.Name)
                    {
                        case "KilometerLine":
                            try
                            {
                                // Convert.ToInt32 turns a null value into 0 and throws on text
                                // that is not a number, which leaves the default.
                                KilometerValues.Kline = Convert.ToInt32(v1);
                            }
                            catch
                            {
                            }
                            break;

                        case "Kilometeraxis":
                            try
                            {
                                KilometerValues.Kaxis = Convert.ToString(v1);
                            }
                            catch
                            {
                            }
                            break;

                        case "IsKilometerAlignment":
                            try
                            {
                                KilometerValues.IskAlignment = Convert.ToBoolean(v1);
                            }
                            catch
                            {
                            }
                            break;
                    }
                }
            }
        }
        return KilometerValues;
    }
}

/// <summary>
/// Result of GetKilometerValues: the kilometer line number, the axis text and the kilometer flag.
/// </summary>
public class KilometerValues
{
    public int Kline { get; set; }
    public string Kaxis { get; set; }
    public bool IskAlignment { get; set; }

    public KilometerValues(int line, string kaxis, bool isKalignment)
    {
        Kline = line;
        Kaxis = kaxis;
        IskAlignment = isKalignment;
    }
}
