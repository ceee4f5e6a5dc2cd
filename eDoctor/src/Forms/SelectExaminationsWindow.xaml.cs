/*
 * Runs a modal dialog in which the user picks examinations from a master list for one patient, and
 * returns the picks in SelectedExaminations. The constructor stores its inputs and loads favourite
 * examination IDs from a web service, but only in favourites mode. It then calls
 * populateMDExaminationsGrid, which opens a data context and reads popularity counts, the active
 * categories and the patient's 10 latest referral examinations. From these it builds one
 * CheckingExamination per visible examination, preselecting those already in currentExaminations.
 * The window is its own DataContext, so the grid binds to Examinations; SearchByFilter adds grid
 * filters and setBackGroundForRow colours rows by state. Check handlers keep Quantity in step with
 * the check flag, and Save copies the checked items and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using eDoctor.Common;
using eDoctor.Entities;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for SelectExaminationsWindow.xaml
    /// </summary>
    public partial class SelectExaminationsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created and disposed within populateMDExaminationsGrid; null before and after that call.
        /// </summary>
        private IDataContext _context;

        /// <summary>
        /// Filled only when ShowOnlyFavorites is true at construction. Entries are compared with
        /// examination.ID.ToString(), and duplicates are kept.
        /// </summary>
        private List<string> FavoriteExaminationIDs = new List<string>();

        /// <summary>
        /// Static, so it is shared by every instance. Only the KeyDownCommand path takes it; the
        /// TextChanged, radio and checkbox handlers call SearchByFilter without it.
        /// </summary>
        private static readonly object lockSearch = new object();

        private bool _ShowOnlyFavorites;

        /// <summary>
        /// Must be set before FillFavoriteExaminationsFromEPrescription runs, because that method
        /// returns early when this is false. Changing it later does not reload favourites or
        /// rebuild the list, though row colouring and the collection view filter read it on every
        /// call.
        /// </summary>
        public bool ShowOnlyFavorites
        {
            get { return _ShowOnlyFavorites; }
            set
            {
                _ShowOnlyFavorites = value;
                RaisePropertyChanged("ShowOnlyFavorites");
            }
        }

        private PatientInfo _PatientInfo;

        private MDExamCategory _MDExamCategorySelected;

        /// <summary>
        /// A null value means examinations of all categories are listed. There is no change
        /// notification, so bindings will not see later assignments.
        /// </summary>
        public MDExamCategory MDExamCategorySelected
        {
            get { return _MDExamCategorySelected; }
            set { _MDExamCategorySelected = value; }
        }

        private MDExamCategory _MDExamCategory;

        public MDExamCategory MDExamCategory
        {
            get { return _MDExamCategory; }
            set { _MDExamCategory = value; }
        }

        private IList<MDExamCategory> _MDExamCategories;

        /// <summary>
        /// The constructor argument is overwritten in populateMDExaminationsGrid by the active,
        /// sorted categories read from the database.
        /// </summary>
        public IList<MDExamCategory> MDExamCategories
        {
            get { return _MDExamCategories; }
            set
            {
                _MDExamCategories = value;
                RaisePropertyChanged("MDExamCategories");
            }
        }

        private IList<MDExamination> _MDExaminations;

        /// <summary>
        /// Read once by populateMDExaminationsGrid; it raises no change notification.
        /// </summary>
        public IList<MDExamination> MDExaminations
        {
            get { return _MDExaminations; }
            set { _MDExaminations = value; }
        }

        private List<CheckingExamination> _Examinations;

        /// <summary>
        /// Notifies only when the whole list is replaced; adding to or removing from the list
        /// itself raises nothing.
        /// </summary>
        public List<CheckingExamination> Examinations
        {
            get { return _Examinations; }
            set
            {
                _Examinations = value;
                RaisePropertyChanged("Examinations");
            }
        }

        /// <summary>
        /// Empty until Save succeeds; then it holds the checked items in the order of Examinations.
        /// </summary>
        public List<CheckingExamination> SelectedExaminations = new List<CheckingExamination>();

        private RelayCommand<string> _KeyDownCommand;

        /// <summary>
        /// Created lazily on first access and then reused; the string parameter is ignored.
        /// </summary>
        public RelayCommand<string> KeyDownCommand
        {
            get
            {
                _KeyDownCommand = _KeyDownCommand ?? new RelayCommand<string>(s =>
                                                {
                                                    lock (lockSearch)
                                                    {
                                                        SearchByFilter();
                                                    }
                                                });

                return _KeyDownCommand;
            }
        }

        /// <summary>
        /// Hit testing stays off from Loaded until ContentRendered, so clicks cannot reach the grid
        /// before its first render.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsHitTestVisible = false;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.IsHitTestVisible = true;
        }

        public List<MDExamCategory> CategoryNames = new List<MDExamCategory>();

        /// <summary>
        /// Any exception during setup is logged through the "UIPolicy" exception policy and shown
        /// in a message box, but the window is still constructed. In that case Examinations may
        /// stay null.
        /// </summary>
        public SelectExaminationsWindow(MDExamCategory MDExamCategorySelected, IList<MDExamination> MDExaminations, PatientInfo patientInfo, ObservableCollection<MyReferralExamination> currentExaminations = null, bool bShowOnlyFavorites = false, IList<MDExamCategory> mDTotalExamCategoriesUnSelected = null, List<string> examCategoryNames = null)
        {
            try
            {
                InitializeComponent();
                this.Owner = Application.Current.MainWindow;
                this.DataContext = this;
                this.MDExamCategorySelected = MDExamCategorySelected;
                this.MDExamCategories = mDTotalExamCategoriesUnSelected;
                this.MDExaminations = MDExaminations;
                this.ShowOnlyFavorites = bShowOnlyFavorites;
                _PatientInfo = patientInfo;
                // Must run before populateMDExaminationsGrid, whose last step removes every
                // examination not in FavoriteExaminationIDs.
                FillFavoriteExaminationsFromEPrescription();
                populateMDExaminationsGrid(mDTotalExamCategoriesUnSelected, currentExaminations);
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds the id of every content entry of every favourite group. If the web call throws, the
        /// constructor's catch handles it, populateMDExaminationsGrid is skipped, and the grid
        /// stays empty.
        /// </summary>
        private void FillFavoriteExaminationsFromEPrescription()
        {
            if (!ShowOnlyFavorites)
            {
                return;
            }
            var data = Postman.AlvarelWS.getDoctorFavoriteExaminations();
            foreach (var d in data)
            {
                foreach (var c in d.contents)
                {
                    FavoriteExaminationIDs.Add(c.id);
                }
            }
        }

        /// <summary>
        /// Filters the master list down to active examinations of the selected category that the
        /// patient's insurer may see. It then attaches popularity, recent-for-patient and
        /// preselection data, sorts the result, trims it to favourites when required, and publishes
        /// it through Examinations.
        /// </summary>
        private void populateMDExaminationsGrid(IList<MDExamCategory> mDTotalExamCategoriesUnSelected, ObservableCollection<MyReferralExamination> currentExaminations = null)
        {
            try
            {
                _context = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataContext>();
                ((EDoctorContext)_context).Connection.Open();
                var repository = new DoctorsExaminationRepository(_context);
                // Each matched entry is removed from this list, so later examinations scan fewer
                // entries and each popularity row is used at most once.
                IList<DoctorsExamination> populars = repository.getPopulars();
                var mdecrepo = new MDExamCategoryRepository(_context);
                var mdecs = mdecrepo.GetActiveSorted();
                this.MDExamCategories = mdecs;
                mDTotalExamCategoriesUnSelected = mdecs;
                var referralRepo = new ReferralExaminationRepository(_context);
                // Matched to examinations by comparing Examination.Title with Description rather
                // than by ID.
                IList<ReferralExamination> referralExaminations = referralRepo.FetchLatestByAMKA(this._PatientInfo.AMKA, 10);
                var result = new List<CheckingExamination>();
                foreach (var mdexamination in MDExaminations)
                {
                    if (mdexamination.Active)
                    {
                        if (MDExamCategorySelected == null || mdexamination.ExaminationGroupID == MDExamCategorySelected.ID)
                        {
                            // Έλεγχος προβολής εξέτασης αν υπάρχουν συμφωνίες για την εξέταση. Αν υπάρχουν,
                            // θα φαίνεται μόνο στους ασφαλισμένους φορείς που ανήκει. 
                            try
                            {
                                // An examination is listed only when one of its insurance
                                // agreements matches the patient's current insurer ID or, when
                                // that parent ID is not empty, the insurer's parent ID. An
                                // examination with no agreement rows is listed for every
                                // insurer. If this query throws, for example on a null current
                                // insurance, the catch below swallows it and the examination stays
                                // in the list.
                                bool isVisible = !mdexamination.MDExamSocialInsurances.Any() || mdexamination.MDExamSocialInsurances.Where(examInsurance => (examInsurance.SocialInsuranceID.ToString() == _PatientInfo.CurrentSocialInsurance.ID)
                                    || (_PatientInfo.CurrentSocialInsurance.ParentSocialInsuranceID != "" && _PatientInfo.CurrentSocialInsurance.ParentSocialInsuranceID == examInsurance.SocialInsuranceID.ToString())).Any();
                                                                   
        
                                if (!isVisible)
                                {
                                    continue;
                                }
                            }
                            catch
                            {
                                // do nothing.
                            }

                            // An empty category is passed to the constructor; the real category is
                            // assigned to examCategory a few lines below.
                            var ec = new MDExamCategory();
                            var popCount = 0;
                            bool recentForPatient = false;

                            foreach (var popular in populars)
                            {
                                if (mdexamination.ID == popular.ExaminationID)
                                {
                                    popCount = Convert.ToInt32(popular.Count);
                                    // Removing from the list while enumerating it works here only
                                    // because the break follows at once.
                                    populars.Remove(popular);
                                    break;
                                }
                            }

                            foreach (var re in referralExaminations)
                            {
                                if (mdexamination.Description == re.Examination.Title)
                                {
                                    recentForPatient = true;
                                    // Same pattern: the removal is followed by break, and each
                                    // referral row can mark only one examination as recent.
                                    referralExaminations.Remove(re);
                                    break;
                                }
                            }
                            var examination = new CheckingExamination(mdexamination, ec, popCount, _PatientInfo.CurrentSocialInsurance);
                            examination.RecentForPatient = recentForPatient;
                            // With no selected category, Single needs exactly one loaded category
                            // with this group ID; zero or several matches throw. The outer catch
                            // then shows the select-category message and Examinations is not
                            // assigned.
                            examination.examCategory = MDExamCategorySelected == null
                                ? MDExamCategories.Single(c => c.ID.Equals(mdexamination.ExaminationGroupID))
                                : MDExamCategorySelected;

                            // Counts current referral rows with the same examination ID. For
                            // example, two such rows give check = true and Quantity = 2, while
                            // none leaves the item unchecked.
                            var quantity = currentExaminations == null
                                ? 0
                                : currentExaminations.Where(item => item.MDExamination.ID == mdexamination.ID).Count();
                            if (quantity > 0)
                            {
                                examination.check = true;
                                examination.Quantity = quantity;
                            }

                            result.Add(examination);
                        }
                    }
                }//foreach

                // A sort failure is only logged with no message, and the list is still published
                // in whatever order it was left.
                try
                {
                    if (ShowOnlyFavorites)
                    {
                        IComparer<CheckingExamination> comparer = new SortByDoctorSortOrder();
                        result.Sort(comparer);
                    }
                    else
                    {
                        // Uses the default comparison of CheckingExamination; if no default
                        // comparer can be used, Sort throws and the catch below logs it.
                        result.Sort();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                }

                if (ShowOnlyFavorites)
                {
                    // Applied after sorting, so favourites keep the doctor's sort order.
                    // CollectionViewSourceExaminations_Filter applies the same ID test at view
                    // level.
                    result.RemoveAll(x => !FavoriteExaminationIDs.Contains(x.examination.ID.ToString()));
                }

                this.Examinations = result;
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Παρακαλώ διαλέξτε κατηγορία", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached after both the success and the failure paths, so the context is always
            // released and reset to null.
            if (_context != null)
            {
                ((EDoctorContext)this._context).Connection.Dispose();
                _context.Dispose();
                _context = null;
            }
        }

        /// <summary>
        /// Rebuilds the grid filters from scratch. It adds an accent-insensitive substring match of
        /// the filter text against each description, plus an equality-to-true filter on the
        /// preventive column, the latter only when that checkbox is checked.
        /// </summary>
        private void SearchByFilter()
        {
            try
            {
                // Checked/TextChanged handlers can fire while InitializeComponent is still
                // running, before the grid field is assigned.
                if (ExaminationsGridView == null)
                {
                    return;
                }

                ExaminationsGridView.FilterDescriptors.Clear();
                // Captured by the expression below, so the filter keeps using the text as it was
                // at this call.
                var strFilter = txtFilter.Text;

                FilterDescriptor<CheckingExamination> descrip = new FilterDescriptor<CheckingExamination>();

                descrip.FilteringExpression = (Expression<Func<CheckingExamination, bool>>)(dataObject =>
               Common.Utils.getAccentInsensitive(dataObject.examination.Description).Contains(
               Common.Utils.getAccentInsensitive(strFilter)));

                ExaminationsGridView.FilterDescriptors.Add(descrip);

                // IsChecked.Value throws if the checkbox is in its null state; the catch below
                // logs that and shows a message.
                IFilterDescriptor descriptorPreventiveExams = new FilterDescriptor(colPreventive.UniqueName, FilterOperator.IsEqualTo, this.chkboxPreventiveExams.IsChecked.Value);
                if (this.chkboxPreventiveExams.IsChecked.Value)
                {
                    ExaminationsGridView.FilterDescriptors.Add(descriptorPreventiveExams);
                }

            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (ExaminationsGridView != null)
                {
                    // Runs even after a failure, as long as the grid exists.
                    ExaminationsGridView.FilterDescriptors.ResumeNotifications();
                }
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchByFilter();
        }

        /// <summary>
        /// Reapplies the current filters through the text-changed path; the guard covers events
        /// raised before the grid exists.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ExaminationsGridView != null)
            {
                TextBox_TextChanged(this, null);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// If Examinations is null because population failed, the loop throws, the catch shows a
        /// message, and the dialog stays open.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var res = new List<CheckingExamination>();
                foreach (var item in this.Examinations)
                {
                    if (item.check)
                    {
                        res.Add(item);
                    }
                }
                this.SelectedExaminations = res;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        #endregion

        /// <summary>
        /// Colour priority outside favourites mode is: checked (light green), then recent for this
        /// patient (light yellow), then popular (misty rose), then white. In favourites mode only
        /// checked and white are used.
        /// </summary>
        private void setBackGroundForRow(GridViewRowItem row, CheckingExamination examination)
        {
            if (row == null)
            {
                return;
            }
            if (examination == null)
            {
                return;
            }

            if (ShowOnlyFavorites)
            {
                if (examination.check)
                {
                    row.Background = System.Windows.Media.Brushes.LightGreen;
                }
                else
                {
                    row.Background = System.Windows.Media.Brushes.White;
                }
                return;
            }

            if (examination.check)
            {
                row.Background = System.Windows.Media.Brushes.LightGreen;
            }
            else if (examination.RecentForPatient)
            {
                row.Background = System.Windows.Media.Brushes.LightYellow;
            }
            else if (examination.PopularityCount > 0)
            {
                row.Background = System.Windows.Media.Brushes.MistyRose;
            }
            else
            {
                row.Background = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// Sets the colour each time a row is loaded so that the colour matches the item the row
        /// now shows. Header and other non-data rows are skipped.
        /// </summary>
        private void ExaminationsGridView_RowLoaded(object sender, RowLoadedEventArgs e)
        {
            try
            {
                if (!(e.Row is GridViewRow))
                {
                    return;
                }

                if (!(e.Row.Item is CheckingExamination))
                {
                    return;
                }

                var exam = (CheckingExamination)e.Row.Item;
                setBackGroundForRow(e.Row, (CheckingExamination)e.Row.Item);
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        /// <summary>
        /// Applies the header checkbox to every item in Examinations, including rows hidden by
        /// filters. Checking keeps an existing quantity or sets it to 1, and unchecking sets it to
        /// 0. Rows are not recoloured here.
        /// </summary>
        private void CheckBoxAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var cb = sender as CheckBox;
                foreach (var exam in this.Examinations)
                {
                    exam.check = cb.IsChecked.Value;
                    if (cb.IsChecked.Value)
                    {
                        if (exam.Quantity == 0)
                        {
                            exam.Quantity = 1;
                        }
                    }
                    else
                    {
                        exam.Quantity = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Marks the click handled so it goes no further up the element tree. The check flag itself
        /// is expected to have been updated by the checkbox binding before ExamCheckChanged reads
        /// it.
        /// </summary>
        private void CheckBoxItem_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                var cb = sender as CheckBox;

                if (cb.DataContext is CheckingExamination)
                {
                    CheckingExamination exam = (CheckingExamination)cb.DataContext;

                    ExamCheckChanged(exam);
                }
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Brings Quantity into line with check and recolours the row. When the item is selected,
        /// it also shows the first non-empty info message from an insurance agreement that matches
        /// the patient's insurer or its non-empty parent ID. At most one message window opens per
        /// call.
        /// </summary>
        private void ExamCheckChanged(CheckingExamination exam)
        {
            if (exam.check)
            {
                if (exam.Quantity == 0)
                {
                    exam.Quantity = 1;
                }
            }
            else
            {
                exam.Quantity = 0;
            }

            //Color by row
            GridViewRow row = (GridViewRow)this.ExaminationsGridView.GetRowForItem(exam);
            // GetRowForItem may return no row for an item that is not realised;
            // setBackGroundForRow returns at once on null.
            setBackGroundForRow(row, exam);

            if (exam.Quantity > 0)
            {

                // Unlike the visibility query in populateMDExaminationsGrid, this path guards
                // against null agreements and a null current insurance.
                if (exam.examination.MDExamSocialInsurances != null && _PatientInfo.CurrentSocialInsurance != null)
                {
                    foreach (MDExamSocialInsurance examInsurance in exam.examination.MDExamSocialInsurances)
                    {
                        if (examInsurance.SocialInsuranceID.ToString() == _PatientInfo.CurrentSocialInsurance.ID ||
                            (examInsurance.SocialInsuranceID.ToString() == _PatientInfo.CurrentSocialInsurance.ParentSocialInsuranceID && _PatientInfo.CurrentSocialInsurance.ParentSocialInsuranceID != ""))
                        {
                            if (!String.IsNullOrEmpty(examInsurance.InfoMessage))
                            {
                                InfoWindow infoWin = new InfoWindow(examInsurance.InfoMessage, "Πληροφορίες");
                                infoWin.ShowDialog();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the examination whose row holds the clicked button, rewrites one fixed host prefix
        /// of its info link to another, and opens the result as a PDF. A null link throws here and
        /// shows the error message.
        /// </summary>
        private void ShowInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var exam = SelectExaminationByEventSender(sender);
                if (exam == null)
                {
                    return;
                }
                var url = exam.examination.InfoExternalLink.Replace("http://www.e-syntagografisi.gr/", "https://www.e-prescription.gr/");
                Common.Utils.ShowPDF(url, Application.Current.MainWindow.Content);
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την προβολή περιγραφής εξέτασης.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Scans only the row containers the grid has created, and matches a cell whose Content is
        /// the sender itself. It returns null when no such cell is found.
        /// </summary>
        private CheckingExamination SelectExaminationByEventSender(object sender)
        {
            IEnumerable<GridViewRow> list = ExaminationsGridView.ChildrenOfType<GridViewRow>();
            foreach (GridViewRow row in list)
            {
                foreach (GridViewCellBase cell in row.Cells)
                {
                    if (cell.Content == sender)
                    {
                        if (row.DataContext is CheckingExamination)
                        {
                            return (CheckingExamination)row.DataContext;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// In favourites mode, only items whose ID is in FavoriteExaminationIDs are accepted. Items
        /// of other types keep the default Accepted value, and outside favourites mode everything
        /// is accepted.
        /// </summary>
        private void CollectionViewSourceExaminations_Filter(object sender, FilterEventArgs e)
        {
            if (ShowOnlyFavorites)
            {
                if (e.Item is CheckingExamination)
                {
                    CheckingExamination examination = (CheckingExamination)e.Item;
                    if (FavoriteExaminationIDs.Contains(examination.examination.ID.ToString()))
                    {
                        e.Accepted = true;
                    }
                    else
                    {
                        e.Accepted = false;
                    }
                }
            }
            else
            {
                e.Accepted = true;
            }
        }

        private void chkboxPreventiveExams_Checked(object sender, RoutedEventArgs e)
        {
            this.SearchByFilter();
        }

        /// <summary>
        /// A row selection acts as a check toggle. Selection is then cleared so the same row can be
        /// clicked again to toggle back; clearing it raises this event again with a null
        /// SelectedItem, which does nothing.
        /// </summary>
        private void ExaminationsGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (ExaminationsGridView.SelectedItem is CheckingExamination)
            {
                var exam = (CheckingExamination)ExaminationsGridView.SelectedItem;
                // Flipped in code because selection does not pass through the checkbox binding.
                exam.check = !exam.check;
                ExamCheckChanged(exam);
                GridViewRow row = (GridViewRow)this.ExaminationsGridView.GetRowForItem(ExaminationsGridView.SelectedItem);
                setBackGroundForRow(row, exam);
            }

            //clean selection.
            if (ExaminationsGridView.SelectedItem != null)
            {
                ExaminationsGridView.SelectedItem = null;
            }
        }
    }
}
