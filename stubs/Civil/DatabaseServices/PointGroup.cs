// Stand-in for Civil point groups: named groups of cogo points chosen by a query, "_All Points" holding every point.
// A group keeps the point numbers found when its query was set or it was last updated (Update re-runs the query).
// Custom queries: Field = 'pattern' terms (RawDescription, FullDescription, PointName, PointNumber; * and ? wildcards,
// case-insensitive) joined by AND / OR / NOT and parentheses.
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
	public abstract class PointGroupQuery
	{
		internal abstract bool Matches(CogoPoint point);
	}

	[Serializable]
	public class CustomPointGroupQuery : PointGroupQuery
	{
		public string QueryString { get; set; } = "";

		internal override bool Matches(CogoPoint point)
		{
			var tokens = Regex.Matches(QueryString ?? "", @"\s*('[^']*'|\(|\)|=|<>|[^\s()=<>']+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
			int pos = 0;
			bool result = Or(tokens, ref pos, point);
			if (pos != tokens.Count)
				throw new FormatException("Bad point group query: " + QueryString);
			return result;
		}

		static bool Or(List<string> t, ref int pos, CogoPoint p)
		{
			bool value = And(t, ref pos, p);
			while (pos < t.Count && t[pos].Equals("OR", StringComparison.OrdinalIgnoreCase))
			{
				pos++;
				value |= And(t, ref pos, p);
			}
			return value;
		}

		static bool And(List<string> t, ref int pos, CogoPoint p)
		{
			bool value = Term(t, ref pos, p);
			while (pos < t.Count && t[pos].Equals("AND", StringComparison.OrdinalIgnoreCase))
			{
				pos++;
				value &= Term(t, ref pos, p);
			}
			return value;
		}

		static bool Term(List<string> t, ref int pos, CogoPoint p)
		{
			if (pos + 1 > t.Count)
				throw new FormatException("Unexpected end of point group query");
			if (t[pos].Equals("NOT", StringComparison.OrdinalIgnoreCase))
			{
				pos++;
				return !Term(t, ref pos, p);
			}
			if (t[pos] == "(")
			{
				pos++;
				bool inner = Or(t, ref pos, p);
				if (pos >= t.Count || t[pos++] != ")")
					throw new FormatException("Missing ) in point group query");
				return inner;
			}
			if (pos + 3 > t.Count || (t[pos + 1] != "=" && t[pos + 1] != "<>"))
				throw new FormatException("Expected Field = value in point group query");
			string field = t[pos], op = t[pos + 1], pattern = t[pos + 2].Trim('\'');
			pos += 3;
			string value;
			switch (field.ToLowerInvariant())
			{
				case "rawdescription": value = p.RawDescription; break;
				case "fulldescription": value = p.FullDescription; break;
				case "pointname": value = p.PointName; break;
				case "pointnumber": value = p.PointNumber.ToString(); break;
				default: throw new FormatException("Unknown point group query field " + field);
			}
			var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			return Regex.IsMatch(value ?? "", regex, RegexOptions.IgnoreCase) == (op == "=");
		}
	}

	[Serializable]
	public class PointGroup : DBObject
	{
		internal bool IsAllPoints;
		PointGroupQuery _query;
		uint[] _numbers = new uint[0];

		public string Name { get; set; }

		public string ClassificationName { get; private set; } = "";

		public void SetQuery(PointGroupQuery query)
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
