/*
 * Code-behind for a settings page that mostly switches WPF bindings and control visibility and
 * hands work to SettingsViewModel, which is the DataContext and is cast to on each use. Secret
 * setting values are shown or hidden by rebinding a grid column or text box between the "Value"
 * and "ValueExt" paths, either as a toggle or only while a button is held down. The mobile PIN box
 * is handed to the view model in the constructor, and each change to the PIN, phone type, export
 * choice, file path or username reruns checkValidityCallerID, which enables or disables the manual
 * import and credential check buttons. Other handlers open guides, dialogs and folder pickers, and
 * most of them catch exceptions, pass them to the "UIPolicy" exception policy and show a message
 * box.
 */
using eDoctor.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using eDoctor.Model;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Telerik.Windows.Controls;
using eDoctor.ViewModel;
using System.Diagnostics;

namespace eDoctor
{
    public partial class SettingsView : PageBase
    {
        //FIELDS
        const String providerProsvasisGo = @"https://go.s1cloud.net/login";

        //CONSTRUCTOR
        public SettingsView()
        {
            // InitializeComponent must run first, since it creates passMobilePIN; the cast on the
            // next line also needs DataContext to be a SettingsViewModel by then, or the
            // constructor throws. The view model receives the PasswordBox itself, not its text.
            this.InitializeComponent();
            ((SettingsViewModel)DataContext).passboxMobile = passMobilePIN;
        }

        /// <summary>
        /// Αλλάζει προσωρινά την λειτουργία του secure textbox διαρκείας από απόκρυψη -> εμφάνιση έως ότου πατηθεί ξανά το toggle <c>btnPasswordDisplayToggle</c>
        /// </summary>
        private void btnPasswordDisplayToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Binding b = null;
                // The button's current caption picks the direction: a caption containing ΕΜΦΑΝΙΣΗ
                // binds the column to Value and sets the ΑΠΟΚΡΥΨΗ caption, any other caption binds
                // ValueExt and restores the ΕΜΦΑΝΙΣΗ caption. A caption set elsewhere must keep
                // that word, or the first click goes the wrong way.
                if (btnPasswordDisplayToggle.Content.ToString().Contains(@"ΕΜΦΑΝΙΣΗ"))
                {
                    b = new Binding("Value");
                    btnPasswordDisplayToggle.Content = "ΑΠΟΚΡΥΨΗ ΚΩΔΙΚΩΝ";                    
                }
                else
                {
                    b = new Binding("ValueExt");
                    btnPasswordDisplayToggle.Content = "ΕΜΦΑΝΙΣΗ ΚΩΔΙΚΩΝ";                    
                }

                if (null != b)
                {
                    // A new TwoWay binding is assigned on each click, so edits made in the column
                    // write back to whichever of the two properties is now shown.
                    b.Mode = BindingMode.TwoWay;
                    colValue.DataMemberBinding = b;
                }
                    
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο λάθος.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        
        //CUSTOM PROVIDER COMBOBOX VALUE CHANGED
        public void customProvider_Changed(object sender, SelectionChangedEventArgs e)
        {           
            // Selection can change while the XAML is still loading, before the named panels exist;
            // a null stackPanelProviderExtra means that case and nothing is done.
            if (stackPanelProviderExtra == null) return;                                  
            // When the view model allows the extra fields, the link is cleared only if it still
            // holds the constant address, so a link the user typed is kept; email and password
            // value are emptied, the extra panel is shown and the email and password panels are
            // collapsed. Otherwise the panels swap back and the link is set to the constant again.
            if (((SettingsViewModel)DataContext).CanShowExtraProviderFields() == true)
            {
                //WHEN THE PROSVASIS LINK IS SET, CLEAR IT
                if (((SettingsViewModel)DataContext).CertifiedProviderLink.Equals(providerProsvasisGo))
                {
                    ((SettingsViewModel)DataContext).CertifiedProviderLink = "";
                }
                
                ((SettingsViewModel)DataContext).CertifiedProviderEmail = "";
                // The password object may be null, so only an existing one has its Value cleared.
                if (((SettingsViewModel)DataContext).CertifiedProviderPassword != null)
                {
                    ((SettingsViewModel)DataContext).CertifiedProviderPassword.Value = "";
                }

                //SHOW INPUT FIELDS                
                stackPanelProviderExtra.Visibility = Visibility.Visible;

                stackPanelProviderEmail.Visibility = Visibility.Collapsed;
                stackPanelProviderPassword.Visibility = Visibility.Collapsed;
            }
            else if (((SettingsViewModel)DataContext).CanShowExtraProviderFields() == false)
            {
                //HIDE INPUT FIELDS
                stackPanelProviderExtra.Visibility = Visibility.Collapsed;

                stackPanelProviderEmail.Visibility = Visibility.Visible;
                stackPanelProviderPassword.Visibility = Visibility.Visible;                

                ((SettingsViewModel)DataContext).CertifiedProviderLink = providerProsvasisGo;                
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed page through Utils.OpenBrowser, passing the main window's content.
            Utils.OpenBrowser(Application.Current.MainWindow.Content, null, "https://www.vendor.example/news/popups/invoicing_and_pos_update_may24.htm");
        }

        /// <summary>
        /// Press and release form a show-while-held pair: PreviewMouseDown rebinds to Value and
        /// PreviewMouseUp back to ValueExt. Preview events run before the button handles the mouse
        /// itself.
        /// </summary>
        private void RadButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetBindingOnSettingValue(sender, "Value");
        }

