/*
 * A window hosting a WebBrowser control that shows one of three pages, chosen by the ACTION passed
 * to the constructor. It can show a local terms page, the features page found in the Assets
 * folder, or an HTML page built from WebUI\index.html with caller-supplied JSON strings put in
 * place of placeholders. Buttons that do not apply to the chosen action are collapsed, and the
 * rest set DialogResult or print the loaded document. Every path is built by removing
 * "\eDoctor.exe" from the executing assembly's location. getNewFeatureFileVersioning derives a
 * version string from the same file-name lookup the features page uses.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using mshtml;
using System.Reflection;
using Utilities;
using System.IO;

namespace eDoctor
{
    public partial class BrowserWindow : Window
    {
        /// <summary>
        /// Passed to Utils.retrieveFolderFileNames to find the features page, and removed from that
        /// file's name in getNewFeatureFileVersioning.
        /// </summary>
        public static string NEW_FEATURE_FILE_PREFIX_NAME = "newfeatures.htm";

        public enum ACTION
        {
            NONE,
            SHOW_TERMS_AND_CONDITIONS,
            SHOW_NEW_FEATURE,
            SHOW_WEB_UI
        }

        public BrowserWindow(ACTION action, System.Collections.Generic.Dictionary<string, object> data)
        {
            InitializeComponent();

            // NONE has no branch of its own, so, like any unknown value, it reaches the final
            // throw.
            if (action == ACTION.SHOW_TERMS_AND_CONDITIONS)
            {
                cmdOK.Visibility = System.Windows.Visibility.Collapsed;
                Uri uriTerms = new Uri("file:///" + Assembly.GetExecutingAssembly().Location.Replace(@"\eDoctor.exe", "") + @"\Assets\Easymed v4.htm");
                browser.Navigate(uriTerms);
            }
            else if(action == ACTION.SHOW_NEW_FEATURE)
            {
                cmdCancel.Visibility = System.Windows.Visibility.Collapsed;
                cmdAccept.Visibility = System.Windows.Visibility.Collapsed;

                // Only the first returned name is used. If none is found, the browser stays empty
                // and only the OK button is left visible.
                var retrievedFileNames = Utilities.Utils.retrieveFolderFileNames(Assembly.GetExecutingAssembly().Location.Replace(@"\eDoctor.exe", "") + @"\Assets\", NEW_FEATURE_FILE_PREFIX_NAME);
                if (retrievedFileNames.Count > 0)
                {
                    Uri uriTerms = new Uri("file:///" + Assembly.GetExecutingAssembly().Location.Replace(@"\eDoctor.exe", "") + @"\Assets\" + retrievedFileNames[0]);
                    browser.Navigate(uriTerms);
                }
            }
            else if (action == ACTION.SHOW_WEB_UI)
            {
                cmdOK.Visibility = System.Windows.Visibility.Collapsed;
                cmdCancel.Visibility = System.Windows.Visibility.Collapsed;
                cmdAccept.Visibility = System.Windows.Visibility.Collapsed;
                cmdPrint.Visibility = System.Windows.Visibility.Collapsed;

                // The template is read on every construction, so a missing WebUI\index.html makes
                // the constructor throw.
                string finalHTMLContent = File.ReadAllText(Assembly.GetExecutingAssembly().Location.Replace(@"\eDoctor.exe", "") + @"\WebUI\index.html");
                // Puts the local WebUI folder path into the page, because NavigateToString content
                // has no file location of its own to resolve relative references against.
                finalHTMLContent = finalHTMLContent.Replace("%%jsAbsolutePath%%", Assembly.GetExecutingAssembly().Location.Replace(@"\eDoctor.exe", "") + @"\WebUI");
                // The dictionary keys differ from the placeholders: "jsonData_GetPrescriptionData"
                // fills "%%jsonData_GetPrescription%%", and likewise for referrals. A missing key
                // yields "{}", a value that is not a string makes the cast throw, and data must
                // not be null on this path.
                if (data.ContainsKey("jsonData_GetVisitData"))
                {
                    finalHTMLContent = finalHTMLContent.Replace("%%jsonData_GetVisitData%%", (string)data["jsonData_GetVisitData"]);
                }
                else
                {
                    finalHTMLContent = finalHTMLContent.Replace("%%jsonData_GetVisitData%%", "{}");
                }

                if (data.ContainsKey("jsonData_GetPrescriptionData"))
                {
                    finalHTMLContent = finalHTMLContent.Replace("%%jsonData_GetPrescription%%", (string)data["jsonData_GetPrescriptionData"]);
                }
                else
                {
                    finalHTMLContent = finalHTMLContent.Replace("%%jsonData_GetPrescription%%", "{}");
                }

                if (data.ContainsKey("jsonData_GetReferralData"))
                {
                    finalHTMLContent = finalHTMLContent.Replace("%%jsonData_GetReferral%%", (string)data["jsonData_GetReferralData"]);
                }
                else
                {
                    finalHTMLContent = finalHTMLContent.Replace("%%jsonData_GetReferral%%", "{}");
                }

                browser.NavigateToString(finalHTMLContent);
            }
            else
                throw new ApplicationException("Wrong Action.");
        }

        public static string getNewFeatureFileVersioning()
        {
            var retrievedFileNames = Utilities.Utils.retrieveFolderFileNames(Assembly.GetExecutingAssembly().Location.Replace(@"\eDoctor.exe", "") + @"\Assets\", NEW_FEATURE_FILE_PREFIX_NAME);
            if (retrievedFileNames.Count > 0)
            {
                return retrievedFileNames[0].Replace(NEW_FEATURE_FILE_PREFIX_NAME, "").Replace("v", "").Trim();
            }
            else
                return "0.0.0.0";
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cmdPrint_Click(object sender, RoutedEventArgs e)
        {
            IHTMLDocument2 currentDoc;
            try
            {
                // Works only when the loaded document exposes IHTMLDocument2. Passing true for the
                // UI flag lets the print dialog appear, and any exception ends in a generic error
                // box.
                currentDoc = browser.Document as IHTMLDocument2;
                if (currentDoc != null)
                {
                    currentDoc.execCommand("Print", true, null);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
