// Stand-in for the host's runtime types (Autodesk.AutoCAD.Runtime): wrapper base, RX class tree, exceptions, command attribute.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AeccDbMgd")]
[assembly: InternalsVisibleTo("acmgd")]
[assembly: InternalsVisibleTo("Host")]
[assembly: InternalsVisibleTo("Tests")]

namespace Autodesk.AutoCAD.Runtime
{
	[Serializable]
	public class DisposableWrapper : IDisposable
	{
		// Objects stay readable after Dispose: in memory there is nothing to release.
		public void Dispose()
		{
			DeleteUnmanagedObject();
		}

		protected virtual void DeleteUnmanagedObject() { }
	}

	[Serializable]
	public class RXObject : DisposableWrapper
	{
		public static RXClass GetClass(Type type) => RXClass.Of(type);
	}

	/// <summary>One instance per .NET type; the tree mirrors the .NET class hierarchy.</summary>
	public class RXClass : RXObject
	{
		private static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();
		// DXF names of concrete classes whose name isn't the upper-case class name.
		private static readonly Dictionary<string, string> dxfNames = new Dictionary<string, string>
		{
			["DBText"] = "TEXT", ["AttributeDefinition"] = "ATTDEF", ["AttributeReference"] = "ATTRIB",
			["BlockReference"] = "INSERT", ["DBDictionary"] = "DICTIONARY",
			["LayerTableRecord"] = "LAYER", ["BlockTableRecord"] = "BLOCK_RECORD", ["TextStyleTableRecord"] = "STYLE",
			["LinetypeTableRecord"] = "LTYPE", ["RegAppTableRecord"] = "APPID", ["ViewTableRecord"] = "VIEW",
		};

		internal Type Type { get; }
		public string Name { get; }
		public string DxfName { get; }
		public RXClass MyParent => Type.BaseType == null || Type == typeof(RXObject) ? null : Of(Type.BaseType);

		private RXClass(Type type)
		{
			Type = type;
			string ns = type.Namespace ?? "";
			string prefix = ns.StartsWith("Autodesk.Civil") ? "AeccDb" : ns.StartsWith("Autodesk.Aec") ? "AecDb"
				: ns.EndsWith("GraphicsInterface") ? "AcGi" : ns.EndsWith("Runtime") ? "AcRx" : "AcDb";
			string name = type.Name == "DBObject" ? "Object" : type.Name.StartsWith("DB") ? type.Name.Substring(2) : type.Name;
			Name = type.Name == "RXObject" ? "AcRxObject" : prefix + name;
			// Abstract and base classes have no DXF name.
			if (type.IsAbstract || !typeof(DatabaseServices.DBObject).IsAssignableFrom(type)
				|| type.Name is "DBObject" or "Entity" or "Curve" or "SymbolTable" or "SymbolTableRecord" or "Feature")
				DxfName = "";
			else if (dxfNames.TryGetValue(type.Name, out string dxf))
				DxfName = dxf;
			else if (prefix == "AeccDb")
				DxfName = "AECC_" + System.Text.RegularExpressions.Regex.Replace(type.Name, "(?<=[a-z])(?=[A-Z])", "_").ToUpperInvariant();
			else
				DxfName = type.Name.ToUpperInvariant();
		}

		internal static RXClass Of(Type type)
		{
			lock (classes)
			{
				if (!classes.TryGetValue(type, out RXClass c))
					classes.Add(type, c = new RXClass(type));
				return c;
			}
		}

		public bool IsDerivedFrom(RXClass other) => other != null && other.Type.IsAssignableFrom(Type);

		public override string ToString() => Name;
	}

	/// <summary>
	/// Apart from OK and UndefinedLineType, the numbers here follow declaration order and are not
	/// the host's codes, so compare members rather than integers.
	/// </summary>
	public enum ErrorStatus
	{
		OK = 0,
		NotImplementedYet,
		InvalidInput,
		KeyNotFound,
		DuplicateKey,
		NullObjectId,
		WasErased,
		NotOpenForWrite,
		NoActiveTransactions,
		WrongDatabase,
		FileNotFound,
		RegappIdNotFound,
		InvalidKey,
		NotInDatabase,
		AlreadyInDb,
		BadDwgFile,
		NotApplicable,
		InvalidIndex,
		WrongObjectType,
		OnLockedLayer,
		NotOpenForRead,
		UndefinedLineType = 162,
	}

	public class Exception : System.Exception
	{
		public ErrorStatus ErrorStatus { get; }

		public Exception(ErrorStatus errorStatus) : this(errorStatus, "e" + errorStatus) { }

		public Exception(ErrorStatus errorStatus, string message) : base(message)
			=> ErrorStatus = errorStatus;
	}

	/// <summary>
	/// Only the global name is kept here; the host's attribute also has constructors taking a group
	/// name, a local name and command flags.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class CommandMethodAttribute : Attribute
	{
		public string GlobalName { get; }

		public CommandMethodAttribute(string globalName) => GlobalName = globalName;
	}
}
