using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The visits tab of the searches: the visits of a period that the program holds (those synced
    /// from the e-prescription service), of a patient and insurer when chosen. A visit opens for
    /// preview from the service (double click). The data context lives from LoadControl to
    /// UnloadControl.
    /// </summary>
    public partial class UCSearchVisits : UserControl
    {
        public event EventHandler<VisitEventArgs> VisitPreviewRequested;

        private IDataContext _context;

        public UCSearchVisits()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts with the current month, up to today.
        /// </summary>
        public void LoadControl()
        {
            _context = ServiceLocator.Current.GetInstance<IDataContext>();
            dtFrom.SelectedDate = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            dtTo.SelectedDate = DateTime.Today;
        }

        public void UnloadControl()
        {
            gridResults.ItemsSource = null;
            if (_context != null)
                _context.Dispose();
            _context = null;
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

                gridResults.ItemsSource = new VisitRepository(_context).FetchByDateRange(query.FromDate, query.ToDate)
                    .Where(v => query.Admits(v.Patient.PersonalDetail.AMKA, v.Patient.HelathFund != null ? v.Patient.HelathFund.Title : ""))
                    .OrderByDescending(v => v.VisitDate)
                    .ToList();
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αναζήτηση επισκέψεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void gridResults_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mnuPreview_Click(sender, e);
        }

        private void mnuPreview_Click(object sender, RoutedEventArgs e)
        {
            Visit visit = gridResults.SelectedItem as Visit;
            if (visit != null && VisitPreviewRequested != null)
                VisitPreviewRequested(this, new VisitEventArgs(visit.VisitNumber));
        }
    }
}
