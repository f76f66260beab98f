// Stand-in for the host's dictionaries and data records (Autodesk.AutoCAD.DatabaseServices.DBDictionary, Xrecord, ResultBuffer, TypedValue, Layout, summary info).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	/// <summary>
	/// Only a small subset of the host's group codes is defined here.
	/// </summary>
	public enum DxfCode
	{
		Invalid = -9999,
		Operator = -4,
		Start = 0,
		Text = 1,
		LayerName = 8,
		Real = 40,
		Int16 = 70,
		Int32 = 90,
		Int64 = 160,
		Bool = 290,
		SoftPointerId = 330,
		HardPointerId = 340,
		ExtendedDataAsciiString = 1000,
		ExtendedDataRegAppName = 1001,
		ExtendedDataControlString = 1002,
		ExtendedDataReal = 1040,
		ExtendedDataInteger16 = 1070,
		ExtendedDataInteger32 = 1071,
	}

	[Serializable]
	public struct TypedValue : IEquatable<TypedValue>
	{
		public short TypeCode { get; }
		public object Value { get; }

		public TypedValue(int typeCode, object value)
		{
			TypeCode = (short)typeCode;
			Value = value;
		}

		public TypedValue(int typeCode) : this(typeCode, null) { }

		public bool Equals(TypedValue other) => TypeCode == other.TypeCode && Equals(Value, other.Value);
		public override bool Equals(object obj) => obj is TypedValue tv && Equals(tv);
		public override int GetHashCode() => TypeCode ^ (Value?.GetHashCode() ?? 0);
		public static bool operator ==(TypedValue a, TypedValue b) => a.Equals(b);
		public static bool operator !=(TypedValue a, TypedValue b) => !a.Equals(b);
		public override string ToString() => $"({TypeCode},{Value})";
	}

	[Serializable]
	public class ResultBuffer : DisposableWrapper, IEnumerable
	{
		private readonly List<TypedValue> values = new List<TypedValue>();

		public ResultBuffer() { }

		public ResultBuffer(params TypedValue[] values) => this.values.AddRange(values);

		public void Add(TypedValue value) => values.Add(value);

		internal List<TypedValue> AsList() => values;

		public IEnumerator GetEnumerator() => values.GetEnumerator();
	}

	[Serializable]
	public struct DBDictionaryEntry
	{
		public string Key { get; }
		public ObjectId Value { get; }

		public DBDictionaryEntry(string key, ObjectId value)
		{
			Key = key;
			Value = value;
		}
	}

	/// <summary>Entries by key (case-insensitive); as in the host, an entry removed while the dictionary is enumerated breaks the enumeration.</summary>
	[Serializable]
	public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
	{
		private readonly List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

		public DBDictionary() { }

		private int IndexOf(string key) => entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));

		public int Count => entries.Count;

		public bool Contains(string entryName) => IndexOf(entryName) >= 0;

		public bool Contains(ObjectId id) => entries.Any(e => e.Value == id);

		public ObjectId GetAt(string entryName)
		{
			int i = IndexOf(entryName);
			return i >= 0 ? entries[i].Value : throw new Runtime.Exception(ErrorStatus.KeyNotFound, $"eKeyNotFound: {entryName}");
		}

		/// <summary>Adds newValue to the database (owned by this dictionary) under searchKey, replacing an entry of that key.</summary>
		public ObjectId SetAt(string searchKey, DBObject newValue)
		{
			if (Database == null)
				throw new Runtime.Exception(ErrorStatus.NotInDatabase);
			NoteWrite();
			ObjectId id = Database.AddObject(newValue);
			newValue.OwnerId = ObjectId;
			int i = IndexOf(searchKey);
			if (i >= 0)
				entries[i] = new DBDictionaryEntry(searchKey, id);
			else
				entries.Add(new DBDictionaryEntry(searchKey, id));
			return id;
		}

		/// <summary>Removes the entry (the object itself stays, without owner).</summary>
		public ObjectId Remove(string key)
		{
			int i = IndexOf(key);
			if (i < 0)
				throw new Runtime.Exception(ErrorStatus.KeyNotFound, $"eKeyNotFound: {key}");
			NoteWrite();
			ObjectId id = entries[i].Value;
			entries.RemoveAt(i);
			return id;
		}

		public IEnumerator<DBDictionaryEntry> GetEnumerator() => entries.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		internal override void CloneOwnedFrom(DBObject source, Func<DBObject, DBObject> cloneChild)
		{
			base.CloneOwnedFrom(source, cloneChild);
			entries.Clear();
			foreach (DBDictionaryEntry entry in (DBDictionary)source)
			{
				DBObject clone = cloneChild(entry.Value.Database.GetLive(entry.Value));
				clone.OwnerId = ObjectId;
				entries.Add(new DBDictionaryEntry(entry.Key, clone.ObjectId));
			}
		}
	}

	[Serializable]
	public class Xrecord : DBObject, IEnumerable<TypedValue>
	{
		private List<TypedValue> data = new List<TypedValue>();

		public Xrecord() { }

		public ResultBuffer Data
		{
			get => new ResultBuffer(data.ToArray());
			// As in the host, a boolean comes back as an integer value.
			set { NoteWrite(); data = value == null ? new List<TypedValue>() : value.AsList().Select(tv => tv.Value is bool b ? new TypedValue(tv.TypeCode, (short)(b ? 1 : 0)) : tv).ToList(); }
		}

		public IEnumerator<TypedValue> GetEnumerator() => data.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	[Serializable]
	public class Layout : DBObject
	{
		/// <summary>
		/// This Layout has no members, unlike the host's Layout, which carries the layout name, tab
		/// order and plot settings.
		/// </summary>
		internal Layout() { }
	}

	/// <summary>The drawing's properties; the project uses the custom ones (name to value, both strings).</summary>
	public struct DatabaseSummaryInfo
	{
		/// <summary>
		/// Only custom properties are held; the host's summary info also has fixed fields such as
		/// title, subject, author and keywords, which are absent here.
		/// </summary>
		private readonly Dictionary<string, string> custom;

		internal DatabaseSummaryInfo(Dictionary<string, string> custom) => this.custom = new Dictionary<string, string>(custom);

		internal Dictionary<string, string> CustomPropertyTable => custom ?? new Dictionary<string, string>();

		public IDictionaryEnumerator CustomProperties => new Hashtable(CustomPropertyTable).GetEnumerator();
	}

	public class DatabaseSummaryInfoBuilder
	{
		private readonly Dictionary<string, string> custom;

		public DatabaseSummaryInfoBuilder(DatabaseSummaryInfo info)
		{
			custom = new Dictionary<string, string>(info.CustomPropertyTable);
			CustomPropertyTable = new StringTable(custom);
		}

		/// <summary>Name to value; keys and values must be strings.</summary>
		public IDictionary CustomPropertyTable { get; }

		public DatabaseSummaryInfo ToDatabaseSummaryInfo() => new DatabaseSummaryInfo(custom);

		/// <summary>A string to string dictionary seen through the non-generic interface.</summary>
		private class StringTable : DictionaryBase
		{
			private readonly Dictionary<string, string> target;

			public StringTable(Dictionary<string, string> target)
			{
				this.target = target;
				foreach (var pair in target.ToList())
					Dictionary.Add(pair.Key, pair.Value);
			}

			protected override void OnValidate(object key, object value)
			{
				if (!(key is string) || !(value is string))
					throw new ArgumentException("Custom properties are strings.");
			}

			protected override void OnSetComplete(object key, object oldValue, object newValue) => target[(string)key] = (string)newValue;
			protected override void OnInsertComplete(object key, object value) => target[(string)key] = (string)value;
			protected override void OnRemoveComplete(object key, object value) => target.Remove((string)key);
			protected override void OnClearComplete() => target.Clear();
		}
	}
}
