/*
 * Sync kinds, each with a Description string equal to the member name, except NONE, whose string
 * is SyncType_NONE.
 */
using System.ComponentModel;

namespace eDoctor.Common
{
    public enum SyncType
    {
        [Description("SyncType_NONE")]                 NONE,
        [Description("FULL")]                 FULL,
        [Description("PRES_ONLY")]            PRES_ONLY,
        [Description("CORRUPT_PRES_ONLY")]    CORRUPT_PRES_ONLY,
        [Description("HIDDEN")]               HIDDEN,
        [Description("END_OF_MONTH")]         END_OF_MONTH
    }
}
