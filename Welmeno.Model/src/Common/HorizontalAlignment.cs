/*
 * Holds a named alignment with its ordered list of TopoAlignmentEntity items, plus project, phase,
 * gauge and quality data carried along for import. Entities come either from parsed string arrays,
 * which get a running number, or from Civil 3D alignment curves and sub-entities, which are added
 * without one. Both constructors clean the name the same way and start with an empty list.
 */
using Autodesk.Civil.DatabaseServices;

namespace Welmeno.Model.Common;

public class HorizontalAlignment
{
    public string Name { get; set; }
    public string Description { get; set; }
    public List<TopoAlignmentEntity> Entities { get; set; }
    private int EntityCount { get; set; }

    public bool IsKilometerAlignment { get; set; }

    

    //just for import into Civil 3d
    public Phase PhaseConstruction { get; set; }
    public Phase PhaseDemolition { get; set; }
    public ProjectInfo ProjectInfo { get; set; }

    public string Gauge { get; set; }
    public string Quality { get; set; }   


    public HorizontalAlignment(string name, string description)
    {
        // Each of ^ ; = , " * ? ' becomes an underscore, so "A;B=1" is stored as "A_B_1"; name
        // must not be null, or Contains throws.
        if (name.Contains("^")) { name = name.Replace("^", "_"); }
        if (name.Contains(";")) { name = name.Replace(";", "_"); }
        if (name.Contains("=")) { name = name.Replace("=", "_"); }
        if (name.Contains(",")) { name = name.Replace(",", "_"); }
        if (name.Contains("\"")) { name = name.Replace("\"", "_"); }
        if (name.Contains("*")) { name = name.Replace("*", "_"); }
        if (name.Contains("?")) { name = name.Replace("?", "_"); }
        if (name.Contains("'")) { name = name.Replace("'", "_"); }

        Name = name;
        Description = description;
        Entities = new List<TopoAlignmentEntity>();
        // Numbering starts at 1 and only the string-array AddEntity advances it, so the third
        // parsed row is numbered 3 however many curves were added in between.
        EntityCount = 1;
    }

    /// <summary>
    /// Cleans the name exactly as the two-argument constructor does, then also stores the
    /// import-only project, phase, gauge and quality values.
    /// </summary>
    public HorizontalAlignment(string name, string description, ProjectInfo project, Phase phaseConstruction, Phase phaseDemolition, string gauge, string quality)
    {
        if (name.Contains("^")) { name = name.Replace("^", "_"); }
        if (name.Contains(";")) { name = name.Replace(";", "_"); }
        if (name.Contains("=")) { name = name.Replace("=", "_"); }
        if (name.Contains(",")) { name = name.Replace(",", "_"); }
        if (name.Contains("\"")) { name = name.Replace("\"", "_"); }
        if (name.Contains("*")) { name = name.Replace("*", "_"); }
        if (name.Contains("?")) { name = name.Replace("?", "_"); }
        if (name.Contains("'")) { name = name.Replace("'", "_"); }

        Name = name;
        Description = description;
        Entities = new List<TopoAlignmentEntity>();
        EntityCount = 1;
        ProjectInfo = project;
        PhaseConstruction = phaseConstruction;
        PhaseDemolition = phaseDemolition;
        Gauge = gauge;
        Quality = quality;
    }

    /// <summary>
    /// Passes the current number and the source line label to the new entity, then advances the
    /// counter for the next row.
    /// </summary>
    public void AddEntity(string[] alignmentEntitystring, string LineNumber)
    {
        Entities.Add(new TopoAlignmentEntity(alignmentEntitystring, EntityCount, LineNumber));
        EntityCount++;
    }

    public void AddEntity(AlignmentCurve curve)
    {
        // Curve entities get no running number and leave the counter untouched.
        Entities.Add(new TopoAlignmentEntity(curve));
    }

    public void AddEntity(AlignmentSubEntity curve)
    {
        Entities.Add(new TopoAlignmentEntity(curve));
    }

    public override string ToString()
    {
        return Name;
    }
}
