using System;
using System.Collections.Generic;

namespace eDoctor.Synt
{
    /// <summary>
    /// The data of a portal job: the credentials, the visit id or AMKA that some pages take in
    /// their address, the month to read from eDAPY (syncDate), how many monthly submission periods
    /// may be opened (openPeriodsNum) and the visits to enter there (dapiVisit).
    /// </summary>
    public class BrowserCommand
    {
        public string username { get; set; }
        public string password { get; set; }
        public string VisitID { get; set; }
        public string Amka { get; set; }
        public DateTime? syncDate { get; set; }
        public int openPeriodsNum { get; set; }
        public List<DapiVis> dapiVisit { get; set; }
    }
}
