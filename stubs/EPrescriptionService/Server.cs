// Stand-in for the national e-prescription service and the tax authority's invoice service
// (myDATA): an HTTP server (HttpListener) that answers the calls the program's Postman client
// makes. Every reply is computed from what was sent and what the Store holds: documents are
// saved with a new barcode or mark, found again by it and by searches, cancelled, merged; bad
// credentials are refused with 401. Errors are Error documents with a code and a message.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace EPrescriptionService
{
    public class ServiceException : Exception
    {
        public int Status;
        public int Code;
        public string Entity;
        public List<XElement> Violations = new List<XElement>();

        public ServiceException(int status, int code, string message, string entity = null)
            : base(message)
        {
            Status = status;
            Code = code;
            Entity = entity;
        }
    }

    public partial class Server : StandIns.StandInServer
    {
        private const int PageSize = 20;
        private readonly Store store;

        /// <summary>Listens at the prefix (e.g. http://127.0.0.1:8731/) on the store kept in the data folder.</summary>
        public Server(string prefix, string dataFolder)
            : base(prefix)
        {
            store = new Store(dataFolder);
        }

        protected override void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            try
            {
                Reply reply;
                lock (store.Lock)
                {
                    reply = path.StartsWith("mydata/")
                        ? MyData(request.HttpMethod, path.Substring("mydata/".Length), request.QueryString, body, request.Headers)
                        : EPrescription(request.HttpMethod, path, request.QueryString, body, Authenticate(request));
                }
                Send(context, 200, reply.ContentType, reply.Body);
            }
            catch (ServiceException ex)
            {
                XElement error = new XElement("Error", new XElement("code", ex.Code), new XElement("message", ex.Message));
                if (ex.Entity != null)
                    error.Add(new XElement("entity", ex.Entity));
                if (ex.Violations.Count > 0)
                    error.Add(new XElement("violations", ex.Violations));
                Send(context, ex.Status, "application/xml", Encoding.UTF8.GetBytes(error.ToString()));
            }
            catch (Exception ex)
            {
                XElement error = new XElement("Error", new XElement("code", 500), new XElement("message", ex.Message));
                Send(context, 500, "application/xml", Encoding.UTF8.GetBytes(error.ToString()));
            }
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            Answer(context, status, contentType + (contentType.StartsWith("application/pdf") ? "" : "; charset=utf-8"), body);
        }

        private class Reply
        {
            public string ContentType;
            public byte[] Body;
        }

        private static Reply Xml(XElement document)
        {
            return new Reply { ContentType = "application/xml", Body = Encoding.UTF8.GetBytes(document.ToString()) };
        }

        private static Reply Json(string json)
        {
            return new Reply { ContentType = "application/json", Body = Encoding.UTF8.GetBytes(json) };
        }

        private static Reply Empty()
        {
            return new Reply { ContentType = "text/plain", Body = new byte[0] };
        }

        private static ServiceException NotFound(string message, string entity = null)
        {
            return new ServiceException(404, 404, message, entity);
        }

        /// <summary>The doctor whose HTTP basic credentials the request carries; 401 otherwise.</summary>
        private Doctor Authenticate(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic "))
            {
                string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
                Doctor doctor = store.Doctors.FirstOrDefault(d => credentials.Length == 2 && d.Username == credentials[0] && d.Password == credentials[1]);
                if (doctor != null)
                    return doctor;
            }
            throw new ServiceException(401, 401, "Λανθασμένο όνομα χρήστη ή κωδικός πρόσβασης.");
        }

        /// <summary>
        /// One page (from ?page=, 1 by default) of a stored list document: its items under
        /// contents, and totalEntries set to how many there are in all.
        /// </summary>
        private static XElement Page(XElement document, NameValueCollection query)
        {
            XElement contents = document.Element("contents");
            if (contents == null)
                return document;
            List<XElement> items = contents.Elements().ToList();
            int page;
            if (!int.TryParse(query["page"], out page) || page < 1)
                page = 1;
            XElement result = new XElement(document);
            result.SetElementValue("totalEntries", items.Count);
            result.Element("contents").ReplaceNodes(items.Skip((page - 1) * PageSize).Take(PageSize));
            return result;
        }

        private static Match Route(string path, string pattern)
        {
            return Regex.Match(path, "^" + pattern + "$");
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        private static string Field(JObject document, string name)
        {
            JObject field = document[name] as JObject;
            return field == null ? null : (string)field["value"];
        }

        private static void SetField(JObject document, string name, string value)
        {
            document[name] = new JObject(new JProperty("value", value));
        }
    }
}
