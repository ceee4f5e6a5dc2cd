/*
 * Works in three steps. On load it keeps the referral's examinations performed by the logged-in
 * doctor and asks for their indicators and existing results in one WI_getReferralResultsKeysData
 * command. ExamIndicatorRelationsRetrieved then pairs the answer into grid rows. Save sends the
 * results of all rows as XML with WI_setReferralResultsData, and ExaminationResultsUpdated keeps
 * the answer and closes the window. The indicator lists in the answer are matched to _exams by
 * position, so both must keep the same order.
 */
using eDoctor.Common;
using eDoctor.Entities;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Postman.JsonGeneratedClasses.Referrals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IndicatorRelations = Model.DoctorApi.GeneratedClassFromXSD.SearchExamIndicatorRelations;
using ExaminationResults = Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;

namespace eDoctor.Forms
{
    /// <summary>
    /// Enters the results of the examinations of a referral that the doctor performed: one row
    /// for each indicator an examination measures, with the result the service already holds.
    /// Saved results are in UpdatedResults when the window closes with true.
    /// </summary>
    public partial class InsertExaminationResultsWindow : Window, IUpdateExaminationResults
    {
        /// <summary>
        /// A row of the window: the examination's title and the result of one of its indicators.
        /// </summary>
        public class ResultRow
        {
            public string ExaminationTitle { get; set; }
            /// <summary>
            /// Each row's result holds exactly one indicator.
            /// </summary>
            public ReferralExaminationResult Result { get; set; }
        }

        private readonly JSReferral _jsReferral;
        /// <summary>
        /// Set on load; entry i pairs with the i-th indicator list of the answer.
        /// </summary>
        private List<Value2> _exams;
        /// <summary>
        /// Serves both as the grid source and as what Save sends; until the answer arrives it is
        /// empty, so saving then sends an empty list.
        /// </summary>
        private List<ResultRow> _rows = new List<ResultRow>();

        /// <summary>
        /// Stays null until the service answers a save.
        /// </summary>
        public List<ExaminationResults.SearchExaminationResults> UpdatedResults;

        public InsertExaminationResultsWindow(JSReferral jsReferral)
        {
            InitializeComponent();
            _jsReferral = jsReferral;
            lblTitle.Text = "Παραπεμπτικό " + jsReferral.referralBarcode.value + " - " + jsReferral.patientSurname.value + " " + jsReferral.patientName.value;
        }

        /// <summary>
        /// Asks for the indicators of the examinations the doctor performed, in their order, and
        /// the results already entered.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string doctorAMKA = MainViewModel.doctorSessionInfo.doctor.amka;
            // Only examinations whose performer AMKA equals the doctor's AMKA are kept;
            // examinations performed by others get no rows.
            _exams = _jsReferral.exams.value.Where(exam => exam.examPerfomerDoctorAMKA.value == doctorAMKA).ToList();
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getReferralResultsKeysData, this);
            cmd.data["refBarcode"] = _jsReferral.referralBarcode.value;
            // The ids are joined in _exams order, for example "12,15", which is the order the
            // answer's lists are read in below.
            cmd.data["examIds"] = string.Join(",", _exams.Select(exam => exam.examinationId.value));
            Utils.callWsForSynt(cmd);
        }

        public void ExamIndicatorRelationsRetrieved(List<IndicatorRelations.SearchExamIndicatorRelations> searchExamIndicatorRelationsList,
                                                    List<ExaminationResults.SearchExaminationResults> searchExaminationResultsList)
        {
            // Results from all pages are merged into one list, skipping pages with no contents.
            List<ExaminationResults.PageItem> results = searchExaminationResultsList.Where(page => page.contents != null).SelectMany(page => page.contents).ToList();
            _rows = new List<ResultRow>();
            // The loop stops at the shorter of the two lists, so extra exams or extra relation
            // lists are ignored.
            for (int i = 0; i < _exams.Count && i < searchExamIndicatorRelationsList.Count; i++)
            {
                Value2 exam = _exams[i];
                // A null contents list counts as an examination with no indicators.
                foreach (IndicatorRelations.PageItem indicator in searchExamIndicatorRelationsList[i].contents ?? new List<IndicatorRelations.PageItem>())
                {
                    // An existing result matches on both the prescribed examination id and the
                    // indicator relation id; the first match wins.
                    ExaminationResults.PageItem result = results.FirstOrDefault(r => r.examinationPrescribedId == exam.examinationId.value && r.examIndicatorRelationId == indicator.id);
                    // With no stored result, the row starts with empty values and comments and the
                    // current time. A stored date that ServiceDate.Parse cannot read also falls
                    // back to the current time.
                    ExamIndicatorResult indicatorResult = new ExamIndicatorResult
                    {
                        WSItem = indicator,
                        WSResultItem = result ?? new ExaminationResults.PageItem { valueFrom = "", valueTo = "", comments = "" },
                        resultDate = result == null ? DateTime.Now : ServiceDate.Parse(result.resultDate) ?? DateTime.Now
                    };
                    // Each indicator gets its own ReferralExaminationResult, so an examination
                    // with three indicators yields three rows with the same id and title.
                    ReferralExaminationResult examResult = new ReferralExaminationResult { PrescribedExaminationID = exam.examinationId.value };
                    examResult.ExamIndicatorsList.Add(indicatorResult);
                    _rows.Add(new ResultRow { ExaminationTitle = exam.examinationTitle.value, Result = examResult });
                }
            }
            gridResults.ItemsSource = _rows;
            // The empty grid is still shown; saving from it sends no results.
            if (_rows.Count == 0)
                MessageBox.Show("Δεν υπάρχουν δείκτες για τις εξετάσεις που εκτελέσατε.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Commits any row still being edited, so a value being typed is included in the
                // body.
                gridResults.CommitEdit(DataGridEditingUnit.Row, true);
                AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_setReferralResultsData, this);
                cmd.data["refBarcode"] = _jsReferral.referralBarcode.value;
                cmd.data["body"] = ConvertersFromModelToUIClass.convertExaminationResultsToXML(_rows.Select(row => row.Result).ToList());
                Utils.callWsForSynt(cmd);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αποθήκευση των αποτελεσμάτων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void ExaminationResultsUpdated(List<ExaminationResults.SearchExaminationResults> examinationResults)
        {
            // DialogResult true closes the dialog; the caller reads UpdatedResults.
            UpdatedResults = examinationResults;
            DialogResult = true;
        }
    }
}
