using System;

namespace AutoCAD.Extensions.Civil.DatabaseServices;

/// <summary>
/// The alignment types as bits, so that a filter can allow several (see AlignmentExtensions.IsAllowed).
/// </summary>
[Flags]
public enum FlaggedAlignmentType
{
  Centerline = 1,
  Offset = 2,
  CurbReturn = 4,
  Utility = 8,
  Rail = 16,
  All = Centerline | Offset | CurbReturn | Utility | Rail
}
