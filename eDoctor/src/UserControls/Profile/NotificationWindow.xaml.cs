using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using eDoctor.ViewModel;

namespace eDoctor.UserControls.Profile
{
    /// <summary>
    /// A notice in the lower right corner of the screen: a title and a text, and for the
    /// notifications feed the links to its recent items.
    /// </summary>
    public partial class NotificationWindow : Window
    {
        private readonly bool showRssNotifications;

        public NotificationWindow(bool showRssNotifications)
        {
            InitializeComponent();
            this.showRssNotifications = showRssNotifications;
            Loaded += (s, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth - 10;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight - 10;
            };
        }

        public void setRssNotifications(List<RssSiteData> rssNotifications)
        {
            rssNotificationsList.ItemsSource = rssNotifications;
            rssNotificationsList.Visibility = showRssNotifications && rssNotifications != null && rssNotifications.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
