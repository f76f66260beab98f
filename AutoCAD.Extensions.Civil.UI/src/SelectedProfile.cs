/*
 * Resolves a profile id to its name by opening the profile in a transaction. A null id leaves
 * ProfileName unchanged, and ProfileName starts as an empty string.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class SelectedProfile : ISelectedDbObject<Profile>
	{
		public string ProfileName { get; private set; } = string.Empty;
		public void UpdateFromObjectId(ObjectId<Profile> profileId)
		{
			if (profileId.IsNull == false)
			{
				TransactionHelper.Wrap((ta) =>
				{
					using var prof = profileId.GetObject(ta);
					ProfileName = prof.Name;
				});
			}
		}
	}
}
