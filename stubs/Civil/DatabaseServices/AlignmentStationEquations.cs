// Stand-in for the host's station equations of an alignment (increasing equations, kept in raw-station order).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public sealed class StationEquation
	{
		internal StationEquation(double rawStationBack, double stationAhead, StationEquationType equationType)
		{
			RawStationBack = rawStationBack;
			StationAhead = stationAhead;
			EquationType = equationType;
		}

		public double RawStationBack { get; }

		/// <summary>The station at RawStationBack with the equations before this one applied.</summary>
		public double StationBack { get; internal set; }

		public double StationAhead { get; }

		public StationEquationType EquationType { get; }
	}

	[Serializable]
	public sealed class StationEquationCollection : IEnumerable<StationEquation>
	{
		internal Alignment Owner;
		readonly List<StationEquation> _items = new List<StationEquation>();

		internal StationEquationCollection(Alignment owner) => Owner = owner;

		public int Count => _items.Count;

		public StationEquation this[int index] => _items[index];

		/// <summary>rawStationBack must lie on the alignment; from there on stations count on from stationAhead.</summary>
		public StationEquation Add(double rawStationBack, double stationAhead, StationEquationType equationType)
		{
			if (double.IsNaN(rawStationBack) || rawStationBack < Owner.StartingStation - 1e-6 || rawStationBack > Owner.EndingStation + 1e-6)
				throw new ArgumentOutOfRangeException(nameof(rawStationBack), "The back station is outside the alignment.");
			if (double.IsNaN(stationAhead) || double.IsInfinity(stationAhead))
				throw new ArgumentException("The ahead station is not a number.", nameof(stationAhead));
			Owner.Changing();
			var equation = new StationEquation(rawStationBack, stationAhead, equationType);
			_items.Add(equation);
			_items.Sort((a, b) => a.RawStationBack.CompareTo(b.RawStationBack));
			for (int i = 0; i < _items.Count; i++)
				_items[i].StationBack = Apply(_items[i].RawStationBack, i);
			return equation;
		}

		/// <summary>The station shown at a raw station: the last equation at or before it counts on from its ahead station.</summary>
		internal double Apply(double rawStation) => Apply(rawStation, _items.Count);

		double Apply(double rawStation, int count)
		{
			double station = rawStation;
			foreach (var equation in _items.Take(count))
				if (rawStation >= equation.RawStationBack)
					station = equation.StationAhead + (rawStation - equation.RawStationBack);
			return station;
		}

		public IEnumerator<StationEquation> GetEnumerator() => _items.ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
