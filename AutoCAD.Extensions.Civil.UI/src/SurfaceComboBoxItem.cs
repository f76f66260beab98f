/*
 * Combo box item for one surface. SurfaceName returns the name resolved by the SelectedSurface
 * helper created in the constructor, or an empty string if no name has been resolved.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Dialogs;

namespace AutoCAD.Extensions.Civil.UI
{
	public class SurfaceComboBoxItem : ComboBoxItem<Surface>
	{
		public string SurfaceName { get => ((SelectedSurface)selectedDBObject).SurfaceName; }
		public SurfaceComboBoxItem(ObjectId<Surface> surfaceId) : base(surfaceId, new SelectedSurface()) { }
		static SurfaceComboBoxItem()
		{
			UpdateMetadata(typeof(SurfaceComboBoxItem));
		}
	}
}
