/*
 * List box of profiles, with the same alignment filter as the profile combo box: AlignmentId is
 * copied into the SelectProfile selector, and the items are rebuilt once the control is
 * initialized.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;
using System.Windows;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class ProfileListBox : ListBox<Profile>
	{
		public static readonly DependencyProperty AlignmentIdProperty =
			DependencyProperty.Register(nameof(AlignmentId), typeof(ObjectId<Alignment>), typeof(ProfileListBox), new PropertyMetadata(ObjectId<Alignment>.Null, alignmentIdChanged));

		/// <summary>
		/// Only an initialized list box rebuilds its items here; earlier changes just update the
		/// selector.
		/// </summary>
		private static void alignmentIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ProfileListBox listBox && e.NewValue is ObjectId<Alignment> id)
			{
				listBox.SelectProfile.AlignmentId = id;
				if (listBox.IsInitialized)
					listBox.updateItemsSource();
			}
		}

		[System.ComponentModel.Category("Common")]
		public ObjectId<Alignment> AlignmentId
		{
			get { return (ObjectId<Alignment>)GetValue(AlignmentIdProperty); }
			set { SetValue(AlignmentIdProperty, value); }
		}
		/// <summary>
		/// Casts back the selector handed to the base constructor, which here is a SelectProfile.
		/// </summary>
		private SelectProfile SelectProfile => (SelectProfile)_selectDBObject;

		public ProfileListBox() : base(new SelectProfile()) { }
		static ProfileListBox()
		{
			UpdateMetadata(typeof(ProfileListBox));
		}
	}
}
