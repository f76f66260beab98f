/*
 * Writes checked alignments, point groups and kilometer alignments from the drawing into a
 * tab-separated text file. A header line built from drawing properties comes first, then project
 * info. After that, one transaction covers three sections in fixed order: alignment blocks,
 * points, and kilometer blocks. Every section writes through the same StreamWriter. For each
 * alignment a WelmeNoObject is filled with entities, sorted, and then asked to write them, so its
 * Add, Sort and Write calls must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

using Welmeno.Model.Common;
using Welmeno.Model.Export;

namespace Welmeno.Export
{
    public class WelmenoExport
    {
        /// <summary>
        /// The file at model.FilePath is created or overwritten; nothing is appended to earlier
        /// content.
        /// </summary>
        public static void Execute(ExportModel model)
        {
            // This value feeds only the header date, written month first with dots (MM.dd.yyyy);
            // the creator timestamp reads the clock again.
            DateTime now = DateTime.Now;

            WelmenoDrawingProperties drawingProperties =
                CustomDrawingProperties.GetAllWelmenoProperties();

            List<ProjectInfo> projectInformations =
                ProjectInfo.GetAllProjectInfoFromDrawing();

            // Encoding.Default is the platform's default encoding, so the file's bytes depend on
            // the machine running the export.
            using (var sw = new StreamWriter(model.FilePath, false, Encoding.Default))
            {
                sw.WriteLine("@XTRA\t" + drawingProperties.Language + "\t" + drawingProperties.Grid +
                    "\t" + now.ToString("MM.dd.yyyy") + "\t" + drawingProperties.Creator + " " + DateTime.Now.ToString());

                // Project info always lands between the header and the first alignment block.
                ProjectInfo.AddProjectInfoToFile(projectInformations, sw);

                // All database reads in the three sections share this single transaction, which is
                // passed to every helper as ta.
                TransactionHelper.Wrap((ta) =>
                {
                    {
                        foreach (ExportableAlignment expAx in model.Alignments)
                        {
                            if (expAx.IsChecked)
                            {
                                // An alignment is exported only if both it and its chosen profile
                                // pass these checks; otherwise its whole block, including the N
                                // line and separator, is skipped.
                                bool isAllowedAlignment = CivilAlignment.IsAllowedAlignment(expAx.ObjectID, ta);
                                bool isAllowedProfile = CivilProfile.IsAllowedProfile(expAx.ProfileID, ta);

                                if (isAllowedAlignment && isAllowedProfile)
                                {
                                    {
                                        Alignment alignment = ta.GetObject(expAx.ObjectID, OpenMode.ForRead) as Alignment;

                                        WelmeNoObjectProjectInfo alignmentProjectInfo = WelmenoAlignmentExtendedDataProperties.GetExtendedProperties(alignment.ObjectId, ta);
                                        // The N line joins the construction and demolition phase
                                        // numbers with a slash, then adds project name, gauge and
                                        // quality.
                                        sw.WriteLine("N\t" + alignmentProjectInfo.PhaseConstructionNumber.ToString() + "/" + alignmentProjectInfo.PhaseDemolitionNumber.ToString() + "\t" + alignmentProjectInfo.ProjectName + "\t" + alignmentProjectInfo.Gauge + "\t" + alignmentProjectInfo.Quality);

                                        Profile profile = null;
                                        // If the profile cannot be opened, the exception is
                                        // swallowed and profile stays null, so the alignment is
                                        // still written.
                                        try
                                        {
                                            profile = ta.GetObject(expAx.ProfileID, OpenMode.ForRead) as Profile;
                                        }
                                        catch { }

                                        WelmeNoObject welmeNoObject = new WelmeNoObject(alignment);

                                        welmeNoObject.AddAlignmentEntities(CivilAlignment.SortEntities(alignment.Entities));
                                        welmeNoObject.AddAlignmentSubEntities(alignment.GetSubEntities().ToList());
                                        // Sorting comes after both entities and sub-entities are
                                        // added, so the combined list is ordered as a whole.
                                        welmeNoObject.SortAlignmentEntities();
                                        // With no profile, no profile entities are added, though
                                        // WriteProfileEntities is still called below.
                                        if (profile != null)
                                        {
                                            welmeNoObject.AddProfileEntities(CivilProfile.SortEntities(profile.Entities));
                                        }
                                        welmeNoObject.AddCANTEntities(alignment);

                                        // The three writes run in this order, so each block lists
                                        // alignment, then profile, then cant entries.
                                        welmeNoObject.WriteAlignmentEntities(sw);
                                        welmeNoObject.WriteProfileEntities(sw);
                                        welmeNoObject.WriteCANTEntities(sw);
                                    }

                                    // Every exported alignment block ends with a separator.
                                    sw.WriteLine("");
                                }
                            }
                        }
                    }

                    // Tracks whether any point was written, so the blank separator appears only
                    // after a non-empty point section.
                    bool addedPoint = false;
                    {
                        foreach (ExportablePoints expPg in model.PointGroups)
                        {
                            if (expPg.IsChecked)
                            {
                                // The group is looked up by name in the active document; an
                                // unknown name throws out of the export.
                                foreach (CogoPoint item in CivilPoint.GetCogoPoints(ta.GetObject(CivilApplication.ActiveDocument.PointGroups[expPg.Name],
                                    OpenMode.ForRead) as PointGroup))
                                {
                                    // Each CogoPoint in a checked group becomes its own entry, in
                                    // the order the group returns them.
                                    TopoPoint topoPoint = new TopoPoint(item);
                                    topoPoint.WritePointEntities(sw);
                                    addedPoint = true;
                                }
                            }
                        }
                    }

                    if (addedPoint)
                    {
                        sw.WriteLine("");
                    }

                    // write the milages 
                    {
                        // Unlike the first section, these alignments and profiles are not run
                        // through the allowed checks before export.
                        foreach (ExportableAlignment expAx in model.KilometerAlignments)
                        {
                            if (expAx.IsChecked)
                            {
                                Alignment alignment = ta.GetObject(expAx.ObjectID, OpenMode.ForRead) as Alignment;

                                KilometerValues kilometerValues = KilometerAlignmentExtendedData.GetKilometerValues(ta, alignment.ObjectId);
                                // Each kilometer block opens with an @KILB line carrying the Kline
                                // and Kaxis values read from the alignment's extended data.
                                sw.WriteLine("@KILB\t" + kilometerValues.Kline.ToString() + "\t" + kilometerValues.Kaxis);

                                Profile profile = null;
                                try
                                {
                                    profile =
                                        ta.GetObject(expAx.ProfileID, OpenMode.ForRead) as Profile;
                                }
                                catch { }

                                WelmeNoObject welmeNoObject = new WelmeNoObject(alignment);
                                welmeNoObject.AddKilometerAlignmentEntities(CivilAlignment.SortEntities(alignment.Entities));
                                welmeNoObject.AddKilometerAlignmentSubEntities(alignment.GetSubEntities().ToList());
                                // Station equations are added as mileage jumps before sorting, so
                                // they are ordered together with the alignment entities.
                                welmeNoObject.AddMilageJumpsEntities(alignment.StationEquations);
                                welmeNoObject.SortKilometerAlignmentEntities();
                                // Initial heights are added only when the profile could be opened;
                                // otherwise the block is written without them.
                                if (profile != null)
                                {
                                    welmeNoObject.AddInitialHeights(profile);
                                }

                                welmeNoObject.WriteKilometerAlignmentEntities(sw);
                                // A blank line closes every kilometer block, as in the alignment
                                // section.
                                sw.WriteLine("");
                            }
                        }
                    }
                }
                   );
            }
        }
    }
}
