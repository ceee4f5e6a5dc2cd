/*
 * Validates a prescription before it is submitted and keeps its medicine panels in step with an
 * incoming medicine list. CheckData runs a fixed sequence of checks over MyPrescription and the
 * on-screen controls, showing one warning box and stopping at the first failure; it starts with
 * MyICD10sCheck, which can replace or drop diagnoses before the later checks look at them.
 * AddMedicinesInPre reconciles the current medicines with a new list by barcode. It removes panels
 * whose medicine is not in the list and adds new ones up to the application's per-prescription
 * maximum. Medicines beyond that maximum go to any handler of CreateNewPrescriptionsRequested. The
 * remaining helpers read pnlMedicines, MyPrescription and MDICD10s to answer lookups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Entities;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;
using eDoctor.ViewModel;
using Model.DoctorApi.WSEntities;

namespace eDoctor.Common.Controls
{
    public partial class PrescriptionControl : UserControl, INotifyPropertyChanged, IEditPrescription, IGetCopyDoctor, IDisposable
                                               , IDeleteTreatmentProtocolStep, IGetICD10sFromVisitTreatmentProtocols, IGetPatientAllergies
    {
        #region Check Data
        /// <summary>
        /// Returns true only when every check passes; each failing check shows a modal warning and
        /// returns false at once, so a call shows at most one message. The order matters: the ICD10
        /// refresh runs first because it can remove or replace diagnoses that the count and
        /// relation checks below inspect. bStrictMode is passed unchanged to each medicine panel's
        /// own CheckData.
        /// </summary>
        bool CheckData(bool bStrictMode)
        {
            // A non-empty result means diagnoses were just replaced or removed, so validation
            // stops and the user can review the changed list before trying again.
            string strICD10s_Difference = MyICD10sCheck();
            if (string.IsNullOrEmpty(strICD10s_Difference) == false)
            {
                MessageBox.Show(strICD10s_Difference, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Diagnosis Check
            if (MyPrescription.ICD10s == null || MyPrescription.ICD10s.Count == 0 || MyPrescription.ICD10s.Count > 10)
            {
                MessageBox.Show("Η συνταγή πρέπει να έχει από 1 έως 10 διαγνώσεις", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Medicine Check
            if (MyPrescription.Meds == null || MyPrescription.Meds.Count == 0)
            {
                MessageBox.Show("Η συνταγή πρέπει να έχει από 1 έως 3 θεραπείες", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // The upper bound is read from the App instance at run time; with a maximum of 3, a
            // fourth medicine fails here.
            if (MyPrescription.Meds == null || MyPrescription.Meds.Count > (Application.Current as App).MaxMedsPerPrescription)
            {
                MessageBox.Show("Η συνταγή πρέπει να έχει από 1 έως " + (Application.Current as App).MaxMedsPerPrescription + " θεραπείες", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Every medicine needs at least one linked diagnosis; a null relation list counts as
            // none.
            foreach (MyPrescriptionMedicine presm in MyPrescription.Meds)
            {
                if (presm.ICD10Relations == null || presm.ICD10Relations.Count == 0)
                {
                    MessageBox.Show("Όλες οι θεραπείες πρέπει να συσχετιστούν με τουλάχιστον μία ICD10 διάγνωση", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // A ticked opinion checkbox with no doctor AMKA set fails here; the later
            // ContainsGnomateusi check also rejects an empty string.
            if (chkboxGnomateusi.IsChecked == true && MyPrescription.DoctorAMKAGnomateusis == null)
            {
                MessageBox.Show("Δεν έχετε καταχωρήσει σωστά την γνωμάτευση. Παρακαλώ πολύ ελέγξτε ξανά τα στοιχεία σας ή αφαιρέστε την γνωμάτευση από την συνταγή.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            
            // Home delivery cannot be requested while AllMedsDeliverable is false.
            if (!AllMedsDeliverable && MyPrescription.HomeDelivery)
            {
                MessageBox.Show("Υπάρχουν φάρμακα στην συνταγή που δεν μπορούν να αποσταλθούν κατ' οίκον.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }


            // Reads PatientInfo.CurrentSocialInsurance directly, so a current insurance must be
            // set when the two-month box is ticked.
            if (this.chkbox2MonthPresc.IsChecked == true && this.PatientInfo.CurrentSocialInsurance.TwoMonthEnabled == false)
            {
                MessageBox.Show("Ο επιλεγμένος ασφαλιστικός φορέας '"+this.PatientInfo.CurrentSocialInsurance.ShortName+"' δεν επιτρέψει την συνταγρογράφιση 2μηνης συνταγής.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (ActiveVisit == null)
            {
                MessageBox.Show("Δεν υπάρχει ενεργή επίσκεψη", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // A false result from checkValidDeliverability stops validation with its own warning.
            if (!checkValidDeliverability())
            {
                MessageBox.Show("Η συνταγή δεν επιτρέπεται να εμπεριέχει φάρμακα με διαφορετική ένδειξη στο πεδίο \"Δυνατότητα αποστολής κατ' οίκον\".", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (MyPrescription.PrescType == null)
            {
                MessageBox.Show("Πρέπει να επιλέξετε τύπο συνταγής", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (MyPrescription.PreRepeatType == null)
            {
                MessageBox.Show("Πρέπει να επιλέξετε επαναληψιμότητα συνταγής", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (MyPrescription.ContainsGnomateusi)
            {
                if (MyPrescription.DoctorAMKAGnomateusis == null || MyPrescription.DoctorAMKAGnomateusis == "")
                {
                    MessageBox.Show("Πρέπει να συμπληρώσετε το ΑΜΚΑ του ιατρού γνωμάτευσης", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // When NoInnMandatory is false, prescribing by commercial name also requires a chosen
            // reason.
            if (PatientInfo.CurrentSocialInsurance.NoInnMandatory == false) //if no inn field is mandatory
            {
                if (MyPrescription.PreWithCommercialName == true && MyPrescription.PrescribingReasonWithCommercialName == null)
                {
                    MessageBox.Show("Πρέπει να επιλέξετε αιτιολογία συνταγογράφησης με εμπορική ονομασία", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // When UpdateMedsRequirementForEGnomateusi returns true, the prescription is accepted
            // only if HasSendBarcode is set.
            if (UpdateMedsRequirementForEGnomateusi())
            {
                if (!HasSendBarcode)
                {
                    MessageBox.Show("Η συνταγή απαιτεί την συμπλήρωση του κωδικού της ηλεκτρονικής γνωμάτευσης για τη συνταγογράφηση αυτών των φαρμάκων", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

            }

            // For any repeat type whose ID is not 1, medicines flagged as not allowed in repeats
            // are rejected; the helper shows its own message, so none is shown here.
            if (MyPrescription.PreRepeatType.ID != 1) //timologio
            {
                if (!MedicinesAllowedInRepeatCheck(MyPrescription.Meds))
                {
                    return false;
                }
            }

            // Only children that are PrescMedicineUC are checked; other elements in the panel are
            // skipped.
            foreach (System.Windows.UIElement uiElm in pnlMedicines.Children)
            {
                if (uiElm is PrescMedicineUC myUC)
                {
                    if (!myUC.CheckData(bStrictMode))
                    {
                        return false;
                    }
                }
            }


            // The reverse of the per-medicine check above: each diagnosis must be linked to at
            // least one medicine. IDs are compared as strings. The inner break leaves only the
            // relation loop, so the medicine loop keeps going after a match, which does not change
            // the result.
            foreach (MyICD10 myICD10 in MyPrescription.ICD10s)
            {
                bool flag = false;
                foreach (MyPrescriptionMedicine medicine in MyPrescription.Meds)
                {
                    foreach (var medICD10 in medicine.ICD10Relations)
                    {
                        if (medICD10.ModelICD10.ID.ToString() == myICD10.ModelICD10.ID.ToString())
                        {
                            flag = true;
                            break;
                        }
                    }

                }

                if (flag == false)
                {
                    MessageBox.Show("Όλες οι ICD10 διαγνώσεις πρέπει να συσχετιστούν με τουλάχιστον μια θεραπεία.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one comma-separated list of the medicines flagged NotAllowedInRepeated, each
        /// written as name, form code, content and package form. For example, two flagged entries
        /// "A F1 10 P," and "B F2 20 Q," become "A F1 10 P,B F2 20 Q." once the trailing comma is
        /// swapped for a period. If any are found, it shows the list in a single warning and
        /// returns false; an empty input returns true.
        /// </summary>
        private bool MedicinesAllowedInRepeatCheck(IEnumerable<MyPrescriptionMedicine> PrescriptionMeds)
        {
            var medsNotAllowedInRepeated = "";
            bool NotAllowedInRepCheckOk = true;

            foreach (MyPrescriptionMedicine m in PrescriptionMeds)
            {
                if (m.MDMedicine.NotAllowedInRepeated == true)
                {
                    medsNotAllowedInRepeated = medsNotAllowedInRepeated 
                        + m.MDMedicine.CommercialName + " " + m.MDMedicine.FormCode + " " + m.MDMedicine.Content + " " + m.MDMedicine.PackageForm + ",";
                }
            }
            if (medsNotAllowedInRepeated != "")
            {
                medsNotAllowedInRepeated = medsNotAllowedInRepeated.TrimEnd(new char[] { ',' }) + ".";
                MessageBox.Show("Δεν επιτρέπεται η συνταγογράφηση των παρακάτω φαρμάκων σε επαναλαμβανόμενη συνταγή, " + medsNotAllowedInRepeated, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                NotAllowedInRepCheckOk = false;
            }
            return NotAllowedInRepCheckOk;
        }

        /// <summary>
        /// Works in two passes. The first collects each inactive diagnosis together with the
        /// currently active entry for its code from the repository, which may be null. The second
        /// applies the changes. Collecting first keeps MyPrescription.ICD10s from being modified
        /// while it is being enumerated.
        /// </summary>
        private string MyICD10sCheck()
        {
            Dictionary<MyICD10, MyICD10> dictICD10_Differences = new Dictionary<MyICD10, MyICD10>();
            MDICD10Repository mdicd10Rep = new MDICD10Repository(this._context);

            foreach (MyICD10 myICD10 in MyPrescription.ICD10s)
            {
                if (myICD10.isActive() == false)
                {
                    MyICD10 icd10Diff = new MyICD10();
                    MDICD10 actualActiveMDICD10 = mdicd10Rep.GetActiveICD10ByCode(myICD10.ModelICD10.Code);
                    icd10Diff.Icd10CurrentLabel = actualActiveMDICD10?.Title;
                    icd10Diff.ModelICD10 = actualActiveMDICD10;
                    dictICD10_Differences.Add(myICD10, icd10Diff);
                }
            }

            string icd10Changed = "";
            string icd10Removed = "";

            // The medicines linked to the old diagnosis are captured before it is removed, so that
            // the replacement can be linked back to the same medicines.
            foreach (KeyValuePair<MyICD10, MyICD10> pair in dictICD10_Differences)
            {
                // Get List of medicine, where key icd10 exist in medicine icd10
                List<MyPrescriptionMedicine> medWithThisICD10 = MyPrescription.Meds.Where(m => m.ICD10Relations.Contains(pair.Key)).ToList();

                // Remove the old ICD10
                this.RemoveICD10FromPrescription(pair.Key);

                // A replacement is added only when an active entry exists and is not already on
                // the prescription by both code and ID; otherwise the old code is reported as
                // removed.
                if (pair.Value.ModelICD10 != null && IsMyICD10Listed(pair.Value) == false)
                {
                    this.AddICD10InPrescriptionForMedsList(pair.Value, medWithThisICD10);
                    icd10Changed += (icd10Changed != "" ? "," : "Τα παρακάτω ICD10 έχουν αλλάξει τίτλο / περιγραφή στην Η/Σ.Παρακαλούμε ελέγξτε την ορθότητά τους. \n") + pair.Value.ModelICD10.Code;
                }
                else
                {
                    icd10Removed += (icd10Removed != "" ? "," : "Τα παρακάτω ICD10 διαγράφηκαν αυτόματα λόγω της κατάργησής τους από την Η/Σ : \n") + pair.Key.ModelICD10.Code;
                }
            }
            ContainsICD10s = MyPrescription.ICD10s.Count > 0;
            // Removed codes are listed first, then changed ones. The result is an empty string
            // when no diagnosis was inactive, which lets CheckData continue.
            return icd10Removed == "" ? icd10Changed : icd10Removed + "\n" + icd10Changed;
        }

        /// <summary>
        /// Barcode is the identity used throughout. First, panels whose medicine is absent from the
        /// incoming list are deleted through the same handler that a panel's delete event uses.
        /// Then incoming medicines not already present are added.
        /// </summary>
        private void AddMedicinesInPre(System.Collections.Generic.List<MyPrescriptionMedicine> myPrescriptionMedicines)
        {
            // Remove Medicines From Pre which Does not not Exist in List
            List<PrescMedicineUC> medicinePanelFromPreToBeRemovedList = new List<PrescMedicineUC>();
            foreach (MyPrescriptionMedicine medPre in MyPrescription.Meds)
            {
                bool existInMedsPre = false;
                foreach (MyPrescriptionMedicine med in myPrescriptionMedicines)
                {
                    if (medPre.MDMedicine.Barcode == med.MDMedicine.Barcode)
                    {
                        existInMedsPre = true;
                    }
                }

                if (existInMedsPre == false)
                {
                    foreach (PrescMedicineUC medUC in pnlMedicines.Children)
                    {
                        if (medUC.Medicine.MDMedicine.Barcode == medPre.MDMedicine.Barcode)
                        {
                            medicinePanelFromPreToBeRemovedList.Add(medUC);
                        }
                    }
                }
            }

            // Delete Meds
            foreach (PrescMedicineUC myUC in medicinePanelFromPreToBeRemovedList)
            {
                this.prescMedicineControl_MedicineDeleted(myUC, null);
            }

            // Add meds In list
            List<String> medsToCheckGenericListWith = new List<string>();


            // Add maximum to MaxMedOrder, add the others in ExtraMeds prescription
            List<MyPrescriptionMedicine> ExtraMeds = new List<MyPrescriptionMedicine>();

            // Counts existing medicines whose barcode also appears in the incoming list. Example:
            // with a maximum of 3, two kept medicines and three new ones, the first new one is
            // added and the count reaches 3; the other two go to ExtraMeds.
            int medCounter = MyPrescription.Meds.Count(m => myPrescriptionMedicines.Any(x => x.MDMedicine.Barcode == m.MDMedicine.Barcode));
            foreach (MyPrescriptionMedicine med in myPrescriptionMedicines)
            {
                // Medicines already on the prescription are never diverted, even at the limit;
                // they fall through and are skipped because existInMedsPre becomes true.
                if (!MyPrescription.Meds.Any(p => p.MDMedicine.Barcode == med.MDMedicine.Barcode) && medCounter >= (Application.Current as App).MaxMedsPerPrescription)
                {
                    ExtraMeds.Add(med);
                    continue;
                }

                bool existInMedsPre = false;
                foreach (MyPrescriptionMedicine medPre in MyPrescription.Meds)
                {
                    if (medPre.MDMedicine.Barcode == med.MDMedicine.Barcode)
                    {
                        existInMedsPre = true;
                        break;
                    }
                }


                if (existInMedsPre == false)
                {
                    MyPrescription.Meds.Add(med);
                    // Treatment values are recalculated right after each addition, so they reflect
                    // the medicine just added.
                    this.MyPrescription.SetTreatmentValuesAccordingToMeds();
                    PrescMedicineUC myUC = new PrescMedicineUC(med, MyPrescription, PatientInfo);

                    //Medicine's DHPCs
                    if (DocMessages != null)
                    {
                        // DHPC messages and their acknowledgement handler are attached only when
                        // DocMessages has been loaded.
                        Dictionary<MDDHPCMessage, bool> tmpdct = GetMedicineDHPCMessages(myUC.Medicine.MDMedicine.ID);
                        myUC.SetMedicineDHPCMessages(tmpdct);
                        myUC.UpdateDHPCs += UpdateDoctorAckowledgedDHPCMessages;
                    }

                    myUC.PatientAllergyIntolerances = this.PatientAllergyIntolerances; //send patient allergies to medicine
                    
                    myUC.TreatmentProtocolsOfDoctorSpecialty = TreatmentProtocolsOfDoctorSpecialty;
                    // ActiveVisit is dereferenced here, so it must be set before medicines are
                    // added.
                    if (IsEopyyAccordingToActiveSocialInsurance(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value) == false)
                    {
                        myUC.ShowSuggestGenPanel = false;
                    }

                    myUC.MedicineDeleted += prescMedicineControl_MedicineDeleted;
                    // Inserting at index 0 makes the newest medicine appear first in the panel.
                    pnlMedicines.Children.Insert(0, myUC);
                    medCounter++;

                    ContainsMedicines = MyPrescription.Meds.Count > 0;


                    // Just Check VisitSteps that the new medication is coming from
                    if (VisitStepsWrapperList != null)
                    {
                        foreach (VisitStepWrapper stepWrapper in VisitStepsWrapperList)
                        {
                            // Marks as used every visit step whose active substance id and content
                            // match the added medicine.
                            if (stepWrapper.collectionItem.activeSubstance.id == med.ActiveSubstanceId
                                && stepWrapper.collectionItem.content == med.ActiveSubstanceContent)
                            {
                                stepWrapper.Used = true;
                            }
                        }
                    }


                    // Generic medicines, type "G", are queued for the generic-target lookup only
                    // when the active insurance counts as EOPYY.
                    if (med.MDMedicine.MedicineType == "G" && IsEopyyAccordingToActiveSocialInsurance(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value))
                    {
                        // Add to auto click generic
                        medsToCheckGenericListWith.Add(med.MDMedicine.Barcode);
                    }
                }
            }


            if (ExtraMeds.Count > 0)
            {
                // Create a new prescription
                Postman.JsonGeneratedClasses.Prescriptions.JSPrescription jspresc = GetJSPrescriptionFromControls(null,null);
                // A snapshot of the current prescription, taken from the controls, is sent with
                // the overflow medicines; nothing is raised if no handler is attached. Generic
                // overflow medicines are still queued for the lookup below.
                if (CreateNewPrescriptionsRequested != null)
                    CreateNewPrescriptionsRequested(this, new ExtraMedsInPrescriptionEventArgs(jspresc, ExtraMeds));

                foreach (MyPrescriptionMedicine extraMed in ExtraMeds)
                {
                    if (extraMed.MDMedicine.MedicineType == "G" && IsEopyyAccordingToActiveSocialInsurance(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value))
                    {
                        // Add to auto click generic
                        medsToCheckGenericListWith.Add(extraMed.MDMedicine.Barcode);
                    }
                }
            }

            // Find generic to click list
            if (_AddingExtraMedsFlag == false)
            {
                // When _AddingExtraMedsFlag is true, the generic-target lookup is skipped for this
                // call.
                GetGenericTargetByMedicine(medsToCheckGenericListWith);
            }
        }

        /// <summary>
        /// Copies the panels into a new list, so a caller can delete panels while iterating without
        /// touching Children directly. Each child is cast to PrescMedicineUC.
        /// </summary>
        public List<PrescMedicineUC> GetCurrentPrescriptionMedicinePanelList()
        {
            List<PrescMedicineUC> medicinePanels = new List<PrescMedicineUC>();
            foreach (PrescMedicineUC myUC in pnlMedicines.Children)
            {
                medicinePanels.Add(myUC);
            }

            return medicinePanels;
        }

        /// <summary>
        /// Returns, in panel order, the panels whose medicine reports ContainsTreamentProtocol.
        /// </summary>
        private List<PrescMedicineUC> GetTreatmentProtocolMedicinePanels()
        {
            List<PrescMedicineUC> medicineswithTreatmentPanels = new List<PrescMedicineUC>();
            foreach (PrescMedicineUC myUC in pnlMedicines.Children)
            {
                if (myUC.Medicine.ContainsTreamentProtocol)
                {
                    medicineswithTreatmentPanels.Add(myUC);
                }
            }

            return medicineswithTreatmentPanels;
        }

        /// <summary>
        /// Searches in three tiers: first an entry whose start and end dates both exist and cover
        /// prescDate, then an entry with no end date, then any entry with the code. It returns null
        /// only if the code is absent. Example: if the only entries for a code are one that ended
        /// before prescDate and one with no end date, the second tier returns the open-ended one.
        /// </summary>
        public MDICD10 GetOriginalICD10(string icd10Code, DateTime prescDate)
        {
            var icd10list = MDICD10s.Where(mdm =>
                mdm.Code == icd10Code
                && mdm.StartDate != null && mdm.StartDate <= prescDate
                && (mdm.EndDate != null && mdm.EndDate >= prescDate));
            
            var icd10 = icd10list.FirstOrDefault();

            if (icd10 == null)
            {
                icd10list = MDICD10s.Where(mdm =>
                    mdm.Code == icd10Code
                    && (mdm.EndDate == null));
                
                icd10 = icd10list.FirstOrDefault();
            }

            if (icd10 == null)
            {
                icd10list = MDICD10s.Where(mdm =>
                    mdm.Code == icd10Code);
                
                icd10 = icd10list.FirstOrDefault();
            }

            return icd10;
        }

        /// <summary>
        /// Matches on both code and ID. If an exception occurs inside the loop, it is caught and
        /// the result found so far, false unless a match was already hit, is returned.
        /// </summary>
        private bool IsMyICD10Listed(MyICD10 myICD10)
        {
            bool result = false;
            try
            {
                foreach (MyICD10 icd in MyPrescription.ICD10s)
                {
                    if (icd.ModelICD10.Code == myICD10.ModelICD10.Code && icd.ModelICD10.ID == myICD10.ModelICD10.ID)
                    {
                        result = true; break;
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Maps each medicine, in Meds order, to a sync record holding its barcode, dose unit,
        /// retail price and frequency name.
        /// </summary>
        List<MDMedicineDataForSync> getMDMedData()
        {
            List<MDMedicineDataForSync> MDMedicineDataForSync = new List<global::Model.DoctorApi.WSEntities.MDMedicineDataForSync>();
            foreach (var medicine in MyPrescription.Meds)
            {
                var MDMedicineData = new MDMedicineDataForSync();
                MDMedicineData.Barcode = medicine.MDMedicine.Barcode;
                MDMedicineData.DoseUnit = medicine.MDMedicine.DoseUnit;
                MDMedicineData.RetailPrice = medicine.MDMedicine.RetailPrice;
                MDMedicineData.Frequency = medicine.MDMedicineFrequency.Name;
                MDMedicineDataForSync.Add(MDMedicineData);
            }
            return MDMedicineDataForSync;
        }
        #endregion
    }
}
