/*
 * Creates payment orders with the payment provider for a patient, with paymentNotification
 * switched on. A bearer token is cached in two static fields, JWT and JWT_expirationDate, shared
 * by every call in the process. ReqVivaOrderCodeAndEmailNotification refreshes the token through
 * ReqVivaAccessToken only once it has expired. It then POSTs the order JSON with the token and
 * reports the outcome both through out parameters and a MessageBox.
 */
using eDoctor.ViewModel;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Utilities;

namespace eDoctor.Common
{
    public static class EasyVivaWalletManager
    {
        private static string JWT = "";//JWT_token 
        /// <summary>
        /// MinValue guarantees that the first order call in a process fetches a token, since
        /// DateTime.Now is never earlier.
        /// </summary>
        private static DateTime JWT_expirationDate = DateTime.MinValue;//JWT_token   
        
        
        public static bool ReqVivaAccessToken(out string message, string base64User)
        {
            EasyVivaWalletTokenRequest VivaWalletAuthentication = new EasyVivaWalletTokenRequest();
            VivaWalletAuthentication.accessToken = base64User;


            // The payment provider's token address (appSettings VivaWalletTokenUrl).
            string url = System.Configuration.ConfigurationManager.AppSettings["VivaWalletTokenUrl"] ?? "https://accounts.vivapayments.com/connect/token";

            string strResult;
            // base64User is the Base64 of "clientID:clientSecret" and is posted with a
            // form-encoded content type. strResult receives the reply body, and a return of
            // "false" marks an error reported by the server.
            string strEverything_ok_with_request = Utilities.Utils.VivaTokenPostMessage(out strResult, url, base64User, "application/x-www-form-urlencoded");

            if (strEverything_ok_with_request == "false")//it means that is normal error that the server sent us
            {
                EasyVivaWalletTokenRespond request = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyVivaWalletTokenRespond>(strResult);
                message = request.access_token;
                return false;
            }
            else
            {
                EasyVivaWalletTokenRespond respond_request = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyVivaWalletTokenRespond>(strResult);

                JWT = respond_request.access_token;
                // expires_in counts seconds: a reply of 3600 makes the token expire one hour from
                // now, after which the next order call fetches a new one.
                JWT_expirationDate = DateTime.Now.AddSeconds(respond_request.expires_in);

                message = respond_request.access_token;
                return true;
            }
        }

        public static bool ReqVivaOrderCodeAndEmailNotification(out string paymentOrder, out string userFriendlyRespond, int amount, string customerTrns, string customerFullName, string customerEmail, string customerRequestLang, string merchantID)
        {
            string clientID = "YOUR_VIVA_CLIENT_ID";
            string clientSecret = "YOUR_VIVA_CLIENT_SECRET";
            // Builds the "id:secret" Base64 credentials that ReqVivaAccessToken posts to the token
            // address.
            string base64User = Convert.ToBase64String(Encoding.UTF8.GetBytes(clientID + ":" + clientSecret));

            #region url
            string ApiEndpointToOauth = "?merchantId=";
            string MerchantIDInfo = merchantID;
            #endregion

            #region value
            List<string> tagsPlaceHolder = new List<string>() { "", "" };

            EasyVivaWalletCreateNotEmailSettings VivaWalletCreateOrderCode = new EasyVivaWalletCreateNotEmailSettings();

            VivaWalletCreateOrderCode.amount = amount;
            VivaWalletCreateOrderCode.customerTrns = customerTrns;
            VivaWalletCreateOrderCode.customer.email = customerEmail;
            VivaWalletCreateOrderCode.customer.fullName = customerFullName;
            VivaWalletCreateOrderCode.customer.phone = "";
            VivaWalletCreateOrderCode.customer.countryCode = "GR";
            VivaWalletCreateOrderCode.customer.requestLang = customerRequestLang;
            VivaWalletCreateOrderCode.paymentTimeout = 0;
            VivaWalletCreateOrderCode.preauth = false;
            VivaWalletCreateOrderCode.allowRecurring = false;
            VivaWalletCreateOrderCode.maxInstallments = 0;
            VivaWalletCreateOrderCode.paymentNotification = true;
            VivaWalletCreateOrderCode.tipAmount = 0;
            VivaWalletCreateOrderCode.disableExactAmount = false;
            VivaWalletCreateOrderCode.disableCash = false;
            VivaWalletCreateOrderCode.disableWallet = false;
            VivaWalletCreateOrderCode.isvAmount = 37;
            VivaWalletCreateOrderCode.sourceCode = "Default";
            VivaWalletCreateOrderCode.merchantTrns = "";
            VivaWalletCreateOrderCode.tags = tagsPlaceHolder;
            #endregion

            string ContentData = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(VivaWalletCreateOrderCode);
            // The payment provider's order address (appSettings VivaWalletOrdersUrl).
            string url = (System.Configuration.ConfigurationManager.AppSettings["VivaWalletOrdersUrl"] ?? "https://api.vivapayments.com/checkout/v2/isv/orders") + ApiEndpointToOauth + MerchantIDInfo;



            // True on the first call, while JWT_expirationDate is still MinValue, and whenever the
            // cached token's lifetime has passed.
            bool isRequestNew = DateTime.Now >= JWT_expirationDate;

            string strResult;
            string strEverything_ok_with_request = "";
           

            if (isRequestNew)
                ReqVivaAccessToken(out strEverything_ok_with_request, base64User);
            


            // Overwrites the token call's message. From here the variable carries only the order
            // request status, where "false" means the provider sent an error body.
            strEverything_ok_with_request = Utilities.Utils.VivaPostMessage(out strResult, url, ContentData, JWT, "application/json");
            if (strEverything_ok_with_request == "false")//it means that is normal error that the server sent us
            {
                EasyVivaWalletErrorobject request = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyVivaWalletErrorobject>(strResult);
                // The error body's status is turned into a short message by its hundreds digit in
                // GetUserFriendlyRespond.
                userFriendlyRespond = request.GetUserFriendlyRespond();
                MessageBox.Show(userFriendlyRespond);
                paymentOrder = "";
                return false;
            }
            else
            {
                EasyVivaWalletOrderCode request = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyVivaWalletOrderCode>(strResult);
                userFriendlyRespond = "Επιτυχής αποστολή Email στον Ασθενή διαμέσου της VivaWallet";
                MessageBox.Show(userFriendlyRespond);
                // The orderCode from the reply is returned through paymentOrder. On failure
                // paymentOrder is "" rather than null.
                paymentOrder = request.orderCode;
                return true;
            }
        }
    }
}
