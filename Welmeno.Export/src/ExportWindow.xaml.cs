using System.Windows;
using Welmeno.Model.Export;

namespace Welmeno.Export
{
    /// <summary>
    /// The export window, bound to an <see cref="ExportModel"/>.
    /// </summary>
    public partial class ExportWindow : Window
    {
        public ExportWindow(ExportModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
