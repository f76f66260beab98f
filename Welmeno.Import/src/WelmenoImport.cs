/*
 * Reads a tab-separated .xtr file that the user picks into an ImportModel, then turns the user's
 * selection into Civil 3D objects. ReadWelmeNo walks the file line by line as a small state
 * machine. A tag in the first field switches the mode (alignment block, kilometer block or project
 * block). Untagged lines that follow go to the current WelmeNoObject or to the current project's
 * phases, and a blank line closes the block. Point lines are grouped by point code whatever mode
 * is active. The parsed lists then replace the model's collections, and the two CreateCivilObject
 * overloads build alignments, profiles, cant and COGO points from the checked entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Welmeno.Model.Common;
using System.Windows.Forms;
using Welmeno.Model.Import;
using System;
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

namespace Welmeno.Import
{
    /// <summary>
    /// Static entry points only; the class keeps no state between calls apart from the import
    /// directory held in the user settings.
    /// </summary>
    public class WelmenoImport
    {
        /// <summary>
        /// Lets the user pick a file, parses it and republishes the result into model. On OK,
        /// ImportPath and the remembered folder are saved before parsing starts, so they are
        /// updated even if reading then fails.
        /// </summary>
        public static void ReadWelmeNo(ImportModel model) 
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "*.xtr|*.xtr";
                ofd.Title = "Select .xtr File";
                // The stored folder is used only if it still exists on disk.
                if (Directory.Exists(Properties.Settings1.Default.ImportDirectory))
                {
                    ofd.InitialDirectory = Properties.Settings1.Default.ImportDirectory;
                }

                DialogResult result = ofd.ShowDialog();
                // The lists start empty on every call. A cancelled dialog returns before the
                // clearing below, so the model keeps what an earlier browse read.
                List<WelmeNoObject> trObjects = new List<WelmeNoObject>();
                List<TopoPointObject> tpObjects = new List<TopoPointObject>();
                List<ProjectInfo> projectInfoes = new List<ProjectInfo>();

                // The style names and the extended-data property setup run before the dialog
                // result is checked, so they run even when the user cancels.
                string defaultProfileStyleName = CivilHelper.GetProfileStyleName();
                string defaultAlignmentStyleName = CivilHelper.GetAlignmentStyleName();
                string defaultAlignmentLabelSetName = CivilHelper.GetAlignmentLabelSetName();
                KilometerAlignmentExtendedData.AddingKilometerAlignmentProperties();
                WelmenoAlignmentExtendedDataProperties.AddProperties();

                if (result == DialogResult.OK)
                {
                    model.ImportPath = ofd.FileName;
                    // Storing the chosen file's folder makes the next dialog open there; Save
                    // persists the user-scoped setting.
                    Properties.Settings1.Default.ImportDirectory = Path.GetDirectoryName(model.ImportPath);
                    Properties.Settings1.Default.Save();

                    try
                    {
                        using (StreamReader reader = new StreamReader(ofd.FileName, Encoding.Default))
                        {
                            // The three flags record which kind of block the following untagged
                            // lines belong to, trObject is the block being filled, counter numbers
                            // finished blocks from 1, and lineCounter is the 1-based line number
                            // handed to AddEntity.
                            bool NFlag = false;
                            bool KilometerFlag = false;
                            bool ProjectFlag = false;
                            WelmeNoObject trObject = null;
                            TopoPointObject tpObject = null;
                            int counter = 1;
                            int lineCounter = 0;
                            string ProjectName = "";

                            // Peek is negative at the end of the stream, so the loop runs until
                            // every line has been read.
                            while (reader.Peek() >= 0)
                            {
                                lineCounter++;
                                string StationName = "";
                                string line = reader.ReadLine();
                                // Fields are separated by tabs; a blank line splits into one empty
                                // field, which is what the block-closing branch below tests for.
                                string[] elements = line.Split('\t');
                                // The header line only writes drawing properties: language,
                                // projection system and, from the fifth field, creator. It is not
                                // part of the else-if chain below, so the same line is still
                                // tested against that chain.
                                if (elements.Length >= 1 && elements[0] == "@XTRA")
                                {
                                    if (elements.Length >= 2)
                                    {
                                        CustomDrawingProperties.SetCustomProperty("WelmenoLanguage", elements[1]);
                                    }
                                    if (elements.Length >= 3)
                                    {
                                        CustomDrawingProperties.SetCustomProperty("WelmenoCartographicprojectionsystem", elements[2]);
                                    }
                                    if (elements.Length >= 5)
                                    {
                                        CustomDrawingProperties.SetCustomProperty("WelmenoCreator", elements[4]);
                                    }
                                }
                                // Point lines are grouped by the code in their second field. The
                                // first line with a new code creates a TopoPointObject, and later
                                // lines with that code go to that object's AddPoint, so three
                                // lines with code X give one object. This holds whichever block is
                                // open.
                                if (elements.Length >= 1 && elements[0] == "P")
                                {
                                    if (tpObjects.Any(o => o.PointCode == elements[1]))
                                    {
                                        tpObjects.Where(o => o.PointCode == elements[1]).FirstOrDefault().AddPoint(elements);

                                    }
                                    else
                                    {
                                        tpObject = new TopoPointObject(elements);
                                        tpObjects.Add(tpObject);
                                    }
                                }
                                else if (elements.Length >= 3 && !NFlag && elements[0] == "N")
                                {
                                    StationName = elements[2];
                                    NFlag = true;

                                    trObject = new WelmeNoObject(elements, defaultAlignmentStyleName,
                                    defaultAlignmentLabelSetName, defaultProfileStyleName, projectInfoes);

                                }
                                else if (elements[0] == "@KILB")
                                {
                                    string kilometerNumber = elements[1];
                                    if (elements.Length >= 3)
                                    {
                                        StationName = elements[2];
                                    }
                                    else
                                    {
                                        StationName = "";
                                    }
                                    KilometerFlag = true;
                                    NFlag = false;
                                    trObject = new WelmeNoObject(kilometerNumber, StationName, defaultAlignmentStyleName,
                                    defaultAlignmentLabelSetName, defaultProfileStyleName);
                                }
                                else if (elements[0] == "A")
                                {
                                    string pName = "";
                                    string pStartDate = "";
                                    string pEndDate = "";
                                    if (elements.Length >= 2)
                                    {
                                        pName = elements[1];
                                    }
                                    if (elements.Length >= 3)
                                    {
                                        pStartDate = elements[2];
                                    }
                                    if (elements.Length >= 4)
                                    {
                                        pEndDate = elements[3];
                                    }
                                    if (!projectInfoes.Any(p => p.Name == pName))
                                    {
                                        projectInfoes.Add(new ProjectInfo(pName, pStartDate, pEndDate));
                                    }
                                    ProjectName = pName;
                                    ProjectFlag = true;
                                }
                                else if (elements.Length == 1 && elements[0] == "")
                                {
                                    NFlag = false;
                                    KilometerFlag = false;
                                    ProjectFlag = false;
                                    ProjectName = "";
                                    if (trObject != null)
                                    {
                                        trObject.Name = trObject.Name + " (" + counter.ToString() + ")";
                                        trObject.Count = counter;
                                        counter++;
                                        trObjects.Add(trObject);
                                    }
                                    trObject = null;
                                }
                                else if (NFlag)
                                {
                                    trObject.AddEntity(elements, lineCounter.ToString(), false);
                                    // A file that ends without a trailing blank line would lose
                                    // its last block, so the block is closed here the same way as
                                    // at a blank line.
                                    if (reader.EndOfStream)
                                    {
                                        trObject.Name = trObject.Name + " (" + counter.ToString() + ")";
                                        trObject.Count = counter;
                                        counter++;
                                        trObjects.Add(trObject);
                                    }
                                }
                                else if (KilometerFlag)
                                {
                                    trObject.AddEntity(elements, lineCounter.ToString(), true);
                                    if (reader.EndOfStream)
                                    {
                                        trObject.Name = trObject.Name + " (" + counter.ToString() + ")";
                                        trObject.Count = counter;
                                        counter++;
                                        trObjects.Add(trObject);
                                    }
                                }
                                else if (ProjectFlag)
                                {
                                    int phaseNumber = 0;
                                    string phaseStartDate = "";
                                    string phaseEndDate = "";
                                    try
                                    {
                                        if (elements.Length >= 2)
                                        {
                                            phaseNumber = System.Convert.ToInt32(elements[1]);
                                        }
                                        if (elements.Length >= 3)
                                        {
                                            phaseStartDate = elements[2];
                                        }
                                        if (elements.Length >= 4)
                                        {
                                            phaseEndDate = elements[3];
                                        }
                                        projectInfoes.Where(p => p.Name == ProjectName).FirstOrDefault()
                                        .Phases.Add(new Phase(phaseNumber, phaseStartDate, phaseEndDate));
                                    }
                                    catch { }

                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A read error is shown; blocks finished before the error are still
                        // published to the model below.
                        MessageBox.Show("The process failed: " + e.Message, "ReadWelmeNo", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    return;
                }

                // Only blocks with alignment entities are listed, kept in file order through
                // Count. A block whose two alignments both have entities appears in this list and
                // in the kilometer list.
                model.AlignmentCollection.Clear();
                foreach (WelmeNoObject item in trObjects.Where(t => t.Alignment.Entities.Count > 0)
                    .OrderBy(t => t.Count))
                {
                    model.AlignmentCollection.Add(item);
                }

                model.KilometerAlignmentCollection.Clear();
                foreach (WelmeNoObject item in trObjects.Where(t => t.KilometerAlignment.Entities.Count > 0)
                    .OrderBy(t => t.Count))
                {
                    model.KilometerAlignmentCollection.Add(item);
                }

                // Unlike the collections above, PointObjects receives a deferred LINQ query over
                // tpObjects, which is filtered and sorted by point code each time it is
                // enumerated.
                model.PointObjects = tpObjects.Where(t => t.Points.Count > 0)
                    .OrderBy(t => t.PointCode);


            }
            catch (Exception ex)
            {
                // Failures outside the inner file-reading handler, for example in the style
                // lookups or the property setup, end here and are not rethrown.
                MessageBox.Show(ex.Message, "ReadWelmeNo", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Builds Civil 3D objects for each checked entry in the view. The ordinary alignment is
        /// used when it has entities, otherwise the kilometer alignment. If neither has any, the
        /// default ObjectId is passed unchanged to CreateProfile and ADDCANT. The alignment is
        /// created first because the profile and cant steps both take its id; PivotMethod and
        /// addhocCANTType are only passed on to ADDCANT.
        /// </summary>
        public static void CreateCivilObject(ICollectionView WelmeNoObjects, PivotMethodType PivotMethod,
           AddhocCANTType addhocCANTType)
        {

            foreach (WelmeNoObject item in WelmeNoObjects)
            {
                if (item.IsChecked)
                {
                    ObjectId alignmentID = new ObjectId();
                    if (item.Alignment.Entities.Count > 0)
                    {
                        alignmentID = CivilAlignment.CreateCivilAlignmentNewMethod(item.Alignment,
                        item.AlignmentLayer, item.AlignmentStyle, item.AlignmentLabelSetStyle, item.IsCheckedTangent);
                    }
                    else if (item.KilometerAlignment.Entities.Count > 0)
                    {
                        alignmentID = CivilAlignment.CreateCivilAlignmentNewMethod(item.KilometerAlignment,
                        item.AlignmentLayer, item.AlignmentStyle, item.AlignmentLabelSetStyle, item.IsCheckedTangent);
                    }

                    CivilProfile.CreateProfile(alignmentID, item);
                    CivilCANT.ADDCANT(alignmentID, item, PivotMethod, addhocCANTType);
                }
            }
        }

        /// <summary>
        /// Creates COGO points in the active Civil document for each checked point group, giving
        /// each point its group's point and label styles.
        /// </summary>
        public static void CreateCivilObject(List<TopoPointObject> TopoPointObjects)
        {
            // All points are created inside one transaction. An exception inside the loop aborts
            // it, so no point of the set is kept, and reaches the caller.
            TransactionHelper.Wrap(ta =>
            {
                CogoPointCollection cogoPoints = CivilApplication.ActiveDocument.CogoPoints;
                {
                    foreach (TopoPointObject tpObject in TopoPointObjects)
                    {
                        // Both styles are looked up for every group, including unchecked ones,
                        // because the lookups come before the IsChecked test.
                        ObjectId ptStyle = CivilHelper.GetPointStyle(ta, tpObject.PointStyle);
                        ObjectId ptLabelStyle = CivilHelper.GetPointLabelStyle(ta, tpObject.LabelStyle);

                        if (tpObject.IsChecked)
                        {
                            foreach (TopoPoint tp in tpObject.Points)
                            {
                                CivilPoint.CreateCogoPoint(tp, cogoPoints, ptStyle, ptLabelStyle);
                            }
                        }
                    }
                }
            });
        }
    }
}
