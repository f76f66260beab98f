namespace AutoCAD.Extensions.Civil;

/// <summary>
/// Helpers for building alignments and profiles. Its one user (Welmeno's CivilAlignment, by using static)
/// declares the helpers it calls itself, so none is needed here.
/// </summary>
public static class CreateAlignmentAndProfiles
{
}
