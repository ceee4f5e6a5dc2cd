/*
 * Defines the event-argument payloads that carry patient, prescription, referral, visit and
 * search-tab events to their handlers. Most classes have alternative constructors that set either
 * a loaded object or a lookup string such as a barcode or AMKA, and leave the other property at
 * its default, so a handler has to check which one is present. Prescription and referral arguments
 * can also carry a no-paper consent result together with a sent flag. Every property stays
 * settable after construction.
 */
using static eDoctor.Common.Controls.SearchesControl;
using eDoctor.Entities;
using eDoctor.Model;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using System;
using System.Collections.Generic;

namespace eDoctor.ViewModel
{
    public class PatientActionEventArgs : System.EventArgs
    {
       


        /// <summary>
        /// Only strAmka and patientOperation must be passed. The JSON objects and limits default to
        /// null, and PackID defaults to -1 when the caller gives none.
        /// </summary>
        public PatientActionEventArgs(string strAmka, PatientOperation patientOperation, JSPrescription jsPrescription = null, JSReferral jsReferral = null, global::Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit limits = null, int PackID = -1)
        {
            amka = strAmka;
            this.patientOperation = patientOperation;
            JSPrescription = jsPrescription;
            JSReferral = jsReferral;
            this.limits = limits;
            this.PackID = PackID;
        }
        public int PackID { get; set; }

        public string amka { get; set; }
        public PatientOperation patientOperation { get; set; }

        public JSPrescription JSPrescription { get; set; }

        public JSReferral JSReferral { get; set; }

        public global::Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit limits { get; set; }
    }

    public class ExtraMedsInPrescriptionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Both references are stored as given, so later changes the caller makes to the list are
        /// also visible to the handler.
        /// </summary>
        public ExtraMedsInPrescriptionEventArgs(JSPrescription prescription, List<MyPrescriptionMedicine> prescriptionMedicines)
        {
            Prescription = prescription;
            PrescriptionMedicines = prescriptionMedicines;
        }


        public JSPrescription Prescription { get; set; }

        public List<MyPrescriptionMedicine> PrescriptionMedicines { get; set; }
    }

    public class PatientShowEventArgs : System.EventArgs
    {
        /// <summary>
        /// Sets only patient and leaves AMKA null; the string constructor below does the reverse.
        /// </summary>
        public PatientShowEventArgs(Patient patient)
        {
            this.patient = patient;
        }
        public PatientShowEventArgs(string AMKA)
        {
            this.AMKA = AMKA;
        }

        public string AMKA { get; set; }
        public Patient patient { get; set; }
    }

    public class VisitEventArgs : System.EventArgs
    {
        public VisitEventArgs(JSVisit jsVisit)
        {
            visit = jsVisit;
        }
        /// <summary>
        /// With this constructor visit stays null, and only the barcode identifies the visit.
        /// </summary>
        public VisitEventArgs(string barcode)
        {
            this.barcode = barcode;
        }

        public JSVisit visit { get; set; }
        public string barcode { get; set; }
    }

    public class PrescriptionEventArgs : System.EventArgs
    {
        /// <summary>
        /// With this constructor NoPaperSent stays false and the consent stays null.
        /// </summary>
        public PrescriptionEventArgs(JSPrescription jsPrescription)
        {
            prescription = jsPrescription;
        }
        /// <summary>
        /// Carries the consent result and whether the no-paper path was used, alongside the
        /// prescription.
        /// </summary>
        public PrescriptionEventArgs(JSPrescription jsPrescription, bool NoPaperSent, global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription patientConsentForNoPaperPrescription)
        {
            prescription = jsPrescription;

            this.patientConsentForNoPaperPrescription = patientConsentForNoPaperPrescription;

            this.NoPaperSent = NoPaperSent;
        }

        /// <summary>
        /// With this constructor prescription stays null, so the barcode is the only key.
        /// </summary>
        public PrescriptionEventArgs(string barcode)
        {
            this.barcode = barcode;
        }

        public JSPrescription prescription { get; set; }
        public string barcode { get; set; }

        /// <summary>
        /// No constructor sets this flag or HistoryAMKA; callers assign both after construction,
        /// and the flag is false otherwise.
        /// </summary>
        public Boolean IsFromHistory { get; set; } = false;

        public string HistoryAMKA { get; set; }

        public global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription patientConsentForNoPaperPrescription {get;set;}

        public bool NoPaperSent { get; set; }
    }

    public class ReferralEventArgs : System.EventArgs
    {
        public ReferralEventArgs(JSReferral jsReferral)
        {
            referral = jsReferral;
        }
        /// <summary>
        /// Referral counterpart of the prescription consent constructor; its consent comes from a
        /// different generated type.
        /// </summary>
        public ReferralEventArgs(JSReferral jsReferral, bool NoPaperSent, global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres patientConsentForNoPaperExpres)
        {
            referral = jsReferral;

            this.patientConsentForNoPaperExpres = patientConsentForNoPaperExpres;

            this.NoPaperSent = NoPaperSent;
        }

        /// <summary>
        /// With this constructor referral stays null, and the consent and NoPaperSent keep their
        /// defaults.
        /// </summary>
        public ReferralEventArgs(string barcode)
        {
            this.barcode = barcode;
        }

        public JSReferral referral { get; set; }
        public string barcode { get; set; }
        /// <summary>
        /// No constructor sets this flag or HistoryAMKA, so both keep their defaults unless a
        /// caller assigns them.
        /// </summary>
        public Boolean IsFromHistory { get; set; } = false;
        public string HistoryAMKA { get; set; }

        public global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres patientConsentForNoPaperExpres { get; set; }

        public bool NoPaperSent { get; set; }
    }


    public class SearchesTabEventArgs : System.EventArgs
    {
        public SearchesTabEventArgs(SearchTab searchTab)
        {
            this.searchTab = searchTab;
        }

        public SearchTab searchTab { get; set; }
    }
}
