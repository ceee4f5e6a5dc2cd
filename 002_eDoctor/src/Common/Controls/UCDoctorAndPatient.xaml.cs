using eDoctor.Entities;
using eDoctor.ViewModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The heading of an editor: the signed-in doctor, the patient and the insurance the document
    /// is written under.
    /// </summary>
    public partial class UCDoctorAndPatient : UserControl, INotifyPropertyChanged
    {
        public DoctorInfo Doctor { get; private set; }
        public PatientInfo Patient { get; private set; }
        public SocialInsurance SocialInsurance { get; private set; }

        public UCDoctorAndPatient()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// Shows the patient under the insurance with the given id (the current one when the
        /// patient has no such insurance), and the insurance's message for the doctor when
        /// bAllowPatientInfoMsg is set.
        /// </summary>
        public void setPatient(PatientInfo patientInfo, string strSocialInsuranceID, bool bAllowPatientInfoMsg)
        {
            Doctor = MainViewModel.doctorSessionInfo == null ? null : MainViewModel.doctorSessionInfo.doctor;
            Patient = patientInfo;
            SocialInsurance = patientInfo == null ? null
                : patientInfo.SocialInsurances.FirstOrDefault(s => s.ID == strSocialInsuranceID) ?? patientInfo.CurrentSocialInsurance;

            bool bShowMsg = bAllowPatientInfoMsg && SocialInsurance != null && !string.IsNullOrEmpty(SocialInsurance.PatientInfoMsg);
            txtPatientInfoMsg.Text = bShowMsg ? SocialInsurance.PatientInfoMsg : "";
            txtPatientInfoMsg.Visibility = bShowMsg ? Visibility.Visible : Visibility.Collapsed;

            RaisePropertyChanged("Doctor");
            RaisePropertyChanged("Patient");
            RaisePropertyChanged("SocialInsurance");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}
