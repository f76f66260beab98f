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

public static class ProfileExtensions
{
  /// <summary>
  /// The profiles of every alignment of the document, alignment by alignment in the document's order.
  /// </summary>
  public static IEnumerable<ObjectId<Profile>> GetAllProfiles(this CivilDocument doc) =>
    doc.GetAlignmentIds().Cast<ObjectId>().SelectMany(id => new ObjectId<Alignment>(id).GetProfiles()).ToArray();

  /// <summary>
  /// Lets the user pick a profile of the alignment in the drawing or from the list of its profiles,
  /// shown by name; with a null alignment every profile of the active document is offered.
  /// </summary>
  public static PromptEntityIdResult<Profile> PickProfile(this ObjectId<Alignment> alignmentId, string message) =>
    Application.DocumentManager.CurrentDocument.Editor.GetEntityId(message,
      () => alignmentId.IsNull ? CivilApplication.ActiveDocument.GetAllProfiles() : alignmentId.GetProfiles(), "Name");
}
