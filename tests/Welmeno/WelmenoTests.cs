using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using Welmeno.Export;
using Welmeno.Import;
using Welmeno.Model.Common;
using Welmeno.Model.Export;
using Welmeno.Model.Import;
using Tests.AutoCADExtensions;
using Xunit;

namespace Tests.Welmeno;

// The Welmeno jobs as WELMENOEXPORT and WELMENOIMPORT join them. Where a job's method names WPF
// (IsAllowedAlignment, CreateCivilAlignmentNewMethod, CivilProfile.CreateProfile, ImportModel), the
// classes it calls are run in the same order instead.
[Collection("Drawing")]
public class WelmenoTests
{
	// The example file of the format (two alignments, profile, cant, points of two codes, a kilometre line with a jump).
	const string Sample = @"@XTRA	DEUTSCH	SwissGrid	01.15.2024	Vermessung

A	Projekt Nord	Ausbau Nord	Meier
B	1	Bauphase 1	Neubau
B	2	Bauphase 2	Rueckbau

N	1/2	Projekt Nord	N	CM
D	2600000.000	1200000.000	100.00000	100.000	0.000	0.000
R	2600100.000	1200000.000	100.00000	60.000	0.000	500.000
C	2600159.978	1199998.800	103.81972	100.000	500.000	500.000
R	2600258.537	1199982.895	116.55211	60.000	500.000	0.000
D	2600315.848	1199965.167	120.37183	100.000	0.000	0.000
d	0	150	5	0	450
c	150	80	5	-10000	450.75
d	230	190	-3	0	450.83
Q	100	60	0	120	80
Q	160	100	120	120	80
Q	260	60	120	0	80

N	0/0	Gleis 2	N	CM
D	2600000.000	1200010.000	100.00000	80.000	0.000	0.000
C	2600080.000	1200010.000	100.00000	120.000	-800.000	-800.000
D	2600199.550	1200018.983	90.45070	80.000	0.000	0.000

P	12	1001	2600050.000	1200003.500	450.250	20240115	Mast	Vermessung	0	100.0000
P	12	1002	2600150.000	1199998.000	450.500	20240115	Mast	Vermessung	120	103.8197
P	34	2001	2600300.000	1199950.000	450.800	20240116	Signal	Vermessung		

@KILB	12	Achse Nord
D	0	450	0	0	2600000.000	1200000.000	100.00000	100.000	0
/	100	1100	0
D	100	450.5	0	0	2600100.000	1200000.000	100.00000	100.000	0
";

	static string[] Lines(string text) => text.Replace("\r", "").Split('\n');

	static string NewDrawing() => Drawing.New().Name;

	// The calls ReadWelmeNo makes per record: N and @KILB open an object, entity lines go to it until a blank line,
	// A and B lines fill the project list, P lines are grouped by code.
	static (List<WelmeNoObject> objects, List<TopoPointObject> points, List<ProjectInfo> projects) Read(IEnumerable<string> lines)
	{
		var objects = new List<WelmeNoObject>();
		var points = new List<TopoPointObject>();
		var projects = new List<ProjectInfo>();
		WelmeNoObject current = null;
		bool kilometer = false;
		int n = 0;
		foreach (string line in lines)
		{
			string[] e = line.Split('\t');
			n++;
			if (e[0] == "P")
			{
				var group = points.FirstOrDefault(o => o.PointCode == e[1]);
				if (group != null) group.AddPoint(e); else points.Add(new TopoPointObject(e));
			}
			else if (e[0] == "N") { current = new WelmeNoObject(e, "", "", "", projects); kilometer = false; }
			else if (e[0] == "@KILB") { current = new WelmeNoObject(e[1], e.Length >= 3 ? e[2] : "", "", "", ""); kilometer = true; }
			else if (e[0] == "A") projects.Add(new ProjectInfo(e[1], e[2], e[3]));
			else if (e[0] == "B") projects.Last().Phases.Add(new Phase(Convert.ToInt32(e[1]), e[2], e[3]));
			else if (line == "") { if (current != null) objects.Add(current); current = null; }
			else if (current != null) current.AddEntity(e, n.ToString(), kilometer);
		}
		if (current != null) objects.Add(current);
		return (objects, points, projects);
	}

