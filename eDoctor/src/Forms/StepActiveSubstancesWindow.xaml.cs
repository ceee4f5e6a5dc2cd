/*
 * Shows a dialog listing the active substances of one treatment-protocol step, each labelled with
 * the group it falls under in the patient's group data. The constructor stores the protocol, step
 * and groups as change-notifying properties and makes the window its own DataContext, so XAML
 * bindings read them directly. On load, Window_Loaded copies the step's details, parsed dates and
 * a built list of ActiveSubstanceExt items into the ucFinishProcess control. Any exception there
 * goes to the "UIPolicy" exception policy and an error message box is shown. ExitCommand ends the
 * dialog with a true result.
 */
using eDoctor.Common.Controls.UCGroupOfActiveSubstancesInTPStep;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using CommonServiceLocator;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using telerik = Telerik.Windows.Controls;
namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for StepActiveSubstancesWindow.xaml
    /// </summary>
    public partial class StepActiveSubstancesWindow : Window, INotifyPropertyChanged
    {
        private global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem _TreatmentProtocol;
        private global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItemStep _TreatmentProtocolStep;
        
        /// <summary>
        /// May be null; Window_Loaded checks for null before reading it.
        /// </summary>
        private global::Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient _GroupsOfActiveSubstances;

        public global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem TreatmentProtocol
        {
            get { return _TreatmentProtocol; }
            set
            {
                _TreatmentProtocol = value;
                RaisePropertyChanged("TreatmentProtocol");
            }
        }

        public global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItemStep TreatmentProtocolStep
        {
            get { return _TreatmentProtocolStep; }
            set 
            {
                _TreatmentProtocolStep = value;
                RaisePropertyChanged("TreatmentProtocolStep");
            }
        }
        
        public global::Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient GroupsOfActiveSubstances 
        {
            get { return _GroupsOfActiveSubstances; }
            set 
            {
                
                _GroupsOfActiveSubstances = value;
                RaisePropertyChanged("GroupsOfActiveSubstances");
            }
        }
        
        public StepActiveSubstancesWindow(global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem protocol, global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItemStep step,global::Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient groups)
        {
            InitializeComponent();
            // The window is set as its own DataContext before the properties are assigned. The
            // setters raise PropertyChanged, so bindings in the XAML refresh to the new values.
            this.DataContext = this;
            TreatmentProtocol = protocol;
            TreatmentProtocolStep = step;
            GroupsOfActiveSubstances = groups;
        }

        private RelayCommand _ExitCommand;
        public RelayCommand ExitCommand
        {
            get
            {
                // The command is created on first access and then cached, so every binding gets
                // the same instance.
                return _ExitCommand ?? (_ExitCommand = new RelayCommand(
                    () =>
                    {
                        // Setting DialogResult closes a window opened with ShowDialog, and
                        // ShowDialog then returns true.
                        this.DialogResult = true;
                    }));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            // PropertyChanged is null when no handler is subscribed, so it is only invoked when
            // something is listening.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ucFinishProcess.TreatmentProtocol = this.TreatmentProtocol;
                // This line needs TreatmentProtocolStep and its step to be non-null. If either is
                // null, the NullReferenceException is caught by the handler below.
                ucFinishProcess.StepDescription = this.TreatmentProtocolStep.step.description;
                ucFinishProcess.StepComment = this.TreatmentProtocolStep.comment;
                // Without groups, Message is left at whatever value the control already holds.
                if (this.GroupsOfActiveSubstances != null)
                    ucFinishProcess.Message = this.GroupsOfActiveSubstances.message;

                DateTime insertDate;
                // The string must match the pattern exactly, with a 24-hour clock. If parsing
                // fails, StepInsertDate is simply not set and no error is raised.
                if (DateTime.TryParseExact(this.TreatmentProtocolStep.insertDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), System.Globalization.DateTimeStyles.None, out insertDate))
                {
                    ucFinishProcess.StepInsertDate = insertDate;
                }
                DateTime lastUsedDate;
                if (DateTime.TryParseExact(this.TreatmentProtocolStep.lastUsedDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), System.Globalization.DateTimeStyles.None, out lastUsedDate))
                {
                    ucFinishProcess.StepLastPrescriptionDate = lastUsedDate;
                }

                // A new collection is built on each load and handed to the control in a single
                // assignment.
                ObservableCollection<ActiveSubstanceExt> activeSubstances = new ObservableCollection<ActiveSubstanceExt>();

                foreach (var substance in this.TreatmentProtocolStep.stepSubstances)
                {
                    ActiveSubstanceExt act = new ActiveSubstanceExt();
                    // Each step substance is copied into a group-substance object, so the list
                    // items have the same shape as the entries in the group data.
                    act.activeSubstance = new global::Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.ProtocolResultSetGroupProtocolGroupSubstance();

                    act.activeSubstance.atcCode = substance.atcCode;
                    act.activeSubstance.description = substance.description;
                    act.activeSubstance.displayContent = substance.displayContent;
                    // The empty string stays as the group label when no group contains this
                    // substance.
                    act.groupDescription = "";

                    act.activeSubstance.id = substance.id;
                    if (this.GroupsOfActiveSubstances!=null)
                        foreach (var g in this.GroupsOfActiveSubstances.groups)
                        {
                            foreach (var s in g.protocolGroupSubstances)
                            {
                                // A substance matches on either id or description. The break
                                // leaves only the inner loop, so later groups are still scanned.
                                // If a substance appears in groups A and C, it ends up with C's
                                // description.
                                if (s.id == substance.id || s.description==substance.description)
                                {
                                    act.groupDescription = g.description;
                                    break;
                                }
                            }
                        }

                    activeSubstances.Add(act);
                }
                ucFinishProcess.ActiveSubstances = activeSubstances;
            }
            catch (Exception ex)
            {
                // Properties set before a failure remain on the control, so the window can stay
                // open with partly filled data.
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την προβολή δραστικών ουσιών του βήματος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
    }
}
