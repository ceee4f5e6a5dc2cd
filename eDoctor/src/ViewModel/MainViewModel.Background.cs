/*
 * Runs the main view model's background jobs. It starts timers on short-lived threads that poll a
 * notifications page and run silent master-data syncs, fetches pop-ups aimed at this customer and
 * shows them, sets up mobile export, loads budget alert figures, and deletes visits or
 * prescriptions together with their child rows while logging their numbers. Background threads and
 * timer callbacks reach the UI only through Application.Current.Dispatcher. Flags such as
 * _announcementThreadRunning, _popupNotificationAttempted and AppConfigManager.syncWindowIsAlive
 * stop a job from starting twice or overlapping a sync. News pages are read as HTML with
 * HtmlAgilityPack: parseRssFeed maps a tab index to a page, parseHtmlAsRssFeed scrapes its items,
 * and retrieveRssFeeds and the notifications timer pass the results on to bindings and windows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using eDoctor.Common;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using HtmlAgilityPack;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows;
using CommonServiceLocator;
using System.Data.SQLite;
using System.Timers;
using System.Text;
using System.Configuration;
using eDoctor.Forms;
using log4net;
using Utilities;
using Utilities.Common.Beans;
using eDoctor.UserControls.Profile;
using Postman;
using Postman.Services;
using eDoctor.Common.MobileExport;
using System.Xml.Serialization;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {
    #region utilities

    /// <summary>
    /// Marks each visit for deletion together with its prescriptions and their medicines, its
    /// referrals and their examinations, and its diagnoses, always children before their parent.
    /// Every prescription number goes into corruptDict under the given label. The dictionary's keys
    /// are written to syntFilePath + logFileName, and then one Save commits all the deletions.
    /// corruptDict belongs to the caller, so entries it already held are logged as well.
    /// </summary>
    private void deleteVisitsToCorrectDb(IEnumerable<Visit> visits, Dictionary<string, string> corruptDict, IDataContext cntx, string logFileName, string labelForCorruptDictEntries){
        foreach (Visit visit in visits)
        {
            // The navigation collections are copied with ToList before looping, because
            // DeleteObject can change the related collections while they are being enumerated.
            List<Prescription> prescriptions = visit.Prescriptions.ToList();
            foreach (Prescription prescription in prescriptions)
            {
                // A repeated prescription number overwrites the same key, so each number appears
                // once in the log.
                corruptDict[prescription.PrescriptionNumber] = labelForCorruptDictEntries;
                List<PrescriptionMedicine> medicines = prescription.PrescriptionMedicines.ToList();
                foreach (PrescriptionMedicine medicine in medicines)
                {
                    // Each child row is marked deleted explicitly before its parent, so that the
                    // single Save at the end removes the whole tree.
                    cntx.PrescriptionMedicines.DeleteObject(medicine);
                }
                cntx.Prescriptions.DeleteObject(prescription);
            }
                 
            // delete Referral
            List<Referral> referrals = visit.Referrals.ToList();
            foreach (Referral referral in referrals)
            {
                List<ReferralExamination> examinations = referral.ReferralExaminations.ToList();
                foreach (ReferralExamination examination in examinations)
                {
                    cntx.ReferralExaminations.DeleteObject(examination);
                }
                cntx.Referrals.DeleteObject(referral);
            }

            // delete Diagnosis
            List<Diagnosis> diagnoses = visit.Diagnoses.ToList();
            foreach (Diagnosis diagnosis in diagnoses)
            {
                cntx.Diagnoses.DeleteObject(diagnosis);
            }
            cntx.Visits.DeleteObject(visit);
        }
        // finally save log file
        if (corruptDict.Count() > 0) {
            Utilities.Utils.createFileAndInsertData(syntFilePath + logFileName, corruptDict.Keys.ToList());
        }
        // Nothing reaches the database before this call, so an exception thrown earlier leaves
        // every deletion in the context unsaved.
        cntx.Save();
    }

    /// <summary>
    /// Does the same as deleteVisitsToCorrectDb for prescriptions alone, but uses its own
    /// dictionary. It marks rows deleted and writes the log, but it calls no Save, so the caller's
    /// save of cntx is what commits the deletions.
    /// </summary>
    private void deletePrescriptionsToCorrectDb(IEnumerable<Prescription> prescriptions, IDataContext cntx, string logFileName, string labelForCorruptDictEntries) {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        
        foreach (Prescription prescription in prescriptions)
        {
            dict[prescription.PrescriptionNumber] = labelForCorruptDictEntries;
            List<PrescriptionMedicine> medicines = prescription.PrescriptionMedicines.ToList();
            foreach (PrescriptionMedicine medicine in medicines)
            {
                cntx.PrescriptionMedicines.DeleteObject(medicine);
            }
            cntx.Prescriptions.DeleteObject(prescription);
        }
        // update log file
        if (dict.Count() > 0)
        {
            Utilities.Utils.createFileAndInsertData(syntFilePath + logFileName, dict.Keys.ToList());
        }
    }
        /// <summary>
        /// Fetches the doctor's month-budget rows for the date range and wraps them in the
        /// read-only BudgetAlertData. It then copies the limit and spent values of the first row
        /// into the bound properties. The grid-line properties are those values rounded to whole
        /// numbers with Math.Round's default rounding to even: for example, a limit of 1500.5 gives
        /// a grid line at 1500.
        /// </summary>
        private void LoadDocBudgetData(DateTime? fromDateTime, DateTime? toDateTime, Repositories.IDataContext _context) {
            DocMonthBudgetRepository rep = new DocMonthBudgetRepository(_context);
            IList<DocMonthBudget> lstData = rep.fetchDocBudgetByDateRange(fromDateTime, toDateTime);
            IList<DocMonthBudget> dataColl = new List<DocMonthBudget>();

            foreach (DocMonthBudget item in lstData)
            {
                dataColl.Add(item);
            }
            BudgetAlertData = new ReadOnlyCollection<DocMonthBudget>(dataColl);

            // With no rows in the range, the earlier limit and spent values stay as they were.
            if (BudgetAlertData.Count != 0)
            {
                MonthBudgetLimit = BudgetAlertData.First().MonthBudgetLimit;
                MonthBudgetLimitGridLine = (int)Math.Round(MonthBudgetLimit, 0);
                EstimatedMonthBudgetSpent = BudgetAlertData.First().EstimatedMonthBudgetSpent;
                EstimatedMonthBudgetSpentGridLine = (int)Math.Round(EstimatedMonthBudgetSpent, 0);
                MonthBudgetSpent = BudgetAlertData.First().MonthBudgetSpent;
            }
        }

        /// <summary>
        /// Does nothing if the VAT_NUMBER setting already has a value. Otherwise it looks at the
        /// stored Afm setting, and if that is also empty it copies the doctor's AFM from
        /// PersonalDetail into it and saves. VAT_NUMBER itself is not written here. Any exception
        /// goes to the UI policy.
        /// </summary>
        private void SetVATNumberIfEmpty()
        {
            try
            {
                if (_settingsManager.getSetting(SETTINGS_KIND.VAT_NUMBER) != "") { return; }

                // if no VAT Number is stored in the settings,
                // get ΑΦΜ from Doctor as stored in the database
                using (IDataContext _context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)_context).Connection.Open();
                    SettingRepository settingsRp = new SettingRepository(_context);
                    Setting afmSetting = settingsRp.GetSettingByCode(SettingsCode.Afm);
                    if (afmSetting.Value == "")
                    {
                        DoctorRepository dctrRp = new DoctorRepository(_context);

                        Doctor drDef = dctrRp.GetDoctor();

                        afmSetting.Value = drDef.PersonalDetail.AFM;
                        _context.Save();
                    }
                    ((EDoctorContext)_context).Connection.Dispose();
                }

            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        /// <summary>
        /// The thread only creates and enables a repeating five-minute System.Timers.Timer and then
        /// ends. The timer's Elapsed handler, OnTimedEventNotifications, runs on thread-pool
        /// threads. The running flag keeps a second call from adding another timer.
        /// </summary>
        private void CreateAnnouncementThread()
        {
            if (_announcementThreadRunning) { return; }
            Thread thread = new Thread(() =>
            {
                // 300000 ms is 5 × 60 × 1000.
                System.Timers.Timer rssTimer = new System.Timers.Timer(300000); //5mins
                rssTimer.Elapsed += OnTimedEventNotifications;
                // AutoReset true makes the timer fire again at every interval instead of only
                // once.
                rssTimer.AutoReset = true;
                rssTimer.Enabled = true;
            });
            thread.Name = "notificationsCheck";
            thread.IsBackground = true;
            thread.Start();
            _announcementThreadRunning = true;
        }

        /// <summary>
        /// Uses the same pattern as CreateAnnouncementThread, this time for a repeating timer that
        /// calls OnTimedEventMasterDataUpdater. The running flag keeps it to one timer.
        /// </summary>
        private void CreateSilentMasterDataThread()
        {
            if (_silentMasterDataThreadRunning) { return; }
            Thread thread = new Thread(() =>
            {
                // The default is 20 minutes. A SilentSyncInterval app setting that parses as an
                // integer replaces it: "15" gives 15 × 60 × 1000 = 900000 ms. A value that does
                // not parse keeps 20.
                int intervalMinutes = 20;
                if (ConfigurationManager.AppSettings.AllKeys.Contains("SilentSyncInterval"))
                {
                    int temp = 0;
                    if (int.TryParse(ConfigurationManager.AppSettings["SilentSyncInterval"], out temp))
                    { intervalMinutes = temp; }
                }
                System.Timers.Timer mdTimer = new System.Timers.Timer((double)(intervalMinutes * 60 * 1000));
                mdTimer.Elapsed += OnTimedEventMasterDataUpdater;
                mdTimer.AutoReset = true;
                mdTimer.Enabled = true;
            });
            thread.Name = "masterdataUpdater";
            thread.IsBackground = true;
            thread.Start();
            _silentMasterDataThreadRunning = true;
        }

        /// <summary>
        /// Reads the customer id and the last shown pop-up code id on the calling thread. A
        /// background thread then downloads the pop-up list, keeps the pop-ups aimed at this
        /// doctor's specialty and customer that are active now and newer than that id, shows them,
        /// and stores the highest code id it showed. The attempted flag is set only after the
        /// thread starts, so this runs once per successful start.
        /// </summary>
        private void ShowPopupNotification()
        {

            try
            {
                if (_popupNotificationAttempted) { return; }
                string customerId = App.license.CustomerID;
                // int.Parse throws on a missing or non-numeric setting. The outer catch hands that
                // to the UI policy, and the attempted flag stays false, so a later call tries
                // again.
                int lastPopupTitleId = int.Parse(_settingsManager.getSetting(eDoctor.Common.SETTINGS_KIND.LAST_POPUP_CODE_ID));

                // A customer id that is null or the literal text "null" means there is no customer
                // to target, so nothing is fetched.
                if (customerId == "null" || customerId == null) {
                    return;
                }
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        List<PopupFileData> toShow = new List<PopupFileData>();
                        int maxPopupTitleId = 0;
                        string spec = "";

                        using (IDataContext cntx = ServiceLocator.Current.GetInstance<IDataContext>())
                        {
                            LookupRepository rep = new LookupRepository(cntx);
                            // The first Specialization lookup is taken as the doctor's specialty.
                            // Without one, spec stays empty and in practice only pop-ups whose
                            // specialties include "*" match.
                            LookUp doctorSpecialization = rep.GetFirstLookupByType(LookupType.Specialization);
                            if (doctorSpecialization != null) { spec = doctorSpecialization.Title; }
                        }
                 
                        WebRequest requestPopupFile = WebRequest.Create("https://www.vendor-news.example/news/popups/popups.xml");
                        // The 5000 ms timeout applies to GetResponse. A server that does not
                        // answer in time makes it throw, and the thread's catch only writes the
                        // exception to the console.
                        requestPopupFile.Timeout = 5000; // set timeout (in milliseconds)

                        using (WebResponse response = requestPopupFile.GetResponse())
                        using (StreamReader stream = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            String responseFromServer = stream.ReadToEnd();
                            XmlDocument xmlDoc = new XmlDocument();
                            // A null XmlResolver keeps LoadXml from fetching external entities or
                            // DTDs named in the downloaded XML.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.LoadXml(responseFromServer);

                            XmlNodeList popupNodes = xmlDoc.GetElementsByTagName("popup");
                            foreach (XmlNode popupNode in popupNodes)
                            {
                                XmlNode xmlFilename = popupNode.SelectSingleNode("filename");
                                XmlNode xmlFilename2 = popupNode.SelectSingleNode("filename2");
                                XmlNode xmlSpecialties = popupNode.SelectSingleNode("specialties");
                                XmlNode xmlCustomers = popupNode.SelectSingleNode("customers");
                                XmlNode xmlStartDateTime = popupNode.SelectSingleNode("startDateTime");
                                XmlNode xmlEndDateTime = popupNode.SelectSingleNode("endDateTime");
                                XmlNode xmlPopupTitleId = popupNode.SelectSingleNode("codeID");
                                XmlNode xmlTitle = popupNode.SelectSingleNode("title");

                                // Pop-ups missing filename, specialties, customers, startDateTime
                                // or endDateTime are skipped. filename2, codeID and title are
                                // optional.
                                if (xmlFilename == null || xmlSpecialties == null || xmlCustomers == null || xmlStartDateTime == null || xmlEndDateTime == null) { continue; }
                                
                                string filename = xmlFilename.InnerText;
                                string[] specialties = xmlSpecialties.InnerText.Split(',');
                                string[] customers = xmlCustomers.InnerText.Split(',');
                                // A missing title falls back to a fixed default text.
                                string title = xmlTitle == null ? "Ειδοποίηση" : xmlTitle.InnerText;

                                // Both lists are split on commas and matched exactly, so an entry
                                // with a surrounding space does not match. "*" in either list
                                // matches everyone.
                                if (specialties.Contains(spec) == false && specialties.Contains("*") == false) { continue; }
                                if (customers.Contains(customerId) == false && customers.Contains("*") == false) { continue; }

                                DateTime startDateTime = DateTime.MaxValue;
                                DateTime endDateTime = DateTime.MinValue;
                                // TryParseExact sets its out value to DateTime.MinValue on
                                // failure, replacing the starting values. So an unreadable end
                                // date makes the pop-up expired and skipped, while an unreadable
                                // start date counts as already started.
                                DateTime.TryParseExact(xmlStartDateTime.InnerText, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out startDateTime);
                                DateTime.TryParseExact(xmlEndDateTime.InnerText, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out endDateTime);

                                // The pop-up is kept only when start <= now <= end, with both ends
                                // inclusive.
                                if (startDateTime > DateTime.Now || endDateTime < DateTime.Now)
                                { continue; }

                                // A pop-up without codeID is shown every time this runs and never
                                // raises the stored id.
                                if (xmlPopupTitleId != null)
                                {
                                    int shownTitleId = 0;

                                    // A non-numeric codeID, or one not above the stored id, is
                                    // skipped. For example, with a stored id of 7, ids 5 and 7 are
                                    // skipped, 8 and 9 are shown, and 9 becomes the new maximum.
                                    if (!int.TryParse(xmlPopupTitleId.InnerText, out shownTitleId) || lastPopupTitleId >= shownTitleId)
                                    { continue; }

                                    if (shownTitleId > maxPopupTitleId)
                                    { maxPopupTitleId = shownTitleId; }
                                }

                                // Both file names are joined to the fixed pop-up folder address,
                                // so the list carries relative names.
                                PopupFileData fileData = new PopupFileData
                                {
                                    Filename = "https://www.vendor-news.example/news/popups/" + filename,
                                    Title = title
                                };
                                if (xmlFilename2 != null)
                                {
                                    fileData.Filename2 = "https://www.vendor-news.example/news/popups/" + xmlFilename2.InnerText;
                                }

                                toShow.Add(fileData);
                            }
                        }
                        // Pop-ups are shown only after the response is closed, in the order they
                        // appear in the file. ShowPopup blocks until each window is shown.
                        foreach (PopupFileData fileData in toShow)
                        {
                            this.ShowPopup(fileData);
                        }

                        // The stored id only moves upward, and only when at least one shown pop-up
                        // carried a codeID.
                        if (maxPopupTitleId > lastPopupTitleId)
                        {
                            // update db with popup id number
                            IDataContext cntx = null;
                            // The context's connection is opened before the repository reads. The
                            // finally block disposes the connection and the context even when Save
                            // throws.
                            try
                            {
                                cntx = ServiceLocator.Current.GetInstance<IDataContext>();

                                ((EDoctorContext)cntx).Connection.Open();
                                SettingRepository rp = new SettingRepository(cntx);

                                Setting sSetting = rp.GetSettingByCode(SettingsCode.Last_Popup_Code_Id);
                                // Without a Last_Popup_Code_Id row nothing is saved, so the same
                                // pop-ups appear again on the next run.
                                if (sSetting != null)
                                {
                                    sSetting.Value = maxPopupTitleId.ToString();
                                    cntx.Save();
                                }
                            }
                            finally
                            {
                                if (cntx != null)
                                {
                                    ((EDoctorContext)cntx).Connection.Dispose();
                                    cntx.Dispose();
                                    cntx = null;
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        // Failures inside the thread, such as a timeout or malformed XML, are only
                        // written to the console and not passed to the UI policy.
                        Console.WriteLine(ex.ToString());
                    }
                });
                thread.Name = "AlvarelPopup";
                thread.IsBackground = true;
                thread.Start();
                 
                // The flag is set after Start returns, so an exception before this point leaves
                // the method able to run again.
                _popupNotificationAttempted = true;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }
        /// <summary>
        /// Invokes synchronously on the UI thread, so the calling thread waits until the window
        /// exists. The WebView2 folder decides the window family. Within the WebView2 family, a
        /// pop-up with a second page gets the two-browser window.
        /// </summary>
        private void ShowPopup(PopupFileData fileData)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The WebView2 windows run on the WebView2 runtime in the program's folder; without
                // it the pop-up opens in the window of the system's browser control.
                if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebView2")))
                {
                    HtmlPopupWindow popupWindow = new HtmlPopupWindow();
                    popupWindow.SetTitle(fileData.Title);
                    // An empty second page means the single-page load. Otherwise both pages load
                    // in the same window.
                    if (string.IsNullOrEmpty(fileData.Filename2))
                        popupWindow.LoadUrl(fileData.Filename);
                    else
                        popupWindow.LoadDoubleUrl(fileData.Filename, fileData.Filename2);
                    popupWindow.Show();
                }
                else if (string.IsNullOrEmpty(fileData.Filename2)) //if only one html file exists then call a window type which has a single webbrowser
                {
                    WebView2WindowView newWindow = new WebView2WindowView();
                    newWindow.Title = fileData.Title;
                    newWindow.Show();
                    newWindow.webView2Uc.LoadUrl(fileData.Filename);
                }
                else //else call another window type which has the two webbrowsers
                {
                    WebView2DoubleWindow doubleWindow = new WebView2DoubleWindow(fileData.Filename, fileData.Filename2);
                    doubleWindow.Title = fileData.Title;
                    doubleWindow.Show();
                }
                
            });
        }

        /// <summary>
        /// Continues only when the MOBILE_EXPORT_ENABLED_FLAG setting is exactly "true". It copies
        /// the export settings onto the App object, counting the phone as iOS only when the phone
        /// type is "iPhone". A background thread then sets up the DataExporter instance with the
        /// sync-days setting. Any other flag value returns without setting the running flag, so a
        /// later call made after the setting changes can still start it.
        /// </summary>
        private void SetupMobile()
        {
            try
            {
                if (_MobileSyncThreadRunning) { return; }

                string settingEnabled = _settingsManager.getSetting(eDoctor.Common.SETTINGS_KIND.MOBILE_EXPORT_ENABLED_FLAG);

                if (settingEnabled != "true") { return; }
                (Application.Current as App).CallerIDExportEnabled = _settingsManager.getSetting(eDoctor.Common.SETTINGS_KIND.MOBILE_EXPORT_ENABLED_FLAG) == "true";
                (Application.Current as App).CallerIDExportFilename = _settingsManager.getSetting(eDoctor.Common.SETTINGS_KIND.MOBILE_EXPORT_FILENAME);
                (Application.Current as App).CallerIDExportPassword = _settingsManager.getSetting(eDoctor.Common.SETTINGS_KIND.MOBILE_EXPORT_PASSWORD);
                (Application.Current as App).CallerIDExportIosUsername = _settingsManager.getSetting(eDoctor.Common.SETTINGS_KIND.MOBILE_EXPORT_IOS_USERNAME);
                (Application.Current as App).CallerIDExportIsIos = _settingsManager.getSetting(eDoctor.Common.SETTINGS_KIND.MOBILE_EXPORT_PHONE_TYPE) == "iPhone";

                Thread thread = new Thread(() =>
                {
                    // The flag was set from the same setting just before the thread started, so
                    // this check passes unless App's value changed before the thread runs.
                    if ((Application.Current as App).CallerIDExportEnabled)
                    {
                        try
                        {
                            string syncDays = _settingsManager.getSetting(eDoctor.Common.SETTINGS_KIND.MOBILE_EXPORT_SYNC_DAYS);

                            DataExporter exporter = DataExporter.GetInstance();
                            // int.Parse throws on a non-numeric sync-days setting. That exception is
                            // caught inside the thread and handed to the UI policy.
                            exporter.Setup(int.Parse(syncDays), true);
                        }
                        catch (Exception ex)
                        {
                            ExceptionPolicy.HandleException(ex, "UIPolicy");
                        }
                    }
                });

                thread.Name = "mobileSetup";
                thread.IsBackground = true;
                thread.Start();
                _MobileSyncThreadRunning = true;

            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }
        #endregion

        #region events


        /// <summary>
        /// A timer callback that starts a silent master-data sync only when all of these hold:
        /// credentials are set, no sync window or mobile export call is active, no virtual-files
        /// block is pending, and a doctor exists. Otherwise it returns and waits for the next tick.
        /// The sync runs on a separate STA thread, and any exception while preparing the command is
        /// dropped by the empty catch.
        /// </summary>
        private void OnTimedEventMasterDataUpdater(Object source, EventArgs e)
        {
            try
            {
                //prepare Webservice command obj as master data sync
                AlvarelWS_CMD wsCmd;
                {
                    //XX MASTER DATA SYNC
                    {
                        string username = _settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                        string password = _settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                        // Trim makes a username or password of only spaces count as empty.
                        if (username.Trim() == "" || password.Trim() == "")
                        { return; }
                    }

                    if (AppConfigManager.syncWindowIsAlive)
                    { return; } //application is in sync window

                    if (AppConfigManager.virtualFilesBlockCol.Count() != 0)
                    { return; } //a sync has just happened

                    // The cast requires the HasDoctor resource to exist and hold a bool. Any
                    // exception here is dropped by the outer catch.
                    if (!(bool)Application.Current.Resources["HasDoctor"])
                    { return; } //no doctor at all

                    //XX MOBILE SYNC
                    if (AppConfigManager.mobileExportIsAlive)
                    { return; } //webservice-call for mobile is active

                    wsCmd = new AlvarelWS_CMD();
                    wsCmd.ws_docUsername = _settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                    wsCmd.ws_docPassword = _settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                    wsCmd.wsOperation = Postman.AlvarelWS_OPERATION.MASTER_DATA;
                }

                Thread thread = new Thread(() =>
                {
                    try
                    {
                        // The flag is raised inside the sync thread and cleared in finally. Until
                        // then, later ticks and other sync entry points that check it return
                        // early.
                        AppConfigManager.syncWindowIsAlive = true;

                        WsResponseToUI wsResponse_masterdata = null;


                        //XX step 1) Master Data
                        wsCmd.data["fromDate"] = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
                        // The request covers yesterday through today. It is sent together with
                        // each master-data table's own last-update time, added below.
                        wsCmd.data["toDate"] = DateTime.Today.ToString("yyyy-MM-dd");

                        // Each table's last-update time is stored under the table's name, next to
                        // fromDate and toDate in the same dictionary.
                        var syncVals = getSyncMDValues();
                        foreach (var item in syncVals)
                        {
                            wsCmd.data[item.Key] = item.Value;
                        }
                        // Adds this view model as WSCaller and, when one is selected, the
                        // prescribing unit's id, so that runOperation can report back to the
                        // caller.
                        createBridgeCmdObj_forWS(ref wsCmd);

                        // runOperation returns its response only after the operation ends. Its
                        // progress callback posts updates with BeginInvoke, so the sync never
                        // waits for the UI thread.
                        wsResponse_masterdata = AlvarelWS.runOperation(wsCmd, (int currentVisitNum, int totalVisits, int currentPrescriptionNum, int totalPrescriptions, int currentReferralNum, int totalReferrals, int currentMasterDato, int totalMasterData) =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    App app = Application.Current as App;
                                    // For example, 3 of 8 visits gives the label "[3/8]" and a
                                    // value of 300 / 8 = 37 by integer division. A total of zero
                                    // shows "[0/0]" and 0 instead of dividing by zero.
                                    app.VisitProgressBarLabel = (totalVisits == 0) ? "[0/0]" : "[" + currentVisitNum.ToString() + "/" + totalVisits.ToString() + "]";
                                    app.VisitProgressBarValue = (totalVisits == 0) ? 0 : ((currentVisitNum * 100) / totalVisits);
                                    app.PrescriptionProgressBarLabel = (totalPrescriptions == 0) ? "[0/0]" : "[" + currentPrescriptionNum.ToString() + "/" + totalPrescriptions.ToString() + "]";
                                    app.PrescriptionProgressBarValue = (totalPrescriptions == 0) ? 0 : ((currentPrescriptionNum * 100) / totalPrescriptions);
                                    app.ReferralProgressBarLabel = (totalReferrals == 0) ? "[0/0]" : "[" + currentReferralNum.ToString() + "/" + totalReferrals.ToString() + "]";
                                    app.ReferralProgressBarValue = (totalReferrals == 0) ? 0 : ((currentReferralNum * 100) / totalReferrals);
                                    app.MasterDataProgressBarLabel = (totalMasterData == 0) ? "[0/0]" : "[" + currentMasterDato.ToString() + "/" + totalMasterData.ToString() + "]";
                                    app.MasterDataProgressBarValue = (totalMasterData == 0) ? 0 : ((currentMasterDato * 100) / totalMasterData);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                                }
                            }));
                        });


                        // Only an error of type ParsingResponseErrorObj is reported to the UI
                        // policy. Other response errors are not reported here.
                        if (wsResponse_masterdata != null && wsResponse_masterdata.hasError() && wsResponse_masterdata.getError().GetType() == typeof(Postman.Services.ParsingResponseErrorObj))
                        {
                            ExceptionPolicy.HandleException(new ApplicationException(wsResponse_masterdata.getError().getDetails()), "UIPolicy");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = "Ooooops we did it again. !!! =>";
                        // The original exception is kept as the inner exception of the one handed
                        // to the policy.
                        ExceptionPolicy.HandleException(new ApplicationException(msg, ex), "UIPolicy");
                    }
                    finally
                    {
                        // Runs on the early return and on exceptions as well, so a failed sync
                        // does not block later ticks.
                        AppConfigManager.syncWindowIsAlive = false;
                    }
                });

                thread.Name = "automation:WsMasterDataSync";
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
            }
            catch(Exception) { }
        }

        /// <summary>
        /// The date that each master-data list was last brought up to date (table
        /// MasterDataUpdate), by the list's name, so that the service sends only what changed
        /// since.
        /// </summary>
        private Dictionary<string, string> getSyncMDValues()
        {
            // ToDictionary throws if two rows share a MasterDataTable name. That exception reaches
            // the sync thread's catch. The invariant culture keeps the date and time separators
            // independent of the user's regional settings.
            using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
            {
                return new MasterDataUpdateRepository(context).GetAllMasterDataUpdates()
                    .ToDictionary(update => update.MasterDataTable, update => update.LastUpdate.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Adds to a sync command what the service layer needs to hand its results back: this
        /// view model as the caller, and the doctor's prescribing unit once one is selected.
        /// </summary>
        private void createBridgeCmdObj_forWS(ref AlvarelWS_CMD wsCmd)
        {
            // The data dictionary carries this object itself, not a string. Without a selected
            // prescribing unit, no UnitId entry is added and any earlier value under that key
            // stays.
            wsCmd.data["WSCaller"] = this;
            if (doctorSessionInfo != null && doctorSessionInfo.doctor != null && doctorSessionInfo.doctor.currentPrescribingUnit != null)
            {
                wsCmd.data["UnitId"] = doctorSessionInfo.doctor.currentPrescribingUnit.id;
            }
        }

        /// <summary>
        /// Runs every five minutes. It reads the notifications page (feed 6) and the network time.
        /// For each item published less than 30 minutes ago that this session has not yet announced
        /// in RssAnnounced, it shows a NotificationWindow. Any exception, including one from the
        /// network time lookup, is dropped.
        /// </summary>
        private void OnTimedEventNotifications(Object source, EventArgs e)
        {
            try
            {
                List<RssSiteData> rssNotifications = parseRssFeed(6);
                if (rssNotifications != null && rssNotifications.Count > 0)
                {
                    DateTime time_now = Utilities.Utils.GetNetworkTime();

                    foreach (RssSiteData rssSiteData in rssNotifications)
                    {
                        // For example, an item published at 10:00 with a network time of 10:20 is
                        // 20 minutes old and shown. At 10:35 it would be 35 minutes old and
                        // ignored.
                        TimeSpan timeDiff = time_now - rssSiteData.publishDate.DateTime;

                        if (timeDiff.TotalMinutes < 30)
                        {
                            // Returns from the whole handler, not just this item, so later items
                            // in the same feed are not examined on this tick once one
                            // already-announced title is found (parseHtmlAsRssFeed reads no
                            // description).
                            if (RssAnnounced.Contains(rssSiteData.title) == true)
                            {
                                return; //we should not show notifications again
                            }
                            else {
                                // Announcements are tracked by title alone, so two items sharing a
                                // title count as one.
                                RssAnnounced.Add(rssSiteData.title);
                            }

                            Application.Current.Dispatcher.Invoke(
                                () =>
                                {
                                    NotificationWindow notificationWindow = new NotificationWindow(true);
                                    // Each window receives the full notification list as well as
                                    // the title and description of the one item being announced.
                                    notificationWindow.setRssNotifications(rssNotifications);
                                    notificationWindow.notificationTitleText.Text = rssSiteData.title;
                                    notificationWindow.notificationText.Text = rssSiteData.description;
                                    notificationWindow.Show();
                                });
                        }
                    }
                }
            }
            catch (Exception)
            {}
        }
        #endregion

        #region RSS
        /// <summary>
        /// Fills the RSS tab for feed i. It first clears the old items and disables the tab on the
        /// UI thread. It then downloads and parses the page on the calling thread, and finally
        /// replaces RssData with a new collection and enables the tab. Feed 0 keeps the page's
        /// order, and other feeds are sorted newest first. After feed 0, the new-version note (feed
        /// 5) is fetched if showNewVersionNotification is set.
        /// </summary>
        private void retrieveRssFeeds(int i)
        {
            try
            {
                // Σβήσε τυχόν παλιά RSS items (για να μην συσσωρευτούν)
                if (RssData != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        RssData.Clear();
                        IsRssTabEnabled = false;
                    });
                }

                List<RssSiteData> notifications = parseRssFeed(i);

                ICollection<RssSiteData> rssCollection;
                if (i == 0)
                {
                    rssCollection = new ObservableCollection<RssSiteData>(notifications.ToList());
                }
                else
                {
                    rssCollection = new ObservableCollection<RssSiteData>(
                        notifications.OrderByDescending(rss => rss.publishDate).ToList()
                    );
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Πλέον μια συλλογή άλλαξε -> ενημέρωσε binding
                    RssData = rssCollection;
                    // Ενεργοποίησε / κράτα το tab (ως “έτοιμο” για περιεχόμενο)
                    IsRssTabEnabled = true;
                });

                if (i == 0 && showNewVersionNotification)
                {
                    // parseRssFeed(5) shows the window itself and clears
                    // showNewVersionNotification, so the returned list is discarded here and later
                    // calls skip this step.
                    parseRssFeed(5);
                }
            }
            catch (Exception ex)
            {
                // offline / timeout / DNS κλπ.
                if (!ex.Message.Contains("timed out") &&
                    !ex.Message.Contains("The remote name could not be resolved") &&
                    !ex.Message.Contains("Unable to connect"))
                {
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                }

                // The tab is enabled on failure too, so a network error does not leave it
                // disabled.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsRssTabEnabled = true;
                });
            }
        }


        /// <summary>
        /// The news pages of the vendor (under the setting NewsUrl) by the index of the RSS tab
        /// that shows them, with the image of their items; 5 is the note of a new version and 6
        /// the notifications.
        /// </summary>
        private static readonly Dictionary<int, string[]> RssFeeds = new Dictionary<int, string[]>
        {
            { 0, new[] { "news.htm", "rss_news.png" } },
            { 1, new[] { "eprescription.htm", "rss_eprescription.png" } },
            { 5, new[] { "newversion.htm", "rss_newversion.png" } },
            { 6, new[] { "notifications.htm", "rss_notifications.png" } }
        };

        /// <summary>
        /// The items of the news page of feed i (empty for an index without a page). For the note
        /// of a new version (5) the newest item is shown once in a notification.
        /// </summary>
        private List<RssSiteData> parseRssFeed(int i)
        {
            // An index not in RssFeeds, such as 2, returns an empty list without any request.
            // Otherwise the page address is the NewsUrl setting plus the page name, and NewsUrl
            // alone is passed as the base for item links.
            string[] feed;
            if (!RssFeeds.TryGetValue(i, out feed))
            {
                return new List<RssSiteData>();
            }
            string newsUrl = ConfigurationManager.AppSettings["NewsUrl"];
            HtmlWeb web;
            HtmlDocument doc;
            List<RssSiteData> items = parseHtmlAsRssFeed(newsUrl + feed[0], newsUrl, feed[1], out web, out doc);
            if (i == 5)
            {
                // The flag is cleared even when the page has no items, so the note is attempted
                // once. An exception from the download happens before this line and leaves the
                // flag set.
                showNewVersionNotification = false;
                // Items whose date did not parse keep the default publishDate and sort last.
                RssSiteData newest = items.OrderByDescending(rss => rss.publishDate).FirstOrDefault();
                if (newest != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        NotificationWindow notificationWindow = new NotificationWindow(false);
                        notificationWindow.notificationTitleText.Text = newest.title;
                        // The window's body text shows the publication date string, not a
                        // description.
                        notificationWindow.notificationText.Text = newest.publishDateAsString;
                        notificationWindow.Show();
                    });
                }
            }
            return items;
        }

        /// <summary>
        /// Loads the page with HtmlWeb, asking for the Greek version. While the item XPath finds
        /// nothing, it reloads the page and tries again. It then builds an RssSiteData for every
        /// matched div that has a title, a date and a link. Exceptions from web.Load reach the
        /// caller. Errors while building items go to the UI policy, and the items gathered so far
        /// are returned.
        /// </summary>
        private List<RssSiteData> parseHtmlAsRssFeed(string pageUrl, string rssItemUrl, string image, out HtmlWeb web, out HtmlDocument doc)
        {
            List<RssSiteData> newsite = new List<RssSiteData>();

            // Load the web page
            web = new HtmlWeb();

            // request the Greek version of the page
            web.PreRequest = delegate (HttpWebRequest req)
            {
                // This is the single-string "name:value" form of WebHeaderCollection.Add.
                // Returning true lets the request go ahead.
                req.Headers.Add("Accept-Language:" + "el-GR");
                return true;
            };

            doc = web.Load(pageUrl);

            HtmlNodeCollection nodes = null;

            // The counter runs from 1 to 4, so the XPath is tried at most four times, with a
            // reload after each miss.
            for (int reloadCounter = 1; nodes == null && reloadCounter < 5; reloadCounter++)
            {
                // Matches every div under an li of a "list" ul inside a "body" div. Nested divs
                // each become candidates, and only those holding all three parts become items.
                nodes = doc.DocumentNode.SelectNodes("//div[contains(@class, 'body')]/ul[contains(@class, 'list')]//li//div");

                if (nodes == null)
                {
                    doc = web.Load(pageUrl);
                }

            }
            // Iterate through all nodes to get values
            if (nodes != null)
            {
                try
                {
                    foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//div[contains(@class, 'body')]/ul[contains(@class, 'list')]//li//div"))
                    {
                        // Get title, url,published date
                        HtmlNode xmlTitle = node.SelectSingleNode(".//h3[contains(@class, 'itemTitle')]/a/@title");
                        HtmlNode xmlDate = node.SelectSingleNode(".//div[contains(@class, 'itemDate')]");
                        HtmlNode xmlLink = node.SelectSingleNode(".//div[contains(@class, 'itemLink')]/a/@href");

                        if (xmlTitle != null && xmlDate != null && xmlLink != null)
                        {
                            RssSiteData newRood = new RssSiteData();

                            //XX set title
                            string title = xmlTitle.InnerHtml;
                            newRood.title = WebUtility.HtmlDecode(title);

                            //XX set link
                            newRood.url = rssItemUrl + xmlLink.Attributes[1].Value;
                            newRood.showUrl = true;
                            // A link element with no inner content still sets url but marks it as
                            // not shown.
                            if (xmlLink.InnerHtml.Trim() == "") 
                            { 
                                newRood.showUrl = false;
                            }

                            //XX set date
                            if (xmlDate.InnerHtml.Trim() != "")
                            {
                                string date;
                                string culture_format = "";
                                CultureInfo cult_info = CultureInfo.InvariantCulture;
                                bool isEN = false;
                                if (isEN)
                                {
									//this part is not in use but is kept in case we want to return back to english webpages
                                    date = xmlDate.InnerHtml.Trim().Replace("Posted ", ""); //dd-MMM-yyyy (or if 1 digit 0d-MMM-yyyy)
                                    if (date.Length == 11) { date = date.Insert(4, "0"); }
                                    culture_format = "MMM dd, yyyy";
                                }
                                else
                                {
                                    date = xmlDate.InnerHtml.Trim().Replace("Ημερομηνία δημοσίευσης: ", ""); //dd MMM yyyy (or if 1 digit 0d MMM yyyy)
                                    // A 10-character value gains a leading zero to reach the 11
                                    // characters of dd MMM yyyy with a three-letter month, so a
                                    // one-digit day lines up with the format.
                                    if (date.Length == 10) { date = "0" + date; }
                                    culture_format = "dd MMM yyyy";
                                    // The el-GR culture supplies the Greek month abbreviations
                                    // that MMM must match.
                                    cult_info = CultureInfo.GetCultureInfo("el-GR");
                                }

                                // On success the date is stored and shown as dd-MM-yyyy. On
                                // failure the raw text becomes the display string and publishDate
                                // keeps its default value.
                                if (DateTime.TryParseExact(date, culture_format, cult_info, DateTimeStyles.None, out DateTime time))
                                {
                                    newRood.publishDate = new DateTimeOffset(time);
                                    newRood.showDate = true;
                                    newRood.publishDateAsString = newRood.publishDate.ToString("dd-MM-yyyy");
                                }
                                else
                                {
                                    newRood.showDate = false;
                                    newRood.showDate = true;
                                    newRood.publishDateAsString = date;
                                }
                            }
                            //XX set description
                            newRood.description = "";

                            //XX set image
                            newRood.imageUrl = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("\\eDoctor.exe", "") + "\\Assets\\" + image;

                            newsite.Add(newRood);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                }
            }
            return newsite;
        }

        #endregion
    }
}
