namespace Model.DoctorApi.GeneratedClassFromXSD.GetCopyDoctor
{
    /// <summary>
    /// The doctor whose prescription is copied.
    /// </summary>
    public class GetCopyDoctor
    {
        public string amka { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string specialty { get; set; }
    }
}
