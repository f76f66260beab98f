// Stand-in for Civil point groups: named groups of cogo points chosen by a query, "_All Points" holding every point.
// A group keeps the point numbers found when its query was set or it was last updated (Update re-runs the query).
// Custom queries: RawDescription = 'pattern' (a * wildcard, case-insensitive), optionally in parentheses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public class CustomPointGroupQuery
	{
		public string QueryString { get; set; } = "";

		// The one form the code writes: RawDescription = 'pattern', in parentheses or not.
		internal bool Matches(CogoPoint point)
		{
			var match = Regex.Match(QueryString ?? "", @"^\s*\(?\s*RawDescription\s*=\s*'([^']*)'\s*\)?\s*$", RegexOptions.IgnoreCase);
			if (!match.Success)
				throw new FormatException("Bad point group query: " + QueryString);
			var regex = "^" + Regex.Escape(match.Groups[1].Value).Replace(@"\*", ".*") + "$";
			return Regex.IsMatch(point.RawDescription ?? "", regex, RegexOptions.IgnoreCase);
		}
	}

	[Serializable]
	public class PointGroup : DBObject
	{
		internal bool IsAllPoints;
		CustomPointGroupQuery _query;
		uint[] _numbers = new uint[0];

		public string Name { get; set; }

		public string ClassificationName { get; private set; } = "";

		public void SetQuery(CustomPointGroupQuery query)
		{
			NoteWrite();
			_query = query ?? throw new ArgumentNullException(nameof(query));
			Update();
		}

		public void Update()
		{
			NoteWrite();
			if (_query != null)
				_numbers = Database.Objects.OfType<CogoPoint>().Where(_query.Matches).Select(p => p.PointNumber).OrderBy(n => n).ToArray();
		}

		public void UseCustomClassification(string classificationName)
		{
			NoteWrite();
			ClassificationName = classificationName;
		}

		public uint[] GetPointNumbers()
		{
			var points = Database.Objects.OfType<CogoPoint>().Select(p => p.PointNumber);
			return IsAllPoints ? points.OrderBy(n => n).ToArray() : _numbers.Intersect(points).ToArray();
		}
	}

	/// <summary>The point groups of a drawing, as ids in creation order; "_All Points" comes first.</summary>
	public class PointGroupCollection : IEnumerable<ObjectId>
	{
		const string AllPointsName = "_All Points";
		readonly Database _db;

		internal PointGroupCollection(Database db)
		{
			_db = db;
		}

		List<PointGroup> Groups
		{
			get
			{
				if (!_db.Objects.OfType<PointGroup>().Any(g => g.IsAllPoints))
					CivilDataUtil.AddToDatabase(_db, new PointGroup { Name = AllPointsName, IsAllPoints = true });
				return _db.Objects.OfType<PointGroup>().OrderBy(g => !g.IsAllPoints).ToList();
			}
		}

		public int Count => Groups.Count;

		public ObjectId AllPointsPointGroupId => Groups[0].ObjectId;

		public ObjectId this[string name] => Groups.FirstOrDefault(g => g.Name == name)?.ObjectId ?? throw new ArgumentException("No point group named " + name);

		public bool Contains(string name) => Groups.Any(g => g.Name == name);

		public ObjectId Add(string name)
		{
			if (string.IsNullOrEmpty(name) || Contains(name))
				throw new ArgumentException("Point group name is empty or already used: " + name);
			return CivilDataUtil.AddToDatabase(_db, new PointGroup { Name = name });
		}

		public IEnumerator<ObjectId> GetEnumerator() => Groups.Select(g => g.ObjectId).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
