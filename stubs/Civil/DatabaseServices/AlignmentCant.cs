// Stand-in for cant on Civil rail alignments: design speeds, cant critical stations, cant curves, rail alignment info.
// Conventions: AppliedCANT is in drawing units (metres: 0.15 = 150 mm) and signed: positive raises the left rail above
// the right one. The rail elevation differences follow from it and the pivot method of the cant curve holding the
// station (CenterBaseline when none): CenterBaseline ±cant/2; LowSideRail keeps the low rail at 0 and raises the other by
// |cant|; HighSideRail keeps the high rail at 0 and lowers the other by |cant|.
// Cant curves: every arc of the alignment has one automatic cant curve spanning exactly that arc; AddUserDefinedCurve adds
// more (lines, spirals). Critical stations of the alignment are one list; a curve's list is the part inside its span.
// Stations are kept on the geometry (entity id and distance along it), so they stay in place when the alignment is
// re-stationed or an entity is put in front of it.
// GetCantInfoAtStation interpolates linearly between the critical stations, 0 before the first and after the last.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Civil
{
	public enum CantPivotMethodType { CenterBaseline = 0, LowSideRail = 1, HighSideRail = 2 }

	public enum SuperelevationCriticalStationType { Any = 0, ElevationRail = 1 }

	public enum SuperelevationAttainmentRegionType { Any = 0, Tangent = 1 }
}

namespace Autodesk.Civil.DatabaseServices
{
	public partial class Alignment
	{
		CantData _cant;

		internal CantData Cant => _cant ??= new CantData();

		// Registers a change of the cant data with the transaction, which snapshots the alignment for abort.
		internal CantData WritableCant
		{
			get
			{
				NoteWrite();
				return Cant;
			}
		}

		public CANTCriticalStationCollection CANTCriticalStaitons
		{
			get
			{
				SyncArcCantCurves();
				return new CANTCriticalStationCollection(this, null);
			}
		}

		public CANTCurveCollection CANTCurves
		{
			get
			{
				SyncArcCantCurves();
				return new CANTCurveCollection(this);
			}
		}

		public DesignSpeedCollection DesignSpeeds => new DesignSpeedCollection(this);

		public RailAlignmentInfo RailAlignmentInfo => new RailAlignmentInfo(this);

		// One automatic cant curve per arc, spanning the arc; curves whose arc is gone are dropped.
		void SyncArcCantCurves()
		{
			var spans = new List<(double, double)>();
			foreach (AlignmentEntity entity in Entities)
				for (int i = 0; i < entity.SubEntityCount; i++)
					if (entity[i] is AlignmentSubEntityArc arc)
						spans.Add((arc.StartStation, arc.EndStation));
			bool Stale(CantCurveData c) => !c.UserDefined && !spans.Any(s => Same(s.Item1, StationOf(c.From)) && Same(s.Item2, StationOf(c.To)));
			if (Cant.Curves.Any(Stale))
				WritableCant.Curves.RemoveAll(Stale);
			foreach (var (start, end) in spans.OrderBy(s => s.Item1))
				if (!Cant.Curves.Any(c => Same(start, StationOf(c.From)) && Same(end, StationOf(c.To))))
					WritableCant.Curves.Add(new CantCurveData { Name = "Curve." + ++Cant.CurveCount, From = AnchorAt(start), To = AnchorAt(end) });
		}

		internal static bool Same(double a, double b) => Math.Abs(a - b) < 1e-6;

		// Throws when the station is outside the alignment.
		internal CantAnchor AnchorAt(double station)
		{
			var entity = Locate(station, out double along);
			return new CantAnchor { EntityId = entity.EntityId, Along = along, Distance = station - StartingStation };
		}

		internal double StationOf(CantAnchor anchor)
		{
			var entity = Chained.Chain.FirstOrDefault(e => e.EntityId == anchor.EntityId);
			return entity != null ? StartStationOf(entity) + anchor.Along : StartingStation + anchor.Distance;
		}

		internal bool InCurve(CantCurveData curve, double station) => station > StationOf(curve.From) - 1e-6 && station < StationOf(curve.To) + 1e-6;

		internal CantCurveData CurveAt(double station) => Cant.Curves.OrderBy(c => StationOf(c.From)).FirstOrDefault(c => InCurve(c, station));
	}

	/// <summary>A place on the alignment: distance along an entity (and from the start, should the entity go).</summary>
	[Serializable]
	internal struct CantAnchor
	{
		public int EntityId;
		public double Along, Distance;
	}

