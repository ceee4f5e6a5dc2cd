// Stand-in for the licence service and the portable sign-in service: an HTTP server
// (HttpListener) that refuses every request, activation or sign-in, with 403 and an Error
// document (code and message), the form the program's Postman client reads. It grants nothing.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace LicenseService
{
    public class Server : IDisposable
    {
        public const string RefusalMessage = "Η υπηρεσία αδειών δεν ενεργοποίησε το κλειδί.";

        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        /// <summary>Listens at the prefix (e.g. http://127.0.0.1:8733/).</summary>
        public Server(string prefix)
        {
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Refuse(context));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static void Refuse(HttpListenerContext context)
        {
            try
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    reader.ReadToEnd();
                byte[] body = Encoding.UTF8.GetBytes(new XElement("Error", new XElement("code", 403), new XElement("message", RefusalMessage)).ToString());
                context.Response.StatusCode = 403;
                context.Response.ContentType = "application/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
            }
        }
    }
}
