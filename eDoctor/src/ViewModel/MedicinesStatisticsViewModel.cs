/*
 * Backs a statistics page for prescribed medicines, consumables and referrals over a date range.
 * On page load and on search, LoadData runs the nested Fetch helpers on a BackgroundWorker. It
 * flattens their rows into PrescribedMedicinesExt rows kept in m_StandardData, then derives each
 * tab's collection from that list through MedicineStatisticsOperation.Cook and CalculatePieChart.
 * The Show commands record the current grid and StatisticsDisplay, and ExportCommand, the producer
 * filter and the visibility settings all read that shared state. Export needs a finished search
 * and may first start a sync check, after which retrievePrescriptionDataNeeded exports the grid
 * saved in exportGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows;
using Telerik.Windows.Controls;


using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;

using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using System.Collections.ObjectModel;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Utilities;
using System.Globalization;
using CommonServiceLocator;
using eDoctor.Common;
using Postman;
using Utils = Utilities.Utils;

namespace eDoctor.ViewModel
{
    public partial class MedicinesStatisticsViewModel : NavigationViewModel
    {
        #region -------------------- Constants ------------------------
        /// <summary>
        /// Format names offered through ExportFormats. SelectedExportFormat is compared with them
        /// to choose the PDF writer or the XLS writer, and any other value exports nothing.
        /// </summary>
        private const string PDFFormat = "Pdf";
        private const string XlsFormat = "Xls";
        #endregion

        #region -------------------- Fields ---------------------------
        // Classes
        private IDataContext _context;

        // Export properties

        /// <summary>
        ///     Gets or sets DataRetrieving property when data
        ///     are being retrieved
        /// </summary>
        private bool _dataLoading = false;

        /// <summary>
        ///     List of export formats: PDF, XLS
        /// </summary>
        private IEnumerable<string> _exportFormats;

        /// <summary>
        ///     Selected Export Format
        /// </summary>
        private string _selectedExportFormat;

        /// <summary>
        ///     Selected Format Index
        /// </summary>
        private int _selectedFormatIndex = 0;


        // MedChange fields________________________________________
        private ICollection<DocMonthBudget> _BudgetAlertData;

        /// <summary>
        /// Displays a list of all the Prescribed Medicines
        /// </summary>
        private ICollection<PrescribedMedicinesExt> _prescribedMedicinesWrapper;

        /// <summary>
        /// Displays a list of the Medicines by Retail Price
        /// </summary>
        private ICollection<PrescribedMedicinesExt> _ByRetailPriceprescribedMedicinesWrapper;

        /// <summary>
        /// Displays a list of the Medicines by Sold Quantity
        /// </summary>
        private ICollection<PrescribedMedicinesExt> _BySoldQuantityprescribedMedicinesWrapper;

        /// <summary>
        /// Displays a list of the Prescribed Medicines that were changed by the Pharmacist
        /// </summary>
        private ICollection<PrescribedMedicinesExt> _ByMedChangeprescribedMedicinesWrapper;

        /// <summary>
        /// Displays a list of the Prescribed Medicines ordered by the Patient
        /// </summary>
        private ICollection<PrescribedMedicinesExt> _ByPatientPrescsWrapper;

        /// <summary>
        /// Displays a list of the Prescribed Medicines with Analytic information
        /// </summary>
        private ICollection<PrescribedMedicinesExt> _PrescsAnalyticWrapper;

        /// <summary>
        /// Displays a list of the Prescribed Consumables with Analytic information
        /// </summary>
        private ICollection<PrescribedMedicinesExt> _PrescsConsumablesWrapper;

        /// <summary>
        /// Displays a list of the Prescribed Referrals
        /// </summary>
        private ICollection<PrescribedReferralExt> _PrescribedReferralsWrapper;

        /// <summary>
        /// Stores the list of the Prescriptions given to pie chart
        /// </summary>
        public ICollection<ExecutedByMedicineType> _ExecutedByMedicineTypeList;

        /// <summary>
        /// Stores the info about the chosen Type (for filtering purposes)
        /// </summary>
        public ExecutedByMedicineType _PieChartType;


        // Configures Visibility of Buttons
        private VisibilityManager _VisibilityManager;

        // Represents the FromDate and ToDate that the last user's search was held
        // ("On click" of the Search Button)
        private DateTime? FromDateSearched = null;
        /// <summary>
        /// _fromDate and _toDate follow the date pickers through FromDate and ToDate.
        /// FromDateSearched and ToDateSearched are set only near the end of a LoadData run, so
        /// exports label the range that was actually loaded even if the pickers were edited since.
        /// </summary>
        private DateTime? _fromDate = null;
        private DateTime? ToDateSearched = null;
        private DateTime? _toDate = null;

        // Represents that the search made for the on hand dates was by publication/execution date 
        private bool _isSearchedByPublicationDate = false;
        /// <summary>
        /// LoadData checks the publication flag first, so it wins if both are true. If neither is
        /// true, LoadData throws and the worker reports the error. OnPageLoaded turns the execution
        /// flag on.
        /// </summary>
        private bool _isSearchedByExecutionDate = false;

        /// <summary>
        /// Number of Patients, totally, that were given Medicines
        /// </summary>
        private int _NumberOfPatientsGivenMedicines = 0;

        /// <summary>
        /// Information about the totality of the Prescriptions and their Statuses (For Medicines)
        /// </summary>
        private PrescriptionStatuses _PrescriptionStatuses;

        /// <summary>
        /// Information about the totality of the Prescriptions and their Statuses (For Consumables)
        /// </summary>
        private PrescriptionStatuses _PrescriptionConsumablesStatuses;

        /// <summary>
        /// Class that handles the Producer filtering for each tabItem
        /// </summary>
        private ProducerFilterManager _ProducerFilterManager;


        // A String that represents the lastly selected Basis of Search
        private string lastSearchedBy;

        // Indicates what Data to display
        private StatisticsDisplay m_CurrentMedStatsDisplay;

        // Represents the Collection that remains unchanged
        private IList<PrescribedMedicinesExt> m_StandardData;
        #endregion

        #region -------------------- Commands ----------------------------
        /// <summary>
        /// Command backing fields. Each is created on the first read of its property and then
        /// reused, so every binding gets the same instance.
        /// </summary>
        private RelayCommand _LoadExcelCommand;
        private RelayCommand _LoadMDMedicinesCommand;
        private RelayCommand<RadGridView> _AutoGroupBeforePrintCommand;
        private RelayCommand<RadGridView> _ExportCommand;
        private RelayCommand _ExportRawMedicinesCommand;
        private RelayCommand<RadGridView> _SearchCommand;

        /// <summary>
        /// The view commands below share one pattern: they remember the passed grid in currentGrid,
        /// set m_CurrentMedStatsDisplay and refresh the button visibility and export formats.
        /// </summary>
        private RelayCommand<RadGridView> _AllMedicineCommand;
        private RelayCommand<RadGridView> _GroupByCommercialNameSortByQuantityCommand;
        private RelayCommand<RadGridView> _GroupByCommercialNameSortByPriceCommand;
        private RelayCommand<RadGridView> _ShowMedChangeCommand;

        private RelayCommand<RadGridView> _ShowPrescsByPatientCommand;

        private RelayCommand<RadGridView> _ShowPrescsAnalyticCommand;

        private RelayCommand<RadGridView> _ShowPrescsConsumablesCommand;

        private RelayCommand<RadGridView> _ShowReferralsCommand;

        private RelayCommand<RadGridView> _ShowPieChartCommand;

        private RelayCommand<GridViewRow> _openPatientRecordViewCommand;

        /// <summary>
        /// Toggles a Producer filter on currentGrid, and acts only while one of the three medicine
        /// views is current.
        /// </summary>
        private RelayCommand<string> _ProducerMedsShortcutCommand;

        // Last RadGridView that was displayed
        private RadGridView currentGrid;

        // Grid and view waiting for the sync check to finish before export
        private RadGridView exportGrid;
        /// <summary>
        /// Set by ExportCommand just before it sends the sync request. ExportInFile reads them back
        /// through retrievePrescriptionDataNeeded, so the grid the user chose is the one exported
        /// when the check completes.
        /// </summary>
        private StatisticsDisplay exportStatsDisplay;
        #endregion

        #region -------------------- Properties --------------------------

        /// <summary>
        ///     Gets or sets DataRetrieving property when data
        ///     are being retrieved
        /// </summary>
        public bool DataLoading
        {
            get
            {
                return _dataLoading;
            }
            set
            {
                // LoadData sets this from its BackgroundWorker thread: true when the work starts,
                // false in its finally block even when a fetch throws.
                _dataLoading = value;
                RaisePropertyChanged("DataLoading");
            }
        }

        /// <summary>
        ///     Gets or sets List of Export Formats
        ///     Determines the Format Exporting
        /// </summary>
        public IEnumerable<string> ExportFormats
        {
            get
            {
                // Defaults to both formats until SetControlsVisibility replaces the list for the
                // chosen view.
                if (_exportFormats == null)
                {
                    _exportFormats = new string[] { PDFFormat, XlsFormat };
                }
                return _exportFormats;
            }
            set
            {
                _exportFormats = value;
                RaisePropertyChanged("ExportFormats");
            }
        }

        /// <summary>
        ///     Gets or sets Selected Export Format
        /// </summary>
        public string SelectedExportFormat
        {
            get
            {
                return _selectedExportFormat;
            }
            set
            {
                // The change is raised only when the value differs, so setting the same format
                // again sends no notification.
                if (!object.Equals(_selectedExportFormat, value))
                {
                    _selectedExportFormat = value;
                    RaisePropertyChanged("SelectedExportFormat");
                }
            }
        }

        /// <summary>
        /// SetControlsVisibility resets this to 0 when the all-medicines view is shown, because PDF
        /// is then the only entry in the list.
        /// </summary>
        public int SelectedFormatIndex
        {
            get { return _selectedFormatIndex; }
            set
            {
                _selectedFormatIndex = value;
                RaisePropertyChanged("SelectedFormatIndex");
            }
        }

        /// <summary>
        /// Get or Set to the List of the BudgetAlert, when a change in the 
        /// Budget Alert List is held
        /// </summary>
        public ICollection<DocMonthBudget> BudgetAlertData
        {
            get { return _BudgetAlertData; }
            set
            {
                _BudgetAlertData = value;
                RaisePropertyChanged("BudgetAlertData");
            }
        }

        /// <summary>
        /// Get or Set to the Collection holding the Special View of Medicines based
        /// on the last user's MedicineStatsOperation request.
        /// </summary>
        public ICollection<PrescribedMedicinesExt> PrescribedMedicinesWrapper
        {
            get { return _prescribedMedicinesWrapper; }
            set
            {
                _prescribedMedicinesWrapper = value;
                RaisePropertyChanged("PrescribedMedicinesWrapper");
            }
        }

        /// <summary>
        /// Get or Set to the Collection holding the Special View of Medicines,
        /// which have been ordered by Retail Price.
        /// </summary>
        public ICollection<PrescribedMedicinesExt> ByRetailPricePrescribedMedicinesWrapper
        {
            get { return _ByRetailPriceprescribedMedicinesWrapper; }
            set
            {
                _ByRetailPriceprescribedMedicinesWrapper = value;
                RaisePropertyChanged("ByRetailPricePrescribedMedicinesWrapper");
            }
        }

        /// <summary>
        /// Get or Set to the Collection holding the Special View of Medicines
        /// which have been ordered by Sold Quantity.
        /// </summary>
        public ICollection<PrescribedMedicinesExt> BySoldQuantityPrescribedMedicinesWrapper
        {
            get { return _BySoldQuantityprescribedMedicinesWrapper; }
            set
            {
                _BySoldQuantityprescribedMedicinesWrapper = value;
                RaisePropertyChanged("BySoldQuantityPrescribedMedicinesWrapper");
            }
        }

        /// <summary>
        /// Get or Set to the Collection holding the Medicines that have been Changed by the Pharmacist
        /// </summary>
        public ICollection<PrescribedMedicinesExt> ByMedChangeprescribedMedicinesWrapper
        {
            get { return _ByMedChangeprescribedMedicinesWrapper; }
            set
            {
                _ByMedChangeprescribedMedicinesWrapper = value;
                RaisePropertyChanged("ByMedChangeprescribedMedicinesWrapper");
            }
        }

        /// <summary>
        /// Get or Set to the Collection holding the Medicine - Prescriptions
        /// based on Patient's orderdered prescriptions
        /// </summary>
        public ICollection<PrescribedMedicinesExt> ByPatientPrescsWrapper
        {
            get { return _ByPatientPrescsWrapper; }
            set
            {
                _ByPatientPrescsWrapper = value;
                RaisePropertyChanged("ByPatientPrescsWrapper");
            }
        }

        /// <summary>
        /// Get or Set the Collection holding the Medicines ordered by
        /// Prescription Analytically
        /// </summary>
        public ICollection<PrescribedMedicinesExt> PrescsAnalyticWrapper
        {
            get { return _PrescsAnalyticWrapper; }
            set
            {
                _PrescsAnalyticWrapper = value;
                RaisePropertyChanged("PrescsAnalyticWrapper");
            }
        }

        /// <summary>
        /// Get or Set the Collection holding the Consumables ordered by
        /// Prescription Analytically
        /// </summary>
        public ICollection<PrescribedMedicinesExt> PrescsConsumablesWrapper
        {
            get { return _PrescsConsumablesWrapper; }
            set
            {
                _PrescsConsumablesWrapper = value;
                RaisePropertyChanged("PrescsConsumablesWrapper");
            }
        }

        /// <summary>
        /// Get or Set the Collection of Prescribed Referrals
        /// </summary>
        public ICollection<PrescribedReferralExt> PrescribedReferralsWrapper
        {
            get { return _PrescribedReferralsWrapper; }
            set
            {
                _PrescribedReferralsWrapper = value;
                RaisePropertyChanged("PrescribedReferralsWrapper");
            }
        }

        /// <summary>
        /// Get or Set the Collection holding the Prescriptions ordered by 
        /// Medicine Type
        /// </summary>
        public ICollection<ExecutedByMedicineType> ExecutedByMedicineTypeList
        {
            get
            {
                return _ExecutedByMedicineTypeList;
            }
            set
            {
                _ExecutedByMedicineTypeList = value;
                RaisePropertyChanged("ExecutedByMedicineTypeList");
            }
        }

        /// <summary>
        /// Cleared to null at each LoadData run and set through setPieMedicinesByTypeList. A
        /// PIECHART PDF export passes this value to the PDF writer.
        /// </summary>
        public ExecutedByMedicineType PieChartType
        {
            get
            {
                return _PieChartType;
            }
            set
            {
                _PieChartType = value;
                RaisePropertyChanged("PieChartType");
            }
        }

        /// <summary>
        /// The setter raises no change. SetControlsVisibility raises it by name after it updates
        /// the manager's state in place.
        /// </summary>
        public VisibilityManager VisibilityManager
        {
            get { return _VisibilityManager; }
            set { _VisibilityManager = value; }
        }

        /// <summary>
        /// Bound to the date picker. SearchCommand checks it against ToDate before passing it to
        /// LoadData.
        /// </summary>
        public DateTime? FromDate
        {
            get { return _fromDate; }
            set
            {
                _fromDate = value;
                RaisePropertyChanged("FromDate");
            }
        }

        public DateTime? ToDate
        {
            get { return _toDate; }
            set
            {
                _toDate = value;
                RaisePropertyChanged("ToDate");
            }
        }

        /// <summary>
        /// Selects the publication-date fetches in LoadData. It is read before
        /// IsSearchedByExecutionDate.
        /// </summary>
        public bool IsSearchedByPublicationDate
        {
            get { return _isSearchedByPublicationDate; }
            set
            {
                _isSearchedByPublicationDate = value;
                RaisePropertyChanged("IsSearchedByPublicationDate");
            }
        }

        public bool IsSearchedByExecutionDate
        {
            get { return _isSearchedByExecutionDate; }
            set
            {
                _isSearchedByExecutionDate = value;
                RaisePropertyChanged("IsSearchedByExecutionDate");
            }
        }

        /// <summary>
        /// Set by CalculatePatients from the grid's top-level group count.
        /// </summary>
        public int NumberOfPatientsGivenMedicines
        {
            get { return _NumberOfPatientsGivenMedicines; }
            set
            {
                _NumberOfPatientsGivenMedicines = value;
                RaisePropertyChanged("NumberOfPatientsGivenMedicines");
            }
        }

        /// <summary>
        /// The setter raises nothing. CalculatePrescriptionsStatus changes this object's counts in
        /// place and raises the property change itself.
        /// </summary>
        public PrescriptionStatuses PrescriptionStatuses
        {
            get
            {
                return _PrescriptionStatuses;
            }
            set
            {
                _PrescriptionStatuses = value;
            }
        }

        public PrescriptionStatuses PrescriptionConsumablesStatuses
        {
            get
            {
                return _PrescriptionConsumablesStatuses;
            }
            set
            {
                _PrescriptionConsumablesStatuses = value;
            }
        }

        /// <summary>
        /// Keeps, per producer and per StatisticsDisplay, whether a Producer filter is on.
        /// toggleProducerFiltering reads and updates it, and every LoadData run clears it.
        /// </summary>
        public ProducerFilterManager ProducerFilterManager
        {
            get { return _ProducerFilterManager; }
            set { _ProducerFilterManager = value; }
        }
        #endregion

        #region -------------------- Command Properties -------------------------
        public RelayCommand LoadExcelCommand
        {
            get
            {
                // Each run opens a new, non-modal LoadExcelToTableWindow. Nothing here waits for
                // the window or reads its result.
                return _LoadExcelCommand ?? (_LoadExcelCommand = new RelayCommand(
                    delegate()
                    {
                        LoadExcelToTableWindow win = new LoadExcelToTableWindow();
                        win.Show();
                    }
                ));
            }
        }
        public RelayCommand LoadMDMedicinesCommand
        {
            get
            {
                // Same pattern as LoadExcelCommand, for the master-data medicine load window.
                return _LoadMDMedicinesCommand ?? (_LoadMDMedicinesCommand = new RelayCommand(
                    delegate()
                    {
                        LoadMDMedicineToTableWindow win = new LoadMDMedicineToTableWindow();
                        win.Show();
                    }
                ));
            }
        }

        public RelayCommand<RadGridView> AutoGroupBeforePrintCommand
        {
            get
            {
                return _AutoGroupBeforePrintCommand ?? (_AutoGroupBeforePrintCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    // Does nothing for a null grid or when SelectedExportFormat is the text
                    // "none".
                    if (grdv != null && this.SelectedExportFormat != "none")
                    {
                        try
                        {
                            // Notifications are suspended so the grid regroups only once, after
                            // both descriptors are in place. Grouping is by ExecutionDate first
                            // and CommercialName second, which is exactly the grouping
                            // ExportCommand requires for the all-medicines view.
                            grdv.GroupDescriptors.SuspendNotifications();
                            grdv.GroupDescriptors.Clear();
                            addColumnGroupDescriptor(grdv, "ExecutionDate");
                            addColumnGroupDescriptor(grdv, "CommercialName");
                            grdv.GroupDescriptors.ResumeNotifications();
                        }
                        catch (Exception ex)
                        {
                            ExceptionPolicy.HandleException(ex, "UIPolicy");
                            MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την εκτύπωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }));
            }
        }

        public RelayCommand<RadGridView> ExportCommand
        {
            get
            {
                return _ExportCommand ?? (_ExportCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    // Starts as ALL_MEDICINE and is replaced below, either by the saved view or by
                    // the value matched from the grid's name.
                    RadGridView grdView = null;
                    StatisticsDisplay statsDisplay = StatisticsDisplay.ALL_MEDICINE;


                    // if the function is called from the Group Menu  --> Last RadGridView
                    // is stored in variable (currentGrid) and represents Last display's content
                    if (grdv == null)
                    {
                        grdView = currentGrid;
                        statsDisplay = m_CurrentMedStatsDisplay;
                    }
                    else // Regular Print Button Case
                    {
                        grdView = grdv;
                        // Maps the grid's Name to its view, so these strings must match the grid
                        // names exactly. An unknown name ends the command without a message.
                        if (grdv.Name == "statMedicinesGridView")
                        {
                            statsDisplay = StatisticsDisplay.ALL_MEDICINE;
                        }
                        else if (grdv.Name == "statMedicinesGridViewBySoldQuantity")
                        {
                            statsDisplay = StatisticsDisplay.MEDICINE_BY_QUANTITY;
                        }
                        else if (grdv.Name == "statMedicinesGridViewByRetailPrice")
                        {
                            statsDisplay = StatisticsDisplay.MEDICINE_BY_RETAILPRICE;
                        }
                        else if (grdv.Name == "statMedicinesGridViewByMedChange")
                        {
                            statsDisplay = StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST;
                        }
                        else if (grdv.Name == "statPrescsByPatientGridView")
                        {
                            statsDisplay = StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT;
                        }
                        else if (grdv.Name == "statPrescsAnalyticGridView")
                        {
                            statsDisplay = StatisticsDisplay.PRESCRIPTIONS_ANALYTIC;
                        }
                        else if (grdv.Name == "statPrescsConsumablesGridView")
                        {
                            statsDisplay = StatisticsDisplay.PRESCRIPTIONS_CONSUMABLES;
                        }
                        else if (grdv.Name == "statReferralsGridView")
                        {
                            statsDisplay = StatisticsDisplay.REFERRALS;
                        }
                        else if (grdv.Name == "PieGridView")
                        {
                            statsDisplay = StatisticsDisplay.PIECHART;
                        }
                        else
                        {
                            return;
                        }
                    }


                    // A null currentGrid, meaning no view command has run yet, or the "none"
                    // format ends the command silently.
                    if (grdView != null && this.SelectedExportFormat != "none")
                    {
                        try
                        {
                            // Need check only for Medicines Display
                            if(statsDisplay == StatisticsDisplay.ALL_MEDICINE
                                || statsDisplay == StatisticsDisplay.MEDICINE_BY_QUANTITY
                                || statsDisplay == StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                                if (lastSearchedBy != "ΜΗΝΑ ΕΚΤΕΛΕΣΗΣ")
                                {
                                    // lastSearchedBy holds the label that LoadData stores for the
                                    // last finished search. These three views therefore export
                                    // only after an execution-date search has finished loading.
                                    MessageBox.Show("Για να εκτυπωσετε θα πρέπει να έχετε επιλέξει αναζήτηση με μήνα εκτέλεσης.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }

                            if (statsDisplay == StatisticsDisplay.ALL_MEDICINE)
                            {
                                // Requires exactly two group descriptors, ExecutionDate then
                                // CommercialName, in that order, as AutoGroupBeforePrintCommand
                                // sets them up. Both are cast to ColumnGroupDescriptor, so any
                                // other descriptor kind throws into the catch below.
                                if (grdView.GroupDescriptors.Count != 2
                                            || ((ColumnGroupDescriptor)grdView.GroupDescriptors[0]).Column.UniqueName != "ExecutionDate"
                                            || ((ColumnGroupDescriptor)grdView.GroupDescriptors[1]).Column.UniqueName != "CommercialName")
                                {
                                    MessageBox.Show("Για να εκτυπωσετε θα πρέπει να έχετε κάνει group με ημερ/νια εκτέλεσης και μετά με ΕΜΠΟΡΙΚΗ ΟΝΟΜΑΣΙΑ.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }
                            }

                            // Needs a finished search. Without lastSearchedBy and both searched
                            // dates, nothing is exported and no message is shown.
                            if (lastSearchedBy != null && FromDateSearched.HasValue && ToDateSearched.HasValue)
                            {
                                // Generate pdf only if a grid view is bound.
                                DoctorRepository doctorPage = new DoctorRepository(_context);
                                // Uses the first doctor returned by GetPage(0, 1). The initials
                                // are the name's first letter, then the surname's first three
                                // letters, padded with '.' when the surname is shorter. A name
                                // starting with A and the surname Bc give "ABc.".
                                Doctor doctor = doctorPage.GetPage(0, 1).FirstOrDefault();
                                string sDoktorInitials =
                                    (doctor.PersonalDetail.Name[0]).ToString() + doctor.PersonalDetail.Surname[0] +
                                    ((doctor.PersonalDetail.Surname.Length > 1) ? doctor.PersonalDetail.Surname[1] : '.') +
                                    ((doctor.PersonalDetail.Surname.Length > 2) ? doctor.PersonalDetail.Surname[2] : '.');

                                
                                // Every view except REFERRALS first offers a data-sync check.
                                // Referrals go straight to export.
                                if (statsDisplay != StatisticsDisplay.REFERRALS)
                                {
                                    ConfirmWindow dlgResult = new ConfirmWindow("Θέλετε να γίνει έλεγχος αν όλα τα δεδομένα έχουν συγχρονιστεί;", "Προειδοποίηση", "Όχι", "Ναι");
                                    var result = dlgResult.ShowDialog();
                                    // On a true dialog result the export is deferred. The request
                                    // is sent and the command returns, and
                                    // retrievePrescriptionDataNeeded later writes the file from
                                    // exportGrid and exportStatsDisplay.
                                    if (result.HasValue && result.Value)
                                    {
                                        MasterDataUpdateRepository mduRepo = new MasterDataUpdateRepository(_context);
                                        // The master-data update record for medicines supplies the
                                        // last-update time sent below.
                                        MasterDataUpdate mdt = mduRepo.GetMasterDataUpdate("Medicine");

                                        AlvarelWS_CMD ws_cmd = new AlvarelWS_CMD();
                                        // The username and password come from MainViewModel's
                                        // shared settings manager on each run.
                                        ws_cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                                        ws_cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                                        ws_cmd.wsOperation = AlvarelWS_OPERATION.FETCH_MD_SPEC_DATA;

                                        DateTime iFetchMDFromDate = DateTime.MinValue;
                                        DateTime iFetchMDToDate = DateTime.MinValue;
                                        // Utils.GetSyncIntervalForStatistics derives the fetch
                                        // interval from the current pickers, _fromDate and
                                        // _toDate, not from the searched dates. A null picker
                                        // makes the cast throw into the catch.
                                        Utils.GetSyncIntervalForStatistics((DateTime)_fromDate, (DateTime)_toDate, out iFetchMDFromDate, out iFetchMDToDate);

                                        // Dates travel as text: the last update in ISO form down
                                        // to seconds, and the two interval ends as year-month-day.
                                        ws_cmd.data["MedicineLastUpdatedAtFromDB"] = mdt.LastUpdate.ToString("yyyy-MM-ddTHH:mm:ss");
                                        ws_cmd.data["fromDate"] = iFetchMDFromDate.ToString("yyyy-MM-dd");
                                        ws_cmd.data["toDate"] = iFetchMDToDate.ToString("yyyy-MM-dd");
                                        // This view model goes into the command data as the
                                        // caller.
                                        ws_cmd.data["WSCaller"] = this;
                                        exportGrid = grdView;
                                        exportStatsDisplay = statsDisplay;
                                        
                                            eDoctor.Common.Utils.callWsForSynt(ws_cmd, null, false, true);
                                        
                                        return;
                                    }
                                }



                                // Reached when the user declines the check or the view is
                                // REFERRALS. Such exports carry the not-checked verification code.
                                if (this.SelectedExportFormat == PDFFormat)
                                {
                                    // Only the PDF path refuses an empty grid. The XLS path below
                                    // writes whatever the grid holds.
                                    if (grdView.Items.Count == 0)
                                    {
                                        MessageBox.Show("Δεν βρέθηκαν δεδομένα προς εξαγωγή.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                                        return;
                                    }

                                    CreatePdfDocument pdfCreator = new CreatePdfDocument(grdView, statsDisplay, FromDateSearched.Value, ToDateSearched.Value, lastSearchedBy, sDoktorInitials, new VerifiedStatisticsData(VerifiedStatistics.NOT_CHECKED_WITH_HDIKA));
                                    // The pie-chart PDF also takes the type selected in
                                    // PieChartType, which is null if none has been chosen since
                                    // the last load.
                                    if (statsDisplay == StatisticsDisplay.PIECHART)
                                    {
                                        pdfCreator.SetExecutedByMedicineType(this.PieChartType);
                                    }
                                    pdfCreator.ExportData();
                                }
                                else if (this.SelectedExportFormat == XlsFormat)
                                {
                                    XlsExporter xlsCreator = new XlsExporter(grdView, statsDisplay, FromDateSearched.Value, ToDateSearched.Value, lastSearchedBy, sDoktorInitials, new VerifiedStatisticsData(VerifiedStatistics.NOT_CHECKED_WITH_HDIKA));
                                    xlsCreator.ExportData();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionPolicy.HandleException(ex, "UIPolicy");
                            MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την εκτύπωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }));
            }
        }
        public RelayCommand ExportRawMedicinesCommand
        {
            get
            {
                return _ExportRawMedicinesCommand ?? (_ExportRawMedicinesCommand = new RelayCommand(
                delegate()
                {
                    try
                    {
                        // Exports the unmerged rows of the last load. Before any search the
                        // searched dates are null, so .Value throws and the catch reports the
                        // error.
                        XlsRawMedicineExporter xlsCreator = new XlsRawMedicineExporter(m_StandardData, FromDateSearched.Value, ToDateSearched.Value, lastSearchedBy);
                        xlsCreator.ExportData();
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> SearchCommand
        {
            get
            {
                return _SearchCommand ?? (_SearchCommand = new RelayCommand<RadGridView>(
                delegate(RadGridView grdv)
                {
                    try
                    {
                        // Get the first day of next month...
                        DateTime beforeDate = new DateTime(DateTime.Now.AddMonths(1).Year, DateTime.Now.AddMonths(1).Month, 1);

                        // beforeDate is the first day of next month, so ToDate may fall in the
                        // current month but not later. With a null date the lifted > comparison is
                        // false, and DateTime.CompareTo returns 1 for a null argument, so both
                        // checks pass and LoadData runs with that null bound.
                        if (_fromDate > _toDate)
                        {
                            MessageBox.Show("Πρέπει να δώσετε Ημερ/νια απο <= Ημερ/νια έως.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        else if (beforeDate.CompareTo(_toDate) <= 0)
                        {
                            MessageBox.Show("Πρέπει να δώσετε Ημερ/νια έως. <= Σήμερα", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        // LoadData returns as soon as its worker starts, so the budget reload
                        // below runs on this thread while the fetch is still going on. Here the
                        // budget records are limited to the range, unlike the full load at page
                        // load.
                        LoadData(_fromDate, _toDate);
                        LoadDocBudgetData(false, _fromDate, _toDate);
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> AllMedicineCommand
        {
            get
            {
                return _AllMedicineCommand ?? (_AllMedicineCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // currentGrid is replaced even by a null grid, while the current view
                        // changes only for a non-null one. ExportCommand without an argument and
                        // the producer filter then act on this grid.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.ALL_MEDICINE;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά το γκρουπάρισμα με ΑΜΚΑ.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> GroupByCommercialNameSortByQuantityCommand
        {
            get
            {
                return _GroupByCommercialNameSortByQuantityCommand ?? (_GroupByCommercialNameSortByQuantityCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // Same pattern as AllMedicineCommand, for the view merged per name and
                        // month and ordered by sold quantity.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.MEDICINE_BY_QUANTITY;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την ταξινόμηση ανά ποσότητα φαρμάκου.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> GroupByCommercialNameSortByPriceCommand
        {
            get
            {
                return _GroupByCommercialNameSortByPriceCommand ?? (_GroupByCommercialNameSortByPriceCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // Same pattern, for the merged view ordered by total retail price.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.MEDICINE_BY_RETAILPRICE;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την ταξινόμηση ανά συνολική αξία.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> ShowMedChangeCommand
        {
            get
            {
                return _ShowMedChangeCommand ?? (_ShowMedChangeCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // Same pattern, for the rows whose dispensed medicine was marked as
                        // substituted.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την προβολή των αλλαγμένων σκευασμάτων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> ShowPrescsByPatientCommand
        {
            get
            {
                return _ShowPrescsByPatientCommand ?? (_ShowPrescsByPatientCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // Same pattern, for the per-patient ordering of all medicine rows.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την ταξινόμηση ανά ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> ShowPrescsAnalyticCommand
        {
            get
            {
                return _ShowPrescsAnalyticCommand ?? (_ShowPrescsAnalyticCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // Same pattern, for the one-row-per-prescription view.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.PRESCRIPTIONS_ANALYTIC;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την αναλυτική κατάσταση συνταγών.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> ShowPrescsConsumablesCommand
        {
            get
            {
                return _ShowPrescsConsumablesCommand ?? (_ShowPrescsConsumablesCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // Same pattern, for the consumables view. Its grid's items are what
                        // CalculatePrescriptionsConsumablesStatus counts.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.PRESCRIPTIONS_CONSUMABLES;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την προβολή συνταγών αναλωσίμων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> ShowReferralsCommand
        {
            get
            {
                return _ShowReferralsCommand ?? (_ShowReferralsCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // Same pattern, for referrals, the only view whose export skips the sync
                        // check.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.REFERRALS;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την αναλυτική κατάσταση παραπεμπτικών.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<RadGridView> ShowPieChartCommand
        {
            get
            {
                return _ShowPieChartCommand ?? (_ShowPieChartCommand = new RelayCommand<RadGridView>(
                grdv =>
                {
                    try
                    {
                        // Same pattern, for the pie chart, whose PDF export also uses
                        // PieChartType.
                        currentGrid = grdv;
                        if (grdv != null)
                        {
                            m_CurrentMedStatsDisplay = StatisticsDisplay.PIECHART;
                            SetControlsVisibility();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την προβολή του γραφήματος τύπων φαρμάκου.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        public RelayCommand<GridViewRow> OpenPatientRecordViewCommand
        {
            get
            {
                // Created on the first read and reused. Unlike the others, this one is assigned to
                // the field before it is returned.
                this._openPatientRecordViewCommand = this._openPatientRecordViewCommand ?? new RelayCommand<GridViewRow>(
                delegate(GridViewRow arg)
                {
                    try
                    {
                        // A null row means the command did not come from a grid row, so the user
                        // is told to right-click a row.
                        if (arg == null)
                        {
                            MessageBox.Show("Η ενέργεια δεν μπόρεσε να ολοκληρωθεί.\nΠρέπει να κάνετε δεξί κλικ πάνω σε μια γραμμή του πίνακα.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        else
                        {
                            // Only medicine rows carry the PrescriptionNumber used for the lookup.
                            // Any other row type does nothing.
                            PrescribedMedicinesExt presMedExt = arg.DataContext as PrescribedMedicinesExt;
                            if (presMedExt != null)
                            {
                                PrescriptionRepository repo = new PrescriptionRepository(this._context);
                                // The patient comes from the stored prescription with that number.
                                // If none is found, the dereference below throws into the catch.
                                Prescription getPrescription = repo.GetByPrescriptionNumber(presMedExt.PrescriptionNumber);
                                Page page = System.Windows.Application.Current.MainWindow.Content as Page;
                                App currApp = System.Windows.Application.Current as App;
                                // The working area's view model is told which patient to show
                                // before the main page navigates to that view. Of the two values
                                // read above, only the App cast is checked.
                                if (currApp != null)
                                {
                                    ((WorkingAreaViewModel)currApp.WorkingAreaView.DataContext).ShowPatientRecord(getPrescription.Visit.Patient);
                                    page.NavigationService.Navigate(currApp.WorkingAreaView);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
                return this._openPatientRecordViewCommand;
            }
        }

        /// <summary>
        /// Toggles a Producer filter on currentGrid for the current view and keeps
        /// ProducerFilterManager's flag in step. Clicking producer P once adds a StartsWith filter
        /// for P and records it as on; clicking P again removes it and records it as off.
        /// currentGrid must already be set by a view command.
        /// </summary>
        private void toggleProducerFiltering(string Producer)
        {
            bool f = ProducerFilterManager.getProducerFilter(Producer, m_CurrentMedStatsDisplay);
            currentGrid.FilterDescriptors.SuspendNotifications();
            // Filter on: the loop does not stop at the first match, so the last FilterDescriptor
            // on Producer is the one removed.
            if (f)
            {
                FilterDescriptor found = null;
                foreach (var descriptor in currentGrid.FilterDescriptors)
                {
                    if (descriptor is FilterDescriptor)
                    {
                        FilterDescriptor fDescriptor = (FilterDescriptor)descriptor;
                        if (fDescriptor.Member == "Producer")
                        {
                            found = fDescriptor;
                        }
                    }
                }

                if (found != null)
                {
                    currentGrid.FilterDescriptors.Remove(found);
                }
                ProducerFilterManager.setProducerFilter(false, Producer, m_CurrentMedStatsDisplay);
            }
            else
            {
                // Filter off: every existing descriptor is cleared first, including other
                // producers' and non-producer filters, so the grid holds a single producer filter
                // afterwards.
                currentGrid.FilterDescriptors.Clear();
                FilterDescriptor fDesc = new FilterDescriptor();
                fDesc.Member = "Producer";
                // StartsWith matches any producer text that begins with the given value.
                fDesc.Operator = FilterOperator.StartsWith;
                fDesc.Value = Producer;

                currentGrid.FilterDescriptors.Add(fDesc);
                ProducerFilterManager.setProducerFilter(true, Producer, m_CurrentMedStatsDisplay);
            }

            currentGrid.FilterDescriptors.ResumeNotifications();
        }

        public RelayCommand<string> ProducerMedsShortcutCommand
        {
            get
            {
                return _ProducerMedsShortcutCommand ?? (_ProducerMedsShortcutCommand = new RelayCommand<string>(
                Producer =>
                {
                    try
                    {
                        // Producer filtering applies only to the three medicine views. In any
                        // other view the command does nothing.
                        if (m_CurrentMedStatsDisplay == StatisticsDisplay.ALL_MEDICINE
                            || m_CurrentMedStatsDisplay == StatisticsDisplay.MEDICINE_BY_QUANTITY
                            || m_CurrentMedStatsDisplay == StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                        {
                            toggleProducerFiltering(Producer);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την εφαρμογή φίλτρου κατασκευαστή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
            }
        }
        #endregion

        #region -------------------- Constructor --------------------------
        /// <summary>
        /// Creates the helper objects that live as long as the view model. OnPageUnLoaded resets
        /// them instead of replacing them, so bindings keep the same instances.
        /// </summary>
        public MedicinesStatisticsViewModel()
        {
            this.VisibilityManager = new VisibilityManager();

            this.PrescriptionStatuses = new PrescriptionStatuses();
            this.PrescriptionConsumablesStatuses = new PrescriptionStatuses();
            this.ProducerFilterManager = new ProducerFilterManager();
        }
        #endregion

        #region -------------------- Methods ------------------------------
        public override void OnPageLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A context is taken from the service locator on every page load and its
                // connection is opened. OnPageUnLoaded disposes both, so data commands work only
                // between these two events.
                _context = ServiceLocator.Current.GetInstance<IDataContext>();
                ((EDoctorContext)_context).Connection.Open();

                // The default range is the previous month. Subtracting today's day of the month
                // lands on the last day of the previous month, and subtracting that day's number
                // minus one lands on its first day. On the 20th, ToDate moves back 20 days to the
                // end of the previous month.
                ToDate = DateTime.Today.AddDays(0 - DateTime.Today.Day);
                FromDate = ToDate.Value.AddDays(1 - ToDate.Value.Day);
                IsSearchedByExecutionDate = true;

                LoadData(_fromDate, _toDate);
                // At page load every budget record is loaded. Later searches load only the records
                // for the range.
                LoadDocBudgetData(true, _fromDate, _toDate);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override void OnPageUnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ((EDoctorContext)_context).Connection.Dispose();
            // _context is set to null so nothing reuses the disposed context. The next
            // OnPageLoaded gets a new one.
            _context.Dispose();
            _context = null;

            // Reset values
            FromDateSearched = null;
            ToDateSearched = null;
            // The pickers and the remembered search are cleared. The next OnPageLoaded sets the
            // default range and the execution-date mode again.
            FromDate = null;
            ToDate = null;
            lastSearchedBy = null;
            IsSearchedByPublicationDate = false;


            PrescribedMedicinesWrapper = null;
            _prescribedMedicinesWrapper = null;
            ByMedChangeprescribedMedicinesWrapper = null;
            ByRetailPricePrescribedMedicinesWrapper = null;
            BySoldQuantityPrescribedMedicinesWrapper = null;
            ByPatientPrescsWrapper = null;
            PrescsAnalyticWrapper = null;
            PrescsConsumablesWrapper = null;
            PrescribedReferralsWrapper = null;
            ExecutedByMedicineTypeList = null;
            BudgetAlertData = null;
            _BudgetAlertData = null;
            currentGrid = null;

            // The shared helpers are reset in place, so bindings keep pointing to the same
            // objects.
            this.VisibilityManager.Reset();
            this.PrescriptionStatuses.Reset();
            this.PrescriptionConsumablesStatuses.Reset();
        }

        /// <summary>
        /// Fetches, flattens and derives all tab data for the range on a BackgroundWorker. DoWork
        /// fills m_StandardData first because every CalculateSpecialView call and CalculatePieChart
        /// read it. The searched dates and lastSearchedBy are stored only after all views are set.
        /// An exception skips those writes and reaches RunWorkerCompleted as args.Error.
        /// </summary>
        private void LoadData(DateTime? fromDateTime, DateTime? toDateTime)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                try
                {
                    DataLoading = true;
                    
                    string searchedBy = null;


                    IList<PrescribedMedicinesWithPreNum> medlist = null;
                    IList<PrescribedReferral> referlist = null;
                    IList<PrescribedConsumablesWithPreNum> consumableList = null;

                    // Fetch Prescribed Medicines/Referrals/Consumables by given Search
                    if (this.IsSearchedByPublicationDate)
                    {
                        // Publication-date mode. Referrals use the same visit-date fetch in both
                        // modes, and searchedBy records which mode ran for ExportCommand to check.
                        medlist = fetchPrescribedMedicines(fromDateTime, toDateTime);
                        consumableList = fetchPrescribedConsumables(fromDateTime, toDateTime);
                        referlist = fetchAllPrescribedReferrals(fromDateTime, toDateTime);
                        searchedBy = "ΜΗΝΑ ΈΚΔΟΣΗΣ";
                    }
                    else if (this.IsSearchedByExecutionDate)
                    {
                        // Execution-date mode. Its label is the one ExportCommand requires for the
                        // three medicine views.
                        medlist = fetchPrescribedMedicinesByExecutionDate(fromDateTime, toDateTime);
                        consumableList = fetchPrescribedConsumablesByExecutionDate(fromDateTime, toDateTime);
                        referlist = fetchAllPrescribedReferrals(fromDateTime, toDateTime);
                        searchedBy = "ΜΗΝΑ ΕΚΤΕΛΕΣΗΣ";
                    }
                    else
                    {
                        // No mode flag is set, so the exception ends the work before any view is
                        // replaced.
                        throw new Exception("Radio Button not selected.");
                    }

                    IList<PrescribedMedicinesExt> allPrescMed = new List<PrescribedMedicinesExt>();
                    IList<PrescribedMedicinesExt> allPrescConsumables = new List<PrescribedMedicinesExt>();
                    IList<PrescribedReferralExt> allPrescRefer = new List<PrescribedReferralExt>();


                    // Transform fetched object to PrescribedMedicineExt object (Prescribed Medicines)
                    PrescribedMedicinesExt medExt;
                    // Each fetched medicine becomes one PrescribedMedicinesExt. Medicine,
                    // Quantity, Dose, DoseQuantity, Prescription and Status are dereferenced
                    // directly, so a record missing any of them throws and ends the load.
                    foreach (PrescribedMedicinesWithPreNum i in medlist)
                    {
                        medExt = new PrescribedMedicinesExt();
                        medExt.PrescriptionNumber = i.PrescriptionNumber;

                        medExt.Barcode = i.prescMed.Medicine.Barcode;
                        medExt.ActiveSubstance = i.prescMed.ActiveSubstance;
                        medExt.CommercialName = i.prescMed.Medicine.CommercialName;
                        medExt.MedicinePrescribedByDoctor = i.prescMed.MedicinePrescribedByDoctor;
                        // Marked "ΟΧΙ" when both names are non-empty and the doctor's text,
                        // upper-cased with the invariant culture, contains the first
                        // space-separated word of the commercial name; otherwise "ΝΑΙ". For the
                        // commercial name "ABC 20MG" and the doctor's text "abc tab", "ABC" is
                        // found, so the row gets "ΟΧΙ".
                        medExt.MedChangedByPharmacist = ((i.prescMed.Medicine.CommercialName != "") && (i.prescMed.MedicinePrescribedByDoctor != "")
                                                        && i.prescMed.MedicinePrescribedByDoctor.ToUpper(CultureInfo.InvariantCulture).Contains(i.prescMed.Medicine.CommercialName.ToUpper(CultureInfo.InvariantCulture).Split(' ')[0]))
                                                            ? "ΟΧΙ" : "ΝΑΙ";
                        medExt.Quantity = i.prescMed.Quantity.Title;
                        medExt.DoseTitle = i.prescMed.Dose.Title;
                        medExt.DoseQuantity = i.prescMed.DoseQuantity.Title;
                        medExt.ResidualQuantity = i.prescMed.ResidualQuantity;
                        medExt.PublicationDate = i.prescMed.Prescription.PublicationDate.ToString("dd'/'MM'/'yyyy");
                        medExt.DeadlineDate = (i.prescMed.Prescription.DeadlineDate != null) ? i.prescMed.Prescription.DeadlineDate.Value.ToString("dd'/'MM'/'yyyy") : "";
                        medExt.ExecutionDate = new ExecutionDateWithSort(i.prescMed.Prescription.ExecutionDate);
                        medExt.PrescriptionStatus = i.prescMed.Prescription.Status.Title;
                        medExt.RetailPriceFor1Quantity = i.prescMed.RetailPrice;
                        // The price counts only the dispensed units: unit price times quantity
                        // minus residual, both converted by Utils.ConvertStringToInt. A unit price
                        // of 2.50, quantity "3" and residual "1" give 2.50 × 2 = 5.00.
                        medExt.RetailPrice = i.prescMed.RetailPrice * (Utils.ConvertStringToInt(i.prescMed.Quantity.Title) - Utils.ConvertStringToInt(i.prescMed.ResidualQuantity));
                        // This price and MedChangedByPharmacistInt below hold the value only for
                        // rows marked "ΟΧΙ" and 0 otherwise, so the merged views can sum them
                        // directly.
                        medExt.RetailPriceMedPrescrByDoctor = (medExt.MedChangedByPharmacist == "ΟΧΙ") ? medExt.RetailPrice : 0M;
                        medExt.quantityAsInt = Utils.ConvertStringToInt(i.prescMed.Quantity.Title);
                        medExt.soldQuantityAsInt = Utils.ConvertStringToInt(i.prescMed.Quantity.Title) - Utils.ConvertStringToInt(i.prescMed.ResidualQuantity);
                        medExt.MedChangedByPharmacistInt = (medExt.MedChangedByPharmacist == "ΟΧΙ") ? medExt.soldQuantityAsInt : 0;
                        medExt.Repetition = i.Repetition;
                        medExt.PatientName = i.PatientName;
                        medExt.PatientSurname = i.PatientSurname;
                        medExt.PatientAMKA = i.PatientAMKA;
                        // The master-data fields stay null when no master-data medicine shares the
                        // barcode. CalculatePieChart then leaves the row out of every type bucket.
                        if (i.MDMedData != null)
                        {
                            medExt.MedicineTypeAll = i.MDMedData.MedicineTypeAll;
                            medExt.Producer = i.MDMedData.Producer;
                            medExt.ATCCode = i.MDMedData.ATCCode;
                        }

                        allPrescMed.Add(medExt);
                    }
                    // m_StandardData is replaced before the views are derived. The consumables
                    // built next are kept in their own list and never enter it.
                    m_StandardData = allPrescMed;


                    // Transform fetched object to PrescribedMedicineExt object (PrescribedConsumables)
                    foreach (PrescribedConsumablesWithPreNum i in consumableList)
                    {
                        medExt = new PrescribedMedicinesExt();
                        medExt.PrescriptionNumber = i.PrescriptionNumber;

                        medExt.Barcode = i.prescConsumable.Medicine.Barcode;
                        medExt.CommercialName = i.prescConsumable.Medicine.CommercialName;
                        medExt.MedicinePrescribedByDoctor = i.prescConsumable.MedicinePrescribedByDoctor;
                        // Same substitution test and pricing as for medicines, but quantity, dose
                        // quantity and residual come as text straight from the consumable. No
                        // active substance, repetition or master data is set.
                        medExt.MedChangedByPharmacist = ((i.prescConsumable.Medicine.CommercialName != "") && (i.prescConsumable.MedicinePrescribedByDoctor != "")
                                                        && i.prescConsumable.MedicinePrescribedByDoctor.ToUpper(CultureInfo.InvariantCulture).Contains(i.prescConsumable.Medicine.CommercialName.ToUpper(CultureInfo.InvariantCulture).Split(' ')[0]))
                                                            ? "ΟΧΙ" : "ΝΑΙ";
                        medExt.Quantity = i.prescConsumable.Quantity;
                        medExt.DoseTitle = i.prescConsumable.DoseUnit.Title;
                        medExt.DoseQuantity = i.prescConsumable.DoseQuantity;
                        medExt.ResidualQuantity = i.prescConsumable.ResidualQuantity;
                        medExt.PublicationDate = i.prescConsumable.Prescription.PublicationDate.ToString("dd'/'MM'/'yyyy");
                        medExt.DeadlineDate = (i.prescConsumable.Prescription.DeadlineDate != null) ? i.prescConsumable.Prescription.DeadlineDate.Value.ToString("dd'/'MM'/'yyyy") : "";
                        medExt.ExecutionDate = new ExecutionDateWithSort(i.prescConsumable.Prescription.ExecutionDate);
                        medExt.PrescriptionStatus = i.prescConsumable.Prescription.Status.Title;
                        medExt.RetailPriceFor1Quantity = i.prescConsumable.RetailPrice;
                        medExt.RetailPrice = i.prescConsumable.RetailPrice * (Utils.ConvertStringToInt(i.prescConsumable.Quantity) - Utils.ConvertStringToInt(i.prescConsumable.ResidualQuantity));
                        medExt.RetailPriceMedPrescrByDoctor = (medExt.MedChangedByPharmacist == "ΟΧΙ") ? medExt.RetailPrice : 0M;
                        medExt.quantityAsInt = Utils.ConvertStringToInt(i.prescConsumable.Quantity);
                        medExt.soldQuantityAsInt = Utils.ConvertStringToInt(i.prescConsumable.Quantity) - Utils.ConvertStringToInt(i.prescConsumable.ResidualQuantity);
                        medExt.MedChangedByPharmacistInt = (medExt.MedChangedByPharmacist == "ΟΧΙ") ? medExt.soldQuantityAsInt : 0;
                        medExt.PatientName = i.PatientName;
                        medExt.PatientSurname = i.PatientSurname;
                        medExt.PatientAMKA = i.PatientAMKA;

                        // Consumable rows whose status contains the "ΑΚΥΡ" text are left out.
                        // Medicine rows are not filtered here.
                        if(!medExt.PrescriptionStatus.Contains("ΑΚΥΡ"))
                            allPrescConsumables.Add(medExt);
                    }


                    // Transform fetched object to PrescribedMedicineExt object (Prescribed Referrals)
                    PrescribedReferralExt referExt;
                    // Referrals are built only when both bounds are present. A null bound leaves
                    // the referral list empty.
                    if (fromDateTime.HasValue)
                    {
                        DateTime from = fromDateTime.Value;
                        if (toDateTime.HasValue)
                        {
                            DateTime to = toDateTime.Value;

                            foreach (PrescribedReferral i in referlist)
                            {
                                // The referral's date is parsed from its number, not taken from
                                // the fetched PublicationDate. The first two digits become the
                                // year after a "20" prefix, the next two the month and the next
                                // two the day. A shorter or non-numeric number throws and ends the
                                // load.
                                int iIndYear = System.Convert.ToInt32("20" + i.ReferralNumber.Substring(0, 2));
                                int iIndMonth = System.Convert.ToInt32(i.ReferralNumber.Substring(2, 2));
                                int iIndDay = System.Convert.ToInt32(i.ReferralNumber.Substring(4, 2));
                                DateTime conv = new DateTime(iIndYear, iIndMonth, iIndDay);

                                // A referral is kept only when the parsed date lies in the range,
                                // both ends included.
                                if (conv.Ticks >= from.Ticks)
                                {
                                    if (conv.Ticks <= to.Ticks)
                                    {
                                        referExt = new PrescribedReferralExt();
                                        referExt.ReferralNumber = i.ReferralNumber;
                                        referExt.ReferralStatus = i.ReferralStatus;
                                        referExt.PublicationDate = conv.ToString("dd'/'MM'/'yyyy");

                                        referExt.PatientName = i.PatientName;
                                        referExt.PatientSurname = i.PatientSurname;
                                        referExt.PatientAMKA = i.PatientAMKA;
                                        referExt.ExaminationCategory = i.ExaminationCategory;

                                        // Referrals whose status contains the "ΑΚΥΡ" text are left
                                        // out.
                                        if(!referExt.ReferralStatus.Contains("ΑΚΥΡ"))
                                            allPrescRefer.Add(referExt);
                                    }
                                }
                            }
                        }
                    }

                    // Each tab's collection is derived from m_StandardData by its own operation.
                    // ALL_MEDICINE wraps the list as it is, while the other actions get new lists
                    // of clones from Cook.
                    MedicineStatisticsOperation op;
                    op = new MedicineStatisticsOperation();
                    op.MedicineStatsAction = StatisticsDisplay.ALL_MEDICINE;
                    this.PrescribedMedicinesWrapper = CalculateSpecialView(op);

                    op = new MedicineStatisticsOperation();
                    op.MedicineStatsAction = StatisticsDisplay.MEDICINE_BY_QUANTITY;
                    this.BySoldQuantityPrescribedMedicinesWrapper = CalculateSpecialView(op);

                    op = new MedicineStatisticsOperation();
                    op.MedicineStatsAction = StatisticsDisplay.MEDICINE_BY_RETAILPRICE;
                    this.ByRetailPricePrescribedMedicinesWrapper = CalculateSpecialView(op);

                    op = new MedicineStatisticsOperation();
                    op.MedicineStatsAction = StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST;
                    this.ByMedChangeprescribedMedicinesWrapper = CalculateSpecialView(op);

                    op = new MedicineStatisticsOperation();
                    op.MedicineStatsAction = StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT;
                    this.ByPatientPrescsWrapper = CalculateSpecialView(op);

                    op = new MedicineStatisticsOperation();
                    op.MedicineStatsAction = StatisticsDisplay.PRESCRIPTIONS_ANALYTIC;
                    this.PrescsAnalyticWrapper = CalculateSpecialView(op);

                    // Consumables and referrals skip Cook and are wrapped just as they were built.
                    this.PrescsConsumablesWrapper = new ReadOnlyCollection<PrescribedMedicinesExt>(allPrescConsumables);
                    this.PrescribedReferralsWrapper = new ReadOnlyCollection<PrescribedReferralExt>(allPrescRefer);



                    // Calculate  ReportType objects for pie chart
                    this.PieChartType = null;
                    // PieChartType is cleared first so a type selected in the previous load does
                    // not stay selected.
                    this.ExecutedByMedicineTypeList = CalculatePieChart();



                    // Keep last Search beggings
                    FromDateSearched = fromDateTime;
                    ToDateSearched = toDateTime;
                    // These three values are stored only after every view above has been set. A
                    // failed load therefore keeps the previous search's dates and label.
                    lastSearchedBy = searchedBy;

                    // Reset values for producer filters
                    ProducerFilterManager.ClearAllFilters();
                }
                finally
                {
                    // DataLoading is cleared in finally so the busy state ends even when a fetch
                    // throws. The exception is reported when the worker completes.
                    DataLoading = false;
                }
            };

            worker.RunWorkerCompleted += (sender, args) =>
            {
                // BackgroundWorker raises this event through the synchronization context of the
                // thread that started it. When started from the UI thread, the error is handled
                // and shown there.
                if (args.Error != null)
                {
                    ExceptionPolicy.HandleException(args.Error, "UIPolicy");
                    MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };

            worker.RunWorkerAsync();
        }

        // The prescribed medicines, consumables and referrals of the range, read from this page's
        // context: by publication date, or by the prescription's execution date.
        private IList<PrescribedMedicinesWithPreNum> fetchPrescribedMedicines(DateTime? fromDateTime, DateTime? toDateTime)
        {
            return PrescribedMedicinesWithPreNum.Fetch(_context, fromDateTime, toDateTime, false);
        }

        private IList<PrescribedMedicinesWithPreNum> fetchPrescribedMedicinesByExecutionDate(DateTime? fromDateTime, DateTime? toDateTime)
        {
            return PrescribedMedicinesWithPreNum.Fetch(_context, fromDateTime, toDateTime, true);
        }

        private IList<PrescribedConsumablesWithPreNum> fetchPrescribedConsumables(DateTime? fromDateTime, DateTime? toDateTime)
        {
            return PrescribedConsumablesWithPreNum.Fetch(_context, fromDateTime, toDateTime, false);
        }

        private IList<PrescribedConsumablesWithPreNum> fetchPrescribedConsumablesByExecutionDate(DateTime? fromDateTime, DateTime? toDateTime)
        {
            return PrescribedConsumablesWithPreNum.Fetch(_context, fromDateTime, toDateTime, true);
        }

        private IList<PrescribedReferral> fetchAllPrescribedReferrals(DateTime? fromDateTime, DateTime? toDateTime)
        {
            return PrescribedReferral.Fetch(_context, fromDateTime, toDateTime);
        }

        /// <summary>
        /// Returns a read-only wrapper. For ALL_MEDICINE it wraps m_StandardData itself, so that
        /// grid shows the very rows the other views were cloned from. For any other action it wraps
        /// Cook's new list.
        /// </summary>
        private ICollection<PrescribedMedicinesExt> CalculateSpecialView(MedicineStatisticsOperation operation)
        {
            IList<PrescribedMedicinesExt> medlist = null;

            if (operation.MedicineStatsAction == StatisticsDisplay.ALL_MEDICINE)
            {
                medlist = m_StandardData;
            }
            else
            {
                if (m_StandardData == null)
                {
                    medlist = null;
                }
                else
                {
                    medlist = operation.Cook(m_StandardData);
                }
            }

            return new ReadOnlyCollection<PrescribedMedicinesExt>(medlist);
        }

        /// <summary>
        /// Sorts the loaded medicine rows into buckets by MedicineTypeAll for the pie chart. Rows
        /// with an empty commercial name or a null type are left out, since only a non-null type
        /// ever opens a bucket. Rows of types G, R, G give two buckets, with two rows in G. Each
        /// bucket then builds its per-name breakdown, and the list is sorted by type code.
        /// </summary>
        private ICollection<ExecutedByMedicineType> CalculatePieChart()
        {
            List<ExecutedByMedicineType> total = new List<ExecutedByMedicineType>();

            // Returns null before any load, and an empty list when no row qualifies.
            if (m_StandardData == null)
                return null;

            foreach (PrescribedMedicinesExt prescMedExt in m_StandardData)
            {
                if (prescMedExt.CommercialName.Equals(""))
                    continue;

                ExecutedByMedicineType toModify = null;
                // Linear search through the buckets, which number as many as the distinct type
                // codes seen so far.
                foreach (ExecutedByMedicineType item in total)
                {
                    if (item.MedicineTypeAll == prescMedExt.MedicineTypeAll)
                    {
                        toModify = item;
                        break;
                    }
                }

                if (toModify != null)
                {
                    toModify.AddItem(prescMedExt);
                }
                else if(prescMedExt.MedicineTypeAll != null)
                {
                    toModify = new ExecutedByMedicineType(prescMedExt.MedicineTypeAll);
                    total.Add(toModify);
                    toModify.AddItem(prescMedExt);
                }
            }

            foreach (ExecutedByMedicineType toGroup in total)
            {
                toGroup.GroupAndSort();
            }
            total.Sort();

            return total;
        }
        /// <summary>
        /// Called from outside to choose the type whose medicines the pie-chart view lists. The
        /// same value goes into a PIECHART PDF.
        /// </summary>
        public void setPieMedicinesByTypeList(ExecutedByMedicineType type)
        {
            this.PieChartType = type;
        }

        /// <summary>
        /// Replaces BudgetAlertData with a read-only list of budget records: all of them when
        /// loadAll is true, otherwise those the repository returns for the range. Runs on the
        /// calling thread, using the page's context.
        /// </summary>
        private void LoadDocBudgetData(bool loadAll, DateTime? fromDateTime, DateTime? toDateTime)
        {
            DocMonthBudgetRepository docBudgetRepository = new DocMonthBudgetRepository(_context);
            IList<DocMonthBudget> docBudgetAPI = null;


            // load all DocBudget data 
            if (loadAll)
            {
                docBudgetAPI = docBudgetRepository.All();
            }
            else // load alert budget data by given date
            {
                docBudgetAPI = docBudgetRepository.fetchDocBudgetByDateRange(fromDateTime, toDateTime);
            }

            IList<DocMonthBudget> docBudget = new List<DocMonthBudget>();


            // The records are copied into a new list, which the read-only wrapper then holds.
            foreach (DocMonthBudget item in docBudgetAPI)
            {
                docBudget.Add(item);
            }

            BudgetAlertData = new ReadOnlyCollection<DocMonthBudget>(docBudget);
        }

        // Determines the buttons' Visibility based on what view is activated.
        private void SetControlsVisibility()
        {
            // The manager's visibility state changes in place, so the property change is raised by
            // name for the bindings to read it again.
            this.VisibilityManager.setControlVisibility(m_CurrentMedStatsDisplay);
            this.RaisePropertyChanged("VisibilityManager");

            // Configures the available export formats
            if (m_CurrentMedStatsDisplay == StatisticsDisplay.ALL_MEDICINE)
            {
                // The all-medicines view offers only PDF, and the index is reset to select that
                // single entry. Other views get both formats and keep their current index.
                this.ExportFormats = new string[] { PDFFormat };
                this.SelectedFormatIndex = 0;
            }
            else
            {
                this.ExportFormats = new string[] { PDFFormat, XlsFormat };
            }
        }

        private void addColumnGroupDescriptor(RadGridView grdv, string groupMember)
        {
            // The column is looked up by unique name in the grid's columns and grouped in
            // ascending order. That column must exist in the grid.
            ColumnGroupDescriptor grouping = new ColumnGroupDescriptor();
            grouping.Column = grdv.Columns[groupMember];
            grouping.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
            grdv.GroupDescriptors.Add(grouping);
        }

        /// <summary>
        /// Counts the top-level groups among the grid's items. Without grouping, Groups is null and
        /// the count is 0.
        /// </summary>
        public void CalculatePatients(RadGridView grid)
        {
            if (grid.Items.Groups != null)
                NumberOfPatientsGivenMedicines = grid.Items.Groups.Count;
            else
                NumberOfPatientsGivenMedicines = 0;
        }
        /// <summary>
        /// Recounts the statuses over the grid's current items, so the grid's own filters apply.
        /// Counts go by status prefix, and a status matching no prefix adds only to the cost. The
        /// loop stops at the first item that is not a PrescribedMedicinesExt, and the summed cost
        /// is divided by grid.Items.Count. Three rows priced 10, 20 and 30 give an average of 20.
        /// </summary>
        public void CalculatePrescriptionsStatus(RadGridView grid)
        {
            this.PrescriptionStatuses.ExecutedCount = 0;
            this.PrescriptionStatuses.ExecutedPartiallyCount = 0;
            this.PrescriptionStatuses.PrescribedCount = 0;
            this.PrescriptionStatuses.PrescriptionCostAverage = 0M;
            foreach (object obj in grid.Items)
            {
                if (!(obj is PrescribedMedicinesExt))
                    break;
                PrescribedMedicinesExt tempObj = (PrescribedMedicinesExt)obj;

                if (tempObj.PrescriptionStatus.StartsWith("ΕΚΤΕΛ"))
                    this.PrescriptionStatuses.ExecutedCount++;

                if (tempObj.PrescriptionStatus.StartsWith("ΜΕΡ"))
                    this.PrescriptionStatuses.ExecutedPartiallyCount++;

                if (tempObj.PrescriptionStatus.StartsWith("ΣΥΝΤ"))
                    this.PrescriptionStatuses.PrescribedCount++;

                this.PrescriptionStatuses.PrescriptionCostAverage += (tempObj.RetailPrice);
            }

            if (grid.Items.Count != 0)
                this.PrescriptionStatuses.PrescriptionCostAverage /= grid.Items.Count;
            else
                this.PrescriptionStatuses.PrescriptionCostAverage = 0M;
            // Raised by hand because the counts changed inside the object, and the property's
            // setter raises nothing anyway.
            RaisePropertyChanged("PrescriptionStatuses");
        }
        /// <summary>
        /// Same calculation as CalculatePrescriptionsStatus, written into the consumables totals
        /// and raising that property instead.
        /// </summary>
        public void CalculatePrescriptionsConsumablesStatus(RadGridView grid)
        {
            this.PrescriptionConsumablesStatuses.ExecutedCount = 0;
            this.PrescriptionConsumablesStatuses.ExecutedPartiallyCount = 0;
            this.PrescriptionConsumablesStatuses.PrescribedCount = 0;
            this.PrescriptionConsumablesStatuses.PrescriptionCostAverage = 0M;
            foreach (object obj in grid.Items)
            {
                if (!(obj is PrescribedMedicinesExt))
                    break;
                PrescribedMedicinesExt tempObj = (PrescribedMedicinesExt)obj;

                if (tempObj.PrescriptionStatus.StartsWith("ΕΚΤΕΛ"))
                    this.PrescriptionConsumablesStatuses.ExecutedCount++;

                if (tempObj.PrescriptionStatus.StartsWith("ΜΕΡ"))
                    this.PrescriptionConsumablesStatuses.ExecutedPartiallyCount++;

                if (tempObj.PrescriptionStatus.StartsWith("ΣΥΝΤ"))
                    this.PrescriptionConsumablesStatuses.PrescribedCount++;

                this.PrescriptionConsumablesStatuses.PrescriptionCostAverage += (tempObj.RetailPrice);
            }

            if (grid.Items.Count != 0)
                this.PrescriptionConsumablesStatuses.PrescriptionCostAverage /= grid.Items.Count;
            else
                this.PrescriptionConsumablesStatuses.PrescriptionCostAverage = 0M;
            RaisePropertyChanged("PrescriptionConsumablesStatuses");
        }


        /// <summary>
        /// Checks each given prescription number, then exports the grid and view saved by
        /// ExportCommand. A number with no stored prescription, or one whose status title lacks the
        /// executed-status text checked here, counts as a problem. With any problem or stale master
        /// data, the user can export anyway with the counts attached or start a date-range sync
        /// instead. With no problem, the export is marked as checked and updated.
        /// </summary>
        public void retrievePrescriptionDataNeeded(List<string> preBarcodes, bool MDMedicinesUpToDate)
        {
            try
            {
                int iProblematicPrescriptions = 0;

                // For each barcode make a search
                PrescriptionRepository presRepo = new PrescriptionRepository(_context);

                // preBarcodes must not be null. An empty list finds no problems.
                foreach (string barcode in preBarcodes)
                {
                    Prescription retrieved = presRepo.GetByPrescriptionNumber(barcode);

                    if (retrieved == null)
                    {
                        iProblematicPrescriptions++;
                        continue;
                    }

                    if (!retrieved.Status.Title.Contains("ΕΚΤΕΛΕΣΜΕΝΗ"))
                    {
                        iProblematicPrescriptions++;
                    }
                }

                if (iProblematicPrescriptions > 0 || !MDMedicinesUpToDate)
                {
                    // The message names the problem kinds present. With 2 failing prescriptions
                    // and stale master data, the parenthesis holds "2 συνταγές-δεδομένα Η/Σ". With
                    // only stale master data, it starts at the dash.
                    string err = "Υπάρχουν ελλιπή δεδομένα (" + ((iProblematicPrescriptions > 0) ? iProblematicPrescriptions.ToString() + " συνταγές" : "") +
                                                    ((!MDMedicinesUpToDate) ? "-δεδομένα Η/Σ" : "") + "). \nΘέλετε να γίνει εκτύπωση;";

                    ConfirmWindow dlgResult = new ConfirmWindow(err, "Ενημέρωση", "Όχι, να γίνει συγχρονισμός", "Ναι");
                    var result = dlgResult.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        // The counts travel with the export, where getValidationCode turns them
                        // into its B1 text.
                        VerifiedStatisticsData VSD = new VerifiedStatisticsData(VerifiedStatistics.CHECKED_AND_NOT_UPDATED_BY_HDIKA);
                        VSD.iProblematicPrescriptions = iProblematicPrescriptions;
                        VSD.bProblematicMasterData = !MDMedicinesUpToDate;

                        ExportInFile(exportGrid, exportStatsDisplay, VSD);
                    }
                    else
                    {  // call hdika to process data
                        DateTime iFetchMDFromDate = DateTime.MinValue;
                        DateTime iFetchMDToDate = DateTime.MinValue;
                        // Declining starts a sync over the interval derived from the current
                        // pickers, and no export happens on this path.
                        Utils.GetSyncIntervalForStatistics((DateTime)_fromDate, (DateTime)_toDate, out iFetchMDFromDate, out iFetchMDToDate);

                        ServiceLocator.Current.GetInstance<MainViewModel>().syncWithWS(true, AlvarelWS_OPERATION.FETCH_FROM_DATE, null, iFetchMDFromDate, iFetchMDToDate);
                    }
                }
                else
                {
                    MessageBox.Show("Όλα τα δεδομένα έχουν συγχρονιστεί επιτυχώς!", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);

                    // Every number was found with the checked status and master data was current,
                    // so the export gets the checked-and-updated code.
                    VerifiedStatisticsData VSD = new VerifiedStatisticsData(VerifiedStatistics.CHECKED_AND_UPDATED_BY_HDIKA);
                    ExportInFile(exportGrid, exportStatsDisplay, VSD);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// This writes the file from the grid and view that were passed in by the caller.
        /// </summary>
        private void ExportInFile(RadGridView gridView, StatisticsDisplay statsDisplay, VerifiedStatisticsData verifiedStatisticsData)
        {
            // Same doctor lookup and initials as ExportCommand. Here the verification result comes
            // from the caller instead of always being not-checked.
            DoctorRepository doctorPage = new DoctorRepository(_context);
            Doctor doctor = doctorPage.GetPage(0, 1).FirstOrDefault();
            string sDoktorInitials =
                (doctor.PersonalDetail.Name[0]).ToString() + doctor.PersonalDetail.Surname[0] +
                ((doctor.PersonalDetail.Surname.Length > 1) ? doctor.PersonalDetail.Surname[1] : '.') +
                ((doctor.PersonalDetail.Surname.Length > 2) ? doctor.PersonalDetail.Surname[2] : '.');

            if (this.SelectedExportFormat == PDFFormat)
            {
                // As in ExportCommand, only PDF refuses an empty grid.
                if (gridView.Items.Count == 0)
                {
                    MessageBox.Show("Δεν βρέθηκαν δεδομένα προς εξαγωγή.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                CreatePdfDocument pdfCreator = new CreatePdfDocument(gridView, statsDisplay, FromDateSearched.Value, ToDateSearched.Value, lastSearchedBy, sDoktorInitials, verifiedStatisticsData);
                if (statsDisplay == StatisticsDisplay.PIECHART)
                    pdfCreator.SetExecutedByMedicineType(this.PieChartType);
                
                pdfCreator.ExportData();
            }
            else if (this.SelectedExportFormat == XlsFormat)
            {
                XlsExporter xlsCreator = new XlsExporter(gridView, statsDisplay, FromDateSearched.Value, ToDateSearched.Value, lastSearchedBy, sDoktorInitials, verifiedStatisticsData);
                xlsCreator.ExportData();
            }
        }
        #endregion

        #region -------------------- InnerClasses ------------------------
        /// <summary>
        /// One flattened row per prescribed medicine or consumable. In the merged views it is one
        /// row per commercial name and execution month, with summed amounts and PatientAMKA values
        /// joined by "-".
        /// </summary>
        public class PrescribedMedicinesExt : ICloneable
        {
            #region -------------------- Properties ------------------------
            public string PrescriptionNumber { get; set; }
            public string Barcode { get; set; }
            public string ActiveSubstance { get; set; }
            public string CommercialName { get; set; }
            public string MedicinePrescribedByDoctor { get; set; }
            public string MedChangedByPharmacist { get; set; }
            public int MedChangedByPharmacistInt { get; set; }
            public string Quantity { get; set; }
            public string DoseTitle { get; set; }
            public string PublicationDate { get; set; }
            public string DeadlineDate { get; set; }
            public ExecutionDateWithSort ExecutionDate { get; set; }
            public string ResidualQuantity { get; set; }
            public string PrescriptionStatus { get; set; }
            public decimal RetailPriceFor1Quantity { get; set; }
            public decimal RetailPrice { get; set; }
            public decimal RetailPriceMedPrescrByDoctor { get; set; }
            public string Repetition { get; set; }
            public string PatientName { get; set; }
            public string PatientSurname { get; set; }
            public string PatientAMKA { get; set; }
            public int quantityAsInt { get; set; }
            public int soldQuantityAsInt { get; set; }
            public string MedicineTypeAll { get; set; }
            public string Producer { get; set; }
            public string ATCCode { get; set; }
            public string DoseQuantity { get; set; }
            public int NumOfChanges { get; set; }
            #endregion

            public object Clone()
            {
                // MemberwiseClone shares every reference, so ExecutionDate is cloned separately.
                // Cook later moves the clone's ExecutionFullDate, which must not change the row in
                // m_StandardData. The other references are strings, which are immutable.
                PrescribedMedicinesExt prescMedExt = (PrescribedMedicinesExt)this.MemberwiseClone();
                prescMedExt.ExecutionDate = (ExecutionDateWithSort)this.ExecutionDate.Clone();
                return prescMedExt;
            }

            /// <summary>
            /// Counts the distinct patients in a merged row by splitting PatientAMKA on "-", the
            /// separator Cook joins with. "A-B-A" gives 2, and an unmerged row gives 1.
            /// </summary>
            public int getDistinctAMKAs()
            {
                string[] parts = this.PatientAMKA.Split('-');
                List<string> AMKAList = new List<string>();

                for (int i = 0; i < parts.Length; i++)
                {
                    if (!AMKAList.Contains(parts[i]))
                    {
                        AMKAList.Add(parts[i]);
                    }
                }

                return AMKAList.Count;
            }
        }
        /// <summary>
        /// Execution date that sorts, compares and displays by month. ToString returns the month
        /// text, which is what the grid shows.
        /// </summary>
        public class ExecutionDateWithSort : IComparable, ICloneable
        {
            #region -------------------- Constructor ------------------------
            public ExecutionDateWithSort(DateTime? dt)
            {
                this.ExecutionFullDate = dt;
                // ExecutionMonth is fixed here as month/year text, or empty for no date. Later
                // changes to ExecutionFullDate do not update it.
                this.ExecutionMonth = (dt != null) ? dt.Value.ToString("MM'/'yyyy") : "";
            }
            #endregion

            #region -------------------- Properties ------------------------
            public DateTime? ExecutionFullDate { get; set; }

            public string ExecutionMonth { get; set; }
            #endregion

            #region -------------------- Methods ------------------------
            /// <summary>
            /// Empty for no date; otherwise the short date in the current culture, not the month
            /// text.
            /// </summary>
            public string getLastExecutionShortDateString()
            {
                if (ExecutionFullDate == null)
                    return "";
                else
                    return ExecutionFullDate.Value.ToShortDateString();
            }

            public int CompareTo(object obj)
            {
                // Null dates sort first. A null date on this side returns -1 before the other side
                // is examined, and a null on the other side returns 1.
                if (obj == null) return 1;

                ExecutionDateWithSort otherRef = obj as ExecutionDateWithSort;
                if (otherRef != null)
                {

                    if (this.ExecutionFullDate == null)
                    {
                        return -1;
                    }
                    else if (otherRef.ExecutionFullDate == null)
                    {
                        return 1;
                    }


                    if (this.ExecutionFullDate != null)
                    {
                        if (otherRef.ExecutionFullDate != null)
                        {
                            // Only year and month are compared, so two dates in the same month
                            // compare as 0 whatever their days.
                            int localFirstYear, secondYear, localFirstMonth, secondMonth;

                            localFirstYear = this.ExecutionFullDate.Value.Year;
                            secondYear = otherRef.ExecutionFullDate.Value.Year;

                            localFirstMonth = this.ExecutionFullDate.Value.Month;
                            secondMonth = otherRef.ExecutionFullDate.Value.Month;

                            if (localFirstYear > secondYear)
                            {
                                return 1;
                            }
                            else if (localFirstYear < secondYear)
                            {
                                return -1;
                            }


                            if (localFirstMonth > secondMonth)
                            {
                                return 1;
                            }
                            else if (localFirstMonth < secondMonth)
                            {
                                return -1;
                            }

                            return 0;
                        }
                    }

                    return -1;
                }
                else
                    throw new ArgumentException("Object is not an ExecutionDateWithSort");
            }


            public override string ToString()
            {
                return ExecutionMonth;
            }

            public override int GetHashCode()
            {
                // Hashing and equality both use ExecutionMonth, so they agree. Two values in the
                // same month are equal, and two null dates, both with empty text, are equal too.
                int hash = ExecutionMonth.GetHashCode();
                return hash;
            }

            public override bool Equals(object obj)
            {
                if (obj is ExecutionDateWithSort)
                {
                    string thisExecutionMonth = this.ExecutionMonth;
                    string otherExecutionMonth = ((ExecutionDateWithSort)obj).ExecutionMonth;

                    bool toReturn = thisExecutionMonth.Equals(otherExecutionMonth);
                    return toReturn;
                }

                return false;
            }

            /// <summary>
            /// Its only members are a nullable DateTime and a string, so the memberwise copy is
            /// independent of the source.
            /// </summary>
            public object Clone()
            {
                return this.MemberwiseClone();
            }
            #endregion
        }
        public class PrescribedMedicinesWithPreNum
        {
            #region -------------------- Properties ------------------------
            public PrescriptionMedicine prescMed { get; set; }
            public MDMedicine MDMedData { get; set; }
            public string PrescriptionNumber { get; set; }
            public string Repetition { get; set; }
            public string PatientName { get; set; }
            public string PatientSurname { get; set; }
            public string PatientAMKA { get; set; }
            public decimal ReferencePrice { get; set; }
            public decimal EoppyParticipationPriceFor1Quantity { get; set; }
            public decimal EoppyParticipationPrice { get; set; }
            public DateTime PublicationDate { get; set; }
            public DateTime DeadlineDate { get; set; }
            public DateTime ExecutionDate { get; set; }
            #endregion

            /// <summary>
            /// The medicines prescribed in the range (PrescriptionMedicineRepository), each with its
            /// prescription's number and repetition, the patient, and the master-data medicine of
            /// the same barcode (null when master data lacks it).
            /// </summary>
            public static IList<PrescribedMedicinesWithPreNum> Fetch(IDataContext context, DateTime? fromDate, DateTime? toDate, bool byExecutionDate)
            {
                PrescriptionMedicineRepository repository = new PrescriptionMedicineRepository(context);
                IList<PrescriptionMedicine> prescribed = byExecutionDate ? repository.FetchPrescribedByExecutionDate(fromDate, toDate) : repository.FetchPrescribed(fromDate, toDate);

                // All master-data medicines for the fetched barcodes are read in one query. They
                // are then grouped by barcode, keeping the first, so duplicate barcodes in master
                // data cannot make ToDictionary throw.
                List<string> barcodes = prescribed.Select(pm => pm.Medicine.Barcode).Distinct().ToList();
                Dictionary<string, MDMedicine> mdMedicines = context.MDMedicines.Where(md => barcodes.Contains(md.Barcode)).ToList()
                    .GroupBy(md => md.Barcode).ToDictionary(g => g.Key, g => g.First());

                return prescribed.Select(pm =>
                {
                    MDMedicine md;
                    mdMedicines.TryGetValue(pm.Medicine.Barcode, out md);
                    PersonalDetail person = pm.Prescription.Visit.Patient.PersonalDetail;
                    return new PrescribedMedicinesWithPreNum
                    {
                        prescMed = pm,
                        MDMedData = md,
                        PrescriptionNumber = pm.Prescription.PrescriptionNumber,
                        Repetition = pm.Prescription.Repetition != null ? pm.Prescription.Repetition.Title : "",
                        PatientName = person.Name,
                        PatientSurname = person.Surname,
                        PatientAMKA = person.AMKA
                    };
                }).ToList();
            }
        }
        public class PrescribedConsumablesWithPreNum
        {
            #region -------------------- Properties ------------------------
            public PrescriptionConsumable prescConsumable { get; set; }
            public string PrescriptionNumber { get; set; }
            public string PatientName { get; set; }
            public string PatientSurname { get; set; }
            public string PatientAMKA { get; set; }
            public DateTime PublicationDate { get; set; }
            public DateTime DeadlineDate { get; set; }
            public DateTime ExecutionDate { get; set; }
            #endregion

            /// <summary>
            /// The consumables prescribed in the range, by the prescription's publication date or
            /// execution date (inclusive; a null bound matches nothing), with the prescription's
            /// number and the patient.
            /// </summary>
            public static IList<PrescribedConsumablesWithPreNum> Fetch(IDataContext context, DateTime? fromDate, DateTime? toDate, bool byExecutionDate)
            {
                // The join pairs each consumable with its prescription so that the date filter
                // runs inside the query.
                var prescribed = context.Prescriptions.Join(context.PrescriptionConsumables, pre => pre.ID, preCon => preCon.PrescriptionId, (pre, preCon) => new { pre, preCon });
                prescribed = byExecutionDate
                    ? prescribed.Where(h => h.pre.ExecutionDate >= fromDate && h.pre.ExecutionDate <= toDate)
                    : prescribed.Where(h => h.pre.PublicationDate >= fromDate && h.pre.PublicationDate <= toDate);

                // ToList runs the query before the second Select, which then reads
                // Prescription.Visit.Patient from each loaded consumable.
                return prescribed.Select(h => h.preCon).ToList().Select(pc =>
                {
                    PersonalDetail person = pc.Prescription.Visit.Patient.PersonalDetail;
                    return new PrescribedConsumablesWithPreNum
                    {
                        prescConsumable = pc,
                        PrescriptionNumber = pc.Prescription.PrescriptionNumber,
                        PatientName = person.Name,
                        PatientSurname = person.Surname,
                        PatientAMKA = person.AMKA
                    };
                }).ToList();
            }
        }
        /// <summary>
        /// Display row for a referral. In LoadData, PublicationDate holds text parsed from the
        /// referral number, and Price is never set.
        /// </summary>
        public class PrescribedReferralExt : ICloneable
        {
            #region -------------------- Properties ------------------------
            public string ReferralNumber { get; set; }
            public string PublicationDate { get; set; }
            public string ReferralStatus { get; set; }
            public decimal Price { get; set; }
            public string ExaminationCategory { get; set; }
            public string PatientName { get; set; }
            public string PatientSurname { get; set; }
            public string PatientAMKA { get; set; }
            #endregion

            /// <summary>
            /// Memberwise copy; every member is a string or a decimal.
            /// </summary>
            public object Clone()
            {
                return this.MemberwiseClone();
            }
        }
        public class PrescribedReferral
        {
            #region -------------------- Properties ------------------------
            public string ReferralNumber { get; set; }
            public DateTime PublicationDate { get; set; }
            public string ReferralStatus { get; set; }
            public decimal Price { get; set; }
            public string ExaminationCategory { get; set; }

            public string PatientName { get; set; }
            public string PatientSurname { get; set; }
            public string PatientAMKA { get; set; }
            #endregion

            /// <summary>
            /// The referrals of the visits in the range (ReferralRepository; both bounds required),
            /// with their status, examination category, visit date and patient.
            /// </summary>
            public static IList<PrescribedReferral> Fetch(IDataContext context, DateTime? fromDate, DateTime? toDate)
            {
                // A missing status or category becomes empty text, so LoadData's Contains test on
                // ReferralStatus always has a string.
                return new ReferralRepository(context).FetchReferralsByVisitDate(fromDate, toDate).Select(r =>
                {
                    PersonalDetail person = r.Visit.Patient.PersonalDetail;
                    return new PrescribedReferral
                    {
                        ReferralNumber = r.ReferralNumber,
                        PublicationDate = r.Visit.VisitDate,
                        ReferralStatus = r.Status != null ? r.Status.Title : "",
                        ExaminationCategory = r.ExaminationsCategory != null ? r.ExaminationsCategory.Title : "",
                        PatientName = person.Name,
                        PatientSurname = person.Surname,
                        PatientAMKA = person.AMKA
                    };
                }).ToList();
            }
        }

        /// <summary>
        /// One line of a pie bucket's breakdown, per commercial name: the number of rows, the
        /// summed prescribed quantity and the summed sold-based price.
        /// </summary>
        public class GroupedPieMed
        {
            public string CommercialName { get; set; }
            public int PrescriptionsRelated { get; set; }
            public int Quantity { get; set; }
            public decimal RetailPrice { get; set; }
        }
        /// <summary>
        /// One pie-chart slice: the rows of one MedicineTypeAll code with their running totals and
        /// display text.
        /// </summary>
        public class ExecutedByMedicineType : IComparable
        {
            #region -------------------- Public Properties ------------------------
            public string MedicineTypeAll { get; set; }
            public string Title { get; set; }
            public int Count { get; set; }
            public decimal RetailPrice { get; set; }
            public decimal Value { get; set; }
            public string Description { get; set; }
            #endregion

            #region -------------------- Private Properties ------------------------
            /// <summary>
            /// Rows collected through AddItem. GroupAndSort reads them to build groupedPieMeds.
            /// </summary>
            private List<PrescribedMedicinesExt> medicines { get; set; }
            public List<GroupedPieMed> groupedPieMeds { get; set; }
            #endregion

            #region -------------------- Constructor ------------------------

            /// <summary>
            /// Maps the one-letter type code to a display title, and any other code gets the
            /// fallback title. A null code would throw on Equals, which CalculatePieChart avoids by
            /// creating buckets only for non-null types.
            /// </summary>
            public ExecutedByMedicineType(string strMedicineTypeAll)
            {
                this.medicines = new List<PrescribedMedicinesExt>();
                this.MedicineTypeAll = strMedicineTypeAll;

                if (this.MedicineTypeAll.Equals("G"))
                {
                    this.Title = "Γενόσημα";
                }
                else if (this.MedicineTypeAll.Equals("R"))
                {
                    this.Title = "Πρωτότυπα";
                }
                else if (this.MedicineTypeAll.Equals("O"))
                {
                    this.Title = "Off-patent";
                }
                else
                {
                    this.Title = "Μη χαρακτηρισμένα";
                }

                this.Count = 0;
                this.RetailPrice = 0M;
                UpdateDescription();
            }
            #endregion

            #region -------------------- Methods ------------------------
            public void UpdateDescription()
            {
                // The description is title, line break, count and price. A bucket with Count 5 and
                // price 12.50 shows its title, then "5 σκευάσματα (12.50€)", with the decimal text
                // following the current culture.
                this.Description = this.Title + ":\r\n" +
                                        this.Count.ToString() + " σκευάσματα" + " " +
                                        "(" + this.RetailPrice.ToString() + "€)";
            }
            /// <summary>
            /// Count adds the prescribed quantity, not the sold one, while RetailPrice adds the
            /// sold-based price. The description is rebuilt after each item.
            /// </summary>
            public void AddItem(PrescribedMedicinesExt medicineExt)
            {
                this.medicines.Add(medicineExt);
                this.RetailPrice += medicineExt.RetailPrice;
                this.Count += medicineExt.quantityAsInt;
                UpdateDescription();
            }
            /// <summary>
            /// Builds the per-name breakdown from the collected rows, largest total quantity first.
            /// Until this runs, groupedPieMeds is null.
            /// </summary>
            public void GroupAndSort()
            {
                this.groupedPieMeds = medicines.GroupBy(medExt => medExt.CommercialName)
                                                .Select(grp => new GroupedPieMed
                                                {
                                                    CommercialName = grp.Key,
                                                    PrescriptionsRelated = grp.Count(),
                                                    Quantity = grp.Sum(medEt => medEt.quantityAsInt),
                                                    RetailPrice = grp.Sum(medEt => medEt.RetailPrice)
                                                }).OrderByDescending(l => l.Quantity).ToList<GroupedPieMed>();
            }
            #endregion

            #region -------------------- Comparer ------------------------
            /// <summary>
            /// Orders buckets by their type code string, which is what total.Sort in
            /// CalculatePieChart relies on.
            /// </summary>
            public int CompareTo(Object obj)
            {
                if (obj == null) return 1;

                ExecutedByMedicineType otherRef = obj as ExecutedByMedicineType;
                if (otherRef != null)
                {
                    int comparisonResult = this.MedicineTypeAll.CompareTo(otherRef.MedicineTypeAll);
                    return comparisonResult;
                }
                else
                    throw new ArgumentException("Object is not an ExecutedByMedicineType");
            }
            #endregion
        }
        /// <summary>
        /// Carries the outcome of the sync check to the PDF and XLS writers.
        /// </summary>
        public class VerifiedStatisticsData
        {
            #region -------------------- Constructor ------------------------
            public VerifiedStatisticsData(VerifiedStatistics code)
            {
                this.Code = code;

                this.iProblematicPrescriptions = 0;
                this.bProblematicMasterData = false;
            }
            #endregion

            #region -------------------- Properties ------------------------
            public VerifiedStatistics Code { get; set; }
            public int iProblematicPrescriptions { get; set; }
            public bool bProblematicMasterData { get; set; }
            #endregion

            #region -------------------- Methods ------------------------
            public string getDescriptionForTitle()
            {
                if(this.Code == VerifiedStatistics.NOT_CHECKED_WITH_HDIKA)
                    return "";
                else if (this.Code == VerifiedStatistics.CHECKED_AND_UPDATED_BY_HDIKA)
                    return "";
                else if (this.Code == VerifiedStatistics.CHECKED_AND_NOT_UPDATED_BY_HDIKA)
                {
                    return "";
                }

                return "";
            }
            /// <summary>
            /// Encodes the outcome as text: A2 when not checked, C0 when checked and up to date,
            /// and for the not-updated case B1, the problem count and 1 or 0 for stale master data.
            /// Three problems with stale master data give "B1-3-1".
            /// </summary>
            public string getValidationCode()
            {
                if (this.Code == VerifiedStatistics.NOT_CHECKED_WITH_HDIKA)
                    return "A2";
                else if (this.Code == VerifiedStatistics.CHECKED_AND_UPDATED_BY_HDIKA)
                    return "C0";
                else if (this.Code == VerifiedStatistics.CHECKED_AND_NOT_UPDATED_BY_HDIKA)
                    return "B1-" + iProblematicPrescriptions.ToString() + "-" + ((bProblematicMasterData) ? "1" : "0");

                return "";
            }
            #endregion
        }
        /// <summary>
        /// Identifies each tab's view. It selects the export checks, the visibility settings, the
        /// export formats and the producer-filter keys.
        /// </summary>
        public enum StatisticsDisplay
        {
            ALL_MEDICINE = 0,
            MEDICINE_BY_QUANTITY = 1,
            MEDICINE_BY_RETAILPRICE = 2,
            MEDICINE_CHANGED_BY_PHARMACIST = 3,
            PRESCRIPTIONS_ANALYTIC = 4,
            PRESCRIPTIONS_CONSUMABLES = 5,
            PRESCRIPTIONS_BY_PATIENT = 6,
            REFERRALS = 7,
            PIECHART = 8
        }
        /// <summary>
        /// Outcome of the sync check, turned into text by VerifiedStatisticsData.getValidationCode.
        /// </summary>
        public enum VerifiedStatistics
        {
            NOT_CHECKED_WITH_HDIKA = 0,
            CHECKED_AND_UPDATED_BY_HDIKA = 1,
            CHECKED_AND_NOT_UPDATED_BY_HDIKA = 2
        }
        /// <summary>
        /// Derives one tab's row list from the loaded rows. Each call returns a new list and adds
        /// only clones, so neither the input list nor its rows change.
        /// </summary>
        public class MedicineStatisticsOperation
        {
            public StatisticsDisplay MedicineStatsAction { get; set; }

            public MedicineStatisticsOperation()
            {
                this.MedicineStatsAction = StatisticsDisplay.ALL_MEDICINE /* Default */;
            }

            /// <summary>
            /// For ALL_MEDICINE and PRESCRIPTIONS_CONSUMABLES the result stays empty. LoadData
            /// builds those two views without Cook.
            /// </summary>
            public IList<PrescribedMedicinesExt> Cook(IList<PrescribedMedicinesExt> standardMedicineData)
            {
                IList<PrescribedMedicinesExt> medlist = new List<PrescribedMedicinesExt>();


                // If StatisticsDisplay = ALL_MEDICINE nothing is added here
                // (Default operation ALL_MEDICINE)
                if (this.MedicineStatsAction == StatisticsDisplay.ALL_MEDICINE)
                {
                    foreach (PrescribedMedicinesExt medExt in standardMedicineData)
                    {
                    }
                }
                // If StatisticsDisplay = MEDICINE_BY_QUANTITY then check the list to add up
                // both the sold quantity and the retail price of each medicine. ALSO return each medicine ONCE
                else if (this.MedicineStatsAction == StatisticsDisplay.MEDICINE_BY_QUANTITY)
                {
                    foreach (PrescribedMedicinesExt medExt in standardMedicineData)
                    {
                        // Rows without a commercial name are skipped. The rest are merged per
                        // commercial name and execution-month text.
                        if (medExt.CommercialName.Equals(""))
                            continue;

                        PrescribedMedicinesExt temp = null;
                        // Linear lookup for a merged row that already has the same name and month
                        // text.
                        foreach (PrescribedMedicinesExt auxExt in medlist)
                        {
                            if (auxExt.CommercialName == medExt.CommercialName
                                && auxExt.ExecutionDate.ExecutionMonth == medExt.ExecutionDate.ExecutionMonth)
                            {
                                temp = auxExt;
                                break;
                            }
                        }

                        if (temp != null)
                        {
                            // Merging adds the amounts into the first row's clone. Two rows of one
                            // name and month, with sold 2 and 3 and prices 5.00 and 7.50, become
                            // one row with sold 5, price 12.50 and PatientAMKA "X-Y".
                            temp.RetailPrice += medExt.RetailPrice;
                            temp.quantityAsInt += medExt.quantityAsInt;
                            temp.soldQuantityAsInt += medExt.soldQuantityAsInt;
                            temp.MedChangedByPharmacistInt += medExt.MedChangedByPharmacistInt;
                            temp.RetailPriceMedPrescrByDoctor += medExt.RetailPriceMedPrescrByDoctor;
                            temp.PatientAMKA += ("-" + medExt.PatientAMKA);

                            // NumOfChanges counts merged rows marked "ΝΑΙ", including the first
                            // row, which is counted when its clone is created.
                            if (medExt.MedChangedByPharmacist == "ΝΑΙ")
                            {
                                temp.NumOfChanges++;
                            }

                            // Keeps the latest full execution date of the group. The month text
                            // stays valid because every merged row shares that month.
                            if (temp.ExecutionDate.ExecutionFullDate != null && medExt.ExecutionDate.ExecutionFullDate != null)
                            {
                                if (temp.ExecutionDate.ExecutionFullDate.Value.Ticks < medExt.ExecutionDate.ExecutionFullDate.Value.Ticks)
                                {
                                    temp.ExecutionDate.ExecutionFullDate = medExt.ExecutionDate.ExecutionFullDate;
                                }
                            }
                        }
                        else
                        {
                            // A new group starts from a clone, so the sums never write into rows
                            // of m_StandardData.
                            temp = (PrescribedMedicinesExt)medExt.Clone();
                            if (medExt.MedChangedByPharmacist == "ΝΑΙ")
                            {
                                temp.NumOfChanges = 1;
                            }
                            medlist.Add(temp);
                        }
                    }
                    // Highest sold quantity first. OrderByDescending is stable, so ties keep the
                    // order in which they were first seen.
                    medlist = medlist.OrderByDescending(l => l.soldQuantityAsInt).ToList<PrescribedMedicinesExt>();
                }
                // If StatisticsDisplay = MEDICINE_BY_RETAILPRICE then check the list to add up
                // both the sold quantity and the retail price of each medicine. ALSO return each medicine ONCE
                else if (this.MedicineStatsAction == StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                {
                    // Same merging as the sold-quantity view; only the final order differs.
                    foreach (PrescribedMedicinesExt medExt in standardMedicineData)
                    {
                        if (medExt.CommercialName.Equals(""))
                            continue;

                        PrescribedMedicinesExt temp = null;
                        foreach (PrescribedMedicinesExt auxExt in medlist)
                        {
                            if (auxExt.CommercialName == medExt.CommercialName
                                && auxExt.ExecutionDate.ExecutionMonth == medExt.ExecutionDate.ExecutionMonth)
                            {
                                temp = auxExt;
                                break;
                            }
                        }

                        if (temp != null)
                        {
                            temp.RetailPrice += medExt.RetailPrice;
                            temp.quantityAsInt += medExt.quantityAsInt;
                            temp.soldQuantityAsInt += medExt.soldQuantityAsInt;
                            temp.MedChangedByPharmacistInt += medExt.MedChangedByPharmacistInt;
                            temp.RetailPriceMedPrescrByDoctor += medExt.RetailPriceMedPrescrByDoctor;
                            temp.PatientAMKA += ("-" + medExt.PatientAMKA);


                            if (medExt.MedChangedByPharmacist == "ΝΑΙ")
                            {
                                temp.NumOfChanges++;
                            }

                            if (temp.ExecutionDate.ExecutionFullDate != null && medExt.ExecutionDate.ExecutionFullDate != null)
                            {
                                if (temp.ExecutionDate.ExecutionFullDate.Value.Ticks < medExt.ExecutionDate.ExecutionFullDate.Value.Ticks)
                                {
                                    temp.ExecutionDate.ExecutionFullDate = medExt.ExecutionDate.ExecutionFullDate;
                                }
                            }
                        }
                        else
                        {
                            temp = (PrescribedMedicinesExt)medExt.Clone();
                            if (medExt.MedChangedByPharmacist == "ΝΑΙ")
                            {
                                temp.NumOfChanges = 1;
                            }
                            medlist.Add(temp);
                        }
                    }
                    // Highest summed price first, with ties in first-seen order.
                    medlist = medlist.OrderByDescending(l => l.RetailPrice).ToList<PrescribedMedicinesExt>();
                }
                // If StatisticsDisplay = MEDICINE_CHANGED_BY_PHARMACIST then check the list to detect
                // the medicines that were changed by the Pharmacist and have a commercial name and prescribed by doctor name
                // and eventually return the corresponding list. The results are sorted by Commercial Name.
                else if (this.MedicineStatsAction == StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST)
                {
                    foreach (PrescribedMedicinesExt medExt in standardMedicineData)
                    {
                        PrescribedMedicinesExt temp = null;
                        // A "ΝΑΙ" mark also arises when either name is empty, so both names are
                        // required again. This keeps only rows whose two names were present and
                        // did not match.
                        if (medExt.MedChangedByPharmacist.Equals("ΝΑΙ")
                            && !medExt.CommercialName.Equals("")
                            && !medExt.MedicinePrescribedByDoctor.Equals(""))
                        {
                            temp = (PrescribedMedicinesExt)medExt.Clone();
                            medlist.Add(temp);
                        }
                    }
                    medlist = medlist.OrderBy(l => l.CommercialName).ToList<PrescribedMedicinesExt>();
                }
                // If StatisticsDisplay = PRESCRIPTIONS_BY_PATIENT then check the list to detect
                // the Prescriptions that were ordered by the Patient
                // and eventually return the corresponding list. The results are sorted by Patient's name.
                else if (this.MedicineStatsAction == StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT)
                {
                    foreach (PrescribedMedicinesExt medExt in standardMedicineData)
                    {
                        PrescribedMedicinesExt temp = null;
                        temp = (PrescribedMedicinesExt)medExt.Clone();
                        medlist.Add(temp);
                    }
                    // Sorted by surname, name and AMKA joined without a separator. Rows are cloned
                    // but not merged.
                    medlist = medlist.OrderBy(l => l.PatientSurname + l.PatientName + l.PatientAMKA).ToList<PrescribedMedicinesExt>();
                }
                // If StatisticsDisplay = PRESCRIPTIONS_ANALYTIC then transform the view to be prescriptionWise
                else if (this.MedicineStatsAction == StatisticsDisplay.PRESCRIPTIONS_ANALYTIC)
                {
                    // One row per prescription number. It keeps the first medicine row's other
                    // fields and sums RetailPrice over all the prescription's medicines, in input
                    // order.
                    foreach (PrescribedMedicinesExt medExt in standardMedicineData)
                    {
                        PrescribedMedicinesExt temp = null;

                        foreach (PrescribedMedicinesExt auxExt in medlist)
                        {
                            if (auxExt.PrescriptionNumber == medExt.PrescriptionNumber)
                            {
                                temp = auxExt;
                                break;
                            }
                        }

                        if (temp != null)
                        {
                            temp.RetailPrice += medExt.RetailPrice;
                        }
                        else
                        {
                            temp = (PrescribedMedicinesExt)medExt.Clone();
                            // A prescription whose status contains the "ΑΚΥΡ" text is never added,
                            // so its later rows also find no match and are dropped as well.
                            if (!temp.PrescriptionStatus.Contains("ΑΚΥΡ"))
                                medlist.Add(temp);
                        }
                    }
                }
                else if (this.MedicineStatsAction == StatisticsDisplay.PRESCRIPTIONS_CONSUMABLES)
                {

                }



                return medlist;
            }
        }
        #endregion
    }
}
