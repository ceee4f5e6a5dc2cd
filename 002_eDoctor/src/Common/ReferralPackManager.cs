using Postman.JsonGeneratedClasses.Referrals;
using System.Collections.Generic;
using eDoctor.Common.Controls;

namespace eDoctor.Common
{
    /// <summary>
    /// Keeps named bundles of referrals in memory; a pack is stored only if it holds at least one
    /// referral.
    /// </summary>
    public class ReferralPackManager
    {
        public List<ReferralPack> PackList { get; set; }

        public ReferralPackManager()
        {
            PackList = new List<ReferralPack>();
        }

        // add Pack
        public bool CreateNewReferralPack(string packName,
            string packDescreption, List<MyRadTabItem> radTabItems)
        {
            try
            {
                // The ID is the pack count before adding, so it starts at 0 and runs upward, but
                // may repeat once packs are removed from PackList.
                ReferralPack pack = new ReferralPack
                {
                    Description = packDescreption ?? "",
                    Title = packName,
                    ID = PackList?.Count ?? 0
                };

                // Tabs that are neither referral control type are skipped; a null radTabItems list
                // throws and makes the method return false.
                foreach (var item in radTabItems)
                {
                    if (item.GetRealContentItem() is UCReferralHL7)
                    {
                        UCReferralHL7 ucReferral = (UCReferralHL7)item.GetRealContentItem();
                        pack.ReferralList.Add(ucReferral.GetJSReferral());
                    }
                    else if (item.GetRealContentItem() is ReferralControl)
                    {
                        ReferralControl reg = (ReferralControl)item.GetRealContentItem();
                        // Passing null arguments here follows the existing call convention of that
                        // control.
                        pack.ReferralList.Add(reg.GetJSReferralFromControls(null, null));
                    }
                }

                if (pack.ReferralList.Count == 0)
                    return false;

                PackList.Add(pack);
                return true;
            }
            catch { return false; }
        }
    }

    public class ReferralPack
    {
        public int ID { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public List<JSReferral> ReferralList { get; set; }

        public ReferralPack()
        {
            ReferralList = new List<JSReferral>();
        }
    }
}