	[Serializable]
	internal class CantData
	{
		public List<CantCurveData> Curves = new List<CantCurveData>();
		public List<CantStationData> Stations = new List<CantStationData>();
		public List<DesignSpeedData> Speeds = new List<DesignSpeedData>();
		public int CurveCount;
	}

	[Serializable]
	internal class CantCurveData
	{
		public string Name;
		public CantAnchor From, To;
		public bool UserDefined;
		public CantPivotMethodType Pivot = CantPivotMethodType.CenterBaseline;
	}

	[Serializable]
	internal class CantStationData
	{
		public CantAnchor At;
		public double AppliedCant;
		public SuperelevationCriticalStationType Type;
		public string CurveName;
	}

	[Serializable]
	internal class DesignSpeedData
	{
		public CantAnchor At;
		public double Value;
	}

	public class CANTCriticalStation
	{
		readonly Alignment _alignment;
		readonly CantStationData _data;

		internal CANTCriticalStation(Alignment alignment, CantStationData data)
		{
			_alignment = alignment;
			_data = data;
		}

		public double Station => _alignment.StationOf(_data.At);

		public SuperelevationCriticalStationType StationType => _data.Type;

		public double AppliedCANT
		{
			get => _data.AppliedCant;
			set
			{
				_alignment.NoteWrite();
				_data.AppliedCant = value;
			}
		}

		public string CANTCurveName => _data.CurveName ?? _alignment.CurveAt(Station)?.Name ?? "";

		CantPivotMethodType Pivot => _alignment.Cant.Curves.FirstOrDefault(c => c.Name == CANTCurveName)?.Pivot ?? CantPivotMethodType.CenterBaseline;

		public double LeftRailElevationDifference => RailDifferences().Item1;

		public double RightRailElevationDifference => RailDifferences().Item2;

		// (left, right) so that left - right = applied cant.
		(double, double) RailDifferences()
		{
			double c = _data.AppliedCant;
			switch (Pivot)
			{
				case CantPivotMethodType.LowSideRail:
					return c >= 0 ? (c, 0) : (0, -c);
				case CantPivotMethodType.HighSideRail:
					return c >= 0 ? (0, -c) : (c, 0);
				default:
					return (c / 2, -c / 2);
			}
		}
	}

	public class CANTCriticalStationCollection : IEnumerable<CANTCriticalStation>
	{
		readonly Alignment _alignment;
		readonly CantCurveData _curve;

		internal CANTCriticalStationCollection(Alignment alignment, CantCurveData curve)
		{
			_alignment = alignment;
			_curve = curve;
		}

		IEnumerable<(CantStationData Data, double Station)> Items => _alignment.Cant.Stations
			.Select(s => (s, _alignment.StationOf(s.At)))
			.Where(s => _curve == null || _alignment.InCurve(_curve, s.Item2))
			.OrderBy(s => s.Item2);

		public int Count => Items.Count();

		public void Add(double station, SuperelevationCriticalStationType criticalStationType) =>
			Add(station, criticalStationType, SuperelevationAttainmentRegionType.Any);

		// A station that is already critical (within 1e-6) is kept as it is.
		public void Add(double station, SuperelevationCriticalStationType criticalStationType, SuperelevationAttainmentRegionType attainmentRegionType)
		{
			var at = _alignment.AnchorAt(station);
			if (_curve != null && !_alignment.InCurve(_curve, station))
				throw new ArgumentOutOfRangeException(nameof(station), "Station is outside the cant curve " + _curve.Name);
			if (_alignment.Cant.Stations.Any(s => Alignment.Same(_alignment.StationOf(s.At), station)))
				return;
			_alignment.WritableCant.Stations.Add(new CantStationData { At = at, Type = criticalStationType, CurveName = _curve?.Name });
		}

		public bool IsCriticalStation(double station, double tolerance) => GetCriticalStationAt(station, tolerance) != null;

		// The nearest critical station within tolerance, or null.
		public CANTCriticalStation GetCriticalStationAt(double station, double tolerance)
		{
			var found = Items.Where(s => Math.Abs(s.Station - station) <= tolerance).OrderBy(s => Math.Abs(s.Station - station)).FirstOrDefault();
			return found.Data == null ? null : new CANTCriticalStation(_alignment, found.Data);
		}

