/*
 * Backs the patient list page. On load it opens a data context from the app's connection and fills
 * Patients with the patients of the 20 most recent visits. The key-down and refresh commands call
 * Search, which queries on a BackgroundWorker under a static lock that the unload handler also
 * takes before it disposes the context. Row commands navigate the main window's page to
 * PatientRecordView.xaml with the chosen patient. Another command fills a PDF form once for each
 * requested month. Every command that reads _context works only between OnPageLoaded and
 * OnPageUnLoaded.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using eDoctor.Common;
using eDoctor.Model;
using eDoctor.Repositories;
using Utilities;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Reflection;
using CommonServiceLocator;
using System.Net.Http;
using System.Net.Http.Headers;

namespace eDoctor.ViewModel
{
    public class PatientsViewModel : NavigationViewModel
    {
        /// <summary>
        /// Set in OnPageLoaded and disposed and nulled in OnPageUnLoaded; every repository in this
        /// class is built over it.
        /// </summary>
        private IDataContext _context;

        #region Commands

        RelayCommand<string> _KeyDownCommand;
        public RelayCommand<string> KeyDownCommand
        {
            get
            {
                // Built on the first read and cached, so every binding gets the same command
                // instance; the other command properties follow the same pattern.
                _KeyDownCommand = _KeyDownCommand ?? new RelayCommand<string>(
                    s =>
                    {
                        // Search returns at once; its worker takes the static lockSearch, so
                        // searches from every instance of this view model run one at a time.
                        Search(s);
                    }
                );
                return _KeyDownCommand;
            }
        }

        RelayCommand<string> _RefreshGridCommand;
        public RelayCommand<string> RefreshGridCommand
        {
            get
            {
                _RefreshGridCommand = _RefreshGridCommand ?? new RelayCommand<string>(
                    s =>
                    {
                        // "ALL_PATIENTS" is the sentinel Search checks first; it turns into an
                        // AMKA prefix search with an empty prefix.
                        Search("ALL_PATIENTS");
                    }
                );
                return _RefreshGridCommand;
            }
        }
        #endregion

        private RelayCommand<GridViewRow> _patientSelectCommand;
        public RelayCommand<GridViewRow> PatientSelectCommand
        {
            get
            {
                _patientSelectCommand = _patientSelectCommand ?? new RelayCommand<GridViewRow>(
                    arg =>
                    {
                        // The row is null when the command fires away from a grid line, so the
                        // user is told to right-click a row instead.
                        if (arg == null)
                        {
                            MessageBox.Show("Η ενέργεια δεν μπόρεσε να ολοκληρωθεί.\nΠρέπει να κάνετε δεξί κλικ πάνω σε μια γραμμή του πίνακα.",
                                "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        
                        // Navigation goes through the Page hosted in the main window; if the
                        // content is not a Page or the row's DataContext is not a Patient, nothing
                        // happens and no message is shown.
                        Page _mainPage = App.Current.MainWindow.Content as Page;

                        Patient selectedPatient = (arg.DataContext as Patient);
                        
                        if (_mainPage != null && selectedPatient != null)
                        {
                            // Passed as the navigation's extra data, with the patient under the
                            // key "Patient".
                            Dictionary<string, object>  dict = new Dictionary<string, object>();
                            dict.Add("Patient", selectedPatient);
                            _mainPage.NavigationService.Navigate(new Uri("PatientRecordView.xaml", UriKind.Relative), dict);
                        }
                    }
                );
                return _patientSelectCommand;
            }
        }

        private RelayCommand<Patient> _doubleClickPatientSelectCommand;
        public RelayCommand<Patient> DoubleClickPatientSelectCommand
        {
            get
            {
                _doubleClickPatientSelectCommand = _doubleClickPatientSelectCommand ?? new RelayCommand<Patient>(
                    (Patient arg)  =>
                    {
                        Page _mainPage = App.Current.MainWindow.Content as Page;

                        // The Patient comes straight from the binding, so there is no row check or
                        // message; a null patient is ignored.
                        Patient selectedPatient = arg;                                               

                        if (_mainPage != null && selectedPatient != null)
                        {
                            Dictionary<string, object> dict = new Dictionary<string, object>();
                            dict.Add("Patient", selectedPatient);
                            _mainPage.NavigationService.Navigate(new Uri("PatientRecordView.xaml", UriKind.Relative), dict);
                        }
                    }
                );
                return _doubleClickPatientSelectCommand;
            }
        }

        private RelayCommand<object> _PrescribeOpinionForConsumablesCommand;
        public RelayCommand<object> PrescribeOpinionForConsumablesCommand
        {
            get
            {
                _PrescribeOpinionForConsumablesCommand = _PrescribeOpinionForConsumablesCommand ?? new RelayCommand<object>(
                    (arg) =>
                    {
                        try
                        {
                            // With a null row, every patient field below becomes an empty string
                            // and only the doctor's fields carry data.
                            Patient selectedPatient = null;
                            if(arg != null)
                                selectedPatient = ( (GridViewRow)arg ).DataContext as Patient;

                            DoctorRepository doctorRepository = new DoctorRepository(this._context);                            
                            // Takes the first doctor from a page of size one; if there is none,
                            // reading its details throws and the catch below reports it.
                            Doctor doctor =  doctorRepository.GetPage(0, 1).FirstOrDefault();

                            // Initial values handed to FormPromptWindow; its fieldValues, read
                            // after the dialog, are what fillPdfTemplate writes into the template.
                            Dictionary<string, string> dict = new Dictionary<string, string>();

                            dict.Add("publishedFrom", doctor.PersonalDetail.Surname + " " + doctor.PersonalDetail.Name  );
                            dict.Add("username", selectedPatient == null ? "" : selectedPatient.PersonalDetail.Surname + " " + selectedPatient.PersonalDetail.Name);
                            // The address, post code and phone come from the first contact detail
                            // only; First() throws when the patient has none, which ends in the
                            // catch.
                            dict.Add("odos_autoFontSize", selectedPatient == null ? "" : selectedPatient.PersonalDetail.ContactDetails.First().StreetNumber + " " + selectedPatient.PersonalDetail.ContactDetails.First().City);
                            dict.Add("zipCode", selectedPatient == null ? "" : selectedPatient.PersonalDetail.ContactDetails.First().PostCode);
                            dict.Add("telephone", selectedPatient == null ? "" : selectedPatient.PersonalDetail.ContactDetails.First().PhoneNumber);
                            dict.Add("tameio", selectedPatient == null ? "" : selectedPatient.HelathFund.Title);
                            dict.Add("AMA_boxes", selectedPatient == null ? "" : selectedPatient.AM);
                            dict.Add("AMKA_boxes", selectedPatient == null ? "" : selectedPatient.PersonalDetail.AMKA);
                            // Only the year of birth is filled in, as four digits.
                            dict.Add("bornYear_boxes", selectedPatient == null ? "" : selectedPatient.PersonalDetail.DateOfBirth.ToString("yyyy"));
                            dict.Add("docAMKA_boxes", doctor.PersonalDetail.AMKA );
                            FormPromptWindow formPromptWindow = new FormPromptWindow( dict );
                            bool? ret = formPromptWindow.ShowDialog();
                            // ShowDialog returns a nullable bool; only an explicit true produces
                            // PDFs, while false or null does nothing.
                            if (ret == true)
                            {
                                // One PDF is made per month entered in the dialog; a value of 0
                                // makes none.
                                int months = Utilities.Utils.ConvertStringToInt(formPromptWindow.fieldValues["numOfMonths"]);
                                for (int i = 0; i < months; i++)
                                {
                                    // The print-date field is blanked before every copy.
                                    formPromptWindow.fieldValues["datePrinted_boxes_defaultFontSize"] = "";
                                    var template = "analosima_template";
                                    // For i = 2 the name becomes "analosima_2_" followed by the
                                    // day, month, year and H_mm_ss, so copies made within the same
                                    // second still get distinct names.
                                    string _resultFile = template.Replace("_template", System.DateTime.Now.ToString("_" + i.ToString() + "_ddMMyyy H_mm_ss"));
                                    // The template is read from the Assets folder beside the
                                    // executable (its directory is found by cutting "\eDoctor.exe"
                                    // from the assembly location), and each filled copy is written
                                    // to the user's temp folder and then shown.
                                    Utilities.Utils.fillPdfTemplate(formPromptWindow.fieldValues, Assembly.GetExecutingAssembly().Location.Replace("\\eDoctor.exe", "") + "\\Assets\\" + template + ".pdf", System.IO.Path.GetTempPath()  + _resultFile + ".pdf");
                                    eDoctor.Common.Utils.ShowPDF(System.IO.Path.GetTempPath() + _resultFile + ".pdf", App.Current.MainWindow.Content);
                                }
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                            // The error is wrapped with a message naming the template before it
                            // goes to the "UIPolicy" handler.
                            ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το analosima_template.pdf", ex), "UIPolicy");
                        }
                    }
                );
                return _PrescribeOpinionForConsumablesCommand;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; the Search worker holds it for a whole query
        /// and OnPageUnLoaded takes it before disposing the context.
        /// </summary>
        static readonly object lockSearch = new object();
        

        /// <summary>
        /// The list is replaced as a whole rather than edited, so the setter's change notification
        /// is what refreshes the bound grid.
        /// </summary>
        ICollection<Patient> _patients;
        public ICollection<Patient> Patients
        {
            get
            {
                return _patients;
            }
            set
            {
                _patients = value;
                RaisePropertyChanged("Patients");
            }
        }

        /// <summary>
        /// True from the start of a Search until its worker stores results or fails.
        /// </summary>
        bool _searching;
        public bool Searching
        {
            get
            {
                return _searching;
            }
            set
            {
                _searching = value;
                RaisePropertyChanged("Searching");
            }
        }

        string _searchTerm;
        public string SearchTerm
        {
            get
            {
                return _searchTerm;
            }
            set
            {
                _searchTerm = value;
                RaisePropertyChanged("SearchTerm");
            }
        }

        public PatientsViewModel()
        {
            
        }
        public override void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            App localApp = App.Current as App;
            // A new context is created on each page load from the App's conToDisplayObj.
            _context = new EDoctorContext(localApp.conToDisplayObj);
            LoadData();
        }

        public override void OnPageUnLoaded(object sender, RoutedEventArgs e)
        {
            // Not while a search is using the context.
            lock (lockSearch)
            {
                _context.Dispose();
                _context = null;
            }
        }

        void LoadData()
        {
            VisitRepository visitRepository = new VisitRepository(_context);
            // The list keeps the visit order and applies no Distinct, so a patient with several of
            // those visits is listed once per visit.
            Patients = new ReadOnlyCollection<Patient>(visitRepository.GetLatestVisits( 20 ).Select(v => v.Patient).ToList() );
        }

        void patientPrescribe_EOBrowser( GridViewRow arg)
        {
           
        }

        void patientRefferal_EOBrowser(GridViewRow arg)
        {
            
        }

        
        /// <summary>
        /// Runs the query on a BackgroundWorker and returns at once, so the window stays live and
        /// shows Searching; the worker sets it to false when the query is done.
        /// </summary>
        private void Search(string filterTerm)
        {
            Searching = true;
            BackgroundWorker bc = new BackgroundWorker();
            bc.DoWork += (object sender, DoWorkEventArgs args) => {

                // One query at a time on the page's context.
                lock (lockSearch)
                try
                {
                    // Three branches run: the sentinel searches by an empty AMKA prefix; a
                    // digits-only term such as "0123" searches by AMKA prefix, and so does "",
                    // since the pattern also matches an empty string; any other term, such as
                    // "Pap", goes through ToGreeklish before SearchPatients.
                    PatientRepository patientRepository = new PatientRepository(_context);
                    IList<Patient> data = new List<Patient>();
                    if (filterTerm == "ALL_PATIENTS")
                        data = patientRepository.SearchPatientsByAmkaStartingWith("");
                    else if (Regex.IsMatch(filterTerm, "^[0-9]*$"))
                        data = patientRepository.SearchPatientsByAmkaStartingWith( filterTerm);
                    else
                        data = patientRepository.SearchPatients(eDoctor.Common.Utils.ToGreeklish(filterTerm, _context));
                    // The new list and the cleared Searching flag are set together in one
                    // dispatcher call.
                    Dispatcher.CurrentDispatcher.Invoke(() => {
                        Patients = new ReadOnlyCollection<Patient>(data);
                        Searching = false;
                    });
                }
                catch (Exception ex)
                {
                    // On failure the previous list stays shown, the user sees an error, and the
                    // exception goes to the "UIPolicy" handler.
                    Searching = false;
                    MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                }

            };
            // Each call makes its own worker; a second search started meanwhile waits on
            // lockSearch until the first one finishes.
            bc.RunWorkerAsync();
        }
    }
}
