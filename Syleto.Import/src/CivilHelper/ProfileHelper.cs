/*
 * Builds a Civil 3D layout profile on an alignment from imported gradient records.
 * CreateCivilProfileFromGra opens one transaction, creates the profile and makes two passes over
 * the records. The first pass adds a PVI at each record's station and height. The second attaches
 * a circular curve to every PVI whose record has a nonzero radius, so it depends on the PVIs from
 * the first pass. GetStation turns each record's chainage into a station. It either removes the
 * station equations of the target alignment or, for track-based imports with a reference
 * alignment, maps the chainage across from that alignment and clamps it to the target's ends. A
 * failing record is skipped, and other failures are logged.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using AutoCAD.Extensions.DatabaseServices;

namespace Syleto.Import.CivilHelper
{
    public class ProfileHelper
    {
        public static void CreateCivilProfileFromGra(ImportModel Model, ObjectId AlignmentID)
        {
            GraHelper.GraEntities graEntities = Model.GraData;
            if (graEntities == null || AlignmentID.IsNull || graEntities.Collection == null || graEntities.Collection.Count == 0)
            {
                return;
            }

            Database dw = HostApplicationServices.WorkingDatabase;
            CivilDocument civDoc = CivilDocument.GetCivilDocument(dw);

            DrawingHelper.GetProfileStyles(civDoc);
            TransactionHelper.Wrap(ta =>
            {
                try
                {
                    // Uses the first profile label set style of the document. If there is none,
                    // this throws and the error is logged at the outer catch.
                    ObjectId ProfileLabelSetID = civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0];

                    Alignment Alignment = (Alignment)ta.GetObject(AlignmentID, OpenMode.ForWrite);
                    ObjectId profileId = Profile.CreateByLayout(Model.ProfileName, AlignmentID, (ObjectId)Model.ProfileLayer, Model.SelectedProfileStyle, ProfileLabelSetID);
                    Profile profile = (Profile)ta.GetObject(profileId, OpenMode.ForWrite);
                    // Starts at index 1, so the first record never becomes a PVI. The curve pass
                    // below still visits every record.
                    for (int i = 1; i <= graEntities.Collection.Count - 1; i++)
                    {
                        try
                        {
                            GraHelper.GradientRecord gradient = graEntities.Collection[i];
                            double station = GetStation(ta, (ObjectId)Model.ReferenceAlignment, AlignmentID, graEntities.Collection, gradient.chainage, Model.IsTrackBased);
                            // Snaps stations within 0.0001 of either end of the alignment onto
                            // that end exactly, so rounding leaves no PVI slightly outside the
                            // alignment.
                            if (Math.Abs(station - Alignment.EndingStation) < 0.0001)
                            {
                                station = Alignment.EndingStation;
                            }

                            if (Math.Abs(station - Alignment.StartingStation) < 0.0001)
                            {
                                station = Alignment.StartingStation;
                            }

                            profile.PVIs.AddPVI(station, gradient.height);
                        }
                        catch
                        {
                            // A record whose station or PVI fails is dropped and the remaining
                            // records are still added.
                            continue;
                        }
                    }

                    foreach (GraHelper.GradientRecord gradient in graEntities.Collection)
                    {
                        try
                        {
                            if (gradient.radius != 0)
                            {
                                double station = GetStation(ta, (ObjectId)Model.ReferenceAlignment, AlignmentID, graEntities.Collection, gradient.chainage, Model.IsTrackBased);
                                if (Math.Abs(station - Alignment.EndingStation) < 0.0001)
                                {
                                    station = Alignment.EndingStation;
                                }

                                if (Math.Abs(station - Alignment.StartingStation) < 0.0001)
                                {
                                    station = Alignment.StartingStation;
                                }

                                // Looks up the PVI from the first pass by the same station and
                                // height. The station is recomputed the same way, including the
                                // snapping, so the lookup lands on that PVI.
                                ProfilePVI pvi = profile.PVIs.GetPVIAt(station, gradient.height);
                                // Only the size of the radius is used, so a negative radius gives
                                // the same curve as a positive one.
                                _ = profile.Entities.AddFreeCircularCurveByPVIAndRadius(pvi, Math.Abs(gradient.radius));
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the label set lookup, the alignment cast or profile creation
                    // fails. The message is logged instead of being raised.
                    Event.Log(Event.Type.Error, "TRA/GRA Importer", ex.Message);
                }

            }, false, false, false);

        }

        private static double GetStation(Transaction ta, ObjectId RefAlignmentID, ObjectId CurrentAlignment, List<GraHelper.GradientRecord> Entities, double CurrentStation, bool IsTrackBased)
        {
            // Only a track-based import with a reference alignment is mapped through that
            // alignment. Otherwise only the target's own station equations are removed.
            if (RefAlignmentID.IsNull || IsTrackBased == false)
            {
                return GetRawStation(CurrentAlignment, CurrentStation, ta);
            }
            else
            {
                return GetStationOnRefAlignment(ta, RefAlignmentID, CurrentAlignment, Entities, CurrentStation);
            }
        }

        private static double GetStationOnRefAlignment(Transaction ta, ObjectId refAlignmentID, ObjectId CurrentAlignment, List<GraHelper.GradientRecord> Entities, double CurrentStation)
        {
            Alignment Alignment = (Alignment)ta.GetObject(CurrentAlignment, OpenMode.ForRead);
            Alignment refAlignment = (Alignment)ta.GetObject(refAlignmentID, OpenMode.ForRead);
            // Removes the reference alignment's station equations, so the chainage becomes a
            // distance along that alignment.
            double rawStationAtAlignment = GetRawStation(refAlignment, CurrentStation);
            double offsetAtStart = double.NaN, chainageAtStart = double.NaN;
            try
            {
                // Finds where the target alignment's start falls on the reference alignment. If
                // the call throws, the value stays NaN. A comparison with NaN is false, so the
                // clamp is then skipped.
                Alignment.DistanceToAlignment(Alignment.StartingStation, refAlignment, ref offsetAtStart, ref chainageAtStart);
            }
            catch
            {

            }

            // Chainages before the target's start clamp to its starting station. The check at 204
            // does the same for the end.
            if (rawStationAtAlignment < chainageAtStart)
            {
                return Alignment.StartingStation;
            }

            double offsetAtEnd = double.NaN, chainageAtEnd = double.NaN;
            try
            {
                Alignment.DistanceToAlignment(Alignment.EndingStation, refAlignment, ref offsetAtEnd, ref chainageAtEnd);
            }
            catch
            {

            }

            if (rawStationAtAlignment > chainageAtEnd)
            {
                return Alignment.EndingStation;
            }

            double offsetAtStation = double.NaN, chainageAtStation = double.NaN;
            try
            {
                // Projects the reference point onto the target alignment. If this throws, NaN is
                // returned, and the caller's PVI step then fails for that record.
                refAlignment.DistanceToAlignment(rawStationAtAlignment, Alignment, ref offsetAtStation, ref chainageAtStation);
            }
            catch
            {

            }

            return chainageAtStation;
        }

        /// <summary>
        /// Removes station equations from a station. For example, with an equation of back 1000 and
        /// ahead 1200, station 1500 becomes raw station 1300.
        /// </summary>
        public static double GetRawStation(Alignment alignment, double jumpedStation)
        {
            StationEquationCollection StationEquationCollection = alignment.StationEquations;
            double rawstation = jumpedStation;
            foreach (StationEquation StationEquation in StationEquationCollection)
            {
                double StationBack = StationEquation.StationBack;
                double StationAhead = StationEquation.StationAhead;
                // Stops at the first equation beyond the station. This relies on the collection
                // being ordered by station.
                if (!(jumpedStation >= StationAhead))
                {
                    break;
                }
                double StationJump = StationAhead - StationBack;
                rawstation -= StationJump;
            }

            return rawstation;
        }

        /// <summary>
        /// Same as the overload above, but opens the alignment for reading inside the given
        /// transaction.
        /// </summary>
        public static double GetRawStation(ObjectId alignmentId, double jumpedStation, Transaction ta)
        {
            Alignment al = (Alignment)ta.GetObject(alignmentId, OpenMode.ForRead);
            return GetRawStation(al, jumpedStation);
        }

        /// <summary>
        /// Accumulates jumps taken from consecutive records with equal height, zero radius and a
        /// positive tangent length. It returns NaN when the station falls on such a record. The last
        /// record is never examined.
        /// </summary>
        private static double GetRawStation(List<GraHelper.GradientRecord> Entities, double CurrentStation)
        {
            double rawchainage = CurrentStation;
            double StationJumpValue = 0;
            // With fewer than two records the loop does not run and the station comes back
            // unchanged.
            for (int i = 1; i <= Entities.Count - 1; i++)
            {
                if (i == Entities.Count - 1)
                {
                    return rawchainage + StationJumpValue;
                }

                GraHelper.GradientRecord Ent = Entities[i];
                GraHelper.GradientRecord NextEnt = Entities[i + 1];
                GraHelper.GradientRecord PrevEnt = Entities[i - 1];
                // A record that repeats the previous height, with no radius or tangent length, is
                // a zero-length point. A station landing on one yields NaN. The first record after
                // index 0 is exempt.
                if (i != 1 && (Ent.height == PrevEnt.height && Ent.radius == 0 && Ent.tangentLength == 0 && Ent.chainage == CurrentStation))
                {
                    return double.NaN;
                }

                if (Ent.height == NextEnt.height && Ent.radius == 0 && Ent.tangentLength > 0)
                {
                    // Adds the backward step between the two records. For example, chainage 500
                    // followed by 480 adds 20.
                    StationJumpValue += Ent.chainage - NextEnt.chainage;
                    if (Ent.chainage == CurrentStation)
                    {
                        return double.NaN;
                    }
                }

                // On the matching record the accumulated jumps are added and the scan ends. If no
                // record matches, the early return at the last index adds them instead.
                if (Ent.chainage == CurrentStation)
                {
                    rawchainage += StationJumpValue;
                    break;
                }

            }

            return rawchainage;
        }

        /// <summary>
        /// Sums the chainage steps between consecutive records from index 1 up to the record that
        /// matches CurrentStation, then adds the alignment start. For example, chainages [x, 100,
        /// 150, 230] with current 150 and start 0 give 50.
        /// </summary>
        private static double GetRawStationAtAlignment(List<GraHelper.GradientRecord> Entities, double CurrentStation, double alignmentStartStation)
        {
            double rawchainage = alignmentStartStation;
            for (int i = 1; i <= Entities.Count - 1; i++)
            {
                // If no record matches, the sum runs to the last record, giving start plus (last
                // chainage minus the chainage at index 1).
                if (i == Entities.Count - 1)
                {
                    break;
                }

                GraHelper.GradientRecord Ent = Entities[i];
                GraHelper.GradientRecord NextEnt = Entities[i + 1];
                double StationJumpValue = NextEnt.chainage - Ent.chainage;

                if (CurrentStation == Ent.chainage)
                {
                    break;
                }

                rawchainage += StationJumpValue;

            }

            return rawchainage;
        }

    }
}
