/*
 * Gathers the distinct projects and their phases from the rail alignments in the active Civil 3D
 * drawing and writes them as tab-separated lines to a text stream. GetAllProjectInfoFromDrawing
 * reads each rail alignment's extended properties into a WelmeNoObjectProjectInfo, merges
 * alignments that share project name, description and creator, and adds each phase once by number.
 * A phase number of 0, the Phase default, means no phase and is never listed. AddProjectInfoToFile
 * then writes that list in order.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System.IO;

namespace Welmeno.Model.Common;

public class ProjectInfo
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string Creator { get; set; }
    public List<Phase> Phases { get; set; }

    public ProjectInfo(string name, string description, string creator)
    {
        Name = name;
        Description = description;
        Creator = creator;
        Phases = new List<Phase>();
    }

    public ProjectInfo()
    {
        Name = "";
        Description = "";
        Creator = "";
        Phases = new List<Phase>();
    }

    /// <summary>
    /// Alignments of other types and those with an empty project name are skipped; projects keep
    /// the order in which their first alignment is met.
    /// </summary>
    public static List<ProjectInfo> GetAllProjectInfoFromDrawing()
    {
        List<ProjectInfo> Infos = new List<ProjectInfo>();

        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
        {
            foreach (ObjectId AlignmentId in CivilApplication.ActiveDocument.GetAlignmentIds())
            {
                Alignment Alignment = (Alignment)ta.GetObject(AlignmentId, OpenMode.ForRead);
                if (Alignment.AlignmentType == AlignmentType.Rail)
                {
                    WelmeNoObjectProjectInfo Info = WelmenoAlignmentExtendedDataProperties.GetExtendedProperties(Alignment.ObjectId, ta);
                    if (!String.IsNullOrEmpty(Info.ProjectName))
                    {
                        if (Infos.Any(p => (p.Name == Info.ProjectName) && (p.Description == Info.ProjectDescription) && (p.Creator == Info.Projectcreator)))
                        {
                            // Found by the same name, description and creator as the match above,
                            // so two projects sharing only a name keep their own phases.
                            ProjectInfo AlreadyExistingProject = Infos.Where(p => (p.Name == Info.ProjectName) && (p.Description == Info.ProjectDescription) && (p.Creator == Info.Projectcreator)).FirstOrDefault();
                            // Phases are matched by Number only, so if two alignments name phase 3
                            // with different descriptions, the first one seen is kept.
                            if (!AlreadyExistingProject.Phases.Any(phase => phase.Number == Info.PhaseConstruction.Number) && Info.PhaseConstruction.Number != 0)
                            {
                                AlreadyExistingProject.Phases.Add(Info.PhaseConstruction);
                            }
                            if (!AlreadyExistingProject.Phases.Any(phase => phase.Number == Info.PhaseDemolition.Number) && Info.PhaseDemolition.Number != 0)
                            {
                                AlreadyExistingProject.Phases.Add(Info.PhaseDemolition);
                            }
                        }
                        else
                        {
                            // A new project gets only the phases whose number is not 0, so a
                            // project can end up with an empty Phases list.
                            ProjectInfo p = new ProjectInfo(Info.ProjectName, Info.ProjectDescription, Info.Projectcreator);
                            if (Info.PhaseConstruction.Number != 0)
                            {
                                p.Phases.Add(Info.PhaseConstruction);
                            }
                            if (Info.PhaseDemolition.Number != 0)
                            {
                                p.Phases.Add(Info.PhaseDemolition);
                            }
                            Infos.Add(p);
                        }
                    }
                }
            }
        });
        return Infos;
    }

    /// <summary>
    /// Writes a blank line, then for each project an A line, one B line per phase and a closing
    /// blank line; project P, D, C with phase 1, Dig, x gives
    /// "A&lt;tab&gt;P&lt;tab&gt;D&lt;tab&gt;C", "B&lt;tab&gt;1&lt;tab&gt;Dig&lt;tab&gt;x" and an
    /// empty line.
    /// </summary>
    public static void AddProjectInfoToFile(List<ProjectInfo> Infos, StreamWriter sw)
    {
        sw.WriteLine("");
        foreach (var info in Infos)
        {
            sw.WriteLine("A" + "\t" + info.Name + "\t" + info.Description + "\t" + info.Creator);
            foreach (var phase in info.Phases)
            {
                sw.WriteLine("B" + "\t" + phase.Number.ToString() + "\t" + phase.Description + "\t" + phase.Comment);
            }
            sw.WriteLine("");
        }
    }

    public override string ToString()
    {
        return Name;
    }
}

/// <summary>
/// Number 0 with empty texts is the no-phase state that the project gathering skips.
/// </summary>
public class Phase
{
    public int Number { get; set; }
    public string Description { get; set; }
    public string Comment { get; set; }

    public Phase(int number, string description, string comment)
    {
        Number = number;
        Description = description;
        Comment = comment;
    }

    public Phase()
    {
        Number = 0;
        Description = "";
        Comment = "";
    }

    public override string ToString()
    {
        return Description;
    }
}

/// <summary>
/// Carries one alignment's project data; the constructor starts both phases empty and numbered 0,
/// with matching number strings "0".
/// </summary>
public class WelmeNoObjectProjectInfo
{
    public string PhaseConstructionNumber { get; set; }
    public string PhaseDemolitionNumber { get; set; }
    public string ProjectName { get; set; }
    // Added Member for Gauge and Quality
    public string Gauge { get; set; }
    public string Quality { get; set; }
    public string ProjectDescription { get; set; }
    public string Projectcreator { get; set; }
    public Phase PhaseConstruction { get; set; }
    public Phase PhaseDemolition { get; set; }
    public ProjectInfo ProjectInfo { get; set; }


    public WelmeNoObjectProjectInfo()
    {
        PhaseConstruction = new Phase();
        PhaseDemolition = new Phase();
        PhaseConstructionNumber = 0.ToString();
        PhaseDemolitionNumber = 0.ToString();
        // setting guage to default n and quality to default CM
        Gauge = "N";
        Quality = "CM";
    }
}
