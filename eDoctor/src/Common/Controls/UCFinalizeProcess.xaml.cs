/*
 * Holds the values a treatment protocol step summary displays as bindable properties. The control
 * is its own DataContext, so the XAML binds straight to them. Each setter stores the value and
 * then raises PropertyChanged with the property's name, even when the new value equals the old
 * one. Replacing ActiveSubstances raises the event, while adding or removing items is signalled by
 * the ObservableCollection itself.
 */
using eDoctor.Common.Controls.UCGroupOfActiveSubstancesInTPStep;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using TreatmentProtocols = Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The summary of a treatment protocol step: the protocol, the step with its dates and
    /// comment, the service's message, and the active substances the step allows with the group
    /// each belongs to.
    /// </summary>
    public partial class UCFinalizeProcess : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The type comes from the generated classes of the doctor API, through the
        /// TreatmentProtocols alias.
        /// </summary>
        private TreatmentProtocols.CollectionItem _TreatmentProtocol;
        public TreatmentProtocols.CollectionItem TreatmentProtocol { get { return _TreatmentProtocol; } set { _TreatmentProtocol = value; RaisePropertyChanged("TreatmentProtocol"); } }
        private string _StepDescription;
        public string StepDescription { get { return _StepDescription; } set { _StepDescription = value; RaisePropertyChanged("StepDescription"); } }
        private string _StepComment;
        public string StepComment { get { return _StepComment; } set { _StepComment = value; RaisePropertyChanged("StepComment"); } }
        private string _Message;
        public string Message { get { return _Message; } set { _Message = value; RaisePropertyChanged("Message"); } }
        private DateTime? _StepInsertDate;
        public DateTime? StepInsertDate { get { return _StepInsertDate; } set { _StepInsertDate = value; RaisePropertyChanged("StepInsertDate"); } }
        private DateTime? _StepLastPrescriptionDate;
        public DateTime? StepLastPrescriptionDate { get { return _StepLastPrescriptionDate; } set { _StepLastPrescriptionDate = value; RaisePropertyChanged("StepLastPrescriptionDate"); } }
        private ObservableCollection<ActiveSubstanceExt> _ActiveSubstances;
        public ObservableCollection<ActiveSubstanceExt> ActiveSubstances { get { return _ActiveSubstances; } set { _ActiveSubstances = value; RaisePropertyChanged("ActiveSubstances"); } }

        public UCFinalizeProcess()
        {
            InitializeComponent();
            // Setting the control as its own DataContext is what lets the XAML bindings resolve
            // these properties.
            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match the property name exactly, or bindings to that property will
        /// not refresh. Nothing is raised when no one subscribes.
        /// </summary>
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}
