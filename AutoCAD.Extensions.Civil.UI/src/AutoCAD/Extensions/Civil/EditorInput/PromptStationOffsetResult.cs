using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using AutoCAD.Extensions.Civil.DatabaseServices;

namespace AutoCAD.Extensions.Civil.EditorInput;

/// <summary>
/// Result of a station/offset pick on an alignment; station, offset and point are zero unless the status is OK.
/// </summary>
public class PromptStationOffsetResult : Extensions.EditorInput.PromptResult
{
  public PromptStationOffsetResult(double station, double offset, Point3d pickedPoint, PromptStatus status)
    : base(status, string.Empty)
  {
    Station = station;
    Offset = offset;
    PickedPoint = pickedPoint;
  }

  public PromptStationOffsetResult(PromptStatus status, string stringResult) : base(status, stringResult) {}

  public Station Station { get; }

  public Distance Offset { get; }

  public Point3d PickedPoint { get; }
}
