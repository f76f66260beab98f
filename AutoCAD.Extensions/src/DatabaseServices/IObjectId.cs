/*
 * Typed view of a database object id: it exposes the null state, the raw id and the object opened
 * in several modes, and it can erase the object.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace AutoCAD.Extensions.DatabaseServices
{
	/// <summary>
	/// Because T is declared out, the interface is covariant, so an IObjectId&lt;Line&gt; can be
	/// used where an IObjectId&lt;Entity&gt; is expected.
	/// </summary>
	public interface IObjectId<out T> where T : DBObject
	{
		bool IsNull { get; }
		T Object { get; }

		[Obsolete($"Use {nameof(TheId)} instead. Obsolete since 08th June 2023.")]
		ObjectId OId { get; set; }

		ObjectId TheId { get; set; }

		public void DeleteObject();
		T GetObject(OpenMode openMode);
		T GetObject(Transaction ta, OpenMode openMode);
		T GetObject(OpenMode openMode, bool openErased);
		T GetObject(OpenMode openMode, bool openErased, bool forceOpenOnLockedLayer);
	}
}