	// A rail alignment drawn entity by entity: a 100 m line east, an entry spiral, an arc, an exit spiral and a 100 m line.
	// With scs the curve is then redrawn as one free spiral-arc-spiral between the two lines (the same geometry).
	static ObjectId DrawTrack(string name, Point3d start, double radius, bool clockwise, bool spirals, bool scs = false)
	{
		ObjectId id = ObjectId.Null;
		TransactionHelper.Wrap(ta =>
		{
			id = Alignment.Create(CivilApplication.ActiveDocument, name, ObjectId.Null, HostApplicationServices.WorkingDatabase.LayerZero,
				CivilHelper.GetAlignmentStyleId(ta, CivilHelper.GetAlignmentStyleName()),
				CivilHelper.GetAlignmentlabelSetId(ta, CivilHelper.GetAlignmentLabelSetName()), AlignmentType.Rail);
			var al = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
			AlignmentEntity e = al.Entities.AddFixedLine(start, start + new Vector3d(100, 0, 0));
			if (spirals) e = al.Entities.AddFloatSpiral(e.EntityId, radius, 60.0, clockwise, SpiralType.Clothoid);
			e = al.Entities.AddFloatingCurve(e.EntityId, radius, 100, CurveParamType.Radius, clockwise);
			if (spirals) e = al.Entities.AddFloatSpiral(e.EntityId, double.PositiveInfinity, 60.0, clockwise, SpiralType.Clothoid);
			al.Entities.AddFloatingLine(e.EntityId, 100);
			if (scs)
			{
				foreach (var curve in al.Entities.Skip(1).Take(3).ToList())
					al.Entities.Remove(curve);
				al.Entities.AddFreeSCS(al.Entities[0].EntityId, al.Entities[1].EntityId, 60, 60, SpiralParamType.Length, radius, false, SpiralType.Clothoid);
			}
		});
		return id;
	}

	// W4 (cant, profile geometry) and the alignment body of W2, read back by the import classes; with scs the
	// curve's R C R come from the sub-entities of one spiral-arc-spiral entity.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Cant_IsCreatedFromQLines_AndTheExportedAlignmentReadsBack(bool scs)
	{
		NewDrawing();
		var sample = Read(Lines(Sample)).objects[0];
		ObjectId id = DrawTrack("Gleis 1", new Point3d(2600000, 1200000, 0), 500, true, true, scs);

		// W4: the cant of the Q lines on the drawn alignment (CivilCANT, as CreateCivilObject calls it).
		CivilCANT.ADDCANT(id, sample, PivotMethodType.HighSideRail, AddhocCANTType.None);

		// W4: the profile PI that CivilProfile.CreateProfile adds for the c line.
		sample.VerticalAlignment.CalculatePIPoints();
		var arc = sample.VerticalAlignment.Entities[1];
		Assert.Equal(190, arc.PIPOINT.X, 2);
		Assert.Equal(450.95, arc.PIPOINT.Y, 2);

		TransactionHelper.Wrap(ta =>
		{
			var al = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
			Assert.Equal(new[] { 100d, 160, 260, 320 }, al.CANTCriticalStaitons.Select(s => Math.Round(s.Station, 3)).OrderBy(s => s));
			var pvis = new[] { (0d, 450d), (190, 450.95), (420, 450.26) };
			ObjectId profileId = Profile.CreateByLayout("Gleis 1-profile", CivilApplication.ActiveDocument, al.Name, al.Layer,
				CivilHelper.GetProfileStyleName(), CivilHelper.GetProfilelabelSetName(ta));
			var profile = (Profile)ta.GetObject(profileId, OpenMode.ForWrite);
			foreach (var (s, h) in pvis) profile.PVIs.AddPVI(s, h);
			profile.Entities.AddFreeCircularCurveByPVIAndRadius(profile.PVIs.GetPVIAt(190, 450.95), 10000);

			// W2, the body Execute writes per checked alignment.
			var stream = new MemoryStream();
			using (var sw = new StreamWriter(stream, Encoding.Default))
			{
				var obj = new WelmeNoObject(al);
				obj.AddAlignmentEntities(CivilAlignment.SortEntities(al.Entities));
				obj.AddAlignmentSubEntities(al.GetSubEntities().ToList());
				obj.SortAlignmentEntities();
				obj.AddProfileEntities(CivilProfile.SortEntities(profile.Entities));
				obj.AddCANTEntities(al);
				sw.WriteLine("N\t1/2\tProjekt Nord\tN\tCM");
				obj.WriteAlignmentEntities(sw);
				obj.WriteProfileEntities(sw);
				obj.WriteCANTEntities(sw);
			}
			var back = Read(Lines(new StreamReader(new MemoryStream(stream.ToArray()), Encoding.Default).ReadToEnd())).objects.Single();

			// Same geometry as the sample: D R C R D turning right, so every radius is positive (clockwise).
			Assert.Equal("DRCRD", string.Concat(back.Alignment.Entities.Select(e => e.Prefix)));
			var expected = sample.Alignment.Entities;
			for (int i = 0; i < 5; i++)
			{
				Assert.Equal(expected[i].Easting, back.Alignment.Entities[i].Easting, 0.01);
				Assert.Equal(expected[i].Northing, back.Alignment.Entities[i].Northing, 0.01);
				Assert.Equal(expected[i].Azimuth, back.Alignment.Entities[i].Azimuth, 0.001);
				Assert.Equal(expected[i].StartRadius, back.Alignment.Entities[i].StartRadius, 0.001);
				Assert.Equal(expected[i].EndRadius, back.Alignment.Entities[i].EndRadius, 0.001);
			}
			Assert.Equal("dcd", string.Concat(back.VerticalAlignment.Entities.Select(e => e.Prefix)));
			Assert.Equal(-10000, back.VerticalAlignment.Entities[1].Radius, 3);
			Assert.Equal(5, back.VerticalAlignment.Entities[0].Gradient, 3);
			Assert.Equal(sample.CantAlignment.Entities.Select(q => (q.Metraege, q.Length, q.StartCant, q.EndCant, q.Speed)),
				back.CantAlignment.Entities.Select(q => (Math.Round(q.Metraege, 3), Math.Round(q.Length, 3), q.StartCant, q.EndCant, q.Speed)));
		});
	}

