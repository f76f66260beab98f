using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TypedValue = Autodesk.AutoCAD.DatabaseServices.TypedValue;

namespace AutoCAD.Extensions.DatabaseServices
{
	/// <summary>
	/// XData is read into one flat TypedValue list per registered application name.
	/// </summary>
	[Obsolete("Use ExtensionDictionary instead.")]
	public static class XDataExtensions
	{
		/// <summary>
		/// Ensures a RegApp with name applicationName to be put in RegAppTable of the given database
		/// </summary>
		public static void EnsureXDataApplicationName(this Database db, string applicationName)
		{
			TransactionHelper.Wrap(db, ta =>
			{
				// ObjectId.GetObject uses the top transaction, which is the one Wrap started or
				// reused.
				RegAppTable regAppTable = (RegAppTable)db.RegAppTableId.GetObject(OpenMode.ForRead);

				// Ensure the Reg App exists
				if (!regAppTable.Has(applicationName))
				{
					// Write access is taken only when a name is added, so existing names need read
					// access only.
					regAppTable.UpgradeOpen();
					RegAppTableRecord rat = new RegAppTableRecord { Name = applicationName };
					regAppTable.Add(rat);
					// The record is added to the table before it is registered with the
					// transaction.
					ta.AddNewlyCreatedDBObject(rat, true);
				}
			});
		}

		/// <summary>
		/// The object must already be open. Only this application's entry is replaced, and all
		/// other applications' data is written back unchanged.
		/// </summary>
		public static void SetXData(this DBObject obj, string applicationName, ApplicationXData xdata)
		{
			obj.Database.EnsureXDataApplicationName(applicationName);
			obj.UpgradeOpen();

			XDataDictionary xDic = GetXData(obj);
			xDic[applicationName] = xdata;

			obj.XData = xDic.ToXData();
		}

		/// <summary>
		/// Reads through GetXData, then writes in a new transaction, which nests if one is already
		/// active.
		/// </summary>
		public static void AddOrUpdateXData(this ObjectId objectId, string applicationName, string key, TypedValue value)
		{
			objectId.Database.EnsureXDataApplicationName(applicationName);

			XDataDictionary xDic = objectId.GetXData();

			ApplicationXData xDataOfApplication = xDic.ContainsKey(applicationName) ? xDic[applicationName] : new ApplicationXData();
			xDataOfApplication.AddOrUpdate(key, value);

			xDic[applicationName] = xDataOfApplication;

			using (Transaction ta = objectId.Database.TransactionManager.StartTransaction())
			{
				DBObject obj = ta.GetObject(objectId, OpenMode.ForWrite);
				obj.XData = xDic.ToXData();
				ta.Commit();
			}
		}

		public static XDataDictionary GetXData(this ObjectId objectId)
		{
			return TransactionHelper.Wrap(ta =>
			{
				using DBObject obj = ta.GetObject(objectId, OpenMode.ForRead);
				return new XDataDictionary(obj.XData);
			});
		}

		public static XDataDictionary GetXData(this DBObject obj)
		{
			return new XDataDictionary(obj.XData);
		}

		public static ApplicationXData GetXData(this ObjectId objectId, string applicationName)
		{
			return (objectId.GetXData().TryGetValue(applicationName, out ApplicationXData val)) ? val : new ApplicationXData();
		}

		public static ApplicationXData GetXData(this DBObject obj, string applicationName)
		{
			return (obj.GetXData().TryGetValue(applicationName, out ApplicationXData val)) ? val : new ApplicationXData();
		}

		public static object GetXData(this ObjectId objectId, string applicationName, string key)
		{
			// GetXData(applicationName) never returns null. A missing key yields null from the
			// indexer.
			return objectId.GetXData(applicationName)?[key];
		}

		public static object GetXData(this DBObject obj, string applicationName, string key)
		{
			return obj.GetXData(applicationName)?[key];
		}

		public static T GetXData<T>(this ObjectId objectId, string applicationName, string key)
		{
			// For a value type, unboxing null throws NullReferenceException. For example, a
			// missing key read as int gives 0.
			try
			{
				return (T)objectId.GetXData(applicationName, key);
			}
			catch (Exception ex) when (ex is InvalidCastException || ex is NullReferenceException) //if not found or the value hasn't the right type, returns the default value
			{
				return default;
			}
		}

