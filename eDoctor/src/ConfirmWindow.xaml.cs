/*
 * Shows a confirmation dialog whose message appears centred in a Telerik rich text box, either
 * imported from HTML or inserted as plain text, with caller-chosen button captions. Yes sets
 * DialogResult to true and No sets it to false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.FormatProviders.Html;

namespace eDoctor
{
    public partial class ConfirmWindow : Window
    {
        public ConfirmWindow(string strQuestion, string strTitle = "Επιβεβαίωση" ,string strNO ="Όχι",string btnYes = "Ναι")
        {
            InitializeComponent();
            // Only a message containing the exact text "<html>" goes through the HTML importer.
            // Anything else is inserted as plain text.
            if (strQuestion.Contains("<html>"))
            {
                this.Title = strTitle;
                HtmlFormatProvider provider = new HtmlFormatProvider();

                provider.ImportSettings = new HtmlImportSettings
                {
                    UseDefaultStylesheetForFontProperties = true,
                    UseHtmlHeadingStyles = false
                };

                rtb.Document = (RadDocument)provider.Import(strQuestion);
            }
            else {
                rtb.Insert(strQuestion);
            }
            // Spacing and centring are applied after either path, so they cover both imported HTML
            // and plain text.
            rtb.Document.ParagraphDefaultSpacingAfter = 0;
            rtb.ChangeTextAlignment(Telerik.Windows.Documents.Layout.RadTextAlignment.Center);
            // Passing null as the No caption hides that button, leaving a single-button message.
            if (strNO != null)
                this.btnNo.Content = strNO;
            else
                this.btnNo.Visibility = Visibility.Collapsed;
            this.btnYes.Content = btnYes;
        }

        private void Button_Click_Yes(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        /// <summary>
        /// Setting false closes the dialog and makes ShowDialog return false.
        /// </summary>
        private void Button_Click_No(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

       
    }
}
