/*
 * Collects the rail alignments of a Civil document as ExportableAlignment objects, split into two
 * lists by the kilometer flag that KilometerAlignmentExtendedData reads for each alignment id.
 * Each method runs inside a TransactionHelper.Wrap callback, where it opens every alignment id
 * read-only and copies the name and description. It keeps only alignments that have at least one
 * entity and whose type is Rail. Callers such as ExportModel call both methods to fill the regular
 * and the kilometer alignment lists.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
using Welmeno.Model.Export;

namespace Welmeno.Model.Common {
    public class AlignmentHandling {
        public static List<ExportableAlignment> GetAlignments(CivilDocument civilDoc) {
            List<ExportableAlignment> ListOfAlignments = new List<ExportableAlignment>();
            // The list is filled from inside the callback that receives the transaction ta, and it
            // is returned after Wrap.
            TransactionHelper.Wrap(ta => {
                Database db = HostApplicationServices.WorkingDatabase;
                ObjectIdCollection ids = civilDoc.GetAlignmentIds();

                foreach(ObjectId id in ids) {
                    // The wrapper is built before any test, so its constructor, which loads
                    // profile names through CivilHelper, runs for every alignment, including those
                    // that are later discarded.
                    ExportableAlignment exportableAlignment = new ExportableAlignment(id);
                    Alignment alignment = ta.GetObject(id, OpenMode.ForRead) as Alignment;

                    // Alignments whose extended data flags them as kilometer alignments are
                    // skipped here and collected by GetKilometerAlignments instead.
                    if(!KilometerAlignmentExtendedData.GetKilometerValues(ta, id).IskAlignment)
                    {
                        exportableAlignment.Name = alignment.Name;
                        exportableAlignment.Description = alignment.Description;

                        // Both conditions must hold, so an alignment with no entities or of any
                        // non-Rail type is dropped even though its name was already copied.
                        if(alignment.Entities.Count > 0 && alignment.AlignmentType == AlignmentType.Rail) {
                            ListOfAlignments.Add(exportableAlignment);
                        }
                    }
                }
            });

            // The list is empty when the document has no alignments or none passes the tests.
            return ListOfAlignments;
        }

        public static List<ExportableAlignment> GetKilometerAlignments(CivilDocument civilDoc) {
            List<ExportableAlignment> ListOfAlignments = new List<ExportableAlignment>();

            TransactionHelper.Wrap(ta => {
                Database db = HostApplicationServices.WorkingDatabase;
                ObjectIdCollection ids = civilDoc.GetAlignmentIds();

                foreach(ObjectId id in ids) {
                    ExportableAlignment exportableAlignment = new ExportableAlignment(id);
                    Alignment alignment = ta.GetObject(id, OpenMode.ForRead) as Alignment;

                    // This is the complement of the kilometer test in GetAlignments. The entity
                    // count and rail type rules are the same.
                    if(KilometerAlignmentExtendedData.GetKilometerValues(ta, id).IskAlignment)
                    {
                        exportableAlignment.Name = alignment.Name;
                        exportableAlignment.Description = alignment.Description;

                        if(alignment.Entities.Count > 0 && alignment.AlignmentType == AlignmentType.Rail) {
                            ListOfAlignments.Add(exportableAlignment);
                        }
                    }
                }
            });

            return ListOfAlignments;
        }
    }
}
