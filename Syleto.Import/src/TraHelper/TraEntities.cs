/*
 * Builds a list of horizontal track records, either by reading a binary file or by exporting a
 * Civil 3D alignment. The alignment path first adds one record for each station equation. It then
 * adds records for each line, arc and spiral, taken both from the sorted alignment entities and
 * from the sub-entities, and sorts them all by raw station. Finally it copies the preceding
 * heading into each station-jump record, appends a closing record at the end of the last element
 * and prepends a header. Errors are logged either per element or for the whole build, and records
 * added before a failure remain.
 */
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.Civil.DatabaseServices;

namespace Syleto.Import.TraHelper;

public class TraEntities
{
    public List<TrackRecord> Collection { get; set; }
    public string Name { get; set; }

    public TraEntities(string fileName)
    {
        Name = Path.GetFileNameWithoutExtension(fileName);
        Collection = [];

        // Each record is 78 bytes read in this field order; a short trailing record throws at end
        // of stream, is logged and not added, and the loop ends with the stream consumed.
        using (var fs = File.OpenRead(fileName))
        using (var br = new BinaryReader(fs))
            while (fs.Position < fs.Length)
                try
                {
                    var rec = new TrackRecord();
                    rec.startRadius = br.ReadDouble();
                    rec.endRadius = br.ReadDouble();
                    rec.X = br.ReadDouble();
                    rec.Y = br.ReadDouble();
                    rec.tangentAngle = br.ReadDouble();
                    rec.chainage = br.ReadDouble();
                    rec.id = br.ReadInt16();
                    rec.length = br.ReadDouble();
                    rec.startCant = br.ReadDouble();
                    rec.endCant = br.ReadDouble();
                    rec.c = br.ReadSingle();

                    Collection.Add(rec);
                }
                catch (Exception ex)
                {
                    Event.Log(Event.Type.Error, "TRA/GRA Importer", $"{fileName}: {ex.Message}");
                }
    }

