/*
 * Handles the editing side of a prescription control. It bumps ICD-10 and medicine popularity
 * counters, and it sends web-service commands through Utils.callWsForSynt with this control stored
 * as "WSCaller". It also holds the reply handlers for the copy doctor, patient allergies, mobile
 * phone prompt, SPC warnings and rule overrides. It reacts to medicine and diagnosis selection,
 * merges treatment-protocol ICD-10 codes into the prescription, filters the type and repeat lists,
 * and manages the Gnomateusi doctor fields. Most members read or change the shared MyPrescription,
 * PatientInfo, MDMedicines, MDICD10s and the PrescMedicineUC panels in pnlMedicines. The prompt
 * handlers resend _lastWsCmd and do nothing when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using eDoctor.Entities;
using System.Data;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Windows.Data;
using eDoctor.Forms;
using eDoctor.Model;
using Telerik.Windows.Data;
using System.ComponentModel;
using Telerik.Windows.Controls;
using System.Xml.Serialization;
using Postman;
using eDoctor.ViewModel;
using Postman.Services;
using System.Web.Script.Serialization;
using Telerik.Windows.Controls.GridView;
using Newtonsoft.Json;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Visits;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for PrescriptionControl.xaml
    /// </summary>
    public partial class PrescriptionControl : UserControl, INotifyPropertyChanged, IEditPrescription, IGetCopyDoctor, IDisposable, IDeleteTreatmentProtocolStep, IGetICD10sFromVisitTreatmentProtocols, IGetPatientAllergies
    {        
        #region ICD-10 Handling





        /// <summary>
        /// Αύξηση μετρητών δημοφιλίας ICD-10 / φαρμάκων
        /// </summary>
        private void IncreasePopularityByCurrentPre()
        {
            // Any exception from either loop or from the save is handled once at the bottom.
            // Because Save is the last step, a failure in a loop means this method never calls
            // Save for the counters already incremented on _context.
            try
            {
                //ICD10
                DoctorsICD10Repository dr10 = new DoctorsICD10Repository(_context);
                foreach (MyICD10 i in MyPrescription.ICD10s)
                {
                    // A false result does not stop the loop. The missing ID and code are wrapped
                    // in a new exception and passed to the "UIPolicy" handler, and the remaining
                    // diagnoses are still counted.
                    bool bSuccesInrcPop = dr10.IncrementICD10Popularity(i.ModelICD10.ID) ;
                    if (!bSuccesInrcPop)
                    {
                        ExceptionPolicy.HandleException(new Exception("ICD10 NOT FOUND! ID: " + i.ModelICD10.ID.ToString() + " Code: " + i.ModelICD10.Code), "UIPolicy");
                    }
                }

                //Pharmaka
                DoctorsMedicineRepository dmr = new DoctorsMedicineRepository(_context);
                foreach (MyPrescriptionMedicine m in MyPrescription.Meds)
                {
                    bool bSuccesInrcPop = false;
                    // A medicine with no MedDisease passes -1 as the second argument. Otherwise
                    // the disease ID is passed, so the increment is made together with the disease
                    // the medicine was prescribed for.
                    if (m.MedDisease == null)
                    {
                        bSuccesInrcPop = dmr.IncrementMedicinePopularity(m.MDMedicine.ID, -1);
                    }
                    else
                    {
                        bSuccesInrcPop = dmr.IncrementMedicinePopularity(m.MDMedicine.ID, m.MedDisease.ID);
                    }

                    // As with the diagnoses, a medicine the repository could not find is only
                    // reported, with its ID and barcode, and the loop carries on.
                    if (!bSuccesInrcPop)
                    {
                        ExceptionPolicy.HandleException(new Exception("MEDICINE NOT FOUND! ID: " + m.MDMedicine.ID.ToString() + " Barcode: " +m.MDMedicine.Barcode), "UIPolicy");
                    }
                }

                // This is the one commit point for every increment made above.
                _context.Save();
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αύξηση των μετρητών δημοφιλίας ICD10 / φαρμάκων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
        #endregion

        #region Prescription Save

        /// <summary>
        /// Ανάκτηση πληροφοριών γιατρού μέσω WS
        /// </summary>
        /// <param name="strAMKA"></param>
        private void GetCopyDoctorInfo(string strAMKA)
        {
            // The command carries the stored username and password, the operation, and the AMKA
            // under "amka". It also carries this control under "WSCaller", so the service layer
            // can hand the reply back to it through the IGetCopyDoctor members such as
            // SetCopyDoctor and CopyDoctorNotFound.
            AlvarelWS_CMD wsCmd_ = new AlvarelWS_CMD();
            wsCmd_.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            wsCmd_.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            wsCmd_.wsOperation = AlvarelWS_OPERATION.GET_COPY_DOCTOR_INFO;
            wsCmd_.data["amka"] = strAMKA;
            wsCmd_.data["WSCaller"] = this;

            // The null second argument and the two flags are passed as they stand. This call
            // differs from the allergies request only in its last argument.
            Utils.callWsForSynt(wsCmd_, null, false, true);
        }
        private void GetPatientAllergies(string strAMKA)
        {
            // This command is built the same way as the copy doctor request but asks for the
            // patient's allergies. The reply is meant for PatientAllergiesRetrieved, which this
            // control implements through IGetPatientAllergies.
            AlvarelWS_CMD wsCmd_ = new AlvarelWS_CMD();
            wsCmd_.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            wsCmd_.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            wsCmd_.wsOperation = AlvarelWS_OPERATION.GET_PATIENT_ALLERGIES;
            wsCmd_.data["amka"] = strAMKA;
            wsCmd_.data["WSCaller"] = this;

            Utils.callWsForSynt(wsCmd_, null, false, false);
        }

        #endregion

        #region UI & Control Operations
        /// <summary>
        /// Patient Info loading on option
        /// </summary>
        /// <param name="patientInfo"></param>
        /// <param name="strSocialInsuranceID"></param>
        public void setPatientInfo(PatientInfo patientInfo, string strSocialInsuranceID)
        {
            // PatientInfo is stored before the checks below, because each of them reads the stored
            // property and not the parameter.
            this.PatientInfo = patientInfo;
            ucDoctorAndPatient.setPatient(patientInfo, strSocialInsuranceID, true);

            // When the patient's current insurance has EKAS disabled, both the prescription flag
            // and the control flag are switched off.
            if (this.PatientInfo != null && this.PatientInfo.CurrentSocialInsurance != null && !this.PatientInfo.CurrentSocialInsurance.EkasEnabled) {
                    MyPrescription.IsEkasBeneficiary = false;
                    EKASEnabled = false;
            }

            // This check runs after the one above, so in NEW mode a true ekasLoss turns EKAS back
            // on even for an insurance with EkasEnabled false. A null ekasLoss, or one set to
            // false, leaves the result of the first check as it is.
            if (this.PatientInfo != null && this.ManageMode == PrescriptionManageMode.NEW)
            {
                if(this.PatientInfo.ekasLoss != null)
                {
                    if (this.PatientInfo.ekasLoss.Value)
                    {
                        MyPrescription.IsEkasBeneficiary = true;
                        EKASEnabled = true;
                    }
                }                
            }


            // When there is no patient or no current insurance, two-month prescriptions are
            // allowed by default. Otherwise the insurance's TwoMonthEnabled value decides.
            if (PatientInfo == null || PatientInfo.CurrentSocialInsurance == null)
            { SocAllowsTwoMonthPresc = true; }
            else
            { SocAllowsTwoMonthPresc = PatientInfo.CurrentSocialInsurance.TwoMonthEnabled;  }            
        }

        public void setProtocolSteps(global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol steps)
        {
            VisitSteps = steps;
            // The steps are stored even when null. ContainsVisitSteps becomes true only for a
            // non-null item array with at least one entry, so both null and an empty array give
            // false.
            if (VisitSteps != null && VisitSteps.item != null && VisitSteps.item.Length >= 1)
            {
                ContainsVisitSteps = true;
            }
            else
            {
                ContainsVisitSteps = false;
            }
        }

        public void ProtocolStepDeleted()
        {
            // The event is raised with null event arguments, so handlers must not rely on them.
            // With no subscriber, nothing happens.
            if (ProtocolStepsUpdated != null)
            {
                ProtocolStepsUpdated(this, null);
            }
        }

        /// <summary>
        /// Callback Function της Node.js -> EasyMed για επαλήθευση (PP2)
        /// </summary>
        /// <param name="doctor"></param>
        public void SetCopyDoctor(global::Model.DoctorApi.GeneratedClassFromXSD.GetCopyDoctor.GetCopyDoctor doctor)
        {
            //ΑΜΚΑ Αντίγραφς δεν υπάρχει στη βάση
            if (doctor.amka.Equals(""))
            {
                // The three checks run in order, and each stops the method after showing its
                // error. The doctor fields are filled only when the AMKA is non-empty, the
                // specialty is not "ΑΝΕΥ", and the AMKA differs from the logged-in doctor's AMKA.
                ShowErrorForGnomateusi("Δεν βρέθηκε ιατρός για το ΑΜΚΑ που πληκτρολογήσατε.", null);
                return;
            }

            //Ειδικότητα Αντίγραφου είναι α.ν.ε.υ
            if (doctor.specialty.Equals("ΑΝΕΥ"))
            {
                ShowErrorForGnomateusi("Δεν επιτρέπεται γνωμάτευση από Ιατρό άνευ ειδικότητας.", null);
                return;
            }

            //Το ΑΜΚΑ του αντίγραφου είναι ίδιο με αυτό που συνταγογραφεί
            if (doctor.amka.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
            {
                // This compares with the AMKA of the doctor in the current session, so a doctor
                // cannot give the opinion for their own prescription.
                ShowErrorForGnomateusi("Ο ιατρός της γνωμάτευσης δεν μπορεί να είναι ίδιος με τον ιατρό της συνταγογράφησης.", null);
                return;
            }

            //Hide warning
            HideGnomateusiInfo();
            // The warning is hidden first, then the name, specialty and AMKA are copied into the
            // prescription, and only then is the info panel shown, so it displays the new values.
            MyPrescription.DoctorNameGnomateusis = doctor.firstName + " " + doctor.lastName;
            MyPrescription.DoctorSpecialityGnomateusis = doctor.specialty;
            MyPrescription.DoctorAMKAGnomateusis = doctor.amka;
            // The search field and both radio buttons are locked once a doctor is accepted.
            // BtnClearDoctorData is what enables them again.
            this.txtMedOpinionSearchField.IsEnabled = false;

            ShowGnomateusiInfo();

            rbOpinionAMKA.IsEnabled = false;
            rbOpinionBarcode.IsEnabled = false;
        }

        /// <summary>
        /// Callback Function της Node.js -> EasyMed για επαλήθευση (PP3)
        /// </summary>
        /// <param name="strMessage"></param>
        public void CopyDoctorNotFound(string strMessage)
        {
            // The same fixed not-found message is shown through the Gnomateusi error display every
            // time.
            ShowErrorForGnomateusi("Δεν βρέθηκε ιατρός με το ΑΜΚΑ που πληκτρολογήσατε.", null);
        }

        /// <summary>
        /// Callback Function της Node.js -> EasyMed για επαλήθευση (PP4)
        /// </summary>
        /// <param name="getPatientAllergies"></param>
        public void PatientAllergiesRetrieved(global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies.GetPatientAllergies getPatientAllergies)
        {
            try
            {
                // The converted list is kept on the control and the same list object is given to
                // every medicine panel, so all panels and the control check against one set of
                // allergies.
                PatientAllergyIntolerances = ConvertersFromModelToUIClass.convertToAllergyItems(getPatientAllergies);

                // Each child of pnlMedicines is cast to PrescMedicineUC. An exception here, as in
                // the conversion, is logged and followed by a message box.
                foreach (PrescMedicineUC item in pnlMedicines.Children)
                {
                    item.PatientAllergyIntolerances = PatientAllergyIntolerances;
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση των ανεπιθύμητων ενεργειών του ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void DisplayErrorMessageForMedWithBarcode(string strMessage, string strBarcode)
        {
            try
            {
                // The barcode from the service is matched against MDMedicines, and the medicine's
                // commercial name, form code, content and package form are appended to the service
                // message on a new line.
                MDMedicine mdMed = MDMedicines.Where(s => s.Barcode == strBarcode).FirstOrDefault();
                string strErrorMessage = "--> \"" + mdMed.CommercialName + " " + mdMed.FormCode + " " + mdMed.Content + " " + mdMed.PackageForm + "\"";

                MessageBox.Show(Application.Current.MainWindow, strMessage + "\n" + strErrorMessage, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Callback for mobile number verigication
        /// </summary>
        public void AskMobileForValidation()
        {
            try
            {
                // The dialog returns true when the user confirms a mobile number, which is then
                // read from PatientMobilePhone.
                PatientMobilePromptWindow window = new PatientMobilePromptWindow(null);
                bool? bCorrectMobilePhone = window.ShowDialog();

                // Only a confirmed dialog with a previous command leads to a resend. Cancelling,
                // or having no stored command, ends the method quietly.
                if (bCorrectMobilePhone == true && _lastWsCmd != null)
                {
                    // The prescription is built again from the current controls with the entered
                    // mobile and no rule overrides. It replaces the "Prescription" entry of the
                    // last command, which is then sent again with the same flags.
                    JSPrescription currentPrescriptionToCreate = GetJSPrescriptionFromControls(null, window.PatientMobilePhone);

                    _lastWsCmd.data["Prescription"] = currentPrescriptionToCreate;

                    Utils.callWsForSynt(_lastWsCmd, null, false, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Callback for post saving warning Operation
        /// </summary>
        /// <param name="strMessage"></param>
        public void WarnUserForSPCFilters(string strMessage)
        {
            try
            {

                // Each panel's SPC button contour is cleared first, so after this loop only the
                // medicines that fail now are highlighted.
                foreach (PrescMedicineUC med in pnlMedicines.Children)
                {
                    med.ContourSPCButton(false);
                    MyPrescriptionMedicine mPM = med.Medicine;
                    // Medicines with no SPC filters are never highlighted or listed.
                    if (mPM.MDMedicine.MDMedicineSPCFilters.Count > 0)
                    {
                        bool applies = false;
                        // A medicine passes when any of its related ICD-10 codes equals the code
                        // of one of its filters and the patient validates against that filter. For
                        // example, with filters for codes A and B and a relation to B, a valid
                        // patient passes. With only a relation to C, or with no relations at all,
                        // applies stays false.
                        foreach (MyICD10 relICD10 in mPM.ICD10Relations)
                        {
                            foreach (MDMedicineSPCFilter filter in mPM.MDMedicine.MDMedicineSPCFilters)
                            {
                                if (filter.MDICD10 != null
                                    && relICD10.ModelICD10.Code == filter.MDICD10.Code
                                    )
                                {
                                    if (PatientInfo.ValidateAgainstSPCFilter(filter))
                                    {
                                        applies = true;
                                        // The break leaves only the inner filter loop. The outer
                                        // loop goes on over the other relations, but applies can
                                        // no longer go back to false.
                                        break;
                                    }                                       
                                }
                            }
                        }
                        if (!applies)
                        {
                            // A failing medicine is highlighted, and its name, form, content and
                            // package form are added on a new line to the message shown below.
                            med.ContourSPCButton(true);
                            string strErrorMessage = "\n--> \"" + mPM.MDMedicine.CommercialName + " " + mPM.MDMedicine.FormCode + " " + mPM.MDMedicine.Content + " " + mPM.MDMedicine.PackageForm + "\"";
                            strMessage = strMessage + strErrorMessage;
                        }
                    }
                }

                // The warning is always shown, with the service text, even when no medicine was
                // added to it.
                MessageBox.Show(Application.Current.MainWindow, strMessage, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Callback when override is needed for posting the prescription
        /// </summary>
        /// <param name="violationDetails"></param>
        /// <param name="overrideTypes"></param>
        public void OverrideReasonsNeeded(List<ViolationDetail> violationDetails, List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItem> overrideTypes)
        {
            try
            {
                // The violation details and the available override types are combined into the
                // rows that the overrides window edits.
                List<PrescriptionRuleOverride> prescriptionRuleOverrides = ConvertersFromModelToUIClass.convertToPrescriptionRuleOverrides(violationDetails, overrideTypes);

                MDMedicineRepository midMedRepo = new MDMedicineRepository(_context);
                foreach (PrescriptionRuleOverride rlOverride in prescriptionRuleOverrides)
                {
                    // The row's LineNumber is used as a barcode. When a medicine is found, its
                    // full display name is set. Otherwise the name is left as the converter set
                    // it.
                    MDMedicine medModel = midMedRepo.GetByBarcode(rlOverride.LineNumber);
                    if (medModel != null)
                        rlOverride.MedicineCommercialName = medModel.CommercialName + " " + medModel.FormCode + " " + medModel.Content + " " + medModel.PackageForm;
                }

                PrescriptionRuleOverridesWindow window = new PrescriptionRuleOverridesWindow(prescriptionRuleOverrides);
                bool? bSMKPass = window.ShowDialog();
                // On a confirmed window, the prescription is rebuilt with the reasons the user
                // chose and no mobile number, stored in the last command and sent again. A
                // cancelled window, or no stored command, sends nothing.
                if (bSMKPass == true && _lastWsCmd != null)
                {
                    JSPrescription currentPrescriptionToCreate = GetJSPrescriptionFromControls(window.RuleOverrides, null);

                    _lastWsCmd.data["Prescription"] = currentPrescriptionToCreate;

                    Utils.callWsForSynt(_lastWsCmd, null, false, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region Medicine selection
        /// <summary>
        /// Lists the prescribable medicines whose commercial name starts with the text typed (three
        /// characters at least), or whose barcode is the text.
        /// </summary>
        private void txtMedicineSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The results are cleared before any check, so text shorter than three characters
            // (after trimming) or a missing medicine list leaves the list empty.
            MedicineSearchResults.Clear();
            string text = txtMedicineSearch.Text.Trim();
            if (text.Length < 3 || MDMedicines == null)
            {
                return;
            }
            // Withdrawn, non-prescriptable and consumable items are excluded. The barcode must
            // equal the text exactly, while the name only has to start with it, ignoring case
            // under the current culture. At most 100 matches are listed, so typing "abc" lists
            // names such as "ABCD 10mg" up to that cap.
            foreach (MDMedicine mdMedicine in MDMedicines.Where(m => !m.Withdrawn && !m.NonPrescriptable && !m.IsConsumable
                         && (m.Barcode == text || (m.CommercialName != null && m.CommercialName.StartsWith(text, StringComparison.CurrentCultureIgnoreCase)))).Take(100))
            {
                MedicineSearchResults.Add(mdMedicine);
            }
        }

        /// <summary>
        /// Adds the medicine chosen in the search to the prescription. With one diagnosis on the
        /// prescription the medicine is related to it at once; with a treatment protocol step of the
        /// visit selected, the medicine follows that step.
        /// </summary>
        private void btnAddMedicine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MDMedicine mdMedicine = lstMedicineSearchResults.SelectedItem as MDMedicine;
                if (mdMedicine == null)
                {
                    return;
                }
                // A medicine whose barcode is already on the prescription is refused with a
                // warning and nothing changes.
                if (MyPrescription.Meds.Any(m => m.MDMedicine.Barcode == mdMedicine.Barcode))
                {
                    MessageBox.Show("Το φάρμακο υπάρχει ήδη στη συνταγή.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                MyPrescriptionMedicine med = new MyPrescriptionMedicine();
                med.MDMedicine = mdMedicine;
                // The protocol step ID starts empty and is set only when a visit step is selected
                // below.
                med.ProtocolStepId = "";
                // The automatic relation is made only with exactly one diagnosis. With none, or
                // with two or more, the new medicine starts with no ICD-10 relation.
                if (MyPrescription.ICD10s.Count == 1)
                {
                    med.ICD10Relations.Add(MyPrescription.ICD10s[0]);
                }
                // A selected visit step row gives the medicine its active substance ID and
                // content, and the step's ID and description.
                VisitStepWrapper step = gridVisitSteps.SelectedItem as VisitStepWrapper;
                if (step != null)
                {
                    med.ActiveSubstanceId = step.collectionItem.activeSubstance.id;
                    med.ActiveSubstanceContent = step.collectionItem.content;
                    med.ProtocolStepId = step.collectionItem.step.id;
                    med.ProtocolStepDescription = step.collectionItem.step.description;
                }

                // A copy of the current medicines plus the new one is passed as the whole list to
                // AddMedicinesInPre.
                List<MyPrescriptionMedicine> meds = MyPrescription.Meds.ToList();
                meds.Add(med);
                AddMedicinesInPre(meds);

                // The Gnomateusi flags are recalculated before the once-per-prescription info
                // message is considered, because that message depends on them.
                UpdateGnomateusiBooleans();
                ShowGnomateusiInfoMessage();
                // Clearing the search text raises TextChanged, which empties the result list
                // because the text is now shorter than three characters.
                txtMedicineSearch.Text = "";
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την προσθήκη φαρμάκου.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The diagnoses of the prescription, chosen in the ICD10 window: those no longer chosen
        /// are removed (with their relations), the new ones added.
        /// </summary>
        private void btnSelectICD10s_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window receives the current diagnoses as its starting selection. Any result
                // other than true leaves the prescription unchanged.
                SelectICD10sWindow selectICD10s = new SelectICD10sWindow(MDICD10s, false, PatientInfo, MyPrescription.ICD10s, Window.GetWindow(this));
                if (selectICD10s.ShowDialog() != true)
                {
                    return;
                }

                // Diagnoses whose ID is not among the selection are removed together with their
                // relations. The list is copied with ToList so the removals do not run while
                // MyPrescription.ICD10s is still being enumerated.
                foreach (MyICD10 myICD10 in MyPrescription.ICD10s.Where(i => !selectICD10s.SelectedICD10s.Any(m => m.ID == i.ModelICD10.ID)).ToList())
                {
                    RemoveICD10FromPrescription(myICD10);
                }
                List<MyICD10> newICD10s = new List<MyICD10>();
                // Only selected codes whose ID is not yet on the prescription are added, with the
                // model's Title as the label. Codes that stay selected keep their existing entry
                // and relations.
                foreach (MDICD10 modelICD10 in selectICD10s.SelectedICD10s.Where(m => !MyPrescription.ICD10s.Any(i => i.ModelICD10.ID == m.ID)))
                {
                    MyICD10 myICD10 = new MyICD10 { ModelICD10 = modelICD10, Icd10CurrentLabel = modelICD10.Title };
                    AddICD10InPrescription(myICD10);
                    newICD10s.Add(myICD10);
                }
                // Only the newly added diagnoses are passed for automatic relation, so existing
                // relations are not touched.
                if (AutoRelateSubstancesToICD10s)
                {
                    AutoRelateICD10s(newICD10s);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// A diagnosis of one of the treatment protocols of the doctor's specialty, not yet on the
        /// prescription, is added and related to the medicines that follow that protocol.
        /// </summary>
        /// <summary>
        /// The wizard of the patient's treatment protocols; a step repeated there changes the
        /// visit's steps, which the host then takes again.
        /// </summary>
        private void btnTreatmentProtocols_Click(object sender, RoutedEventArgs e)
        {
            // This reads PatientInfo.AMKA, so a patient must be set before the button is used. The
            // event is raised only when the wizard returns true and there is a subscriber.
            if (new TreatmentProtocolWizardWindow(PatientInfo.AMKA) { Owner = Window.GetWindow(this) }.ShowDialog() == true && ProtocolStepsUpdated != null)
                ProtocolStepsUpdated(this, null);
        }

        private void btnProtocolICD10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null or empty protocol list is reported to the user, and no window is opened.
                if (TreatmentProtocolsOfDoctorSpecialty == null || TreatmentProtocolsOfDoctorSpecialty.Count == 0)
                {
                    MessageBox.Show("Δεν υπάρχουν θεραπευτικά πρωτόκολλα για την ειδικότητά σας.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                AddTreatmentProtocolWindow protocolWindow = new AddTreatmentProtocolWindow(TreatmentProtocolsOfDoctorSpecialty);
                protocolWindow.Owner = Window.GetWindow(this);
                if (protocolWindow.ShowDialog() != true)
                {
                    return;
                }

                // The diagnosis object is built here from the ICD-10 codes of the chosen protocol,
                // and a protocol with a null code list gives an empty collection.
                var diagnosis = new global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.GetDiagnosisOfTreatmentProtocol();
                diagnosis.collection = (protocolWindow.TreatmentProtocolSelected.icd10s ?? new List<string>())
                    .Select(code => new global::Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol.CollectionItem { code = code }).ToList();
                // The prescription's current codes and labels are passed so the window knows which
                // ones are already chosen.
                List<UCTreatmentProtocolICD10s.TreatmentProtocolICD10> alreadySelected = MyPrescription.ICD10s
                    .Select(i => new UCTreatmentProtocolICD10s.TreatmentProtocolICD10 { code = i.ModelICD10.Code, title = i.Icd10CurrentLabel }).ToList();

                AddICD10InTreatmentProtocolWindow icd10Window = new AddICD10InTreatmentProtocolWindow(diagnosis, alreadySelected);
                icd10Window.Owner = Window.GetWindow(this);
                if (icd10Window.ShowDialog() == true)
                {
                    // The title comes from the code list (empty if the code is not there). The
                    // rest runs through SetICD10sFromTreatmentProtocolManaged, which skips a code
                    // already on the prescription and reports one it cannot find.
                    MDICD10 mdICD10 = MDICD10s.FirstOrDefault(i => i.Code == icd10Window.ICD10Selected.code);
                    SetICD10sFromTreatmentProtocolManaged(new List<UCTreatmentProtocolICD10s.TreatmentProtocolICD10>
                    {
                        new UCTreatmentProtocolICD10s.TreatmentProtocolICD10 { code = icd10Window.ICD10Selected.code, title = mdICD10 == null ? "" : mdICD10.Title }
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The patient's allergies and intolerances, kept with the service; the medicine panels are
        /// checked again against them afterwards.
        /// </summary>
        private void btnPatientAllergies_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditPatientIntolerancesReactions window = new EditPatientIntolerancesReactions(PatientInfo.AMKA, MDMedicines);
                window.Owner = Window.GetWindow(this);
                // The allergies are requested again after the window closes, whatever its result.
                // The reply is applied to all medicine panels by PatientAllergiesRetrieved.
                window.ShowDialog();
                GetPatientAllergies(PatientInfo.AMKA);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The free-text diagnosis of the prescription (individual diagnosis form).
        /// </summary>
        private void btnFreeTextDiagnosis_Click(object sender, RoutedEventArgs e)
        {
            // A null diagnosis text opens as an empty box. Only a confirmed window replaces the
            // stored text, so cancelling keeps the old value.
            atomikoEntypoDiagnosiWindow window = new atomikoEntypoDiagnosiWindow(MyPrescription.PreFreeTextDiagnosis ?? "", "Ατομικό έντυπο διάγνωσης", "Διάγνωση");
            window.Owner = Window.GetWindow(this);
            if (window.ShowDialog() == true)
            {
                MyPrescription.PreFreeTextDiagnosis = window.ResponseTextBox.Text;
            }
        }
        #endregion

        #region Prescription Printing
        #endregion

        #region Events & Delegates
        private void DeleteProtocolStep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string stepID = string.Empty;
                // The clicked hyperlink's TextBlock sits in a GridViewCell, and that cell's row
                // gives the visit step.
                GridViewCell c = ((sender as Hyperlink).Parent as TextBlock).Parent as GridViewCell;
                if (c.ParentRow.Item is VisitStepWrapper)
                {
                    // The step to delete is identified by its visitPastId. A row of another type,
                    // or an empty ID, means no request is sent.
                    stepID = ((VisitStepWrapper)c.ParentRow.Item).collectionItem.visitPastId;
                }

                if (string.IsNullOrEmpty(stepID))
                { return; }

                AlvarelWS_CMD wsCmd_ = new AlvarelWS_CMD();
                wsCmd_.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                wsCmd_.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                wsCmd_.wsOperation = AlvarelWS_OPERATION.DELETE_VISIT_STEP;
                // The request names the active visit by its barcode value together with the step,
                // and this control is sent along as "WSCaller".
                wsCmd_.data["visitId"] = ActiveVisit.visitBarcode.value;
                wsCmd_.data["stepId"] = stepID;
                wsCmd_.data["WSCaller"] = this;

                Utils.callWsForSynt(wsCmd_, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την διαγραφή βήματος αγωγής / δραστικής ουσίας.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Callback for ICD10 to be added to the list based on visit protocol
        /// </summary>
        /// <param name="icd10s"></param>
        public void SetICD10FromVisitTreatmentProtocols(global::Model.DoctorApi.GeneratedClassFromXSD.SearchICD10InVisitTreatmentProtocols.SearchICD10InVisitTreatmentProtocols icd10s)
        {
            // A null result is ignored without a message.
            if(icd10s == null)
            {
                return;
            }
            try
            {
                // Null entries are skipped, and each code, title and id is copied into the row
                // type used by the managed merge below.
                var ICD10sFromProtocol = icd10s.contents
                    .Where(item => item != null)
                    .Select(item => new UCTreatmentProtocolICD10s.TreatmentProtocolICD10() { code = item.code, title = item.title, id = item.id});
                
                SetICD10sFromTreatmentProtocolManaged(ICD10sFromProtocol.ToList());
            }
            catch (Exception ex)
            {
                // Failures here are only logged, and no message box is shown.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        public void SetICD10sFromTreatmentProtocolManaged(IList<UCTreatmentProtocolICD10s.TreatmentProtocolICD10> ICD10sFromProtocol)
        {
            // A null list is ignored. An empty list still runs the steps after the loop.
            if (ICD10sFromProtocol == null)
            {
                return;
            }
            // Codes that cannot be resolved are collected here, separated by spaces, and reported
            // together after the loop.
            string aMissingCodes = "";

            List<MyICD10> myICD10sToLinkWithNewTreament = new List<MyICD10>();
            // The treatment-protocol medicine panels are fetched once and reused for every code in
            // the loop.
            List<PrescMedicineUC> treatmentProtocolMedicinePanels = GetTreatmentProtocolMedicinePanels();

            
            foreach (UCTreatmentProtocolICD10s.TreatmentProtocolICD10 icd10FromProtocol in ICD10sFromProtocol)
            {                
                //Current Active or ICD10 already in prescription
                bool isICD10Added = MyPrescription.ICD10s.Any(icd10InPresc => icd10InPresc.ModelICD10.Code.Equals(icd10FromProtocol.code));
                if (isICD10Added)
                    continue;

                MyICD10 myICD10 = new MyICD10();
                // The label comes from the protocol's title, not from the model's Title.
                myICD10.Icd10CurrentLabel = icd10FromProtocol.title;
                // Only codes with no end date, or an end date that is not yet past, are accepted.
                // For example, with X already on the prescription, Y valid and Z expired, X is
                // skipped, Y is added and related, and Z is listed as missing.
                MDICD10 modelICD10 = MDICD10s.Where(x => x.Code == icd10FromProtocol.code && (x.EndDate == null || x.EndDate >= DateTime.Now)).FirstOrDefault();

                if (modelICD10 == null)
                {
                    aMissingCodes = aMissingCodes + icd10FromProtocol.code + " ";
                }
                else
                {
                    myICD10.ModelICD10 = modelICD10;
                    AddICD10InPrescription(myICD10);
                    myICD10sToLinkWithNewTreament.Add(myICD10);

                    foreach (PrescMedicineUC med in treatmentProtocolMedicinePanels)
                    {
                        // Each new diagnosis is related only to the protocol panels whose medicine
                        // belongs to the protocol for this code and the medicine's own step
                        // description.
                        if (med.IsInProtocol(icd10FromProtocol.code, med.Medicine.ProtocolStepDescription))
                        { 
                            med.AddICD10InRelations(myICD10);
                        }
                    }
                }

            }

            if (aMissingCodes != "")
            {
                // All unresolved codes are shown in a single message after every other code has
                // been handled.
                MessageBox.Show("Δεν ήταν δυνατή η εύρεση των παρακάτω ICD10 :" + aMissingCodes);
            }

            // ContainsICD10s is recomputed from the whole prescription, not only from this call's
            // additions.
            ContainsICD10s = MyPrescription.ICD10s.Count > 0;
            if (AutoRelateSubstancesToICD10s)  
            {
                // As with the diagnosis window, only the diagnoses added in this call are passed
                // for automatic relation.
                this.AutoRelateICD10s(myICD10sToLinkWithNewTreament);
            }
        }

        #endregion

        #region Unity Value Conversions
        #endregion

        /// <summary>
        /// Depending on the parameter Filterstring, 
        /// only either internal or regular prescription types are allowed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CollectionViewSourcePrescriptionTypes_Filter(object sender, FilterEventArgs e)
        {
            
            try
            {
                // Items of any other type keep the Accepted value the event started with.
                if (e.Item is MDPrescType)
                {
                    MDPrescType tmp = (MDPrescType)e.Item;
                    // Only prescription type ID 1 is accepted, and every other ID is hidden from
                    // the list.
                    if (tmp.ID == 1)
                    {//Regular type only
                        e.Accepted = true;
                    }
                    else
                    {
                        e.Accepted = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        /// <summary>
        /// Η μονιμότητα δεν εμφανίζεται στον απλό χρήστη
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CollectionViewSourcePrescriptionRepeats_Filter(object sender, FilterEventArgs e)
        {
            try
            {
                if (e.Item is MDPrescriptionRepeatType)
                {
                    MDPrescriptionRepeatType tmp = (MDPrescriptionRepeatType)e.Item;
                    // Only repeat type ID 2 is hidden, and every other repeat type stays visible.
                    if (tmp.ID == 2)
                    {//Permanent is not for user
                        e.Accepted = false;
                    }
                    else
                    {
                        e.Accepted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Shows the Gnomateusi info message. This message is shown only once for every prescription.
        /// </summary>
        public void ShowGnomateusiInfoMessage()
        {
            try
            {
                // The flag is set only after a message has really been shown. A call that finds
                // nothing to say leaves it false, so a later call can still show the message.
                if (!HasGnomateusiMessagePoppedUp)
                {
                    bool atLeastOneMedicineIsDeliverable = false;

                    // Having one deliverable medicine is enough. Without one, no message is built.
                    foreach (MyPrescriptionMedicine med in MyPrescription.Meds)
                    {
                        if (med.MDMedicine.isDeliverable == true) atLeastOneMedicineIsDeliverable = true;
                    }


                    string message = "";

                    if (atLeastOneMedicineIsDeliverable)
                    {

                        // EGnomateusi is checked first and wins over the other flags. The next
                        // four branches cover the combinations of HasEnabledNoPaperPre and
                        // HasSendBarcode, so for example false with true gives the paperless
                        // prescription message.
                        if (MyPrescription.EGnomateusi == true)
                        {
                            message = "Υπάρχει η δυνατότητα κατ’ οίκον παραλαβής των σκευασμάτων από τον/την ασθενή. Παρακαλούμε επιλέξτε το σχετικό πεδίο.";
                        }
                        else if (HasEnabledNoPaperPre == false && HasSendBarcode == true)
                        {
                            message = "Υπάρχει η δυνατότητα κατ’ οίκον παραλαβής των σκευασμάτων από τον/την ασθενή αν ενεργοποιηθεί η άυλη συνταγογράφηση.";
                        }
                        else if (HasEnabledNoPaperPre == true && HasSendBarcode == false)
                        {
                            message = "Υπάρχει η δυνατότητα κατ’ οίκον παραλαβής των σκευασμάτων από τον/την ασθενή αν συμπληρωθεί η ηλεκτρονική γνωμάτευση.";
                        }
                        else if (HasEnabledNoPaperPre == false && HasSendBarcode == false)
                        {
                            message = "Υπάρχει η δυνατότητα κατ’ οίκον παραλαβής των σκευασμάτων από τον/την ασθενή αν ενεργοποιηθεί η άυλη συνταγογράφηση και συμπληρωθεί η ηλεκτρονική γνωμάτευση.";
                        }
                        else if (HasEnabledNoPaperPre == true && HasSendBarcode == true && atLeastOneMedicineIsDeliverable)
                        {
                            message = "Υπάρχει η δυνατότητα κατ’ οίκον παραλαβής των σκευασμάτων από τον/την ασθενή εάν επιλεχθούν αποκλειστικά φάρμακα με την ένδειξη: 'Παράδοση κατ' οίκον πελάτη'.";
                        }

                        // When no branch matched, the message stays empty, nothing is shown and
                        // the flag stays false.
                        if (!message.Equals(""))
                        {
                            MessageBox.Show(message, "Μήνυμα Εφαρμογής", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            HasGnomateusiMessagePoppedUp = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        /// <summary>
        /// Unchecking checkbox clears doctor data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkboxGnomateusi_Unchecked(object sender, RoutedEventArgs e)
        {
          
            // Checking and unchecking both reset the doctor data, so switching the box always
            // starts from empty fields.
            BtnClearDoctorData(sender, e);
            UpdateGnomateusiBooleans();
    
        }

        private void chkboxGnomateusi_Checked(object sender, RoutedEventArgs e)
        {
            BtnClearDoctorData(sender, e);
            UpdateGnomateusiBooleans();
        }

        /// <summary>
        /// Clear all doctor's data from both the controller's fields and the prescription.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClearDoctorData(object sender, RoutedEventArgs e)
        {
            try
            {
                //Clear data
                MyPrescription.BarcodeGnomateusis = null;
                MyPrescription.DoctorAMKAGnomateusis = null;
                MyPrescription.DoctorNameGnomateusis = null;
                MyPrescription.DoctorSpecialityGnomateusis = null;
                // The date picker is reset to today and the prescription's date is taken from it,
                // so both hold the same value.
                dtGnomateusis.SelectedDate = DateTime.Today;
                MyPrescription.DateGnomateusis = dtGnomateusis.SelectedDate.Value;

                //Default state
                dtGnomateusis.Visibility = Visibility.Collapsed;
                dtGnomateusis.IsEnabled = true;

                // Clearing HasSendBarcode changes which branch ShowGnomateusiInfoMessage chooses
                // next time.
                HasSendBarcode = false;

                // Barcode search becomes the default again, and both radio buttons and the search
                // field are unlocked after SetCopyDoctor disabled them.
                rbOpinionBarcode.IsChecked = true;
                rbOpinionAMKA.IsEnabled = true;
                rbOpinionBarcode.IsEnabled = true;
                txtMedOpinionSearchField.Text = "";

                HideGnomateusiInfo();
                EnableAllDoctorFields();

                // The flags are recalculated last, after every field above has been reset.
                UpdateGnomateusiBooleans();
            }

            catch (Exception ex)
            {
                // A failure here is only written to the console, and no message is shown.
                Console.WriteLine(ex);

            }
        }

        /// <summary>
        /// Enables the fields of the Doctor data.
        /// </summary>
        private void EnableAllDoctorFields()
        {
            this.txtMedOpinionSearchField.IsEnabled = true;
            this.dtGnomateusis.IsEnabled = true;
            // Making the fields panel visible is part of the default state set by
            // BtnClearDoctorData.
            this.stackPanelGnomateusiFields.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Called when the user clicks the button to search for doctor data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchGnomateusi(object sender, RoutedEventArgs e)
        {
            try
            {
                // The radio buttons choose the search: barcode, doctor AMKA, or an error when
                // neither is checked. With both checked, no branch runs and nothing happens.
                if (rbOpinionBarcode.IsChecked == true && rbOpinionAMKA.IsChecked == false)
                {
                    SearchGnomateusiWithBarcode();
                }
                else if (rbOpinionBarcode.IsChecked == false && rbOpinionAMKA.IsChecked == true)
                {
                    SearchGnomateusiWithDoctorAMKA();
                }
                else if (rbOpinionBarcode.IsChecked == false && rbOpinionAMKA.IsChecked == false)
                {
                    MessageBox.Show("Πρέπει να επιλέξετε ένα από τα πεδία προς αναζήτηση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Searches the Gnomateusi with the doctor's barcode. Displays an error message if the barcode's not correct.
        /// </summary>
        private void SearchGnomateusiWithBarcode()
        {
            string errorMessage = "";

            // Nothing is checked or searched while CanUpdateGnomateusi is false.
            if (CanUpdateGnomateusi)
            {
                try
                {
                    // Only strings of all digits and at least 12 characters go to the lookup.
                    // An empty field also counts as all digits, takes the length
                    // branch and gets the short-code message.
                    if (this.txtMedOpinionSearchField.Text.ToCharArray().All(char.IsDigit) && this.txtMedOpinionSearchField.Text.Length >= 12)
                    {
                        // A valid code goes straight to GetGnomateusiDoctor, which uses the text
                        // as typed.
                        GetGnomateusiDoctor(txtMedOpinionSearchField.Text);
                    }
                    else
                    {
                        // A non-digit character takes priority over length, so "12ab" gets the
                        // digits-only message, while "12345" gets the length message.
                        if (!this.txtMedOpinionSearchField.Text.ToCharArray().All(char.IsDigit))
                        {
                            errorMessage = "Ο κωδικός της γνωμάτευσης αποτελείται αποκλειστικά αριθμούς.";
                        }
                        else if (this.txtMedOpinionSearchField.Text.Length < 12)
                        {
                            errorMessage = "Ο κωδικός της γνωμάτευσης δεν μπορεί\n να είναι μικρότερος από 12 χαρακτήρες.";
                        }

                        if (errorMessage != "")
                        {
                            ShowErrorForGnomateusi(errorMessage, null);
                        }
                    }

                    // The flags are refreshed after either path, whether the lookup ran or an
                    // error was shown.
                    UpdateGnomateusiBooleans();
                }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    MessageBox.Show("Σφάλμα κατά την συμπλήρωση ΑΜΚΑ.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
    }
}
