/*
 * Code-behind for the main page: it defines keyboard shortcuts for opening the trace log and for
 * toggling logging and beta mode, exposes a monthly visit counter for binding, and decides whether
 * the application may close. The constructor stores server credentials on a first portable run and
 * adds the shortcut gestures. The Loaded handler then attaches the shortcut bindings to the
 * hosting window and hooks that window's Closing event, each guarded by a static App flag, and
 * reads the visit count from the database. The Closing handler asks for confirmation while sync or
 * export work is still running. The remaining handlers open hyperlinks and colour grid cells.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using CommonServiceLocator;
using System.Data.Entity;

using eDoctor.Common;
using eDoctor.Repositories;
using eDoctor.Common.Controls;
using Model.DoctorApi.WSEntities;
using eDoctor.Model;

using eDoctor.Common.MobileExport;


namespace eDoctor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : PageBase, INotifyPropertyChanged
    {

        /// <summary>
        /// The commands and their bindings are static, so every instance of the page shares them
        /// and the gestures added in ShortCutInitialization.
        /// </summary>
        public static RoutedCommand traceKeyShortcutCommand = new RoutedCommand();
        private static readonly CommandBinding traceCommandBinding = new CommandBinding(traceKeyShortcutCommand, (s, args) =>
        {
            // The log path is built by stripping the executable name from the assembly location,
            // e.g. C:\App\eDoctor.exe gives C:\App\trace.log; the match is case-sensitive.
            Process.Start("notepad.exe", string.Format("{0}\\{1}", Assembly.GetExecutingAssembly().Location.Replace(@"\eDoctor.exe", ""), "trace.log"));
        }
        );

        public static RoutedCommand LogCallToggleShortcutCommand = new RoutedCommand();
        private static readonly CommandBinding LogCallToggleCommandBinding = new CommandBinding(LogCallToggleShortcutCommand, (s, args) =>
        {
            // The message box reports the value read after the toggle, so it shows the new state.
            Utilities.AppConfigManager.ToggleLog();
            System.Windows.MessageBox.Show( "Call Logger enabled: " + Utilities.AppConfigManager.LogCalls );
        }
        );

        public static RoutedCommand SyncDataErrorLogToggleShortcutCommand = new RoutedCommand();
        private static readonly CommandBinding SyncDataErrorLogCommandBinding = new CommandBinding(SyncDataErrorLogToggleShortcutCommand, (s, args) =>
        {
            Utilities.AppConfigManager.ToggleErrorLog();
            System.Windows.MessageBox.Show( "Sync Error Logger enabled: " + Utilities.AppConfigManager.moveLeftOvers );
        }
        );

        public static RoutedCommand ActivateBetaShortcutCommand = new RoutedCommand();
        private static readonly CommandBinding BetaCommandBinding = new CommandBinding(ActivateBetaShortcutCommand, (s, args) =>
        {
            // The setting must be exactly the string "true" to switch the user to non-beta; any
            // other value, including a missing key, switches to beta, so the shortcut flips
            // between the two.
            if ( System.Configuration.ConfigurationManager.AppSettings[ "BetaTester" ] == "true" )
                BetaTestingManager.Set_NonBeta_User(true, "easymed MyHealth");
            else
                BetaTestingManager.Set_Beta_User(true, "easymed MyHealth");
        }
        );

        private string _EDapyCurrentMonth;
        /// <summary>
        /// Raises PropertyChanged on every set, so bound text refreshes after Loaded recomputes the
        /// count.
        /// </summary>
        public string EDapyCurrentMonth
        {
            get { return _EDapyCurrentMonth; }
            set
            {
                _EDapyCurrentMonth = value;
                RaisePropertyChanged("EDapyCurrentMonth");
            }
        }


        /// <summary>
        /// Gestures are Ctrl+Shift+L for the trace log, Ctrl+Shift+Q for beta, and Ctrl+Alt+Shift+L
        /// and Ctrl+Alt+Shift+S for the two log toggles; they take effect only after Loaded
        /// attaches the bindings to a window.
        /// </summary>
        private void ShortCutInitialization()
        {
            traceKeyShortcutCommand.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Control | ModifierKeys.Shift));
            ActivateBetaShortcutCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control | ModifierKeys.Shift));
            LogCallToggleShortcutCommand.InputGestures.Add( new KeyGesture( Key.L, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift ) );
            SyncDataErrorLogToggleShortcutCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift));
        }
        
        public MainWindow()
        {
            InitializeComponent();

            this.WindowTitle = "easymed v" + Assembly.GetEntryAssembly().GetName().Version;
            App currentApp = Application.Current as App;

        

            // Only on the first run of a portable install are credentials saved and the splash
            // screen closed; closing the last window then shuts the app down.
            if (App.isFirstRun == true)
            {
                if (App.IsPortable == true)
                {
                    // An "admin" server username is never copied into the settings.
                    if (currentApp.ServerUsername !=  "admin"  )
                        SavePassword_Username(currentApp.ServerPassword, currentApp.ServerUsername);

                    currentApp.spashScreen.Close();
                    currentApp.SetShutdownModeOnLastWindowClose();
                    
                }
            }

            ShortCutInitialization();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

        }

        /// <summary>
        /// The password setting is always overwritten, but the username is written only when the
        /// stored one is null or empty, so a user-entered name is kept. Failures are logged through
        /// the "UIPolicy" exception policy and reported in a message box, not rethrown.
        /// </summary>
        private void SavePassword_Username(string password, string username)
        {
            try
            {
                using (IDataContext ctx = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)ctx).Connection.Open();
                    SettingRepository settingRepository = new SettingRepository(ctx);
                    Setting settingPassword = settingRepository.GetSettingByCode(SettingsCode.PasswordInESyntagografisi);

                    settingPassword.Value = password;

                    Setting settingUsername = settingRepository.GetSettingByCode(SettingsCode.UserNameInESyntagografisi);

                    if (String.IsNullOrEmpty(settingUsername.Value) == true)
                        settingUsername.Value = username;

                    ctx.Save();
                    ((EDoctorContext)ctx).Connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατα την αποθήκευση του usename και password.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {

            // Bindings go on the hosting window because the page itself is not the top-level
            // window; clearing the flag keeps later loads of the page from repeating this.
            if ( App.isFirstRun == true  )
            {

                Window window = Window.GetWindow(this); 
                BindCommandsToTopWindow( window , new List<CommandBinding>() { traceCommandBinding, BetaCommandBinding, LogCallToggleCommandBinding, SyncDataErrorLogCommandBinding } );

                App.isFirstRun = false;
            }


            try
            {
                if (Application.Current.MainWindow == null)
                {
                    this.WindowTitle = "easymed v" + Assembly.GetEntryAssembly().GetName().Version;
                }
                else
                {
                    // Copies the existing window title onto the page so the displayed title stays
                    // the same when the page is loaded again.
                    this.WindowTitle = string.Format(Application.Current.MainWindow.Title);

                    // The App flag ensures the Closing handler is attached only once, even when
                    // Loaded runs many times.
                    if (App.runCodeForMainWindow_ClosingEvent == true)
                    {
                        Application.Current.MainWindow.Closing += MainWindow_Closing;
                        App.runCodeForMainWindow_ClosingEvent = false;
                    }
                }


                // Without the database or the required redistributables the counter and banner are
                // skipped, but the page still loads.
                if (DBInstaller.SqlLiteExists() == false)
                    return;

                if ((bool)Application.Current.Resources["HasRedistributablesInstalled"] == false)
                    return;

                using (IDataContext ctx = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)ctx).Connection.Open();
                    VisitRepository visitRepository = new VisitRepository(ctx);

                    // The text is the current month name followed by the month's registered-visit
                    // count over a fixed 200, e.g. a count of 37 ends in "37/200".
                    EDapyCurrentMonth = $"eΔΑΠΥ {DateTime.Now.ToString("MMMM")} {visitRepository.GetRegisteredToEDapyVisitCount(DateTime.Now)}/200";

                    ((EDoctorContext)ctx).Connection.Dispose();
                }

                if (BannerControl.Isloaded() == false)
                    BannerControl.LoadBanner(App.license.CustomerID, BANNER_TYPE.BIG);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο λάθος." + ex.Message, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);

                // Any failure while loading is logged, shown, and then ends the process with code
                // -1.
                Environment.Exit(-1);
            }

        }

        private void BindCommandsToTopWindow(Window topWindow, List<CommandBinding> commands)
        {
            if (topWindow == null)
                return;
            
            
            foreach (CommandBinding binding in commands)
            {
                // The Contains check avoids adding a binding that is already present, so a
                // repeated call does not duplicate shortcuts.
                if (topWindow.CommandBindings.Contains(binding) == false)
                    topWindow.CommandBindings.Add(binding);
            }

        }

        /// <summary>
        /// The three checks run in order and only the first that applies asks the user; Yes lets
        /// the window close and No cancels. When none applies, closing goes ahead.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Used in case the eSyntagografisi are pending to finish
            int countSynWith_eSyntaGogi = Utilities.AppConfigManager.virtualFilesBlockCol.Count();


            // Checking to see if we have to shut down the app, 
            // or continue on what we are doing at the moment.
            if (Utilities.AppConfigManager.syncWindowIsAlive == true)
            {
                if (System.Windows.MessageBox.Show("Μια ενέργεια συγχρονισμού με το E-Συνταγογράφηση είναι σε λειτουργία.\nΘέλετε να κλείσετε την εφαρμογή;", "Τερματισμός", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    e.Cancel = false;
                else
                    e.Cancel = true;

                return;
            }

            // This branch is reached only when no sync window is open and pending items remain;
            // the count is taken before the checks.
            if (Utilities.AppConfigManager.syncWindowIsAlive == false && countSynWith_eSyntaGogi != 0)
            {
                if (System.Windows.MessageBox.Show("Γίνεται αποθήκευση " + countSynWith_eSyntaGogi.ToString() + " δεδομένων του E-Συνταγογράφηση στην βάση της εφαρμογής.\nΘέλετε να κλείσετε την εφαρμογή;", "Τερματισμός", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    e.Cancel = false;
                else
                    e.Cancel = true;

                return;
            }

            if ( DataExporter.MobileExportThreadsRunnning() == true )
            {
                if (System.Windows.MessageBox.Show("Γίνεται εξαγωγή δεδομένων για τo Easymed Caller ID.\nΑν κλείσετε την εφαρμογή, το αρχείο εξαγωγής ενδέχεται να περιέχει ελλιπή δεδομένα.\nΘέλετε να κλείσετε την εφαρμογή;", "Τερματισμός", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    e.Cancel = false;
                else
                    e.Cancel = true;

                return;
            }

            e.Cancel = false;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }


        #endregion

        private void TeamViewer_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Unlike Hyperlink_RequestNavigate, exceptions from Process.Start are not caught here.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void gvDoctorGenericTargetIndices_CellLoaded(object sender, Telerik.Windows.Controls.GridView.CellEventArgs e)
        {


            try
            {

                if (!(e.Cell is Telerik.Windows.Controls.GridView.GridViewCell))
                    return;

                // Only columns whose header starts with this prefix get the target comparison;
                // every other cell is reset to black, so recycled cells do not keep a red colour.
                if (e.Cell.Column.Header.ToString().StartsWith("Τρέχ") == true)
                {
                    DoctorGenericTargetIndex doctorGenericTargetIndex = ((DoctorGenericTargetIndex)e.Cell.ParentRow.Item);
                    // Red marks a value below target, e.g. 40 against a target of 50; a value
                    // equal to the target, such as 50, stays black.
                    if (doctorGenericTargetIndex.CurrentPercentage < doctorGenericTargetIndex.GenericTargetIndex.TargetIndex)
                        e.Cell.Foreground = System.Windows.Media.Brushes.Red;
                    else
                        e.Cell.Foreground = System.Windows.Media.Brushes.Black;

                }
                else
                {
                    e.Cell.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("Black");
                }

            }
            catch (Exception ex)
            {
                // Errors such as a failed cast of the row item are logged only, leaving the cell's
                // colour unchanged.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }

        }

        public void TerminateApp()
        {
            // Ends the process at once with code -1 instead of closing the windows normally.
            Environment.Exit(-1);
        }
    }
}
