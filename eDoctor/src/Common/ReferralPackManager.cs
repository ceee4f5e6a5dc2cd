/*
 * Keeps referral packs in memory; each pack is a titled, described list of JSReferral objects.
 * CreateNewReferralPack collects referrals from UI tab items and passes them to AddReferralPack,
 * which assigns the next ID and stores the pack.
 */
using Postman.JsonGeneratedClasses.Referrals;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Common.Controls;

namespace eDoctor.Common
{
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
            // Any exception while reading the tabs or adding the pack is swallowed and reported as
            // false, the same result as having no referrals.
            try
            {
                List<JSReferral> referrals = new List<JSReferral>();
                foreach (var item in radTabItems)
                {
                    // Only tabs whose content is a UCReferralHL7 or a ReferralControl add a
                    // referral; other tabs are skipped silently.
                    if (item.GetRealContentItem() is UCReferralHL7)
                    {
                        UCReferralHL7 ucReferral = (UCReferralHL7)item.GetRealContentItem();
                        referrals.Add(ucReferral.GetJSReferral());
                    }
                    else if (item.GetRealContentItem() is ReferralControl)
                    {
                        ReferralControl reg = (ReferralControl)item.GetRealContentItem();
                        // ReferralControl builds its referral from its controls; both arguments
                        // are passed as null here.
                        referrals.Add(reg.GetJSReferralFromControls(null, null));
                    }
                }

                return AddReferralPack(packName, packDescreption, referrals);
            }
            catch { return false; }
        }

        /// <summary>
        /// Adds a pack of the referrals, if there is one; its ID is one more than the largest ID
        /// in the list, so it stays unique after packs are removed.
        /// </summary>
        public bool AddReferralPack(string packName, string packDescreption, List<JSReferral> referrals)
        {
            // Returns false without creating a pack when the list is empty; a null list throws.
            if (referrals.Count == 0)
                return false;

            // A null description is stored as an empty string, while a null title is kept as null.
            ReferralPack pack = new ReferralPack
            {
                Description = packDescreption ?? "",
                Title = packName,
                ID = PackList.Count == 0 ? 0 : PackList.Max(p => p.ID) + 1
            };
            pack.ReferralList.AddRange(referrals);
            PackList.Add(pack);
            return true;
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
