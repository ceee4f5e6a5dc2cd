/*
 * Gives each stored setting a fixed numeric code, then adds a second block of alternative names
 * that each reuse one of those codes. An alias has the same underlying value as its primary
 * member, so both names convert to the same number and compare equal. Code written against either
 * set of names therefore reads and writes the same setting.
 */
using System.ComponentModel;

namespace eDoctor.Model
{
    /// <summary>
    /// Each number is the code of a stored setting, so existing values must not change. The numbers
    /// 9 and 13 are not used, and the highest value is 63.
    /// </summary>
    public enum SettingsCode
    {
        /// <summary>
        /// The numbering starts at 1, so default(SettingsCode), which is 0, matches no named
        /// member, and an unassigned field of this type holds an unnamed value.
        /// </summary>
        Username = 1,
        Password = 2,
        FromDaysSync = 3,
        ToDaysSync = 4,
        SerialNumber = 5,
        DapiUsername=6,
        DapiPassword = 7,
        DoctorContactDetails = 8,

        /// <summary>
        /// A new member given a number already in use, such as 10, becomes one more name for that
        /// setting, not a separate one.
        /// </summary>
        PrescriptionsCommentText = 10,

        EasymedLoginPIN = 11,
        EasymedLoginFlagPIN = 12,

        EdapiOpenPeriodsNum = 14,

        ReceiptForEopyyNumber = 15,
        ReceiptForEopyySignature = 16,
        ReceiptDescription = 17,
        ReceiptPrice = 18,
        /// <summary>
        /// This name begins with the Greek capital Epsilon, not a Latin E. Code that refers to it
        /// must use the same character.
        /// </summary>
        ΕoBrowserDisableGPUFlag = 19,
        EnableNewAPIFlag = 20,
        FlagForMedCommentsHasBeenReset = 21,
        ReceiptForPatientNumber=22,
        PatientTemplate=23,

        CopyICD10InRefReasonFlag=24,
        DoctorContactInfo =25,
        AutomaticDiseaseSelection=26,
        LastPopupCodeID=27,

        LicenseKey = 28,

        MobileExportEnabled = 29,
        MobileExportFilename = 30,
        MobileExportSyncDays = 31,
        MobileExportPassword = 32,
        NoPaperSendAutomatic = 33,
        MyDATAAadeUserID = 34,
        MyDATASubscriptionKey = 35,
        MyDATASeries = 36,
        MyDATAPreselectedSend = 37,
        ReceiptNumbersBySeries = 38,

        MyDATABranchNum = 39,
        VATNumber = 40,
        MobileExportType = 41,
        MobileExportIOSUsername = 42,
        Timologia_AADE_Username = 43,
        Timologia_AADE_AFM = 44,
        Timologia_AADE_SubKey = 45,
        Receipt_ask_if_different_branch = 46,
        VivaWalletMerchantID = 47,
        LastShownBanner = 48,
        /// <summary>
        /// Code 49 has two names, AttachmentsFolder and ATTACHMENTS_FOLDER, and both fields carry
        /// this Description, so a reflection lookup through either field name finds the same text.
        /// </summary>
        [Description("Attachments")]
        AttachmentsFolder = 49,
        AttachmentsRemoteFolderUsername = 50,
        AttachmentsRemoteFolderPassword = 51,
        AttachmentsValidation = 52,
        PDF_View_Option = 53,
        Redirection_Buttons_Visibility = 54,
        PrintDoubleReceipt = 55,
        AutoICD10ActiveSubstancesRelation = 56,
        OpenBrowserInTab = 57,
        ReceiptReasonings = 58,
        CertifiedProviderLink = 59,
        CertifiedProviderEmail = 60,
        CertifiedProviderPassword = 61,

        LicenseExpirationDate = 62,
        CustomerID = 63,

