/*
 * Shows a window of medicine notices, each paired with a flag, and lets the user tick notices as
 * acknowledged. Ticking a checkbox flips that notice's flag in the caller's dictionary and adds it
 * to or removes it from a public pending list. The accept button is shown only while that list is
 * non-empty. On closing, every pending notice has its flag set back to false, so the caller reads
 * the outcome from the dialog result and the pending list.
 */
using System;
using System.Windows;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using eDoctor.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;

using System.Diagnostics;


namespace eDoctor.DHCP
{
    /// <summary>
    /// Interaction logic for ShowDHPCMessages.xaml
    /// </summary>
    public partial class ShowDHPCMessages : Window {

        Dictionary<MDDHPCMessage, bool> _MedicineDHPCMessages;

        public Dictionary<MDDHPCMessage, bool> MedicineDHPCMessages {
            get { return _MedicineDHPCMessages; }
            set { _MedicineDHPCMessages = value; }
        }

        public List<MDDHPCMessage> messagesToAcknowledge;
        


        /// <summary>
        /// The dictionary is stored by reference, so toggles change the caller's own instance until
        /// closing reverts them.
        /// </summary>
        public ShowDHPCMessages(Dictionary<MDDHPCMessage, bool> msgs) {
            InitializeComponent();
            MedicineDHPCMessages = msgs;
            DataContext = this;
            messagesToAcknowledge = new List<MDDHPCMessage>();
            this.Closing += ShowDHPCMessages_Closing;
            // Hidden until at least one notice is ticked.
            this.acceptBtn.Visibility = Visibility.Collapsed;

        }

        void ShowDHPCMessages_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Runs on any close, whether by Yes, No or the title bar, so every pending flag is
            // reverted each time.
            foreach (MDDHPCMessage msg in messagesToAcknowledge) {
                MedicineDHPCMessages[msg] = false;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            MDDHPCMessage msg = (sender as CheckBox).CommandParameter as MDDHPCMessage;
            try {
                // Example: ticking an unflagged notice makes it true and adds it to the list, and
                // unticking makes it false and removes it. A notice missing from the dictionary
                // throws, the exception is swallowed, and the button stays as it was.
                MedicineDHPCMessages[msg] = !MedicineDHPCMessages[msg];
                if (MedicineDHPCMessages[msg]) {
                    messagesToAcknowledge.Add(msg);
                } else {
                    messagesToAcknowledge.Remove(msg);
                }
                this.acceptBtn.Visibility = (messagesToAcknowledge.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
            } catch {

            }
        }


        private void ButtonNo_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

        private void LinkOnRequestNavigate(
     object sender,
     RequestNavigateEventArgs e) {
            try {

                // Opens the link with the system's default handler for the URI. A failure shows an
                // error box and goes to the "UIPolicy" exception policy.
                Process.Start(e.Uri.ToString());

            } catch (Exception ex) {
                MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το άνοιγμα Hyperlink", ex), "UIPolicy");
            }

        }

        private void AcknowledgedCbx_Loaded(object sender, RoutedEventArgs e) {
            var cbx = sender as CheckBox;
            // A notice already flagged true when its checkbox loads cannot be ticked.
            cbx.IsEnabled = !MedicineDHPCMessages[(MDDHPCMessage)cbx.CommandParameter];
        }
    }
}
