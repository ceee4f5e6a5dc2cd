using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace eDoctor.Entities
{
    /// <summary>
    /// The receipts of one calendar month: one sheet of the receipts register.
    /// </summary>
    public class ReceiptsPerMonth
    {
        private readonly DateTime monthDate;

        public List<ReceiptData> MontlyReceiptList { get; set; }

        /// <summary>
        /// The month's Greek name, e.g. "Μάρτιος".
        /// </summary>
        public string Month
        {
            get { return CultureInfo.GetCultureInfo("el-GR").DateTimeFormat.GetMonthName(monthDate.Month); }
        }

        public int Year
        {
            get { return monthDate.Year; }
        }

        public ReceiptsPerMonth(DateTime month)
        {
            monthDate = month;
            MontlyReceiptList = new List<ReceiptData>();
        }

        /// <summary>
        /// "MM-yyyy", unique per month and valid as a sheet name.
        /// </summary>
        public string GetSheetName()
        {
            return monthDate.ToString("MM-yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The total of the month's receipts that are not cancelled.
        /// </summary>
        public double GetSumOfMonth()
        {
            return MontlyReceiptList.Where(r => !r.IsCanceled).Sum(r => r.getPrice());
        }
    }
}
