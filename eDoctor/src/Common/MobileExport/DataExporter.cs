/*
 * Keeps an in-memory set of patient records for a caller-ID mobile export and updates it from
 * visits, prescriptions, referrals or bare patient data. It writes the set as JSON inside a
 * password-protected zip, then pushes that zip to the configured target. Setup must run first: it
 * loads the earlier zip or builds a fresh set, trims it, and starts a 30-minute timer that calls
 * MoveLastExportFileToCloud. UpdateMobileData and UpdateMobileDataFromControl pass work to
 * background threads, which wait for IsInitialized and then go through SetPatientData or
 * SetPatientDataFromControl under thisLock; ExportPatients feeds the same SetPatientData from
 * database rows. Each accepted update raises a counter, and ExportInFile writes the zip once the
 * counter reaches the batch size chosen by SetExportMode; uploading goes through CardavHelper on
 * iOS and through Google Drive or a plain file copy otherwise.
 */
using Obvatia.Parsing;
using Obvatia.Parsing.Model;
using eDoctor.Common.MobileExport.CloudManager;
using eDoctor.Forms.MobileManualSyncWindow;
using eDoctor.Model;
using eDoctor.Repositories;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using CommonServiceLocator;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using Utilities;
using Utilities.Common.Beans;

namespace eDoctor.Common.MobileExport
{
    public sealed partial class DataExporter
    {
        // Fields
        private const int MINUTES_FOR_UPLOAD = 30;
        /// <summary>
        /// Context built from the application's connection object when the singleton is
        /// constructed.
        /// </summary>
        private IDataContext _mobileContext;

        // Variables
        private static readonly object padlock = new object();

        /// <summary>
        /// Lazily created by GetInstance under padlock; UploadIOS builds its own separate instance
        /// only to call ReadFromFile.
        /// </summary>
        private static DataExporter instance = null;

        /// <summary>
        /// Names of background update threads that have been started and not yet finished. Each
        /// thread's name is added before Start and removed in its finally block, and
        /// MobileExportThreadsRunnning reports whether the list is non-empty.
        /// </summary>
        private static List<string> mobileThreadNamesList = new List<string>();

        /// <summary>
        /// Set to true by Setup. Background threads poll it before they touch patientsFile, because
        /// that object is null until Setup has run.
        /// </summary>
        public static bool IsInitialized = false;
        // Setup
        public static int MaxDaysBack = 1;
        /// <summary>
        /// The shared export set. Setup creates it, SetPatientData and SetPatientDataFromControl
        /// change it, and ExportInFile serializes it; every change happens under thisLock, apart
        /// from Setup, which uses padlock.
        /// </summary>
        private static PatientsExport patientsFile;
        /// <summary>
        /// Number of accepted updates since the last ExportInFile; it is reset to 0 only after a
        /// zip has been saved.
        /// </summary>
        private static int iPatientDataUpdated = 0;
        /// <summary>
        /// Batch size for writing the zip: 1 writes after every update, and 250 (mass mode) writes
        /// after every 250th update.
        /// </summary>
        private static int NumberOfPatientDataForExport = 1;
        /// <summary>
        /// Serializes all changes to patientsFile and iPatientDataUpdated. C# lock is re-entrant,
        /// so SetPatientData and ExportInFile can take it again on a thread that already holds it.
        /// </summary>
        private static object thisLock = new object();

        // Constructors
        private DataExporter()
        {
            // Requires Application.Current to be the App type; the cast gives null otherwise, and
            // the next line would throw.
            App app = Application.Current as App;
            _mobileContext = new EDoctorContext(app.conToDisplayObj);
        }

        // Singleton instance
        public static DataExporter GetInstance()
        {
            // Lock so that concurrent first calls still create only one instance.
            lock (padlock)
            {
                if (instance == null)
                {
                    instance = new DataExporter();
                }
                return instance;
            }
        }

        /// <summary>
        /// Λαμβάνει τα ήδη καταχωρημένα patients από το τοπικό mobile export αρχείο εφόσον υπάρχει
        /// </summary>
        public void Setup(int iMaxDaysBack, bool uploadOnFinish = true)
        {
            // padlock stops two concurrent Setup calls from both loading the file or both starting
            // a timer.
            lock (padlock)
            {
                MaxDaysBack = iMaxDaysBack;
                if (IsInitialized == false)
                {
                    // Reuses the records from the last written zip so a restart keeps them; null
                    // means no file, no matching entry, or a read error.
                    patientsFile = ReadFromFile();
                    if (patientsFile == null)
                    {
                        patientsFile = new PatientsExport();
                        // SearchPatients(false) belongs to another part of this partial class and
                        // supplies the starting list when no earlier export exists.
                        patientsFile.patients = SearchPatients(false);
                    }
                }
                // Runs on every Setup call, so a changed day limit is applied to the stored set
                // straight away.
                patientsFile.iDaysBack = MaxDaysBack;
                patientsFile.DoMaintenance();

                if (IsInitialized == false)
                {
                    // 30 * 60 * 1000 = 1,800,000 ms. The timer is created only on the first Setup,
                    // so later calls do not start another one.
                    System.Timers.Timer mobileTimerPatientData = new System.Timers.Timer(MINUTES_FOR_UPLOAD * 60 * 1000); // Set up the timer for # minutes
                    mobileTimerPatientData.Elapsed += new ElapsedEventHandler(OnTimedEventMasterDataUpdater);
                    mobileTimerPatientData.AutoReset = true;
                    mobileTimerPatientData.Enabled = true;
                }

                // Set after the set and timer exist, which releases any background threads waiting
                // in their poll loops.
                IsInitialized = true;
            }//lock(padlock)

            // Runs outside the lock, so an upload does not hold up other Setup callers.
            if (uploadOnFinish == true)
                MoveLastExportFileToCloud();
        }

