/*
 * Checks that Syleto's binary track (TRA) and gradient (GRA) files round-trip between Civil 3D
 * objects and disk. Draw opens a fresh drawing in the test's own temp folder and builds the
 * alignment and profile; every test that touches the drawing calls it first. ExportTra and
 * ExportGra write through Writer and then parse the written file again, so each assertion sees
 * what a reader of the file would see. The import tests replay the helpers' steps: ImportTra
 * reaches AlignmentHelper's non-public methods, and the profile test reaches
 * ProfileHelper.GetStation, both through the reflection wrapper Call. The remaining facts cover
 * file-size rules, station equations, resource texts and spiral id mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using Syleto.Export;
using Syleto.Import;
using Syleto.Import.CivilHelper;
using Syleto.Import.GraHelper;
using Syleto.Import.TraHelper;
using Tests.AutoCADExtensions;
using Xunit;

namespace Tests.Syleto
{
	/// <summary>
	/// The Syleto jobs on a drawing the test draws: a rail alignment east from (1000,1000), line 100, clothoid 60 into
	/// a right arc R 500 of 100, clothoid 60, line 100 (raw 0..420), an equation at raw 150 going ahead to 1200, cant
	/// 100 mm on the arc; a profile 0/400, 200/404 with a crest R 2000, 420/401. With scs the curve is redrawn as one free
	/// spiral-arc-spiral between the two lines: the same geometry, exported through its sub-entities.
	/// SYLETOIMPORT's helpers take the WPF-bound ImportModel (a Visibility field, no load under Mono), so S6 and S7
	/// run their steps as CreateCivilAlignmentFromTraEntities and CreateCivilProfileFromGra do.
	/// </summary>
	[Collection("Drawing")]
	public class SyletoTests
	{
		/// <summary>
		/// xUnit builds a new class instance for each test case, so every test gets its own
		/// GUID-named folder for the drawing and the exported files.
		/// </summary>
		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "syleto-" + Guid.NewGuid().ToString("N"))).FullName;

		/// <summary>
		/// Picks the overload from the runtime types of args, so each argument must be non-null; a
		/// null would throw at GetType before the method is found.
		/// </summary>
		private static T Call<T>(Type type, string name, params object[] args)
			=> (T)type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(null, args);

		/// <summary>
		/// Takes the first alignment style and label style DrawingHelper reports and no site
		/// (ObjectId.Null); callers run it inside an open transaction.
		/// </summary>
		private static ObjectId NewAlignment(string name)
		{
			var civDoc = CivilApplication.ActiveDocument;
			return Alignment.Create(civDoc, name, ObjectId.Null, HostApplicationServices.WorkingDatabase.LayerZero, DrawingHelper.GetAlignmentStyles(civDoc).First().Key, DrawingHelper.GetAlignmentlabelStyles(civDoc).First().Key, AlignmentType.Rail);
		}

		private (ObjectId alignment, ObjectId profile) Draw(bool scs = false)
		{
			Drawing.Open(Path.Combine(dir, "track.dwg"));
			return TransactionHelper.Wrap(ta =>
			{
				var id = NewAlignment("Track 1");
				var al = (Alignment)ta.GetObject(id, OpenMode.ForWrite);
				al.Entities.AddFixedLine(new Point3d(1000, 1000, 0), new Point3d(1100, 1000, 0));
				al.Entities.AddFloatSpiral(al.Entities[0].EntityId, 500.0, 60.0, true, SpiralType.Clothoid);
				al.Entities.AddFloatingCurve(al.Entities[1].EntityId, 500, 100, CurveParamType.Radius, true);
				al.Entities.AddFloatSpiral(al.Entities[2].EntityId, double.PositiveInfinity, 60.0, true, SpiralType.Clothoid);
				al.Entities.AddFloatingLine(al.Entities[3].EntityId, 100);
				if (scs)
				{
					// The spiral, arc and spiral at indices 1 to 3 are copied with ToList before
					// removal, so the entity collection is not changed while it is enumerated;
					// afterwards the two lines sit at indices 0 and 1.
					foreach (var curve in al.Entities.Skip(1).Take(3).ToList())
						al.Entities.Remove(curve);
					al.Entities.AddFreeSCS(al.Entities[0].EntityId, al.Entities[1].EntityId, 60, 60, SpiralParamType.Length, 500, false, SpiralType.Clothoid);
				}
				// Raw 150 reads 1200 ahead, so raw 420 ends at 1200 + 270 = 1470.
				al.StationEquations.Add(150, 1200, StationEquationType.Increasing);
				// Cant ramps from 0 to 0.1 m over the entry spiral (100 to 160), holds on the arc
				// (160 to 260) and returns to 0 over the exit spiral (260 to 320).
				foreach (var (station, cant) in new[] { (100.0, 0.0), (160.0, 0.1), (260.0, 0.1), (320.0, 0.0) })
				{
					al.CANTCriticalStaitons.Add(station, SuperelevationCriticalStationType.Any);
					// The 0.001 tolerance fetches the station just added so its applied cant can
					// be set.
					al.CANTCriticalStaitons.GetCriticalStationAt(station, 0.001).AppliedCANT = cant;
				}
				var civDoc = CivilApplication.ActiveDocument;
				var profileId = Profile.CreateByLayout("Track 1 FG", id, HostApplicationServices.WorkingDatabase.LayerZero, DrawingHelper.GetProfileStyles(civDoc).First().Key, civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0]);
				var profile = (Profile)ta.GetObject(profileId, OpenMode.ForWrite);
				profile.PVIs.AddPVI(0, 400);
				profile.PVIs.AddPVI(200, 404);
				profile.PVIs.AddPVI(420, 401);
				// The grades are +4/200 = 2% and −3/220 ≈ −1.36%, so the crest spans about 2000 ×
				// 0.0336 ≈ 67 m.
				profile.Entities.AddFreeCircularCurveByPVIAndRadius(profile.PVIs.GetPVIAt(200, 404), 2000);
				return (id, profileId);
			});
		}

		private TraEntities ExportTra(ObjectId alignment)
		{
			var path = Path.Combine(dir, "Track 1.TRA");
			// Writes from the drawing and reads back from disk, so the returned records come from
			// the file.
			new Writer(new FileInfo(path)).WriteBinaryTraFile(new TraEntities(alignment));
			return new TraEntities(path);
		}

		private GraEntities ExportGra(ObjectId profile)
		{
			var path = Path.Combine(dir, "Track 1 FG.GRA");
			new Writer(new FileInfo(path)).WriteBinaryGraFile(new GraEntities(profile));
			return new GraEntities(path);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ExportAlignment_WritesTrackRecordsThatReadBack(bool scs)
		{
			var alignment = Draw(scs).alignment;
			var tra = ExportTra(alignment);

			Assert.Equal("Track 1", tra.Name);
			// Each TRA record is 78 bytes, so the file length must be an exact multiple with no
			// trailing bytes.
			Assert.Equal(78 * tra.Collection.Count, new FileInfo(Path.Combine(dir, "Track 1.TRA")).Length);
			// header, line, spiral, jump (raw 150 lies in the spiral), arc, spiral, line, closing; right turn: positive radii
			Assert.Equal(new short[] { 6, 0, 2, 6, 1, 2, 0, 0 }, tra.Collection.Select(r => r.id));
			var (line, spiral, jump, arc, closing) = (tra.Collection[1], tra.Collection[2], tra.Collection[3], tra.Collection[4], tra.Collection[7]);
			// A line heading east gives π/2, so the angle is measured from north.
			Assert.Equal(Math.PI / 2, line.tangentAngle, 9);
			Assert.Equal((1000.0, 1000.0, 0.0, 100.0), (line.X, line.Y, line.chainage, Math.Round(line.length, 9)));
			// Radius 0 stands for the straight end of each spiral: the entry spiral runs 0→500 and
			// the exit spiral runs 500→0.
			Assert.Equal((0.0, 500.0, 500.0, 0.0), (spiral.startRadius, spiral.endRadius, tra.Collection[5].startRadius, tra.Collection[5].endRadius));
			// The jump's length field carries the equation's difference: 1200 − 150 = 1050.
			Assert.Equal((150.0, 1050.0), (jump.chainage, jump.length));
			// the jump takes the end direction of the spiral before it, where the arc starts
			Assert.Equal(arc.tangentAngle, jump.tangentAngle, 9);
			// The arc starts at raw 160, which reads 1200 + (160 − 150) = 1210; the 0.1 m applied
			// cant is written as 100 mm.
			Assert.Equal((500.0, 500.0, 1210.0, 100.0, 100.0), (arc.startRadius, arc.endRadius, arc.chainage, arc.startCant, Math.Round(arc.endCant, 6)));
			// 1200 + (420 − 150) = 1470.
			Assert.Equal(1470.0, closing.chainage, 6);
			// The transaction is only read from and never committed; `using` disposes it when the
			// method ends.
			using var ta = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
			var end = ((Alignment)ta.GetObject(alignment, OpenMode.ForRead)).EndPoint;
			Assert.Equal(0, end.DistanceTo(new Point3d(closing.X, closing.Y, 0)), 6);
		}

		[Fact]
		public void ExportProfile_WritesGradientRecordsThatReadBack()
		{
			var gra = ExportGra(Draw().profile);

			// GRA records are 36 bytes each, with the same exact-multiple rule as TRA.
			Assert.Equal(36 * gra.Collection.Count, new FileInfo(Path.Combine(dir, "Track 1 FG.GRA")).Length);
			// header (count, 999), PVI 0, the equation's back and ahead records at raw 150, PVI 200 (crest), PVI 420
			Assert.Equal(new[] { 5.0, 0, 150, 1200, 1250, 1470 }, gra.Collection.Select(r => Math.Round(r.chainage, 6)));
			Assert.Equal((999.0, 1000, 0), (gra.Collection[0].tangentLength, gra.Collection[2].pointIndex, gra.Collection[3].pointIndex));
			// The back and ahead records describe one point of the profile, so their heights
			// match.
			Assert.Equal(gra.Collection[2].height, gra.Collection[3].height);
			var crest = gra.Collection[4];
			Assert.Equal((404.0, 2000.0), (crest.height, crest.radius));
			// Half of the ≈67 m crest gives a tangent length of about 33.6.
			Assert.True(crest.tangentLength > 30 && crest.tangentLength < 40);
		}

		[Fact]
		public void SyletoExport_WritesBothFilesIntoTheDrawingsFolder()
		{
			var (alignment, profile) = Draw();
			// Saving under the document's own name puts track.dwg on disk in the test folder,
			// where the export writes its files beside it.
			HostApplicationServices.WorkingDatabase.SaveAs(Application.DocumentManager.MdiActiveDocument.Name, DwgVersion.Current);
			// The handles answer the command's two prompts, for the alignment first and then the
			// profile.
			Drawing.Answer($"{alignment.Handle}\n{profile.Handle}\n", () => { SyletoExportCommands.SyletoExport(); return 0; });
			Assert.Equal(8, new TraEntities(Path.Combine(dir, "Track 1.TRA")).Collection.Count);
			Assert.Equal(6, new GraEntities(Path.Combine(dir, "Track 1 FG.GRA")).Collection.Count);
		}

		// The steps of AlignmentHelper.CreateCivilAlignmentFromTraEntities after Alignment.Create.
		private static Alignment ImportTra(Transaction ta, List<TrackRecord> records, AddhocCANTType cantType)
		{
			var al = (Alignment)ta.GetObject(NewAlignment("Import"), OpenMode.ForWrite);
			// Drops the header record; only geometry, jump and closing records remain.
			records.RemoveAt(0);
			var valid = records.Where(e => e.GetEntityType() != TraEntityType.NotValid).ToList();
			// Jumps are kept in valid for the station equations but left out of the geometry.
			var list = valid.Where(e => e.GetEntityType() != TraEntityType.StationJump).ToList();
			// Each record is laid from its own point to the next record's point, so the last
			// record, the closing one, only supplies an end point.
			for (int i = 0; i < list.Count - 1; i++)
			{
				var (e, next) = (list[i], list[i + 1]);
				Point3d p1 = new(e.X, e.Y, 0), p2 = new(next.X, next.Y, 0);
				// A fixed spiral attaches to the entity before it, so a spiral met before anything
				// is laid is skipped here and left to AddSpiralifFirst.
				if (e.GetEntityType() == TraEntityType.Spiral && al.Entities.Count == 0)
					continue;
				AlignmentCurve curve = e.GetEntityType() switch
				{
					TraEntityType.Line => al.Entities.AddFixedLine(p1, p2),
					TraEntityType.Arc => al.Entities.AddFixedCurve(p1, p2, Math.Abs(e.startRadius), e.IsClockwise()),
					_ => al.Entities.AddFixedSpiral(al.Entities[al.Entities.Count - 1].EntityId, p1, GeometryHelper.GetPIPoint(p1, e.GetAngle(), p2, next.GetAngle(), e.length * 3), e.GetRadiusIn(), e.GetRadiusOut(), e.length, e.IsClockwise(), e.GetCivilSpiralType()),
				};
				// Records that were skipped keep IsAdded false.
				e.IsAdded = true;
				Call<object>(typeof(AlignmentHelper), "AddCANT", al, e.startCant, e.endCant, curve, cantType);
			}
			Call<object>(typeof(AlignmentHelper), "AddSpiralifFirst", list, al, cantType);
			// Set after AddSpiralifFirst, so the first geometry record's chainage applies to the
			// finished start; in the leading-spiral test that record is the spiral at 100.
			al.ReferencePointStation = list.First().chainage;
			// Takes valid rather than list, because only valid still holds the jump records.
			Call<object>(typeof(AlignmentHelper), "AddStationEquationsTra", valid, al);
			return al;
		}

		[Theory]
		[InlineData(AddhocCANTType.Full, false, false)]
		[InlineData(AddhocCANTType.Tangent, true, false)]
		[InlineData(AddhocCANTType.Full, false, true)]
		public void TrackRecords_BuildRailAlignmentWithCantAndEquation(AddhocCANTType cantType, bool scs, bool zeroLengthLead)
		{
			var original = Draw(scs).alignment;
			var records = ExportTra(original).Collection;
			// a zero-length spiral record ahead of the first line can't be laid; the rest is still built
			if (zeroLengthLead)
				records.Insert(1, new TrackRecord(0, 0, records[1].X, records[1].Y, records[1].tangentAngle, 0, 2));

			TransactionHelper.Wrap(ta =>
			{
				var al = ImportTra(ta, records, cantType);
				var source = (Alignment)ta.GetObject(original, OpenMode.ForRead);
				Assert.Equal(0, source.EndPoint.DistanceTo(al.EndPoint), 6);
				Assert.Equal(420, al.EndingStation, 6);
				var equation = al.StationEquations.Single();
				Assert.Equal((150.0, 1200.0), (Math.Round(equation.RawStationBack, 6), equation.StationAhead));
				// Station 210 lies mid-arc, where both cant types must give the full 0.1 m.
				Assert.Equal(0.1, al.RailAlignmentInfo.GetCantInfoAtStation(210).AppliedCANT, 6);
			});
		}

		[Fact]
		public void LeadingSpiral_IsLaidBackwardsFromTheElementAfterIt()
		{
			var original = Draw().alignment;
			var records = ExportTra(original).Collection;
			// Removing the first line makes the entry spiral at chainage 100, starting at
			// (1100,1000), the first geometry record.
			records.RemoveAt(1);

			TransactionHelper.Wrap(ta =>
			{
				var al = ImportTra(ta, records, AddhocCANTType.None);
				var source = (Alignment)ta.GetObject(original, OpenMode.ForRead);
				Assert.Equal(0, al.StartPoint.DistanceTo(new Point3d(1100, 1000, 0)), 6);
				Assert.Equal(0, source.EndPoint.DistanceTo(al.EndPoint), 6);
				// The built alignment runs from the spiral's chainage 100 to raw 420.
				Assert.Equal((100.0, 420.0), (Math.Round(al.StartingStation, 6), Math.Round(al.EndingStation, 6)));
			});
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void GradientRecords_BuildProfileOnAlignmentOrThroughReference(bool trackBased)
		{
			var (alignment, profile) = Draw();
			var records = ExportGra(profile).Collection;

			TransactionHelper.Wrap(ta =>
			{
				var al = (Alignment)ta.GetObject(alignment, OpenMode.ForRead);
				var civDoc = CivilApplication.ActiveDocument;
				var created = (Profile)ta.GetObject(Profile.CreateByLayout("Import", alignment, HostApplicationServices.WorkingDatabase.LayerZero, DrawingHelper.GetProfileStyles(civDoc).First().Key, civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0]), OpenMode.ForWrite);
				double Station(GradientRecord r)
				{
					// In track-based mode the alignment id is passed as the first id; otherwise
					// ObjectId.Null is passed there.
					var station = Call<double>(typeof(ProfileHelper), "GetStation", ta, trackBased ? alignment : ObjectId.Null, alignment, records, r.chainage, trackBased);
					// A station within 0.1 mm of either end is snapped onto that end, so a PVI at
					// 0 or 420 lands exactly on the alignment's range.
					return Math.Abs(station - al.EndingStation) < 0.0001 ? al.EndingStation : Math.Abs(station - al.StartingStation) < 0.0001 ? al.StartingStation : station;
				}
				foreach (var r in records.Skip(1))
					try { created.PVIs.AddPVI(Station(r), r.height); } catch { }
				// Runs after every PVI is added, because GetPVIAt must find the PVI the curve is
				// placed on.
				foreach (var r in records.Where(r => r.radius != 0))
					created.Entities.AddFreeCircularCurveByPVIAndRadius(created.PVIs.GetPVIAt(Station(r), r.height), Math.Abs(r.radius));

				var source = (Profile)ta.GetObject(profile, OpenMode.ForRead);
				// Stations 190, 200 and 215 fall inside the crest, which spans about 166 to 234.
				foreach (var station in new[] { 0.0, 150, 190, 200, 215, 420 })
					Assert.Equal(source.ElevationAt(station), created.ElevationAt(station), 6);
			});
		}

		[Theory]
		[InlineData(320, 250)]
		[InlineData(120, 120)]
		[InlineData(160, 110)]
		public void RawStation_RemovesEachJumpAtOrBeforeTheStation(double jumped, double raw)
		{
			Draw();
			TransactionHelper.Wrap(ta =>
			{
				var al = (Alignment)ta.GetObject(NewAlignment("Jumps"), OpenMode.ForWrite);
				al.Entities.AddFixedLine(new Point3d(0, 0, 0), new Point3d(500, 0, 0));
				// Two equations: raw 100 reads 150, and raw 250 reads 320.
				al.StationEquations.Add(100, 150, StationEquationType.Increasing);
				al.StationEquations.Add(250, 320, StationEquationType.Increasing);
				// Traced: 320 is at the second jump, so raw = 320 − 50 − 70 = 250; 120 lies before
				// the first jump's ahead value of 150 and stays 120; 160 − 50 = 110.
				Assert.Equal(raw, ProfileHelper.GetRawStation(al, jumped), 6);
			});
		}

		// The import window lists the cant types and pivot methods by the descriptions from Syleto.Import's resources.
		[Fact]
		public void ImportChoices_ReadTheirDescriptionsFromTheResources()
		{
			// Every member of both enums must carry a Description equal to the resource string
			// stored under the member's name.
			foreach (Enum value in Enum.GetValues(typeof(AddhocCANTType)).Cast<Enum>().Concat(Enum.GetValues(typeof(PivotMethodType)).Cast<Enum>()))
				Assert.Equal(global::Syleto.Import.Properties.Resources.ResourceManager.GetString(value.ToString()), value.GetType().GetField(value.ToString()).GetCustomAttribute<System.ComponentModel.DescriptionAttribute>().Description);
		}

		[Theory]
		[InlineData(78)]
		[InlineData(36)]
		public void ShortTrailingRecord_IsDropped(int size)
		{
			var path = Path.Combine(dir, "short");
			// Zero-filled 2.5 records: for 78 bytes that is 195, two whole records plus 39 left
			// over.
			File.WriteAllBytes(path, new byte[2 * size + size / 2]);
			Assert.Equal(2, size == 78 ? new TraEntities(path).Collection.Count : new GraEntities(path).Collection.Count);
		}

		[Fact]
		public void ExportOfAnEmptyAlignment_LogsTheErrorAndWritesNoHeader()
		{
			Draw();
			var error = new StringWriter();
			var old = Console.Error;
			// Console.Error is redirected to capture the exporter's message and restored in
			// finally, even when an assertion fails.
			Console.SetError(error);
			try
			{
				// An alignment with no entities gives an empty collection instead of a header-only
				// one.
				var tra = new TraEntities(TransactionHelper.Wrap(ta => NewAlignment("Empty")));
				Assert.Empty(tra.Collection);
			}
			finally
			{
				Console.SetError(old);
			}
			Assert.StartsWith("Error TRA/GRA Exporter: ", error.ToString());
		}

		[Theory]
		[InlineData(2, SpiralType.Clothoid, 2)]
		[InlineData(7, SpiralType.JapaneseCubic, 3)]
		public void SpiralIds_MapToCivilTypesAndBack(short id, SpiralType type, int exported)
		{
			var record = new TrackRecord { id = id };
			// Id 7 reads as JapaneseCubic but is written back as 3, so the export id of a type
			// need not equal the id it was read from.
			Assert.Equal((TraEntityType.Spiral, type, exported), (record.GetEntityType(), record.GetCivilSpiralType(), TrackRecord.GetSyletoSpiralID(type)));
		}
	}
}
