/*
 * Wraps one CollectionItem from an insurance exams-limit search so the UI can show its actual exam
 * count against the allowed limit, with a Greek error message. Both values arrive as strings. The
 * constructor parses actual into RealActual, and each RealActual assignment compares it with limit
 * and updates ErrorMessage, raising notifications for both. ExceedsLimit applies the same
 * comparison whenever it is read.
 */
using eDoctor.Entities;
using Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit;
using System;

namespace eDoctor.Common.Controls
{
    public class PersonExamsLimitWrapper : System.ComponentModel.INotifyPropertyChanged
    {
        private CollectionItem _collectionItem;
        public CollectionItem collectionItem
        {
            get
            {
                return this._collectionItem;
            }
            set
            {
                this._collectionItem = value;
                RaisePropertyChanged("collectionItem");
            }
        }

        /// <summary>
        /// collectionItem must be set before this property is assigned, because the setter reads
        /// its limit.
        /// </summary>
        private int _RealActual = 0;
        public int RealActual
        {
            get
            {
                return _RealActual;
            }
            set
            {
                _RealActual = value;
                RaisePropertyChanged("RealActual");

                // An empty limit means no right to prescribe in this category and is reported
                // whatever the count. A null limit is not "": Convert.ToInt32 turns it into 0, so
                // any positive count exceeds it. A non-numeric limit throws FormatException.
                if (_collectionItem.limit == "")
                {
                    ErrorMessage = "Δεν έχετε το δικαίωμα να συνταγογραφήσετε σε αυτήν την κατηγορία.";
                    return;
                }

                // Example: with limit "5", a count of 6 sets the exceeded message, while 5 or
                // fewer clears the message. Reaching the limit exactly is allowed.
                if (Convert.ToInt32(_collectionItem.limit) < _RealActual)
                {
                    ErrorMessage = "Έχετε υπερβεί το όριο εξετάσεων για τη συγκεκριμένη κατηγορία και τον συγκεκριμένο ασφαλισμένο.";
                    return;
                }
                else
                {
                    ErrorMessage = "";
                }
            }
        }

        /// <summary>
        /// True for an empty limit or a count above the limit, the same cases in which the
        /// RealActual setter sets an error. The setter raises no notification for this property.
        /// </summary>
        public bool ExceedsLimit
        {
            get
            {
                if (_collectionItem.limit == "")
                    return true;
                return Convert.ToInt32(_collectionItem.limit) < _RealActual;
            }
        }

        private string _ErrorMessage = "";
        public string ErrorMessage
        {
            get
            {
                return this._ErrorMessage;
            }
            set
            {
                this._ErrorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// collectionItem is assigned first because the RealActual setter reads it. A non-numeric
        /// actual skips the setter, so RealActual stays 0 and ErrorMessage stays empty even when
        /// limit is empty.
        /// </summary>
        public PersonExamsLimitWrapper(CollectionItem collectionItem)
        {
            this.collectionItem = collectionItem;
            int realCount = 0;
            if(Int32.TryParse(collectionItem.actual, out realCount))
            {
                RealActual = Int32.Parse(collectionItem.actual);

            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(p));
        }
    }
}
