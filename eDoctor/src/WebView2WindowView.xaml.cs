/*
 * Window of 1200 by 700 that hosts a browser control and disposes of it when the window starts
 * closing.
 */
using Microsoft.Web.WebView2.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor
{
    /// <summary>
    /// Interaction logic for WebView2WindowView.xaml
    /// </summary>
    public partial class WebView2WindowView : Window
    {
        public eDoctor.Synt.Operations browserEvent { get; set; }
        public WebView2WindowView()
        {
            InitializeComponent();
            this.UpdateLayout();
            this.Height = 700;
            this.Width = 1200;
            Closing += WebView2WindowView_Closing;
        }

        private void WebView2WindowView_Closing(object sender, CancelEventArgs e)
        {
            // Disposing here, on Closing, releases the browser's resources together with the
            // window.
            webView2Uc.DisposeBrowser();
        }
    }
}
