/*
 * Reports two facts about the running host: the workload, Civil when an assembly named AeccDbMgd
 * is loaded and Vanilla otherwise, and whether the COLORTHEME system variable is 0.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using System.Linq;

namespace AutoCAD.Extensions.ApplicationServices
{
	public static class ApplicationExtensions
	{
		public static AutoCADWorkloads AvailableWorkloads
		{
			get
			{
				if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name.Equals("AeccDbMgd", StringComparison.OrdinalIgnoreCase)))
					return AutoCADWorkloads.Civil;

				return AutoCADWorkloads.Vanilla;
			}
		}

		/// <summary>
		/// The system variable comes back as an object, and unboxing it to short throws
		/// InvalidCastException if it holds another type.
		/// </summary>
		public static bool IsDarkTheme => (short)Application.GetSystemVariable("COLORTHEME") == 0;
	}
}
