// Stand-in for the host's geometry types (Autodesk.AutoCAD.Geometry): points, vectors, matrix, plane, collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
	internal static class Tolerance
	{
		public const double EqualPoint = 1e-10;
		public const double EqualVector = 1e-12;
	}

	[Serializable]
	public struct Point2d : IEquatable<Point2d>
	{
		public double X { get; }
		public double Y { get; }

		public Point2d(double x, double y) { X = x; Y = y; }

		public static Point2d Origin => new Point2d(0, 0);

		public Point2d Add(Vector2d v) => new Point2d(X + v.X, Y + v.Y);
		public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);
		public double GetDistanceTo(Point2d p) => GetVectorTo(p).Length;

		public static Point2d operator +(Point2d p, Vector2d v) => p.Add(v);
		public static Vector2d operator -(Point2d a, Point2d b) => b.GetVectorTo(a);
		public static bool operator ==(Point2d a, Point2d b) => a.Equals(b);
		public static bool operator !=(Point2d a, Point2d b) => !a.Equals(b);
		public bool Equals(Point2d p) => X == p.X && Y == p.Y;
		public override bool Equals(object obj) => obj is Point2d p && Equals(p);
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
	}

	[Serializable]
	public struct Point3d : IEquatable<Point3d>
	{
		public double X { get; }
		public double Y { get; }
		public double Z { get; }

		public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

		public static Point3d Origin => new Point3d(0, 0, 0);

		public Point3d Add(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);
		public Point3d Subtract(Vector3d v) => new Point3d(X - v.X, Y - v.Y, Z - v.Z);
		public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);
		public double DistanceTo(Point3d p) => GetVectorTo(p).Length;
		public bool IsEqualTo(Point3d p) => DistanceTo(p) <= Tolerance.EqualPoint;
		public bool IsEqualTo(Point3d p, double tolerance) => DistanceTo(p) <= tolerance;
		public Point3d TransformBy(Matrix3d m) => m.Transform(this);
		public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

		public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);
		public static Point3d operator -(Point3d p, Vector3d v) => p.Subtract(v);
		public static Vector3d operator -(Point3d a, Point3d b) => b.GetVectorTo(a);
		public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
		public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);
		public bool Equals(Point3d p) => X == p.X && Y == p.Y && Z == p.Z;
		public override bool Equals(object obj) => obj is Point3d p && Equals(p);
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
	}

	[Serializable]
	public struct Vector2d : IEquatable<Vector2d>
	{
		public double X { get; }
		public double Y { get; }

		public Vector2d(double x, double y) { X = x; Y = y; }

		public static Vector2d XAxis => new Vector2d(1, 0);
		public static Vector2d YAxis => new Vector2d(0, 1);

		public double Length => Math.Sqrt(X * X + Y * Y);

		/// <summary>Counter-clockwise from the X axis, in [0, 2π).</summary>
		public double Angle
		{
			get
			{
				double a = Math.Atan2(Y, X);
				return a < 0 ? a + 2 * Math.PI : a;
			}
		}

		public Vector2d MultiplyBy(double f) => new Vector2d(X * f, Y * f);

		public Vector2d RotateBy(double angle)
		{
			double c = Math.Cos(angle), s = Math.Sin(angle);
			return new Vector2d(X * c - Y * s, X * s + Y * c);
		}

		public static Vector2d operator *(Vector2d v, double f) => v.MultiplyBy(f);
		public static Vector2d operator *(double f, Vector2d v) => v.MultiplyBy(f);
		public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
		public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
		public static bool operator ==(Vector2d a, Vector2d b) => a.Equals(b);
		public static bool operator !=(Vector2d a, Vector2d b) => !a.Equals(b);
		public bool Equals(Vector2d v) => X == v.X && Y == v.Y;
		public override bool Equals(object obj) => obj is Vector2d v && Equals(v);
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
	}

	[Serializable]
	public struct Vector3d : IEquatable<Vector3d>
	{
		public double X { get; }
		public double Y { get; }
		public double Z { get; }

		public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

		public static Vector3d XAxis => new Vector3d(1, 0, 0);
		public static Vector3d YAxis => new Vector3d(0, 1, 0);
		public static Vector3d ZAxis => new Vector3d(0, 0, 1);

		public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

		public Vector3d MultiplyBy(double f) => new Vector3d(X * f, Y * f, Z * f);
		public Vector3d DivideBy(double f) => new Vector3d(X / f, Y / f, Z / f);
		public Vector3d GetNormal() => DivideBy(Length);
		public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
		public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

		/// <summary>Rodrigues' rotation about axis, counter-clockwise seen from the axis tip.</summary>
		public Vector3d RotateBy(double angle, Vector3d axis)
		{
			Vector3d k = axis.GetNormal();
			double c = Math.Cos(angle), s = Math.Sin(angle);
			return MultiplyBy(c) + k.CrossProduct(this).MultiplyBy(s) + k.MultiplyBy(k.DotProduct(this) * (1 - c));
		}

		public static Vector3d operator *(Vector3d v, double f) => v.MultiplyBy(f);
		public static Vector3d operator *(double f, Vector3d v) => v.MultiplyBy(f);
		public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);
		public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);
		public bool Equals(Vector3d v) => X == v.X && Y == v.Y && Z == v.Z;
		public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
	}

	/// <summary>Affine transform: a 3x3 linear part and a displacement.</summary>
	[Serializable]
	public struct Matrix3d
	{
		private readonly double[] m; // row-major 3x4; null means identity

		private Matrix3d(double[] values) => m = values;

		public static Matrix3d Displacement(Vector3d v)
			=> new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z });

		public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
		{
			Vector3d x = Vector3d.XAxis.RotateBy(angle, axis), y = Vector3d.YAxis.RotateBy(angle, axis), z = Vector3d.ZAxis.RotateBy(angle, axis);
			Vector3d c = center.GetAsVector();
			Vector3d t = c - (x * c.X + y * c.Y + z * c.Z);
			return new Matrix3d(new double[] { x.X, y.X, z.X, t.X, x.Y, y.Y, z.Y, t.Y, x.Z, y.Z, z.Z, t.Z });
		}

		internal Point3d Transform(Point3d p)
			=> m == null ? p : new Point3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3], m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7], m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);

		public static Matrix3d operator *(Matrix3d a, Matrix3d b)
		{
			if (a.m == null) return b;
			if (b.m == null) return a;
			var r = new double[12];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 4; j++)
					r[i * 4 + j] = a.m[i * 4] * b.m[j] + a.m[i * 4 + 1] * b.m[4 + j] + a.m[i * 4 + 2] * b.m[8 + j];
				r[i * 4 + 3] += a.m[i * 4 + 3];
			}
			return new Matrix3d(r);
		}
	}

	[Serializable]
	public class Plane
	{
		public Point3d PointOnPlane { get; }
		public Vector3d Normal { get; }

		public Plane(Point3d origin, Vector3d normal)
		{
			PointOnPlane = origin;
			Normal = normal.GetNormal();
		}

		/// <summary>Projects p onto the plane along direction.</summary>
		internal Point3d Project(Point3d p, Vector3d direction)
		{
			double d = direction.DotProduct(Normal);
			if (Math.Abs(d) < Tolerance.EqualVector)
				throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Projection direction is parallel to the plane.");
			double t = (PointOnPlane - p).DotProduct(Normal) / d;
			return p + direction * t;
		}
	}

	[Serializable]
	public class Point3dCollection : IEnumerable<Point3d>
	{
		private readonly List<Point3d> points = new List<Point3d>();

		public Point3dCollection() { }

		public int Count => points.Count;

		public Point3d this[int index] => points[index];

		public int Add(Point3d value)
		{
			points.Add(value);
			return points.Count - 1;
		}

		public IEnumerator<Point3d> GetEnumerator() => points.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	[Serializable]
	public class IntegerCollection : IEnumerable<int>
	{
		private readonly List<int> values = new List<int>();

		/// <summary>
		/// This stub offers no way to add numbers, so every collection stays empty, unlike the
		/// host's IntegerCollection, which can be filled.
		/// </summary>
		public IntegerCollection() { }

		public IEnumerator<int> GetEnumerator() => values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
