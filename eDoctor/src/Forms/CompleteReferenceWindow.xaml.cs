/*
 * Runs a modal window that closes a reference: the user picks closing ICD-10 and ICPC2 diagnoses,
 * may add a free-text diagnosis, comments and a next-examination date, and then completes the
 * reference. The two Add commands open selection dialogs and reconcile NewICD10s and NewICPC2s
 * with what was picked, and the grid delete buttons remove single rows. CompleteReferenceCommand
 * builds an updated copy of the received JSReference from these collections and controls through
 * GetUpdatedJSReferenceFromControls. It then sends that copy, with the stored credentials and the
 * visit id, to a web-service call. The window binds to itself, and DialogResult becomes true only
 * in ReferencesUpdated and false only on Cancel.
 */
using eDoctor.Common;
using eDoctor.Entities;
using eDoctor.Model;
using eDoctor.ViewModel;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor;
using Postman;
using Postman.JsonGeneratedClasses.References;
using Postman.JsonModels;
using Postman.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls.GridView;
using Utilities;

namespace eDoctor.Forms
{
    public partial class CompleteReferenceWindow : Window, System.ComponentModel.INotifyPropertyChanged, eDoctor.Common.IUpdateReferences
    {
        /// <summary>
        /// The reference as received; GetUpdatedJSReferenceFromControls works on a deep clone of
        /// it, so this object is not modified by the build.
        /// </summary>
        private JSReference _jsReference;
        private PatientInfo _PatientInfo;

        /// <summary>
        /// The full ICD-10 list from the constructor, passed on to the ICD-10 selection dialog.
        /// </summary>
        private IList<MDICD10> MDICD10s;

        /// <summary>
        /// Unlike PatientInfo and the two collections, setting this raises no change notification.
        /// </summary>
        public JSReference jsReference
        {
            get { return _jsReference; }
            set
            {
                _jsReference = value;
            }
        }

        public PatientInfo PatientInfo
        {
            get { return _PatientInfo; }
            set
            {
                _PatientInfo = value;
                RaisePropertyChanged("PatientInfo");
            }
        }

        /// <summary>
        /// Sent with the completed reference under the "activeVisitId" key.
        /// </summary>
        private string activeVisitId;

        /// <summary>
        /// Rows of closing ICD-10 diagnoses shown in the grid; each row wraps a model entry plus a
        /// label that becomes the label that is sent.
        /// </summary>
        private ObservableCollection<MyICD10> _NewICD10s = new ObservableCollection<MyICD10>();
        public ObservableCollection<MyICD10> NewICD10s
        {
            get { return _NewICD10s; }
            set
            {
                _NewICD10s = value;
                RaisePropertyChanged("NewICD10s");
            }
        }

        private ObservableCollection<MyICPC2> _NewICPC2s = new ObservableCollection<MyICPC2>();
        public ObservableCollection<MyICPC2> NewICPC2s
        {
            get { return _NewICPC2s; }
            set
            {
                _NewICPC2s = value;
                RaisePropertyChanged("NewICPC2s");
            }
        }

