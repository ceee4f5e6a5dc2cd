/*
 * A dialog that builds one allergy or intolerance entry for the patient held in PatientAMKA, using
 * lookup lists of types, reactions, medicines and active substances passed in by the caller. The
 * user picks a type and either a medicine by commercial name or an active substance; the selection
 * handlers write the choice into MyAllergyIntoleranceItem and recompute whether Add is enabled.
 * Each Add puts an IntoleranceReactionUC into pnlReactions and locks the type until every reaction
 * is removed again. Save validates, copies the reactions into MyAllergyIntoleranceItem, converts
 * it to XML and sends it as a patient-allergies update command. PatientAllergiesUpdated stores the
 * returned allergies and closes the dialog with true, while PatientAllergiesUpdateError only shows
 * its message.
 */
using eDoctor.Common.Controls;
using eDoctor.Entities;
using eDoctor.Model;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesReactions;
using Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesTypes;
using Postman;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AllergyReaction = Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesReactions;
using AllergyTypes = Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesTypes;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for AddPatientIntoleranceWindow.xaml
    /// </summary>
    public partial class AddPatientIntoleranceWindow : Window, INotifyPropertyChanged
    {
        private IList<ListItem> _MDAllergyTypes;

        public IList<ListItem> MDAllergyTypes
        {
            get { return _MDAllergyTypes; }
            set { this._MDAllergyTypes = value; }
        }

        private IList<PageItem> _MDAllergyReactions;

        public IList<PageItem> MDAllergyReactions
        {
            get { return _MDAllergyReactions; }
            set { this._MDAllergyReactions = value; }
        }

        private IList<MDMedicine> _MDMedicines;

        public IList<MDMedicine> MDMedicines
        {
            get { return _MDMedicines; }
            set { this._MDMedicines = value; }
        }

        /// <summary>
        /// Holds one text per entry of MDMedicines, in the same order, shown in acbMedicines;
        /// acbMedicines_SelectionChanged maps a chosen text back to its medicine by rebuilding the
        /// same string.
        /// </summary>
        private IList<string> _MDMedicinesDescs;

        public IList<string> MDMedicinesDescs
        {
            get { return _MDMedicinesDescs; }
            set { this._MDMedicinesDescs = value; }
        }

        private IList<MDActiveSubstance> _MDActiveSubstances;

        public IList<MDActiveSubstance> MDActiveSubstances
        {
            get { return _MDActiveSubstances; }
            set { this._MDActiveSubstances = value; }
        }

        /// <summary>
        /// Created with the window and filled in step by step: the selection handlers set
        /// MDMedicine or MDActiveSubstance, and getAllergyIntoleranceItemFromControls refills
        /// AllergyReactions; CheckData reads its allergyReactionFreeText.
        /// </summary>
        private AllergyIntoleranceItem _MyAllergyIntoleranceItem = new AllergyIntoleranceItem();

        public AllergyIntoleranceItem MyAllergyIntoleranceItem
        {
            get { return _MyAllergyIntoleranceItem; }
            set { this._MyAllergyIntoleranceItem = value; }
        }

        private string _PatientAMKA;

        public string PatientAMKA
        {
            get { return _PatientAMKA; }
            set { this._PatientAMKA = value; }
        }

        /// <summary>
        /// Null until PatientAllergiesUpdated assigns it just before closing with true, so a caller
        /// should read it only after a true dialog result.
        /// </summary>
        public global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies.GetPatientAllergies GetPatientAllergiesUpdated;

        /// <summary>
        /// Unlike the list properties, this one raises a change notice because it changes after the
        /// bindings are live.
        /// </summary>
        private bool _CanChangeAllergyType = true;

        public bool CanChangeAllergyType
        {
            get { return _CanChangeAllergyType; }
            set { _CanChangeAllergyType = value; RaisePropertyChanged("CanChangeAllergyType"); }
        }

        public AddPatientIntoleranceWindow(string strPatientAMKA, IList<ListItem> MDAllergyTypes, IList<global::Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesReactions.PageItem> MDAllergyReactions, IList<MDMedicine> MDMedicines, IList<MDActiveSubstance> MDActiveSubstances)
        {
            this.InitializeComponent();

            PatientAMKA = strPatientAMKA;

            this.MDAllergyTypes = MDAllergyTypes;
            this.MDAllergyReactions = MDAllergyReactions;

            // Example: CommercialName "X", FormCode "TAB", Content "10MG", PackageForm "BT" give
            // "X TAB 10MG BT"; a null part becomes an empty string, leaving a double space. The
            // format must stay identical to the one in acbMedicines_SelectionChanged or matching
            // fails.
            IList<string> MDMedicinesDescs = new List<string>();
            foreach (var item in MDMedicines)
            {
                MDMedicinesDescs.Add(item.CommercialName + " " + item.FormCode + " " + item.Content + " " + item.PackageForm);
            }
            this.MDMedicinesDescs = MDMedicinesDescs;
            this.MDMedicines = MDMedicines;
            this.MDActiveSubstances = MDActiveSubstances;

            // The window is its own DataContext, so the XAML bindings (types, medicine
            // descriptions, substances, free text, CanChangeAllergyType) resolve against the
            // properties of this class. It is set last, as the lists raise no change notice.
            this.DataContext = this;
        }

        #region [ INotifyPropertyChanged Members ]
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        #endregion

        #region [ Button Event Handlers ]

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return false.
            this.DialogResult = false;
        }

        /// <summary>
        /// Validation, collection and sending run in that order; any exception leaves the window
        /// open behind a generic error message, and the window closes with true only when
        /// PatientAllergiesUpdated runs.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (!CheckData())
                {
                    return;
                }

                AllergyIntoleranceItem allergyIntoleranceItem = getAllergyIntoleranceItemFromControls();
                if (allergyIntoleranceItem == null)
                {
                    return;
                }

                AlvarelWS_CMD _AlvarelWS_CMD = new AlvarelWS_CMD();
                // The web service credentials come from the stored settings, not from this window.
                _AlvarelWS_CMD.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                _AlvarelWS_CMD.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                _AlvarelWS_CMD.wsOperation = AlvarelWS_OPERATION.ALVAREL_PATIENT_ALLERGIES_UPDATE;

                _AlvarelWS_CMD.data["amka"] = PatientAMKA;
                // The whole entry, including its reactions, goes to the service as XML in "body";
                // the window itself is stored under "WSCaller".
                _AlvarelWS_CMD.data["body"] = Common.ConvertersFromModelToUIClass.convertEditAllergyItemToXML(allergyIntoleranceItem);
                _AlvarelWS_CMD.data["WSCaller"] = this;

                Common.Utils.callWsForSynt(_AlvarelWS_CMD, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την προσθήκη αλλεργίας-δυσανεξίας-αντένδειξης ασθενούς.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Add does nothing until a type is chosen, since every reaction control is built for
            // one type.
            if (!(cmbAllergyTypes.SelectedItem is ListItem))
            {
                return;
            }

            IntoleranceReactionUC reactionControl = new IntoleranceReactionUC((ListItem)cmbAllergyTypes.SelectedItem, this.MDAllergyReactions);
            reactionControl.IntoleranceReactionDeleted += new EventHandler(reactionControl_IntoleranceReactionDeleted);

            this.pnlReactions.Children.Add(reactionControl);

            // Locking the type through the binding keeps every reaction control in the panel built
            // with the same selected type.
            CanChangeAllergyType = false;
        }

        private void reactionControl_IntoleranceReactionDeleted(object sender, EventArgs e)
        {
            try
            {
                if (sender is IntoleranceReactionUC)
                {
                    IntoleranceReactionUC reactionControl = ((IntoleranceReactionUC)sender);
                    this.pnlReactions.Children.Remove(reactionControl);
                }

                // The type unlocks only when the panel is empty; if the sender is not a reaction
                // control, nothing is removed but the flag is still recomputed.
                CanChangeAllergyType = this.pnlReactions.Children.Count == 0;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure with a warning: at least one reaction,
        /// non-empty free text, then a chosen MDAllergyReaction on each reaction control. Children
        /// that are not reaction controls are skipped.
        /// </summary>
        private bool CheckData()
        {
            if (this.pnlReactions.Children.Count == 0)
            {
                MessageBox.Show("Δεν υπάρχει αλληλεπίδραση", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Only null or "" fail; whitespace-only text passes.
            if (MyAllergyIntoleranceItem.allergyReactionFreeText == null || MyAllergyIntoleranceItem.allergyReactionFreeText == "")
            {
                MessageBox.Show("Το πεδίο \"Προσδιορισμός\" είναι υποχρεωτικό", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            foreach (var item in this.pnlReactions.Children)
            {
                if (item is IntoleranceReactionUC)
                {
                    AllergyReactionItem allergyReactionItem = ((IntoleranceReactionUC)item).GetAllergyReactionItem();
                    if (allergyReactionItem.MDAllergyReaction == null)
                    {
                        MessageBox.Show("Η επιλογή για την \"Περιγραφή\" είναι υποχρεωτική", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    if (allergyReactionItem.MDAllergyReaction == null)
                    {
                        MessageBox.Show("To πεδίο \"Ελεύθερο κείμενο\" είναι υποχρεωτικό", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }

            return true;
        }

        public AllergyIntoleranceItem getAllergyIntoleranceItemFromControls()
        {
            // Clearing first keeps a repeated Save from duplicating reactions: with two controls,
            // a second Save without Clear would send four.
            MyAllergyIntoleranceItem.AllergyReactions.Clear();
            foreach (var item in this.pnlReactions.Children)
            {
                if (item is IntoleranceReactionUC)
                {
                    AllergyReactionItem allergyReactionItem = ((IntoleranceReactionUC)item).GetAllergyReactionItem();
                    MyAllergyIntoleranceItem.AllergyReactions.Add(allergyReactionItem);
                }
            }
            // Always returns the same member instance, so the selections and free text already set
            // on it are part of the result.
            return MyAllergyIntoleranceItem;
        }

        public void PatientAllergiesUpdated(global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies.GetPatientAllergies getPatientAllergies)
        {
            try
            {
                GetPatientAllergiesUpdated = getPatientAllergies;
                // Setting DialogResult throws if the window was not shown as a dialog; that case
                // is caught below and reported.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση των ανεπιθύμητων ενεργειών του ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void PatientAllergiesUpdateError(string strMessage)
        {
            // The window stays open with the window as message owner, so the user can change the
            // entry and save again.
            MessageBox.Show(this, strMessage, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The two radio buttons choose how the medicine is given; clearing the other box's
        /// selection and text keeps only the active search mode filled.
        /// </summary>
        private void rbCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (this.rbCommercialName.IsChecked.Value)
            {
                this.acbActiveSubstances.SelectedItem = null;
                this.acbActiveSubstances.SearchText = "";
            }
            else if (this.rbActiveSubstance.IsChecked.Value)
            {
                this.acbMedicines.SelectedItem = null;
                this.acbMedicines.SearchText = "";
            }

            this.SetAddButtonEnableStatus();
        }

        private void acbActiveSubstances_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Anything that is not an MDActiveSubstance, including null, clears the substance on
            // the entry.
            if (this.acbActiveSubstances.SelectedItem is MDActiveSubstance)
            {
                MyAllergyIntoleranceItem.MDActiveSubstance = (this.acbActiveSubstances.SelectedItem as MDActiveSubstance);
            }
            else
            {
                MyAllergyIntoleranceItem.MDActiveSubstance = null;
            }


            this.SetAddButtonEnableStatus();
        }

        private void acbMedicines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first medicine whose rebuilt description equals the selected text wins; if none
            // matches, MDMedicine keeps its previous value.
            if (this.acbMedicines.SelectedItem is string)
            {
                string sMed = (string)this.acbMedicines.SelectedItem;
                foreach (var item in MDMedicines)
                {
                    string desc = item.CommercialName + " " + item.FormCode + " " + item.Content + " " + item.PackageForm;
                    if (sMed == desc)
                    {
                        MyAllergyIntoleranceItem.MDMedicine = item;
                        break;
                    }
                }
            }
            else
            {
                MyAllergyIntoleranceItem.MDMedicine = null;
            }

            this.SetAddButtonEnableStatus();
        }

        /// <summary>
        /// Enabled only with a type chosen, one mode checked, and a selection in that mode's box.
        /// Example: type chosen, rbCommercialName checked and acbMedicines holding a text gives
        /// true; rbActiveSubstance checked with no substance selected gives false.
        /// </summary>
        public void SetAddButtonEnableStatus()
        {
            if (this.cmbAllergyTypes.SelectedIndex == -1)
            {
                this.btnAdd.IsEnabled = false;
                return;
            }
            if (!this.rbActiveSubstance.IsChecked.Value && !this.rbCommercialName.IsChecked.Value)
            {
                this.btnAdd.IsEnabled = false;
                return;
            }
            if (this.rbCommercialName.IsChecked.Value && this.acbMedicines.SelectedItem != null)
            {
                this.btnAdd.IsEnabled = true;
                return;
            }
            if (this.rbActiveSubstance.IsChecked.Value && this.acbActiveSubstances.SelectedItem != null)
            {
                this.btnAdd.IsEnabled = true;
                return;
            }
            this.btnAdd.IsEnabled = false;
        }

        /// <summary>
        /// A type change alone can toggle Add, so the button state is recomputed here as well.
        /// </summary>
        private void cmbAllergyTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetAddButtonEnableStatus();
        }
    }
}
