using System.Globalization;

namespace AutoCAD.Extensions.Civil.DatabaseServices;

/// <summary>
/// A signed distance from an alignment (an offset), in drawing units: positive right of the alignment,
/// negative left, as the alignment's StationOffset gives it.
/// </summary>
public readonly struct Distance
{
  public Distance(double value) => Value = value;

  public double Value { get; }

  public static implicit operator Distance(double value) => new(value);

  public override string ToString() => Value.ToString("0.000", CultureInfo.CurrentCulture);
}
