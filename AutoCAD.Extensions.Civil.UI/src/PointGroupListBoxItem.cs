/*
 * List box item for one point group, built like the combo box item: a SelectedPointGroup helper
 * supplied at construction provides PointGroupName.
 */
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;


namespace AutoCAD.Extensions.Civil.UI
{
	public class PointGroupListBoxItem : ListBoxItem<PointGroup>
	{
		public PointGroupListBoxItem(ObjectId<PointGroup> pointGroupId) : base(pointGroupId, new SelectedPointGroup()) { }
		static PointGroupListBoxItem()
		{
			UpdateMetadata(typeof(PointGroupListBoxItem));
		}
		
		public string PointGroupName { get => ((SelectedPointGroup)selectedDBObject).PointGroupName; }

	}
}
