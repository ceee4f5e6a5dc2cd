// Stand-in for the tax authority's invoice service (myDATA): invoices are checked, given a mark,
// kept per issuer, listed back and cancelled. Users are known by their user id and subscription
// key (headers aade-user-id, Ocp-Apim-Subscription-Key).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace EPrescriptionService
{
    public partial class Server
    {
        private Reply MyData(string method, string path, NameValueCollection query, string body, NameValueCollection headers)
        {
            MyDataUser user = store.MyDataUsers.FirstOrDefault(u => u.UserId == headers["aade-user-id"] && u.SubscriptionKey == headers["Ocp-Apim-Subscription-Key"]);
            if (user == null)
                throw new ServiceException(401, 401, "Λανθασμένα στοιχεία πρόσβασης στο myDATA.");
            if (method == "POST" && path == "SendInvoices")
                return Xml(SendInvoices(user, XElement.Parse(body)));
            if (method == "POST" && path == "CancelInvoice")
                return Xml(CancelInvoice(user, query["mark"]));
            if (method == "GET" && path == "RequestTransmittedDocs")
            {
                long after;
                long.TryParse(query["mark"], out after);
                IEnumerable<XElement> invoices = Invoices(user).Where(i => (long)i.Element("mark") > after).OrderBy(i => (long)i.Element("mark"));
                return Xml(new XElement("RequestedDoc", new XElement("invoicesDoc", invoices)));
            }
            throw NotFound("Άγνωστη κλήση myDATA " + method + " " + path + ".");
        }

        private IEnumerable<XElement> Invoices(MyDataUser user)
        {
            return store.Under("mydata/invoices/").Select(i => XElement.Parse(i.Value)).Where(i => (string)i.Element("issuer").Element("vatNumber") == user.VatNumber).ToList();
        }

        private long NextMark()
        {
            return store.Under("mydata/invoices/").Concat(store.Under("mydata/cancellations/")).Select(i => long.Parse(i.Key.Substring(i.Key.LastIndexOf('/') + 1))).DefaultIfEmpty(400000000000000L).Max() + 1;
        }

        /// <summary>
        /// Each invoice is accepted when it is the user's (issuer VAT number), has a series and a
        /// number not used before, and its gross value is its net value plus VAT.
        /// </summary>
        private XElement SendInvoices(MyDataUser user, XElement invoicesDoc)
        {
            XElement responseDoc = new XElement("ResponseDoc");
            int index = 0;
            foreach (XElement invoice in invoicesDoc.Elements("invoice"))
            {
                index++;
                XElement header = invoice.Element("invoiceHeader");
                XElement summary = invoice.Element("invoiceSummary");
                List<string> errors = new List<string>();
                if ((string)invoice.Element("issuer").Element("vatNumber") != user.VatNumber)
                    errors.Add("Ο ΑΦΜ του εκδότη δεν ανήκει στον χρήστη.");
                if (string.IsNullOrEmpty((string)header.Element("series")) || string.IsNullOrEmpty((string)header.Element("aa")))
                    errors.Add("Λείπει η σειρά ή ο αριθμός του παραστατικού.");
                else if (Invoices(user).Any(i => (string)i.Element("invoiceHeader").Element("series") == (string)header.Element("series") && (string)i.Element("invoiceHeader").Element("aa") == (string)header.Element("aa") && i.Element("cancelledByMark") == null))
                    errors.Add("Το παραστατικό " + (string)header.Element("series") + " " + (string)header.Element("aa") + " έχει ήδη διαβιβαστεί.");
                if (Decimal(summary, "totalGrossValue") != Decimal(summary, "totalNetValue") + Decimal(summary, "totalVatAmount"))
                    errors.Add("Η συνολική αξία δεν ισούται με την καθαρή αξία και τον ΦΠΑ.");
                XElement response = new XElement("response", new XElement("index", index));
                if (errors.Count > 0)
                {
                    response.Add(new XElement("errors", errors.Select(e => new XElement("error", new XElement("message", e), new XElement("code", 101)))), new XElement("statusCode", "ValidationError"));
                }
                else
                {
                    long mark = NextMark();
                    string uid = Uid(user.VatNumber, invoice);
                    XElement kept = new XElement("invoice", new XElement("uid", uid), new XElement("mark", mark), invoice.Elements());
                    store.Put("mydata/invoices/" + mark, kept.ToString());
                    response.Add(new XElement("invoiceUid", uid), new XElement("invoiceMark", mark), new XElement("qrUrl", prefix + "mydata/invoices/" + uid), new XElement("statusCode", "Success"));
                }
                responseDoc.Add(response);
            }
            return responseDoc;
        }

        /// <summary>Cancels one of the user's invoices, which gets the mark of the cancellation.</summary>
        private XElement CancelInvoice(MyDataUser user, string mark)
        {
            string path = "mydata/invoices/" + mark;
            XElement invoice = store.GetXml(path);
            if (invoice == null || (string)invoice.Element("issuer").Element("vatNumber") != user.VatNumber)
                throw NotFound("Το παραστατικό με ΜΑΡΚ " + mark + " δεν βρέθηκε.", mark);
            if (invoice.Element("cancelledByMark") != null)
                throw new ServiceException(409, 409, "Το παραστατικό έχει ήδη ακυρωθεί.", mark);
            long cancellation = NextMark();
            invoice.Element("mark").AddAfterSelf(new XElement("cancelledByMark", cancellation));
            store.Put(path, invoice.ToString());
            store.Put("mydata/cancellations/" + cancellation, new XElement("cancellation", new XElement("cancels", mark)).ToString());
            return new XElement("ResponseDoc", new XElement("response", new XElement("index", 1), new XElement("invoiceMark", cancellation), new XElement("statusCode", "Success")));
        }

        private static decimal Decimal(XElement parent, string name)
        {
            return decimal.Parse((string)parent.Element(name) ?? "0", CultureInfo.InvariantCulture);
        }

        private static string Uid(string vatNumber, XElement invoice)
        {
            XElement header = invoice.Element("invoiceHeader");
            string key = vatNumber + "-" + (string)header.Element("issueDate") + "-" + (string)invoice.Element("issuer").Element("branch") + "-" + (string)header.Element("invoiceType") + "-" + (string)header.Element("series") + "-" + (string)header.Element("aa");
            using (SHA1 sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", "");
        }
    }
}
