/*
 * Opens a 1400 by 700 window holding two embedded browser controls, loads one address into each,
 * and releases both browsers when the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using eDoctor.Model;
using System.ComponentModel;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using eDoctor.Repositories;
using Telerik.Windows.Controls.GridView;
using Microsoft.Win32;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using Telerik.Windows.Documents.FormatProviders.Html;
using System.Xml.Serialization;
using System.Windows.Markup;
using Clipboard = System.Windows.Clipboard;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for WebView2DoubleWindow.xaml
    /// </summary>
    public partial class WebView2DoubleWindow : Window {
        public WebView2DoubleWindow(string url1,string url2) {
            InitializeComponent();
            this.Width = 1400;
            this.Height = 700;
            Closing += WebView2DoubleWindow_Closing;
            // Forces a layout pass so both browser controls are measured before their addresses
            // are loaded.
            this.UpdateLayout();
            webView2Uc1.LoadUrl(url1);
            webView2Uc2.LoadUrl(url2);
        }

        /// <summary>
        /// Runs on any close, so each browser's resources are released together with the window.
        /// </summary>
        private void WebView2DoubleWindow_Closing(object sender, CancelEventArgs e) {
            webView2Uc1.DisposeBrowser();
            webView2Uc2.DisposeBrowser();
        }
    }
}
