/*
 * Dialog window whose OK and Cancel buttons close it by setting DialogResult.
 */
using System.Windows;
using System.Windows.Input;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for PinPromptWindow.xaml
    /// </summary>
    public partial class PinPromptWindow : Window
    {
        public PinPromptWindow()
        {
            InitializeComponent();
            // Hovering over the image shows the current license key.
            logindoorImg.ToolTip = App.license.Key;  
        }

        void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return false; OK below
            // returns true.
            DialogResult = false;
        }

        void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
