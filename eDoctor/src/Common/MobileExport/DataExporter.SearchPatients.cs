using eDoctor.Model;
using eDoctor.Repositories;
using System;
using System.Collections.Generic;

namespace eDoctor.Common.MobileExport
{
    public sealed partial class DataExporter
    {
        /// <summary>
        /// Rebuilds the export from the program's database when there is no export file to read
        /// (first run, or a file that the current PIN cannot open): the completed visits, executed
        /// prescriptions and referrals of the last MaxDaysBack days go through the same rules as
        /// the manual export into patientsFile, whose patients are returned. The export file is
        /// written at the end only when writeFile; otherwise the next update writes it.
        /// </summary>
        private IList<PatientDataExport> SearchPatients(bool writeFile)
        {
            DateTime dtTo = DateTime.Now;
            DateTime dtFrom = DateTime.Today.AddDays(-(MaxDaysBack + 1));
            lock (thisLock)
            {
                int batchSize = NumberOfPatientDataForExport;
                // No file is written while the rows are loaded.
                NumberOfPatientDataForExport = int.MaxValue;
                try
                {
                    foreach (Visit visit in new VisitRepository(_mobileContext).FetchVisitsForMobileExport(dtFrom, dtTo))
                        LoadVisitFromDB(visit);
                    foreach (Prescription prescription in new PrescriptionRepository(_mobileContext).FetchPrescriptionsForMobileExport(dtFrom, dtTo))
                        LoadPrescriptionFromDB(prescription);
                    foreach (Referral referral in new ReferralRepository(_mobileContext).FetchReferralsForMobileExport(dtFrom, dtTo))
                        LoadReferralFromDB(referral);
                }
                finally
                {
                    NumberOfPatientDataForExport = batchSize;
                }
                if (writeFile)
                    ExportInFile();
            }
            return patientsFile.patients;
        }
    }
}
