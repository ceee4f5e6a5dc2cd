/*
 * Keys for stored settings, one member per setting. They cover credentials for two logins, receipt
 * numbering, text and pricing, sync day ranges, mobile export options, myDATA and invoicing
 * credentials, PDF and browser options, and certified provider details. Values run from 0 in
 * declaration order, so if they are stored as integers, inserting a member mid-list shifts every
 * later value.
 */
namespace eDoctor.Common
{
    public enum SETTINGS_KIND
    {
        USERNAME,
        PASSWORD,
        USERNAME_DAPI,
        PASSWORD_DAPI,
        PRESCRIPTION_COMMENT_TEXT,
        EDAPI_OPEN_PERIOD_NUM,
        FROM_DAYS_SYNC,
        TO_DAYS_SYNC,
        SERIAL_NUMBER,
        DOCTORCONTACTDETAILS,
        ALVAREL_LOGIN_PIN,
        ALVAREL_LOGIN_FLAG_PIN,
        RECEIPT_NUMBER_FOR_EOPYY,
        RECEIPT_SIGNATURE_FOR_EOPYY,
        RECEIPT_DESCRIPTION_FOR_EOPYY,
        RECEIPT_PRICE_FOR_EOPYY,
        EOBROWSER_DISABLE_GPU_FLAG,
        ENABLE_NEW_API_FLAG,
        FLAG_FOR_MEDCOMMENTS_HAS_BEEN_RESET,
        RECEIPT_NUMBER_FOR_PATIENT,
        PATIENT_TEMPLATE,
        COPY_ICD10_IN_REFREASON_FLAG,
        DOCTOR_CONTACT_INFO,
        AUTOMATIC_DISEASE_SELECTION,
        LAST_POPUP_CODE_ID,
        LICENSE_KEY,
        MOBILE_EXPORT_ENABLED_FLAG,
        MOBILE_EXPORT_FILENAME,
        MOBILE_EXPORT_SYNC_DAYS,
        MOBILE_EXPORT_PASSWORD,
        NO_PAPER_SEND_AUTOMATIC,
        MYDATA_AADE_USERID,
        MYDATA_SUBSCRIPTION_KEY,
        MYDATA_SERIES,
        MYDATA_PRESELECTED_SEND,
        RECEIPT_NUMBERS_BY_SERIES,
        MYDATA_BRANCH_NUM,
        VAT_NUMBER,
        MOBILE_EXPORT_PHONE_TYPE,
        MOBILE_EXPORT_IOS_USERNAME,
        TIMOLOGIO_AADE_USERNAME,
        TIMOLOGIO_AADE_AFM,
        TIMOLOGIO_AADE_SUBKEY,
        RECEIPT_ASK_IF_DIFFERENT_BRANCH,
        VIVA_WALLET_MERCHANT_ID,
        LAST_SHOWN_BANNER_INDEX,
        ATTACHMENTS_FOLDER,
        PDF_VIEW_OPTION,
        REDIRECTION_BUTTONS_VISIBILITY,
        PRINT_DOUBLE_RECEIPT,
        AUTO_ICD10_ACTIVE_SUBSTANCES_RELATION,
        OPEN_BROWSER_IN_TAB,
        RECEIPT_REASONINGS,
        CERTIFIED_PROVIDER_LINK,
        CERTIFIED_PROVIDER_EMAIL,
        CERTIFIED_PROVIDER_PASSWORD
    }
}
