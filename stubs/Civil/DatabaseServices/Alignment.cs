// Stand-in for the host's horizontal alignment: creation, stationing (reference point, station equations), station/offset queries.
//
// Stations: every station the API takes or gives is a raw station (no equations applied): the distance along the
// alignment's geometric order, shifted so that the reference point has ReferencePointStation. The reference point sticks
// to the entity it lies on, so entities laid before it (a spiral prepended with AddFloatSpiral(..., nextEntityId, ...))
// re-station the start; it starts out at the alignment's start, and goes back there when its entity is removed.
// Station equations are kept at their raw back station; GetStationStringWithEquations applies them.
// Station text (GetStationStringWithEquations): "[-]K+MMM.mmm", invariant culture: K the whole thousands, MMM.mmm the
// metres within the thousand, three decimals; e.g. 1234.5678 -> "1+234.568", 12.3 -> "0+012.300", -5 -> "-0+005.000".
// Offsets are positive right of the direction of travel. Directions: see Geometry/AlignmentGeometry.cs.
using System;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public partial class Alignment : Feature
	{
		readonly AlignmentEntityCollection _entities;
		readonly StationEquationCollection _equations;
		AlignmentType _alignmentType;
		ObjectId _labelSetId;
		ObjectId _parentId;
		int _refEntityId;
		double _refDistance;
		double _refStation;

		internal Alignment(string name, AlignmentType alignmentType)
		{
			Name = name;
			_alignmentType = alignmentType;
			_entities = new AlignmentEntityCollection(this);
			_equations = new StationEquationCollection(this);
		}

		public static ObjectId Create(CivilDocument document, string alignmentName, ObjectId siteId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId, AlignmentType alignmentType)
		{
			var db = document.Database;
			if (string.IsNullOrWhiteSpace(alignmentName) || NameTaken(db, alignmentName))
				throw new ArgumentException("The alignment name is empty or already in use: " + alignmentName, nameof(alignmentName));
			var alignment = new Alignment(alignmentName, alignmentType) { StyleId = styleId, _labelSetId = labelSetId };
			return CivilDocument.AddToModelSpace(db, alignment, layerId);
		}

		/// <summary>The base name when no alignment of the working database has it, else "baseName (n)" with the first free n.</summary>
		public static string GetNextUniqueName(string baseName)
		{
			var db = HostApplicationServices.WorkingDatabase;
			if (!NameTaken(db, baseName))
				return baseName;
			int n = 1;
			while (NameTaken(db, baseName + " (" + n + ")"))
				n++;
			return baseName + " (" + n + ")";
		}

		/// <summary>
		/// A static offset alignment (offset positive right), not updated when the parent changes: lines and arcs are
		/// offset exactly; a spiral becomes the spiral between the offset end radii with the same turn (close, not exact:
		/// about 9 mm off for a 4 m offset of a 60 m spiral to R 500).
		/// </summary>
		public static ObjectId CreateOffsetAlignment(string alignmentName, ObjectId parentAlignmentId, double offset, ObjectId styleId)
		{
			var db = parentAlignmentId.Database;
			var parent = db?.GetLive(parentAlignmentId) as Alignment ?? throw new ArgumentException("The parent is no alignment.", nameof(parentAlignmentId));
			if (string.IsNullOrWhiteSpace(alignmentName) || NameTaken(db, alignmentName))
				throw new ArgumentException("The alignment name is empty or already in use: " + alignmentName, nameof(alignmentName));
			var child = new Alignment(alignmentName, AlignmentType.Offset) { StyleId = styleId, _parentId = parentAlignmentId, _refStation = parent.StartingStation };
			foreach (var part in parent.Entities.Chain.SelectMany(e => e.Parts))
				child._entities.AddOffset(part, offset);
			return CivilDocument.AddToModelSpace(db, child, parent.LayerId);
		}

		static bool NameTaken(Database db, string name) => db.Objects.OfType<Alignment>().Any(a => a.Name == name);

		public AlignmentType AlignmentType => _alignmentType;

		/// <summary>Uses the alignment label set style of that name.</summary>
		public void ImportLabelSet(string labelSetStyleName)
		{
			var styles = CivilDocument.GetCivilDocument(Database).Styles.LabelSetStyles.AlignmentLabelSetStyles;
			foreach (ObjectId id in styles)
			{
				if (Database.GetLive(id) is Styles.AlignmentLabelSetStyle style && style.Name == labelSetStyleName)
				{
					NoteWrite();
					_labelSetId = id;
					return;
				}
			}
			throw new ArgumentException("No alignment label set style is named " + labelSetStyleName + ".", nameof(labelSetStyleName));
		}

		public AlignmentEntityCollection Entities
		{
			get
			{
				Bind();
				return _entities;
			}
		}

		public StationEquationCollection StationEquations
		{
			get
			{
				Bind();
				return _equations;
			}
		}

		// A restored snapshot copies the fields of a deserialized copy into this instance: point its parts back here.
		void Bind()
		{
			if (_entities.Owner == this)
				return;
			_entities.Owner = this;
			_equations.Owner = this;
			foreach (var entity in _entities.Chain)
				entity.Owner = this;
		}

		/// <summary>The entities, bound to this instance (as Entities).</summary>
		internal AlignmentEntityCollection Chained => Entities;

		internal void Changing() => NoteWrite();

		double TotalLength => Entities.Chain.Sum(e => e.TotalLength);

		double ReferenceDistance
		{
			get
			{
				double before = 0;
				foreach (var entity in Entities.Chain)
				{
					if (entity.EntityId == _refEntityId)
						return before + _refDistance;
					before += entity.TotalLength;
				}
				return 0;
			}
		}

		public double StartingStation => _refStation - ReferenceDistance;

		public double EndingStation => StartingStation + TotalLength;

		/// <summary>Setting it moves the reference point to the nearest point of the alignment.</summary>
		public Point2d ReferencePoint
		{
			set
			{
				var foot = Nearest(value.X, value.Y, 0, false) ?? throw new InvalidOperationException("The alignment has no entities.");
				NoteWrite();
				_refEntityId = foot.Entity.EntityId;
				_refDistance = foot.Distance;
			}
		}

		public double ReferencePointStation
		{
			get => _refStation;
			set
			{
				NoteWrite();
				_refStation = value;
			}
		}

		internal void EntityRemoved(AlignmentEntity entity)
		{
			if (entity.EntityId == _refEntityId)
			{
				_refEntityId = 0;
				_refDistance = 0;
			}
		}

		internal double StartStationOf(AlignmentEntity entity)
		{
			double station = StartingStation;
			foreach (var e in Entities.Chain)
			{
				if (e == entity)
					return station;
				station += e.TotalLength;
			}
			throw new InvalidOperationException("The entity is no longer part of the alignment.");
		}

		/// <summary>The entity holding the raw station, and the distance along it.</summary>
		internal AlignmentEntity Locate(double rawStation, out double along)
		{
			const double eps = 1e-6;
			var chain = Entities.Chain;
			double start = StartingStation;
			if (chain.Count == 0 || double.IsNaN(rawStation) || rawStation < start - eps || rawStation > start + TotalLength + eps)
				throw new ArgumentOutOfRangeException(nameof(rawStation), "The station is outside the alignment.");
			for (int i = 0; i < chain.Count; i++)
			{
				double length = chain[i].TotalLength;
				if (rawStation < start + length || i == chain.Count - 1)
				{
					along = Math.Max(0, Math.Min(length, rawStation - start));
					return chain[i];
				}
				start += length;
			}
			throw new InvalidOperationException();
		}

		static Segment PartAt(AlignmentEntity entity, ref double along)
		{
			for (int i = 0; i < entity.Parts.Length - 1; i++)
			{
				if (along < entity.Parts[i].Length)
					return entity.Parts[i];
				along -= entity.Parts[i].Length;
			}
			var last = entity.Parts[entity.Parts.Length - 1];
			along = Math.Min(along, last.Length);
			return last;
		}

		void Position(double station, double offset, out double x, out double y)
		{
			var part = PartAt(Locate(station, out double along), ref along);
			part.PointAt(along, out x, out y);
			double heading = part.Heading(along);
			x += offset * Math.Sin(heading);
			y -= offset * Math.Cos(heading);
		}

		public void PointLocation(double station, double offset, ref double easting, ref double northing)
		{
			Position(station, offset, out double x, out double y);
			easting = x;
			northing = y;
		}

		public void StationOffset(double easting, double northing, ref double station, ref double offset) =>
			StationOffset(easting, northing, 1e-6, ref station, ref offset);

		/// <summary>Throws PointNotOnEntityException when the point lies more than tolerance before the start or beyond the end.</summary>
		public void StationOffset(double easting, double northing, double tolerance, ref double station, ref double offset)
		{
			var foot = Nearest(easting, northing, tolerance) ?? throw new PointNotOnEntityException();
			foot.Part.PointAt(foot.PartDistance, out double x, out double y);
			double heading = foot.Part.Heading(foot.PartDistance);
			station = StartStationOf(foot.Entity) + foot.Distance;
			offset = (easting - x) * Math.Sin(heading) - (northing - y) * Math.Cos(heading);
		}

		public override Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
		{
			var foot = Nearest(givenPoint.X, givenPoint.Y, 0, false) ?? throw new InvalidOperationException("The alignment has no entities.");
			foot.Part.PointAt(foot.PartDistance, out double x, out double y);
			return new Point3d(x, y, 0);
		}

		sealed class Foot
		{
			public AlignmentEntity Entity;
			public Segment Part;
			public double PartDistance, Distance, Gap;
		}

		/// <summary>
		/// The nearest foot of a perpendicular. Beyond the alignment's start or end a point counts up to tolerance
		/// along the track; at a kink between two parts the joint is the foot of the points in the wedge between them.
		/// Not strict: simply the nearest point.
		/// </summary>
		Foot Nearest(double qx, double qy, double tolerance, bool strict = true)
		{
			var parts = Entities.Chain.SelectMany(e => e.Parts.Select((part, index) => (Entity: e, Part: part, Index: index))).ToList();
			Foot best = null;
			double before = 0;
			AlignmentEntity entity = null;
			for (int i = 0; i < parts.Count; i++)
			{
				var part = parts[i].Part;
				if (parts[i].Entity != entity)
				{
					entity = parts[i].Entity;
					before = 0;
				}
				double s = part.Closest(qx, qy), partStart = before;
				before += part.Length;
				double along = part.Along(qx, qy, s);
				if (strict && Math.Abs(along) > 1e-6)
				{
					if (s <= 0 && (i == 0 ? -along > tolerance : parts[i - 1].Part.Along(qx, qy, parts[i - 1].Part.Length) < 0))
						continue;
					if (s >= part.Length && (i == parts.Count - 1 ? along > tolerance : parts[i + 1].Part.Along(qx, qy, 0) > 0))
						continue;
				}
				part.PointAt(s, out double x, out double y);
				double gap = Math.Sqrt((qx - x) * (qx - x) + (qy - y) * (qy - y));
				if (best == null || gap < best.Gap)
					best = new Foot { Entity = entity, Part = part, PartDistance = s, Distance = partStart + s, Gap = gap };
			}
			return best;
		}

		/// <summary>
		/// From the point at station on this alignment along its normal to the other alignment: the signed distance
		/// (positive right) and the raw station there. Throws when the normal does not meet the other alignment.
		/// </summary>
		public void DistanceToAlignment(double station, Alignment alignment, ref double distance, ref double stationOnAlignment)
		{
			var part = PartAt(Locate(station, out double along), ref along);
			part.PointAt(along, out double px, out double py);
			double heading = part.Heading(along);
			double tx = Math.Cos(heading), ty = Math.Sin(heading);
			double bestGap = double.MaxValue, bestStation = double.NaN, bestOffset = double.NaN;
			double start = alignment.StartingStation;
			foreach (var entity in alignment.Entities.Chain)
			{
				foreach (var other in entity.Parts)
				{
					int n = Math.Max(8, (int)Math.Ceiling(other.Length / 5));
					double G(double s)
					{
						other.PointAt(s, out double x, out double y);
						return (x - px) * tx + (y - py) * ty;
					}
					void Consider(double s)
					{
						other.PointAt(s, out double x, out double y);
						double offset = (x - px) * ty - (y - py) * tx;
						if (Math.Abs(offset) < bestGap)
						{
							bestGap = Math.Abs(offset);
							bestOffset = offset;
							bestStation = start + s;
						}
					}
					double s0 = 0, g0 = G(0);
					for (int k = 1; k <= n; k++)
					{
						double s1 = other.Length * k / n, g1 = G(s1);
						if (g0 == 0)
							Consider(s0);
						else if (g0 * g1 < 0)
						{
							// bisection of the sign change
							double lo = s0, hi = s1, glo = g0;
							for (int it = 0; it < 60; it++)
							{
								double mid = (lo + hi) / 2, gm = G(mid);
								if (glo * gm <= 0)
									hi = mid;
								else
								{
									lo = mid;
									glo = gm;
								}
							}
							Consider((lo + hi) / 2);
						}
						else if (k == n && g1 == 0)
							Consider(s1);
						s0 = s1;
						g0 = g1;
					}
					start += other.Length;
				}
			}
			if (double.IsNaN(bestStation))
				throw new InvalidOperationException("The normal at this station does not meet the other alignment.");
			distance = bestOffset;
			stationOnAlignment = bestStation;
		}

		public string GetStationStringWithEquations(double rawStation) => FormatStation(StationEquations.Apply(rawStation));

		internal static string FormatStation(double station)
		{
			decimal value = Math.Round((decimal)station, 3, MidpointRounding.AwayFromZero);
			string sign = value < 0 ? "-" : "";
			value = Math.Abs(value);
			decimal thousands = Math.Floor(value / 1000);
			return sign + thousands.ToString("0", CultureInfo.InvariantCulture) + "+" + (value - thousands * 1000).ToString("000.000", CultureInfo.InvariantCulture);
		}

		/// <summary>The offset alignments made from this one; they are static, so none updates dynamically.</summary>
		public ObjectIdCollection GetChildOffsetAlignmentIds(bool onlyDynamicUpdate)
		{
			var ids = new ObjectIdCollection();
			foreach (var child in Database.Objects.OfType<Alignment>().Where(a => !onlyDynamicUpdate && a._parentId == ObjectId))
				ids.Add(child.ObjectId);
			return ids;
		}

		public override Point3d StartPoint
		{
			get
			{
				Position(StartingStation, 0, out double x, out double y);
				return new Point3d(x, y, 0);
			}
		}

		public override Point3d EndPoint
		{
			get
			{
				Position(EndingStation, 0, out double x, out double y);
				return new Point3d(x, y, 0);
			}
		}
	}
}
