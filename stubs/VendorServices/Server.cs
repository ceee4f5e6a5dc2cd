// Stand-in for the vendor and partner web services the program calls over HTTP: an HTTP server
// (HttpListener) that answers, under one address, the receipt service (easyreceipts/), the
// referral-pack service (easydoctordata/), the usage reports (easyUsage/), the statistics portal
// (reports/), the banners (banners/), the news pages (news/), the card-payment provider (viva/) and
// the prevention programme's server (prevention/). Replies are computed from what was sent and kept
// in memory while the server runs: receipts and their series numbers, packs, reports, QR texts,
// orders; the news items are read from the data folder.
// Callers of the receipt and pack services are known by their token (Base64 "user:password")
// and the hash of their user name, which must agree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VendorServices
{
    public class ServiceException : Exception
    {
        public int Status;

        public ServiceException(int status, string message)
            : base(message)
        {
            Status = status;
        }
    }

    public partial class Server : StandIns.StandInServer
    {
        private readonly object storeLock = new object();
        private readonly string dataFolder;

        /// <summary>
        /// Listens at the prefix (e.g. http://127.0.0.1:8732/); the news items are in news.xml of
        /// the data folder (by default data/ next to the program).
        /// </summary>
        public Server(string prefix, string dataFolder = null)
            : base(prefix)
        {
            this.dataFolder = dataFolder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        }

        private class Reply
        {
            public int Status = 200;
            public string ContentType;
            public string Body;
        }

        protected override void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = string.Join("/", request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Reply reply;
            try
            {
                lock (storeLock)
                {
                    if (path.StartsWith("easyreceipts/api/easyreceipt/"))
                        reply = Json(EasyReceipt(path.Substring("easyreceipts/api/easyreceipt/".Length), Parse(body)));
                    else if (path.StartsWith("easydoctordata/api/easypacks/"))
                        reply = Json(EasyPacks(path.Substring("easydoctordata/api/easypacks/".Length), Parse(body)));
                    else if (path.StartsWith("easyUsage/api/easyStatistics/"))
                        reply = Json(Usage(path.Substring("easyUsage/api/easyStatistics/".Length), Parse(body)));
                    else if (path.StartsWith("viva/"))
                        reply = Json(Viva(path.Substring("viva/".Length), request, body));
                    else if (path.StartsWith("prevention/"))
                        reply = Prevention(path.Substring("prevention/".Length), request.QueryString);
                    else if (path.StartsWith("banners/") || path == "banners")
                        reply = Banners(path.Length > "banners/".Length ? path.Substring("banners/".Length) : "");
                    else if (path.StartsWith("news/"))
                        reply = News(path.Substring("news/".Length));
                    else if (path.StartsWith("reports/"))
                        reply = Reports(path.Substring("reports/".Length), request.QueryString, body);
                    else
                        throw new ServiceException(404, "Άγνωστη διεύθυνση " + path + ".");
                }
            }
            catch (ServiceException ex)
            {
                reply = Json(new JObject(new JProperty("success", false), new JProperty("message", ex.Message), new JProperty("status", ex.Status)));
                reply.Status = ex.Status;
            }
            catch (Exception ex)
            {
                reply = Json(new JObject(new JProperty("success", false), new JProperty("message", ex.Message), new JProperty("status", 500)));
                reply.Status = 500;
            }
            Send(context, reply);
        }

        private static void Send(HttpListenerContext context, Reply reply)
        {
            Answer(context, reply.Status, reply.ContentType + "; charset=utf-8", Encoding.UTF8.GetBytes(reply.Body));
        }

        private static Reply Json(JObject document)
        {
            return new Reply { ContentType = "application/json", Body = document.ToString(Formatting.None) };
        }

        private static Reply Text(string contentType, string text)
        {
            return new Reply { ContentType = contentType, Body = text };
        }

        /// <summary>
        /// The JSON body; dates stay as sent ("\/Date(ms)\/" from the program's serializer).
        /// </summary>
        private static JObject Parse(string body)
        {
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None })
                    return JObject.Load(reader);
            }
            catch (JsonException)
            {
                throw new ServiceException(400, "Το αίτημα δεν είναι JSON.");
            }
        }

        /// <summary>A date as the program's serializer writes it ("\/Date(ms)\/") or ISO 8601.</summary>
        private static DateTime? ParseDate(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;
            string text = (string)token;
            if (text.StartsWith("/Date(") || text.StartsWith("\\/Date("))
            {
                string digits = new string(text.SkipWhile(c => c != '(').Skip(1).TakeWhile(c => c == '-' || char.IsDigit(c)).ToArray());
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(long.Parse(digits)).ToLocalTime();
            }
            DateTime date;
            return DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }

        /// <summary>
        /// The caller of the receipt and pack services: the user name in the token, which must hash
        /// (MD5, hex) to hashedUser; 401 otherwise.
        /// </summary>
        private static string Caller(JObject request)
        {
            string token = (string)request["accessToken"];
            string hashedUser = (string)request["hashedUser"];
            string user = null;
            try
            {
                string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(token ?? "")).Split(new[] { ':' }, 2);
                if (credentials.Length == 2 && credentials[0] != "" && credentials[1] != "")
                    user = credentials[0];
            }
            catch (FormatException)
            {
            }
            if (user == null || hashedUser != Md5(user))
                throw new ServiceException(401, "Λανθασμένα στοιχεία χρήστη.");
            return hashedUser;
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private static JObject Ok(string message)
        {
            return new JObject(new JProperty("success", true), new JProperty("message", message));
        }
    }
}
