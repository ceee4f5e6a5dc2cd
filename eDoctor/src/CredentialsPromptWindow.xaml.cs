using System.Windows;

namespace eDoctor
{
    /// <summary>
    /// Asks for the username and password of the portable sign-in.
    /// </summary>
    public partial class CredentialsPromptWindow : Window
    {
        public CredentialsPromptWindow()
        {
            InitializeComponent();
            UsernameTextBox.Focus();
        }

        void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