		public IEnumerator<CANTCriticalStation> GetEnumerator() => Items.Select(s => new CANTCriticalStation(_alignment, s.Data)).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class CANTCurve
	{
		readonly Alignment _alignment;
		readonly CantCurveData _data;

		internal CANTCurve(Alignment alignment, CantCurveData data)
		{
			_alignment = alignment;
			_data = data;
		}

		public string Name => _data.Name;

		public double StartStation => _alignment.StationOf(_data.From);

		public double EndStation => _alignment.StationOf(_data.To);

		public CantPivotMethodType CantPivotMethod
		{
			get => _data.Pivot;
			set
			{
				_alignment.NoteWrite();
				_data.Pivot = value;
			}
		}

		public CANTCriticalStationCollection CANTCriticalStations => new CANTCriticalStationCollection(_alignment, _data);
	}

	public class CANTCurveCollection : IEnumerable<CANTCurve>
	{
		readonly Alignment _alignment;

		internal CANTCurveCollection(Alignment alignment)
		{
			_alignment = alignment;
		}

		public int Count => _alignment.Cant.Curves.Count;

		// A curve from the start of the first sub-entity to the end of the last; it may not overlap another curve.
		public CANTCurve AddUserDefinedCurve(AlignmentSubEntity startSubEntity, AlignmentSubEntity endSubEntity)
		{
			double start = startSubEntity.StartStation, end = endSubEntity.EndStation;
			if (end - start < 1e-6)
				throw new ArgumentException("The end sub-entity lies before the start sub-entity");
			if (_alignment.Cant.Curves.Any(c => start < _alignment.StationOf(c.To) - 1e-6 && end > _alignment.StationOf(c.From) + 1e-6))
				throw new InvalidOperationException("The cant curve would overlap an existing cant curve");
			var data = new CantCurveData { Name = "User Defined Curve." + ++_alignment.WritableCant.CurveCount, From = _alignment.AnchorAt(start), To = _alignment.AnchorAt(end), UserDefined = true };
			_alignment.Cant.Curves.Add(data);
			return new CANTCurve(_alignment, data);
		}

		public IEnumerator<CANTCurve> GetEnumerator() =>
			_alignment.Cant.Curves.OrderBy(c => _alignment.StationOf(c.From)).Select(c => new CANTCurve(_alignment, c)).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class DesignSpeed
	{
		readonly Alignment _alignment;
		readonly DesignSpeedData _data;

		internal DesignSpeed(Alignment alignment, DesignSpeedData data)
		{
			_alignment = alignment;
			_data = data;
		}

		public double Station => _alignment.StationOf(_data.At);

		public double Value
		{
			get => _data.Value;
			set
			{
				_alignment.NoteWrite();
				_data.Value = value;
			}
		}
	}

	public class DesignSpeedCollection : IEnumerable<DesignSpeed>
	{
		readonly Alignment _alignment;

		internal DesignSpeedCollection(Alignment alignment)
		{
			_alignment = alignment;
		}

		public int Count => _alignment.Cant.Speeds.Count;

		// A speed at a station that already has one replaces its value.
		public DesignSpeed Add(double station, double value)
		{
			var at = _alignment.AnchorAt(station);
			var data = _alignment.WritableCant.Speeds.FirstOrDefault(s => Alignment.Same(_alignment.StationOf(s.At), station));
			if (data == null)
				_alignment.Cant.Speeds.Add(data = new DesignSpeedData { At = at });
			data.Value = value;
			return new DesignSpeed(_alignment, data);
		}

		public IEnumerator<DesignSpeed> GetEnumerator() =>
			_alignment.Cant.Speeds.OrderBy(s => _alignment.StationOf(s.At)).Select(s => new DesignSpeed(_alignment, s)).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public struct RailCANTInfo
	{
		internal RailCANTInfo(double appliedCant)
		{
			AppliedCANT = appliedCant;
		}

		public double AppliedCANT { get; }
	}

	public class RailAlignmentInfo
	{
		readonly Alignment _alignment;

		internal RailAlignmentInfo(Alignment alignment)
		{
			_alignment = alignment;
		}

		public RailCANTInfo GetCantInfoAtStation(double station)
		{
			_alignment.AnchorAt(station); // throws outside the alignment
			var list = _alignment.Cant.Stations.Select(s => (Station: _alignment.StationOf(s.At), Cant: s.AppliedCant)).OrderBy(s => s.Station).ToList();
			if (list.Count == 0 || station < list[0].Station - 1e-6 || station > list[list.Count - 1].Station + 1e-6)
				return new RailCANTInfo(0);
			for (int i = 0; i < list.Count - 1; i++)
				if (station <= list[i + 1].Station)
				{
					var a = list[i];
					var b = list[i + 1];
					double u = Math.Max(0, (station - a.Station) / (b.Station - a.Station));
					return new RailCANTInfo(a.Cant + u * (b.Cant - a.Cant));
				}
			return new RailCANTInfo(list[list.Count - 1].Cant);
		}
	}
}
