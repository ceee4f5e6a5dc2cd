/*
 * Displays a patient's details and, optionally, an informational message from the patient's
 * current social insurance. The control is its own DataContext and raises PropertyChanged for each
 * property. The message panel starts collapsed, and setPatientInfo shows it only when the caller
 * allows it and the message isn't empty. ShowOnlyBasicData hides the gender, expiry date and
 * country panels.
 */
using eDoctor.Entities;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for PatientData.xaml
    /// </summary>
    public partial class PatientData : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private PatientInfo _PatientInfo;
        public PatientInfo PatientInfo
        {
            get
            {
                return _PatientInfo;
            }
            set
            {
                _PatientInfo = value;
                RaisePropertyChanged("PatientInfo");
            }
        }

        private string _PatientInfoMsg;
        public string PatientInfoMsg
        {
            get
            {
                return _PatientInfoMsg;
            }
            set

            {
                _PatientInfoMsg = value;
                RaisePropertyChanged("PatientInfoMsg");
            }
        }

        public PatientData()
        {
            InitializeComponent();
            this.DataContext = this;
            // Stays hidden until setPatientInfo finds a message to show.
            pnlHasPatientInfoMsg.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// When bAllowPatientInfoMsg is true, patientInfo and its CurrentSocialInsurance must be
        /// non-null, or the property chain throws. A null message differs from "" and so still
        /// shows the panel. This method never collapses the panel, so a later call without a
        /// message leaves the earlier panel and text visible.
        /// </summary>
        public void setPatientInfo(PatientInfo patientInfo, bool bAllowPatientInfoMsg)
        {
            this.PatientInfo = patientInfo;

            if (bAllowPatientInfoMsg && patientInfo.CurrentSocialInsurance.PatientInfoMsg != "")
            {
                pnlHasPatientInfoMsg.Visibility = Visibility.Visible;
                PatientInfoMsg = patientInfo.CurrentSocialInsurance.PatientInfoMsg;
            }
        }

        /// <summary>
        /// Nothing in this class restores these panels.
        /// </summary>
        public void ShowOnlyBasicData()
        {
            pnlGender.Visibility = Visibility.Collapsed;
            pnlExpiryDate.Visibility = Visibility.Collapsed;
            pnlCountry.Visibility = Visibility.Collapsed;
        }



        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(p));
        }

    }
}
