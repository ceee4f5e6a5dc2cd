/*
 * Filter modes by code, title or mixed, with explicit values 0 to 2.
 */
namespace eDoctor.Forms
{
    public enum FilterType
    {
        CODE = 0,
        TITLE = 1,
        MIXED = 2,
    }
}