        /// <summary>
        /// Εκτελείται κάθε 30 λεπτά
        /// </summary>
        private void OnTimedEventMasterDataUpdater(Object source, EventArgs e)
        {
            // Runs on a thread-pool thread, not the UI thread.
            MoveLastExportFileToCloud();
        }

        public static void MoveLastExportFileToCloud()
        {
            try
            {
                // Nothing to upload until ExportInFile has written the temp zip at least once.
                if (File.Exists(AppConfigManager.TEMP_MOBILEXPORT_FILE) == false)
                {
                    return;
                }

                // iOS uploads are gated by CallerIDIosHasRun: UploadIOS is called only while it is
                // 0.
                if ((Application.Current as App).CallerIDExportIsIos == true)
                {
                    if ((Application.Current as App).CallerIDIosHasRun == 0)
                    {
                        UploadIOS();
                    }
                }
                else //android
                {
                    // UploadAndroid is async void, so this call returns before any Google Drive
                    // upload completes; its own catch handles errors that happen later.
                    UploadAndroid();
                }
            }
            catch (Exception exc)
            {
                // Errors go to the "UIPolicy" handler rather than escaping to the timer or the
                // caller.
                ExceptionPolicy.HandleException(exc, "UIPolicy");
            }
        }

        private static void UploadIOS()
        {
            // Reads the zip again from disk, so it uploads what was last written and not the live
            // in-memory set.
            int iNewCallerData = 0;
            DataExporter mobileExporter = new DataExporter();
            PatientsExport patientsFile = mobileExporter.ReadFromFile();
            if (patientsFile == null)
                return;
            // The counter moves only when there are records; it wraps from 10 back to 0, and
            // MoveLastExportFileToCloud calls this method only while the counter is 0.
            iNewCallerData = patientsFile.patients.Count;
            if (iNewCallerData > 0)
            {
                (Application.Current as App).CallerIDIosHasRun++;
                if ((Application.Current as App).CallerIDIosHasRun == 10)
                    (Application.Current as App).CallerIDIosHasRun = 0;
            }
            // Records are uploaded one at a time. The device log is written once, after the first
            // successful upload.
            CardavHelper cardavHelper = new CardavHelper();
            bool isTimeToSetCallerIdDeviceLog = true;
            // Counts failures in a row, and a success resets it. The sequence fail, fail, ok,
            // fail, fail, fail, fail stops on the last failure, because that is the fourth in a
            // row (failCount 4 > 3).
            int failCount = 0;
            foreach (PatientDataExport p in patientsFile.patients)
            {
                // Holds each upload, checking every 500 ms, while the App flags a caller-ID test
                // as running.
                while ((Application.Current as App).IsTestingCallerIDIos == true)
                {
                    Thread.Sleep(500);
                }
                string vCardString = cardavHelper.ConstructVCard(p);
                // The hash of AMKA is the key the contact is stored under, so the same patient
                // overwrites its earlier contact instead of adding a new one.
                string md5String = Utils.createHash(p.AMKA);
                if (cardavHelper.UploadToCarDav(md5String, vCardString) == false)
                {
                    failCount++;
                    if (failCount > 3)
                    {
                        (Application.Current as App).CallerIDIosHasRun = 0;
                        return;
                    }

                    continue;
                }
                else
                {
                    failCount = 0;
                }

                // If the log insert throws, the flag stays true and the insert is tried again
                // after the next successful upload.
                if (isTimeToSetCallerIdDeviceLog)
                {
                    try
                    {
                        var easyStatisticsInfoManager = new EasyStatisticsInfoManager();
                        easyStatisticsInfoManager.InsertEasyStatisticsInfoCallerIDLog(DateTime.UtcNow);
                        isTimeToSetCallerIdDeviceLog = false;
                    }
                    catch (Exception exc)
                    {
                        ExceptionPolicy.HandleException(exc, "UIPolicy");
                    }
                }
            }
        }

