// Stand-in for the host's drawing database (Autodesk.AutoCAD.DatabaseServices.Database): in-memory object table, ids, handles, save and load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public class Database : DisposableWrapper
	{
		/// <summary>What a drawing file holds: every live object and the database's own settings.</summary>
		[Serializable]
		private class Store
		{
			public long NextHandle = 1;
			public List<DBObject> Objects = new List<DBObject>();
			public Dictionary<string, object> Bag = new Dictionary<string, object>();
			public ObjectId BlockTableId, LayerTableId, TextStyleTableId, LinetypeTableId, RegAppTableId;
			public ObjectId NamedObjectsDictionaryId, LayoutDictionaryId, Clayer;
			public Dictionary<string, string> SummaryCustomProperties = new Dictionary<string, string>();
		}

		private Store store = new Store();
		private readonly Dictionary<long, DBObject> byHandle = new Dictionary<long, DBObject>();

		public TransactionManager TransactionManager { get; }
		public string Filename { get; private set; } = "";

		/// <summary>
		/// noDocument is ignored in this stub.
		/// </summary>
		public Database(bool buildDefaultDrawing, bool noDocument)
		{
			TransactionManager = new TransactionManager(this);
			if (buildDefaultDrawing)
				BuildDefaultDrawing();
		}

		public event DatabaseIOEventHandler BeginSave;
		public event ObjectErasedEventHandler ObjectErased;
		public event ObjectEventHandler ObjectModified;

		public ObjectId BlockTableId => store.BlockTableId;
		public ObjectId LayerTableId => store.LayerTableId;
		public ObjectId TextStyleTableId => store.TextStyleTableId;
		public ObjectId LinetypeTableId => store.LinetypeTableId;
		public ObjectId RegAppTableId => store.RegAppTableId;
		public ObjectId NamedObjectsDictionaryId => store.NamedObjectsDictionaryId;
		public ObjectId LayoutDictionaryId => store.LayoutDictionaryId;
		public ObjectId LayerZero => ((SymbolTable)GetLive(store.LayerTableId))["0"];
		public ObjectId CurrentSpaceId => ((SymbolTable)GetLive(store.BlockTableId))[BlockTableRecord.ModelSpace];
		internal ObjectId ByLayerLinetype => ((SymbolTable)GetLive(store.LinetypeTableId))["ByLayer"];

		public ObjectId Clayer
		{
			get => store.Clayer;
			set => store.Clayer = value;
		}

		public DatabaseSummaryInfo SummaryInfo
		{
			get => new DatabaseSummaryInfo(store.SummaryCustomProperties);
			set => store.SummaryCustomProperties = new Dictionary<string, string>(value.CustomPropertyTable);
		}

		private void BuildDefaultDrawing()
		{
			var blockTable = new BlockTable();
			store.BlockTableId = AddObject(blockTable);
			var modelSpace = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
			blockTable.Add(modelSpace);

			var layers = new LayerTable();
			store.LayerTableId = AddObject(layers);
			store.Clayer = layers.Add(new LayerTableRecord { Name = "0" });

			var linetypes = new LinetypeTable();
			store.LinetypeTableId = AddObject(linetypes);
			foreach (string name in new[] { "ByBlock", "ByLayer", "Continuous" })
				linetypes.Add(new LinetypeTableRecord { Name = name });

			var styles = new TextStyleTable();
			store.TextStyleTableId = AddObject(styles);
			styles.Add(new TextStyleTableRecord { Name = "Standard" });

			var regApps = new RegAppTable();
			store.RegAppTableId = AddObject(regApps);
			regApps.Add(new RegAppTableRecord { Name = "ACAD" });

			var nod = new DBDictionary();
			store.NamedObjectsDictionaryId = AddObject(nod);
			var layouts = new DBDictionary();
			nod.SetAt("ACAD_LAYOUT", layouts);
			store.LayoutDictionaryId = layouts.ObjectId;
			layouts.SetAt("Model", new Layout());
		}

		// ---- internal contract of the stand-ins ----

		/// <summary>Gives obj an id and handle in this database (once) and registers it with the top transaction.</summary>
		internal ObjectId AddObject(DBObject obj)
		{
			if (obj.Database == this && obj.HandleValue != 0)
				return obj.ObjectId;
			if (obj.Database != null)
				throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
			obj.Attach(this, store.NextHandle++);
			store.Objects.Add(obj);
			byHandle.Add(obj.HandleValue, obj);
			TransactionManager.TopTransaction?.NoteCreated(obj);
			return obj.ObjectId;
		}

		/// <summary>Every live (not erased) object, in creation order.</summary>
		internal IEnumerable<DBObject> Objects => store.Objects.Where(o => !o.IsErased).ToList();

		/// <summary>A per-database bag of data that is saved with the drawing.</summary>
		internal T GetData<T>(string key, Func<T> create) where T : class
		{
			if (!store.Bag.TryGetValue(key, out object value))
				store.Bag.Add(key, value = create());
			return (T)value;
		}

		/// <summary>The stand-in's own read: an object whose transaction has ended is usable again, as if opened anew.</summary>
		internal DBObject GetLive(ObjectId id)
		{
			DBObject obj = id.Database == this && byHandle.TryGetValue(id.HandleValue, out DBObject o) ? o : null;
			if (obj?.OpenedIn?.IsEnded == true)
				obj.OpenedIn = null;
			return obj;
		}

		internal bool Contains(long handle) => byHandle.ContainsKey(handle);

		/// <summary>Removes an object created in an aborted transaction.</summary>
		internal void Remove(DBObject obj)
		{
			byHandle.Remove(obj.HandleValue);
			store.Objects.Remove(obj);
		}

		internal void RaiseErased(DBObject obj) => ObjectErased?.Invoke(this, new ObjectErasedEventArgs(obj));

		internal void RaiseModified(DBObject obj) => ObjectModified?.Invoke(this, new ObjectEventArgs(obj));

		// ---- serialization: the drawing file is the binary-serialized Store ----

		internal StreamingContext Context => new StreamingContext(StreamingContextStates.All, this);

		internal byte[] Serialize(object graph)
		{
			using (var ms = new MemoryStream())
			{
				new BinaryFormatter(null, Context).Serialize(ms, graph);
				return ms.ToArray();
			}
		}

		internal object Deserialize(byte[] data)
		{
			using (var ms = new MemoryStream(data))
				return new BinaryFormatter(null, Context).Deserialize(ms);
		}

		public void SaveAs(string fileName, DwgVersion version) => SaveAs(fileName, false, version, null);

		/// <summary>
		/// bBakAndRename, version and security are ignored here. No .bak file is made, and the file
		/// is always this stub's serialized format, unlike AutoCAD, which writes a DWG of the given
		/// version.
		/// </summary>
		public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, object security)
		{
			BeginSave?.Invoke(this, new DatabaseIOEventArgs(fileName));
			var saved = new Store
			{
				NextHandle = store.NextHandle, Bag = store.Bag, Objects = store.Objects.Where(o => !o.IsErased).ToList(),
				BlockTableId = store.BlockTableId, LayerTableId = store.LayerTableId, TextStyleTableId = store.TextStyleTableId,
				LinetypeTableId = store.LinetypeTableId, RegAppTableId = store.RegAppTableId,
				NamedObjectsDictionaryId = store.NamedObjectsDictionaryId, LayoutDictionaryId = store.LayoutDictionaryId, Clayer = store.Clayer,
				SummaryCustomProperties = store.SummaryCustomProperties,
			};
			File.WriteAllBytes(fileName, Serialize(saved));
			Filename = Path.GetFullPath(fileName);
		}

		/// <summary>
		/// mode, allowCPConversion and password are ignored in this stub, and the file must be one
		/// that this stub's SaveAs wrote.
		/// </summary>
		public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
		{
			if (!File.Exists(fileName))
				throw new Runtime.Exception(ErrorStatus.FileNotFound, $"eFileNotFound: {fileName}");
			Store loaded;
			try
			{
				loaded = (Store)Deserialize(File.ReadAllBytes(fileName));
			}
			catch (SerializationException ex)
			{
				throw new Runtime.Exception(ErrorStatus.BadDwgFile, $"eBadDwgFile: {fileName}: {ex.Message}");
			}
			store = loaded;
			byHandle.Clear();
			foreach (DBObject obj in store.Objects)
				byHandle.Add(obj.HandleValue, obj);
			Filename = Path.GetFullPath(fileName);
		}

		/// <summary>
		/// createIfNotFound and identifier are ignored here, so an unknown handle always throws,
		/// whereas AutoCAD can hand back a new id when createIfNotFound is true.
		/// </summary>
		public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
		{
			if (byHandle.ContainsKey(objHandle.Value))
				return new ObjectId(this, objHandle.Value);
			throw new Runtime.Exception(ErrorStatus.KeyNotFound, $"eUnknownHandle {objHandle}");
		}

		internal ObjectId TryGetObjectId(Handle objHandle) => byHandle.ContainsKey(objHandle.Value) ? new ObjectId(this, objHandle.Value) : ObjectId.Null;

		/// <summary>Loads a linetype by name from the named linetype file; the stand-in knows the standard file's names.</summary>
		public void LoadLineTypeFile(string ltName, string filename)
		{
			// The named file is never opened in this stub, and a loaded linetype record gets only
			// its name, with no dash pattern or description as AutoCAD reads them from the file.
			string[] known = { "BORDER", "CENTER", "DASHDOT", "DASHED", "DIVIDE", "DOT", "HIDDEN", "PHANTOM" };
			string name = known.FirstOrDefault(n => n.Equals(ltName, StringComparison.OrdinalIgnoreCase));
			if (name == null)
				throw new Runtime.Exception(ErrorStatus.UndefinedLineType, $"eUndefinedLineType: {ltName} in {filename}");
			var table = (LinetypeTable)GetLive(store.LinetypeTableId);
			if (!table.Has(name))
			{
				var ltr = new LinetypeTableRecord { Name = name };
				table.Add(ltr);
			}
		}

		/// <summary>Copies the objects (and what they own) into the owner id's database, owned by ownerId.</summary>
		public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
		{
			// deferTranslation is ignored here. Every mode other than Replace skips a duplicate
			// record, so Rename and MangleName don't rename the clone as they do in AutoCAD.
			Database target = id.Database;
			var owner = target.GetLive(id);
			foreach (ObjectId source in identifiers)
			{
				DBObject obj = GetLive(source);
				if (owner is SymbolTable table && obj is SymbolTableRecord record && table.Has(record.Name))
				{
					if (cloning != DuplicateRecordCloning.Replace)
						continue;
					var old = target.GetLive(table[record.Name]);
					old.Erase(true);
				}
				DBObject clone = CloneInto(target, obj, mapping);
				if (owner is SymbolTable symbolTable)
					symbolTable.Add((SymbolTableRecord)clone);
				else if (owner is BlockTableRecord btr && clone is Entity entity)
					btr.AppendEntity(entity);
			}
		}

		/// <summary>Inserts the model space of dataBase as a new block definition named blockName.</summary>
		public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
		{
			var blockTable = (BlockTable)GetLive(store.BlockTableId);
			if (blockTable.Has(blockName))
				return blockTable[blockName];
			var btr = new BlockTableRecord { Name = blockName };
			ObjectId btrId = blockTable.Add(btr);
			var mapping = new IdMapping();
			foreach (ObjectId entityId in (BlockTableRecord)dataBase.GetLive(dataBase.CurrentSpaceId))
				btr.AppendEntity((Entity)dataBase.CloneInto(this, dataBase.GetLive(entityId), mapping));
			return btrId;
		}

		/// <summary>Deep copy through serialization; owned objects (block entities, attributes, dictionaries) come along, ids are remapped.</summary>
		private DBObject CloneInto(Database target, DBObject obj, IdMapping mapping)
		{
			var clone = (DBObject)Deserialize(Serialize(obj));
			clone.Detach();
			target.AddObject(clone);
			mapping.Add(obj.ObjectId, clone.ObjectId);
			clone.CloneOwnedFrom(obj, (child) => CloneInto(target, child, mapping));
			var layers = (SymbolTable)target.GetLive(target.LayerTableId);
			if (clone is Entity entity && !layers.Has(entity.Layer))
				layers.Add(new LayerTableRecord { Name = entity.Layer });
			return clone;
		}
	}

	public enum DwgVersion { Current, Newest, AC1032 }
	public enum FileOpenMode { OpenForReadAndReadShare, OpenForReadAndWriteNoShare, OpenForReadAndAllShare, OpenTryForReadShare }
	public enum DuplicateRecordCloning { NotApplicable, Ignore, Replace, Rename, MangleName }
	public enum FindFileHint { Default, FontFile, CompiledShapeFile, TrueTypeFontFile, EmbeddedImageFile, XRefDrawing, PatternFile, ArxApplication, FontMapFile, UnderlayFile }

	/// <summary>Source id to clone id of a cloning operation.</summary>
	public class IdMapping : DisposableWrapper
	{
		private readonly Dictionary<ObjectId, ObjectId> pairs = new Dictionary<ObjectId, ObjectId>();

		/// <summary>
		/// This stub only records pairs and gives no lookup or enumeration, unlike AutoCAD's
		/// IdMapping, which can be indexed and enumerated.
		/// </summary>
		internal void Add(ObjectId key, ObjectId value) => pairs[key] = value;
	}

	public class DatabaseIOEventArgs : EventArgs
	{
		public string FileName { get; }
		internal DatabaseIOEventArgs(string fileName) => FileName = fileName;
	}

	public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

	public class ObjectEventArgs : EventArgs
	{
		public DBObject DBObject { get; }
		internal ObjectEventArgs(DBObject obj) => DBObject = obj;
	}

	public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

	public class ObjectErasedEventArgs : EventArgs
	{
		public DBObject DBObject { get; }
		/// <summary>False when the object comes back, as when its erase is undone.</summary>
		public bool Erased { get; }
		internal ObjectErasedEventArgs(DBObject obj) => (DBObject, Erased) = (obj, obj.IsErased);
	}

	public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);
}
