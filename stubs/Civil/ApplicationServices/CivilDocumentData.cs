// Stand-in for the Civil document's drawing-wide collections (styles, cogo points, point groups, point UDP
// classifications) and the stand-in's own helpers for adding Civil objects to a drawing.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Civil.ApplicationServices
{
	public partial class CivilDocument
	{
		public StylesRoot Styles => new StylesRoot(CivilDataUtil.GetDatabase(this));

		public CogoPointCollection CogoPoints => new CogoPointCollection(CivilDataUtil.GetDatabase(this));

		public PointGroupCollection PointGroups => new PointGroupCollection(CivilDataUtil.GetDatabase(this));

		public UDPClassificationCollection PointUDPClassifications =>
			CivilDataUtil.GetDatabase(this).GetData("Civil.PointUDPClassifications", () => new UDPClassificationCollection());
	}

	internal static class CivilDataUtil
	{
		internal static Database GetDatabase(CivilDocument document) => document.Database;

		/// <summary>Adds a new object to the drawing (and to the top transaction, if one is open).</summary>
		internal static ObjectId AddToDatabase(Database db, DBObject obj) => db.AddObject(obj);

		internal static T Open<T>(ObjectId id) where T : DBObject =>
			(id.IsNull ? null : id.Database.GetLive(id)) as T ?? throw new ArgumentException("The id is not a " + typeof(T).Name);

		internal static ObjectId LayerId(Database db, string layerName)
		{
			var layers = Open<LayerTable>(db.LayerTableId);
			if (!layers.Has(layerName))
				throw new ArgumentException("No layer named " + layerName);
			return layers[layerName];
		}
	}
}
