/*
 * Callback that receives a GetDoctorOpinion response through RetreiveCallData.
 */
using Model.DoctorApi.GeneratedClassFromXSD.GetDoctorOpinion;

namespace eDoctor.Common
{
    public interface ITest
    {
        void RetreiveCallData(GetDoctorOpinion x);

    }

}