	// W1 and W2 as WELMENOEXPORT runs them, with the points of W5, the settings of W7 and the property sets of W8.
	// Under Mono IsAllowedAlignment (it names WPF's MessageBox) can't run, so the rail alignments are unchecked
	// here; the test above runs that body.
	[Fact]
	public void Export_WritesHeaderProjectsPointsAndKilometerLine()
	{
		string dwg = NewDrawing();
		var civ = CivilApplication.ActiveDocument;
		var read = Read(Lines(Sample));
		ObjectId track = DrawTrack("Gleis 1", new Point3d(2600000, 1200000, 0), 500, true, true);
		DrawTrack("Gleis 2", new Point3d(2600000, 1200010, 0), 800, false, false);
		ObjectId kilometer = DrawTrack("Achse Nord", new Point3d(2600000, 1200000, 0), 500, true, true);
		TransactionHelper.Wrap(ta => ((Alignment)ta.GetObject(kilometer, OpenMode.ForWrite)).StationEquations.Add(100, 1100, StationEquationType.Increasing));

		// W8: the property sets the import gives its alignments.
		WelmenoAlignmentExtendedDataProperties.AddProperties();
		KilometerAlignmentExtendedData.AddingKilometerAlignmentProperties();
		WelmenoAlignmentExtendedDataProperties.ADD(track, read.objects[0].Alignment);
		KilometerAlignmentExtendedData.ADD(kilometer, read.objects[2].KilometerAlignment);
		TransactionHelper.Wrap(ta =>
		{
			var info = WelmenoAlignmentExtendedDataProperties.GetExtendedProperties(track, ta);
			Assert.Equal(("Projekt Nord", "1", "2", "N", "CM"), (info.ProjectName, info.PhaseConstructionNumber, info.PhaseDemolitionNumber, info.Gauge, info.Quality));
		});

		// W1: the export model (it creates the "Welmeno" point classification); W5: the sample's points, created
		// as WELMENOIMPORT creates them, are then offered as point groups.
		var model = new ExportModel(civ);
		WelmenoImport.CreateCivilObject(read.points);
		HostApplicationServices.WorkingDatabase.SaveAs(dwg, DwgVersion.Current);
		model = new ExportModel(civ);
		Assert.Equal(new[] { "Gleis 1", "Gleis 2" }, model.Alignments.Select(a => a.Name).OrderBy(n => n));
		Assert.Equal("Achse Nord", model.KilometerAlignments.Single().Name);
		Assert.Equal(new[] { "SBB_12", "SBB_34" }, model.PointGroups.Select(g => g.Name).OrderBy(n => n));
		Assert.Equal(Path.ChangeExtension(dwg, ".xtr"), model.FilePath);

		foreach (var alignment in model.Alignments) alignment.IsChecked = false;
		WelmenoExport.Execute(model);
		string[] lines = File.ReadAllLines(model.FilePath, Encoding.Default);

		// W7: missing settings get their defaults, in the file and in the drawing.
		Assert.StartsWith("@XTRA\tDEUTSCH\tSwissGrid\t", lines[0]);
		string creator = CustomDrawingProperties.GetCustomProperty(CustomDrawingProperties.CreatorName);
		Assert.False(string.IsNullOrEmpty(creator));
		Assert.StartsWith(creator + " ", lines[0].Split('\t')[4]);
		Assert.Contains("A\tProjekt Nord\tAusbau Nord\tMeier", lines);
		Assert.Contains("B\t1\tBauphase 1\tNeubau", lines);

		var back = Read(lines);
		Assert.Equal(new[] { "1001", "1002", "2001" }, back.points.SelectMany(p => p.Points).Select(p => p.PointNumber).OrderBy(p => p));
		var p1002 = back.points.Single(p => p.PointCode == "12").Points.Single(p => p.PointNumber == "1002");
		Assert.Equal((2600150d, 1199998d, 450.5, "Mast", "120"), (p1002.X, p1002.Y, p1002.Z, p1002.Comment, p1002.TrackCANT));

		// The kilometre line without a profile: heights 0, the jump 100 -> 1100; its right-hand curve has
		// clockwise (positive) radii in the spirals as in the arc, as the import reads them.
		var km = back.objects.Single(o => o.KilometerAlignment.Entities.Count > 0).KilometerAlignment;
		Assert.Equal("12", km.Name);
		var jump = km.Entities.Single(e => e.Type == TopoAlignmentEntityType.MilageJump).MilageJump;
		Assert.Equal((100d, 1100d), (jump.Incoming, jump.Outgoing));
		Assert.Equal("D R C R D", string.Join(" ", km.Entities.Where(e => e.Type != TopoAlignmentEntityType.MilageJump).Select(e => e.Prefix)));
		Assert.DoesNotContain(km.Entities, e => e.StartRadius < 0 || e.EndRadius < 0 || e.HeightAtBeginning != 0);
	}

