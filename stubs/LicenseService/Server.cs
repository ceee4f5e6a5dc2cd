// Stand-in for the licence service and the portable sign-in service: an HTTP server
// (HttpListener) that refuses every request, activation or sign-in, with 403 and an Error
// document (code and message), the form the program's Postman client reads. It grants nothing.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace LicenseService
{
    public class Server : StandIns.StandInServer
    {
        public const string RefusalMessage = "Η υπηρεσία αδειών δεν ενεργοποίησε το κλειδί.";

        /// <summary>Listens at the prefix (e.g. http://127.0.0.1:8733/).</summary>
        public Server(string prefix)
            : base(prefix)
        {
        }

        protected override void Handle(HttpListenerContext context)
        {
            try
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    reader.ReadToEnd();
                Answer(context, 403, "application/xml; charset=utf-8", Encoding.UTF8.GetBytes(new XElement("Error", new XElement("code", 403), new XElement("message", RefusalMessage)).ToString()));
            }
            catch (HttpListenerException)
            {
            }
        }
    }
}
