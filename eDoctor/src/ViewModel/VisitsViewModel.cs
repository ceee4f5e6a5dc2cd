/*
 * Loads the visits that can be submitted, shows them in a grid, and sends the selected ones to an
 * external service through a browser-driven operation. When the page loads, a data context is
 * opened and a background worker reads the visits. Each visit is wrapped in a VisitExt row with
 * display strings, the rows are sorted by date, and registered visits that fall too close together
 * on the same day are flagged. The export command checks the selection and the app state, turns
 * each visit into a DapiVis record with a normalised AM and telephone, and passes the batch to
 * OpenBrowser; the sync command does the same for a whole month. The data context is opened in
 * OnPageLoaded and disposed in OnPageUnLoaded, so every repository and command here depends on the
 * page being loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using eDoctor.Repositories;
using eDoctor.Model;
using GalaSoft.MvvmLight.Command;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using eDoctor.Common;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Utilities;
using CommonServiceLocator;
using eDoctor.Synt;
using System.Windows.Input;

namespace eDoctor.ViewModel
{
    /// <summary>
    /// A count of the visits of one submission period (month, MM/yyyy).
    /// </summary>
    public class VisitMonthCount<K, V>
    {
        /// <summary>
        /// Stores the grouping key and its count; the export command uses it as
        /// VisitMonthCount&lt;string,int&gt;, with the MM/yyyy text as the key and the number of
        /// selected rows as the count.
        /// </summary>
        public VisitMonthCount(K visitMonthDate, V grpNum)
        {
            VisitMonthDate = visitMonthDate;
            this.grpNum = grpNum;
        }

        public K VisitMonthDate { get; set; }
        /// <summary>
        /// In the export command this is the number of selected rows that share VisitMonthDate, and
        /// it is compared against 20 there.
        /// </summary>
        public V grpNum { get; set; }
    }

    public class VisitsViewModel : NavigationViewModel
    {
        /// <summary>
        /// Set from the service locator in OnPageLoaded and disposed and set to null in
        /// OnPageUnLoaded; every repository below is built over it, so they can only work while the
        /// page is loaded.
        /// </summary>
        private IDataContext _context;

        /// <summary>
        /// Backing list for Visits; the export command also searches it by VisitNumber to read each
        /// visit's EDapyDate.
        /// </summary>
        private ICollection<VisitExt> _visits;

        /// <summary>
        /// A grid row that wraps one Visit together with flattened, ready-to-display fields filled
        /// in LoadData. Only EDapyNoPaperPrescNum raises PropertyChanged; the other properties
        /// notify no one when they change after load.
        /// </summary>
        public class VisitExt : INotifyPropertyChanged
        {
            public Visit V { get; set; }
            /// <summary>
            /// Starts as a copy of VisitDate in LoadData; the export command takes its HH:mm part
            /// as the submitted visit time, so whatever is stored here, not V.VisitDate, decides
            /// that time.
            /// </summary>
            public DateTime EDapyDate { get; set; }
            /// <summary>
            /// Visit date formatted as dd/MM/yyyy with literal slashes; AutoFilterCommand filters
            /// this column by today's date in the same format.
            /// </summary>
            public string VisitTruncateTime { get; set; }
            /// <summary>
            /// MM/yyyy text of the visit date; AutoFilterCommand filters on it and the export
            /// command groups the selection by it.
            /// </summary>
            public string VisitMonthDate { get; set; }
            public string PatientName { get; set; }
            public string PatientSurname { get; set; }
            public string AMKA { get; set; }
            public string AM { get; set; }
            public string Telephone { get; set; }
            public string Tameio { get; set; }

            public string HasMedicine { get; set; }
            public string HasExams { get; set; }

            public bool RegisteredEDiagnosis { get; set; }
            public bool RegisteredDapy { get; set; }

            private bool _EDapyNoPaper;

            /// <summary>
            /// Each set recomputes EDapyNoPaperPrescNum: turning it on fills that property from the
            /// visit's first prescription or referral, and turning it off clears it.
            /// </summary>
            public bool EDapyNoPaper
            {
                get { return _EDapyNoPaper; }
                set
                {
                    _EDapyNoPaper = value;
                    SetPrescNumForNoPaper();
                }
            }

            /// <summary>
            /// Starts empty so that the == "" checks in SetPrescNumForNoPaper hold before any
            /// number has been chosen.
            /// </summary>
            private string _EDapyNoPaperPrescNum = "";

            public string EDapyNoPaperPrescNum
            {
                get { return _EDapyNoPaperPrescNum; }
                set
                {
                    _EDapyNoPaperPrescNum = value;
                    RaisePropertyChanged("EDapyNoPaperPrescNum");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void RaisePropertyChanged(string p)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(p));
            }

            /// <summary>
            /// Compares year, month and day only, so the time of day is ignored; a visit at 23:59
            /// today still counts as today's visit.
            /// </summary>
            public bool IsTodaysVisit()
            {
                if (V.VisitDate.Year == DateTime.Today.Year && V.VisitDate.Month == DateTime.Today.Month && V.VisitDate.Day == DateTime.Today.Day)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compares calendar dates only; a null argument gives false, which the scan in
            /// SetValidDistancesForRegisteredVisits never passes but other callers may.
            /// </summary>
            public bool IsInSameDay(VisitExt visitExt)
            {
                if(visitExt == null)
                {
                    return false;
                }
                if (V.VisitDate.Year == visitExt.V.VisitDate.Year && V.VisitDate.Month == visitExt.V.VisitDate.Month && V.VisitDate.Day == visitExt.V.VisitDate.Day)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Reports the same value as RegisteredEDiagnosis; the scan uses it to pick the visits
            /// that start a comparison.
            /// </summary>
            public bool isXreosimi()
            {
                return RegisteredEDiagnosis;
            }

            /// <summary>
            /// Subtracts this visit's date from the next one's, so the order matters; a next visit
            /// 10 minutes later with iMinutes 15 gives 10 &lt; 15, true, and an earlier next visit
            /// gives negative minutes, which is also below any positive limit.
            /// </summary>
            public bool HasDistanceLessThan(VisitExt visitExtNext, int iMinutes)
            {
                return (visitExtNext.V.VisitDate - this.V.VisitDate).TotalMinutes < iMinutes;
            }

            /// <summary>
            /// Written only by SetValidDistancesForRegisteredVisits, and always on the later visit
            /// of a pair; a registered visit with no earlier registered visit that day keeps its
            /// default false.
            /// </summary>
            public bool HasInvalidDistanceFromNextXreosimi {get;set;}

            /// <summary>
            /// For every registered visit, finds the next registered visit on the same day and flags
            /// it if the gap is under 15 minutes. The scan stops at the first visit on another day,
            /// which relies on Visits being sorted by date.
            /// </summary>
            internal static void SetValidDistancesForRegisteredVisits(ICollection<VisitExt> Visits)
            {
                for (Int32 i = 0; i < Visits.Count; i++)
                {
                    // ElementAt is called by index on each pass; LoadData passes a List, so these
                    // lookups are direct.
                    VisitExt currentVisical = Visits.ElementAt(i);
                    if (currentVisical.isXreosimi())
                    {
                        int nextVisicalIdx = i;
                        VisitExt nextVisicalXreosimi = null;
                        // Walks forward from the current visit and stops at the end of the list,
                        // at the first visit on another day, or at the first later visit with
                        // RegisteredEDiagnosis, whichever comes first.
                        while (nextVisicalIdx < Visits.Count - 1)
                        {
                            nextVisicalIdx++;
                            VisitExt nextVisical = Visits.ElementAt(nextVisicalIdx);
                            if (!nextVisical.IsInSameDay(currentVisical))
                            {
                                break;
                            }
                            if (nextVisical.RegisteredEDiagnosis)
                            {
                                nextVisicalXreosimi = nextVisical;
                                break;
                            }
                        }

                        // Example: registered visits at 10:00 and 10:12 on the same day give 12 <
                        // 15, so the 10:12 visit is flagged true; with 10:00 and 10:20 it is set
                        // back to false, which also clears a flag left from an earlier run.
                        if (nextVisicalXreosimi != null)
                        {
                            if (currentVisical.HasDistanceLessThan(nextVisicalXreosimi, 15))
                            {
                                nextVisicalXreosimi.HasInvalidDistanceFromNextXreosimi = true;
                            }
                            else
                            {
                                nextVisicalXreosimi.HasInvalidDistanceFromNextXreosimi = false;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The prescription number takes priority, and a referral number is used only when no
            /// prescription number was set. A count of "", "0" or "-1" is treated as having none,
            /// and only the first item of each collection is read.
            /// </summary>
            public void SetPrescNumForNoPaper()
            {
                if (EDapyNoPaper)
                {
                    EDapyNoPaperPrescNum = "";
                    if (V.PrescriptionsNum != "" && V.PrescriptionsNum != "0" && V.PrescriptionsNum != "-1")
                    {
                        foreach (Prescription p in V.Prescriptions)
                        {
                            EDapyNoPaperPrescNum = p.PrescriptionNumber;
                            break;
                        }
                    }
                    if (V.ReferralsNum != "" && V.ReferralsNum != "0" && V.ReferralsNum != "-1" && EDapyNoPaperPrescNum == "")
                    {
                        foreach (Referral r in V.Referrals)
                        {
                            EDapyNoPaperPrescNum = r.ReferralNumber;
                            break;
                        }
                    }
                }
                else
                {
                    EDapyNoPaperPrescNum = "";
                }
            }

        }

        /// <summary>
        /// The setter raises a change so the bound grid picks up the new list; LoadData replaces
        /// the whole list instead of editing it.
        /// </summary>
        public ICollection<VisitExt> Visits
        {
            get { return _visits; }
            set
            {
                _visits = value;
                RaisePropertyChanged("Visits");
            }
        }

        private bool _dataLoading;

        /// <summary>
        /// Set true in OnPageLoaded before the worker starts, and set false on the UI thread once
        /// Visits has been filled and flagged.
        /// </summary>
        public bool DataLoading
        {
            get { return _dataLoading; }
            set
            {
                _dataLoading = value;
                RaisePropertyChanged("DataLoading");
            }
        }

        private RelayCommand<RadGridView> _exportVisitsCommand;
        public RelayCommand<RadGridView> ExportsVisitSelectCommand
        {
            get
            {
                // The command is built on first access and cached, so the same instance is bound
                // every time.
                _exportVisitsCommand = _exportVisitsCommand ?? new RelayCommand<RadGridView>(gv =>
                {
                    try
                    {
                        // The whole export runs only when the main window's content is a Page;
                        // otherwise the command does nothing and shows no message.
                        Page currentPage = Application.Current.MainWindow.Content as Page;
                        if (currentPage != null)
                        {
                            // This is a deferred query over gv.SelectedItems, so every Count,
                            // Where and the foreach below evaluates it again. The OrderBy makes
                            // the records get built in chronological order.
                            var listVisits = gv.SelectedItems.OfType<VisitExt>().Select(vxt => vxt.V).OrderBy(v => v.VisitDate);

                            if (listVisits.Count() == 0)
                            {
                                MessageBox.Show("Πρέπει να επιλέξετε κάποια επίσκεψη για καταχώρηση.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }

                            //dapi
                            if (AppConfigManager.syncWindowIsAlive)
                            {
                                MessageBox.Show("Μια ενέργεια συγχρονισμού με το E-Συνταγογράφηση είναι σε λειτουργία.\nΠρέπει να τερματιστεί για να κάνετε καταχώρηση στο ΔΑΠΥ.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }
                            else if (!AppConfigManager.syncWindowIsAlive && AppConfigManager.virtualFilesBlockCol.Count() != 0)
                            {
                                MessageBox.Show("Γίνεται αποθήκευση δεδομένων στην βάση.\nΔοκιμάστε αργότερα.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }
                            else if (listVisits.Where(v => v.Patient.AM.Trim() == "").Count() > 0)
                            {
                                MessageBox.Show("Στις επιλεγμένες επισκέψεις σας υπάρχουν μερικές για τις οποίες δεν υπάρχει ο ΑΜ.\n" +
                                    " Αποεπιλέξτε τις επισκέψεις αυτές για να συνεχίσετε.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }
                            else if (listVisits.Where(v => v.VisitNumber.Trim() == "" || v.PrescriptionsNum == "-1" || v.ReferralsNum == "-1").Count() > 0)
                            {
                                MessageBox.Show("Για να επιτραπεί η καταχώρηση πρέπει οι επισκέψεις να έρθουν με συγχρονισμό επισκέψεων από την Η/Σ.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }

                            // Visits already marked IsRegisteredEDAPY are not removed from the
                            // batch; the user only confirms that they will be sent again, and
                            // Cancel stops the export.
                            if(listVisits.Where(v=>v.IsRegisteredEDAPY).Count() > 0)
                            {
                                MessageBoxResult msResRegistered = MessageBox.Show("Στις επιλεγμένες επισκέψεις σας υπάρχουν μερικές που είναι ήδη καταχωρημένες.\n" +
                                    "Θέλετε να συνεχίσετε;", "Ενημέρωση", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                                if (msResRegistered == MessageBoxResult.Cancel)
                                {
                                    return;
                                }
                            }

                            // Groups the selected rows by their MM/yyyy text. For example, a month
                            // with 25 selected rows adds a line with that count plus the line
                            // about the limit of 20, because 25 > 20.
                            List<VisitMonthCount<string,int>> listGroupsOfVisits = gv.SelectedItems.OfType<VisitExt>().GroupBy(vExt => vExt.VisitMonthDate).
                                Select(grp => new VisitMonthCount<string,int>(grp.Key, grp.Count())).ToList();
                            string warningGrpStr = "";
                            foreach(VisitMonthCount<string,int> pairVisitGrp in listGroupsOfVisits)
                            {
                                warningGrpStr += "Για την περίοδο υποβολής [" + pairVisitGrp.VisitMonthDate +"] έχετε επιλέξει " + pairVisitGrp.grpNum.ToString() + " επισκέψεις.\n";
                                if (pairVisitGrp.grpNum > 20)
                                {
                                    warningGrpStr += "Ο αριθμός αυτός ξεπερνάει το ημερήσιο όριο επισκέψεων (20).\n";
                                }
                            }

                            // The selection is known to be non-empty at this point, so at least
                            // one group line exists and this confirmation is shown on every export
                            // that gets this far.
                            if(warningGrpStr != "")
                            {
                                MessageBoxResult msRes = MessageBox.Show(warningGrpStr + "Θέλετε να συνεχίσετε;", "Ενημέρωση", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                                if (msRes == MessageBoxResult.Cancel)
                                {
                                    return;
                                }
                            }

                            List<DapiVis> listDapiVis = new List<DapiVis>();
                            var externalSystemRepo = new ExternalSystemRepository(_context);
                            // Mapping rows for the "eDapi" external system; each visit picks the
                            // one whose TypeId and ObjectId match its patient's health fund, and
                            // the mapping's Value decides how the AM is reformatted.
                            var dapiExtMappings = externalSystemRepo.All().Where(m => m.ExternalSystemName == "eDapi");

                            bool isError = false;
                            string errorMsg = "";

                            foreach (Visit visit in listVisits)
                            {
                                var dapiExtMapping = dapiExtMappings.Where(m => m.TypeId == visit.Patient.HelathFund.TypeId && m.ObjectId == visit.Patient.HelathFund.ID).FirstOrDefault();
                                string result = "";

                                string strAM = visit.Patient.AM;
                                // A trailing " 1" to " 4" is removed from the AM; for example
                                // "12345 2" becomes "12345" once the last " 2" is replaced.
                                if (strAM.EndsWith(" 1") || strAM.EndsWith(" 2") || strAM.EndsWith(" 3") || strAM.EndsWith(" 4"))
                                {
                                    string AM_ext = strAM.Substring(strAM.Length - 1, 1);
                                    strAM = Utilities.Utils.ReplaceLastOccurrence(strAM, " " + AM_ext, "");
                                }


                                // For "ΙΚΑ" only the part before the first '/' is kept and padded
                                // to 7 digits. For example, "123/45" becomes "0000123", and
                                // "000012345" is 9 long, so its leading zeros are trimmed to
                                // "12345" and it is padded to "0012345".
                                if (dapiExtMapping != null && dapiExtMapping.Value == "ΙΚΑ")
                                {
                                    string strAMInner = strAM;
                                    if (strAMInner.Contains('/'))
                                    {
                                        strAMInner = strAM.Split('/')[0];
                                    }
                                    if (strAMInner.Length <= 7)
                                    {
                                        strAM = strAMInner.PadLeft(7, '0');
                                    }
                                    else
                                    {
                                        strAM = strAMInner.TrimStart('0').PadLeft(7, '0');
                                    }
                                }
                                else if (dapiExtMapping != null && dapiExtMapping.Value == "ΟΠΑΔ" && strAM.Length < 11)
                                {
                                    strAM = strAM.TrimStart('0').PadLeft(11, '0');
                                }

                                // Uses the first contact's phone. A 7-character number gets "210"
                                // in front, a 10-character number starting with "0" has that 0
                                // replaced by "2" ("0101234567" becomes "2101234567"), and a
                                // 10-character number starting with anything other than 2 or 6
                                // becomes 2101111111.
                                string strTelephone = visit.Patient.PersonalDetail.ContactDetails.Select(c => c.PhoneNumber).FirstOrDefault();
                                if (strTelephone.Length == 7)
                                {
                                    strTelephone = "210" + strTelephone;
                                }
                                else if (strTelephone.Length == 10 && strTelephone.Substring(0, 1) == "0")
                                {
                                    strTelephone = "2" + strTelephone.Substring(1, 9);
                                }
                                else if (strTelephone.Length == 10 && (strTelephone.Substring(0, 1) != "2" && strTelephone.Substring(0, 1) != "6"))
                                {
                                    strTelephone = "2101111111";
                                }

                                DapiVis dvis = new DapiVis();
                                dvis.ID = visit.ID;
                                // The quoted slashes keep '/' as the separator whatever the
                                // current culture's date separator is.
                                dvis.VisitDate = visit.VisitDate.ToString("dd'/'MM'/'yyyy");
                                // The time comes from the first loaded row with the same
                                // VisitNumber, not from visit.VisitDate, so it reflects that row's
                                // EDapyDate.
                                DateTime edapyDate = _visits.Where(vis => vis.V.VisitNumber == visit.VisitNumber).FirstOrDefault().EDapyDate;
                                dvis.VisitTime = edapyDate.ToString("HH:mm");

                                // The same fixed code "MAP" is sent for every visit, whatever the
                                // patient's fund is.
                                dvis.ForeasAsfalisis = "MAP";
                                // Apostrophes in names and address fields are replaced by spaces
                                // before sending.
                                dvis.Eponimo = visit.Patient.PersonalDetail.Surname.Replace("'", " ");
                                dvis.Onoma = visit.Patient.PersonalDetail.Name.Replace("'", " ");
                                dvis.AM = strAM;
                                dvis.AMKA = visit.Patient.PersonalDetail.AMKA;

                                // The street text is read from the contact's StreetNumber
                                // property, while StreetNum below is always sent as ".".
                                dvis.Street = visit.Patient.PersonalDetail.ContactDetails.Select(c => c.StreetNumber).
                                                                        FirstOrDefault().Replace("'", " ");
                                dvis.StreetNum = ".";


                                dvis.PostCode = visit.Patient.PersonalDetail.ContactDetails.Select(c => c.PostCode).
                                                                        FirstOrDefault().Replace("'", " ");

                                dvis.City = visit.Patient.PersonalDetail.ContactDetails.Select(c => c.City).
                                                                        FirstOrDefault().Replace("'", " ");
                                // City names of 20 characters or more are cut to their first 20
                                // characters.
                                if (dvis.City != null && dvis.City.Length >= 20)
                                {
                                    dvis.City = dvis.City.Substring(0, 20);
                                }

                                // Any telephone that is not exactly 10 characters after trimming,
                                // including results of the rules above, is replaced by 2101111111.
                                dvis.Telephone = strTelephone.Trim().Length != 10 ? "2101111111" : strTelephone.Replace("'", " ");
                                dvis.HasPres = visit.Prescriptions.Count() > 0 ? "Ναι" : "Όχι";
                                // HasRef counts referral examinations, not referrals, so a visit
                                // whose referrals have no examinations is sent as "Όχι".
                                dvis.HasRef = visit.Referrals.SelectMany(r => r.ReferralExaminations).Count() > 0 ? "Ναι" : "Όχι";
                                dvis.result = result;
                                // The no-paper flag and its number are read from the selected row
                                // with the same VisitNumber, so edits made in the grid carry into
                                // the record.
                                var vExt = gv.SelectedItems.OfType<VisitExt>().Where(sel => sel.V.VisitNumber == visit.VisitNumber).FirstOrDefault();
                                dvis.NoPhysicalPresence = vExt.EDapyNoPaper;
                                dvis.NoPhysicalPresencePrescNum = vExt.EDapyNoPaperPrescNum;

                                listDapiVis.Add(dvis);
                            }

                            if (!isError)
                            {
                                // Patients who will be sent with the default telephone are listed
                                // in a modal window. Closing it does not cancel; the export
                                // continues afterwards.
                                if (listDapiVis.Where(dv => dv.Telephone == "2101111111").Count() != 0)
                                {
                                    string defaultTelMsg = "Οι παρακάτω ασθενείς θα καταχωρηθούν με τηλέφωνο 2101111111.\n\n";
                                    foreach (DapiVis dv in listDapiVis.Where(d => d.Telephone == "2101111111").ToList())
                                    {
                                        defaultTelMsg += "[AMKA: " + dv.AMKA + "] - " + dv.Eponimo + " " + dv.Onoma + "\n";
                                    }
                                    LogViewerWindow telWindow = new LogViewerWindow();
                                    telWindow.Width = 650;
                                    telWindow.viewerTextBlock.Width = 600;
                                    telWindow.viewerTextBlock.Height = 500;
                                    telWindow.Title = "Καταχώρηση στο ΕΔΑΠΥ.";
                                    telWindow.viewerTextBlock.Text = defaultTelMsg;
                                    telWindow.ShowDialog();
                                }

                                // The credentials and the number of open periods come from the
                                // settings manager; OpenBrowser receives the records together with
                                // DAPI_INSERT_MULTI_VISITS.
                                Operations oper = new Operations()
                                {
                                    externalServicesCmd = new BrowserCommand()
                                    {
                                        username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME_DAPI),
                                        password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD_DAPI),
                                        dapiVisit = listDapiVis,
                                        openPeriodsNum = Utilities.Utils.ConvertStringToInt(MainViewModel._settingsManager.getSetting(SETTINGS_KIND.EDAPI_OPEN_PERIOD_NUM))
                                    },
                                    operation = SyncOperation.DAPI_INSERT_MULTI_VISITS
                                };

                                eDoctor.Common.Utils.OpenBrowser(Application.Current.MainWindow.Content, oper);

                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    LogViewerWindow w = new LogViewerWindow();
                                    w.Title = "Καταχώρηση στο ΕΔΑΠΥ.";
                                    w.viewerTextBlock.Text = " Δεν έγινε καμία εισαγωγή.\n" + errorMsg;
                                    w.ShowDialog();
                                    return;
                                });
                            }
                        }
                   
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the export goes to the "UIPolicy" exception policy and
                        // is then reported with a generic message.
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Δεν ήταν δυνατή αυτή η ενέργεια.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                });

                return _exportVisitsCommand;
            }
        }

        private RelayCommand _SyncVisitsCommand;
        public RelayCommand SyncVisitsCommand
        {
            get
            {
                _SyncVisitsCommand = _SyncVisitsCommand ?? new RelayCommand(() =>
                {
                    try
                    {
                        // The same two app-state checks as the export command, which are needed
                        // before a browser operation can start.
                        if (AppConfigManager.syncWindowIsAlive)
                        {
                            MessageBox.Show("Μια ενέργεια συγχρονισμού με το E-Συνταγογράφηση είναι σε λειτουργία.\nΠρέπει να τερματιστεί για να κάνετε καταχώρηση στο ΔΑΠΥ.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        else if (AppConfigManager.virtualFilesBlockCol.Count() != 0)
                        {
                            MessageBox.Show("Γίνεται αποθήκευση δεδομένων στην βάση.\nΔοκιμάστε αργότερα.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        SyncMonthPromptWindow sMPWin = new SyncMonthPromptWindow();
                        // Anything but an explicit true from the month prompt, such as closing it,
                        // cancels the sync.
                        if (sMPWin.ShowDialog() != true)
                        {
                            return;
                        }
                        var visitRepository = new VisitRepository(_context);
                        // The month comes from the prompt's date picker; if no date is selected,
                        // .Value throws, and the catch below shows the generic error.
                        var listVisits = visitRepository.GetVisitsByMonth(sMPWin.SyncEdapyDateTimePicker.SelectedDate.Value);
                        if (listVisits.Count() == 0)
                        {
                            MessageBox.Show("Δεν υπάρχουν επισκέψεις στην βάση του easymed για αυτόν τον μήνα.\n" +
                                "Θα πρέπει να συγχρονίσετε από το E-Συνταγογράφηση.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        else if (listVisits.Where(v => v.VisitNumber == "").Count() != 0)
                        {
                            MessageBox.Show("Για να επιτραπεί ο συγχρονισμός με το edapi, πρέπει όλες οι επισκέψεις να έχουν αριθμό επίσκεψης.\n" +
                                "Θα πρέπει να συγχρονίσετε επισκέψεις με την Η/Σ.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        else if (listVisits.Where(v => v.PrescriptionsNum == "-1" || v.ReferralsNum == "-1").Count() != 0)
                        {
                            MessageBox.Show("Θα πρέπει πρώτα να συγχρονίσετε επισκέψεις με την Η/Σ.\n(αν έχετε κόψει συνταγές εκτός easymed, πρέπει να μην έχουν την ένδειξη \"προς επεξεργασία\")."
                                + "\nΓια να επιτραπεί ο συγχρονισμός με το edapi, πρέπει ο αριθμός παραπεμπτικών και συνταγών κάτω από κάθε επίσκεψη να συμπίπτει με τις πληροφορίες που υπάρχουν σε κάθε επίσκεψη.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        // Unlike the export, no visit records are sent; the browser operation gets
                        // only the credentials and the chosen month, together with DAPI_SYNC.
                        BrowserCommand bc = new BrowserCommand()
                        {
                            username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME_DAPI),
                            password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD_DAPI),
                            syncDate = sMPWin.SyncEdapyDateTimePicker.SelectedDate.Value
                        };

                        Operations oper = new Operations()
                        {
                            operation = SyncOperation.DAPI_SYNC,
                            externalServicesCmd = bc
                        };

                        eDoctor.Common.Utils.OpenBrowser(Application.Current.MainWindow.Content, oper);
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Δεν ήταν δυνατή αυτή η ενέργεια.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                });

                return _SyncVisitsCommand;
            }
        }

        private RelayCommand<RadGridView> _ExportPdfCommand;
        public RelayCommand<RadGridView> ExportPdfCommand
        {
            get
            {
                // Built once and cached; a null grid does nothing, and errors during PDF creation
                // are handled by "UIPolicy" and then shown.
                return _ExportPdfCommand ?? (_ExportPdfCommand = new RelayCommand<RadGridView>((grdv) =>
                {
                    if (grdv != null)
                    {
                        try
                        {
                            CreatePdfFromGrid creator = new CreatePdfFromGrid(grdv);
                            creator.ExportData();
                        }
                        catch (Exception ex)
                        {
                            ExceptionPolicy.HandleException(ex, "UIPolicy");
                            MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την εκτύπωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }));
            }
        }

        private RelayCommand<RadGridView> _AutoFilterCommand;
        public RelayCommand<RadGridView> AutoFilterCommand
        {
            get
            {
                // Clears all filters, then keeps only rows for today's month and date that have a
                // registered diagnosis, the status title "Ολοκληρωμένη", and RegisteredDapy false.
                // The column keys must match the grid's column names, or the lookup fails and the
                // catch shows an error.
                return _AutoFilterCommand ?? (_AutoFilterCommand = new RelayCommand<RadGridView>((grdv) =>
                {
                    try
                    {
                        clearAllFilters(grdv);
                        Telerik.Windows.Controls.GridViewColumn grdVColumn;
                        IColumnFilterDescriptor columnFilterDescr;

                        grdVColumn = grdv.Columns["VisitMonthDate"];
                        columnFilterDescr = grdVColumn.ColumnFilterDescriptor;
                        // Suspending notifications groups each filter change so the grid is not
                        // refiltered halfway through; Rebind at the end applies the result.
                        columnFilterDescr.SuspendNotifications();
                        columnFilterDescr.DistinctFilter.AddDistinctValue(DateTime.Today.ToString("MM'/'yyyy"));
                        columnFilterDescr.ResumeNotifications();

                        grdVColumn = grdv.Columns["VisitTruncateTime"];
                        columnFilterDescr = grdVColumn.ColumnFilterDescriptor;
                        columnFilterDescr.SuspendNotifications();
                        columnFilterDescr.DistinctFilter.AddDistinctValue(DateTime.Today.ToString("dd'/'MM'/'yyyy"));
                        columnFilterDescr.ResumeNotifications();

                        grdVColumn = grdv.Columns["RegisteredEDiagnosis"];
                        columnFilterDescr = grdVColumn.ColumnFilterDescriptor;
                        columnFilterDescr.SuspendNotifications();
                        columnFilterDescr.DistinctFilter.AddDistinctValue(true);
                        columnFilterDescr.ResumeNotifications();

                        grdVColumn = grdv.Columns["V.Status.Title"];
                        columnFilterDescr = grdVColumn.ColumnFilterDescriptor;
                        columnFilterDescr.SuspendNotifications();
                        columnFilterDescr.DistinctFilter.AddDistinctValue("Ολοκληρωμένη");
                        columnFilterDescr.ResumeNotifications();

                        grdVColumn = grdv.Columns["RegisteredDapy"];
                        columnFilterDescr = grdVColumn.ColumnFilterDescriptor;
                        columnFilterDescr.SuspendNotifications();
                        columnFilterDescr.DistinctFilter.AddDistinctValue(false);
                        columnFilterDescr.ResumeNotifications();

                        grdv.Rebind();
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }));
            }
        }

        private RelayCommand<RadGridView> _ClearAllFiltersCommand;
        public RelayCommand<RadGridView> ClearAllFiltersCommand
        {
            get
            {
                return _ClearAllFiltersCommand ?? (_ClearAllFiltersCommand = new RelayCommand<RadGridView>((grdv) =>
                {
                    try
                    {
                        // Removes all column filters and sorting, then rebinds so the grid shows
                        // every row again.
                        clearAllFilters(grdv);
                        grdv.Rebind();
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }));
            }
        }

        /// <summary>
        /// The context must be an EDoctorContext for the cast to work; its connection is opened
        /// here and then used by the worker started in LoadData.
        /// </summary>
        public override void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            _context = ServiceLocator.Current.GetInstance<IDataContext>();
            ((EDoctorContext)_context).Connection.Open();
            DataLoading = true;
            LoadData();
        }

        /// <summary>
        /// The connection is disposed before the context, and the field is set to null so later
        /// commands cannot reach the disposed context.
        /// </summary>
        public override void OnPageUnLoaded(object sender, RoutedEventArgs e)
        {
            ((EDoctorContext)_context).Connection.Dispose();
            ((IDisposable)_context).Dispose();
            _context = null;
        }

        private void LoadData()
        {
            // The query and projection run on the worker thread, and the results are handed to the
            // UI thread through Dispatcher.Invoke because Visits is bound to the grid.
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                //this is background thread!!!
                var visitRepository = new VisitRepository(_context);
                var data = visitRepository.GetVisitsForSubmition().Select(v => new VisitExt()
                {
                    V = v,
                    VisitTruncateTime = string.Format("{0:dd'/'MM'/'yyyy}", v.VisitDate),
                    EDapyDate = new DateTime(v.VisitDate.Ticks),
                    VisitMonthDate = string.Format("{0:MM'/'yyyy}", v.VisitDate),
                    PatientName = v.Patient.PersonalDetail.Name,
                    PatientSurname = v.Patient.PersonalDetail.Surname,
                    AMKA = v.Patient.PersonalDetail.AMKA,
                    AM = v.Patient.AM,
                    Telephone = v.Patient.PersonalDetail.ContactDetails.First().PhoneNumber,
                    Tameio = v.Patient.HelathFund.Title,
                    RegisteredEDiagnosis = v.IsRegisteredDiagnosis,
                    RegisteredDapy = v.IsRegisteredEDAPY
                }).ToList();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Sorting by date has to come before SetValidDistancesForRegisteredVisits,
                    // because its scan stops at the first visit on another day.
                    Visits = data.OrderBy(vExt=>vExt.V.VisitDate).ToList();

                    VisitExt.SetValidDistancesForRegisteredVisits(Visits);
                    DataLoading = false;
                });
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Clears every column filter and every sort descriptor with notifications suspended; it
        /// does not rebind, so each caller calls Rebind itself.
        /// </summary>
        private void clearAllFilters(RadGridView grdv)
        {
            grdv.FilterDescriptors.SuspendNotifications();
            foreach (var c in grdv.Columns)
            {
                c.ClearFilters();
            }
            grdv.FilterDescriptors.ResumeNotifications();
            grdv.SortDescriptors.SuspendNotifications();
            grdv.SortDescriptors.Clear();
            grdv.SortDescriptors.ResumeNotifications();
        }
    }
}
