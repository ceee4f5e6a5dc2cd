/*
 * Shows a dialog listing a fixed set of exception options as Telerik radio buttons, records which
 * one the user clicks, and closes with a true dialog result on OK. The constructor fills Data with
 * label/code pairs and adds one button per entry to PanelExceptions, each wired to btn_Click.
 * btn_Click maps the clicked label back to its entry and stores its code and label in public
 * fields that the caller reads afterwards.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls;

namespace eDoctor.Forms
{
    /// <summary>
    /// Λογική αλληλεπίδρασης για PromptForUninsuredException.xaml
    /// </summary>
    public partial class PromptForUninsuredException : Window
    {
        /// <summary>
        /// Label/code pairs in display order, also used by btn_Click to map a clicked label back to
        /// its code.
        /// </summary>
        private List<TempExceptionData> Data;

        /// <summary>
        /// Starts as "0", the first entry's code, and changes only when a button is clicked.
        /// </summary>
        public string selectedData = "0";

        /// <summary>
        /// Starts as the first entry's key, so it stays paired with the default selectedData.
        /// </summary>
        public string selectedLabel = "Χωρίς εξαίρεση";

        public PromptForUninsuredException()
        {
            this.InitializeComponent();

            Data = new List<TempExceptionData>();
            Data.Add(new TempExceptionData { key = "Χωρίς εξαίρεση", value = "0" });
            Data.Add(new TempExceptionData { key = "Ασθενής κάτω των 18 ετών", value = "1" });
            Data.Add(new TempExceptionData { key = "Ασθενής με νοητική ή ψυχική  αναπηρία, αυτισμό, σύνδρομο down, διπολική διαταραχή, κατάθλιψη με ψυχωσικά συμπτώματα, εγκεφαλική παράλυση ή βαριές και πολλαπλές αναπηρίες, ακρωτηριασμένος που λαμβάνει το εξωϊδρυματικό επίδομα με ποσοστό αναπηρίας 67% και άνω", value = "2" });
            Data.Add(new TempExceptionData { key = "Ασθενής με πιστοποιημένη αναπηρία από ΚΕΠΑ 80% και άνω, για οποιαδήποτε πάθηση", value = "3" });
            Data.Add(new TempExceptionData { key = "Ασθενής με πάθηση περιλαμβανόμενη στον Κατάλογο Β της ΥΑ Φ.42000/οικ.2555/353/28.2.2012 (ΦΕΚ Β 497/28.2.2012) «Κατάλογος παθήσεων, τα φάρμακα των οποίων χορηγούνται με μειωμένη ή μηδενική συμμετοχή του ασφαλισμένου» ή πάσχων από το σύνδρομο ανοσολογικής ανεπάρκειας (AIDS)", value = "4" });

            foreach (TempExceptionData tb in Data)
            {
                RadRadioButton btn1 = new RadRadioButton
                {
                    FontSize = 14,
                    Margin = new Thickness(30, 10, 30, 5),
                };
                btn1.BorderThickness = new Thickness(0);

                // btn_Click reads this TextBlock's Text, so it must stay identical to the entry's
                // key.
                TextBlock tbBlock = new TextBlock
                {
                    Text = tb.key,
                    TextWrapping = TextWrapping.Wrap,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                btn1.Content = tbBlock;

                btn1.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(btn_Click));
                PanelExceptions.Children.Add(btn1);
            }
        }

        public void btn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RadRadioButton rd = sender as RadRadioButton;
            TextBlock re = rd.Content as TextBlock;
            // The loop has no break, so with duplicate keys the last match wins. For example,
            // clicking the second button sets selectedData to "1".
            foreach (TempExceptionData tb in Data)
            {
                if (tb.key == re.Text)
                {
                    selectedData = tb.value;
                    selectedLabel = tb.key;
                }
            }
        }

        private void cmdOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // When the window is shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
    }

    /// <summary>
    /// Holds the displayed label as key and the code copied to selectedData as value.
    /// </summary>
    public class TempExceptionData
    {
        public string key { get; set; }

        public string value { get; set; }
    }
}
