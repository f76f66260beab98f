/*
 * Combo box of surfaces, limited to the types in AllowedTypes. A change to AllowedTypes is pushed
 * into the SelectSurface selector the control was built with. The item list is rebuilt only once
 * the control is initialized.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using AutoCAD.Extensions.UI.Dialogs;
using Autodesk.Civil.DatabaseServices;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class SurfaceComboBox : ComboBox<Surface>
	{
		public static readonly DependencyProperty AllowedTypesProperty =
			DependencyProperty.Register(nameof(AllowedTypes), typeof(FlaggedSurfaceType), typeof(SurfaceComboBox), new PropertyMetadata(FlaggedSurfaceType.All, AllowedTypesChanged));

		public FlaggedSurfaceType AllowedTypes
		{
			get { return (FlaggedSurfaceType)GetValue(AllowedTypesProperty); }
			set { SetValue(AllowedTypesProperty, value); }
		}
		/// <summary>
		/// The cast holds because the property is registered on SurfaceComboBox, so only instances
		/// of it or of subclasses such as SurfacePicker raise this callback.
		/// </summary>
		private static void AllowedTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SurfaceComboBox)d).OnAllowedTypesChanged((FlaggedSurfaceType)e.NewValue);
		public void OnAllowedTypesChanged(FlaggedSurfaceType newValue)
		{
			SelectSurface.AllowedTypes = newValue;
			if (IsInitialized)
				updateItemsSource();
		}
		private SelectSurface SelectSurface => (SelectSurface)_selectDBObject;
		public SurfaceComboBox() : base(new SelectSurface()) { }
		static SurfaceComboBox()
		{
			UpdateMetadata(typeof(SurfaceComboBox));
		}
	}
}
