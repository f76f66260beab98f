using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;

namespace Syleto.Import
{
    /// <summary>
    /// The import window, bound to an <see cref="ImportModel"/>; the browse buttons read the track
    /// and gradient files into it.
    /// </summary>
    public partial class ImportWindow : Window
    {
        private readonly ImportModel model;

        public ImportWindow(ImportModel model)
        {
            InitializeComponent();
            this.model = model;
            CantTypes.ItemsSource = Enum.GetValues(typeof(AddhocCANTType));
            PivotMethods.ItemsSource = Enum.GetValues(typeof(PivotMethodType));
            ReferenceAlignments.ItemsSource = AlignmentExtensions.GetAllAlignmentsFromActiveDwg(false, FlaggedAlignmentType.All);
            DataContext = model;
        }

        private void OnBrowseTra(object sender, RoutedEventArgs e)
        {
            Importer.ExecuteTraBinarySelection(model);
        }

        private void OnBrowseGra(object sender, RoutedEventArgs e)
        {
            Importer.ExecuteGraBinarySelection(model);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    /// <summary>
    /// The layer lists hold plain ids; the model holds typed layer ids.
    /// </summary>
    public class LayerIdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => ((ObjectId<LayerTableRecord>)value).TheId;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => new ObjectId<LayerTableRecord>((ObjectId)value);
    }
}
