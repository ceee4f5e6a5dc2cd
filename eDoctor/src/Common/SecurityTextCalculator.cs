using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace eDoctor.Common
{
    /// <summary>
    /// The security text printed under a statistics export: a code computed from every value
    /// printed in the rows (fed in print order), the period, the doctor's acronym and the total
    /// (τζίρος), so that a changed printout no longer matches its code.
    /// </summary>
    public class SecurityTextCalculator
    {
        private DateTime fromDate;
        private DateTime toDate;
        private readonly string doctorAcronym;
        private StringBuilder fed = new StringBuilder();
        private string tzirosValue = "";

        public SecurityTextCalculator(DateTime from, DateTime to, string doctorAcronym)
        {
            this.doctorAcronym = doctorAcronym ?? "";
            Reset(from, to);
        }

        /// <summary>
        /// Starts over for another period (one section of the printout).
        /// </summary>
        public void Reset(DateTime from, DateTime to)
        {
            fromDate = from;
            toDate = to;
            fed = new StringBuilder();
            tzirosValue = "";
        }

        public void AddLicenseKey(string licenseKey)
        {
            AddText(licenseKey);
        }

        public void AddDates()
        {
            AddText(fromDate.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture));
            AddText(toDate.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture));
        }

        public void AddText(string text)
        {
            fed.Append((text ?? "").Trim()).Append('|');
        }

        public void AddDecimal(decimal value)
        {
            AddText(value.ToString("0.00", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// An amount as printed ("1.234,50 €"): only its digits count, so the currency sign and
        /// the separators do not change the code.
        /// </summary>
        public void AddMoneyValueText(string moneyText)
        {
            StringBuilder digits = new StringBuilder();
            foreach (char c in moneyText ?? "")
            {
                if (char.IsDigit(c))
                {
                    digits.Append(c);
                }
            }
            AddText(digits.ToString());
        }

        /// <summary>
        /// The printed total, already stripped of separators and currency sign by the caller.
        /// </summary>
        public void setTzirosValue(string value)
        {
            tzirosValue = (value ?? "").Trim();
        }

        /// <summary>
        /// The text printed when the rows were not fed: a code of the licence key, the customer,
        /// the period and the doctor.
        /// </summary>
        public string getDefaultSecurityText(string licenseKey, string customerID)
        {
            return doctorAcronym + " " + customerID + " " + Code(licenseKey + "|" + customerID + "|" + Period());
        }

        /// <summary>
        /// The text printed under fed rows: the doctor, the customer, the total and a code of all
        /// that was fed with the period, the total and the customer.
        /// </summary>
        public string getFinalCipherText(string customerID)
        {
            return doctorAcronym + " " + customerID + " " + tzirosValue + " " + Code(fed + "|" + Period() + "|" + tzirosValue + "|" + customerID);
        }

        private string Period()
        {
            return fromDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "-" + toDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "|" + doctorAcronym;
        }

        /// <summary>
        /// The first 16 hex digits of the SHA-256 of the text, in groups of four ("7F3A-9C21-...").
        /// </summary>
        private static string Code(string text)
        {
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
            StringBuilder code = new StringBuilder();
            for (int i = 0; i < 8; i++)
            {
                if (i > 0 && i % 2 == 0)
                {
                    code.Append('-');
                }
                code.Append(hash[i].ToString("X2"));
            }
            return code.ToString();
        }
    }
}