        // The names that the program's callers use, each with the code of the member above that it means.
        USERNAME = Username, UserNameInESyntagografisi = Username, EasyUsername = Username, docentId = Username,
        PASSWORD = Password, PasswordInESyntagografisi = Password, EasyPassword = Password,
        FROM_DAYS_SYNC = FromDaysSync, TO_DAYS_SYNC = ToDaysSync, SERIAL_NUMBER = SerialNumber,
        USERNAME_DAPI = DapiUsername, PASSWORD_DAPI = DapiPassword,
        DOCTORCONTACTDETAILS = DoctorContactDetails, CurrentDoctorContactID = DoctorContactDetails,
        PRESCRIPTION_COMMENT_TEXT = PrescriptionsCommentText,
        EASYMED_LOGIN_PIN = EasymedLoginPIN, EASYMED_LOGIN_FLAG_PIN = EasymedLoginFlagPIN,
        EDAPI_OPEN_PERIOD_NUM = EdapiOpenPeriodsNum,
        RECEIPT_NUMBER_FOR_EOPYY = ReceiptForEopyyNumber,
        RECEIPT_SIGNATURE_FOR_EOPYY = ReceiptForEopyySignature, Receipt_Signature = ReceiptForEopyySignature,
        RECEIPT_DESCRIPTION_FOR_EOPYY = ReceiptDescription, RECEIPT_PRICE_FOR_EOPYY = ReceiptPrice,
        EOBROWSER_DISABLE_GPU_FLAG = ΕoBrowserDisableGPUFlag, ENABLE_NEW_API_FLAG = EnableNewAPIFlag,
        RECEIPT_NUMBER_FOR_PATIENT = ReceiptForPatientNumber, Receipt_LastAA = ReceiptForPatientNumber,
        PATIENT_TEMPLATE = PatientTemplate, COPY_ICD10_IN_REFREASON_FLAG = CopyICD10InRefReasonFlag,
        DOCTOR_CONTACT_INFO = DoctorContactInfo, AUTOMATIC_DISEASE_SELECTION = AutomaticDiseaseSelection,
        LAST_POPUP_CODE_ID = LastPopupCodeID, Last_Popup_Code_Id = LastPopupCodeID,
        LICENSE_KEY = LicenseKey, LicenceKey = LicenseKey,
        MOBILE_EXPORT_ENABLED_FLAG = MobileExportEnabled, MOBILE_EXPORT_FILENAME = MobileExportFilename,
        MOBILE_EXPORT_SYNC_DAYS = MobileExportSyncDays, MOBILE_EXPORT_PASSWORD = MobileExportPassword,
        NO_PAPER_SEND_AUTOMATIC = NoPaperSendAutomatic,
        MYDATA_AADE_USERID = MyDATAAadeUserID, MYDATA_SUBSCRIPTION_KEY = MyDATASubscriptionKey,
        MYDATA_SERIES = MyDATASeries, Receipt_Series = MyDATASeries,
        MYDATA_PRESELECTED_SEND = MyDATAPreselectedSend, RECEIPT_NUMBERS_BY_SERIES = ReceiptNumbersBySeries,
        MYDATA_BRANCH_NUM = MyDATABranchNum, AADE_BranchNum = MyDATABranchNum, BranchAcronym = MyDATABranchNum,
        /// <summary>
        /// Three unlike names map to 40: VAT_NUMBER, Afm and EasyReceipt_RECEIPT_SERIES all compare
        /// equal to VATNumber, so a test for any one of them is also true for the others.
        /// </summary>
        VAT_NUMBER = VATNumber, Afm = VATNumber, EasyReceipt_RECEIPT_SERIES = VATNumber,
        MOBILE_EXPORT_PHONE_TYPE = MobileExportType, MOBILE_EXPORT_IOS_USERNAME = MobileExportIOSUsername,
        TIMOLOGIO_AADE_USERNAME = Timologia_AADE_Username, TIMOLOGIO_AADE_AFM = Timologia_AADE_AFM,
        TIMOLOGIO_AADE_SUBKEY = Timologia_AADE_SubKey, RECEIPT_ASK_IF_DIFFERENT_BRANCH = Receipt_ask_if_different_branch,
        VIVA_WALLET_MERCHANT_ID = VivaWalletMerchantID,
        LAST_SHOWN_BANNER_INDEX = LastShownBanner, LastShownBannerIndex = LastShownBanner,
        /// <summary>
        /// If this attribute were on only one of the two fields, the text found for code 49 could
        /// depend on which name the value resolves to.
        /// </summary>
        [Description("Attachments")]
        ATTACHMENTS_FOLDER = AttachmentsFolder,
        ATTACHMENTS_REMOTE_FOLDER_USERNAME = AttachmentsRemoteFolderUsername,
        ATTACHMENTS_REMOTE_FOLDER_PASSWORD = AttachmentsRemoteFolderPassword,
        ATTACHMENTS_VALIDATION = AttachmentsValidation, PDF_VIEW_OPTION = PDF_View_Option,
        REDIRECTION_BUTTONS_VISIBILITY = Redirection_Buttons_Visibility,
        /// <summary>
        /// Code 54 has three names besides Redirection_Buttons_Visibility. A switch cannot hold
        /// case labels for two of them, because the compiler treats them as the same constant and
        /// rejects the duplicate.
        /// </summary>
        ESYNDESEISLINKSELECTIONS = Redirection_Buttons_Visibility, PatientTabButtons = Redirection_Buttons_Visibility,
        PRINT_DOUBLE_RECEIPT = PrintDoubleReceipt, AUTO_ICD10_ACTIVE_SUBSTANCES_RELATION = AutoICD10ActiveSubstancesRelation,
        OPEN_BROWSER_IN_TAB = OpenBrowserInTab, RECEIPT_REASONINGS = ReceiptReasonings,
        CERTIFIED_PROVIDER_LINK = CertifiedProviderLink, CERTIFIED_PROVIDER_EMAIL = CertifiedProviderEmail,
        CERTIFIED_PROVIDER_PASSWORD = CertifiedProviderPassword,
        /// <summary>
        /// LICENSE_TIMESTAMP is another name for 62, not a separate setting, so whatever is stored
        /// under it is the value of LicenseExpirationDate.
        /// </summary>
        LICENSE_TIMESTAMP = LicenseExpirationDate, CUSTOMER_ID = CustomerID
    }
}
