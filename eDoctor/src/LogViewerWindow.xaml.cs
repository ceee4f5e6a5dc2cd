/*
 * Code-behind for a WPF window whose OK button closes it and reports a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for LogViewerWindow.xaml
    /// </summary>
    public partial class LogViewerWindow : Window
    {
        public LogViewerWindow()
        {
            InitializeComponent();
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, setting this closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
