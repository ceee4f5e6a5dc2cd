/*
 * Window that lists the doctor's saved referral packs and lets the user create, delete, reorder
 * and apply them. Each change edits referralPackManager.PackList in place and sends the whole list
 * through CreateUpdateDoctorPacks. That method then reloads the list with RetrieveDoctorPacks and
 * rebinds the list box, so the service's copy is what ends up shown. Reordering happens live while
 * dragging: OnItem_MouseMove starts a drag carrying the ReferralPack, Item_DragOver moves it
 * within PackList and Item_Drop saves the new order. Applying a pack needs an active visit and
 * raises PatientActionRequested once per referral before the window closes.
 */
using eDoctor.Common;
using eDoctor.Common.Controls;
using eDoctor.Forms;
using eDoctor.ViewModel;
using Postman.JsonGeneratedClasses.Referrals;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace eDoctor
{
    public partial class ReferralPacksView : Window
    {
        /// <summary>
        /// Passed to CreateUpdateDoctorPacks, where Rearange suppresses the success message and
        /// every other value shows it.
        /// </summary>
        private enum UpdateReason
        {
            Rearange,
            Delete,
            Create,
            Update
        }
        /// <summary>
        /// Sent with each PatientActionRequested event, with null replaced by an empty string.
        /// </summary>
        public string activeVisitAmka = null;
        public ReferralPackManager _referralPackManager;
        public ReferralPackManager referralPackManager
        {
            get
            {
                return _referralPackManager;
            }
            set
            {
                _referralPackManager = value;
            }
        }
        public event EventHandler<PatientActionEventArgs> PatientActionRequested;
        public ReferralPacksView()
        {
            InitializeComponent();
            referralPackManager = new ReferralPackManager();
            
            // Bindings in the window resolve against this instance, for example the pack manager
            // property.
            this.DataContext = this;
            var app = Application.Current as App;
            WorkingAreaViewModel waViewModel = (WorkingAreaViewModel)app.WorkingAreaView.DataContext;

            //create pack button is disabled only when there are no selected tabs at all or currently open tab is not of type (ReferralControl or UCReferralHL7 ).
            all_Tabs_btn.IsEnabled = false;
            // Both buttons start disabled; the loop enables the all-tabs button if any open tab
            // holds referral content, and the selected-tab button only if that referral tab is
            // also the selected one.
            selected_Tab_btn.IsEnabled = false;
            foreach (MyRadTabItem radTab in waViewModel.radTabControl.Items)
            {
                
                if (radTab.GetRealContentItem() is UCReferralHL7 || radTab.GetRealContentItem() is ReferralControl)
                {
                    all_Tabs_btn.IsEnabled = true;
                    if (radTab.IsSelected)
                    {
                        selected_Tab_btn.IsEnabled = true;
                    }
                }
            }


            RetrieveDoctorPacks();
        }
        
        
        /// <summary>
        /// Loads the doctor's packs from the service, authenticating with Base64 of
        /// "username:password" plus a hash of the username, then rebinds the list.
        /// </summary>
        private void RetrieveDoctorPacks() {
            try
            {
                string username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                string password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                string error_message;
                List<ReferralPack> packs = EasyDoctorDataManager.GetReferralPacks(out error_message,
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ':' + password)),
                    Utilities.Utils.createHash(username));
                // A null result keeps the current PackList, but the list is still rebound.
                if (packs != null)
                {
                    referralPackManager.PackList = packs;
                }
                RefreshList();
                
            }
            catch (Exception)
            {
                // Any failure while loading closes the window instead of showing a partial list.
                this.Close();
            }
        }

        /// <summary>
        /// Sends the whole PackList, then reloads it from the service so the view shows what was
        /// stored. A false result shows error_message instead of the success message.
        /// </summary>
        private void CreateUpdateDoctorPacks(UpdateReason reason = UpdateReason.Update)
        {
            string username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            string password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            string error_message;
            bool results = EasyDoctorDataManager.CreateOrUpdatePacks(out error_message,
                Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ':' + password)),
                Utilities.Utils.createHash(username), referralPackManager.PackList);
            // A failed save shows the service's message, or an empty one if none came back.
            if (!results)
            {
                MessageBox.Show(error_message ?? "", "Σφάλμα");
            }
            else if (reason != UpdateReason.Rearange)
            {
                MessageBox.Show("Επιτυχής ενημέρωση πακέτων ", "ΕΝΗΜΕΡΩΣΗ");
            }
            // Runs whether or not the save succeeded, so after a failure the view shows what the
            // service returns rather than the unsaved local edits.
            RetrieveDoctorPacks();
        }
        /// <summary>
        /// Rebinds ItemsSource through an empty list first, because assigning the same PackList
        /// instance again would not make the ListBox reload its rows.
        /// </summary>
        public void RefreshList()
        {
            ReferralListBox.ItemsSource = new List<object>();
            ReferralListBox.ItemsSource = referralPackManager.PackList;
        }

        
        /// <summary>
        /// Shows every examination title from all referrals in the clicked pack, one per line with
        /// a leading dash.
        /// </summary>
        private void infoBtn_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;    
            // The clicked button's DataContext is the ReferralPack of its row.
            ReferralPack rp = (sender as FrameworkElement).DataContext as ReferralPack;
            List<string> examList = new List<string>();
            foreach (JSReferral g in rp.ReferralList) 
            {
                foreach (Value2 e2 in g.exams.value) {
                    examList.Add("-" + e2.examinationTitle.value);
                }
            }
            string MyExams = string.Join(Environment.NewLine, examList.ToArray());
            MessageBox.Show(MyExams, "ΛΙΣΤΑ ΕΞΕΤΑΣΕΩΝ :  " + rp.Title);
        }

        /// <summary>
        /// Applies the clicked pack to the current visit; the visit must exist and have status
        /// "active", otherwise the window shows an error and closes.
        /// </summary>
        private void useBtnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var app = Application.Current as App;
                WorkingAreaViewModel waViewModel = (WorkingAreaViewModel)app.WorkingAreaView.DataContext;
                if (waViewModel.ActiveVisit == null || waViewModel.ActiveVisit.visitStatusCode.value != "active")
                {
                    MessageBox.Show(
                               "Απαιτείται η ύπαρξη ενεργής επίσκεψης για την χρήση πακέτου παραπεμπτικών ",
                               "Σφάλμα");
                    this.Close();
                    return;
                }
                
                e.Handled = true;
                // Disables the window so no second pack can be applied while the events are
                // raised.
                IsEnabled = false;
                ReferralPack rp = (sender as FrameworkElement).DataContext as ReferralPack;
                // Raises one USE_REFERRAL_PACK event per referral in the pack, each carrying that
                // referral and the pack ID; with no subscribers nothing is sent, but the window
                // still closes.
                foreach (JSReferral g in rp.ReferralList)
                {
                    if (PatientActionRequested != null)
                    {
                        PatientActionRequested(this, new PatientActionEventArgs(activeVisitAmka ?? "", PatientOperation.USE_REFERRAL_PACK, null, g, null, rp.ID));
                    }

                }
                this.Close();
            }
            catch (Exception ex)
            {
                // Any error while applying closes the window.
                this.Close();
            }
        }

        /// <summary>
        /// Removes the pack locally, then saves the remaining list; the service keeps the whole
        /// list it is sent, so the removal persists through that save.
        /// </summary>
        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            IsEnabled = false;
            ReferralPack rp = (sender as FrameworkElement).DataContext as ReferralPack;
            referralPackManager.PackList.Remove(rp);
            // Redraws the rows at once, before the service round trip finishes.
            ReferralListBox.Items.Refresh();
            CreateUpdateDoctorPacks(UpdateReason.Update);

            IsEnabled = true;
        }

        /// <summary>
        /// Creates a pack from the selected tabs only, after the naming dialog is confirmed;
        /// cancelling leaves the list unchanged and re-enables the window.
        /// </summary>
        private void createCurrentBtn(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.IsEnabled = false;

            ReferralPackNamingPompt namingPromt = new ReferralPackNamingPompt();
            bool? dlgResults = namingPromt.ShowDialog();
            if (dlgResults == true)
            {
                var app = Application.Current as App;
                WorkingAreaViewModel waViewModel = (WorkingAreaViewModel)app.WorkingAreaView.DataContext;
                List<MyRadTabItem> myTabItems = new List<MyRadTabItem>();
                foreach (MyRadTabItem radTab in waViewModel.radTabControl.Items)
                {
                    if (radTab.IsSelected)
                    {
                        myTabItems.Add(radTab);
                    }
                }

                // Name and description come from the dialog's text boxes; the pack is added to
                // PackList and then saved with the whole list.
                referralPackManager.CreateNewReferralPack(namingPromt.TB_packName.Text, namingPromt.TB_packDescription.Text, myTabItems);
                CreateUpdateDoctorPacks();

            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// Same as the selected-tab version, but passes every open tab to CreateNewReferralPack.
        /// </summary>
        private void createAllBtn(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.IsEnabled = false;

            ReferralPackNamingPompt namingPromt = new ReferralPackNamingPompt();
            bool? dlgResults = namingPromt.ShowDialog();
            if (dlgResults == true)
            {
                var app = Application.Current as App;
                WorkingAreaViewModel waViewModel = (WorkingAreaViewModel)app.WorkingAreaView.DataContext;
                List<MyRadTabItem> myTabItems = new List<MyRadTabItem>();
                foreach (MyRadTabItem radTab in waViewModel.radTabControl.Items)
                {
                    myTabItems.Add(radTab);
                }

                referralPackManager.CreateNewReferralPack(namingPromt.TB_packName.Text, namingPromt.TB_packDescription.Text, myTabItems);
                CreateUpdateDoctorPacks();
            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// A double-click on a row applies the pack exactly as the use button does; single clicks
        /// are ignored.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    var app = Application.Current as App;
                    WorkingAreaViewModel waViewModel = (WorkingAreaViewModel)app.WorkingAreaView.DataContext;
                    if (waViewModel.ActiveVisit == null || waViewModel.ActiveVisit.visitStatusCode.value != "active")
                    {
                        MessageBox.Show(
                                   "Απαιτείται η ύπαρξη ενεργής επίσκεψης για την χρήση πακέτου παραπεμπτικών ",
                                   "Σφάλμα");
                        this.Close();
                        return;
                    }

                    e.Handled = true;
                    IsEnabled = false;
                    ReferralPack rp = (sender as FrameworkElement).DataContext as ReferralPack;
                    foreach (JSReferral g in rp.ReferralList)
                    {
                        if (PatientActionRequested != null)
                        {
                            PatientActionRequested(this, new PatientActionEventArgs(activeVisitAmka ?? "", PatientOperation.USE_REFERRAL_PACK, null, g, null, rp.ID));
                        }
                        
                    }
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                this.Close();
            }
        }

        /* Drop event handlers */
        private void Item_Drop(object sender, DragEventArgs e)
        {
            // The order was already changed in PackList during DragOver, so dropping only saves
            // it; Rearange skips the success message.
            CreateUpdateDoctorPacks(UpdateReason.Rearange);
            
        }
        /// <summary>
        /// Moves the dragged pack to the hovered row's position in PackList on each DragOver event,
        /// so the list reorders while the pointer moves. Indices come from the list box items,
        /// which match PackList because RefreshList binds the box directly to it.
        /// </summary>
        private void Item_DragOver(object sender, DragEventArgs e)
        {
            ReferralPack sourceItem = e.Data.GetData(typeof(ReferralPack)) as ReferralPack;
            if (sender is ListBoxItem && sourceItem != null)
            {
                ReferralPack targetItem = ((ListBoxItem)sender).DataContext as ReferralPack;

                int sourceIndex = ReferralListBox.Items.IndexOf(sourceItem);
                int targetIndex = ReferralListBox.Items.IndexOf(targetItem);

                // Moving down inserts after the target before removing the original. Example:
                // [A,B,C,D], dragging A (0) over C (2) inserts at 3 to give [A,B,C,A,D], then
                // removes index 0 to give [B,C,A,D].
                if (sourceIndex < targetIndex)
                {
                    this.referralPackManager.PackList.Insert(targetIndex + 1, sourceItem);
                    //now remove . 
                    this.referralPackManager.PackList.RemoveAt(sourceIndex);
                }
                else
                {
                    // Moving up inserts before the target, which shifts the original one place
                    // right, so it is removed at sourceIndex + 1. Example: dragging D (3) over B
                    // (1) in [A,B,C,D] inserts at 1 to give [A,D,B,C,D], then removes index 4 to
                    // give [A,D,B,C]. When source equals target, the insert and remove cancel out.
                    int remIdx = sourceIndex + 1;
                    if (this.referralPackManager.PackList.Count + 1 > remIdx)
                    {
                        this.referralPackManager.PackList.Insert(targetIndex, sourceItem);
                        //now remove 
                        this.referralPackManager.PackList.RemoveAt(remIdx);
                    }
                }
                //list box is on manual update , refresh list from viewModel
                RefreshList();
            }
        }

        /* Helper to search down the VisualTree */
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                return element;
            }
            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                {
                    break;
                }
            }

            return foundElement;
        }

        /// <summary>
        /// for debug purouses only 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisplayDataContext(object sender, RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource is System.Windows.Controls.Button)
                {
                    System.Windows.Controls.Button btn = e.OriginalSource as System.Windows.Controls.Button;
                    if (btn.DataContext is int)
                    {
                        int rowIx = (int)btn.DataContext;
                    }
                }

            }
            catch { }
        }

        /// <summary>
        /// The dragged data is the row's ReferralPack, which Item_DragOver reads back with
        /// GetData(typeof(ReferralPack)).
        /// </summary>
        private void OnItem_MouseMove(object sender, MouseEventArgs e)
        {
            //drag drop operation only starts when we move with left mouse pressed
            if ((e.LeftButton == MouseButtonState.Pressed) && (sender is TextBlock))
            {
                TextBlock item = sender as TextBlock;
                /* 
                 * DragDrop.DoDragDrop returns after the whole drag-
                 * drop operation has completed.
                 * 
                 * The second argument specifies what the user is
                 * dragging. We can retrieve this data by inspecting
                 * e.Data.GetData in an event handler for DragEnter,
                 * DragOver and Drop.
                 * 
                 * The third argument specifies what we'd _like_
                 * to happen.
                 */
                //make sure to drag the whole item (container ) , not a specific element placed in  here that you need datacontext from 
                DragDrop.DoDragDrop(item, item.DataContext, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Auto-scrolls the list while dragging: within 30 units of its top edge it scrolls up by
        /// 15, and within 30 of its bottom edge it scrolls down by 15. Example: with a height of
        /// 400, a pointer at 10 scrolls up and a pointer at 380 scrolls down.
        /// </summary>
        private void OnContainerPreviewDragOver(object sender, DragEventArgs e)
        {
            //this is the container handling scrolling 
            FrameworkElement container = sender as FrameworkElement;
            if (container == null) { return; }
            // The list box's own ScrollViewer is found in its template; without one nothing
            // scrolls.
            ScrollViewer ScrollViewer = GetDescendantByType(ReferralListBox, typeof(ScrollViewer)) as ScrollViewer;
            if (ScrollViewer == null) { return; }

            double mousePos = e.GetPosition(ReferralListBox).Y;
            double diff = 15;
            double listHeight = ReferralListBox.ActualHeight;

            if ((mousePos < ReferralListBox.ActualHeight) && (mousePos < 30))
                ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - diff);
            else if ((mousePos > ReferralListBox.ActualHeight - 30))
                ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + diff);
        }

        
    }
}
