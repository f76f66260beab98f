// Stand-in for Civil prospector folders: a root folder per alignment type holding named sub-folders and entity ids.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public class Folder : DBObject
	{
		internal ObjectId ParentId;
		internal AlignmentType? RootOf;
		readonly List<ObjectId> _entityIds = new List<ObjectId>();

		public string Name { get; internal set; }

		IEnumerable<Folder> Children => Database.Objects.OfType<Folder>().Where(f => f.ParentId == ObjectId);

		/// <summary>The id of the direct sub-folder of that name, or ObjectId.Null.</summary>
		public ObjectId GetFolder(string name) => Children.FirstOrDefault(f => f.Name == name)?.ObjectId ?? ObjectId.Null;

		public ObjectId CreateFolder(string name)
		{
			if (string.IsNullOrEmpty(name) || !GetFolder(name).IsNull)
				throw new ArgumentException("Folder name is empty or already used: " + name);
			return CivilDataUtil.AddToDatabase(Database, new Folder { Name = name, ParentId = ObjectId });
		}

		public void AddEntity(ObjectId entityId)
		{
			if (entityId.IsNull)
				throw new ArgumentException("Null entity id");
			NoteWrite();
			if (!_entityIds.Contains(entityId))
				_entityIds.Add(entityId);
		}
	}

	public static class FolderUtil
	{
		public static ObjectId GetAlignmentRootFolder(AlignmentType aType, Database database)
		{
			var root = database.Objects.OfType<Folder>().FirstOrDefault(f => f.RootOf == aType);
			return root?.ObjectId ?? CivilDataUtil.AddToDatabase(database, new Folder { Name = aType + " Alignments", RootOf = aType });
		}
	}
}
