// Stand-in for the host's alignment entities and sub-entities (lines, arcs, spirals, compound groups); directions are azimuths, see Geometry/AlignmentGeometry.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;

namespace Autodesk.Civil.DatabaseServices
{
	/// <summary>An entity of an alignment: one or more geometry parts (sub-entities), in travel order.</summary>
	[Serializable]
	public abstract class AlignmentEntity
	{
		internal Alignment Owner;
		internal readonly Segment[] Parts;

		internal AlignmentEntity(Alignment owner, int id, params Segment[] parts)
		{
			Owner = owner;
			EntityId = id;
			Parts = parts;
		}

		public int EntityId { get; }

		/// <summary>
		/// The compound entities (AlignmentSCS and the others below) do not override this, so in
		/// this stub they report the enum's default value. In Civil 3D, each compound entity
		/// reports its own kind, such as spiral-curve-spiral for an AlignmentSCS.
		/// </summary>
		public virtual AlignmentEntityType EntityType => default;

		public int SubEntityCount => Parts.Length;

		public AlignmentSubEntity this[int index]
		{
			get
			{
				if (index < 0 || index >= Parts.Length)
					throw new ArgumentOutOfRangeException(nameof(index));
				var part = Parts[index];
				return part.IsStraight ? new AlignmentSubEntityLine(this, index)
					: part.IsCircular ? new AlignmentSubEntityArc(this, index)
					: new AlignmentSubEntitySpiral(this, index);
			}
		}

		internal double TotalLength => Parts.Sum(p => p.Length);

		internal double Start => Owner.StartStationOf(this);
	}

	/// <summary>A line, arc or spiral.</summary>
	[Serializable]
	public abstract class AlignmentCurve : AlignmentEntity
	{
		internal AlignmentCurve(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }

		internal Segment Geometry => Parts[0];

		public Point2d StartPoint => new Point2d(Geometry.X0, Geometry.Y0);

		public Point2d EndPoint
		{
			get
			{
				Parts[Parts.Length - 1].EndPoint(out double x, out double y);
				return new Point2d(x, y);
			}
		}

		public double StartStation => Start;

		public double EndStation => Start + TotalLength;

		public double Length => TotalLength;
	}

	[Serializable]
	public class AlignmentLine : AlignmentCurve
	{
		internal AlignmentLine(Alignment owner, int id, Segment geometry) : base(owner, id, geometry) { }

		public override AlignmentEntityType EntityType => AlignmentEntityType.Line;

		public double Direction => Segment.ToAzimuth(Geometry.Theta0);
	}

	[Serializable]
	public class AlignmentArc : AlignmentCurve
	{
		internal AlignmentArc(Alignment owner, int id, Segment geometry) : base(owner, id, geometry) { }

		public override AlignmentEntityType EntityType => AlignmentEntityType.Arc;

		public bool Clockwise => Geometry.K0 < 0;

		public double Radius => Segment.RadiusOf(Geometry.K0);

		public double StartDirection => Segment.ToAzimuth(Geometry.Theta0);

		public double EndDirection => Segment.ToAzimuth(Geometry.EndHeading);
	}

	[Serializable]
	public class AlignmentSpiral : AlignmentCurve
	{
		internal AlignmentSpiral(Alignment owner, int id, Segment geometry) : base(owner, id, geometry) { }

		public override AlignmentEntityType EntityType => AlignmentEntityType.Spiral;

		public SpiralDirectionType Direction => Geometry.K0 + Geometry.K1 > 0 ? SpiralDirectionType.DirectionLeft : SpiralDirectionType.DirectionRight;

		public double RadiusIn => Segment.RadiusOf(Geometry.K0);

		public double RadiusOut => Segment.RadiusOf(Geometry.K1);

		public SpiralType SpiralDefinition => Geometry.Shape;

		public double StartDirection => Segment.ToAzimuth(Geometry.Theta0);

		public double EndDirection => Segment.ToAzimuth(Geometry.EndHeading);
	}

	// Compound entities: groups of sub-entities in travel order, read through their sub-entities. AlignmentEntityCollection.AddFreeSCS
	// lays an AlignmentSCS; the other kinds have no creation call here.
	[Serializable]
	public class AlignmentSCS : AlignmentEntity
	{
		internal AlignmentSCS(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }
		public AlignmentSubEntitySpiral SpiralIn => (AlignmentSubEntitySpiral)this[0];
		public AlignmentSubEntityArc Arc => (AlignmentSubEntityArc)this[1];
		public AlignmentSubEntitySpiral SpiralOut => (AlignmentSubEntitySpiral)this[2];
	}

	[Serializable]
	public class AlignmentSTS : AlignmentEntity
	{
		internal AlignmentSTS(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }
		public AlignmentSubEntitySpiral SpiralIn => (AlignmentSubEntitySpiral)this[0];
		public AlignmentSubEntityLine Tangent => (AlignmentSubEntityLine)this[1];
		public AlignmentSubEntitySpiral SpiralOut => (AlignmentSubEntitySpiral)this[2];
	}

	[Serializable]
	public class AlignmentCRC : AlignmentEntity
	{
		internal AlignmentCRC(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }
		public AlignmentSubEntityArc Arc1 => (AlignmentSubEntityArc)this[0];
		public AlignmentSubEntityArc Arc2 => (AlignmentSubEntityArc)this[1];
	}

	[Serializable]
	public class AlignmentCCRC : AlignmentEntity
	{
		internal AlignmentCCRC(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }
		public AlignmentSubEntityArc Arc1 => (AlignmentSubEntityArc)this[0];
		public AlignmentSubEntityArc Arc2 => (AlignmentSubEntityArc)this[1];
		public AlignmentSubEntityArc Arc3 => (AlignmentSubEntityArc)this[2];
	}

