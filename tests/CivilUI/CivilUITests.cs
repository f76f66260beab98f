/*
 * Tests the Civil helpers: alignment and profile queries, conversion between points and
 * station/offset, the text format of Station, picking from the command line, and the selector
 * classes that list and name styles, point groups, description keys, surfaces and profiles.
 * CivilDrawing builds alignments from fixed lines, profiles and corridors inside transactions, and
 * its Read runs a lambda in one so that tests can inspect opened objects. Prompts are answered
 * through Drawing.Answer with object handles as the typed text.
 */
using System;
using System.Globalization;
using System.Linq;
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.Civil.EditorInput;
using AutoCAD.Extensions.Civil.UI;
using AutoCAD.Extensions.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Tests.AutoCADExtensions;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests.CivilUI
{
	/// <summary>Draws Civil objects as a user would and answers prompts from a script.</summary>
	internal static class CivilDrawing
	{
		internal static Database New() => Drawing.New().Database;

		/// <summary>An alignment of fixed lines through the points x0,y0,x1,y1,...</summary>
		internal static ObjectId<Alignment> Alignment(string name, AlignmentType type, params double[] xy)
			=> TransactionHelper.Wrap(ta =>
			{
				ObjectId id = Autodesk.Civil.DatabaseServices.Alignment.Create(CivilApplication.ActiveDocument, name, ObjectId.Null, ObjectId.Null, ObjectId.Null, ObjectId.Null, type);
				var alignment = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
				// Each pair of neighbouring points becomes one fixed line: 0,0,100,0,100,100 gives
				// (0,0)-(100,0) and (100,0)-(100,100), and fewer than four numbers give none.
				for (int i = 2; i < xy.Length; i += 2)
					alignment.Entities.AddFixedLine(new Point3d(xy[i - 2], xy[i - 1], 0), new Point3d(xy[i], xy[i + 1], 0));
				return new ObjectId<Alignment>(id);
			});

		internal static ObjectId<Profile> Profile(string name, string alignmentName)
			=> Autodesk.Civil.DatabaseServices.Profile.CreateByLayout(name, CivilApplication.ActiveDocument, alignmentName, "0", "Standard", "Standard");

		internal static void Corridor(string name, params ObjectId<Alignment>[] baselines)
			=> TransactionHelper.Wrap(ta =>
			{
				var corridor = (Corridor)ta.GetObject(CivilApplication.ActiveDocument.CorridorCollection.Add(name), OpenMode.ForWrite);
				foreach (var id in baselines)
					corridor.Baselines.Add(name + id.TheId.Handle, id, ObjectId.Null);
			});

		internal static string Handle<T>(ObjectId<T> id) where T : DBObject => id.TheId.Handle.ToString();

		/// <summary>
		/// Read wraps a function in a transaction and returns its result, which is why callers that
		/// only assert return 0.
		/// </summary>
		internal static T Read<T>(Func<Transaction, T> read) => TransactionHelper.Wrap(read);
	}

	[Collection("Drawing")]
	public class AlignmentQueryTests
	{
		[Fact]
		public void GetAllAlignments_FiltersByTypeAndCorridor_DistinctAndSortedByName()
		{
			CivilDrawing.New();
			var b = CivilDrawing.Alignment("B", AlignmentType.Centerline, 0, 0, 100, 0);
			var a = CivilDrawing.Alignment("A", AlignmentType.Centerline, 0, 10, 100, 10);
			var r = CivilDrawing.Alignment("R", AlignmentType.Rail, 0, 20, 100, 20);
			var o = new ObjectId<Alignment>(Alignment.CreateOffsetAlignment("B-4", b, 4, ObjectId.Null));
			CivilDrawing.Corridor("C1", r, b);
			CivilDrawing.Corridor("C2", b);
			var doc = CivilApplication.ActiveDocument;

			// All alignments come sorted by name, with the offset "B-4" between B and R.
			Assert.Equal(new[] { a, b, o, r }, doc.GetAllAlignments(false, FlaggedAlignmentType.All));
			// The Centerline flag leaves out the offset and the rail alignment.
			Assert.Equal(new[] { a, b }, doc.GetAllAlignments(false, FlaggedAlignmentType.Centerline));
			// Only alignments used by a corridor count, and B, used by both corridors, appears
			// once.
			Assert.Equal(new[] { b, r }, doc.GetAllAlignments(true, FlaggedAlignmentType.All));
			Assert.Equal(new[] { r }, AlignmentExtensions.GetAllAlignmentsFromActiveDwg(true, FlaggedAlignmentType.Rail));
			// o is B's child offset; with true the list is empty.
			Assert.Equal(new[] { o }, b.GetChildOffsetAlignmentIds(false));
			Assert.Empty(b.GetChildOffsetAlignmentIds(true));
			// The selector lists the offsets of its base alignment.
			Assert.Equal(new[] { o }, new SelectOffsetAlignment { BaseAlignmentId = b }.ProvideItemsSource());
		}

		[Theory]
		[InlineData(AlignmentType.Offset, "Centerline, Offset", true)]
		[InlineData(AlignmentType.Rail, "Centerline", false)]
		public void IsAllowed_NeedsTheTypesBit(AlignmentType type, string allowed, bool expected)
			=> Assert.Equal(expected, type.IsAllowed((FlaggedAlignmentType)Enum.Parse(typeof(FlaggedAlignmentType), allowed)));

		[Fact]
		public void Profiles_OfOneAlignmentOrOfAll()
		{
			CivilDrawing.New();
			var a = CivilDrawing.Alignment("A", AlignmentType.Centerline, 0, 0, 100, 0);
			var b = CivilDrawing.Alignment("B", AlignmentType.Centerline, 0, 10, 100, 10);
			var pa = CivilDrawing.Profile("PA", "A");
			var pb = CivilDrawing.Profile("PB", "B");

			// a's profiles leave out b's, and the null alignment gives an empty list instead of
			// throwing.
			Assert.Equal(new[] { pa }, a.GetProfiles());
			Assert.Empty(ObjectId<Alignment>.Null.GetProfiles());
			Assert.Equal(new[] { pa, pb }, CivilApplication.ActiveDocument.GetAllProfiles());
			Assert.Equal(new[] { pb }, new SelectProfile { AlignmentId = b }.ProvideItemsSource());
			// Without an AlignmentId the selector lists every profile.
			Assert.Equal(new[] { pa, pb }, new SelectProfile().ProvideItemsSource());
		}

		/// <summary>Single entities give none; a spiral-arc-spiral laid between the two lines gives its three parts in travel order.</summary>
		[Fact]
		public void GetSubEntities_SplitsCompoundEntities_NotSingleOnes()
		{
			CivilDrawing.New();
			// Two lines meet at a right angle at (100,0); each is a single entity without parts.
			var a = CivilDrawing.Alignment("A", AlignmentType.Centerline, 0, 0, 100, 0, 100, 100);
			Assert.Equal(2, CivilDrawing.Read(ta => a.GetObject(ta).GetEntities().Count()));
			Assert.Empty(CivilDrawing.Read(ta => a.GetObject(ta).GetSubEntities().ToList()));

			CivilDrawing.Read(ta =>
			{
				var alignment = a.GetObject(ta, OpenMode.ForWrite);
				// The spiral-arc-spiral joins entities 1 and 2 and splits into three parts.
				alignment.Entities.AddFreeSCS(1, 2, 20, 10, SpiralParamType.Length, 30, false, SpiralType.Clothoid);
				var parts = alignment.GetSubEntities().ToList();
				Assert.Equal("Spiral Arc Spiral", string.Join(" ", parts.Select(p => p.SubEntityType)));
				var (first, last) = ((AlignmentLine)alignment.Entities.EntityAtId(1), (AlignmentLine)alignment.Entities.EntityAtId(2));
				// The spans chain first line, the three parts and last line; each must start at
				// the station and point where the one before ends, within 9 decimals and 1e-6.
				var spans = new[] { (first.StartStation, first.EndStation, first.StartPoint, first.EndPoint) }
					.Concat(parts.Select(p => (p.StartStation, p.EndStation, p.StartPoint, p.EndPoint)))
					.Append((last.StartStation, last.EndStation, last.StartPoint, last.EndPoint)).ToList();
				for (int i = 1; i < spans.Count; i++)
				{
					Assert.Equal(spans[i - 1].Item2, spans[i].Item1, 9);
					Assert.Equal(0, spans[i - 1].Item4.GetDistanceTo(spans[i].Item3), 6);
				}
				// The last line ends at the alignment's ending station.
				Assert.Equal(alignment.EndingStation, last.EndStation, 9);
				return 0;
			});
		}
	}

	[Collection("Drawing")]
	public class StationOffsetTests
	{
		/// <summary>An L of 100 east then 100 north: right of travel is south, then east.</summary>
		[Theory]
		[InlineData(50, 5, 50, -5)]
		[InlineData(150, -5, 95, 50)]
		public void PointLocation_AndStationOffset_AreInverse(double station, double offset, double x, double y)
		{
			// Station 50 lies at (50,0) on the east leg, and offset 5 to the right (south) gives
			// (50,-5); station 150 lies 50 up the north leg at (100,50), and offset -5 to the left
			// (west) gives (95,50).
			CivilDrawing.New();
			var a = CivilDrawing.Alignment("A", AlignmentType.Centerline, 0, 0, 100, 0, 100, 100);
			CivilDrawing.Read(ta =>
			{
				var alignment = a.GetObject(ta);
				var point = alignment.PointLocation(new Station(station), new Distance(offset));
				Assert.Equal((x, y), (Math.Round(point.X, 6), Math.Round(point.Y, 6)));
				(Station s, Distance o) = alignment.StationOffset(point);
				Assert.Equal((station, offset), (Math.Round(s.Value, 6), Math.Round(o.Value, 6)));
				double rs = 0, ro = 0;
				// The ref overload returns the point on the alignment at that station, the same as
				// PointLocation with offset 0.
				var onAlignment = alignment.StationOffset(new Point2d(x, y), ref rs, ref ro);
				Assert.Equal(alignment.PointLocation(station, 0), onAlignment);
				return 0;
			});
		}

		[Fact]
		public void Station_ReadsTheAlignmentsStationText()
		{
			CivilDrawing.New();
			var a = CivilDrawing.Alignment("A", AlignmentType.Centerline, 0, 0, 2000, 0);
			CivilDrawing.Read(ta =>
			{
				var alignment = a.GetObject(ta);
				// Station text keeps three decimals, so 1999.9996 reads back as 2000.
				foreach (double raw in new[] { 0, 12.3, 1234.5678, 1999.9996 })
					Assert.Equal(Math.Round(raw, 3), Station.Parse(alignment.GetStationStringWithEquations(raw), CultureInfo.InvariantCulture).Value, 9);
				return 0;
			});
		}

		[Theory]
		[InlineData(1234.5, "1+234.500")]
		[InlineData(-12.5, "-0+012.500")]
		[InlineData(999.9996, "1+000.000")]
		[InlineData(-0.0001, "0+000.000")]
		public void Station_WritesKilometresPlusMetres(double value, string text)
		{
			// Kilometres, a plus, then metres padded to three digits with three decimals: 1234.5
			// gives "1+234.500"; 999.9996 rounds to 1000.000 and carries into "1+000.000"; -0.0001
			// rounds to zero and loses its sign.
			Assert.Equal(text, new Station(value).ToString());
			Assert.True(Station.TryParse(text, out var back));
			// Parsing the text gives the value rounded to 3 decimals.
			Assert.Equal(Math.Round(value, 3), back.Value, 9);
		}

		[Theory]
		[InlineData("1234.5", true, 1234.5)]
		[InlineData(" 2+000.1 ", true, 2000.1)]
		[InlineData("1+-2", false, 0)]
		[InlineData("x+100", false, 0)]
		[InlineData("", false, 0)]
		public void Station_TryParse(string text, bool ok, double value)
		{
			// A plain number and a padded kilometre form parse; a sign after the plus, text before
			// it or empty text fail, leave Value at 0 and make Parse throw FormatException.
			Assert.Equal((ok, value), (Station.TryParse(text, out var station), station.Value));
			if (!ok)
				Assert.Throws<FormatException>(() => Station.Parse(text, CultureInfo.InvariantCulture));
		}
	}

	[Collection("Drawing")]
	public class PickTests
	{
		[Fact]
		public void PickAlignment_TakesAPickThatTheListOffers()
		{
			CivilDrawing.New();
			var c = CivilDrawing.Alignment("C", AlignmentType.Centerline, 0, 0, 100, 0);
			var r = CivilDrawing.Alignment("R", AlignmentType.Rail, 0, 10, 100, 10);
			// A picked handle is accepted when its alignment's type is allowed; the rail under
			// Centerline gives Error, Enter gives None and end of input gives Cancel.
			var picked = Drawing.Answer(CivilDrawing.Handle(c) + "\n", () => AlignmentExtensions.PickAlignment("Achse", false, FlaggedAlignmentType.Centerline));
			Assert.Equal((PromptStatus.OK, c), (picked.Status, picked.PickedEntity));
			Assert.Equal(PromptStatus.Error, Drawing.Answer(CivilDrawing.Handle(r) + "\n", () => AlignmentExtensions.PickAlignment("Achse", false, FlaggedAlignmentType.Centerline)).Status);
			Assert.Equal(PromptStatus.None, Drawing.Answer("\n", () => AlignmentExtensions.PickAlignment("Achse", false, FlaggedAlignmentType.All)).Status);
			Assert.Equal(PromptStatus.Cancel, Drawing.Answer("", () => AlignmentExtensions.PickAlignment("Achse", false, FlaggedAlignmentType.All)).Status);
			var o = new ObjectId<Alignment>(Alignment.CreateOffsetAlignment("C+2", c, 2, ObjectId.Null));
			// Only offsets of c are accepted, so c itself gives Error.
			Assert.Equal(o, Drawing.Answer(CivilDrawing.Handle(o) + "\n", () => c.PickOffsetAlignment("Versatz", false)).PickedEntity);
			Assert.Equal(PromptStatus.Error, Drawing.Answer(CivilDrawing.Handle(c) + "\n", () => c.PickOffsetAlignment("Versatz", false)).Status);
		}

		[Fact]
		public void PickProfile_AndPickSurface_KeepToTheirLists()
		{
			CivilDrawing.New();
			var a = CivilDrawing.Alignment("A", AlignmentType.Centerline, 0, 0, 100, 0);
			var b = CivilDrawing.Alignment("B", AlignmentType.Centerline, 0, 10, 100, 10);
			var pa = CivilDrawing.Profile("PA", "A");
			var pb = CivilDrawing.Profile("PB", "B");
			var tin = new ObjectId<Surface>(TinSurface.Create(Application.DocumentManager.MdiActiveDocument.Database, "DGM"));

			Assert.Equal(pa, Drawing.Answer(CivilDrawing.Handle(pa) + "\n", () => a.PickProfile("Längsschnitt")).PickedEntity);
			// a's picker rejects b's profile with Error, while the null alignment accepts any
			// profile.
			Assert.Equal(PromptStatus.Error, Drawing.Answer(CivilDrawing.Handle(pb) + "\n", () => a.PickProfile("Längsschnitt")).Status);
			Assert.Equal(pb, Drawing.Answer(CivilDrawing.Handle(pb) + "\n", () => ObjectId<Alignment>.Null.PickProfile("Längsschnitt")).PickedEntity);
			Assert.Equal(tin, Drawing.Answer(CivilDrawing.Handle(tin) + "\n", () => SurfaceExtensions.PickSurface("DGM", FlaggedSurfaceType.All)).PickedEntity);
			// The TIN surface is accepted under All and rejected with Error when only Grid is
			// allowed.
			Assert.Equal(PromptStatus.Error, Drawing.Answer(CivilDrawing.Handle(tin) + "\n", () => SurfaceExtensions.PickSurface("DGM", FlaggedSurfaceType.Grid)).Status);
		}

		/// <summary>A typed number is the station (or offset); other text, or a point off the alignment, is an error.</summary>
		[Theory]
		[InlineData("120\n", "Station", PromptStatus.OK, 120, 0)]
		[InlineData("-2.5\n", "Offset", PromptStatus.OK, 0, -2.5)]
		[InlineData("abc\n", "Station", PromptStatus.Error, 0, 0)]
		[InlineData("500,0\n", "Station", PromptStatus.Error, 0, 0)]
		[InlineData("", "Station", PromptStatus.Cancel, 0, 0)]
		public void PickStationOffset_ReadsTheCommandLine(string script, string pickOn, PromptStatus status, double station, double offset)
		{
			// The enum arrives as its name and is parsed here.
			var pick = (PickOnAlignment)Enum.Parse(typeof(PickOnAlignment), pickOn);
			CivilDrawing.New();
			var a = CivilDrawing.Alignment("A", AlignmentType.Centerline, 0, 0, 200, 0);
			// The alignment runs from station 0 to 200 along x; a number is taken as the station
			// or offset named by pickOn, the other staying 0, and "500,0" is a point past the end,
			// giving Error.
			var result = CivilDrawing.Read(ta => Drawing.Answer(script, () => a.GetObject(ta).PickStationOffset("Station", pick)));
			Assert.Equal((status, station, offset), (result.Status, result.Station.Value, result.Offset.Value));
		}
	}

	[Collection("Drawing")]
	public class SelectorTests
	{
		[Fact]
		public void Styles_AreListedByName_AndNamed()
		{
			CivilDrawing.New();
			var styles = CivilApplication.ActiveDocument.Styles;
			ObjectId zeta = styles.LabelStyles.GeneralNoteLabelStyles.Add("Zeta");
			ObjectId alpha = styles.LabelStyles.GeneralNoteLabelStyles.Add("Alpha");
			ObjectId solid = styles.FeatureLineStyles.Add("Solid");
			ObjectId dashed = styles.FeatureLineStyles.Add("Dashed");

			var labels = new SelectLabelStyle(styles.LabelStyles.GeneralNoteLabelStyles).ProvideItemsSource().ToList();
			// Label styles come back sorted by name, Alpha before Zeta, though they were added the
			// other way round.
			Assert.Equal(new[] { alpha, zeta }, labels.Select(id => id.TheId));
			var featureLines = new SelectFeatureLineStyle().ProvideItemsSource().ToList();
			Assert.Equal(new[] { dashed, solid }, featureLines.Select(id => id.TheId));

			var label = new SelectedLabelStyle();
			label.UpdateFromObjectId(labels[1]);
			// Updating from the null id keeps the earlier name, so the label stays "Zeta".
			label.UpdateFromObjectId(ObjectId<LabelStyle>.Null);
			var featureLine = new SelectedFeatureLineStyle();
			// featureLines[0] is Dashed, the first by name.
			featureLine.UpdateFromObjectId(featureLines[0]);
			Assert.Equal(("Zeta", "Dashed"), (label.LabelStyleName, featureLine.FeatureLineStyleName));
		}

		[Fact]
		public void PointsProfilesSurfaces_AreListedAndNamed()
		{
			var db = CivilDrawing.New();
			var doc = CivilApplication.ActiveDocument;
			ObjectId west = doc.PointGroups.Add("West");
			ObjectId east = doc.PointGroups.Add("East");
			var sets = PointDescriptionKeySetCollection.GetPointDescriptionKeySets(db);
			ObjectId mast = CivilDrawing.Read(ta => ((PointDescriptionKeySet)ta.GetObject(sets.Add("Bahn"), OpenMode.ForWrite)).Add("MAST*"));
			ObjectId tree = CivilDrawing.Read(ta => ((PointDescriptionKeySet)ta.GetObject(sets.Add("Natur"), OpenMode.ForWrite)).Add("BAUM*"));
			var tin = TinSurface.Create(db, "Gelände");
			CivilDrawing.Alignment("A", AlignmentType.Centerline, 0, 0, 100, 0);
			var profile = CivilDrawing.Profile("PA", "A");

			var groups = new SelectPointGroup().ProvideItemsSource().Select(id => id.TheId).ToList();
			// Other groups are filtered out; West stays ahead of East, the order they were added
			// rather than alphabetical.
			Assert.Equal(new[] { west, east }, groups.Where(id => id == west || id == east));
			// Keys from both sets are listed, MAST* then BAUM*, not sorted by name.
			Assert.Equal(new[] { mast, tree }, new SelectPointDescriptionKey().ProvideItemsSource().Select(id => id.TheId));
			Assert.Equal(new[] { tin }, new SelectSurface().ProvideItemsSource().Select(id => id.TheId));
			// A Grid filter drops the TIN, and the offset selector without a base alignment lists
			// nothing.
			Assert.Empty(new SelectSurface { AllowedTypes = FlaggedSurfaceType.Grid }.ProvideItemsSource());
			Assert.Empty(new SelectOffsetAlignment().ProvideItemsSource());

			var group = new SelectedPointGroup();
			group.UpdateFromObjectId(east);
			var key = new SelectedPointDescriptionKey();
			key.UpdateFromObjectId(tree);
			var surface = new SelectedSurface();
			surface.UpdateFromObjectId(tin);
			var selectedProfile = new SelectedProfile();
			selectedProfile.UpdateFromObjectId(profile);
			// Each Selected class reads the name of the object it was last updated from.
			Assert.Equal(("East", "BAUM*", "Gelände", "PA"), (group.PointGroupName, key.PointDescriptionKeyName, surface.SurfaceName, selectedProfile.ProfileName));
		}
	}
}
