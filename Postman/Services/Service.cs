using System;
using System.IO;
using System.Net;
using System.Text;

namespace Postman.Services
{
    /// <summary>
    /// Plain HTTP calls to the program's other web services, and the document templates the
    /// program fills before it sends a prescription or a reference.
    /// </summary>
    public static class Service
    {
        /// <summary>The template of a prescription document (one item in each list).</summary>
        public static string preJsonModel_FilePathName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JsonModels", "Templates", "prescription.json");

        /// <summary>The template of a reference document (one item in each list).</summary>
        public static string referenceJsonModel_FilePathName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JsonModels", "Templates", "reference.json");

        /// <summary>
        /// POSTs the body to the address and returns the reply, which message holds as well. When
        /// the call fails the result is "false" and message holds the reply of the service (or the
        /// reason it could not be reached).
        /// </summary>
        public static string PostMessage(out string message, string url, string body, string contentType)
        {
            message = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = contentType;
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return message = reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                        message = reader.ReadToEnd();
                    ex.Response.Close();
                }
                else
                {
                    message = ex.Message;
                }
                return "false";
            }
        }
    }

    /// <summary>
    /// The client of the licence service, holding the program's authorisation token.
    /// </summary>
    public class Service_License
    {
        public string AuthorizationToken { get; private set; }

        public Service_License(string authorizationToken)
        {
            AuthorizationToken = authorizationToken;
        }
    }
}
