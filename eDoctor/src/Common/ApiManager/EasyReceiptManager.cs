/*
 * Wraps a remote receipt service as a set of static calls. Each call builds one
 * EasyReceiptRequest, fills only the fields its endpoint needs, serializes it with
 * JavaScriptSerializer and posts it as JSON to the configured base address plus an endpoint path.
 * Every reply body is read back into the shared EasyReceiptRespond shape with Json.NET. Success or
 * failure is decided only by whether PostMessage returns the string "false", not by the body's
 * success flag. Callers pass the Base64 of "username:password" and a hash of the username on every
 * call. GetReceiptSeries also passes its reply through HandleEasyReceiptMessages, which may open a
 * dialog and call SetResetAAPerYear before returning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Postman.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Postman;
using System.Web.Script.Serialization;
using Postman.Services;
using eDoctor.Properties;
using System.Windows;
using eDoctor.Entities;
using System.Security.Cryptography;
using eDoctor.ViewModel;
using eDoctor.Model;
using System.IO.Ports;
using Utilities;

namespace eDoctor.Common.ApiManager
{
    /// <summary>
    /// One request shape is shared by all endpoints, and each method sets only its own fields. The
    /// rest go out with their defaults (null strings, false, and DateTime.MinValue for the dates),
    /// because JavaScriptSerializer writes every public property.
    /// </summary>
    public class EasyReceiptRequest
    {
        /// <summary>
        /// Base64 of the UTF-8 text "username:password"; for "ab" and "cd" this is "YWI6Y2Q=". It
        /// travels in the JSON body as an ordinary property.
        /// </summary>
        public string accessToken { get; set; }
        public string hashedUser { get; set; }

        public List<ReceiptData> receipts { get; set; }
        /// <summary>
        /// Date range for the read endpoint. JavaScriptSerializer writes DateTime in its
        /// \/Date(milliseconds)\/ form, not as ISO 8601 text.
        /// </summary>
        public DateTime datefrom { get; set; }
        public DateTime dateto { get; set; }
        public string branchNumber { get; set; } /// Branch Number of the clinic if empty or null the api will return all Receipt Series for the Doctor
        ///  The AFM of the doctor. If empty or null the system will return the Receipt Series of the same AFM as of the doctor who is signed in
        public string VATNumber { get; set; }
        /// <summary>
        /// Only SetResetAAPerYear sets this; every other request sends false.
        /// </summary>
        public bool ResetAAperYear { get; set; }


        //Auth//
        public string qrCodeLink { get; set; }
        public EasyReceiptRequest()
        {
            // Starts with an empty list so that endpoints which never set receipts still send []
            // rather than null.
            receipts = new List<ReceiptData>();
        }
    }


    /// <summary>
    /// Common reply shape for every endpoint. Json.NET fills only the properties present in the
    /// body, so Series and resetbool stay null and false unless the endpoint returns them.
    /// </summary>
    public class EasyReceiptRespond
    {
        public bool success { get; set; }
        /// <summary>
        /// Copied to each method's out message on both the success and the failure path.
        /// </summary>
        public string message { get; set; }
        public List<ReceiptData> data { get; set; }

        #region Series

        /// <summary>
        /// Filled from the ReceiptSeries endpoint's reply and returned by GetReceiptSeries.
        /// </summary>
        public List<ReceiptSeries> Series { get; set; }

        /// <summary>
        /// Read by GetResetAAPerYear into its out parameter.
        /// </summary>
        public bool resetbool { get; set; }

        #endregion

    }

    /// <summary>
    /// One receipt series as reported by the server, keyed by branch number;
    /// HandleEasyReceiptMessages may zero its Number.
    /// </summary>
    public class ReceiptSeries
    {
        public string BranchNum { get; set; }
        public string Series { get; set; }

        /// <summary>
        /// Set to 0 for every series when the user accepts the yearly reset and the server call
        /// succeeds.
        /// </summary>
        public int Number { get; set; }
    }
    public static class EasyReceiptManager
    {
        /// <summary>
        /// The receipt service (appSettings EasyReceiptServiceUrl, ending with '/').
        /// </summary>
        private static readonly string URL = System.Configuration.ConfigurationManager.AppSettings["EasyReceiptServiceUrl"] ?? "https://www.service-host.example/easyreceipts/api/";

        /// <summary>
        /// Static, so a single value is shared by every caller for the life of the process.
        /// </summary>
        public static ReceiptData TempReceiptForMyData;

        /// <summary>
        /// Static list created once when the type initializes and shared by every caller in the
        /// process.
        /// </summary>
        public static List<ReceiptData> ListReceiptForMyData=new List<ReceiptData>();

        /// <summary>
        /// Handles the yearly-reset signal in a series reply and returns the same object it was
        /// given in every branch. Only the message FIRST_RESET_OF_THE_YEAR triggers anything; other
        /// messages pass through untouched. Because it shows a modal MessageBox, a caller of
        /// GetReceiptSeries waits until the user answers.
        /// </summary>
        public static EasyReceiptRespond HandleEasyReceiptMessages(EasyReceiptRespond res)
        {

            // Exact, case-sensitive comparison; a null message falls to the else branch.
            if (res.message == "FIRST_RESET_OF_THE_YEAR")
            {
                // Asks whether numbering of all series should restart at 1 at the start of each
                // new year. Answering No returns res unchanged and sends nothing to the server.
                if (System.Windows.MessageBox.Show("Χρόνια σας πολλά.\n\n Θέλετε να γίνεται επανεκκίνηση της αρίθμησης των παραστατικών στην αρχή κάθε νέου έτους στον αριθμό 1;\n Σε αντίθετη περίπτωση η αρίθμηση για όλες τις σειρές θα συνεχιστεί  κανονικά.\n\n Αν θέλετε οποιαδήποτε στιγμή να αλλάξετε αυτή την ρύθμιση, μπορείτε να το κάνετε από τις ρυθμίσεις του alvarel."
                               , "Ενημέρωση", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    // Credentials come from stored settings rather than from the caller, and are
                    // then encoded the same way callers encode them.
                    string username = MainViewModel._settingsManager.getSetting(SettingsCode.EasyUsername);
                    string password = MainViewModel._settingsManager.getSetting(SettingsCode.EasyPassword);
                    string message1 = "";
                    // Builds the same Base64 token and username hash the other calls expect, then
                    // asks the server to turn the yearly reset on.
                    bool bRes = EasyReceiptManager.SetResetAAPerYear(out message1, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)), Utils.createHash(username), true);
                    // On failure an error dialog is shown and res is returned with its series
                    // numbers unchanged.
                    if (!bRes)
                    {
                        System.Windows.MessageBox.Show("Η επανεκκίνηση της αρίθμησης των παραστατικών στην αρχή νέου έτους απέτυχε!", "Ενημέρωση",
                             System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return res;
                    }

                    // The local copies are zeroed only after the server accepted the setting; for
                    // example, a series at 57 comes back as 0.
                    foreach (ReceiptSeries range in res.Series)
                    {
                        range.Number = 0;
                    }
                    return res;
                }
                else
                {
                    return res;
                }
            }
            else
            {
                //# currently nothing to handle the rest of the messages
                return res;
            }
        }

        /// <summary>
        /// Uploads new receipts. data must hold at least one item, because data[0] is read to copy
        /// its qrCodeLink up to the request. An empty list throws ArgumentOutOfRangeException, and
        /// a null list a NullReferenceException, before anything is sent.
        /// </summary>
        public static bool CreateReceipt(out string message, string base64User, string hashedUser, List<ReceiptData> data)
        {
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.receipts = data;
            // Only the first receipt's QR link is lifted to the request level; links on later
            // receipts travel only inside their own ReceiptData.
            if (data[0].qrCodeLink != null)
            {
                ParameterReceipt.qrCodeLink = data[0].qrCodeLink;
            }
            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/upload";
            string strMessage;

            // PostMessage returns a status string and hands the reply body back through
            // strMessage; only the literal "false" counts as failure.
            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                // On failure the body is still parsed, so the server's explanation reaches the
                // caller through message.
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                return false;
            }

            // Reports true whatever the body's success field says.
            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            return true;

        }
        /// <summary>
        /// Same flow as CreateReceipt but against the Update endpoint. It never reads data[0], so
        /// an empty list is posted as it is.
        /// </summary>
        public static bool UpdateReceipt(out string message, string base64User, string hashedUser, List<ReceiptData> data)
        {
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.receipts = data;

            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/Update";
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                return false;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            return true;

        }

        /// <summary>
        /// Identical to UpdateReceipt except for the updateOne path; the list is posted as given.
        /// </summary>
        public static bool UpdateOneReceipt(out string message, string base64User, string hashedUser, List<ReceiptData> data)
        {
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.receipts = data;

            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/updateOne";
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                return false;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            return true;

        }
        /// <summary>
        /// Identical to UpdateReceipt except for the updateOneOld path.
        /// </summary>
        public static bool UpdateOneOldReceipt(out string message, string base64User, string hashedUser, List<ReceiptData> data)
        {
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.receipts = data;

            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/updateOneOld";
            string strMessage;
            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                return false;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            return true;

        }

        /// <summary>
        /// Fetches the receipt series, then passes the reply through HandleEasyReceiptMessages,
        /// which can open a dialog and zero the numbers before they are returned. Returns null when
        /// the call fails, so callers must test for null before iterating.
        /// </summary>
        public static List<ReceiptSeries> GetReceiptSeries(out string message, string base64User, string hashedUser, string branchNumber = "", string VATNumber="")
        {
            // A null or empty VAT number is replaced by taxRegistryNo from getDoctorInfo(); a
            // non-empty value is sent unchanged.
            if (VATNumber == null || VATNumber == "")
            {
                VATNumber =  Postman.AlvarelWS.getDoctorInfo().taxRegistryNo ;
            }
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.branchNumber = branchNumber;
            ParameterReceipt.VATNumber = VATNumber;

            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/ReceiptSeries";
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                return null;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            // The handler runs after message is copied out. message therefore keeps the server's
            // text, such as FIRST_RESET_OF_THE_YEAR, even when the user declined or the reset
            // failed.
            res = HandleEasyReceiptMessages(res);
            return res.Series;

        }

        /// <summary>
        /// Stores the yearly-reset preference on the server; resetbool is the only payload besides
        /// the credentials. HandleEasyReceiptMessages calls this with true.
        /// </summary>
        public static bool SetResetAAPerYear(out string message, string base64User, string hashedUser, bool resetbool)
        {
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.ResetAAperYear = resetbool;
            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/SetResetAAPerYear";
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                return false;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            return true;

        }

        /// <summary>
        /// Reads the yearly-reset preference. On failure resetbool is forced to false, so a false
        /// value means something only when the method returned true.
        /// </summary>
        public static bool GetResetAAPerYear(out string message, string base64User, string hashedUser, out bool resetbool)
        {
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;

            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/GetResetAAPerYear";
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                resetbool = false;
                return false;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            resetbool = res.resetbool;
            return true;
        }

        /// <summary>
        /// Cancels the given receipts through the cancel endpoint, with the same success rule as
        /// the other calls.
        /// </summary>
        public static bool CancelReceipt(out string message, string base64User, string hashedUser, List<ReceiptData> receipts)
        {
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.receipts = receipts;

            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/cancel";
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                return false;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            return true;

        }
        /// <summary>
        /// Same as CancelReceipt but against the cancelold path.
        /// </summary>
        public static bool CancelOldReceipt(out string message, string base64User, string hashedUser, List<ReceiptData> receipts)
        {
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.receipts = receipts;

            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);
            string url = URL + "easyreceipt/cancelold";
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                return false;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            return true;

        }



        /// <summary>
        /// Reads receipts in the given date range. data is assigned on both paths, on failure from
        /// the error body. Check the return value before using data, which is null when the body
        /// has no data field.
        /// </summary>
        public static bool GetReceipts(out string message, string base64User, string hashedUser, out List<ReceiptData> data,DateTime DateFrom,DateTime DateTo)
        {
            
            EasyReceiptRequest ParameterReceipt = new EasyReceiptRequest();
            ParameterReceipt.accessToken = base64User;
            ParameterReceipt.hashedUser = hashedUser;
            ParameterReceipt.datefrom = DateFrom;
            ParameterReceipt.dateto = DateTo;

            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(ParameterReceipt);

            string url = URL + "easyreceipt/read";
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");
            EasyReceiptRespond respond;
            if (response == "false")
            {
                respond = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
                message = respond.message;
                data= respond.data;              
                return false;
            }

            EasyReceiptRespond res = JsonConvert.DeserializeObject<EasyReceiptRespond>(strMessage);
            message = res.message;
            data = res.data;
            return true;

        }

    }
}
