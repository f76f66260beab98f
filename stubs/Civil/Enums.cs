// Stand-in for the host's alignment enums (Autodesk.Civil, Autodesk.Civil.DatabaseServices) and PointNotOnEntityException.
using System;

namespace Autodesk.Civil
{
	/// <summary>Curvature law of a transition spiral (see Geometry/AlignmentGeometry.cs).</summary>
	public enum SpiralType
	{
		Clothoid = 1,
		CubicParabola,
		JapaneseCubic,
		Bloss,
		SineHalfWaveDiminishTangent,
		BiQuadratic,
		Sinusoidal,
	}

	/// <summary>How a floating curve is given besides its radius; Radius: radius plus curve length.</summary>
	public enum CurveParamType
	{
		Radius = 1,
	}

	/// <summary>How the spirals of a free spiral-curve-spiral are given; Length: by their lengths.</summary>
	public enum SpiralParamType
	{
		Length = 1,
	}

	/// <summary>Thrown when a point lies beyond the station range of an alignment.</summary>
	[Serializable]
	public class PointNotOnEntityException : Exception
	{
		public PointNotOnEntityException() : base("The point is not on the entity.") { }
		public PointNotOnEntityException(string message) : base(message) { }
	}
}

namespace Autodesk.Civil.DatabaseServices
{
	public enum AlignmentType
	{
		Centerline = 1,
		Offset,
		CurbReturn,
		Utility,
		Rail,
	}

	public enum AlignmentEntityType
	{
		Line = 1,
		Arc,
		Spiral,
	}

	public enum AlignmentSubEntityType
	{
		Line = 1,
		Arc,
		Spiral,
	}

	public enum SpiralDirectionType
	{
		DirectionLeft = 1,
		DirectionRight,
	}

	public enum StationEquationType
	{
		Increasing = 1,
	}
}
