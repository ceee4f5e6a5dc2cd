using System.IO;
using eDoctor.ViewModel;

namespace eDoctor
{
    /// <summary>
    /// The steps of the start that name the view models.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// The Locator resource that the pages take their view models from; its construction
        /// loads the unity configuration and sets the service locator.
        /// </summary>
        partial void AddLocator()
        {
            Resources["Locator"] = new ViewModelLocator();
        }

        /// <summary>
        /// The folders of the sync files (under the data folder) and of the sync files that could
        /// not be stored; the old error folder was next to the program.
        /// </summary>
        partial void SetMainViewModelFolders(string dataFolder)
        {
            MainViewModel.syntFilePath = Path.Combine(dataFolder, "Synt") + Path.DirectorySeparatorChar;
            MainViewModel.dapyFilePath = Path.Combine(dataFolder, "Dapy") + Path.DirectorySeparatorChar;
            MainViewModel.syncDataErrorFolder = Path.Combine(dataFolder, "SyncDataErrors");
            MainViewModel.old_syncDataErrorFolder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "SyncDataErrors");
            Directory.CreateDirectory(MainViewModel.syntFilePath);
            Directory.CreateDirectory(MainViewModel.dapyFilePath);
        }
    }
}
