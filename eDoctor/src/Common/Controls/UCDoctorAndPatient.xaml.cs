using eDoctor.Entities;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The heading of a prescription: the signed-in doctor (DoctorData) and the patient
    /// (PatientData).
    /// </summary>
    public partial class UCDoctorAndPatient : UserControl
    {
        public UCDoctorAndPatient()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the patient, with the insurance's message for the doctor when
        /// bAllowPatientInfoMsg is set. The patient's current insurance is the one the document is
        /// written under (strSocialInsuranceID); the host has set it.
        /// </summary>
        public void setPatient(PatientInfo patientInfo, string strSocialInsuranceID, bool bAllowPatientInfoMsg)
        {
            ucDoctorData.UpdateDoctor();
            if (patientInfo != null)
                ucPatientData.setPatientInfo(patientInfo, bAllowPatientInfoMsg);
        }
    }
}
