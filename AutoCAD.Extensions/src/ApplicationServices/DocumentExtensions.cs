using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using NLog;
using System;
using System.Collections.Generic;

namespace AutoCAD.Extensions.ApplicationServices
{
	public static class DocumentExtensions
	{
		/// <summary>
		/// The transaction comes from the working database while modelSpaceId comes from db.
		/// Database defaults are applied first, so settings made by action override them.
		/// </summary>
		public static ObjectId<T> Create<T>(this Database db, Action<T> action) where T : Entity, new()
		{
			ObjectId modelSpaceId = SymbolUtilityServices.GetBlockModelSpaceId(db);

			return (ObjectId<T>)TransactionHelper.Wrap(ta =>
			{
				var modelSpace = (BlockTableRecord)modelSpaceId.GetObject(OpenMode.ForWrite);

				T ent = new T();
				ent.SetDatabaseDefaults();
				action.Invoke(ent);
				// The entity is appended to model space before being registered with the
				// transaction.
				ObjectId id = modelSpace.AppendEntity(ent);
				ta.AddNewlyCreatedDBObject(ent, true);
				return id;
			});
		}

		public static IDictionary<string, Layout> GetAllLayouts(this Document doc)
		{
			// Requires an active transaction. The returned layouts are open for read in it, keyed
			// by their dictionary names.
			TransactionHelper.Check(nameof(GetAllLayouts));

			var layoutdictionary = (DBDictionary)doc.Database.LayoutDictionaryId.GetObject(OpenMode.ForRead);
			var ret = new Dictionary<string, Layout>();
			foreach (var item in layoutdictionary)
				ret.Add(item.Key, (Layout)item.Value.GetObject(OpenMode.ForRead));

			return ret;
		}

		/// <summary>
		/// Writes out possible exceptions at the AutoCAD editor, if an exception is possible.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="action"></param>
		public static void HandleException(this Document doc, Action action)
		{
			// Every exception is written to the command line and swallowed, so the caller carries
			// on.
			try
			{
				action.Invoke();
			}
			catch (Exception ex)
			{
				doc.Editor.WriteMessage(ex.ToString() + "\n");
			}
		}

		/// <summary>
		/// Logs possible exceptions with the given logger.
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="action"></param>
		/// <param name="errorLogMessage"></param>
		public static void HandleException(this ILogger logger, Action action, string errorLogMessage)
		{
			// The exception is logged at error level and not rethrown.
			try
			{
				action.Invoke();
			}
			catch (Exception ex)
			{
				logger.Error(ex, errorLogMessage);
			}
		}

		/// <summary>
		/// Command-line output at the AutoCAD prompt.
		/// </summary>
		/// <param name="message"></param>
		public static void EditorWriteLine(string message)
			=> Application.DocumentManager.CurrentDocument.Editor.WriteMessage(message + "\n");
	}
}
