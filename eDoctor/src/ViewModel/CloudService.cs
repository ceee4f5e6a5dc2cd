/*
 * Cloud storage services to choose from: Dropbox, GoogleDrive and OneDrive.
 */
namespace eDoctor.ViewModel
{
    public enum CloudService
    {
        Dropbox,
        GoogleDrive,
        OneDrive
    }
}
