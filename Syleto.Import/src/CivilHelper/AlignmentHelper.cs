/*
 * Builds a Civil 3D rail alignment from imported track records and then applies cant, station
 * equations and a pivot method to it. CreateCivilAlignmentFromTraEntities draws the records in
 * order as lines, arcs and spirals. Spirals that cannot attach to an earlier element are left for
 * AddSpiralifFirst, which prepends them. It then sets the reference station from the first record
 * and turns station-jump records into station equations. Both of those need the finished geometry,
 * so that order matters. AddCANT and its helpers record cant values as critical stations on the
 * alignment or on its cant curves. Most steps swallow their own exceptions, so a failure leaves
 * the alignment partly built.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Syleto.Import.TraHelper;

namespace Syleto.Import.CivilHelper
{
    public class AlignmentHelper
    {
        /// <summary>
        /// Builds a rail alignment from the model's records and returns its id. A blank
        /// AlignmentName returns an empty id and draws nothing. Any exception past creation is
        /// logged, and the returned id can point to a partly built alignment.
        /// </summary>
        public static ObjectId CreateCivilAlignmentFromTraEntities(ImportModel Model)
        {
            // Holds the model's record list itself, so the RemoveAt(0) below changes
            // Model.TraEntities for anyone who reads it later.
            TraEntities entities = Model.TraEntities;
            ObjectId alignmentId = new ObjectId();
            TransactionHelper.Wrap(ta =>
            {
                var civilDoc = Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);

                if (!string.IsNullOrWhiteSpace(Model.AlignmentName))
                {
                    try
                    {
                        string alnName = Autodesk.Civil.DatabaseServices.Alignment.GetNextUniqueName(Model.AlignmentName);
                        ObjectId civilAlignmentid = Alignment.Create(civilDoc, alnName, ObjectId.Null, Model.AlignmentLayer, Model.SelectedAlignmentStyle, Model.SelectedlabelStyle, AlignmentType.Rail);
                        Alignment civilAlignment = ta.GetObject(civilAlignmentid, OpenMode.ForWrite) as Alignment;
                        alignmentId = civilAlignmentid;
                        // Drops the first record before filtering. An empty collection throws
                        // here, and the outer catch logs it.
                        entities.Collection.RemoveAt(0);
                        // validRecords keeps the station jumps for AddStationEquationsTra. listTra
                        // drops them so that consecutive records form the geometry.
                        var validRecords = entities.Collection.Where(e => e.GetEntityType() != TraEntityType.NotValid).ToList();
                        var listTra = validRecords.Where(e => e.GetEntityType() != TraEntityType.StationJump).ToList();
                        // Each record becomes the element from its own point to the next record's
                        // point. For records A, B, C this gives A→B and B→C. The last record only
                        // ends the element before it.
                        for (int i = 0; i <= listTra.Count() - 1; i++)
                        {
                            var etra = listTra[i];
                            if (i == listTra.Count() - 1)
                                break;
                            var etraNext = listTra[i + 1];
                            Point3d p1 = new Point3d(etra.X, etra.Y, 0);
                            Point3d p2 = new Point3d(etraNext.X, etraNext.Y, 0);
                            // A line record with zero or negative length adds nothing, and the
                            // loop goes straight on to the next record.
                            if (etra.GetEntityType() == TraEntityType.Line && etra.length > 0)
                            {
                                var newCurve = civilAlignment.Entities.AddFixedLine(p1, p2);
                                etra.IsAdded = true;
                                AddCANT(civilAlignment, etra.startCant, etra.endCant, newCurve, Model.CANTType );
                            }
                            else if (etra.GetEntityType() == TraEntityType.Arc)
                            {
                                // The arc runs from this record's point to the next one's. The
                                // sign of the radius is dropped, and IsClockwise gives the
                                // direction.
                                var newCurve = civilAlignment.Entities.AddFixedCurve(p1, p2, Math.Abs(etra.startRadius), etra.IsClockwise());
                                etra.IsAdded = true;
                                AddCANT(civilAlignment, etra.startCant, etra.endCant, newCurve, Model.CANTType);
                            }
                            else if (etra.GetEntityType() == TraEntityType.Spiral )
                            {
                                // A fixed spiral needs an element before it. A spiral that comes
                                // before any other element is left unadded, and AddSpiralifFirst
                                // prepends it later.
                                if (civilAlignment.Entities.Count == 0)
                                {
                                    etra.IsAdded = false;
                                    continue;
                                }
                                // The spiral's intermediate point comes from both ends' points and
                                // headings, through GeometryHelper.GetPIPoint.
                                Point3d pi =  GeometryHelper.GetPIPoint(p1, etra.GetAngle(), p2, etraNext.GetAngle(), etra.length * 3);
                                AlignmentCurve? newCurve = null;
                                // A spiral record with both radii zero is drawn as a line, and one
                                // with equal radii as an arc. Only differing radii give a real
                                // spiral, attached to the last entity in the collection.
                                if (etra.startRadius == 0 && etra.endRadius == 0)
                                {
                                    newCurve = civilAlignment.Entities.AddFixedLine(p1, p2);
                                }
                                else if (etra.startRadius == etra.endRadius)
                                {
                                    newCurve = civilAlignment.Entities.AddFixedCurve(p1, p2, Math.Abs(etra.startRadius), etra.IsClockwise());
                                }
                                else
                                {
                                    newCurve = civilAlignment.Entities.AddFixedSpiral(civilAlignment.Entities[civilAlignment.Entities.Count - 1].EntityId, p1, pi, etra.GetRadiusIn(), etra.GetRadiusOut(), etra.length, etra.IsClockwise(), etra.GetCivilSpiralType());
                                }
                                // A null result ends the whole loop, so none of the records after
                                // this one are drawn.
                                if (newCurve == null)
                                    break;
                                etra.IsAdded = true;
                                AddCANT(civilAlignment, etra.startCant, etra.endCant, newCurve, Model.CANTType);
                            }
                        }

                        AddSpiralifFirst(listTra, civilAlignment, Model.CANTType);
                        try
                        {
                            // Sets the station at the reference point, which AddSpiralifFirst may
                            // have moved to the start of a prepended spiral. If listTra is empty,
                            // First() throws, and the exception is ignored.
                            civilAlignment.ReferencePointStation = listTra.First().chainage;
                        }
                        catch
                        {

                        }
                        // Back stations are raw stations measured from the reference point, so
                        // this call has to follow the geometry and the reference station.
                        AddStationEquationsTra(validRecords, civilAlignment);
                        // Runs last, so every cant curve created by AddCANT gets the pivot method.
                        AddPivotMethod(civilAlignment, Model.PivotMethod);
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged. The alignment and its id stay in place with
                        // whatever parts were built.
                        Event.Log(Event.Type.Error, "TRA/GRA Importer", ex.Message);
                    }

                }
            }, false);
            return alignmentId;

        }
        /// <summary>
        /// Walks the records backwards and adds every unadded spiral in front of an existing
        /// element. The first one found attaches to entity id 1. Each later one attaches to the
        /// spiral just added, so a run of spirals builds backwards toward the start. The reference
        /// point ends at the start of the last piece added. A spiral that cannot be added ends the
        /// loop, and the spirals before it stay unadded.
        /// </summary>
        private static void AddSpiralifFirst(List<TrackRecord> Traentities, Alignment alignment, AddhocCANTType cANTType)
        {
            int nextentityID = 0;
            var First = true;
            // Calling Reverse<TrackRecord>() explicitly uses LINQ's lazy reverse, not
            // List.Reverse, which would reverse Traentities in place and return void.
            foreach (var e in Traentities.Reverse<TrackRecord>())
            {
                if (e.GetEntityType() == TraEntityType.Spiral && !e.IsAdded)
                {
                    AlignmentCurve? newCurve;
                    if (First)
                    {
                        newCurve = AddSpiralWithNextEntity(alignment, 1, e);
                    }
                    else
                    {
                        newCurve = AddSpiralWithNextEntity(alignment, nextentityID, e);
                    }
                    if (newCurve == null)
                        break;
                    alignment.ReferencePoint = newCurve.StartPoint;
                    AddCANT(alignment, e.startCant, e.endCant, newCurve, cANTType);
                    nextentityID = newCurve.EntityId;
                    First = false;
                }
            }
        }
        /// <summary>
        /// Builds the piece that runs from the record's point to the start of entity nextentityID.
        /// Zero radii give a line, equal radii an arc, and otherwise a float spiral attached to
        /// that entity. The lookup and cast sit outside the try, so a missing or non-curve entity
        /// throws to the caller. Exceptions from adding the piece give null instead.
        /// </summary>
        private static AlignmentCurve? AddSpiralWithNextEntity(Alignment alignment, int nextentityID, TrackRecord e)
        {
            var alignmentCurve = (AlignmentCurve)alignment.Entities.EntityAtId(nextentityID);
            AlignmentCurve? civilSpiral = null;
            Point3d p1 = new Point3d(e.X, e.Y, 0);
            Point3d p2 = new Point3d(alignmentCurve.StartPoint.X, alignmentCurve.StartPoint.Y, 0);
            try
            {
                if (e.startRadius == 0 && e.endRadius == 0)
                {
                    civilSpiral = alignment.Entities.AddFixedLine(p1, p2);
                }
                else if (e.startRadius == e.endRadius)
                {
                    civilSpiral = alignment.Entities.AddFixedCurve(p1, p2, Math.Abs(e.startRadius), e.IsClockwise());
                }
                else
                {
                    civilSpiral = alignment.Entities.AddFloatSpiral(e.GetRadiusIn(), e.length, nextentityID, e.IsClockwise(), e.GetCivilSpiralType());
                }
            }
            catch
            {
                civilSpiral = null;
            }
            return civilSpiral;

        }
        /// <summary>
        /// Sets the chosen pivot method on every cant curve, with each enum value mapped to the
        /// host value of the same name. Any other value leaves the curves unchanged. An exception
        /// stops the remaining curves without being reported.
        /// </summary>
        private static void AddPivotMethod(Alignment alignment, PivotMethodType pivotMethod)
        {
            try
            {
                foreach (var cantCurve in alignment.CANTCurves)
                {
                    switch (pivotMethod)
                    {
                        case PivotMethodType.LowSideRail:
                            cantCurve.CantPivotMethod = Autodesk.Civil.CantPivotMethodType.LowSideRail;
                            break;
                        case PivotMethodType.HighSideRail:
                            cantCurve.CantPivotMethod = Autodesk.Civil.CantPivotMethodType.HighSideRail;
                            break;
                        case PivotMethodType.CenterBaseline:
                            cantCurve.CantPivotMethod = Autodesk.Civil.CantPivotMethodType.CenterBaseline;
                            break;
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Each station-jump record becomes an increasing equation. The back station is the raw
        /// station at the record's point, and the station ahead is chainage plus length. For
        /// example, chainage 1200 and length 15 give 1215. A point off the alignment throws, and
        /// because one try covers the loop, the remaining jumps are skipped.
        /// </summary>
        private static void AddStationEquationsTra(List<TrackRecord> TraEntities, Alignment alignment)
        {
            try
            {
                foreach (var e in TraEntities.Where(e => e.GetEntityType() == TraEntityType.StationJump))
                {
                    var rawStationBack = GetRawStationFromPoint(alignment, e.X, e.Y);
                    var stationAhead = e.chainage + e.length;
                    alignment.StationEquations.Add(rawStationBack, stationAhead, StationEquationType.Increasing);
                }
            }
            catch
            {
            }


        }
        /// <summary>
        /// Makes sure the alignment has a critical station at station, then stores Cant/1000 there.
        /// For example, 150 gives 0.15.
        /// </summary>
        private static void AddCantInfo(Alignment alignment, double Cant, double station)
        {
            var CriticalStations = alignment.CANTCriticalStaitons;
            try
            {
                // The 0.001 tolerance reuses an existing station. Where one element's end meets
                // the next element's start, the later call wins, so the next element's start cant
                // overwrites the earlier end cant.
                if (!CriticalStations.IsCriticalStation(station, 0.001))
                {
                    alignment.CANTCriticalStaitons.Add(station, Autodesk.Civil.SuperelevationCriticalStationType.Any);
                }
                var CriticalStation = CriticalStations.GetCriticalStationAt(station, 0.001);
                try
                {
                    // This sits in its own try, so a failed assignment keeps the station that was
                    // just added without a value.
                    CriticalStation.AppliedCANT = Cant / 1000;
                }
                catch { }
            }
            catch
            {
            }
        }
        /// <summary>
        /// With Full, each element gets critical stations at both ends on the alignment itself.
        /// With Tangent, lines get a new user-defined cant curve, and arcs reuse the cant curve
        /// whose start and end stations match to three digits. Tangent spirals get only critical
        /// stations. TangentSpiral also gives spirals a user-defined curve. Any other type does
        /// nothing.
        /// </summary>
        private static void AddCANT(Alignment alignment, double startCANt, double endCANT, AlignmentCurve curve, AddhocCANTType cANTType )
        {
            if( cANTType == AddhocCANTType.Full )
            {
                AddCantInfo(alignment, startCANt, curve.StartStation);
                AddCantInfo(alignment, endCANT, curve.EndStation);
                return;
            }
            if ((cANTType == AddhocCANTType.Tangent) || (cANTType == AddhocCANTType.TangentSpiral))
            {
                if (curve is AlignmentLine line)
                {
                    AddCantToCANTCURVE(alignment.CANTCurves.AddUserDefinedCurve(line[0], line[0]), curve.StartStation, curve.EndStation, startCANt, endCANT, alignment);
                    return;
                }
                if (curve is AlignmentArc arc)
                {
                    // FirstOrDefault yields null when no cant curve matches, and
                    // AddCantToCANTCURVE then falls back to alignment-level critical stations.
                    AddCantToCANTCURVE(alignment.CANTCurves.Where(c => c.StartStation.Equals3DigitPrecision(curve.StartStation) && c.EndStation.Equals3DigitPrecision(curve.EndStation)).FirstOrDefault()
                        , curve.StartStation, curve.EndStation, startCANt, endCANT, alignment);
                    return;
                }
                if ( curve is AlignmentSpiral spiral)
                {
                    if( cANTType == AddhocCANTType.TangentSpiral )
                    {
                        AddCantToCANTCURVE(alignment.CANTCurves.AddUserDefinedCurve(spiral[0], spiral[0]), curve.StartStation, curve.EndStation, startCANt, endCANT, alignment);
                        return;
                    }
                    AddCantInfo(alignment, startCANt, curve.StartStation);
                    AddCantInfo(alignment, endCANT, curve.EndStation);
                    return;
                }
            }
        }
        /// <summary>
        /// Writes the start and end cant into the curve's own critical stations. Each value is
        /// divided by 1000, and each assignment has its own try, so a failure at the start still
        /// lets the end be set.
        /// </summary>
        private static void AddCantToCANTCURVE(CANTCurve? cantCurve, double startStation, double endStation, double startCANt, double endCANT, Alignment alignment)
        {
            if (cantCurve == null)
            {
                AddCantInfo(alignment, startCANt, startStation);
                AddCantInfo(alignment, endCANT, endStation);
                return;
            }
            cantCurve.CANTCriticalStations.Add(startStation, Autodesk.Civil.SuperelevationCriticalStationType.Any);
            cantCurve.CANTCriticalStations.Add(endStation, Autodesk.Civil.SuperelevationCriticalStationType.Any);
            var startStationCANT = cantCurve.CANTCriticalStations.GetCriticalStationAt(startStation, 0.001);
            var endStationCANT = cantCurve.CANTCriticalStations.GetCriticalStationAt(endStation, 0.001);
            try
            {
                startStationCANT.AppliedCANT = startCANt / 1000;
            }
            catch
            { }
            try
            {
                endStationCANT.AppliedCANT = endCANT / 1000;
            }
            catch { }


        }
        /// <summary>
        /// Returns the raw station, without equations, of the foot point within 0.0001. It throws
        /// when the point lies beyond that tolerance before the start or past the end.
        /// </summary>
        static double GetRawStationFromPoint(Alignment alignment, double Easting, double Northing)
        {
            var raw = double.NaN;
            var offset = double.NaN;
            alignment.StationOffset(Easting, Northing, 0.0001, ref raw, ref offset);
            return raw;
        }
        /// <summary>
        /// Collects the line, spiral and arc entities and sorts them by start station. Other entity
        /// kinds are skipped. If sorting throws, the list comes back in collection order.
        /// </summary>
        public static List<AlignmentCurve> GetSortedEntities(AlignmentEntityCollection collection)
        {
            List<AlignmentCurve> list = new List<AlignmentCurve>();
            foreach (AlignmentEntity item in collection)
            {
                if (item is AlignmentLine || item is AlignmentSpiral || item is AlignmentArc)
                {
                    list.Add((AlignmentCurve)item);
                }
            }
            try
            {
                list = list.OrderBy(AlignmentCurve => AlignmentCurve.StartStation).ToList();
                return list;
            }
            catch
            {
                return list;
            }
        }

    }
}
