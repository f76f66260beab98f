// Stand-in for the host's Civil document: one per drawing database, made on demand; lists the drawing's alignments, corridors and surfaces.
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Civil.ApplicationServices
{
	public partial class CivilDocument
	{
		static readonly ConditionalWeakTable<Database, CivilDocument> Documents = new ConditionalWeakTable<Database, CivilDocument>();

		CivilDocument(Database database) => Database = database;

		/// <summary>The drawing this document belongs to; everything the document holds lives in it.</summary>
		internal Database Database { get; }

		public static CivilDocument GetCivilDocument(Database db) => Documents.GetValue(db, d => new CivilDocument(d));

		/// <summary>Every alignment of the drawing, in creation order.</summary>
		public ObjectIdCollection GetAlignmentIds() => Ids<Alignment>();

		public CorridorCollection CorridorCollection => new CorridorCollection(Database);

		public ObjectIdCollection GetSurfaceIds() => Ids<Surface>();

		ObjectIdCollection Ids<T>() where T : DBObject
		{
			var ids = new ObjectIdCollection();
			foreach (var obj in Database.Objects.OfType<T>())
				ids.Add(obj.ObjectId);
			return ids;
		}

		/// <summary>Puts a new Civil entity into model space (and the top transaction), on the given layer.</summary>
		internal static ObjectId AddToModelSpace(Database db, Autodesk.AutoCAD.DatabaseServices.Entity entity, ObjectId layerId)
		{
			if (!layerId.IsNull)
				entity.LayerId = layerId;
			var modelSpace = (BlockTableRecord)db.GetLive(SymbolUtilityServices.GetBlockModelSpaceId(db));
			return modelSpace.AppendEntity(entity);
		}
	}
}
