/*
 * Combo box item for one profile. ProfileName reads the name held by the SelectedProfile helper
 * created in the constructor, which stays empty until that helper resolves a non-null id.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class ProfileComboBoxItem : ComboBoxItem<Profile>
	{
		public string ProfileName { get => ((SelectedProfile)selectedDBObject).ProfileName; }
		public ProfileComboBoxItem(ObjectId<Profile> profileId) : base(profileId, new SelectedProfile()) { }
		static ProfileComboBoxItem()
		{
			UpdateMetadata(typeof(ProfileComboBoxItem));
		}
	}
}