        private static async void UploadAndroid()
        {
            try
            {
                // Empty means no export target is set, so nothing is done.
                string fileExportPath = (Application.Current as App).CallerIDExportFilename;
                string parentfolderId = "";
                if (string.IsNullOrEmpty(fileExportPath))
                    return;

                if (IsLocatedInCloud(fileExportPath))
                {
                    if (fileExportPath.Contains("GoogleDrive://"))
                    {
                        int gdIndex = fileExportPath.IndexOf("---GoogleDrive");
                        parentfolderId = fileExportPath.Substring(0, gdIndex);
                        await GoogleDriveHelper.GoogleDrive_UploadFile(AppConfigManager.TEMP_MOBILEXPORT_FILE, parentfolderId, "Easymed Export for Caller ID");
                    }
                }
                else
                {
                    // Waits for another process to release the target: 300 ms per check and at
                    // most 11 sleeps (about 3.3 s) before giving up without copying.
                    if (File.Exists(fileExportPath))
                    {
                        int i = 0;
                        while (Utils.IsFileLocked(fileExportPath))
                        {
                            i++;
                            Thread.Sleep(300);
                            if (i > 10) return;
                        }
                    }
                    var fi1 = new FileInfo(AppConfigManager.TEMP_MOBILEXPORT_FILE);
                    FileInfo fi2 = File.Exists(fileExportPath) ? new FileInfo(fileExportPath) : null;
                    // File length is the only change test. The copy overwrites the target when it
                    // is missing or its size differs, and a target of equal length is left as it
                    // is.
                    if (fi2 == null || fi1.Length != fi2.Length)
                        File.Copy(AppConfigManager.TEMP_MOBILEXPORT_FILE, fileExportPath, true);
                }
                // Written after either branch that finishes without an exception.
                var easyStatisticsInfoManager = new EasyStatisticsInfoManager();
                easyStatisticsInfoManager.InsertEasyStatisticsInfoCallerIDLog(DateTime.UtcNow);
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
            }
        }

        public static void SetExportMode(bool massExport)
        {
            if (massExport == true)
            {
                // Mass mode batches writes for the database export; SetPatientData writes the zip
                // only every 250th accepted update.
                NumberOfPatientDataForExport = 250;
            }
            else
            {
                NumberOfPatientDataForExport = 1;
            }
        }

        /// <summary>
        /// Λαμβάνει και καταχωρεί (αν έχει ζητηθεί) τα στοιχεία επισκέπτη του EasyMed (μέσα από μια serial-control) και προσθέτει το ανάλογο PatientDataExport
        /// </summary>
        public static void UpdateMobileDataFromControl(Patient patient)
        {
            // Callers made before Setup are ignored here, unlike UpdateMobileData, which queues
            // its thread and lets it wait.
            if (IsInitialized == false)
                return;
            // Runs only for a developer identity or for either Torrolix variant.
            if (CompanyIdentity.IsDeveloper() == false && (CompanyIdentity.IsTorrolixFixed() == false && CompanyIdentity.IsTorrolixPortable() == false))
                return;

            Thread tProcessor = new Thread(delegate ()
            {
                // Polls every 2 s and counts down from 100. It returns once the count drops below
                // 0, after 101 sleeps, or about 202 s.
                int nAttempts = 100;
                while (IsInitialized == false)
                {
                    if (nAttempts < 0)
                    {
                        return;
                    }
                    else
                    {
                        nAttempts--;
                    }
                    Thread.Sleep(2000);
                }

                lock (DataExporter.thisLock)
                {
                    try
                    {
                        // Runs inside thisLock, and the finally removes this thread's name from
                        // the list even when the update throws.
                        SetPatientDataFromControl(patient);
                    }
                    finally
                    {
                        try
                        {
                            if (mobileThreadNamesList.Contains(Thread.CurrentThread.Name))
                            {
                                mobileThreadNamesList.Remove(Thread.CurrentThread.Name);
                            }
                        }
                        catch (Exception exc)
                        {
                            ExceptionPolicy.HandleException(exc, "UIPolicy");
                        }
                    }
                }
            });
            // Ticks make the name distinct enough for the list to track this thread.
            tProcessor.Name = "mobileUpdateFromControl" + DateTime.Now.Ticks.ToString();
            tProcessor.IsBackground = true;
            // Added before Start so MobileExportThreadsRunnning already sees the thread while it
            // waits for Setup.
            mobileThreadNamesList.Add(tProcessor.Name);
            tProcessor.Start();
        }

