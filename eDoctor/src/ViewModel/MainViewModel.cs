/*
 * Runs the main page: its commands move the main window to other views, start syncs with the
 * e-prescription web service and open the support, consumables and licence windows, while its
 * properties feed the budget, RSS, ATC and queue parts of the screen. When the redistributables
 * and the SQLite database are present, the constructor opens the display connections, starts the
 * cross-app-domain service and waits for it. It then starts a long-running consumer of
 * AppConfigManager.virtualFilesBlockCol that sends each sync file to a save method chosen by the
 * file's primaryFileName. syncWithWS starts the web-service runs, and
 * AppConfigManager.syncWindowIsAlive lets only one run at a time while HasDoctor is false. The
 * constructor ends by loading the settings into the static _settingsManager, loading the licence
 * from them and starting a 24-hour licence timer; this order matters because the licence reads the
 * settings. OnPageLoaded does its start-up work only on the first load of the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using CommonServiceLocator;
using Model.DoctorApi.WSEntities;
using Ionic.Zip;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Common;
using System.Timers;
using System.IO;
using Postman;
using Postman.Services;
using System.Xml.Serialization;
using HtmlAgilityPack;
using System.Collections;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Http.Headers;
using Utilities;
using Utilities.Common.Beans;
using iTextSharp.text.pdf;
using static Utilities.AppConfigManager;
using eDoctor.License;
using System.Security.Cryptography;
using static eDoctor.Common.Utils;
using System.Diagnostics;
using System.Reflection;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {
        public static string syntFilePath;
        /// <summary>
        /// If this folder exists, the constructor deletes it together with everything in it; any
        /// failure to delete is ignored.
        /// </summary>
        public static string old_syncDataErrorFolder;
        /// <summary>
        /// The constructor creates this folder when it is missing, so it must be set before the
        /// constructor runs; Directory.CreateDirectory throws on null, and the outer catch would
        /// then skip the rest of the database and service start-up.
        /// </summary>
        public static string syncDataErrorFolder;

        /// <summary>
        /// Set on each first page load: true when version.txt is missing or holds a version other
        /// than the running one.
        /// </summary>
        private static bool showNewVersionNotification;
        private bool bBuildMDSQLFiles;

        public static string dapyFilePath;
        public static eDoctor.Entities.DoctorSessionInfo doctorSessionInfo = new eDoctor.Entities.DoctorSessionInfo();

        /// <summary>
        /// The AMKA of the patient whose record is open; null when none is.
        /// </summary>
        public static string PatientAMKA;

        /// <summary>
        /// Stores the full set of target indices, moves the ATC month back to the first day of the
        /// current month and stamps the refresh label with the current date and time.
        /// </summary>
        public void setAllDoctorTargetIndices(ICollection<DoctorGenericTargetIndex> AllDoctorGenericTargetIndices)
        {
            this._AllDoctorGenericTargetIndices = AllDoctorGenericTargetIndices;
            // Day 1 at midnight of the current month; on the 17th of a month, for example, this
            // gives the 1st of that month.
            this.CurrentATCDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

            this.ATCUpdateText = "Τελευταία ανανέωση : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
        }

        /// <summary>
        /// Has no setter and reads App.license.DaysLeft on every get, so the screen updates only
        /// when TimedLicenseCheck or ShowLicenseActivationWindow raises PropertyChanged for
        /// "LicenseDays".
        /// </summary>
        public int LicenseDays
        {
            get
            {
                int VL = App.license.DaysLeft;
                return VL;
            }
        }

        /// <summary>
        /// The full collection from setAllDoctorTargetIndices; DoctorGenericTargetIndices is the
        /// separate collection that the view binds to.
        /// </summary>
        private ICollection<global::Model.DoctorApi.WSEntities.DoctorGenericTargetIndex> _AllDoctorGenericTargetIndices;

        private string _ATCUpdateText;
        public string ATCUpdateText
        {
            get
            {
                return this._ATCUpdateText;
            }
            set
            {
                this._ATCUpdateText = value;
                this.RaisePropertyChanged("ATCUpdateText");
            }
        }

        private string _QueueLength;
        public string QueueLength
        {
            get
            {
                return this._QueueLength;
            }
            set
            {
                this._QueueLength = value;
                this.RaisePropertyChanged("QueueLength");
            }
        }

        private string _QueueSaveMasterData;
        public string QueueSaveMasterData
        {
            get
            {
                return this._QueueSaveMasterData;
            }
            set
            {
                this._QueueSaveMasterData = value;
                this.RaisePropertyChanged("QueueSaveMasterData");
            }
        }

        /// <summary>
        /// Starts collapsed, so the master-data queue indicator stays hidden until something sets
        /// it to Visible.
        /// </summary>
        private Visibility _QueueMDVisibility = Visibility.Collapsed;
        public Visibility QueueMDVisibility
        {
            get
            {
                return this._QueueMDVisibility;
            }
            set
            {
                this._QueueMDVisibility = value;
                this.RaisePropertyChanged("QueueMDVisibility");
            }
        }

        /// <summary>
        /// Set from the worker threads of the patient and prescription commands, so PropertyChanged
        /// for it can be raised off the UI thread.
        /// </summary>
        private bool _IsBusyLoadingData;

        public bool IsBusyLoadingData
        {
            get
            {
                return this._IsBusyLoadingData;
            }
            set
            {
                this._IsBusyLoadingData = value;
                this.RaisePropertyChanged("IsBusyLoadingData");
            }
        }


        /// <summary>
        /// Static cache of the settings, assigned by InitializeSettingsManager. It stays null if
        /// that call fails on the first start, and the refresh, ATC and sync code call getSetting
        /// on it without checking.
        /// </summary>
        public static eDoctor.Common.SettingsManager _settingsManager;

        private ICollection<DoctorGenericTargetIndex> _doctorGenericTargetIndices;
        public ICollection<DoctorGenericTargetIndex> DoctorGenericTargetIndices
        {
            get
            {
                return this._doctorGenericTargetIndices;
            }
            set
            {
                this._doctorGenericTargetIndices = value;
                this.RaisePropertyChanged("DoctorGenericTargetIndices");
            }
        }

        private RelayCommand _patientSearchCommand;
        public RelayCommand PatientSearchCommand
        {
            get
            {
                // Created on first get and then reused. The command runs on a new thread that sets
                // the busy flag, waits 400 ms and queues the navigation to the patients tab on the
                // dispatcher.
                return _patientSearchCommand
                    ?? (_patientSearchCommand = new RelayCommand(
                    delegate
                    {
                        // This try covers only creating and starting the thread; an exception
                        // inside the thread's body is not caught here.
                        try
                        {
                            Thread InitializeUIThread = new Thread(() =>
                            {
                                this.IsBusyLoadingData = true;
                                App app = Application.Current as App;
                                Thread.Sleep(400);
                                // MainWindow and its NavigationService belong to the UI thread, so
                                // the tab switch and the navigation are queued to the dispatcher
                                // rather than run on this worker thread.
                                Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                                 {
                                     Page vContent = Application.Current.MainWindow.Content as Page;
                                     // vContent is used without a null check, so the main window's
                                     // content must be a Page by the time this runs.
                                     if (app != null)
                                     {
                                         ((WorkingAreaViewModel)app.WorkingAreaView.DataContext).ShowPatientsTab();
                                         // Navigates to the single WorkingAreaView instance kept
                                         // on App, after the patients tab has been selected on its
                                         // view model.
                                         vContent.NavigationService.Navigate(app.WorkingAreaView);
                                     }
                                 });
                                // BeginInvoke returns as soon as the work is queued, so the busy
                                // flag clears right away, possibly before the navigation has run.
                                this.IsBusyLoadingData = false;
                            });
                            InitializeUIThread.Name = "InitializeUI";
                            InitializeUIThread.Start();

                        }
                        catch (Exception e)
                        {

                        }
                    }));
            }
        }

        private RelayCommand _prescriptionUICommand;
        public RelayCommand PrescriptionUICommand
        {
            get
            {
                // Works like PatientSearchCommand: it waits 400 ms on a worker thread and then
                // asks the working area to check its default-searches tab before navigating to it.
                return _prescriptionUICommand
                    ?? (_prescriptionUICommand = new RelayCommand(
                    delegate
                    {
                        try
                        {
                            Thread InitializeUIThread = new Thread(() =>
                            {
                                this.IsBusyLoadingData = true;
                                App app = Application.Current as App;
                                Thread.Sleep(400);
                                Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
                                 {
                                     Page vContent = Application.Current.MainWindow.Content as Page;
                                     if (app != null)
                                     {
                                         ((WorkingAreaViewModel)app.WorkingAreaView.DataContext).CheckForDefaultSearchesTab();
                                         vContent.NavigationService.Navigate(app.WorkingAreaView);

                                     }
                                 });
                                // Cleared as soon as the navigation is queued on the dispatcher,
                                // not when it finishes.
                                this.IsBusyLoadingData = false;
                            });
                            InitializeUIThread.Name = "InitializeUI";
                            InitializeUIThread.Start();

                        }
                        catch (Exception e)
                        {

                        }
                    }));
            }
        }
        private RelayCommand _dapiCommand;
        public RelayCommand DapiCommand
        {
            get
            {
                // Navigates the main window's page to VisitsView.xaml by relative URI, which
                // creates a new page each time.
                return _dapiCommand
                    ?? (_dapiCommand = new RelayCommand(
                    delegate
                    {
                        Page vContent = Application.Current.MainWindow.Content as Page;
                        vContent.NavigationService.Navigate(new Uri("VisitsView.xaml", UriKind.Relative));
                    }));
            }
        }

        private RelayCommand _WorkingAreaCommand;
        public RelayCommand WorkingAreaCommand
        {
            get
            {
                // Navigates to the working-area view kept on App, so the same view and its state
                // are shown again; nothing happens when the current application is not an App.
                return _WorkingAreaCommand
                    ?? (_WorkingAreaCommand = new RelayCommand(
                    delegate
                    {
                        Page vContent = Application.Current.MainWindow.Content as Page;
                        App app = Application.Current as App;
                        if (app != null)
                            vContent.NavigationService.Navigate(app.WorkingAreaView);
                    }));
            }
        }

        private RelayCommand _dapiActsCommand;
        public RelayCommand DapiActsCommand
        {
            get
            {
                // Navigates the main window's page to SearchExaminationsView.xaml by relative URI.
                return _dapiActsCommand
                    ?? (_dapiActsCommand = new RelayCommand(
                    delegate
                    {
                        Page vContent = Application.Current.MainWindow.Content as Page;
                        vContent.NavigationService.Navigate(new Uri("SearchExaminationsView.xaml", UriKind.Relative));
                    }));
            }
        }

        private RelayCommand _refreshCommand_EOBrowser;
        public RelayCommand RefreshCommand_EOBrowser
        {
            get
            {
                // Checks that the e-prescription username and password are stored and then starts
                // a sync in which the user picks the period and the kind of sync.
                return _refreshCommand_EOBrowser
                    ?? (_refreshCommand_EOBrowser = new RelayCommand(
                    delegate
                    {
                        try
                        {
                            string username = _settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                            string password = _settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                            // A blank or whitespace-only username stops the command with an error
                            // box before any web-service call; the password gets the same check
                            // next.
                            if (username.Trim().Equals(""))
                            {
                                MessageBox.Show("Δεν έχετε εισάγει όνομα χρήστη για το E-Συνταγογράφηση.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            else if (password.Trim().Equals(""))
                            {
                                MessageBox.Show("Δεν έχετε εισάγει κωδικό χρήστη για το E-Συνταγογράφηση.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            // With askForPeriod true, the window's choice of sync kind replaces
                            // the operation given here.
                            syncWithWS(true, AlvarelWS_OPERATION.getEOrdersForUser_EOBrowser);
                        }
                        catch (Exception e)
                        {
                            // Also catches exceptions thrown by syncWithWS on this thread, such as
                            // int.Parse failing on the days-back text.
                            ExceptionPolicy.HandleException(e, "UIPolicy");
                            MessageBox.Show("Δεν ήταν δυνατός ο συγχρονισμός με το E-Συνταγογράφηση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                            // Restores HasDoctor, since syncWithWS clears it before it starts its
                            // thread and an exception may prevent the thread from restoring it.
                            this.HasDoctor = true;
                        }
                    }));
            }

        }

        private RelayCommand _doctorRefreshCommand_EOBrowser;
        public RelayCommand DoctorRefreshCommand_EOBrowser
        {
            get
            {
                // Starts a sync of doctor info and prescriptions over the period taken from the
                // settings, without asking the user. It is refused while another sync is running.
                return _doctorRefreshCommand_EOBrowser
                    ?? (_doctorRefreshCommand_EOBrowser = new RelayCommand(
                    delegate
                    {
                        // syncWithWS makes the same check again, so this test only gives the
                        // message earlier.
                        if (AppConfigManager.syncWindowIsAlive)
                            MessageBox.Show("Μια ενέργεια συγχρονισμού είναι σε λειτουργία.\nΠρέπει να τερματιστεί για να συνεχίσετε.", "Ενημέρωση", MessageBoxButton.OK);
                        else
                            syncWithWS(false, AlvarelWS_OPERATION.getDoctorInfo_and_EOsForUser_DoctorBrowser);
                    }));
            }

        }
        private RelayCommand _previousATCMonthCommand;
        public RelayCommand PreviousATCMonthCommand
        {
            get
            {
                // Moves the ATC view back one month through GetPreviousMonth.
                return _previousATCMonthCommand
                    ?? (_previousATCMonthCommand = new RelayCommand(
                    delegate
                    {
                        GetPreviousMonth();
                    }));
            }
        }

        private RelayCommand _nextATCMonthCommand;
        public RelayCommand NextATCMonthCommand
        {
            get
            {
                // Moves the ATC view forward one month through GetNextMonth.
                return _nextATCMonthCommand
                    ?? (_nextATCMonthCommand = new RelayCommand(
                    delegate
                    {
                        GetNextMonth();
                    }));
            }
        }

        private RelayCommand _refreshATCsCommand;
        public RelayCommand RefreshATCsCommand
        {
            get
            {
                // Asks the web service for the doctor's generic target indices with the stored
                // credentials. Unlike the other refresh command, it checks neither for blank
                // credentials nor for a sync already running.
                return _refreshATCsCommand
                    ?? (_refreshATCsCommand = new RelayCommand(
                    delegate
                    {
                        AlvarelWS_CMD vAlvarelWS_CMD = new AlvarelWS_CMD();

                        vAlvarelWS_CMD.ws_docUsername = _settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                        vAlvarelWS_CMD.ws_docPassword = _settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                        vAlvarelWS_CMD.wsOperation = AlvarelWS_OPERATION.getDoctorGenericTargetIndices;

                        // The command object is handed to eDoctor.Common.Utils.callWsForSynt
                        // together with a null and two flags, false and true.
                        eDoctor.Common.Utils.callWsForSynt(vAlvarelWS_CMD, null, false, true);

                    }));
            }
        }

        private RelayCommand _settingsCommand;
        public RelayCommand SettingsCommand
        {
            get
            {
                // Navigates the main window's page to SettingsView.xaml by relative URI.
                return _settingsCommand
                    ?? (_settingsCommand = new RelayCommand(
                    delegate
                    {
                        Page vContent = Application.Current.MainWindow.Content as Page;
                        vContent.NavigationService.Navigate(new Uri("SettingsView.xaml", UriKind.Relative));
                    }));
            }
        }

        private RelayCommand<eDoctor.Common.ManualPage> _helpCommand;
        public RelayCommand<eDoctor.Common.ManualPage> HelpCommand
        {
            get
            {
                // Takes the manual page from the binding's CommandParameter and opens that part of
                // the manual.
                return _helpCommand
                    ?? (_helpCommand = new RelayCommand<eDoctor.Common.ManualPage>(
                  delegate (eDoctor.Common.ManualPage ButtonName)
                  {
                      try
                      {
                          eDoctor.Common.Utils.NavigateToManual(ButtonName);
                      }
                      catch (Exception e)
                      {
                          MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                          // The original exception is wrapped in an ApplicationException, so the
                          // log shows both this message and its cause.
                          ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το άνοιγμα του εγχειριδίου", e), "UIPolicy");
                      }
                  }));
            }
        }

        private RelayCommand _teamviewerSupportCommand;

        public RelayCommand TeamviewerSupportCommand
        {
            get
            {
                // Closes any running TeamViewer after asking first, then starts the Teamviewer.exe
                // that sits in the program's own folder.
                return _teamviewerSupportCommand
                    ?? (_teamviewerSupportCommand = new RelayCommand(
                    delegate
                    {
                        try
                        {
                            // Counts processes by the name "TeamViewer"; any count above zero
                            // leads to the confirmation before any process is killed.
                            if (Utilities.Utils.CountProcessesAlive("TeamViewer") > 0)
                            {

                                ConfirmWindow window = new ConfirmWindow("Έχετε ανοιχτό TeamViewer. Θέλετε να τερματιστεί και να ανοίξει η κατάλληλη έκδοση;", "Επιβεβαίωση", "Όχι", "Ναι");

                                // ShowDialog returns bool?, so both the "No" button and closing
                                // the window give a result that is not true, and the command stops
                                // with TeamViewer left running.
                                if (window.ShowDialog() != true)
                                    return;
                                Utilities.Utils.killProcessIfAlive("TeamViewer");
                            }
                            // Builds the path by text replacement on the assembly path: a program
                            // at C:\App\eDoctor.exe gives C:\App\Teamviewer.exe.
                            string fileName = Assembly.GetExecutingAssembly().Location.Replace("\\eDoctor.exe", "\\Teamviewer.exe");
                            if (System.IO.File.Exists(fileName))
                            {
                                Process.Start(fileName);
                            }
                            else
                            {
                                MessageBox.Show("Δεν βρέθηκε το Alvarel Teamviewer!", "Ενημέρωση", MessageBoxButton.OK);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                            ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το άνοιγμα του Teamviewer", e), "UIPolicy");
                        }
                    }));
            }
        }

        private RelayCommand _medicinesStatisticsCommand;
        public RelayCommand MedicinesStatisticsCommand
        {
            get
            {
                // Navigates the main window's page to MedicinesStatisticsView.xaml by relative
                // URI.
                return _medicinesStatisticsCommand
                    ?? (_medicinesStatisticsCommand = new RelayCommand(
                    delegate
                    {
                        Page vContent = Application.Current.MainWindow.Content as Page;
                        vContent.NavigationService.Navigate(new Uri("MedicinesStatisticsView.xaml", UriKind.Relative));
                    }));
            }
        }

        private RelayCommand _PrescribeOpinionForConsumablesCommand;
        public RelayCommand PrescribeOpinionForConsumablesCommand
        {
            get
            {
                // Created on first get with ??=-style logic and then reused, like the other
                // commands.
                _PrescribeOpinionForConsumablesCommand = _PrescribeOpinionForConsumablesCommand ?? new RelayCommand(
                    delegate
                    {
                        try
                        {
                            // Opens the consumables window modally with an empty string and no
                            // second argument, after setting NavigatedFrom to "MainWindow.xaml".
                            EKPYConsumablesWindow window = new EKPYConsumablesWindow("", null);
                            window.NavigatedFrom = "MainWindow.xaml";
                            if (window.ShowDialog() == true)
                            {
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                            ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με την καταχώρηση αναλωσίμων", e), "UIPolicy");
                        }
                    });
                return _PrescribeOpinionForConsumablesCommand;
            }
        }

        private RelayCommand _ShowEvaluationWindowCommand;
        public RelayCommand ShowEvaluationWindowCommand
        {
            get
            {
                // Opens the licence activation window for the application's single licence object,
                // App.license.
                _ShowEvaluationWindowCommand = _ShowEvaluationWindowCommand ?? new RelayCommand(
                     delegate
                     {
                         ShowLicenseActivationWindow(App.license);
                     });
                return _ShowEvaluationWindowCommand;
            }
        }
        private bool _hasDoctor;

        /// <summary>
        /// False while a web-service sync is running. syncWithWS clears it and its finally sets it
        /// back, and RefreshCommand_EOBrowser's catch also sets it back after a failure.
        /// </summary>
        public bool HasDoctor
        {
            get
            {
                return this._hasDoctor;
            }
            set
            {
                this._hasDoctor = value;
                this.RaisePropertyChanged("HasDoctor");
            }
        }

        private ICollection<DocMonthBudget> _BudgetAlertData;
        public ICollection<DocMonthBudget> BudgetAlertData
        {
            get
            {
                return this._BudgetAlertData;
            }
            set
            {
                this._BudgetAlertData = value;
                this.RaisePropertyChanged("BudgetAlertData");
            }
        }

        private decimal _MonthBudgetLimit;

        public decimal MonthBudgetLimit
        {
            get
            {
                return this._MonthBudgetLimit;
            }
            set
            {
                this._MonthBudgetLimit = value;
                this.RaisePropertyChanged("MonthBudgetLimit");
            }
        }

        private decimal _EstimatedMonthBudgetSpent;
        public decimal EstimatedMonthBudgetSpent
        {
            get
            {
                return this._EstimatedMonthBudgetSpent;
            }
            set
            {
                this._EstimatedMonthBudgetSpent = value;
                this.RaisePropertyChanged("EstimatedMonthBudgetSpent");
            }
        }

        private decimal _MonthBudgetSpent;

        public decimal MonthBudgetSpent
        {
            get
            {
                return this._MonthBudgetSpent;
            }
            set
            {
                this._MonthBudgetSpent = value;
                this.RaisePropertyChanged("MonthBudgetSpent");
            }
        }

        private int _MonthBudgetLimitGridLine;
        public int MonthBudgetLimitGridLine
        {
            get
            {
                return this._MonthBudgetLimitGridLine;
            }
            set
            {
                this._MonthBudgetLimitGridLine = value;
                this.RaisePropertyChanged("MonthBudgetLimitGridLine");
            }
        }

        private int _EstimatedMonthBudgetSpentGridLine;

        public int EstimatedMonthBudgetSpentGridLine
        {
            get
            {
                return this._EstimatedMonthBudgetSpentGridLine;
            }
            set
            {
                this._EstimatedMonthBudgetSpentGridLine = value;
                this.RaisePropertyChanged("EstimatedMonthBudgetSpentGridLine");
            }
        }

        private ICollection<RssSiteData> _RssData;

        public ICollection<RssSiteData> RssData
        {
            get
            {
                return this._RssData;
            }
            set
            {
                this._RssData = value;
                this.RaisePropertyChanged("RssData");
            }
        }

        private int _SelectedRssIndex;

        /// <summary>
        /// Each set, including a set to the same index, starts a new background thread that fetches
        /// the feed for that index. The setter raises no PropertyChanged.
        /// </summary>
        public int SelectedRssIndex
        {
            get
            {
                return this._SelectedRssIndex;
            }
            set
            {
                Thread fetchRss = new Thread(() =>
                {
                    // The thread uses the captured value, not the field, so it fetches the
                    // requested index even though the field is assigned only after the thread
                    // starts.
                    retrieveRssFeeds(value);
                });
                fetchRss.Name = "rssNews";
                // As a background thread it does not keep the process alive when the application
                // exits.
                fetchRss.IsBackground = true;
                fetchRss.Start();
                this._SelectedRssIndex = value;
            }
        }

        private bool _IsRssTabEnabled;

        public bool IsRssTabEnabled
        {
            get
            {
                return this._IsRssTabEnabled;
            }
            set
            {
                this._IsRssTabEnabled = value;
                this.RaisePropertyChanged("IsRssTabEnabled");
            }
        }
        /// <summary>
        /// Starts at day 1 of the current month; setAllDoctorTargetIndices resets it to that value.
        /// </summary>
        private DateTime _currentATCDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        public DateTime CurrentATCDateTime
        {
            get
            {
                return _currentATCDateTime;
            }
            set
            {
                _currentATCDateTime = value;
                this.RaisePropertyChanged("CurrentATCDateTime");
            }
        }
        private bool _previousMonthATCEnabled;
        public bool PreviousMonthATCEnabled
        {
            get
            {
                return _previousMonthATCEnabled;
            }
            set
            {
                _previousMonthATCEnabled = value;
                this.RaisePropertyChanged("PreviousMonthATCEnabled");
            }
        }

        private bool _nextMonthATCEnabled;
        public bool NextMonthATCEnabled
        {
            get
            {
                return _nextMonthATCEnabled;
            }
            set
            {
                _nextMonthATCEnabled = value;
                this.RaisePropertyChanged("NextMonthATCEnabled");
            }
        }

        /// <summary>
        /// Lets OnPageLoaded do its start-up work on the first load only; later page loads return
        /// at once.
        /// </summary>
        private bool _IsFirstTime = true;
        private bool _announcementThreadRunning;
        private bool _silentMasterDataThreadRunning = false;
        private bool _popupNotificationAttempted = false;
        private bool _MobileSyncThreadRunning;
        List<String> RssAnnounced = new List<String>();

        /// <summary>
        /// Start-up runs in stages, and a failure in the database and service stage is logged
        /// without stopping the settings and licence stages that follow.
        /// </summary>
        public MainViewModel()
        {

            try
            {
                // Removes the default key gestures of the Back command, such as Alt+Left and
                // Backspace, so that keys cannot move the navigation service back a page.
                NavigationCommands.BrowseBack.InputGestures.Clear();

                // Casting the resource throws if it is missing; that throw and a false result both
                // skip the whole database, service and consumer setup.
                if ((bool)Application.Current.Resources["HasRedistributablesInstalled"] && DBInstaller.SqlLiteExists())
                {


                    // More than one process with this program's name means another instance is
                    // running. This one then shows a message with its own process id and ends with
                    // exit code -1.
                    if (Utilities.Utils.CountProcessesAlive(Process.GetCurrentProcess().ProcessName) > 1)
                    {
                        string vMessage = "Άλλη μια εφαρμογή alvarel τρέχει.\nΗ παρούσα [" + (Process.GetCurrentProcess().Id).ToString() + "] θα τερματιστεί.";
                        // The message box has a new top-most WinForms form as its owner, so it
                        // shows above other windows even though no WPF window is up yet.
                        System.Windows.Forms.MessageBox.Show(new System.Windows.Forms.Form { TopMost = true }, vMessage);

                        ExceptionPolicy.HandleException(new ApplicationException(vMessage), "UIPolicy");

                        Environment.Exit(-1);
                        return;
                    }

                    App app = Application.Current as App;

                    // This connection and the display-only context are opened here and kept on
                    // App, outside any using block, so they stay open for the rest of the run.
                    app.conToDisplayObj = new System.Data.EntityClient.EntityConnection(EDoctorContext.ConnectionString);
                    app.conToDisplayObj.Open();
                    app.CtxOnlyToDisplayObjs = ServiceLocator.Current.GetInstance<EDoctorContext>();
                    ((System.Data.Objects.ObjectContext)app.CtxOnlyToDisplayObjs).Connection.Open();

                    //Setup telerik localization manager
                    Telerik.Windows.Controls.LocalizationManager.Manager = new CustomLocalizationManager();

                    //Create the directory where we will store the syncronization errors through the program
                    if (!Directory.Exists(syncDataErrorFolder))
                    {
                        // Sync error files are written to this folder, so it is created before any
                        // sync can run.
                        Directory.CreateDirectory(syncDataErrorFolder);
                    }
                    try
                    {
                        if (Directory.Exists(old_syncDataErrorFolder))
                        {
                            // Deleted recursively; the empty catch lets start-up go on if the old
                            // folder cannot be removed.
                            Directory.Delete(old_syncDataErrorFolder, true);
                        }
                    }
                    catch { }

                    //Start the cross app domain communication service
                    ManualResetEvent signal0 = new ManualResetEvent(false);
                    // Starts the cross-app-domain service and its client on a background thread,
                    // which signals only after both have started.
                    var crossAppDomainComServiceThread = new Thread(() =>
                        {
                            try
                            {
                                Microsoft.ServiceModel.Samples.CrossAppDomainComService.startService();
                                Microsoft.ServiceModel.Samples.Client.Start();
                                // Reached only when both starts succeed; on failure the catch ends
                                // the process instead of signalling.
                                signal0.Set();
                            }
                            catch (Exception ex)
                            {
                                ExceptionPolicy.HandleException(ex, "UIPolicy");
                                Environment.Exit(-1);
                            }
                        });
                    crossAppDomainComServiceThread.IsBackground = true;
                    crossAppDomainComServiceThread.Name = "Service: crossAppDomainComServiceThread";
                    crossAppDomainComServiceThread.Start();
                    // Blocks the UI thread until the signal, so nothing below runs before the
                    // service and client are up.
                    signal0.WaitOne();

                    // The consumer task for sync result files. It holds two contexts with open
                    // connections for as long as it runs.
                    Task syntScanner = Task.Factory.StartNew(() =>
                    {
                        IDataContext _dataContext = null;
                        IDataContext _dataContext2 = null;
                        try
                        {
                            _dataContext = ServiceLocator.Current.GetInstance<IDataContext>();
                            ((EDoctorContext)_dataContext).Connection.Open();
                            _dataContext2 = ServiceLocator.Current.GetInstance<IDataContext>();
                            ((EDoctorContext)_dataContext2).Connection.Open();
                            // GetConsumingEnumerable blocks while the collection is empty and ends
                            // only when the collection is marked complete, so the loop normally
                            // lasts for the whole run.
                            foreach (FilesEquivalentBean fileBean in AppConfigManager.virtualFilesBlockCol.GetConsumingEnumerable())
                            {
                                // A save method may dispose a context; the loop then swaps in a
                                // fresh one with an open connection, so every file starts with
                                // usable contexts.
                                if (((EDoctorContext)_dataContext).IsDisposed)
                                {
                                    _dataContext = ServiceLocator.Current.GetInstance<IDataContext>();
                                    ((EDoctorContext)_dataContext).Connection.Open();
                                }
                                // The same replacement for the second context, which the doctor,
                                // patient, referral, visit, master-data and prescription saves
                                // receive.
                                if (((EDoctorContext)_dataContext2).IsDisposed)
                                {
                                    _dataContext2 = ServiceLocator.Current.GetInstance<IDataContext>();
                                    ((EDoctorContext)_dataContext2).Connection.Open();
                                }

                                // Each file has its own try, so a file that fails is logged and
                                // the loop goes on with the next one.
                                try
                                {
                                // The first matching test wins, and the order matters. Names such
                                // as "doctor_pre" must match exactly, while the others only need
                                // to contain their marker. For example, "doctor_pre_2" does not
                                // equal "doctor_pre", and if it holds none of the later markers it
                                // falls through to the prescription save at the end.
                                if (fileBean.primaryFileName.Contains(AppConfigManager.dapyMultiInsertsResultsFileName))
                                {
                                    //Dapies from syntag
                                    saveToDBFromDAPY_multiInserts(fileBean);
                                }
                                else if (fileBean.primaryFileName.Contains(AppConfigManager.dapySyncResultsFileName))
                                {
                                    //Dapy with entityID header
                                    saveToDBFromDAPY_sync(fileBean);

                                }

                                else if (fileBean.primaryFileName == "doctorBudgets_pre")
                                {
                                    // The budget save and the target-index display get only the
                                    // file, not the consumer's contexts.
                                    saveDocBudgetToDBFromSyntag(fileBean);
                                }
                                else if (fileBean.primaryFileName == "doctor_pre")
                                {
                                    saveDoctorToDBFromSyntag(fileBean, _dataContext, _dataContext2);
                                }
                                else if (fileBean.primaryFileName == "doctor_GenericTargetIndices")
                                {
                                    DisplayDoctorGenericTargetIndices(fileBean);
                                }
                                else if (fileBean.primaryFileName == "patient_pre")
                                {
                                    savePatientToDBFromSyntag(fileBean, _dataContext, _dataContext2);
                                }
                                else if (fileBean.primaryFileName.Contains("_ref_pre"))
                                {
                                    saveReferralToDBFromSyntag(fileBean, _dataContext, _dataContext2);
                                }
                                else if (fileBean.primaryFileName.Contains("_visit_pre"))
                                {
                                    saveVisitToDBFromSyntag(fileBean, _dataContext, _dataContext2);
                                }
                                else if (fileBean.primaryFileName.Contains("MasterDataSync"))
                                {
                                    saveMasterDataToDB(fileBean, _dataContext, _dataContext2);
                                }
                                else if (fileBean.primaryFileName.Contains("MasterDataDelay"))
                                {
                                    // Files whose name contains "MasterDataDelay" are passed to
                                    // SkipMasterDataDelay instead of any save method.
                                    SkipMasterDataDelay(fileBean);
                                }
                                else
                                {
                                    // Any name that matches none of the tests above is stored as
                                    // prescriptions.
                                    savePrescriptionToDBFromSyntag(fileBean, _dataContext, _dataContext2);
                                }
                                }
                                catch (Exception fileEx)
                                {
                                    // Per-file errors go to the UI policy log with no message to
                                    // the user, because this runs on a background task.
                                    ExceptionPolicy.HandleException(fileEx, "UIPolicy");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception outside the per-file try, for example while opening a
                            // context, ends the loop and so the task itself.
                            ExceptionPolicy.HandleException(ex, "UIPolicy");
                        }
                        finally
                        {
                            ((EDoctorContext)_dataContext2).Connection.Dispose();
                            // Disposes the connections and then the contexts that the loop last
                            // used, which may be replacements for the ones opened first.
                            if (_dataContext2 != null) _dataContext2.Dispose();

                            ((EDoctorContext)_dataContext).Connection.Dispose();
                            if (_dataContext != null) _dataContext.Dispose();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure in the startup block above is logged, and the settings, licence and
                // timer setup below still runs.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
            // Settings must load first, because InitializeLicense reads its key, timestamp and
            // customer id through _settingsManager.
            InitializeSettingsManager();
            InitializeLicense(_settingsManager, App.license);
            SetupLicenseCheck();

        }

        /// <summary>
        /// Loads the stored settings into the cache that the whole program reads
        /// (_settingsManager).
        /// </summary>
        private void InitializeSettingsManager()
        {
            try
            {
                // The context is disposed at the end of this block, so the settings manager must
                // keep the values it read in Initialize.
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    SettingsManager settingsManager = new SettingsManager();
                    settingsManager.Initialize(context);
                    // Assigned only after Initialize succeeds; on failure the earlier value stays,
                    // which is null on the first start.
                    _settingsManager = settingsManager;
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        /// <summary>
        /// The daily re-check: the licence's expiration date against the time now.
        /// </summary>
        private void TimedLicenseCheck(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread, so the licence update and the PropertyChanged for
            // LicenseDays are raised off the UI thread.
            App.license.UpdateIsActiveAndDaysLeft(DateTime.Now);
            this.RaisePropertyChanged("LicenseDays");
        }

        /// <summary>
        /// Opens the activation window; a key that it activated is stored (key, expiration date,
        /// customer) and the settings cache reloaded.
        /// </summary>
        private void ShowLicenseActivationWindow(eDoctor.License.EMLicense license)
        {
            // The ActivationID is kept so the code can tell whether the window actually activated
            // a new key.
            string activationBefore = license.ActivationID;
            LicenseActivationWindow window = new LicenseActivationWindow(license);
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
            // An ActivationID that is empty, or the same as before, means nothing changed, so
            // nothing is saved and LicenseDays is not raised.
            if (string.IsNullOrEmpty(license.ActivationID) || license.ActivationID == activationBefore)
            {
                return;
            }
            try
            {
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)context).Connection.Open();
                    SettingRepository settingRepository = new SettingRepository(context);
                    // The key, the expiration date and the customer id overwrite existing settings
                    // rows, so those rows must already exist for the three codes.
                    settingRepository.GetSettingByCode(SettingsCode.LICENSE_KEY).Value = license.Key;
                    // The "s" format (yyyy-MM-ddTHH:mm:ss) does not depend on culture, so
                    // InitializeLicense's DateTime.TryParse can read it back.
                    settingRepository.GetSettingByCode(SettingsCode.LICENSE_TIMESTAMP).Value = license.ExpirationDate.ToString("s");
                    settingRepository.GetSettingByCode(SettingsCode.CUSTOMER_ID).Value = license.CustomerID;
                    context.Save();
                    // Reloads the cache so that later getSetting calls see the new licence values.
                    _settingsManager.Initialize(context);
                    ((EDoctorContext)context).Connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Δεν ήταν δυνατή η αποθήκευση της άδειας χρήσης.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Raised even when saving failed, because the licence object in memory already holds
            // the new activation.
            this.RaisePropertyChanged("LicenseDays");
        }

        /// <summary>
        /// Brings the doctor's documents of a period from the e-prescription service into the
        /// database. With askForPeriod the user picks the period (starting from fromDate and
        /// toDate when given) and the kind of sync, visits or prescriptions only; otherwise the
        /// period is fromDate to toDate, or the days before today of the settings FROM_DAYS_SYNC
        /// and TO_DAYS_SYNC. The results come back as sync files to the queue that the
        /// constructor's consumer stores; the progress goes to the progress bars of App.
        /// </summary>
        public void syncWithWS(bool askForPeriod, AlvarelWS_OPERATION operation, Dictionary<string, object> browserData = null, DateTime? fromDate = null, DateTime? toDate = null)
        {
            // Only one sync may run at a time; the flag is set below and cleared in the worker's
            // finally.
            if (AppConfigManager.syncWindowIsAlive)
            {
                MessageBox.Show("Μια ενέργεια συγχρονισμού είναι σε λειτουργία.\nΠρέπει να τερματιστεί για να συνεχίσετε.", "Ενημέρωση", MessageBoxButton.OK);
                return;
            }
            if (askForPeriod)
            {
                // The window opens with the given dates, which may be null.
                SyncDaysPromptWindow window = new SyncDaysPromptWindow(fromDate, toDate);
                if (window.ShowDialog() != true)
                {
                    return;
                }
                // In days-back mode, the text "30" gives today minus 30 days through today. A
                // non-numeric text makes int.Parse throw to the caller.
                if (window.rbt1.IsChecked == true)
                {
                    fromDate = DateTime.Today.AddDays(-int.Parse(window.DaysBackFromTodayTextBox.Text));
                    toDate = DateTime.Today;
                }
                else
                {
                    // The pickers' dates are nullable, and fromDate.Value and toDate.Value below
                    // need both dates to be set.
                    fromDate = window.FromDateTimePicker.SelectedDate;
                    toDate = window.ToDateTimePicker.SelectedDate;
                }
                // The window's choice of sync kind replaces the operation passed in.
                operation = window.converOldSyncTypeToNew();
            }
            else if (fromDate == null || toDate == null)
            {
                // If either date is missing, both dates are replaced. With FROM_DAYS_SYNC "10" and
                // TO_DAYS_SYNC "0", the sync runs from today minus 10 days through today.
                fromDate = DateTime.Today.AddDays(-Utilities.Utils.ConvertStringToInt(_settingsManager.getSetting(SETTINGS_KIND.FROM_DAYS_SYNC)));
                toDate = DateTime.Today.AddDays(-Utilities.Utils.ConvertStringToInt(_settingsManager.getSetting(SETTINGS_KIND.TO_DAYS_SYNC)));
            }

            AlvarelWS_CMD wsCmd = eDoctor.Common.Utils.NewCommand(operation, this);
            // Both dates go to the service as yyyy-MM-dd strings.
            wsCmd.data["fromDate"] = fromDate.Value.ToString("yyyy-MM-dd");
            wsCmd.data["toDate"] = toDate.Value.ToString("yyyy-MM-dd");
            // The browser's entries are merged after the dates, so a "fromDate" or "toDate" key
            // here overrides the dates set above.
            if (browserData != null)
            {
                foreach (var item in browserData)
                {
                    wsCmd.data[item.Key] = item.Value;
                }
            }
            // The master-data values are merged last and override any key of the same name set
            // before.
            foreach (var item in getSyncMDValues())
            {
                wsCmd.data[item.Key] = item.Value;
            }
            // Passed by ref, so this call can replace wsCmd itself, not just change its contents.
            createBridgeCmdObj_forWS(ref wsCmd);

            // The doctor-dependent parts of the screen wait for the sync.
            this.HasDoctor = false;
            // Set on the calling thread before the worker starts, so a second call made at once
            // already sees a sync running.
            AppConfigManager.syncWindowIsAlive = true;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // runOperation blocks this worker thread until the run ends. Its callback
                    // reports the current and total counts of visits, prescriptions, referrals and
                    // master data.
                    WsResponseToUI response = AlvarelWS.runOperation(wsCmd, (int currentVisitNum, int totalVisits, int currentPrescriptionNum, int totalPrescriptions, int currentReferralNum, int totalReferrals, int currentMasterDato, int totalMasterData) =>
                    {
                        // The progress bars belong to the UI thread, so each update is queued to
                        // the dispatcher without waiting for it.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            App app = Application.Current as App;
                            app.VisitProgressBarLabel = (totalVisits == 0) ? "[0/0]" : "[" + currentVisitNum + "/" + totalVisits + "]";
                            // Integer percent: 7 of 20 gives 35, and 1 of 3 gives 33. A total of 0
                            // shows "[0/0]" and 0 instead of dividing by zero.
                            app.VisitProgressBarValue = (totalVisits == 0) ? 0 : ((currentVisitNum * 100) / totalVisits);
                            app.PrescriptionProgressBarLabel = (totalPrescriptions == 0) ? "[0/0]" : "[" + currentPrescriptionNum + "/" + totalPrescriptions + "]";
                            app.PrescriptionProgressBarValue = (totalPrescriptions == 0) ? 0 : ((currentPrescriptionNum * 100) / totalPrescriptions);
                            app.ReferralProgressBarLabel = (totalReferrals == 0) ? "[0/0]" : "[" + currentReferralNum + "/" + totalReferrals + "]";
                            app.ReferralProgressBarValue = (totalReferrals == 0) ? 0 : ((currentReferralNum * 100) / totalReferrals);
                            app.MasterDataProgressBarLabel = (totalMasterData == 0) ? "[0/0]" : "[" + currentMasterDato + "/" + totalMasterData + "]";
                            app.MasterDataProgressBarValue = (totalMasterData == 0) ? 0 : ((currentMasterDato * 100) / totalMasterData);
                        }));
                    });
                    if (response.hasError())
                    {
                        // Invoke waits until the user closes the error box, so the flag is cleared
                        // in the finally only after that.
                        Application.Current.Dispatcher.Invoke(() => MessageBox.Show(response.getUserMsg(), "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error));
                    }
                }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                }
                finally
                {
                    // Runs on success, error and exception alike, so the sync lock and the
                    // doctor-dependent parts of the screen are always released.
                    AppConfigManager.syncWindowIsAlive = false;
                    this.HasDoctor = true;
                }
            });
            thread.Name = "automation:WsSync";
            // The thread runs in a single-threaded apartment, which any WPF or COM object created
            // on it needs.
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive on exit, so a sync still
            // running is cut off when the application closes.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The first time the main page loads, the work of the session starts: the timers of the
        /// notifications and of the silent master-data sync, the RSS tab, the vendor's popups,
        /// the caller-ID export, the usage statistics, the VAT number and the budget of the month.
        /// </summary>
        public override void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Page loads after the first return here, so the threads and timers below start only
            // once.
            if (!_IsFirstTime)
            {
                return;
            }
            _IsFirstTime = false;
            try
            {
                // Needs the same preconditions as the constructor's database setup; without them
                // none of the start-up work below runs.
                if (!(bool)Application.Current.Resources["HasRedistributablesInstalled"] || !DBInstaller.SqlLiteExists())
                {
                    return;
                }
                // A version that has not run here before shows its note with the news.
                string versionFile = Path.Combine(Path.GetDirectoryName(AppConfigManager.DBFILE_PATH), "version.txt");
                string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
                // True when version.txt is missing or its text differs from the running version.
                // The file is rewritten every time, so only the first start of a new version sets
                // the flag.
                showNewVersionNotification = !File.Exists(versionFile) || File.ReadAllText(versionFile) != version;
                File.WriteAllText(versionFile, version);

                // Runs before the budget load and the timers, outside the context that they use.
                SetVATNumberIfEmpty();
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    // The month's bounds: day 1, and day 1 of the next month minus one day, which
                    // in a 30-day month gives day 30.
                    DateTime thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    LoadDocBudgetData(thisMonth, thisMonth.AddMonths(1).AddDays(-1), context);
                    // Uses the same context as the budget load; the context is disposed when the
                    // block ends.
                    ShowNewFeatures(context);
                }
                // Assigning the property to its current value starts the first RSS fetch through
                // the setter.
                SelectedRssIndex = _SelectedRssIndex;
                CreateAnnouncementThread();
                CreateSilentMasterDataThread();
                ShowPopupNotification();
                SetupMobile();
                // Statistics are sent on a background thread only while App's HasInfoAuthLogRun
                // flag is false.
                if (!((App)Application.Current).HasInfoAuthLogRun)
                {
                    Thread statistics = new Thread(SendStatsAndUpdateHasInfoAuthLogRun);
                    statistics.Name = "statistics";
                    statistics.IsBackground = true;
                    statistics.Start();
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        /// <summary>
        /// The page of the new features that ships with the program (Assets) is shown once for each
        /// version of it, which is kept as VersionNumOfNewFeatureDisplayedLast; a ShowNewFeature
        /// lookup titled "false" turns it off.
        /// </summary>
        private static void ShowNewFeatures(IDataContext context)
        {
            string version = BrowserWindow.getNewFeatureFileVersioning();
            LookupRepository repository = new LookupRepository(context);
            LookUp shownLast = repository.GetFirstLookupByType(LookupType.VersionNumOfNewFeatureDisplayedLast);
            if (version == "0.0.0.0" || (shownLast != null && shownLast.Title == version) || repository.GetLookupByTitle(LookupType.ShowNewFeature, "false") != null)
                return;
            // The modal window is shown before the version is recorded, so if showing it throws,
            // the page will be shown again next time.
            new BrowserWindow(BrowserWindow.ACTION.SHOW_NEW_FEATURE, null).ShowDialog();
            // Reuses the stored lookup when there is one and otherwise gets or creates it. Title
            // and Description both take the version, and Title is what the check above compares.
            shownLast = shownLast ?? eDoctor.Common.Utils.GetOrCreateLookup(LookupType.VersionNumOfNewFeatureDisplayedLast, version, context);
            shownLast.Title = shownLast.Description = version;
            context.Save();
        }

        private void SetupLicenseCheck()
        {

            // 24 hours is 86,400,000 ms, the interval of the repeating licence check.
            double licenseCheckIntervalLengthInMs = TimeSpan.FromHours(24).TotalMilliseconds;
            // AutoReset true makes the Elapsed handler run every 24 hours, not just once.
            System.Timers.Timer _timer = new System.Timers.Timer() { Interval = licenseCheckIntervalLengthInMs, AutoReset = true };
            _timer.Elapsed += TimedLicenseCheck;
            _timer.Start();
        }
        /// <summary>
        /// Loads the locally stored license key, expiration timestamp and customer id into the license
        /// and updates its active state and days left.
        /// </summary>
        /// <param name="settingsManager"></param>
        /// <param name="license"></param>
        public void InitializeLicense(eDoctor.Common.SettingsManager settingsManager, eDoctor.License.EMLicense license)
        {
            try
            {
                string licenseKey = settingsManager.getSetting(SettingsCode.LICENSE_KEY);
                // With no stored key the licence is left as it is: no expiration date, no customer
                // id and no update of its days left.
                if (string.IsNullOrEmpty(licenseKey))
                {
                    return;
                }
                license.SetLicenseKey(licenseKey);

                string licenseTimestamp = settingsManager.getSetting(SettingsCode.LICENSE_TIMESTAMP);
                DateTime licenseTimestampDate;

                // A timestamp that is missing or cannot be parsed gives an expiration 14 minutes
                // after now.
                if (!DateTime.TryParse(licenseTimestamp, out licenseTimestampDate))
                {
                    licenseTimestampDate = DateTime.Now.AddMinutes(14);
                }

                license.SetExpirationDate(licenseTimestampDate);
                // Days left and active state are worked out against the current time, after the
                // key and expiration date are set.
                license.UpdateIsActiveAndDaysLeft(DateTime.Now);
                string customerID = settingsManager.getSetting(SettingsCode.CUSTOMER_ID);
                license.SetCustomerID(customerID);
            }
            catch (Exception ex)
            {
                // Errors are logged only, and the licence keeps whatever was set before the
                // failure.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }

        }

    }
}
