using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Linq;

namespace AutoCAD.Extensions.DatabaseServices
{
	public static class TextStyleExtensions
	{
		/// <summary>
		/// Retrieves all non-anonymous text style table records in the given database and returns them
		/// as a list of objectIds, sorted by name.
		/// </summary>
		/// <param name="db">The database to search for text styles</param>
		public static List<ObjectId<TextStyleTableRecord>> GetAllTextStyleIds(this Database db)
		{
			// Reuses an active transaction if there is one. Records with blank or whitespace names
			// are skipped, and only ids leave the transaction, never the opened records.
			return TransactionHelper.Wrap(db, ta => ((TextStyleTable)ta.GetObject(db.TextStyleTableId, OpenMode.ForRead))
				.Cast<ObjectId>()
				.Select(id => (TextStyleTableRecord)ta.GetObject(id, OpenMode.ForRead))
				.Where(ts => !string.IsNullOrWhiteSpace(ts.Name))
				.OrderBy(ts => ts.Name)
				.Select(ts => new ObjectId<TextStyleTableRecord>(ts.ObjectId)).ToList());
		}
	}
}
