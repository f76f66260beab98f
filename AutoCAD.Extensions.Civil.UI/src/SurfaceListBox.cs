/*
 * List box of surfaces filtered by AllowedTypes, built the same way as the surface combo box: the
 * flag value is copied into the SelectSurface selector, and an initialized control rebuilds its
 * items.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.DatabaseServices;
using System.Linq;
using System.Windows;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class SurfaceListBox : ListBox<Surface>
	{
		public static readonly DependencyProperty AllowedTypesProperty =
			DependencyProperty.Register(nameof(AllowedTypes), typeof(FlaggedSurfaceType), typeof(SurfaceListBox), new PropertyMetadata(FlaggedSurfaceType.All, AllowedTypesChanged));

		public FlaggedSurfaceType AllowedTypes
		{
			get { return (FlaggedSurfaceType)GetValue(AllowedTypesProperty); }
			set { SetValue(AllowedTypesProperty, value); }
		}
		private static void AllowedTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SurfaceListBox)d).OnAllowedTypesChanged((FlaggedSurfaceType)e.NewValue);
		/// <summary>
		/// Calling this directly updates the selector and the items, but not the AllowedTypes
		/// dependency property.
		/// </summary>
		public void OnAllowedTypesChanged(FlaggedSurfaceType newValue)
		{
			SelectSurface.AllowedTypes = newValue;
			if (IsInitialized)
				updateItemsSource();
		}
		private SelectSurface SelectSurface => (SelectSurface)_selectDBObject;
		public SurfaceListBox() : base(new SelectSurface()) { }
		static SurfaceListBox()
		{
			UpdateMetadata(typeof(SurfaceListBox));
		}
	}
}
