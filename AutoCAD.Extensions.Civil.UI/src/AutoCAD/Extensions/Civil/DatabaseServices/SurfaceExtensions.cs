using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.EditorInput;
using AutoCAD.Extensions.UI.EditorInput;

namespace AutoCAD.Extensions.Civil.DatabaseServices;

public static class SurfaceExtensions
{
  /// <summary>
  /// The document's surfaces whose kind passes allowedTypes, in the document's order.
  /// </summary>
  public static IEnumerable<ObjectId<Surface>> GetSurfaceIds(this CivilDocument doc, FlaggedSurfaceType allowedTypes) =>
    TransactionHelper.Wrap(ta => doc.GetSurfaceIds()
      .Cast<ObjectId>()
      .Select(id => new ObjectId<Surface>(id))
      .Where(id =>
      {
        using var surface = id.GetObject(ta);
        return allowedTypes.HasFlag(surface.GetFlagged());
      })
      .ToArray());

  /// <summary>
  /// A surface is a TIN surface or a grid surface.
  /// </summary>
  static FlaggedSurfaceType GetFlagged(this Surface surface) =>
    surface is TinSurface ? FlaggedSurfaceType.Tin : FlaggedSurfaceType.Grid;

  /// <summary>
  /// Lets the user pick a surface in the drawing or from the list of the allowed surfaces, shown by name.
  /// </summary>
  public static PromptEntityIdResult<Surface> PickSurface(string message, FlaggedSurfaceType allowedTypes) =>
    Application.DocumentManager.CurrentDocument.Editor.GetEntityId(message,
      () => CivilApplication.ActiveDocument.GetSurfaceIds(allowedTypes), "Name");
}
