using eDoctor.Entities;
using eDoctor.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// The choice of diagnoses in ICD10 coding: the codes in force are searched by code or
    /// description; the ones already on the document start chosen. After ShowDialog returns true
    /// the caller reads SelectedICD10s.
    /// </summary>
    public partial class SelectICD10sWindow : Window
    {
        private readonly IList<MDICD10> _MDICD10s;
        private readonly bool _bSingleSelection;

        public ObservableCollection<MDICD10> FoundICD10s { get; private set; }
        public ObservableCollection<MDICD10> SelectedICD10s { get; private set; }

        /// <summary>
        /// bSingleSelection keeps one diagnosis at most; the patient's name is shown in the title.
        /// </summary>
        public SelectICD10sWindow(IList<MDICD10> mdICD10s, bool bSingleSelection, PatientInfo patientInfo, IEnumerable<MyICD10> alreadySelected, Window owner)
        {
            InitializeComponent();
            _MDICD10s = mdICD10s ?? new List<MDICD10>();
            _bSingleSelection = bSingleSelection;
            Owner = owner;
            if (patientInfo != null)
                Title += " - " + patientInfo.LastName + " " + patientInfo.FirstName;
            FoundICD10s = new ObservableCollection<MDICD10>();
            SelectedICD10s = new ObservableCollection<MDICD10>(alreadySelected == null ? new List<MDICD10>() : alreadySelected.Select(i => i.ModelICD10));
            DataContext = this;
        }

        private void txtSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            FoundICD10s.Clear();
            string text = txtSearch.Text.Trim();
            if (text.Length < 2)
                return;
            DateTime today = DateTime.Today;
            foreach (MDICD10 icd10 in _MDICD10s.Where(i => (i.EndDate == null || i.EndDate >= today)
                         && ((i.Code != null && i.Code.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                             || (i.Title != null && i.Title.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)))
                     .OrderBy(i => i.Code).Take(200))
            {
                FoundICD10s.Add(icd10);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            MDICD10 icd10 = lstFound.SelectedItem as MDICD10;
            if (icd10 == null || SelectedICD10s.Any(i => i.ID == icd10.ID))
                return;
            if (_bSingleSelection)
                SelectedICD10s.Clear();
            SelectedICD10s.Add(icd10);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            MDICD10 icd10 = lstSelected.SelectedItem as MDICD10;
            if (icd10 != null)
                SelectedICD10s.Remove(icd10);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
