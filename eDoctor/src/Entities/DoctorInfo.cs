namespace eDoctor.Entities
{
    /// <summary>
    /// The signed-in doctor as the service describes them.
    /// </summary>
    public class DoctorInfo
    {
        public string doctorID { get; set; }
        public string amka { get; set; }
        public string name { get; set; }
        public string surname { get; set; }
        public string speciality { get; set; }
        public string specialityId { get; set; }
        /// <summary>
        /// The doctor's registration number with the health insurance fund (ETAA).
        /// </summary>
        public string etaa { get; set; }
        public string specialtyTrainee { get; set; }
        /// <summary>
        /// The prescribing unit the doctor works in for this session.
        /// </summary>
        public PrescribingUnit currentPrescribingUnit { get; set; }
    }
}
