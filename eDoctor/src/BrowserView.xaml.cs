using System;
using eDoctor.Common;

namespace eDoctor
{
    /// <summary>
    /// A site inside the program's window.
    /// </summary>
    public partial class BrowserView : PageBase
    {
        public BrowserView()
        {
            InitializeComponent();
        }

        public BrowserView(string url)
            : this()
        {
            browser.Navigate(new Uri(url));
        }
    }
}
