/*
 * Lets the doctor look up a referral by barcode and mark its examinations as performed, either all
 * of them or the checked ones. It does this through web-service commands built with
 * Utils.NewCommand and sent with Utils.callWsForSynt. Each command carries this control. The
 * public methods that take a JSReferral or examination results refresh the view, and nothing in
 * this class calls them. The last referral shown is kept in a field, so both dispense buttons act
 * on it.
 */
using eDoctor.Forms;
using eDoctor.Model;
using eDoctor.ViewModel;
using Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;
using Postman;
using Postman.JsonGeneratedClasses.Referrals;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Executes (dispenses) a referral found by its number: all of its examinations, or those the
    /// doctor checks, are marked as performed by the doctor. A referral can be executed while it
    /// is prescribed and issued within the last month.
    /// </summary>
    public partial class DispenseReferralControl : UserControl, IDispenseReferral
    {
        /// <summary>
        /// Set on each refresh. The dispense buttons read its barcode rather than the text box, so
        /// editing the box after a search does not change which referral is executed.
        /// </summary>
        private JSReferral _jsReferral;

        public IList<MDICD10> MDICD10s { get; set; }
        public IList<MDExamination> MDExaminations { get; set; }

        public DispenseReferralControl()
        {
            InitializeComponent();
        }

        public void SearchForReferral(string barcode)
        {
            // The text box is filled even when the barcode is blank, in which case no command is
            // sent.
            txtBarcode.Text = barcode;
            if (string.IsNullOrWhiteSpace(barcode))
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getReferralDataInitial_Barcode, this);
            cmd.data["refBarcode"] = barcode.Trim();
            Utils.callWsForSynt(cmd);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchForReferral(txtBarcode.Text);
        }

        public void ReferralRetrievedForDispense(JSReferral jsReferral)
        {
            _jsReferral = jsReferral;
            ucReferral.setReferral(jsReferral);
            // Lists only examinations with no performer recorded: a missing wrapper or value, an
            // empty string, or a value starting with "__". Each one starts checked.
            List<SelectableItem<Value2>> exams = jsReferral.exams.value
                .Where(exam => exam.examPerfomerDoctorAMKA == null || exam.examPerfomerDoctorAMKA.value == null || exam.examPerfomerDoctorAMKA.value.StartsWith("__") || exam.examPerfomerDoctorAMKA.value == "")
                .Select(exam => new SelectableItem<Value2> { Item = exam, IsSelected = true }).ToList();
            lstExams.ItemsSource = exams;
            // Example: a referral with one of the two accepted status labels, issued within the
            // last month, but whose examinations all have a performer, gives an empty list, so
            // both buttons stay disabled.
            bool dispensable = (jsReferral.refStatusLabel.value == "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ" || jsReferral.refStatusLabel.value == "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΟ") && jsReferral.PublishedInLastMonth() && exams.Count > 0;
            btnDispense.IsEnabled = dispensable;
            btnDispensePartially.IsEnabled = dispensable;
            pnlReferral.Visibility = Visibility.Visible;
        }

        private void btnDispense_Click(object sender, RoutedEventArgs e)
        {
            // Sends only the barcode, so the whole referral is completed whichever boxes are
            // checked.
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_completeReferral, this);
            cmd.data["refBarcode"] = _jsReferral.referralBarcode.value;
            Utils.callWsForSynt(cmd);
        }

        private void btnDispensePartially_Click(object sender, RoutedEventArgs e)
        {
            // Example: checked examinations with IDs 11 and 12 send examIds "11,12". With none
            // checked, the user is warned and no command is sent.
            List<string> examIds = ((List<SelectableItem<Value2>>)lstExams.ItemsSource).Where(row => row.IsSelected).Select(row => row.Item.examinationId.value).ToList();
            if (examIds.Count == 0)
            {
                MessageBox.Show("Επιλέξτε τις εξετάσεις που εκτελέστηκαν.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_completeReferralPartly, this);
            cmd.data["refBarcode"] = _jsReferral.referralBarcode.value;
            cmd.data["examIds"] = string.Join(",", examIds);
            Utils.callWsForSynt(cmd);
        }

        public void ReferralDispensed(JSReferral jsReferral)
        {
            // Reloading the returned referral refreshes the list and buttons, so examinations that
            // now carry a performer drop out.
            ReferralRetrievedForDispense(jsReferral);
            MessageBox.Show("Το παραπεμπτικό εκτελέστηκε.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ReferralDispensedPartially(JSReferral jsReferral)
        {
            ReferralRetrievedForDispense(jsReferral);
            MessageBox.Show("Οι εξετάσεις που επιλέξατε εκτελέστηκαν.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ExaminationResultsRetrieved(List<SearchExaminationResults> examinationResults)
        {
            ucReferral.setExaminationResults(examinationResults);
        }
    }
}
