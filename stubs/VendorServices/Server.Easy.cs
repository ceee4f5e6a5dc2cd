// Stand-in for the vendor's receipt, referral-pack and usage services (see Server.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace VendorServices
{
    public partial class Server
    {
        private class ReceiptAccount
        {
            public List<JObject> Receipts = new List<JObject>();
            /// <summary>Whether numbering restarts every year; null until the user answers.</summary>
            public bool? ResetAAPerYear;
            public JArray Packs = new JArray();
        }

        private readonly Dictionary<string, ReceiptAccount> accounts = new Dictionary<string, ReceiptAccount>();
        private readonly List<JObject> usageReports = new List<JObject>();

        private ReceiptAccount Account(JObject request)
        {
            string user = Caller(request);
            ReceiptAccount account;
            if (!accounts.TryGetValue(user, out account))
                accounts[user] = account = new ReceiptAccount();
            return account;
        }

        /// <summary>
        /// upload, Update, updateOne(Old), cancel(old), read, ReceiptSeries and Set/GetResetAAPerYear
        /// of the receipt service. A receipt is known by its UUID, or (receipts from before UUIDs) by
        /// branch, series, number and year.
        /// </summary>
        private JObject EasyReceipt(string operation, JObject request)
        {
            ReceiptAccount account = Account(request);
            List<JObject> sent = (request["receipts"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            JObject reply;
            switch (operation.ToLowerInvariant())
            {
                case "upload":
                    if (sent.Count == 0)
                        throw new ServiceException(400, "Δεν στάλθηκε απόδειξη.");
                    foreach (JObject receipt in sent)
                    {
                        if (string.IsNullOrEmpty((string)receipt["AA"]))
                            throw new ServiceException(400, "Η απόδειξη δεν έχει αριθμό.");
                        if (Find(account, receipt) != null)
                            throw new ServiceException(409, "Η απόδειξη " + receipt["Series"] + " " + receipt["AA"] + " υπάρχει ήδη.");
                        if (string.IsNullOrEmpty((string)receipt["UUID"]))
                            receipt["UUID"] = Guid.NewGuid().ToString();
                        account.Receipts.Add(receipt);
                    }
                    reply = Ok("Η απόδειξη αποθηκεύτηκε.");
                    reply["data"] = new JArray(sent);
                    return reply;
                case "update":
                case "updateone":
                case "updateoneold":
                case "cancel":
                case "cancelold":
                    bool cancel = operation.ToLowerInvariant().StartsWith("cancel");
                    List<JObject> stored = sent.Select(r => Find(account, r) ?? throw new ServiceException(404, "Η απόδειξη " + r["Series"] + " " + r["AA"] + " δεν βρέθηκε.")).ToList();
                    for (int i = 0; i < sent.Count; i++)
                    {
                        if (cancel)
                        {
                            stored[i]["IsCanceled"] = true;
                        }
                        else
                        {
                            sent[i]["UUID"] = stored[i]["UUID"];
                            account.Receipts[account.Receipts.IndexOf(stored[i])] = sent[i];
                        }
                    }
                    reply = Ok(cancel ? "Η απόδειξη ακυρώθηκε." : "Η απόδειξη ενημερώθηκε.");
                    reply["data"] = new JArray(sent.Select(r => Find(account, r)));
                    return reply;
                case "read":
                    DateTime from = (ParseDate(request["datefrom"]) ?? DateTime.MinValue).Date;
                    DateTime to = (ParseDate(request["dateto"]) ?? DateTime.MaxValue).Date;
                    reply = Ok("OK");
                    reply["data"] = new JArray(account.Receipts.Where(r => IssueDate(r) >= from && IssueDate(r) <= to).OrderBy(IssueDate));
                    return reply;
                case "receiptseries":
                    return Series(account, (string)request["branchNumber"], (string)request["VATNumber"]);
                case "setresetaaperyear":
                    account.ResetAAPerYear = (bool?)request["ResetAAperYear"] ?? false;
                    return Ok("Η ρύθμιση αποθηκεύτηκε.");
                case "getresetaaperyear":
                    reply = Ok("OK");
                    reply["resetbool"] = account.ResetAAPerYear == true;
                    return reply;
                default:
                    throw new ServiceException(404, "Άγνωστη λειτουργία " + operation + ".");
            }
        }

        /// <summary>
        /// The series of the user's receipts (of one branch and VAT number when given), each with the
        /// last number issued in it (this year's only, when numbering restarts every year). The
        /// message FIRST_RESET_OF_THE_YEAR asks the program whether to restart: the user has receipts,
        /// none of this year, and has never answered.
        /// </summary>
        private static JObject Series(ReceiptAccount account, string branchNumber, string vatNumber)
        {
            int year = DateTime.Now.Year;
            IEnumerable<JObject> receipts = account.Receipts
                .Where(r => string.IsNullOrEmpty(branchNumber) || (string)r["BranchNum"] == branchNumber)
                .Where(r => string.IsNullOrEmpty(vatNumber) || (string)r["VATNumber"] == vatNumber);
            bool firstOfYear = account.ResetAAPerYear == null && account.Receipts.Count > 0 && account.Receipts.All(r => IssueDate(r).Year < year);
            JArray series = new JArray(receipts
                .GroupBy(r => new { Branch = (string)r["BranchNum"], Series = (string)r["Series"] ?? "" })
                .Select(g => new JObject(
                    new JProperty("BranchNum", g.Key.Branch),
                    new JProperty("Series", g.Key.Series),
                    new JProperty("Number", g.Where(r => account.ResetAAPerYear != true || IssueDate(r).Year == year)
                        .Select(r => { int aa; return int.TryParse((string)r["AA"], out aa) ? aa : 0; })
                        .DefaultIfEmpty(0).Max()))));
            JObject reply = Ok(firstOfYear ? "FIRST_RESET_OF_THE_YEAR" : "OK");
            reply["Series"] = series;
            return reply;
        }

        private static JObject Find(ReceiptAccount account, JObject receipt)
        {
            string uuid = (string)receipt["UUID"];
            if (!string.IsNullOrEmpty(uuid))
                return account.Receipts.FirstOrDefault(r => (string)r["UUID"] == uuid);
            return account.Receipts.FirstOrDefault(r => (string)r["BranchNum"] == (string)receipt["BranchNum"]
                && ((string)r["Series"] ?? "") == ((string)receipt["Series"] ?? "") && (string)r["AA"] == (string)receipt["AA"]
                && IssueDate(r).Year == IssueDate(receipt).Year);
        }

        private static DateTime IssueDate(JObject receipt)
        {
            return (ParseDate(receipt["IssueDate"]) ?? DateTime.MinValue).Date;
        }

        /// <summary>
        /// createupdate (the program sends the doctor's whole list, which replaces the stored one,
        /// so deleted and reordered packs stay so) and read of the referral-pack service.
        /// </summary>
        private JObject EasyPacks(string operation, JObject request)
        {
            ReceiptAccount account = Account(request);
            switch (operation.ToLowerInvariant())
            {
                case "createupdate":
                    account.Packs.Clear();
                    foreach (JObject pack in (request["referralPacks"] as JArray ?? new JArray()).OfType<JObject>())
                        account.Packs.Add(pack);
                    return Ok("Αποθηκεύτηκαν " + account.Packs.Count + " πακέτα.");
                case "read":
                    JObject reply = Ok("OK");
                    reply["data"] = account.Packs;
                    return reply;
                default:
                    throw new ServiceException(404, "Άγνωστη λειτουργία " + operation + ".");
            }
        }

        /// <summary>
        /// emOpen, CallerIDLastUseApi and FEUse of the usage service: a report must name its licence
        /// and (hashed) user; it is kept, and the reply counts that user's reports.
        /// </summary>
        private JObject Usage(string operation, JObject report)
        {
            if (!new[] { "emopen", "calleridlastuseapi", "feuse" }.Contains(operation.ToLowerInvariant()))
                throw new ServiceException(404, "Άγνωστη λειτουργία " + operation + ".");
            if (string.IsNullOrEmpty((string)report["LicenceKey"]) || string.IsNullOrEmpty((string)report["HashedID"]))
                throw new ServiceException(400, "Η αναφορά δεν έχει άδεια ή χρήστη.");
            report["operation"] = operation;
            usageReports.Add(report);
            return Ok("Καταγράφηκε η αναφορά " + usageReports.Count(r => (string)r["HashedID"] == (string)report["HashedID"]) + ".");
        }
    }
}
