/*
 * A view model for a search page that opens a data connection when built, loads a set of tab
 * controls once when the page first loads, and forwards patient commands to the patients tab. On
 * load it asks a web service for the social insurance list, and PushMDSocialInsurances hands the
 * active, sorted entries to the visits, prescriptions and referrals tabs. All the public tab
 * control fields must be assigned before OnPageLoaded, PushMDSocialInsurances or Dispose runs.
 * Dispose closes the shared context and unloads every tab, so no member that touches the context
 * may be used after it.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;
using CommonServiceLocator;
using eDoctor.Repositories;
using Telerik.Windows.Controls;
using eDoctor.Entities;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Common.Logging;
using System.Timers;
using Telerik.Windows.Data;
using eDoctor.Model;
using eDoctor.Common;
using System.Net.Http;
using System.Diagnostics.Tracing;
using eDoctor.Common.Converters;
using System.Security.RightsManagement;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Interop;
using System.Security.Cryptography;
using Ionic.Zip;

using eDoctor.Common.Controls;
using Telerik.Windows.Documents.FormatProviders.Html;

using System.Diagnostics.Contracts;


namespace eDoctor.ViewModel
{
	public class SearchesViewModel : NavigationViewModel , IGetSocialInsurances
	{
		#region Members
		/// <summary>
		/// Shared data context, opened in the constructor and released in Dispose; it is null after
		/// Dispose, so PushMDSocialInsurances would then throw.
		/// </summary>
		private IDataContext _context;
		#endregion
		#region Constructors

		/// <summary>
		/// Resolves the context from the service locator and opens its connection right away, so
		/// the connection stays open for the view model's whole life; a registered context that is
		/// not an EDoctorContext throws InvalidCastException here.
		/// </summary>
		public SearchesViewModel()
		{
			_context = ServiceLocator.Current.GetInstance<IDataContext>();
            ((EDoctorContext)_context).Connection.Open();
		}
        #endregion
        #region Properties

        // Tabs
        /// <summary> Προϋπάρχον </summary>
        public UCSearchVisits ucSearchVisits;
        /// <summary> Προϋπάρχον </summary>
        public UCSearchPrescriptions ucSearchPrescriptions;
        /// <summary> Προϋπάρχον </summary>
        public UCSearchReferrals ucSearchReferrals;
        public UCPatientsView ucPatients;
        /// <summary> Προϋπάρχον </summary>
        public UCPatientHistory ucPatientHistory;
        public UCSearchReceipts ucSearchReceipts;
        public UCPatientQuestionnaire ucPatientQuestionnaire;


        /// <summary> Το επιλεγμένο tab στο control </summary>
        private int _SelectedTabIndex = 0;
        /// <summary>
        /// Starts at 0 and raises a change notice on every set, even when the value is unchanged.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _SelectedTabIndex; }
            set
            {
                _SelectedTabIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
            }
        }

        private bool _CanGoBackToPatientRecord = false;

        /// <summary>
        /// Plain notifying flag with default false; nothing in this class reads or sets it after
        /// construction.
        /// </summary>
        public bool CanGoBackToPatientRecord
        {
            get { return _CanGoBackToPatientRecord; }
            set
            {
                _CanGoBackToPatientRecord = value;
                RaisePropertyChanged(() => CanGoBackToPatientRecord);
            }
        }

        #endregion
        /// <summary>
        /// Arxikopoiisi ton metablittwn sto View;
        /// </summary>
        private bool bInitialized = false;
        /// <summary>
        /// Runs the whole setup at most once per instance; ucPatientQuestionnaire is the only tab
        /// allowed to be null, and a null in any other tab field throws inside the try and is
        /// handled below.
        /// </summary>
        public override void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            try
            {              
                    // The flag is set only after every step succeeds, so if any step throws, the
                    // next page load retries the whole sequence, including the web service
                    // request.
                    if (bInitialized)
                        return;
                    // Started before the tabs load; the results arrive through
                    // PushMDSocialInsurances, which writes into the visits, prescriptions and
                    // referrals tabs.
                    requestSocialInsurances();
                    ucPatients.LoadControl();
                    ucSearchVisits.LoadControl();
                    ucSearchPrescriptions.LoadControl();
                    ucSearchReferrals.LoadControl();
                    ucPatientHistory.LoadControl();
                    ucSearchReceipts.LoadControl();
                    if (ucPatientQuestionnaire != null)
                        ucPatientQuestionnaire.LoadControl();
                    bInitialized = true;
            }
             catch (Exception ex)
             {
                 // The exception is handed to the "UIPolicy" handling policy first, and only then
                 // is a generic error shown, so the user never sees exception details.
                 ExceptionPolicy.HandleException(ex, "UIPolicy");
                 MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
             }
        }

        /// <summary>
        /// Closes the connection, then disposes the context, then unloads the tabs; there is no try
        /// here, so a null required tab field throws and leaves any tabs after it still loaded.
        /// </summary>
        public void Dispose()
        {
            ((EDoctorContext)_context).Connection.Dispose();
            ((IDisposable)_context).Dispose();
            _context = null;
            ucPatients.UnloadControl();
            ucSearchVisits.UnloadControl();
            ucSearchPrescriptions.UnloadControl();
            ucSearchReferrals.UnloadControl();
            ucPatientHistory.UnloadControl();
            ucSearchReceipts.UnloadControl();
            if (ucPatientQuestionnaire != null)
                ucPatientQuestionnaire.UnloadControl();
        }

        /// <summary>
        /// Navigates only when the main window's content is a Page; otherwise it does nothing, and
        /// an empty parameter dictionary travels with the navigation.
        /// </summary>
        public void BackToPatientRecordView(FINAL_OPERATION_TYPE operation)
        {
            try {
                Page mainPage = System.Windows.Application.Current.MainWindow.Content as Page;
                if(mainPage != null)
                {
                    var par = new Dictionary<string, object>();
                    mainPage.NavigationService.Navigate(new Uri("PatientRecordView.xaml", UriKind.Relative), par);

                }
            
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
        #region PrescribeOpinionForConsumables
        #region Commands

        private RelayCommand<object> _PrescribeOpinionForConsumablesCommand;
        public RelayCommand<Object> PrescribeOpinionForConsumablesCommand
        {
            get
            {
                // Built on first access and cached, so every read returns the same command
                // instance.
                _PrescribeOpinionForConsumablesCommand = _PrescribeOpinionForConsumablesCommand ?? new RelayCommand<Object>((arg) =>
                {
                    try
                    {
                        // Checks the patients tab command's CanExecute first; when it returns
                        // false the call is silently ignored.
                        if (ucPatients.PrescribeOpinionForConsumablesCommand.CanExecute(arg))
                            ucPatients.PrescribeOpinionForConsumablesCommand.Execute(arg);
                    }
                    catch (Exception exc)
                    {
                        // Unlike the page-load handler, this shows the message first and then logs
                        // a wrapped ApplicationException that carries the original as its inner
                        // exception.
                        MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                        ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το analosima_template.pdf", exc), "UIPolicy");
                    }

                }
                );
                return _PrescribeOpinionForConsumablesCommand;

            }
        }
        #endregion
        #endregion
        #region PrescribeEKPYConsumables
        #region Commands

        private RelayCommand<object> _PrescribeEKPYConsumablesCommand;
        public RelayCommand<Object> PrescribeEKPYConsumablesCommand
        {
            get
            {
                // Same lazy, cached forwarding pattern as the consumables opinion command, here
                // targeting the patients tab's EKPY consumables command.
                _PrescribeEKPYConsumablesCommand = _PrescribeEKPYConsumablesCommand ?? new RelayCommand<Object>((arg) =>
                {
                    try
                    {
                        if (ucPatients.PrescribeEKPYConsumablesCommand.CanExecute(arg))
                            ucPatients.PrescribeEKPYConsumablesCommand.Execute(arg);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                        ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με την καταχώρηση αναλωσίμων μέσω ΕΚΠΥ", exc), "UIPolicy");
                    }

                }
                );
                return _PrescribeEKPYConsumablesCommand;

            }

        }
        #endregion
        #endregion

        #region PatientReceiptCommand
        #region Commands

        private RelayCommand _PatientReceiptCommand;

        public RelayCommand PatientReceiptCommand
        {
            get
            {
                // Parameterless command, so null is passed to both CanExecute and Execute of the
                // patients tab's receipt print command.
                _PatientReceiptCommand = _PatientReceiptCommand ?? new RelayCommand(() =>
                {
                    try
                    {
                        if (ucPatients.PrintPatientReceiptCommand.CanExecute(null))
                            ucPatients.PrintPatientReceiptCommand.Execute(null);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
                        ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με την καταχώρηση αναλωσίμων μέσω ΕΚΠΥ", exc), "UIPolicy");
                    }

                }
                );
                return _PatientReceiptCommand;

            }

        }
        #endregion
        #endregion
        /// <summary>
        /// Builds a request with the stored username and password and the GetSocInsur operation;
        /// any failure, including in the settings lookup, ends in a logged error and a message box
        /// instead of an exception.
        /// </summary>
        public void requestSocialInsurances()
        {
            try
            {
                Postman.AlvarelWS_CMD data = new Postman.AlvarelWS_CMD();
                data.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                data.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                data.wsOperation = Postman.AlvarelWS_OPERATION.GetSocInsur;
                // Passes this view model along as the caller; it implements IGetSocialInsurances,
                // whose PushMDSocialInsurances method takes the list of returned items.
                data.data["WSCaller"] = this;
                Common.Utils.callWsForSynt(data, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση των ασφαλιστικών φορέων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
        /// <summary>
        /// Converts the service items, keeps only the active ones and gives the same list instance
        /// to all three search tabs, so a change made by one tab is seen by the others.
        /// </summary>
        public void PushMDSocialInsurances(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchSocialInsurances.PageItem> searchSocialInsurances)
        {
            List<MDSocialInsurance> mcSocialInsurances = eDoctor.Common.ConvertersFromModelToUIClass.convertToMDSocialInsurances(searchSocialInsurances);
            List<MDSocialInsurance> mcSocialInsurancesForViewMode = new List<MDSocialInsurance>();
            MDSocialInsurance o_empty_line = new MDSocialInsurance();
            o_empty_line.Name = "";
            o_empty_line.ShortName = "";
            // A null result from the converter leaves the list empty, and the empty list is still
            // sorted and pushed, which gives the tabs no insurances.
            if (mcSocialInsurances != null)
            {
                foreach (MDSocialInsurance ss in mcSocialInsurances)
                {
                    // Example: items A (active), B (inactive), C (active) leave [A, C], which the
                    // Sort below then orders.
                    if (ss.Active)
                        mcSocialInsurancesForViewMode.Add(ss);
                }
            }
            // Sort uses MDSocialInsurance's own comparison, by name.
            mcSocialInsurancesForViewMode.Sort();

            // visit tab
            this.ucSearchVisits.setMDSocialInsurances(mcSocialInsurancesForViewMode);

            // prescription tab
            this.ucSearchPrescriptions.setMDSocialInsurances(mcSocialInsurancesForViewMode);

            // refferal tab
            this.ucSearchReferrals.setMDSocialInsurances(mcSocialInsurancesForViewMode);
            // Saves the shared context once all tabs are filled; this throws if Dispose has
            // already set the context to null.
            _context.Save();

        }
    }
}
