/*
 * Reports application usage to a remote web service by POSTing JSON. Callers build an
 * EasyStatistics or EasyStatisticsBase object and fill its identity fields, for example with
 * PopulateStatisticsBase, which reads them from settings and the license. They then pass the
 * object to emOpen, CallerIDLastUseApi or FileExplorerUsed. Each of these serializes the whole
 * object, posts it to an endpoint under the configured base URL, and writes the deserialized reply
 * back into the object's Responce property. Exceptions do not leave these methods; a generic
 * message is left in Responce instead.
 */
using Postman.Services;
using System;
using System.Web.Script.Serialization;
using eDoctor.Model;
using Utilities;

namespace eDoctor.Common.ApiManager
{
    public static class EasyStatisticsManager
    {
        /// <summary>
        /// The usage service (appSettings EasyStatisticsServiceUrl, ending with '/').
        /// </summary>
        static readonly string URL = System.Configuration.ConfigurationManager.AppSettings["EasyStatisticsServiceUrl"] ?? "https://usage.example/easyUsage/api/";
        /// <summary>
        /// Reply body from the service, parsed with Json.NET. The catch blocks below also write
        /// local error text into message.
        /// </summary>
        public class EasyStatisticsResponce
        {
            public bool success { get; set;}
            public string message { get; set; }
        }
        public class OSInfo{
            public string DotNetVersion { get; set; }
        }

        /// <summary>
        /// TemplateUses maps string keys to counts. The constructor creates an empty dictionary so
        /// callers can add entries without a null check.
        /// </summary>
        public class FileExplorerUse
        {
            public FileExplorerUse()
            {
                TemplateUses = new System.Collections.Generic.Dictionary<string, int>();
            }
            public System.Collections.Generic.Dictionary<string,int> TemplateUses { get; set; }
            public int FolderSize { get; set; }

        }
        /// <summary>
        /// Identity fields shared by every request. Responce is a public property, so
        /// JavaScriptSerializer includes it in the posted JSON as well.
        /// </summary>
        public class EasyStatisticsBase
        {
            
            public string LicenceKey { get; set; }
            public string HashedID { get; set; }
            public string CustomerID { get; set; }
            public EasyStatisticsResponce Responce { get; set; }
        }
        public class EasyStatistics : EasyStatisticsBase
        {
            
            /// <summary>
            /// The nested objects are created up front, so callers and the serializer find OSInfo
            /// and FileExpolorer non-null.
            /// </summary>
            public EasyStatistics()
            {
                OSInfo = new OSInfo();
                FileExpolorer = new FileExplorerUse();
            }
            /// <summary>
            /// Dates that are never set are sent as DateTime.MinValue.
            /// </summary>
            public DateTime CallerIDLastUse { get; set; }
            public DateTime MyDataLastUse { get; set; }
            public DateTime MyHealthLastUse { get; set; }
            public OSInfo OSInfo { get; set; }
            public FileExplorerUse FileExpolorer { get; set; }
        }
        /// <summary>
        /// Returns false only when the response code is the string "false" or an exception occurs.
        /// Both branches parse the body the same way, so Responce holds the service reply whether
        /// or not the call succeeded.
        /// </summary>
        public static bool emOpen(EasyStatistics easyUsage)
        {
            try
            {
                bool retval = false;
               
                var json = new JavaScriptSerializer().Serialize(easyUsage);
                var url = URL + "easyStatistics/emOpen";
                string resp_body;
                
                // Any code other than "false", including an unexpected one, is treated as success.
                var resp_code = Service.PostMessage(out resp_body, url, json, "application/json");
                
                if (resp_code == "false") 
                { 
                   
                    EasyStatisticsResponce resp = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyStatisticsResponce>(resp_body);
                    easyUsage.Responce = resp;
                    retval = false;
                }
                else
                {
                    
                    EasyStatisticsResponce resp = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyStatisticsResponce>(resp_body);
                    easyUsage.Responce = resp;
                    retval = true;
                }
                return retval;
            }
            catch (Exception )
            {
                // Exceptions from posting and from parsing the body both end here. An existing
                // Responce is reused if present, and only its message is overwritten.
                if (easyUsage.Responce == null)
                    easyUsage.Responce = new EasyStatisticsResponce();
                easyUsage.Responce.message = "Something went wrong";
                return false;
            }
        }
        /// <summary>
        /// Same flow and return rule as emOpen, but posted to the CallerIDLastUseApi endpoint.
        /// </summary>
        public static bool CallerIDLastUseApi(EasyStatistics easyUsage)
        {
            try
            {
                bool retval = false;
                var json = new JavaScriptSerializer().Serialize(easyUsage);
                var url = URL + "easyStatistics/CallerIDLastUseApi";
                string resp_body;

                var resp_code = Service.PostMessage(out resp_body, url, json, "application/json");

                if (resp_code == "false")
                {

                    EasyStatisticsResponce resp = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyStatisticsResponce>(resp_body);
                    easyUsage.Responce = resp;
                    retval = false;
                }
                else
                {

                    EasyStatisticsResponce resp = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyStatisticsResponce>(resp_body);
                    easyUsage.Responce = resp;
                    retval = true;
                }
                return retval;
            }
            catch (Exception )
            {
                if (easyUsage.Responce == null)
                    easyUsage.Responce = new EasyStatisticsResponce();
                easyUsage.Responce.message = "Something went wrong";
                return false;
            }
        }

        /// <summary>
        /// Takes the base type, so any derived object can be sent. Nothing is returned, so the
        /// outcome is visible only through Responce.
        /// </summary>
        public static void FileExplorerUsed(EasyStatisticsBase easyUsage)
        {
            try
            {
                var json = new JavaScriptSerializer().Serialize(easyUsage);
                var url = URL + "easyStatistics/FEUse";
                string resp_body;

                var resp_code = Service.PostMessage(out resp_body, url, json, "application/json");

                if (resp_code == "false")
                {

                    EasyStatisticsResponce resp = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyStatisticsResponce>(resp_body);
                    easyUsage.Responce = resp;
                }
                else
                {

                    EasyStatisticsResponce resp = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyStatisticsResponce>(resp_body);
                    easyUsage.Responce = resp;
                }
            }
            catch (Exception )
            {
                if (easyUsage.Responce == null)
                    easyUsage.Responce = new EasyStatisticsResponce();
                easyUsage.Responce.message = "Something went wrong";
            }
        }


        /// <summary>
        /// The docent id is passed through Utils.createHash, so HashedID holds only its hash. If
        /// this method is not called before a post, these fields are serialized as null.
        /// </summary>
        public static void PopulateStatisticsBase(EasyStatisticsBase easyBase)
        {
            string DocentId = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SettingsCode.docentId);
            easyBase.LicenceKey = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SettingsCode.LicenceKey);
            easyBase.HashedID = Utilities.Utils.createHash(DocentId);
            easyBase.CustomerID = App.license.CustomerID;
        }
    }


}
