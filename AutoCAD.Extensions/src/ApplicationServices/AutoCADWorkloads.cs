/*
 * Flags enum of workloads in which Vanilla is the zero value, meaning no flag is set, and Civil is
 * the single bit 1.
 */
using System;

namespace AutoCAD.Extensions.ApplicationServices
{
	/// <summary>
	/// https://knowledge.autodesk.com/support/autocad/learn-explore/caas/CloudHelp/cloudhelp/2020/ENU/AutoCAD-Core/files/GUID-5E670298-59F9-4E2D-BD20-F31B40489623-htm.html
	/// </summary>
	[Flags]
	public enum AutoCADWorkloads
	{
		Vanilla = 0,

		Civil = 1
	}
}
