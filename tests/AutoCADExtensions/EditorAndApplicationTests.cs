/*
 * Tests editor prompts, the transient point monitor, geometry helpers, application helpers and the
 * link manager against fresh drawings. Prompts get their answers from Drawing.Answer, and console
 * output is read through Drawing.Output. A script holds one answer per line: a prompt that rejects
 * an answer reads the next line, and an empty script ends input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoCAD.Extensions.ApplicationServices;
using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.EditorInput;
using AutoCAD.Extensions.Geometry;
using AutoCAD.Extensions.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using NLog;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests.AutoCADExtensions
{
	[Collection("Drawing")]
	public class EditorAndApplicationTests
	{
		[Fact]
		public void GetEntityId_RejectsOtherClasses_AndFallsBackOnEnter()
		{
			var ed = Drawing.New().Editor;
			var line = Drawing.Line(0, 0, 1, 0);
			var circle = Drawing.Circle(0, 0, 1);
			string H(ObjectId id) => id.Handle.ToString();
			// "ZZ" is no handle and the circle has the wrong class, so both are rejected and
			// prompted again; the line's handle followed by "@0.5,0" gives the picked point
			// (0.5,0,0).
			var picked = Drawing.Answer($"ZZ\n{H(circle)}\n{H(line)}@0.5,0\n", () => ed.GetEntityId<Line>("Line", null));
			Assert.Equal((PromptStatus.OK, line, new Point3d(0.5, 0, 0)), (picked.Status, picked.PickedEntity, picked.PickedPoint));
			// On Enter the fallback's id is used; a fallback returning the null id gives
			// PromptStatus.None, and end of input gives Cancel even with a fallback.
			Assert.Equal(line, Drawing.Answer("\n", () => ed.GetEntityId<Line>("Line", () => line)).PickedEntity);
			Assert.Equal(PromptStatus.None, Drawing.Answer("\n", () => ed.GetEntityId<Line>("Line", () => ObjectId<Line>.Null)).Status);
			Assert.Equal(PromptStatus.Cancel, Drawing.Answer("", () => ed.GetEntityId<Line>("Line", () => line)).Status);
			// typeof(Circle) narrows the accepted classes within Curve.
			Assert.Equal(circle.TheId, Drawing.Answer(H(circle) + "\n", () => ed.GetEntityId<Curve>("Curve", null, typeof(Circle))).PickedEntity.TheId);
		}

		[Fact]
		public void GetSelectionIds_FiltersByClass()
		{
			var ed = Drawing.New().Editor;
			var line = Drawing.Line(0, 0, 1, 0);
			var circle = Drawing.Circle(0, 0, 1);
			// "ALL" selects both entities, and only the line passes the Line filter.
			Assert.Equal(new[] { line }, Drawing.Answer("ALL\n", () => ed.GetSelectionIds<Line>("Lines").ToArray()));
			Assert.Equal(new ObjectId[] { circle }, Drawing.Answer($"{line.TheId.Handle} {circle.TheId.Handle}\n", () => ed.GetSelectionIds<Curve>("Curves", typeof(Circle)).Select(i => i.TheId).ToArray()));
			Assert.Empty(Drawing.Answer("\n", () => ed.GetSelectionIds<Curve>("Curves").ToArray()));
			// Passing the generic type itself as a class filter throws ArgumentException, and a
			// class that is not a Curve throws InvalidCastException.
			Assert.Throws<ArgumentException>(() => ed.GetSelectionIds<Curve>("Curves", typeof(Curve)));
			Assert.Throws<InvalidCastException>(() => ed.GetSelectionIds<Curve>("Curves", typeof(DBText)));
		}

		[Theory]
		[InlineData("7\n", PromptStatus.OK, 7u)]
		[InlineData("x\n99\n0\n5\n", PromptStatus.OK, 5u)]
		[InlineData("fast\n", PromptStatus.Keyword, 3u)]
		[InlineData("a\n5\n", PromptStatus.OK, 5u)]
		[InlineData("\n", PromptStatus.None, 3u)]
		[InlineData("50\n", PromptStatus.Cancel, 3u)]
		public void GetUInt_ReadsNumbersWithinLimitsOrKeywords(string script, PromptStatus status, uint value)
		{
			var ed = Drawing.New().Editor;
			// Limits 1 to 10 with default 3: "x", 99 and 0 are rejected before 5 is taken; "fast"
			// matches the keyword and leaves Value at 3; "50" is rejected, then input ends and
			// gives Cancel.
			var options = new PromptUIntOptions("Count") { LowerLimit = 1, UpperLimit = 10, DefaultValue = 3 };
			options.Keywords.Add("Fast", "Fast", "Fast", true, true);
			var result = Drawing.Answer(script, () => ed.GetUInt(options));
			Assert.Equal((status, value), (result.Status, result.Value));
		}

		[Fact]
		public void TransientPointMonitor_FollowsThePointerUntilDisposed()
		{
			var ed = Drawing.New().Editor;
			var rubberBand = new Line(Point3d.Origin, Point3d.Origin);
			var transients = TransientManager.CurrentTransientManager;
			using (new TransientPointMonitor(ed, rubberBand, p => rubberBand.EndPoint = p))
			{
				var result = Drawing.Answer("3,4\n", () => ed.GetPoint(new PromptPointOptions("To")));
				Assert.Equal(new Point3d(3, 4, 0), result.Value);
				Assert.Equal(new Point3d(3, 4, 0), rubberBand.EndPoint);
				// One point read means one update of the transient.
				Assert.Equal(1, transients.Transients.Single(t => t.Drawable == rubberBand).Updates);
			}
			// Disposing removes the transient and stops following the pointer, so the end point
			// stays at (3,4,0).
			Assert.DoesNotContain(transients.Transients, t => t.Drawable == rubberBand);
			Drawing.Answer("5,5\n", () => ed.GetPoint(new PromptPointOptions("To")));
			Assert.Equal(new Point3d(3, 4, 0), rubberBand.EndPoint);
		}

		[Fact]
		public void Geometry_PlaneCrossingExtentsAndZoom()
		{
			var doc = Drawing.New();
			var crossing = new Line(new Point3d(0, 0, -1), new Point3d(2, 2, 1));
			// The line runs from z=-1 to z=1 and crosses z=0 at its midpoint (1,1,0); the plane at
			// z=5 is never reached.
			Assert.Equal(new Point3d(1, 1, 0), new Plane(Point3d.Origin, Vector3d.ZAxis).IntersectWith(crossing).Cast<Point3d>().Single());
			Assert.Empty(new Plane(new Point3d(0, 0, 5), Vector3d.ZAxis).IntersectWith(crossing).Cast<Point3d>());
			// The 2d distance ignores z, so offsets of 3 and 4 give 5.
			Assert.Equal(5, new Point3d(0, 0, 0).Distance2dTo(new Point3d(3, 4, 10)));
			Assert.Equal(new Point3d(1, 2, 3), Point3dExtensions.Centroid(Point3d.Origin, new Point3d(2, 4, 6)));
			// (0,-2) points along negative y, 1.5π from the x axis; z is ignored.
			Assert.Equal(Math.PI * 1.5, new Vector3d(0, -2, 1).GetAngle2d(), 12);
			// away from the origin, so the origin must not be part of the extents
			var ids = new ObjectId[] { Drawing.Line(5, 5, 10, 9), Drawing.Circle(10, 9, 1), ObjectId.Null };
			// The line spans (5,5)-(10,9) and the circle (9,8)-(11,10), giving extents
			// (5,5)-(11,10), while the null id adds nothing; the view is then centred at (8,7.5)
			// with width 6 and height 5.
			var extents = doc.Editor.ZoomTo(ids);
			Assert.Equal((new Point3d(5, 5, 0), new Point3d(11, 10, 0)), (extents.MinPoint, extents.MaxPoint));
			Assert.Equal((new Point2d(8, 7.5), 6.0, 5.0), (doc.Editor.CurrentView.CenterPoint, doc.Editor.CurrentView.Width, doc.Editor.CurrentView.Height));
			// A null list gives an empty Extents3d.
			Assert.True(doc.Editor.ZoomTo(null).IsEqualTo(new Extents3d()));
			Assert.True(doc.Database.GetModelSpaceExtents().IsEqualTo(extents));
		}

		[Fact]
		public void ApplicationHelpers_ReportThemeWorkloadsAndWriteExceptions()
		{
			var doc = Drawing.New();
			// COLORTHEME 1 reads as not dark, 0 as dark.
			Application.SetSystemVariable("COLORTHEME", (short)1);
			Assert.False(ApplicationExtensions.IsDarkTheme);
			Application.SetSystemVariable("COLORTHEME", (short)0);
			Assert.True(ApplicationExtensions.IsDarkTheme);
			Assembly.Load("AeccDbMgd"); // the civil extension is loaded, as in the host with Civil
			Assert.Equal(AutoCADWorkloads.Civil, ApplicationExtensions.AvailableWorkloads);
			string output = Drawing.Output(() =>
			{
				// The output holds the exception's type and its message with the braces unchanged,
				// and it ends with the EditorWriteLine text, so the logger's HandleException adds
				// nothing to the console.
				doc.HandleException(() => throw new InvalidOperationException("no {way}"));
				DocumentExtensions.EditorWriteLine("done");
				LogManager.CreateNullLogger().HandleException(() => throw new Exception(), "logged");
			});
			Assert.Contains("InvalidOperationException: no {way}", output);
			Assert.EndsWith("done\n", output);
		}

		/// <summary>Remembers the targets it was asked to update.</summary>
		private class Links : LinkManager
		{
			public Links(Document document) : base(document, "TestLinks", null) { }
			public List<ObjectId> Updated { get; } = new List<ObjectId>();
			protected override void UpdateLinkedEntities(IEnumerable<ObjectId> tos) => Updated.AddRange(tos);
		}

		[Fact]
		public void LinkManager_UpdatesAfterCommands_AndKeepsLinksAcrossSaveAndReload()
		{
			var doc = Drawing.New();
			// The factory makes one Links per document, which Get fetches.
			DocumentEventHandlers.Register(d => new Links(d));
			var links = DocumentEventHandlers.Get<Links>(doc);
			ObjectId from = Drawing.Line(0, 0, 1, 0), to = Drawing.Line(0, 1, 1, 1), gone = Drawing.Circle(0, 0, 1);
			links.Link(from, to);
			// gone is a target of both from and to, so erasing it must drop two links.
			links.Link(from, gone);
			links.Link(to, gone);
			TransactionHelper.Wrap(ta => ((Line)ta.GetObject(to, OpenMode.ForWrite)).EndPoint = new Point3d(2, 1, 0));
			TransactionHelper.Wrap(ta => ((Line)ta.GetObject(from, OpenMode.ForWrite)).EndPoint = new Point3d(2, 0, 0));
			new ObjectId<Circle>(gone).DeleteObject();
			Assert.Equal(new[] { to }, links.GetLinkedObjects(from));
			// undoing the erase brings its links back
			TransactionHelper.Wrap(ta => ta.GetObject(gone, OpenMode.ForWrite, true).Erase(false));
			Assert.Equal((true, true), (links.GetLinkedObjects(from).Contains(gone), links.GetLinkedObjects(to).Contains(gone)));
			new ObjectId<Circle>(gone).DeleteObject();
			string file = Drawing.TempPath();
			doc.Database.SaveAs(file, DwgVersion.Current);
			links.Unlink(to);
			// Ending a command runs the update, which here reaches UpdateLinkedEntities with to as
			// its only target; Unlink(to) has left from's link to to in place.
			doc.RaiseCommandEnded("MOVE");
			Assert.Equal(new[] { to }, links.Updated);
			Assert.Equal(new[] { to }, links.GetLinkedObjects(from));

			doc.Database.SaveAs(file, DwgVersion.Current);
			Application.DocumentManager.Close(doc);
			// Closing the drawing drops its manager, so Get throws KeyNotFoundException.
			Assert.Throws<KeyNotFoundException>(() => DocumentEventHandlers.Get<Links>(doc));
			var reopened = Drawing.Open(file);
			// The links are read back from the saved file and resolve by handle to ids of the
			// reopened database.
			var reloaded = DocumentEventHandlers.Get<Links>(reopened).GetLinkedObjects(reopened.Database.GetObjectId(false, from.Handle, 0));
			Assert.Equal(new[] { to.Handle }, reloaded.Select(id => id.Handle));
			Assert.Same(reopened.Database, reloaded.Single().Database);
		}
	}
}
