using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AutoCAD.Extensions.DatabaseServices
{
	/// <summary>
	/// RXTreeItem actually functions as an item in a tree-list showing a certain type of AutoCAD object
	/// </summary>
	public class RXTreeItem : IComparable<RXTreeItem>, INotifyPropertyChanged
	{
		/// <summary>
		/// Class whose items and ids this node groups.
		/// </summary>
		public RXClass RXClass { get; }

		/// <summary>
		/// Children, will contain all Item until no Item are available. The will be displayed fist, then the ObjectIds.
		/// </summary>
		public IEnumerable<object> Children => Items.OrderBy(i => i).Select(i => (object)i).Union(ObjectIds.Select(o => (object)o));

		public ObservableCollection<RXTreeItem> Items { get; }

		public ObservableCollection<ObjectId> ObjectIds { get; }

		public RXTreeItem(RXClass rxClass)
		{
			RXClass = rxClass;
			Items = new ObservableCollection<RXTreeItem>();
			// A change to either collection raises Children, so a bound view re-reads the combined
			// list.
			Items.CollectionChanged += (s, e) => NotifyPropertyChanged(nameof(Children));
			ObjectIds = new ObservableCollection<ObjectId>();
			ObjectIds.CollectionChanged += (s, e) => NotifyPropertyChanged(nameof(Children));
		}

		public override string ToString() => RXClass.Name;

		/// <summary>
		/// Sorting uses the culture-sensitive string comparison of class names.
		/// </summary>
		public int CompareTo(RXTreeItem other) => RXClass.Name.CompareTo(other.RXClass.Name);

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
