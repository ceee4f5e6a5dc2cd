using Google.Apis.Drive.v3.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using eDoctor.ViewModel;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace eDoctor.Common.MobileExport.CloudManager
{
    public partial class BrowseFolderWindow : Window, INotifyPropertyChanged
    {
        
        public String CloudExportPath = "";

        private string ExportFileName = "";
        /// <summary>
        /// Name of the Drive folder that GetDefaultDirectory searches for and creates when none
        /// exists.
        /// </summary>
        private string ExportFolderName = "AlvarelSyncExport";

        private string _CurrentPath { get; set; }
        public string CurrentPath {
            get { return _CurrentPath; }
            set { _CurrentPath = value; }
        }

        private string _UserEmail = "";

        public string UserEmail
        {
            get { return _UserEmail; }
            set { _UserEmail = value; RaisePropertyChanged("UserEmail"); }
        }

        private CloudService cloudService;

        private bool _dataLoading = false;
        public bool DataLoading
        {
            get { return _dataLoading; }
            set { _dataLoading = value; RaisePropertyChanged("DataLoading"); }
        }

        private bool _FoldersNotFound = false;
        public bool FoldersNotFound
        {
            get { return _FoldersNotFound; }
            set { _FoldersNotFound = value; RaisePropertyChanged("FoldersNotFound"); }
        }

        private bool _IsInRootFolder = false;
        public bool IsInRootFolder
        {
            get { return _IsInRootFolder; }
            set { _IsInRootFolder = value; RaisePropertyChanged("IsInRootFolder"); }
        }

        private bool _CurrentUserDeleted = false;
        public bool CurrentUserDeleted
        {
            get { return _CurrentUserDeleted; }
            set { _CurrentUserDeleted = value; RaisePropertyChanged("CurrentUserDeleted"); }
        }

        private DirectoryItem curentFolder = null;
        public DirectoryItem CurentFolder
        {
            get { return curentFolder; }
            set { curentFolder = value; RaisePropertyChanged("MyFolder"); }
        }

        /// <summary>
        /// Drive id of the export folder; an empty value means none is known yet, which makes
        /// Window_Loaded run first-time setup.
        /// </summary>
        private String SelectedFolderId = "";

        public BrowseFolderWindow(CloudService cloudService, string filenameForMobile,string exportFileName)
        {
            InitializeComponent();
            DataContext = this;

            this.ExportFileName = exportFileName;
            this.CloudExportPath = filenameForMobile;
            
            this.SelectedFolderId = GetCloudFolderid(filenameForMobile,cloudService.ToString());

            this.cloudService = cloudService;

            this.Title = "Σύνδεση με " + cloudService.ToString();

        }

        /// <summary>
        /// Both async steps run inside one try block, so an exception from either is handled and
        /// reported the same way, and DataLoading is always reset in finally.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { DataLoading = true; }));
                btnSwitchUser.IsEnabled = GoogleDriveHelper.GoogleDriveAuthExists();

                // This is captured before SetExportPathData, which replaces SelectedFolderId, so
                // the success message below depends on the state the window started with.
                bool isFisrtSetUp = string.IsNullOrEmpty(SelectedFolderId);

                await SetExportPathData(isFisrtSetUp);
                await InitilizeUserDataAndButtons();

                if (isFisrtSetUp)
                {
                    // Removing the file name from the displayed path leaves only the service and
                    // folder part for the user.
                    MessageBox.Show("Επιτυχής αρχικοποίηση CallerID \n" + txtExportPath.Text.Replace(ExportFileName, ""));
                }

            }
            catch (Exception exx)
            {
                ExceptionPolicy.HandleException(exx, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { DataLoading = false; }));
            }
        }

        /// <summary>
        /// IndexOf gives -1 when the marker is missing, and Substring(0, -1) then throws; null
        /// input throws as well, so both cases return "" through the catch.
        /// </summary>
        private string GetCloudFolderid(string filenameForMobile, string cloudName)
        {
            try
            {
                    int index = filenameForMobile.IndexOf("---"+ cloudName);
                    string neededString = filenameForMobile.Substring(0,index);
                    return neededString;

            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The email is fetched only while UserEmail is empty, and the added prefix keeps it
        /// non-empty afterwards, so later calls skip the request.
        /// </summary>
        private async Task InitilizeUserDataAndButtons()
        {
            if (UserEmail=="")
            {
                var userEmail = await GoogleDriveHelper.GoogleDrive_GetUserEmail();
                UserEmail = "Χρήστης: " + userEmail;
            }

            // The switch-user button is checked again here because the Drive calls made earlier in
            // loading may have changed whether authorization data exists.
            btnSwitchUser.IsEnabled = GoogleDriveHelper.GoogleDriveAuthExists();

        }

        /// <summary>
        /// When the default directory is used, the id and the full path are rebuilt from the folder
        /// that was found or created; otherwise the path passed to the constructor is kept as it
        /// is.
        /// </summary>
        private async Task SetExportPathData(bool UseDeafultDir)
        {
            if (UseDeafultDir)
            {
                CurentFolder = await GetDefaultDirectory();
                SelectedFolderId = CurentFolder.ID;

                CloudExportPath = SelectedFolderId + "---" + this.cloudService.ToString() + ":///" + CurentFolder.Name+"/"+this.ExportFileName;
            }

            int index = this.CloudExportPath.LastIndexOf(this.cloudService.ToString());
            txtExportPath.Text = this.CloudExportPath.Substring(index);
        }

        private async Task<DirectoryItem> GetDefaultDirectory()
        {
            // If several folders have this name, only the first one returned is used; a new folder
            // is created only when the list is empty.
            FileList directories = await GoogleDriveHelper.GetDirectoriesNamed(ExportFolderName);

            if (directories.Files.Count == 0)
            {
              return  await GoogleDriveHelper.CreateFolder(ExportFolderName);
            }
            else
            {
                var defFolder = (directories.Files[0]);
                return new DirectoryItem()
                {
                    ID = defFolder.Id,
                    Name = defFolder.Name,
                    FullPath = "/" +defFolder.Name
                };
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        
        /// <summary>
        /// When the user declines or closes the confirmation, nothing changes. For Google Drive
        /// with no stored authorization, a warning is shown and the window stays open.
        /// </summary>
        private void btnSwitchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfirmWindow confirmDeleteUser = new ConfirmWindow("Όλες οι ρυθμίσεις για το Alvarel Caller ID θα διαγραφούν. Είστε σίγουρος-η ότι θέλετε να αλλάξετε χρήστη;", "Επιβεβαίωση", "Όχι", "Ναι");
                var res = confirmDeleteUser.ShowDialog();

                if (res == null || res == false)
                {
                    return;
                }

                switch (this.cloudService)
                {
                    case CloudService.GoogleDrive:
                        if (GoogleDriveHelper.GoogleDriveAuthExists())
                        {
                            GoogleDriveHelper.DeleteCurrentAuthData();
                        }
                        else
                        {
                            MessageBox.Show("Δεν βρέθηκε συνδεδεμένος χρήστης", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // Clearing the id means a later dialog built from this state would go
                        // through default-folder setup again.
                        this.SelectedFolderId = "";
                        break;
                    default:
                        break;
                }
                // Setting this flag lets the caller tell a user switch apart from a plain cancel,
                // because both close with a false DialogResult.
                CurrentUserDeleted = true;
                DialogResult = false;

            }
            catch (Exception exx)
            {
                ExceptionPolicy.HandleException(exx, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {              

                    // Setting DialogResult closes a window opened with ShowDialog; if the window
                    // was not shown as a dialog, the exception goes to the handler below.
                    DialogResult = true;
              

            }
            catch (Exception exx)
            {
                ExceptionPolicy.HandleException(exx, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

     

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Applies the default folder no matter which folder id is stored, and replaces both the id
        /// and CloudExportPath.
        /// </summary>
        private async void btnResetToDefaultPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { DataLoading = true; }));
                
                    await SetExportPathData(true);
                    MessageBox.Show("Επιτυχής επαναφόρα φάκελου εξαγωγής \n" + txtExportPath.Text.Replace(ExportFileName, ""));
              

            }
            catch (Exception exx)
            {
                ExceptionPolicy.HandleException(exx, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { DataLoading = false; }));
            }
        }
    }
}
