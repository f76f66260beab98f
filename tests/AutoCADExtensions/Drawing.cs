/*
 * Helpers for the tests: they open drawings by path, add lines and circles through the library's
 * Create, and swap the console streams so that a prompt reads its answers from a script and output
 * can be captured.
 */
using System;
using System.IO;
using AutoCAD.Extensions.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests.AutoCADExtensions
{
	/// <summary>Opens drawings as the host does, draws through the library, answers prompts from a script.</summary>
	internal static class Drawing
	{
		/// <summary>
		/// The GUID in "N" form makes each path unique, so every drawing gets its own file.
		/// </summary>
		internal static string TempPath(string extension = ".dwg") => Path.Combine(Path.GetTempPath(), "acx-" + Guid.NewGuid().ToString("N") + extension);

		internal static Document New() => Application.DocumentManager.Open(TempPath());

		internal static Document Open(string path) => Application.DocumentManager.Open(path);

		internal static ObjectId<Line> Line(double x1, double y1, double x2, double y2, string layer = "")
			=> EntityExtensions.Create<Line>(l => { l.StartPoint = new Point3d(x1, y1, 0); l.EndPoint = new Point3d(x2, y2, 0); }, layer);

		internal static ObjectId<Circle> Circle(double x, double y, double r, string layer = "")
			=> EntityExtensions.Create<Circle>(c => { c.Center = new Point3d(x, y, 0); c.Radius = r; }, layer);

		/// <summary>
		/// Console.In is restored in finally, even when the prompt throws; an empty script reads as
		/// immediate end of input.
		/// </summary>
		internal static T Answer<T>(string script, Func<T> prompt)
		{
			TextReader input = Console.In;
			Console.SetIn(new StringReader(script));
			try { return prompt(); }
			finally { Console.SetIn(input); }
		}

		/// <summary>
		/// Everything written to Console.Out while the action runs is returned as one string.
		/// </summary>
		internal static string Output(Action action)
		{
			TextWriter output = Console.Out;
			var writer = new StringWriter();
			Console.SetOut(writer);
			try { action(); }
			finally { Console.SetOut(output); }
			return writer.ToString();
		}
	}
}
