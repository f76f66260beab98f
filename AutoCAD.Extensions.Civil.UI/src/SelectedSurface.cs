/*
 * Looks up a surface's name by opening the surface in a transaction. For a null id, the previous
 * SurfaceName is kept; it starts as an empty string.
 */
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class SelectedSurface : ISelectedDbObject<Surface>
	{
		public string SurfaceName { get; private set; } = string.Empty;

		public void UpdateFromObjectId(ObjectId<Surface> surfaceId)
		{
			if (surfaceId.IsNull == false)
			{
				TransactionHelper.Wrap((ta) =>
				{
					using var surf = surfaceId.GetObject(ta);
					SurfaceName = surf.Name;
				});
			}
		}
	}
}
