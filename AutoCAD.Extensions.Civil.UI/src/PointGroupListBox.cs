/*
 * Point group list controls: PointGroupListBox fills itself through a SelectPointGroup selector,
 * and PointGroupListWindow hosts a new PointGroupListBox inside the generic list window.
 */
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using AutoCAD.Extensions.UI.Dialogs;
using System.Windows.Controls;

namespace AutoCAD.Extensions.Civil.UI
{
	public class PointGroupListBox : ListBox<PointGroup>
	{
		public PointGroupListBox() : base(new SelectPointGroup()) { }
		static PointGroupListBox()
		{
			UpdateMetadata(typeof(PointGroupListBox));
		}
	}
	public class PointGroupListWindow : ListWindow<PointGroup>
	{
		public PointGroupListWindow() : base(new PointGroupListBox()) { }
	}
}
