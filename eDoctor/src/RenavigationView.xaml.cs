using System;
using System.Windows;
using eDoctor.Common;

namespace eDoctor
{
    /// <summary>
    /// A page passed through on the way to another, so that the other is built anew: once shown,
    /// it goes on to the page it was given (the main page when none).
    /// </summary>
    public partial class RenavigationView : PageBase
    {
        private readonly string target;

        public RenavigationView()
            : this(Pages.HOME)
        {
        }

        public RenavigationView(string target)
        {
            InitializeComponent();
            this.target = target;
            Loaded += (s, e) => NavigationService.Navigate(new Uri(this.target, UriKind.Relative));
        }
    }
}
