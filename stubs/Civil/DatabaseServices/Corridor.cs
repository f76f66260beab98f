// Stand-in for the host's corridors: named corridors whose baselines follow alignments (listing only, no corridor model).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public class Corridor : Feature
	{
		internal readonly List<Baseline> BaselineList = new List<Baseline>();

		public BaselineCollection Baselines => new BaselineCollection(this);
	}

	[Serializable]
	public class Baseline
	{
		internal Baseline(string name, ObjectId alignmentId, ObjectId profileId)
		{
			Name = name;
			AlignmentId = alignmentId;
			ProfileId = profileId;
		}

		public string Name { get; }

		public ObjectId AlignmentId { get; }

		public ObjectId ProfileId { get; }
	}

	public sealed class BaselineCollection : IEnumerable<Baseline>
	{
		readonly Corridor _corridor;

		internal BaselineCollection(Corridor corridor) => _corridor = corridor;

		public int Count => _corridor.BaselineList.Count;

		public Baseline Add(string baselineName, ObjectId alignmentId, ObjectId profileId)
		{
			if (!(alignmentId.IsValid && alignmentId.Database.GetLive(alignmentId) is Alignment))
				throw new ArgumentException("The baseline needs an alignment.", nameof(alignmentId));
			_corridor.UpgradeOpen();
			var baseline = new Baseline(baselineName, alignmentId, profileId);
			_corridor.BaselineList.Add(baseline);
			return baseline;
		}

		public IEnumerator<Baseline> GetEnumerator() => _corridor.BaselineList.ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>The corridor ids of a drawing, in creation order.</summary>
	public sealed class CorridorCollection : IEnumerable<ObjectId>
	{
		readonly Database _database;

		internal CorridorCollection(Database database) => _database = database;

		public int Count => Corridors.Count();

		IEnumerable<Corridor> Corridors => _database.Objects.OfType<Corridor>();

		public ObjectId Add(string corridorName)
		{
			if (string.IsNullOrWhiteSpace(corridorName) || Corridors.Any(c => c.Name == corridorName))
				throw new ArgumentException("The corridor name is empty or already in use: " + corridorName, nameof(corridorName));
			return CivilDocument.AddToModelSpace(_database, new Corridor { Name = corridorName }, ObjectId.Null);
		}

		public IEnumerator<ObjectId> GetEnumerator() => Corridors.Select(c => c.ObjectId).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
