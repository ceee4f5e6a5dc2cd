/*
 * Five visit-handling cases numbered 0 to 4, with NEW_VISIT as the default.
 */
namespace eDoctor.Common.Controls
{
    public enum VisitCase
    {
        NEW_VISIT,
        CLOSE_OTHER_EXISTING,
        DISPLAY_OLD,
        OPEN_OLD_VISIT,
        UI
    }
}
