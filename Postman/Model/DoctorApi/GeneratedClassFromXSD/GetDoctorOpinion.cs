namespace Model.DoctorApi.GeneratedClassFromXSD.GetDoctorOpinion
{
    /// <summary>
    /// A doctor's opinion (found by its barcode) that a prescription copies.
    /// </summary>
    public class GetDoctorOpinion
    {
        public string medOpinionBarcode { get; set; }
        public string mediOpinionDate { get; set; }
        public string doctorAmka { get; set; }
        public string doctorName { get; set; }
        public string specialtyId { get; set; }
    }
}
