/*
 * A dialog that lets the user choose one of the treatment protocols passed in by the caller; the
 * list is exposed through a bound property, OK closes with true only once a protocol is selected,
 * and the choice is read afterwards from TreatmentProtocolSelected.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for AddTreatmentProtocolWindow.xaml
    /// </summary>
    public partial class AddTreatmentProtocolWindow : Window, INotifyPropertyChanged
    {
        private List<PageItem> _TreatmentProtocolsByDoctor;

        public List<PageItem> TreatmentProtocolsByDoctor
        {
            get { return _TreatmentProtocolsByDoctor; }
            // The setter raises a change notice, so the combo box binding picks up the list when
            // the constructor assigns it after DataContext is set.
            set { this._TreatmentProtocolsByDoctor = value; RaisePropertyChanged("TreatmentProtocolsByDoctor"); }
        }

        private PageItem _TreatmentProtocolSelected;
        public PageItem TreatmentProtocolSelected
        {
            get { return _TreatmentProtocolSelected; }
            set { _TreatmentProtocolSelected = value; }
        }

        public AddTreatmentProtocolWindow(List<PageItem> treatmentProtocolsByDoctor)
        {
            InitializeComponent();

            DataContext = this;

            TreatmentProtocolsByDoctor = treatmentProtocolsByDoctor;
        }

        #region [ INotifyPropertyChanged Members ]
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        #endregion

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Both checks must pass: a null TreatmentProtocolSelected or an empty combo selection
            // keeps the window open with an error.
            if (TreatmentProtocolSelected == null || cmbTreatmentProtocols.SelectedIndex == -1)
            {
                MessageBox.Show("Πρέπει να επιλέξετε ένα θεραπευτικό πρωτόκολλο.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
