/*
 * Code-behind for a page hosting a Telerik tab control. The constructor hands the tab control to
 * the view model and shows the buttons listed in a comma-separated setting. SelectionChanged
 * remembers the last selected MyRadTabItem, and PreviewSelectionChanged reads that tab before the
 * switch: if it holds a PatientControl with a PatientRecordViewModel, the user is asked to
 * confirm, and a cancel stops the switch. Both handlers send exceptions to the "UIPolicy" policy
 * and show an error box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Common.Controls;
using Telerik.Windows.Controls;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using eDoctor.ViewModel;
using eDoctor.Repositories;
using CommonServiceLocator;
using eDoctor.Model;
using eDoctor.Common;

namespace eDoctor 
{
    public partial class WorkingAreaView : PageBase
    {
        IDataContext _context;
        /// <summary>
        /// Stays null until the first MyRadTabItem is selected, so the preview check does nothing
        /// before then.
        /// </summary>
        private MyRadTabItem _lastSelectedTabItem;
        public WorkingAreaView()
        {
            this.InitializeComponent();

            ((WorkingAreaViewModel)this.DataContext).radTabControl = tabControl1;

            _context = ServiceLocator.Current.GetInstance<IDataContext>();

            var setting = new SettingRepository(_context).GetSettingByCode(SettingsCode.PatientTabButtons);
            // Empty entries are dropped, so "btnA,,btnB" yields two names. Names that are not
            // found or are not Buttons are skipped, and other buttons keep their XAML visibility.
            string[] values = setting.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string buttonName in values)
            {
                if (tabControl1.FindName(buttonName) is Button button)
                {
                    button.Visibility = Visibility.Visible;
                }
            }
        }

        private void TabControl1_PreviewSelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            try
            {
                if (_lastSelectedTabItem == null)
                    return;

                // The preview event fires before SelectionChanged updates the field, so this is
                // still the tab being left.
                var item = _lastSelectedTabItem.GetRealContentItem();

                if (item is PatientControl)
                {                  
                    var control = (PatientControl)item;
                    if (control.DataContext is PatientRecordViewModel)
                    {                    
                        var vm = (PatientRecordViewModel)control.DataContext;
                        var confirm = vm.askConfirmationForNotes("Αν φύγετε από την καρτέλα οι αλλαγές στις σημειώσεις ασθενή δε θα αποθηκευτούν. Είστε σίγουρος-η;");
                        // Marking the event handled stops the pending selection, keeping the user
                        // on the patient tab.
                        if (confirm == CONFIRM_REQUIREMENT.ACTION_CANCELLED)
                            e.Handled = true;                       
                    }
                }                
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the selection change goes ahead.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TabControl1_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            try
            {
                // Selecting any other item type leaves the field pointing at the previous tab.
                if (tabControl1.SelectedItem is MyRadTabItem)
                {
                    _lastSelectedTabItem = (MyRadTabItem)tabControl1.SelectedItem;
                }                                                                               
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
