using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using eDoctor.Common.Receipts;
using eDoctor.Entities;
using eDoctor.Model;
using eDoctor.ViewModel;
using GalaSoft.MvvmLight.Command;
using Telerik.Windows.Controls.GridView;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The patients tab of the searches, over PatientsViewModel: the patients of the latest
    /// visits, or those found by AMKA or name. A patient's record and the operations on a patient
    /// go to the working area as events; the consumables forms and the patient receipt start here.
    /// </summary>
    public partial class UCPatientsView : UserControl
    {
        public event EventHandler<PatientShowEventArgs> PatientShowRecordRequested;
        public event EventHandler<PatientActionEventArgs> PatientOperationRequested;

        private PatientsViewModel viewModel;

        public UCPatientsView()
        {
            InitializeComponent();
            DataContext = viewModel = ServiceLocator.Current.GetInstance<PatientsViewModel>();
        }

        public void LoadControl()
        {
            viewModel.OnPageLoaded(this, null);
        }

        public void UnloadControl()
        {
            viewModel.OnPageUnLoaded(this, null);
        }

        /// <summary>
        /// Runs the search again, or reloads the patients of the latest visits when none was made.
        /// </summary>
        public void ReloadPatients()
        {
            if (string.IsNullOrWhiteSpace(txtSearch.Text))
            {
                UnloadControl();
                LoadControl();
            }
            else
                viewModel.KeyDownCommand.Execute(txtSearch.Text);
        }

        /// <summary>
        /// The consumables opinion form of the patient of the row given (the form's patient fields
        /// stay blank without one).
        /// </summary>
        public RelayCommand<object> PrescribeOpinionForConsumablesCommand
        {
            get { return viewModel.PrescribeOpinionForConsumablesCommand; }
        }

        private RelayCommand<object> _PrescribeEKPYConsumablesCommand;
        /// <summary>
        /// The consumables of the patient of the row given (or of an AMKA typed in the window),
        /// prescribed through EKPY.
        /// </summary>
        public RelayCommand<object> PrescribeEKPYConsumablesCommand
        {
            get
            {
                return _PrescribeEKPYConsumablesCommand ?? (_PrescribeEKPYConsumablesCommand = new RelayCommand<object>(arg =>
                {
                    Patient patient = arg is GridViewRow ? ((GridViewRow)arg).DataContext as Patient : null;
                    EKPYConsumablesWindow window = new EKPYConsumablesWindow(patient == null ? "" : patient.PersonalDetail.AMKA, null);
                    window.NavigatedFrom = Pages.SEARCHES;
                    window.ShowDialog();
                }));
            }
        }

        private RelayCommand _PrintPatientReceiptCommand;
        /// <summary>
        /// A receipt for the selected patient (or a blank one), through the receipt prompt.
        /// </summary>
        public RelayCommand PrintPatientReceiptCommand
        {
            get
            {
                return _PrintPatientReceiptCommand ?? (_PrintPatientReceiptCommand = new RelayCommand(() =>
                {
                    ReceiptData receiptData = new ReceiptData { IssueDate = DateTime.Now, VATNumber = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.VAT_NUMBER) };
                    Patient patient = gridPatients.SelectedItem as Patient;
                    if (patient != null)
                    {
                        receiptData.SurnameAndName = patient.PersonalDetail.Surname + " " + patient.PersonalDetail.Name;
                        receiptData.AMKA = patient.PersonalDetail.AMKA;
                        ContactDetail contact = patient.PersonalDetail.ContactDetails.FirstOrDefault();
                        if (contact != null)
                            receiptData.Address = contact.StreetNumber + " " + contact.City;
                    }
                    new ReceiptManager().ReceiptPromt(receiptData);
                }));
            }
        }

        private Patient ClickedPatient()
        {
            return patientsMenu.ClickedRow != null ? patientsMenu.ClickedRow.DataContext as Patient : gridPatients.SelectedItem as Patient;
        }

        private void gridPatients_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Patient patient = gridPatients.SelectedItem as Patient;
            if (patient != null && PatientShowRecordRequested != null)
                PatientShowRecordRequested(this, new PatientShowEventArgs(patient));
        }

        private void mnuShowRecord_Click(object sender, RoutedEventArgs e)
        {
            Patient patient = ClickedPatient();
            if (patient != null && PatientShowRecordRequested != null)
                PatientShowRecordRequested(this, new PatientShowEventArgs(patient));
        }

        /// <summary>
        /// The operation named by the menu item's Tag, for the patient the menu was opened on.
        /// </summary>
        private void mnuOperation_Click(object sender, RoutedEventArgs e)
        {
            Patient patient = ClickedPatient();
            if (patient != null && PatientOperationRequested != null)
            {
                PatientOperation operation = (PatientOperation)Enum.Parse(typeof(PatientOperation), (string)((MenuItem)sender).Tag);
                PatientOperationRequested(this, new PatientActionEventArgs(patient.PersonalDetail.AMKA, operation));
            }
        }

        private void mnuOpinionForConsumables_Click(object sender, RoutedEventArgs e)
        {
            if (PrescribeOpinionForConsumablesCommand.CanExecute(patientsMenu.ClickedRow))
                PrescribeOpinionForConsumablesCommand.Execute(patientsMenu.ClickedRow);
        }

        private void mnuEKPYConsumables_Click(object sender, RoutedEventArgs e)
        {
            PrescribeEKPYConsumablesCommand.Execute(patientsMenu.ClickedRow);
        }

        private void mnuReceipt_Click(object sender, RoutedEventArgs e)
        {
            if (patientsMenu.ClickedRow != null)
                gridPatients.SelectedItem = patientsMenu.ClickedRow.DataContext;
            PrintPatientReceiptCommand.Execute(null);
        }
    }
}
