namespace AutoCAD.Extensions.EditorInput.Enums;

/// <summary>
/// The prompt states that the pickers compare a result's Status with, by name, for files that do not
/// import the editor namespace of the host.
/// </summary>
public static class PromptStatus
{
  public const Autodesk.AutoCAD.EditorInput.PromptStatus OK = Autodesk.AutoCAD.EditorInput.PromptStatus.OK;
}
