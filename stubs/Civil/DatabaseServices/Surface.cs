// Stand-in for the host's surfaces: named TIN surfaces of a drawing (listing only, no terrain model).
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
	[Serializable]
	public abstract class Surface : Feature
	{
	}

	[Serializable]
	public class TinSurface : Surface
	{
		public static ObjectId Create(Database database, string surfaceName)
		{
			if (string.IsNullOrWhiteSpace(surfaceName) || database.Objects.OfType<Surface>().Any(s => s.Name == surfaceName))
				throw new ArgumentException("The surface name is empty or already in use: " + surfaceName, nameof(surfaceName));
			return CivilDocument.AddToModelSpace(database, new TinSurface { Name = surfaceName }, ObjectId.Null);
		}
	}
}
