using Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits;

namespace eDoctor.Entities
{
    /// <summary>
    /// The doctor of this session, as the e-prescription service knows him (with the prescribing
    /// unit in use), and the limits of that unit.
    /// </summary>
    public class DoctorSessionInfo
    {
        public DoctorInfo doctor { get; set; }

        public SearchUserUnitLimits limits { get; private set; }

        public void SetLimits(SearchUserUnitLimits unitLimits)
        {
            limits = unitLimits;
        }
    }
}
