using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Model;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Telerik.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// What the prescriptions and referrals tabs of the searches share: the form (a period, a
    /// patient's AMKA, an insurer) that asks the e-prescription service for the doctor's documents
    /// with the tab's operation, and the query that the tab's results are then kept by. The tab's
    /// XAML names the form's parts dtFrom, dtTo, txtAMKA, cmbInsurer and gridResults.
    /// </summary>
    public abstract class UCSearchDocuments : UserControl
    {
        private readonly AlvarelWS_OPERATION searchOperation;
        private readonly string searchFailedMessage;

        protected SearchQuery lastQuery;

        protected UCSearchDocuments(AlvarelWS_OPERATION searchOperation, string searchFailedMessage)
        {
            this.searchOperation = searchOperation;
            this.searchFailedMessage = searchFailedMessage;
        }

        private T Part<T>(string name)
        {
            return (T)FindName(name);
        }

        /// <summary>
        /// Starts with the current month, up to today.
        /// </summary>
        public void LoadControl()
        {
            Part<RadDatePicker>("dtFrom").SelectedDate = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            Part<RadDatePicker>("dtTo").SelectedDate = DateTime.Today;
        }

        public void UnloadControl()
        {
            Part<RadGridView>("gridResults").ItemsSource = null;
        }

        /// <summary>
        /// The insurers of the filter; the first, empty, entry keeps every insurer.
        /// </summary>
        public void setMDSocialInsurances(List<MDSocialInsurance> socialInsurances)
        {
            List<MDSocialInsurance> items = new List<MDSocialInsurance> { new MDSocialInsurance { Name = "", ShortName = "" } };
            items.AddRange(socialInsurances);
            RadComboBox cmbInsurer = Part<RadComboBox>("cmbInsurer");
            cmbInsurer.ItemsSource = items;
            cmbInsurer.SelectedIndex = 0;
        }

        /// <summary>
        /// The tab's own arguments of the search, beside the period and the AMKA.
        /// </summary>
        protected virtual void AddSearchArguments(Dictionary<string, object> data)
        {
        }

        protected void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadComboBox cmbInsurer = Part<RadComboBox>("cmbInsurer");
                SearchQuery query = new SearchQuery
                {
                    FromDate = Part<RadDatePicker>("dtFrom").SelectedDate,
                    ToDate = Part<RadDatePicker>("dtTo").SelectedDate,
                    AMKA = Part<TextBox>("txtAMKA").Text,
                    Insurer = cmbInsurer.SelectedIndex > 0 ? (MDSocialInsurance)cmbInsurer.SelectedItem : null
                };
                string errors = query.Validate();
                if (errors != null)
                {
                    MessageBox.Show(errors, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                lastQuery = query;

                AlvarelWS_CMD data = Utils.NewCommand(searchOperation, this);
                query.AddTo(data.data);
                AddSearchArguments(data.data);
                Utils.callWsForSynt(data, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show(searchFailedMessage, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected void gridResults_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mnuPreview_Click(sender, e);
        }

        protected abstract void mnuPreview_Click(object sender, RoutedEventArgs e);
    }
}
