// Stand-in for the host's documents and core application (Autodesk.AutoCAD.ApplicationServices, .Core.Application) and HostApplicationServices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
	public sealed class Document
	{
		internal Document(Database database, string name)
		{
			Database = database;
			Name = name;
			Editor = new Editor(this);
		}

		public Database Database { get; }
		public Editor Editor { get; }
		public string Name { get; internal set; }
		public TransactionManager TransactionManager => Database.TransactionManager;
		internal int LockCount { get; set; }

		public event CommandEventHandler CommandEnded;

		/// <summary>
		/// Unlike AutoCAD, where the lock keeps other access out of the document until it is
		/// disposed, this stub only raises a counter and blocks nothing.
		/// </summary>
		public DocumentLock LockDocument() => new DocumentLock(this);

		/// <summary>
		/// The name argument is dropped here: the event args carry no command name, unlike
		/// AutoCAD's CommandEventArgs, which exposes GlobalCommandName.
		/// </summary>
		internal void RaiseCommandEnded(string name) => CommandEnded?.Invoke(this, new CommandEventArgs());

		public override string ToString() => Name;
	}

	/// <summary>Counts the locks held on the document while it is not disposed.</summary>
	public sealed class DocumentLock : IDisposable
	{
		private Document document;

		internal DocumentLock(Document document)
		{
			this.document = document;
			document.LockCount++;
		}

		public void Dispose()
		{
			if (document != null)
				document.LockCount--;
			document = null;
		}
	}

	public class CommandEventArgs : EventArgs
	{
		internal CommandEventArgs() { }
	}

	public delegate void CommandEventHandler(object sender, CommandEventArgs e);

	public class DocumentCollectionEventArgs : EventArgs
	{
		public Document Document { get; }
		internal DocumentCollectionEventArgs(Document document) => Document = document;
	}

	public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

	public sealed class DocumentCollection : IEnumerable
	{
		private readonly List<Document> documents = new List<Document>();

		internal DocumentCollection() { }

		public int Count => documents.Count;

		public Document MdiActiveDocument { get; set; }

		public Document CurrentDocument => MdiActiveDocument;

		public event DocumentCollectionEventHandler DocumentCreated;
		public event DocumentCollectionEventHandler DocumentToBeDestroyed;

		public IEnumerator GetEnumerator() => documents.ToList().GetEnumerator();

		/// <summary>
		/// Opens the drawing file at path (a new drawing when there is no such file) and makes it the
		/// active document and the working database.
		/// </summary>
		internal Document Open(string path)
		{
			var database = new Database(!File.Exists(path), false);
			if (File.Exists(path))
				database.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, true, "");
			var document = new Document(database, Path.GetFullPath(path));
			documents.Add(document);
			DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
			Activate(document);
			return document;
		}

		internal void Activate(Document document)
		{
			MdiActiveDocument = document;
			HostApplicationServices.WorkingDatabase = document?.Database;
		}

		/// <summary>Closes without saving; another open document becomes active.</summary>
		internal void Close(Document document)
		{
			DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(document));
			documents.Remove(document);
			if (MdiActiveDocument == document)
				Activate(documents.LastOrDefault());
		}
	}
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
	public static class Application
	{
		/// <summary>
		/// Only COLORTHEME is known to this stub, while AutoCAD has a great many system variables,
		/// so every other name throws here.
		/// </summary>
		private static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
		{
			["COLORTHEME"] = (short)0,
		};

		public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

		public static object GetSystemVariable(string name)
			=> systemVariables.TryGetValue(name, out object value) ? value : throw new Runtime.Exception(ErrorStatus.InvalidInput, $"eInvalidInput: unknown system variable {name}");

		/// <summary>The value must have the variable's type (COLORTHEME is a short).</summary>
		public static void SetSystemVariable(string name, object value)
		{
			if (!systemVariables.TryGetValue(name, out object old) || old.GetType() != value?.GetType())
				throw new Runtime.Exception(ErrorStatus.InvalidInput, $"eInvalidInput: {name}");
			systemVariables[name] = value;
		}
	}
}

namespace Autodesk.AutoCAD.DatabaseServices
{
	public abstract class HostApplicationServices
	{
		public static HostApplicationServices Current { get; } = new Services();

		public static Database WorkingDatabase { get; set; }

		/// <summary>The path itself when the file exists, else the file name in the drawing's folder or the current folder.</summary>
		public virtual string FindFile(string fileName, Database database, FindFileHint hint)
		{
			// The hint is ignored here, and only these three places are searched, not AutoCAD's
			// support paths.
			var candidates = new List<string> { fileName };
			if (!string.IsNullOrEmpty(database?.Filename))
				candidates.Add(Path.Combine(Path.GetDirectoryName(database.Filename), Path.GetFileName(fileName)));
			candidates.Add(Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileName(fileName)));
			return candidates.Where(File.Exists).Select(Path.GetFullPath).FirstOrDefault()
				?? throw new Runtime.Exception(ErrorStatus.FileNotFound, $"eFileNotFound: {fileName}");
		}

		private sealed class Services : HostApplicationServices { }
	}
}
