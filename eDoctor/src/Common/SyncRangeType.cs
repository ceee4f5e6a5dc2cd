/*
 * How a sync range is given: none, days back from today, or a day range.
 */
namespace eDoctor.Common
{
    public enum SyncRangeType
    {
        NONE,
        DAYS_BACK_FROM_TODAY,
        DAY_RANGE
    }
}
