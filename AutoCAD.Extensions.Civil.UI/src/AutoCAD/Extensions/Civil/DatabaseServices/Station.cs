using System;
using System.Globalization;

namespace AutoCAD.Extensions.Civil.DatabaseServices;

/// <summary>
/// A station (chainage) along an alignment, in drawing units. Its text is the station notation
/// "kilometres+metres" with the metres in three digits and three decimals: 1234.5 is "1+234.500",
/// -12.5 is "-0+012.500". Parse reads that notation and also a plain number ("1234.5").
/// </summary>
public readonly struct Station
{
  public Station(double value) => Value = value;

  public double Value { get; }

  public static implicit operator Station(double value) => new(value);

  public static implicit operator double(Station station) => station.Value;

  public static Station Parse(string text, IFormatProvider provider) =>
    TryParse(text, provider, out var station) ? station : throw new FormatException($"'{text}' is no station.");

  public static bool TryParse(string text, out Station station) => TryParse(text, CultureInfo.CurrentCulture, out station);

  /// <summary>
  /// The part before "+" is whole kilometres, the part after it metres; a leading sign applies to both.
  /// </summary>
  static bool TryParse(string text, IFormatProvider provider, out Station station)
  {
    station = default;
    text = text?.Trim() ?? string.Empty;
    int sign = text.StartsWith("-") ? -1 : 1;
    string unsigned = text.TrimStart('-', '+');
    int plus = unsigned.IndexOf('+');
    if (plus < 0)
    {
      if (!double.TryParse(text, NumberStyles.Float, provider, out double value))
        return false;
      station = new(value);
      return true;
    }
    if (!uint.TryParse(unsigned.Substring(0, plus), NumberStyles.None, provider, out uint kilometres)
      || !double.TryParse(unsigned.Substring(plus + 1), NumberStyles.AllowDecimalPoint, provider, out double metres))
      return false;
    station = new(sign * (kilometres * 1000.0 + metres));
    return true;
  }

  /// <summary>
  /// Rounds to millimetres before splitting, so 999.9996 gives "1+000.000", not "0+1000.000".
  /// </summary>
  public override string ToString()
  {
    double rounded = Math.Round(Math.Abs(Value), 3);
    double kilometres = Math.Floor(rounded / 1000);
    string sign = Value < 0 && rounded > 0 ? "-" : string.Empty;
    return $"{sign}{kilometres:0}+{(rounded - kilometres * 1000).ToString("000.000", CultureInfo.CurrentCulture)}";
  }
}
