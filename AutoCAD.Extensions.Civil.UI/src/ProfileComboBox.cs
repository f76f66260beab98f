/*
 * Combo box of profiles whose item list can be narrowed to one alignment. Setting AlignmentId
 * copies the id into the SelectProfile selector the control was built with. Once the control is
 * initialized, the change also rebuilds the items from that selector.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using AutoCAD.Extensions.UI.Dialogs;
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using System.ComponentModel;
using AutoCAD.Extensions.EditorInput;

namespace AutoCAD.Extensions.Civil.UI
{
	public class ProfileComboBox : ComboBox<Profile>
	{
		public static readonly DependencyProperty AlignmentIdProperty =
			DependencyProperty.Register(nameof(AlignmentId), typeof(ObjectId<Alignment>), typeof(ProfileComboBox), new PropertyMetadata(ObjectId<Alignment>.Null, alignmentIdChanged));

		/// <summary>
		/// Runs on every AlignmentId change. Before IsInitialized, only the selector is updated and
		/// no item rebuild is requested here.
		/// </summary>
		private static void alignmentIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ProfileComboBox comboBox && e.NewValue is ObjectId<Alignment> id)
			{
				comboBox.SelectProfile.AlignmentId = id;
				if (comboBox.IsInitialized)
					comboBox.updateItemsSource();
			}
		}

		[Category("Common")]
		public ObjectId<Alignment> AlignmentId
		{
			get { return (ObjectId<Alignment>)GetValue(AlignmentIdProperty); }
			set { SetValue(AlignmentIdProperty, value); }
		}
		/// <summary>
		/// Recovers the selector passed to the base constructor; the cast relies on the constructor
		/// supplying a SelectProfile.
		/// </summary>
		private SelectProfile SelectProfile => (SelectProfile)_selectDBObject;
		/// <summary>
		/// Seeds the selector with the property's registered default,
		/// ObjectId&lt;Alignment&gt;.Null, so it starts out listing every profile in the active
		/// document.
		/// </summary>
		public ProfileComboBox() : base(new SelectProfile() { AlignmentId = (ObjectId<Alignment>)AlignmentIdProperty.DefaultMetadata.DefaultValue }) { }
		static ProfileComboBox()
		{
			UpdateMetadata(typeof(ProfileComboBox));
		}

	}
}
