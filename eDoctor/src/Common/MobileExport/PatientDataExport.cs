/*
 * Holds one patient's data for the mobile app export and fills it from the database model.
 * Personal details are copied from a Patient, and the free-text notes are turned from RTF into
 * plain text when they can be. The constructor creates the diagnosis, prescription and referral
 * lists empty, so callers can add to them without null checks. Prescriptions and referrals are
 * matched by barcode: a record already in its list is updated in place, and a new one is added
 * only when its status qualifies. Each record added or updated gets its own dtLastUpdated set to
 * the current time.
 */
using eDoctor.Model;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace eDoctor.Common.MobileExport
{
    public class PatientDataExport
    {
        public String Name { get; set; }
        public String Surname { get; set; }
        public String AMKA { get; set; }
        public DateTime dtBirthDate { get; set; }
        public DateTime dtLastVisit { get; set; }
        public String Telephone { get; set; }
        public String Suggestion { get; set; }
        public String PersonalNotes { get; set; }
        public List<PatientICD10Export> ICD10s { get; set; }
        public List<PatientPrescriptionExport> Prescriptions { get; set; }
        public List<PatientReferralExport> Referrals { get; set; }
        /// <summary>
        /// Nothing here sets this value, so it stays at DateTime.MinValue unless a caller sets it;
        /// PatientsExport.GetPatientsThatHaveUpdateDate leaves out patients still at MinValue.
        /// </summary>
        public DateTime dtLastUpdated { get; set; }

        public PatientDataExport()
        {
            ICD10s = new List<PatientICD10Export>();
            Prescriptions = new List<PatientPrescriptionExport>();
            Referrals = new List<PatientReferralExport>();
        }

        /// <summary>
        /// Patient Details
        /// </summary>
        /// <param name="patient"></param>
        public void InitFromDBPatient(Patient patient)
        {
            // Needs patient and its PersonalDetail to be non-null; dtLastVisit, dtLastUpdated and
            // the three lists are left as they are.
            AMKA   = patient.PersonalDetail.AMKA;
            Surname = patient.PersonalDetail.Surname;
            Name = patient.PersonalDetail.Name;
            dtBirthDate = patient.PersonalDetail.DateOfBirth;
            Suggestion = patient.PersonalDetail.Suggestion;
            Telephone = patient.PersonalDetail.PhoneForMobileApp;
            PersonalNotes = PersonalNotesTransformation(patient.FreeText); // try to transform from RTF to Txt
        }

        private String PersonalNotesTransformation(String notes)
        {
            // The UTF-8 byte count equals the character count only when every character is ASCII.
            // Notes holding any other character skip conversion and come back unchanged, and this
            // check also keeps the ASCII encoding below lossless.
            if ((notes != null) && (Encoding.UTF8.GetByteCount(notes) == notes.Length))
            {
                // convert RTF to TXT
                // Create an in-memory stream of binary data
                try
                {
                    // RichTextBox is a WPF element, so it is built on the application's UI thread.
                    // Invoke blocks until the lambda ends, so notes already holds the converted
                    // text when it is returned.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            RichTextBox richTextBox = new RichTextBox();
                            TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                            Byte[] bytearray = Encoding.ASCII.GetBytes(notes);
                            using (MemoryStream stream = new MemoryStream(bytearray))
                            {
                                // If the text is not readable as RTF, Load throws, the inner catch
                                // swallows it and notes keeps its original value.
                                textRange.Load(stream, DataFormats.Rtf);
                                notes = textRange.Text;
                            }
                        }
                        catch
                        {
                            // ignore we are done
                        }
                    });
                    return notes;
                }
                catch
                {
                    // Reached when dispatching itself fails, for example when there is no current
                    // Application; the original notes are returned.
                    return notes;
                }
            }
            else
            {
                return notes;
            }
        }

        /// <summary>
        /// Matches on exact DateTime equality, time of day included, so the same code at another
        /// time on the same day counts as absent.
        /// </summary>
        public Boolean ContainsICD10(String code, DateTime visitDate)
        {
            foreach( PatientICD10Export icd10 in ICD10s )
            {
                if (icd10.dtPrescribed == visitDate  && icd10.Code == code) return true;
            }
            return false;
        }

        /// <summary>
        /// Recording Prescription for export to mobile app
        /// </summary>
        /// <param name="prescription"></param>
        public void UpdateOrAddPrescription(Model.Prescription prescription, String prescStatus, String prescRepeat, List<String> executedMedBarcodes)
        {
            PatientPrescriptionExport exportPrescription = null;
            // The loop has no break, so if barcodes repeat, the last match is the one updated.
            foreach (PatientPrescriptionExport prescriptionInPatientProfile in Prescriptions)
            {
                if (prescriptionInPatientProfile.Barcode == prescription.PrescriptionNumber)
                {
                    exportPrescription = prescriptionInPatientProfile;
                }
            }
            if (exportPrescription == null)
            {
                // Only adding it when prescription has been executed, or partially executed and past its deadline
                if (   (prescStatus != "ΕΚΤΕΛΕΣΜΕΝΗ") 
                    && ((prescStatus != "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΗ") ||
                        ( prescription.DeadlineDate == null) || (prescription.DeadlineDate.Value.Ticks >= DateTime.Now.Ticks)))
                {
                    // Worked cases: an executed status is added; partially executed with a
                    // deadline already passed is added; partially executed with no deadline or a
                    // deadline still ahead returns here, as does any other status.
                    return; 
                }
                exportPrescription = new PatientPrescriptionExport(prescription.PrescriptionNumber, prescription.PublicationDate, prescStatus, prescRepeat);
                // Only medicines whose barcode is in executedMedBarcodes are exported, so the
                // medicine list may stay empty.
                foreach (PrescriptionMedicine medInPrescription in prescription.PrescriptionMedicines)
                {
                    if (executedMedBarcodes.Contains(medInPrescription.Medicine.Barcode))
                    {
                        PatientMedicineExport exportMed = new PatientMedicineExport(medInPrescription.Medicine.CommercialName, medInPrescription.Medicine.Barcode);
                        exportPrescription.Medicines.Add(exportMed);
                    }
                }
                exportPrescription.dtLastUpdated = DateTime.Now;
                Prescriptions.Add(exportPrescription);
            }
            else
            {
                // only medicines may have updated since the last time, we just update those
                exportPrescription.Medicines.Clear();
                // The stored Status and Repeat are not refreshed; only the medicines and the
                // timestamp change, whatever the new status is.
                foreach (PrescriptionMedicine medInPrescription in prescription.PrescriptionMedicines)
                {
                    if (executedMedBarcodes.Contains(medInPrescription.Medicine.Barcode))
                    {
                        PatientMedicineExport exportMed = new PatientMedicineExport(medInPrescription.Medicine.CommercialName, medInPrescription.Medicine.Barcode);
                        exportPrescription.Medicines.Add(exportMed);
                    }
                }
                exportPrescription.dtLastUpdated = DateTime.Now;
            }
        }

        /// <summary>
        /// Recording Referral for export to mobile app
        /// </summary>
        /// <param name="referral"></param>
        public void UpdateOrAddReferral(Model.Referral referral, String refStatus, String refCategory)
        {
            PatientReferralExport exportReferral = null;
            foreach (PatientReferralExport refInPatientProfile in Referrals)
            {
                if (refInPatientProfile.Barcode == referral.ReferralNumber)
                {
                    exportReferral = refInPatientProfile;
                }
            }
            // The first six characters of the referral number are read as YYMMDD and prefixed with
            // "20" to form a yyyyMMdd date; a number shorter than six characters makes Substring
            // throw.
            String yearStr = "20" + referral.ReferralNumber.Substring(0, 6);
            DateTime refDateOnly = DateTime.MinValue;
            if (exportReferral == null)
            {
                if (refStatus == "ΑΚΥΡΩΜΕΝΟ")
                {
                    return; // no need to add a cancelled referral
                }
                // If those characters are not a valid date, the referral is not added and no error
                // is raised.
                if (DateTime.TryParseExact(yearStr, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out refDateOnly))
                { 
                    exportReferral = new PatientReferralExport(referral.ReferralNumber, refDateOnly, refStatus, refCategory);
                    exportReferral.dtLastUpdated = DateTime.Now;
                    Referrals.Add(exportReferral);
                }
                    
            }
            else
            {
                // An existing referral takes any new status, cancelled included; its ExamCategory
                // and date stay as first recorded.
                exportReferral.Status = refStatus;
                exportReferral.dtLastUpdated = DateTime.Now;
            }
        }

    }
}
