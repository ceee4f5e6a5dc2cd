using System.Linq;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// Asks for the patient's mobile when the service needs it to send a prescription. After
    /// ShowDialog returns true, PatientMobilePhone holds the number with its country code and
    /// without "+" (a Greek mobile of ten digits gets 30 in front).
    /// </summary>
    public partial class PatientMobilePromptWindow : Window
    {
        public string PatientMobilePhone { get; private set; }

        /// <summary>
        /// strMobilePhone is the number known so far, if any.
        /// </summary>
        public PatientMobilePromptWindow(string strMobilePhone)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            txtMobilePhone.Text = strMobilePhone ?? "";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string phone = new string(txtMobilePhone.Text.Where(c => !char.IsWhiteSpace(c)).ToArray()).TrimStart('+');
            if (phone.StartsWith("00"))
                phone = phone.Substring(2);
            if (phone.Length == 10 && phone.StartsWith("69"))
                phone = "30" + phone;

            if (phone.Length < 11 || phone.Length > 15 || !phone.All(char.IsDigit))
            {
                txtError.Text = "Συμπληρώστε έναν έγκυρο αριθμό κινητού (π.χ. 69XXXXXXXX ή με τον κωδικό χώρας).";
                txtError.Visibility = Visibility.Visible;
                return;
            }
            PatientMobilePhone = phone;
            DialogResult = true;
        }
    }
}
