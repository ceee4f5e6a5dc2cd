/*
 * Sends HTTP requests to one configured service and turns the replies into data classes, text or
 * bytes. Every public call goes through Send, which applies the stored headers, writes the body as
 * UTF-8 and returns the whole reply as bytes. A failed HTTP reply is read as a ServiceError
 * document and rethrown with the service's own code and violations. If that document cannot be
 * read, the HTTP status and the raw text are thrown instead. ReadXml and WriteXml also work
 * without an instance, through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Postman.Services
{
    /// <summary>
    /// The service answered with an error: its code, its message, the entity at fault and the
    /// rules the document broke.
    /// </summary>
    public class ServiceErrorException : Exception
    {
        public int Code { get; private set; }
        public string Entity { get; private set; }
        public List<ViolationDetail> Violations { get; private set; }

        public ServiceErrorException(int code, string message, string entity, List<ViolationDetail> violations)
            : base(message)
        {
            Code = code;
            Entity = entity;
            // Null becomes an empty list, so callers can walk Violations without a null check.
            Violations = violations ?? new List<ViolationDetail>();
        }
    }

    /// <summary>
    /// The reply could not be read as the document that was asked for.
    /// </summary>
    public class ParsingException : Exception
    {
        public ParsingException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The error document the services send with a failed reply.
    /// </summary>
    [XmlRoot("Error")]
    public class ServiceError
    {
        public int code { get; set; }
        public string message { get; set; }
        public string entity { get; set; }
        [XmlArrayItem("violation")]
        public List<ViolationDetail> violations { get; set; }
    }

    /// <summary>
    /// Talks HTTP to one service whose base address is in the program's configuration
    /// (appSettings): GET and POST to paths under it, with the given headers, reading XML replies
    /// into their data classes, JSON replies as text and files as bytes. A reply other than 2xx
    /// carries an Error document and becomes a ServiceErrorException.
    /// </summary>
    public class ServiceClient
    {
        private readonly string baseUrl;
        private readonly Dictionary<string, string> headers;

        public ServiceClient(string appSettingsKey, Dictionary<string, string> requestHeaders)
        {
            baseUrl = ConfigurationManager.AppSettings[appSettingsKey];
            if (string.IsNullOrEmpty(baseUrl))
                throw new ConfigurationErrorsException("The setting " + appSettingsKey + " (the address of the service) is missing from appSettings.");
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";
            // These headers are kept and sent with every request this client makes.
            headers = requestHeaders;
        }

        public static Dictionary<string, string> BasicAuthorization(string username, string password)
        {
            // Null parts become empty, so the user "u" with a null password encodes the UTF-8
            // bytes of "u:".
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes((username ?? "") + ":" + (password ?? "")));
            return new Dictionary<string, string> { { "Authorization", "Basic " + token } };
        }

        /// <summary>
        /// A path with its query; null and empty arguments are left out.
        /// </summary>
        public static string WithQuery(string path, params string[] nameValues)
        {
            List<string> query = new List<string>();
            // The arguments are read in name/value pairs; a trailing name with no value is
            // dropped, since i + 1 must be in range. Only the value is escaped, not the name.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                if (!string.IsNullOrEmpty(nameValues[i + 1]))
                    query.Add(nameValues[i] + "=" + Uri.EscapeDataString(nameValues[i + 1]));
            }
            // WithQuery("search?x=1", "page", "2") gives "search?x=1&page=2". WithQuery("search",
            // "page", "") gives "search" unchanged.
            return query.Count == 0 ? path : path + (path.Contains("?") ? "&" : "?") + string.Join("&", query);
        }

        public static string Segment(object value)
        {
            // Escaping keeps a value in one path segment: "a b/c" becomes "a%20b%2Fc".
            return Uri.EscapeDataString(Convert.ToString(value) ?? "");
        }

        public T GetXml<T>(string path)
        {
            return ReadXml<T>(Send("GET", path, null, null));
        }

        public T PostXml<T>(string path, string body, string contentType = "application/xml")
        {
            return ReadXml<T>(Send("POST", path, body, contentType));
        }

        public string GetJson(string path)
        {
            // The reply is decoded as UTF-8 whatever charset the service declares.
            return Encoding.UTF8.GetString(Send("GET", path, null, null));
        }

        public string PostJson(string path, string json)
        {
            return Encoding.UTF8.GetString(Send("POST", path, json, "application/json"));
        }

        public void Post(string path, string body = "", string contentType = "application/xml")
        {
            // Null becomes "", so a body of length 0 with its Content-Type is still written; Send
            // skips the body only when it gets null.
            Send("POST", path, body ?? "", contentType);
        }

        public byte[] GetBytes(string path)
        {
            return Send("GET", path, null, null);
        }

        /// <summary>
        /// Every page of a paged search: pages are asked for from 1 until the items read reach the
        /// total the service reports, or a page comes back empty.
        /// </summary>
        public List<T> GetAllPages<T>(string path, Func<T, int> itemsOf, Func<T, string> totalOf)
        {
            List<T> pages = new List<T>();
            int read = 0;
            // There is no upper bound; the loop ends only through the return below.
            for (int page = 1; ; page++)
            {
                T current = GetXml<T>(WithQuery(path, "page", page.ToString()));
                pages.Add(current);
                int items = itemsOf(current);
                read += items;
                int total;
                // Say the total is "25" and the pages hold 10, 10 and 5 items. Then read goes 10,
                // 20, 25, and all three pages come back. An empty page is still added before
                // returning. A total that is not a number stops the loop after the first page.
                if (items == 0 || !int.TryParse(totalOf(current), out total) || read >= total)
                    return pages;
            }
        }

        public static T ReadXml<T>(byte[] body)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(body))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught, which XmlSerializer throws for XML
                // that does not match T. The message names T.
                throw new ParsingException("Η απάντηση της υπηρεσίας δεν είναι έγκυρη (" + typeof(T).Name + ").", ex);
            }
        }

        public static string WriteXml<T>(T document)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, document);
                return writer.ToString();
            }
        }

        private byte[] Send(string method, string path, string body, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUrl + path);
            request.Method = method;
            foreach (KeyValuePair<string, string> header in headers)
                request.Headers[header.Key] = header.Value;
            // GET calls pass a null body, so they set no Content-Type or Content-Length.
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                // "application/json" is sent as "application/json; charset=utf-8", which matches
                // the UTF-8 bytes written.
                request.ContentType = contentType + "; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return ReadAll(response);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                {
                    byte[] errorBody = ReadAll(response);
                    ServiceError error;
                    try
                    {
                        error = ReadXml<ServiceError>(errorBody);
                    }
                    catch (ParsingException)
                    {
                        // A reply that is not an Error document, such as an HTML 404 page, gives
                        // Code 404 and the page text as the message.
                        throw new ServiceErrorException((int)response.StatusCode, Encoding.UTF8.GetString(errorBody), null, null);
                    }
                    // Code here is the code inside the document, not the HTTP status.
                    throw new ServiceErrorException(error.code, error.message, error.entity, error.violations);
                }
            }
        }

        private static byte[] ReadAll(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream copy = new MemoryStream())
            {
                // The whole reply is copied into memory before its stream is disposed.
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
