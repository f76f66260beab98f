// Stand-in for the host's horizontal alignment geometry: lines, circular arcs and transition spirals computed for real.
//
// Conventions (taken from how the project's code converts them, Welmeno.Model CivilAlignment/TopoAlignmentEntity, Syleto.Import TrackRecord/TraEntities):
// - Inside this engine a heading is the plain math angle: radians, counter-clockwise from the +X axis.
// - Every direction the API hands out (AlignmentLine.Direction, Arc/Spiral StartDirection/EndDirection) is an azimuth:
//   radians, clockwise from north (+Y), in [0, 2π). azimuth = π/2 − heading. The project turns it into gon with *200/π
//   (Welmeno.Model) or writes it as the TRA tangent angle, whose GetAngle() = π/2 − angle undoes it (Syleto.Import).
// - Curvature is signed: positive turns left (counter-clockwise), negative turns right (clockwise); 0 is straight.
//   A radius of double.PositiveInfinity is a straight end.
// - Offsets are signed: positive right of the direction of travel, negative left.
// - Spirals: the curvature runs from the start to the end curvature along the length by the shape of the spiral type:
//   Clothoid (and the clothoid approximations JapaneseCubic, CubicParabola) linearly, Bloss 3u²−2u³, BiQuadratic 2u² / 1−2(1−u)²,
//   SineHalfWaveDiminishTangent (1−cos πu)/2, Sinusoidal u − sin(2πu)/2π (u = distance / length). The point is the integral
//   of the heading (Fresnel-type integral), evaluated by composite Gauss-Legendre quadrature.
using System;

namespace Autodesk.Civil.DatabaseServices
{
	/// <summary>One piece of horizontal geometry: start point, start heading, length, start and end curvature, shape.</summary>
	[Serializable]
	internal sealed class Segment
	{
		public double X0, Y0, Theta0, Length, K0, K1;
		public SpiralType Shape = SpiralType.Clothoid;

		public Segment(double x0, double y0, double theta0, double length, double k0, double k1, SpiralType shape)
		{
			X0 = x0; Y0 = y0; Theta0 = theta0; Length = length; K0 = k0; K1 = k1; Shape = shape;
		}

		public bool IsStraight => K0 == 0 && K1 == 0;
		public bool IsCircular => K0 == K1 && K0 != 0;
		public bool IsSpiral => K0 != K1;

		// Curvature shape f(u) with f(0)=0, f(1)=1, and its integral F(u).
		double Shape01(double u) => Shape switch
		{
			SpiralType.Bloss => 3 * u * u - 2 * u * u * u,
			SpiralType.BiQuadratic => u <= 0.5 ? 2 * u * u : 1 - 2 * (1 - u) * (1 - u),
			SpiralType.SineHalfWaveDiminishTangent => (1 - Math.Cos(Math.PI * u)) / 2,
			SpiralType.Sinusoidal => u - Math.Sin(2 * Math.PI * u) / (2 * Math.PI),
			_ => u,
		};

		double ShapeIntegral(double u) => Shape switch
		{
			SpiralType.Bloss => u * u * u - u * u * u * u / 2,
			SpiralType.BiQuadratic => u <= 0.5 ? 2 * u * u * u / 3 : u - 0.5 + 2 * (1 - u) * (1 - u) * (1 - u) / 3,
			SpiralType.SineHalfWaveDiminishTangent => u / 2 - Math.Sin(Math.PI * u) / (2 * Math.PI),
			SpiralType.Sinusoidal => u * u / 2 - (1 - Math.Cos(2 * Math.PI * u)) / (4 * Math.PI * Math.PI),
			_ => u * u / 2,
		};

		public double Curvature(double s) => IsSpiral ? K0 + (K1 - K0) * Shape01(s / Length) : K0;

		public double Heading(double s) => IsSpiral ? Theta0 + K0 * s + (K1 - K0) * Length * ShapeIntegral(s / Length) : Theta0 + K0 * s;

		public double EndHeading => Heading(Length);

		static readonly double[] GaussX = { -0.9061798459386640, -0.5384693101056831, 0, 0.5384693101056831, 0.9061798459386640 };
		static readonly double[] GaussW = { 0.2369268850561891, 0.4786286704993665, 0.5688888888888889, 0.4786286704993665, 0.2369268850561891 };

