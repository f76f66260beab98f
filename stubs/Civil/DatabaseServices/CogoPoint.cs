// Stand-in for Civil cogo points: numbered points of the drawing with descriptions, styles and user-defined property values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public class CogoPoint : Entity
	{
		readonly Dictionary<string, object> _udpValues = new Dictionary<string, object>();

		public uint PointNumber { get; internal set; }

		public Point3d Location { get; set; }

		/// <summary>
		/// Read-only here, unlike the host's CogoPoint, where Easting, Northing and Elevation can
		/// also be set.
		/// </summary>
		public double Easting => Location.X;

		public double Northing => Location.Y;

		public double Elevation => Location.Z;

		public string RawDescription { get; set; } = "";

		public ObjectId LabelStyleId { get; set; }

		public string GetUDPValue(UDPString udp) => (string)GetValue(udp);

		public int GetUDPValue(UDPInteger udp) => (int)GetValue(udp);

		public double GetUDPValue(UDPDouble udp) => (double)GetValue(udp);

		public bool GetUDPValue(UDPBoolean udp) => (bool)GetValue(udp);

		public void SetUDPValue(UDPString udp, string value) => _udpValues[udp.Key] = value ?? "";

		object GetValue(UDP udp) => _udpValues.TryGetValue(udp.Key, out object value) ? value : udp.Default;
	}

	/// <summary>The cogo points of a drawing, as ids in creation order.</summary>
	public class CogoPointCollection : IEnumerable<ObjectId>
	{
		readonly Database _db;

		internal CogoPointCollection(Database db)
		{
			_db = db;
		}

		IEnumerable<CogoPoint> Points => _db.Objects.OfType<CogoPoint>();

		public int Count => Points.Count();

		// Points get the next free number after the highest one in use.
		public ObjectId Add(Point3d location, bool useNextPointNumSetting)
		{
			// useNextPointNumSetting is ignored here; the host takes the drawing's next point
			// number setting when it is true.
			uint number = Points.Select(p => p.PointNumber).DefaultIfEmpty(0u).Max() + 1;
			return CivilDocument.AddToModelSpace(_db, new CogoPoint { Location = location, PointNumber = number }, ObjectId.Null);
		}

		public ObjectId GetPointByPointNumber(uint pointNumber) =>
			Points.FirstOrDefault(p => p.PointNumber == pointNumber)?.ObjectId ?? throw new ArgumentException("No point number " + pointNumber);

		public IEnumerator<ObjectId> GetEnumerator() => Points.Select(p => p.ObjectId).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
