/*
 * Handles the doctor's-opinion (Gnomateusi) section of the prescription control. It checks a
 * doctor AMKA typed into txtMedOpinionSearchField and builds a web-service command that asks for a
 * doctor opinion by barcode. It copies a GetDoctorOpinion result into the MyPrescription
 * Gnomateusi fields and shows either the info panel or the error panel. The booleans
 * InsuranceToEOPYY, HasEnabledNoPaperPre, AllMedsDeliverable and HasSendBarcode are shared state:
 * UpdateGnomateusiBooleans recomputes them, then UpdateEGnomateusiFlag sets
 * MyPrescription.EGnomateusi. Checkbox handlers make each medicine control reload its derived
 * values.
 */
using eDoctor.Entities;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Postman.JsonGeneratedClasses.Visits;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Telerik.Windows.Controls;


namespace eDoctor.Common.Controls {
    public partial class PrescriptionControl : UserControl, IEditPrescription, INotifyPropertyChanged, IGetCopyDoctor, IDeleteTreatmentProtocolStep, IGetICD10sFromVisitTreatmentProtocols, IGetPatientAllergies {

        #region Functions
        /// <summary>
        /// Checks the search field text and passes it to GetCopyDoctorInfo, or shows a validation
        /// message in the error panel.
        /// </summary>
        private void SearchGnomateusiWithDoctorAMKA()
        {
            string text = "";
            // While CanUpdateGnomateusi is false the method does nothing;
            // RetreiveDigitalGnomateusiDoctor clears it while writing the speciality and AMKA.
            if (CanUpdateGnomateusi)
            {
                try
                {
                    // Only text that is all digits and at least 11 characters long goes to
                    // GetCopyDoctorInfo. For example "12345678901" passes, while "1234" fails the
                    // length test. All returns true for empty text, so an empty field reaches the
                    // length message.
                    if (txtMedOpinionSearchField.Text.All(char.IsDigit) && txtMedOpinionSearchField.Text.Length >= 11)
                    {
                        GetCopyDoctorInfo(txtMedOpinionSearchField.Text);
                    }
                    else
                    {
                        // The digit test runs first, so text such as "12a" that fails both tests
                        // shows only the non-digit message.
                        if (txtMedOpinionSearchField.Text.All(char.IsDigit) == false)
                        {
                            text = "Το ΑΜΚΑ του Ιατρού αποτελείται αποκλειστικά από αριθμούς.";
                        }
                        else if (txtMedOpinionSearchField.Text.Length < 11)
                        {
                            text = "Το ΑΜΚΑ του Ιατρού δεν μπορεί να\nείναι μικρότερο από 11 χαρακτήρες.";
                        }
                        if (text != "")
                        {
                            ShowErrorForGnomateusi(text);
                        }
                    }
                    // Runs after both valid and invalid input, so the flags are recomputed after
                    // every search attempt.
                    UpdateGnomateusiBooleans();
                }
                catch (Exception ex)
                {
                    // Παρουσίαση σφάλματος στον χρήστη
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    // The exception is first passed to the "UIPolicy" exception policy, and then
                    // the user gets a generic message box.
                    MessageBox.Show("Σφάλμα κατά την συμπλήρωση ΑΜΚΑ.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Hides everything through HideGnomateusiInfo, then shows only the error image, the
        /// message label and the error panel. The second parameter is not read here.
        /// </summary>
        public void ShowErrorForGnomateusi(string msg, string tmp = null)
        {
            HideGnomateusiInfo();
            ErrorGnomateusiImage.Visibility = Visibility.Visible;
            lblErrorMsg.Visibility = Visibility.Visible;
            lblErrorMsg.Text = msg;
            stackPanelDocInfo.Visibility = Visibility.Hidden;
            stackPanelError.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides both the info and error panels, every doctor label and the date picker; any
        /// exception is caught and ignored.
        /// </summary>
        public void HideGnomateusiInfo()
        {
            try
            {
                stackPanelDocInfo.Visibility = Visibility.Hidden;
                stackPanelError.Visibility = Visibility.Hidden;
                ErrorGnomateusiImage.Visibility = Visibility.Hidden;
                lblErrorMsg.Visibility = Visibility.Hidden;

                this.lblOpinionDoctorName.Visibility = Visibility.Hidden;
                this.lblOpinionDoctorNameRes.Visibility = Visibility.Hidden;
                this.lblOpinionDoctorAMKA.Visibility = Visibility.Hidden;
                this.lblOpinionDoctorAMKARes.Visibility = Visibility.Hidden;
                this.lblOpinionDoctorSpecialty.Visibility = Visibility.Hidden;
                this.lblOpinionDoctorSpecialtyRes.Visibility = Visibility.Hidden;
                this.lblOpinionDoctorDate.Visibility = Visibility.Hidden;
                this.dtGnomateusis.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Shows the info panel, labels and date picker without touching the error panel, so
        /// callers hide that panel first, as RetreiveDigitalGnomateusiDoctor does.
        /// </summary>
        public void ShowGnomateusiInfo()
        {
            try
            {
                stackPanelDocInfo.Visibility = Visibility.Visible;
                this.lblOpinionDoctorName.Visibility = Visibility.Visible;
                this.lblOpinionDoctorNameRes.Visibility = Visibility.Visible;
                this.lblOpinionDoctorAMKA.Visibility = Visibility.Visible;
                this.lblOpinionDoctorAMKARes.Visibility = Visibility.Visible;
                this.lblOpinionDoctorSpecialty.Visibility = Visibility.Visible;
                this.lblOpinionDoctorSpecialtyRes.Visibility = Visibility.Visible;
                this.lblOpinionDoctorDate.Visibility = Visibility.Visible;
                this.dtGnomateusis.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Returns true as soon as any medicine has medOpinionRequired equal to true; an empty
        /// list, or medicines whose value is anything other than true, give false.
        /// </summary>
        public bool UpdateMedsRequirementForEGnomateusi()
        {
            if (MyPrescription.Meds.Count == 0)
            {
                return false;
            }
            foreach (MyPrescriptionMedicine med in MyPrescription.Meds)
            {
                if (med.MDMedicine.medOpinionRequired == true)
                {
                    return true;
                }
            }
            return false;
        }
        public void UpdateEGnomateusiFlag()
        {

            // EGnomateusi is true only when all four flags hold; for example, EOPYY insurance with
            // consent and deliverable medicines but no barcode sent yet gives false.
            if (InsuranceToEOPYY == true && HasEnabledNoPaperPre && AllMedsDeliverable && HasSendBarcode)
            {
                MyPrescription.EGnomateusi = true;
            }
            else
            {
                MyPrescription.EGnomateusi = false;
            }



        }
        public void UpdateGnomateusiBooleans()
        {
            try
            {
                // These two checks only ever set their flags to true; when a condition fails, this
                // method leaves the flag as it was.
                if (PatientInfo.CurrentSocialInsurance.ParentSocialInsuranceID == "38")
                {
                    InsuranceToEOPYY = true;
                }
                if (this.PatientInfo.ConsentForNoPaperPre == true)
                {
                    HasEnabledNoPaperPre = true;
                }
                // AllMedsDeliverable starts true and becomes false for an empty list or at the
                // first medicine whose isDeliverable is false or null. With three medicines where
                // the second is null, the loop stops at the second.
                this.AllMedsDeliverable = true;
                if (MyPrescription.Meds.Count == 0)
                {
                    this.AllMedsDeliverable = false;
                }
                else
                {
                    foreach (MyPrescriptionMedicine med in this.MyPrescription.Meds)
                    {
                        if (med.MDMedicine.isDeliverable == false || med.MDMedicine.isDeliverable == null)
                        {
                            this.AllMedsDeliverable = false;
                            break;
                        }
                    }
                }
                // Recomputes EGnomateusi from the flags just refreshed.
                this.UpdateEGnomateusiFlag();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Builds a _GetDoctorOpinion command with the username and password from settings, the
        /// active visit's patient AMKA, the barcode, and this control as WSCaller, then passes it
        /// to Utils.callWsForSynt.
        /// </summary>
        public void GetGnomateusiDoctor(String barcode)
        {
            try
            {
                AlvarelWS_CMD command = new AlvarelWS_CMD();
                command.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                command.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                command.wsOperation = AlvarelWS_OPERATION._GetDoctorOpinion;
                command.data["patientamka"] = this.ActiveVisit.patientAMKA.value;
                command.data["barcode"] = barcode;
                command.data["WSCaller"] = this;
                Utils.callWsForSynt(command);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Fetches the speciality list and matches the id by comparing strings. It returns the
        /// first matching name, or null; for null it also shows the invalid-speciality error.
        /// </summary>
        private String GetDoctorSpecialtyNameWithID(String id)
        {
            try
            {
                List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchMedicalSpecialities.PageItem> list = AlvarelWS.getSearchMedicalSpecialities();
              
                String specialityText = list.Where(speciality => speciality.id.ToString() == id).Select(speciality => speciality.name).FirstOrDefault();
                if (specialityText == null)
                {
                    ShowErrorForGnomateusi("Η ειδικότητα του ιατρού γνωμάτευσης δεν είναι έγκυρη.");
                }
                return specialityText;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// The reverse lookup: it returns the id of the first speciality whose name matches
        /// exactly, or null with the same error message.
        /// </summary>
        private String GetDoctorSpecialtyIDWithSpecialtyName(String specialtyName)
        {
            try
            {
                List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchMedicalSpecialities.PageItem> list = AlvarelWS.getSearchMedicalSpecialities();
             
                String specialityText = list.Where(speciality => speciality.name == specialtyName).Select(speciality => speciality.id).FirstOrDefault();
                if (specialityText == null)
                {
                    ShowErrorForGnomateusi("Η ειδικότητα του ιατρού γνωμάτευσης δεν είναι έγκυρη.");
                }
                return specialityText;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Fills the prescription from a doctor-opinion result; a null result shows the not-found
        /// message instead.
        /// </summary>
        public void RetreiveDigitalGnomateusiDoctor(global::Model.DoctorApi.GeneratedClassFromXSD.GetDoctorOpinion.GetDoctorOpinion x)
        {
            try
            {
                if (x != null)
                {
                    HideGnomateusiInfo();
                    MyPrescription.DoctorNameGnomateusis = x.doctorName;
                    MyPrescription.BarcodeGnomateusis = x.medOpinionBarcode;
                    // Overwrites x.specialtyId with the speciality name, so from here on that
                    // field holds a name, or null if the id was not found.
                    x.specialtyId = this.GetDoctorSpecialtyNameWithID(x.specialtyId);
                    // Clearing CanUpdateGnomateusi makes SearchGnomateusiWithDoctorAMKA do nothing
                    // until it is set back two lines later.
                    this.CanUpdateGnomateusi = false;
                    MyPrescription.DoctorSpecialityGnomateusis = x.specialtyId;
                    MyPrescription.DoctorAMKAGnomateusis = x.doctorAmka;
                    this.CanUpdateGnomateusi = true;
                    // Marks the barcode as sent, the last of the four conditions for EGnomateusi,
                    // and locks the search field.
                    HasSendBarcode = true;
                    txtMedOpinionSearchField.IsEnabled = false;
                    DateTime tmpDT;
                    // The date is written only when mediOpinionDate parses; otherwise the
                    // prescription and the picker keep their earlier values.
                    if (DateTime.TryParse(x.mediOpinionDate, out tmpDT))
                    {
                        MyPrescription.DateGnomateusis = tmpDT;
                        dtGnomateusis.SelectedDate = tmpDT;
                    }

                    this.dtGnomateusis.Visibility = Visibility.Visible;
                    this.dtGnomateusis.IsEnabled = false;

                    this.ShowGnomateusiInfo();
                    // Disabling both radio buttons locks the search mode after a successful
                    // result.
                    this.rbOpinionAMKA.IsEnabled = false;
                    this.rbOpinionBarcode.IsEnabled = false;

                   
                    // Recomputes the flags now that HasSendBarcode is true.
                    this.UpdateGnomateusiBooleans();

                }
                else
                {

                    ShowErrorForGnomateusi("Δεν βρέθηκε γνωμάτευση με τον κωδικό\nbarcode που πληκτρολογήσατε για τον ασθενή.", "0");
                }
            }
            catch (Exception e)
            {
                ExceptionPolicy.HandleException(e, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// The foreach casts every child of pnlMedicines to PrescMedicineUC; any other child
        /// throws, and the catch below reports it.
        /// </summary>
        private void chkboxOneDose_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (PrescMedicineUC uc in pnlMedicines.Children)
                {
                    uc.LoadQuantities();
                }
            }
            catch (Exception ex)
            {
                // Παρουσίαση σφάλματος στον χρήστη
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// AUTOMATION_ChronicDisease runs before each medicine control reloads its quantities and
        /// duration days.
        /// </summary>
        private void chkboxDimini_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                AUTOMATION_ChronicDisease();

                foreach (PrescMedicineUC uc in pnlMedicines.Children)
                {
                    uc.LoadQuantities();
                    uc.LoadDurationDays();
                }
            }
            catch (Exception ex)
            {
                // Παρουσίαση σφάλματος στον χρήστη
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each medicine control reloads its participation percentages when this checkbox changes.
        /// </summary>
        private void chkboxEkas_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (PrescMedicineUC uc in pnlMedicines.Children)
                {
                    uc.LoadParticipationPercentages();
                }
            }
            catch (Exception ex)
            {
                // Παρουσίαση σφάλματος στον χρήστη
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
       

        #endregion


    }
}
