using System;
using Postman.Utils;

namespace Postman.JsonGeneratedClasses.Referrals
{
    public partial class JSReferral
    {
        /// <summary>
        /// Whether the referral was issued within the last month, the time in which it can be
        /// dispensed.
        /// </summary>
        public bool PublishedInLastMonth()
        {
            DateTime? startDate = Util.ParseHL7Date(referralStartDateTime == null ? null : referralStartDateTime.value);
            return startDate.HasValue && startDate.Value >= DateTime.Today.AddMonths(-1) && startDate.Value <= DateTime.Now;
        }
    }
}
