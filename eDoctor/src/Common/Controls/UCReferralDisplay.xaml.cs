/*
 * Shows a referral read-only and, when given, the results of its examinations. setReferral binds
 * the referral as the data context, fills the start date box, and stores the referral for
 * setExaminationResults, so it must be called first.
 */
using Postman.JsonGeneratedClasses.Referrals;
using Postman.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// A referral as the service holds it, read only, with the results of its examinations when
    /// they are given.
    /// </summary>
    public partial class UCReferralDisplay : UserControl
    {
        private JSReferral _jsReferral;

        public UCReferralDisplay()
        {
            InitializeComponent();
        }

        public void setReferral(JSReferral jsReferral)
        {
            _jsReferral = jsReferral;
            DataContext = jsReferral;
            // A missing start date is passed on as null; when no date results, the box is left
            // blank.
            DateTime? start = Util.ParseHL7Date(jsReferral.referralStartDateTime == null ? null : jsReferral.referralStartDateTime.value);
            txtStartDate.Text = start.HasValue ? start.Value.ToString("dd/MM/yyyy HH:mm") : "";
        }

        public void setExaminationResults(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults> examResults)
        {
            // The converter is given the referral that setReferral stored.
            List<RefExaminationResult> results = ConvertersFromModelToUIClass.convertToRefExaminationResults(examResults, _jsReferral);
            gridResults.ItemsSource = results;
            // The results panel is hidden when there are no results.
            pnlResults.Visibility = results.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
