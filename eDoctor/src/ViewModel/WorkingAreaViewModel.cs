/*
 * Drives the doctor's working area: one tab control whose tabs hold visit, prescription, referral,
 * search, patient, print and dispensing controls, each opened, reused, focused or closed here and
 * wired back to handlers in this class. Server requests are built as command objects that carry
 * this instance under the "WSCaller" key. The public methods named for retrieved data take in the
 * results, rebuild tabs and reset the creation flags. Shared state is the active visit, its
 * patient, protocol steps and unit limits, plus three reference lists loaded once on a background
 * thread behind bInitialDataLoaded. A prescribing unit must be chosen before the active visit can
 * be requested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using eDoctor.Repositories;
using eDoctor.Model;
using eDoctor.Common.Controls;
using eDoctor.Entities;
using eDoctor.Common;
using eDoctor.Forms;
using System.ServiceModel;
using Postman.JsonModels;
using System.Windows.Media.Animation;
using CommonServiceLocator;
using System.Windows.Threading;
using eDoctor.Repositories.MasterData;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.References;
using Postman.JsonGeneratedClasses.Visits;
using eDoctor.Synt;
using Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor;
using GalaSoft.MvvmLight;

namespace eDoctor.ViewModel
{
    /// <summary>
    /// Holds the tab control and the active-visit state for the whole working area. Every service
    /// request built here with AlvarelWS_CMD puts this instance under "WSCaller". Editors, print
    /// views and visit tabs raise events that come back to the private handlers below, so most user
    /// actions end in a tab being added, replaced or focused.
    /// </summary>
    public class WorkingAreaViewModel : NavigationViewModel, IGetActiveVisit,IWorkingArea,ILogin
    {
        /// <summary>
        /// Shared data context for the repositories created on the UI thread in this class. These
        /// are the settings read by the certification and visibility commands and the DHPC messages
        /// read each time a prescription editor is opened. The visibility command also saves
        /// through it.
        /// </summary>
        private IDataContext _context;
        /// <summary>
        /// Public field holding the tab control that all tab handling works on. Nearly every method
        /// reads it without a null check, so it has to be assigned before any command runs or any
        /// result arrives. Items added to it are MyRadTabItem instances, and the foreach loops
        /// below cast each item to that type.
        /// </summary>
        public Telerik.Windows.Controls.RadTabControl radTabControl;
        /// <summary>
        /// Backing field of doctor. It is copied from MainViewModel.doctorSessionInfo when a
        /// prescribing unit is selected and when unit info is refreshed.
        /// </summary>
        private DoctorInfo _doctor;
        /// <summary>
        /// The three reference lists are written by the background worker in LoadBasicMasterData
        /// and read through their properties. Those properties hide the lists until
        /// bInitialDataLoaded is true.
        /// </summary>
        private IList<MDMedicine> _MDMedicines;
        private IList<MDICD10> _MDICD10s;
        private IList<MDExamination> _MDExaminations;
        /// <summary>
        /// Null when the doctor has no active visit. It is replaced on each active-visit result and
        /// on each visit status change. A new editor copies the value it finds at build time. Open
        /// editors get the new visit only when ActiveVisitWithStepsRetrieved walks the tabs.
        /// </summary>
        private JSVisit _ActiveVisit;
        /// <summary>
        /// Patient details for the active visit. The converter rebuilds them on each active-visit
        /// result, and they are passed, with an insurance id, to every editor built here.
        /// </summary>
        private PatientInfo _PatientInfo;
        /// <summary>
        /// Treatment-protocol steps of the active visit, given to prescription editors when they
        /// are built and again whenever the steps change.
        /// </summary>
        private global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol _VisitSteps;
        /// <summary>
        /// Limits of the current prescribing unit. DoctorLimitsRetrieved fills this field, and
        /// prescription editors receive it through SetDoctorLimits.
        /// </summary>
        private global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits _UserUnitLimits;
        /// <summary>
        /// The three creation flags are public fields and also back the CanAddNew properties. Only
        /// a write through a property raises the change notification that bindings listen to.
        /// </summary>
        public bool _CanAddNewPrescription;
        public bool _CanAddNewReferral;
        public bool _CanAddNewPrescriptionConsumable;
        /// <summary>
        /// Each command field is created on the first read of its property and reused after that.
        /// Every binding of a command therefore shares one instance and one handler.
        /// </summary>
        private RelayCommand _GoToStartPageCommand;
        private RelayCommand _ShowVisitCommand;
        private RelayCommand _AddPrescriptionCommand;
        private RelayCommand _CertificationTabCommand;
        private RelayCommand _AddPrescriptionConsumableCommand;
        private RelayCommand _SearchesCommand;
        private RelayCommand<object> _VisibilityCommand;
        private RelayCommand _AddReferralCommand;
        private RelayCommand _ShowPackView;
        private RelayCommand<JSReferral> _RepeatReferralCommand;
        private RelayCommand<string> _ExternalServicesCommand;
        private RelayCommand _DispenseReferralCommand;
        private RelayCommand _UpdateExamResultsCommand;
        private RelayCommand _ChangePrescribingUnitCommand;
        /// <summary>
        /// Units the doctor may prescribe from, stored by SetDoctorPrescribingUnits. While it is
        /// null, getOwnPrescribingUnitName answers with an empty string and no lookup is done.
        /// </summary>
        public List<PrescribingUnit> DoctorPrescribingUnits;
        /// <summary>
        /// Set to true once, at the end of a background load in which all three lists were read,
        /// and not reset anywhere in this class. The add commands and the dispense handler test it
        /// before they open an editor that needs reference data.
        /// </summary>
        public bool bInitialDataLoaded = false;
        /// <summary>
        /// True after ShowPatientsTab and false after CheckForDefaultSearchesTab. While it is true,
        /// a visit tab created by ActiveVisitWithStepsRetrieved is added without being selected, so
        /// the searches tab keeps focus.
        /// </summary>
        private bool bFromPatientsButton = false;
        /// <summary>
        /// Barcode of the copied prescription that is waiting for its first active-visit refresh.
        /// An empty string means none is waiting. ucPrescription_ProtocolStepsUpdatedForCopyPre
        /// sets it, and ActiveVisitWithStepsRetrieved clears it after it initialises the matching
        /// tab.
        /// </summary>
        private string IdentifierOfCopyPre = "";

        /// <summary>
        /// The resolved context is cast to EDoctorContext to reach its connection, so the service
        /// locator must return that type for IDataContext. Any other implementation makes the
        /// constructor throw.
        /// </summary>
        public WorkingAreaViewModel() : base()
        {
            // The database connection is opened once, here, and the repositories created in this
            // class share this context.
            _context = ServiceLocator.Current.GetInstance<IDataContext>();
            ((EDoctorContext)_context).Connection.Open();
        }


        /// <summary>
        /// Doctor of the current session. The setter raises the change notification, so bound views
        /// update when a unit is selected.
        /// </summary>
        public DoctorInfo doctor
        {
            get
            {
                return _doctor;
            }
            set
            {
                _doctor = value;
                RaisePropertyChanged("doctor");
            }
        }

        /// <summary>
        /// Each of the three reference-list getters shows its warning on every read made before
        /// loading ends, so a caller that reads two lists too early gets two message boxes. The add
        /// commands test bInitialDataLoaded first, so the list reads that follow show no warning.
        /// </summary>
        public IList<MDMedicine> MDMedicines
        {
            get
            {
                // Until the background load has finished, callers get a fresh empty list and the
                // user gets a warning. The result is never null, but it may be empty.
                if (bInitialDataLoaded == false)
                {
                    System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ κλείστε την καρτέλα και δοκιμάστε σε λίγο.", "Προειδοποίηση");
                    return new List<MDMedicine>();
                }
                return _MDMedicines;
            }
            set { _MDMedicines = value; RaisePropertyChanged("MDMedicines"); }
        }

        /// <summary>
        /// Same guard as MDMedicines. Unlike the other two setters, this one raises no change
        /// notification.
        /// </summary>
        public IList<MDICD10> MDICD10s
        {
            get
            {
                if (bInitialDataLoaded == false)
                {
                    System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ κλείστε την καρτέλα και δοκιμάστε σε λίγο.", "Προειδοποίηση");
                    return new List<MDICD10>();
                }
                return _MDICD10s;
            }
            set { _MDICD10s = value; }
        }

        /// <summary>
        /// Same guard as MDMedicines. Referral, copy and dispensing controls receive this list.
        /// </summary>
        public IList<MDExamination> MDExaminations
        {
            get
            {
                if (bInitialDataLoaded == false)
                {
                    System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ κλείστε την καρτέλα και δοκιμάστε σε λίγο.", "Προειδοποίηση");
                    return new List<MDExamination>();
                }
                return _MDExaminations;
            }
            set { _MDExaminations = value; RaisePropertyChanged("MDExaminations"); }
        }

        /// <summary>
        /// The editor commands read fields of ActiveVisit without a null test, so they expect a
        /// visit to exist when they run. The creation flags below are set to true only when a visit
        /// object has been received.
        /// </summary>
        public JSVisit ActiveVisit
        {
            get { return _ActiveVisit; }
            set { _ActiveVisit = value; RaisePropertyChanged("ActiveVisit"); }
        }

        public PatientInfo PatientInfo
        {
            get { return _PatientInfo; }
            set { _PatientInfo = value; RaisePropertyChanged("PatientInfo"); }
        }

        /// <summary>
        /// Setting this property alone does not reach the open editors. setProtocolSteps stores the
        /// steps and also passes them to every prescription tab.
        /// </summary>
        public global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol VisitSteps
        {
            get { return _VisitSteps; }
            set { _VisitSteps = value; RaisePropertyChanged("VisitSteps"); }
        }

        /// <summary>
        /// Written by DoctorLimitsRetrieved. Editors that are already open keep the limits they
        /// were given when they were built.
        /// </summary>
        public global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits UserUnitLimits
        {
            get { return _UserUnitLimits; }
            set { _UserUnitLimits = value; RaisePropertyChanged("UserUnitLimits"); }
        }

        /// <summary>
        /// Set to true by ActiveVisitWithStepsRetrieved for any received visit and by
        /// ActiveVisitStatusChanged for an active one. Set to false when the visit is completed or
        /// cancelled, when no visit exists, and while a new visit is being created through
        /// automation.
        /// </summary>
        public bool CanAddNewPrescription
        {
            get { return _CanAddNewPrescription; }
            set { _CanAddNewPrescription = value; RaisePropertyChanged("CanAddNewPrescription"); }
        }

        /// <summary>
        /// True only while the patient's current insurance has CanPrescribeExams. It is cleared in
        /// the same cases as CanAddNewPrescription.
        /// </summary>
        public bool CanAddNewReferral
        {
            get { return _CanAddNewReferral; }
            set { _CanAddNewReferral = value; RaisePropertyChanged("CanAddNewReferral"); }
        }

        /// <summary>
        /// Needs both CanPrescribeConsumable on the current insurance and the
        /// AllowConsumableTreatment application parameter. Either one being false keeps consumables
        /// off.
        /// </summary>
        public bool CanAddNewPrescriptionConsumable
        {
            get { return _CanAddNewPrescriptionConsumable; }
            set { _CanAddNewPrescriptionConsumable = value; RaisePropertyChanged("CanAddNewPrescriptionConsumable"); }
        }

        public List<PageItem> _TreatmentProtocolsOfDoctorSpecialty;
        /// <summary>
        /// Protocols of the doctor's specialty, set through SetTreatmentProtocolsOfSpecialty. Each
        /// new prescription editor gets a copy of the list reference.
        /// </summary>
        public List<PageItem> TreatmentProtocolsOfDoctorSpecialty
        {
            get { return _TreatmentProtocolsOfDoctorSpecialty; }
            set { _TreatmentProtocolsOfDoctorSpecialty = value; RaisePropertyChanged("TreatmentProtocolsOfDoctorSpecialty"); }
        }

        /// <summary>
        /// Navigates the page held by the main window to MainWindow.xaml. The main window's content
        /// has to be a Page, because its NavigationService is used.
        /// </summary>
        public RelayCommand GoToStartPageCommand
        {
            get
            {
                return _GoToStartPageCommand
                    ?? (_GoToStartPageCommand = new RelayCommand(
                                          () =>
                                          {
                                              Page currentPage = App.Current.MainWindow.Content as Page;
                                              currentPage.NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));

                                          }));
            }
        }
        /// <summary>
        /// Focuses the visit tab when one exists, and asks for the active visit in either case. If
        /// the answer comes through ActiveVisitWithStepsRetrieved, a visit tab that does not exist
        /// yet is created there.
        /// </summary>
        public RelayCommand ShowVisitCommand
        {
            get
            {
                return _ShowVisitCommand
                    ?? (_ShowVisitCommand = new RelayCommand(
                                          () =>
                                          {
                                              MyRadTabItem tab = this.GetFirstTabOf<VisitControl>();

                                              if (tab != null)
                                                  this.radTabControl.SelectedItem = tab;

                                              // The request is sent asynchronously, so the visit
                                              // tab keeps its old data until the answer arrives.
                                              GetActiveVisitData(false);
                                          }));
            }
        }
        /// <summary>
        /// Opens a new, empty prescription editor for the active visit in its own tab. Its events
        /// come back here. A save swaps it for a print tab, a protocol-step change refreshes the
        /// active visit, and a request for extra prescriptions spreads medicines over further tabs.
        /// </summary>
        public RelayCommand AddPrescriptionCommand
        {
            get
            {
                return _AddPrescriptionCommand
                    ?? (_AddPrescriptionCommand = new RelayCommand(
                                          () =>
                                          {
                                              // Before the background load ends, the command shows
                                              // a warning and opens nothing.
                                              if (bInitialDataLoaded == false)
                                              {
                                                  System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ δοκιμάστε σε λίγο.", "Προειδοποίηση");
                                                  return;
                                              }
                                              // The DHPC messages are read again from the local
                                              // store, through the shared context, every time an
                                              // editor is opened.
                                              MDDHPCMessageRepository mdDHPCMessageRepository = new MDDHPCMessageRepository(_context);
                                              IList<MDDHPCMessage> DHPCMssgList = mdDHPCMessageRepository.All();

                                              // The last argument is the source prescription. It
                                              // is null for a new one, while the copy and edit
                                              // paths pass the prescription they work on.
                                              PrescriptionControl ucPrescription = new PrescriptionControl(PrescriptionManageMode.NEW, DHPCMssgList, null);
                                              ucPrescription.PrescriptionCreated += ucPrescription_PrescriptionSaved;
                                              ucPrescription.ProtocolStepsUpdated += ucControl_UpdateActiveVisit;
                                              ucPrescription.CreateNewPrescriptionsRequested += ucPrescription_CreateNewPrescriptionsRequested;
                                              ucPrescription.MDMedicines = MDMedicines;
                                              ucPrescription.MDICD10s = MDICD10s;
                                              ucPrescription.ActiveVisit = ActiveVisit;
                                              ucPrescription.setProtocolSteps(VisitSteps);

                                              // A new prescription uses the insurance recorded on
                                              // the active visit. The edit path uses the insurance
                                              // recorded on the prescription instead.
                                              ucPrescription.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);
                                              ucPrescription.SetDoctorLimits(UserUnitLimits);
                                              ucPrescription.TreatmentProtocolsOfDoctorSpecialty = TreatmentProtocolsOfDoctorSpecialty;

                                              // The header is the surname plus the first initial,
                                              // for example "Surname N.". When the name carries
                                              // the NOT_SET marker, only the surname and a space
                                              // are shown. An empty name that is not the marker
                                              // would throw in Substring.
                                              String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                                                  ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";
                                              MyRadTabItem tab = new MyRadTabItem(ucPrescription, ActiveVisit.patientSurname.value + " " + pinitial, true);
                                              tab.TabClosed += tabItem_TabClosed;
                                              radTabControl.Items.Add(tab);
                                              radTabControl.SelectedItem = tab;

                                          }));
            }
        }
        /// <summary>
        /// Shows the redirection links tab. At most one such tab is kept: an existing one is
        /// focused, otherwise a new one is built from the button names stored in the
        /// ESYNDESEISLINKSELECTIONS setting.
        /// </summary>
        public RelayCommand CertificationTabCommand
        {
            get
            {
                return _CertificationTabCommand
                    ?? (_CertificationTabCommand = new RelayCommand(
                                          () =>
                                          {
                                              MyRadTabItem tab = this.GetFirstTabOf<ePrescriptionRedirections>();

                                              SettingRepository settingRepository = new SettingRepository(_context);
                                              Setting showButtonsSetting = settingRepository.GetSettingByCode(SettingsCode.ESYNDESEISLINKSELECTIONS);

                                              // displayed buttons
                                              string[] SettingsMassive = showButtonsSetting.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                              // An existing redirection tab is reused. The setting
                                              // is read before this check, but it is used only
                                              // when a new tab is built.
                                              if (tab != null)
                                              {
                                                  this.radTabControl.SelectedItem = tab;
                                                  return;
                                              }

                                              // The redirection control is built with the parsed
                                              // names only. VisibilityCommand later edits the same
                                              // setting when a button is toggled.
                                              ePrescriptionRedirections ucPrescriptionRedirections = new ePrescriptionRedirections(SettingsMassive);

                                              MyRadTabItem newTab = new MyRadTabItem(ucPrescriptionRedirections, false);
                                              newTab.TabClosed += tabItem_TabClosed;
                                              radTabControl.Items.Add(newTab);
                                              radTabControl.SelectedItem = newTab;

                                          }));
            }
        }
        /// <summary>
        /// Opens a consumables prescription editor for the active visit. Compared with
        /// AddPrescriptionCommand, it gets no DHPC messages, medicines, protocol steps or treatment
        /// protocols, and only its save event is wired.
        /// </summary>
        public RelayCommand AddPrescriptionConsumableCommand
        {
            get
            {
                return _AddPrescriptionConsumableCommand
                    ?? (_AddPrescriptionConsumableCommand = new RelayCommand(
                                          () =>
                                          {
                                              if (bInitialDataLoaded == false)
                                              {
                                                  System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ δοκιμάστε σε λίγο.", "Προειδοποίηση");
                                                  return;
                                              }

                                              // A null second argument means there is no source
                                              // prescription, as in the other NEW paths.
                                              PrescriptionConsumableControl ucPrescription = new PrescriptionConsumableControl(PrescriptionManageMode.NEW, null);

                                              ucPrescription.PrescriptionCreated += ucPrescription_PrescriptionSaved;
                                              ucPrescription.MDICD10s = MDICD10s;
                                              ucPrescription.ActiveVisit = ActiveVisit;
                                              ucPrescription.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);
                                              ucPrescription.SetDoctorLimits(UserUnitLimits);


                                              String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                                                                  ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                                              MyRadTabItem tab = new MyRadTabItem(ucPrescription, ActiveVisit.patientSurname.value + " " + pinitial, true);
                                              tab.TabClosed += tabItem_TabClosed;
                                              radTabControl.Items.Add(tab);
                                              radTabControl.SelectedItem = tab;
                                          }));
            }
        }
        /// <summary>
        /// Opens the searches tab, or focuses it if one is already open. Its record,
        /// patient-action, preview and edit events all lead back to handlers in this class.
        /// </summary>
        public RelayCommand SearchesCommand
        {
            get
            {
                return _SearchesCommand
                    ?? (_SearchesCommand = new RelayCommand(
                                          () =>
                                          {
                                              MyRadTabItem tab = this.GetFirstTabOf<SearchesControl>();
                                              // bSearchTab is true whenever the new tab is built,
                                              // so the searches tab always gets true as its second
                                              // constructor argument.
                                              bool bSearchTab = tab == null;
                                              if (bSearchTab)
                                              {
                                                  SearchesControl ucSearches = new SearchesControl();
                                                  ucSearches.PatientShowRecordRequested += ucSearches_PatientShowRecordRequested;
                                                  ucSearches.PatientOperationRequested += ucSearches_PatientOperationRequested;
                                                  ucSearches.VisitPreviewRequested += ucControl_VisitPreviewRequested;
                                                  ucSearches.PrescriptionPreviewRequested += ucControl_PrescriptionPreviewRequested;
                                                  ucSearches.PrescriptionEditRequested += ucPrescription_EditRequested;
                                                  ucSearches.ReferralPreviewRequested += ucControl_ReferralPreviewRequested;

                                                  MyRadTabItem newTab = new MyRadTabItem(ucSearches, bSearchTab);
                                                  newTab.TabClosed += tabItem_TabClosed;
                                                  radTabControl.Items.Add(newTab);
                                                  radTabControl.SelectedItem = newTab;
                                              }
                                              else
                                                  this.radTabControl.SelectedItem = tab;
                                          }));
            }
        }

        /// <summary>
        /// Toggles a toolbar button and stores the choice. The parameter has to be a Button that
        /// holds a CheckBox, and the tab control has to find an element with that button's Name.
        /// The stored setting lists names, each followed by a comma.
        /// </summary>
        public RelayCommand<object> VisibilityCommand
        {
            get
            {
                return _VisibilityCommand
                    ?? (_VisibilityCommand = new RelayCommand<object>((object ButtonName) =>
                                          {
                                              Button btn = ButtonName as Button;
                                              CheckBox Check = btn.FindChildByType<CheckBox>();
                                              Button radbtn = this.radTabControl.FindName(btn.Name) as Button;

                                              // The toolbar button is looked up by the same Name
                                              // as the button that was clicked, and it is shown or
                                              // hidden to match the checkbox state.
                                              radbtn.Visibility = Check.IsChecked == true ? radbtn.Visibility = Visibility.Visible : radbtn.Visibility = Visibility.Collapsed;


                                              // The setting is read again on every toggle. For a
                                              // stored value of "A,B,", checking C gives "A,B,C,"
                                              // and unchecking B gives "A,".
                                              SettingRepository settingRepository = new SettingRepository(_context);
                                              Setting showButtonsSetting = settingRepository.GetSettingByCode(SettingsCode.ESYNDESEISLINKSELECTIONS);

                                              // update
                                              if (Check.IsChecked == true)
                                              {
                                                  // Appends the name with its trailing comma so the
                                                  // list stays in the "A,B," form that the split and
                                                  // the removal below rely on.
                                                  showButtonsSetting.Value = showButtonsSetting.Value + radbtn.Name + ",";
                                              }

                                              else if (showButtonsSetting.Value.Contains(radbtn.Name))
                                              {
                                                  // Removes the name together with its comma, keeping
                                                  // the comma-terminated form intact.
                                                  showButtonsSetting.Value = showButtonsSetting.Value.Replace(radbtn.Name + ",", "");
                                              }

                                              // The setting change is written to the store
                                              // immediately, so the button choice persists beyond
                                              // this session.
                                              _context.Save();
                                          }));
            }
        }

        /// <summary>
        /// Opens a new referral editor for the active visit. Its patient actions go through
        /// ucSearches_PatientOperationRequested, so they pass the same visit checks as requests
        /// from the searches tab.
        /// </summary>
        public RelayCommand AddReferralCommand
        {
            get
            {
                return _AddReferralCommand
                    ?? (_AddReferralCommand = new RelayCommand(
                                          () =>
                                          {
                                              if(bInitialDataLoaded == false)
                                              {
                                                  System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ δοκιμάστε σε λίγο.", "Προειδοποίηση");
                                                  return;
                                              }

                                              // The last argument is -1 here. The pack path in
                                              // ucVisit_PatientActionRequested passes e.PackID in
                                              // that position.
                                              ReferralControl ucReferral = new ReferralControl(PrescriptionManageMode.NEW, null, null,false,-1);
                                              ucReferral.ReferralCreated += ucReferralControl_ReferralCreated;
                                              ucReferral.PatientActionRequested += ucSearches_PatientOperationRequested;
                                              String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                                                  ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                                              // The four-argument tab constructor gets
                                              // PatientOperation.NONE. Only the pack path passes
                                              // its own operation here.
                                              MyRadTabItem tab = new MyRadTabItem(ucReferral, ActiveVisit.patientSurname.value + " " + pinitial, true, PatientOperation.NONE);
                                              ucReferral.MDICD10s = MDICD10s;
                                              ucReferral.MDExaminations = MDExaminations;
                                              ucReferral.ActiveVisit = ActiveVisit;
                                              ucReferral.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);

                                              tab.TabClosed += tabItem_TabClosed;
                                              radTabControl.Items.Add(tab);
                                              radTabControl.SelectedItem = tab;
                                          }));
            }
        }
        /// <summary>
        /// Shows the referral packs in a modal dialog over the working area. Pack actions requested
        /// from it use ucSearches_PatientOperationRequested, the same routing as the searches tab.
        /// </summary>
        public RelayCommand ShowPackView
        {
            get
            {
                return _ShowPackView
                    ?? (_ShowPackView = new RelayCommand(
                                          () =>
                                          {
                                              if(bInitialDataLoaded == false)
                                              {
                                                  System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ δοκιμάστε σε λίγο.", "Προειδοποίηση");
                                                  return;
                                              }
                                              try
                                              {
                                                  
                                                  // A new dialog is created on each run, so nothing
                                                  // carries over from an earlier opening.
                                                  ReferralPacksView referralPacksView = new ReferralPacksView();
                                                  referralPacksView.PatientActionRequested += ucSearches_PatientOperationRequested;
                                                  // The AMKA is passed to the dialog only for an
                                                  // active visit, so pack actions cannot target a
                                                  // completed or cancelled visit.
                                                  if (ActiveVisit != null && ActiveVisit.visitStatusCode.value == "active")
                                                      referralPacksView.activeVisitAmka = ActiveVisit?.patientAMKA?.value;

                                                  // Disables the tabs while the modal packs dialog is
                                                  // open. The finally block turns them back on even if
                                                  // the dialog throws.
                                                  radTabControl.IsEnabled = false;

                                                  referralPacksView.ShowDialog();

                                                  radTabControl.IsEnabled = true;
                                              }
                                              catch (Exception e)
                                              {
                                                  return;
                                              }
                                              finally
                                              {
                                                  radTabControl.IsEnabled = true;
                                              }
                                              
                                          }));
            }
        }

        /// <summary>
        /// Repeats the referral given as the command parameter. Its can-execute check is
        /// IsPrintAndExportEnabled, so the command is enabled for any referral.
        /// </summary>
        public RelayCommand<JSReferral> RepeatReferralCommand
        {
            get
            {
                return _RepeatReferralCommand
                    ?? (_RepeatReferralCommand = new RelayCommand<JSReferral>(
                                          testRepeatcommand, IsPrintAndExportEnabled));
            }
        }


        /// <summary>
        /// Opens an external service page in the browser. The string parameter names a
        /// SyncOperation. The browser command carries the username and password stored by the
        /// settings manager, plus the active visit's AMKA and barcode.
        /// </summary>
        public RelayCommand<string> ExternalServicesCommand
        {
            get
            {
                return _ExternalServicesCommand
                    ?? (_ExternalServicesCommand = new RelayCommand<string>(
                                          (string TabName) =>
                                          {
                                              try
                                              {
                                                  String TabNameValue = TabName;
                                                  SyncOperation operation;
                                                  // When the tab name does not parse, the operation
                                                  // keeps the enum's default value.
                                                  Enum.TryParse<SyncOperation>(TabNameValue, out operation);
                                                  String AMKA = "";
                                                  if (ActiveVisit != null)
                                                      AMKA = ActiveVisit.patientAMKA.value;

                                                  // Built fresh on each run, so the current stored
                                                  // credentials are read every time.
                                                  BrowserCommand cmd = new BrowserCommand();
                                                  cmd.username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                                                  cmd.password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                                                  // Without an active visit, the browser command is
                                                  // sent with empty AMKA and visit id.
                                                  if (ActiveVisit != null)
                                                      cmd.Amka = AMKA;
                                                  else
                                                      cmd.Amka = "";

                                                  if (ActiveVisit != null)
                                                      cmd.VisitID = ActiveVisit.visitBarcode.value;
                                                  else
                                                      cmd.VisitID = "";

                                                  // The page shown in the main window is passed
                                                  // together with the operation and the browser
                                                  // command.
                                                  Utils.OpenBrowser(System.Windows.Application.Current.MainWindow.Content, new Operations() { operation = operation, externalServicesCmd = cmd }, null);
                                              }
                                              catch (Exception ex)
                                              {
                                                  // Errors go through the "UIPolicy" exception policy
                                                  // and then a generic error box. Most handlers in
                                                  // this class follow the same pattern.
                                                  ExceptionPolicy.HandleException(ex, "UIPolicy");
                                                  
                                                  System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                                              }
                                          }));
            }
        }

        /// <summary>
        /// Always enables the repeat command.
        /// </summary>
        bool IsPrintAndExportEnabled(JSReferral arg)
        {
            return true;
        }

        /// <summary>
        /// Opens a copy of the given referral for the active visit. It needs the reference data to
        /// be loaded and an active visit.
        /// </summary>
        void testRepeatcommand(JSReferral arg)
        {
            if (bInitialDataLoaded == false)
            {
                System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ δοκιμάστε σε λίγο.", "Προειδοποίηση");
                return;
            }

            // COPY mode takes the given referral as its source. RENVIREXManager.Flag goes in the
            // position where the other referral paths pass false.
            ReferralControl ucReferral = new ReferralControl(PrescriptionManageMode.COPY, arg, null,RENVIREXManager.Flag,-1);
            ucReferral.PatientActionRequested += ucSearches_PatientOperationRequested;
            ucReferral.ReferralCreated += ucReferralControl_ReferralCreated;
            ucReferral.MDExaminations = MDExaminations;
            ucReferral.MDICD10s = MDICD10s;
            ucReferral.ActiveVisit = ActiveVisit;
            // Like a new referral, the copy uses the insurance recorded on the active visit.
            ucReferral.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);

            String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

            MyRadTabItem tab = new MyRadTabItem(ucReferral, ActiveVisit.patientSurname.value + " " + pinitial, true, PatientOperation.NONE);

            tab.TabClosed += tabItem_TabClosed;
            radTabControl.Items.Add(tab);
            radTabControl.SelectedItem = tab;
        }

        /// <summary>
        /// Opens a new dispensing tab on every run. Existing dispensing tabs are not reused, and no
        /// active visit is needed.
        /// </summary>
        public RelayCommand DispenseReferralCommand
        {
            get
            {
                return _DispenseReferralCommand
                    ?? (_DispenseReferralCommand = new RelayCommand(
                                          () =>
                                          {
                                              if(bInitialDataLoaded == false)
                                              {
                                                  System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ δοκιμάστε σε λίγο.", "Προειδοποίηση");
                                                  return;
                                              }
                                              // The dispensing control receives only the ICD10 and
                                              // examination lists.
                                              DispenseReferralControl ucDispenseReferralControl = new DispenseReferralControl();
                                              MyRadTabItem tab = new MyRadTabItem(ucDispenseReferralControl, false);
                                              ucDispenseReferralControl.MDICD10s = MDICD10s;
                                              ucDispenseReferralControl.MDExaminations = MDExaminations;
                                              tab.TabClosed += tabItem_TabClosed;
                                              radTabControl.Items.Add(tab);
                                              radTabControl.SelectedItem = tab;
                                          }));
            }
        }

        /// <summary>
        /// Opens a new exam-results tab on every run. It does not test bInitialDataLoaded, and the
        /// control receives none of the reference lists.
        /// </summary>
        public RelayCommand UpdateExamResultsCommand
        {
            get
            {
                return _UpdateExamResultsCommand
                    ?? (_UpdateExamResultsCommand = new RelayCommand(
                                          () =>
                                          {
                                              UpdateExamResultsControl ucUpdateExamResults = new UpdateExamResultsControl();
                                              // Referral previews from this tab use the same
                                              // barcode request as the other tabs.
                                              ucUpdateExamResults.ReferralPreviewRequested += ucControl_ReferralPreviewRequested;

                                              MyRadTabItem tab = new MyRadTabItem(ucUpdateExamResults, false);
                                              tab.TabClosed += tabItem_TabClosed;
                                              radTabControl.Items.Add(tab);
                                              radTabControl.SelectedItem = tab;
                                          }));
            }
        }


        /// <summary>
        /// Sends the same prescribing-unit request that OnPageLoaded sends. The answer arrives
        /// asynchronously through this instance.
        /// </summary>
        public RelayCommand ChangePrescribingUnitCommand
        {
            get
            {
                return _ChangePrescribingUnitCommand
                    ?? (_ChangePrescribingUnitCommand = new RelayCommand(
                                          () =>
                                          {
                                              AlvarelWS_CMD tmpCmd = new AlvarelWS_CMD();
                                              tmpCmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                                              tmpCmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                                              tmpCmd.wsOperation = AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS;

                                              // The "ChangeUnitRequest" key marks this request as
                                              // a user-driven unit change rather than the first
                                              // selection on page load.
                                              tmpCmd.data["ChangeUnitRequest"] = this;

                                              tmpCmd.data["WSCaller"] = this;

                                              Utils.callWsForSynt(tmpCmd);
                                          }));
            }
        }

        /// <summary>
        /// Handles the close of any tab built here, since each one subscribes to TabClosed. Senders
        /// that are not MyRadTabItem are ignored.
        /// </summary>
        public void tabItem_TabClosed(object sender, EventArgs e)
        {
            if (sender is MyRadTabItem)
            {
                // The index is read before the removal so that, if the closed tab was the selected
                // one, the tab to its left becomes selected.
                int oldIndex = radTabControl.SelectedIndex;
                MyRadTabItem tab = sender as MyRadTabItem;
                // Only this handler disposes tab content. Tabs taken out by the
                // RemoveFromTabControl helpers or by CloseAllActiveTabs are removed without
                // disposal.
                object content = tab.GetRealContentItem();

                // The tab's content is disposed before the tab leaves the control, so the
                // content's resources are released before the item goes away.
                if (content is IDisposable)
                {
                    ((IDisposable)content).Dispose();
                }

                radTabControl.Items.Remove((MyRadTabItem)sender);

                // For tabs A, B and C with C selected, closing C leaves nothing selected, and
                // index 2 - 1 = 1 selects B. Closing a tab that is not selected keeps the current
                // selection.
                if (radTabControl.SelectedItem == null)
                {
                    // If the first tab is closed, this sets the index to -1, which leaves nothing
                    // selected.
                    radTabControl.SelectedIndex = oldIndex - 1;
                }
            }
        }

        /// <summary>
        /// Gives callers the same tab control instance this view model works on.
        /// </summary>
        public Telerik.Windows.Controls.RadTabControl GetTabControl()
        {
            return radTabControl;
        }

        /// <summary>
        /// Shows the patients list. An open searches tab is switched to its patients view and
        /// focused. Otherwise a new searches tab is opened through SearchesCommand, and it is not
        /// told to select that view.
        /// </summary>
        public void ShowPatientsTab()
        {
            try
            {
                // Set first, so an active-visit result that arrives later does not move focus away
                // from the searches tab.
                bFromPatientsButton = true;

                MyRadTabItem tab = this.GetFirstTabOf<SearchesControl>();

                if (tab != null)
                {
                    object content = tab.GetRealContentItem();
                    if (content is SearchesControl)
                    {
                        SearchesControl searchesControl = content as SearchesControl;
                        searchesControl.SelectPatientsTab();

                        this.radTabControl.SelectedItem = tab;
                    }
                }
                else
                {
                    if (this.SearchesCommand.CanExecute(null))
                    {
                        this.SearchesCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens or focuses the searches tab first, then adds the record tab last and selects it,
        /// so the record ends up in front.
        /// </summary>
        public void ShowPatientRecord(Patient patient)
        {
            ShowPatientsTab();

            CreateTabForPatientRecord(patient);
        }

        /// <summary>
        /// Makes sure a searches tab exists, without focusing an existing one. Clearing
        /// bFromPatientsButton lets the next visit tab created from a result take focus.
        /// </summary>
        public void CheckForDefaultSearchesTab()
        {
            try
            {
                bFromPatientsButton = false;

                MyRadTabItem tab = this.GetFirstTabOf<SearchesControl>();

                if (tab == null)
                {
                    if (this.SearchesCommand.CanExecute(null))
                    {
                        this.SearchesCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Scans the tabs in order and returns the first whose content is of the given type, or
        /// null when none is. The visit, searches and redirection tabs are kept single through this
        /// lookup.
        /// </summary>
        MyRadTabItem GetFirstTabOf<TClass>()
        {
            MyRadTabItem selTab = null;
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                if (tab.GetRealContentItem() is TClass)
                {
                    selTab = tab;
                    break;
                }
            }
            return selTab;
        }

        /// <summary>
        /// Removes the first unlocked tab whose identifier equals the given one. The loop ends
        /// right after the removal, so the collection is not enumerated after it has changed.
        /// </summary>
        private void RemoveFromTabControlByIdentifier(String strIdentifier)
        {
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                if (tab.GetRelatedIdentifier() == strIdentifier)
                {
                    // A locked tab is never removed here. The search stops at the first tab whose
                    // identifier matches, whether or not that tab is removed.
                    if (tab.IsLockedTabItem == true)
                        break;
                    radTabControl.Items.Remove(tab);
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike removal by identifier, this removes every unlocked tab that matches the AMKA.
        /// </summary>
        private void RemoveFromTabControlByPatientAMKA(String strAMKA)
        {
            // Matching tabs are collected first and removed afterwards, because removing items
            // while enumerating radTabControl.Items would invalidate the loop. Locked tabs are
            // kept.
            List<MyRadTabItem> tabsToRemove = new List<MyRadTabItem>();
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                if (tab.GetRelatedPatientAMKA() == strAMKA && tab.IsLockedTabItem==false)
                    tabsToRemove.Add(tab);
            }

            foreach (MyRadTabItem tabToRemove in tabsToRemove)
                radTabControl.Items.Remove(tabToRemove);
        }

        /// <summary>
        /// A protocol-step change in a prescription editor triggers an asynchronous refresh of the
        /// active visit.
        /// </summary>
        void ucControl_UpdateActiveVisit(object sender, EventArgs eventArgs)
        {
            GetActiveVisitData(false);
        }
        void ucControl_SelfDestructRequested(object sender, PatientShowEventArgs eventArgs)
        {
            // The requesting control's tab is removed first. If the event carries a patient, focus
            // then moves to that patient's record tab.
            RemoveFromTabControlByContent(sender);

            if (eventArgs == null)
                return;

            MyRadTabItem focusItem = null;
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                // Patient record tabs are found by their PatientControl content together with an
                // identifier equal to the AMKA. CreateTabForPatientRecord also clears a patient's
                // earlier tab by AMKA.
                if ((tab.GetRealContentItem() is PatientControl) && (tab.GetRelatedIdentifier() == eventArgs.AMKA))
                {
                    focusItem = tab;
                    break;
                }
            }
            if (focusItem != null)
                radTabControl.SelectedItem = focusItem;
        }

        /// <summary>
        /// Handles a prescription that holds more medicines than one prescription allows. The
        /// medicines arrive in the event arguments and are spread over new prescription editors for
        /// the active visit, one tab per chunk.
        /// </summary>
        void ucPrescription_CreateNewPrescriptionsRequested(object sender, ExtraMedsInPrescriptionEventArgs eventArgs)
        {
            try
            {
                // The maximum comes from MAX_VALUE_OF_MEDICINE_FOR_EACH_PRESCRIPTION, which
                // InitializeApplicationParameters applies.
                int nMaxValue = ((App)System.Windows.Application.Current).MaxMedsPerPrescription;
                int nNewTabCount = 0;
                // Splits the medicines into chunks of MaxMedsPerPrescription each and opens one
                // new prescription tab per chunk. The count is ceiling division: with a maximum of
                // 3 and 7 medicines, (7-1)/3+1 = 3 tabs holding 3, 3 and 1 medicines. An empty
                // list opens no tabs.
                if (eventArgs.PrescriptionMedicines.Count > 0)
                    nNewTabCount = (eventArgs.PrescriptionMedicines.Count -1) / nMaxValue+1;

                for (int i = 0; i < nNewTabCount; i++)
                {
                    List<MyPrescriptionMedicine> someMeds = new List<MyPrescriptionMedicine>();
                    // Each pass takes the slice [i*max, i*max+max). The bound check below keeps
                    // the last, partial chunk from reading past the end of the list.
                    for (int j = i * nMaxValue; j < i * nMaxValue + nMaxValue; j++)
                    {
                        if (j < eventArgs.PrescriptionMedicines.Count)
                            someMeds.Add(eventArgs.PrescriptionMedicines[j]);
                    }


                    MDDHPCMessageRepository mdDHPCMessageRepository = new MDDHPCMessageRepository(_context);
                    IList<MDDHPCMessage> DHPCMssgList = mdDHPCMessageRepository.All();

                    // Each chunk's editor is wired like one from AddPrescriptionCommand, including
                    // this handler, so a chunk editor can itself ask for a further split.
                    PrescriptionControl ucPrescription = new PrescriptionControl(PrescriptionManageMode.NEW, DHPCMssgList, null);
                    ucPrescription.PrescriptionCreated += ucPrescription_PrescriptionSaved;
                    ucPrescription.ProtocolStepsUpdated += ucControl_UpdateActiveVisit;
                    ucPrescription.CreateNewPrescriptionsRequested += ucPrescription_CreateNewPrescriptionsRequested;
                    ucPrescription.MDMedicines = MDMedicines;
                    ucPrescription.MDICD10s = MDICD10s;
                    ucPrescription.ActiveVisit = ActiveVisit;
                    ucPrescription.setProtocolSteps(VisitSteps);

                    ucPrescription.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);
                    ucPrescription.SetDoctorLimits(UserUnitLimits);
                    ucPrescription.TreatmentProtocolsOfDoctorSpecialty = TreatmentProtocolsOfDoctorSpecialty;

                    // The split medicines are loaded into the new control only after it has its
                    // visit, patient, limits and protocol steps, so the medicines are initialised
                    // against that context.
                    ucPrescription.InitializeByExtraMeds(eventArgs.Prescription, someMeds);

                    String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                        ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                    MyRadTabItem tab = new MyRadTabItem(ucPrescription, ActiveVisit.patientSurname.value + " " + pinitial, true);
                    tab.TabClosed += tabItem_TabClosed;
                    // The new tabs are added but not selected, so the editor that asked for the
                    // split stays in front.
                    radTabControl.Items.Add(tab);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Refreshes the active visit only when the cancelled prescription or referral belongs to
        /// it. Cancellations for other visits change nothing here.
        /// </summary>
        void ucControl_PrescriptionOrReferralOfVisitCancelled(object sender, VisitEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                if (ActiveVisit != null && eventArgs.barcode == ActiveVisit.visitBarcode.value)
                    GetActiveVisitData(false);
            }
        }

        /// <summary>
        /// Finds the tab whose content is the given control, either directly or inside a
        /// ScrollViewer, comparing by reference. At most one tab is removed.
        /// </summary>
        void RemoveFromTabControlByContent(object tabContent)
        {
            object itemToRemove = null;
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                if (tab.Content == tabContent)
                {
                    itemToRemove = tab;
                    break;
                }

                // A tab's content may be wrapped in a ScrollViewer, so the content inside the
                // ScrollViewer is compared as well.
                if (tab.Content is System.Windows.Controls.ScrollViewer)
                {
                    System.Windows.Controls.ScrollViewer scroller = tab.Content as System.Windows.Controls.ScrollViewer;
                    if (scroller.Content == tabContent)
                    {
                        itemToRemove = tab;
                        break;
                    }
                }
            }
            if (itemToRemove != null)
                radTabControl.Items.Remove(itemToRemove);
            // When the removal leaves nothing selected, selection falls back to the visit tab if
            // one exists.
            if (radTabControl.SelectedContent == null)
            {
                //in case we had the last one closed, return to visit tab
                MyRadTabItem selTab = this.GetFirstTabOf<VisitControl>();
                if (selTab != null)
                    radTabControl.SelectedItem = selTab;
            }
        }

          /// <summary>
          /// Runs after a prescription editor saves. The editor tab is replaced by a print tab of
          /// the saved prescription, and the user is told when the electronic sending succeeded.
          /// </summary>
          void ucPrescription_PrescriptionSaved(object sender, PrescriptionEventArgs eventArgs)
        {
          try
            {
                // The active visit is refreshed because a saved prescription changes the visit's
                // steps and lists. The refresh request is sent before the print tab is built.
                GetActiveVisitData(false);
                JSPrescription prescription = eventArgs.prescription;
                UCPrescriptionHL7 ucPrint = new UCPrescriptionHL7(prescription, eventArgs.patientConsentForNoPaperPrescription);
                ucPrint.PrescriptionEditRequested += ucPrescription_EditRequested;
                ucPrint.PrescriptionOfVisitCancelled += ucControl_PrescriptionOrReferralOfVisitCancelled;
                ucPrint.PatientActionRequested += ucSearches_PatientOperationRequested;

                // The header uses the name on the saved prescription, not the name on ActiveVisit.
                String pinitial = eventArgs.prescription.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                    ? "" : eventArgs.prescription.patientName.value.Substring(0, 1) + ".";

                MyRadTabItem tab = new MyRadTabItem(ucPrint, eventArgs.prescription.patientSurname.value + " " + pinitial);

                tab.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tab);
                radTabControl.SelectedItem = tab;
                // The editor tab is removed only after the print tab has been added and selected,
                // so the control always has a tab to show.
                RemoveFromTabControlByContent(sender);
                if(eventArgs.NoPaperSent)
                {
                            System.Windows.MessageBox.Show("Η ηλεκτρονική αποστολή της συνταγής ήταν επιτυχής!", "Ενημέρωση",
                                          MessageBoxButton.OK, MessageBoxImage.Information);

                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Referral counterpart of ucPrescription_PrescriptionSaved. It refreshes the active visit,
        /// opens the referral print tab, removes the editor tab and confirms a paper-free sending.
        /// The print tab also offers dispensing through ucReferral_DispenseRequested.
        /// </summary>
        void ucReferralControl_ReferralCreated(object sender, ReferralEventArgs eventArgs)
        {
            try
            {
                GetActiveVisitData(false);
                UCReferralHL7 ucPrint = new UCReferralHL7(eventArgs.referral, eventArgs.patientConsentForNoPaperExpres);
                ucPrint.ReferralEditRequested += ucReferral_EditRequested;
                ucPrint.ReferralOfVisitCancelled += ucControl_PrescriptionOrReferralOfVisitCancelled;
                ucPrint.PatientActionRequested += ucSearches_PatientOperationRequested;
                ucPrint.ReferralDispenseRequested += ucReferral_DispenseRequested;

                String pinitial = eventArgs.referral.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                    ? "" : eventArgs.referral.patientName.value.Substring(0, 1) + ".";

                MyRadTabItem tab = new MyRadTabItem(ucPrint,eventArgs.referral.patientSurname.value + " " + pinitial);

                tab.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tab);
                radTabControl.SelectedItem = tab;

                // As with prescriptions, the editor tab is removed only after the print tab has
                // been added and selected.
                RemoveFromTabControlByContent(sender);
                if (eventArgs.NoPaperSent)
                    System.Windows.MessageBox.Show("Η ηλεκτρονική αποστολή του παραπεμπτικού ήταν επιτυχής!", "Ενημέρωση",MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Asks the service for the prescription again, by barcode, so that it can be edited. The
        /// answer is delivered asynchronously to this instance.
        /// </summary>
        void ucPrescription_EditRequested(object sender, PrescriptionEventArgs eventArgs)
        {
            try
            {
                AlvarelWS_CMD wsCommand = new AlvarelWS_CMD();
                wsCommand.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                wsCommand.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                wsCommand.wsOperation = AlvarelWS_OPERATION.GET_PRESCRIPTION_BY_BARCODE;
                // Callers may pass either the whole prescription or just its barcode. The barcode
                // is taken from whichever one is present.
                if (eventArgs.prescription == null)
                    wsCommand.data["preBarcode"] = eventArgs.barcode;
                else
                    wsCommand.data["preBarcode"] = eventArgs.prescription.preBarcode.value;

                // Preview requests use the same GET_PRESCRIPTION_BY_BARCODE operation without this
                // entry. The "IsForEdit" entry is what marks this request as an edit.
                wsCommand.data["IsForEdit"] = true;

                wsCommand.data["WSCaller"] = this;

                Utils.callWsForSynt(wsCommand);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Referral edit request. It has an operation of its own and also carries "IsForEdit". The
        /// barcode is taken from the referral when one is given, and from the event otherwise.
        /// </summary>
        void ucReferral_EditRequested(object sender, ReferralEventArgs eventArgs)
        {
            try
            {
                AlvarelWS_CMD wsCommand = new AlvarelWS_CMD();
                wsCommand.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                wsCommand.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                wsCommand.wsOperation = AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE_FOR_EDIT;
                if (eventArgs.referral == null)
                    wsCommand.data["refBarcode"] = eventArgs.barcode;
                else
                    wsCommand.data["refBarcode"] = eventArgs.referral.referralBarcode.value;

                wsCommand.data["IsForEdit"] = true;

                wsCommand.data["WSCaller"] = this;

                Utils.callWsForSynt(wsCommand);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a dispensing tab and starts a search in it for the referral's barcode. Nothing
        /// opens while the reference data is still loading.
        /// </summary>
        void ucReferral_DispenseRequested(object sender, ReferralEventArgs eventArgs)
        {
            try
            {
                if (bInitialDataLoaded == false)
                {
                    System.Windows.Forms.MessageBox.Show("Τα δεδομένα Η/Σ δεν έχουν φορτωθεί ακόμα.\nΠαρακαλώ δοκιμάστε σε λίγο.", "Προειδοποίηση");
                    return;
                }
                DispenseReferralControl ucDispenseReferralControl = new DispenseReferralControl();
                MyRadTabItem tab = new MyRadTabItem(ucDispenseReferralControl, false);
                ucDispenseReferralControl.MDICD10s = MDICD10s;
                ucDispenseReferralControl.MDExaminations = MDExaminations;
                tab.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tab);
                radTabControl.SelectedItem = tab;

                // The tab is added before the search starts, so the results show in a tab that is
                // already visible.
                ucDispenseReferralControl.SearchForReferral(eventArgs.barcode);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the record of the patient chosen in the searches tab.
        /// </summary>
        void ucSearches_PatientShowRecordRequested(object sender, PatientShowEventArgs e)
        {
            CreateTabForPatientRecord(e.patient);
        }

        public void CreateTabForPatientRecord(Patient patient)
        {
            try
            {
                // The patient control's events are wired so its actions, previews, dispensing and
                // GDPR printing reach the handlers in this class.
                PatientControl ucPatient = new PatientControl(patient);
               ucPatient.PatientActionRequested += ucSearches_PatientOperationRequested;
                ucPatient.VisitPreviewRequested += ucControl_VisitPreviewRequested;
                ucPatient.PrescriptionPreviewRequested += ucControl_PrescriptionPreviewRequested;
                ucPatient.ReferralPreviewRequested += ucControl_ReferralPreviewRequested;
                ucPatient.ReferralDispenseRequested += ucReferral_DispenseRequested;

                ucPatient.GDPRPrintRequested += ucControl_GDPRFormRequested;


                // Any existing tab for this AMKA is closed first, unless it is locked, so at most
                // one unlocked record tab per patient is open.
                RemoveFromTabControlByIdentifier(patient.PersonalDetail.AMKA);

                // When the name is empty there is no initial, so the header is just the surname
                // and a space.
                String pinitial = patient.PersonalDetail.Name.Length > 0 ?
                    patient.PersonalDetail.Name.Substring(0, 1) + "." : "";

                // The header comes from the patient's personal details, not from the active visit.
                MyRadTabItem tabPatient = new MyRadTabItem(ucPatient, patient.PersonalDetail.Surname + " " + pinitial);
                tabPatient.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tabPatient);
                radTabControl.SelectedItem = tabPatient;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Routes a patient action raised by searches, patient records, print tabs, referral
        /// editors or the packs dialog. The action runs on the active visit only when that visit is
        /// active and belongs to the same patient. Otherwise the visit tab's automation methods are
        /// called first.
        /// </summary>
        void ucSearches_PatientOperationRequested(object sender, PatientActionEventArgs e)
        {
            try
            {

                // The order of these branches matters. History and questionnaire requests only
                // route to the searches tab. Every other operation first needs an active visit for
                // this same AMKA.
                if (e.patientOperation == PatientOperation.HISTORY)
                {
                    
                        MyRadTabItem searchTab = this.GetFirstTabOf<SearchesControl>();
                        // If no searches tab is open, the request is dropped without any message.
                        if(searchTab==null)
                             return;

                        this.radTabControl.SelectedItem = searchTab;
                        if (searchTab.GetRealContentItem() is SearchesControl)
                        {
                            ((SearchesControl)searchTab.GetRealContentItem()).showHistoryForAMKA(e.amka);
                        }
                        return;
                
                }
                else if (e.patientOperation == PatientOperation.QUESTIONNAIRE)
                {

                    MyRadTabItem searchTab = this.GetFirstTabOf<SearchesControl>();
                    if (searchTab == null)
                        return;

                    this.radTabControl.SelectedItem = searchTab;
                    if (searchTab.GetRealContentItem() is SearchesControl)
                    {
                        ((SearchesControl)searchTab.GetRealContentItem()).showQuestionnairesForAMKA(e.amka);
                    }
                    return;

                }
                else if (ActiveVisit == null || ActiveVisit.visitStatusCode.value != "active")
                {

                    // With no active visit, the visit tab is found, or created in NEW mode, and
                    // asked to submit a new visit. The whole action is passed to it.
                    MyRadTabItem visitTab = this.GetFirstTabOf<VisitControl>();
                    if (visitTab == null)
                    {
                        // Creation rights are cleared until the new visit comes back from the
                        // service and re-enables them.
                        this.CanAddNewPrescription = false;
                        this.CanAddNewReferral = false;
                        this.CanAddNewPrescriptionConsumable = false;

                        VisitControl ucMeeting = new VisitControl(PrescriptionManageMode.NEW, this, null);

                        ucMeeting.PrescriptionPreviewRequested += ucControl_PrescriptionPreviewRequested;
                        ucMeeting.PrescriptionEditRequested += ucPrescription_EditRequested;
                        ucMeeting.ReferralPreviewRequested += ucControl_ReferralPreviewRequested;
                        ucMeeting.ReferralEditRequested += ucReferral_EditRequested;
                        ucMeeting.PatientActionRequested += ucVisit_PatientActionRequested;

                        // This visit tab is appended at the end, with false as the second
                        // constructor argument.
                        visitTab = new MyRadTabItem(ucMeeting, false);
                        visitTab.TabClosed += tabItem_TabClosed;
                        radTabControl.Items.Add(visitTab);
                    }
                    this.radTabControl.SelectedItem = visitTab;

                    VisitControl ucVisit = (VisitControl)visitTab.GetRealContentItem();
                    ucVisit.AUTOMATION_SubmitNewVisit(e);

                    return;
                }
                else if (ActiveVisit.patientAMKA.value != e.amka)
                {
                    //No visit for this patient
                    MyRadTabItem visitTab = this.GetFirstTabOf<VisitControl>();
                    // The active visit belongs to another patient. The visit tab, created in EDIT
                    // mode if there is none, is asked to close that visit, and the action is
                    // passed along with the request.
                    if (visitTab == null)
                    {
                        this.CanAddNewPrescription = false;
                        this.CanAddNewReferral = false;
                        this.CanAddNewPrescriptionConsumable = false;

                        VisitControl ucMeeting = new VisitControl(PrescriptionManageMode.EDIT, this, null);

                        ucMeeting.PrescriptionPreviewRequested += ucControl_PrescriptionPreviewRequested;
                        ucMeeting.PrescriptionEditRequested += ucPrescription_EditRequested;
                        ucMeeting.ReferralPreviewRequested += ucControl_ReferralPreviewRequested;
                        ucMeeting.ReferralEditRequested += ucReferral_EditRequested;
                        ucMeeting.PatientActionRequested += ucVisit_PatientActionRequested;

                        visitTab = new MyRadTabItem(ucMeeting, false);
                        visitTab.TabClosed += tabItem_TabClosed;
                        radTabControl.Items.Add(visitTab);
                    }
                    this.radTabControl.SelectedItem = visitTab;

                    VisitControl ucVisit = (VisitControl)visitTab.GetRealContentItem();
                    ucVisit.AUTOMATION_CloseVisit(e);
                    return;
                }
                else
                {
                    // The requested patient already has the active visit, so the request is
                    // handled as a direct visit action.
                    ucVisit_PatientActionRequested(this, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Prints the GDPR form through the searches tab. Without that tab, or without an event or
        /// a patient, the request does nothing.
        /// </summary>
        void ucControl_GDPRFormRequested(object sender, PatientShowEventArgs e)
        {
            MyRadTabItem searchTab = this.GetFirstTabOf<SearchesControl>();
            if (searchTab == null || e == null || e.patient == null)
                return;

            object content = searchTab.GetRealContentItem();
            if (content is SearchesControl)
            {
                SearchesControl searchesControl = content as SearchesControl;
                searchesControl.PrintGDPRForm(e.patient);
            }
        }
        /// <summary>
        /// Asks the service for a visit by barcode, for preview. Searches, patient records and a
        /// preview visit tab refreshing itself all use this handler.
        /// </summary>
        void ucControl_VisitPreviewRequested(object sender, VisitEventArgs e)
        {
            AlvarelWS_CMD wsCommand = new AlvarelWS_CMD();
            wsCommand.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            wsCommand.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            wsCommand.wsOperation = AlvarelWS_OPERATION.GET_VISIT_BY_BARCODE;
            wsCommand.data["VisitId"] = e.barcode;
            wsCommand.data["WSCaller"] = this;

            Utils.callWsForSynt(wsCommand);
        }
        void ucControl_ReferralPreviewRequested(object sender, ReferralEventArgs e)
        {
            AlvarelWS_CMD wsCommand = new AlvarelWS_CMD();
            wsCommand.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            wsCommand.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);

            // History lookups go by patient AMKA with consent. Ordinary lookups go by barcode
            // only.
            if (e.IsFromHistory)
            {
                wsCommand.wsOperation = AlvarelWS_OPERATION.GET_REFERRAL_FROM_HISTORY;
                wsCommand.data["amka"] = e.HistoryAMKA;
                // The consent is sent as the string "true", not as a boolean.
                wsCommand.data["patientsConsent"] = "true";
            }
            else
                wsCommand.wsOperation = AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE;

            // Exam results and paper-free consent are requested only when the matching service
            // parameters are enabled.
            if (((App)System.Windows.Application.Current).EnableExamIndicatorResults)
                wsCommand.data["requestExamResults"] = true;

            // The barcode is sent for history lookups as well as for ordinary ones.
            wsCommand.data["refBarcode"] = e.barcode;
            if(((App)System.Windows.Application.Current).EnableNoPaperExpres)
                {
                     wsCommand.data["getNoPaperConsent"] = true;
                }

            wsCommand.data["WSCaller"] = this;

            Utils.callWsForSynt(wsCommand);
        }
        /// <summary>
        /// Prescription counterpart of the referral preview. History lookups go by AMKA with
        /// consent, ordinary ones by barcode, and the paper-free consent is requested only when
        /// EnableNoPaperPrescription is on. No exam-results entry is added.
        /// </summary>
        void ucControl_PrescriptionPreviewRequested(object sender, PrescriptionEventArgs e)
        {
                AlvarelWS_CMD wsCommand = new AlvarelWS_CMD();
                wsCommand.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                wsCommand.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            if (e.IsFromHistory)
            {
                wsCommand.wsOperation = AlvarelWS_OPERATION.GET_PRESCRIPTION_FROM_HISTORY;
                wsCommand.data["amka"] = e.HistoryAMKA;
                wsCommand.data["patientsConsent"] = "true";
            }
            else
                    wsCommand.wsOperation = AlvarelWS_OPERATION.GET_PRESCRIPTION_BY_BARCODE;

                wsCommand.data["preBarcode"] = e.barcode;
                if(((App)System.Windows.Application.Current).EnableNoPaperPrescription)
                {
                     wsCommand.data["getNoPaperConsent"] = true;
                }

                wsCommand.data["WSCaller"] = this;

                Utils.callWsForSynt(wsCommand);
        }

        /// <summary>
        /// Runs when an old visit has been reopened. Its preview tab is closed, since
        /// VisitRetrievedForPreview does not show active visits as previews, and then the active
        /// visit is requested again.
        /// </summary>
        public void OldVisitOpened(JSVisit jsVisit)
        {
            try
            {
                MyRadTabItem visitTab = this.GetFirstTabOf<VisitControl>();
                this.radTabControl.SelectedItem = visitTab;

                RemoveFromTabControlByIdentifier(jsVisit.visitBarcode.value);

                GetActiveVisitData(false);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Applies a status reported by the visit control. For example, an "active" visit whose
        /// insurance has CanPrescribeExams but not CanPrescribeConsumable enables prescriptions and
        /// referrals and disables consumables.
        /// </summary>
        public void ActiveVisitStatusChanged(VisitControl.VisitEventArgs e)
        {

          this.  ActiveVisit = e.visit;
            // ActiveVisit is assigned before the status checks, so it may become null or a closed
            // visit. Only an "active" status re-enables creation. Any status other than these
            // three leaves the flags as they were.
            if (e == null || e.visit == null || e.visit.visitStatusCode.value == "completed" || e.visit.visitStatusCode.value == "cancelled")
            {//This visit has been closed. Disallow new prescriptions and referrals
                this.CanAddNewPrescription = false;
                this.CanAddNewReferral = false;
                this.CanAddNewPrescriptionConsumable = false;

            }
            else if (e.visit.visitStatusCode.value == "active")
            {//this visit is still active
                this.CanAddNewPrescription = true;
                // Referrals and consumables also depend on the patient's current insurance.
                // Consumables additionally need the ALLOW_CONSUMABLE_TREATMENT parameter.
                if (e.patientInfo != null && e.patientInfo.CurrentSocialInsurance.CanPrescribeExams)
                    this.CanAddNewReferral = true;
                else
                    this.CanAddNewReferral = false;
                if (((e.patientInfo != null) && (e.patientInfo.CurrentSocialInsurance.CanPrescribeConsumable) && (((App)System.Windows.Application.Current).AllowConsumableTreatment)))
                    this.CanAddNewPrescriptionConsumable = true;
                else
                    this.CanAddNewPrescriptionConsumable = false;
            }
        }

        public override void OnPageLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {

                // When no prescribing unit has been chosen yet, the app first asks for the
                // doctor's units. Otherwise it goes straight to the active visit. Both requests
                // are asynchronous and report back through the WSCaller callbacks.
                if (MainViewModel.doctorSessionInfo.doctor == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit.getHtmlSiteEquivalentText()=="")
                {
                    AlvarelWS_CMD tmpCmd = new AlvarelWS_CMD();
                    tmpCmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                    tmpCmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                    tmpCmd.wsOperation = AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS;

                    // This request has no "ChangeUnitRequest" entry. That is how it differs from
                    // the explicit unit change in ChangePrescribingUnitCommand.
                    tmpCmd.data["WSCaller"] = this;

                    Utils.callWsForSynt(tmpCmd);
                }
                else
                {
                    // With a unit already chosen, only the active visit is refreshed here.
                    GetActiveVisitData(false);
                }

                // Master data is loaded only once per view model. Later page loads only refresh
                // the visit or the prescribing units above.
                if (bInitialDataLoaded == true)
                    return;//no need to reload

                // The reference-data load starts only after the unit or visit request has been
                // sent.
                LoadBasicMasterData();

            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void LoadBasicMasterData()
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                // This runs on a background thread and assigns the lists directly. Readers must go
                // through bInitialDataLoaded before they trust the lists. It reads through a
                // context of its own, as the commands use _context on the UI thread meanwhile.
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        IDataContext masterDataContext = ServiceLocator.Current.GetInstance<IDataContext>();
                        MDICD10Repository mdICD10Repository = new MDICD10Repository(masterDataContext);
                        this.MDICD10s = mdICD10Repository.All();
                        MDExaminationRepository mdExaminationRepository = new MDExaminationRepository(masterDataContext);
                        // Examinations are loaded with their prices, and medicines with their
                        // active substances and diseases. These are the lists the referral and
                        // prescription editors receive.
                        this.MDExaminations = mdExaminationRepository.GetAllWithPrices();

                        MDMedicineRepository mdMedicineRepository = new MDMedicineRepository(masterDataContext);
                       this.MDMedicines = mdMedicineRepository.GetAllWithActiveSubstancesAndDiseases();

                        // The flag is set last and only when all three lists have loaded. If any
                        // repository call throws, the flag stays false, the reference-data getters
                        // keep returning empty lists, and the add-commands keep refusing to open.
                        bInitialDataLoaded = true;
                    }
                    catch(Exception ex)
                    {
                    }
                };
                // The method returns at once. The caller must not assume the data is present when
                // this call completes.
                worker.RunWorkerAsync();
            }

            catch (Exception ex)
            {
            }
        }

        public override void OnPageUnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        public override void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs args)
        {
        }

        /// <summary>
        /// Builds the active-visit request for the current prescribing unit. It reads the unit
        /// without a null test, so callers test for a unit first, as GetActiveVisitData does.
        /// </summary>
        AlvarelWS_CMD getActiveVisitCMD()
        {
            AlvarelWS_CMD tmpCmd = new AlvarelWS_CMD();
            tmpCmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            tmpCmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            tmpCmd.wsOperation = AlvarelWS_OPERATION.GET_ACTIVE_VISIT;
            tmpCmd.data["UnitId"] = MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit.id;
            tmpCmd.data["WSCaller"] = this;
            return tmpCmd;
        }

        public void GetActiveVisitData(bool bInSync)
        {
            // Without a selected prescribing unit, or with one whose site text is empty, no
            // active-visit request is sent, because the request needs the unit id.
            if (MainViewModel.doctorSessionInfo.doctor == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit.getHtmlSiteEquivalentText() == "")
            {
                return;
            }

            // When true, the call blocks until the service answers. When false, the result arrives
            // later through the callbacks on this object.
            if (bInSync == true)
            {
                AlvarelWS_CMD tmpCmd = getActiveVisitCMD();

                // Both branches build the same command. Only the way it is sent differs.
                Utils.callWsForSynt_InSync(tmpCmd);
            }
            else
            {
                AlvarelWS_CMD tmpCmd = getActiveVisitCMD();
                Utils.callWsForSynt(tmpCmd);
            }
        }

        /// <summary>
        /// Copies the service's application parameters onto the App object, where the editors and
        /// this class read them.
        /// </summary>
        public void InitializeApplicationParameters(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchApplicationParameters.PageItem> appParametersList)
        {
            App app =System.Windows.Application.Current as App;
            // Ids that are not listed here are ignored. If an id appears more than once, the last
            // occurrence wins.
            foreach (global::Model.DoctorApi.GeneratedClassFromXSD.SearchApplicationParameters.PageItem item in appParametersList)
            {
                if (item.id == "ACCEPTABLE_PERCENTAGE_WITH_COMMERCIAL_NAME")
                {
                    // Stored as received, without parsing.
                    app.AcceptablePercentageWithCommercialName = item.value;
                    
                }
                else if (item.id == "MAX_VALUE_OF_MEDICINE_FOR_EACH_PRESCRIPTION")
                {
                    // A non-numeric value leaves MaxMedsPerPrescription unchanged. Only a parsable
                    // integer replaces it.
                    int i = 3;
                    // For a value of "5", up to five medicines go on each prescription, so seven
                    // medicines are split by ucPrescription_CreateNewPrescriptionsRequested into
                    // tabs of 5 and 2, since (7-1)/5+1 = 2.
                    if (int.TryParse(item.value, out i))
                        app.MaxMedsPerPrescription = int.Parse(item.value);
                }
                else if (item.id == "ALLOW_CONSUMABLE_TREATMENT")
                {
                    // Only the exact string "0" turns a flag off. Any other value, including an
                    // empty one, turns it on. The same rule applies to every flag below.
                    app.AllowConsumableTreatment = (item.value == "0" ? 0 : 1) != 0;
                }
                else if (item.id == "ENABLE_NOPAPER_PRES")
                {
                    // Read by ucControl_PrescriptionPreviewRequested to decide whether the
                    // paper-free consent is requested.
                    app.EnableNoPaperPrescription = (item.value == "0" ? 0 : 1) != 0;
                }
                else if (item.id == "ENFORCE_NOPAPER_PRES")
                {
                    app.EnforceNoPaperPrescription = (item.value == "0" ? 0 : 1) != 0;
                }
                else if (item.id == "ENABLE_PRINT_BUTTON")
                {
                    app.EnablePrintButton = (item.value == "0" ? 0 : 1) != 0;
                }
                 else if (item.id == "ENABLE_NOPAPER_EXPRES")
                {
                    // Read by ucControl_ReferralPreviewRequested to decide whether the referral's
                    // paper-free consent is requested.
                    app.EnableNoPaperExpres = (item.value == "0" ? 0 : 1) != 0;
                }
                else if (item.id == "ENFORCE_NOPAPER_EXPRES")
                {
                    app.EnforceNoPaperExpres = (item.value == "0" ? 0 : 1) != 0;
                }
                else if (item.id == "ENABLE_PRINT_BUTTON_EXPRES")
                {
                    app.EnablePrintButtonExpres = (item.value == "0" ? 0 : 1) != 0;
                }
                else if (item.id == "ENABLE_ALLERGY_CHECK")
                {
                    app.EnableAllergyCheck = (item.value == "0" ? 0 : 1) != 0;
                }
                else if (item.id == "ENABLE_EXAM_INDICATOR_RESULTS")
                {
                    // When on, referral previews also ask for exam results.
                    app.EnableExamIndicatorResults = (item.value == "0" ? 0 : 1) != 0;
                }
                else if(item.id == "ENABLE_PRESCRIPTION_OVERRIDES")
                {
                    app.EnablePrescriptionOverrides = (item.value == "0" ? 0 : 1) != 0;
                }
                else if(item.id == "DHPC_MESSAGE_CHECKS_ENABLED")
                {
                    app.EnableDHPCMessages = (item.value == "0" ? 0 : 1) != 0;
                }
                else if(item.id == "ENABLE_EXAMINATION_FILTERS")
                {
                    app.EnableExaminationFilters = (item.value == "0" ? 0 : 1) != 0;
                }

            }
        }
        public void setReferences(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor.SearchReferenceOfAnotherDoctor> searchReferenceOfAnotherDoctor,
            List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor.SearchReferenceOfSameDoctor> searchReferenceOfSameDoctor)
        {
            // A tab whose content is not a UserControl leaves ucTab null and is skipped by the
            // type test that follows.
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                UserControl ucTab = null;
                if (tab.GetRealContentItem() is UserControl)
                    ucTab = (UserControl)tab.GetRealContentItem();
                // Only the locked, active visit tab receives the references. Preview visit tabs
                // are skipped.
                if ((ucTab is VisitControl) == false)
                    continue;
                 if(tab.IsLockedTabItem == true)
                 {
                    VisitControl ucMeeting = (VisitControl)ucTab;
                    ucMeeting.setReferences(searchReferenceOfAnotherDoctor, searchReferenceOfSameDoctor);
                 }
            }
        }

        /// <summary>
        /// A reference another doctor made for the patient: the doctor answers it, and the visit
        /// tab shows the patient's references as they are after the answer.
        /// </summary>
        public void ReferralOfAnotherDoctorRetrieved(JSReference jsReference)
        {
            try
            {
                // The window gets the active visit's barcode, or null when there is none, together
                // with the patient info and the ICD10 list. Reading MDICD10s before the load ends
                // shows the usual warning.
                CompleteReferenceWindow completeReferenceWindow = new CompleteReferenceWindow(ActiveVisit == null ? null : ActiveVisit.visitBarcode.value, jsReference, PatientInfo, MDICD10s);
                completeReferenceWindow.Owner = System.Windows.Application.Current.MainWindow;
                // The visit tab is updated only when the dialog closes with a true result.
                if (completeReferenceWindow.ShowDialog() == true)
                    setReferences(completeReferenceWindow.ReferencesOfAnotherDoctor, completeReferenceWindow.ReferencesOfSameDoctor);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");

                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην απάντηση της παραπομπής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The reasons the service accepts for prescribing to a hospitalized patient; they are
        /// kept for the editors of the visit, and the doctor is told that they are needed.
        /// </summary>
        public global::Model.DoctorApi.GeneratedClassFromXSD.SearchHospitalizationOverrideReasons.SearchHospitalizationOverrideReasons HospitalizationOverrideReasons { get; private set; }

        /// <summary>
        /// Stores the reasons, raises the change notification for bindings, and then informs the
        /// doctor in a message box.
        /// </summary>
        public void RequestHospitalizationOverrideReasons(global::Model.DoctorApi.GeneratedClassFromXSD.SearchHospitalizationOverrideReasons.SearchHospitalizationOverrideReasons dummy)
        {
            HospitalizationOverrideReasons = dummy;
            RaisePropertyChanged("HospitalizationOverrideReasons");
            MessageBox.Show("Ο ασθενής νοσηλεύεται: οι συνταγές της επίσκεψης χρειάζονται αιτιολόγηση.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void UpdatePrescribingUnitInfo()
        {
            if (MainViewModel.doctorSessionInfo != null)
                doctor = MainViewModel.doctorSessionInfo.doctor;

            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                // Only pending tabs are told about the unit change.
                if (tab.IsPending == true)
                {
                    tab.UpdatePrescribingUnitInfo();
                }
            }
        }
        public void UpdatePatientAllergies(List<AllergyIntoleranceItem> patientAllergies)
        {
            try
            {
                // Every open tab receives the new allergy list. A failure in one tab stops the
                // updates for the remaining tabs.
                foreach (MyRadTabItem tab in radTabControl.Items)
                {
                    tab.UpdatePatientAllergies(patientAllergies);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Σφάλμα στην ανανέωση των δυσανεξιών ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void DoctorPrescribingUnitHasBeenSelected(bool bFirstTimeSet)
        {

            try
            {
                if (MainViewModel.doctorSessionInfo != null)
                {
                    doctor = MainViewModel.doctorSessionInfo.doctor;
                }

                // Application parameters are applied only on the first unit selection. They are
                // fetched synchronously, before the limits request is sent.
                if (bFirstTimeSet == true)
                    InitializeApplicationParameters(Postman.AlvarelWS.getApplicationParameters());

                AlvarelWS_CMD tmpCmd = new AlvarelWS_CMD();
                tmpCmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                tmpCmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                // The first selection also fetches the treatment protocols. Later unit changes
                // refresh only the limits and the unit.
                if (bFirstTimeSet == true)
                    tmpCmd.wsOperation = AlvarelWS_OPERATION.GET_TREATMENT_PROTOCOLS_AND_LIMITS_AND_UNIT;
                else
                    tmpCmd.wsOperation = AlvarelWS_OPERATION.GET_LIMITS_AND_UNIT;
                // The unit id is read without a null test, so a unit must already be set in the
                // session.
                tmpCmd.data["UnitId"] = MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit.id;
                tmpCmd.data["WSCaller"] = this;

                Utils.callWsForSynt(tmpCmd);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The active visit without its steps and patient: without one the tabs are told there is
        /// none; with one, the visit is taken again with everything that goes with it.
        /// </summary>
        public void ActiveVisitRetrieved(JSVisit jsvisitActive)
        {
            // Passing all nulls takes the no-visit branch of ActiveVisitWithStepsRetrieved, which
            // clears the creation flags and the editors' visits.
            if (jsvisitActive == null)
                ActiveVisitWithStepsRetrieved(null, null, null, null, null);
            else
                GetActiveVisitData(false);
        }

        public void SetTreatmentProtocolsOfSpecialty(List<PageItem> treatmentProtocolsOfDoctor)
        {
            // Goes through the property so the change notification is raised. Editors that are
            // already open keep the list they got earlier.
            this.TreatmentProtocolsOfDoctorSpecialty = treatmentProtocolsOfDoctor;
        }

        /// <summary>
        /// For example, an open prescription of another visit is skipped, while a referral of the
        /// active visit whose close check gives anything other than DiscardChanges makes the answer
        /// false.
        /// </summary>
        public bool CanCloseOrCancelVisit()
        {
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                UserControl ucTab = null;
                if (tab.GetRealContentItem() is UserControl)
                    ucTab = (UserControl)tab.GetRealContentItem();
                // Each editor is compared by visit barcode, so both its ActiveVisit and this
                // class's ActiveVisit must be set while this check runs.
                if (ucTab is PrescriptionControl)
                {
                    // A prescription tab blocks closing the visit only when it belongs to the
                    // active visit and its close check does not return DiscardChanges. The same
                    // rule applies to the consumable and referral tabs below.
                    if ((((PrescriptionControl)ucTab).ActiveVisit.visitBarcode.value != ActiveVisit.visitBarcode.value) || (tab.NeedConfirmationForClose() == ConfirmationForCloseResult.DiscardChanges))
                        continue;
                    return false;
                }
                if (ucTab is PrescriptionConsumableControl)
                {
                    if ((((PrescriptionConsumableControl)ucTab).ActiveVisit.visitBarcode.value != ActiveVisit.visitBarcode.value) || (tab.NeedConfirmationForClose() == ConfirmationForCloseResult.DiscardChanges))
                        continue;
                    return false;
                }
                if (ucTab is ReferralControl)
                {
                    if ((((ReferralControl)ucTab).ActiveVisit.visitBarcode.value == ActiveVisit.visitBarcode.value) && (tab.NeedConfirmationForClose() != ConfirmationForCloseResult.DiscardChanges))
                        return false;
                }
            }
            // Returns true when no editor tab of the active visit holds changes that must be kept.
            return true;
        }

        public void CloseAllActiveTabs()
        {
            List<MyRadTabItem> tabsToRemove = new List<MyRadTabItem>();
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                UserControl ucTab = null;
                if (tab.GetRealContentItem() is UserControl)
                    ucTab = (UserControl)tab.GetRealContentItem();
                if (ucTab is PrescriptionControl)
                {
                    // Only unlocked editor tabs of the active visit are removed. Tabs of other
                    // visits and tabs of any other kind stay open.
                    if ((((PrescriptionControl)ucTab).ActiveVisit.visitBarcode.value == ActiveVisit.visitBarcode.value) && (tab.IsLockedTabItem == false))
                        tabsToRemove.Add(tab);
                    continue;
                }
                if (ucTab is PrescriptionConsumableControl)
                {
                    if ((((PrescriptionConsumableControl)ucTab).ActiveVisit.visitBarcode.value == ActiveVisit.visitBarcode.value) && (tab.IsLockedTabItem == false))
                        tabsToRemove.Add(tab);
                    continue;
                }
                if (ucTab is ReferralControl)
                {
                    if ((((ReferralControl)ucTab).ActiveVisit.visitBarcode.value == ActiveVisit.visitBarcode.value) && (tab.IsLockedTabItem == false))
                        tabsToRemove.Add(tab);
                }
            }
            // Removal happens after the scan, so the tab collection is not changed while it is
            // enumerated.
            foreach (MyRadTabItem tab in tabsToRemove)
                radTabControl.Items.Remove(tab);
        }
        public void ActiveVisitWithStepsRetrieved(JSVisit jsvisitActive,
           global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol steps,
           global::Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo.SearchPatientInfo patientInfo,
           global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription noPaperPre,
           global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres noPaperRef
           )
        {
            // Visit, patient info and steps are replaced before the tabs are walked, so every open
            // control receives the same new state.
            ActiveVisit = jsvisitActive;
            this.PatientInfo = ConvertersFromModelToUIClass.convertToPatientInfo(patientInfo, noPaperPre,noPaperRef);
            VisitSteps = steps;

            // The visit tab is looked up before any tab is created, so bHasVisitTab tells whether
            // one existed when the result arrived.
            MyRadTabItem visitTab = this.GetFirstTabOf<VisitControl>();

            bool bHasVisitTab = visitTab != null;

            if (jsvisitActive != null)
            {
                // The current insurance is the one whose ID matches the visit's insurance id. If
                // none matches, whatever the converter set is kept.
                foreach (SocialInsurance insurance in PatientInfo.SocialInsurances)
                {
                    // For a patient with insurances of ids 1 and 2 and a visit recorded under 2,
                    // insurance 2 becomes the current one.
                    if (insurance.ID == jsvisitActive.patientInsuranceAgencyId_History.value)
                    {
                        PatientInfo.CurrentSocialInsurance = insurance;
                        RaisePropertyChanged("PatientInfo");
                        break;
                    }
                }
                // A received visit enables prescriptions whatever its status. The referral and
                // consumable flags then follow the insurance chosen above.
                this.CanAddNewPrescription = true;
                if (PatientInfo.CurrentSocialInsurance.CanPrescribeExams)
                    this.CanAddNewReferral = true;
                else
                    this.CanAddNewReferral = false;
                if (((PatientInfo.CurrentSocialInsurance.CanPrescribeConsumable) && (((App)System.Windows.Application.Current).AllowConsumableTreatment)))
                    this.CanAddNewPrescriptionConsumable = true;
                else
                    this.CanAddNewPrescriptionConsumable = false;

                //set visitsteps to all opened pre
                foreach (MyRadTabItem tab in radTabControl.Items)
                {
                    UserControl ucTab = null;
                    if (tab.GetRealContentItem() is UserControl)
                        ucTab = (UserControl)tab.GetRealContentItem();

                    // Every open prescription editor gets the new visit and steps, whichever visit
                    // it was built for.
                    if (ucTab is PrescriptionControl)
                    {
                        ((PrescriptionControl)ucTab).ActiveVisit = jsvisitActive;
                        ((PrescriptionControl)ucTab).setProtocolSteps(steps);

                        // A copied prescription is initialised once, when the refresh it asked for
                        // arrives. Clearing the identifier stops later refreshes from initialising
                        // it again.
                        if ((((PrescriptionControl)ucTab).ManageMode == PrescriptionManageMode.COPY) && (tab.GetRelatedIdentifier()==IdentifierOfCopyPre))
                        {
                            ((PrescriptionControl)ucTab).InitializePrescriptionForCopy();
                            IdentifierOfCopyPre = "";
                        }
                    }
                    else if (ucTab is ReferralControl)
                    {
                        ((ReferralControl)ucTab).ActiveVisit = jsvisitActive;
                    }
                    else if (ucTab is VisitControl)
                    {
                        // Only the locked visit tab follows the active visit. Preview visit tabs
                        // keep the visit they show.
                        if (tab.IsLockedTabItem == true)
                        {
                            ((VisitControl)ucTab).Visit = jsvisitActive;
                            ((VisitControl)ucTab).RefreshByVisitStatus();
                        }
                    }
                }

                if (bHasVisitTab == false)
                {
                    // A visit tab that did not exist is built in EDIT mode around the received
                    // visit. VisitClosedOrCancelled is wired too, so closing the visit clears that
                    // patient's tabs.
                    VisitControl ucMeeting = new VisitControl(PrescriptionManageMode.EDIT, this, jsvisitActive);

                    ucMeeting.PrescriptionPreviewRequested += ucControl_PrescriptionPreviewRequested;
                    ucMeeting.PrescriptionEditRequested += ucPrescription_EditRequested;
                    ucMeeting.ReferralPreviewRequested += ucControl_ReferralPreviewRequested;
                    ucMeeting.ReferralEditRequested += ucReferral_EditRequested;
                    ucMeeting.PatientActionRequested += ucVisit_PatientActionRequested;
                    ucMeeting.VisitClosedOrCancelled += ucActiveVisitControl_VisitClosedOrCancelled;


                    MyRadTabItem tabVisit = new MyRadTabItem(ucMeeting, true);
                    tabVisit.TabClosed += tabItem_TabClosed;
                    // The new visit tab is inserted at index 1, right after the first tab, and not
                    // at the end; it is the first tab when none is open.
                    radTabControl.Items.Insert(Math.Min(1, radTabControl.Items.Count), tabVisit);
                    // When the refresh was started from the patients button, the searches tab
                    // keeps focus.
                    if(bFromPatientsButton == false)
                        radTabControl.SelectedItem = tabVisit;
                }
            }
            else
            {
                // With no active visit, creation is disabled, open editors lose their visit and
                // steps, and a NEW visit tab is added if none is open.
                this.CanAddNewPrescription = false;
                this.CanAddNewReferral = false;
                this.CanAddNewPrescriptionConsumable = false;
                //set visitsteps to null to all opened pre
                foreach (MyRadTabItem tab in radTabControl.Items)
                {
                    UserControl ucTab = null;
                    if (tab.GetRealContentItem() is UserControl)
                        ucTab = (UserControl)tab.GetRealContentItem();
                    if (ucTab is PrescriptionControl)
                    {
                        ((PrescriptionControl)ucTab).ActiveVisit = null;
                        ((PrescriptionControl)ucTab).setProtocolSteps(null);
                    }
                    else if (ucTab is ReferralControl)
                    {
                        ((ReferralControl)ucTab).ActiveVisit = null;
                    }
                    else if (ucTab is VisitControl)
                    {
                        if (tab.IsLockedTabItem == true)
                        {
                            ((VisitControl)ucTab).Visit = jsvisitActive;
                            ((VisitControl)ucTab).RefreshByVisitStatus();
                        }
                    }
                }

                //Introduce new visit tab
                if (bHasVisitTab == false)
                {
                    VisitControl ucMeeting = new VisitControl(PrescriptionManageMode.NEW, this, null);

                    ucMeeting.PrescriptionPreviewRequested += ucControl_PrescriptionPreviewRequested;
                    ucMeeting.PrescriptionEditRequested += ucPrescription_EditRequested;
                    ucMeeting.ReferralPreviewRequested += ucControl_ReferralPreviewRequested;
                    ucMeeting.ReferralEditRequested += ucReferral_EditRequested;
                    ucMeeting.PatientActionRequested += ucVisit_PatientActionRequested;
                    ucMeeting.VisitClosedOrCancelled += ucActiveVisitControl_VisitClosedOrCancelled;

                    MyRadTabItem tabVisit = new MyRadTabItem(ucMeeting, true);
                    tabVisit.TabClosed += tabItem_TabClosed;
                    radTabControl.Items.Insert(Math.Min(1, radTabControl.Items.Count), tabVisit);
                    if (bFromPatientsButton == false)
                        radTabControl.SelectedItem = tabVisit;
                }
            }

            // Pending automation is resumed only on a visit tab that existed before this call. A
            // newly created tab starts on its own.
            if (bHasVisitTab == true && jsvisitActive != null)
            {
                // visitTab was found before this call made any changes, so it is the tab that
                // existed when the result arrived.
                VisitControl ucVisit = visitTab.GetRealContentItem() as VisitControl;
                ucVisit.CheckOngoingAutomation();
            }
        }

        void ucActiveVisitControl_VisitClosedOrCancelled(object sender, VisitEventArgs e)
        {
            try
            {
                if (e == null)
                    return;
                if (e.visit == null)
                    return;

                String patientAMKA = e.visit.patientAMKA.value;
                // Closing or cancelling a visit closes every unlocked tab of that patient and
                // reloads the patient list.
                RemoveFromTabControlByPatientAMKA(patientAMKA);

                // After the patient's tabs are removed, an open searches tab reloads its patient
                // list.
                MyRadTabItem searchTab = this.GetFirstTabOf<SearchesControl>();
                if (searchTab != null)
                {
                    object content = searchTab.GetRealContentItem();
                    if (content is SearchesControl)
                    {
                        SearchesControl searchesControl = content as SearchesControl;
                        searchesControl.ReloadPatients();
                    }
                }
            }

            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Carries out an action for the patient of the active visit. The NEW operations run the
        /// add commands; these RelayCommands have no can-execute predicate, so CanExecute is true.
        /// The repeat and pack operations open COPY editors from the event's prescription or
        /// referral. Other operations are ignored.
        /// </summary>
        void ucVisit_PatientActionRequested(object sender, PatientActionEventArgs e)
        {
            try
            {
                if (e.patientOperation == PatientOperation.NEW_PRESCRIPTION)
                {
                    if (this.AddPrescriptionCommand.CanExecute(null))
                    {
                        this.AddPrescriptionCommand.Execute(null);
                    }
                    return;
                }
                if (e.patientOperation == PatientOperation.NEW_PRESCRIPTION_CONSUMABLES)
                {
                    if (this.AddPrescriptionConsumableCommand.CanExecute(null))
                    {
                        this.AddPrescriptionConsumableCommand.Execute(null);
                    }
                    return;
                }
                if (e.patientOperation == PatientOperation.NEW_REFERRAL)
                {
                    if (this.AddReferralCommand.CanExecute(null))
                    {
                        this.AddReferralCommand.Execute(null);
                    }
                    return;
                }
                if (e.patientOperation == PatientOperation.REPEAT_PRESCRIPTION)
                {
                    MDDHPCMessageRepository mdDHPCMessageRepository = new MDDHPCMessageRepository(_context);
                    IList<MDDHPCMessage> DHPCMssgList = mdDHPCMessageRepository.All();

                    // A repeated prescription opens in COPY mode with two extra events.
                    // ProtocolStepsUpdatedForCopyPre drives its one-time initialisation, and
                    // SelfDestructRequested lets the editor remove its own tab.
                    PrescriptionControl ucPrescription = new PrescriptionControl(PrescriptionManageMode.COPY, DHPCMssgList, e.JSPrescription);
                    ucPrescription.PrescriptionCreated += ucPrescription_PrescriptionSaved;
                    ucPrescription.ProtocolStepsUpdated += ucControl_UpdateActiveVisit;
                    ucPrescription.ProtocolStepsUpdatedForCopyPre += ucPrescription_ProtocolStepsUpdatedForCopyPre;
                    ucPrescription.SelfDestructRequested += ucControl_SelfDestructRequested;
                    ucPrescription.CreateNewPrescriptionsRequested += ucPrescription_CreateNewPrescriptionsRequested;
                    ucPrescription.MDMedicines = MDMedicines;
                    ucPrescription.MDICD10s = MDICD10s;
                    ucPrescription.ActiveVisit = ActiveVisit;
                    ucPrescription.setProtocolSteps(VisitSteps);

                    ucPrescription.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);
                    ucPrescription.SetDoctorLimits(UserUnitLimits);
                    ucPrescription.TreatmentProtocolsOfDoctorSpecialty = TreatmentProtocolsOfDoctorSpecialty;

                    String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                        ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                    MyRadTabItem tab = new MyRadTabItem(ucPrescription, ActiveVisit.patientSurname.value + " " + pinitial, true);
                    tab.TabClosed += tabItem_TabClosed;
                    radTabControl.Items.Add(tab);
                    radTabControl.SelectedItem = tab;
                    return;
                }
                if (e.patientOperation == PatientOperation.REPEAT_PRESCRIPTION_CONSUMABLES)
                {
                    // Consumable repeats also get SelfDestructRequested, but no protocol steps and
                    // no DHPC messages.
                    PrescriptionConsumableControl ucPrescription = new PrescriptionConsumableControl(PrescriptionManageMode.COPY, e.JSPrescription);
                    ucPrescription.PrescriptionCreated += ucPrescription_PrescriptionSaved;
                    ucPrescription.SelfDestructRequested += ucControl_SelfDestructRequested;
                    ucPrescription.MDICD10s = MDICD10s;
                    ucPrescription.ActiveVisit = ActiveVisit;

                    ucPrescription.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);
                    ucPrescription.SetDoctorLimits(UserUnitLimits);


                    String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                        ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                    MyRadTabItem tab = new MyRadTabItem(ucPrescription, ActiveVisit.patientSurname.value + " " + pinitial, true);
                    tab.TabClosed += tabItem_TabClosed;
                    radTabControl.Items.Add(tab);
                    radTabControl.SelectedItem = tab;
                    return;
                }
                if (e.patientOperation == PatientOperation.REPEAT_REFERRAL)
                {
                    // The referral repeat passes the limits carried by the event.
                    ReferralControl ucReferral = new ReferralControl(PrescriptionManageMode.COPY, e.JSReferral, e.limits,false,-1);
                    ucReferral.ReferralCreated += ucReferralControl_ReferralCreated;
                    ucReferral.PatientActionRequested += ucSearches_PatientOperationRequested;
                    ucReferral.MDExaminations = MDExaminations;
                    ucReferral.MDICD10s = MDICD10s;
                    ucReferral.ActiveVisit = ActiveVisit;
                    ucReferral.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);

                    String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                        ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                    MyRadTabItem tab = new MyRadTabItem(ucReferral, ActiveVisit.patientSurname.value + " " + pinitial, true, PatientOperation.NONE);

                    tab.TabClosed += tabItem_TabClosed;
                    radTabControl.Items.Add(tab);
                    radTabControl.SelectedItem = tab;
                    return;
                }
                if (e.patientOperation == PatientOperation.USE_REFERRAL_PACK)
                {
                    // A pack passes e.PackID where the other referral paths pass -1, and its tab
                    // is built with the pack operation rather than NONE.
                    ReferralControl ucReferral = new ReferralControl(PrescriptionManageMode.COPY, e.JSReferral, null, false,e.PackID);
                    ucReferral.ReferralCreated += ucReferralControl_ReferralCreated;
                    ucReferral.PatientActionRequested += ucSearches_PatientOperationRequested;
                    ucReferral.MDExaminations = MDExaminations;
                    ucReferral.MDICD10s = MDICD10s;
                    ucReferral.ActiveVisit = ActiveVisit;
                    ucReferral.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);

                    String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                        ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                    MyRadTabItem tab = new MyRadTabItem(ucReferral, ActiveVisit.patientSurname.value + " " + pinitial, true, e.patientOperation);

                    tab.TabClosed += tabItem_TabClosed;
                    radTabControl.Items.Add(tab);
                    radTabControl.SelectedItem = tab;
                    return;
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The treatment-protocol steps of the active visit changed: the open prescriptions get
        /// them, as they do with a new active visit.
        /// </summary>
        public void setProtocolSteps(global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol steps)
        {
            VisitSteps = steps;
            // Every open prescription editor receives the steps, without a check of which visit it
            // was built for.
            foreach (MyRadTabItem tab in radTabControl.Items)
            {
                if (tab.GetRealContentItem() is PrescriptionControl)
                    ((PrescriptionControl)tab.GetRealContentItem()).setProtocolSteps(steps);
            }
        }

        /// <summary>
        /// The stored units are used by getOwnPrescribingUnitName when a preview visit is opened.
        /// </summary>
        public void SetDoctorPrescribingUnits(List<PrescribingUnit> prescribingUnits)
        {
            this.DoctorPrescribingUnits = prescribingUnits;
            // Passes the unit list to the searches tab when it is open.
            MyRadTabItem searchTab = this.GetFirstTabOf<SearchesControl>();
            if (searchTab != null)
                (searchTab.Content as SearchesControl).ucSearchPrescriptions.SetPrescribingUnitList(prescribingUnits);
        }

        public void VisitRetrievedForPreview(JSVisit jsVisit, List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor.SearchReferenceOfAnotherDoctor> ReferencesOfAnotherDoctor,
            List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor.SearchReferenceOfSameDoctor> ReferencesOfSameDoctor)
        {
            try
            {
                // An active visit is never opened as a preview. The existing visit tab is focused
                // instead, and if there is none nothing happens.
                if (jsVisit.visitStatusCode.value == "active")
                {
                    MyRadTabItem visitTab = this.GetFirstTabOf<VisitControl>();
                    if (visitTab != null)
                    {
                        this.radTabControl.SelectedItem = visitTab;
                    }
                    return;
                }

                // A visit that is not active is shown in DISPLAY mode. When that tab refreshes
                // itself, the request goes through ucControl_VisitPreviewRequested.
                VisitControl ucVisit = new VisitControl(PrescriptionManageMode.DISPLAY, this, jsVisit);

                ucVisit.PrescriptionPreviewRequested += ucControl_PrescriptionPreviewRequested;
                ucVisit.ReferralPreviewRequested += ucControl_ReferralPreviewRequested;
                ucVisit.PatientActionRequested += ucVisit_PatientActionRequested;
                ucVisit.SelfVisitUpdatePreviewRequested += ucControl_VisitPreviewRequested;
                // The unit name is looked up among the doctor's own units.
                ucVisit.DoctorDataManager.SetOwnUnitName(getOwnPrescribingUnitName(jsVisit));
                ucVisit.setReferences(ReferencesOfAnotherDoctor, ReferencesOfSameDoctor);

                // A preview tab for the same visit barcode is replaced, so each barcode has at
                // most one preview.
                RemoveFromTabControlByIdentifier(jsVisit.visitBarcode.value);

                MyRadTabItem tabVisit = new MyRadTabItem(ucVisit, false);
                tabVisit.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tabVisit);
                radTabControl.SelectedItem = tabVisit;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση επίσκεψης για προβολή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the name of the doctor's unit whose id matches the visit's unit. With units {id
        /// "10", name "Clinic"} and a visit in unit "10" the result is "Clinic", while a visit in
        /// unit "20" gives "20".
        /// </summary>
        public string getOwnPrescribingUnitName(JSVisit jsVisit)
        {
            if (this.DoctorPrescribingUnits == null)
                return "";
            foreach (PrescribingUnit item in DoctorPrescribingUnits)
            {
                if (item.id == jsVisit.prescribingUnitId.value)
                    return item.name;
            }
            // When the unit is not among the doctor's units, the raw unit id is shown in place of
            // a name. With no unit list loaded, the name is empty.
            return jsVisit.prescribingUnitId.value;
        }

        public void PrescriptionRetrievedForEdit(JSPrescription jsPrescription)
        {

            try
            {
                // A repeating prescription (repetition other than "1") cannot be edited once it
                // has the prescribed status.
                if ((jsPrescription.repetitionId.value != "1") && (jsPrescription.preStatusLabel.value == "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ"))
                {
                    MessageBox.Show("Δε μπορεί να γίνει επεξεργασία συνταγής με επαναληψιμότητα!",
                      "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Without an active visit, the edit is handed to the visit tab, which reopens the
                // prescription's own visit through automation.
                if (this.ActiveVisit == null || ActiveVisit.visitStatusCode.value != "active")
                {
                    // This path needs an open visit tab. Its control reopens the prescription's
                    // visit and continues the edit as an EDIT_PRESCRIPTION action.
                    MyRadTabItem visitTab = this.GetFirstTabOf<VisitControl>();
                    VisitControl ucMeeting = (VisitControl)visitTab.GetRealContentItem();
                    ucMeeting.AUTOMATION_OpenOldVisitForEditPre(new PatientActionEventArgs(jsPrescription.patientAMKA.value, PatientOperation.EDIT_PRESCRIPTION, jsPrescription,null,null));
                    return;
                }

                // Only prescriptions of the active visit can be edited here.
                if (jsPrescription.visitBarcode.value != ActiveVisit.visitBarcode.value)
                {
                    MessageBox.Show("Η συνταγή δεν αντιστοιχεί στην ενεργή επίσκεψη!",
                       "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The consumables flag decides which editor opens. The value "1" selects the
                // consumables editor.
                if (jsPrescription.preHasConsumables.value != "1")
                {
                    // An ordinary prescription opens in a PrescriptionControl wired like a new
                    // one, with the protocol steps of the active visit.
                    MDDHPCMessageRepository mdDHPCMessageRepository = new MDDHPCMessageRepository(_context);
                    IList<MDDHPCMessage> DHPCMssgList = mdDHPCMessageRepository.All();

                    PrescriptionControl ucPrescription = new PrescriptionControl(PrescriptionManageMode.EDIT, DHPCMssgList, jsPrescription);
                    ucPrescription.PrescriptionCreated += ucPrescription_PrescriptionSaved;
                    ucPrescription.ProtocolStepsUpdated += ucControl_UpdateActiveVisit;
                    ucPrescription.CreateNewPrescriptionsRequested += ucPrescription_CreateNewPrescriptionsRequested;
                    ucPrescription.MDMedicines = MDMedicines;
                    ucPrescription.MDICD10s = MDICD10s;
                    ucPrescription.ActiveVisit = ActiveVisit;
                    ucPrescription.setProtocolSteps(VisitSteps);

                    // Editing uses the insurance stored on the prescription, not the insurance of
                    // the active visit.
                    ucPrescription.setPatientInfo(PatientInfo, jsPrescription.patientInsuranceAgencyId_History.value);
                    ucPrescription.SetDoctorLimits(UserUnitLimits);
                    ucPrescription.TreatmentProtocolsOfDoctorSpecialty = TreatmentProtocolsOfDoctorSpecialty;
                    // Any existing tab for this barcode is closed first, unless it is locked, so
                    // the same prescription is not edited in two tabs.
                    RemoveFromTabControlByIdentifier(jsPrescription.preBarcode.value);

                    String pinitial = jsPrescription.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                        ? "" : jsPrescription.patientName.value.Substring(0, 1) + ".";

                    MyRadTabItem tab = new MyRadTabItem(ucPrescription, jsPrescription.patientSurname.value + " " + pinitial, true);
                    tab.TabClosed += tabItem_TabClosed;
                    radTabControl.Items.Add(tab);
                    radTabControl.SelectedItem = tab;
                }
                else
                {
                    // No tab is removed by barcode before the consumables editor opens, and its
                    // header and insurance come from the active visit.
                    PrescriptionConsumableControl ucPrescription = new PrescriptionConsumableControl(PrescriptionManageMode.EDIT, jsPrescription);
                    ucPrescription.PrescriptionCreated += ucPrescription_PrescriptionSaved;
                    ucPrescription.SelfDestructRequested += ucControl_SelfDestructRequested;
                    ucPrescription.MDICD10s = MDICD10s;
                    ucPrescription.ActiveVisit = ActiveVisit;

                    ucPrescription.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);
                    ucPrescription.SetDoctorLimits(UserUnitLimits);

                    String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                        ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                    MyRadTabItem tab = new MyRadTabItem(ucPrescription, ActiveVisit.patientSurname.value + " " + pinitial, true);
                    tab.TabClosed += tabItem_TabClosed;
                    radTabControl.Items.Add(tab);
                    radTabControl.SelectedItem = tab;
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση συνταγής για επεξεργασία.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a COPY editor for a prescription fetched for repetition. When the editor raises
        /// ProtocolStepsUpdatedForCopyPre, its barcode is stored, and the next active-visit result
        /// calls InitializePrescriptionForCopy on that tab.
        /// </summary>
        public void PrescriptionRetrievedForCopy(JSPrescription jsPrescription)
        {
            try
            {
                MDDHPCMessageRepository mdDHPCMessageRepository = new MDDHPCMessageRepository(_context);
                IList<MDDHPCMessage> DHPCMssgList = mdDHPCMessageRepository.All();

                PrescriptionControl ucPrescription = new PrescriptionControl(PrescriptionManageMode.COPY, DHPCMssgList, jsPrescription);
                ucPrescription.PrescriptionCreated += ucPrescription_PrescriptionSaved;
                ucPrescription.ProtocolStepsUpdated += ucControl_UpdateActiveVisit;
                ucPrescription.ProtocolStepsUpdatedForCopyPre += ucPrescription_ProtocolStepsUpdatedForCopyPre;
                ucPrescription.SelfDestructRequested += ucControl_SelfDestructRequested;
                ucPrescription.CreateNewPrescriptionsRequested += ucPrescription_CreateNewPrescriptionsRequested;
                ucPrescription.MDMedicines = MDMedicines;
                ucPrescription.MDICD10s = MDICD10s;
                ucPrescription.ActiveVisit = ActiveVisit;
                ucPrescription.setProtocolSteps(VisitSteps);

                // The copy uses the active visit's insurance, not the insurance on the source
                // prescription.
                ucPrescription.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);
                ucPrescription.SetDoctorLimits(UserUnitLimits);
                ucPrescription.TreatmentProtocolsOfDoctorSpecialty = TreatmentProtocolsOfDoctorSpecialty;

                String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                    ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                MyRadTabItem tab = new MyRadTabItem(ucPrescription, ActiveVisit.patientSurname.value + " " + pinitial, true);
                tab.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tab);
                radTabControl.SelectedItem = tab;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση συνταγής για επανάληψη.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void ucPrescription_ProtocolStepsUpdatedForCopyPre(object sender, PrescriptionEventArgs e)
        {
            // Remembers which copied prescription asked for the refresh, so the next active-visit
            // result can initialise that tab alone.
            IdentifierOfCopyPre = e.barcode;

            GetActiveVisitData(false);
        }

        public void PrescriptionRetrieved(JSPrescription jsPrescription
            ,  global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription getPatientConsentForNoPaperPrescription
            = null
            )
        {
            try
            {
                // The consent argument defaults to null, so a caller without consent data still
                // gets a print tab.
                UCPrescriptionHL7 ucPrint = new UCPrescriptionHL7(jsPrescription, getPatientConsentForNoPaperPrescription);
                ucPrint.PrescriptionEditRequested += ucPrescription_EditRequested;
                ucPrint.PrescriptionOfVisitCancelled += ucControl_PrescriptionOrReferralOfVisitCancelled;
                ucPrint.PatientActionRequested += ucSearches_PatientOperationRequested;

                // Replaces any existing tab for this barcode, so a refreshed preview does not
                // leave a stale copy behind.
                RemoveFromTabControlByIdentifier(jsPrescription.preBarcode.value);

                String pinitial = jsPrescription.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                    ? "" : jsPrescription.patientName.value.Substring(0, 1) + ".";

                MyRadTabItem tab = new MyRadTabItem(ucPrint, jsPrescription.patientSurname.value + " " + pinitial);

                tab.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tab);
                radTabControl.SelectedItem = tab;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση συνταγής για προβολή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the print view of a referral, with optional consent and exam results, and replaces
        /// any tab already open for its barcode.
        /// </summary>
        public void ReferralRetrieved(JSReferral jsReferral
            ,  global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres getPatientConsentForNoPaperExpres = null
            , List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults> examResults = null
            )
        {
            try
            {
                UCReferralHL7 ucPrint = new UCReferralHL7(jsReferral, getPatientConsentForNoPaperExpres);
                ucPrint.setExaminationResults(examResults);
                ucPrint.ReferralEditRequested += ucReferral_EditRequested;
                ucPrint.ReferralOfVisitCancelled += ucControl_PrescriptionOrReferralOfVisitCancelled;
                ucPrint.PatientActionRequested += ucSearches_PatientOperationRequested;
                ucPrint.ReferralDispenseRequested += ucReferral_DispenseRequested;

                // Same replacement by barcode as in PrescriptionRetrieved.
                RemoveFromTabControlByIdentifier(jsReferral.referralBarcode.value);

                String pinitial = jsReferral.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                    ? "" : jsReferral.patientName.value.Substring(0, 1) + ".";

                MyRadTabItem tab = new MyRadTabItem(ucPrint, jsReferral.patientSurname.value + " " + pinitial);

                tab.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tab);
                radTabControl.SelectedItem = tab;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a referral for editing. Unlike the prescription path, the absence of a visit is
        /// reported to the user instead of being handled by reopening a visit through the visit
        /// tab.
        /// </summary>
        public void ReferralRetrievedForEdit(JSReferral jsReferral, global::Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit limits)
        {
            try
            {
                // Referral edits need an active visit, and the referral must belong to it.
                if (this.ActiveVisit == null)
                {
                    MessageBox.Show("Δεν υπάρχει ενεργή επίσκεψη για αυτόν τον ασθενή!",
                      "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (jsReferral.visitBarcode.value != ActiveVisit.visitBarcode.value)
                {
                    MessageBox.Show("To παραπεμπτικό δεν αντιστοιχεί στην ενεργή επίσκεψη!",
                       "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The editor receives the limits that were fetched with the referral.
                ReferralControl ucReferral = new ReferralControl(PrescriptionManageMode.EDIT, jsReferral, limits,false,-1);
                ucReferral.ReferralCreated += ucReferralControl_ReferralCreated;
                ucReferral.PatientActionRequested += ucSearches_PatientOperationRequested;
                ucReferral.MDExaminations = MDExaminations;
                ucReferral.MDICD10s = MDICD10s;
                ucReferral.ActiveVisit = ActiveVisit;
                // As with prescriptions, an edit keeps the insurance recorded on the referral.
                ucReferral.setPatientInfo(PatientInfo, jsReferral.patientInsuranceAgencyId_History.value);
                RemoveFromTabControlByIdentifier(jsReferral.referralBarcode.value);

                String pinitial = jsReferral.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                    ? "" : jsReferral.patientName.value.Substring(0, 1) + ".";

                MyRadTabItem tab = new MyRadTabItem(ucReferral, jsReferral.patientSurname.value + " " + pinitial, true, PatientOperation.NONE);
                tab.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tab);
                radTabControl.SelectedItem = tab;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση συνταγής για επεξεργασία.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a COPY referral editor for the active visit with the limits fetched for
        /// repetition. No tab is removed by barcode first, so several copies can be open at once.
        /// </summary>
        public void ReferralRetrievedForCopy(JSReferral jsReferral, global::Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit limits)
        {
            try
            {
                ReferralControl ucReferral = new ReferralControl(PrescriptionManageMode.COPY, jsReferral, limits,false,-1);
                ucReferral.ReferralCreated += ucReferralControl_ReferralCreated;
                ucReferral.PatientActionRequested += ucSearches_PatientOperationRequested;
                ucReferral.MDExaminations = MDExaminations;
                ucReferral.MDICD10s = MDICD10s;
                ucReferral.ActiveVisit = ActiveVisit;
                ucReferral.setPatientInfo(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value);

                String pinitial = ActiveVisit.patientName.value == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.NOT_SET)
                    ? "" : ActiveVisit.patientName.value.Substring(0, 1) + ".";

                MyRadTabItem tab = new MyRadTabItem(ucReferral, ActiveVisit.patientSurname.value + " " + pinitial, true, PatientOperation.NONE);

                tab.TabClosed += tabItem_TabClosed;
                radTabControl.Items.Add(tab);
                radTabControl.SelectedItem = tab;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex,"UIPolicy");
                
                System.Windows.MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση συνταγής για επανάληψη.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        public void DoctorLimitsRetrieved(global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits unitLimits)
        {
            // The limits are stored both here and in the session. New editors get the stored
            // limits through SetDoctorLimits.
            UserUnitLimits = unitLimits;
            // Editors that are already open keep the limits they received when they were built.
            if (MainViewModel.doctorSessionInfo != null)
                MainViewModel.doctorSessionInfo.SetLimits(unitLimits);
        }
    }
}
