/*
 * Shows a dialog for the GDPR consent form that asks for the doctor's name, surname and details,
 * the patient's name and surname, and a date. When the window loads, it pre-fills these fields
 * from the caller's dictionary. On print it checks every field, writes the values back into the
 * same dictionary and closes with true. Cancel and any exception close it with false.
 */
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for ConfirmGDPRConsentDataWindow.xaml
    /// </summary>
    public partial class ConfirmGDPRConsentDataWindow : Window
    {

        /// <summary>
        /// The caller's dictionary: it is read to pre-fill the fields and written on print, so the
        /// caller sees the new values through its own reference.
        /// </summary>
        private Dictionary<string, string> FormFieldValues;

        public ConfirmGDPRConsentDataWindow(Dictionary<string, string> fieldValues)
        {
            InitializeComponent();
            this.DataContext = this;
            this.FormFieldValues = fieldValues;
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                string errors = "";

                // Each check trims the text, so blank or whitespace-only fields fail; all messages
                // are collected, one per line, and shown together in one box.
                if (this.txtDoctorName.Text.Trim().Equals(""))
                {
                    errors += "Παρακαλώ συμπληρώστε το όνομα ιατρού\n";
                }
                if (this.txtDoctorSurname.Text.Trim().Equals(""))
                {
                    errors += "Παρακαλώ συμπληρώστε το επίθετο ιατρού\n";
                }
                if (this.txtDoctorInfo.Text.Trim().Equals(""))
                {
                    errors += "Παρακαλώ συμπληρώστε τα στοιχεία ιατρού\n";
                }

                if (this.txtPatientName.Text.Trim().Equals(""))
                {
                    errors += "Παρακαλώ συμπληρώστε το όνομα ασθενή\n";
                }
                if (this.txtPatientSurname.Text.Trim().Equals(""))
                {
                    errors += "Παρακαλώ συμπληρώστε το επίθετο ασθενή\n";
                }

                if (!dtPrintDate.SelectedDate.HasValue)
                {
                    errors += "Παρακαλώ επιλέξτε μια ημερομηνία\n";
                }
                if (!errors.Equals(""))
                {
                    System.Windows.MessageBox.Show(errors, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                // The stored values are the untrimmed Text, although the checks above trimmed it.
                FormFieldValues["DoctorName"] = txtDoctorName.Text;
                FormFieldValues["DoctorSurname"] = txtDoctorSurname.Text;
                FormFieldValues["DoctorAddress"] = txtDoctorInfo.Text;
                FormFieldValues["PatientName"] = txtPatientName.Text;
                FormFieldValues["PatientSurname"] = txtPatientSurname.Text;
                // ToShortDateString formats the date in the current culture.
                FormFieldValues["Date"] = dtPrintDate.SelectedDate.Value.ToShortDateString();
                // DoctorName and PatientName are overwritten with name and surname joined by a
                // space, so afterwards they hold full names while the surname keys hold the
                // surname alone.
                FormFieldValues["DoctorName"] = txtDoctorName.Text + " " + txtDoctorSurname.Text;
                FormFieldValues["PatientName"] = txtPatientName.Text + " " + txtPatientSurname.Text;


                // Closes the dialog; ShowDialog returns true.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Closes with false, shows a generic error box, and logs the error wrapped in an
                // ApplicationException that keeps the original as its inner exception.
                this.DialogResult = false;
                MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με τα στοιχεία της φόρμας gdpr", ex), "UIPolicy");

            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Returns an empty string for a missing key, so pre-filling does not throw when some
        /// entries are absent.
        /// </summary>
        private String getDictValue(String key)
        {
            if (FormFieldValues.ContainsKey(key))
            {
                return FormFieldValues[key];
            }
            else
            {
                return "";
            }
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pre-fills only for a non-null, non-empty dictionary, and in that case the date
            // always defaults to today; otherwise the controls keep their XAML defaults.
            if (FormFieldValues != null && FormFieldValues.Count > 0)
            {
                txtDoctorName.Text = getDictValue("DoctorName");
                txtDoctorSurname.Text = getDictValue("DoctorSurname");
                txtDoctorInfo.Text = getDictValue("DoctorAddress");
                txtPatientName.Text = getDictValue("PatientName");
                txtPatientSurname.Text = getDictValue("PatientSurname");
                dtPrintDate.SelectedDate = DateTime.Today;

            }

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI through the operating system shell; setting Handled
            // stops further processing of the navigation event.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }

}
