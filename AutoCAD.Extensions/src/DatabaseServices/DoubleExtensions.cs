using System;

namespace AutoCAD.Extensions.DatabaseServices
{
	/// <summary>
	/// Compares doubles rounded to a fixed number of decimal places, as stations and radii are.
	/// </summary>
	public static class DoubleExtensions
	{
		public static bool Equals2DigitPrecision(this double a, double b)
			=> Math.Round(a, 2) == Math.Round(b, 2);

		public static bool Equals3DigitPrecision(this double a, double b)
			=> Math.Round(a, 3) == Math.Round(b, 3);

		public static bool Equals4DigitPrecision(this double a, double b)
			=> Math.Round(a, 4) == Math.Round(b, 4);
	}
}
