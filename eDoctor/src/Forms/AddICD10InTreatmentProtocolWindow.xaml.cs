/*
 * Lets the user pick one ICD10 code from a treatment protocol's diagnosis list while hiding codes
 * already in a given list. The window is its own data context, so bindings read
 * DiagnosisOfTreatmentProtocol and write ICD10Selected, and the filter handler drops items whose
 * code matches an already selected entry. OK closes with true only when a code is chosen, leaving
 * that choice in ICD10Selected.
 */
using eDoctor.Common.Controls.UCTreatmentProtocolICD10s;
using eDoctor.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for AddICD10InTreatmentProtocolWindow.xaml
    /// </summary>
    public partial class AddICD10InTreatmentProtocolWindow : Window, INotifyPropertyChanged
    {
        IList<TreatmentProtocolICD10> AlreadySelectedICD10s;

        private global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.GetDiagnosisOfTreatmentProtocol _DiagnosisOfTreatmentProtocol;
        public global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.GetDiagnosisOfTreatmentProtocol DiagnosisOfTreatmentProtocol {
            get { return _DiagnosisOfTreatmentProtocol; }
            set
            {
                _DiagnosisOfTreatmentProtocol = value;
                // Raising the change lets bound views reload the items, which reruns the filter.
                RaisePropertyChanged("DiagnosisOfTreatmentProtocol");
            }
        }

        private global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.CollectionItem _ICD10Selected;
        public global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.CollectionItem ICD10Selected
        {
            get { return _ICD10Selected; }
            // Raises no change notification, so setting it from code would not update bound
            // controls.
            set { _ICD10Selected = value; }
        }

        public AddICD10InTreatmentProtocolWindow(global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.GetDiagnosisOfTreatmentProtocol DiagnosisOfTreatmentProtocol, IList<TreatmentProtocolICD10> alreadySelectedICD10s)
        {
            InitializeComponent();

            // Kept by reference and read on every filter pass; later changes show only after the
            // view refreshes. Stored first, as setting the protocol below refreshes the view.
            AlreadySelectedICD10s = alreadySelectedICD10s;

            // Set before the protocol so its change notification reaches bindings that already
            // point at this window.
            this.DataContext = this;
            this.DiagnosisOfTreatmentProtocol = DiagnosisOfTreatmentProtocol;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Needs both the bound item and a combo box selection; if either is missing, an error
            // is shown and the window stays open.
            if (ICD10Selected == null || cmbICD10s.SelectedIndex == -1)
            {
                MessageBox.Show("Πρέπει να επιλέξετε ένα κωδικό ICD10.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Setting DialogResult closes a window opened with ShowDialog, which then returns this
            // value.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
        #endregion

        private void CollectionViewSource_Filter(object sender, System.Windows.Data.FilterEventArgs e)
        {
            try
            {
                // Items of any other type keep the default Accepted value of true and stay
                // visible.
                if (e.Item is global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.CollectionItem)
                {
                    global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.CollectionItem CollectionItem = (global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.CollectionItem)e.Item;

                    foreach (TreatmentProtocolICD10 item in AlreadySelectedICD10s)
                    {
                        // Matching uses only the code, so an item is hidden when its code equals a
                        // selected entry's code, even if its other fields differ.
                        if (CollectionItem.code.Equals(item.code))
                        {
                            e.Accepted = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors go through the UIPolicy exception policy and are reported, and the item
                // keeps whatever Accepted value it had.
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(exc, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
