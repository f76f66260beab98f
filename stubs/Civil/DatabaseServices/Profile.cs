// Stand-in for the Civil profile API: layout profiles with PVIs and circular vertical curves, computed for real.
// Conventions: stations and elevations in drawing units; grades are ratios (0.012 = 1.2 %); a vertical curve is a true
// circle in the station-elevation plane, tangent to both grade lines, its tangent length T = R·tan(Δ/2) measured along
// the grade lines; Length of every profile entity is its horizontal extent (EndStation - StartStation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
	public enum ProfileEntityType { None = 0, Tangent = 1, Circular = 2, ParabolaSymmetric = 3, ParabolaAsymmetric = 4 }

	public enum VerticalCurveType { Crest = 0, Sag = 1 }

	[Serializable]
	public class Profile : Feature
	{
		const double FitTolerance = 1e-4;
		internal ObjectId _alignmentId;
		internal List<ProfilePVI> _pvis = new List<ProfilePVI>();

		public ObjectId AlignmentId => _alignmentId;

		public ProfilePVICollection PVIs => new ProfilePVICollection(this);

		public ProfileEntityCollection Entities => new ProfileEntityCollection(BuildEntities());

		public double StartingStation => _pvis.Count > 0 ? _pvis[0].Station : GetAlignment().StartingStation;

		public double EndingStation => _pvis.Count > 0 ? _pvis[_pvis.Count - 1].Station : GetAlignment().EndingStation;

		public static ObjectId CreateByLayout(string profileName, CivilDocument civilDocument, string alignmentName, string layerName, string styleName, string labelSetName)
		{
			var db = CivilDataUtil.GetDatabase(civilDocument);
			var alignmentId = civilDocument.GetAlignmentIds().Cast<ObjectId>()
				.FirstOrDefault(id => CivilDataUtil.Open<Alignment>(id).Name == alignmentName);
			if (alignmentId.IsNull)
				throw new ArgumentException("No alignment named " + alignmentName);
			var styles = civilDocument.Styles;
			return CreateByLayout(profileName, alignmentId, CivilDataUtil.LayerId(db, layerName), styles.ProfileStyles[styleName],
				styles.LabelSetStyles.ProfileLabelSetStyles[labelSetName]);
		}

		public static ObjectId CreateByLayout(string profileName, ObjectId alignmentId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
		{
			var alignment = CivilDataUtil.Open<Alignment>(alignmentId);
			if (string.IsNullOrWhiteSpace(profileName) || alignment.GetProfileIds().Cast<ObjectId>().Any(id => CivilDataUtil.Open<Profile>(id).Name == profileName))
				throw new ArgumentException("Profile name is empty or already used on this alignment: " + profileName);
			if (layerId.IsNull || styleId.IsNull || labelSetId.IsNull)
				throw new ArgumentException("Layer, style and label set are required");
			// The label set id is only checked for null and is not kept on the profile, so the new
			// profile carries no label set in this stub; Civil 3D applies the given profile label
			// set to the profile it creates.
			var profile = new Profile { _alignmentId = alignmentId, Name = profileName, StyleId = styleId };
			return CivilDocument.AddToModelSpace(alignmentId.Database, profile, layerId);
		}

		internal Alignment GetAlignment() => CivilDataUtil.Open<Alignment>(_alignmentId);

		public double ElevationAt(double station)
		{
			if (_pvis.Count < 2 || station < StartingStation - 1e-8 || station > EndingStation + 1e-8)
				throw new ArgumentOutOfRangeException(nameof(station), "Station is outside the profile");
			var entity = BuildEntities().First(e => station <= e.EndStation + 1e-8);
			return entity.ElevationAt(station);
		}

		// Circle tangent to the grade lines through the neighbours of the PVI at index i.
		internal CurveGeometry CurveAt(int i, double radius, double length)
		{
			if (i <= 0 || i >= _pvis.Count - 1)
				throw new InvalidOperationException("A vertical curve needs a PVI with a grade on both sides");
			var prev = _pvis[i - 1];
			var pvi = _pvis[i];
			var next = _pvis[i + 1];
			double g1 = (pvi.Elevation - prev.Elevation) / (pvi.Station - prev.Station);
			double g2 = (next.Elevation - pvi.Elevation) / (next.Station - pvi.Station);
			double a1 = Math.Atan(g1), a2 = Math.Atan(g2);
			double delta = Math.Abs(a2 - a1);
			if (delta < 1e-12)
				throw new InvalidOperationException("No grade change at the PVI");
			if (double.IsNaN(radius))
				radius = length / (Math.Tan(delta / 2) * (Math.Cos(a1) + Math.Cos(a2)));
			if (!(radius > 0) || double.IsInfinity(radius))
				throw new ArgumentException("Radius or length must be positive");
			double t = radius * Math.Tan(delta / 2);
			var c = new CurveGeometry
			{
				PVIStation = pvi.Station, Radius = radius, GradeIn = g1, GradeOut = g2,
				StartStation = pvi.Station - t * Math.Cos(a1), StartElevation = pvi.Elevation - t * Math.Sin(a1),
				EndStation = pvi.Station + t * Math.Cos(a2), EndElevation = pvi.Elevation + t * Math.Sin(a2),
			};
			// The centre lies on the normal of the incoming grade, above the curve for a sag, below for a crest.
			double side = g2 > g1 ? 1 : -1;
			c.CenterStation = c.StartStation - side * radius * Math.Sin(a1);
			c.CenterElevation = c.StartElevation + side * radius * Math.Cos(a1);
			return c;
		}

		// Throws when a curve runs past a neighbouring PVI or overlaps the neighbouring curve.
		internal void Validate()
		{
			double lastEnd = double.NegativeInfinity;
			for (int i = 0; i < _pvis.Count; i++)
			{
				if (i > 0 && _pvis[i].Station - _pvis[i - 1].Station < 1e-6)
					throw new InvalidOperationException("Two PVIs at one station");
				var pvi = _pvis[i];
				if (!pvi.HasCurve)
				{
					if (pvi.Station < lastEnd - FitTolerance)
						throw new InvalidOperationException("A vertical curve runs past the PVI at station " + pvi.Station);
					lastEnd = pvi.Station;
					continue;
				}
				var c = CurveAt(i, pvi.CurveRadius, pvi.CurveLength);
				if (c.StartStation < lastEnd - FitTolerance || c.EndStation > _pvis[i + 1].Station + FitTolerance)
					throw new InvalidOperationException("The vertical curve at station " + pvi.Station + " does not fit between its neighbours");
				lastEnd = c.EndStation;
			}
		}

		internal void Change(Action change)
		{
			NoteWrite();
			var saved = _pvis.Select(p => p.Clone()).ToList();
			try
			{
				change();
				Validate();
			}
			catch
			{
				_pvis = saved;
				throw;
			}
		}

		internal List<ProfileEntity> BuildEntities()
		{
			var list = new List<ProfileEntity>();
			if (_pvis.Count < 2)
				return list;
			double st = _pvis[0].Station, el = _pvis[0].Elevation;
			for (int i = 1; i < _pvis.Count; i++)
			{
				var pvi = _pvis[i];
				if (!pvi.HasCurve || i == _pvis.Count - 1)
				{
					AddTangent(list, st, el, pvi.Station, pvi.Elevation);
					st = pvi.Station;
					el = pvi.Elevation;
					continue;
				}
				var c = CurveAt(i, pvi.CurveRadius, pvi.CurveLength);
				AddTangent(list, st, el, c.StartStation, c.StartElevation);
				list.Add(new ProfileCircular(c) { EntityId = list.Count + 1 });
				st = c.EndStation;
				el = c.EndElevation;
			}
			return list;
		}

		static void AddTangent(List<ProfileEntity> list, double s1, double e1, double s2, double e2)
		{
			if (s2 - s1 > 1e-9)
				list.Add(new ProfileTangent(s1, e1, s2, e2) { EntityId = list.Count + 1 });
		}

		internal int IndexOf(double station, double elevation)
		{
			int best = -1;
			double bestDist = double.MaxValue;
			for (int i = 0; i < _pvis.Count; i++)
			{
				double ds = Math.Abs(_pvis[i].Station - station), de = Math.Abs(_pvis[i].Elevation - elevation);
				if (ds <= 1e-3 && de <= 1e-3 && ds + de < bestDist)
				{
					best = i;
					bestDist = ds + de;
				}
			}
			return best;
		}
	}

	[Serializable]
	internal class CurveGeometry
	{
		public double PVIStation, Radius, GradeIn, GradeOut, StartStation, StartElevation, EndStation, EndElevation, CenterStation, CenterElevation;
	}

	[Serializable]
	public class ProfilePVI
	{
		[NonSerialized] internal Profile _profile;
		internal double CurveRadius = double.NaN, CurveLength = double.NaN;

		internal ProfilePVI(Profile profile, double station, double elevation)
		{
			_profile = profile;
			Station = station;
			Elevation = elevation;
		}

		/// <summary>
		/// In this stub, Station and Elevation can be set only from inside the stub, so a caller
		/// cannot move a PVI by assigning them; in Civil 3D both properties of a ProfilePVI can be
		/// set.
		/// </summary>
		public double Station { get; internal set; }

		public double Elevation { get; internal set; }

		internal bool HasCurve => !double.IsNaN(CurveRadius) || !double.IsNaN(CurveLength);

		public ProfileEntityType PVIType => HasCurve ? ProfileEntityType.Circular : ProfileEntityType.None;

		public ProfileEntity VerticalCurve
		{
			get
			{
				if (!HasCurve || _profile == null)
					return null;
				return _profile.BuildEntities().OfType<ProfileCircular>().FirstOrDefault(c => c.PVIStation == Station);
			}
		}

		internal ProfilePVI Clone() => (ProfilePVI)MemberwiseClone();
	}

	public class ProfilePVICollection : IEnumerable<ProfilePVI>
	{
		readonly Profile _profile;

		internal ProfilePVICollection(Profile profile)
		{
			_profile = profile;
		}

		public int Count => _profile._pvis.Count;

		public ProfilePVI this[int index] => Attach(_profile._pvis[index]);

		ProfilePVI Attach(ProfilePVI pvi)
		{
			pvi._profile = _profile;
			return pvi;
		}

		public ProfilePVI AddPVI(double station, double elevation)
		{
			if (double.IsNaN(station) || double.IsNaN(elevation))
				throw new ArgumentException("Station and elevation must be numbers");
			var alignment = _profile.GetAlignment();
			if (station < alignment.StartingStation - 1e-4 || station > alignment.EndingStation + 1e-4)
				throw new ArgumentOutOfRangeException(nameof(station), "Station is outside the alignment");
			var pvi = new ProfilePVI(_profile, station, elevation);
			_profile.Change(() =>
			{
				_profile._pvis.Add(pvi);
				_profile._pvis.Sort((a, b) => a.Station.CompareTo(b.Station));
			});
			return pvi;
		}

		public ProfilePVI AddPVIArc(double station, double elevation, double radius)
		{
			ProfilePVI pvi = null;
			_profile.Change(() =>
			{
				pvi = AddPVI(station, elevation);
				pvi.CurveRadius = radius;
				_profile.CurveAt(_profile._pvis.IndexOf(pvi), radius, double.NaN);
			});
			return pvi;
		}

		public ProfilePVI GetPVIAt(double station, double elevation)
		{
			int i = _profile.IndexOf(station, elevation);
			if (i < 0)
				throw new ArgumentException("No PVI at station " + station + ", elevation " + elevation);
			return Attach(_profile._pvis[i]);
		}

		public void RemoveAt(double station, double elevation)
		{
			int i = _profile.IndexOf(station, elevation);
			if (i < 0)
				throw new ArgumentException("No PVI at station " + station + ", elevation " + elevation);
			_profile.Change(() => _profile._pvis.RemoveAt(i));
		}

		public IEnumerator<ProfilePVI> GetEnumerator() => _profile._pvis.Select(Attach).ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	[Serializable]
	public abstract class ProfileEntity
	{
		public int EntityId { get; internal set; }

		public abstract ProfileEntityType EntityType { get; }

		public double StartStation { get; protected set; }

		public double EndStation { get; protected set; }

		public double StartElevation { get; protected set; }

		public double EndElevation { get; protected set; }

		public double Length => EndStation - StartStation;

		internal abstract double ElevationAt(double station);
	}

	[Serializable]
	public class ProfileTangent : ProfileEntity
	{
		internal ProfileTangent(double s1, double e1, double s2, double e2)
		{
			StartStation = s1;
			StartElevation = e1;
			EndStation = s2;
			EndElevation = e2;
		}

		public override ProfileEntityType EntityType => ProfileEntityType.Tangent;

		public double Grade => (EndElevation - StartElevation) / (EndStation - StartStation);

		internal override double ElevationAt(double station) => StartElevation + (station - StartStation) * Grade;
	}

	[Serializable]
	public class ProfileCircular : ProfileEntity
	{
		readonly CurveGeometry _c;

		internal ProfileCircular(CurveGeometry c)
		{
			_c = c;
			StartStation = c.StartStation;
			StartElevation = c.StartElevation;
			EndStation = c.EndStation;
			EndElevation = c.EndElevation;
		}

		public override ProfileEntityType EntityType => ProfileEntityType.Circular;

		public double Radius => _c.Radius;

		public double GradeIn => _c.GradeIn;

		public double GradeOut => _c.GradeOut;

		public VerticalCurveType CurveType => _c.GradeOut > _c.GradeIn ? VerticalCurveType.Sag : VerticalCurveType.Crest;

		internal double PVIStation => _c.PVIStation;

		internal override double ElevationAt(double station)
		{
			double dx = station - _c.CenterStation;
			double dy = Math.Sqrt(Math.Max(0, _c.Radius * _c.Radius - dx * dx));
			return CurveType == VerticalCurveType.Sag ? _c.CenterElevation - dy : _c.CenterElevation + dy;
		}
	}

	public class ProfileEntityCollection : IEnumerable<ProfileEntity>
	{
		readonly List<ProfileEntity> _entities;

		internal ProfileEntityCollection(List<ProfileEntity> entities)
		{
			_entities = entities;
		}

		public int Count => _entities.Count;

		public ProfileEntity this[int index] => _entities[index];

		/// <summary>
		/// Only circular vertical curves can be added in this stub, and BuildEntities yields only
		/// Tangent and Circular entities, never the parabola types in ProfileEntityType; Civil 3D's
		/// ProfileEntityCollection also adds symmetric and asymmetric parabolic curves.
		/// </summary>
		public ProfileCircular AddFreeCircularCurveByPVIAndRadius(ProfilePVI pvi, double radius) => AddCurve(pvi, radius, double.NaN);

		public ProfileCircular AddFreeCircularCurveByPVIAndLength(ProfilePVI pvi, double length) => AddCurve(pvi, double.NaN, length);

		static ProfileCircular AddCurve(ProfilePVI pvi, double radius, double length)
		{
			var profile = pvi?._profile ?? throw new ArgumentNullException(nameof(pvi));
			int i = profile._pvis.FindIndex(p => Math.Abs(p.Station - pvi.Station) < 1e-9);
			if (i < 0)
				throw new ArgumentException("The PVI is not on this profile");
			var target = profile._pvis[i];
			if (target.HasCurve)
				throw new InvalidOperationException("The PVI already has a vertical curve");
			profile.Change(() =>
			{
				target.CurveRadius = radius;
				target.CurveLength = length;
			});
			pvi.CurveRadius = target.CurveRadius;
			pvi.CurveLength = target.CurveLength;
			return (ProfileCircular)target.VerticalCurve;
		}

		public IEnumerator<ProfileEntity> GetEnumerator() => _entities.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
