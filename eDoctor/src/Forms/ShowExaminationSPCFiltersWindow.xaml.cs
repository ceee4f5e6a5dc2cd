/*
 * Shows the specialty filters of one examination that apply to a patient's insurance, in a dialog
 * that the OK button closes with a true result. The constructor makes the window its own binding
 * source, stores the examination, labels it and then calls SetFilterList. SetFilterList fetches
 * the specialty list from a web service once and adds one ExaminationSPC row per matching filter.
 * Neither the list nor its property raises a change notice when rows are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using CommonServiceLocator;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for ShowExaminationSPCFiltersWindow.xaml
    /// </summary>
    public partial class ShowExaminationSPCFiltersWindow : Window, INotifyPropertyChanged
    {
        private List<ExaminationSPC> _SpcFiltersList;
        private MDExamination _mdExamination;

        /// <summary>
        /// Row item that pairs a filter with the specialty name resolved for it. The name stays
        /// null when the filter has no SpecialtyID.
        /// </summary>
        public class ExaminationSPC
        {
            private MDExaminationSPCFilter _ExaminationSPCFilter;
            public MDExaminationSPCFilter ExaminationSPCFilter
            {
                get { return _ExaminationSPCFilter; }
                set { _ExaminationSPCFilter = value; }
            }
            private string _SpecialityDescription;
            public string SpecialityDescription
            {
                get { return _SpecialityDescription; }
                set { _SpecialityDescription = value; }
            }
        }


        public List<ExaminationSPC> SpcFiltersList
        {
            get { return _SpcFiltersList; }
            set { _SpcFiltersList = value; }
        }

        public MDExamination mdExamination
        {
            get { return _mdExamination; }
            set
            {
                _mdExamination = value;
                RaisePropertyChanged("mdExamination");
            }
        }

        public ShowExaminationSPCFiltersWindow(MDExamination mdExamination,string patientInsuranceID)
        {
            InitializeComponent();
            SpcFiltersList = new List<ExaminationSPC>();
            this.DataContext = this;
            // This goes through the setter, so a change notice is raised. mdExamination must not
            // be null, because the next line reads it outside any try.
            this.mdExamination = mdExamination;
            txtExamDescription.Content = "Είδoς εξέτασης: " + mdExamination.Description;
            SetFilterList(mdExamination,patientInsuranceID);

        } 


        public void SetFilterList(MDExamination mdExamination,string patientInsuranceID)
        { 
            try
            {
                var specialities = Postman.AlvarelWS.getSearchMedicalSpecialities();

                foreach (var spc in mdExamination.MDExaminationSPCFilter)
                {
                    // Insurance IDs are matched as text, so an MDSocialInsuranceID of 3 matches
                    // "3" but not "03" or " 3".
                    if (spc.MDSocialInsuranceID.ToString() == patientInsuranceID)
                    {
                        ExaminationSPC examSpc = new ExaminationSPC();
                        examSpc.ExaminationSPCFilter = spc;
                        if (spc.SpecialtyID != null)
                        {
                            // Specialty ids are strings, so SpecialtyID is turned into text for
                            // the match. The first match's name is used, or "-" when nothing
                            // matches or the name is null.
                            var specialityDescr = specialities.Where(speciality => speciality.id == spc.SpecialtyID.ToString()).FirstOrDefault()?.name ?? "-";
                            examSpc.SpecialityDescription = specialityDescr;
                        }
                        SpcFiltersList.Add(examSpc);
                    }
                } 
            }
            catch (Exception)
            {
                // Any failure, whether in the web-service call or in the loop, stops filling. Rows
                // added so far stay in the list, and a warning replaces the exception.
                MessageBox.Show("Δεν ήταν δυνατή η πλήρης φόρτωση των φίλτρων ειδικοτήτων.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
            } 
        }

        /// <summary>
        /// A code is active from its StartDate until, but not at, its EndDate, and a null EndDate
        /// means it stays active. A code that started yesterday and ends tomorrow returns true.
        /// </summary>
        public bool isActiveICD10(MDICD10 icd10)
        {
            if (icd10.StartDate <= DateTime.Now && (icd10.EndDate == null || icd10.EndDate > DateTime.Now))
                return true;

            return false;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes a window opened with ShowDialog and makes that
            // call return true.
            DialogResult = true;
        }

        #region Event Handling
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers this does nothing.
        /// </summary>
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        #endregion



    }
}
