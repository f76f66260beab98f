using System.IO;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using AutoCAD.Extensions.Civil.DatabaseServices;
using Syleto.Import.CivilHelper;
using Syleto.Import.GraHelper;
using Syleto.Import.TraHelper;

namespace Syleto.Export;

/// <summary>
/// The command that starts the export: the user picks an alignment and one of its profiles, and
/// the track file (.TRA, named after the alignment) and the gradient file (.GRA, named after the
/// profile) are written into the drawing's folder.
/// </summary>
public class SyletoExportCommands
{
	[CommandMethod("SYLETOEXPORT")]
	public static void SyletoExport()
	{
		var alignment = AlignmentExtensions.PickAlignment("Select alignment:", false, FlaggedAlignmentType.All);
		if (alignment.Status != PromptStatus.OK)
			return;
		var profile = alignment.PickedEntity.PickProfile("Select profile:");
		if (profile.Status != PromptStatus.OK)
			return;

		var folder = DrawingHelper.GetDrawingDirectoryPath();
		var tra = new TraEntities(alignment.PickedEntity);
		var traFile = new FileInfo(Path.Combine(folder, tra.Name + ".TRA"));
		new Writer(traFile).WriteBinaryTraFile(tra);
		var graFile = new FileInfo(Path.Combine(folder, profile.PickedEntity.Object.Name + ".GRA"));
		new Writer(graFile).WriteBinaryGraFile(new GraEntities(profile.PickedEntity));

		var editor = Application.DocumentManager.MdiActiveDocument.Editor;
		editor.WriteMessage($"\n{traFile.FullName}\n{graFile.FullName}\n");
	}
}
