using Model.DoctorApi.GeneratedClassFromXSD.GetCopyDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.GetMyDataInfo;

namespace eDoctor.Common
{
    public interface IGetCopyDoctor
    {
        void SetCopyDoctor(GetCopyDoctor doctor);
        void CopyDoctorNotFound(string strMessage);
    }
}
