/*
 * Checks the library's database helpers against fresh drawings: transaction wrapping and rollback,
 * typed object ids, layers, block import and insertion, entity creation and reads by expression,
 * model space queries, extension dictionaries, XData and class trees. Each test opens a new
 * drawing with Drawing.New and then draws through helpers that take no database, so it relies on
 * that drawing being the active one. Many asserts run outside any transaction on purpose, to show
 * which helpers open their own transaction and which throw without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoCAD.Extensions.ApplicationServices;
using AutoCAD.Extensions.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Exception = System.Exception;
using Xunit;

namespace Tests.AutoCADExtensions
{
	/// <summary>
	/// Putting every test class in the xUnit collection "Drawing" keeps them from running in
	/// parallel, since they all switch the active document and the console streams.
	/// </summary>
	[Collection("Drawing")]
	public class DatabaseServicesTests
	{
		[Fact]
		public void Wrap_ReusesTopTransaction_AndAbortsOnException()
		{
			var db = Drawing.New().Database;
			// With no transaction open, Check throws InvalidOperationException, which fixes the
			// starting state before the first Wrap.
			Assert.Throws<InvalidOperationException>(() => TransactionHelper.Check());
			ObjectId<Line> kept = default, lost = default;
			TransactionHelper.Wrap(outer =>
			{
				kept = Drawing.Line(0, 0, 1, 0);
				// A nested Wrap on the database hands its lambda the outer transaction itself, so
				// the count of active transactions stays at 1.
				db.Wrap(inner => Assert.Same(outer, inner));
				Assert.Equal(1, db.TransactionManager.NumberOfActiveTransactions);
			});
			// The exception leaves Wrap with its own type, and the whole transaction is aborted:
			// the new line disappears and kept's end point stays at (1,0,0).
			var ex = Assert.Throws<ArgumentException>(() => TransactionHelper.Wrap(ta =>
			{
				lost = Drawing.Line(0, 0, 2, 0);
				kept.GetObject(OpenMode.ForWrite).EndPoint = new Point3d(5, 0, 0);
				throw new ArgumentException("boom");
			}));
			Assert.Equal(0, db.TransactionManager.NumberOfActiveTransactions);
			Assert.True(kept.TheId.IsValid);
			Assert.False(lost.TheId.IsValid);
			Assert.Equal(new Point3d(1, 0, 0), kept.Object.EndPoint);
			// createNew nests a transaction of its own: its abort leaves the outer work alone
			TransactionHelper.Wrap(outer =>
			{
				// The inner transaction aborts on its exception and undoes the move to (9,9,0),
				// while the outer transaction still reads the end point (1,0,0).
				Assert.ThrowsAny<Exception>(() => db.Wrap(_ => { kept.GetObject(OpenMode.ForWrite).EndPoint = new Point3d(9, 9, 0); throw new Exception(); }, createNew: true));
				Assert.Equal(new Point3d(1, 0, 0), kept.GetObject(OpenMode.ForRead).EndPoint);
				// Wrap with a function passes its result through, here 9.
				Assert.Equal(9, TransactionHelper.Wrap(_ => 9));
			});
		}

		[Fact]
		public void TypedObjectId_OpensWithAndWithoutTransaction()
		{
			Drawing.New();
			var line = Drawing.Line(0, 0, 3, 4);
			// A line from (0,0) to (3,4) has length 5; .Object reads it without an open
			// transaction, and inside Wrap it gives the same value.
			Assert.Equal(5, line.Object.Length, 9);
			Assert.Equal(5, TransactionHelper.Wrap(_ => line.Object.Length), 9);
			// GetObject with only an open mode needs a running transaction and throws
			// InvalidOperationException outside one.
			Assert.Throws<InvalidOperationException>(() => line.GetObject(OpenMode.ForRead));
			// The null id with a null transaction gives null instead of throwing.
			Assert.Null(ObjectId<Line>.Null.GetObject(null, OpenMode.ForRead));
			ObjectId plain = line;
			Assert.True(line == (ObjectId<Line>)plain);
			// Within one transaction both GetObject overloads return the same opened instance.
			TransactionHelper.Wrap(ta => Assert.Same(line.GetObject(ta), line.GetObject(OpenMode.ForRead, false, false)));
			// DeleteObject runs outside any transaction and leaves the id erased; on the null id
			// it does nothing and does not throw.
			line.DeleteObject();
			Assert.True(plain.IsErased);
			ObjectId<Line>.Null.DeleteObject();
		}

		[Fact]
		public void Layers_AreCreatedOnce_CopyTheCurrentLayer_AndListSorted()
		{
			var db = Drawing.New().Database;
			// The current layer gets color 3 first because new layers copy it, which the color
			// check on Walls confirms.
			TransactionHelper.Wrap(_ => db.GetCurrentLayer(OpenMode.ForWrite).ColorIndex = 3);
			var walls = db.CreateLayer("Walls");
			// Creating a layer whose name already exists returns the existing id rather than a
			// second layer.
			Assert.Equal(walls, db.CreateLayer("Walls"));
			Assert.Equal(walls, db.HasLayer("Walls"));
			// A blank name gives the null id, as does HasLayer for a layer that is missing.
			Assert.True(db.CreateLayer("  ").IsNull);
			Assert.True(db.HasLayer("Doors").IsNull);
			db.CreateLayer("Axes");
			Assert.Equal(3, walls.Object.ColorIndex);
			// Layer ids come back sorted by name, with "0" ahead of the letters.
			Assert.Equal(new[] { "0", "Axes", "Walls" }, db.GetAllLayerIds().Select(id => id.Object.Name));
			// GetAllLayers opens the records and so needs the surrounding transaction; the drawing
			// now holds 3 layers.
			TransactionHelper.Wrap(_ => Assert.Equal(3, db.GetAllLayers().Count()));
			Assert.Equal("Walls", ((ObjectId)Drawing.Line(0, 0, 1, 1, "Walls")).GetLayerName());
			// A layer record is not on a layer itself, so its layer name reads as null.
			Assert.Null(((ObjectId)walls).GetLayerName());
		}

		[Fact]
		public void Blocks_AreImportedFromASavedDrawing_AndInsertedWithAttributes()
		{
			// The source drawing gets a block "Pump" holding a circle and an attribute definition
			// NR at (1,0,0), plus one line in model space, and is then saved to a temp file.
			var source = Drawing.New();
			string file = Drawing.TempPath();
			TransactionHelper.Wrap(ta =>
			{
				var blocks = (BlockTable)ta.GetObject(source.Database.BlockTableId, OpenMode.ForWrite);
				var pump = new BlockTableRecord { Name = "Pump" };
				blocks.Add(pump);
				ta.AddNewlyCreatedDBObject(pump, true);
				foreach (Entity e in new Entity[] { new Circle(Point3d.Origin, Vector3d.ZAxis, 2), new AttributeDefinition(new Point3d(1, 0, 0), "?", "NR", "Number", ObjectId.Null) })
				{
					pump.AppendEntity(e);
					ta.AddNewlyCreatedDBObject(e, true);
				}
			});
			// This line lands in the source drawing, still the active one, and later becomes the
			// only entity of the block made from the whole file.
			Drawing.Line(0, 0, 10, 0);
			source.Database.SaveAs(file, DwgVersion.Current);

			var doc = Drawing.New();
			// A path that was never written gives the null id.
			Assert.True(doc.ImportBlockFromDwg(new FileInfo(Drawing.TempPath()), "Pump").IsNull);
			var pumpId = doc.ImportBlockFromDwg(new FileInfo(file), "Pump");
			Assert.Equal("Pump", pumpId.Object.Name);
			// Importing the same block again returns the id already in the drawing.
			Assert.Equal(pumpId, doc.ImportBlockFromDwg(new FileInfo(file), "Pump"));
			Assert.True(doc.TryInsertBlockReference("Valve", Point3d.Origin, new Dictionary<string, string>()).IsNull);
			// The attribute moves with the reference: (1,0,0) in the definition plus the insertion
			// point (10,5,0) gives (11,5,0).
			var reference = doc.TryInsertBlockReference("Pump", new Point3d(10, 5, 0), new Dictionary<string, string> { ["NR"] = "P1" }, "Pumps");
			TransactionHelper.Wrap(ta =>
			{
				var br = reference.GetObject(ta);
				Assert.Equal("Pumps", br.Layer);
				var attribute = (AttributeReference)ta.GetObject(br.AttributeCollection[0], OpenMode.ForRead);
				Assert.Equal(("NR", "P1", new Point3d(11, 5, 0)), (attribute.Tag, attribute.TextString, attribute.Position));
			});

			// The block built from the whole file is named after the file without its extension
			// and holds its model space, which is only the line; the Pump definition stays out.
			var asBlock = new ObjectId<BlockTableRecord>(doc.ImportDwgAsBlock(new FileInfo(file)));
			Assert.Equal(Path.GetFileNameWithoutExtension(file), asBlock.Object.Name);
			TransactionHelper.Wrap(ta => Assert.IsType<Line>(ta.GetObject(asBlock.GetObject(ta).Cast<ObjectId>().Single(), OpenMode.ForRead)));
			// A .dxf path, which does not exist either, is rejected with ArgumentException.
			Assert.Throws<ArgumentException>(() => doc.ImportDwgAsBlock(new FileInfo(Drawing.TempPath(".dxf"))));
		}

		[Fact]
		public void Entities_AreCreatedReadByExpressionAndDeleted()
		{
			var db = Drawing.New().Database;
			db.CreateLayer("Axes");
			var line = Drawing.Line(0, 0, 3, 4, "Axes");
			ObjectId id = line;
			// GetValue evaluates a dotted path of properties and method calls on the opened
			// object, such as the layer record's name or the end point's Y.
			Assert.Equal("Axes", id.GetValue<string>("LayerId.Name"));
			Assert.Equal(5.0, id.GetValue<double>("Length"));
			Assert.Equal(4.0, id.GetValue<double>("EndPoint.Y"));
			Assert.Equal("Line", id.GetValue<Type>("GetType()").Name);
			Assert.Equal(typeof(Line), id.GetUnderlyingType());
			// An unknown member makes GetValue throw a plain Exception, while GetProperty returns
			// the type's default, 0.0.
			var ex = Assert.Throws<Exception>(() => id.GetValue<double>("Width"));
			Assert.StartsWith("Error evaluationg Expression Width", ex.Message);
			Assert.Equal(0.0, id.GetProperty<double>("Width"));
			// SetLineType reports whether the linetype was set: true for DASHED, false for a name
			// the drawing lacks.
			Assert.True(line.Object.SetLineType("DASHED"));
			Assert.False(line.Object.SetLineType("NoSuchType"));
			// DeleteFromDatabase needs an open transaction; inside one it also accepts a line that
			// was never added to any database.
			Assert.Throws<InvalidOperationException>(() => line.Object.DeleteFromDatabase());
			TransactionHelper.Wrap(_ =>
			{
				new Line().DeleteFromDatabase();
				line.GetObject(OpenMode.ForWrite).DeleteFromDatabase();
			});
			Assert.True(id.IsErased);
			// AddToDatabase with no layer places the circle on layer "0".
			var circle = new Circle(new Point3d(1, 1, 0), Vector3d.ZAxis, 1).AddToDatabase(db);
			Assert.Equal("0", circle.Object.Layer);
		}

		[Fact]
		public void ModelSpace_IsQueriedByLayerAndClass()
		{
			var doc = Drawing.New();
			var db = doc.Database;
			var a = Drawing.Line(0, 0, 1, 0, "A");
			var b = Drawing.Circle(0, 0, 1, "B");
			// c is created through the database on layer B, so B holds the circle and this line,
			// listed in creation order.
			var c = db.Create<Line>(l => l.Layer = "B");
			// read after the queries' own transactions have ended
			Assert.Equal(new ObjectId[] { b, c }, db.FilterByLayers(new[] { "B" }).ToArray());
			// Circle and Line match only their own class, while Curve also matches subclasses and
			// counts both lines and the circle: 3.
			Assert.Equal(new[] { b }, db.GetAllObjectIdsOfType<Circle>().ToArray());
			Assert.Equal(new[] { a, c }, db.GetAllObjectIdsOfType<Line>().ToArray());
			Assert.Equal(3, db.GetAllObjectIdsOfType<Curve>().Count());
			// A new drawing holds only the "Standard" text style.
			Assert.Equal("Standard", db.GetAllTextStyleIds().Single().Object.Name);
			TransactionHelper.Wrap(_ => Assert.Contains("Model", doc.GetAllLayouts().Keys));
		}

		[Fact]
		public void ExtensionDictionary_StoresTypedValuesPerApplication()
		{
			var db = Drawing.New().Database;
			ObjectId line = Drawing.Line(0, 0, 1, 0);
			ObjectId circle = Drawing.Circle(0, 0, 1);
			// Reading an application's dictionary that does not exist gives defaults: 0, false and
			// an empty array.
			using (var read = ExtensionDictionary.Get(line, "App", OpenMode.ForRead))
				Assert.Equal((0, false, 0), (read.Get<int>("n"), read.Get<bool>("b"), read.GetMany<double>("d").Length));
			// That read does not create the extension dictionary.
			Assert.True(new ObjectId<Line>(line).Object.ExtensionDictionary.IsNull);
			TransactionHelper.Wrap(_ =>
			{
				using var dict = ExtensionDictionary.Get(line, "App", OpenMode.ForWrite);
				dict.Set("n", 1);
				// Setting a key again overwrites it, so n ends at 42.
				dict.Set("n", 42);
				// Several values are stored as one list; Get returns the first and GetMany returns
				// all of them.
				dict.Set("b", true, false);
				dict.Set("d", 1.5, 2.5);
				dict.Set("s", "x");
				dict.Set("l", 7L);
				dict.SetObjectId("ref", false, circle);
			});
			TransactionHelper.Wrap(_ =>
			{
				using var dict = ExtensionDictionary.Get(line, "App", OpenMode.ForRead);
				Assert.Equal((42, true, "x", 7L), (dict.Get<int>("n"), dict.Get<bool>("b"), dict.Get<string>("s"), dict.Get<long>("l")));
				Assert.Equal(new[] { 1.5, 2.5 }, dict.GetMany<double>("d"));
				Assert.Equal(new[] { true, false }, dict.GetMany<bool>("b"));
				Assert.Equal(circle, dict.Get<ObjectId>("ref"));
				Assert.Null(dict.Get<string>("missing"));
				using var other = ExtensionDictionary.Get(line, "Other", OpenMode.ForRead);
				// Entries are kept per application name, so "Other" sees none of App's keys.
				Assert.Empty(other.GetMany<int>("n"));
			});
		}

		[Fact]
		public void XData_KeepsKeyValuePairsPerRegisteredApplication()
		{
			var db = Drawing.New().Database;
			ObjectId line = Drawing.Line(0, 0, 1, 0);
			// XData that was never written reads as the type's default, 0.
			Assert.Equal(0, line.GetXData<int>("APP", "n"));
			line.AddOrUpdateXData("APP", "n", new TypedValue((int)DxfCode.ExtendedDataInteger32, 5));
			// Updating an existing key replaces its value, so 5 becomes 6.
			line.AddOrUpdateXData("APP", "n", new TypedValue((int)DxfCode.ExtendedDataInteger32, 6));
			line.AddOrUpdateXData("APP", "s", new TypedValue((int)DxfCode.ExtendedDataAsciiString, "v"));
			// SetXData works on an object opened for read and registers the application name, as
			// the RegAppTable check below shows.
			TransactionHelper.Wrap(ta => ta.GetObject(line, OpenMode.ForRead).SetXData("OTHER", new ApplicationXData { new TypedValue((int)DxfCode.ExtendedDataReal, 1.5) }));
			Assert.Equal(6, line.GetXData<int>("APP", "n"));
			Assert.Equal("v", line.GetXData("APP", "s"));
			// Reading the int entry as string gives null, not a converted value.
			Assert.Null(line.GetXData<string>("APP", "n"));
			Assert.Equal(new[] { "APP", "OTHER" }, line.GetXData().Keys.OrderBy(k => k));
			// APP's two key-value pairs give a count of 4.
			Assert.Equal(4, line.GetXData("APP").Count);
			TransactionHelper.Wrap(ta => Assert.True(((RegAppTable)ta.GetObject(db.RegAppTableId, OpenMode.ForRead)).Has("OTHER")));
			// another application's records without braces stay out of the lists read and written back
			db.EnsureXDataApplicationName("RAW");
			TransactionHelper.Wrap(ta => ta.GetObject(line, OpenMode.ForWrite).XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "RAW"), new TypedValue((int)DxfCode.ExtendedDataInteger32, 9)));
			line.AddOrUpdateXData("APP", "n", new TypedValue((int)DxfCode.ExtendedDataInteger32, 7));
			// OTHER's single real 1.5 survives RAW's entries and the rewrite of APP.
			Assert.Equal(new object[] { 1.5 }, line.GetXData("OTHER").Select(tv => tv.Value));
		}

		[Fact]
		public void RXTree_GroupsIdsByClassHierarchy()
		{
			var db = Drawing.New().Database;
			var l1 = Drawing.Line(0, 0, 1, 0);
			var l2 = Drawing.Line(0, 0, 2, 0);
			var c = Drawing.Circle(0, 0, 1);
			// The root is the nearest class shared by all ids: two lines give AcDbLine, and adding
			// a circle widens it to AcDbCurve, whose children are sorted by name.
			var tree = new RXTree(new ObjectId[] { l1, l2 });
			Assert.Equal("AcDbLine", tree.Root.ToString());
			tree.Add(c);
			Assert.Equal("AcDbCurve", tree.Root.ToString());
			Assert.Equal(new[] { "AcDbCircle", "AcDbLine" }, tree.Root.Children.Select(i => i.ToString()));
			tree.Remove(c);
			Assert.Equal("AcDbLine", tree.Root.ToString());
			tree.Remove(l1);
			tree.Remove(l2);
			// An empty tree falls back to AcDbObject, and a single circle then makes AcDbCircle
			// the root.
			Assert.Equal("AcDbObject", tree.Root.ToString());
			tree.Add(c);
			Assert.Equal("AcDbCircle", tree.Root.ToString());
			// Built from Curve and the database, the tree's children hold the two lines and the
			// circle, 3 ids in all.
			Assert.Equal(3, new RXTree(typeof(Curve), db).Root.Children.Cast<RXTreeItem>().Sum(i => i.ObjectIds.Count));
			// A type that is not a database object throws ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => new RXTree(typeof(string), db));
		}
	}
}
