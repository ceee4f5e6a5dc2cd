/*
 * Names manual pages; HOME_PAGE is the only member, with value 0.
 */
namespace eDoctor.Common
{
    public enum ManualPage
    {
        [System.ComponentModel.Description("")]
        HOME_PAGE
    }
}
