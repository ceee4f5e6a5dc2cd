using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Utilities
{
    public static partial class Utils
    {
        /// <summary>
        /// The time of the NTP server that the setting NTP_SERVER names, in local time. Throws
        /// when the server does not answer within three seconds.
        /// </summary>
        public static DateTime GetNetworkTime()
        {
            byte[] ntpData = new byte[48];
            ntpData[0] = 0x1B; // no leap indicator, version 3, client mode

            using (UdpClient client = new UdpClient())
            {
                client.Client.ReceiveTimeout = 3000;
                client.Connect(AppConfigManager.NTP_SERVER, 123);
                client.Send(ntpData, ntpData.Length);
                IPEndPoint remote = null;
                ntpData = client.Receive(ref remote);
            }

            // The transmit timestamp: seconds and fraction since 1900-01-01, big-endian.
            ulong seconds = ((ulong)ntpData[40] << 24) | ((ulong)ntpData[41] << 16) | ((ulong)ntpData[42] << 8) | ntpData[43];
            ulong fraction = ((ulong)ntpData[44] << 24) | ((ulong)ntpData[45] << 16) | ((ulong)ntpData[46] << 8) | ntpData[47];
            ulong milliseconds = seconds * 1000 + fraction * 1000 / 0x100000000UL;
            return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime();
        }

        /// <summary>
        /// Whether the address that the setting INTERNET_CHECK_URL names answers within three
        /// seconds (any HTTP answer counts).
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(AppConfigManager.INTERNET_CHECK_URL);
                request.Timeout = 3000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                return ex.Response != null;
            }
        }

        /// <summary>
        /// Asks the payment provider's token address for an access token (client credentials),
        /// authenticated with the Base64 "client:secret". See PostMessage for the result.
        /// </summary>
        public static string VivaTokenPostMessage(out string result, string url, string base64User, string contentType)
        {
            return PostMessage(out result, url, "grant_type=client_credentials", "Basic " + base64User, contentType);
        }

        /// <summary>
        /// Posts the content to the payment provider's address with the access token. See
        /// PostMessage for the result.
        /// </summary>
        public static string VivaPostMessage(out string result, string url, string content, string jwt, string contentType)
        {
            return PostMessage(out result, url, content, "Bearer " + jwt, contentType);
        }

        /// <summary>
        /// "true" with the answer's body in result, or "false" with the body of the error the
        /// server answered with; a failure without an answer (no network) is thrown.
        /// </summary>
        private static string PostMessage(out string result, string url, string content, string authorization, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            request.Headers[HttpRequestHeader.Authorization] = authorization;
            byte[] body = Encoding.UTF8.GetBytes(content);
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                    return "true";
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }
                ex.Response.Dispose();
                return "false";
            }
        }
    }
}
