// Stand-in for the host's alignment entity collection: fixed, floating and free lines, arcs and spirals (and a free SCS) laid as the creation calls ask.
//
// Order: the indexer and the enumeration follow creation order; ids count from 1 in creation order and are not reused.
// The geometric order (what stations follow) is kept apart: a fixed entity with no previous entity goes to the end (to the
// front if it ends where the alignment starts and does not start where it ends), an
// entity given a previous entity goes right after it, AddFloatSpiral(..., nextEntityId, ...) goes right before the next one.
// Floating entities start at the end of the previous one with its end direction (tangent continuity); a floating spiral
// also starts with the previous end curvature. A backward floating spiral ends at the next entity's start, with its
// direction and curvature. Geometry is fixed once laid: removing an entity leaves the others where they are.
// AddFreeSCS goes right after its previous line and trims (or extends) the two lines it joins: the previous line ends
// where the SCS starts, the next one starts where it ends; their other ends stay where they are.
// AddFixedSpiral(previous, R1, R2, L, type) takes the turn sense of the previous entity's end, clockwise after a straight.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public sealed class AlignmentEntityCollection : IEnumerable<AlignmentEntity>
	{
		internal Alignment Owner;
		readonly List<AlignmentEntity> _created = new List<AlignmentEntity>();
		internal readonly List<AlignmentEntity> Chain = new List<AlignmentEntity>();
		int _nextId = 1;

		internal AlignmentEntityCollection(Alignment owner) => Owner = owner;

		public int Count => _created.Count;

		public AlignmentEntity this[int index] => _created[index];

		public IEnumerator<AlignmentEntity> GetEnumerator() => _created.ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public AlignmentEntity EntityAtId(int id) =>
			_created.FirstOrDefault(e => e.EntityId == id) ?? throw new ArgumentException("No alignment entity has the id " + id + ".", nameof(id));

		public AlignmentEntity EntityAtStation(double rawStation) => Owner.Locate(rawStation, out _);

		public AlignmentLine AddFixedLine(Point3d startPoint, Point3d endPoint)
		{
			double dx = endPoint.X - startPoint.X, dy = endPoint.Y - startPoint.Y;
			double length = Math.Sqrt(dx * dx + dy * dy);
			if (!(length > 0))
				throw new ArgumentException("The line has no length.");
			var geometry = new Segment(startPoint.X, startPoint.Y, Math.Atan2(dy, dx), length, 0, 0, SpiralType.Clothoid);
			return Add(new AlignmentLine(Owner, _nextId, geometry), null, false);
		}

		public AlignmentLine AddFloatingLine(int previousEntityId, double length)
		{
			if (!(length > 0))
				throw new ArgumentException("The length must be positive.", nameof(length));
			var previous = Previous(previousEntityId, out double x, out double y, out double heading, out _);
			return Add(new AlignmentLine(Owner, _nextId, new Segment(x, y, heading, length, 0, 0, SpiralType.Clothoid)), previous, false);
		}

		public AlignmentArc AddFixedCurve(Point3d passThroughPoint1, Point3d passThroughPoint2, double radius, bool isClockwise) =>
			Add(new AlignmentArc(Owner, _nextId, ArcThrough(passThroughPoint1, passThroughPoint2, radius, isClockwise, false)), null, false);

		public AlignmentArc AddFixedCurve(int previousEntityId, Point3d passThroughPoint1, Point3d passThroughPoint2, double radius, bool isClockwise, bool isGreaterThan180)
		{
			var geometry = ArcThrough(passThroughPoint1, passThroughPoint2, radius, isClockwise, isGreaterThan180);
			AlignmentEntity previous = previousEntityId == -1 ? null : EntityAtId(previousEntityId);
			return Add(new AlignmentArc(Owner, _nextId, geometry), previous, false);
		}

		/// <summary>paramType Radius: the curve is given by its radius and, in paramValue, its length.</summary>
		public AlignmentArc AddFloatingCurve(int previousEntityId, double radius, double paramValue, CurveParamType paramType, bool isClockwise)
		{
			if (!(paramValue > 0))
				throw new ArgumentException("The curve length must be positive.", nameof(paramValue));
			double k = Segment.CurvatureOf(radius, isClockwise);
			if (k == 0)
				throw new ArgumentException("The radius must be finite.", nameof(radius));
			var previous = Previous(previousEntityId, out double x, out double y, out double heading, out _);
			return Add(new AlignmentArc(Owner, _nextId, new Segment(x, y, heading, paramValue, k, k, SpiralType.Clothoid)), previous, false);
		}

		public AlignmentSpiral AddFixedSpiral(int previousEntityId, double startRadius, double endRadius, double length, SpiralType spiralDefinition)
		{
			var previous = Previous(previousEntityId, out double x, out double y, out double heading, out double k);
			bool clockwise = k <= 0;
			return Add(new AlignmentSpiral(Owner, _nextId, Spiral(x, y, heading, length, Segment.CurvatureOf(startRadius, clockwise), Segment.CurvatureOf(endRadius, clockwise), spiralDefinition)), previous, false);
		}

		/// <summary>The spiral starts at startPoint heading for spiralPI.</summary>
		public AlignmentSpiral AddFixedSpiral(int previousEntityId, Point3d startPoint, Point3d spiralPI, double startRadius, double endRadius, double length, bool isClockwise, SpiralType spiralDefinition)
		{
			var previous = EntityAtId(previousEntityId);
			double dx = spiralPI.X - startPoint.X, dy = spiralPI.Y - startPoint.Y;
			if (dx == 0 && dy == 0)
				throw new ArgumentException("The spiral PI coincides with the start point.");
			var geometry = Spiral(startPoint.X, startPoint.Y, Math.Atan2(dy, dx), length, Segment.CurvatureOf(startRadius, isClockwise), Segment.CurvatureOf(endRadius, isClockwise), spiralDefinition);
			return Add(new AlignmentSpiral(Owner, _nextId, geometry), previous, false);
		}

		/// <summary>Floating spiral after the previous entity: it starts with that entity's end curvature and ends with radius.</summary>
		public AlignmentSpiral AddFloatSpiral(int previousEntityId, double radius, double length, bool isClockwise, SpiralType spiralDefinition)
		{
			var previous = Previous(previousEntityId, out double x, out double y, out double heading, out double k);
			return Add(new AlignmentSpiral(Owner, _nextId, Spiral(x, y, heading, length, k, Segment.CurvatureOf(radius, isClockwise), spiralDefinition)), previous, false);
		}

		/// <summary>Floating spiral before the next entity: it starts with radius and ends on the next entity's start, tangent and with its curvature.</summary>
		public AlignmentSpiral AddFloatSpiral(double radius, double length, int nextEntityId, bool isClockwise, SpiralType spiralDefinition)
		{
			var next = EntityAtId(nextEntityId);
			var first = next.Parts[0];
			double k0 = Segment.CurvatureOf(radius, isClockwise);
			Spiral(0, 0, 0, length, k0, first.K0, spiralDefinition);
			var geometry = Segment.Backward(first.X0, first.Y0, first.Theta0, length, k0, first.K0, spiralDefinition);
			return Add(new AlignmentSpiral(Owner, _nextId, geometry), next, true);
		}

		/// <summary>
		/// Free spiral-arc-spiral between two lines (spiralParamType Length: spiral1Param and spiral2Param are the spiral
		/// lengths), one entity of three sub-entities, tangent to both lines. It turns by the lines' deflection (the other
		/// way round, by more than 180°, if isGreaterThan180), so the radius and the spiral lengths fix the arc length; where it
		/// meets the lines (the clothoid shift and tangent length) follows from solving start + a·u1 + SCS = nextStart + b·u2.
		/// </summary>
		public AlignmentSCS AddFreeSCS(int prevEntityId, int nextEntityId, double spiral1Param, double spiral2Param, SpiralParamType spiralParamType, double radius, bool isGreaterThan180, SpiralType spiralType)
		{
			AlignmentEntity previous = EntityAtId(prevEntityId), next = EntityAtId(nextEntityId);
			if (!(previous is AlignmentLine) || !(next is AlignmentLine))
				throw new ArgumentException("A free SCS joins two lines.");
			Segment before = previous.Parts[0], after = next.Parts[0];
			double deflection = Math.IEEERemainder(after.Theta0 - before.Theta0, 2 * Math.PI);
			if (Math.Abs(Math.Sin(deflection)) < 1e-9)
				throw new ArgumentException("The lines are parallel.");
			double turn = isGreaterThan180 ? deflection - Math.Sign(deflection) * 2 * Math.PI : deflection;
			double k = Segment.CurvatureOf(radius, turn < 0);
			double arc = Math.Abs(turn / k) - (spiral1Param + spiral2Param) / 2;
			if (!(arc > 0))
				throw new ArgumentException("The spirals leave no arc for this radius.");
			// Laid from the origin first, then moved to where it meets the previous line.
			var spiralIn = Spiral(0, 0, before.Theta0, spiral1Param, 0, k, spiralType);
			spiralIn.EndPoint(out double x, out double y);
			var middle = new Segment(x, y, spiralIn.EndHeading, arc, k, k, SpiralType.Clothoid);
			middle.EndPoint(out x, out y);
			var spiralOut = Spiral(x, y, middle.EndHeading, spiral2Param, k, 0, spiralType);
			spiralOut.EndPoint(out x, out y);
			double u1x = Math.Cos(before.Theta0), u1y = Math.Sin(before.Theta0), u2x = Math.Cos(after.Theta0), u2y = Math.Sin(after.Theta0);
			double rx = after.X0 - before.X0 - x, ry = after.Y0 - before.Y0 - y, cross = u1x * u2y - u1y * u2x;
			double a = (rx * u2y - ry * u2x) / cross, b = (rx * u1y - ry * u1x) / cross;
			if (!(a > 0) || !(b < after.Length))
				throw new ArgumentException("The SCS does not fit between the lines.");
			Owner.Changing();
			before.Length = a;
			after.X0 += b * u2x;
			after.Y0 += b * u2y;
			after.Length -= b;
			foreach (var part in new[] { spiralIn, middle, spiralOut })
			{
				part.X0 += before.X0 + a * u1x;
				part.Y0 += before.Y0 + a * u1y;
			}
			return Add(new AlignmentSCS(Owner, _nextId, spiralIn, middle, spiralOut), previous, false);
		}

		public void Remove(AlignmentEntity entity)
		{
			if (entity == null || !_created.Contains(entity))
				throw new ArgumentException("The entity is not part of this alignment.", nameof(entity));
			Owner.Changing();
			_created.Remove(entity);
			Chain.Remove(entity);
			Owner.EntityRemoved(entity);
		}

		/// <summary>Appends the part offset by d (positive right), as a line, arc or spiral.</summary>
		internal void AddOffset(Segment part, double d)
		{
			if (1 + part.K0 * d <= 0 || 1 + part.K1 * d <= 0)
				throw new ArgumentException("The offset passes the centre of a curve.", nameof(d));
			double k0 = part.K0 / (1 + part.K0 * d), k1 = part.K1 / (1 + part.K1 * d);
			double turn = part.EndHeading - part.Theta0;
			double length = part.IsStraight ? part.Length : Math.Abs(k0 + k1) < 1e-12 ? part.Length : 2 * turn / (k0 + k1);
			var geometry = new Segment(part.X0 + d * Math.Sin(part.Theta0), part.Y0 - d * Math.Cos(part.Theta0), part.Theta0, length, k0, k1, part.Shape);
			if (part.IsStraight)
				Add(new AlignmentLine(Owner, _nextId, geometry), null, false);
			else if (part.IsCircular)
				Add(new AlignmentArc(Owner, _nextId, geometry), null, false);
			else
				Add(new AlignmentSpiral(Owner, _nextId, geometry), null, false);
		}

		T Add<T>(T entity, AlignmentEntity neighbour, bool before) where T : AlignmentEntity
		{
			int at = neighbour == null ? (EndsAtStart(entity) ? 0 : Chain.Count) : Chain.IndexOf(neighbour) + (before ? 0 : 1);
			Owner.Changing();
			_nextId++;
			_created.Add(entity);
			Chain.Insert(at, entity);
			return entity;
		}

		// A fixed entity that ends where the alignment starts (and does not start where it ends) goes in front.
		bool EndsAtStart(AlignmentEntity entity)
		{
			if (Chain.Count == 0)
				return false;
			Segment first = Chain[0].Parts[0], last = Chain[Chain.Count - 1].Parts[Chain[Chain.Count - 1].Parts.Length - 1], own = entity.Parts[0];
			own.EndPoint(out double ex, out double ey);
			last.EndPoint(out double lx, out double ly);
			return Near(ex, ey, first.X0, first.Y0) && !Near(own.X0, own.Y0, lx, ly);
		}

		static bool Near(double x1, double y1, double x2, double y2) => Math.Abs(x1 - x2) < 1e-6 && Math.Abs(y1 - y2) < 1e-6;

		AlignmentEntity Previous(int id, out double x, out double y, out double heading, out double curvature)
		{
			var previous = EntityAtId(id);
			var last = previous.Parts[previous.Parts.Length - 1];
			last.EndPoint(out x, out y);
			heading = last.EndHeading;
			curvature = last.K1;
			return previous;
		}

		static Segment Spiral(double x, double y, double heading, double length, double k0, double k1, SpiralType shape)
		{
			if (!(length > 0))
				throw new ArgumentException("The spiral length must be positive.", nameof(length));
			if (k0 == k1)
				throw new ArgumentException("A spiral needs different start and end radii.");
			return new Segment(x, y, heading, length, k0, k1, shape);
		}

		/// <summary>Arc from p1 to p2; the shorter of the two arcs unless large.</summary>
		static Segment ArcThrough(Point3d p1, Point3d p2, double radius, bool clockwise, bool large)
		{
			double k = Segment.CurvatureOf(radius, clockwise);
			double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
			double chord = Math.Sqrt(dx * dx + dy * dy);
			if (k == 0 || !(chord > 0) || chord > 2 * radius * (1 + 1e-9))
				throw new ArgumentException("No arc of this radius passes through both points.");
			double half = Math.Asin(Math.Min(1, chord / (2 * radius)));
			double sweep = large ? 2 * Math.PI - 2 * half : 2 * half;
			// The chord direction is the start heading turned by half the sweep.
			double heading = Math.Atan2(dy, dx) + (clockwise ? sweep / 2 : -sweep / 2);
			return new Segment(p1.X, p1.Y, heading, radius * sweep, k, k, SpiralType.Clothoid);
		}
	}
}
