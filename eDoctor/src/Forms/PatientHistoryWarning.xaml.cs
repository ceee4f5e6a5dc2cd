/*
 * Shows a warning before a patient's medicine history is opened and records in FullHistory whether
 * the full history was chosen. The constructor loads application parameters. If the public
 * verify-message parameter is present, the constructor shows its value and relabels the consent
 * button. Both click handlers set the flag and close the dialog.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchApplicationParameters;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls;

namespace eDoctor.Forms
{
	/// <summary>
	/// Interaction logic for PatientHistoryWarning.xaml
	/// </summary>
	public partial class PatientHistoryWarning : Window
	{
		/// <summary>
		/// The caller reads this after ShowDialog returns. Both buttons close with DialogResult
		/// true, so only this field tells the two choices apart.
		/// </summary>
		public bool FullHistory;

		public PatientHistoryWarning()
		{
			this.InitializeComponent();
			List<PageItem> appparams = Postman.AlvarelWS.getApplicationParameters();

			PageItem param = appparams.Where(x => x.id == "DOC_PATIENT_MEDICINE_HISTORY_VERIFY_MESSAGE" && x.isPublic == true).FirstOrDefault();
			if (param != null)
			{
				tbMessage.TextWrapping = TextWrapping.Wrap;
				tbMessage.Text = param.value;
				btnConsentYes.Content = "Ναι, είμαι θεράπων ιατρός του ασθενή και θέλω να προχωρήσω.";
			}

		}

		private void ButtonShowFull_Click(object sender, RoutedEventArgs e)
		{
			FullHistory = true;
			this.DialogResult = true;
		}

		private void ButtonNoFull_Click(object sender, RoutedEventArgs e)
		{
			FullHistory = false;
			this.DialogResult = true;
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			btnConsentYes.Focus();
		}
	}
}