        /// <summary>
        /// Λαμβάνει και καταχωρεί (αν έχει ζητηθεί) τα στοιχεία επισκέπτη του EasyMed και προσθέτει το ανάλογο PatientDataExport
        /// </summary>
        public static void UpdateMobileData(Patient patient, Visit visit, FilesEquivalentBean bean, Prescription prescription = null, Referral referral = null)
        {
            // Same identity check as UpdateMobileDataFromControl. This method does not check
            // IsInitialized first; its thread waits for it instead.
            if (CompanyIdentity.IsDeveloper() == false && CompanyIdentity.IsTorrolixFixed() == false && CompanyIdentity.IsTorrolixPortable() == false)
                return;

            Thread tProcessor = new Thread(delegate ()
            {
                // Same wait as in UpdateMobileDataFromControl: at most 101 sleeps of 2 s, then the
                // update is dropped.
                int nAttempts = 100;
                while (IsInitialized == false)
                {
                    if (nAttempts < 0)
                    {
                        return;
                    }
                    else
                    {
                        nAttempts--;
                    }
                    Thread.Sleep(2000);
                }

                lock (DataExporter.thisLock)
                {
                    try
                    {
                        string visitStatus = "";
                        string referralStatus = "", prescriptionStatus = "", prescriptionRepeat = "", referralCategory = "", icd10Text = "";
                        List<string> executedMedBarcodes = new List<string>();
                        // The first line of the bean's primary virtual file holds the record text;
                        // its name suffix decides which layout is parsed.
                        string visitFileContent = bean.retrieveVirtualFileDataByName<string>(bean.primaryFileName).First();
                        // "_visit_pre" and "_ref_pre" are checked before the plain "_pre", because
                        // both also end in "_pre" and would otherwise be read as prescriptions.
                        if (bean.primaryFileName.EndsWith("_visit_pre"))
                        {
                            Line lineVisitEpisFromFile = Parser.ParseLine(visitFileContent, "VisitFromFile");
                            visitStatus = lineVisitEpisFromFile.GetStringFieldValue("VisitStatus");
                            // Only a visit whose status equals this exact string is exported; any
                            // other status returns early, and the finally still removes the thread
                            // name.
                            if (visitStatus != "Ολοκληρωμένη")
                                return;
                        }
                        else if (bean.primaryFileName.EndsWith("_ref_pre"))
                        {
                            Line lineReferralFromFile = Parser.ParseLine(visitFileContent, "ReferralFromFile");
                            referralStatus = lineReferralFromFile.GetStringFieldValue("ReferralStatus");
                            referralCategory = lineReferralFromFile.GetStringFieldValue("ReferralExaminationsCategory");
                            icd10Text = lineReferralFromFile.GetStringFieldValue("Diagnosis");

                            // Only the three listed referral statuses pass; any other status
                            // returns without saving.
                            if (referralStatus != "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ" && referralStatus != "ΕΚΤΕΛΕΣΜΕΝΟ" && referralStatus != "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΟ")
                                return;
                        }
                        else if (bean.primaryFileName.EndsWith("_pre"))
                        {
                            Line linePrescFromFile = Parser.ParseLine(visitFileContent, "PrescriptionFromFile");
                            prescriptionStatus = linePrescFromFile.GetStringFieldValue("PrescriptionStatus");
                            prescriptionRepeat = linePrescFromFile.GetStringFieldValue("PrescriptionRepeat");
                            icd10Text = linePrescFromFile.GetStringFieldValue("Diagnosis");

                            // Only the two listed prescription statuses pass.
                            if (prescriptionStatus != "ΕΚΤΕΛΕΣΜΕΝΗ" && prescriptionStatus != "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΗ")
                                return;

                            // Needs a non-null prescription. Its number names the header file and
                            // the lines file of the medicines, and the header text tells the
                            // parser which column is which.
                            string medFileHeaders = bean.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds_h").First();
                            foreach (string medFileContent in bean.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds"))
                            {
                                Line lineMedFromFile = Parser.ParseLine(medFileContent, "MedicinesFromFile", medFileHeaders);
                                string qty = lineMedFromFile.GetStringFieldValue("Quantity");

                                string resiudalQty = lineMedFromFile.GetStringFieldValue("ResidualQuantity");
                                int iOfflineQty = 0, iOfflineResidualQuantity = 0;
                                if (Int32.TryParse(qty, out iOfflineQty) && Int32.TryParse(resiudalQty, out iOfflineResidualQuantity))
                                {
                                    // A medicine counts as executed when part of it has been
                                    // dispensed. For example, quantity 2 with residual 0 adds its
                                    // barcode, and 1 with 1 does not; lines with non-numeric
                                    // values are skipped.
                                    if (iOfflineQty > iOfflineResidualQuantity)
                                        executedMedBarcodes.Add(lineMedFromFile.GetStringFieldValue("Barcode"));
                                }
                            }
                        }

                        // The one status argument carries the status of whichever of the two was saved.
                        SetPatientData(patient, visit, visitStatus, referral, icd10Text, referralCategory, prescription, prescription != null ? prescriptionStatus : referralStatus, prescriptionRepeat, executedMedBarcodes);
                    }
                    catch (Exception exc)
                    {
                        // Parse or lookup errors are logged, and this update is dropped.
                        ExceptionPolicy.HandleException(exc, "UIPolicy");
                    }
                    finally
                    {
                        try
                        {
                            if (mobileThreadNamesList.Contains(Thread.CurrentThread.Name))
                            {
                                mobileThreadNamesList.Remove(Thread.CurrentThread.Name);
                            }
                        }
                        catch (Exception exc)
                        {
                            ExceptionPolicy.HandleException(exc, "UIPolicy");
                        }
                    }
                }
            });
            // Same name scheme and tracking as UpdateMobileDataFromControl, with a different
            // prefix.
            tProcessor.Name = "mobileUpdate" + DateTime.Now.Ticks.ToString();
            tProcessor.IsBackground = true;
            mobileThreadNamesList.Add(tProcessor.Name);
            tProcessor.Start();

        }//UpdateMobileData()

        /// <summary>
        /// Set new data (by rF as passed)
        /// </summary>
        private static void SetPatientData(Patient patient, Visit visit, string visitStatus
            , Referral referral = null, string icd10Text = "", string refCategory = "", Prescription prescription = null, string status = "", string prescRepeat = ""
            , List<string> executedMedBarcodes = null)
        {
            // Under thisLock, whoever calls: the background updates and the manual export change
            // the same list and counter.
            lock (thisLock)
            try
            {
                // Each of the three age checks drops the whole update when that item is older than
                // MaxDaysBack whole days, and a dropped update does not raise the counter.
                TimeSpan ts = DateTime.Now - visit.VisitDate;
                if (ts.Days > MaxDaysBack)
                    return;

                if (prescription != null)
                {
                    ts = DateTime.Now - prescription.PublicationDate;
                    if (ts.Days > MaxDaysBack)
                        return;
                }

                if (referral != null)
                {
                    DateTime refCreatedDate;
                    // The first six characters of the referral number are read as yyMMdd in the
                    // 2000s. When they do not parse, this age check is skipped; a number shorter
                    // than six characters throws and ends up in the catch.
                    bool bValidDate = DateTime.TryParseExact("20" + referral.ReferralNumber.Substring(0, 6), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out refCreatedDate);
                    if (bValidDate)
                    {
                        ts = DateTime.Now - refCreatedDate;
                        if (ts.Days > MaxDaysBack)
                            return;
                    }
                }

                bool isNew = false;
                // Records are matched by AMKA, so updates for the same patient merge into one
                // record.
                PatientDataExport pData = patientsFile.patients.Where(p => p.AMKA == patient.PersonalDetail.AMKA).FirstOrDefault();
                if (pData == null)
                {
                    isNew = true;
                    pData = new PatientDataExport();
                }

                // Identity fields are refreshed from the database patient every time, whether the
                // record is new or existing.
                pData.InitFromDBPatient(patient);
                pData.dtLastUpdated = DateTime.Now;
                // The last-visit date only moves forward, so an older visit processed late does
                // not overwrite it.
                if (visit.VisitDate.Ticks > pData.dtLastVisit.Ticks)
                    pData.dtLastVisit = visit.VisitDate;

                if (prescription != null)
                    pData.UpdateOrAddPrescription(prescription, status, prescRepeat, executedMedBarcodes);
                if (referral != null)
                    pData.UpdateOrAddReferral(referral, status, refCategory);
                if (prescription != null || referral != null)
                {//diagnosis
                    // Diagnosis text has the form "code::title", with entries joined by "||". For
                    // example, "X1::first||Y2::second" adds X1 and Y2 when the record does not
                    // already hold them for this visit date.
                    if (icd10Text.Contains("::"))
                    {
                        string[] icd10Arr = icd10Text.Split(new string[] { "||" }, StringSplitOptions.None);
                        foreach (string icd10MultipleItem in icd10Arr)
                        {
                            // Splits at the last "::" so the code keeps any earlier "::". An entry
                            // that starts with "::" (index 0) or has none (-1) is skipped.
                            int lastIndx = icd10MultipleItem.LastIndexOf("::");
                            if (lastIndx > 0)
                            {
                                string icd10Code = icd10MultipleItem.Substring(0, lastIndx);
                                string icd10Title = icd10MultipleItem.Substring(lastIndx + 2);
                                if (!pData.ContainsICD10(icd10Code, visit.VisitDate))
                                {
                                    PatientICD10Export newICD10 = new PatientICD10Export(icd10Title, icd10Code, visit.VisitDate);
                                    pData.ICD10s.Add(newICD10);
                                }
                            }//if(lastIndx>0)
                        }
                    }
                }//diagnosis

                // The record is added only after it has been filled, so a failure above leaves no
                // half-built record in the list.
                if (isNew)
                    patientsFile.patients.Add(pData);

                iPatientDataUpdated++;
                // Writes the zip once the batch size is reached; ExportInFile then sets the
                // counter back to 0.
                if (iPatientDataUpdated >= NumberOfPatientDataForExport)
                {
                    ExportInFile();
                }
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
            }
        }

        /// <summary>
        /// Set new data (by control serial use only as passed)
        /// </summary>
        private static void SetPatientDataFromControl(Patient patient)
        {
            try
            {
                bool isNew = false;
                // No age check and no visit data are used here; only the identity fields and the
                // update time are refreshed. The caller already holds thisLock.
                PatientDataExport pData = patientsFile.patients.Where(p => p.AMKA == patient.PersonalDetail.AMKA).FirstOrDefault();
                if (pData == null)
                {
                    isNew = true;
                    pData = new PatientDataExport();
                }

                pData.InitFromDBPatient(patient);
                pData.dtLastUpdated = DateTime.Now;

                if (isNew == true)
                    patientsFile.patients.Add(pData);

                // Counts toward the same batch as SetPatientData.
                iPatientDataUpdated++;
                if (iPatientDataUpdated >= NumberOfPatientDataForExport)
                {
                    ExportInFile();
                }
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
            }
        }

        private PatientsExport ReadFromFile()
        {
            try
            {
                string filename = AppConfigManager.TEMP_MOBILEXPORT_FILE;
                // The password must be built exactly as in CreateProtectedZippedFile, otherwise
                // extraction fails and the catch returns null.
                string passSuffix = (Application.Current as App).CallerIDExportPassword;
                if (File.Exists(filename))
                {
                    using (var zip = Ionic.Zip.ZipFile.Read(filename))
                    {
                        foreach (var zEntry in zip)
                        {
                            // Picks the entry whose name appears inside the full path with .zip
                            // changed to .json, which matches the entry name written by
                            // CreateProtectedZippedFile.
                            if (filename.Replace(".zip", ".json").Contains(zEntry.FileName))
                            {
                                zEntry.Password = passSuffix + MatchingStrings.MOBILEDB_PASS_SUFFIX;
                                using (MemoryStream memory = new MemoryStream())
                                {
                                    zEntry.Extract(memory);
                                    memory.Position = 0;
                                    using (StreamReader reader = new StreamReader(memory))
                                    {
                                        //read as string
                                        string sContent = reader.ReadToEnd();
                                        PatientsExport patientsFileRead = JsonConvert.DeserializeObject<PatientsExport>(sContent);
                                        // Returns the first matching entry. Null is returned when
                                        // the file or the entry is missing or when anything
                                        // throws.
                                        return patientsFileRead;
                                    }
                                }
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
                return null;
            }
        }

        private static void ExportInFile()
        {
            // Under thisLock, as it replaces the list and resets the counter.
            lock (thisLock)
            {
                //gets the updated files that have updated date
                PatientsExport p2 = patientsFile;
                // p2 is the same object as patientsFile, so the filtered list from
                // GetPatientsThatHaveUpdateDate also replaces the in-memory list that later
                // updates work on.
                p2.dtLastUpdated = DateTime.Now;
                p2.patients = patientsFile.GetPatientsThatHaveUpdateDate();
                string contents = JsonConvert.SerializeObject(p2);
                string filename = AppConfigManager.TEMP_MOBILEXPORT_FILE;
                string passsWord = (Application.Current as App).CallerIDExportPassword;
                // Checked after serialization. An empty path leaves the counter as it is, so the
                // next accepted update tries to write again.
                if (string.IsNullOrEmpty(filename))
                    return;

                CreateProtectedZippedFile(filename, passsWord, contents);
                // Reset only after the save succeeded. If CreateProtectedZippedFile throws, the
                // counter stays at or above the batch size, and the next update tries again.
                iPatientDataUpdated = 0;
                deleteRubbishFilesByFilename(filename);
            }
        }

        private static void CreateProtectedZippedFile(string filename, string password, string content)
        {
            using (var zip = new Ionic.Zip.ZipFile())
            {
                // App password plus a fixed suffix, with AES-256 encryption for the entry.
                zip.Password = password + MatchingStrings.MOBILEDB_PASS_SUFFIX;
                zip.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
                // The entry name is the text from the last backslash on, with .zip changed to
                // .json. For example, "C:\t\exp.zip" gives "\exp.json".
                zip.AddEntry(filename.Substring(filename.LastIndexOf(@"\")).Replace(".zip", ".json"), content, Encoding.UTF8);
                zip.Save(filename);
            }
        }

        private static void deleteRubbishFilesByFilename(string fileName)
        {
            FileInfo fileExportedInfo = new FileInfo(fileName);
            DirectoryInfo folderOfTmpDataInfo = new DirectoryInfo(fileName);
            // Clears leftovers beside the export: files whose full path starts with the zip path
            // plus "." and DotNetZip-*.tmp files. Files that cannot be deleted are skipped without
            // an error.
            foreach (FileInfo fileInfo in fileExportedInfo.Directory.GetFiles())
            {
                if (
                        (fileInfo.FullName.StartsWith(fileName + ".") == true) ||
                        (fileInfo.Name.StartsWith("DotNetZip-") == true && fileInfo.FullName.Trim().EndsWith(".tmp") == true)
                    )
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }
            }//foreach(FileInfo fileInfo
        }

        private static bool IsLocatedInCloud(string filename)
        {
            // Google Drive is matched anywhere in the path, because its folder id comes in front;
            // Dropbox and OneDrive must be at the start.
            if (filename.Contains("GoogleDrive://"))
            {
                return true;
            }
            if (filename.StartsWith("Dropbox://"))
            {
                return true;
            }
            if (filename.StartsWith("OneDrive://"))
            {
                return true;
            }
            return false;
        }

        #region DB Export

        /// <summary>
        /// Manually from dialog window
        /// </summary>
        private void LoadVisitFromDB(Visit visit)
        {
            // A visit alone carries no diagnoses, prescription or referral, so only the identity
            // fields and the visit date are updated.
            SetPatientData(visit.Patient, visit, visit.Status.Title);
        }

        private void LoadPrescriptionFromDB(Prescription prescription)
        {
            List<string> executedMedBarcodes = new List<string>();
            // Same executed-medicine rule as the file path in UpdateMobileData: the barcode is
            // added when the quantity is greater than the residual quantity.
            foreach (eDoctor.Model.PrescriptionMedicine presmed in prescription.PrescriptionMedicines)
            {
                string qty = presmed.Quantity.Title;
                string resiudalQty = presmed.ResidualQuantity;
                int iOfflineQty = 0, iOfflineResidualQuantity = 0;
                if (Int32.TryParse(qty, out iOfflineQty) && Int32.TryParse(resiudalQty, out iOfflineResidualQuantity))
                {
                    if (iOfflineQty > iOfflineResidualQuantity)
                        executedMedBarcodes.Add(presmed.Medicine.Barcode);
                }
            }

            // Joins the visit's diagnoses with "||" and removes the last separator. Two diagnoses
            // "a" and "b" give "a||b", the format SetPatientData splits.
            string icd10Text = "";
            foreach (var icd10 in prescription.Visit.Diagnoses)
            {
                icd10Text += icd10.DiagnosisText + "||";
            }
            if (icd10Text.EndsWith("||") == true)
                icd10Text = icd10Text.Remove(icd10Text.Length - 2);

            // Unlike UpdateMobileData, no status value is checked here; the prescription's status
            // title goes in as the shared status argument.
            SetPatientData(prescription.Visit.Patient, prescription.Visit, prescription.Visit.Status.Title, null, icd10Text, "", prescription, prescription.Status.Title, prescription.Repetition.Title, executedMedBarcodes);
        }

        /// <summary>
        /// Manually from dialog window
        /// </summary>
        private void LoadReferralFromDB(Referral referral)
        {
            // Builds the diagnosis text the same way as LoadPrescriptionFromDB.
            string icd10Text = "";
            foreach (var icd10 in referral.Visit.Diagnoses)
            {
                icd10Text += icd10.DiagnosisText + "||";
            }
            if (icd10Text.EndsWith("||") == true)
                icd10Text = icd10Text.Remove(icd10Text.Length - 2);

            // The referral's status title fills the shared status argument, because prescription
            // is null.
            SetPatientData(referral.Visit.Patient, referral.Visit, referral.Visit.Status.Title, referral, icd10Text, referral.ExaminationsCategory.Title, null, referral.Status.Title);
        }

        /// <summary>
        /// Runs synchronously, one kind after another. Each kind ends with its own ExportInFile, so
        /// the zip is written up to three times.
        /// </summary>
        public void ExportPatients(DateTime dtFrom, DateTime dtTo, bool exportVisits, bool exportPrescriptions, bool exportReferrals, IProgress<ProgressExport> progress)
        {
            if (exportVisits)
                ExportVisits(dtFrom, dtTo, progress);
            if (exportPrescriptions)
                ExportPrescriptions(dtFrom, dtTo, progress);
            if (exportReferrals)
                ExportReferrals(dtFrom, dtTo, progress);
        }

        /// <summary>
        /// Manually from dialog window
        /// </summary>
        private void ExportVisits(DateTime dtFrom, DateTime dtTo, IProgress<ProgressExport> progress)
        {
            // Uses a separate context from the service locator, which is opened here and disposed
            // in the finally. This keeps the long export off the singleton's context.
            IDataContext tmpContext = ServiceLocator.Current.GetInstance<IDataContext>();
            try
            {
                ((EDoctorContext)tmpContext).Connection.Open();
                VisitRepository visitRep = new VisitRepository(tmpContext);
                IList<Visit> visits = visitRep.FetchVisitsForMobileExport(dtFrom, dtTo);
                int iVis = 0;
                // When the list is empty, only the first 0% report is sent, and ExportInFile still
                // rewrites the zip.
                int iVisitsCounts = visits.Count;
                ProgressExport pr = new ProgressExport();
                pr.progressValue = 0;
                pr.description = "";
                // First report is sent directly; later reports are queued on the UI dispatcher
                // with BeginInvoke and do not block the loop.
                progress.Report(pr);
                foreach (Visit mVisit in visits)
                {
                    iVis++;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            pr.description = "ΕΠΙΣΚΕΨΕΙΣ (" + iVis.ToString() + "/" + iVisitsCounts.ToString() + ") ";
                            progress.Report(pr);
                        }
                        catch (Exception exc)
                        {
                            ExceptionPolicy.HandleException(exc, "UIPolicy");
                        }
                    }));

                    // Goes through SetPatientData, so the age limit and the batch size from
                    // SetExportMode apply to database rows as well.
                    LoadVisitFromDB(mVisit);

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // Percentage of rows done: 3 of 12 gives 25.
                            pr.progressValue = 100d * iVis / iVisitsCounts;
                            if (iVis == iVisitsCounts)
                                pr.description = "(" + iVis.ToString() + "/" + iVisitsCounts.ToString() + ") ΟΛΟΚΛΗΡΩΘΗΚΕ";
                            progress.Report(pr);
                        }
                        catch (Exception exc)
                        {
                            ExceptionPolicy.HandleException(exc, "UIPolicy");
                        }
                    }));

                }//foreach(Visit mVisit in visits
                // Final write, so a batch that did not reach the batch size is still saved.
                ExportInFile();
            }
            catch (ThreadAbortException exc)
            {
                // An abort carrying exactly this message is not logged; any other abort is passed
                // to the handler.
                if (exc.Message != "Thread was being aborted.")
                {
                    ExceptionPolicy.HandleException(exc, "UIPolicy");
                }
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
            }
            finally
            {
                ((EDoctorContext)tmpContext).Connection.Dispose();
                ((IDisposable)tmpContext).Dispose();
                // The finally runs on success, error or abort, so the connection is always
                // released.
                tmpContext = null;
            }
        }//ExportVisits()

