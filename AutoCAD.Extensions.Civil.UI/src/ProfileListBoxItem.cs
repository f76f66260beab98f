/*
 * List box item for one profile: the constructor pairs the profile id with a SelectedProfile
 * helper that resolves the profile name.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class ProfileListBoxItem : ListBoxItem<Profile>
	{
		public ProfileListBoxItem(ObjectId<Profile> profileId) : base(profileId, new SelectedProfile()) { }
		static ProfileListBoxItem()
		{
			UpdateMetadata(typeof(ProfileListBoxItem));
		}

	}
}
