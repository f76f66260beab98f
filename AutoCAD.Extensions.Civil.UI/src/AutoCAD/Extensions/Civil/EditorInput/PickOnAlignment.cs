namespace AutoCAD.Extensions.Civil.EditorInput;

/// <summary>
/// What a pick on an alignment reports: the station or the offset of the picked point.
/// </summary>
public enum PickOnAlignment
{
  Station,
  Offset
}
