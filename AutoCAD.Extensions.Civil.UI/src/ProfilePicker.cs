/*
 * Profile combo box with a pick button. When the template provides a Button named
 * Part_PickProfile, clicking it calls PickProfile on AlignmentId with PickMessage as the prompt
 * and selects the picked profile.
 */
using System.Windows;

using AutoCAD.Extensions.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.EditorInput;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace AutoCAD.Extensions.Civil.UI
{
	public class ProfilePicker : ProfileComboBox
	{
		public static readonly DependencyProperty PickMessageProperty =
			DependencyProperty.Register(nameof(PickMessage), typeof(string), typeof(ProfilePicker), new PropertyMetadata(string.Empty));

		[System.ComponentModel.Category("Common")]
		public string PickMessage
		{
			get { return (string)GetValue(PickMessageProperty); }
			set { SetValue(PickMessageProperty, value); }
		}
		static ProfilePicker()
		{
			UpdateMetadata(typeof(ProfilePicker));
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			var pickButton = GetTemplateChild("Part_PickProfile") as Button;
			// A template without this part gets no pick behaviour, and the control works as a
			// plain profile combo box.
			if (pickButton != null)
			{
				pickButton.Click += (s, e) =>
				{
					var res = AlignmentId.PickProfile(PickMessage);
					// Any status other than OK leaves the current selection unchanged.
					if (res.Status == Extensions.EditorInput.Enums.PromptStatus.OK)
						SelectedItem = res.PickedEntity;

				};
			}
		}
	}
}
