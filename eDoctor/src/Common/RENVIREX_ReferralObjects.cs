/*
 * Tracks one visit's referral entries. AddDdata creates an entry that copies the visit number and
 * returns its ID; SendedDdata and CancelledDdata later flag that entry by ID. IDs come from the
 * list count, so they stay unique only while entries are only added.
 */
using System.Collections.Generic;
using System.Linq;

namespace eDoctor.Common
{
    public class RENVIREX_ReferralObject
    {
        public RENVIREX_ReferralObject()
        {
            this.Ddata = new List<RENVIREX_DData>();
        }

        public string VisitNumber { get; set; }

        public string AMKA { get; set; }

        public string AMA { get; set; }

        public string Date { get; set; }

        public List<RENVIREX_DData> Ddata { get; set; }

        public int AddDdata()
        {
            RENVIREX_DData dData = new RENVIREX_DData();
            dData.VisitNumber = this.VisitNumber;
            dData.ReferralNumber = "";
            dData.IsSend = false;
            dData.IsCancelled = false;
            this.Ddata.Add(dData);
            // The ID is set after Add, so the first entry gets 1, the second 2, and so on.
            dData.ID = this.Ddata.Count;
            return dData.ID;
        }

        public void SendedDdata(int id, string refNumber)
        {
            // An unknown ID changes nothing; two entries with the same ID make SingleOrDefault
            // throw.
            var dData = this.Ddata.SingleOrDefault(x => x.ID == id);
            if (dData != null)
            {
                dData.IsSend = true;
                dData.ReferralNumber = refNumber;
            }
        }

        public void CancelledDdata(int id)
        {
            var dData = this.Ddata.SingleOrDefault(x => x.ID == id);
            if (dData != null)
            {
                dData.IsCancelled = true;
            }
        }
    }

    public class RENVIREX_DData
    {
        public int ID { get; set; }

        public string VisitNumber { get; set; }

        public string ReferralNumber { get; set; }

        public bool IsSend { get; set; }

        public bool IsCancelled { get; set; }
    }
}
