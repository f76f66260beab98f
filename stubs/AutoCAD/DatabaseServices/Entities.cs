// Stand-in for the host's entities (Autodesk.AutoCAD.DatabaseServices.Entity, Curve, Line, Arc, Circle, texts, block references, Extents3d) with real geometry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }

	[Serializable]
	public class Entity : DBObject
	{
		private string layer = "0";
		private int colorIndex = 256;
		private ObjectId linetypeId;

		protected Entity() { }

		/// <summary>The layer by name; setting it doesn't check the layer table.</summary>
		public string Layer
		{
			get => layer;
			// Any string is kept here, and LayerId then gives ObjectId.Null for a name not in the
			// layer table, whereas the host throws for such a name.
			set { NoteWrite(); layer = value; }
		}

		public ObjectId LayerId
		{
			get
			{
				Database db = Database ?? HostApplicationServices.WorkingDatabase;
				var table = db == null ? null : (SymbolTable)db.GetLive(db.LayerTableId);
				return table != null && table.Has(layer) ? table[layer] : ObjectId.Null;
			}
			set => Layer = ((SymbolTableRecord)Live(value)).Name;
		}

		/// <summary>ACI colour number; 256 is ByLayer, 0 ByBlock.</summary>
		public int ColorIndex
		{
			get => colorIndex;
			set { NoteWrite(); colorIndex = value; }
		}

		public ObjectId LinetypeId
		{
			get => linetypeId;
			set { NoteWrite(); linetypeId = value; }
		}

		/// <summary>Current layer and ByLayer linetype and colour of the working database.</summary>
		public void SetDatabaseDefaults() => SetDatabaseDefaults(Database ?? HostApplicationServices.WorkingDatabase);

		public void SetDatabaseDefaults(Database db)
		{
			layer = ((SymbolTableRecord)db.GetLive(db.Clayer)).Name;
			// Colour is always ByLayer and the linetype always the ByLayer record here, whereas
			// the host takes the database's current colour and linetype and also sets other
			// properties such as linetype scale.
			colorIndex = 256;
			linetypeId = db.ByLayerLinetype;
		}

		public void SetPropertiesFrom(Entity entity)
		{
			NoteWrite();
			layer = entity.layer;
			colorIndex = entity.colorIndex;
			linetypeId = entity.linetypeId;
		}

		public virtual Extents3d GeometricExtents => throw new Runtime.Exception(ErrorStatus.NotApplicable, "eInvalidExtents");

		public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
			=> IntersectWith(entityPointer, intersectType, points, thisGraphicSystemMarker.ToInt64(), otherGraphicSystemMarker.ToInt64());

		/// <summary>Adds the intersection points of this and the other entity to points.</summary>
		public virtual void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
		{
			// Only Line against Line, Circle or Arc (in either order) is handled, and circle and
			// arc cuts are found in the XY plane; every other pair throws NotImplementedYet,
			// whereas the host also intersects pairs such as circle with circle. Both graphic
			// system markers are ignored.
			bool extendThis = intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth;
			bool extendOther = intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth;
			if (this is Line l1 && entityPointer is Line l2)
				Intersections.LineLine(l1, extendThis, l2, extendOther, points);
			else if (this is Line line && entityPointer is Circle c1)
				Intersections.LineCircle(line, extendThis, c1.Center, c1.Radius, null, points);
			else if (this is Line line2 && entityPointer is Arc a1)
				Intersections.LineCircle(line2, extendThis, a1.Center, a1.Radius, extendOther ? null : a1, points);
			else if (this is Circle c2 && entityPointer is Line line3)
				Intersections.LineCircle(line3, extendOther, c2.Center, c2.Radius, null, points);
			else if (this is Arc a2 && entityPointer is Line line4)
				Intersections.LineCircle(line4, extendOther, a2.Center, a2.Radius, extendThis ? null : a2, points);
			else
				throw new Runtime.Exception(ErrorStatus.NotImplementedYet, $"IntersectWith {GetType().Name} x {entityPointer.GetType().Name}");
		}
	}

	[Serializable]
	public class Curve : Entity
	{
		protected Curve() { }

		public virtual Point3d StartPoint
		{
			get => throw new Runtime.Exception(ErrorStatus.NotApplicable);
			set => throw new Runtime.Exception(ErrorStatus.NotApplicable);
		}

		public virtual Point3d EndPoint
		{
			get => throw new Runtime.Exception(ErrorStatus.NotApplicable);
			set => throw new Runtime.Exception(ErrorStatus.NotApplicable);
		}

		public virtual Point3d GetClosestPointTo(Point3d givenPoint, bool extend) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);

		public virtual Curve GetProjectedCurve(Plane planeToProjectOn, Vector3d projectionDirection) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
	}

	[Serializable]
	public class Line : Curve
	{
		private Point3d start, end;

		public Line() { }

		public Line(Point3d pointer1, Point3d pointer2)
		{
			start = pointer1;
			end = pointer2;
		}

		public override Point3d StartPoint
		{
			get => start;
			set { NoteWrite(); start = value; }
		}

		public override Point3d EndPoint
		{
			get => end;
			set { NoteWrite(); end = value; }
		}

		internal Vector3d Delta => end - start;
		/// <summary>Read after the transaction that opened the line has ended, it fails as in the host.</summary>
		public double Length => OpenedIn?.IsEnded == true ? throw new Runtime.Exception(ErrorStatus.NotOpenForRead) : Delta.Length;

		public override Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
		{
			Vector3d d = Delta;
			double lengthSquared = d.DotProduct(d);
			if (lengthSquared == 0)
				return start;
			double t = (givenPoint - start).DotProduct(d) / lengthSquared;
			if (!extend)
				t = Math.Max(0, Math.Min(1, t));
			return start + d * t;
		}

		public override Curve GetProjectedCurve(Plane planeToProjectOn, Vector3d projectionDirection)
			=> new Line(planeToProjectOn.Project(start, projectionDirection), planeToProjectOn.Project(end, projectionDirection));

		public override Extents3d GeometricExtents => new Extents3d(start, start).Including(end);
	}

	[Serializable]
	public class Circle : Curve
	{
		private Point3d center;
		private double radius;

		public Circle() { }

		/// <summary>
		/// The normal is ignored, so centre, start point, closest point and extents are all taken
		/// in a plane parallel to XY, whereas the host keeps the circle in the plane of its normal.
		/// </summary>
		public Circle(Point3d center, Vector3d normal, double radius)
		{
			this.center = center;
			this.radius = radius;
		}

		public Point3d Center
		{
			get => center;
			set { NoteWrite(); center = value; }
		}

		public double Radius
		{
			get => radius;
			set { NoteWrite(); radius = value; }
		}

		public override Point3d StartPoint => center + new Vector3d(radius, 0, 0);
		public override Point3d EndPoint => StartPoint;

		public override Point3d GetClosestPointTo(Point3d givenPoint, bool extend) => Intersections.OnCircle(center, radius, givenPoint);

		public override Extents3d GeometricExtents => new Extents3d(center - new Vector3d(radius, radius, 0), center + new Vector3d(radius, radius, 0));
	}

	/// <summary>Counter-clockwise in the XY plane from StartAngle to EndAngle (radians from the X axis).</summary>
	[Serializable]
	public class Arc : Curve
	{
		private Point3d center;
		private double radius, startAngle, endAngle;

		public Arc() { }

		public Arc(Point3d center, double radius, double startAngle, double endAngle)
		{
			this.center = center;
			this.radius = radius;
			this.startAngle = startAngle;
			this.endAngle = endAngle;
		}

		public Point3d Center
		{
			get => center;
			set { NoteWrite(); center = value; }
		}

		public double Radius
		{
			get => radius;
			set { NoteWrite(); radius = value; }
		}

		public double TotalAngle
		{
			get
			{
				double a = (endAngle - startAngle) % (2 * Math.PI);
				return a <= 0 ? a + 2 * Math.PI : a;
			}
		}

		public double Length => radius * TotalAngle;
		public override Point3d StartPoint => PointAt(startAngle);
		public override Point3d EndPoint => PointAt(endAngle);

		internal Point3d PointAt(double angle) => center + new Vector3d(radius * Math.Cos(angle), radius * Math.Sin(angle), 0);

		internal bool Covers(Point3d p)
		{
			double a = ((new Vector2d(p.X - center.X, p.Y - center.Y).Angle - startAngle) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
			return a <= TotalAngle + 1e-12 || a >= 2 * Math.PI - 1e-12;
		}

		public override Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
		{
			Point3d p = Intersections.OnCircle(center, radius, givenPoint);
			if (extend || Covers(p))
				return p;
			return givenPoint.DistanceTo(StartPoint) <= givenPoint.DistanceTo(EndPoint) ? StartPoint : EndPoint;
		}

		public override Extents3d GeometricExtents
		{
			get
			{
				var extents = new Extents3d(StartPoint, StartPoint).Including(EndPoint);
				for (int quadrant = 0; quadrant < 4; quadrant++)
					if (Covers(PointAt(quadrant * Math.PI / 2)))
						extents = extents.Including(PointAt(quadrant * Math.PI / 2));
				return extents;
			}
		}
	}

	internal static class Intersections
	{
		private const double Tol = 1e-9;

		internal static Point3d OnCircle(Point3d center, double radius, Point3d p)
		{
			var v = new Vector3d(p.X - center.X, p.Y - center.Y, 0);
			return v.Length == 0 ? center + new Vector3d(radius, 0, 0) : center + v.GetNormal() * radius;
		}

		internal static void LineLine(Line a, bool extendA, Line b, bool extendB, Point3dCollection points)
		{
			Vector3d d1 = a.Delta, d2 = b.Delta, r = a.StartPoint - b.StartPoint;
			double aa = d1.DotProduct(d1), bb = d1.DotProduct(d2), cc = d2.DotProduct(d2), dd = d1.DotProduct(r), ee = d2.DotProduct(r);
			double denominator = aa * cc - bb * bb;
			if (Math.Abs(denominator) <= Tol * aa * cc)
				return; // parallel
			double s = (bb * ee - cc * dd) / denominator, t = (aa * ee - bb * dd) / denominator;
			Point3d p = a.StartPoint + d1 * s, q = b.StartPoint + d2 * t;
			double scale = Math.Max(1, Math.Max(Math.Sqrt(aa), Math.Sqrt(cc)));
			if (p.DistanceTo(q) > Tol * scale)
				return; // skew
			if ((!extendA && (s < -Tol || s > 1 + Tol)) || (!extendB && (t < -Tol || t > 1 + Tol)))
				return;
			points.Add(p);
		}

		/// <summary>Line against a circle in the XY plane; arc limits the points to the arc when given.</summary>
		internal static void LineCircle(Line line, bool extendLine, Point3d center, double radius, Arc arc, Point3dCollection points)
		{
			Vector3d d = line.Delta;
			double dx = line.StartPoint.X - center.X, dy = line.StartPoint.Y - center.Y;
			double a = d.X * d.X + d.Y * d.Y, b = 2 * (dx * d.X + dy * d.Y), c = dx * dx + dy * dy - radius * radius;
			if (a == 0)
				return;
			double discriminant = b * b - 4 * a * c;
			if (discriminant < -Tol * a * radius * radius)
				return;
			double root = Math.Sqrt(Math.Max(0, discriminant));
			var parameters = root <= Tol * Math.Sqrt(a) * radius ? new[] { -b / (2 * a) } : new[] { (-b - root) / (2 * a), (-b + root) / (2 * a) };
			foreach (double t in parameters)
			{
				if (!extendLine && (t < -Tol || t > 1 + Tol))
					continue;
				Point3d p = line.StartPoint + d * t;
				if (arc == null || arc.Covers(p))
					points.Add(p);
			}
		}
	}

	/// <summary>A box from MinPoint to MaxPoint; the default value is the point box at the origin.</summary>
	[Serializable]
	public struct Extents3d
	{
		public Point3d MinPoint { get; }
		public Point3d MaxPoint { get; }

		public Extents3d(Point3d min, Point3d max)
		{
			MinPoint = new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
			MaxPoint = new Point3d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));
		}

		internal Extents3d Including(Point3d p)
			=> new Extents3d(new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z)),
				new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z)));

		public void AddPoint(Point3d point) => this = Including(point);

		public void AddExtents(Extents3d src) => this = Including(src.MinPoint).Including(src.MaxPoint);

		public bool IsEqualTo(Extents3d other) => MinPoint.IsEqualTo(other.MinPoint) && MaxPoint.IsEqualTo(other.MaxPoint);

		public override string ToString() => $"({MinPoint},{MaxPoint})";
	}

	[Serializable]
	public class DBText : Entity
	{
		private Point3d position;
		private string textString = "";
		private double height = 2.5, rotation;

		public DBText() { }

		public Point3d Position
		{
			get => position;
			set { NoteWrite(); position = value; }
		}

		public string TextString
		{
			get => textString;
			set { NoteWrite(); textString = value; }
		}

		public double Height
		{
			get => height;
			set { NoteWrite(); height = value; }
		}

		public double Rotation
		{
			get => rotation;
			set { NoteWrite(); rotation = value; }
		}

		/// <summary>Unrotated box, one text height per character wide (no font metrics in memory).</summary>
		public override Extents3d GeometricExtents => new Extents3d(position, position + new Vector3d(height * Math.Max(1, textString.Length), height, 0));
	}

	[Serializable]
	public class AttributeDefinition : DBText
	{
		private string tag = "";

		public AttributeDefinition() { }

		/// <summary>
		/// Prompt and style are ignored here, whereas the host keeps them as the definition's
		/// Prompt and TextStyleId.
		/// </summary>
		public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
		{
			Position = position;
			TextString = text;
			this.tag = tag;
		}

		public string Tag
		{
			get => tag;
			set { NoteWrite(); tag = value; }
		}

	}

	[Serializable]
	public class AttributeReference : DBText
	{
		private string tag = "";

		public AttributeReference() { }

		public string Tag
		{
			get => tag;
			set { NoteWrite(); tag = value; }
		}

		/// <summary>Takes tag, default text and text properties of the definition, placed by the block transform.</summary>
		public void SetAttributeFromBlock(AttributeDefinition attDef, Matrix3d blkXform)
		{
			Tag = attDef.Tag;
			TextString = attDef.TextString;
			Height = attDef.Height;
			Rotation = attDef.Rotation;
			Position = attDef.Position.TransformBy(blkXform);
		}
	}

	[Serializable]
	public class BlockReference : Entity
	{
		private Point3d position;
		private double rotation;
		private ObjectId blockTableRecord;
		private readonly List<ObjectId> attributes = new List<ObjectId>();

		public BlockReference(Point3d position, ObjectId blockTableRecord)
		{
			this.position = position;
			this.blockTableRecord = blockTableRecord;
		}

		public Point3d Position
		{
			get => position;
			set { NoteWrite(); position = value; }
		}

		public double Rotation
		{
			get => rotation;
			set { NoteWrite(); rotation = value; }
		}

		public ObjectId BlockTableRecord => blockTableRecord;
		public string Name => ((SymbolTableRecord)Live(blockTableRecord)).Name;

		/// <summary>
		/// Only the insertion point and the rotation about Z make up this transform; the host's
		/// block reference also applies its scale factors and normal, which this stub does not
		/// have.
		/// </summary>
		public Matrix3d BlockTransform => Matrix3d.Displacement(position.GetAsVector()) * Matrix3d.Rotation(rotation, Vector3d.ZAxis, Point3d.Origin);

		public AttributeCollection AttributeCollection => new AttributeCollection(this, attributes);

		public override Extents3d GeometricExtents
		{
			get
			{
				var corners = new List<Point3d>();
				foreach (ObjectId id in (BlockTableRecord)Live(blockTableRecord))
					if (Live(id) is Entity entity && !(entity is AttributeDefinition))
					{
						Extents3d e = entity.GeometricExtents;
						corners.Add(e.MinPoint.TransformBy(BlockTransform));
						corners.Add(e.MaxPoint.TransformBy(BlockTransform));
					}
				foreach (ObjectId id in attributes)
				{
					Extents3d e = ((Entity)Live(id)).GeometricExtents;
					corners.Add(e.MinPoint);
					corners.Add(e.MaxPoint);
				}
				if (corners.Count == 0)
					throw new Runtime.Exception(ErrorStatus.NotApplicable, "eInvalidExtents");
				return corners.Aggregate(new Extents3d(corners[0], corners[0]), (e, p) => e.Including(p));
			}
		}

		internal override void CloneOwnedFrom(DBObject source, Func<DBObject, DBObject> cloneChild)
		{
			base.CloneOwnedFrom(source, cloneChild);
			attributes.Clear();
			foreach (ObjectId id in ((BlockReference)source).attributes)
			{
				DBObject clone = cloneChild(Live(id));
				clone.OwnerId = ObjectId;
				attributes.Add(clone.ObjectId);
			}
		}
	}

	public class AttributeCollection : IEnumerable<ObjectId>
	{
		private readonly BlockReference owner;
		private readonly List<ObjectId> ids;

		internal AttributeCollection(BlockReference owner, List<ObjectId> ids)
		{
			this.owner = owner;
			this.ids = ids;
		}

		public int Count => ids.Count;
		public ObjectId this[int index] => ids[index];

		public ObjectId AppendAttribute(AttributeReference attToAdd)
		{
			if (owner.Database == null)
				throw new Runtime.Exception(ErrorStatus.NotInDatabase);
			owner.NoteWrite();
			ObjectId id = owner.Database.AddObject(attToAdd);
			attToAdd.OwnerId = owner.ObjectId;
			ids.Add(id);
			return id;
		}

		public IEnumerator<ObjectId> GetEnumerator() => ids.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
