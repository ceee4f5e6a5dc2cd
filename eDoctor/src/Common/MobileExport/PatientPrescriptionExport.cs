/*
 * Holds one exported prescription: barcode, issue time, status, repeat text and the executed
 * medicines. Its dtLastUpdated starts at MinValue until PatientDataExport stamps it.
 */
using System;
using System.Collections.Generic;

namespace eDoctor.Common.MobileExport
{
    public class PatientPrescriptionExport : IComparable
    {
        public DateTime dtLastUpdated { get; set; }
        public String Barcode { get; set; }
        public DateTime dtPrescribed { get; set; }
        public String Status { get; set; }
        public String Repeat { get; set; }
        public List<PatientMedicineExport> Medicines { get; set; }

        public PatientPrescriptionExport(String Barcode, DateTime dtPrescribed, String status, String repeat)
        {
            this.dtPrescribed = dtPrescribed;
            this.Barcode = Barcode;
            Status = status;
            Repeat = repeat;
            dtLastUpdated = DateTime.MinValue;
            Medicines = new List<PatientMedicineExport>();
        }

        /// <summary>
        /// Orders prescriptions newest first by dtPrescribed; getPrescriptionsOfLastDates relies on
        /// this order when it sorts. A null argument compares as smaller.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) { return 1; }

            PatientPrescriptionExport otherPatient = obj as PatientPrescriptionExport;
            if (otherPatient != null)
            {
                return (dtPrescribed.Ticks <= otherPatient.dtPrescribed.Ticks) ? 1 : -1;
            }
            else
                throw new ArgumentException("Object is not a PatientPrescriptionExport");
        }
    }
}
