using System;
using System.ComponentModel;
using System.Configuration;
using System.Data.EntityClient;
using System.IO;
using System.Linq;
using System.Windows;
using eDoctor.Common;
using eDoctor.Common.ApiManager;
using eDoctor.Forms;
using eDoctor.License;
using eDoctor.Model;
using eDoctor.Repositories;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Utilities;

namespace eDoctor
{
    /// <summary>
    /// The program's start, and the state that its windows share.
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        /// <summary>
        /// The licence; MainViewModel loads it from the stored settings.
        /// </summary>
        public static EMLicense license;

        /// <summary>
        /// True until the main page has loaded once.
        /// </summary>
        public static bool isFirstRun = true;

        /// <summary>
        /// True until the main window's Closing handler is attached.
        /// </summary>
        public static bool runCodeForMainWindow_ClosingEvent = true;

        /// <summary>
        /// The portable build (appSetting IsPortable): its user signs in at the start, and the key
        /// of its database comes from that sign-in.
        /// </summary>
        public static bool IsPortable;

        /// <summary>
        /// The connection and context through which the pages show data; opened by MainViewModel.
        /// </summary>
        public EntityConnection conToDisplayObj;
        public EDoctorContext CtxOnlyToDisplayObjs;

        /// <summary>
        /// The splash screen of the portable build, shown until the main window is up.
        /// </summary>
        public SpashScreenCustom spashScreen;

        /// <summary>
        /// The credentials of the portable sign-in.
        /// </summary>
        public string ServerUsername { get; set; }
        public string ServerPassword { get; set; }

        // The caller-ID export (settings MOBILE_EXPORT_*).
        public bool CallerIDExportEnabled { get; set; }
        public string CallerIDExportFilename { get; set; }
        public string CallerIDExportPassword { get; set; }
        public string CallerIDExportIosUsername { get; set; }
        public bool CallerIDExportIsIos { get; set; }
        public int CallerIDIosHasRun { get; set; }
        public bool IsTestingCallerIDIos { get; set; }

        /// <summary>
        /// Whether the usage statistics were sent in this session.
        /// </summary>
        public bool HasInfoAuthLogRun { get; set; }

        // The parameters of the e-prescription service (SearchApplicationParameters).
        public int MaxMedsPerPrescription { get; set; }
        public string AcceptablePercentageWithCommercialName { get; set; }
        public bool AllowConsumableTreatment { get; set; }
        public bool EnableNoPaperPrescription { get; set; }
        public bool EnableNoPaperExpres { get; set; }
        public bool EnforceNoPaperPrescription { get; set; }
        public bool EnforceNoPaperExpres { get; set; }
        public bool EnablePrintButton { get; set; }
        public bool EnablePrintButtonExpres { get; set; }
        public bool EnableAllergyCheck { get; set; }
        public bool EnableExamIndicatorResults { get; set; }
        public bool EnablePrescriptionOverrides { get; set; }
        public bool EnableDHPCMessages { get; set; }
        public bool EnableExaminationFilters { get; set; }

        /// <summary>
        /// The last receipt exported to a file.
        /// </summary>
        public string ReceiptPathFile { get; set; }

        // The progress of a sync, as the main page shows it.
        private string visitProgressBarLabel, prescriptionProgressBarLabel, referralProgressBarLabel, masterDataProgressBarLabel;
        private double visitProgressBarValue, prescriptionProgressBarValue, referralProgressBarValue, masterDataProgressBarValue;
        public string VisitProgressBarLabel { get { return visitProgressBarLabel; } set { visitProgressBarLabel = value; RaisePropertyChanged("VisitProgressBarLabel"); } }
        public double VisitProgressBarValue { get { return visitProgressBarValue; } set { visitProgressBarValue = value; RaisePropertyChanged("VisitProgressBarValue"); } }
        public string PrescriptionProgressBarLabel { get { return prescriptionProgressBarLabel; } set { prescriptionProgressBarLabel = value; RaisePropertyChanged("PrescriptionProgressBarLabel"); } }
        public double PrescriptionProgressBarValue { get { return prescriptionProgressBarValue; } set { prescriptionProgressBarValue = value; RaisePropertyChanged("PrescriptionProgressBarValue"); } }
        public string ReferralProgressBarLabel { get { return referralProgressBarLabel; } set { referralProgressBarLabel = value; RaisePropertyChanged("ReferralProgressBarLabel"); } }
        public double ReferralProgressBarValue { get { return referralProgressBarValue; } set { referralProgressBarValue = value; RaisePropertyChanged("ReferralProgressBarValue"); } }
        public string MasterDataProgressBarLabel { get { return masterDataProgressBarLabel; } set { masterDataProgressBarLabel = value; RaisePropertyChanged("MasterDataProgressBarLabel"); } }
        public double MasterDataProgressBarValue { get { return masterDataProgressBarValue; } set { masterDataProgressBarValue = value; RaisePropertyChanged("MasterDataProgressBarValue"); } }