	[Serializable]
	public class AlignmentCTC : AlignmentEntity
	{
		internal AlignmentCTC(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }
		public AlignmentSubEntityArc Arc1 => (AlignmentSubEntityArc)this[0];
		public AlignmentSubEntityLine Tangent => (AlignmentSubEntityLine)this[1];
		public AlignmentSubEntityArc Arc2 => (AlignmentSubEntityArc)this[2];
	}

	[Serializable]
	public class AlignmentSCSCS : AlignmentEntity
	{
		internal AlignmentSCSCS(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }
		public AlignmentSubEntitySpiral Spiral1 => (AlignmentSubEntitySpiral)this[0];
		public AlignmentSubEntityArc Arc1 => (AlignmentSubEntityArc)this[1];
		public AlignmentSubEntitySpiral Spiral2 => (AlignmentSubEntitySpiral)this[2];
		public AlignmentSubEntityArc Arc2 => (AlignmentSubEntityArc)this[3];
		public AlignmentSubEntitySpiral Spiral3 => (AlignmentSubEntitySpiral)this[4];
	}

	[Serializable]
	public class AlignmentSCSSCS : AlignmentEntity
	{
		internal AlignmentSCSSCS(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }
		public AlignmentSubEntitySpiral Spiral1 => (AlignmentSubEntitySpiral)this[0];
		public AlignmentSubEntityArc Arc1 => (AlignmentSubEntityArc)this[1];
		public AlignmentSubEntitySpiral Spiral2 => (AlignmentSubEntitySpiral)this[2];
		public AlignmentSubEntitySpiral Spiral3 => (AlignmentSubEntitySpiral)this[3];
		public AlignmentSubEntityArc Arc2 => (AlignmentSubEntityArc)this[4];
		public AlignmentSubEntitySpiral Spiral4 => (AlignmentSubEntitySpiral)this[5];
	}

	[Serializable]
	public class AlignmentSSCSS : AlignmentEntity
	{
		internal AlignmentSSCSS(Alignment owner, int id, params Segment[] parts) : base(owner, id, parts) { }
		public AlignmentSubEntitySpiral Spiral1 => (AlignmentSubEntitySpiral)this[0];
		public AlignmentSubEntitySpiral Spiral2 => (AlignmentSubEntitySpiral)this[1];
		public AlignmentSubEntityArc Arc => (AlignmentSubEntityArc)this[2];
		public AlignmentSubEntitySpiral Spiral3 => (AlignmentSubEntitySpiral)this[3];
		public AlignmentSubEntitySpiral Spiral4 => (AlignmentSubEntitySpiral)this[4];
	}

	/// <summary>One geometry part of an alignment entity.</summary>
	public abstract class AlignmentSubEntity
	{
		internal readonly AlignmentEntity Parent;
		internal readonly int Index;

		internal AlignmentSubEntity(AlignmentEntity parent, int index)
		{
			Parent = parent;
			Index = index;
		}

		internal Segment Geometry => Parent.Parts[Index];

		public abstract AlignmentSubEntityType SubEntityType { get; }

		/// <summary>The id of the entity this part belongs to.</summary>
		public int CurveGroupIndex => Parent.EntityId;

		public Point2d StartPoint => new Point2d(Geometry.X0, Geometry.Y0);

		public Point2d EndPoint
		{
			get
			{
				Geometry.EndPoint(out double x, out double y);
				return new Point2d(x, y);
			}
		}

		public double StartStation => Parent.Start + Parent.Parts.Take(Index).Sum(p => p.Length);

		public double EndStation => StartStation + Geometry.Length;

		public double Length => Geometry.Length;
	}

	public class AlignmentSubEntityLine : AlignmentSubEntity
	{
		internal AlignmentSubEntityLine(AlignmentEntity parent, int index) : base(parent, index) { }

		public override AlignmentSubEntityType SubEntityType => AlignmentSubEntityType.Line;

		public double Direction => Segment.ToAzimuth(Geometry.Theta0);
	}

	public class AlignmentSubEntityArc : AlignmentSubEntity
	{
		internal AlignmentSubEntityArc(AlignmentEntity parent, int index) : base(parent, index) { }

		public override AlignmentSubEntityType SubEntityType => AlignmentSubEntityType.Arc;

		public bool Clockwise => Geometry.K0 < 0;

		public double Radius => Segment.RadiusOf(Geometry.K0);

		public double StartDirection => Segment.ToAzimuth(Geometry.Theta0);

		public double EndDirection => Segment.ToAzimuth(Geometry.EndHeading);
	}

	public class AlignmentSubEntitySpiral : AlignmentSubEntity
	{
		internal AlignmentSubEntitySpiral(AlignmentEntity parent, int index) : base(parent, index) { }

		public override AlignmentSubEntityType SubEntityType => AlignmentSubEntityType.Spiral;

		public SpiralDirectionType Direction => Geometry.K0 + Geometry.K1 > 0 ? SpiralDirectionType.DirectionLeft : SpiralDirectionType.DirectionRight;

		public double RadiusIn => Segment.RadiusOf(Geometry.K0);

		public double RadiusOut => Segment.RadiusOf(Geometry.K1);

		public SpiralType SpiralDefinition => Geometry.Shape;

		public double StartDirection => Segment.ToAzimuth(Geometry.Theta0);

		public double EndDirection => Segment.ToAzimuth(Geometry.EndHeading);
	}
}
