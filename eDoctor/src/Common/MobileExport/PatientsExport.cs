/*
 * Holds the exported patients together with a retention window in days and a file-level
 * dtLastUpdated stamp. GetPatientsThatHaveUpdateDate picks the patients whose own stamp has been
 * set. DoMaintenance removes each patient's prescriptions, referrals and diagnosis codes that are
 * older than the window, then stamps dtLastUpdated. A second pruning routine instead keeps only
 * the records on each patient's five most recent calendar dates. It uses the get...OfLastDates
 * helpers, which sort the patient's lists in place before they pick dates.
 */
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace eDoctor.Common.MobileExport
{
    public class PatientsExport
    {
        public DateTime dtLastUpdated { get; set; }
        /// <summary>
        /// Number of days a record is kept after its dtPrescribed; with zero, any record dated in
        /// the past is removed.
        /// </summary>
        public int iDaysBack { get; set; }
        public IList<PatientDataExport> patients { get; set; }
        public PatientsExport()
        {
            dtLastUpdated = DateTime.MinValue;
            iDaysBack = 0;
            patients = new List<PatientDataExport>();
        }
        /// <summary>
        /// Returns a new list; patients whose dtLastUpdated is still the default DateTime.MinValue
        /// are left out.
        /// </summary>
        public List<PatientDataExport> GetPatientsThatHaveUpdateDate()
        {
            List<PatientDataExport> patientsNotYetExported = new List<PatientDataExport>();
            foreach (PatientDataExport thisPatient in patients)
            {
                if (thisPatient.dtLastUpdated != DateTime.MinValue)
                {
                    patientsNotYetExported.Add(thisPatient);
                }
            }
            return patientsNotYetExported;
        }

        public void DoMaintenance()
        {
            DoMaintenanceByDates();
        }
        private void DoMaintenanceByDates()
        {
            try
            {
                foreach (PatientDataExport thisPatient in patients)
                {
                    // Records to drop are gathered first and removed after the loop, because
                    // removing from a List while a foreach walks it throws
                    // InvalidOperationException.
                    List<PatientPrescriptionExport> prescriptionsToRemove = new List<PatientPrescriptionExport>();
                    foreach (PatientPrescriptionExport thisPrescription in thisPatient.Prescriptions)
                    {
                        // Worked case with iDaysBack 30: a record issued 31 days ago plus 30 days
                        // lands one day ago, so the difference is positive and it is removed; one
                        // issued 10 days ago lands 20 days ahead, so it is kept.
                        if ((DateTime.Now - thisPrescription.dtPrescribed.AddDays(iDaysBack)).TotalDays > 0)
                        {
                            prescriptionsToRemove.Add(thisPrescription);
                        }
                    }
                    foreach (PatientPrescriptionExport thisPrescription in prescriptionsToRemove)
                    {
                        thisPatient.Prescriptions.Remove(thisPrescription);
                    }

                    List<PatientReferralExport> referralsToRemove = new List<PatientReferralExport>();
                    foreach (PatientReferralExport thisReferral in thisPatient.Referrals)
                    {
                        if ((DateTime.Now - thisReferral.dtPrescribed.AddDays(iDaysBack)).TotalDays > 0)
                        {
                            referralsToRemove.Add(thisReferral);
                        }
                    }
                    foreach (PatientReferralExport thisReferral in referralsToRemove)
                    {
                        thisPatient.Referrals.Remove(thisReferral);
                    }

                    List<PatientICD10Export> icd10sToRemove = new List<PatientICD10Export>();
                    foreach (PatientICD10Export thisICD10 in thisPatient.ICD10s)
                    {
                        if ((DateTime.Now - thisICD10.dtPrescribed.AddDays(iDaysBack)).TotalDays > 0)
                        {
                            icd10sToRemove.Add(thisICD10);
                        }
                    }
                    foreach (PatientICD10Export thisICD10 in icd10sToRemove)
                    {
                        thisPatient.ICD10s.Remove(thisICD10);
                    }

                    if ((prescriptionsToRemove.Count > 0) || (icd10sToRemove.Count > 0) || (referralsToRemove.Count > 0))
                    {
                        dtLastUpdated = DateTime.Now; // This will force writing the file
                    }
                }
                // Set after the loop whether or not anything was removed, so every run marks the
                // file for writing, even with an empty patient list.
                dtLastUpdated = DateTime.Now; // This will force writing the file
            }
            catch (Exception ex)
            {
                // Exceptions go to the Enterprise Library policy named "UIPolicy"; removals made
                // before the failure stay in place.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        private void DoMaintenanceByDeletingOldData()
        {
            try
            {
                foreach (PatientDataExport thisPatient in patients)
                {
                    List<PatientPrescriptionExport> prescriptionsToRemove = new List<PatientPrescriptionExport>();
                    // Keeps only records dated on the five most recent distinct calendar days;
                    // this call also re-sorts thisPatient.Prescriptions newest first.
                    List<PatientPrescriptionExport> prescriptionsDistantToKeep = getPrescriptionsOfLastDates(thisPatient, 5);
                    foreach (PatientPrescriptionExport thisPrescription in thisPatient.Prescriptions)
                    {
                        // The kept list holds the same instances as the patient's list, so
                        // Contains finds each kept record even when matching by reference.
                        if (!prescriptionsDistantToKeep.Contains(thisPrescription))
                        {
                            prescriptionsToRemove.Add(thisPrescription);
                        }
                    }
                    foreach (PatientPrescriptionExport thisPrescription in prescriptionsToRemove)
                    {
                        thisPatient.Prescriptions.Remove(thisPrescription);
                    }

                    List<PatientReferralExport> referralsToRemove = new List<PatientReferralExport>();
                    List<PatientReferralExport> referralsDistantToKeep = getReferralsOfLastDates(thisPatient, 5);
                    foreach (PatientReferralExport thisReferral in thisPatient.Referrals)
                    {
                        if (!referralsDistantToKeep.Contains(thisReferral))
                        {
                            referralsToRemove.Add(thisReferral);
                        }
                    }
                    foreach (PatientReferralExport thisReferral in referralsToRemove)
                    {
                        thisPatient.Referrals.Remove(thisReferral);
                    }

                    List<PatientICD10Export> icd10sToRemove = new List<PatientICD10Export>();
                    List<PatientICD10Export> icd10sDistantToKeep = getICD10sOfLastDates(thisPatient, 5);
                    foreach (PatientICD10Export thisICD10 in thisPatient.ICD10s)
                    {
                        if (!icd10sDistantToKeep.Contains(thisICD10))
                        {
                            icd10sToRemove.Add(thisICD10);
                        }
                    }
                    foreach (PatientICD10Export thisICD10 in icd10sToRemove)
                    {
                        thisPatient.ICD10s.Remove(thisICD10);
                    }
                    if ((prescriptionsToRemove.Count > 0) || (icd10sToRemove.Count > 0) || (referralsToRemove.Count > 0))
                    {
                        dtLastUpdated = DateTime.Now; // This will force writing the file
                    }
                }
                dtLastUpdated = DateTime.Now; // This will force writing the file
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        /// <summary>
        /// Sorts the patient's list in place, newest first through CompareTo, then walks it to
        /// collect up to iMaxNumberOfDistinctDates distinct calendar days. The limit is checked
        /// before each item, so the walk stops once the limit is reached.
        /// </summary>
        private List<PatientICD10Export> getICD10sOfLastDates(PatientDataExport patientExport, int iMaxNumberOfDistinctDates)
        {
            List<PatientICD10Export> patientICD10Exports = new List<PatientICD10Export>();
            patientExport.ICD10s.Sort();
            List<DateTime> distinctDates = new List<DateTime>();
            foreach (PatientICD10Export icd10Export in patientExport.ICD10s)
            {
                if (distinctDates.Count >= iMaxNumberOfDistinctDates)
                {
                    break;
                }
                if (!distinctDates.Contains(icd10Export.dtPrescribed.Date))
                {
                    distinctDates.Add(icd10Export.dtPrescribed.Date);
                }
            }
            // Returns every record that falls on one of the collected days, in sorted order.
            // Example with a limit of 5: two records on the newest day and one on each of the next
            // five days gives six kept records, and the record on the sixth day is left out.
            foreach (PatientICD10Export icd10Export in patientExport.ICD10s)
            {
                foreach (DateTime distinctDate in distinctDates)
                {
                    if (icd10Export.dtPrescribed.Date == distinctDate.Date)
                    {
                        patientICD10Exports.Add(icd10Export);
                        break;
                    }
                }
            }
            return patientICD10Exports;
        }

        /// <summary>
        /// Same two-pass selection as for diagnosis codes, applied to prescriptions, and likewise
        /// re-sorts the patient's list.
        /// </summary>
        private List<PatientPrescriptionExport> getPrescriptionsOfLastDates(PatientDataExport patientExport, int iMaxNumberOfDistinctDates)
        {
            List<PatientPrescriptionExport> patientPrescriptionExports = new List<PatientPrescriptionExport>();
            patientExport.Prescriptions.Sort();
            List<DateTime> distinctDates = new List<DateTime>();
            foreach (PatientPrescriptionExport prescriptionExports in patientExport.Prescriptions)
            {
                if (distinctDates.Count >= iMaxNumberOfDistinctDates)
                {
                    break;
                }
                if (!distinctDates.Contains(prescriptionExports.dtPrescribed.Date))
                {
                    distinctDates.Add(prescriptionExports.dtPrescribed.Date);
                }
            }
            foreach (PatientPrescriptionExport prescriptionExports in patientExport.Prescriptions)
            {
                foreach (DateTime distinctDate in distinctDates)
                {
                    if (prescriptionExports.dtPrescribed.Date == distinctDate.Date)
                    {
                        patientPrescriptionExports.Add(prescriptionExports);
                        break;
                    }
                }
            }
            return patientPrescriptionExports;
        }

        /// <summary>
        /// Same selection for referrals; an empty list gives an empty result.
        /// </summary>
        private List<PatientReferralExport> getReferralsOfLastDates(PatientDataExport patientExport, int iMaxNumberOfDistinctDates)
        {
            List<PatientReferralExport> patientReferralExports = new List<PatientReferralExport>();
            patientExport.Referrals.Sort();
            List<DateTime> distinctDates = new List<DateTime>();
            foreach (PatientReferralExport referralExports in patientExport.Referrals)
            {
                if (distinctDates.Count >= iMaxNumberOfDistinctDates)
                {
                    break;
                }
                if (!distinctDates.Contains(referralExports.dtPrescribed.Date))
                {
                    distinctDates.Add(referralExports.dtPrescribed.Date);
                }
            }
            foreach (PatientReferralExport referralExports in patientExport.Referrals)
            {
                foreach (DateTime distinctDate in distinctDates)
                {
                    if (referralExports.dtPrescribed.Date == distinctDate.Date)
                    {
                        patientReferralExports.Add(referralExports);
                        break;
                    }
                }
            }
            return patientReferralExports;
        }
    }
}