        // The busy indicators: the global one blocks the window during a service call, the local
        // one a page during a long export.
        private string busyIndicatorMessage, busyIndicatorLocalMessage;
        private bool isBusyIndicatorGlobalFlag, isBusyIndicatorLocalFlag;
        public string BusyIndicatorMessage { get { return busyIndicatorMessage; } set { busyIndicatorMessage = value; RaisePropertyChanged("BusyIndicatorMessage"); } }
        public string BusyIndicatorLocalMessage { get { return busyIndicatorLocalMessage; } set { busyIndicatorLocalMessage = value; RaisePropertyChanged("BusyIndicatorLocalMessage"); } }
        public bool IsBusyIndicatorGlobalFlag { get { return isBusyIndicatorGlobalFlag; } set { isBusyIndicatorGlobalFlag = value; RaisePropertyChanged("IsBusyIndicatorGlobalFlag"); } }
        public bool IsBusyIndicatorLocalFlag { get { return isBusyIndicatorLocalFlag; } set { isBusyIndicatorLocalFlag = value; RaisePropertyChanged("IsBusyIndicatorLocalFlag"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// The steps of the start that name the view models and the working area
        /// (App.ViewModels.cs, App.WorkingArea.cs).
        /// </summary>
        partial void AddLocator();
        partial void SetMainViewModelFolders(string dataFolder);
        partial void CreateWorkingAreaView();

        /// <summary>
        /// The start, before the main page (StartupUri) opens: the view-model locator, the
        /// folders, the portable sign-in, the database (created or migrated), the PIN gate and the
        /// shared working area. Until the main window is up, closing a dialog must not end the
        /// program.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            AddLocator();

            IsPortable = Utilities.Utils.ConvertStringToBoolean(ConfigurationManager.AppSettings["IsPortable"]);
            license = new EMLicense();
            isFirstRun = true;
            runCodeForMainWindow_ClosingEvent = true;

            // The database file of the settings (DBFILE_PATH) sets the data folder.
            string dataFolder = Path.GetDirectoryName(AppConfigManager.DBFILE_PATH);
            SetMainViewModelFolders(dataFolder);

            if (IsPortable)
            {
                spashScreen = new SpashScreenCustom();
                spashScreen.Show();
                // Gives the key of the portable database; refused sign-ins end the program.
                PortableManager.PortableAuth();
            }

            try
            {
                DBInstaller.CreateOrUpgradeDatabase(dataFolder + Path.DirectorySeparatorChar);
            }
            catch (DllNotFoundException ex)
            {
                // SQLite's native library (and the runtime it needs) is missing: the program runs
                // without its database.
                Resources["HasRedistributablesInstalled"] = false;
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Λείπουν βιβλιοθήκες που χρειάζεται η βάση δεδομένων της εφαρμογής.\nΠαρακαλώ εγκαταστήστε τις και ξεκινήστε ξανά την εφαρμογή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Δεν ήταν δυνατό να ανοίξει η βάση δεδομένων της εφαρμογής.\nΗ εφαρμογή θα τερματιστεί.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(-1);
            }

            if ((bool)Resources["HasRedistributablesInstalled"])
            {
                using (EDoctorContext context = new EDoctorContext())
                {
                    SettingsManager settings = new SettingsManager();
                    settings.Initialize(context);
                    Resources["HasDoctor"] = new DoctorRepository(context).GetPage(0, 1).Any();
                    if (!PinGate(settings))
                        Environment.Exit(0);
                    ShowTermsAndConditions(context);
                }
            }

            CreateWorkingAreaView();

            if (!IsPortable)
                SetShutdownModeOnLastWindowClose();
        }

        /// <summary>
        /// When the PIN is switched on (setting EASYMED_LOGIN_FLAG_PIN "true"), asks for it until it
        /// matches the stored EASYMED_LOGIN_PIN; false when the user gives up.
        /// </summary>
        private static bool PinGate(SettingsManager settings)
        {
            if (settings.getSetting(SettingsCode.EASYMED_LOGIN_FLAG_PIN) != "true")
                return true;
            string pin = settings.getSetting(SettingsCode.EASYMED_LOGIN_PIN) ?? "";
            while (true)
            {
                PinPromptWindow window = new PinPromptWindow();
                if (window.ShowDialog() != true)
                    return false;
                if (window.PINPasswordBox.Password == pin)
                    return true;
                MessageBox.Show("Λάθος PIN.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The terms of use are shown at each start until the doctor accepts them; the acceptance is
        /// kept as the ShowTermsAndConditions lookup titled "false".
        /// </summary>
        private static void ShowTermsAndConditions(IDataContext context)
        {
            if (new LookupRepository(context).GetLookupByTitle(LookupType.ShowTermsAndConditions, "false") != null)
                return;
            if (new BrowserWindow(BrowserWindow.ACTION.SHOW_TERMS_AND_CONDITIONS, null).ShowDialog() == true)
                eDoctor.Common.Utils.GetOrCreateLookup(LookupType.ShowTermsAndConditions, "false", context);
        }

        /// <summary>
        /// Called once the main window is up (portable build): from now on closing the last window
        /// ends the program.
        /// </summary>
        public void SetShutdownModeOnLastWindowClose()
        {
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }
    }
}