	// A failure in the export reaches the caller instead of leaving a partial file that looks complete: a kilometre
	// line whose chosen profile ends before the line does (no height past the profile's end).
	[Fact]
	public void Export_FailureReachesTheCaller()
	{
		NewDrawing();
		ObjectId kilometer = DrawTrack("Achse Nord", new Point3d(2600000, 1200000, 0), 500, true, true);
		KilometerAlignmentExtendedData.AddingKilometerAlignmentProperties();
		KilometerAlignmentExtendedData.ADD(kilometer, Read(Lines(Sample)).objects[2].KilometerAlignment);
		TransactionHelper.Wrap(ta =>
		{
			var al = (Alignment)ta.GetObject(kilometer, OpenMode.ForRead);
			var profile = (Profile)ta.GetObject(Profile.CreateByLayout("Achse Nord FG", CivilApplication.ActiveDocument, al.Name, al.Layer,
				CivilHelper.GetProfileStyleName(), CivilHelper.GetProfilelabelSetName(ta)), OpenMode.ForWrite);
			profile.PVIs.AddPVI(0, 450);
			profile.PVIs.AddPVI(200, 451);
		});
		var model = new ExportModel(CivilApplication.ActiveDocument) { FilePath = Drawing.TempPath(".xtr") };
		model.KilometerAlignments.Single().SelectedProfile = "Achse Nord FG";
		Assert.ThrowsAny<Exception>(() => WelmenoExport.Execute(model));
	}

