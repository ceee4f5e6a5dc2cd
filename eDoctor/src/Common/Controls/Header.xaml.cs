/*
 * Handles the header's navigation buttons for the main window's current page. Home navigates to
 * MainWindow.xaml, but on the settings page with changed settings it first asks for confirmation
 * and may save. The patient-search button shows the patients tab of the app's working-area view
 * and navigates there.
 */
using eDoctor.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    public partial class Header : UserControl
    {
        public Header()
        {
            InitializeComponent();
            // Both back buttons start hidden when the header is built.
            this.backToPatientSearchButton.Visibility = Visibility.Collapsed;
            this.backToPatientRecordButton.Visibility = Visibility.Collapsed;
        }

        private void HomeClicked(object sender, RoutedEventArgs e)
        {
            var page = Application.Current.MainWindow.Content as Page;
            if (page != null)
            {

                if (page.Title != null && page.Title == "SettingsView" && page.DataContext is SettingsViewModel && ((SettingsViewModel)page.DataContext).SettingsChanged())
                {
                    var confirmSettingsWindow = new ConfirmSettingsWindow();

                    var confirmed = confirmSettingsWindow.ShowDialog();
                    // Closing the dialog without a result cancels navigation; a false result skips
                    // saving but still goes home.
                    if (!confirmed.HasValue) return;
                    if (confirmed.Value)
                    {
                        // Invalid settings stop navigation so the user stays on the page with
                        // their edits; valid ones are saved only if the command allows it.
                        if (!((SettingsViewModel)page.DataContext).IsValidForSave()) return;
                        if (((SettingsViewModel)page.DataContext).SaveCommand.CanExecute(null))
                        {
                            ((SettingsViewModel)page.DataContext).SaveCommand.Execute(null);
                        }
                    }
                }
                page.NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));
            }
        }

        private void BackToPatientSearchClicked(object sender, RoutedEventArgs e)
        {
            var page = Application.Current.MainWindow.Content as Page;
            var app = Application.Current as App;
            if (app != null)
            {
                ((WorkingAreaViewModel)app.WorkingAreaView.DataContext).ShowPatientsTab();
                page.NavigationService.Navigate(app.WorkingAreaView);
            }
        }
    }
}
