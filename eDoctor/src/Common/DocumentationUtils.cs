/*
 * Holds the manual and payment-provider web addresses the program links to, as public static
 * strings. The getters return each field's current value, so a later reassignment of a field is
 * seen by every caller.
 */
namespace eDoctor.Common
{
    public static class DocumentationUtils
    {
        public static string DOCUMENTATION_PDF_URL = "https://www.medsuite.example/support/Manual/%CE%95%CE%B3%CF%87%CE%B5%CE%B9%CF%81%CE%AF%CE%B4%CE%B9%CE%BF%20%CE%A7%CF%81%CE%AE%CF%83%CE%B7%CF%82%28v4.12.0.0%29.htm";
        public static string VIVAWALLET_DOC_ACCOUNT_REGISTRATION_URL = "https://app.vivawallet.com/register/";
        public static string VIVAWALLET_DOC_ACCOUNT_FIND_MERCHANT_ID = "https://developer.vivawallet.com/getting-started/find-your-merchant-id-and-api-key/";

        public static string OBVATIA_VIVAWALLET_DOC_COMMISSIONS_URL = "https://www.softvendor.example/viva-isv-payments";

        public static string GetReceiptsQnA()
        {
            // Appends a "#" fragment to the manual page address so the browser opens that section
            // of the page instead of its top.
            return DocumentationUtils.DOCUMENTATION_PDF_URL + "#_Toc85469732";
        }


        public static string GetVivaWalletDocRegAccount()
        {
            return DocumentationUtils.VIVAWALLET_DOC_ACCOUNT_REGISTRATION_URL;
        }

        public static string GetVivaWalletDocMerchantID()
        {
            return DocumentationUtils.VIVAWALLET_DOC_ACCOUNT_FIND_MERCHANT_ID;
        }

        public static string GetObvaTiaVivaWalletDocCommissions()
        {
            return DocumentationUtils.OBVATIA_VIVAWALLET_DOC_COMMISSIONS_URL;
        }
    }


}
