/*
 * A modal message window that shows a caption and a message. One button closes it with a true
 * dialog result, and a copy action puts the message text on the clipboard. Copy failures are shown
 * to the user and passed to the Enterprise Library exception policy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Utilities;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>

    public partial class InfoWindow : Window
    {
        public InfoWindow(string strInfoMessage, string strCaption = "Ενημέρωση")
        {
            
            // The text blocks exist only after InitializeComponent, so they are filled afterwards.
            InitializeComponent();
            txtCaption.Text = strCaption;
            txtInfo.Text = strInfoMessage;
        }

        private void Button_Click_Yes(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CopyText(object sender, RoutedEventArgs e)
        {
            try
            {
                // The message is handed over as plain Text format, and the copy happens only when
                // Go runs.
                SetClipboardHelper CopyBase64Clipboard = new SetClipboardHelper(System.Windows.DataFormats.Text, (object)this.txtInfo.Text);
                CopyBase64Clipboard.Go();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Συνέβη κάποιο λάθος " , "Σφάλμα", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // The original exception is kept as the inner exception of the wrapper, then
                // handled under the "UIPolicy" policy after the user has seen the error box.
                ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα στην αντιγραφή", ex), "UIPolicy");
                return;
            }
        }
    }
}
