/*
 * Selector that tells the generic profile controls which containers to create and which profile
 * ids to list. Item containers start with a null id and receive their real id in
 * PrepareContainerForItemOverride. The list comes from AlignmentId when it is set, otherwise from
 * the whole active Civil document.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;
using System.Collections.Generic;
using System.Windows;

using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI
{
	public class SelectProfile : ISelectDBObject<Profile>
	{
		public DependencyObject GetContainerForComboBoxItemOverride()
		{
			return new ProfileComboBoxItem(ObjectId<Profile>.Null);
		}

		public DependencyObject GetContainerForListBoxItemOverride()
		{
			return new ProfileListBoxItem(ObjectId<Profile>.Null);
		}

		public void PrepareContainerForItemOverride(ISelectDBObjectItem<Profile> element, ObjectId<Profile> item)
		{
			element.ObjectId = item;
		}

		public IEnumerable<ObjectId<Profile>> ProvideItemsSource()
		{
			if (AlignmentId.IsNull == false)
			{
				return AlignmentId.GetProfiles();
			}
			else
			{
				return Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.GetAllProfiles();
			}
		}

		public ObjectId<Alignment> AlignmentId { get; set; }
	}
}
