namespace eDoctor.Entities
{
    /// <summary>
    /// The doctor's quota of visits without charge: how many they made and may make, whether the
    /// visit being closed may still be charged, and the service's message about it.
    /// </summary>
    public class VisitQuota
    {
        public int currentVisits { get; set; }
        public int maxVisits { get; set; }
        public bool payable { get; set; }
        public string message { get; set; }
    }
}
