/*
 * Reconciles one month of stored visits against the rows of a downloaded sync file. Every
 * registration flag on that month's visits is cleared first, then executed, domestic rows are
 * matched to visits by AMKA and calendar day. The changes are saved in two batches, and a report
 * coded with star markers is shown in a modal window. Parsing depends on a companion header
 * virtual file, named by replacing "_pre" with "_pre_h" in the primary name. The file also sends
 * usage statistics and defines an RSS item type ordered by publish date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using eDoctor.Repositories;
using eDoctor.Model;
using eDoctor.Common;
using Obvatia.Parsing;
using Obvatia.Parsing.Model;
using Utilities.Common.Beans;
using Utilities;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {
        #region Sync

        /// <summary>
        /// Returns the report text, or an empty string when any step throws, so callers can treat
        /// an empty result as a failed sync.
        /// </summary>
        private String saveToDBFromDAPY_sync(FilesEquivalentBean dataFromSite)
        {
            string msg = "";
            try
            {
                // First() throws on an empty header file, and the outer catch handles that. The
                // header's first line is passed to every Parser.ParseLine call as the row layout.
                var s = dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName.Replace("_pre", "_pre_h"))
                    .First();
                // A header that is only whitespace aborts the whole sync through the outer catch,
                // before any data is touched.
                if (s.Trim() == "")
                {
                    throw new Exception("To αρχείο: " + dataFromSite.primaryFileName.Replace("_pre", "_pre_h") + ".txt δεν έχει δεδομένα.");
                }


                DateTime importDate;
                // The month comes from the file name: the configured results prefix and "_pre" are
                // removed, the rest is split on '_', and the second piece is read as ddMMyyyy. If
                // parsing fails, importDate stays DateTime.MinValue. A name with no underscore
                // throws and ends in the outer catch.
                DateTime.TryParseExact(dataFromSite.primaryFileName.Replace(AppConfigManager.dapySyncResultsFileName, "").Replace("_pre", "").Split('_')[1],
                    "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out importDate);


                // The connection is opened explicitly and disposed in the finally block, so it is
                // released whether the matching succeeds or throws.
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    try
                    {
                        ((EDoctorContext)context).Connection.Open();
                        bool areThereVisitsToSave = false;

                        VisitRepository visitRepository = new VisitRepository(context);
                        // The month's visits are loaded once, and this same in-memory list is both
                        // reset and matched against. Every change made below lands on the objects
                        // that context.Save commits.
                        IList<Visit> visits = visitRepository.GetVisitsByMonth(importDate);
                        // In the reset pass, every registered visit of the month is cleared, so
                        // registration is rebuilt from the file alone. A visit with no matching
                        // row ends up unregistered.
                        foreach (Visit visit in visits)
                        {
                            if (visit.IsRegisteredEDAPY)
                            {
                                visit.IsRegisteredEDAPY = false;
                                visit.EDAPYSubitionResult = "";
                                visit.EDAPYSystemNumber = "";
                                visit.RegisteredToEdapyDate = null;
                                areThereVisitsToSave = true;
                            }
                        }

                        // The first save commits the reset before any matching. If a later step
                        // throws, the cleared flags stay committed.
                        if (areThereVisitsToSave)
                        {
                            context.Save();
                        }
                        // The flag is reset so the second save runs only when matching changed
                        // something.
                        areThereVisitsToSave = false;


                        // Each row of the primary virtual file is parsed with the
                        // "EDapySyncFromFile" layout and the header read above.
                        foreach (string row in dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName))
                        {
                            Line line = Parser.ParseLine(row, "EDapySyncFromFile", s);

                            string status = line.GetStringFieldValue("VisitStatus_cvh");
                            // Only rows with the executed-status literal take part. All other rows
                            // are skipped silently and add nothing to the report.
                            if (status != "Εκτελεσμένη")
                            {
                                continue;
                            }

                            // The system number is normalised by turning underscores into slashes
                            // and zero-padding the piece after the first slash to three digits.
                            // For example, "123_7" has "7" padded to "007". A value with no
                            // separator throws at Split('/')[1] and aborts the whole sync.
                            string sysNum = line.GetStringFieldValue("SysNumAA_cvh").Replace("_", "/");
                            if (sysNum.Split('/')[1].Trim().Length < 3)
                            {
                                sysNum = sysNum.RemoveFromLastOccurrence("/") + "/" + sysNum.Split('/')[1].Trim().PadLeft(3, '0');
                            }

                            // A row whose Foreas_cvh is not "GR" is reported with the five-star
                            // marker and never matched.
                            if (line.GetStringFieldValue("Foreas_cvh").Trim() != "GR")
                            {
                                msg += "\n*****    Αριθμός Συστήματος[" + sysNum + "][Φορέας: " + line.GetStringFieldValue("Foreas_cvh").Trim() + "] ";
                                continue;
                            }

                            // The match needs the same AMKA and the same year, month and day, so
                            // the time of day is ignored. The cast throws if the row has no visit
                            // date.
                            DateTime dt = (DateTime)line.GetDateFieldValue("VisitDate_cvh");
                            IList<Visit> visitsFoundInEasymedWeb = visits.Where(
                                v => (v.Patient.PersonalDetail.AMKA == line.GetStringFieldValue("AMKA_cvh") &&
                                      (v.VisitDate.Day == dt.Day && v.VisitDate.Month == dt.Month && v.VisitDate.Year == dt.Year))).ToList();


                            string msgEntry = "Αριθμός Συστήματος[" + sysNum + "][Επίσκεψη: " + ((DateTime)line.GetDateFieldValue("VisitDate_cvh")).ToString("dd'/'MM'/'yyyy") + "] - [AMKA: " + line.GetStringFieldValue("AMKA_cvh") + "] - " + line.GetStringFieldValue("NameSurname_cvh");

                            //  handle results
                            if (visitsFoundInEasymedWeb.Count() == 0)
                            {
                                // No stored visit for this AMKA and day gives the one-star marker.
                                msg += "\n*    " + msgEntry;
                                continue;
                            }
                            else if (visitsFoundInEasymedWeb.Count() == 1)
                            {
                                Visit foundVisit = visitsFoundInEasymedWeb.First();
                                // Because the reset cleared every flag, a single visit that is
                                // already registered must have been claimed by an earlier row of
                                // this file. That case is reported with the two-star marker
                                // instead of being overwritten.
                                if (!foundVisit.IsRegisteredEDAPY)
                                {
                                    foundVisit.IsRegisteredEDAPY = true;
                                    foundVisit.EDAPYSubitionResult = "Δεδομένα από Συγχρονισμό με ΔΑΠΥ.";
                                    foundVisit.EDAPYSystemNumber = sysNum;
                                    foundVisit.RegisteredToEdapyDate = (DateTime)line.GetDateFieldValue("RegisteredToEdapyDate_cvh");
                                    areThereVisitsToSave = true;
                                }
                                else
                                {
                                    msg += "\n**   " + msgEntry;
                                    continue;
                                }
                            }
                            else if (visitsFoundInEasymedWeb.Where(v => (v.VisitNumber != "")).GroupBy(v => v.VisitNumber).Where(grp => grp.Count() > 1).Count() != 0)
                            {
                                // Among several candidates, if two or more share the same
                                // non-empty VisitNumber, the row is reported with the four-star
                                // marker and no visit is changed.
                                msg += "\n****  " + msgEntry;
                                continue;
                            }
                            else
                            {
                                // If no candidate is still unregistered, earlier rows have claimed
                                // them all, and the row gets the three-star marker.
                                IList<Visit> notRegisteredVisits = visitsFoundInEasymedWeb.Where(v => !v.IsRegisteredEDAPY).ToList();
                                if (notRegisteredVisits.Count() == 0)
                                {
                                    msg += "\n*** " + msgEntry;
                                    continue;
                                }
                                else
                                {
                                    // An unregistered candidate with IsRegisteredDiagnosis set is
                                    // preferred; otherwise the first one in list order is used.
                                    // This way, repeated rows for the same patient and day claim
                                    // successive visits.
                                    Visit foundVisitAlreadyRegisterdToVisit =
                                        notRegisteredVisits.Where(vst => vst.IsRegisteredDiagnosis == true).FirstOrDefault();
                                    if (foundVisitAlreadyRegisterdToVisit == null)
                                    {
                                        foundVisitAlreadyRegisterdToVisit = notRegisteredVisits.First();
                                    }

                                    foundVisitAlreadyRegisterdToVisit.IsRegisteredEDAPY = true;
                                    foundVisitAlreadyRegisterdToVisit.EDAPYSubitionResult = "Δεδομένα από Συγχρονισμό με ΔΑΠΥ.";
                                    foundVisitAlreadyRegisterdToVisit.EDAPYSystemNumber = sysNum;
                                    foundVisitAlreadyRegisterdToVisit.RegisteredToEdapyDate = (DateTime)line.GetDateFieldValue("RegisteredToEdapyDate_cvh");

                                    areThereVisitsToSave = true;
                                }
                            }
                        }
                        // The second save commits every registration made in the loop in one
                        // batch.
                        if (areThereVisitsToSave)
                        {
                            context.Save();
                        }
                    }
                    finally
                    {
                        ((EDoctorContext)context).Connection.Dispose();
                    }
                } // end of using(IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())


                // An empty message means every executed domestic row was matched. Otherwise the
                // entries are wrapped in a legend that explains each star marker.
                if (msg == "")
                {
                    msg = "Όλες οι επισκέψεις για τον " + importDate.ToString("MM'/'yyyy") + " αντιστοιχήθηκαν.";
                }
                else
                {
                    msg = "Οι επισκέψεις  για τον " + importDate.ToString("MM'/'yyyy") + " που βρέθηκαν στο ΕΔΑΠΥ αλλά δεν βρέθηκαν στο easymed ήταν: \n\n" + msg +
                          "\n\n\n" +
                          "*     Δεν υπάρχει ΚΑΜΙΑ επίσκεψη στην Βάση του easymed για αυτόν τον ΑΜΚΑ και αυτή την ημερομηνία. \n" +
                          "      Αυτό συνήθως οφείλεται σε ελλιπή συγχρονισμό ή σε εσφαλμένη καταχώρηση στο ΕΔΑΠΥ.\n" +
                          "**    Έχει βρεθεί προηγουμένως επίσκεψη στην Βάση του easymed για αυτόν τον ΑΜΚΑ και αυτή την ημερομηνία.\n" +
                          "      Αυτό συνήθως οφείλεται σε ελλιπή συγχρονισμό ή σε εσφαλμένη καταχώρηση στο ΕΔΑΠΥ.\n" +
                          "***   Έχουν βρεθεί προηγουμένως τουλάχιστον 2 επισκέψεις στην Βάση του easymed για αυτόν τον ΑΜΚΑ και αυτή την ημερομηνία.\n" +
                          "      Αυτό συνήθως οφείλεται σε ελλιπή συγχρονισμό ή σε εσφαλμένη καταχώρηση στο ΕΔΑΠΥ.\n" +
                          "****  Πολλαπλές επισκέψεις στην Βάση του easymed(ίδιος αριθμός επίσκεψης) για αυτόν τον ΑΜΚΑ και αυτή την ημερομηνία.\n" +
                          "      Αυτό συνήθως οφείλεται σε σφάλμα συστήματος.\n" +
                          "***** Ασφαλισμένος σε Φορέα Άλλης Χώρας Ε.Ε.\n";

                }
                // Dispatcher.Invoke runs the window on the UI thread and blocks this thread until
                // the modal dialog closes, so the method returns only after the user dismisses the
                // report.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                   {
                       var viewer = new LogViewerWindow();
                       viewer.Width = 850;
                       viewer.viewerTextBlock.Width = 800;
                       viewer.viewerTextBlock.Height = 500;
                       viewer.Title = "Αποτελέσματα Συγχρονισμού με το ΕΔΑΠΥ.";
                       viewer.viewerTextBlock.Text = msg;
                       viewer.ShowDialog();
                   }));
            }
            catch (Exception e)
            {
                // On any failure, the virtual files are optionally written to the error folder.
                // The wrapped exception then goes to the "UIPolicy" handler, and the returned
                // report is emptied.
                if (AppConfigManager.moveLeftOvers)
                {
                    dataFromSite.createRealFiles(syncDataErrorFolder);
                }
                string message = "Πρόβλημα με το αρχείο: " + dataFromSite.primaryFileName + ".txt";
                 Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException(message, e), "UIPolicy");
                msg = "";

                System.Windows.MessageBox.Show("Ο Συγχρονισμός με το ΕΔΑΠΥ δεν μπόρεσε να ολοκληρωθεί.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return msg;
        }

        #endregion Sync

        public enum NEW_VISIT_ACTION
        {
            EMPTY,
            CREATE_VISIT_WITH_NUM_AND_DATE_FROM_VISIT,
            CREATE_VISIT_WITH_NUM_AND_DATE_FROM_PRESCR_REF_NUM,
            CREATE_VISIT_WITH_EMTPY_NUM_AND_DATE_FROM_PRESCR_REF_NUM,
        }
        public enum GET_OR_CREATE_MED_ACTION
        {
            NONE,
            INSERT_NEW_PREMEDS,
            DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS,
            APPEND_TO_OLD_PREMEDS,
        }

        internal class PopupFileData
        {
            public string Filename { get; set; }
            public string Filename2 { get; set; }
            public string Title { get; set; }
        }

        /// <summary>
        /// Gathers usage statistics and sends them through emOpen. Only a true result sets
        /// HasInfoAuthLogRun and clears the template log, so template uses keep being resent until
        /// a send succeeds. Any exception is swallowed, and the flag then stays unset.
        /// </summary>
        private void SendStatsAndUpdateHasInfoAuthLogRun()
        {
            App app = System.Windows.Application.Current as App;
            try
            {
                eDoctor.Common.ApiManager.EasyStatisticsManager.EasyStatistics statistics = new eDoctor.Common.ApiManager.EasyStatisticsManager.EasyStatistics();
                eDoctor.Common.ApiManager.EasyStatisticsManager.PopulateStatisticsBase(statistics);
                EasyStatisticsInfoManager easyStatisticsInfoManager = new EasyStatisticsInfoManager();
                statistics.FileExpolorer.TemplateUses = easyStatisticsInfoManager.TemplatesLog;
                statistics.MyDataLastUse = easyStatisticsInfoManager.MyDataLog;
                statistics.MyHealthLastUse = easyStatisticsInfoManager.MyHealthLog;
                statistics.CallerIDLastUse = easyStatisticsInfoManager.CallerIDLog;

                string attachmentFolderPath = _settingsManager.getSetting(SETTINGS_KIND.ATTACHMENTS_FOLDER);
                try
                {
                    statistics.OSInfo.DotNetVersion = Environment.Version.ToString();
                }
                catch
                {
                    statistics.OSInfo.DotNetVersion = "error";
                }

                // -1 is the value sent when the attachments folder cannot be measured. The
                // measured size is scaled down and then truncated to int.
                double folderSize = -1;
                try
                {
                    DirectoryInfo info = new DirectoryInfo(attachmentFolderPath);
                    folderSize = eDoctor.Common.Utils.DirSize(info);
                    folderSize = folderSize / 1023 / 1024;
                }
                catch
                {
                    folderSize = -1;
                }
                statistics.FileExpolorer.FolderSize = (int)folderSize;
                bool emOpenResult = eDoctor.Common.ApiManager.EasyStatisticsManager.emOpen(statistics);
                if (emOpenResult)
                {
                    app.HasInfoAuthLogRun = true;
                    easyStatisticsInfoManager.ClearEasyStatisticsTemplateLog();
                }
            }
            catch (Exception exc)
            {

            }
        }
    }

    #region Rss

    /// <summary>
    /// A feed item that sorts by publishDate, so a list of items can be put in chronological order.
    /// publishDateLocal gives the same instant in the machine's local time zone for display.
    /// </summary>
    public class RssSiteData : IComparable
    {
        public string imageUrl { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string url { get; set; }
        public bool showUrl { get; set; }
        public DateTimeOffset publishDate { get; set; }

        public DateTimeOffset publishDateLocal
        {
            get
            {
                return publishDate.ToLocalTime();
            }
        }

        public string publishDateAsString { get; set; }
        public bool showDate { get; set; }

        /// <summary>
        /// A null argument returns 1, so null sorts before any item, and a non-RssSiteData argument
        /// throws. DateTimeOffset comparison uses the UTC instant, so items with different offsets
        /// still order by real time.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            RssSiteData otherTemperature = obj as RssSiteData;
            if (otherTemperature != null)
            {
                if (this.publishDate > otherTemperature.publishDate)
                {
                    return 1;
                }
                else if (this.publishDate < otherTemperature.publishDate)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                throw new ArgumentException("Object is not an RssSiteData");
            }
        }
    }

    #endregion Rss
}
