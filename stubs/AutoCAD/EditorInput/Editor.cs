// Stand-in for the host's command line (Autodesk.AutoCAD.EditorInput): prompts answered by the next line of standard input, messages to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.EditorInput
{
	public enum PromptStatus { None, Modeless, Other, OK, Keyword, Cancel, Error }

	/// <summary>
	/// Answers: an entity is picked by its handle (hex, e.g. "2A", optionally "2A@x,y,z" for the picked
	/// point); a selection is handles separated by blanks or "ALL"; a point is "x,y" or "x,y,z"; a keyword
	/// is its global or local name or an unambiguous start of it; an empty line is Enter; end of input or
	/// "*Cancel*" is Escape.
	/// </summary>
	public sealed class Editor
	{
		private const string CancelInput = "*Cancel*";

		internal Editor(Document document) => Document = document;

		public Document Document { get; }

		internal ViewTableRecord CurrentView { get; private set; }

		public event PointMonitorEventHandler PointMonitor;
		public event SelectionAddedEventHandler SelectionAdded;

		public void WriteMessage(string message, params object[] parameter)
			=> Console.Out.Write(parameter.Length == 0 ? message : string.Format(message, parameter));

		/// <summary>
		/// Only the center point, width and height are copied here, while the host's SetCurrentView
		/// applies the whole view record, including its view direction, target and twist.
		/// </summary>
		public void SetCurrentView(ViewTableRecord value)
			=> CurrentView = new ViewTableRecord { CenterPoint = value.CenterPoint, Width = value.Width, Height = value.Height };

		/// <summary>Shows the prompt and reads the answer; null for Escape.</summary>
		private string Read(PromptOptions options)
		{
			var visible = options.Keywords.Items.Where(k => k.Visible && k.Enabled).ToList();
			string keywords = options.AppendKeywordsToMessage && visible.Count > 0 ? " [" + string.Join("/", visible.Select(k => k.DisplayName)) + "]" : "";
			Console.Out.Write("\n" + options.Message + keywords + ": ");
			string line = Console.In.ReadLine();
			Console.Out.WriteLine(line ?? CancelInput);
			return line == null || line.Trim() == CancelInput ? null : line.Trim();
		}

		private static Keyword MatchKeyword(PromptOptions options, string text)
		{
			var enabled = options.Keywords.Items.Where(k => k.Enabled).ToList();
			var exact = enabled.FirstOrDefault(k => string.Equals(k.GlobalName, text, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, text, StringComparison.OrdinalIgnoreCase));
			if (exact != null || text.Length == 0)
				return exact;
			var starts = enabled.Where(k => k.LocalName.StartsWith(text, StringComparison.OrdinalIgnoreCase)).ToList();
			return starts.Count == 1 ? starts[0] : null;
		}

		private ObjectId ParseHandle(string text)
		{
			Database db = Document.Database;
			return long.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle) && db.TryGetObjectId(new Handle(handle)) is ObjectId id
				&& !id.IsNull && !id.IsErased ? id : ObjectId.Null;
		}

		private static bool TryParsePoint(string text, out Point3d point)
		{
			var parts = text.Split(',').Select(p => double.TryParse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
			point = parts.Length >= 2 && parts.Length <= 3 && !parts.Any(double.IsNaN) ? new Point3d(parts[0], parts[1], parts.Length == 3 ? parts[2] : 0) : Point3d.Origin;
			return parts.Length >= 2 && parts.Length <= 3 && !parts.Any(double.IsNaN);
		}

		public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

		public PromptEntityResult GetEntity(PromptEntityOptions options)
		{
			while (true)
			{
				string text = Read(options);
				if (text == null)
					return new PromptEntityResult(PromptStatus.Cancel, null, ObjectId.Null, Point3d.Origin);
				if (text.Length == 0 && options.AllowNone)
					return new PromptEntityResult(PromptStatus.None, "", ObjectId.Null, Point3d.Origin);
				if (MatchKeyword(options, text) is Keyword keyword)
					return new PromptEntityResult(PromptStatus.Keyword, keyword.GlobalName, ObjectId.Null, Point3d.Origin);
				string[] parts = text.Split('@');
				ObjectId id = ParseHandle(parts[0]);
				if (id.IsNull)
				{
					WriteMessage("\n*Invalid selection*");
					continue;
				}
				if (options.AllowedClasses.Count > 0 && !options.AllowedClasses.Any(a => a.Value ? id.ObjectClass.Type == a.Key : a.Key.IsAssignableFrom(id.ObjectClass.Type)))
				{
					WriteMessage("\n" + options.RejectMessage);
					continue;
				}
				// Without an "@" part the picked point is the origin in this stub, whereas the
				// host always reports the point where the pick box was placed.
				Point3d picked = parts.Length > 1 && TryParsePoint(parts[1], out Point3d p) ? p : Point3d.Origin;
				return new PromptEntityResult(PromptStatus.OK, "", id, picked);
			}
		}

		public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

		public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);

		public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
		{
			Console.Out.Write("\n" + (options.MessageForAdding ?? "Select objects") + ": ");
			string line = Console.In.ReadLine();
			Console.Out.WriteLine(line ?? CancelInput);
			if (line == null || line.Trim() == CancelInput)
				return new PromptSelectionResult(PromptStatus.Cancel, null);
			var ids = new List<ObjectId>();
			foreach (string token in line.Split(new[] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (token.Equals("ALL", StringComparison.OrdinalIgnoreCase))
					ids.AddRange((BlockTableRecord)Document.Database.GetLive(Document.Database.CurrentSpaceId) is BlockTableRecord space ? space.Cast<ObjectId>() : Enumerable.Empty<ObjectId>());
				else if (ParseHandle(token) is ObjectId id && !id.IsNull && Document.Database.GetLive(id) is Entity)
					ids.Add(id);
				else
					WriteMessage("\n*Invalid selection*");
			}
			ids = ids.Distinct().Where(id => filter == null || filter.Matches(Document.Database.GetLive(id))).ToList();
			var added = new SelectionAddedEventArgs(new SelectionSet(ids));
			// Raised once here with every object of the answer, whereas the host raises
			// SelectionAdded as objects are added during the prompt, so it can fire several times
			// per selection.
			SelectionAdded?.Invoke(this, added);
			ids = ids.Where((id, i) => !added.Removed.Contains(i)).ToList();
			return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
		}

		public PromptResult GetKeywords(PromptKeywordOptions options)
		{
			while (true)
			{
				string text = Read(options);
				if (text == null)
					return new PromptResult(PromptStatus.Cancel, null);
				if (text.Length == 0)
				{
					if (options.AllowNone)
						return new PromptResult(PromptStatus.None, "");
					WriteMessage("\nInvalid option keyword.");
					continue;
				}
				if (MatchKeyword(options, text) is Keyword keyword)
					return new PromptResult(PromptStatus.OK, keyword.GlobalName);
				if (options.AllowArbitraryInput)
					return new PromptResult(PromptStatus.OK, text);
				WriteMessage("\nInvalid option keyword.");
			}
		}

		/// <summary>A typed point passes the cursor there first, so the PointMonitor sees it.</summary>
		public PromptPointResult GetPoint(PromptPointOptions options)
		{
			while (true)
			{
				string text = Read(options);
				if (text == null)
					return new PromptPointResult(PromptStatus.Cancel, null, Point3d.Origin);
				if (text.Length == 0 && options.AllowNone)
					return new PromptPointResult(PromptStatus.None, "", Point3d.Origin);
				// Only absolute "x,y" or "x,y,z" is read; the host's relative "@dx,dy" and polar
				// "@d<a" entries go on here to the keyword tests and are otherwise rejected as
				// invalid points.
				if (TryParsePoint(text, out Point3d point))
				{
					PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(point)));
					return new PromptPointResult(PromptStatus.OK, "", point);
				}
				if (text.Length > 0 && MatchKeyword(options, text) is Keyword keyword)
					return new PromptPointResult(PromptStatus.Keyword, keyword.GlobalName, Point3d.Origin);
				if (text.Length > 0 && options.AllowArbitraryInput)
					return new PromptPointResult(PromptStatus.Keyword, text, Point3d.Origin);
				WriteMessage("\nInvalid point.");
			}
		}
	}

	public class PromptOptions
	{
		public PromptOptions(string message) => Message = message;

		public string Message { get; set; }
		public bool AppendKeywordsToMessage { get; set; }
		public KeywordCollection Keywords { get; } = new KeywordCollection();
	}

	public sealed class PromptEntityOptions : PromptOptions
	{
		public PromptEntityOptions(string message) : base(message) { }

		public bool AllowNone { get; set; }
		internal string RejectMessage { get; private set; } = "";
		/// <summary>Type and exact-match flag.</summary>
		internal List<KeyValuePair<Type, bool>> AllowedClasses { get; } = new List<KeyValuePair<Type, bool>>();

		public void SetRejectMessage(string message) => RejectMessage = message;

		public void AddAllowedClass(Type type, bool exactMatch)
		{
			if (RejectMessage.Length == 0)
				throw new Runtime.Exception(ErrorStatus.NotApplicable, "SetRejectMessage must be called before AddAllowedClass.");
			AllowedClasses.Add(new KeyValuePair<Type, bool>(type, exactMatch));
		}
	}

	public sealed class PromptKeywordOptions : PromptOptions
	{
		public PromptKeywordOptions(string message) : base(message) { }

		public bool AllowNone { get; set; }
		public bool AllowArbitraryInput { get; set; }
	}

	public sealed class PromptPointOptions : PromptOptions
	{
		public PromptPointOptions(string message) : base(message) { }

		public bool AllowNone { get; set; }
		public bool AllowArbitraryInput { get; set; }
	}

	public sealed class PromptSelectionOptions
	{
		public string MessageForAdding { get; set; }
	}

	public class Keyword
	{
		internal Keyword(string globalName, string localName, string displayName, bool visible, bool enabled)
		{
			GlobalName = globalName; LocalName = localName; DisplayName = displayName; Visible = visible; Enabled = enabled;
		}

		public string GlobalName { get; }
		public string LocalName { get; }
		public string DisplayName { get; }
		public bool Visible { get; }
		public bool Enabled { get; }
	}

	public sealed class KeywordCollection : IEnumerable
	{
		internal List<Keyword> Items { get; } = new List<Keyword>();

		public int Count => Items.Count;

		public void Add(string globalName) => Add(globalName, globalName, globalName, true, true);

		public void Add(string globalName, string localName, string displayName, bool visible, bool enabled)
			=> Items.Add(new Keyword(globalName, localName, displayName, visible, enabled));

		public IEnumerator GetEnumerator() => Items.GetEnumerator();
	}

	public class PromptResult
	{
		internal PromptResult(PromptStatus status, string stringResult)
		{
			Status = status;
			StringResult = stringResult;
		}

		public PromptStatus Status { get; }
		public string StringResult { get; }
	}

	public sealed class PromptEntityResult : PromptResult
	{
		internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId id, Point3d pickedPoint) : base(status, stringResult)
		{
			ObjectId = id;
			PickedPoint = pickedPoint;
		}

		public ObjectId ObjectId { get; }
		public Point3d PickedPoint { get; }
	}

	public sealed class PromptPointResult : PromptResult
	{
		internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult) => Value = value;

		public Point3d Value { get; }
	}

	public sealed class PromptSelectionResult : PromptResult
	{
		internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status, null) => Value = value;

		public SelectionSet Value { get; }
	}

	public class SelectedObject
	{
		internal SelectedObject(ObjectId id) => ObjectId = id;

		public ObjectId ObjectId { get; }
	}

	public class SelectionSet : IEnumerable
	{
		private readonly List<ObjectId> ids;

		internal SelectionSet(List<ObjectId> ids) => this.ids = ids;

		public int Count => ids.Count;
		public SelectedObject this[int index] => new SelectedObject(ids[index]);
		public ObjectId[] GetObjectIds() => ids.ToArray();
		public IEnumerator GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
	}

	/// <summary>
	/// DxfCode.Start (0) matches the class DXF names (a comma list); the "&lt;OR"/"OR&gt;" group that AutoCAD.Extensions builds around
	/// it holds that one condition, so the operators are passed over.
	/// </summary>
	public sealed class SelectionFilter
	{
		private readonly TypedValue[] values;

		public SelectionFilter(TypedValue[] value) => values = value;

		/// <summary>
		/// Only DxfCode.Start is understood here: any other group code, such as a layer condition,
		/// throws NotImplementedYet, whereas the host's filter accepts them. Names are compared
		/// whole and case-insensitively, so a host wildcard pattern such as "*LINE" matches no
		/// object here.
		/// </summary>
		internal bool Matches(DBObject obj) => values.Where(tv => tv.TypeCode != (short)DxfCode.Operator).All(tv => tv.TypeCode == (short)DxfCode.Start
			? ((string)tv.Value).Split(',').Contains(RXObject.GetClass(obj.GetType()).DxfName, StringComparer.OrdinalIgnoreCase)
			: throw new Runtime.Exception(ErrorStatus.NotImplementedYet, $"Selection filter code {tv.TypeCode}"));
	}

	public class SelectionAddedEventArgs : EventArgs
	{
		internal SelectionAddedEventArgs(SelectionSet added) => AddedObjects = added;

		public SelectionSet AddedObjects { get; }
		internal HashSet<int> Removed { get; } = new HashSet<int>();

		/// <summary>Drops the added object at index (indices keep referring to AddedObjects).</summary>
		public void Remove(int index) => Removed.Add(index);
	}

	public delegate void SelectionAddedEventHandler(object sender, SelectionAddedEventArgs e);

	public class InputPointContext
	{
		internal InputPointContext(Point3d point) => RawPoint = point;

		public Point3d RawPoint { get; }
	}

	public class PointMonitorEventArgs : EventArgs
	{
		internal PointMonitorEventArgs(InputPointContext context) => Context = context;

		public InputPointContext Context { get; }
	}

	public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);
}
