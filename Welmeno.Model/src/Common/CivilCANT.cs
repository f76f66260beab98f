/*
 * Writes cant data from an imported WelmeNoObject onto a Civil 3D alignment. ADDCANT is the single
 * entry point and runs its steps in a fixed order, each inside its own TransactionHelper.Wrap
 * call. The steps are: optional user-defined cant curves, a critical station at each cant entity's
 * start plus one closing station, applied cant at those stations, design speeds, and finally the
 * pivot method for every cant curve. Later steps find what earlier ones created by matching
 * stations within a decimal-place tolerance. Empty catch blocks swallow failures, so a failed step
 * leaves the alignment partly updated and no error reaches the caller.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using System.Linq;
using Welmeno.Model.Import;

namespace Welmeno.Model.Common
{
    public class CivilCANT
    {
        /// <summary>
        /// Does nothing when the cant alignment has no entities or the alignment id is null. The
        /// call order matters: AddCantValues looks up the stations that
        /// TryInsertCANTCriticalStation adds, and AddPivotMethod replaces the CenterBaseline method
        /// that AddCantValues sets.
        /// </summary>
        public static void ADDCANT(ObjectId _AlignmentID, WelmeNoObject welmeNoObject, PivotMethodType PivotMethod, AddhocCANTType addhocCANTType)
        {
            if (welmeNoObject.CantAlignment.Entities.Count == 0) return;
            if (_AlignmentID.IsNull) return;

            AddAddhocCant(_AlignmentID, addhocCANTType);
            TryInsertCANTCriticalStation(_AlignmentID, welmeNoObject);
            AddCantValues(_AlignmentID, welmeNoObject);
            AddDesignSpeed(_AlignmentID, welmeNoObject);
            AddPivotMethod(_AlignmentID, PivotMethod);
        }

        private static void AddAddhocCant(ObjectId id, AddhocCANTType addhocCANTType)
        {
            if (addhocCANTType == AddhocCANTType.None) return;

            // The try wraps the whole loop, so the first entity that throws ends the loop and the
            // remaining entities get no curve.
            TransactionHelper.Wrap(ta =>
            {
                try
                {
                    var align = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
                    foreach (AlignmentEntity e in align.Entities)
                    {
                        // Tangent adds a user-defined curve only on lines, while any other
                        // non-None value adds one on both lines and spirals. Each curve receives
                        // e[0] as both of its arguments.
                        if (addhocCANTType == AddhocCANTType.Tangent)
                        {
                            if (e is AlignmentLine)
                            {
                                align.CANTCurves.AddUserDefinedCurve(e[0], e[0]);
                            }
                        }
                        else
                        {
                            if (e is AlignmentLine || e is AlignmentSpiral)
                            {
                                align.CANTCurves.AddUserDefinedCurve(e[0], e[0]);
                            }
                        }
                    }
                }
                catch { }
            });
        }

        private static void TryInsertCANTCriticalStation(ObjectId id, WelmeNoObject welmeNoObject)
        {
            TransactionHelper.Wrap(ta =>
            {
                var align = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
                // Each entity gets a critical station at its start, Metraege. The try is per
                // entity, so one failed station does not stop the others. For the last entity,
                // however, a failed start station also skips its closing station.
                for (var i = 0; i <= welmeNoObject.CantAlignment.Entities.Count - 1; i++)
                {
                    try
                    {
                        var entity = welmeNoObject.CantAlignment.Entities[i];
                        align.CANTCriticalStaitons.Add(entity.Metraege, SuperelevationCriticalStationType.ElevationRail, SuperelevationAttainmentRegionType.Tangent);
                        if (i == welmeNoObject.CantAlignment.Entities.Count - 1)
                        {
                            // Example: Metraege 1200 with Length 300.0004 gives 1500.0004. With
                            // EndingStation 1500.000 the two agree to 3 decimal places, so the
                            // closing station goes exactly on EndingStation rather than just past
                            // it.
                            if (DoubleExtensions.Equals3DigitPrecision(entity.Metraege + entity.Length, align.EndingStation))
                            {
                                align.CANTCriticalStaitons.Add(align.EndingStation, SuperelevationCriticalStationType.ElevationRail, SuperelevationAttainmentRegionType.Tangent);
                            }
                            else
                            {
                                align.CANTCriticalStaitons.Add(entity.Metraege + entity.Length, SuperelevationCriticalStationType.ElevationRail, SuperelevationAttainmentRegionType.Tangent);
                            }
                        }
                    }
                    catch { }
                }
            });
        }

        private static void AddCantValues(ObjectId id, WelmeNoObject welmeNoObject)
        {
            TransactionHelper.Wrap(ta =>
            {
                var align = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
                for (var i = 0; i <= welmeNoObject.CantAlignment.Entities.Count - 1; i++)
                {
                    CantAlignmentEntity entity = welmeNoObject.CantAlignment.Entities[i];

                    try
                    {
                        // Stations are matched to 4 decimal places. If no station matches, cs is
                        // null and reading CANTCurveName throws. First also throws when no curve
                        // has that name. In either case the catch skips this entity's start cant
                        // without stopping the loop.
                        var cs = align.CANTCriticalStaitons.FirstOrDefault(s => s.StationType == SuperelevationCriticalStationType.ElevationRail && s.Station.Equals4DigitPrecision(entity.Metraege));
                        var curve = align.CANTCurves.First(cv => cv.Name == cs.CANTCurveName);
                        // This pivot is temporary: AddPivotMethod later overwrites it on every
                        // curve whenever the requested method matches one of its cases.
                        curve.CantPivotMethod = Autodesk.Civil.CantPivotMethodType.CenterBaseline;
                        ApplyAppliedCANT(cs, entity.StartCant);
                    }
                    catch { }

                    if (i == welmeNoObject.CantAlignment.Entities.Count - 1)
                    {
                        double endStation = entity.Metraege + entity.Length;
                        // The closing station was snapped to EndingStation when it fell within 3
                        // decimal places of it, so it is looked up there.
                        if (DoubleExtensions.Equals3DigitPrecision(endStation, align.EndingStation))
                        {
                            endStation = align.EndingStation;
                        }
                        try
                        {
                            // Same lookup as for the start station, now using the closing station
                            // and the last entity's EndCant.
                            var cs = align.CANTCriticalStaitons.FirstOrDefault(s => s.StationType == SuperelevationCriticalStationType.ElevationRail && s.Station.Equals4DigitPrecision(endStation));
                            var curve = align.CANTCurves.First(cv => cv.Name == cs.CANTCurveName);
                            curve.CantPivotMethod = Autodesk.Civil.CantPivotMethodType.CenterBaseline;
                            ApplyAppliedCANT(cs, entity.EndCant);
                        }
                        catch { }

                    }
                }
            });
        }

        private static void AddDesignSpeed(ObjectId id, WelmeNoObject welmeNoObject)
        {
            TransactionHelper.Wrap(ta =>
            {
                var align = (Alignment)ta.GetObject(id, OpenMode.ForWrite);

                for (var i = 0; i <= welmeNoObject.CantAlignment.Entities.Count - 1; i++)
                {
                    CantAlignmentEntity entity = welmeNoObject.CantAlignment.Entities[i];

                    try
                    {
                        // A speed that already exists at this station, to 3 decimal places, is kept
                        // rather than duplicated.
                        if (!IsAlreadyAdded(align, entity.Metraege))
                        {
                            // A speed at station zero is placed on StartingStation, which need not
                            // itself be zero.
                            if (entity.Metraege == 0d)
                            {
                                align.DesignSpeeds.Add(align.StartingStation, entity.Speed);
                            }
                            else
                            {
                                align.DesignSpeeds.Add(entity.Metraege, entity.Speed);
                            }
                        }
                        // Only the last entity sets a speed at its end station; the other ends take
                        // the next entity's start speed. The end station has its own try block, so
                        // a failure there does not undo the start speed added above.
                        try
                        {
                            if (i == welmeNoObject.CantAlignment.Entities.Count - 1 && !IsAlreadyAdded(align, entity.Metraege + entity.Length))
                            {
                                if (DoubleExtensions.Equals3DigitPrecision(entity.Metraege + entity.Length, align.EndingStation))
                                {
                                    align.DesignSpeeds.Add(align.EndingStation, entity.Speed);
                                }
                                else
                                {
                                    align.DesignSpeeds.Add(entity.Metraege + entity.Length, entity.Speed);
                                }
                            }
                        }
                        catch { }
                    }
                    catch { }
                }
            });
        }

        private static void AddPivotMethod(ObjectId id, PivotMethodType pivotMethod)
        {
            TransactionHelper.Wrap(ta =>
            {
                var align = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
                try
                {
                    foreach (var curve in align.CANTCurves)
                    {
                        // Only the three matched values change a curve; any other value leaves
                        // each curve with the method it already has. The try wraps the whole loop,
                        // so one failing curve ends it for all the rest.
                        switch (pivotMethod)
                        {
                            case PivotMethodType.LowSideRail:
                                curve.CantPivotMethod = CantPivotMethodType.LowSideRail;
                                break;
                            case PivotMethodType.HighSideRail:
                                curve.CantPivotMethod = CantPivotMethodType.HighSideRail;
                                break;
                            case PivotMethodType.CenterBaseline:
                                curve.CantPivotMethod = CantPivotMethodType.CenterBaseline;
                                break;
                        }
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// AddDesignSpeed uses this to avoid adding a second design speed where one already matches
        /// the station under Equals3DigitPrecision.
        /// </summary>
        private static bool IsAlreadyAdded(Autodesk.Civil.DatabaseServices.Alignment alignment, double station)
        {
            return alignment.DesignSpeeds.Any(speed => speed.Station.Equals3DigitPrecision(station));
        }

        /// <summary>
        /// Scales XTRValue down by 1000, stores the result as AppliedCANT, then sets its sign from
        /// the station's rail elevation differences. Example: 150 becomes 0.15, and it stays 0.15
        /// only if the left rail difference is above zero and the right is below zero; otherwise it
        /// becomes -0.15. A negative value keeps its sign only in the mirrored case, with left
        /// below zero and right above. Zero is stored as 0 with no check.
        /// </summary>
        private static void ApplyAppliedCANT(CANTCriticalStation CS, double XTRValue)
        {
            if (XTRValue > 0)
            {
                CS.AppliedCANT = XTRValue / 1000;
                if (CS.LeftRailElevationDifference > 0 && CS.RightRailElevationDifference < 0)
                    return;
                else
                {
                    CS.AppliedCANT = -1 * CS.AppliedCANT;
                }
            }
            else if (XTRValue < 0)
            {
                CS.AppliedCANT = XTRValue / 1000;
                if (CS.LeftRailElevationDifference < 0 && CS.RightRailElevationDifference > 0)
                    return;
                else
                {
                    CS.AppliedCANT = -1 * CS.AppliedCANT;
                }
            }
            else
            {
                CS.AppliedCANT = XTRValue / 1000;
            }
        }
    }
}
