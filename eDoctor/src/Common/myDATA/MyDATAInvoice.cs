/*
 * Holds one invoice record as plain auto-properties, plus two observable values, Status and
 * CanCancel, whose setters raise PropertyChanged so listeners see each change. Invoices sort by
 * Mark alone through CompareTo. SetSubmittedStatus and SetCancelStatus switch between two fixed
 * status strings and set CanCancel with them, so a submitted invoice can be cancelled and a
 * cancelled one cannot.
 */
using System;
using System.ComponentModel;

namespace eDoctor.Common.myDATA
{
    public class MyDATAInvoice: IComparable, INotifyPropertyChanged
    {
        // Public properties
        public string Uid { get; set; }
        public Int64 Mark { get; set; }
        public string Series { get; set; }
        public string AA { get; set; }
        public DateTime IssueDate { get; set; }
        public Decimal Amount { get; set; }
        public string PaymentMethod { get; set; }
        public string BranchNum{ get; set; }
        public string VATNumber { get; set; }

        // Private property backing fields for property changed notifications
        private string _Status;
        private bool _CanCancel;

        // Public property wrappers for property changed notifications
        public string Status
        {
            get => _Status;
            set
            {
                _Status = value;
                // Raised on every assignment, even when the value is unchanged.
                RaisePropertyChanged("Status");
            }
        }

        public bool CanCancel
        {
            get => _CanCancel;
            set
            {
                _CanCancel = value;
                RaisePropertyChanged("CanCancel");
            }
        }
        // Interfaces implemented
        public event PropertyChangedEventHandler PropertyChanged;

        // IComparable implementation
        public int CompareTo(object obj)
        {
            // Null sorts before any invoice; two invoices compare by Mark only, so Mark 5 against
            // 9 gives a negative result and equal Marks give 0.
            if (obj == null)
            {
                return 1;
            }

            MyDATAInvoice otherInvoice = obj as MyDATAInvoice;
            if (otherInvoice != null)
            {
                return this.Mark.CompareTo(otherInvoice.Mark);
            }
            else
            {
                throw new ArgumentException("Object is not a MyDATAInvoice");
            }
        }

        // Method to update stuff on cancellation
        public void SetCancelStatus()
        {
            Status = "ΑΚΥΡΩΜΕΝΟ";
            // Each setter raises its own notification, so listeners get Status first, then
            // CanCancel.
            CanCancel = false;
        }

        public void SetSubmittedStatus()
        {
            Status = "ΚΑΤΑΧΩΡΗΜΕΝΟ";
            CanCancel = true;
        }
        // Private helper method for notifications
        private void RaisePropertyChanged(string p)
        {
            // Skips raising when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
    }
}
