/*
 * Three confirmation states, with NEED_CONFIRMATION as the default value 0.
 */
namespace eDoctor.Common.Controls
{
    public enum CONFIRM_REQUIREMENT
    {
        NEED_CONFIRMATION,
        NO_CONFIRMATION_NEEDED,
        ACTION_CANCELLED
    }
}
