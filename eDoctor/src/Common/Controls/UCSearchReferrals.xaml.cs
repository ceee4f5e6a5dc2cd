using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using eDoctor.ViewModel;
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
    public partial class UCSearchReferrals : UCSearchDocuments, ISearchReferrals
    {
        public event EventHandler<ReferralEventArgs> ReferralPreviewRequested;

        public UCSearchReferrals()
            : base(AlvarelWS_OPERATION.FETCH_REFERRALS_INFO, "Σφάλμα κατά την αναζήτηση παραπεμπτικών.")
        {
            InitializeComponent();
        }

        public void setResultsReferrals(List<SearchReferrals> searchReferralsList)
        {
            gridResults.ItemsSource = searchReferralsList
                .SelectMany(page => page.contents ?? new List<PageItem>())
                .Where(item => lastQuery.Admits(item.patientInfo.amka, item.patientInfo.socialInsuranceShortName))
                .ToList();
        }

        protected override void mnuPreview_Click(object sender, RoutedEventArgs e)
        {
            PageItem item = gridResults.SelectedItem as PageItem;
            if (item != null && ReferralPreviewRequested != null)
                ReferralPreviewRequested(this, new ReferralEventArgs(item.barcode));
        }
    }
}
