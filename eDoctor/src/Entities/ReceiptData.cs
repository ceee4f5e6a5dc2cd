using System;
using System.Collections.Generic;
using System.Globalization;
using eDoctor.Common.myDATA;
using eDoctor.Forms;

namespace eDoctor.Entities
{
    /// <summary>
    /// One patient receipt: what the receipt prompt fills, the receipt service stores (as JSON)
    /// and myDATA receives. Amounts are gross (Amount), net (netValue) and VAT (Vat).
    /// </summary>
    public class ReceiptData : IReceipt, IComparable
    {
        public string UUID { get; set; }
        public string AA { get; set; }
        public string Series { get; set; }
        public string Signature { get; set; }
        public string BranchNum { get; set; }
        public DateTime IssueDate { get; set; }
        public double Amount { get; set; }
        public double netValue { get; set; }
        public double Vat { get; set; }
        public VatCategory VatCategory { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public string ReceiptType { get; set; }
        /// <summary>
        /// The myDATA invoice type: "11.1" (retail sale) or "11.2" (provision of services).
        /// </summary>
        public string ReceiptTypeID { get; set; }
        public string SurnameAndName { get; set; }
        public string AMKA { get; set; }
        public string Address { get; set; }
        public string Profession { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// The issuer's (doctor's) VAT number.
        /// </summary>
        public string VATNumber { get; set; }
        public string Mark { get; set; }
        public string cancelledByMark { get; set; }
        public string qrCodeLink { get; set; }
        public bool sendMyData { get; set; }
        public bool myDATAStatus { get; set; }
        public bool myDATASelectedForSubmit { get; set; }
        public bool printDouble { get; set; }
        public bool IsCanceled { get; set; }

        public string IsCanceledString
        {
            get { return IsCanceled ? "ΝΑΙ" : "ΟΧΙ"; }
        }

        public double getPrice()
        {
            return Amount;
        }

        /// <summary>
        /// The receipt's id at the receipt service: the user's hash with the branch, series, number
        /// and issue day, so the same receipt always gets the same id.
        /// </summary>
        public void CreateUUID(string hashedUser)
        {
            UUID = Utilities.Utils.createHash(hashedUser + "|" + BranchNum + "|" + Series + "|" + AA + "|" + IssueDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The columns of the receipts register, in order; "Ποσό" is the fifth (after the running
        /// number, the sixth column, where the register writes the month's total) and uses a comma
        /// as decimal separator. The type, mark and name columns are left out of the short register.
        /// </summary>
        public Dictionary<string, string> GetPrintableAttributes()
        {
            NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "" };
            return new Dictionary<string, string>
            {
                { "Ημερομηνία", IssueDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) },
                { "Υποκατάστημα", BranchNum ?? "" },
                { "Σειρά", Series ?? "" },
                { "Αριθμός", AA ?? "" },
                { "Ποσό", Amount.ToString("0.00", nfi) },
                { "ΑΜΚΑ", AMKA ?? "" },
                { "Αιτιολογία", Reason ?? "" },
                { "Τρόπος Πληρωμής", PaymentMethod != null ? PaymentMethod.Description : "" },
                { "Ακυρωμένη", IsCanceledString },
                { "ID Είδους Παρ.", ReceiptTypeID ?? "" },
                { "Είδoς Παραστατικού", ReceiptType ?? "" },
                { "Mark", Mark ?? "" },
                { "Mark Ακύρωσης", cancelledByMark ?? "" },
                { "Ονοματεπώνυμο", SurnameAndName ?? "" }
            };
        }

        /// <summary>
        /// Orders by issue date, then by number (numerically when both are numbers).
        /// </summary>
        public int CompareTo(object obj)
        {
            ReceiptData other = obj as ReceiptData;
            if (other == null)
            {
                return 1;
            }
            int byDate = IssueDate.Date.CompareTo(other.IssueDate.Date);
            if (byDate != 0)
            {
                return byDate;
            }
            long thisAA, otherAA;
            if (long.TryParse(AA, out thisAA) && long.TryParse(other.AA, out otherAA))
            {
                return thisAA.CompareTo(otherAA);
            }
            return string.Compare(AA, other.AA, StringComparison.Ordinal);
        }
    }
}
