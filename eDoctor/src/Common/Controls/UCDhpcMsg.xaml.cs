/*
 * Displays one DHPC message as a title, a link and an acknowledgement state coloured green or red.
 * The link gets a target only when the message URL parses as an absolute URI. A click hands that
 * URI to the operating system, and any failure is logged and reported to the user.
 */
using eDoctor.Model;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// A DHPC message (Direct Healthcare Professional Communication) about a medicine of the
    /// prescription: its title, linked to the message, and whether the doctor acknowledged it.
    /// </summary>
    public partial class UCDhpcMsg : UserControl
    {
        /// <summary>
        /// Kept so the host can tell which message this control shows.
        /// </summary>
        public MDDHPCMessage Message { get; private set; }

        public UCDhpcMsg(MDDHPCMessage message, bool bAcknowledged)
        {
            InitializeComponent();
            Message = message;
            txtTitle.Text = message.ShortTitle;
            Uri uri;
            // When the URL does not parse, NavigateUri stays unset and the link has nothing to
            // open.
            if (Uri.TryCreate(message.MessageUrl, UriKind.Absolute, out uri))
                lnkMessage.NavigateUri = uri;
            txtAcknowledged.Text = bAcknowledged ? "(ενημερώθηκα)" : "(προς ενημέρωση)";
            txtAcknowledged.Foreground = bAcknowledged ? Brushes.Green : Brushes.Red;
        }

        private void lnkMessage_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The URI string is started as a process, so the system's handler for its scheme
                // opens it.
                Process.Start(e.Uri.ToString());
            }
            catch (Exception ex)
            {
                // The error goes to the UI policy before the user is told.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Δεν ήταν δυνατό το άνοιγμα του μηνύματος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
