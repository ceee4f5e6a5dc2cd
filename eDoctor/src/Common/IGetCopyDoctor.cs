/*
 * Callback contract reporting either the copy doctor found or a not-found message.
 */
using Model.DoctorApi.GeneratedClassFromXSD.GetCopyDoctor;

namespace eDoctor.Common
{
    public interface IGetCopyDoctor
    {
        void SetCopyDoctor(GetCopyDoctor doctor);
        void CopyDoctorNotFound(string strMessage);
    }
}
