// Stand-in for the host's Civil application: the Civil document of the active drawing.
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace Autodesk.Civil.ApplicationServices
{
	public static class CivilApplication
	{
		public static CivilDocument ActiveDocument => CivilDocument.GetCivilDocument(Application.DocumentManager.MdiActiveDocument.Database);
	}
}