	// W3: the sample read by the import classes, as ReadWelmeNo calls them per line.
	[Fact]
	public void ImportClasses_ReadProjectsAlignmentsCantKilometerLineAndPoints()
	{
		NewDrawing();
		var (objects, points, _) = Read(Lines(Sample));

		var nord = objects[0];
		Assert.Equal(("Projekt Nord", "1-Bauphase 1", "2-Bauphase 2"), (nord.Name, nord.PhaseConstruction, nord.PhaseDemolition));
		Assert.Equal("StraightLineD TransitionCurveR ArcC TransitionCurveR StraightLineD", string.Join(" ", nord.Alignment.Entities.Select(e => e.Type)));
		Assert.Equal(Math.PI / 2, nord.Alignment.Entities[0].AzimuthAngleRadians, 9);
		Assert.Equal(3, nord.VerticalAlignment.Entities.Count);
		var q = nord.CantAlignment.Entities[0];
		Assert.Equal(("Q", 100d, 60d, 0d, 120d, 80d), (q.Prefix, q.Metraege, q.Length, q.StartCant, q.EndCant, q.Speed));

		// No project "Gleis 2": the phases stay the raw numbers.
		Assert.Equal(("Gleis 2", "0", "0"), (objects[1].Name, objects[1].PhaseConstruction, objects[1].PhaseDemolition));
		// An N line without a name: the alignment (and its folder) get the resource text for it.
		Assert.Equal("No Project", new WelmeNoObject("N\t0/0\t".Split('\t'), "", "", "", new List<ProjectInfo>()).Name);
		Assert.Equal(3, objects[2].KilometerAlignment.Entities.Count);
		Assert.Empty(objects[2].Alignment.Entities);

		Assert.Equal(new[] { ("12", 2), ("34", 1) }, points.Select(p => (p.PointCode, p.Points.Count)));
		Assert.Equal("", points[1].Points[0].TrackAzimuth);
	}

	// A bad number or a short element line throws out of the parser (ReadWelmeNo then drops the rest of the file).
	[Theory]
	[InlineData("D\t2600000.5x\t1200000\t100\t100\t0\t0", typeof(FormatException))]
	[InlineData("d\t0\t150\t5\t0", typeof(IndexOutOfRangeException))]
	[InlineData("Q\t100\t60\t0\t120", typeof(IndexOutOfRangeException))]
	public void ElementLine_WithBadNumberOrTooFewFields_Throws(string line, Type expected)
	{
		NewDrawing();
		var obj = new WelmeNoObject("N\t1/2\tGleis\tN\tCM".Split('\t'), "", "", "", new List<ProjectInfo>());
		Assert.Throws(expected, () => obj.AddEntity(line.Split('\t'), "1"));
	}

	// After its loop CreateCivilAlignmentNewMethod attaches backwards only the spirals it deferred, those before the first
	// placed entity; a spiral it failed to place between the line and the arc is left out, not put before the start.
	[Fact]
	public void AddSpiralifFirst_AttachesOnlyTheSpiralsBeforeTheFirstPlacedEntity()
	{
		NewDrawing();
		var track = Read(new[] { "N\t0/0\tGleis 1\tN\tCM", "R\t2599940\t1200000\t100\t60\t500\t0", "D\t2600000\t1200000\t100\t100\t0\t0",
			"R\t2600100\t1200000\t100\t60\t0\t500", "C\t2600159.978\t1199998.8\t103.81972\t100\t500\t500" }).objects[0].Alignment;
		ObjectId id = DrawTrack("Gleis 1", new Point3d(2600000, 1200000, 0), 500, true, false);
		TransactionHelper.Wrap(ta =>
		{
			var al = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
			typeof(CivilAlignment).GetMethod("AddSpiralifFirst", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
				null, new[] { typeof(HorizontalAlignment), typeof(Alignment) }, null).Invoke(null, new object[] { track, al });
			var first = CivilAlignment.SortEntities(al.Entities)[0];
			Assert.Equal((4, AlignmentEntityType.Spiral), (al.Entities.Count, first.EntityType));
			Assert.Equal((2600000d, 1200000d), (Math.Round(first.EndPoint.X, 3), Math.Round(first.EndPoint.Y, 3)));
		});
	}

