/*
 * Wraps a plain ObjectId together with the object type T, so opened objects come back already
 * cast. Implicit conversions in both directions let it stand in for a plain id. The GetObject
 * overloads return null for a null id, and the overloads without a transaction argument require an
 * active transaction.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace AutoCAD.Extensions.DatabaseServices
{
	public struct ObjectId<T> : IObjectId<T>, IComparable<ObjectId<T>>
		where T : DBObject
	{
		public ObjectId(ObjectId objectId)
			=> TheId = objectId;

		public bool IsNull => TheId.IsNull;

		public static ObjectId<T> Null => new ObjectId<T>(ObjectId.Null);

		/// <summary>
		/// Opens the object for read in the top transaction, where it stays open until that
		/// transaction ends. Without a transaction it is opened on its own and stays open until it is
		/// disposed, so it works without a surrounding transaction.
		/// </summary>
		public T Object
		{
			get
			{
				Transaction ta = TheId.Database.TransactionManager.TopTransaction;
				// The cast to T throws InvalidCastException when the id refers to an object of
				// another class.
				return (T)(ta != null ? ta.GetObject(TheId, OpenMode.ForRead) : TheId.Open(OpenMode.ForRead));
			}
		}

		public ObjectId OId
		{
			get => TheId;
			set => TheId = value;
		}

		public ObjectId TheId { get; set; }

		/// <summary>
		/// No class check is made here, so a mismatched type shows up only later, when the object
		/// is opened and cast.
		/// </summary>
		public static implicit operator ObjectId<T>(ObjectId objectId)
			=> new ObjectId<T>(objectId);

		public static implicit operator ObjectId(ObjectId<T> objectId)
			=> objectId.TheId;

		public static bool operator ==(ObjectId<T> a, ObjectId<T> b)
			=> a.TheId == b.TheId;

		public static bool operator !=(ObjectId<T> a, ObjectId<T> b)
			=> a.TheId != b.TheId;

		public int CompareTo(ObjectId<T> other)
			=> TheId.CompareTo(other.TheId);

		/// <summary>
		/// A null or invalid id is ignored. Otherwise the object is erased in a transaction that
		/// this method starts and commits itself.
		/// </summary>
		public void DeleteObject()
		{
			if (!IsNull)
				if (TheId.IsValid)
					using (Transaction ta = TheId.Database.TransactionManager.StartTransaction())
					{
						using (DBObject obj = ta.GetObject(TheId, OpenMode.ForWrite))
							obj.Erase(true);
						ta.Commit();
					}
		}

		public T GetObject(OpenMode openMode)
		{
			// Check looks for an active transaction in the working database, not in the id's own
			// database, and throws InvalidOperationException if there is none.
			TransactionHelper.Check();

			return !IsNull ? (T)TheId.GetObject(openMode) : null;
		}

		public T GetObject(Transaction ta, OpenMode openMode)
		{
			// When the transaction is null, this falls back to the overload that requires a
			// surrounding transaction.
			return !IsNull ? ta != null ? (T)ta.GetObject(TheId, openMode) : GetObject(openMode) : null;
		}

		public T GetObject(Transaction ta)
			=> GetObject(ta, OpenMode.ForRead);

		public T GetObject(OpenMode openMode, bool openErased)
		{
			TransactionHelper.Check();

			return !IsNull ? (T)TheId.GetObject(openMode, openErased) : null;
		}

		public T GetObject(OpenMode openMode, bool openErased, bool forceOpenOnLockedLayer)
		{
			TransactionHelper.Check();

			return !IsNull ? (T)TheId.GetObject(openMode, openErased, forceOpenOnLockedLayer) : null;
		}

		public override string ToString() => TheId.ToString();
	}
}
