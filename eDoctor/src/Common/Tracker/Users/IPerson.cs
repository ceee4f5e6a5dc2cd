/*
 * Abstract base whose identifier code, name and surname strings Doctor and Patient inherit.
 */
namespace eDoctor.Common.Tracker.Users
{
    public abstract class IPerson
    {
        public string idCode { get; set; }
        public string name { get; set; }
        public string surname { get; set; }

    }
}
