/*
 * Shows a modal dialog for choosing what to synchronise and over which days, either as a count of
 * days back from today or as an explicit From/To date range. The caller can preset the range
 * through the constructor, and the radio-button handler switches which inputs are editable. OK
 * validates the active mode and sets DialogResult to true only when the input passes. A SyncStyle
 * list, built on first read, feeds the style combo box, and converOldSyncTypeToNew turns the
 * selected entry into a web-service operation.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Globalization;
using eDoctor.Common;
using Postman;
using Utilities;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic forSyncDaysPromptWindow.xaml
    /// </summary>
    public partial class SyncDaysPromptWindow : Window
    {
        /// <summary>
        /// One sync choice, pairing display text and a description with the SyncType that
        /// converOldSyncTypeToNew maps to an operation.
        /// </summary>
        public class SyncStyle
        {
            public SyncStyle(string content, string description, SyncType action)
            {
                this.Text = content;
                this.Description = description;
                this.Action = action;

            }
            public string Text
            {
                get;
                set;
            }

            public string Description
            {
                get;
                set;
            }

            public SyncType Action
            {
                get;
                set;
            }

        }

        ObservableCollection<SyncStyle> syncStyles = null;
        /// <summary>
        /// Builds the list through initSyncStyles on the first read, then returns that same
        /// collection on every later read.
        /// </summary>
        public ObservableCollection<SyncStyle> SyncStyles
        {
            get
            {
                if (syncStyles == null)
                {
                    initSyncStyles();
                }

                return syncStyles;
            }
        }

        /// <summary>
        /// Passing either date starts the dialog in range mode. A missing half of the pair defaults
        /// to today, so passing only dtFrom leaves the To picker at today.
        /// </summary>
        public SyncDaysPromptWindow(DateTime? dtFrom = null, DateTime? dtTo = null)
        {
            this.InitializeComponent();

            // One CultureInfo instance is assigned to both pickers, and its short date pattern is
            // set to day/month/year.
            CultureInfo ci = new CultureInfo("el-GR");
            this.FromDateTimePicker.SelectedDate = dtFrom == null ? DateTime.Today : (DateTime)dtFrom;
            this.FromDateTimePicker.Culture = ci;
            this.FromDateTimePicker.Culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            this.ToDateTimePicker.SelectedDate = dtTo == null ? DateTime.Today : (DateTime)dtTo;
            this.ToDateTimePicker.Culture = ci;
            this.ToDateTimePicker.Culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            // The days box starts at "1" in both modes.
            this.DaysBackFromTodayTextBox.Text = "1";

            if (dtFrom != null || dtTo != null)
            {
                this.rbt2.IsChecked = true;
                this.txtWatchSyncInfo.Visibility = Visibility.Visible;
            }
            else
            {
                FromDateTimePicker.IsEnabled = false;
                ToDateTimePicker.IsEnabled = false;
            }

        }

        /// <summary>
        /// Reads which radio button is now checked. Days mode resets both pickers to today,
        /// disables them and restores "1". Range mode clears the days box, makes it read-only and
        /// enables the pickers.
        /// </summary>
        private void rbt_Unchecked_handler(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbt1.IsChecked == true)
                {
                    FromDateTimePicker.SelectedDate = DateTime.Today;
                    ToDateTimePicker.SelectedDate = DateTime.Today;

                    FromDateTimePicker.IsEnabled = false;
                    ToDateTimePicker.IsEnabled = false;
                    DaysBackFromTodayTextBox.Text = "1";
                    DaysBackFromTodayTextBox.IsReadOnly = false;
                }
                else if (rbt2.IsChecked == true)
                {
                    DaysBackFromTodayTextBox.Text = "";
                    DaysBackFromTodayTextBox.IsReadOnly = true;
                    FromDateTimePicker.IsEnabled = true;
                    ToDateTimePicker.IsEnabled = true;
                }

            }
            catch (Exception e1)
            {
                // call exception manager with the exception
                ExceptionPolicy.HandleException(e1, "UIPolicy");
            }

        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Each failed check shows a message and returns, leaving the dialog open. If neither radio
        /// button is checked, it closes with true without any check.
        /// </summary>
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            int cnt = 0;

            if (rbt1.IsChecked == true)
            {
                // Rejects empty text, "0", non-integers and negatives, so "-2" and "abc" stop here
                // while "3" sets cnt to 3.
                if (this.DaysBackFromTodayTextBox.Text == "" || this.DaysBackFromTodayTextBox.Text == "0" || !int.TryParse(this.DaysBackFromTodayTextBox.Text, out cnt) || cnt <= 0)
                {
                    MessageBox.Show("Πρέπει να δώσετε έναν αριθμό, μεγαλύτερο του 0.");
                    return;
                }

                // With "3", targetDt is now minus three days, and it is compared by date only
                // against a fixed earliest date.
                DateTime targetDt = DateTime.Now.AddDays(-long.Parse(DaysBackFromTodayTextBox.Text));
                DateTime oldestDt = Utilities.Utils.ConvertStringToDate("14/01/2013", "dd/MM/yyyy").Value;

                if (targetDt.Date.CompareTo(oldestDt) < 0)
                {
                    TimeSpan timeSpan = DateTime.Now - oldestDt;
                    // The message gives the largest allowed count, the whole days between now and
                    // that earliest date.
                    MessageBox.Show("Συγχρονισμός μέχρι 14/01/2013.\nΠρέπει να δώσετε έναν αριθμό, μέχρι το " + timeSpan.Days.ToString());
                    return;
                }
            }
            else if (rbt2.IsChecked == true)
            {
                if (this.FromDateTimePicker.SelectedDate == null || this.ToDateTimePicker.SelectedDate == null)
                {
                    MessageBox.Show("Πρέπει να δώσετε πραγματικές ημερομηνίες.");
                    return;
                }

                // Equal dates pass, so a single-day range is allowed.
                if (this.FromDateTimePicker.SelectedDate > this.ToDateTimePicker.SelectedDate)
                {
                    MessageBox.Show("Πρέπει να δώσετε Ημερ/νια απο <= Ημερ/νια έως.");
                    return;
                }
            }

            this.DialogResult = true;
        }

        private void initSyncStyles()
        {
            syncStyles = new ObservableCollection<SyncStyle>();

            syncStyles.Add(new SyncStyle("Επισκέψεις", "(Συγχρονισμός: Επισκέψεων/Συνταγών/Παραπεμπτικών)", SyncType.FULL));
            syncStyles.Add(new SyncStyle("Συνταγές", "(Συγχρονισμός: Συνταγών)", SyncType.PRES_ONLY));
        }

        public AlvarelWS_OPERATION converOldSyncTypeToNew()
        {
            // Requires a SyncStyle to be selected in the combo box. With no selection, the cast
            // yields null and reading Action throws.
            SyncType oldSt = ((SyncDaysPromptWindow.SyncStyle)(this.syncStyleComboBox.SelectedItem)).Action;
            // Any action other than PRES_ONLY, including FULL, maps to Synch_VISIT.
            AlvarelWS_OPERATION newSt = AlvarelWS_OPERATION.Synch_VISIT;

            if (oldSt == SyncType.PRES_ONLY)
                newSt = AlvarelWS_OPERATION.Synch_PRESC;

            return newSt;
        }

    }
}
