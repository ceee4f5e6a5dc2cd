/*
 * Holds the commercial name and barcode of one exported medicine.
 */
using System;

namespace eDoctor.Common.MobileExport
{
    public class PatientMedicineExport
    {
        public String CommercialName { get; set; }
        public String Barcode { get; set; }
        public PatientMedicineExport(String strCommercialName, String strBarcode)
        {
            CommercialName = strCommercialName;
            Barcode = strBarcode;
        }
    }
}
