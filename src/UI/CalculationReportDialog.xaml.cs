using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Progman.WPFAPI.Converters;

namespace BelviLix.Plugins.UI
{
    /// <summary>
    /// Automation Report Dialog Calling Application
    /// Sets up the data and reports it back
    /// </summary>
    public partial class CalculationReportDialog : Window
    {
        /// <summary>
        /// Called when the user presses "Update drawing"; it returns the refreshed report rows.
        /// </summary>
        private ShuntApplication.DrawingUpdater drawingUpdater;

        /// <summary>
        /// Dialog for calculation and drawing updating results
        /// </summary>
        /// <param name="customerName_"></param>
        /// <param name="customerLogo_"></param>
        /// <param name="calcReportList_"></param>
        /// <param name="drawingUpdater_"></param>
        public CalculationReportDialog(string customerName_, System.Drawing.Image customerLogo_, List<CalculationReportItem> calcReportList_, ShuntApplication.DrawingUpdater drawingUpdater_)
        {
            InitializeComponent();
            
            // Set Title
            Title = customerName_ + " BelviLix plugin - Calculation report";

            // data setup
            listView.ItemsSource = calcReportList_;

            // save the drawingUpdater delegate to call it when "Update drawing" button is pressed
            this.drawingUpdater = drawingUpdater_;

            // setup logo image
            var converter = new ImageToImageSource();
            CustomerLogo.Source = (converter.Convert(customerLogo_, null, null, null)) as ImageSource;
        }

        // Events
        private void UpdateDrawingBtnClick(object sender, RoutedEventArgs e)
        {
            // get updated report list from drawingUpdater delegate and set it to listview
            listView.ItemsSource = drawingUpdater();
            listView.Items.Refresh();

            // The drawing can be updated only once per dialog; after that, the cancel button
            // becomes OK.
            UpdateDrawingBtn.IsEnabled = false;
            OKCancelBtn.Content = "OK";
        }

        private void OKCancelBtnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
