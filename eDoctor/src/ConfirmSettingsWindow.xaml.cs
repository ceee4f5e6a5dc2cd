/*
 * Yes/No confirmation dialog. Yes sets DialogResult to true and No sets it to false, and
 * ShowDialog returns that value to the caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for ConfirmSettingsWindow.xaml
    /// </summary>
    public partial class ConfirmSettingsWindow : Window
    {
        public ConfirmSettingsWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Assigning DialogResult closes the window, which must have been opened with ShowDialog.
        /// </summary>
        private void Button_Click_Yes(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void Button_Click_No(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
