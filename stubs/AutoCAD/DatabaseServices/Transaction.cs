// Stand-in for the host's transactions (Autodesk.AutoCAD.DatabaseServices.Transaction, OpenCloseTransaction, TransactionManager).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	/// <summary>
	/// Objects opened ForWrite are snapshotted (serialized) the first time; Abort puts the snapshots
	/// back and removes the objects created in the transaction. Commit of a nested transaction hands
	/// both over to the enclosing one; the outermost commit raises ObjectModified.
	/// Disposing a transaction that was neither committed nor aborted aborts it.
	/// </summary>
	public class Transaction : DisposableWrapper
	{
		private readonly Dictionary<DBObject, byte[]> snapshots = new Dictionary<DBObject, byte[]>();
		private readonly List<DBObject> written = new List<DBObject>();
		private readonly List<DBObject> created = new List<DBObject>();

		internal Database Database { get; }
		internal TransactionManager Manager { get; }
		internal bool IsEnded { get; private set; }

		internal Transaction(Database database, TransactionManager manager)
		{
			Database = database;
			Manager = manager;
		}

		public TransactionManager TransactionManager => Manager;

		public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
		{
			if (IsEnded)
				throw new Runtime.Exception(ErrorStatus.NotApplicable, "The transaction has ended.");
			if (id.IsNull)
				throw new Runtime.Exception(ErrorStatus.NullObjectId);
			DBObject obj = id.Database.GetLive(id) ?? throw new Runtime.Exception(ErrorStatus.WasErased);
			if (obj.IsErased && !openErased)
				throw new Runtime.Exception(ErrorStatus.WasErased);
			if (mode == OpenMode.ForWrite && !forceOpenOnLockedLayer && obj is Entity entity && !entity.LayerId.IsNull && ((LayerTableRecord)obj.Database.GetLive(entity.LayerId)).IsLocked)
				throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
			obj.OpenedIn = this;
			if (mode == OpenMode.ForWrite)
				NoteWrite(obj);
			return obj;
		}

		public void AddNewlyCreatedDBObject(DBObject obj, bool add)
		{
			if (obj.Database == null)
				throw new Runtime.Exception(ErrorStatus.NotInDatabase);
			// With add false nothing happens here, whereas the host takes the object back out of
			// the transaction.
			if (add)
				NoteCreated(obj);
		}

		internal void NoteCreated(DBObject obj)
		{
			obj.OpenedIn = this;
			if (!created.Contains(obj))
				created.Add(obj);
		}

		internal void NoteWrite(DBObject obj)
		{
			if (obj.Database == null || created.Contains(obj) || snapshots.ContainsKey(obj))
				return;
			snapshots.Add(obj, obj.Database.Serialize(obj));
			written.Add(obj);
		}

		public virtual void Commit()
		{
			if (IsEnded)
				throw new Runtime.Exception(ErrorStatus.NotApplicable, "The transaction has ended.");
			IsEnded = true;
			Manager.End(this);
			Transaction parent = this is OpenCloseTransaction ? null : Manager.TopTransaction;
			if (parent != null)
			{
				foreach (DBObject obj in written)
					if (!parent.created.Contains(obj) && !parent.snapshots.ContainsKey(obj))
					{
						parent.snapshots.Add(obj, snapshots[obj]);
						parent.written.Add(obj);
					}
				foreach (DBObject obj in created)
					parent.NoteCreated(obj);
				return;
			}
			foreach (DBObject obj in written.Where(o => !o.IsErased && !created.Contains(o)).ToList())
				obj.Database.RaiseModified(obj);
		}

		public virtual void Abort()
		{
			if (IsEnded)
				return;
			IsEnded = true;
			Manager.End(this);
			foreach (var snapshot in snapshots)
			{
				snapshot.Key.RestoreFrom((DBObject)snapshot.Key.Database.Deserialize(snapshot.Value));
			}
			for (int i = created.Count - 1; i >= 0; i--)
			{
				created[i].Discard();
				created[i].Database?.Remove(created[i]);
			}
		}

		protected override void DeleteUnmanagedObject()
		{
			if (!IsEnded)
				Abort();
		}
	}

	/// <summary>Not on the transaction manager's stack: it is never the top transaction nor counted.</summary>
	public class OpenCloseTransaction : Transaction
	{
		internal OpenCloseTransaction(Database database, TransactionManager manager) : base(database, manager) { }
	}

	public class TransactionManager : DisposableWrapper
	{
		private readonly Database database;
		private readonly List<Transaction> stack = new List<Transaction>();

		internal TransactionManager(Database database) => this.database = database;

		public int NumberOfActiveTransactions => stack.Count;

		public Transaction TopTransaction => stack.Count == 0 ? null : stack[stack.Count - 1];

		public Transaction StartTransaction()
		{
			var transaction = new Transaction(database, this);
			stack.Add(transaction);
			return transaction;
		}

		public OpenCloseTransaction StartOpenCloseTransaction() => new OpenCloseTransaction(database, this);

		public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
			=> (TopTransaction ?? throw new Runtime.Exception(ErrorStatus.NoActiveTransactions)).GetObject(id, mode, openErased, forceOpenOnLockedLayer);

		public void AddNewlyCreatedDBObject(DBObject obj, bool add)
			=> (TopTransaction ?? throw new Runtime.Exception(ErrorStatus.NoActiveTransactions)).AddNewlyCreatedDBObject(obj, add);

		internal void End(Transaction transaction) => stack.Remove(transaction);
	}
}
