// Stand-in for Google's sign-in (OAuth 2.0, installed-app flow) of the caller-ID export to
// Google Drive: an HTTP server (HttpListener) answering the three addresses the Google sign-in
// library calls under its prefix:
//   GET  auth    signs in the one account of this stand-in at once: redirects to redirect_uri
//                with a new code and the request's state
//   POST token   a code (once) or a refresh token gives an access token, a refresh token and an
//                identity token (a JWT, unsigned) holding the account's e-mail address
//   POST revoke  forgets the token
// Each request must name a client_id; the codes and tokens live as long as the server.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace GoogleSignIn
{
    public class Server : StandIns.StandInServer
    {
        private readonly string email;
        private readonly HashSet<string> codes = new HashSet<string>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();

        /// <summary>Listens at the prefix (e.g. http://127.0.0.1:8737/) and signs in the account with this e-mail address.</summary>
        public Server(string prefix, string email)
            : base(prefix)
        {
            this.email = email;
        }

        protected override void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length);
            NameValueCollection form = request.QueryString;
            if (request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
            if (string.IsNullOrEmpty(form["client_id"]) && path != "revoke")
            {
                Send(context, 400, "{\"error\":\"invalid_client\"}");
                return;
            }
            lock (codes)
            {
                if (path == "auth" && request.HttpMethod == "GET" && !string.IsNullOrEmpty(form["redirect_uri"]))
                {
                    string code = NewToken();
                    codes.Add(code);
                    string redirect = form["redirect_uri"] + (form["redirect_uri"].Contains("?") ? "&" : "?") + "code=" + Uri.EscapeDataString(code) + "&state=" + Uri.EscapeDataString(form["state"] ?? "") + "&scope=" + Uri.EscapeDataString(form["scope"] ?? "");
                    context.Response.Redirect(redirect);
                    Send(context, 302, "");
                }
                else if (path == "token" && request.HttpMethod == "POST")
                {
                    bool granted = form["grant_type"] == "authorization_code" ? codes.Remove(form["code"] ?? "")
                        : form["grant_type"] == "refresh_token" && refreshTokens.Contains(form["refresh_token"] ?? "");
                    if (!granted)
                    {
                        Send(context, 400, "{\"error\":\"invalid_grant\"}");
                        return;
                    }
                    string refreshToken = form["refresh_token"] ?? NewToken();
                    refreshTokens.Add(refreshToken);
                    Send(context, 200, "{\"access_token\":\"" + NewToken() + "\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"refresh_token\":\"" + refreshToken + "\",\"id_token\":\"" + IdToken(form["client_id"]) + "\"}");
                }
                else if (path == "revoke" && request.HttpMethod == "POST")
                {
                    refreshTokens.Remove(form["token"] ?? "");
                    Send(context, 200, "{}");
                }
                else
                    Send(context, 404, "{\"error\":\"not_found\"}");
            }
        }

        private static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string Base64Url(string json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private string IdToken(string clientId)
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            string payload = "{\"iss\":\"" + prefix + "\",\"aud\":\"" + HttpUtility.JavaScriptStringEncode(clientId) + "\",\"sub\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\",\"email\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\",\"iat\":" + now + ",\"exp\":" + (now + 3600) + "}";
            return Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(payload) + ".";
        }

        private static void Send(HttpListenerContext context, int status, string body)
        {
            Answer(context, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body));
        }
    }
}
