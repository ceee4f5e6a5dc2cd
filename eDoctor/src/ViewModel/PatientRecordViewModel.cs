using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CommonServiceLocator;
using eDoctor.Common;
using eDoctor.Common.Controls;
using eDoctor.Model;
using eDoctor.Repositories;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Postman.JsonGeneratedClasses.Visits;

namespace eDoctor.ViewModel
{
    /// <summary>
    /// The record of one patient: personal details, visits and the doctor's notes. The patient
    /// comes with the navigation (extra data "Patient"); a navigation without one shows the last
    /// patient again. The data context lives from page load to unload.
    /// </summary>
    public class PatientRecordViewModel : NavigationViewModel
    {
        private IDataContext _context;
        private long? _patientId;
        private string _savedNotes;

        private Patient _patient;
        public Patient Patient
        {
            get { return _patient; }
            set { _patient = value; RaisePropertyChanged("Patient"); }
        }

        private IList<Visit> _visits;
        public IList<Visit> Visits
        {
            get { return _visits; }
            set { _visits = value; RaisePropertyChanged("Visits"); }
        }

        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set { _notes = value; RaisePropertyChanged("Notes"); }
        }

        public override void OnNavigatedTo(object sender, NavigationEventArgs args)
        {
            // Only a Patient in the extra data moves _patientId. Without one the last id is kept,
            // so the page reloads the patient shown before.
            Dictionary<string, object> data = args.ExtraData as Dictionary<string, object>;
            if (data != null && data.ContainsKey("Patient") && data["Patient"] is Patient)
            {
                _patientId = ((Patient)data["Patient"]).ID;
            }
        }

        public override void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // The context is taken before the early returns so that OnPageUnLoaded always has one
            // to dispose, even when no patient is loaded.
            _context = ServiceLocator.Current.GetInstance<IDataContext>();
            if (_patientId == null)
            {
                return;
            }
            // A patient that is not found leaves Patient null, which keeps SaveNotesCommand
            // disabled.
            Patient = new PatientRepository(_context).GetPatientWithVisitsDiagnoses(_patientId.Value);
            if (Patient == null)
            {
                return;
            }
            // Newest visit first.
            Visits = Patient.Visits.OrderByDescending(v => v.VisitDate).ToList();
            Notes = Patient.FreeText;
            // This is the baseline that askConfirmationForNotes compares against. It moves only on
            // load and on a successful save.
            _savedNotes = Notes;
            MainViewModel.PatientAMKA = Patient.PersonalDetail.AMKA;
        }

        public override void OnPageUnLoaded(object sender, RoutedEventArgs e)
        {
            _context.Dispose();
            _context = null;
        }

        private RelayCommand _saveNotesCommand;
        public RelayCommand SaveNotesCommand
        {
            get
            {
                // The command can run only while a patient is loaded.
                return _saveNotesCommand ?? (_saveNotesCommand = new RelayCommand(() =>
                {
                    try
                    {
                        Patient.FreeText = Notes;
                        _context.Save();
                        // This is set only after Save returns. A failed save leaves the notes
                        // counted as unsaved.
                        _savedNotes = Notes;
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Δεν ήταν δυνατή η αποθήκευση των σημειώσεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }, () => Patient != null));
            }
        }

        /// <summary>
        /// Asks the e-prescription service for the visit (its number), which VisitRetrieved then
        /// shows.
        /// </summary>
        private RelayCommand<Visit> _showVisitCommand;
        public RelayCommand<Visit> ShowVisitCommand
        {
            get
            {
                return _showVisitCommand ?? (_showVisitCommand = new RelayCommand<Visit>(visit =>
                {
                    // A visit without a number is not asked for.
                    if (visit == null || string.IsNullOrEmpty(visit.VisitNumber))
                    {
                        return;
                    }
                    AlvarelWS_CMD wsCommand = Utils.NewCommand(AlvarelWS_OPERATION.GET_VISIT_BY_BARCODE, this);
                    wsCommand.data["VisitId"] = visit.VisitNumber;
                    Utils.callWsForSynt(wsCommand);
                }));
            }
        }

        /// <summary>
        /// The visit that the service sent: shown on its own page.
        /// </summary>
        public void VisitRetrieved(JSVisit jsVisit)
        {
            // When the main window's content is not a Page, the retrieved visit is not shown.
            Page page = Application.Current.MainWindow.Content as Page;
            if (page != null)
            {
                page.NavigationService.Navigate(new SingleVisitView(jsVisit));
            }
        }

        /// <summary>
        /// Before the record is left: when the notes were changed and not saved, asks whether to
        /// leave them; ACTION_CANCELLED when the user stays.
        /// </summary>
        public CONFIRM_REQUIREMENT askConfirmationForNotes(string question)
        {
            // Null and empty count as the same text. For example, FreeText null with Notes "" asks
            // nothing.
            if ((Notes ?? "") == (_savedNotes ?? ""))
            {
                return CONFIRM_REQUIREMENT.NO_CONFIRMATION_NEEDED;
            }
            ConfirmWindow window = new ConfirmWindow(question, "Επιβεβαίωση", "Όχι", "Ναι");
            // Only a true result counts as leaving. False or null, as when the window is closed,
            // keeps the user on the record.
            return window.ShowDialog() == true ? CONFIRM_REQUIREMENT.NEED_CONFIRMATION : CONFIRM_REQUIREMENT.ACTION_CANCELLED;
        }
    }
}
