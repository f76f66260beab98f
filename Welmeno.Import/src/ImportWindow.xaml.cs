/*
 * Wires the import dialog to an ImportModel. Both combo boxes list every value of their enums, and
 * the browse button hands the same model to WelmenoImport.ReadWelmeNo. OK only sets the dialog
 * result and leaves the import to the caller.
 */
using System;
using System.Windows;
using Welmeno.Model.Import;

namespace Welmeno.Import
{
    /// <summary>
    /// The import window, bound to an <see cref="ImportModel"/>.
    /// </summary>
    public partial class ImportWindow : Window
    {
        private readonly ImportModel model;

        public ImportWindow(ImportModel model)
        {
            InitializeComponent();
            this.model = model;
            PivotMethods.ItemsSource = Enum.GetValues(typeof(PivotMethodType));
            CantTypes.ItemsSource = Enum.GetValues(typeof(AddhocCANTType));
            DataContext = model;
        }

        private void OnBrowse(object sender, RoutedEventArgs e)
        {
            WelmenoImport.ReadWelmeNo(model);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
