// Stand-in for the Civil style tree (CivilDocument.Styles): style objects in the drawing, grouped into collections by kind.
// Each collection lists the styles of its kind in creation order; a new drawing gets a "Standard" style in each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices.Styles
{
	[Serializable]
	public abstract class StyleBase : DBObject
	{
		public string Name { get; set; }
	}

	[Serializable] public class AlignmentStyle : StyleBase { }
	[Serializable] public class ProfileStyle : StyleBase { }
	[Serializable] public class PointStyle : StyleBase { }
	[Serializable] public class FeatureLineStyle : StyleBase { }
	[Serializable] public class LabelStyle : StyleBase { internal string Kind; }
	[Serializable] public class AlignmentLabelSetStyle : StyleBase { }
	[Serializable] public class ProfileLabelSetStyle : StyleBase { }

	public abstract class StyleCollectionBase : IEnumerable<ObjectId>
	{
		readonly Database _db;

		internal StyleCollectionBase(Database db)
		{
			_db = db;
		}

		internal abstract StyleBase NewStyle();

		internal virtual bool IsMine(StyleBase style) => style.GetType() == NewStyle().GetType();

		/// <summary>
		/// Reading Count, an indexer, Contains or the enumerator adds a "Standard" style to the
		/// drawing when that kind has none, so Count is never 0 in this stub; in Civil 3D, reading
		/// a style collection does not create styles.
		/// </summary>
		List<StyleBase> Styles
		{
			get
			{
				var list = _db.Objects.OfType<StyleBase>().Where(IsMine).ToList();
				if (list.Count == 0)
				{
					Add("Standard");
					list = _db.Objects.OfType<StyleBase>().Where(IsMine).ToList();
				}
				return list;
			}
		}

		public int Count => Styles.Count;

		public ObjectId this[int index] => Styles[index].ObjectId;

		public ObjectId this[string name] => Styles.FirstOrDefault(s => s.Name == name)?.ObjectId
			?? throw new ArgumentException("No style named " + name);

		public bool Contains(string name) => Styles.Any(s => s.Name == name);

		public ObjectId Add(string name)
		{
			if (string.IsNullOrEmpty(name) || _db.Objects.OfType<StyleBase>().Where(IsMine).Any(s => s.Name == name))
				throw new ArgumentException("Style name is empty or already used: " + name);
			var style = NewStyle();
			style.Name = name;
			return CivilDataUtil.AddToDatabase(_db, style);
		}

		public IEnumerator<ObjectId> GetEnumerator() => Styles.Select(s => s.ObjectId).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class AlignmentStyleCollection : StyleCollectionBase
	{
		internal AlignmentStyleCollection(Database db) : base(db) { }
		internal override StyleBase NewStyle() => new AlignmentStyle();
	}

	public class ProfileStyleCollection : StyleCollectionBase
	{
		internal ProfileStyleCollection(Database db) : base(db) { }
		internal override StyleBase NewStyle() => new ProfileStyle();
	}

	public class PointStyleCollection : StyleCollectionBase
	{
		internal PointStyleCollection(Database db) : base(db) { }
		internal override StyleBase NewStyle() => new PointStyle();
	}

	public class FeatureLineStyleCollection : StyleCollectionBase
	{
		internal FeatureLineStyleCollection(Database db) : base(db) { }
		internal override StyleBase NewStyle() => new FeatureLineStyle();
	}

	public class AlignmentLabelSetStyleCollection : StyleCollectionBase
	{
		internal AlignmentLabelSetStyleCollection(Database db) : base(db) { }
		internal override StyleBase NewStyle() => new AlignmentLabelSetStyle();
	}

	public class ProfileLabelSetStyleCollection : StyleCollectionBase
	{
		internal ProfileLabelSetStyleCollection(Database db) : base(db) { }
		internal override StyleBase NewStyle() => new ProfileLabelSetStyle();
	}

	/// <summary>Label styles of one kind (point labels, general note labels).</summary>
	public class LabelStyleCollection : StyleCollectionBase
	{
		readonly string _kind;

		internal LabelStyleCollection(Database db, string kind) : base(db)
		{
			_kind = kind;
		}

		internal override StyleBase NewStyle() => new LabelStyle { Kind = _kind };
		internal override bool IsMine(StyleBase style) => style is LabelStyle l && l.Kind == _kind;
	}

	public class LabelStylesNode
	{
		internal LabelStylesNode(Database db, string kind)
		{
			LabelStyles = new LabelStyleCollection(db, kind);
		}

		public LabelStyleCollection LabelStyles { get; }
	}

	public class LabelStylesPointRoot : LabelStylesNode
	{
		internal LabelStylesPointRoot(Database db) : base(db, "Point") { }
	}

	public class LabelStylesRoot
	{
		internal LabelStylesRoot(Database db)
		{
			PointLabelStyles = new LabelStylesPointRoot(db);
			GeneralNoteLabelStyles = new LabelStyleCollection(db, "GeneralNote");
		}

		public LabelStylesPointRoot PointLabelStyles { get; }

		public LabelStyleCollection GeneralNoteLabelStyles { get; }
	}

	public class LabelSetStylesRoot
	{
		internal LabelSetStylesRoot(Database db)
		{
			AlignmentLabelSetStyles = new AlignmentLabelSetStyleCollection(db);
			ProfileLabelSetStyles = new ProfileLabelSetStyleCollection(db);
		}

		public AlignmentLabelSetStyleCollection AlignmentLabelSetStyles { get; }

		public ProfileLabelSetStyleCollection ProfileLabelSetStyles { get; }
	}

	public class StylesRoot
	{
		internal StylesRoot(Database db)
		{
			AlignmentStyles = new AlignmentStyleCollection(db);
			ProfileStyles = new ProfileStyleCollection(db);
			PointStyles = new PointStyleCollection(db);
			FeatureLineStyles = new FeatureLineStyleCollection(db);
			LabelStyles = new LabelStylesRoot(db);
			LabelSetStyles = new LabelSetStylesRoot(db);
		}

		public AlignmentStyleCollection AlignmentStyles { get; }

		public ProfileStyleCollection ProfileStyles { get; }

		public PointStyleCollection PointStyles { get; }

		public FeatureLineStyleCollection FeatureLineStyles { get; }

		public LabelStylesRoot LabelStyles { get; }

		public LabelSetStylesRoot LabelSetStyles { get; }
	}
}
