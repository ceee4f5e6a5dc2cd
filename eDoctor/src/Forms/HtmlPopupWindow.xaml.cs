/*
 * Shows one or two web pages side by side in a popup window with an OK button. The caller sets the
 * title and then calls LoadUrl for a single page, which widens the left browser across both grid
 * columns and hides the right one, or LoadDoubleUrl to fill both browsers. When a browser raises
 * LoadCompleted, browser_LoadCompleted makes it visible and turns on automatic scrolling of its
 * HTML body through the MSHTML document interface.
 */
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using mshtml;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace eDoctor.Forms
{
    public partial class HtmlPopupWindow : Window, INotifyPropertyChanged
    {
        public HtmlPopupWindow()
        {
            this.InitializeComponent();
        }

        public void SetTitle(string strTitle)
        {
            Title = strTitle;
        }

        public void LoadUrl(string url)
        {
            try
            {
                // The Uri constructor throws for a malformed or relative address. That error is
                // wrapped in an ApplicationException and handed to the UIPolicy exception policy
                // without a message box, and the layout is left unchanged.
                Uri doText = new Uri(url);
                browser.Source = doText;

                //Αν υπάρχει μόνο το ένα
                browser.SetValue(Grid.ColumnSpanProperty, 2);
                // Collapsing the second browser while the first spans both columns lets the single
                // page use the full width.
                browser2.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                string technicalInfo = "Συνέβη κάποιο λάθος με την ειδοποίηση.";
                ApplicationException policyEx = new ApplicationException(technicalInfo, ex);
                ExceptionPolicy.HandleException(policyEx, "UIPolicy");
            }
        }

        public void LoadDoubleUrl(string url, string url2)
        {
            try
            {
                //Το αριστερό
                Uri doText = new Uri(url);
                browser.Source = doText;

                //Το δεξί
                Uri doText2 = new Uri(url2);
                // A malformed url2 throws here after the left browser already has its source, so
                // the left page still loads. A malformed url leaves both browsers untouched.
                browser2.Source = doText2;
            }
            catch (Exception ex)
            {
                string technicalInfo = "Συνέβη κάποιο λάθος με την ειδοποίηση.";
                ApplicationException policyEx = new ApplicationException(technicalInfo, ex);
                ExceptionPolicy.HandleException(policyEx, "UIPolicy");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                WebBrowser browser = sender as WebBrowser;
                if (browser != null && 
                    browser.Document != null)
                {
                    // The WPF WebBrowser exposes its document as a COM object; casting it to
                    // IHTMLDocument2 gives access to the body element and its style.
                    IHTMLDocument2 doc = (IHTMLDocument2)(sender as WebBrowser).Document;

                    browser.Visibility = Visibility.Visible;

                    IHTMLElement body = doc.body;
                    // With CSS overflow set to auto, scroll bars appear only when the content is
                    // larger than the browser area.
                    body.style.overflow = "auto";
                }
                else
                {
                    browser.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο λάθος με το PopupBrowser.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws InvalidOperationException when the window was opened
                // with Show rather than ShowDialog; the catch then closes the window directly.
                this.DialogResult = true;
            }
            catch
            {
                //if is "modal" false
                this.Close();
            }
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name, but only when at least one handler
        /// is attached.
        /// </summary>
        private void RaisePropertyChanged(string p)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(p));
            }
        }
        #endregion
    }
}