        private void RadButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            SetBindingOnSettingValue(sender, "ValueExt");
        }

        /// <summary>
        /// Finds the text box to rebind in one of two layouts: a parent DockPanel with exactly
        /// three children whose first is a TextBox, or a button whose DataContext is itself the
        /// TextBox. Any other layout is left unchanged. The old binding is cleared before the
        /// TwoWay binding on bindingPath is set, so the box then reads and writes that property of
        /// its own DataContext.
        /// </summary>
        private void SetBindingOnSettingValue(object sender, string bindingPath)
        {
            try
            {
                if (sender is RadButton && (sender as RadButton).Parent is DockPanel)
                {
                    DockPanel dp = (sender as RadButton).Parent as DockPanel;
                    // The count of three and the first-child position tie this to the XAML layout;
                    // adding or reordering children in that panel makes the rebinding skip without
                    // any message.
                    if (dp != null && dp.Children.Count == 3 && dp.Children[0] is TextBox)
                    {
                        TextBox tb = dp.Children[0] as TextBox;
                        BindingOperations.ClearBinding(tb, TextBox.TextProperty);
                        Binding bind = new Binding(bindingPath);
                        bind.Mode = BindingMode.TwoWay;
                        tb.SetBinding(TextBox.TextProperty, bind);
                    }
                }
                else if ((sender as RadButton).DataContext is TextBox)
                {
                    TextBox tb = (sender as RadButton).DataContext as TextBox;
                    BindingOperations.ClearBinding(tb, TextBox.TextProperty);
                    Binding bind = new Binding(bindingPath);
                    bind.Mode = BindingMode.TwoWay;
                    tb.SetBinding(TextBox.TextProperty, bind);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο λάθος.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Show-while-held for the PIN: a PasswordBox can't display its text, so the press hides
        /// passMobilePIN and shows the plain text box txtMobilePIN in its place, and the release
        /// swaps them back.
        /// </summary>
        private void mobilepass_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            passMobilePIN.Visibility = Visibility.Collapsed;
            txtMobilePIN.Visibility = Visibility.Visible;
        }

        private void mobilepass_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            txtMobilePIN.Visibility = Visibility.Collapsed;
            passMobilePIN.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same rebinding as SetBindingOnSettingValue for a different layout: a parent StackPanel
        /// with exactly four children whose second is the TextBox.
        /// </summary>
        private void SetBindingOnSettingValueMobilePassword(object sender, string bindingPath)
        {
            try
            {
                if (sender is RadButton && (sender as RadButton).Parent is StackPanel)
                {
                    StackPanel dp = (sender as RadButton).Parent as StackPanel;
                    if (dp != null && dp.Children.Count == 4 && dp.Children[1] is TextBox)
                    {
                        TextBox tb = dp.Children[1] as TextBox;
                        BindingOperations.ClearBinding(tb, TextBox.TextProperty);
                        Binding bind = new Binding(bindingPath);
                        bind.Mode = BindingMode.TwoWay;
                        tb.SetBinding(TextBox.TextProperty, bind);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο λάθος.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The PIN goes to the view model on each change, then the buttons are rechecked, since PIN
        /// length is one of their conditions.
        /// </summary>
        private void passMobilePIN_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((SettingsViewModel)DataContext).UpdateMobilePassword(passMobilePIN.Password);
            checkValidityCallerID();
        }

        /// <summary>
        /// Picks one of three view-model commands by the ID of the Setting that is the DataContext
        /// of the button's DockPanel: 2 runs ePrescriptionValidateUser, 8 EOPYYValidateUser and 36
        /// myDATAValidateUser, each only when CanExecute allows. Any other ID or layout does
        /// nothing.
        /// </summary>
        private void RadButtonValidateUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is RadButton && (sender as RadButton).Parent is DockPanel)
                {
                    DockPanel dp = (sender as RadButton).Parent as DockPanel;
                    if (dp.DataContext is Setting)
                    {
                        Setting set = dp.DataContext as Setting;
                        if (set.ID == 2 &&
                            ((SettingsViewModel)DataContext).ePrescriptionValidateUser.CanExecute(null))
                        {
                            ((SettingsViewModel)DataContext).ePrescriptionValidateUser.Execute(null);
                        }
                        else if (set.ID == 8 &&
                            ((SettingsViewModel)DataContext).EOPYYValidateUser.CanExecute(null))
                        {
                            ((SettingsViewModel)DataContext).EOPYYValidateUser.Execute(null);
                        }
                        else if (set.ID == 36 &&
                            ((SettingsViewModel)DataContext).myDATAValidateUser.CanExecute(null))
                        {
                            ((SettingsViewModel)DataContext).myDATAValidateUser.Execute(null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο λάθος.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The username comes from the App instance; null becomes an empty string, and the
            // value is escaped, so "a b" is appended as ?username=a%20b before the shell opens the
            // address. Setting Handled stops the hyperlink's own navigation.
            var username = (Application.Current as App).CallerIDExportIosUsername;
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri + "?username=" + Uri.EscapeDataString(username ?? "")));
            e.Handled = true;
        }

        private void btnTimologioGuide_Click(object sender, EventArgs e)
        {
            try
            {
                // The folder comes from the running assembly's path with \eDoctor.exe removed, so
                // C:\App\eDoctor.exe gives C:\App, and Assets\timologioGuide.pdf under it is
                // opened with its default program.
                var workingDirectoryEnhanced = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(@"\eDoctor.exe", "");
                Process.Start(string.Format(@"{0}\{1}", workingDirectoryEnhanced, @"Assets\timologioGuide.pdf"));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                // The error is wrapped in an ApplicationException whose message names the PDF
                // before it goes to UIPolicy; here the message box comes first.
                ExceptionPolicy.HandleException(new ApplicationException(@"Πρόβλημα με το άνοιγμα του εγχειριδίου timologioGuide.pdf", ex), "UIPolicy");
            }
        }

        private void btnReceiptQnA_Click(object sender, EventArgs e)
        {
            try
            {
                // DocumentationUtils supplies the address and the shell opens it; the two handlers
                // below follow the same pattern with their own addresses.
                Process.Start(DocumentationUtils.GetReceiptsQnA());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                ExceptionPolicy.HandleException(new ApplicationException(@"Πρόβλημα με το άνοιγμα του online εγχειριδίου", ex), "UIPolicy");
            }
        }

        private void btnVivaWalletGuide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(DocumentationUtils.GetVivaWalletDocRegAccount());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                ExceptionPolicy.HandleException(new ApplicationException(@"Πρόβλημα με το άνοιγμα του online εγχειριδίου", ex), "UIPolicy");
            }
        }
        private void btnVivaWalletGuideMerchID_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(DocumentationUtils.GetVivaWalletDocMerchantID());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                ExceptionPolicy.HandleException(new ApplicationException(@"Πρόβλημα με το άνοιγμα του online εγχειριδίου", ex), "UIPolicy");
            }
        }

        private void ValidationOption_Changed(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only changes made while the list is open are taken as the user's; a change made
                // from code with the list closed returns here and asks nothing.
                if (!(sender as RadComboBox).IsDropDownOpen)
                    return;

                // The cast expects string items; an empty AddedItems or a non-string item throws
                // and the empty catch drops it. Choosing OXI asks for confirmation, and any dialog
                // result other than true puts the selection back to the first item.
                if ((string)e.AddedItems[0] == "OXI")
                {
                    e.Handled = true;
                    ConfirmWindow warning = new ConfirmWindow("Είστε σίγουρος πως θέλετε να απενεργοποιήστε την λειτουργιά της επαλήθευσης;", "Επιβεβαίωση", "Όχι", "Ναι");
                    if (warning.ShowDialog() != true)
                    {
                        ValidationOptions.SelectedIndex = 0;
                    }
                }
            }
            catch
            {
            }
        }

