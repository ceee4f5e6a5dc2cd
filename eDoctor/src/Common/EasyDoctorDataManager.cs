/*
 * Sends referral packs to a web service and reads them back. Each call wraps the user's token and
 * hash in an EasyDocotorData object, serializes it to JSON with JavaScriptSerializer and POSTs it
 * through Postman.Services.Service.PostMessage. The reply is parsed with Newtonsoft.Json into
 * EasyDocotorDataResponce. The service address is read from appSettings once, when the class is
 * first used.
 */
using System.Collections.Generic;

namespace eDoctor.Common
{
    public static class EasyDoctorDataManager
    {

        /// <summary>
        /// The referral-pack service (appSettings EasyDoctorDataServiceUrl, ending with '/').
        /// </summary>
        private static readonly string URL = System.Configuration.ConfigurationManager.AppSettings["EasyDoctorDataServiceUrl"] ?? @"https://medsuite.example/easydoctordata/api/";

        public static bool CreateOrUpdatePacks(out string message, string base64User, string hashedUser, List<ReferralPack> data)
        {
            EasyDocotorData DocktorAuthentication = new EasyDocotorData();
            DocktorAuthentication.accessToken = base64User;
            DocktorAuthentication.hashedUser = hashedUser;
            DocktorAuthentication.referralPacks = data;

            string ContentData = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(DocktorAuthentication);
            string url = URL + "easypacks/createupdate";


            string strResult;

            // PostMessage puts the reply body into strResult and returns the string "false" when
            // the server answered with an error. Any other return value counts as success here.
            string strEverything_ok_with_request = Postman.Services.Service.PostMessage(out strResult, url, ContentData, "application/json");

            // Both branches parse strResult the same way. Only the returned bool differs, and it
            // follows the "false" check rather than the success field of the reply.
            if (strEverything_ok_with_request == "false")//it means that is normal error that the server sent us
            {
                EasyDocotorDataResponce request = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyDocotorDataResponce>(strResult);
                message = request.message;
                return false;
            }
            else
            {
                EasyDocotorDataResponce request = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyDocotorDataResponce>(strResult);
                message = request.message;
                return true;
            }
        }

        public static List<ReferralPack> GetReferralPacks(out string message, string base64User, string hashedUser)
        {
            EasyDocotorData DocktorAuthentication = new EasyDocotorData();
            DocktorAuthentication.accessToken = base64User;
            DocktorAuthentication.hashedUser = hashedUser;


            string ContentData = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(DocktorAuthentication);
            // No referralPacks are assigned, so the request carries the empty list from the field
            // initializer.
            string url = URL + "easypacks/read";


            string strResult;

            string strEverything_ok_with_request = Postman.Services.Service.PostMessage(out strResult, url, ContentData, "application/json");

                // The PostMessage status is not checked here. The reply body is parsed in every
                // case, and its data list, which may be null, is returned.
                EasyDocotorDataResponce request = Newtonsoft.Json.JsonConvert.DeserializeObject<EasyDocotorDataResponce>(strResult);
                message = request.message;
                return request.data;
        }

        public class EasyDocotorData
        {
            public string hashedUser;
            public string accessToken;
            /// <summary>
            /// Neither method in this class sets LicenceKey, so it is serialized as null.
            /// </summary>
            public string LicenceKey;
            public List<ReferralPack> referralPacks = new List<ReferralPack>();
        }

        public class EasyDocotorDataResponce
        {
            public bool success { get; set; }
            public string message { get; set; }
            public bool resetbool { get; set; }
            public List<ReferralPack> data { get; set; }
        }
    }
}
