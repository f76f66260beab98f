/*
 * List box item for one surface, pairing its id with a SelectedSurface helper that resolves the
 * surface name.
 */
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class SurfaceListBoxItem : ListBoxItem<Surface>
	{
		public SurfaceListBoxItem(ObjectId<Surface> surfaceId) : base(surfaceId, new SelectedSurface()) { }
		static SurfaceListBoxItem()
		{
			UpdateMetadata(typeof(SurfaceListBoxItem));
		}
	}
}
