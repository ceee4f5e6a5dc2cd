/*
 * Holds a list of invoices and answers queries over their Mark values. GetFirstMark and
 * GetLastMark return the smallest and largest mark, or 0 for an empty or null list, and
 * SetCancelledMark marks the first invoice with a given mark as cancelled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace eDoctor.Common.myDATA
{
    public class MyDATARequestedInvoices
    {
        public List<MyDATAInvoice> Invoices
        {
            get;
            set;
        }

        public MyDATARequestedInvoices()
        {
            Invoices = new List<MyDATAInvoice>();
        }

        public long GetLastMark()
        {
            // The public setter allows null; this guard returns 0 where Max would throw on an
            // empty sequence.
            if (Invoices == null || Invoices.Count == 0)
            {
                return 0;
            }

            long lastMark = Invoices.Max(x => x.Mark);
            return lastMark;
        }

        public long GetFirstMark()
        {
            if (Invoices == null || Invoices.Count == 0)
            {
                return 0;
            }

            long firstMark = Invoices.Min(x => x.Mark);
            return firstMark;
        }

        public void SetCancelledMark(long mark)
        {
            // A mark that matches no invoice is ignored without error.
            var invoice = Invoices.FirstOrDefault(x => x.Mark == mark);
            if (invoice == null)
            {
                return;
            }

            invoice.SetCancelStatus();
        }
    }
}
