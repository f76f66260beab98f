using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.Civil.DatabaseServices;

public static class PointDescriptionKeyExtensions
{
  /// <summary>
  /// The keys of every description key set of the database, set by set.
  /// </summary>
  public static IEnumerable<ObjectId<PointDescriptionKey>> GetAllPointDescriptionKeyIds(this Database db) =>
    db.Wrap(ta => PointDescriptionKeySetCollection.GetPointDescriptionKeySets(db)
      .Cast<ObjectId>()
      .SelectMany(setId =>
      {
        using var keySet = (PointDescriptionKeySet)ta.GetObject(setId, OpenMode.ForRead);
        // The inner ToArray reads the key ids while keySet is still open; a lazy Select would run
        // after the using has disposed it.
        return keySet.GetPointDescriptionKeyIds().Cast<ObjectId>().Select(id => new ObjectId<PointDescriptionKey>(id)).ToArray();
      })
      .ToArray());
}
