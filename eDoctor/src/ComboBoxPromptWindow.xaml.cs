/*
 * Shows a modal choice dialog: a Telerik combo box filled from the given list and preselected by a
 * trimmed, case-insensitive match, plus two month check boxes and a repetition selector. The
 * Loaded handler sets the starting state of these controls. The click and selection handlers then
 * keep the two month boxes from both being checked. OK closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for ComboBoxPromptWindow.xaml
    /// </summary>
    public partial class ComboBoxPromptWindow : Window
    {
        private List<string> data;
        private string preSelectedText;
        private bool IsDimini;
        /// <summary>
        /// Only stores the arguments. The combo box is filled later, in its Loaded handler.
        /// </summary>
        public ComboBoxPromptWindow(List<string> comboData, string preSelectedText, bool IsDimini)
        {
            InitializeComponent();
            data = comboData;
            this.preSelectedText = preSelectedText;
            this.IsDimini = IsDimini;
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadComboBox cb = sender as Telerik.Windows.Controls.RadComboBox;
            cb.ItemsSource = data;
            // Linear scan that counts items until one matches. For example, data {"A","B"} with
            // preselection " b" compares "B" with "B", so the loop stops with indexFound at 1.
            int indexFound = 0;
            bool entryFound = false;
            foreach (string s in data)
            {
                if (s.Trim().ToUpper(CultureInfo.InvariantCulture) == preSelectedText.Trim().ToUpper(CultureInfo.InvariantCulture))
                {
                    entryFound = true;
                    break;
                }
                indexFound++;
            }
            if (entryFound)
            {
                cb.SelectedIndex = indexFound;
            }
            else
            {
                // With no match, the first entry is selected rather than leaving the box empty.
                cb.SelectedIndex = 0;
            }

            // This tests the combo box just set, not repetitionField. The first entry enables both
            // month boxes unchecked. Any other entry clears and disables the second month box.
            if (cb.SelectedIndex == 0)
            {
                month1Field.IsEnabled = true;
                month1Field.IsChecked = false;
                month2Field.IsEnabled = true;
                month2Field.IsChecked = false;
                // With IsDimini, the dialog opens in the same state that checking the second month
                // box produces, except that repetitionField's selection is left as it is.
                if (IsDimini)
                {
                    month2Field.IsChecked = true;
                    repetitionField.IsEnabled = false;
                    month1Field.IsChecked = false;
                    month1Field.IsEnabled = false;
                }
            }
            else
            {
                month2Field.IsChecked = false;
                month2Field.IsEnabled = false;

            }
        }

        /// <summary>
        /// Only index 0 lets the second month box be used, and it also resets the first box to
        /// unchecked. Other indexes disable the second box without unchecking it.
        /// </summary>
        private void repetitionField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (repetitionField.SelectedIndex == 0)
            {
                month1Field.IsEnabled = true;
                month1Field.IsChecked = false;
                month2Field.IsEnabled = true;
            }
            else
            {
                month2Field.IsEnabled = false;
            }
        }

        /// <summary>
        /// Checking the first box clears and disables the second. Unchecking it re-enables the
        /// second box.
        /// </summary>
        private void month1Field_Click(object sender, RoutedEventArgs e)
        {
            if (month1Field.IsChecked == true)
            {
                month2Field.IsChecked = false;
                month2Field.IsEnabled = false;
            }
            else
            {
                month2Field.IsChecked = false;
                month2Field.IsEnabled = true;
            }
        }

        private void month2Field_Click(object sender, RoutedEventArgs e)
        {
            if (month2Field.IsChecked == true)
            {
                // If the index actually changes, repetitionField_SelectionChanged runs here and
                // re-enables month1Field, so the lines that disable it must come after this
                // assignment.
                repetitionField.SelectedIndex = 0;
                repetitionField.IsEnabled = false;
                month1Field.IsChecked = false;
                month1Field.IsEnabled = false;
            }
            else
            {
                repetitionField.IsEnabled = true;
                month1Field.IsChecked = false;
                month1Field.IsEnabled = true;
            }
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
