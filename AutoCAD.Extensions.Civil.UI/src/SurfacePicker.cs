/*
 * Surface combo box with a pick button. A Button template part named Part_PickSurface prompts the
 * user with PickMessage, passes AllowedTypes to PickSurface, and selects the picked surface on an
 * OK result.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.EditorInput;
using AutoCAD.Extensions.EditorInput.Enums;
using AutoCAD.Extensions.UI.Controls;
using AutoCAD.Extensions.UI.Dialogs;
using Autodesk.Civil.DatabaseServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AutoCAD.Extensions.Civil.Properties;

using AutoCAD.Extensions.DatabaseServices;

namespace AutoCAD.Extensions.Civil.UI
{
	public class SurfacePicker : SurfaceComboBox
	{
		public static readonly DependencyProperty PickMessageProperty =
			DependencyProperty.Register(nameof(PickMessage), typeof(string), typeof(SurfacePicker), new PropertyMetadata(Properties.Resources.PickSurface));

		public string PickMessage
		{
			get { return (string)GetValue(PickMessageProperty); }
			set { SetValue(PickMessageProperty, value); }
		}
		static SurfacePicker()
		{
			UpdateMetadata(typeof(SurfacePicker));
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (GetTemplateChild("Part_PickSurface") is Button pickButton)
			{
				pickButton.Click += (s, e) =>
				{
					var res = SurfaceExtensions.PickSurface(PickMessage, AllowedTypes);
					// Any other status keeps the current selection.
					if (res.Status == PromptStatus.OK)
						SelectedItem = res.PickedEntity;
				};
			}
		}
	}
}
