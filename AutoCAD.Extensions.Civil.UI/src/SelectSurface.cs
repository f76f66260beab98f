/*
 * Surface counterpart of the profile selector: containers are created with a null surface id and
 * are later given their item's id. The listed ids come from the active Civil document, filtered by
 * AllowedTypes.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.UI.Controls;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System.Collections.Generic;
using System.Windows;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
    public class SelectSurface : ISelectDBObject<Surface>
    {
        /// <summary>
        /// Defaults to All, so a selector that is not configured lists surfaces of every flagged
        /// type; the surface controls overwrite this from their own AllowedTypes property.
        /// </summary>
        public FlaggedSurfaceType AllowedTypes { get; set; } = FlaggedSurfaceType.All;
        public DependencyObject GetContainerForComboBoxItemOverride()
        {
            return new SurfaceComboBoxItem(ObjectId<Surface>.Null);
        }
        public DependencyObject GetContainerForListBoxItemOverride()
        {
            return new SurfaceListBoxItem(ObjectId<Surface>.Null);
        }
        public IEnumerable<ObjectId<Surface>> ProvideItemsSource()
        {
            return CivilApplication.ActiveDocument.GetSurfaceIds(AllowedTypes);
        }

        public void PrepareContainerForItemOverride(ISelectDBObjectItem<Surface> element, ObjectId<Surface> item)
        {
            element.ObjectId = item;
        }
    }
}
