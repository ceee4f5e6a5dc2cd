/*
 * Two banner sizes, with BIG as 0 and SMALL as 1.
 */
namespace eDoctor.Common.Controls
{
    public enum BANNER_TYPE
    {
        BIG,
        SMALL
    }
}
