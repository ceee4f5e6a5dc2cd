using eDoctor.Common.MobileExport;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace eDoctor.Forms.MobileManualSyncWindow
{
    /// <summary>
    /// The manual caller-ID export ("Χειροκίνητη εισαγωγή" in the settings): writes the completed
    /// visits, executed prescriptions and referrals of the chosen days into the export file in one
    /// go, then pushes the file to the phone's folder or address book.
    /// </summary>
    public partial class ManualSyncWindow : Window
    {
        private readonly int syncDays;
        private bool running = false;

        /// <summary>
        /// syncDays is the export's day limit (the setting of the sync periods): the exporter keeps
        /// nothing older, so the range starts that many days back.
        /// </summary>
        public ManualSyncWindow(int syncDays)
        {
            InitializeComponent();
            this.syncDays = syncDays;
            dtFrom.SelectedDate = DateTime.Today.AddDays(-syncDays);
            dtTo.SelectedDate = DateTime.Today;
        }

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (dtFrom.SelectedDate == null || dtTo.SelectedDate == null || dtFrom.SelectedDate > dtTo.SelectedDate)
            {
                MessageBox.Show("Επιλέξτε έγκυρο διάστημα ημερομηνιών.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            bool visits = chkVisits.IsChecked == true, prescriptions = chkPrescriptions.IsChecked == true, referrals = chkReferrals.IsChecked == true;
            if (!visits && !prescriptions && !referrals)
            {
                MessageBox.Show("Επιλέξτε τι θα εισαχθεί.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            DateTime from = dtFrom.SelectedDate.Value;
            // The whole last day is included.
            DateTime to = dtTo.SelectedDate.Value.AddDays(1).AddTicks(-1);
            // Created here, so each report is shown on this window's thread.
            IProgress<ProgressExport> progress = new Progress<ProgressExport>(p =>
            {
                progressBar.Value = p.progressValue;
                txtProgress.Text = p.description;
            });

            running = true;
            btnExport.IsEnabled = btnClose.IsEnabled = false;
            try
            {
                await Task.Run(() =>
                {
                    DataExporter exporter = DataExporter.GetInstance();
                    if (DataExporter.IsInitialized == false)
                        exporter.Setup(syncDays, false);
                    // The file is written once per kind, not after every patient.
                    DataExporter.SetExportMode(true);
                    try
                    {
                        exporter.ExportPatients(from, to, visits, prescriptions, referrals, progress);
                    }
                    finally
                    {
                        DataExporter.SetExportMode(false);
                    }
                    DataExporter.MoveLastExportFileToCloud();
                });
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                running = false;
                btnExport.IsEnabled = btnClose.IsEnabled = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (!running)
                Close();
        }
    }
}
