/*
 * Data shapes for the payment provider's token and order exchanges. JavaScriptSerializer and
 * Newtonsoft.Json write and read the property names as they stand as JSON field names, so renaming
 * one changes what is sent or parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace eDoctor.Common
{
    //Access Token Request
    public class EasyVivaWalletTokenRequest//Request_Reqest
    {
        public string accessToken { get; set; }
    }

    //Access Token Respond
    public class EasyVivaWalletTokenRespond//Request_Respond
    {
        public string access_token { get; set; }
        /// <summary>
        /// ReqVivaAccessToken adds this value to DateTime.Now to set when the cached token expires.
        /// </summary>
        public int expires_in { get; set; } //this is the date in seconds converted from Time.fromNow
        public string token_type { get; set; }
        public string scope { get; set; }
    }

    public class Customer
    {
        public string email { get; set; }
        public string fullName { get; set; }
        public string phone { get; set; }
        public string countryCode { get; set; }
        public string requestLang { get; set; }
    }

    public class EasyVivaWalletCreateNotEmailSettings
    {//if true it sends automaticly in vivawallet Host a vivawallet email for little commusion
        public EasyVivaWalletCreateNotEmailSettings()
        {
            // Creating Customer here lets callers assign customer.email and the other fields
            // directly; without it the first such assignment would throw NullReferenceException.
            customer = new Customer();
        }

        public int amount { get; set; }
        public string customerTrns { get; set; }
        public Customer customer { get; set; }
        public int paymentTimeout { get; set; }
        public bool preauth { get; set; }
        public bool allowRecurring { get; set; }
        public int maxInstallments { get; set; }
        public bool paymentNotification { get; set; }
        public int tipAmount { get; set; }
        public bool disableExactAmount { get; set; }
        public bool disableCash { get; set; }
        public bool disableWallet { get; set; }
        public int isvAmount { get; set; }
        public string sourceCode { get; set; }
        public string merchantTrns { get; set; }
        public List<string> tags { get; set; }
        /// <summary>
        /// ReqVivaOrderCodeAndEmailNotification never sets this property, so it is sent as null.
        /// </summary>
        public string resellerSourceCode { get; set; }
    }

    public class EasyVivaWalletOrderCode
    {
        public string orderCode { get; set; }
    }

    public class EasyVivaWalletErrorobject
    {
        public int status { get; set; }
        public string message { get; set; }
        public string eventId { get; set; }

        public string GetUserFriendlyRespond()
        {
            // Takes the hundreds digit of status. 404 gives 4 and the merchant-ID message; 503
            // gives 5 and the server-problem message; 200 or 0 fall to the generic message.
            // Math.Abs puts -404 in the same case as 404.
            switch (Math.Abs(status / 100 % 10))
            {
                case 4:
                    return "Παρακαλώ συμπληρώστε σωστά το VivaWallet MerchantID σας.\n";
                case 5:
                    return "o server tis viva wallet exi provlima dokimaste argotera";
                default:
                    return "Κάτι πήγε στραβά παρακαλώ δοκιμάστε αργότερα";
            }
        }
    }
}
