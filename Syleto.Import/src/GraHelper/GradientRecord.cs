/*
 * Converts vertical profile data into a list of gradient records, either by parsing fixed-size
 * binary records from a file or by reading a Civil 3D profile together with its alignment's
 * station equations. The profile path adds a pair of records for each station equation and one
 * record for each tangent or circular PVI. It then sorts everything by raw station and prepends a
 * count header. The file path keeps records in file order and reads every record alike. In both
 * paths, errors are logged and the records collected before the failure are kept.
 */
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace Syleto.Import.GraHelper;

/// <summary>
/// One profile point. In the code here RawStation serves only as the sort key in the profile path,
/// and ToString never writes it, so records loaded from a file keep it at 0.
/// </summary>
public class GradientRecord
{
    public double chainage; // Station
    public double height; // Elevation
    public double radius;
    public double tangentLength; // Length of tangent
    public int pointIndex;
    public double RawStation { get; set; }

    public GradientRecord()
    {
    }

    public GradientRecord(double jumpedStation, double elevation, double Radius, double tangentlength, int pointindex, double rawstation)
    {
        chainage = jumpedStation;
        height = elevation;
        radius = Radius;
        tangentLength = tangentlength;
        pointIndex = pointindex;
        RawStation = rawstation;
    }

    /// <summary>
    /// Writes five fields in invariant culture, so decimals always use a point. Each field is
    /// followed by two spaces, including the last one.
    /// </summary>
    public override string ToString()
    {
        return $"{chainage.ToString(CultureInfo.InvariantCulture)}  {height.ToString(CultureInfo.InvariantCulture)}  {radius.ToString(CultureInfo.InvariantCulture)}  {tangentLength.ToString(CultureInfo.InvariantCulture)}  {pointIndex.ToString(CultureInfo.InvariantCulture)}  ";
    }
}

public class GraEntities
{
    public List<GradientRecord> Collection { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Reads 36-byte records, four doubles followed by an Int32, until the stream position reaches
    /// its length.
    /// </summary>
    public GraEntities(string fileName)
    {
        Name = Path.GetFileNameWithoutExtension(fileName);
        Collection = [];

        // Path.GetFileNameWithoutExtension returns null only for a null path, and then the object
        // keeps an empty collection.
        if (Name == null) return;

        using (var fs = File.OpenRead(fileName))
        using (var br = new BinaryReader(fs))
            while (fs.Position < fs.Length)
                try
                {
                    var rec = new GradientRecord();
                    rec.chainage = br.ReadDouble();
                    rec.height = br.ReadDouble();
                    rec.radius = br.ReadDouble();
                    rec.tangentLength = br.ReadDouble();
                    rec.pointIndex = br.ReadInt32();
                    Collection.Add(rec);
                }
                catch (Exception ex)
                {
                    Event.Log(Event.Type.Error, "TRA/GRA Importer", $"{fileName}: {ex.Message}");
                }
    }

    /// <summary>
    /// Builds the records inside a transaction. Exceptions are logged rather than rethrown, so a
    /// failure partway may leave a partial, unsorted collection with no header.
    /// </summary>
    public GraEntities(ObjectId ProfileID)
    {
        Collection = [];

        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
        {
            try
            {
                var prof = (Profile)ta.GetObject(ProfileID, OpenMode.ForRead);
                var align = (Alignment)ta.GetObject(prof.AlignmentId, OpenMode.ForRead);
                foreach (var SE in align.StationEquations)
                {
                    var stationAhead = SE.StationAhead;
                    var elevation = prof.ElevationAt(SE.RawStationBack);
                    // A pointIndex of 1000 marks a gap, for example back 1200 and ahead 1250, and
                    // 10000 marks an overlap or equal stations. Both records share RawStationBack,
                    // so the stable sort keeps them together with the back record first.
                    var pointindex = stationAhead - SE.StationBack > 0 ? 1000 : 10000;
                    Collection.Add(new GradientRecord(SE.StationBack, elevation, 0, 0, pointindex, SE.RawStationBack));
                    Collection.Add(new GradientRecord(stationAhead, elevation, 0, 0, 0, SE.RawStationBack));
                }

                foreach (var pvi in prof.PVIs)
                {
                    var newRadius = 0.0;
                    var pvilength = 0.0;
                    // Turns the raw PVI station into the station with equations applied, so
                    // chainage follows the jumped numbering while RawStation keeps the raw value.
                    var chainage = AutoCAD.Extensions.Civil.DatabaseServices.Station.Parse(align.GetStationStringWithEquations(pvi.Station), CultureInfo.InvariantCulture);
                    // PVI types other than None, Tangent and Circular add no record.
                    if (pvi.PVIType == ProfileEntityType.None || pvi.PVIType == ProfileEntityType.Tangent)
                    {
                        Collection.Add(new GradientRecord(chainage.Value, pvi.Elevation, 0, 0, 0, pvi.Station));
                    }
                    else if (pvi.PVIType == ProfileEntityType.Circular)
                    {
                        var vc = (ProfileCircular)pvi.VerticalCurve;
                        // A sag curve gets a negative radius and a crest curve a positive one.
                        newRadius = vc.CurveType == VerticalCurveType.Sag ? -vc.Radius : vc.Radius;
                        var curveStart = new Point2d(vc.StartStation, vc.StartElevation);
                        var pviPoint = new Point2d(pvi.Station, pvi.Elevation);

                        // Straight distance in station-elevation space from the curve start to the
                        // PVI. For example, a start of (100, 50) and a PVI of (130, 54) give about
                        // 30.27.
                        pvilength = curveStart.GetDistanceTo(pviPoint);
                        Collection.Add(new GradientRecord(chainage.Value, pvi.Elevation, newRadius, pvilength, 0, pvi.Station));
                    }
                }

                // The equation records and the PVI records were appended in separate passes, so
                // this stable sort on raw station interleaves them into alignment order.
                Collection = Collection.OrderBy(e => e.RawStation).ToList();
                // Header chainage holds the point count before it is added, e.g. 12 points give
                // 12.0, with 999 in tangentLength.
                Collection = Collection.Prepend(new GradientRecord(Convert.ToDouble(Collection.Count()), 0, 0, 999, 0, 0)).ToList();
            }
            catch (Exception ex)
            {
                Event.Log(Event.Type.Error, "TRA/GRA Exporter", $"{ex.Message}");
            }
        }, false, false, false);
    }
}
