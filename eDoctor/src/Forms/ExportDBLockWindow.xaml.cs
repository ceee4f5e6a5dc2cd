/*
 * Exports the application's SQLite database as a password-encrypted copy in a folder the user
 * picks, and hands back its full path through Filename when the dialog closes with true. The
 * Export button is enabled only while both password boxes and the path box are non-empty, and a
 * click goes on only if the two passwords match. The export first reads and blanks the stored
 * license key, backs the live database up to a timestamped plain file, re-encrypts it into a
 * sibling file with the typed password plus a fixed suffix, and swaps that file into the
 * timestamped name. The key is written back in a finally block.
 */
using eDoctor.Repositories;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using CommonServiceLocator;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for ExportDBLockWindow.xaml
    /// </summary>
    public partial class ExportDBLockWindow : Window
    {
        /// <summary>
        /// Full path of the exported file; it stays empty unless the export succeeds and is set
        /// just before DialogResult becomes true.
        /// </summary>
        public string Filename = "";

        public ExportDBLockWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it; false tells the
            // caller no file was made.
            DialogResult = false;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // A mismatch only shows the error label and leaves the dialog open;
            // txtPassword_PasswordChanged hides the label again.
            if (txtPassword.Password != txtPassword2.Password)
            {
                lblError.Visibility = Visibility.Visible;
                return;
            }

            TryExport();
        }


        private void TryExport()
        {
            // Both are declared outside the try so the finally can restore the key and the catch
            // can delete a partial file; destinationDB stays empty until the path is built.
            var key = "";
            var destinationDB = "";

            try
            {
                key = ViewModel.MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.LICENSE_KEY);
                // Blanking the key before the backup keeps it out of the exported copy; the
                // finally puts it back.
                ClearLicenseKeyInDB();

                // The export's encryption key is the typed password with a fixed suffix appended,
                // so the typed password alone does not open the file.
                var newDBPassword = txtPassword.Password + Utilities.MatchingStrings.DB_EXPORTPASS_SUFFIX;
                
                var filepath = txtPath.Text;
                var sourceDB = Utilities.AppConfigManager.DBFILE_PATH;
                var sourceConnectionString = "data source=" + String.Format("{0}{1}", Utilities.AppConfigManager.DBFILE_PATH, (";Password=" + EDoctorContext.GetDBEncryptionPassword() + ";"));
                // Each time field is written without zero padding, so hour 9 and minute 7 appear
                // as _9_7 rather than _09_07.
                var destinationDBName = "eDoctorExport" + DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + "_" + DateTime.Now.Hour + "_" + DateTime.Now.Minute + "_" + DateTime.Now.Second + ".db";
                destinationDB = filepath + "\\" + destinationDBName;
                var destinationConnectionString = "data source="+destinationDB+";";

               
                using (System.Data.SQLite.SQLiteConnection sourceConnection = new System.Data.SQLite.SQLiteConnection(sourceConnectionString))
                {
                    using (System.Data.SQLite.SQLiteConnection destinationConnection = new System.Data.SQLite.SQLiteConnection(destinationConnectionString))
                    {
                        sourceConnection.Open();
                        destinationConnection.Open();

                        // Copies all pages (-1) of the source's main schema into the destination's
                        // main schema with no progress callback; the destination connection string
                        // has no password, so this copy is plain.
                        sourceConnection.BackupDatabase(destinationConnection, "main", "main", -1, null, -1);
                        File.Delete(destinationDB.Replace(destinationDBName, "encrypted.db"));

                        // sqlcipher_export copies every table and row of the plain main database
                        // into the attached file keyed with newDBPassword; single quotes in the
                        // path and password are doubled so they stay inside the SQL string
                        // literals.
                        Common.DBInstaller.ExecuteSqltoSqlite(destinationConnection, "ATTACH DATABASE '" + destinationDB.Replace(destinationDBName, "encrypted.db").Replace("'", "''") + "' AS encrypted KEY '" + newDBPassword.Replace("'", "''") + "';SELECT sqlcipher_export('encrypted');DETACH DATABASE encrypted;");
                        // The plain copy is deleted and the encrypted file takes its name, so only
                        // the encrypted file remains. An "encrypted.db" already in that folder is
                        // deleted before the attach, so a new file is always started.
                        destinationConnection.Close();
                        File.Delete(destinationDB);
                        File.Move(destinationDB.Replace(destinationDBName, "encrypted.db"), destinationDB);
                        this.Filename = destinationDB;
                        DialogResult = true;
                    }
                }


                return;
            }
            catch(Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                // A file can exist only once the path has been built; a failed delete is swallowed
                // so the error message is still shown.
                if (destinationDB != "")
                {
                    try { File.Delete(destinationDB); } catch (Exception) { }
                }
                System.Windows.MessageBox.Show("Η λήψη αντιγράφου ασφάλειας απέτυχε!", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after success or failure; if getSetting threw, key is still empty and that
                // empty value is what gets written back.
                SaveLicenseKeyBackInDB(key);
            }
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            lblError.Visibility = Visibility.Hidden;
            // Export is enabled only when both passwords and the folder are filled; whether the
            // passwords match is checked on click.
            if (this.txtPassword.Password == "" || this.txtPassword2.Password == "" || this.txtPath.Text == "")
            {
                this.btnExport.IsEnabled = false;
                return;
            }

            this.btnExport.IsEnabled = true;
        }

        private void txtPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same enabling rule, applied when the folder path changes.
            if (this.txtPassword.Password == "" || this.txtPassword2.Password == "" || this.txtPath.Text == "")
            {
                this.btnExport.IsEnabled = false;
                return;
            }

            this.btnExport.IsEnabled = true;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            // The picker starts in the user's documents folder; cancelling leaves the path box
            // unchanged.
            folderBrowserDialog1.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            System.Windows.Forms.DialogResult res = folderBrowserDialog1.ShowDialog();

            if (res != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            this.txtPath.Text = folderBrowserDialog1.SelectedPath;
        }

        private void ClearLicenseKeyInDB()
        {
            try
            {
                // Uses its own context from the service locator and opens its connection
                // explicitly before reading the setting; an error is shown in a message box rather
                // than thrown, so TryExport carries on with the export.
                using (IDataContext reDataContext = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)reDataContext).Connection.Open();
                    var settingsRepository = new SettingRepository(reDataContext);
                    var settings = settingsRepository.GetSettingByCode(Model.SettingsCode.LICENSE_KEY);
                    settings.Value = "";

                    reDataContext.Save();
                    ((EDoctorContext)reDataContext).Connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                System.Windows.MessageBox.Show("Λάθος κατά την διαγραφή της άδειας από την βάση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveLicenseKeyBackInDB(string licenseKey)
        {
            try
            {
                // Mirrors ClearLicenseKeyInDB but stores licenseKey; errors are shown, not thrown,
                // because this runs inside TryExport's finally.
                using (IDataContext reDataContext = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)reDataContext).Connection.Open();
                    var settingsRepository = new SettingRepository(reDataContext);
                    var settings = settingsRepository.GetSettingByCode(Model.SettingsCode.LICENSE_KEY);
                    settings.Value = licenseKey;

                    reDataContext.Save();
                    ((EDoctorContext)reDataContext).Connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                System.Windows.MessageBox.Show("Λάθος κατά την ανάθεση της άδειας στην βάση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
