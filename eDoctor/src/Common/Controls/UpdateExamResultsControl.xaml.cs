/*
 * Lets the doctor find referrals either by a range of execution dates or by a single barcode, and
 * shows them in a grid where each row can be previewed or have examination results entered. Both
 * searches build a command with Utils.NewCommand, passing this control, and send it with
 * Utils.callWsForSynt. ReferralsRetrieved and ReferralRetrieved, the members of the control's
 * search interfaces, replace the grid's rows with the referrals they receive. Previewing is left
 * to whoever handles ReferralPreviewRequested, while entering results opens a modal window here.
 */
using eDoctor.Forms;
using eDoctor.ViewModel;
using Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;
using Postman;
using Postman.JsonGeneratedClasses.Referrals;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The referrals whose examinations the doctor executed, found by the period of execution or
    /// by number: each can be previewed, and the results of its examinations entered.
    /// </summary>
    public partial class UpdateExamResultsControl : UserControl, IUpdateExamResults, ISearchReferralsForUpdateResults
    {
        /// <summary>
        /// Raised with the row's referral barcode; when no handler is subscribed, a preview click
        /// does nothing.
        /// </summary>
        public event EventHandler<ReferralEventArgs> ReferralPreviewRequested;

        public UpdateExamResultsControl()
        {
            InitializeComponent();
            // The range defaults to the month up to today, so a first search needs no input.
            dtFrom.SelectedDate = DateTime.Today.AddMonths(-1);
            dtTo.SelectedDate = DateTime.Today;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getCompletedReferrals, this);
            // A cleared picker falls back to today, so clearing both pickers searches today alone;
            // dates go out as yyyy-MM-dd without a time.
            cmd.data["fromDate"] = (dtFrom.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd");
            cmd.data["toDate"] = (dtTo.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd");
            Utils.callWsForSynt(cmd);
        }

        private void btnSearchBarcode_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only barcode sends no request.
            if (txtBarcode.Text.Trim() == "")
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE, this);
            cmd.data["refBarcode"] = txtBarcode.Text.Trim();
            cmd.data["requestExamResults"] = true;
            Utils.callWsForSynt(cmd);
        }

        public void ReferralsRetrieved(List<JSReferral> jsReferrals)
        {
            gridReferrals.ItemsSource = jsReferrals;
        }

        public void ReferralRetrieved(JSReferral jsReferral, List<SearchExaminationResults> examResults = null)
        {
            // A barcode search yields one referral, so the grid shows a one-row list and earlier
            // results are dropped.
            gridReferrals.ItemsSource = new List<JSReferral> { jsReferral };
        }

        private void Preview_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a grid row, so its DataContext is that row's JSReferral.
            JSReferral jsReferral = (JSReferral)((FrameworkElement)sender).DataContext;
            if (ReferralPreviewRequested != null)
                ReferralPreviewRequested(this, new ReferralEventArgs(jsReferral.referralBarcode.value));
        }

        private void Results_Click(object sender, RoutedEventArgs e)
        {
            JSReferral jsReferral = (JSReferral)((FrameworkElement)sender).DataContext;
            InsertExaminationResultsWindow resultsWindow = new InsertExaminationResultsWindow(jsReferral);
            // With the hosting window as Owner, the dialog stays above it, and ShowDialog blocks
            // until the dialog closes.
            resultsWindow.Owner = Window.GetWindow(this);
            resultsWindow.ShowDialog();
        }
    }
}
