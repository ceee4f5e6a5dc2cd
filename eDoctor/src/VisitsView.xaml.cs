/*
 * Code-behind for a visits page: the constructor loads a small banner for the licensed customer if
 * none is loaded, the register button sends the selected visits to a RegisterDapy page, and each
 * loaded grid row is coloured by its HasInvalidDistanceFromNextXreosimi flag.
 */
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls.GridView;
using eDoctor.Common.Controls;

namespace eDoctor
{
    public partial class VisitsView : eDoctor.Common.PageBase
    {
        public VisitsView()
        {
            InitializeComponent();

            if (!BannerControl.Isloaded())
                BannerControl.LoadBanner(App.license.CustomerID, BANNER_TYPE.SMALL);
        }

        /// <summary>
        /// The selected visits are registered through the portal's visit form (RegisterDapy), in
        /// the order of their dates.
        /// </summary>
        private void RegisterDapy_Click(object sender, RoutedEventArgs e)
        {
            // OfType drops selected items that are not VisitExt; the rest are unwrapped to V and
            // sorted by VisitDate.
            var visits = gvVisits.SelectedItems.OfType<VisitsViewModel.VisitExt>().Select(vxt => vxt.V).OrderBy(v => v.VisitDate).ToList();
            // With nothing selected, a warning is shown and no navigation happens.
            if (visits.Count == 0)
            {
                MessageBox.Show("Πρέπει να επιλέξετε κάποια επίσκεψη για καταχώρηση.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            NavigationService.Navigate(new RegisterDapy(visits));
        }

        private void gvVisits_RowLoaded(object sender, RowLoadedEventArgs e)
        {
            try
            {

                if (!(e.Row is Telerik.Windows.Controls.GridView.GridViewRow))
                    return;

                VisitsViewModel.VisitExt vm = (VisitsViewModel.VisitExt)e.Row.Item;

                if (vm.HasInvalidDistanceFromNextXreosimi)
                {
                    // Flagged visits dated today get Red; other flagged visits get IndianRed.
                    if (vm.IsTodaysVisit())
                        e.Row.Foreground = System.Windows.Media.Brushes.Red;
                    else
                        e.Row.Foreground = System.Windows.Media.Brushes.IndianRed;

                }
                else
                {
                    e.Row.Foreground = System.Windows.Media.Brushes.Black;
                }

            }
            catch (Exception exc)
            {
                // Any exception, such as a failed VisitExt cast, is passed to the "UIPolicy"
                // policy.
                ExceptionPolicy.HandleException(exc, "UIPolicy");
            }

        }
    }
}