		/// <summary>Point at distance s from the start.</summary>
		public void PointAt(double s, out double x, out double y)
		{
			if (IsStraight)
			{
				x = X0 + s * Math.Cos(Theta0);
				y = Y0 + s * Math.Sin(Theta0);
				return;
			}
			if (IsCircular)
			{
				double t = Theta0 + K0 * s;
				x = X0 + (Math.Sin(t) - Math.Sin(Theta0)) / K0;
				y = Y0 - (Math.Cos(t) - Math.Cos(Theta0)) / K0;
				return;
			}
			// x(s) = x0 + ∫ cos θ(t) dt, y(s) = y0 + ∫ sin θ(t) dt over [0, s]
			double turn = Math.Max(Math.Abs(K0), Math.Abs(K1)) * Math.Abs(s);
			int panels = Math.Max(2, (int)Math.Ceiling(Math.Max(Math.Abs(s) / 5, turn / 0.05)));
			double h = s / panels, sx = 0, sy = 0;
			for (int p = 0; p < panels; p++)
			{
				double mid = (p + 0.5) * h;
				for (int i = 0; i < GaussX.Length; i++)
				{
					double th = Heading(mid + GaussX[i] * h / 2);
					sx += GaussW[i] * Math.Cos(th);
					sy += GaussW[i] * Math.Sin(th);
				}
			}
			x = X0 + sx * h / 2;
			y = Y0 + sy * h / 2;
		}

		public void EndPoint(out double x, out double y) => PointAt(Length, out x, out y);

		/// <summary>Along-track component of (q − P(s)), i.e. zero at the foot of the perpendicular from q.</summary>
		public double Along(double qx, double qy, double s)
		{
			PointAt(s, out double x, out double y);
			double th = Heading(s);
			return (qx - x) * Math.Cos(th) + (qy - y) * Math.Sin(th);
		}

		/// <summary>Distance s in [0, Length] of the point nearest to q.</summary>
		public double Closest(double qx, double qy)
		{
			if (IsStraight)
				return Clamp(Along(qx, qy, 0));
			if (IsCircular)
			{
				double r = 1 / K0;
				double cx = X0 - r * Math.Sin(Theta0), cy = Y0 + r * Math.Cos(Theta0);
				double phi = Math.Atan2((qx - cx) / r, -(qy - cy) / r);
				double d = Wrap((phi - Theta0) * Math.Sign(K0));
				double s = d / Math.Abs(K0);
				if (s <= Length)
					return s;
				double full = 2 * Math.PI / Math.Abs(K0);
				return (s - Length) < (full - s) ? Length : 0;
			}
			// Spiral: best of a sampling, refined by Newton on the along-track component.
			int n = Math.Max(16, (int)Math.Ceiling(Length / 2));
			double best = 0, bestD = double.MaxValue;
			for (int i = 0; i <= n; i++)
			{
				double s = Length * i / n;
				PointAt(s, out double x, out double y);
				double d = (qx - x) * (qx - x) + (qy - y) * (qy - y);
				if (d < bestD) { bestD = d; best = s; }
			}
			for (int it = 0; it < 30; it++)
			{
				PointAt(best, out double x, out double y);
				double th = Heading(best);
				double dx = qx - x, dy = qy - y;
				double g = dx * Math.Cos(th) + dy * Math.Sin(th);
				double dg = -1 + Curvature(best) * (-dx * Math.Sin(th) + dy * Math.Cos(th));
				if (dg >= -1e-9)
					break;
				double next = Clamp(best - g / dg);
				if (Math.Abs(next - best) < 1e-10)
				{
					best = next;
					break;
				}
				best = next;
			}
			return best;
		}

		double Clamp(double s) => s < 0 ? 0 : s > Length ? Length : s;

		/// <summary>Spiral ending at (x1, y1) with end heading theta1: the start follows from the curvature law.</summary>
		public static Segment Backward(double x1, double y1, double theta1, double length, double k0, double k1, SpiralType shape)
		{
			var seg = new Segment(0, 0, 0, length, k0, k1, shape);
			seg.Theta0 = theta1 - (seg.EndHeading - seg.Theta0);
			seg.EndPoint(out double ex, out double ey);
			seg.X0 = x1 - ex;
			seg.Y0 = y1 - ey;
			return seg;
		}

		/// <summary>Angle wrapped into [0, 2π); a hair below 2π is 0.</summary>
		public static double Wrap(double a)
		{
			a %= 2 * Math.PI;
			if (a < 0)
				a += 2 * Math.PI;
			return a >= 2 * Math.PI - 1e-12 ? 0 : a;
		}

		/// <summary>Math heading (counter-clockwise from +X) to the API's azimuth (clockwise from north) and back: both are π/2 − a.</summary>
		public static double ToAzimuth(double heading) => Wrap(Math.PI / 2 - heading);

		/// <summary>Signed curvature from a radius (∞ = straight) and the turn sense.</summary>
		public static double CurvatureOf(double radius, bool clockwise)
		{
			if (double.IsInfinity(radius))
				return 0;
			if (!(radius > 0))
				throw new ArgumentException("The radius must be positive.", nameof(radius));
			return clockwise ? -1 / radius : 1 / radius;
		}

		public static double RadiusOf(double k) => k == 0 ? double.PositiveInfinity : 1 / Math.Abs(k);
	}
}
