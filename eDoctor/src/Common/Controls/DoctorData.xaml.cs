/*
 * Displays the current doctor's details by binding its XAML to itself: the control is its own
 * DataContext and raises PropertyChanged for each property. The doctor is copied from
 * MainViewModel.doctorSessionInfo at construction and on each UpdateDoctor call. SetOwnUnitName
 * sets the unit name and turns on its display flag together.
 */
using System.Windows.Controls;
using eDoctor.Entities;
using System.Windows;
using eDoctor.ViewModel;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for DoctorData.xaml
    /// </summary>
    public partial class DoctorData : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _ShowOwnUnit = false;
        /// <summary>
        /// Turned on by SetOwnUnitName; nothing in this class turns it off.
        /// </summary>
        public bool ShowOwnUnit
        {
            get
            {
                return _ShowOwnUnit;
            }
            set
            {
                _ShowOwnUnit = value;
                RaisePropertyChanged("ShowOwnUnit");
            }
        }

        private string _OwnUnitName = "TEST";
        public string OwnUnitName
        {
            get
            {
                return _OwnUnitName;
            }
            set
            {
                this._OwnUnitName = value;
                RaisePropertyChanged("OwnUnitName");
            }
        }

        private DoctorInfo _doctor;
        /// <summary>
        /// Change notification uses the exact lower-case name "doctor", which bindings must match.
        /// </summary>
        public DoctorInfo doctor
        {
            get
            {
                return _doctor;
            }
            set
            {
                _doctor = value;
                RaisePropertyChanged("doctor");
            }
        }


        public DoctorData()
        {
            InitializeComponent();
            // With itself as DataContext, the XAML bindings read this control's own properties.
            this.DataContext = this;
            UpdateDoctor();
        }

        /// <summary>
        /// With no session info the current doctor is left as it is, not cleared.
        /// </summary>
        public void UpdateDoctor()
        {
            if(MainViewModel.doctorSessionInfo != null)
                doctor = MainViewModel.doctorSessionInfo.doctor;
        }
        /// <summary>
        /// Collapses the prescribing-unit and expenses panels; nothing in this class makes them
        /// visible again.
        /// </summary>
        public void ShowOnlyBasicData()
        {
            pnlPrescribingUnit.Visibility = Visibility.Collapsed;
            pnlExpensesData.Visibility = Visibility.Collapsed;
        }

        public void SetOwnUnitName(string strUnitName)
        {
            this.ShowOwnUnit = true;
            this.OwnUnitName = strUnitName;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(p));
        }
    }
}
