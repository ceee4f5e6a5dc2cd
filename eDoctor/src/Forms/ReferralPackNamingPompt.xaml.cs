using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// Asks the name and the description of a new referral pack; the name is required.
    /// </summary>
    public partial class ReferralPackNamingPompt : Window
    {
        public ReferralPackNamingPompt()
        {
            InitializeComponent();
            TB_packName.Focus();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (TB_packName.Text.Trim() == "")
            {
                lblError.Visibility = Visibility.Visible;
                return;
            }
            DialogResult = true;
        }
    }
}
