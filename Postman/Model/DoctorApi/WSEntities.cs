namespace Model.DoctorApi.WSEntities
{
    /// <summary>
    /// The doctor's share of generic medicines in one ATC4 group and month, against its target.
    /// </summary>
    public class DoctorGenericTargetIndex
    {
        public string genericTargetIndexId { get; set; }
        public int year { get; set; }
        public int month { get; set; }
        public string ATC4 { get; set; }
        public string subclusterCode { get; set; }
        public string providingWayCode { get; set; }
        /// <summary>Prescriptions of the group written as generics.</summary>
        public int genNo { get; set; }
        /// <summary>All prescriptions of the group.</summary>
        public int totalNo { get; set; }
        public GenericTargetIndex GenericTargetIndex { get; set; }

        /// <summary>
        /// The percentage of generics (genNo of totalNo); 0 when nothing of the group was prescribed.
        /// </summary>
        public decimal CurrentPercentage
        {
            get { return totalNo == 0 ? 0 : (decimal)genNo * 100 / totalNo; }
        }
    }

    /// <summary>
    /// The target percentage of generics in an ATC4 group; -1 when the group has no target.
    /// </summary>
    public class GenericTargetIndex
    {
        public string ATCName { get; set; }
        public string ATCDescription { get; set; }
        public string Subcluster { get; set; }
        public string SubclusterCode { get; set; }
        public string providingWay { get; set; }
        public string providingWayCode { get; set; }
        public decimal TargetIndex { get; set; }
    }

    /// <summary>
    /// A prescribed medicine as it is sent to the service for a check.
    /// </summary>
    public class MDMedicineDataForSync
    {
        public string Barcode { get; set; }
        public string DoseUnit { get; set; }
        public decimal RetailPrice { get; set; }
        public string Frequency { get; set; }
    }
}
