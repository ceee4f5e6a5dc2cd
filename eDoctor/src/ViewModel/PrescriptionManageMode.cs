/*
 * Modes for handling a prescription: new, edit, copy or display, valued 0 to 3.
 */
namespace eDoctor.ViewModel
{
    public enum PrescriptionManageMode
    {
        NEW, EDIT, COPY, DISPLAY
    }
}
