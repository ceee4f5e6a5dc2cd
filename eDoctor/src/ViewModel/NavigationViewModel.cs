using System.Windows;
using System.Windows.Navigation;
using GalaSoft.MvvmLight;

namespace eDoctor.ViewModel
{
    /// <summary>
    /// Base class that should be inherited in case there is a need 
    /// to respond to the navigation events.
    /// </summary>
    public class NavigationViewModel : ViewModelBase
    {
        /// <summary>
        /// Does nothing here; derived view models override these hooks to react to the page's
        /// Loaded and Unloaded events.
        /// </summary>
        public virtual void OnPageLoaded(object sender, RoutedEventArgs e)
        {
        }

        public virtual void OnPageUnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the navigation occurs.
        /// </summary>
        public virtual void OnNavigatedTo(object sender, NavigationEventArgs args)
        {
        }
    }
}
