/*
 * Keeps an in-memory copy of the settings table so that reading a setting does not need the
 * database. Initialize must run first: it fills the cached list once from a SettingRepository over
 * the caller's data context. After that, every read scans the list and compares each Setting's
 * Code with an enum value cast to long, then returns the first match's Value or null. There are
 * two public lookups: getSetting(SettingsCode) reads any code directly, while
 * getSetting(SETTINGS_KIND) goes through a switch to a private getter for each setting.
 * getCompleteSetting returns the whole cached Setting, and UpdateReceiptReasonings and
 * ClearAllSettings change the cached list in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using eDoctor.Model;
using eDoctor.Repositories;

namespace eDoctor.Common
{
    /// <summary>
    /// Loads and caches all settings. Usefull in order to not open the DB
    /// when we want to retrieve a setting value.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Caches all the settings loaded by the dataContext
        /// </summary>
        private IList<Setting> _settings;

        /// <summary>
        /// Ctor
        /// </summary>
        public SettingsManager()
        {
        }

        /// <summary>
        /// Initializes the settings from the DB using a dataContext
        /// </summary>
        /// <param name="dataContext">The dataContext to open the DB transaction</param>
        public void Initialize(IDataContext dataContext)
        {
            // The repository is a local used only for this one load and is not kept, so later
            // reads never reach the database through it.
            var repository = new SettingRepository(dataContext);
            // Replaces the cached list reference with whatever All() returns, so calling
            // Initialize again loads a fresh list, including after ClearAllSettings. Until this
            // runs, _settings is null: the LINQ lookups then throw ArgumentNullException, while
            // getCompleteSetting returns null.
            _settings = repository.All();
        }

        /// <summary>
        /// Clears all loaded settings.
        /// </summary>
        public void ClearAllSettings()
        {
            // Empties the existing list in place rather than setting it to null. Later lookups
            // therefore find no match and return null instead of throwing, and
            // getAttachmentsFolder falls back to its default path. Only Initialize fills the list
            // again. Called before Initialize, this throws NullReferenceException because
            // _settings is still null.
            _settings.Clear();
        }

        /// <summary>
        /// Generic function that returns the value of a setting. Pass a settingsCode
        /// enum member.
        /// </summary>
        /// <param name="settingsCode">The setting to lookup</param>
        /// <returns>The value or null</returns>
        public string getSetting(SettingsCode settingsCode)
        {
            // Scans the cache in order, casting the enum member to its long underlying value and
            // comparing it with Setting.Code. If several cached entries share a code, the first in
            // list order wins; if none match, FirstOrDefault yields null. For example, with
            // entries coded 5 and 7, asking for the member whose value is 7 returns that entry's
            // Value, and asking for 9 returns null.
            return _settings.Where(s => s.Code == (long)settingsCode).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Maps each SETTINGS_KIND member to the private getter that reads a matching SettingsCode.
        /// The two enums are separate types, so a kind can only be read here if it has a case
        /// below. Values come back as the raw stored strings; flags, numbers and serialized data
        /// are not parsed here.
        /// </summary>
        public string getSetting(SETTINGS_KIND setting)
        {
            switch (setting)
            {
                case SETTINGS_KIND.USERNAME:
                    return getUsername();
                case SETTINGS_KIND.PASSWORD:
                    return getPassword();
                case SETTINGS_KIND.USERNAME_DAPI:
                    return getDapiUsername();
                case SETTINGS_KIND.PASSWORD_DAPI:
                    return getDapiPassword();
                case SETTINGS_KIND.EOBROWSER_DISABLE_GPU_FLAG:
                    return getΕoBrowserDisableGPUFlag();
                case SETTINGS_KIND.ENABLE_NEW_API_FLAG:
                    return getEnableNewAPIFlag();
                case SETTINGS_KIND.PRESCRIPTION_COMMENT_TEXT:
                    return getPrescriptionsCommentText();
                case SETTINGS_KIND.EDAPI_OPEN_PERIOD_NUM:
                    return getEdapiOpenPeriodNum();
                case SETTINGS_KIND.FROM_DAYS_SYNC:
                    return getFromDaysSync();
                case SETTINGS_KIND.TO_DAYS_SYNC:
                    return getToDaysSync();
                case SETTINGS_KIND.SERIAL_NUMBER:
                    return getSerialNumber();
                case SETTINGS_KIND.DOCTORCONTACTDETAILS:
                    return getDoctorContactDetails();
                // Both ALVAREL kinds read the codes named EASYMED_LOGIN_PIN and
                // EASYMED_LOGIN_FLAG_PIN, so for this pair the kind name and the stored code name
                // differ.
                case SETTINGS_KIND.ALVAREL_LOGIN_PIN:
                    return getEasymedLoginPIN();
                case SETTINGS_KIND.ALVAREL_LOGIN_FLAG_PIN:
                    return getEasymedLoginFlagPIN();
                case SETTINGS_KIND.RECEIPT_NUMBER_FOR_EOPYY:
                    return getReceiptNumberForEopyy();
                case SETTINGS_KIND.RECEIPT_SIGNATURE_FOR_EOPYY:
                    return getReceiptSignatureForEopyy();
                case SETTINGS_KIND.RECEIPT_DESCRIPTION_FOR_EOPYY:
                    return getReceiptDescriptionForEopyy();
                case SETTINGS_KIND.RECEIPT_PRICE_FOR_EOPYY:
                    return getReceiptPriceForEopyy();
                case SETTINGS_KIND.RECEIPT_NUMBER_FOR_PATIENT:
                    return getReceiptNumberForPatient();
                case SETTINGS_KIND.PATIENT_TEMPLATE:
                    return getPatientTemplate();
                case SETTINGS_KIND.COPY_ICD10_IN_REFREASON_FLAG:
                    return getCopyICD10InRefReasonFlag();
                case SETTINGS_KIND.DOCTOR_CONTACT_INFO:
                    return getDoctorContactInfo();
                case SETTINGS_KIND.AUTOMATIC_DISEASE_SELECTION:
                    return getAutomaticDiseaseSelection();
                case SETTINGS_KIND.LICENSE_KEY:
                    return getLicenseKey();
                case SETTINGS_KIND.LAST_POPUP_CODE_ID:
                    return getLastPopupCodeID();
                case SETTINGS_KIND.MOBILE_EXPORT_ENABLED_FLAG:
                    return getMobileExportEnabled();
                case SETTINGS_KIND.MOBILE_EXPORT_FILENAME:
                    return getMobileExportFilename();
                case SETTINGS_KIND.MOBILE_EXPORT_SYNC_DAYS:
                    return getMobileExportSyncDays();
                case SETTINGS_KIND.MOBILE_EXPORT_PASSWORD:
                    return getMobileExportPassword();
                case SETTINGS_KIND.NO_PAPER_SEND_AUTOMATIC:
                    return getNoPaperSendAutomatic();
                case SETTINGS_KIND.MYDATA_AADE_USERID:
                    return getMyDATAAadeUserID();
                case SETTINGS_KIND.MYDATA_SUBSCRIPTION_KEY:
                    return getMyDATASubscriptionKey();
                case SETTINGS_KIND.MYDATA_SERIES:
                    return getMyDATASeries();
                case SETTINGS_KIND.MYDATA_PRESELECTED_SEND:
                    return getMyDATAPreselectedSend();
                // The receipt numbers for every series come back as one stored string; splitting
                // it by series is left to the caller.
                case SETTINGS_KIND.RECEIPT_NUMBERS_BY_SERIES:
                    return getReceiptNumbersForAllSeries();
                case SETTINGS_KIND.MYDATA_BRANCH_NUM:
                    return getMyDATABranchNum();
                case SETTINGS_KIND.TIMOLOGIO_AADE_USERNAME:
                    return getTimologia_AADE_Username();
                case SETTINGS_KIND.TIMOLOGIO_AADE_AFM:
                    return getTimologia_AADE_AFM();
                case SETTINGS_KIND.TIMOLOGIO_AADE_SUBKEY:
                    return getTimologia_AADE_SubKey();
                case SETTINGS_KIND.VAT_NUMBER:
                    return getVATNumber();
                case SETTINGS_KIND.MOBILE_EXPORT_PHONE_TYPE:
                    return getMobileExportPhoneType();
                case SETTINGS_KIND.MOBILE_EXPORT_IOS_USERNAME:
                    return getMobileExportIosUsername();
                case SETTINGS_KIND.RECEIPT_ASK_IF_DIFFERENT_BRANCH:
                    return getReceiptAskIfDifferentBranch();
                case SETTINGS_KIND.VIVA_WALLET_MERCHANT_ID:
                    return getVivaWalletMerchantID();
                // The kind is LAST_SHOWN_BANNER_INDEX, and the getter reads the SettingsCode of
                // the same name even though its own name drops "Index".
                case SETTINGS_KIND.LAST_SHOWN_BANNER_INDEX:
                    return getLastShownBanner();
                case SETTINGS_KIND.PDF_VIEW_OPTION:
                    return getPDFViewOption();
                case SETTINGS_KIND.REDIRECTION_BUTTONS_VISIBILITY:
                    return getRedirectionButtonsVisibility();
                // This is the only case with a default: a missing or empty stored folder is
                // replaced by a path next to the executing assembly, so this case never returns
                // null or an empty string.
                case SETTINGS_KIND.ATTACHMENTS_FOLDER:
                    return getAttachmentsFolder();
                case SETTINGS_KIND.PRINT_DOUBLE_RECEIPT:
                    return getPrintDoubleReceipt();
                case SETTINGS_KIND.AUTO_ICD10_ACTIVE_SUBSTANCES_RELATION:
                    return getAutoICD10sActiveSubstancesRelations();
                case SETTINGS_KIND.OPEN_BROWSER_IN_TAB:
                    return getOpenBrowserInTab();
                case SETTINGS_KIND.RECEIPT_REASONINGS:
                    return getReceiptReasonings();
                case SETTINGS_KIND.CERTIFIED_PROVIDER_LINK:
                    return getCertifiedProviderLink();
                case SETTINGS_KIND.CERTIFIED_PROVIDER_EMAIL:
                    return getCertifiedProviderEmail();
                case SETTINGS_KIND.CERTIFIED_PROVIDER_PASSWORD:
                    return getCertifiedProviderPassword();
                // Any SETTINGS_KIND member without a case above returns an empty string. Callers
                // can tell this apart from a listed setting that is absent from the cache, which
                // yields null.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the entire Setting object - not just its value
        /// </summary>
        /// <param name="settingsCode">The setting code to lookup</param>
        /// <returns>The setting</returns>
        public Setting getCompleteSetting(SettingsCode settingsCode)
        {
            // Guards against a call before Initialize, returning null where the LINQ-based lookups
            // would throw.
            if (_settings == null) return null;

            // Uses the same first-match rule as getSetting(SettingsCode): the loop returns the
            // earliest cached entry whose Code equals the enum's long value, and null when none
            // does or the list has been cleared.
            foreach (Setting s in _settings)
            {
                if (s.Code == (long)settingsCode)
                {
                    // Callers get the whole Setting rather than only its Value, so they can read
                    // its other members such as Code.
                    return s;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the HIS username, stored as a setting
        /// </summary>
        /// <returns>The HIS username or null</returns>
        private string getUsername()
        {
            // The private getters below share one pattern: filter the cache by a single fixed
            // SettingsCode, project to Value and take the first match or null. The SETTINGS_KIND
            // switch above dispatches to them.
            return _settings.Where(s => s.Code == (long)SettingsCode.USERNAME).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the HIS password, stored as a setting
        /// </summary>
        /// <returns>The HIS password or null</returns>
        private string getPassword()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.PASSWORD).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the DAPI username, stored as a setting
        /// </summary>
        /// <returns>The DAPI username or null</returns>
        private string getDapiUsername()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.USERNAME_DAPI).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the DAPI password, stored as a setting
        /// </summary>
        /// <returns>The DAPI password or null</returns>
        private string getDapiPassword()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.PASSWORD_DAPI).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the DisableGPU flag, stored as a setting
        /// </summary>
        /// <returns>The flag or null</returns>
        private string getΕoBrowserDisableGPUFlag()
        {
            // The flag is returned as text; deciding how that text maps to on or off is left to
            // the caller.
            return _settings.Where(s => s.Code == (long)SettingsCode.EOBROWSER_DISABLE_GPU_FLAG).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the EnableNewAPI flag, stored as a setting
        /// </summary>
        /// <returns>The flag or null</returns>
        private string getEnableNewAPIFlag()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.ENABLE_NEW_API_FLAG).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the prescriptions comment text, stored as a setting
        /// </summary>
        /// <returns>The comment text or null</returns>
        private string getPrescriptionsCommentText()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.PRESCRIPTION_COMMENT_TEXT).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the number as stored text; parsing it, and handling a null or non-numeric value,
        /// is left to the caller.
        /// </summary>
        private string getEdapiOpenPeriodNum()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.EDAPI_OPEN_PERIOD_NUM).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the from days sync setting.
        /// </summary>
        private string getFromDaysSync()
        {
            // Like every setting here, this comes back as text, and nothing here checks it against
            // the TO_DAYS_SYNC value.
            return _settings.Where(s => s.Code == (long)SettingsCode.FROM_DAYS_SYNC).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the to days sync setting.
        /// </summary>
        private string getToDaysSync()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.TO_DAYS_SYNC).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the serial number setting.
        /// </summary>
        private string getSerialNumber()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.SERIAL_NUMBER).Select(s => s.Value).FirstOrDefault();
        }

        private string getDoctorContactDetails()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.DOCTORCONTACTDETAILS).Select(s => s.Value).FirstOrDefault();
        }

        private string getEasymedLoginPIN()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.EASYMED_LOGIN_PIN).Select(s => s.Value).FirstOrDefault();
        }

        private string getEasymedLoginFlagPIN()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.EASYMED_LOGIN_FLAG_PIN).Select(s => s.Value).FirstOrDefault();
        }

        private string getReceiptNumberForEopyy()
        {
            // Read-only in this class: unlike RECEIPT_REASONINGS, there is no update method for
            // this code, so the cached value changes only when Initialize reloads the list.
            return _settings.Where(s => s.Code == (long)SettingsCode.RECEIPT_NUMBER_FOR_EOPYY).Select(s => s.Value).FirstOrDefault();
        }

        private string getReceiptSignatureForEopyy()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.RECEIPT_SIGNATURE_FOR_EOPYY).Select(s => s.Value).FirstOrDefault();
        }

        private string getReceiptDescriptionForEopyy()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.RECEIPT_DESCRIPTION_FOR_EOPYY).Select(s => s.Value).FirstOrDefault();
        }

        private string getReceiptPriceForEopyy()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.RECEIPT_PRICE_FOR_EOPYY).Select(s => s.Value).FirstOrDefault();
        }

        private string getReceiptNumberForPatient()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.RECEIPT_NUMBER_FOR_PATIENT).Select(s => s.Value).FirstOrDefault();
        }

        private string getPatientTemplate()
        {
            // The template is returned exactly as stored, with no substitution or validation here.
            return _settings.Where(s => s.Code == (long)SettingsCode.PATIENT_TEMPLATE).Select(s => s.Value).FirstOrDefault();
        }

        private string getCopyICD10InRefReasonFlag()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.COPY_ICD10_IN_REFREASON_FLAG).Select(s => s.Value).FirstOrDefault();
        }

        private string getDoctorContactInfo()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.DOCTOR_CONTACT_INFO).Select(s => s.Value).FirstOrDefault();
        }

        private string getAutomaticDiseaseSelection()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.AUTOMATIC_DISEASE_SELECTION).Select(s => s.Value).FirstOrDefault();
        }

        private string getLastPopupCodeID()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.LAST_POPUP_CODE_ID).Select(s => s.Value).FirstOrDefault();
        }

        private string getLicenseKey()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.LICENSE_KEY).Select(s => s.Value).FirstOrDefault();
        }

        private string getMobileExportEnabled()
        {
            // The flag text is returned unparsed, as with the other mobile export settings read
            // below.
            return _settings.Where(s => s.Code == (long)SettingsCode.MOBILE_EXPORT_ENABLED_FLAG).Select(s => s.Value).FirstOrDefault();
        }

        private string getMobileExportFilename()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MOBILE_EXPORT_FILENAME).Select(s => s.Value).FirstOrDefault();
        }

        private string getMobileExportSyncDays()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MOBILE_EXPORT_SYNC_DAYS).Select(s => s.Value).FirstOrDefault();
        }

        private string getMobileExportPassword()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MOBILE_EXPORT_PASSWORD).Select(s => s.Value).FirstOrDefault();
        }

        private string getNoPaperSendAutomatic()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.NO_PAPER_SEND_AUTOMATIC).Select(s => s.Value).FirstOrDefault();
        }

        private string getMyDATAAadeUserID()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MYDATA_AADE_USERID).Select(s => s.Value).FirstOrDefault();
        }

        private string getMyDATASubscriptionKey()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MYDATA_SUBSCRIPTION_KEY).Select(s => s.Value).FirstOrDefault();
        }

        private string getMyDATASeries()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MYDATA_SERIES).Select(s => s.Value).FirstOrDefault();
        }

        private string getMyDATAPreselectedSend()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MYDATA_PRESELECTED_SEND).Select(s => s.Value).FirstOrDefault();
        }

        private string getReceiptNumbersForAllSeries()
        {
            // Reads the code RECEIPT_NUMBERS_BY_SERIES, the same name as its SETTINGS_KIND case;
            // only the getter's name says AllSeries.
            return _settings.Where(s => s.Code == (long)SettingsCode.RECEIPT_NUMBERS_BY_SERIES).Select(s => s.Value).FirstOrDefault();
        }

        private string getMyDATABranchNum()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MYDATA_BRANCH_NUM).Select(s => s.Value).FirstOrDefault();
        }

        private string getTimologia_AADE_Username()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.TIMOLOGIO_AADE_USERNAME).Select(s => s.Value).FirstOrDefault();
        }

        private string getTimologia_AADE_AFM()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.TIMOLOGIO_AADE_AFM).Select(s => s.Value).FirstOrDefault();
        }

        private string getTimologia_AADE_SubKey()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.TIMOLOGIO_AADE_SUBKEY).Select(s => s.Value).FirstOrDefault();
        }

        private string getVATNumber()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.VAT_NUMBER).Select(s => s.Value).FirstOrDefault();
        }

        private string getMobileExportPhoneType()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MOBILE_EXPORT_PHONE_TYPE).Select(s => s.Value).FirstOrDefault();
        }

        private string getMobileExportIosUsername()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.MOBILE_EXPORT_IOS_USERNAME).Select(s => s.Value).FirstOrDefault();
        }

        private string getReceiptAskIfDifferentBranch()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.RECEIPT_ASK_IF_DIFFERENT_BRANCH).Select(s => s.Value).FirstOrDefault();
        }

        private string getVivaWalletMerchantID()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.VIVA_WALLET_MERCHANT_ID).Select(s => s.Value).FirstOrDefault();
        }

        private string getLastShownBanner()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.LAST_SHOWN_BANNER_INDEX).Select(s => s.Value).FirstOrDefault();
        }

        private string getAttachmentsFolder()
        {
            // Reads the stored folder first. Only a null or empty value triggers the fallback, so
            // a value made only of spaces is returned as it is.
            string retVal = _settings.Where(s => s.Code == (long)SettingsCode.ATTACHMENTS_FOLDER).Select(s => s.Value).FirstOrDefault();
            if (string.IsNullOrEmpty(retVal))
            {
                // The fallback joins three parts: the directory of the assembly that contains this
                // code, a backslash, and the description text that Utils.GetEnumDescription
                // returns for the ATTACHMENTS_FOLDER member. For example, with the assembly at
                // C:\App\app.exe and a description D, the result is C:\App\D. The path is built
                // again on each call and is never written back into the cache.
                retVal = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + Utils.GetEnumDescription(SettingsCode.ATTACHMENTS_FOLDER);
            }
            return retVal;
        }

        private string getAttachmentsRemoteFolderUsername()
        {
            // This getter and the next two read their codes with the same first-match rule and
            // return null when the code is missing; unlike getAttachmentsFolder, they apply no
            // default.
            return _settings.Where(s => s.Code == (long)SettingsCode.ATTACHMENTS_REMOTE_FOLDER_USERNAME).Select(s => s.Value).FirstOrDefault();
        }

        private string getAttachmentsRemoteFolderPassword()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.ATTACHMENTS_REMOTE_FOLDER_PASSWORD).Select(s => s.Value).FirstOrDefault();
        }

        private string getAttachmentsValidation()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.ATTACHMENTS_VALIDATION).Select(s => s.Value).FirstOrDefault();
        }

        private string getPDFViewOption()
        {
            // Returns the option as stored text; turning it into a viewing choice is up to the
            // caller.
            return _settings.Where(s => s.Code == (long)SettingsCode.PDF_VIEW_OPTION).Select(s => s.Value).FirstOrDefault();
        }

        private string getRedirectionButtonsVisibility()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.REDIRECTION_BUTTONS_VISIBILITY).Select(s => s.Value).FirstOrDefault();
        }

        private string getPrintDoubleReceipt()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.PRINT_DOUBLE_RECEIPT).Select(s => s.Value).FirstOrDefault();
        }

        private string getAutoICD10sActiveSubstancesRelations()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.AUTO_ICD10_ACTIVE_SUBSTANCES_RELATION).Select(s => s.Value).FirstOrDefault();
        }

        private string getOpenBrowserInTab()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.OPEN_BROWSER_IN_TAB).Select(s => s.Value).FirstOrDefault();
        }

        private string getReceiptReasonings()
        {
            // Holds the serialized text that UpdateReceiptReasonings overwrites in the cache, so
            // after an update this returns the new string without another database read.
            return _settings.Where(s => s.Code == (long)SettingsCode.RECEIPT_REASONINGS).Select(s => s.Value).FirstOrDefault();
        }

        private string getCertifiedProviderLink()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.CERTIFIED_PROVIDER_LINK).Select(s => s.Value).FirstOrDefault();
        }

        private string getCertifiedProviderEmail()
        {
            return _settings.Where(s => s.Code == (long)SettingsCode.CERTIFIED_PROVIDER_EMAIL).Select(s => s.Value).FirstOrDefault();
        }

        private string getCertifiedProviderPassword()
        {
            // Like the other getters, this returns the stored text from memory as it is, or null
            // when the code was not loaded.
            return _settings.Where(s => s.Code == (long)SettingsCode.CERTIFIED_PROVIDER_PASSWORD).Select(s => s.Value).FirstOrDefault();
        }

        /// <summary>
        /// Changes the cached value of the RECEIPT_REASONINGS setting. The caller passes text that
        /// is already serialized, and no format check is made here.
        /// </summary>
        public void UpdateReceiptReasonings(string serializedString)
        {
            // Picks the first cached RECEIPT_REASONINGS entry, matching the lookups' first-match
            // rule, so a later getSetting for that code returns serializedString. Before
            // Initialize, _settings is null and FirstOrDefault throws ArgumentNullException.
            Setting s = _settings.FirstOrDefault(p => p.Code == (long)SettingsCode.RECEIPT_REASONINGS);

            // When no such entry was loaded, the call does nothing: no entry is added, and reads
            // of RECEIPT_REASONINGS keep returning null. The method itself makes no repository
            // call, so only the cached value changes.
            if (s != null)
                s.Value = serializedString;
        }
    }
}
