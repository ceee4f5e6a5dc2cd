// Stand-in for the partner services (see Server.cs): the card-payment provider, the prevention
// programme's server, the banners, the news pages and the statistics portal.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace VendorServices
{
    public partial class Server
    {
        private readonly Dictionary<string, DateTime> vivaTokens = new Dictionary<string, DateTime>();
        private readonly List<JObject> vivaOrders = new List<JObject>();
        private readonly List<JObject> preventionVisits = new List<JObject>();
        private readonly List<string> preventionMails = new List<string>();
        private readonly Dictionary<string, string> qrTexts = new Dictionary<string, string>();

        /// <summary>
        /// The card-payment provider: connect/token gives an access token for any client id and
        /// secret (client credentials); checkout/v2/isv/orders creates an order for a merchant with
        /// that token and answers its code. No order is ever paid.
        /// </summary>
        private JObject Viva(string path, HttpListenerRequest request, string body)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            if (path == "connect/token")
            {
                string[] client = new string[0];
                try
                {
                    if (authorization.StartsWith("Basic "))
                        client = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
                }
                catch (FormatException)
                {
                }
                if (client.Length != 2 || client[0] == "" || client[1] == "" || !body.Contains("grant_type=client_credentials"))
                    throw new ServiceException(401, "invalid_client");
                string token = Guid.NewGuid().ToString("N");
                vivaTokens[token] = DateTime.Now.AddHours(1);
                return new JObject(new JProperty("access_token", token), new JProperty("expires_in", 3600),
                    new JProperty("token_type", "Bearer"), new JProperty("scope", "isv"));
            }
            if (path == "checkout/v2/isv/orders")
            {
                DateTime expires;
                if (!authorization.StartsWith("Bearer ") || !vivaTokens.TryGetValue(authorization.Substring(7), out expires) || expires < DateTime.Now)
                    throw new ServiceException(401, "The access token is missing or has expired.");
                string merchant = request.QueryString["merchantId"];
                if (string.IsNullOrEmpty(merchant))
                    throw new ServiceException(400, "merchantId is missing.");
                JObject order = Parse(body);
                if (((int?)order["amount"] ?? 0) <= 0)
                    throw new ServiceException(400, "The amount must be positive.");
                string code = (1000000000000000L + vivaOrders.Count + 1).ToString();
                order["orderCode"] = code;
                order["merchantId"] = merchant;
                order["paid"] = false;
                vivaOrders.Add(order);
                return new JObject(new JProperty("orderCode", code));
            }
            throw new ServiceException(404, "Άγνωστη διεύθυνση viva/" + path + ".");
        }

        /// <summary>
        /// The prevention programme's exams (description, sex: F, M or * for both, lowest age, years
        /// between two exams).
        /// </summary>
        private static readonly object[][] PreventionExams =
        {
            new object[] { "1", "Γενική αίματος", "*", 18, 1 },
            new object[] { "2", "Τεστ Παπανικολάου", "F", 21, 3 },
            new object[] { "3", "Μαστογραφία", "F", 40, 2 },
            new object[] { "4", "PSA", "M", 50, 1 }
        };

        /// <summary>
        /// examscheck.asp: the exams due for the patient's sex and age, each with the date it is
        /// next due (a repetition after the patient's last recorded visit, else today);
        /// examsInsert.asp records a visit (MData "visit|amka|ama|date") with its referrals (DData
        /// "visit|referral*..."); examsMailSend.asp records that the referrals' files were sent.
        /// </summary>
        private Reply Prevention(string page, NameValueCollection query)
        {
            switch (page)
            {
                case "examscheck.asp":
                    string sex = query["sex"], amka = query["amka"];
                    int age;
                    if (string.IsNullOrEmpty(amka) || (sex != "F" && sex != "M") || !int.TryParse(query["age"], out age))
                        throw new ServiceException(400, "sex, age and amka are required.");
                    DateTime? lastVisit = preventionVisits.Where(v => (string)v["amka"] == amka).Select(v => (DateTime?)(DateTime)v["date"]).Max();
                    JArray exams = new JArray(PreventionExams
                        .Where(e => ((string)e[2] == "*" || (string)e[2] == sex) && age >= (int)e[3])
                        .Select(e => new JObject(
                            new JProperty("NextReferralDate", (lastVisit.HasValue ? lastVisit.Value.AddYears((int)e[4]) : DateTime.Today).ToString("yyyy-MM-dd")),
                            new JProperty("examinationid", e[0]),
                            new JProperty("CODE_EDAPI", "PREV" + e[0]),
                            new JProperty("description", e[1]),
                            new JProperty("RepetitionIndex", e[4].ToString()))));
                    return Json(new JObject(new JProperty("PatientAMKA", amka), new JProperty("MATRIXNO", query["matrixno"] ?? ""),
                        new JProperty("ISSUEDATE", DateTime.Today.ToString("yyyy-MM-dd")), new JProperty("sex", sex), new JProperty("age", age.ToString()),
                        new JProperty("exams_data", exams)));
                case "examsInsert.asp":
                    string[] visit = (query["MData"] ?? "").Split('|');
                    string[] referrals = (query["DData"] ?? "").Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime date;
                    if (visit.Length != 4 || visit[1] == "" || !DateTime.TryParse(visit[3], out date) || referrals.Length == 0)
                        throw new ServiceException(400, "MData (visit|amka|ama|date) and DData (visit|referral*) are required.");
                    preventionVisits.Add(new JObject(new JProperty("visit", visit[0]), new JProperty("amka", visit[1]), new JProperty("ama", visit[2]),
                        new JProperty("date", date), new JProperty("referrals", new JArray(referrals.Select(r => r.Split('|').Last())))));
                    return Text("text/plain", "OK");
                case "examsMailSend.asp":
                    if (string.IsNullOrEmpty(query["am"]) || string.IsNullOrEmpty(query["amka"]))
                        throw new ServiceException(400, "am and amka are required.");
                    preventionMails.Add(query["amka"] + "/" + query["fpath2"] + "/" + query["fpath3"]);
                    return Text("text/plain", "OK");
                default:
                    throw new ServiceException(404, "Άγνωστη σελίδα prevention/" + page + ".");
            }
        }

        /// <summary>
        /// banners.xml lists one banner ("news") for every specialty and customer, shown from
        /// yesterday for a year; its pages (Indexb.html, Indexs.html) and the page for no customer
        /// (b/index.html) are plain HTML.
        /// </summary>
        private static Reply Banners(string path)
        {
            if (path == "banners.xml")
            {
                return Text("application/xml", new System.Xml.Linq.XElement("banners",
                    new System.Xml.Linq.XElement("banner",
                        new System.Xml.Linq.XElement("filename", "news"),
                        new System.Xml.Linq.XElement("specialties", "*"),
                        new System.Xml.Linq.XElement("customers", "*"),
                        new System.Xml.Linq.XElement("startDateTime", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss")),
                        new System.Xml.Linq.XElement("endDateTime", DateTime.Today.AddYears(1).ToString("yyyy-MM-dd HH:mm:ss")))).ToString());
            }
            if (path == "news/Indexb.html" || path == "news/Indexs.html" || path == "b/index.html")
                return Text("text/html", "<html><body><p>" + WebUtility.HtmlEncode(path) + "</p></body></html>");
            throw new ServiceException(404, "Άγνωστο banner " + path + ".");
        }

        /// <summary>
        /// The news pages (news.htm, eprescription.htm, newversion.htm, notifications.htm) list the
        /// items of their page in news.xml of the data folder, newest first, read at each request, so
        /// an item added there is served at once: a title, a date ("Ημερομηνία δημοσίευσης: dd MMM
        /// yyyy", Greek months) and a link under news/, where the item's own page shows its text.
        /// </summary>
        private Reply News(string path)
        {
            XElement news = XElement.Load(Path.Combine(dataFolder, "news.xml"));
            XElement page = news.Elements("page").FirstOrDefault(p => (string)p.Attribute("name") == path);
            XElement item = news.Descendants("item").FirstOrDefault(i => (string)i.Attribute("link") == path);
            string body;
            if (page != null)
                body = "<div class=\"body\"><ul class=\"list\">" + string.Concat(page.Elements("item").OrderByDescending(i => (DateTime)i.Attribute("date")).Select(i => "<li><div class=\"item\">" + NewsItem(i)
                    + "<div class=\"itemLink\">" + NewsLink(i, "Περισσότερα") + "</div></div></li>")) + "</ul></div>";
            else if (item != null)
                body = NewsItem(item) + "<p>" + WebUtility.HtmlEncode(item.Value) + "</p>";
            else
                throw new ServiceException(404, "Άγνωστη σελίδα news/" + path + ".");
            return Text("text/html", "<html><head><meta charset=\"utf-8\"></head><body>" + body + "</body></html>");
        }

        /// <summary>An item's title, as a link to its page, and its date.</summary>
        private static string NewsItem(XElement item)
        {
            return "<h3 class=\"itemTitle\">" + NewsLink(item, (string)item.Attribute("title")) + "</h3><div class=\"itemDate\">Ημερομηνία δημοσίευσης: "
                + ((DateTime)item.Attribute("date")).ToString("dd MMM yyyy", CultureInfo.GetCultureInfo("el-GR")) + "</div>";
        }

        private static string NewsLink(XElement item, string text)
        {
            return "<a title=\"" + WebUtility.HtmlEncode((string)item.Attribute("title")) + "\" href=\"" + WebUtility.HtmlEncode((string)item.Attribute("link")) + "\">" + WebUtility.HtmlEncode(text) + "</a>";
        }

        /// <summary>
        /// The statistics portal: api/QR keeps the text of a QR code ({UUID, EncodedData} with the
        /// text in Base64) under its id; Home/Statistics shows the text of ?id= or of ?data=.
        /// </summary>
        private Reply Reports(string path, NameValueCollection query, string body)
        {
            if (path == "api/QR")
            {
                JObject qr = Parse(body);
                string id = (string)qr["UUID"], data = (string)qr["EncodedData"];
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(data))
                    throw new ServiceException(400, "UUID and EncodedData are required.");
                try
                {
                    qrTexts[id] = Encoding.UTF8.GetString(Convert.FromBase64String(data));
                }
                catch (FormatException)
                {
                    throw new ServiceException(400, "EncodedData is not Base64.");
                }
                return Json(Ok(id));
            }
            if (path == "Home/Statistics")
            {
                string text;
                if (query["id"] != null && !qrTexts.TryGetValue(query["id"], out text))
                    throw new ServiceException(404, "Άγνωστο QR " + query["id"] + ".");
                text = query["id"] != null ? qrTexts[query["id"]] : query["data"] ?? "";
                return Text("text/html", "<html><body><pre>" + WebUtility.HtmlEncode(text) + "</pre></body></html>");
            }
            throw new ServiceException(404, "Άγνωστη διεύθυνση reports/" + path + ".");
        }
    }
}
