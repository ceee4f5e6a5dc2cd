using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using eDoctor.Entities;
using eDoctor.ViewModel;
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
    public partial class UCSearchPrescriptions : UCSearchDocuments, ISearchPrescriptions
    {
        public event EventHandler<PrescriptionEventArgs> PrescriptionPreviewRequested;
        public event EventHandler<PrescriptionEventArgs> PrescriptionEditRequested;

        public UCSearchPrescriptions()
            : base(AlvarelWS_OPERATION.FETCH_PRESCRIPTIONS_INFO, "Σφάλμα κατά την αναζήτηση συνταγών.")
        {
            InitializeComponent();
        }

        /// <summary>
        /// The doctor's prescribing units; none chosen searches them all.
        /// </summary>
        public void SetPrescribingUnitList(List<PrescribingUnit> prescribingUnits)
        {
            cmbUnit.ItemsSource = prescribingUnits;
        }

        protected override void AddSearchArguments(Dictionary<string, object> data)
        {
            if (cmbUnit.SelectedItem != null)
                data["UnitId"] = ((PrescribingUnit)cmbUnit.SelectedItem).id;
        }

        public void setResultsPrescriptions(List<SearchPrescriptions> searchPrescriptionsList)
        {
            gridResults.ItemsSource = searchPrescriptionsList
                .SelectMany(page => page.contents ?? new List<PageItem>())
                .Where(item => lastQuery.Admits(item.patientInfo.amka, item.patientInfo.socialInsuranceShortName))
                .ToList();
        }

        protected override void mnuPreview_Click(object sender, RoutedEventArgs e)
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
