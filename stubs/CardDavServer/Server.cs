// Stand-in for the CardDAV server of the caller-ID export (iPhone): an HTTP server
// (HttpListener) whose prefix is the root of the address books, answering the two requests the
// program makes with HTTP basic credentials:
//   PROPFIND <user>/default/         the address book's cards (207 Multi-Status)
//   PUT      <user>/default/<name>   stores a vCard (201 new, 204 replaced)
// Accounts are the lines "username:password" of accounts.txt in the data folder; the cards of a
// user are kept as <data>/<user>/<name>.vcf. Wrong credentials, or another user's address book,
// get 401.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace CardDavServer
{
    public class Server : StandIns.StandInServer
    {
        private readonly string dataFolder;
        private readonly object storeLock = new object();

        /// <summary>Listens at the prefix (e.g. http://127.0.0.1:8735/dav.php/addressbooks/) on the data folder.</summary>
        public Server(string prefix, string dataFolder)
            : base(prefix)
        {
            this.dataFolder = dataFolder;
        }

        protected override void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            // <user>/default/ or <user>/default/<name>
            string[] path = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length)).Split('/');
            if (path.Length != 3 || path[0] == "" || path[1] != "default")
            {
                Send(context, 404, "");
                return;
            }
            string user = path[0], card = path[2];
            if (!Authenticated(request.Headers["Authorization"], user))
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"CardDAV\"");
                Send(context, 401, "");
                return;
            }
            string book = Path.Combine(dataFolder, user);
            lock (storeLock)
            {
                if (request.HttpMethod == "PROPFIND" && card == "")
                    Send(context, 207, MultiStatus(request.Url.AbsolutePath, book));
                else if (request.HttpMethod == "PUT" && card != "" && card.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    if (!body.StartsWith("BEGIN:VCARD") || !body.TrimEnd().EndsWith("END:VCARD"))
                    {
                        Send(context, 415, "");
                        return;
                    }
                    Directory.CreateDirectory(book);
                    string file = Path.Combine(book, card + ".vcf");
                    bool replaced = File.Exists(file);
                    File.WriteAllText(file, body, Encoding.UTF8);
                    Send(context, replaced ? 204 : 201, "");
                }
                else
                    Send(context, 405, "");
            }
        }

        /// <summary>Whether the basic credentials (ISO-8859-1) are an account's and name this user.</summary>
        private bool Authenticated(string header, string user)
        {
            if (header == null || !header.StartsWith("Basic "))
                return false;
            string credentials;
            try { credentials = Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(header.Substring(6))); }
            catch (FormatException) { return false; }
            string accounts = Path.Combine(dataFolder, "accounts.txt");
            return credentials.StartsWith(user + ":") && File.Exists(accounts) && File.ReadAllLines(accounts).Contains(credentials);
        }

        /// <summary>The address book and each of its cards, with the card's ETag.</summary>
        private static string MultiStatus(string href, string book)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><d:multistatus xmlns:d=\"DAV:\" xmlns:card=\"urn:ietf:params:xml:ns:carddav\">");
            xml.Append("<d:response><d:href>" + SecurityElement.Escape(href) + "</d:href><d:propstat><d:prop><d:resourcetype><d:collection/><card:addressbook/></d:resourcetype></d:prop><d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response>");
            if (Directory.Exists(book))
            {
                foreach (string file in Directory.GetFiles(book, "*.vcf"))
                {
                    string etag = File.GetLastWriteTimeUtc(file).Ticks.ToString("x");
                    xml.Append("<d:response><d:href>" + SecurityElement.Escape(href + Uri.EscapeDataString(Path.GetFileNameWithoutExtension(file))) + "</d:href><d:propstat><d:prop><d:getetag>\"" + etag + "\"</d:getetag><d:getcontenttype>text/vcard</d:getcontenttype></d:prop><d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response>");
                }
            }
            return xml.Append("</d:multistatus>").ToString();
        }

        private static void Send(HttpListenerContext context, int status, string body)
        {
            Answer(context, status, body.Length > 0 ? "application/xml; charset=utf-8" : null, Encoding.UTF8.GetBytes(body));
        }
    }
}
