/*
 * Shows the patient's biometric values against a catalogue of measurements and sends back the ones
 * the doctor changed. On load the window asks the service for the patient's values under the
 * patient's AMKA. PatientBiometricsRetrieved stores those values and the SearchBiometricData
 * setter stores the catalogue, and each then calls ShowRows. So the grid fills in whichever order
 * the two arrive, and stays empty until the catalogue is there. The rows are new items, so edits
 * leave _patientValues untouched as the baseline that Save_Click compares against.
 */
using eDoctor.Common;
using eDoctor.Entities;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.GetPatientBiovalues;
using Model.DoctorApi.GeneratedClassFromXSD.SearchBiometricData;
using Postman;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// The patient's biometric values (weight, height, pressure, ...): each measurement of the
    /// service's catalogue with the patient's last value, which the doctor changes and saves.
    /// </summary>
    public partial class PatientBiometricsWindow : Window
    {
        private readonly string _patientAMKA;
        /// <summary>
        /// Last values received from the service; empty until PatientBiometricsRetrieved runs, so
        /// rows built before then show no values.
        /// </summary>
        private List<BiometricItem> _patientValues = new List<BiometricItem>();
        /// <summary>
        /// The grid's rows, rebuilt by each ShowRows; Save_Click reads the doctor's edits from
        /// here.
        /// </summary>
        private List<BiometricItem> _rows = new List<BiometricItem>();
        private SearchBiometricData _searchBiometricData;

        /// <summary>
        /// The catalogue of measurements; each is listed with the patient's value, if any.
        /// </summary>
        public SearchBiometricData SearchBiometricData
        {
            get { return _searchBiometricData; }
            set
            {
                _searchBiometricData = value;
                ShowRows();
            }
        }

        public PatientBiometricsWindow(string patientAMKA)
        {
            InitializeComponent();
            _patientAMKA = patientAMKA;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Send(AlvarelWS_OPERATION.WI_getBiometrics, null);
        }

        private void Send(AlvarelWS_OPERATION operation, string body)
        {
            // Every request carries the patient's AMKA; the body key is set only when there is
            // something to save.
            AlvarelWS_CMD cmd = Utils.NewCommand(operation, this);
            cmd.data["amka"] = _patientAMKA;
            if (body != null)
                cmd.data["body"] = body;
            Utils.callWsForSynt(cmd, null, false, true);
        }

        /// <summary>
        /// The patient's values as the service holds them (on opening and after a save).
        /// </summary>
        public void PatientBiometricsRetrieved(GetPatientBiovalues patientBiometrics)
        {
            _patientValues = ConvertersFromModelToUIClass.convertToBiometricItems(patientBiometrics);
            ShowRows();
        }

        public void PatientBiometricsUpdateError(string strMessage)
        {
            MessageBox.Show(this, strMessage, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ShowRows()
        {
            if (_searchBiometricData == null || _searchBiometricData.contents == null)
                return;
            _rows = _searchBiometricData.contents.Select(measurement =>
            {
                // Matched by ID: with catalogue ids 1 and 2 and one stored value "80" for id 1,
                // the rows show "80" and an empty value.
                BiometricItem value = _patientValues.FirstOrDefault(v => v.ID == measurement.id);
                return new BiometricItem
                {
                    ID = measurement.id,
                    description = measurement.description,
                    unit = measurement.mesUnit,
                    biovalue = value == null ? "" : value.biovalue,
                    InsertDate = value == null ? null : value.InsertDate
                };
            }).ToList();
            gridBiometrics.ItemsSource = _rows;
        }

        /// <summary>
        /// Sends the measurements whose value the doctor changed; a cleared value removes it.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Commits a cell still being edited; otherwise its new text would be missed by the
                // comparison below.
                gridBiometrics.CommitEdit();
                List<BiometricItem> changed = _rows.Where(row =>
                {
                    BiometricItem value = _patientValues.FirstOrDefault(v => v.ID == row.ID);
                    // Both sides are trimmed and null counts as empty, so " 80 " against a stored
                    // "80" is no change, while clearing a stored "80" is one.
                    return (row.biovalue ?? "").Trim() != (value == null ? "" : (value.biovalue ?? "").Trim());
                }).ToList();
                // The changed rows are trimmed in place before they are sent.
                changed.ForEach(row => row.biovalue = (row.biovalue ?? "").Trim());
                // Nothing changed means no request at all.
                if (changed.Count == 0)
                    return;
                Send(AlvarelWS_OPERATION.WI_setBiometrics, ConvertersFromModelToUIClass.convertBiometricItemsToXML(changed));
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αποθήκευση των βιομετρικών στοιχείων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
