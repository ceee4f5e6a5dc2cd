/*
 * Code-behind for a search page with several tabs. After InitializeComponent it hands the tab user
 * controls to the view model. It routes preview requests from the visit, prescription and referral
 * tabs to a viewer window, each through a barcode command. It also sets up the header's
 * back-to-record button, loads the banner when the page is Loaded and points the banner's browser
 * at a blank page when it is Unloaded.
 */
using eDoctor.Common;
using eDoctor.Common.Converters;
using eDoctor.Common.Controls;
using eDoctor.ViewModel;
using Postman;
using System;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for SearchesView.xaml
    /// </summary>
    public partial class SearchesView : PageBase
    {
        public SearchesView()
        {
            InitializeComponent();

            // The check runs right after InitializeComponent, so only a SearchesViewModel already
            // set as DataContext at this point gets the controls; if the DataContext is any other
            // type, none are handed over.
            if (this.DataContext is SearchesViewModel)
            {
                ((SearchesViewModel)this.DataContext).ucSearchVisits = ucSearchVisits;
                ((SearchesViewModel)this.DataContext).ucSearchPrescriptions = ucSearchPrescriptions;
                ((SearchesViewModel)this.DataContext).ucSearchReferrals = ucSearchReferrals;
                ((SearchesViewModel)this.DataContext).ucPatients = ucPatientsView;
                ((SearchesViewModel)this.DataContext).ucPatientHistory = ucPatientHistory;
                ((SearchesViewModel)this.DataContext).ucSearchReceipts = ucSearchReceipts;
                ((SearchesViewModel)this.DataContext).ucPatientQuestionnaire = ucPatientQuestionnaire;
            }

            // The documents of the tabs open in the viewer window, as the history tab opens its own
            // when nothing listens to it.
            ucSearchVisits.VisitPreviewRequested += (s, e) => ShowInViewer(AlvarelWS_OPERATION.GET_VISIT_BY_BARCODE, "VisitId", e.barcode);
            // Each operation reads its barcode under a different key: "VisitId", "preBarcode" or
            // "refBarcode".
            ucSearchPrescriptions.PrescriptionPreviewRequested += (s, e) => ShowInViewer(AlvarelWS_OPERATION.GET_PRESCRIPTION_BY_BARCODE, "preBarcode", e.barcode);
            ucSearchReferrals.ReferralPreviewRequested += (s, e) => ShowInViewer(AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE, "refBarcode", e.barcode);

            headerControl.backToPatientSearchButton.Visibility = Visibility.Collapsed;
            headerControl.backToPatientRecordButton.Visibility = Visibility.Visible;
            // The handler is attached to ButtonBase.ClickEvent, so it runs on a click, not on a
            // mouse-down as its name says.
            headerControl.backToPatientRecordButton.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(BackToPatientRecordMouseDownHandler));
            // This binding replaces the local Visible value set above, so from here on the
            // button's visibility follows CanGoBackToPatientRecord.
            headerControl.backToPatientRecordButton.SetBinding(VisibilityProperty, new System.Windows.Data.Binding("CanGoBackToPatientRecord") { Converter = new BooleanToVisibilityConverter() });
        }

        /// <summary>
        /// Builds a command for the operation and stores the barcode under the given key. For a
        /// referral with barcode "R1", data["refBarcode"] = "R1" goes with GET_REFERRAL_BY_BARCODE
        /// to the viewer owned by this page's window.
        /// </summary>
        private void ShowInViewer(AlvarelWS_OPERATION operation, string barcodeKey, string barcode)
        {
            AlvarelWS_CMD cmd = Utils.NewCommand(operation, null);
            cmd.data[barcodeKey] = barcode;
            Utils.ShowInViewer(cmd, Window.GetWindow(this));
        }

        private void BackToPatientRecordMouseDownHandler(object s, EventArgs e)
        {
            ((SearchesViewModel)this.DataContext).BackToPatientRecordView(FINAL_OPERATION_TYPE.GOTO_PATIENT_RECORD_VIEW);
        }

        private void SearchesView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BannerControl.BannerBrowser.Navigate("about:blank");
            }
            catch (Exception ex)
            {
                // The error is logged through the "UIPolicy" exception policy and then shown to
                // the user; it is not rethrown.
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Λάθος κατά την προβολή του banner ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SearchesView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The banner is loaded only once, so later Loaded events do not load it again. It
                // uses the license's CustomerID and the SMALL type.
                if (!BannerControl.Isloaded())
                {
                    BannerControl.LoadBanner(App.license.CustomerID, Common.Controls.BANNER_TYPE.SMALL);
                }
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Λάθος κατά το φόρτωμα του banner ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
