// Stand-in for the host's symbol tables (Autodesk.AutoCAD.DatabaseServices.SymbolTable and its block, layer, linetype, text style and regapp tables, view records).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	/// <summary>Records by name (case-insensitive), kept as ids in insertion order.</summary>
	[Serializable]
	public class SymbolTable : DBObject, IEnumerable
	{
		private readonly List<ObjectId> records = new List<ObjectId>();

		protected SymbolTable() { }

		/// <summary>
		/// Erased records are skipped, so Has and the indexer never find them, whereas in the host
		/// both can still find a record that has been erased.
		/// </summary>
		private IEnumerable<SymbolTableRecord> Records => records.Select(id => (SymbolTableRecord)Live(id)).Where(r => r != null && !r.IsErased);

		public ObjectId this[string key]
			=> Records.FirstOrDefault(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase))?.ObjectId
			?? throw new Runtime.Exception(ErrorStatus.KeyNotFound, $"eKeyNotFound: {key}");

		public bool Has(string key) => Records.Any(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));

		public bool Has(ObjectId id) => Records.Any(r => r.ObjectId == id);

		public ObjectId Add(SymbolTableRecord value)
		{
			if (Database == null)
				throw new Runtime.Exception(ErrorStatus.NotInDatabase);
			if (string.IsNullOrEmpty(value.Name) || Has(value.Name))
				throw new Runtime.Exception(ErrorStatus.DuplicateKey, $"eDuplicateRecordName: {value.Name}");
			NoteWrite();
			ObjectId id = Database.AddObject(value);
			value.OwnerId = ObjectId;
			records.Add(id);
			return id;
		}

		public SymbolTableEnumerator GetEnumerator() => new SymbolTableEnumerator(Records.Select(r => r.ObjectId).ToList());
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>Walks a list of ids: the records of a symbol table, or the entities of a block table record.</summary>
	public class SymbolTableEnumerator : IEnumerator
	{
		private readonly List<ObjectId> ids;
		private int index = -1;

		internal SymbolTableEnumerator(List<ObjectId> ids) => this.ids = ids;

		public ObjectId Current => ids[index];
		object IEnumerator.Current => Current;
		public bool MoveNext() => ++index < ids.Count;
		public void Reset() => index = -1;
	}

	[Serializable]
	public class SymbolTableRecord : DBObject
	{
		private string name = "";

		protected SymbolTableRecord() { }

		public string Name
		{
			get => name;
			set { NoteWrite(); name = value; }
		}
	}

	[Serializable]
	public class BlockTable : SymbolTable
	{
		internal BlockTable() { }
	}

	[Serializable]
	public class BlockTableRecord : SymbolTableRecord, IEnumerable
	{
		private readonly List<ObjectId> entities = new List<ObjectId>();

		public BlockTableRecord() { }

		public static string ModelSpace => "*Model_Space";

		public ObjectId AppendEntity(Entity entity)
		{
			if (Database == null)
				throw new Runtime.Exception(ErrorStatus.NotInDatabase);
			NoteWrite();
			ObjectId id = Database.AddObject(entity);
			entity.OwnerId = ObjectId;
			if (!entities.Contains(id))
				entities.Add(id);
			return id;
		}

		/// <summary>The ids of the entities that are not erased.</summary>
		public SymbolTableEnumerator GetEnumerator()
			=> new SymbolTableEnumerator(entities.Where(id => Live(id) is DBObject o && !o.IsErased).ToList());
		/// <summary>Through IEnumerable (as LINQ enumerates) it fails, as in the host, once the transaction that opened the record has ended.</summary>
		IEnumerator IEnumerable.GetEnumerator() => OpenedIn?.IsEnded == true ? throw new Runtime.Exception(ErrorStatus.NotOpenForRead) : GetEnumerator();

		internal override void CloneOwnedFrom(DBObject source, Func<DBObject, DBObject> cloneChild)
		{
			base.CloneOwnedFrom(source, cloneChild);
			entities.Clear();
			foreach (ObjectId id in (BlockTableRecord)source)
			{
				DBObject clone = cloneChild(id.Database.GetLive(id));
				clone.OwnerId = ObjectId;
				entities.Add(clone.ObjectId);
			}
		}
	}

	[Serializable]
	public class LayerTable : SymbolTable
	{
		internal LayerTable() { }
	}

	[Serializable]
	public class LayerTableRecord : SymbolTableRecord
	{
		private int colorIndex = 7;

		public LayerTableRecord() { }

		public int ColorIndex
		{
			get => colorIndex;
			set { NoteWrite(); colorIndex = value; }
		}

		/// <summary>Entities on a locked layer don't open for write (eOnLockedLayer) unless forced.</summary>
		public bool IsLocked { get; set; }
	}

	[Serializable]
	public class LinetypeTable : SymbolTable
	{
		internal LinetypeTable() { }
	}

	[Serializable]
	public class LinetypeTableRecord : SymbolTableRecord
	{
		public LinetypeTableRecord() { }
	}

	[Serializable]
	public class TextStyleTable : SymbolTable
	{
		internal TextStyleTable() { }
	}

	[Serializable]
	public class TextStyleTableRecord : SymbolTableRecord
	{
		public TextStyleTableRecord() { }
	}

	[Serializable]
	public class RegAppTable : SymbolTable
	{
		internal RegAppTable() { }
	}

	[Serializable]
	public class RegAppTableRecord : SymbolTableRecord
	{
		public RegAppTableRecord() { }
	}

	[Serializable]
	public class ViewTableRecord : SymbolTableRecord
	{
		public ViewTableRecord() { }

		public Point2d CenterPoint { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
	}

	public static class SymbolUtilityServices
	{
		public static ObjectId GetBlockModelSpaceId(Database database)
			=> ((SymbolTable)database.GetLive(database.BlockTableId))[BlockTableRecord.ModelSpace];
	}
}
