namespace jalvoZa.Model
{
    /// <summary>
    /// Each number is the code of a stored setting, so existing values must not change. The numbers
    /// 9 and 13 are not used, and the highest value is 63.
    /// </summary>
    public enum SettingsCode
    {
        Username = 1,
        Password = 2,
        FromDaysSync = 3,
        ToDaysSync = 4,
        SerialNumber = 5,
        DapiUsername=6,
        DapiPassword = 7,
        DoctorContactDetails = 8,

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
        CustomerID = 63
    }
}