    /// <summary>
    /// Runs inside a transaction. An exception outside the per-element handlers is logged and stops
    /// the build, leaving Name and Collection as far as they got.
    /// </summary>
    public TraEntities(ObjectId alignmentID)
    {
        Collection = [];

        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
        {
            try
            {
                var align = (Alignment)ta.GetObject(alignmentID, OpenMode.ForRead);
                // Name comes from the alignment here, whereas the file constructor takes it from
                // the file name.
                Name = align.Name;

                var ent = Syleto.Import.CivilHelper.AlignmentHelper.GetSortedEntities(align.Entities);
                var sub = align.GetSubEntities().ToList();
                foreach (var SE in align.StationEquations.ToList())
                {
                    // The raw back station locates the equation point on the alignment centre line
                    // at zero offset.
                    var station = SE.RawStationBack;
                    var p = align.PointLocation(station, 0);
                    align.Entities.EntityAtStation(station);

                    // The jump value is ahead minus back, so it is positive for a gap and negative
                    // for an overlap. For example, back 500 and ahead 480 give -20.
                    Collection.Add(new TrackRecord(6, p.X, p.Y, SE.StationBack, SE.StationAhead - SE.StationBack, station));
                }

                // A failure on one entity is logged and the loop moves on to the next, so that
                // element is missing from the output.
                foreach (var entity in ent)
                    try
                    {
                        // Start and end stations are shown with equations applied, matching the
                        // numbering used by the station-jump records.
                        var startStation = AutoCAD.Extensions.Civil.DatabaseServices.Station.Parse(align.GetStationStringWithEquations(entity.StartStation), CultureInfo.InvariantCulture);
                        var endStation = AutoCAD.Extensions.Civil.DatabaseServices.Station.Parse(align.GetStationStringWithEquations(entity.EndStation), CultureInfo.InvariantCulture);
                        var cantStart = 0.0;
                        try
                        {
                            // AppliedCANT is multiplied by 1000. If the lookup throws for any
                            // reason, the value stays 0 without any log entry.
                            cantStart = align.RailAlignmentInfo.GetCantInfoAtStation(entity.StartStation).AppliedCANT * 1000.0;
                        }
                        catch { }

                        var cantEnd = 0.0;
                        try
                        {
                            cantEnd = align.RailAlignmentInfo.GetCantInfoAtStation(entity.EndStation).AppliedCANT * 1000.0;
                        }
                        catch { }

                        // Lines get id 0, zero radii and the same direction at both ends.
                        if (entity is AlignmentLine line)
                            Collection.Add(new TrackRecord(0, 0, line.StartPoint.X, line.StartPoint.Y, line.Direction, startStation.Value, 0, line.Length, cantStart, cantEnd, line.StartStation, line.EndPoint, line.Direction, endStation.Value));

                        if (entity is AlignmentArc arc)
                        {
                            // A clockwise arc keeps a positive radius and a counterclockwise arc a
                            // negative one, so radius 800 turning counterclockwise gives -800.
                            // Arcs get id 1 and the same radius at both ends.
                            var radius = arc.Clockwise ? arc.Radius : -arc.Radius;
                            Collection.Add(new TrackRecord(radius, radius, arc.StartPoint.X, arc.StartPoint.Y, arc.StartDirection, startStation.Value, 1, arc.Length, cantStart, cantEnd, arc.StartStation, arc.EndPoint, arc.EndDirection, endStation.Value));
                        }

                        if (entity is AlignmentSpiral spiral)
                        {
                            // The spiral's id is taken from its definition type instead of being a
                            // fixed value like the line and arc ids.
                            var ID = TrackRecord.GetSyletoSpiralID(spiral.SpiralDefinition);
                            // An infinite radius at a tangent end becomes 0 and stays unsigned; a
                            // finite one is positive for right spirals and negative otherwise.
                            var radiusIn = double.IsInfinity(spiral.RadiusIn) ? 0 : spiral.RadiusIn;
                            var radiusOut = double.IsInfinity(spiral.RadiusOut) ? 0 : spiral.RadiusOut;
                            if (radiusIn != 0)
                                radiusIn = spiral.Direction == SpiralDirectionType.DirectionRight ? spiral.RadiusIn : -spiral.RadiusIn;
                            if (radiusOut != 0)
                                radiusOut = spiral.Direction == SpiralDirectionType.DirectionRight ? spiral.RadiusOut : -spiral.RadiusOut;

                            Collection.Add(new TrackRecord(radiusIn, radiusOut, spiral.StartPoint.X, spiral.StartPoint.Y, spiral.StartDirection, startStation.Value, ID, spiral.Length, cantStart, cantEnd, spiral.StartStation, spiral.EndPoint, spiral.EndDirection, endStation.Value));
                        }
                    }
                    catch (Exception ex)
                    {
                        Event.Log(Event.Type.Error, "TRA/GRA Exporter", $"Entity ID = {entity.EntityId.ToString()}........{ex.Message}");
                    }

                // Sub-entities go through the same mapping as the entities above, with the same
                // cant lookup and per-element logging.
                foreach (var entity in sub)
                    try
                    {
                        var startStation = AutoCAD.Extensions.Civil.DatabaseServices.Station.Parse(align.GetStationStringWithEquations(entity.StartStation), CultureInfo.InvariantCulture);
                        var endStation = AutoCAD.Extensions.Civil.DatabaseServices.Station.Parse(align.GetStationStringWithEquations(entity.EndStation), CultureInfo.InvariantCulture);
                        var cantStart = 0.0;
                        try
                        {
                            cantStart = align.RailAlignmentInfo.GetCantInfoAtStation(entity.StartStation).AppliedCANT * 1000.0;
                        }
                        catch { }

                        var cantEnd = 0.0;
                        try
                        {
                            cantEnd = align.RailAlignmentInfo.GetCantInfoAtStation(entity.EndStation).AppliedCANT * 1000.0;
                        }
                        catch { }

                        if (entity is AlignmentSubEntityLine line)
                            Collection.Add(new TrackRecord(0, 0, line.StartPoint.X, line.StartPoint.Y, line.Direction, startStation.Value, 0, line.Length, cantStart, cantEnd, line.StartStation, line.EndPoint, line.Direction, endStation.Value));

                        if (entity is AlignmentSubEntityArc arc)
                        {
                            var radius = arc.Clockwise ? arc.Radius : -arc.Radius;
                            Collection.Add(new TrackRecord(radius, radius, arc.StartPoint.X, arc.StartPoint.Y, arc.StartDirection, startStation.Value, 1, arc.Length, cantStart, cantEnd, arc.StartStation, arc.EndPoint, arc.EndDirection, endStation.Value));
                        }

                        if (entity is AlignmentSubEntitySpiral spiral)
                        {
                            var ID = TrackRecord.GetSyletoSpiralID(spiral.SpiralDefinition);
                            // As for entities, an infinite radius becomes 0, and only finite radii
                            // receive the direction sign.
                            var radiusIn = double.IsInfinity(spiral.RadiusIn) ? 0 : spiral.RadiusIn;
                            var radiusOut = double.IsInfinity(spiral.RadiusOut) ? 0 : spiral.RadiusOut;
                            if (radiusIn != 0)
                                radiusIn = spiral.Direction == SpiralDirectionType.DirectionRight ? spiral.RadiusIn : -spiral.RadiusIn;
                            if (radiusOut != 0)
                                radiusOut = spiral.Direction == SpiralDirectionType.DirectionRight ? spiral.RadiusOut : -spiral.RadiusOut;

                            Collection.Add(new TrackRecord(radiusIn, radiusOut, spiral.StartPoint.X, spiral.StartPoint.Y, spiral.StartDirection, startStation.Value, ID, spiral.Length, cantStart, cantEnd, spiral.StartStation, spiral.EndPoint, spiral.EndDirection, endStation.Value));
                        }
                    }
                    catch (Exception ex)
                    {
                        Event.Log(Event.Type.Error, "TRA/GRA Exporter", $"Entity = {entity.ToString()}........{ex.Message}");
                    }

                // Sorting by raw station places each station-jump record among the elements around
                // it. The heading copy in the next loop depends on this order.
                Collection = Collection.OrderBy(e => e.RawStation).ToList();

                // Each station-jump record not at index 0 takes the end direction of the record
                // just before it, because the jump was built without a direction. A jump at index
                // 0 keeps its value.
                for (var j = 0; j <= Collection.Count() - 1; j++)
                {
                    if (Collection[j].id == 6 && j != 0)
                    {
                        Collection[j].tangentAngle = Collection[j - 1].EndDirection;
                    }
                }

                // The closing record repeats the radii and id of the last non-jump element, placed
                // at its end point, end direction and jumped end station. If no such element
                // exists, last is null and the outer handler catches the resulting exception, so
                // no header is added.
                var last = Collection.LastOrDefault(e => e.GetEntityType() != TraEntityType.StationJump);
                Collection.Add(new TrackRecord(last.startRadius, last.endRadius, last.EndPoint.X, last.EndPoint.Y, last.EndDirection, last.EndJumpedStation, last.id));

                var lastIndex = Collection.Count() - 1;
                // The header id is the index of the final record before prepending, so 20 records
                // give 19. The gradient header instead stores the count.
                Collection = Collection.Prepend(new TrackRecord { id = (short)lastIndex }).ToList();
            }
            catch (Exception ex)
            {
                Event.Log(Event.Type.Error, "TRA/GRA Exporter", $"{ex.Message}");
            }
        }, false, false, false);
    }
}