	// CalculatePIPoints as CivilProfile.CreateProfile calls it: crest curves (negative radius) first at station 0 and last
	// fall from +5 to -3 and from -3 to -11 per mille over 80 m, so they end below their incoming grade.
	[Fact]
	public void ProfilePIs_OfCrestCurvesFirstAndLast_EndBelowTheirIncomingGrade()
	{
		NewDrawing();
		var profile = Read(new[] { "N\t0/0\tGleis 1\tN\tCM", "c\t0\t80\t5\t-10000\t450", "d\t80\t100\t-3\t0\t450.08",
			"c\t180\t80\t-3\t-10000\t449.78" }).objects[0].VerticalAlignment;
		profile.CalculatePIPoints();
		Assert.Equal((80d, 450.08), (Math.Round(profile.Entities[0].EndPoint.X, 2), Math.Round(profile.Entities[0].EndPoint.Y, 2)));
		Assert.Equal((260d, 449.22), (Math.Round(profile.Entities[2].EndPoint.X, 2), Math.Round(profile.Entities[2].EndPoint.Y, 2)));
	}

	// WELMENOEXPORT of a kilometre line whose curve is one spiral-arc-spiral: its parts are written, right-hand so clockwise
	// (positive) in the spirals as in the arc.
	[Fact]
	public void Export_KilometerLineWithSpiralArcSpiral_WritesItsPartsWithClockwiseRadii()
	{
		string dwg = NewDrawing();
		ObjectId kilometer = DrawTrack("Achse Nord", new Point3d(2600000, 1200000, 0), 500, true, true, true);
		KilometerAlignmentExtendedData.AddingKilometerAlignmentProperties();
		KilometerAlignmentExtendedData.ADD(kilometer, Read(Lines(Sample)).objects[2].KilometerAlignment);
		HostApplicationServices.WorkingDatabase.SaveAs(dwg, DwgVersion.Current);
		var model = new ExportModel(CivilApplication.ActiveDocument);
		WelmenoExport.Execute(model);
		var km = Read(File.ReadAllLines(model.FilePath, Encoding.Default)).objects.Single().KilometerAlignment;
		Assert.Equal("D R C R D", string.Join(" ", km.Entities.Select(e => e.Prefix)));
		Assert.DoesNotContain(km.Entities, e => e.StartRadius < 0 || e.EndRadius < 0);
	}

