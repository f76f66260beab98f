// Stand-in for the AEC property data API: property set definitions kept in the drawing, and property sets attached to
// objects (each set is an object of the drawing that knows its owner, so sets are saved with the drawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.PropertyData
{
	/// <summary>
	/// Only three data types exist in this stub; the AEC enumeration has more, such as a
	/// real-number type.
	/// </summary>
	public enum DataType { Integer = 0, Text = 2, TrueFalse = 3 }
}

namespace Autodesk.Aec.DatabaseServices
{
	/// <summary>A dictionary of named definitions of one kind in a drawing.</summary>
	public abstract class DictionaryDefinitionBase
	{
		internal DictionaryDefinitionBase(Database database)
		{
			Database = database;
		}

		internal Database Database { get; }

		internal abstract IEnumerable<DBObject> Definitions { get; }

		internal abstract string NameOf(DBObject record);

		internal abstract void Name(DBObject record, string name);

		public ObjectIdCollection Records => new ObjectIdCollection(Definitions.Select(d => d.ObjectId).ToArray());

		public bool Has(string name, Transaction trans) => Definitions.Any(d => NameOf(d) == name);

		public void AddNewRecord(string name, DBObject newRecord)
		{
			if (string.IsNullOrEmpty(name) || Has(name, null))
				throw new ArgumentException("Definition name is empty or already used: " + name);
			Name(newRecord, name);
			Database.AddObject(newRecord);
		}
	}
}

namespace Autodesk.Aec.PropertyData.DatabaseServices
{
	public class DictionaryPropertySetDefinitions : Autodesk.Aec.DatabaseServices.DictionaryDefinitionBase
	{
		public DictionaryPropertySetDefinitions(Database database) : base(database) { }

		internal override IEnumerable<DBObject> Definitions => Database.Objects.OfType<PropertySetDefinition>().Where(d => d.Name != null);

		internal override string NameOf(DBObject record) => ((PropertySetDefinition)record).Name;

		internal override void Name(DBObject record, string name) => ((PropertySetDefinition)record).Name = name;
	}

	[Serializable]
	public class PropertyDefinition
	{
		public string Name { get; set; }

		public string Description { get; set; } = "";

		public DataType DataType { get; set; } = DataType.Text;

		public object DefaultData { get; set; }

		/// <summary>
		/// This does nothing in this stub, whereas the AEC class sets the definition to its
		/// standard default values; SubSetDatabaseDefaults below is likewise empty here.
		/// </summary>
		public void SetToStandard(Database db) { }

		public void SubSetDatabaseDefaults(Database db) { }
	}

	[Serializable]
	public class PropertyDefinitionCollection : IEnumerable
	{
		readonly List<PropertyDefinition> _items = new List<PropertyDefinition>();

		public int Count => _items.Count;

		public PropertyDefinition this[int index] => _items[index];

		public int Add(PropertyDefinition value)
		{
			if (value == null || string.IsNullOrEmpty(value.Name) || _items.Any(d => d.Name == value.Name))
				throw new ArgumentException("Property name is empty or already used");
			_items.Add(value);
			return _items.Count - 1;
		}

		public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
	}

	[Serializable]
	public class PropertySetDefinition : DBObject
	{
		readonly List<string> _appliesTo = new List<string>();

		public string Name { get; internal set; }

		public string Description { get; set; } = "";

		public PropertyDefinitionCollection Definitions { get; } = new PropertyDefinitionCollection();

		/// <summary>An empty list makes the definition apply to objects of every class.</summary>
		public void SetAppliesToFilter(StringCollection classNames, bool isStyle)
		{
			// isStyle is ignored in this stub, unlike the AEC API, where it makes the filter apply
			// to styles rather than to objects.
			_appliesTo.Clear();
			foreach (var name in classNames)
				_appliesTo.Add(name);
		}

		internal bool AppliesTo(DBObject obj) => _appliesTo.Count == 0 || _appliesTo.Contains(obj.GetType().Name);

		/// <summary>
		/// These are empty in this stub too, whereas the AEC class sets the set definition to
		/// standard defaults.
		/// </summary>
		public void SetToStandard(Database db) { }

		public void SubSetDatabaseDefaults(Database db) { }
	}

	[Serializable]
	public class PropertySet : DBObject
	{
		internal ObjectId OwnerObjectId;
		internal List<PropertyDefinition> Properties;
		internal List<object> Values;

		public ObjectId PropertySetDefinition { get; internal set; }

		public int PropertyNameToId(string name)
		{
			int id = Properties.FindIndex(p => p.Name == name);
			return id >= 0 ? id : throw new ArgumentException("No property named " + name);
		}

		public object GetAt(int id) => Values[id];

		/// <summary>The value is converted to the property's data type; a value that does not convert throws.</summary>
		public void SetAt(int id, object value)
		{
			var converted = Convert(Properties[id].DataType, value);
			NoteWrite();
			Values[id] = converted;
		}

		internal static object Convert(DataType type, object value)
		{
			switch (type)
			{
				case DataType.Integer: return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
				case DataType.TrueFalse: return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
				default: return System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
			}
		}
	}

	public static class PropertyDataServices
	{
		public static void AddPropertySet(DBObject dbObj, ObjectId propertySetDefinitionId)
		{
			var db = dbObj.Database ?? throw new ArgumentException("The object is not in a drawing");
			var definition = db.GetLive(propertySetDefinitionId) as PropertySetDefinition ?? throw new ArgumentException("Not a property set definition");
			if (!definition.AppliesTo(dbObj))
				throw new ArgumentException("The property set definition does not apply to " + dbObj.GetType().Name);
			if (GetSets(dbObj).Any(s => s.PropertySetDefinition == propertySetDefinitionId))
				throw new ArgumentException("The object already has this property set");
			var properties = definition.Definitions.Cast<PropertyDefinition>().ToList();
			db.AddObject(new PropertySet
			{
				OwnerObjectId = dbObj.ObjectId,
				PropertySetDefinition = propertySetDefinitionId,
				Properties = properties,
				Values = properties.Select(p => p.DefaultData == null ? (p.DataType == DataType.Text ? "" : PropertySet.Convert(p.DataType, 0)) : PropertySet.Convert(p.DataType, p.DefaultData)).ToList(),
			});
		}

		public static ObjectIdCollection GetPropertySets(DBObject dbObj) => new ObjectIdCollection(GetSets(dbObj).Select(s => s.ObjectId).ToArray());

		static IEnumerable<PropertySet> GetSets(DBObject dbObj) =>
			dbObj.Database == null ? Enumerable.Empty<PropertySet>() : dbObj.Database.Objects.OfType<PropertySet>().Where(s => s.OwnerObjectId == dbObj.ObjectId);
	}
}
