// Stand-in for the host's database object base (Autodesk.AutoCAD.DatabaseServices.DBObject): identity, ownership, erase, XData, extension dictionary.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

	/// <summary>
	/// Refers to other objects only by ObjectId. The database is not serialized: it is the database in
	/// the streaming context when the object is read back.
	/// </summary>
	[Serializable]
	public class DBObject : Drawable
	{
		[NonSerialized] private Database database;
		[NonSerialized] internal Transaction OpenedIn;
		private long handle;
		private bool erased;
		private ObjectId ownerId;
		private ObjectId extensionDictionary;
		private List<TypedValue> xdata;

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context) => database = context.Context as Database;

		internal void Attach(Database db, long h)
		{
			database = db;
			handle = h;
		}

		internal void Detach()
		{
			database = null;
			handle = 0;
			ownerId = ObjectId.Null;
			extensionDictionary = ObjectId.Null;
		}

		internal long HandleValue => handle;

		public Database Database => database;
		public ObjectId ObjectId => database == null || handle == 0 ? ObjectId.Null : new ObjectId(database, handle);
		public ObjectId Id => ObjectId;
		public Handle Handle => new Handle(handle);
		public bool IsErased => erased;

		public ObjectId OwnerId
		{
			get => ownerId;
			internal set => ownerId = value;
		}

		public ObjectId ExtensionDictionary => extensionDictionary;

		/// <summary>Registers a change with the transaction that opened the object (or the top one), which snapshots it for abort.</summary>
		internal void NoteWrite() => (OpenedIn != null && !OpenedIn.IsEnded ? OpenedIn : database?.TransactionManager.TopTransaction)?.NoteWrite(this);

		public void UpgradeOpen() => NoteWrite();

		public void Erase() => Erase(true);

		public void Erase(bool erasing)
		{
			if (erased == erasing)
				return;
			NoteWrite();
			erased = erasing;
			database?.RaiseErased(this);
		}

		/// <summary>Erased without notification: an object whose creation was aborted.</summary>
		internal void Discard() => erased = true;

		public void CreateExtensionDictionary()
		{
			if (!extensionDictionary.IsNull)
				return;
			if (database == null)
				throw new Runtime.Exception(ErrorStatus.NotInDatabase);
			NoteWrite();
			var dictionary = new DBDictionary();
			database.AddObject(dictionary);
			dictionary.OwnerId = ObjectId;
			extensionDictionary = dictionary.ObjectId;
		}

		/// <summary>
		/// Groups start with an application name (1001). Setting replaces the groups of the applications
		/// named in the buffer; a name without values removes that application's group.
		/// </summary>
		public ResultBuffer XData
		{
			get => xdata == null || xdata.Count == 0 ? null : new ResultBuffer(xdata.ToArray());
			set
			{
				var groups = Groups(xdata);
				foreach (var group in Groups(value?.AsList()))
				{
					if (database != null && !((SymbolTable)database.GetLive(database.RegAppTableId)).Has(group.Key))
						throw new Runtime.Exception(ErrorStatus.RegappIdNotFound, $"eRegappIdNotFound: {group.Key}");
					groups.RemoveAll(g => g.Key == group.Key);
					if (group.Value.Count > 1)
						groups.Add(group);
				}
				NoteWrite();
				xdata = groups.SelectMany(g => g.Value).ToList();
			}
		}

		private static List<KeyValuePair<string, List<TypedValue>>> Groups(IEnumerable<TypedValue> values)
		{
			var groups = new List<KeyValuePair<string, List<TypedValue>>>();
			foreach (TypedValue tv in values ?? Enumerable.Empty<TypedValue>())
			{
				if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
					groups.Add(new KeyValuePair<string, List<TypedValue>>((string)tv.Value, new List<TypedValue>()));
				else if (groups.Count == 0)
					throw new Runtime.Exception(ErrorStatus.InvalidInput, "XData must start with an application name.");
				groups[groups.Count - 1].Value.Add(tv);
			}
			return groups;
		}

		/// <summary>Copies the data of the derived classes from other; identity, ownership and XData stay.</summary>
		public virtual void CopyFrom(DBObject other)
		{
			if (other.GetType() != GetType() && !other.GetType().IsSubclassOf(GetType()))
				throw new Runtime.Exception(ErrorStatus.WrongObjectType);
			var clone = other.Database != null ? other.Database.Deserialize(other.Database.Serialize(other)) : other;
			for (Type t = GetType(); t != typeof(DBObject); t = t.BaseType)
				CopyFields(t, clone, this);
		}

		/// <summary>Copies every serialized field declared in type t.</summary>
		internal static void CopyFields(Type t, object from, object to)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!field.IsNotSerialized)
					field.SetValue(to, field.GetValue(from));
		}

		/// <summary>Puts the state of a snapshot back into this live instance.</summary>
		internal void RestoreFrom(DBObject snapshot)
		{
			for (Type t = GetType(); t != typeof(object); t = t.BaseType)
				CopyFields(t, snapshot, this);
		}

		/// <summary>After a deep clone into another database: clones the objects this one owns.</summary>
		internal virtual void CloneOwnedFrom(DBObject source, Func<DBObject, DBObject> cloneChild)
		{
			if (!source.extensionDictionary.IsNull)
			{
				DBObject dictionary = cloneChild(source.database.GetLive(source.extensionDictionary));
				dictionary.OwnerId = ObjectId;
				extensionDictionary = dictionary.ObjectId;
			}
		}

		protected DBObject Live(ObjectId id) => id.Database?.GetLive(id);
	}
}
