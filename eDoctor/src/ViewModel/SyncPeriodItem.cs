/*
 * Pairs a display description with a number of days, both kept as strings.
 */
namespace eDoctor.ViewModel
{
    public class SyncPeriodItem
    {
        public string Description { get; set; }
        public string Days { get; set; }
    }
}