	// Q lines whose speed changes, the last ending on the alignment's end (drawn 0.3 mm longer than the file's 3
	// decimals): each run keeps its own speed and the end cant is applied, as the export reads them back.
	[Fact]
	public void Cant_SpeedChangesAndTheEndCantAtTheAlignmentEnd_ReadBackAsImported()
	{
		NewDrawing();
		var obj = Read(Lines("N\t0/0\tGleis\tN\tCM\nQ\t100\t60\t0\t120\t80\nQ\t160\t100\t120\t120\t100")).objects.Single();
		ObjectId id = ObjectId.Null;
		TransactionHelper.Wrap(ta =>
		{
			id = Alignment.Create(CivilApplication.ActiveDocument, "Gleis", ObjectId.Null, HostApplicationServices.WorkingDatabase.LayerZero,
				CivilHelper.GetAlignmentStyleId(ta, CivilHelper.GetAlignmentStyleName()),
				CivilHelper.GetAlignmentlabelSetId(ta, CivilHelper.GetAlignmentLabelSetName()), AlignmentType.Rail);
			var al = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
			AlignmentEntity e = al.Entities.AddFixedLine(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
			e = al.Entities.AddFloatSpiral(e.EntityId, 500, 60.0, true, SpiralType.Clothoid);
			al.Entities.AddFloatingCurve(e.EntityId, 500, 100.0003, CurveParamType.Radius, true);
		});
		CivilCANT.ADDCANT(id, obj, PivotMethodType.HighSideRail, AddhocCANTType.None);
		var back = new CantAlignment("Gleis");
		TransactionHelper.Wrap(ta => back.AddEntity((Alignment)ta.GetObject(id, OpenMode.ForRead)));
		Assert.Equal(new[] { (0d, 120d, 80d), (120, 120, 100) }, back.Entities.Select(q => (q.StartCant, q.EndCant, q.Speed)));
	}

	// Points of codes 12 and 1 (one a prefix of the other): each group holds its own code, handlers made one after the
	// other read their own property; without the "Welmeno" classification (ImportModel makes it) a point fails aloud.
	[Fact]
	public void Points_OfPrefixCodes_GroupApart_AndAFailedPointReachesTheCaller()
	{
		NewDrawing();
		var civ = CivilApplication.ActiveDocument;
		var points = Read(Lines("P\t12\t1001\t10\t20\t1\nP\t1\t2001\t30\t40\t2")).points;
		Assert.ThrowsAny<Exception>(() => WelmenoImport.CreateCivilObject(points));
		PointUDPHandling.CreateWelmeNoClassification(civ);
		WelmenoImport.CreateCivilObject(points);
		TransactionHelper.Wrap(ta =>
		{
			var point = CivilPoint.GetCogoPoints((PointGroup)ta.GetObject(civ.PointGroups["SBB_1"], OpenMode.ForRead)).Single();
			var udps = civ.PointUDPClassifications["Welmeno"].UDPs;
			var code = PointUDPHandling.GetProperty(udps.Single(u => u.Name == "Welmeno_SBB_Code"));
			var number = PointUDPHandling.GetProperty(udps.Single(u => u.Name == "Welmeno_Number"));
			Assert.Equal(("1", "2001"), (code.GetCpiProperty(point), number.GetCpiProperty(point)));
		});
	}

	// Headers whose phase field is empty or has no "/" while their project has phases: built without phases. A
	// kilometre number with a character alignment names can't hold: the kilometre alignment is named as the object.
	[Fact]
	public void ImportClasses_ReadEmptyPhaseFields_AndCleanTheKilometerAlignmentName()
	{
		NewDrawing();
		var objects = Read(Lines("A\tProjekt Nord\tAusbau Nord\tMeier\nB\t1\tBauphase 1\tNeubau\n\nN\t\tProjekt Nord\tN\tCM\n\nN\t1\tProjekt Nord\tN\tCM\n\n" +
			"@KILB\t12,1\tAchse Nord\nD\t0\t450\t0\t0\t2600000.000\t1200000.000\t100.00000\t100.000\t0")).objects;
		Assert.Equal(new[] { ("0", "0"), ("0", "0") }, objects.Take(2).Select(o => (o.PhaseConstruction, o.PhaseDemolition)));
		Assert.Equal(("12_1", "12_1"), (objects[2].Name, objects[2].KilometerAlignment.Name));
	}

	// Alignments of two projects sharing a name, on a locked layer: the export reads them (a locked layer refuses only
	// writing), and a phase goes to the project whose description and creator match.
	[Fact]
	public void Export_ReadsAlignmentsOnALockedLayer_AndGivesPhasesToTheMatchingProject()
	{
		NewDrawing();
		var north = new ProjectInfo("Nord", "Ausbau Nord", "Meier");
		var south = new ProjectInfo("Nord", "Ausbau Sued", "Huber");
		WelmenoAlignmentExtendedDataProperties.AddProperties();
		int i = 0;
		foreach (var (project, phase) in new[] { (north, 1), (south, 0), (south, 2) })
		{
			ObjectId id = DrawTrack("Gleis " + ++i, new Point3d(0, 20 * i, 0), 500, true, false);
			WelmenoAlignmentExtendedDataProperties.ADD(id, new HorizontalAlignment("Gleis", "", project, new Phase(phase, "Phase", ""), new Phase(), "N", "CM"));
		}
		TransactionHelper.Wrap(ta => ((LayerTableRecord)ta.GetObject(HostApplicationServices.WorkingDatabase.LayerZero, OpenMode.ForWrite)).IsLocked = true);
		Assert.Equal(3, new ExportModel(CivilApplication.ActiveDocument).Alignments.Count());
		Assert.Equal(new[] { "Ausbau Nord 1", "Ausbau Sued 2" }, ProjectInfo.GetAllProjectInfoFromDrawing().Select(p => p.Description + " " + string.Join(" ", p.Phases.Select(f => f.Number))));
	}
}
