/*
 * Signs the user in against a remote login service by looping over a credentials dialog until the
 * service accepts or the user cancels. Cancelling shuts the application down and exits the process
 * with code -1. A failed internet check or a rejected login just reopens the dialog. On acceptance
 * in portable mode, the database encryption password is switched to one derived from the username,
 * and the credentials are kept on the App object.
 */
using eDoctor.Repositories;
using Postman;
using Postman.Services;
using System;
using System.Windows;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;
using eDoctor.Properties;
using Utilities;
using eDoctor.ViewModel;
using eDoctor.Model;
using System.Text;

namespace eDoctor.Common.ApiManager
{
    /// <summary>
    /// Body sent to the login service: the Base64 "username:password", the username hash and the
    /// portable flag.
    /// </summary>
    public class EasyAuthRequestUser
    {
        public string accessToken { get; set; }
        public string hashedUser { get; set; }
        public bool isPortable { get; set; }
    }

    public class EasyAuthRequestLicense
    {
        public DateTime InfoCallerIDLog {get;set;}
        public DateTime InfoMyDataLog { get; set; }
        public DateTime InfoMyHealthLog { get; set; }
        public string activationKey { get; set; }
        public string accessToken {get;set;}
        public string hashedUser {get;set;}
        public string licenceKey {get;set;}
        public string productID { get;set; }
        public DateTime expDate {get;set;}
        public string customerID { get;set; }
        
    }

    public class EasyActionRequest
    {
        public string licenceKey { get; set; }
        public string hashedUser { get; set; }
        public string accessToken { get; set; }
    }

    /// <summary>
    /// Login reply; of its fields, only dbID is read here, and only in portable mode.
    /// </summary>
    public class PortableAuthRespond
    {
        public bool success { get; set; }
        public string dbID { get; set; }

        //# Licence Info #//
        public string Licence { get; set; }
        public string prodctID { get; set; }
        public string activationKey { get; set; }
        public DateTime ExpDate { get; set; }

        public string message { get; set; }
    }

    public static class PortableManager
    {
        public static void PortableAuth()
        {
            //#auth# password//
            while (true)
            {
                var window = new CredentialsPromptWindow();
                window.Activate();
                // A false dialog result, from cancel or close, leaves the loop and ends the
                // application below.
                if (!(bool)window.ShowDialog())
                {
                    break;
                }
                string username = window.UsernameTextBox.Text;
                string password = window.PasswordPasswordBox.Password;

                // Checked before each attempt, so an offline user gets a connection message
                // instead of a wrong-credentials one.
                if (!Utils.CheckForInternetConnection())
                {
                    MessageBox.Show("Παρακαλώ ελέγξτε την σύνδεσή σας στο Ίντερνετ.", "Σφάλμα",
                                    System.Windows.MessageBoxButton.OK);
                    continue;
                }

                // Any reply other than "false" counts as success and returns. Otherwise a
                // wrong-credentials message is shown and the dialog opens again.
                if (AuthenticationWithApi(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)),
                    Utils.createHash(username), App.IsPortable,password,username))
                    return;
                else
                    MessageBox.Show("Λάθος Κωδικός ή Username.", "Ενημέρωση",
                                    System.Windows.MessageBoxButton.OK);
            }
            MessageBox.Show("Η εφαρμογή θα τερματιστεί.", "Ενημέρωση",
                                    System.Windows.MessageBoxButton.OK);
            // Shutdown asks WPF to close; Environment.Exit(-1) then ends the process at once with
            // exit code -1.
            Application.Current.Shutdown();
            Environment.Exit(-1);
        }

        //# Έλεγχος Σύνδεσης με το Login της alvarel για Κωδικό και Username #//
        private static bool AuthenticationWithApi(string base64User, string hashedUser,bool isPortable,string UserPassword,string UserUsername)
        {
            EasyAuthRequestUser PortableRequest = new EasyAuthRequestUser();

            PortableRequest.accessToken = base64User;
            PortableRequest.hashedUser = hashedUser;
            PortableRequest.isPortable = isPortable;
            JavaScriptSerializer js = new JavaScriptSerializer();
            string parameters = js.Serialize(PortableRequest);

            // The sign-in service is at the address of the setting PortableAuthUrl.
            string proUrl = System.Configuration.ConfigurationManager.AppSettings["PortableAuthUrl"];

            string url = proUrl;
            string strMessage;

            string response = Postman.Services.Service.PostMessage(out strMessage, url, parameters, "application/json");

            if (response == "false")
            {
                return false;
            }
            // Unlike the receipt calls, the reply is parsed from the returned string itself rather
            // than from strMessage, and its success field is not checked.
            PortableAuthRespond res = JsonConvert.DeserializeObject<PortableAuthRespond>(response);
            App _app = Application.Current as App;
            if (isPortable)
            {
                // Order matters: the server's dbID is added to the old encryption passwords before
                // DB_ENCRYPTION_PASS is replaced by the hash of the username plus the portable
                // suffix.
                EDoctorContext.AddTo_old_dbEncryptionPasswords(res.dbID);
                EDoctorContext.DB_ENCRYPTION_PASS = Utils.createHash(UserUsername + MatchingStrings.PORATABLE_DB_SUFFIX);
                // The plain username and password are stored on the App instance only in portable
                // mode.
                _app.ServerUsername = UserUsername;
                _app.ServerPassword = UserPassword;
            }

            return true;
        }

    }
}
