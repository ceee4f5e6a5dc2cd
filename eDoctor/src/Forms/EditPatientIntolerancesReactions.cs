/*
 * A WPF dialog that shows a patient's allergy and intolerance records and lets the user add,
 * expire or cancel them. Window_Loaded loads allergy types and reactions from AlvarelWS and active
 * substances from the database, then starts a background thread that asks the web service for the
 * patient's allergies. That command carries this window as "WSCaller", and the window implements
 * IGetPatientAllergies. Both PatientAllergiesRetrieved and PatientAllergiesUpdated replace
 * PatientAllergies, which raises change notification so the grid rebinds. Expire and cancel send
 * an update command for the row whose button was clicked. A view filter hides cancelled items, and
 * RowLoaded greys expired ones.
 */
using eDoctor.Entities;
using eDoctor.Common;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using eDoctor.ViewModel;
using Postman;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using eDoctor.Model;
using System.Collections.ObjectModel;
using CommonServiceLocator;
using System.Data.Entity;
using System;
using Telerik.Windows.Controls.GridView;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for EditPatientIntolerancesReactions.xaml
    /// </summary>
    public partial class EditPatientIntolerancesReactions : Window, IGetPatientAllergies, INotifyPropertyChanged
    {
        /// <summary>
        /// Held only while Window_Loaded runs; its finally block disposes the context and sets it
        /// to null, so no other method can rely on it.
        /// </summary>
        IDataContext _context;

        /// <summary>
        /// Filled in Window_Loaded and passed to AddPatientIntoleranceWindow. ButtonAdd_Click does
        /// nothing while it is null or empty. Unlike PatientAllergies, the setter raises no change
        /// notification.
        /// </summary>
        IList<global::Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesTypes.ListItem> _MDAllergyTypes;
        public IList<global::Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesTypes.ListItem> MDAllergyTypes
        {
            get
            {
                return _MDAllergyTypes;
            }
            set
            {
                _MDAllergyTypes = value;
            }
        }

        /// <summary>
        /// Filled in Window_Loaded and passed to AddPatientIntoleranceWindow. ButtonAdd_Click does
        /// not check it, so it goes through as it is, even if null.
        /// </summary>
        IList<global::Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesReactions.PageItem> _MDAllergyReactions;
        public IList<global::Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesReactions.PageItem> MDAllergyReactions
        {
            get
            {
                return _MDAllergyReactions;
            }
            set
            {
                _MDAllergyReactions = value;
            }
        }
        /// <summary>
        /// Loaded alphabetically from MDActiveSubstanceRepository while the data context is open.
        /// ButtonAdd_Click needs at least one entry.
        /// </summary>
        IList<MDActiveSubstance> _MDActiveSubstances;
        public IList<MDActiveSubstance> MDActiveSubstances
        {
            get
            {
                return _MDActiveSubstances;
            }
            set
            {
                _MDActiveSubstances = value;
            }
        }

        /// <summary>
        /// Supplied by the constructor rather than loaded here. ButtonAdd_Click needs at least one
        /// entry.
        /// </summary>
        IList<MDMedicine> _MDMedicines;
        public IList<MDMedicine> MDMedicines
        {
            get
            {
                return _MDMedicines;
            }
            set
            {
                _MDMedicines = value;
            }
        }
        /// <summary>
        /// Setting DataContext to the window itself lets the XAML bindings reach these properties
        /// directly. No data is fetched until Window_Loaded.
        /// </summary>
        public EditPatientIntolerancesReactions(string strPatientAMKA, IList<MDMedicine> MDMedicines)
        {
            InitializeComponent();
            
            DataContext = this;
            PatientAMKA = strPatientAMKA;
            this.MDMedicines = MDMedicines;
        }

        string _PatientAMKA;
        /// <summary>
        /// Sent as the "amka" entry of every web service command built in this window, and passed
        /// to AddPatientIntoleranceWindow.
        /// </summary>
        public string PatientAMKA
        {
            get
            {
                return _PatientAMKA;
            }
            set
            {
                _PatientAMKA = value;
            }
        }

        ObservableCollection<AllergyIntoleranceItem> _PatientAllergies;
        /// <summary>
        /// Always replaced with a new collection, never edited in place, so the setter's
        /// notification is what makes the grid pick up new data.
        /// </summary>
        public ObservableCollection<AllergyIntoleranceItem> PatientAllergies
        {
            get
            {
                return _PatientAllergies;
            }
            set
            {
                _PatientAllergies = value;
                RaisePropertyChanged("PatientAllergies");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check covers the case where nothing has subscribed yet.
        /// </summary>
        private void RaisePropertyChanged(String p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// A failure anywhere in the try block shows one error message, and any later step does not
        /// run. For example, if getAllergiesReactions throws, active substances are not loaded and
        /// the background fetch never starts.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The connection is opened explicitly before the repository is used, and it is
                // disposed along with the context in the finally block.
                _context = ServiceLocator.Current.GetInstance<IDataContext>();

                ((EDoctorContext)_context).Connection.Open();

                
                // These calls run synchronously on the UI thread, before the background thread
                // starts.
                MDAllergyTypes = AlvarelWS.getAllergiesTypes();
                MDAllergyReactions = AlvarelWS.getAllergiesReactions();

                MDActiveSubstanceRepository vm4 = new MDActiveSubstanceRepository(_context);
                MDActiveSubstances = vm4.GetAllAlphabetically();

                // Only the patient allergy fetch runs off the UI thread. The lambda captures
                // PatientAMKA and the window, and it does not use _context.
                Thread t = new Thread(() =>
                {
                    // GET PATIENT ALLERGIES
                    AlvarelWS_CMD cmd2 = new AlvarelWS_CMD();
                    cmd2.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                    cmd2.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                    cmd2.wsOperation = AlvarelWS_OPERATION.PATIENT_ALLERGIES_GET;
                    cmd2.data["amka"] = PatientAMKA;
                    // The window is handed over here, and it implements IGetPatientAllergies.
                    cmd2.data["WSCaller"] = this;

                    Utils.callWsForSynt_InSync(cmd2, null, false);

                    return;
                });

                // A background thread does not keep the process running if the application exits
                // while the call is still pending.
                t.IsBackground = true;
                t.Name = "automation: getIntolerances";
                t.Start();
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση των δυσανεξιών - αλλεργιών - αντενδείξεων του ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs once the thread has been started, but the thread never touches _context, so
                // disposing it here does not affect the fetch.
                if (_context != null)
                {
                    ((EDoctorContext)_context).Connection.Dispose();
                    _context.Dispose();
                    _context = null;
                }
            }
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            // Each guard returns with no message, so clicking Add does nothing until all three
            // lists hold at least one entry.
            if (MDAllergyTypes == null || MDAllergyTypes.Count < 1)
            {
                return;
            }

            if (MDMedicines == null || MDMedicines.Count < 1)
            {
                return;
            }

            if (MDActiveSubstances == null || MDActiveSubstances.Count < 1)
            {
                return;
            }
            
            try
            {
                AddPatientIntoleranceWindow window = new AddPatientIntoleranceWindow(PatientAMKA, MDAllergyTypes, MDAllergyReactions, MDMedicines, MDActiveSubstances);
                // Only a true result reads the dialog's GetPatientAllergiesUpdated. That result
                // goes through the same conversion as a web service update, and it replaces the
                // grid contents.
                if (window.ShowDialog() == true)
                {
                    PatientAllergiesUpdated(window.GetPatientAllergiesUpdated);
                }
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and ShowDialog returns true.
            DialogResult = true;
        }

        /// <summary>
        /// Differs from CancelIntolerance_Click only in the flag pair given to
        /// convertEditAllergyItemToXML: (true, false) here and (false, true) there.
        /// </summary>
        private void ExpireIntolerance_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                cmd.wsOperation = AlvarelWS_OPERATION.PATIENT_ALLERGIES_UPD;
                cmd.data["amka"] = PatientAMKA;

                // Resolves the record from the grid row that holds the clicked control. It can be
                // null if no realized row matches.
                AllergyIntoleranceItem allergyIntoleranceItem = GetSelectedTreatmentProtocolByEventSender(sender);

                cmd.data["body"] = ConvertersFromModelToUIClass.convertEditAllergyItemToXML(allergyIntoleranceItem, true, false);
                cmd.data["WSCaller"] = this;

                // This call is made directly on the UI thread with the window as "WSCaller",
                // unlike the background fetch in Window_Loaded.
                Utils.callWsForSynt(cmd, null, false, true);
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την λήξη των αλλεργίας-δυσανεξίας-αντένδειξης ασθενούς.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Builds the same update command as ExpireIntolerance_Click, but with the cancel flag set
        /// instead of the expire flag.
        /// </summary>
        private void CancelIntolerance_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                cmd.wsOperation = AlvarelWS_OPERATION.PATIENT_ALLERGIES_UPD;
                cmd.data["amka"] = PatientAMKA;

                AllergyIntoleranceItem allergyIntoleranceItem = GetSelectedTreatmentProtocolByEventSender(sender);

                // The flag order is (false, true), which selects the cancel variant of the XML
                // body.
                cmd.data["body"] = ConvertersFromModelToUIClass.convertEditAllergyItemToXML(allergyIntoleranceItem, false, true);
                cmd.data["WSCaller"] = this;

                Utils.callWsForSynt(cmd, null, false, true);
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την λήξη των αλλεργίας-δυσανεξίας-αντένδειξης ασθενούς.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Scans every GridViewRow found under the grid and returns the AllergyIntoleranceItem of
        /// the first row that has a cell whose Content is the sender. It returns null when no row
        /// matches or when the scan throws.
        /// </summary>
        private AllergyIntoleranceItem GetSelectedTreatmentProtocolByEventSender(object sender)
        {
            try
            {
                IEnumerable<GridViewRow> gridViewRows = intolerancesGridView.ChildrenOfType<GridViewRow>();
                foreach (GridViewRow gridViewR in gridViewRows)
                {
                    foreach (GridViewCellBase gridViewC in gridViewR.Cells)
                    {
                        // The comparison is by reference, so it matches only when the clicked
                        // control is itself the cell's content, not a child nested inside it.
                        if ((gridViewC.Content == sender) && (gridViewR.DataContext is AllergyIntoleranceItem))
                        {
                            return (AllergyIntoleranceItem)(gridViewR.DataContext);
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");

                return null;
            }
        }

        #region interface IGetPatientAllergies
        /// <summary>
        /// A null result from the converter returns early and keeps the current list. Otherwise the
        /// whole collection is replaced.
        /// </summary>
        public void PatientAllergiesRetrieved(global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies.GetPatientAllergies getPatientAllergies)
        {
            try
            {
                List<AllergyIntoleranceItem> allergyIntoleranceItems = ConvertersFromModelToUIClass.convertToAllergyItems(getPatientAllergies);
                if (allergyIntoleranceItems == null)
                {
                    return;
                }
                PatientAllergies = new ObservableCollection<AllergyIntoleranceItem>(allergyIntoleranceItems);
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση των ανεπιθύμητων ενεργειών του ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Its body matches PatientAllergiesRetrieved. ButtonAdd_Click also calls it directly with
        /// the add dialog's result.
        /// </summary>
        public void PatientAllergiesUpdated(global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies.GetPatientAllergies getPatientAllergies)
        {
            try
            {
                List<AllergyIntoleranceItem> allergyIntoleranceItems = ConvertersFromModelToUIClass.convertToAllergyItems(getPatientAllergies);
                if (allergyIntoleranceItems == null)
                {
                    return;
                }
                PatientAllergies = new ObservableCollection<AllergyIntoleranceItem>(allergyIntoleranceItems);
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση των ανεπιθύμητων ενεργειών του ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Passing the window as owner keeps the message box in front of this dialog.
        /// </summary>
        public void PatientAllergiesUpdateError(string strMessage)
        {
            MessageBox.Show(this, strMessage, "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion


        /// <summary>
        /// Cancelled records are hidden from the view, but they stay in PatientAllergies. Items
        /// that are not AllergyIntoleranceItem are left with their default Accepted value.
        /// </summary>
        private void CollectionViewSourcePatientAllergies_Filter(object sender, FilterEventArgs e)
        {
            try
            {
                if (e.Item is AllergyIntoleranceItem)
                {
                    AllergyIntoleranceItem nebw = (AllergyIntoleranceItem)e.Item;

                    if (nebw.isCancelled)
                    {
                        e.Accepted = false;
                        return;
                    }
                    else
                    {
                        e.Accepted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        /// <summary>
        /// Both branches set the foreground, so each loaded row's colour always reflects its
        /// current item's isExpired, whatever it showed before.
        /// </summary>
        private void intolerancesGridView_RowLoaded(object sender, RowLoadedEventArgs e)
        {
            try
            {
                if (!(e.Row is GridViewRow))
                {
                    return;
                }
            
                if (!(((GridViewRow)e.Row).Item is AllergyIntoleranceItem))
                {
                    return;
                }

                AllergyIntoleranceItem allergyIntoleranceItem = (AllergyIntoleranceItem)((GridViewRow)e.Row).Item;
                if (allergyIntoleranceItem.isExpired)
                {
                    // BrushConverter parses the named colour into a SolidColorBrush, which the
                    // cast relies on.
                    e.Row.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("LightGray"));
                }
                else
                {
                    e.Row.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("Black"));
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged, with no message box, because this handler runs once
                // for each loaded row.
                Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }
    }
}