        private void SelectFolder_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms dialog is disposed by the using block; only an OK result writes the
            // chosen path to the view model.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    (DataContext as SettingsViewModel).AttachmentsFolder = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// An encrypted copy of the database, with the password the doctor gives, in the folder
        /// chosen.
        /// </summary>
        private void btnExportDBLock_Click(object sender, RoutedEventArgs e)
        {
            // Owner ties the modal window to this page's window; the saved file name is shown only
            // when the dialog returns true.
            eDoctor.Forms.ExportDBLockWindow window = new eDoctor.Forms.ExportDBLockWindow { Owner = Window.GetWindow(this) };
            if (window.ShowDialog() == true)
                MessageBox.Show("Η βάση αποθηκεύτηκε στο αρχείο " + window.Filename, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Sets the two sync buttons from the current choices. With export set to OXI both are
        /// disabled. For iPhone, checkCredentialsBtn needs a non-empty username and a PIN of at
        /// least one character; for any other phone type, manualImportBtn needs a non-empty file
        /// path and a PIN of at least four characters, so 123 leaves it off and 1234 turns it on.
        /// Those branches touch only the button of the chosen phone type, so the other keeps its
        /// last state.
        /// </summary>
        private void checkValidityCallerID()
        {
            try
            {
                if (SyncExportInFileComboBox.SelectedValue != null && SyncExportInFileComboBox.SelectedValue.ToString() == "OXI")
                {
                    if (manualImportBtn.IsEnabled)
                    {
                        manualImportBtn.IsEnabled = false;
                    }
                    if (checkCredentialsBtn.IsEnabled)
                    {
                        checkCredentialsBtn.IsEnabled = false;
                    }
                }
                else
                {
                    // Android || iPhone
                    if (SyncTypeOfPhoneComboBox.SelectedValue != null && SyncTypeOfPhoneComboBox.SelectedValue.ToString() == "iPhone")
                    {
                        if (!string.IsNullOrEmpty(txtSyncMobileExportUsename.Text) &&
                            passMobilePIN != null && passMobilePIN.Password.ToString().Length > 0) // PIN
                        {
                            checkCredentialsBtn.IsEnabled = true;
                        }
                        else
                        {
                            checkCredentialsBtn.IsEnabled = false;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(txtSyncFileMobile.Text) &&
                            passMobilePIN != null && passMobilePIN.Password.ToString().Length > 3) // PIN with minimum 4 characters
                        {
                            manualImportBtn.IsEnabled = true;
                        }
                        else
                        {
                            if (manualImportBtn != null)
                            {
                                manualImportBtn.IsEnabled = false;
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {
                // Τρέχει όταν πατηθεί ένα TextBox χωρίς ακόμα να υπάρχει πεδίο εισαγωγής PIN.
            }
        }

        /// <summary>
        /// This and the three handlers below only rerun the check, since each control they watch
        /// feeds one of its conditions.
        /// </summary>
        private void SyncTypeOfPhoneComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            checkValidityCallerID();
        }

        private void SyncExportInFileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            checkValidityCallerID();
        }

        private void txtSyncFileMobile_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkValidityCallerID();
        }

        private void txtSyncMobileExportUsename_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkValidityCallerID();
        }

        /// <summary>
        /// The manual caller-ID export, over the chosen sync period.
        /// </summary>
        private void manualImportBtn_Click(object sender, RoutedEventArgs e)
        {
            // The selected period text is turned into a number of days by ConvertStringToInt and
            // passed to the modal sync window's constructor.
            int syncDays = Utilities.Utils.ConvertStringToInt(MobileSyncPeriodsComboBox.SelectedItem as string);
            new eDoctor.Forms.MobileManualSyncWindow.ManualSyncWindow(syncDays) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// Checks the iPhone export's CardDAV user and PIN against the address-book server.
        /// </summary>
        private void checkCredentialsBtn_Click(object sender, RoutedEventArgs e)
        {
            // The check runs on the UI thread and the page waits for its answer; the result only
            // chooses the message text and icon.
            bool ok = new eDoctor.Common.MobileExport.CloudManager.CardavHelper().TestCardDavAuth(txtSyncMobileExportUsename.Text, passMobilePIN.Password);
            MessageBox.Show(ok ? "Τα στοιχεία είναι σωστά." : "Τα στοιχεία δεν είναι σωστά.", "Έλεγχος στοιχείων", MessageBoxButton.OK, ok ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }

        /// <summary>
        /// Choosing the cloud asks for the export folder there.
        /// </summary>
        private void rdCloudLocation_Checked(object sender, RoutedEventArgs e)
        {
            // The browse window starts from the current path and gets the file name part of
            // TEMP_MOBILEXPORT_FILE. Only a true result writes CloudExportPath back, which raises
            // txtSyncFileMobile_TextChanged and so rechecks the buttons.
            var browseWindow = new eDoctor.Common.MobileExport.CloudManager.BrowseFolderWindow(CloudService.GoogleDrive, txtSyncFileMobile.Text, System.IO.Path.GetFileName(Utilities.AppConfigManager.TEMP_MOBILEXPORT_FILE)) { Owner = Window.GetWindow(this) };
            if (browseWindow.ShowDialog() == true)
                txtSyncFileMobile.Text = browseWindow.CloudExportPath;
        }
    }
}
