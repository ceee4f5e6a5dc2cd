namespace eDoctor.Synt
{
    /// <summary>
    /// One visit to enter in eDAPY, as the page's form takes it, and the portal's answer (result)
    /// once it is entered.
    /// </summary>
    public class DapiVis
    {
        public long ID { get; set; }
        public string VisitDate { get; set; }
        public string VisitTime { get; set; }
        public string ForeasAsfalisis { get; set; }
        public string Eponimo { get; set; }
        public string Onoma { get; set; }
        public string AM { get; set; }
        public string AMKA { get; set; }
        public string Street { get; set; }
        public string StreetNum { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string Telephone { get; set; }
        public string HasPres { get; set; }
        public string HasRef { get; set; }
        public bool NoPhysicalPresence { get; set; }
        public string NoPhysicalPresencePrescNum { get; set; }
        public string result { get; set; }

        /// <summary>
        /// The row of the results file, "visit id#result", as the main program reads it back
        /// (saveToDBFromDAPY_multiInserts).
        /// </summary>
        public string DisplayData()
        {
            return ID + "#" + result;
        }
    }
}