		public static T GetXData<T>(this DBObject obj, string applicationName, string key)
		{
			try
			{
				return (T)obj.GetXData(applicationName, key);
			}
			catch (Exception ex) when (ex is InvalidCastException || ex is NullReferenceException) //if not found or the value hasn't the right type, returns the default value
			{
				return default;
			}
		}
	}

	[Obsolete("Use ExtensionDictionary instead.")]
	public class XDataDictionary : Dictionary<string, ApplicationXData>
	{
		/// <summary>
		/// A null buffer gives an empty dictionary. Each app name record sets the current
		/// application and a fresh list, "{" starts a fresh list, and "}" stores it under that name,
		/// so records of an application without braces are not read. A repeated application name
		/// throws ArgumentException.
		/// </summary>
		public XDataDictionary(ResultBuffer rb)
		{
			if (rb == null)
				return;

			string lastRegApp = string.Empty;
			ApplicationXData xDataOfApplication = new ApplicationXData();

			foreach (TypedValue item in rb)
			{
				switch (item.TypeCode)
				{
					case (int)DxfCode.ExtendedDataRegAppName:
						lastRegApp = (string)item.Value;
						xDataOfApplication = new ApplicationXData();
						break;

					case (int)DxfCode.ExtendedDataControlString:
						switch ((string)item.Value)
						{
							case "{":
								xDataOfApplication = new ApplicationXData();
								break;

							case "}":
								Add(lastRegApp, xDataOfApplication);
								break;
						}
						break;

					default:
						xDataOfApplication.Add(item);
						break;
				}
			}
		}

		/// <summary>
		/// Generate a XData Result Buffer from the most recent state of the class
		/// </summary>
		public ResultBuffer ToXData()
		{
			// ToXData writes every entry in the brace form the constructor reads. For example, APP
			// with key "k" and value 5 becomes: app name APP, "{", "k", 5, "}".
			ResultBuffer rb = new ResultBuffer();

			foreach (KeyValuePair<string, ApplicationXData> element in this)
			{
				rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, element.Key));
				rb.Add(new TypedValue((int)DxfCode.ExtendedDataControlString, "{"));
				foreach (TypedValue td in element.Value)
				{
					rb.Add(td);
				}
				rb.Add(new TypedValue((int)DxfCode.ExtendedDataControlString, "}"));
			}
			return rb;
		}
	}

	[Obsolete("Use ExtensionDictionary instead.")]
	public class ApplicationXData : List<TypedValue>
	{
		public ApplicationXData()
		{ }

		public ApplicationXData(IEnumerable<TypedValue> values) : base(values)
		{ }

		/// <summary>
		/// Entries are flat pairs: a key string followed by its value record. Returns null when the
		/// key is missing or is the last record.
		/// </summary>
		public object this[string key]
		{
			get
			{
				if (tryGetKeyRecord(key, out TypedValue keyRecord))
				{
					int index = IndexOfKey(keyRecord);
					return Count <= index + 1 ? null : this[index + 1].Value;
				}
				return null;
			}
		}

		private bool tryGetKeyRecord(string key, out TypedValue value)
		{
			if (HasKey(key))
			{
				// Only key records are searched, so a value with the key's text is not taken for it.
				value = KeyRecords.SingleOrDefault(tv => (tv.Value as string) == key);
				return true;
			}
			value = default;
			return false;
		}

		/// <summary>
		/// Keys stand at the even positions, each followed by its value.
		/// </summary>
		private IEnumerable<TypedValue> KeyRecords => this.Where((tv, i) => i % 2 == 0);

		private int IndexOfKey(TypedValue key) => Enumerable.Range(0, Count).First(i => i % 2 == 0 && this[i].Equals(key));

		public void AddOrUpdate(string key, TypedValue value)
		{
			// An existing key keeps its position and only the following record is replaced. A new
			// key is appended as an ASCII string followed by the value.
			if (tryGetKeyRecord(key, out TypedValue keyRecord))
				this[IndexOfKey(keyRecord) + 1] = value;
			else
			{
				Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, key));
				Add(value);
			}
		}

		public bool HasKey(string key)
		{
			// Matches only key records, not a value that holds the same string.
			return KeyRecords.Any(tv => (tv.Value as string) == key);
		}
	}
}
