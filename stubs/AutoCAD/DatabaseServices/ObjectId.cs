// Stand-in for the host's object ids and handles (Autodesk.AutoCAD.DatabaseServices.ObjectId, Handle, ObjectIdCollection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	/// <summary>
	/// A database and a handle. Serialized as the handle only; on deserialization the database is the
	/// one in the streaming context (the database that loads the drawing or restores a snapshot).
	/// </summary>
	[Serializable]
	public struct ObjectId : IComparable<ObjectId>, IEquatable<ObjectId>, ISerializable
	{
		private readonly Database database;
		private readonly long handle;

		internal ObjectId(Database database, long handle)
		{
			this.database = database;
			this.handle = handle;
		}

		private ObjectId(SerializationInfo info, StreamingContext context)
		{
			handle = info.GetInt64("h");
			database = handle == 0 ? null : context.Context as Database;
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
			=> info.AddValue("h", database == null ? 0L : handle);

		public static ObjectId Null => default;

		internal long HandleValue => handle;

		public Database Database => database;
		public Handle Handle => new Handle(handle);
		public bool IsNull => database == null || handle == 0;
		public bool IsValid => !IsNull && database.Contains(handle);
		public bool IsErased => IsValid && database.GetLive(this).IsErased;
		public RXClass ObjectClass => IsValid ? RXClass.Of(database.GetLive(this).GetType()) : null;

		/// <summary>Opens without a transaction; the object stays open until it is disposed.</summary>
		public DBObject Open(OpenMode mode) => IsNull ? throw new Runtime.Exception(ErrorStatus.NullObjectId)
			: database.GetLive(this) is DBObject obj && !obj.IsErased ? obj : throw new Runtime.Exception(ErrorStatus.WasErased);

		public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);

		public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);

		/// <summary>Opens through the top transaction of the id's database.</summary>
		public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
		{
			if (IsNull)
				throw new Runtime.Exception(ErrorStatus.NullObjectId);
			Transaction top = database.TransactionManager.TopTransaction
				?? throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
			return top.GetObject(this, mode, openErased, forceOpenOnLockedLayer);
		}

		public int CompareTo(ObjectId other) => handle.CompareTo(other.handle);
		public bool Equals(ObjectId other) => (IsNull && other.IsNull) || (database == other.database && handle == other.handle);
		public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
		public override int GetHashCode() => IsNull ? 0 : handle.GetHashCode();
		public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
		public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
		public static bool operator <(ObjectId a, ObjectId b) => a.CompareTo(b) < 0;
		public static bool operator >(ObjectId a, ObjectId b) => a.CompareTo(b) > 0;

		/// <summary>
		/// This stub prints the handle value in decimal between parentheses, and 0 for a null id.
		/// AutoCAD instead prints an internal per-session id number there, not the handle.
		/// </summary>
		public override string ToString() => "(" + (IsNull ? 0 : handle) + ")";
	}

	[Serializable]
	public struct Handle : IEquatable<Handle>
	{
		public long Value { get; }

		public Handle(long value) => Value = value;

		public bool Equals(Handle other) => Value == other.Value;
		public override bool Equals(object obj) => obj is Handle h && Equals(h);
		public override int GetHashCode() => Value.GetHashCode();
		public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
		public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;

		/// <summary>Hexadecimal, upper case, as long.Parse(text, NumberStyles.HexNumber) reads it back.</summary>
		public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);
	}

	[Serializable]
	public class ObjectIdCollection : IEnumerable<ObjectId>
	{
		private readonly List<ObjectId> ids = new List<ObjectId>();

		public ObjectIdCollection() { }

		public ObjectIdCollection(ObjectId[] values) => ids.AddRange(values);

		public int Count => ids.Count;

		public ObjectId this[int index]
		{
			get => ids[index];
			set => ids[index] = value;
		}

		public int Add(ObjectId value)
		{
			ids.Add(value);
			return ids.Count - 1;
		}

		public void Remove(ObjectId value) => ids.Remove(value);
		public void RemoveAt(int index) => ids.RemoveAt(index);
		public bool Contains(ObjectId value) => ids.Contains(value);
		public int IndexOf(ObjectId value) => ids.IndexOf(value);
		public void Clear() => ids.Clear();

		public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