        /// <summary>
        /// Manually from dialog window
        /// </summary>
        private void ExportPrescriptions(DateTime dtFrom, DateTime dtTo, IProgress<ProgressExport> progress)
        {
            // Same lifetime pattern as ExportVisits: a private context, opened and then disposed
            // in the finally.
            IDataContext tmpContext = ServiceLocator.Current.GetInstance<IDataContext>();
            try
            {
                ((EDoctorContext)tmpContext).Connection.Open();
                PrescriptionRepository prescRep = new PrescriptionRepository(tmpContext);
                IList<Prescription> prescriptions = prescRep.FetchPrescriptionsForMobileExport(dtFrom, dtTo);
                int iPresc = 0;
                // As with visits, an empty list sends only the 0% report before the final write.
                int iPrescriptionsCount = prescriptions.Count;
                ProgressExport pr = new ProgressExport();
                pr.progressValue = 0;
                pr.description = "";
                progress.Report(pr);
                foreach (Prescription mPrescription in prescriptions)
                {
                    iPresc++;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            pr.description = "ΣΥΝΤΑΓΕΣ (" + iPresc.ToString() + "/" + iPrescriptionsCount.ToString() + ") ";
                            progress.Report(pr);
                        }
                        catch (Exception exc)
                        {
                            ExceptionPolicy.HandleException(exc, "UIPolicy");
                        }
                    }));

                    // Builds the executed-medicine barcodes and the diagnosis text before calling
                    // SetPatientData.
                    LoadPrescriptionFromDB(mPrescription);

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // Percentage of prescriptions done, computed in double arithmetic, so
                            // 1 of 3 gives about 33.3.
                            pr.progressValue = 100d * iPresc / iPrescriptionsCount;
                            if (iPresc == iPrescriptionsCount)
                                pr.description = "(" + iPresc.ToString() + "/" + iPrescriptionsCount.ToString() + ") ΟΛΟΚΛΗΡΩΘΗΚΕ";
                            progress.Report(pr);
                        }
                        catch (Exception exc)
                        {
                            ExceptionPolicy.HandleException(exc, "UIPolicy");
                        }
                    }));

                }//foreach(Prescription mPrescription in prescriptions
                // Writes any batch left below the batch size.
                ExportInFile();
            }
            catch (ThreadAbortException exc)
            {
                // Same abort filter as ExportVisits.
                if (exc.Message != "Thread was being aborted.")
                {
                    ExceptionPolicy.HandleException(exc, "UIPolicy");
                }
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
            }
            finally
            {
                ((EDoctorContext)tmpContext).Connection.Dispose();
                ((IDisposable)tmpContext).Dispose();
                tmpContext = null;
            }
        }//ExportPrescriptions()

        /// <summary>
        /// Manually from dialog window
        /// </summary>
        private void ExportReferrals(DateTime dtFrom, DateTime dtTo, IProgress<ProgressExport> progress)
        {
            // Same lifetime pattern as ExportVisits, for referral rows.
            IDataContext tmpContext = ServiceLocator.Current.GetInstance<IDataContext>();
            try
            {
                ((EDoctorContext)tmpContext).Connection.Open();
                ReferralRepository refRep = new ReferralRepository(tmpContext);
                IList<Referral> referrals = refRep.FetchReferralsForMobileExport(dtFrom, dtTo);
                int iRef = 0;
                // An empty list leads straight to the final write.
                int iRefCount = referrals.Count;
                ProgressExport pr = new ProgressExport();
                pr.progressValue = 0;
                pr.description = "";
                progress.Report(pr);
                foreach (Referral mReferral in referrals)
                {
                    iRef++;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            pr.description = "ΠΑΡΑΠΕΜΠΤΙΚΑ (" + iRef.ToString() + "/" + iRefCount.ToString() + ") ";
                            progress.Report(pr);
                        }
                        catch (Exception exc)
                        {
                            ExceptionPolicy.HandleException(exc, "UIPolicy");
                        }
                    }));

                    // The referral's creation date, taken from its number, adds one more age check
                    // inside SetPatientData.
                    LoadReferralFromDB(mReferral);

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // Percentage of referrals done.
                            pr.progressValue = 100d * iRef / iRefCount;
                            if (iRef == iRefCount)
                                pr.description = "(" + iRef.ToString() + "/" + iRefCount.ToString() + ") ΟΛΟΚΛΗΡΩΘΗΚΕ";
                            progress.Report(pr);
                        }
                        catch (Exception exc)
                        {
                            ExceptionPolicy.HandleException(exc, "UIPolicy");
                        }
                    }));

                }//foreach(Referral mReferral in referrals
                // Writes any remaining updates below the batch size.
                ExportInFile();
            }
            catch (ThreadAbortException exc)
            {
                // Same abort filter as ExportVisits.
                if (exc.Message != "Thread was being aborted.")
                {
                    ExceptionPolicy.HandleException(exc, "UIPolicy");
                }
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
            }
            finally
            {
                ((EDoctorContext)tmpContext).Connection.Dispose();
                ((IDisposable)tmpContext).Dispose();
                tmpContext = null;
            }
        }//ExportReferrals()

        #endregion

        public static bool MobileExportThreadsRunnning()
        {
            try
            {
                // True while any background update thread that was started has not yet reached its
                // finally block.
                return (mobileThreadNamesList.Count != 0) ? true : false;
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc, "UIPolicy");
                // On an error this reports that no threads are running.
                return false;
            }
        }

    }//class

}//namespace
