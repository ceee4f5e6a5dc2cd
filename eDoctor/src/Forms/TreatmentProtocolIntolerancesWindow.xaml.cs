/*
 * Lets the doctor build a list of the patient's intolerances to a treatment protocol's active
 * substances and save it at the service. The constructor fetches the protocol's intolerances once,
 * flattens them into _protocolIntolerances and gives the substance combo its items. Choosing a
 * substance narrows the intolerance combo to that substance. Add copies the chosen intolerance,
 * with the remarks, into _patientIntolerances, and Save sends that list with the patient's AMKA
 * and the protocol id. IntolerancesSaved ends the dialog with true.
 */
using eDoctor.Common;
using eDoctor.Entities;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Intolerances = Model.DoctorApi.GeneratedClassFromXSD.GetTreatmentProtocolIntolerancesByPatient;
using CollectionItem = Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem;
using SearchIntolerances = Model.DoctorApi.GeneratedClassFromXSD.SearchIntolerances;

namespace eDoctor.Forms
{
    /// <summary>
    /// The patient's intolerances to the active substances of a treatment protocol: the protocol's
    /// substances and the intolerances each may cause come from the service; the doctor adds those
    /// the patient has, with remarks, and saves them at the service. Closes with true once saved.
    /// </summary>
    public partial class TreatmentProtocolIntolerancesWindow : Window
    {
        private readonly string _patientAMKA;
        private readonly CollectionItem _treatmentProtocol;
        /// <summary>
        /// Every intolerance of the protocol across all pages; the intolerance combo shows a slice
        /// of it.
        /// </summary>
        private readonly List<SearchIntolerances.PageItem> _protocolIntolerances = new List<SearchIntolerances.PageItem>();
        /// <summary>
        /// The grid's source and the body of the save; it starts empty, so only what is added in
        /// this window is sent.
        /// </summary>
        private readonly List<Intolerances.CollectionItem> _patientIntolerances = new List<Intolerances.CollectionItem>();

        public TreatmentProtocolIntolerancesWindow(string patientAMKA, CollectionItem treatmentProtocol)
        {
            InitializeComponent();
            _patientAMKA = patientAMKA;
            _treatmentProtocol = treatmentProtocol;
            try
            {
                // If the fetch fails, the error is reported and the window still opens with empty
                // combos.
                List<SearchIntolerances.SearchIntolerances> pages = AlvarelWS.getTreatmentProtocolIntolerances(treatmentProtocol.treatmentProtocol.id);
                // Pages with null contents are skipped.
                _protocolIntolerances.AddRange(pages.Where(page => page.contents != null).SelectMany(page => page.contents));
                cmbSubstance.ItemsSource = ConvertersFromModelToUIClass.convertToTreatmentProtocolIntolerances(pages);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση των δυσανεξιών του πρωτοκόλλου.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Bound to the List itself, which doesn't notify the grid, so Add and Remove call
            // Items.Refresh.
            gridIntolerances.ItemsSource = _patientIntolerances;
        }

        private void cmbSubstance_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ActiveSubstanceForIntolerance substance = cmbSubstance.SelectedItem as ActiveSubstanceForIntolerance;
            // Matched on the active substance id; clearing the substance empties the intolerance
            // combo.
            cmbIntolerance.ItemsSource = substance == null ? null : _protocolIntolerances.Where(i => i.activeSubstance.id == substance.ID).ToList();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            SearchIntolerances.PageItem intolerance = cmbIntolerance.SelectedItem as SearchIntolerances.PageItem;
            // Nothing chosen, or an intolerance id already listed, adds nothing, so each
            // intolerance appears only once.
            if (intolerance == null || _patientIntolerances.Any(i => i.substanceIntolerance.id == intolerance.id))
                return;
            // One substance object serves both the item and its intolerance.
            Intolerances.CollectionItemActiveSubstance substance = new Intolerances.CollectionItemActiveSubstance
            {
                id = intolerance.activeSubstance.id, code = intolerance.activeSubstance.code, description = intolerance.activeSubstance.description
            };
            _patientIntolerances.Add(new Intolerances.CollectionItem
            {
                activeSubstance = substance,
                substanceIntolerance = new Intolerances.CollectionItemSubstanceIntolerance { id = intolerance.id, description = intolerance.description, ordinal = intolerance.ordinal, activeSubstance = substance },
                remarks = txtRemarks.Text.Trim()
            });
            // Cleared so the next intolerance doesn't inherit these remarks.
            txtRemarks.Text = "";
            gridIntolerances.Items.Refresh();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (gridIntolerances.SelectedItem is Intolerances.CollectionItem)
            {
                _patientIntolerances.Remove((Intolerances.CollectionItem)gridIntolerances.SelectedItem);
                gridIntolerances.Items.Refresh();
            }
        }

        /// <summary>
        /// Sent on this thread: RunWS tells the window (IntolerancesSaved) directly.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WS_OPERATION_TREATMENT_PROTOCOL_SAVE_INTOLERANCES, this);
                cmd.data["amka"] = _patientAMKA;
                cmd.data["trProtocolId"] = _treatmentProtocol.treatmentProtocol.id;
                // The whole list is sent, wrapped in the patient-intolerances model.
                cmd.data["body"] = ConvertersFromModelToUIClass.convertTreatmentProtocolIntolerancesToXML(new Intolerances.GetTreatmentProtocolIntolerancesByPatient { item = _patientIntolerances });
                Utils.RunWS(cmd, true, false);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αποθήκευση των δυσανεξιών.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void IntolerancesSaved()
        {
            // Closes the dialog and tells the caller the intolerances were saved.
            DialogResult = true;
        }
    }
}
