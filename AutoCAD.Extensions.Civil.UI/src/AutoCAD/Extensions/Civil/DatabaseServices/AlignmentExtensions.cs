/*
 * Extension methods for Civil 3D alignments. They collect the alignment ids of the active drawing,
 * optionally only those used as corridor baselines, filter them by alignment type and sort them by
 * name. They also find related child offset alignments, corridors and profiles, and split
 * alignment entities into sub-entities. The rest drives interactive picking of alignments,
 * stations and offsets. While a station/offset point prompt runs, a private transient helper keeps
 * a red perpendicular line and a tooltip in step with the mouse, and it is disposed when the
 * prompt returns.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.EditorInput;
using AutoCAD.Extensions.UI.Controls;
using AutoCAD.Extensions.Civil.EditorInput;
using AutoCAD.Extensions.Geometry;
using AutoCAD.Extensions.UI.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoCAD.Extensions.Civil.DatabaseServices;
public static class AlignmentExtensions
{
    /// <summary>
    /// Reads everything in one transaction on the working database. With requiresCorridor, each
    /// baseline of each corridor is checked, and a baseline whose access throws
    /// InvalidOperationException is skipped instead of aborting the whole scan. An alignment that
    /// is the baseline of several corridors is added once per baseline, so duplicates are expected
    /// here and removed below.
    /// </summary>
    public static List<ObjectId<Alignment>> GetAllAlignments(this CivilDocument civilDoc, bool requiresCorridor, FlaggedAlignmentType allowedTypes)
    {
        List<ObjectId<Alignment>> alignmentIds = [];
        using (var ta = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
        {
            if (requiresCorridor)
            {
                foreach (ObjectId id in civilDoc.CorridorCollection)
                {
                    Autodesk.Civil.DatabaseServices.Corridor corridor = (Autodesk.Civil.DatabaseServices.Corridor)id.GetObject(OpenMode.ForRead);
                    foreach (Baseline baseline in corridor.Baselines)
                    {
                        try
                        {
                            // Baselines without an assigned alignment are skipped, since opening a
                            // null id would fail.
                            if (baseline.AlignmentId != ObjectId.Null)
                            {
                                Alignment alignment = (Alignment)baseline.AlignmentId.GetObject(OpenMode.ForRead);
                                if (alignment.AlignmentType.IsAllowed(allowedTypes))
                                {
                                    alignmentIds.Add((ObjectId<Alignment>)baseline.AlignmentId);
                                }
                            }
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
            }
            else
            {
                foreach (ObjectId id in civilDoc.GetAlignmentIds())
                {
                    Alignment alignment = (Alignment)id.GetObject(OpenMode.ForRead);
                    if (alignment.AlignmentType.IsAllowed(allowedTypes))
                    {
                        alignmentIds.Add((ObjectId<Alignment>)id);
                    }
                }
            }
            // Distinct removes the duplicate ids from the corridor scan, then each alignment is
            // reopened inside the still-open transaction to sort by Name with the default string
            // comparer. The sort must run before Commit because the key selector needs the
            // transaction.
            alignmentIds =
                alignmentIds.Distinct().OrderBy(alignmentId =>
                {
                    using Alignment alignment = alignmentId.GetObject(ta, OpenMode.ForRead);
                    return alignment.Name;
                }).ToList();
            // Nothing is modified, so Commit only ends the read transaction.
            ta.Commit();
        }
        return alignmentIds;
    }
    public static List<ObjectId<Alignment>> GetAllAlignmentsFromActiveDwg(bool requiresCorridor, FlaggedAlignmentType allowedTypes)
        => CivilApplication.ActiveDocument.GetAllAlignments(requiresCorridor, allowedTypes);
    /// <summary>
    /// Wraps an obsolete API, hence the suppressed warning. ToArray materialises the ids while the
    /// transaction is still open.
    /// </summary>
    public static IEnumerable<ObjectId<Alignment>> GetChildOffsetAlignmentIds(this ObjectId<Alignment> alignmentId, bool onlyDynamicUpdate)
        => TransactionHelper.Wrap(ta =>
        {
#pragma warning disable CS0618 // Typ oder Element ist veraltet
            using Alignment alignment = alignmentId.GetObject(ta, OpenMode.ForRead);
            return
                alignment.GetChildOffsetAlignmentIds(onlyDynamicUpdate)
                .Cast<ObjectId>()
                .Select(oId => new ObjectId<Alignment>(oId))
                .ToArray();
#pragma warning restore CS0618 // Typ oder Element ist veraltet
        });
    /// <summary>
    /// Scans the corridors of the active Civil document, though the transaction uses the
    /// alignment's own database. It returns the first corridor with a baseline on this alignment,
    /// or the Null id when none matches.
    /// </summary>
    public static ObjectId<Autodesk.Civil.DatabaseServices.Corridor> GetCorridor(this ObjectId<Alignment> alignmentId)
        => TransactionHelper.Wrap(alignmentId.TheId.Database, ta =>
        {
            foreach (ObjectId corridorId in CivilApplication.ActiveDocument.CorridorCollection)
            {
                Autodesk.Civil.DatabaseServices.Corridor corridor = (Autodesk.Civil.DatabaseServices.Corridor)ta.GetObject(corridorId, OpenMode.ForRead);
                foreach (Baseline baseline in corridor.Baselines)
                {
                    if (baseline.AlignmentId == alignmentId.TheId)
                    {
                        return new ObjectId<Autodesk.Civil.DatabaseServices.Corridor>(corridorId);
                    }
                }
            }
            return ObjectId<Autodesk.Civil.DatabaseServices.Corridor>.Null;
        });
    public static IEnumerable<AlignmentEntity> GetEntities(this Alignment alignment)
        => alignment.Entities;
    /// <summary>
    /// Any alignment type not listed maps to All. IsAllowed then accepts it only when every bit of
    /// All is set in the allowed flags.
    /// </summary>
    public static FlaggedAlignmentType GetFlagged(this AlignmentType alignmentType)
        => alignmentType switch
        {
            AlignmentType.Centerline => FlaggedAlignmentType.Centerline,
            AlignmentType.Offset => FlaggedAlignmentType.Offset,
            AlignmentType.CurbReturn => FlaggedAlignmentType.CurbReturn,
            AlignmentType.Utility => FlaggedAlignmentType.Utility,
            AlignmentType.Rail => FlaggedAlignmentType.Rail,
            _ => FlaggedAlignmentType.All
        };
    /// <summary>
    /// A null id returns an empty sequence without starting a transaction.
    /// </summary>
    public static IEnumerable<ObjectId<Profile>> GetProfiles(this ObjectId<Alignment> alignmentId)
    {
        if (alignmentId.IsNull)
        {
            return [];
        }
        return TransactionHelper.Wrap(ta =>
        {
            using Alignment alignment = alignmentId.GetObject(ta, OpenMode.ForRead);
            return alignment.GetProfileIds().Cast<ObjectId>().Select(id => new ObjectId<Profile>(id));
        });
    }
    /// <summary>
    /// Tests the single flag of the alignment type against the allowed set. Example: allowed =
    /// Centerline | Offset gives true for an Offset alignment and false for a Rail alignment.
    /// </summary>
    public static bool IsAllowed(this AlignmentType allowee, FlaggedAlignmentType allowed)
        => allowed.HasFlag(allowee.GetFlagged());
    public static IEnumerable<AlignmentSubEntity> GetSubEntities(this Alignment alignment)
        => alignment.Entities.SelectMany((entity) => GetSubEntities(entity));
    /// <summary>
    /// Entity kinds with a fixed set of parts return them all in geometric order. For SCS, SSCSS
    /// and STS, each part is read in its own try, so a part that throws InvalidOperationException
    /// is left out while the remaining parts keep their order. Any other entity kind, such as a
    /// plain line or arc, returns an empty list.
    /// </summary>
    public static IEnumerable<AlignmentSubEntity> GetSubEntities(this AlignmentEntity entity)
    {
        List<AlignmentSubEntity> subEntities = [];
        switch (entity)
        {
            case AlignmentCCRC aCCRC:
                return [aCCRC.Arc1, aCCRC.Arc2, aCCRC.Arc3];
            case AlignmentCRC aCRC:
                return [aCRC.Arc1, aCRC.Arc2];
            case AlignmentCTC aCTC:
                return [aCTC.Arc1, aCTC.Tangent, aCTC.Arc2];
            case Autodesk.Civil.DatabaseServices.AlignmentSCS aSCS:
                try { subEntities.Add(aSCS.SpiralIn); }
                catch (InvalidOperationException) { }
                try { subEntities.Add(aSCS.Arc); }
                catch (InvalidOperationException) { }
                try { subEntities.Add(aSCS.SpiralOut); }
                catch (InvalidOperationException) { }
                break;
            case AlignmentSCSCS aSCSCS:
                return [aSCSCS.Spiral1, aSCSCS.Arc1, aSCSCS.Spiral2, aSCSCS.Arc2, aSCSCS.Spiral3];
            case AlignmentSCSSCS aSCSSCS:
                return [aSCSSCS.Spiral1, aSCSSCS.Arc1, aSCSSCS.Spiral2, aSCSSCS.Spiral3, aSCSSCS.Arc2, aSCSSCS.Spiral4];
            case AlignmentSSCSS aSSCSS:
                try { subEntities.Add(aSSCSS.Spiral1); }
                catch (InvalidOperationException) { }
                try { subEntities.Add(aSSCSS.Spiral2); }
                catch (InvalidOperationException) { }
                try { subEntities.Add(aSSCSS.Arc); }
                catch (InvalidOperationException) { }
                try { subEntities.Add(aSSCSS.Spiral3); }
                catch (InvalidOperationException) { }
                try { subEntities.Add(aSSCSS.Spiral4); }
                catch (InvalidOperationException) { }
                break;
            case AlignmentSTS aSTS:
                try { subEntities.Add(aSTS.SpiralIn); }
                catch (InvalidOperationException) { }
                try { subEntities.Add(aSTS.Tangent); }
                catch (InvalidOperationException) { }
                try { subEntities.Add(aSTS.SpiralOut); }
                catch (InvalidOperationException) { }
                break;
        }
        return subEntities;
    }
    /// <summary>
    /// The candidates are the same type-filtered, name-sorted list as
    /// GetAllAlignmentsFromActiveDwg, passed as a delegate together with the property name "Name".
    /// </summary>
    public static PromptEntityIdResult<Alignment> PickAlignment(string message, bool requiresCorridor, FlaggedAlignmentType allowedTypes)
        => Application.DocumentManager.CurrentDocument.Editor.GetEntityId(message, () => GetAllAlignmentsFromActiveDwg(requiresCorridor, allowedTypes), "Name");
    /// <summary>
    /// The candidates are the child offset alignments of baseAlignment, filtered by
    /// onlyDynamicUpdate.
    /// </summary>
    public static PromptEntityIdResult<Alignment> PickOffsetAlignment(this ObjectId<Alignment> baseAlignment, string message, bool onlyDynamicUpdate)
        => Application.DocumentManager.CurrentDocument.Editor.GetEntityId(message, () => GetChildOffsetAlignmentIds(baseAlignment, onlyDynamicUpdate), "Name");
    /// <summary>
    /// The reference station pins the start of the preview line, so only the offset follows the
    /// mouse.
    /// </summary>
    public static PromptStationOffsetResult PickOffset(this Alignment alignment, string message, Station referenceStation)
        => alignment.PickStationOffset(message, PickOnAlignment.Offset, referenceStation);
    public static PromptStationOffsetResult PickStation(this Alignment alignment, string message)
        => alignment.PickStationOffset(message, PickOnAlignment.Station);
    /// <summary>
    /// The transient is created before GetPoint so the preview line and tooltip track the cursor
    /// during the prompt. The using block disposes them on every return path, including the thrown
    /// ArgumentException. AllowArbitraryInput lets the user type a number, which comes back with
    /// Keyword status in StringResult.
    /// </summary>
    public static PromptStationOffsetResult PickStationOffset(this Alignment alignment, string message, PickOnAlignment pickOnAlignment, Station? referenceStation = null)
    {
        Editor editor = Application.DocumentManager.CurrentDocument.Editor;
        using PickStationOffsetTransient transient = new(alignment, editor, pickOnAlignment, referenceStation);
        PromptPointResult pointResult = editor.GetPoint(new PromptPointOptions(message) { AllowArbitraryInput = true });
        switch (pointResult.Status)
        {
            case PromptStatus.OK:
                try
                {
                    double station = 0;
                    double offset = 0;
                    // StationOffset throws PointNotOnEntityException when the picked point cannot
                    // be projected onto the alignment.
                    alignment.StationOffset(pointResult.Value.X, pointResult.Value.Y, ref station, ref offset);
                    return new PromptStationOffsetResult(station, offset, pointResult.Value, PromptStatus.OK);
                }
                catch (PointNotOnEntityException)
                {
                    editor.WriteMessage("Der gewählte Punkt befindet sich an keiner Achse.");
                    return new PromptStationOffsetResult(PromptStatus.Error, "Der gewählte Punkt befindet sich an keiner Achse.");
                }
            case PromptStatus.Keyword:
                // A typed number fills only the coordinate being picked and leaves the other at 0.
                // Example: "12.5" in Offset mode gives station 0 and offset 12.5. Parsing uses the
                // current culture. Non-numeric text returns Error carrying that text.
                if (double.TryParse(pointResult.StringResult, out double value))
                {
                    return pickOnAlignment switch
                    {
                        PickOnAlignment.Station => new PromptStationOffsetResult(value, 0, pointResult.Value, PromptStatus.OK),
                        PickOnAlignment.Offset => new PromptStationOffsetResult(0, value, pointResult.Value, PromptStatus.OK),
                        _ => throw new ArgumentException(),
                    };
                }
                return new PromptStationOffsetResult(PromptStatus.Error, pointResult.StringResult);
        }
        // Cancel, None and other statuses are passed through with the prompt's string result.
        return new PromptStationOffsetResult(pointResult.Status, pointResult.StringResult);
    }
    /// <summary>
    /// Converts a station and offset to plan coordinates through the Station and Distance wrappers'
    /// values.
    /// </summary>
    public static Point2d PointLocation(this Alignment alignment, Station station, Distance offset)
    {
        double x = 0;
        double y = 0;
        alignment.PointLocation(station.Value, offset.Value, ref x, ref y);
        return new Point2d(x, y);
    }
    /// <summary>
    /// Fills station and offset for the point. It returns the point on the alignment at that
    /// station with zero offset, which is the foot of the perpendicular from the input point.
    /// </summary>
    public static Point2d StationOffset(this Alignment alignment, Point2d point, ref double station, ref double offset)
    {
        alignment.StationOffset(point.X, point.Y, ref station, ref offset);
        return alignment.PointLocation(station, 0);
    }
    /// <summary>
    /// Same projection as above, returned as typed values instead of ref parameters.
    /// </summary>
    public static (Station, Distance) StationOffset(this Alignment alignment, Point2d point)
    {
        double station = 0;
        double offset = 0;
        alignment.StationOffset(point.X, point.Y, ref station, ref offset);
        return (new Station(station), new Distance(offset));
    }
    /// <summary>
    /// Owns the preview objects for one point prompt. The monitor is given the perpendicular line
    /// and calls Update with each mouse point; Dispose releases the tooltip, the monitor and the
    /// line.
    /// </summary>
    private class PickStationOffsetTransient : IDisposable
    {
        private readonly Alignment _alignment;
        private readonly AlignmentPerpendicular _alignmentPerpendicular;
        private readonly ToolTip _toolTip = new();
        private readonly Station? _referenceStation;
        private readonly PickOnAlignment _pickOnAlignment;
        private readonly TransientPointMonitor _transientPointMonitor;
        public PickStationOffsetTransient(Alignment alignment, Editor editor, PickOnAlignment pickOnAlignment, Station? referenceStation)
        {
            _alignment = alignment;
            _pickOnAlignment = pickOnAlignment;
            _referenceStation = referenceStation;
            // Without a reference station, the line starts at the alignment's starting station
            // until the first mouse update moves it.
            _alignmentPerpendicular = new(alignment, referenceStation ?? _alignment.StartingStation);
            _transientPointMonitor = new(editor,
                _alignmentPerpendicular.Perpendicular,
                (mousePoint) => Update(mousePoint)
                );
        }
        /// <summary>
        /// The tooltip shows station or offset depending on the mode. With a reference station, the
        /// line stays anchored there and only its end moves to the current offset. Without one,
        /// both ends follow the mouse. Points that cannot be projected throw
        /// PointNotOnEntityException and are ignored, so the last valid preview stays on screen.
        /// </summary>
        private void Update(Point3d mousePoint)
        {
            try
            {
                (Station station, Distance offset) = _alignment.StationOffset(mousePoint.To2d());
                _toolTip.UpdateContent(_pickOnAlignment == PickOnAlignment.Station ? station.ToString() : offset.ToString());
                if (_referenceStation != null)
                {
                    _alignmentPerpendicular.Update(offset);
                }
                else
                {
                    _alignmentPerpendicular.Update(mousePoint);
                }
            }
            catch (PointNotOnEntityException)
            {
            }
        }
        public void Dispose()
        {
            _toolTip.Dispose();
            _transientPointMonitor.Dispose();
            _alignmentPerpendicular.Dispose();
        }
    }
    /// <summary>
    /// Holds a line that is not added to any database. StartPoint is the station point on the
    /// alignment and EndPoint is the offset point; ColorIndex 1 draws it in red.
    /// </summary>
    private class AlignmentPerpendicular : IDisposable
    {
        private readonly Alignment _alignment;
        /// <summary>
        /// Stays at its default value when the one-argument constructor is used, and
        /// Update(Distance) then measures from that station.
        /// </summary>
        private readonly Station _referenceStation;
        public Line Perpendicular { get; } = new() { ColorIndex = 1 };
        public Point3d OffsetPoint { get => Perpendicular.EndPoint; set => Perpendicular.EndPoint = value; }
        public Point3d StationPoint { get => Perpendicular.StartPoint; set => Perpendicular.StartPoint = value; }
        public AlignmentPerpendicular(Alignment alignment)
        {
            _alignment = alignment;
            // Gives the unowned line the working database's default properties before it is drawn.
            Perpendicular.SetDatabaseDefaults();
        }
        public AlignmentPerpendicular(Alignment alignment, Station referenceStation) : this(alignment)
        {
            _referenceStation = referenceStation;
            StationPoint = _alignment.PointLocation(_referenceStation, 0).To3d();
        }
        public void Update(Point3d mousePoint)
        {
            // With extend false, the closest point is limited to the alignment's own extent, so
            // the start never lands on a prolongation beyond its ends.
            StationPoint = _alignment.GetClosestPointTo(mousePoint, false);
            OffsetPoint = mousePoint;
        }
        public void Update(Distance offset)
        {
            // Keeps the start at the reference station and moves the end to the given offset from
            // it. Example: station 100 and offset 3.5 puts the end 3.5 units from the alignment at
            // station 100.
            OffsetPoint = _alignment.PointLocation(_referenceStation, offset).To3d();
        }
        public void Dispose()
        {
            Perpendicular.Dispose();
        }
    }
}
