/*
 * Groups object ids into a tree of runtime classes. Each class that has ids gets an item holding
 * them, linked under items for its ancestor classes up to the root class, and missing ancestors
 * are created on demand. A dictionary keeps one item per class, so adding finds or creates the
 * right item and removing drops items that are left empty. Registering a new class raises
 * PropertyChanged for Root, so bound views can refresh.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AutoCAD.Extensions.DatabaseServices
{
	/// <summary>
	/// Build a tree containing all the AutoCAD objects
	/// </summary>
	public class RXTree : INotifyPropertyChanged
	{
		public RXClass RootClass { get; }

		public RXTreeItem Root
		{
			get
			{
				RXTreeItem rootItem = RegisteredClasses[RootClass];

				// Example: with only Line ids under a DBObject root, the loop walks DBObject,
				// Entity and Curve and stops at Line, whose item has no sub-items.
				while (rootItem.Items.Count == 1 && rootItem.ObjectIds.Count == 0)
					rootItem = rootItem.Items[0];

				return rootItem;
			}
		}

		/// <summary>
		/// Holds exactly one item per registered class; it is the only lookup used when placing or
		/// removing ids.
		/// </summary>
		private IDictionary<RXClass, RXTreeItem> RegisteredClasses { get; } = new Dictionary<RXClass, RXTreeItem>();

		public RXTree(IEnumerable<ObjectId> objects)
		{
			// Using DBObject as the root means every object's chain of parent classes ends at a
			// registered item.
			RootClass = RXClass.GetClass(typeof(DBObject));
			RegisteredClasses.Add(RootClass, new RXTreeItem(RootClass));

			foreach (ObjectId objectId in objects)
				Add(objectId);
		}

		/// <summary>
		/// Sets up the tree to display all object of a certain root Type, found in the modelspace of the given database.
		/// </summary>
		public RXTree(Type rootType, Database db)
		{
			if (!typeof(DBObject).IsAssignableFrom(rootType))
				throw new ArgumentOutOfRangeException(nameof(rootType), "rootType must extend DBObject.");

			RootClass = RXClass.GetClass(rootType);
			RegisteredClasses.Add(RootClass, new RXTreeItem(RootClass));

			TransactionHelper.Wrap(db, ta =>
			{
				BlockTableRecord modelSpace = (BlockTableRecord)ta.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
				foreach (ObjectId item in modelSpace)
				{
					// Only model space objects derived from the root class are added, so their
					// parent chain reaches the registered root item.
					if (item.ObjectClass.IsDerivedFrom(RootClass))
						Add(item);
				}
			});
		}

		public void Add(ObjectId id)
		{
			if (RegisteredClasses.TryGetValue(id.ObjectClass, out RXTreeItem newParent))
				newParent.ObjectIds.Add(id);
			else
			{
				newParent = new RXTreeItem(id.ObjectClass);
				newParent.ObjectIds.Add(id);
				Add(newParent);
				// Only a newly registered class changes Root. Adding an id to a known class
				// changes only that item's Children.
				NotifyPropertyChanged(nameof(Root));
			}
		}

		private void Add(RXTreeItem item)
		{
			if (item == null)
				return;

			RegisteredClasses.Add(item.RXClass, item);

			// Walks up the parents. A missing ancestor is created holding this item, and the
			// recursive call registers it and continues until it reaches an ancestor already in
			// the dictionary.
			if (RegisteredClasses.TryGetValue(item.RXClass.MyParent, out RXTreeItem newParent))
				newParent.Items.Add(item);
			else
			{
				newParent = new RXTreeItem(item.RXClass.MyParent);
				newParent.Items.Add(item);
				Add(newParent);
			}
		}

		public void Remove(ObjectId id)
		{
			if (RegisteredClasses.TryGetValue(id.ObjectClass, out RXTreeItem newParent))
			{
				newParent.ObjectIds.Remove(id);
				// An item is dropped once it has neither sub-items nor ids. Parents that become
				// empty are dropped in turn, up to the root item, which stays.
				if (!newParent.Children.Any())
					Remove(newParent);
			}
		}

		private void Remove(RXTreeItem item)
		{
			// The root item is never removed, which ends the walk up through emptied parents.
			if (item.RXClass == RootClass)
				return;
			RegisteredClasses.Remove(item.RXClass);

			if (RegisteredClasses.TryGetValue(item.RXClass.MyParent, out RXTreeItem newParent))
			{
				newParent.Items.Remove(item);
				if (!newParent.Children.Any())
					Remove(newParent);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