        private RelayCommand _AddICD10sCommand;
        public RelayCommand AddICD10sCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                return _AddICD10sCommand ?? (_AddICD10sCommand = new RelayCommand(() =>
                {
                    // Add New Rows
                    SelectICD10sWindow selectICD10s = new SelectICD10sWindow(MDICD10s, false, PatientInfo, NewICD10s, this);
                    bool? resultSelectICD10s = selectICD10s.ShowDialog();
                    // Only an OK result changes the rows. Rows whose ID is not among
                    // SelectedICD10s are dropped, and each selected ID with no row gets a new row
                    // labelled with the model Title, while surviving rows keep their current
                    // labels. Example: rows A and B with selection B and C remove A, leave B as it
                    // was and add C.
                    if (resultSelectICD10s.HasValue && resultSelectICD10s.Value == true)
                    {
                        // Removals are collected first and applied afterwards, because removing
                        // from NewICD10s while enumerating it would throw
                        // InvalidOperationException.
                        List<MyICD10> deletedNewICD10s = new List<MyICD10>();
                        foreach (MyICD10 myICD10New in NewICD10s)
                        {
                            bool found = false;
                            foreach (MDICD10 modelICD10 in selectICD10s.SelectedICD10s)
                            {
                                if (myICD10New.ModelICD10.ID == modelICD10.ID)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                deletedNewICD10s.Add(myICD10New);
                            }
                        }
                        foreach (MyICD10 myICD10 in deletedNewICD10s)
                        {
                            NewICD10s.Remove(myICD10);
                        }

                        foreach (MDICD10 modelICD10 in selectICD10s.SelectedICD10s)
                        {
                            // Here found means "not yet in NewICD10s": it starts true and is
                            // cleared on a matching ID, so only IDs without a row reach the add
                            // step.
                            bool found = true;
                            foreach (MyICD10 myICD10New in NewICD10s)
                            {
                                if (modelICD10.ID == myICD10New.ModelICD10.ID)
                                {
                                    found = false;
                                    break;
                                }
                            }
                            if (found)
                            {
                                MyICD10 newMyICD10 = new MyICD10();
                                newMyICD10.Icd10CurrentLabel = modelICD10.Title;
                                newMyICD10.ModelICD10 = modelICD10;
                                NewICD10s.Add(newMyICD10);
                            }
                        }
                    }
                    // Raised even when the dialog was cancelled; the collection instance itself is
                    // not replaced.
                    RaisePropertyChanged("NewICD10s");
                }));
            }
        }

        private RelayCommand _AddICPC2sCommand;
        public RelayCommand AddICPC2sCommand
        {
            get
            {
                return _AddICPC2sCommand ?? (_AddICPC2sCommand = new RelayCommand(() =>
                {
                    // Add New Rows
                    SelectICPC2sWindow selectICPC2s = new SelectICPC2sWindow(this, NewICPC2s);
                    // The ICPC2 dialog receives this window and the current rows but no master
                    // list; on OK the rows are reconciled by ID in the same way as the ICD-10
                    // rows.
                    bool? resultSelectICPC2s = selectICPC2s.ShowDialog();
                    if (resultSelectICPC2s.HasValue && resultSelectICPC2s.Value == true)
                    {
                        List<MyICPC2> deletedNewICPC2s = new List<MyICPC2>();
                        foreach (MyICPC2 myICPC2 in NewICPC2s)
                        {
                            bool found = false;
                            foreach (MDICPC2 modelICPC2 in selectICPC2s.SelectedICPC2s)
                            {
                                if (myICPC2.ModelICPC2.ID == modelICPC2.ID)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                deletedNewICPC2s.Add(myICPC2);
                            }
                        }
                        foreach (MyICPC2 myICPC2 in deletedNewICPC2s)
                        {
                            NewICPC2s.Remove(myICPC2);
                        }

                        foreach (MDICPC2 modelICPC2 in selectICPC2s.SelectedICPC2s)
                        {
                            bool found = true;
                            foreach (MyICPC2 myICPC2 in NewICPC2s)
                            {
                                if (modelICPC2.ID == myICPC2.ModelICPC2.ID)
                                {
                                    found = false;
                                    break;
                                }
                            }
                            if (found)
                            {
                                MyICPC2 newMyICPC2 = new MyICPC2();
                                newMyICPC2.Icpc2CurrentLabel = modelICPC2.Title;
                                newMyICPC2.ModelICPC2 = modelICPC2;
                                NewICPC2s.Add(newMyICPC2);
                            }
                        }
                    }
                    RaisePropertyChanged("NewICPC2s");
                }));
            }
        }

        private RelayCommand _CompleteReferenceCommand;
        public RelayCommand CompleteReferenceCommand
        {
            get
            {
                return _CompleteReferenceCommand ?? (_CompleteReferenceCommand = new RelayCommand(() =>
                {
                    try
                    {

                        if (!CheckData())
                        {
                            return;
                        }

                        // Builds the outgoing reference from the rows and the text and date
                        // controls; see GetUpdatedJSReferenceFromControls.
                        JSReference reference = GetUpdatedJSReferenceFromControls();

                        // The command carries the saved username and password, the
                        // SET_REFERENCE_ANSWER operation and a data map keyed by amka, Reference,
                        // activeVisitId and WSCaller.
                        AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                        cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                        cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                        cmd.wsOperation = AlvarelWS_OPERATION.SET_REFERENCE_ANSWER;
                        cmd.data["amka"] = reference.patientAMKA.value;

                        cmd.data["Reference"] = reference;
                        cmd.data["activeVisitId"] = activeVisitId;
                        // The window passes itself as WSCaller and implements IUpdateReferences,
                        // whose ReferencesUpdated is the only place here that sets DialogResult to
                        // true; this command never closes the window itself.
                        cmd.data["WSCaller"] = this;
                        eDoctor.Common.Utils.callWsForSynt(cmd, null, false, true);

                    }
                    catch (Exception ex)
                    {
                        // Any failure, including an empty template list during the build, goes to
                        // the UIPolicy handler and is shown in an error box, and the window stays
                        // open.
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Σφάλμα κατά την ολοκλήρωση της παραπομπής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }));
            }
        }

        private RelayCommand _CancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand ?? (_CancelCommand = new RelayCommand(() =>
                {
                    // Setting DialogResult closes the modal window and makes ShowDialog return
                    // false.
                    this.DialogResult = false;
                }));
            }
        }

        public CompleteReferenceWindow(string activeVisitId, JSReference jsReference, PatientInfo patientInfo, IList<MDICD10> MDICD10s)
        {
            InitializeComponent();
            // Lets the XAML bind directly to this window's own properties and commands.
            this.DataContext = this;
            this.activeVisitId = activeVisitId;
            this.jsReference = jsReference;
            this.PatientInfo = patientInfo;
            this.MDICD10s = MDICD10s;
        }

        private bool CheckData()
        {
            return true;
        }

        private JSReference GetUpdatedJSReferenceFromControls()
        {
            // The template file supplies prototype elements: the first entry of its
            // referenceReferences, closingIcd10s and closingIcpc2s lists is deep-cloned for every
            // generated item, so each of those lists must be non-empty or the indexing below
            // throws.
            JSReference templateReference = JsonConvert.DeserializeObject<JSReference>(Postman.JsonModels.XMLandJsonUtils.LoadJsonDocument(Postman.Services.Service.referenceJsonModel_FilePathName).ToString());
            JSReference reference = JSReference.DeepClone(jsReference);

            // Three value fields are set to the description text of __NULL__ and five lists are
            // emptied; closingIcd10s and closingIcpc2s are not cleared, so entries the clone
            // already held stay ahead of the appended ones.
            reference.referenceStatusCode.value = Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.__NULL__);
            reference.referenceCustomDiagnosis.value = Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.__NULL__);
            reference.referenceRelatedDiseaseCustomDiagnosis.value = Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.__NULL__);
            reference.icd10s.value.Clear();
            reference.icpc2s.value.Clear();
            reference.relatedDiseaseIcd10s.value.Clear();
            reference.relatedDiseaseIcpc2s.value.Clear();
            reference.referenceReferences.value.Clear();

            Value2 templateReferenceReferencesValue = templateReference.referenceReferences.value[0];
            Value7 templateClosingIcd10sValue = templateReference.closingIcd10s.value[0];
            Value8 templateClosingIcpc2sValue = templateReference.closingIcpc2s.value[0];

            // ICD10s
            int iCount = 0;
            // ICD-10 and ICPC2 items are numbered separately, each starting at 1. With two ICD-10
            // rows and one ICPC2 row, referenceReferences gets the ids closingDiagnosisICD10_1,
            // closingDiagnosisICD10_2 and closingDiagnosisICPC2_1. Each closing entry points back
            // to its item by the same id with a leading #, for example #closingDiagnosisICD10_2.
            int iCountICPC2 = 0;
            foreach (MyICD10 myICD10 in NewICD10s)
            {
                iCount++;
                Value2 itemValue = Value2.DeepClone(templateReferenceReferencesValue);
                itemValue.itemID.value = "closingDiagnosisICD10_" + iCount.ToString();
                // The row's current label is sent, not the model Title.
                itemValue.itemValue.value = myICD10.Icd10CurrentLabel;
                reference.referenceReferences.value.Add(itemValue);

                Value7 closingIcd10sValue = Value7.DeepClone(templateClosingIcd10sValue);
                closingIcd10sValue.icd10Code.value = myICD10.ModelICD10.Code;
                closingIcd10sValue.icd10Label.value = myICD10.Icd10CurrentLabel;
                closingIcd10sValue.icd10ValueRef.value = "#closingDiagnosisICD10_" + iCount.ToString();
                // Every generated closing code entry gets the status "completed".
                closingIcd10sValue.icd10StatusCode.value = "completed";
                reference.closingIcd10s.value.Add(closingIcd10sValue);
            }

            // ICPC2s
            foreach (MyICPC2 myICPC2 in NewICPC2s)
            {
                iCountICPC2++;
                Value2 itemValue = Value2.DeepClone(templateReferenceReferencesValue);
                itemValue.itemID.value = "closingDiagnosisICPC2_" + iCountICPC2.ToString();
                itemValue.itemValue.value = myICPC2.Icpc2CurrentLabel;
                reference.referenceReferences.value.Add(itemValue);

                Value8 closingIcpc2sValue = Value8.DeepClone(templateClosingIcpc2sValue);
                closingIcpc2sValue.icpc2Code.value = myICPC2.ModelICPC2.Code;
                closingIcpc2sValue.icpc2Label.value = myICPC2.Icpc2CurrentLabel;
                closingIcpc2sValue.icpc2ValueRef.value = "#closingDiagnosisICPC2_" + iCountICPC2.ToString();
                closingIcpc2sValue.icpc2StatusCode.value = "completed";
                reference.closingIcpc2s.value.Add(closingIcpc2sValue);
            }


            // Free Text Diagnosis
            if (txtNewDiagnosisFreeText.Text != "")
            {
                // Only non-empty text is added, and whitespace-only text still counts. When the
                // box is empty, closingCustomDiagnosis keeps whatever value the clone held.
                Value2 itemValue1 = Value2.DeepClone(templateReferenceReferencesValue);
                itemValue1.itemID.value = "closingCustomDiagnosis";
                itemValue1.itemValue.value = txtNewDiagnosisFreeText.Text;
                reference.referenceReferences.value.Add(itemValue1);
                reference.closingCustomDiagnosis.value = txtNewDiagnosisFreeText.Text;
            }

            // Comments
            if (txtNewGuidelines.Text != "")
            {
                // As with the free-text diagnosis: empty text adds no item and leaves
                // closingComments as cloned.
                Value2 itemValue2 = Value2.DeepClone(templateReferenceReferencesValue);
                itemValue2.itemID.value = "closingComments";
                itemValue2.itemValue.value = txtNewGuidelines.Text;
                reference.referenceReferences.value.Add(itemValue2);
                reference.closingComments.value = txtNewGuidelines.Text;
            }

            // NextExaminationDateTime
            if (dtNextExamination.SelectedDate.HasValue)
            {
                // Writes eight digits (four-digit year, then zero-padded month and day); with no
                // date picked, the cloned value is kept.
                reference.referenceNextExaminationDateTime.value = string.Format("{0:yyyyMMdd}", dtNextExamination.SelectedDate.Value);
            }

            // Escaping runs on the finished object, after all user text has been placed in it.
            JSReference reference1 = JSEntitiesEscaper.GetEscapedCharactersJSReference(reference);

            return reference1;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// Filled by ReferencesUpdated and kept on public fields, so they are still readable after
        /// the dialog closes.
        /// </summary>
        public List<SearchReferenceOfAnotherDoctor> ReferencesOfAnotherDoctor;
        public List<SearchReferenceOfSameDoctor> ReferencesOfSameDoctor;
        public void ReferencesUpdated(List<SearchReferenceOfAnotherDoctor> ReferencesOfAnotherDoctor, List<SearchReferenceOfSameDoctor> ReferencesOfSameDoctor)
        {
            this.ReferencesOfAnotherDoctor = ReferencesOfAnotherDoctor;
            this.ReferencesOfSameDoctor = ReferencesOfSameDoctor;
            // Setting DialogResult to true closes the dialog; WPF throws InvalidOperationException
            // if the window was not shown with ShowDialog.
            this.DialogResult = true;
        }

        private void DeleteClosingICD10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The delete button sits directly in a grid cell whose DataContext is the row
                // item; if its parent is not a GridViewCell, cell is null, the next line throws
                // and the catch shows the error box.
                GridViewCell cell = ((Telerik.Windows.Controls.RadButton)sender).Parent as GridViewCell;
                if (cell.DataContext is MyICD10)
                {
                    // Removing from the ObservableCollection updates the bound grid at once.
                    this.NewICD10s.Remove((MyICD10)cell.DataContext);
                }
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                System.Windows.MessageBox.Show("Σφάλμα κατά την διαγραφή ICPC2.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteClosingICPC2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same cell lookup as the ICD-10 delete; a non-cell parent ends in the catch.
                GridViewCell cell = ((Telerik.Windows.Controls.RadButton)sender).Parent as GridViewCell;
                if (cell.DataContext is MyICPC2)
                    this.NewICPC2s.Remove((MyICPC2)cell.DataContext);
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                System.Windows.MessageBox.Show("Σφάλμα κατά την διαγραφή ICPC2.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
