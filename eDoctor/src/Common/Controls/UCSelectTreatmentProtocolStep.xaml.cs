/*
 * A WPF user control that lists a patient's treatment protocol steps in a Telerik grid, newest
 * first, and lets the doctor act on one step from buttons in its row. Each row button first
 * selects the row's step. It then either sends a request for the step's active substances at once,
 * or builds a repeat-step command and hands it to the host through RepeatStepEvent. The host
 * supplies the protocol, the patient's AMKA and the parameters, and these should be set before any
 * click: a null one makes the click fall into its error handler and message box. Results come back
 * through the ISetTreatmentProtocolWizardData methods, which open the substances dialog and raise
 * StepSubmitted.
 */
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model;
using Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetParameterOfTreatmentProtocolsByPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor;
using Postman;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for UCSelectTreatmentProtocolStep.xaml
    /// </summary>
    public partial class UCSelectTreatmentProtocolStep : UserControl, INotifyPropertyChanged, ISetTreatmentProtocolWizardData
    {
        private CollectionItem _TreatmentProtocol;
        /// <summary>
        /// Only setTreatmentProtocol sorts the steps; assigning this property directly leaves them
        /// in their current order.
        /// </summary>
        public CollectionItem TreatmentProtocol
        {
            get { return _TreatmentProtocol; }
            set
            {
                _TreatmentProtocol = value;
                RaisePropertyChanged("TreatmentProtocol");
            }
        }
        private CollectionItemStep _TreatmentProtocolStepSelected;
        public CollectionItemStep TreatmentProtocolStepSelected
        {
            get { return _TreatmentProtocolStepSelected; }
            set
            {
                _TreatmentProtocolStepSelected = value;
                RaisePropertyChanged("TreatmentProtocolStepSelected");
            }
        }


        /// <summary>
        /// Used only to build the XML body of the active-substances request.
        /// </summary>
        private GetParameterOfTreatmentProtocolsByPatient _TreatmentProtocolParameters;
        public GetParameterOfTreatmentProtocolsByPatient TreatmentProtocolParameters
        {
            get { return _TreatmentProtocolParameters; }
            set
            {
                _TreatmentProtocolParameters = value;
                RaisePropertyChanged("TreatmentProtocolParameters");
            }
        }


        private string _PatientAMKA;
        /// <summary>
        /// Unlike the other properties it raises no PropertyChanged, so bindings do not see a later
        /// change.
        /// </summary>
        public string PatientAMKA
        {
            get { return _PatientAMKA; }
            set { _PatientAMKA = value; }
        }


        /// <summary>
        /// Filled by RepeatStep_Click just before RepeatStepEvent fires, so handlers of that event
        /// read the prepared command here; every click replaces it.
        /// </summary>
        public AlvarelWS_CMD RepeatStepCommand { get; set; }

        public UCSelectTreatmentProtocolStep()
        {
            InitializeComponent();
            // XAML bindings resolve against the control's own properties, which is why the setters
            // raise PropertyChanged.
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #region events
        public event EventHandler RepeatStepEvent;
        /// <summary>
        /// The service took the step the doctor repeated (or a new one).
        /// </summary>
        public event EventHandler StepSubmitted;
        /// <summary>
        /// The doctor deactivated the patient's treatment protocol.
        /// </summary>
        public event EventHandler ProtocolDeactivated;

        #endregion

        /// <summary>
        /// Sorts TreatmentProtocol.steps in place, so the caller's CollectionItem sees the new
        /// order as well.
        /// </summary>
        public void setTreatmentProtocol(CollectionItem treatmentProtocol)
        {
            TreatmentProtocol = treatmentProtocol;
            SortStepsByInsertDate();
        }

        public void setPatientTreatmentProtocolParameters(GetParameterOfTreatmentProtocolsByPatient getParameterOfTreatmentProtocolsByPatient)
        {
            TreatmentProtocolParameters = getParameterOfTreatmentProtocolsByPatient;
        }

        /// <summary>
        /// Finds the grid row whose cell content is the clicked element and selects that row's
        /// step. Only the grid's SelectedItem is set here; TreatmentProtocolStepSelected, which the
        /// click handlers read next, is not assigned in this method. ChildrenOfType searches the
        /// visual tree, so only rows that exist as visuals are checked.
        /// </summary>
        private void SelectStepByEventSender(object sender)
        {
            try
            {
                IEnumerable<GridViewRow> rows = TreatmentProtocolStepsGridView.ChildrenOfType<GridViewRow>();
                foreach (GridViewRow row in rows)
                {
                    foreach (GridViewCellBase cell in row.Cells)
                    {
                        if (cell.Content == sender)
                        {
                            if (row.DataContext is CollectionItemStep)
                            {
                                TreatmentProtocolStepsGridView.SelectedItem = (CollectionItemStep)row.DataContext;
                                // This break leaves only the cell loop; the remaining rows are
                                // still scanned.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { ExceptionPolicy.HandleException(ex, "UIPolicy"); }
        }

        public void setAsReadOnly(bool toReadOnly = true)
        {
            // Disabling the grid also disables the buttons inside its rows.
            TreatmentProtocolStepsGridView.IsEnabled = !toReadOnly;
        }


        private void ShowActiveSubstances_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectStepByEventSender(sender);
                
                AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                // The doctor's credentials come from the shared settings manager on each click.
                cmd.ws_docUsername = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                cmd.ws_docPassword = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                cmd.wsOperation = AlvarelWS_OPERATION.YPOSTIRIKTIKA_ASTHENI_SINTAGOLOGISIS_OU_DRWNTOS;

                cmd.data["id"] = TreatmentProtocol.treatmentProtocol.id;
                cmd.data["amka"] = PatientAMKA;
                // Sends the id of the nested step, while RepeatStep_Click sends the id of the
                // selected item itself.
                cmd.data["stepId"] = TreatmentProtocolStepSelected.step.id;
                cmd.data["body"] = ConvertersFromModelToUIClass.convertTreatmentProtocolParametersToXML(TreatmentProtocolParameters, false, true);
                // Gives the web-service call a reference back to this control.
                cmd.data["WSCaller"] = this;

                Utils.callWsForSynt(cmd, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την προβολή δραστικών ουσιών βήματος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Unlike ShowActiveSubstances_Click, no service call is made here: the command is only
        /// stored in RepeatStepCommand, and the host sends it. With no subscriber to
        /// RepeatStepEvent, the click has no visible effect.
        /// </summary>
        private void RepeatStep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectStepByEventSender(sender);

                AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                cmd.ws_docUsername = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                cmd.ws_docPassword = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                cmd.wsOperation = AlvarelWS_OPERATION.ENARXI_VIMATOS_ANTIMETOPISIS_ASTHENI;

                cmd.data["trProtocolId"] = TreatmentProtocol.treatmentProtocol.id;
                cmd.data["trProtocolStepId"] = TreatmentProtocolStepSelected.id;
                cmd.data["amka"] = PatientAMKA;
                cmd.data["WSCaller"] = this;

                RepeatStepCommand = cmd;

                if (RepeatStepEvent != null)
                {
                    // The event args are null, so handlers must not read e.
                    RepeatStepEvent(this, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την επιλογή επανάληψης βήματος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a modal window for the current protocol and selected step; its dialog result is
        /// ignored.
        /// </summary>
        public void setGroupOfActiveSubstancesInTreatmentProtocolStep(GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient groupOfActiveSubstances)
        {
            Forms.StepActiveSubstancesWindow frm = new Forms.StepActiveSubstancesWindow(TreatmentProtocol, TreatmentProtocolStepSelected, groupOfActiveSubstances);
            bool? res = frm.ShowDialog();
        }

        private void SortStepsByInsertDate()
        {
            SortByStepInsertDate myComparer = new SortByStepInsertDate(); // comparer object

            // Newest first:
            Array.Sort(TreatmentProtocol.steps, myComparer);
        }

        /// <summary>
        /// Parses each step's insertDate with the exact format "yyyy-MM-dd HH:mm:ss" and orders
        /// later times first. For example, two steps on the same day at 10:00:05 and 10:00:03 give
        /// -1, so the first one sorts ahead. An unparseable date on either side, or two equal
        /// times, give 1, so the comparer never returns 0.
        /// </summary>
        private class SortByStepInsertDate : IComparer
        {
            // Orders steps by their insert date, newest first.
            int IComparer.Compare(Object a, Object b)
            {
                try
                {
                    CollectionItemStep stepCollectionA = (CollectionItemStep)a;
                    CollectionItemStep stepCollectionB = (CollectionItemStep)b;
                    DateTime stepInsertDateA;
                    if (!DateTime.TryParseExact(stepCollectionA.insertDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out stepInsertDateA))
                    {
                        return 1;
                    }
                    DateTime stepInsertDateB;
                    if (!DateTime.TryParseExact(stepCollectionB.insertDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out stepInsertDateB))
                    {
                        return 1;
                    }

                    if (stepInsertDateA.Ticks > stepInsertDateB.Ticks)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    // A failed cast or other error is logged and treated as "a after b", so the
                    // sort itself does not throw from here.
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    return 1;
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged(string p)
        {
            // With no subscribers, raising the event does nothing.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(p));

        }

        #endregion

        /// <summary>
        /// The message is not used; the same substances window opens, with no group of active
        /// substances.
        /// </summary>
        public void MissingParametersAction(string message)
        {
            Forms.StepActiveSubstancesWindow frm = new Forms.StepActiveSubstancesWindow(TreatmentProtocol, TreatmentProtocolStepSelected, null);
            bool? res = frm.ShowDialog();
        }

        /// <summary>
        /// Deactivates the patient's treatment protocol, after the doctor confirms it.
        /// </summary>
        private void DeactivateProtocol_Click(object sender, RoutedEventArgs e)
        {
            Forms.TreatmentProtocolsToBeDeactivatedWindow frm = new Forms.TreatmentProtocolsToBeDeactivatedWindow(PatientAMKA, TreatmentProtocol, null);
            // Making the host window the Owner keeps the modal dialog above it.
            frm.Owner = Window.GetWindow(this);
            // Only an explicit true result counts as confirmation; cancelling or closing the
            // window (false or null) raises nothing.
            if (frm.ShowDialog() == true && ProtocolDeactivated != null)
            {
                ProtocolDeactivated(this, EventArgs.Empty);
            }
        }

        #region ISetTreatmentProtocolWizardData

        /// <summary>
        /// The step the doctor repeated is ready: its active substances, grouped as the service
        /// returned them, are shown, and the step counts as submitted.
        /// </summary>
        public void goForFinalRepeatStepSubmit(GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient groupOfActiveSubstances)
        {
            setGroupOfActiveSubstancesInTreatmentProtocolStep(groupOfActiveSubstances);
            // The repeated step is reported as not new, but treatmentProtocolStepSubmitted ignores
            // that flag.
            treatmentProtocolStepSubmitted(false);
        }

        /// <summary>
        /// bNewStep is not passed on: StepSubmitted carries EventArgs.Empty, so subscribers cannot
        /// tell a new step from a repeated one.
        /// </summary>
        public void treatmentProtocolStepSubmitted(bool bNewStep)
        {
            if (StepSubmitted != null)
            {
                StepSubmitted(this, EventArgs.Empty);
            }
        }

        // The data of the wizard's other pages (diagnosis, the patient's steps, suggested steps,
        // parameter lists, the pre-save update) does not concern the choice of a step.
        public void setDiagnosisOfTreatmentProtocol(global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.GetDiagnosisOfTreatmentProtocol diagnosis) { }
        public void setPatientTreatmentProtocolSteps(global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedStepsOfTreatmentProtocolsByPatient.GetUsedStepsOfTreatmentProtocolsByPatient getUsedStepsOfTreatmentProtocolsByPatient) { }
        public void setTreatmentProtocolSuggestedSteps(global::Model.DoctorApi.GeneratedClassFromXSD.GetStepOfTreatmentProtocolsByPatient.GetStepOfTreatmentProtocolsByPatient steps) { }
        public void setUpdateTreatmentProtocolParameters(global::Model.DoctorApi.GeneratedClassFromXSD.UpdateValuesOfTreatmentProtocolsByPatient.UpdateValuesOfTreatmentProtocolsByPatient parametersUpdated) { }
        public void goForFinalSubmit(global::Model.DoctorApi.GeneratedClassFromXSD.UpdateTreatmentProtocolDataBeforeFinalSaveForPatient.UpdateTreatmentProtocolDataBeforeFinalSaveForPatient responce) { }
        public void setMDTreatmentProtocolParameters(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolParameters.SearchTreatmentProtocolParameters> MDTreatmentProtocolParameters) { }
        public void setMDParametersOfTreatmentProtocols(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchParametersOfTreatmentProtocols.SearchParametersOfTreatmentProtocols> MDParametersOfTreatmentProtocols) { }

        #endregion
    }
}
