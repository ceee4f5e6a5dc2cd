/*
 * Backs the settings page by loading every stored Setting into a fresh data context each time the
 * page loads, keeping a snapshot of their values and filling the grid collection with the
 * credential and tax settings. Edits change those same Setting objects, whether they come from the
 * grid, from the string indexer or from the wrapper properties built on it. SaveCommand writes the
 * context, retakes the snapshot that SettingsChanged compares against, and reinitialises the
 * shared settings manager. The page must be loaded before saving, because unloading disposes the
 * context, and a null context disables the command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using eDoctor.Common;
using eDoctor.Model;
using eDoctor.Repositories;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;

namespace eDoctor.ViewModel
{
    /// <summary>
    /// The settings screen: the stored settings, edited in place while the page is open and
    /// saved with SaveCommand; the checks of the e-prescription, e-DAPY and myDATA credentials.
    /// A setting is also reached by its SettingsCode name through the indexer, for the screen's
    /// bindings.
    /// </summary>
    public class SettingsViewModel : NavigationViewModel, ISettings
    {
        public const string ProsvasisProvider = "Prosvasis Go";
        public const string OtherProvider = "Άλλος πάροχος";

        /// <summary>
        /// The settings shown in the grid: the credentials of the services and the doctor's tax
        /// data.
        /// </summary>
        private static readonly SettingsCode[] GridSettings =
        {
            SettingsCode.USERNAME, SettingsCode.PASSWORD, SettingsCode.EASYMED_LOGIN_PIN, SettingsCode.USERNAME_DAPI, SettingsCode.PASSWORD_DAPI,
            SettingsCode.MYDATA_AADE_USERID, SettingsCode.MYDATA_SUBSCRIPTION_KEY, SettingsCode.MYDATA_SERIES, SettingsCode.MYDATA_BRANCH_NUM,
            SettingsCode.VAT_NUMBER, SettingsCode.TIMOLOGIO_AADE_USERNAME, SettingsCode.TIMOLOGIO_AADE_AFM, SettingsCode.TIMOLOGIO_AADE_SUBKEY,
            SettingsCode.VIVA_WALLET_MERCHANT_ID
        };

        private IDataContext _context;
        /// <summary>
        /// Starts empty, so before the first page load the indexer reads null and its setter
        /// changes nothing.
        /// </summary>
        private IList<Setting> _allSettings = new List<Setting>();
        /// <summary>
        /// Values as last loaded or saved, keyed by Setting.ID. SettingsChanged compares the
        /// current values against this snapshot.
        /// </summary>
        private Dictionary<long, string> _savedValues = new Dictionary<long, string>();
        private string _certifiedProvider = ProsvasisProvider;

        /// <summary>
        /// The PIN box of the caller-ID export (a PasswordBox cannot be bound).
        /// </summary>
        public PasswordBox passboxMobile;

        /// <summary>
        /// Created once, so the grid's binding keeps the same instance; OnPageLoaded clears and
        /// refills it rather than replacing it.
        /// </summary>
        public ObservableCollection<Setting> Settings { get; private set; }

        public string[] CertifiedProviders
        {
            // A new two-item array is built on every read.
            get { return new[] { ProsvasisProvider, OtherProvider }; }
        }

        public string CertifiedProvider
        {
            get { return _certifiedProvider; }
            set { _certifiedProvider = value; RaisePropertyChanged("CertifiedProvider"); }
        }

        /// <summary>
        /// Looks the setting up by its SettingsCode name through Find. A name with no matching
        /// stored setting reads as null, and writing to it is silently ignored.
        /// </summary>
        public string this[string settingsCode]
        {
            get
            {
                Setting setting = Find(settingsCode);
                return setting == null ? null : setting.Value;
            }
            set
            {
                Setting setting = Find(settingsCode);
                if (setting != null)
                {
                    setting.Value = value;
                    // "Item[]" is the name WPF listens on for indexer bindings, so every this[...]
                    // binding re-reads its value.
                    RaisePropertyChanged("Item[]");
                }
            }
        }

        /// <summary>
        /// The caller-ID export to a file ("NAI"/"OXI"), stored in MOBILE_EXPORT_ENABLED_FLAG.
        /// </summary>
        public string MobileExportInFile
        {
            // Only the exact text "true" counts as on, so a missing setting (null) shows "OXI".
            // The setter stores "true" only for "NAI" and "false" for any other value.
            get { return this["MOBILE_EXPORT_ENABLED_FLAG"] == "true" ? "NAI" : "OXI"; }
            set { this["MOBILE_EXPORT_ENABLED_FLAG"] = value == "NAI" ? "true" : "false"; RaisePropertyChanged("MobileExportInFile"); }
        }

        public string CertifiedProviderLink
        {
            // Null is turned into "" so the provider check in OnPageLoaded can compare against ""
            // alone.
            get { return this["CERTIFIED_PROVIDER_LINK"] ?? ""; }
            set { this["CERTIFIED_PROVIDER_LINK"] = value; RaisePropertyChanged("CertifiedProviderLink"); }
        }

        public string CertifiedProviderEmail
        {
            get { return this["CERTIFIED_PROVIDER_EMAIL"] ?? ""; }
            set { this["CERTIFIED_PROVIDER_EMAIL"] = value; RaisePropertyChanged("CertifiedProviderEmail"); }
        }

        public Setting CertifiedProviderPassword
        {
            // Returns the Setting object itself rather than its value, or null when no such
            // setting is stored.
            get { return Find("CERTIFIED_PROVIDER_PASSWORD"); }
        }

        /// <summary>
        /// The attachments' folder; empty stands for the folder beside the program.
        /// </summary>
        public string AttachmentsFolder
        {
            get { return this["ATTACHMENTS_FOLDER"]; }
            set { this["ATTACHMENTS_FOLDER"] = value; RaisePropertyChanged("AttachmentsFolder"); }
        }

        public SettingsViewModel()
        {
            // Only the collection is made here; all data is read in OnPageLoaded.
            Settings = new ObservableCollection<Setting>();
        }

        public override void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Each load gets its own context, which OnPageUnLoaded disposes. The settings read
            // below are the ones SaveCommand later saves through this context.
            _context = ServiceLocator.Current.GetInstance<IDataContext>();
            _allSettings = new SettingRepository(_context).All();
            _savedValues = _allSettings.ToDictionary(s => s.ID, s => s.Value);
            Settings.Clear();
            foreach (SettingsCode code in GridSettings)
            {
                // The grid follows the order of GridSettings. Codes with no stored row are
                // skipped, so the grid can hold fewer rows than GridSettings lists.
                Setting setting = _allSettings.FirstOrDefault(s => s.Code == (long)code);
                if (setting != null)
                {
                    Settings.Add(setting);
                }
            }
            // An empty link or the default sign-in link selects ProsvasisProvider; any other link
            // selects OtherProvider, which turns on CanShowExtraProviderFields.
            CertifiedProvider = CertifiedProviderLink == "" || CertifiedProviderLink == "https://go.s1cloud.net/login" ? ProsvasisProvider : OtherProvider;
            if (passboxMobile != null)
            {
                // The PIN is copied in by hand because a PasswordBox cannot be bound; a missing
                // setting shows an empty box.
                passboxMobile.Password = this["MOBILE_EXPORT_PASSWORD"] ?? "";
            }
            // An empty property name tells the bindings that every property changed, so the
            // wrappers and indexer bindings refresh after the reload.
            RaisePropertyChanged("");
        }

        public override void OnPageUnLoaded(object sender, RoutedEventArgs e)
        {
            // After this the context is null, which disables SaveCommand until the page loads
            // again.
            _context.Dispose();
            _context = null;
        }

        public bool CanShowExtraProviderFields()
        {
            return CertifiedProvider == OtherProvider;
        }

        public void UpdateMobilePassword(string password)
        {
            // Goes through the indexer, so it has no effect if the MOBILE_EXPORT_PASSWORD row is
            // not stored.
            this["MOBILE_EXPORT_PASSWORD"] = password;
        }

        /// <summary>
        /// Whether a setting was changed since the page loaded or was last saved.
        /// </summary>
        public bool SettingsChanged()
        {
            string saved;
            // A setting missing from the snapshot counts as changed. Null and "" are treated as
            // equal, so a value going from null to "" is not a change.
            return _allSettings.Any(s => !_savedValues.TryGetValue(s.ID, out saved) || (saved ?? "") != (s.Value ?? ""));
        }

        /// <summary>
        /// The settings may be saved: a PIN for the login when the PIN is switched on, and a file
        /// and a PIN of at least 4 characters for the caller-ID export when it is switched on.
        /// </summary>
        public bool IsValidForSave()
        {
            // The login PIN is checked first and the method stops at the first failure, so only
            // one warning is shown at a time.
            if (this["EASYMED_LOGIN_FLAG_PIN"] == "true" && string.IsNullOrEmpty(this["EASYMED_LOGIN_PIN"]))
            {
                MessageBox.Show("Δώστε το PIN της σύνδεσης ή απενεργοποιήστε το.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // For example, with the export on, a file set and the PIN "123", the length is 3,
            // which is less than 4, so saving is refused. A null PIN counts as length 0.
            if (this["MOBILE_EXPORT_ENABLED_FLAG"] == "true" && (string.IsNullOrEmpty(this["MOBILE_EXPORT_FILENAME"]) || (this["MOBILE_EXPORT_PASSWORD"] ?? "").Length < 4))
            {
                MessageBox.Show("Για την εξαγωγή σε αρχείο χρειάζονται το αρχείο συγχρονισμού και PIN τουλάχιστον 4 χαρακτήρων.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        private RelayCommand _saveCommand;
        public RelayCommand SaveCommand
        {
            get
            {
                // The command is built once and cached; its CanExecute only asks whether the
                // page's context is open.
                return _saveCommand ?? (_saveCommand = new RelayCommand(() =>
                {
                    try
                    {
                        // Saves the edits made to the Setting objects that were read through this
                        // context.
                        _context.Save();
                        // Retaking the snapshot makes SettingsChanged report false until the next
                        // edit.
                        _savedValues = _allSettings.ToDictionary(s => s.ID, s => s.Value);
                        using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                        {
                            // The shared settings manager is reloaded from a separate, short-lived
                            // context, so the rest of the program reads the saved values.
                            MainViewModel._settingsManager.Initialize(context);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is passed to the "UIPolicy" exception policy and then reported
                        // to the user. In that case the snapshot is not retaken, so the edits
                        // still count as changed.
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Δεν ήταν δυνατή η αποθήκευση των ρυθμίσεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }, () => _context != null));
            }
        }

        private RelayCommand _ePrescriptionValidateUser;
        public RelayCommand ePrescriptionValidateUser
        {
            get
            {
                return _ePrescriptionValidateUser ?? (_ePrescriptionValidateUser = new RelayCommand(() =>
                {
                    // The command is sent with the doctor's username and password as currently
                    // edited, even if they have not been saved.
                    AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                    cmd.ws_docUsername = this["USERNAME"];
                    cmd.ws_docPassword = this["PASSWORD"];
                    cmd.wsOperation = AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN;
                    // The command carries this view model so that the result can be handed back to
                    // it.
                    cmd.data["WSCaller"] = this;
                    // RunWS hands the answer back to EPrescriptionPassValidated.
                    Utilities.Utils.CallAsync(state => Utils.RunWS((AlvarelWS_CMD)state, true, false), cmd);
                }, () => !string.IsNullOrEmpty(this["USERNAME"]) && !string.IsNullOrEmpty(this["PASSWORD"])));
            }
        }

        /// <summary>
        /// The e-DAPY credentials are checked on the portal's sign-in page, opened in the browser.
        /// </summary>
        private RelayCommand _EOPYYValidateUser;
        public RelayCommand EOPYYValidateUser
        {
            get
            {
                return _EOPYYValidateUser ?? (_EOPYYValidateUser = new RelayCommand(() =>
                {
                    Process.Start(System.Configuration.ConfigurationManager.AppSettings["EDapyPortalUrl"] + "/faces/login.xhtml");
                }, () => !string.IsNullOrEmpty(this["USERNAME_DAPI"]) && !string.IsNullOrEmpty(this["PASSWORD_DAPI"])));
            }
        }

        private RelayCommand _myDATAValidateUser;
        public RelayCommand myDATAValidateUser
        {
            get
            {
                // Can run only when both the AADE user ID and the subscription key are filled in.
                return _myDATAValidateUser ?? (_myDATAValidateUser = new RelayCommand(() =>
                {
                    AlvarelWS_CMD_MyDATA cmd = new AlvarelWS_CMD_MyDATA();
                    cmd.ws_docAadeUserID = this["MYDATA_AADE_USERID"];
                    cmd.ws_docSubscriptionKey = this["MYDATA_SUBSCRIPTION_KEY"];
                    cmd.wsOperation = AlvarelWS_OPERATION.WS_OPERATION_MYDATA_WRONG_LOGIN;
                    cmd.data["WSCaller"] = this;
                    // Called directly, not through Utilities.Utils.CallAsync as the e-prescription
                    // check is.
                    Utils.callWsMyDATA(cmd, false);
                }, () => !string.IsNullOrEmpty(this["MYDATA_AADE_USERID"]) && !string.IsNullOrEmpty(this["MYDATA_SUBSCRIPTION_KEY"])));
            }
        }

        private RelayCommand _openAttachmentsFolderCommand;
        public RelayCommand OpenAttachmentsFolderCommand
        {
            get
            {
                return _openAttachmentsFolderCommand ?? (_openAttachmentsFolderCommand = new RelayCommand(() =>
                {
                    // Opens the folder held by the shared settings manager, so a folder edited
                    // here takes effect only after SaveCommand.
                    Process.Start(MainViewModel._settingsManager.getSetting(SETTINGS_KIND.ATTACHMENTS_FOLDER));
                }));
            }
        }

        private RelayCommand _resetAttachmentsFolderCommand;
        public RelayCommand ResetAttachmentsFolderCommand
        {
            get
            {
                // An empty value selects the folder beside the program, as described for
                // AttachmentsFolder.
                return _resetAttachmentsFolderCommand ?? (_resetAttachmentsFolderCommand = new RelayCommand(() => AttachmentsFolder = ""));
            }
        }

        public void myDATAPassValidated(bool bValidationResult)
        {
            ShowValidation("myDATA", bValidationResult);
        }

        public void EPrescriptionPassValidated(bool bValidationResult)
        {
            ShowValidation("Ηλεκτρονικής Συνταγογράφησης", bValidationResult);
        }

        private static void ShowValidation(string service, bool valid)
        {
            // The service name is put into the same message. A correct result shows an information
            // icon and a wrong one a warning icon.
            if (valid)
                MessageBox.Show("Τα στοιχεία σύνδεσης " + service + " είναι σωστά.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show("Τα στοιχεία σύνδεσης " + service + " δεν είναι σωστά.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private Setting Find(string settingsCode)
        {
            SettingsCode code;
            // Enum.TryParse matches the enum's member names case-sensitively, so "USERNAME" finds
            // SettingsCode.USERNAME but "username" gives null.
            if (!Enum.TryParse(settingsCode, out code))
                return null;
            // The setting is matched by the enum value cast to long against Setting.Code. If no
            // row has that code, the result is null.
            return _allSettings.FirstOrDefault(s => s.Code == (long)code);
        }
    }
}
