/*
 * Shows a modal dialog for picking one month and year. The constructor gives the picker a Greek
 * culture with a month/year short pattern and selects today. OK and Cancel only set DialogResult
 * to true or false.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using eDoctor.Common;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for SyncMonthPromptWindow.xaml
    /// </summary>
    public partial class SyncMonthPromptWindow : Window
    {
        public SyncMonthPromptWindow()
        {
            this.InitializeComponent();

            CultureInfo ci = new CultureInfo("el-GR");
            this.SyncEdapyDateTimePicker.Culture = ci;
            // The pattern is set before today is selected, so the initial value shows as
            // month/year.
            this.SyncEdapyDateTimePicker.Culture.DateTimeFormat.ShortDatePattern = "MM/yyyy";
            this.SyncEdapyDateTimePicker.SelectedDate = DateTime.Today;
        }


        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

    }
}
