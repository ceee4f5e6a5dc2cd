using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Entities;
using eDoctor.Model;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPrescriptions;
using Postman;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The prescriptions tab of the searches: asks the e-prescription service for the doctor's
    /// prescriptions of a period (FETCH_PRESCRIPTIONS_INFO), of a patient and prescribing unit
    /// when chosen; the reply comes back to setResultsPrescriptions, which keeps those of the
    /// chosen insurer. A prescription opens for preview (double click) or for editing.
    /// </summary>
    public partial class UCSearchPrescriptions : UserControl, ISearchPrescriptions
    {
        public event EventHandler<PrescriptionEventArgs> PrescriptionPreviewRequested;
        public event EventHandler<PrescriptionEventArgs> PrescriptionEditRequested;

        private SearchQuery lastQuery;

        public UCSearchPrescriptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts with the current month, up to today.
        /// </summary>
        public void LoadControl()
        {
            dtFrom.SelectedDate = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            dtTo.SelectedDate = DateTime.Today;
        }

        public void UnloadControl()
        {
            gridResults.ItemsSource = null;
        }

        /// <summary>
        /// The insurers of the filter; the first, empty, entry keeps every insurer.
        /// </summary>
        public void setMDSocialInsurances(List<MDSocialInsurance> socialInsurances)
        {
            List<MDSocialInsurance> items = new List<MDSocialInsurance> { new MDSocialInsurance { Name = "", ShortName = "" } };
            items.AddRange(socialInsurances);
            cmbInsurer.ItemsSource = items;
            cmbInsurer.SelectedIndex = 0;
        }

        /// <summary>
        /// The doctor's prescribing units; none chosen searches them all.
        /// </summary>
        public void SetPrescribingUnitList(List<PrescribingUnit> prescribingUnits)
        {
            cmbUnit.ItemsSource = prescribingUnits;
        }

        public void setResultsPrescriptions(List<SearchPrescriptions> searchPrescriptionsList)
        {
            gridResults.ItemsSource = searchPrescriptionsList
                .SelectMany(page => page.contents ?? new List<PageItem>())
                .Where(item => lastQuery.Admits(item.patientInfo.amka, item.patientInfo.socialInsuranceShortName))
                .ToList();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SearchQuery query = new SearchQuery
                {
                    FromDate = dtFrom.SelectedDate,
                    ToDate = dtTo.SelectedDate,
                    AMKA = txtAMKA.Text,
                    Insurer = cmbInsurer.SelectedIndex > 0 ? (MDSocialInsurance)cmbInsurer.SelectedItem : null
                };
                string errors = query.Validate();
                if (errors != null)
                {
                    MessageBox.Show(errors, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                lastQuery = query;

                AlvarelWS_CMD data = new AlvarelWS_CMD();
                data.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                data.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                data.wsOperation = AlvarelWS_OPERATION.FETCH_PRESCRIPTIONS_INFO;
                query.AddTo(data.data);
                if (cmbUnit.SelectedItem != null)
                    data.data["UnitId"] = ((PrescribingUnit)cmbUnit.SelectedItem).id;
                data.data["WSCaller"] = this;
                Utils.callWsForSynt(data, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αναζήτηση συνταγών.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void gridResults_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mnuPreview_Click(sender, e);
        }

        private void mnuPreview_Click(object sender, RoutedEventArgs e)
        {
            PageItem item = gridResults.SelectedItem as PageItem;
            if (item != null && PrescriptionPreviewRequested != null)
                PrescriptionPreviewRequested(this, new PrescriptionEventArgs(item.barcode));
        }

        private void mnuEdit_Click(object sender, RoutedEventArgs e)
        {
            PageItem item = gridResults.SelectedItem as PageItem;
            if (item != null && PrescriptionEditRequested != null)
                PrescriptionEditRequested(this, new PrescriptionEventArgs(item.barcode));
        }
    }
}
