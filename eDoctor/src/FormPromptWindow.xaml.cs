/*
 * Shows a modal form for reviewing and completing prescription fields. The constructor copies the
 * incoming key/value pairs into the text boxes and into fieldValues. OK writes the edited boxes
 * and the combo selections back under fixed keys and sets DialogResult true, while Cancel nulls
 * fieldValues and sets it false. Each combo box fills its own item list when it loads, always
 * starting with a blank entry, so OK reads "" for any combo the user left untouched. Callers read
 * fieldValues after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Postman; 
namespace eDoctor
{

    public partial class FormPromptWindow
    {
        /// <summary>
        /// Holds the result handed back to the caller: a copy of the incoming pairs updated by OK,
        /// or null after Cancel.
        /// </summary>
        public Dictionary<string, string> fieldValues = new Dictionary<string, string>();
        public FormPromptWindow(Dictionary<string, string> formFieldValues)
        {
            InitializeComponent();
            // A null or empty input leaves every box blank and fieldValues empty; OK still fills
            // it with the keys it sets itself.
            if (formFieldValues != null && formFieldValues.Count > 0)
            {
                PublishedFrom.Text = getDictValue(formFieldValues, "publishedFrom");
                PatientSurname.Text = getDictValue(formFieldValues, "username");
                PatientAddress.Text = getDictValue(formFieldValues, "odos_autoFontSize");
                PatientPostCode.Text = getDictValue(formFieldValues, "zipCode");
                PatientTelephone.Text = getDictValue(formFieldValues, "telephone");
                PatientHelathFund.Text = getDictValue(formFieldValues, "tameio"); 

                PatientAM.Text = getDictValue(formFieldValues, "AMA_boxes");
                PatientAMKA.Text = getDictValue(formFieldValues, "AMKA_boxes");
                PatientDateOfBirth.Text = getDictValue(formFieldValues, "bornYear_boxes");

                // Copies every incoming key, including ones no box shows, so OK returns them
                // unchanged alongside the edited ones; Add cannot clash because fieldValues starts
                // empty.
                foreach (var key in formFieldValues.Keys)
                {
                    fieldValues.Add(key, formFieldValues[key]);
                }
            }
        }

        /// <summary>
        /// Returns "" for a missing key, so an absent field shows as an empty box instead of
        /// throwing.
        /// </summary>
        private string getDictValue(Dictionary<string, string> formFieldValues, string key)
        {
            if (formFieldValues.ContainsKey(key))
            {
                return formFieldValues[key];
            }
            return "";
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nulling the dictionary tells the caller that nothing was confirmed, which differs
            // from a confirmed form with empty values.
            this.fieldValues = null;
            this.DialogResult = false;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            fieldValues["publishedFrom"] = PublishedFrom.Text;
            fieldValues["username"] = PatientSurname.Text;
            fieldValues["odos_autoFontSize"] = PatientAddress.Text;
            fieldValues["zipCode"] = PatientPostCode.Text;
            fieldValues["telephone"] = PatientTelephone.Text;
            fieldValues["tameio"] = PatientHelathFund.Text;
             
            fieldValues["AMA_boxes"] = PatientAM.Text;
            fieldValues["AMKA_boxes"] = PatientAMKA.Text;
            fieldValues["bornYear_boxes"] = PatientDateOfBirth.Text;

            // A checked box stores "3" months and an unchecked one stores "1".
            if (threeMonthField.IsChecked.Value)
                fieldValues["numOfMonths"] = "3";
            else
                fieldValues["numOfMonths"] = "1";

            fieldValues["diagnosi_autoFontSize"] = diagnosi.SelectedItem.ToString();

            fieldValues["guide1"] = guide1.SelectedItem.ToString();
            fieldValues["guide2"] = guide2.SelectedItem.ToString();
            fieldValues["guide3"] = guide3.SelectedItem.ToString();

            // Every participation and amount slot is cleared first, so only the slot picked below
            // carries a value and values copied from the input don't linger.
            fieldValues["participation1_0"] = "";
            fieldValues["participation1_25"] = "";
            fieldValues["participation2_0"] = "";
            fieldValues["participation2_25"] = "";
            fieldValues["participation3_0"] = "";
            fieldValues["participation3_25"] = "";

            fieldValues["amount1_1"] = "";

            fieldValues["amount1_2"] = "";
            fieldValues["amount1_3"] = "";
            fieldValues["amount1_4"] = "";
            fieldValues["amount2_1"] = "";
            fieldValues["amount2_2"] = "";
            fieldValues["amount2_3"] = "";
            fieldValues["amount2_4"] = "";
            fieldValues["amount3_1"] = "";
            fieldValues["amount3_2"] = "";
            fieldValues["amount3_3"] = "";
            fieldValues["amount3_4"] = "";


            // The selected value names its own slot: choosing 25 in participation1 sets
            // participation1_25 to "25" while participation1_0 stays ""; the blank first entry
            // skips the write.
            if (this.participation1.SelectedValue.ToString() != "")
                fieldValues["participation1_" + this.participation1.SelectedValue?.ToString()] = this.participation1.SelectedValue.ToString();
            if (this.participation2.SelectedValue.ToString() != "")
                fieldValues["participation2_" + this.participation2.SelectedValue?.ToString()] = this.participation2.SelectedValue.ToString();
            if (this.participation3.SelectedValue.ToString() != "")
                fieldValues["participation3_" + this.participation3.SelectedValue?.ToString()] = this.participation3.SelectedValue.ToString();

            // Amounts use the same scheme: setting amount2 to 3 writes amount2_3 = "3" and leaves
            // amount2_1, amount2_2 and amount2_4 empty.
            if (this.amount1.SelectedValue.ToString() != "")
                fieldValues["amount1_" + this.amount1.SelectedValue?.ToString()] = this.amount1.SelectedValue.ToString();
            if (this.amount2.SelectedValue.ToString() != "")
                fieldValues["amount2_" + this.amount2.SelectedValue?.ToString()] = this.amount2.SelectedValue.ToString();
            if (this.amount3.SelectedValue.ToString() != "")
                fieldValues["amount3_" + this.amount3.SelectedValue?.ToString()] = this.amount3.SelectedValue.ToString();


            this.DialogResult = true;
        }

        /// <summary>
        /// Shared Loaded handler that picks the item list by a substring of the sending combo's
        /// Name; the checks run in order, so a name matching several takes the first matching
        /// branch.
        /// </summary>
        void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            RadComboBox comboBox = sender as RadComboBox;

            List<string> values = new List<string>();
            // This leading blank entry, selected at the end, is what OK treats as no choice.
            values.Add("");

            if (comboBox.Name.Contains("amount"))
            {
                values.Add("1");
                values.Add("2");
                values.Add("3");
                values.Add("4");
            }
            else if (comboBox.Name.Contains("participation"))
            {
                values.Add("0");
                values.Add("25");
            }
            else if (comboBox.Name.Contains("guide"))
            {
                values.Add("Ταινίες μέτρησης Σακχάρου");
                values.Add("Σκαρφιστήρες");
                values.Add("Βελόνες Ινσουλίνης");
            }
            else if (comboBox.Name.Contains("diagnosi"))
            {
                values.Add("Σακχαρώδης Διαβήτης (ΣΔ Ι) - ινσουλινοεξαρτόμενος");
                values.Add("Σακχαρώδης Διαβήτης (ΣΔ Ι) - αντλία έγχυσης ινσουλίνης");

                values.Add("Σακχαρώδης Διαβήτης (ΣΔ ΙΙ) - αντιδιαβητικά δισκία");
                values.Add("Σακχαρώδης Διαβήτης (ΣΔ ΙΙ) - αντιδιαβητικά δισκία και GLP-1");
                values.Add("Σακχαρώδης Διαβήτης (ΣΔ ΙΙ) - υπό διαιτητική αγωγή");
                values.Add("Σακχαρώδης Διαβήτης (ΣΔ ΙΙ) - Ινσουλινοθεραπευόμενος");
                values.Add("Σακχαρώδης Διαβήτης της Κύησης");
            }



            // Selecting index 0 makes the blank entry the default for every combo, including one
            // whose name matches no branch and so holds only that entry.
            comboBox.ItemsSource = values;
            comboBox.SelectedIndex = 0;
        }

    }
}
