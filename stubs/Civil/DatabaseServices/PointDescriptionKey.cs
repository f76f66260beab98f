// Stand-in for Civil point description keys: key sets of the drawing, each holding keys by code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public class PointDescriptionKey : DBObject
	{
		internal ObjectId KeySetId;

		public string Code { get; internal set; }

		public string Name => Code;

		public string DisplayName => Code;
	}

	[Serializable]
	public class PointDescriptionKeySet : DBObject
	{
		public string Name { get; internal set; }

		IEnumerable<PointDescriptionKey> Keys => Database.Objects.OfType<PointDescriptionKey>().Where(k => k.KeySetId == ObjectId);

		public ObjectId Add(string code)
		{
			if (string.IsNullOrEmpty(code) || Keys.Any(k => k.Code == code))
				throw new ArgumentException("Key code is empty or already used: " + code);
			return CivilDataUtil.AddToDatabase(Database, new PointDescriptionKey { Code = code, KeySetId = ObjectId });
		}

		public ObjectIdCollection GetPointDescriptionKeyIds() => new ObjectIdCollection(Keys.Select(k => k.ObjectId).ToArray());
	}

	/// <summary>The description key sets of a drawing, as ids in creation order.</summary>
	public class PointDescriptionKeySetCollection : IEnumerable<ObjectId>
	{
		readonly Database _db;

		PointDescriptionKeySetCollection(Database db)
		{
			_db = db;
		}

		public static PointDescriptionKeySetCollection GetPointDescriptionKeySets(Database database) => new PointDescriptionKeySetCollection(database);

		IEnumerable<PointDescriptionKeySet> Sets => _db.Objects.OfType<PointDescriptionKeySet>();

		public int Count => Sets.Count();

		public ObjectId Add(string name)
		{
			if (string.IsNullOrEmpty(name) || Sets.Any(s => s.Name == name))
				throw new ArgumentException("Key set name is empty or already used: " + name);
			return CivilDataUtil.AddToDatabase(_db, new PointDescriptionKeySet { Name = name });
		}

		public IEnumerator<ObjectId> GetEnumerator() => Sets.Select(s => s.ObjectId).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
