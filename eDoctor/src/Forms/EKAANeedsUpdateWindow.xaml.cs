/*
 * Shows a yes/no dialog: the edit button closes it with DialogResult true and the no button closes
 * it with false, so ShowDialog returns the user's choice.
 */
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for EKAANeedsUpdateWindow.xaml
    /// </summary>
    public partial class EKAANeedsUpdateWindow : Window
    {
        public EKAANeedsUpdateWindow()
        {
            InitializeComponent();
        }

        private void Button_Click_Edit(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Button_Click_No(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
