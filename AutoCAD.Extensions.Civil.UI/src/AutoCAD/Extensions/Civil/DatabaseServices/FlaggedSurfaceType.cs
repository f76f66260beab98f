using System;

namespace AutoCAD.Extensions.Civil.DatabaseServices;

/// <summary>
/// The surface kinds as bits, so that a filter can allow both (see SurfaceExtensions.GetSurfaceIds). A volume
/// surface counts as the kind it is made of.
/// </summary>
[Flags]
public enum FlaggedSurfaceType
{
  Tin = 1,
  Grid = 2,
  All = Tin | Grid
}
