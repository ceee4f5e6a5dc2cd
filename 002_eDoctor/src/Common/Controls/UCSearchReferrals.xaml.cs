using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Model;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferrals;
using Postman;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The referrals tab of the searches: asks the e-prescription service for the doctor's
    /// referrals of a period (FETCH_REFERRALS_INFO), of a patient when one is given; the reply
    /// comes back to setResultsReferrals, which keeps those of the chosen insurer. A referral
    /// opens for preview (double click).
    /// </summary>
    public partial class UCSearchReferrals : UserControl, ISearchReferrals
    {
        public event EventHandler<ReferralEventArgs> ReferralPreviewRequested;

        private SearchQuery lastQuery;

        public UCSearchReferrals()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts with the current month, up to today.
        /// </summary>
        public void LoadControl()
        {
            dtFrom.SelectedDate = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            dtTo.SelectedDate = DateTime.Today;
        }

        public void UnloadControl()
        {
            gridResults.ItemsSource = null;
        }

        /// <summary>
        /// The insurers of the filter; the first, empty, entry keeps every insurer.
        /// </summary>
        public void setMDSocialInsurances(List<MDSocialInsurance> socialInsurances)
        {
            List<MDSocialInsurance> items = new List<MDSocialInsurance> { new MDSocialInsurance { Name = "", ShortName = "" } };
            items.AddRange(socialInsurances);
            cmbInsurer.ItemsSource = items;
            cmbInsurer.SelectedIndex = 0;
        }

        public void setResultsReferrals(List<SearchReferrals> searchReferralsList)
        {
            gridResults.ItemsSource = searchReferralsList
                .SelectMany(page => page.contents ?? new List<PageItem>())
                .Where(item => lastQuery.Admits(item.patientInfo.amka, item.patientInfo.socialInsuranceShortName))
                .ToList();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SearchQuery query = new SearchQuery
                {
                    FromDate = dtFrom.SelectedDate,
                    ToDate = dtTo.SelectedDate,
                    AMKA = txtAMKA.Text,
                    Insurer = cmbInsurer.SelectedIndex > 0 ? (MDSocialInsurance)cmbInsurer.SelectedItem : null
                };
                string errors = query.Validate();
                if (errors != null)
                {
                    MessageBox.Show(errors, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                lastQuery = query;

                AlvarelWS_CMD data = new AlvarelWS_CMD();
                data.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                data.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                data.wsOperation = AlvarelWS_OPERATION.FETCH_REFERRALS_INFO;
                query.AddTo(data.data);
                data.data["WSCaller"] = this;
                Utils.callWsForSynt(data, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αναζήτηση παραπεμπτικών.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void gridResults_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mnuPreview_Click(sender, e);
        }

        private void mnuPreview_Click(object sender, RoutedEventArgs e)
        {
            PageItem item = gridResults.SelectedItem as PageItem;
            if (item != null && ReferralPreviewRequested != null)
                ReferralPreviewRequested(this, new ReferralEventArgs(item.barcode));
        }
    }
}
