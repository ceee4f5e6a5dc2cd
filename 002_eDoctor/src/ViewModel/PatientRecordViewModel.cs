using CommonServiceLocator;
using eDoctor.Common;
using eDoctor.Common.Controls;
using eDoctor.Model;
using eDoctor.Repositories;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Postman.JsonGeneratedClasses.Visits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace eDoctor.ViewModel
{
    /// <summary>
    /// The record of a patient kept in the database: their details, the doctor's notes on them,
    /// their visits with the prescriptions and referrals of each, and the latest visit as the
    /// service holds it.
    /// </summary>
    public class PatientRecordViewModel : NavigationViewModel
    {
        private Patient _patient;
        private string _notes;
        private JSVisit _lastVisit;
        private RelayCommand _saveNotesCommand;

        public Patient Patient
        {
            get { return _patient; }
            private set { _patient = value; RaisePropertyChanged("Patient"); }
        }

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; RaisePropertyChanged("Notes"); }
        }

        public IList<Visit> Visits { get; private set; }
        public IList<Prescription> Prescriptions { get; private set; }
        public IList<Referral> Referrals { get; private set; }

        public JSVisit LastVisit
        {
            get { return _lastVisit; }
            private set { _lastVisit = value; RaisePropertyChanged("LastVisit"); }
        }

        /// <summary>
        /// Reads the patient with their visits, prescriptions and referrals, newest first, and
        /// asks the service for the latest visit.
        /// </summary>
        public void Load(Patient patient)
        {
            Patient = patient;
            Notes = patient.FreeText ?? "";
            using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
            {
                ((EDoctorContext)context).Connection.Open();
                Visits = context.Visits.Include("Status").Include("Prescriptions.Status").Include("Referrals.Status")
                    .Where(v => v.PatientId == patient.ID).OrderByDescending(v => v.VisitDate).ToList();
                ((EDoctorContext)context).Connection.Dispose();
            }
            Prescriptions = Visits.SelectMany(v => v.Prescriptions).OrderByDescending(p => p.PublicationDate).ToList();
            Referrals = Visits.SelectMany(v => v.Referrals).ToList();
            RaisePropertyChanged("Visits");
            RaisePropertyChanged("Prescriptions");
            RaisePropertyChanged("Referrals");

            Visit last = Visits.FirstOrDefault(v => !string.IsNullOrEmpty(v.VisitNumber));
            if (last != null)
            {
                AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                cmd.wsOperation = AlvarelWS_OPERATION.GET_VISIT_BY_BARCODE;
                cmd.data["VisitId"] = last.VisitNumber;
                cmd.data["WSCaller"] = this;
                Utils.callWsForSynt(cmd, null, false, false);
            }
        }

        public void VisitRetrieved(JSVisit jsVisit)
        {
            LastVisit = jsVisit;
        }

        public RelayCommand SaveNotesCommand
        {
            get
            {
                return _saveNotesCommand ?? (_saveNotesCommand = new RelayCommand(() =>
                {
                    try
                    {
                        using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                        {
                            ((EDoctorContext)context).Connection.Open();
                            Patient stored = new PatientRepository(context).GetPatientWithVisitsDiagnoses(Patient.ID);
                            stored.FreeText = Notes;
                            context.Save();
                            ((EDoctorContext)context).Connection.Dispose();
                        }
                        Patient.FreeText = Notes;
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Σφάλμα κατά την αποθήκευση των σημειώσεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }

        /// <summary>
        /// Whether leaving the record may go on: with notes that are not saved the doctor is asked
        /// (the message says what is lost); a "no" cancels.
        /// </summary>
        public CONFIRM_REQUIREMENT askConfirmationForNotes(string strMessage)
        {
            if (Patient == null || (Notes ?? "") == (Patient.FreeText ?? ""))
                return CONFIRM_REQUIREMENT.NO_CONFIRMATION_NEEDED;
            ConfirmWindow confirm = new ConfirmWindow(strMessage, "Επιβεβαίωση", "Όχι", "Ναι");
            if (confirm.ShowDialog() != true)
                return CONFIRM_REQUIREMENT.ACTION_CANCELLED;
            Notes = Patient.FreeText ?? "";
            return CONFIRM_REQUIREMENT.NEED_CONFIRMATION;
        }
    }
}
