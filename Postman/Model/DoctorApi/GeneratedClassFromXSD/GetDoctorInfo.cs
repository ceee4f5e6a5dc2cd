/*
 * Maps the logged-in doctor's record read from XML, with name and specialty nested as child
 * elements of their own rather than flat fields.
 */
namespace Model.DoctorApi.GeneratedClassFromXSD.GetDoctorInfo
{
    /// <summary>
    /// The logged-in doctor.
    /// </summary>
    public class GetDoctorInfo
    {
        public string id { get; set; }
        public string amka { get; set; }
        public string etaaRegNo { get; set; }
        public string taxRegistryNo { get; set; }
        /// <summary>
        /// Kept as text rather than bool, so whatever the service sends is stored unchanged.
        /// </summary>
        public string specialtyTrainee { get; set; }
        public GetDoctorInfoName name { get; set; }
        public GetDoctorInfoDoctorSpecialty doctorSpecialty { get; set; }
    }

    public class GetDoctorInfoName
    {
        public string firstname { get; set; }
        public string lastname { get; set; }
    }

    public class GetDoctorInfoDoctorSpecialty
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
