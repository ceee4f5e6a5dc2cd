using eDoctor.Model;

namespace eDoctor.Entities
{
    /// <summary>
    /// An examination on a referral, one entry for each time it is prescribed.
    /// </summary>
    public class MyReferralExamination
    {
        public MDExamination MDExamination { get; set; }
    }
}
