// Stand-in for the host's application class of its UI assembly (Autodesk.AutoCAD.ApplicationServices.Application).
using System.Windows;

namespace Autodesk.AutoCAD.ApplicationServices
{
	public static class Application
	{
		public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

		public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);

		public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);

		/// <summary>Shows the window modally (needs a WPF display; it can't open under Mono).</summary>
		public static bool? ShowModalWindow(Window formToShow) => formToShow.ShowDialog();
	}
}
