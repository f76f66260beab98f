/*
 * Combo box item for one point group: the constructor pairs the object id with a
 * SelectedPointGroup helper, and PointGroupName reads the name that helper holds.
 */
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI
{
	public class PointGroupComboBoxItem : ComboBoxItem<PointGroup>
	{
		public PointGroupComboBoxItem(ObjectId<PointGroup> pointgroupId) : base(pointgroupId, new SelectedPointGroup()) { }
		static PointGroupComboBoxItem()
		{
			UpdateMetadata(typeof(PointGroupComboBoxItem));
		}
		public string PointGroupName { get => ((SelectedPointGroup)selectedDBObject).PointGroupName; }

	}
}
