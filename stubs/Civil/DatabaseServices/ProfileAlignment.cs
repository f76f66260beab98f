// Stand-in for the profile list of a Civil alignment (the profiles whose alignment is this one, in creation order).
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices
{
	public partial class Alignment
	{
		public ObjectIdCollection GetProfileIds()
		{
			var ids = new ObjectIdCollection();
			foreach (var profile in Database.Objects.OfType<Profile>().Where(p => p.AlignmentId == ObjectId))
				ids.Add(profile.ObjectId);
			return ids;
		}
	}
}
