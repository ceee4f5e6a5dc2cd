/*
 * Runs one prescription screen: a WPF user control that builds a new prescription, edits a stored
 * one or copies one, and sends it to the prescription service. Loading goes from OnPageLoaded
 * through LoadPage to InitializeControlsWithData, then to the edit or copy filling, which uses
 * FillPrescriptionFromJS to map a service document into MyPrescription and the medicine panels.
 * GetJSPrescriptionFromControls does the reverse: it builds a service document from a template
 * file. SavePrescription keeps the command it sends, so that the public answer methods such as
 * ProtocolNeedsFix can send it again. The data context is created on load and disposed on unload,
 * and MyPrescription.bAutomationsOn is switched off while stored values are filled in.
 */
namespace eDoctor.Common.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data.Objects.DataClasses;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
	using CommonServiceLocator;
	using Microsoft.Web.WebView2.Core;
	using eDoctor.Entities;
	using eDoctor.Model;
	using eDoctor.Repositories;
	using Newtonsoft.Json;
	using Telerik.Windows.Controls.GridView;
	using Postman.JsonGeneratedClasses;
	using Postman.JsonGeneratedClasses.Prescriptions;
	using Postman.Services;
	using Postman;
	using Postman.JsonModels;
	using System.ServiceModel;
	using eDoctor.ViewModel;
	using global::System.IO;
	using global::Postman.JsonGeneratedClasses.Visits;

	public partial class PrescriptionControl : UserControl, INotifyPropertyChanged, IEditPrescription, IGetCopyDoctor, IDisposable, IDeleteTreatmentProtocolStep, IGetICD10sFromVisitTreatmentProtocols, IGetPatientAllergies
	{
		#region Shared state

		/// <summary>
		/// Created through the service locator on the first LoadPage, or earlier by
		/// InitializeByExtraMeds. OnPageUnLoaded disposes it and sets it back to null. LoadPage
		/// uses null here as its sign that the control is loading, so a non-null context makes
		/// LoadPage do nothing.
		/// </summary>
		private IDataContext _context = null;
		/// <summary>
		/// The last save command sent, kept so that it can be sent again with the override
		/// reasons or the patient's mobile that the service asked for.
		/// </summary>
		private AlvarelWS_CMD _lastWsCmd = null;
		/// <summary>
		/// Set only at the end of InitializeControlsWithData. When the control is loaded again
		/// after an unload, LoadPage creates a new context but returns early because this is true,
		/// so the lists and the filled prescription are not loaded a second time.
		/// </summary>
		private bool _bInitialDataLoaded = false;
		/// <summary>
		/// The prescription being edited or copied, as passed to the constructor;
		/// VisitReadyForPreCopy can replace it. It is null for a new prescription, and
		/// GetRelatedIdentifier then returns "".
		/// </summary>
		private JSPrescription _jsPrescriptionForEditOrCopy = null;
		/// <summary>
		/// True only while InitializeByExtraMeds runs; the finally there resets it even when
		/// filling throws.
		/// </summary>
		private bool _AddingExtraMedsFlag = false;

		/// <summary>
		/// Fixed at construction. It chooses the edit or copy filling in LoadPage and the barcode
		/// and status that GetJSPrescriptionFromControls writes.
		/// </summary>
		public PrescriptionManageMode ManageMode { get; private set; }
		public JSVisit ActiveVisit { get; set; }
		public IList<MDMedicine> MDMedicines { get; set; }
		public IList<MDICD10> MDICD10s { get; set; }
		public PatientInfo PatientInfo { get; set; }
		private global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol _VisitSteps;
		/// <summary>
		/// The treatment protocol steps of the active visit; VisitStepsWrapperList follows them,
		/// each marked Used when a medicine of the prescription follows it.
		/// </summary>
		public global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol VisitSteps
		{
			get { return _VisitSteps; }
			// Each set rebuilds VisitStepsWrapperList from scratch. A step is marked Used when
			// some medicine already in MyPrescription.Meds has the same active substance id and
			// the same content. For example, a step for substance 12 with content "500" is Used
			// only if a medicine has ActiveSubstanceId 12 and ActiveSubstanceContent "500". A null
			// value, or one with a null item list, leaves the list empty.
			set
			{
				_VisitSteps = value;
				VisitStepsWrapperList.Clear();
				if (value != null && value.item != null)
				{
					foreach (var item in value.item)
					{
						VisitStepsWrapperList.Add(new VisitStepWrapper
						{
							collectionItem = item,
							Used = MyPrescription.Meds.Any(m => item.activeSubstance.id == m.ActiveSubstanceId && item.content == m.ActiveSubstanceContent)
						});
					}
				}
			}
		}
		public global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits UserUnitLimits { get; set; }
		public List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor.PageItem> TreatmentProtocolsOfDoctorSpecialty { get; set; }
		public List<AllergyIntoleranceItem> PatientAllergyIntolerances { get; set; }
		/// <summary>
		/// The DHPC messages of the master data, each with whether the doctor acknowledged it.
		/// </summary>
		public Dictionary<MDDHPCMessage, bool> DocMessages { get; private set; }
		/// <summary>
		/// The barcode of the prescription this screen edits or copies; empty for a new one.
		/// </summary>
		public string GetRelatedIdentifier()
		{
			return _jsPrescriptionForEditOrCopy == null ? "" : _jsPrescriptionForEditOrCopy.preBarcode.value;
		}

		/// <summary>
		/// The patient's allergies changed: the medicine panels are checked against the new list.
		/// </summary>
		public void UpdatePatientAllergies(List<AllergyIntoleranceItem> patientAllergies)
		{
			PatientAllergyIntolerances = patientAllergies;
			foreach (PrescMedicineUC medUC in GetCurrentPrescriptionMedicinePanelList())
			{
				medUC.PatientAllergyIntolerances = patientAllergies;
			}
		}

		public MyPrescription MyPrescription { get; private set; }
		public IList<MDPrescType> MDPrescTypes { get; private set; }
		public IList<MDPrescriptionRepeatType> MDPrescriptionRepeatTypes { get; private set; }
		/// <summary>
		/// Returns the shared static list, so the property needs no change notification.
		/// </summary>
		public IList<PrescriptionRepeatPeriod> PrescriptionRepeatPeriods { get { return PrescriptionRepeatPeriod.All; } }
		public IList<MDNullParticipationCase> MDNullParticipationCases { get; private set; }
		public IList<MDPrescribingReasonWithCommercialName> MDPrescribingReasonsWithCommercialName { get; private set; }
		public System.Collections.ObjectModel.ObservableCollection<VisitStepWrapper> VisitStepsWrapperList { get; private set; }
		public System.Collections.ObjectModel.ObservableCollection<MDMedicine> MedicineSearchResults { get; private set; }

		private bool _HasSendBarcode;
		/// <summary>
		/// Read by GetJSPrescriptionFromControls: when true, the other doctor's opinion is sent by
		/// its barcode; otherwise it is sent by the other doctor's AMKA, name, date and specialty.
		/// </summary>
		public bool HasSendBarcode { get { return _HasSendBarcode; } set { _HasSendBarcode = value; RaisePropertyChanged("HasSendBarcode"); } }
		public bool HasEnabledNoPaperPre { get; set; }
		public bool CanUpdateGnomateusi { get; set; }
		public bool HasGnomateusiMessagePoppedUp { get; set; }
		private bool _AllMedsDeliverable;
		public bool AllMedsDeliverable { get { return _AllMedsDeliverable; } set { _AllMedsDeliverable = value; RaisePropertyChanged("AllMedsDeliverable"); } }
		/// <summary>
		/// Only when this is true does GetJSPrescriptionFromControls write preAllMedsDeliverable.
		/// </summary>
		public bool InsuranceToEOPYY { get; set; }
		private bool _EKASEnabled = true;
		public bool EKASEnabled { get { return _EKASEnabled; } set { _EKASEnabled = value; RaisePropertyChanged("EKASEnabled"); } }
		private bool _SocAllowsTwoMonthPresc = true;
		public bool SocAllowsTwoMonthPresc { get { return _SocAllowsTwoMonthPresc; } set { _SocAllowsTwoMonthPresc = value; RaisePropertyChanged("SocAllowsTwoMonthPresc"); } }
		private bool _ContainsVisitSteps;
		public bool ContainsVisitSteps { get { return _ContainsVisitSteps; } set { _ContainsVisitSteps = value; RaisePropertyChanged("ContainsVisitSteps"); } }
		private bool _ContainsICD10s;
		public bool ContainsICD10s { get { return _ContainsICD10s; } set { _ContainsICD10s = value; RaisePropertyChanged("ContainsICD10s"); } }
		private bool _ContainsMedicines;
		public bool ContainsMedicines { get { return _ContainsMedicines; } set { _ContainsMedicines = value; RaisePropertyChanged("ContainsMedicines"); } }
		/// <summary>
		/// When set, a diagnosis added to the prescription is related by itself to the medicines
		/// whose active substances the doctor related to it before.
		/// </summary>
		public bool AutoRelateSubstancesToICD10s { get; set; }
		private bool _PrescriptionWithCommercialNameDisabled;
		public bool PrescriptionWithCommercialNameDisabled { get { return _PrescriptionWithCommercialNameDisabled; } set { _PrescriptionWithCommercialNameDisabled = value; RaisePropertyChanged("PrescriptionWithCommercialNameDisabled"); } }

		public event EventHandler<PrescriptionEventArgs> PrescriptionCreated;
		public event EventHandler ProtocolStepsUpdated;
		public event EventHandler<PrescriptionEventArgs> ProtocolStepsUpdatedForCopyPre;
		public event EventHandler<PatientShowEventArgs> SelfDestructRequested;
		public event EventHandler<ExtraMedsInPrescriptionEventArgs> CreateNewPrescriptionsRequested;

		/// <summary>
		/// A new, edited or copied prescription (jsPrescription is the one edited or copied). The
		/// host sets the master data, the visit, the patient and the limits before the control is
		/// shown; the data is filled in when it loads.
		/// </summary>
		public PrescriptionControl(PrescriptionManageMode manageMode, IList<MDDHPCMessage> docMessages, JSPrescription jsPrescription)
		{
			ManageMode = manageMode;
			_jsPrescriptionForEditOrCopy = jsPrescription;
			MyPrescription = new MyPrescription();
			CanUpdateGnomateusi = true;
			VisitStepsWrapperList = new System.Collections.ObjectModel.ObservableCollection<VisitStepWrapper>();
			MedicineSearchResults = new System.Collections.ObjectModel.ObservableCollection<MDMedicine>();
			// Every message starts as not acknowledged (false). The dictionary stays null when no
			// messages are passed or the application has DHPC messages turned off.
			if (docMessages != null && ((App)Application.Current).EnableDHPCMessages)
			{
				DocMessages = docMessages.ToDictionary(m => m, m => false);
			}

			// The collections above are created before InitializeComponent, so bindings made while
			// the XAML loads find them non-null.
			InitializeComponent();
			// The XAML bindings resolve against the control's own properties and refresh through
			// its PropertyChanged event.
			this.DataContext = this;
		}

		/// <summary>
		/// Loads the lists the screen chooses from and sets the defaults of a new prescription.
		/// </summary>
		private void InitializeControlsWithData()
		{
			// Each list is read once per load from the current context. The properties have
			// private setters that raise no notification, so the four RaisePropertyChanged calls
			// below are what make the bound combo boxes show them.
			MDPrescTypes = new eDoctor.Repositories.MasterData.MDPrescTypeRepository(_context).All().ToList();
			MDPrescriptionRepeatTypes = new eDoctor.Repositories.MasterData.MDPrescriptionRepeatTypeRepository(_context).All().ToList();
			MDNullParticipationCases = new eDoctor.Repositories.MasterData.MDNullParticipationCaseRepository(_context).getActive();
			MDPrescribingReasonsWithCommercialName = new eDoctor.Repositories.MasterData.MDPrescribingReasonWithCommercialNameRepository(_context).All().ToList();
			RaisePropertyChanged("MDPrescTypes");
			RaisePropertyChanged("MDPrescriptionRepeatTypes");
			RaisePropertyChanged("MDNullParticipationCases");
			RaisePropertyChanged("MDPrescribingReasonsWithCommercialName");

			// Defaults for a new prescription: the type and the repeat type with ID 1, or null if
			// the master data has none. The start date and the opinion date are set to today.
			MyPrescription.PrescType = MDPrescTypes.FirstOrDefault(t => t.ID == 1);
			MyPrescription.PreRepeatType = MDPrescriptionRepeatTypes.FirstOrDefault(t => t.ID == 1);
			MyPrescription.PreStartDate = DateTime.Today;
			dtGnomateusis.SelectedDate = DateTime.Today;
			// Recomputed from the prescription's current lists; they are empty here unless
			// something filled them before loading.
			ContainsICD10s = MyPrescription.ICD10s.Count > 0;
			ContainsMedicines = MyPrescription.Meds.Count > 0;

			// Allergies are fetched only when a patient is known and the application enables the
			// allergy check.
			if (PatientInfo != null && ((App)Application.Current).EnableAllergyCheck)
			{
				GetPatientAllergies(PatientInfo.AMKA);
			}

			// Set last, so an exception in the steps above leaves it false.
			_bInitialDataLoaded = true;
		}

		/// <summary>
		/// Fills the screen with the prescription being edited; it keeps its barcode and dates.
		/// </summary>
		public void InitializePrescriptionForEdit()
		{
			// The barcode is kept so that GetJSPrescriptionFromControls sends it back with status
			// "completed". bKeepDates is true, so the stored start date replaces today.
			MyPrescription.PreBarcode = _jsPrescriptionForEditOrCopy.preBarcode.value;
			FillPrescriptionFromJS(_jsPrescriptionForEditOrCopy, true);
		}

		/// <summary>
		/// Fills the screen with a copy of a prescription, to be issued today. A medicine that can
		/// no longer be prescribed stops the copy with a CopyPrescriptionException.
		/// </summary>
		public void InitializePrescriptionForCopy()
		{
			// Nothing to copy, or medicines already present from an earlier call: returning here
			// keeps a repeated call from adding the medicines twice.
			if (_jsPrescriptionForEditOrCopy == null || MyPrescription.Meds.Count > 0)
			{
				return;
			}
			// Every medicine is checked before anything is filled in. One unknown barcode, or one
			// withdrawn or non-prescriptable medicine, throws before the screen changes. LoadPage
			// lets this exception through, and OnPageLoaded shows its message and raises
			// SelfDestructRequested.
			foreach (Value4 med in _jsPrescriptionForEditOrCopy.meds.value)
			{
				MDMedicine mdMedicine = MDMedicines.FirstOrDefault(m => m.Barcode == med.barcodeOfMedLine.value);
				if (mdMedicine == null || mdMedicine.Withdrawn || mdMedicine.NonPrescriptable)
				{
					throw new CopyPrescriptionException("Το φάρμακο \"" + med.medName.value + "\" δεν μπορεί πλέον να συνταγογραφηθεί. Η συνταγή δεν μπορεί να επαναληφθεί.");
				}
			}
			FillPrescriptionFromJS(_jsPrescriptionForEditOrCopy, false);

			// The copy is issued anew: the doctor chooses its repetition and whether it is for one
			// or two months (only without repetition, the first type).
			List<MDPrescriptionRepeatType> repeatTypes = MDPrescriptionRepeatTypes.Where(t => t.ID != 2).OrderBy(t => t.ID).ToList();
			// The prompt lists the names in ID order without ID 2, preselects the current repeat
			// type's name, and starts with the two-month choice checked when the copied
			// prescription had it.
			ComboBoxPromptWindow prompt = new ComboBoxPromptWindow(repeatTypes.Select(t => t.Name).ToList(), MyPrescription.PreRepeatType == null ? "" : MyPrescription.PreRepeatType.Name, MyPrescription.IsTwoMonthPresc == true) { Owner = Window.GetWindow(this) };
			if (prompt.ShowDialog() == true)
			{
				// The selected index maps back into repeatTypes because the prompt got the names
				// in the same order. For example, with types 1, 2 and 3 the list holds 1 and 3, so
				// index 1 gives type 3. If the prompt is cancelled, the values filled from the
				// copied prescription stay.
				MyPrescription.PreRepeatType = repeatTypes[prompt.repetitionField.SelectedIndex];
				MyPrescription.PreIsMonthlyPresc = prompt.month1Field.IsChecked == true;
				MyPrescription.IsTwoMonthPresc = prompt.month2Field.IsChecked == true;
			}
		}

		/// <summary>
		/// A new prescription for the medicines that did not fit on another one: it takes that
		/// prescription's settings and its diagnoses that these medicines are related to.
		/// </summary>
		public void InitializeByExtraMeds(JSPrescription jsPrescription, List<MyPrescriptionMedicine> extraMeds)
		{
			_AddingExtraMedsFlag = true;
			try
			{
				// Called before the control is shown: the lists it chooses from are loaded now.
				if (!_bInitialDataLoaded)
				{
					// The context is set here, so when the control is later loaded, LoadPage finds
					// it non-null and skips all of its initialisation, including the edit or copy
					// filling.
					_context = ServiceLocator.Current.GetInstance<IDataContext>();
					InitializeControlsWithData();
				}
				// Only the settings of the other prescription are taken (bWithMeds is false). Its
				// dates are not kept, so the start date stays today.
				FillPrescriptionFromJS(jsPrescription, false, false);
				// Diagnoses are added before the medicines so that each medicine's relations point
				// to entries of MyPrescription.ICD10s. Distinct keeps a diagnosis shared by
				// several extra medicines from being added more than once.
				foreach (MyICD10 icd10 in extraMeds.SelectMany(m => m.ICD10Relations).Distinct().ToList())
				{
					AddICD10InPrescription(icd10);
				}
				AddMedicinesInPre(extraMeds);
			}
			finally
			{
				_AddingExtraMedsFlag = false;
			}
		}

		/// <summary>
		/// A value of the document, or null where it holds one of the service's markers (not set,
		/// empty, ignored, null).
		/// </summary>
		private static string JsValue(JSField field)
		{
			// A null field, an empty value, or a value equal to the description of any
			// JSON_OBJ_SPECIAL_VALUES member all give null. For example, a field holding
			// SPECIAL_EMPTY's description returns null, so the TryParse and == "1" checks of
			// FillPrescriptionFromJS treat it as missing.
			if (field == null || string.IsNullOrEmpty(field.value))
				return null;
			foreach (JSON_OBJ_SPECIAL_VALUES marker in Enum.GetValues(typeof(JSON_OBJ_SPECIAL_VALUES)))
			{
				if (marker.GetEnumDescription() == field.value)
					return null;
			}
			return field.value;
		}

		/// <summary>
		/// The text of a reference item of the document ("#med_notes_1" names the item
		/// "med_notes_1").
		/// </summary>
		private static string ReferenceValue(JSPrescription jsPrescription, string strReferenceID)
		{
			if (string.IsNullOrEmpty(strReferenceID) || jsPrescription.prescriptionReferences == null)
				return null;
			// TrimStart drops the leading '#' so that "#prescription_notes" finds the item
			// "prescription_notes". An unknown ID, an empty ID, or a document without references
			// all give null.
			Value2 item = jsPrescription.prescriptionReferences.value.FirstOrDefault(r => r.itemID.value == strReferenceID.TrimStart('#'));
			return item == null ? null : JsValue(item.itemValue);
		}

		/// <summary>
		/// Puts a stored prescription into MyPrescription and the medicine panels: its settings and
		/// (unless bWithMeds is false) its diagnoses and medicines. bKeepDates keeps the stored start
		/// date; a copy starts today.
		/// </summary>
		private void FillPrescriptionFromJS(JSPrescription js, bool bKeepDates, bool bWithMeds = true)
		{
			// Switched off so that automations such as AUTOMATION_ChronicDisease do not react
			// while stored values are set one by one. It is switched on again at the end.
			MyPrescription.bAutomationsOn = false;

			long id;
			// A value that is missing or not a number leaves the current setting. An unknown ID
			// keeps the default for the type and the repeat type (through ??), but sets the repeat
			// period and the zero-participation case to null.
			if (long.TryParse(JsValue(js.prescType), out id))
				MyPrescription.PrescType = MDPrescTypes.FirstOrDefault(t => t.ID == id) ?? MyPrescription.PrescType;
			if (long.TryParse(JsValue(js.repetitionId), out id))
				MyPrescription.PreRepeatType = MDPrescriptionRepeatTypes.FirstOrDefault(t => t.ID == id) ?? MyPrescription.PreRepeatType;
			if (long.TryParse(JsValue(js.ifRepetitive_repetitionPeriod), out id))
				MyPrescription.PreRepeatPeriod = PrescriptionRepeatPeriod.All.FirstOrDefault(t => t.ID == id);
			if (long.TryParse(JsValue(js.preZeroPartisipationId), out id))
				MyPrescription.ZeroParticipationType = MDNullParticipationCases.FirstOrDefault(t => t.ID == id);

			DateTime startDate;
			// The stored date is eight digits (year, month, day) parsed with the invariant
			// culture. A copy passes bKeepDates false and keeps today's date from
			// InitializeControlsWithData.
			if (bKeepDates && DateTime.TryParseExact(JsValue(js.prescStartDate), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out startDate))
				MyPrescription.PreStartDate = startDate;

			// Only "1" means true; "0", a marker or a missing field all give false.
			MyPrescription.PreIsChronicIllness = JsValue(js.preIschronicIllness) == "1";
			MyPrescription.PreIsMonthlyPresc = JsValue(js.isMonthlyPresc) == "1";
			MyPrescription.IsTwoMonthPresc = JsValue(js.isTwoMonthPresc) == "1";
			MyPrescription.IsEkasBeneficiary = JsValue(js.isEkasBeneficiary) == "1";
			MyPrescription.PreIsOneDose = JsValue(js.preIsOneDose) == "1";
			MyPrescription.HomeDelivery = JsValue(js.prePatientChoiceForHomeDelivery) == "1";
			MyPrescription.PreFreeTextDiagnosis = JsValue(js.preFreeTextDiagnosis);
			// Comments are not in the field itself: the field names a reference item whose text
			// ReferenceValue looks up.
			MyPrescription.PreComments = ReferenceValue(js, JsValue(js.preNoteReferenceID));
			MyPrescription.PreWithCommercialName = JsValue(js.prescWithComName) == "1";
			if (long.TryParse(JsValue(js.prescWithComNameReasonId), out id))
				MyPrescription.PrescribingReasonWithCommercialName = MDPrescribingReasonsWithCommercialName.FirstOrDefault(r => r.ID == id);
			MyPrescription.CommentPrescribingWithCommercialName = JsValue(js.prescWithComNameCommentReasonId);

			// An opinion from another doctor is shown by barcode when one is stored; otherwise the
			// AMKA option is selected and the other doctor's name goes in the search field.
			// LoadPage later runs SearchGnomateusi when that field is not empty.
			if (JsValue(js.preIsCopiedFromOtherDoctor) == "1")
			{
				MyPrescription.ContainsGnomateusi = true;
				chkboxGnomateusi.IsChecked = true;
				MyPrescription.BarcodeGnomateusis = JsValue(js.preBarcodeGnomateusis);
				if (MyPrescription.BarcodeGnomateusis != null)
				{
					rbOpinionBarcode.IsChecked = true;
					txtMedOpinionSearchField.Text = MyPrescription.BarcodeGnomateusis;
				}
				else
				{
					rbOpinionAMKA.IsChecked = true;
					txtMedOpinionSearchField.Text = JsValue(js.preOtherDoctorsName);
				}
			}

			// Diagnoses by code, as valid on the prescription's date.
			foreach (Value3 icd in bWithMeds ? js.icd10s.value : new List<Value3>())
			{
				// Each code is resolved as valid on the prescription's start date. Unknown codes,
				// and codes already present, are skipped. The label is the handwritten diagnosis
				// or, when there is none, the master title.
				MDICD10 mdICD10 = GetOriginalICD10(JsValue(icd.preIcd10Code), MyPrescription.PreStartDate);
				if (mdICD10 == null || MyPrescription.ICD10s.Any(i => i.ModelICD10.Code == mdICD10.Code))
					continue;
				AddICD10InPrescription(new MyICD10 { ModelICD10 = mdICD10, Icd10CurrentLabel = JsValue(icd.preIcd10HandWrittenDiagnosis) ?? mdICD10.Title });
			}

			if (bWithMeds)
			{
				List<MyPrescriptionMedicine> meds = new List<MyPrescriptionMedicine>();
				// The repositories are created once per fill; All() is called again for each
				// medicine that has a frequency or a high-risk group.
				eDoctor.Repositories.MasterData.MDMedicineFrequencyRepository frequencies = new eDoctor.Repositories.MasterData.MDMedicineFrequencyRepository(_context);
				eDoctor.Repositories.MasterData.MDHighRiskGroupRepository highRiskGroups = new eDoctor.Repositories.MasterData.MDHighRiskGroupRepository(_context);
				foreach (Value4 med in js.meds.value)
				{
					// A medicine not in the master data is skipped without notice here; a copy has
					// already rejected such medicines.
					MDMedicine mdMedicine = MDMedicines.FirstOrDefault(m => m.Barcode == med.barcodeOfMedLine.value);
					if (mdMedicine == null)
						continue;
					MyPrescriptionMedicine myMed = new MyPrescriptionMedicine();
					myMed.MDMedicine = mdMedicine;
					myMed.Quantity = JsValue(med.medQuantity);
					myMed.DoseQuantity = JsValue(med.medDoseQuantityValue);
					// DurationDays gets a new field holding the raw stored value, and only when
					// that value is neither empty nor a marker.
					myMed.DurationDays = JsValue(med.medRateQuantityValue) == null ? null : new JSField { value = med.medRateQuantityValue.value };
					myMed.FrequencyValue = JsValue(med.medFrequencyValue);
					myMed.FrequencyUnit = JsValue(med.medFrequencyUnit);
					// The frequency entry is found by reading the frequency value as its ID; a
					// value that is not a number leaves it unset.
					if (long.TryParse(myMed.FrequencyValue, out id))
						myMed.MDMedicineFrequency = frequencies.All().FirstOrDefault(f => f.ID == id);
					myMed.ParticipationPercentage = JsValue(med.medPercentageParticipation);
					// The disease is matched by comparing DiseaseID as text with the stored ID. No
					// match gives null.
					myMed.MedDisease = mdMedicine.MDMedicineDiseases.FirstOrDefault(d => d.DiseaseID.ToString() == JsValue(med.medDiseaseId));
					if (long.TryParse(JsValue(med.medHighRiskGroupId), out id))
						myMed.MDHighRiskGroup = highRiskGroups.All().FirstOrDefault(g => g.ID == id);
					myMed.GenSuggestion = JsValue(med.medHasProposalGeneric) == "1";
					myMed.MedComments = ReferenceValue(js, JsValue(med.medCommentsReferenceItemID));
					// An absent step ID becomes "", which GetJSPrescriptionFromControls turns back
					// into the empty marker.
					myMed.ProtocolStepId = JsValue(med.medTreatmentProtocolStepId) ?? "";
					myMed.ProtocolStepDescription = JsValue(med.medTreatmentProtocolLabel);
					// Relations are made only to diagnoses already added above; a medicine code
					// that is not among them is dropped.
					foreach (Value7 medIcd in med.medIcd10s.value)
					{
						MyICD10 related = MyPrescription.ICD10s.FirstOrDefault(i => i.ModelICD10.Code == JsValue(medIcd.medIcd10Code));
						if (related != null)
							myMed.ICD10Relations.Add(related);
					}
					meds.Add(myMed);
				}
				AddMedicinesInPre(meds);
			}

			UpdateGnomateusiBooleans();
			MyPrescription.bAutomationsOn = true;
		}

		/// <summary>
		/// Saves the prescription with the service, finally or temporarily. The command is kept, so
		/// that it is sent again when the service asks for override reasons or the patient's
		/// mobile.
		/// </summary>
		private void SavePrescription(bool bTemporarily)
		{
			try
			{
				// A final save passes true and a temporary save passes false. When the check
				// fails, nothing is built or sent.
				if (!CheckData(!bTemporarily))
				{
					return;
				}

				// The operation depends on bTemporarily; the command is created with this control
				// passed in.
				AlvarelWS_CMD wsCmd_ = Utils.NewCommand(bTemporarily ? AlvarelWS_OPERATION.WI_setPrescription_Temporarily : AlvarelWS_OPERATION.WI_setPrescription, this);
				// Built with no overrides and no mobile number. These are added only when the same
				// command is sent again.
				wsCmd_.data["Prescription"] = GetJSPrescriptionFromControls(null, null);

				// Kept before sending so that the answer methods, such as ProtocolNeedsFix, can
				// send the same command again.
				_lastWsCmd = wsCmd_;
				// The local relations are written before the service call, so they are stored
				// whatever the service answers.
				SaveActiveSubstanceToICD10sRelations();

				Utils.callWsForSynt(wsCmd_, null, false, true);
			}
			catch (Exception E)
			{
				// Any exception in checking, building or sending is handled by the "UIPolicy"
				// policy and ends with one general error message.
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την καταχώρηση της συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			SavePrescription(false);
		}

		private void btnSaveTemporarily_Click(object sender, RoutedEventArgs e)
		{
			SavePrescription(true);
		}

		/// <summary>
		/// Remembers, for each active substance of the prescription, the diagnoses its medicine is
		/// related to, which AutoRelateICD10s offers again on later prescriptions.
		/// </summary>
		private void SaveActiveSubstanceToICD10sRelations()
		{
			// There is one row per active substance code, and a new one is added when none exists.
			// Each row gets the codes of its medicine, joined by commas. For example, a medicine
			// with substances A and B related to E11 and I10 sets both rows to "E11,I10". A
			// substance in two medicines keeps the codes of the later one in Meds, and a medicine
			// with no relations writes "".
			DoctorsActiveSubstanceToICD10sRelationRepository repository = new DoctorsActiveSubstanceToICD10sRelationRepository(_context);
			foreach (MyPrescriptionMedicine med in MyPrescription.Meds)
			{
				string codes = string.Join(",", med.ICD10Relations.Select(i => i.ModelICD10.Code));
				foreach (MDMedicineActiveSubstance substance in med.MDMedicine.MDMedicineActiveSubstances)
				{
					DoctorsActiveSubstanceToICD10sRelation relation = repository.GetActiveSubstanceMatch(substance.ActiveSubstance.Code);
					if (relation == null)
					{
						relation = new DoctorsActiveSubstanceToICD10sRelation { ActiveSubstance = substance.ActiveSubstance.Code };
						repository.Add(relation);
					}
					relation.ICD10s = codes;
				}
			}
			// One Save, after all rows are set.
			_context.Save();
		}

		/// <summary>
		/// Relates each of the given diagnoses to the medicines of the prescription whose active
		/// substance the doctor related to it on an earlier prescription.
		/// </summary>
		private void AutoRelateICD10s(List<MyICD10> myICD10s)
		{
			// The stored strings are split on commas. For example, "E11,I10" gives E11 and I10,
			// and a new diagnosis I10 is then related to that panel unless it already is.
			// Substances with no row, or a null list, add nothing.
			DoctorsActiveSubstanceToICD10sRelationRepository repository = new DoctorsActiveSubstanceToICD10sRelationRepository(_context);
			foreach (PrescMedicineUC medUC in GetCurrentPrescriptionMedicinePanelList())
			{
				List<string> relatedCodes = new List<string>();
				foreach (MDMedicineActiveSubstance substance in medUC.Medicine.MDMedicine.MDMedicineActiveSubstances)
				{
					DoctorsActiveSubstanceToICD10sRelation relation = repository.GetActiveSubstanceMatch(substance.ActiveSubstance.Code);
					if (relation != null && relation.ICD10s != null)
						relatedCodes.AddRange(relation.ICD10s.Split(','));
				}
				foreach (MyICD10 myICD10 in myICD10s)
				{
					if (relatedCodes.Contains(myICD10.ModelICD10.Code) && !medUC.Medicine.ICD10Relations.Contains(myICD10))
						medUC.AddICD10InRelations(myICD10);
				}
			}
		}

		/// <summary>
		/// The medicines of one prescription are either all deliverable at home or none.
		/// </summary>
		private bool checkValidDeliverability()
		{
			// Distinct of the booleans gives a count of 0 with no medicines, 1 when all agree, and
			// 2 for a mix; only the mix fails. A null isDeliverable counts as false.
			return MyPrescription.Meds.Select(m => m.MDMedicine.isDeliverable == true).Distinct().Count() <= 1;
		}

		/// <summary>
		/// The DHPC messages about a medicine (by its own id or its group's), with whether the
		/// doctor acknowledged each.
		/// </summary>
		private Dictionary<MDDHPCMessage, bool> GetMedicineDHPCMessages(long medicineID)
		{
			MDMedicine mdMedicine = MDMedicines.FirstOrDefault(m => m.ID == medicineID);
			// A message applies when any of its medicine rows names this medicine's ID, or names
			// its group when the medicine has one. An ID not found in MDMedicines matches by ID
			// only. The result is a new dictionary with the current acknowledgement flags.
			return DocMessages.Where(pair => pair.Key.DHPCMedicine.Any(dm => dm.MedicineID == medicineID
					|| (mdMedicine != null && mdMedicine.MedicineGroupID.HasValue && dm.MedicineGroupID == mdMedicine.MedicineGroupID.Value)))
				.ToDictionary(pair => pair.Key, pair => pair.Value);
		}

		/// <summary>
		/// A medicine panel had DHPC messages acknowledged: the other panels show them acknowledged
		/// too.
		/// </summary>
		private void UpdateDoctorAckowledgedDHPCMessages(object sender, EventArgs e)
		{
			// Only true flags are copied, so this handler can acknowledge messages but never undo
			// an acknowledgement.
			foreach (KeyValuePair<MDDHPCMessage, bool> pair in ((PrescMedicineUC)sender).MedicineDHPCMessages.Where(p => p.Value).ToList())
			{
				DocMessages[pair.Key] = true;
			}
			foreach (PrescMedicineUC medUC in GetCurrentPrescriptionMedicinePanelList())
			{
				// The sender already shows its own state, so only the other panels are refreshed
				// from DocMessages.
				if (medUC != sender)
					medUC.SetMedicineDHPCMessages(GetMedicineDHPCMessages(medUC.Medicine.MDMedicine.ID));
			}
		}

		/// <summary>
		/// Under EOPYY a generic medicine is prescribed with the suggestion of a generic marked.
		/// </summary>
		private void GetGenericTargetByMedicine(List<string> medicineBarcodes)
		{
			// Panels whose barcode is in the list get the suggestion set; the others are left as
			// they are.
			foreach (PrescMedicineUC medUC in GetCurrentPrescriptionMedicinePanelList())
			{
				if (medicineBarcodes.Contains(medUC.Medicine.MDMedicine.Barcode))
					medUC.SetGenericSuggestion(true);
			}
		}

		/// <summary>
		/// A medicine panel asked to be removed (a null event argument is passed when the screen
		/// removes it itself).
		/// </summary>
		private void prescMedicineControl_MedicineDeleted(object sender, EventArgs e)
		{
			// The panel and its medicine are removed first. The treatment values, the medicine
			// flag and each step's Used mark are then worked out again from the remaining
			// medicines.
			PrescMedicineUC medUC = (PrescMedicineUC)sender;
			pnlMedicines.Children.Remove(medUC);
			MyPrescription.Meds.Remove(medUC.Medicine);
			MyPrescription.SetTreatmentValuesAccordingToMeds();
			ContainsMedicines = MyPrescription.Meds.Count > 0;

			foreach (VisitStepWrapper stepWrapper in VisitStepsWrapperList)
			{
				stepWrapper.Used = MyPrescription.Meds.Any(m => stepWrapper.collectionItem.activeSubstance.id == m.ActiveSubstanceId
					&& stepWrapper.collectionItem.content == m.ActiveSubstanceContent);
			}
			UpdateGnomateusiBooleans();
		}

		/// <summary>
		/// A two-month prescription is a prescription for a chronic illness.
		/// </summary>
		private void AUTOMATION_ChronicDisease()
		{
			// Checks bAutomationsOn, so that a stored prescription filled in while automations are
			// off keeps its own chronic-illness value.
			if (MyPrescription.bAutomationsOn && MyPrescription.IsTwoMonthPresc == true)
			{
				MyPrescription.PreIsChronicIllness = true;
			}
		}

		#endregion

		#region Service answers to the save

		public void InvalidTwoMonthPrescription()
		{
			MessageBox.Show("Η συνταγή δεν έγινε δεκτή ως δίμηνη. Ο ασφαλιστικός φορέας του ασθενή ή τα φάρμακά της δεν επιτρέπουν δίμηνη συνταγή.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
			// Cleared so that the next save sends isTwoMonthPresc as "0".
			MyPrescription.IsTwoMonthPresc = false;
		}

		public void UnsupportedRepeatTypePrescription()
		{
			// Nothing is changed; the doctor picks another repetition before saving again.
			MessageBox.Show("Η επαναληψιμότητα που επιλέξατε δεν επιτρέπεται για αυτή τη συνταγή. Παρακαλώ επιλέξτε άλλη.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		public void InvalidParticipationException(string strMessage)
		{
			// The service's message is shown as it is, owned by the main window.
			MessageBox.Show(Application.Current.MainWindow, strMessage, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// The active visit now holds the protocol steps of the prescription being copied: the
		/// host refreshes the visit, then the copy goes on (InitializePrescriptionForCopy).
		/// </summary>
		public void VisitReadyForPreCopy(JSPrescription jsPrescription)
		{
			// A null argument keeps the prescription already held. The event carries its barcode,
			// or "" if there is none.
			if (jsPrescription != null)
				_jsPrescriptionForEditOrCopy = jsPrescription;
			if (ProtocolStepsUpdatedForCopyPre != null)
				ProtocolStepsUpdatedForCopyPre(this, new PrescriptionEventArgs(GetRelatedIdentifier()));
		}

		/// <summary>
		/// The service found medicines whose treatment protocol needs a step of the patient
		/// repeated. After the warning, the doctor repeats the step of each such protocol; the
		/// prescription is then sent again with the same command.
		/// </summary>
		public void ProtocolNeedsFix(string strWarningMessage, Dictionary<global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem, global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedStepsOfTreatmentProtocolsByPatient.CollectionItem> protocolsNeedingFix,
									 Dictionary<string, global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem> barcodesOfMedsWithProtocolsForFix, JSPrescription jsPrescription)
		{
			try
			{
				MessageBox.Show(Application.Current.MainWindow, strWarningMessage, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);

				bool bAllFixed = true;
				// One wizard per distinct protocol. Its title lists the medicines under that
				// protocol by commercial name and form, or by barcode when the master data lacks
				// them. For example, three barcodes under two protocols show two wizards.
				foreach (var protocol in barcodesOfMedsWithProtocolsForFix.Values.Distinct())
				{
					string medicines = string.Join(", ", barcodesOfMedsWithProtocolsForFix.Where(p => p.Value == protocol)
						.Select(p => MDMedicines.Where(m => m.Barcode == p.Key).Select(m => m.CommercialName + " " + m.FormCode).FirstOrDefault() ?? p.Key));

					Forms.TreatmentProtocolWizardWindow wizard = new Forms.TreatmentProtocolWizardWindow(PatientInfo.AMKA, protocol) { Owner = Application.Current.MainWindow };
					wizard.Title += " - " + medicines;
					// &= evaluates the right side every time, so every wizard is shown. A single
					// one closed without success keeps the prescription from being sent again.
					bAllFixed &= wizard.ShowDialog() == true;
				}

				if (bAllFixed && _lastWsCmd != null)
				{
					// The passed prescription is preferred; otherwise one is rebuilt from the
					// screen. When no save has been made, _lastWsCmd is null and nothing is sent.
					_lastWsCmd.data["Prescription"] = jsPrescription ?? GetJSPrescriptionFromControls(null, null);
					Utils.callWsForSynt(_lastWsCmd, null, false, true);
				}
			}
			catch (Exception ex)
			{
				ExceptionPolicy.HandleException(ex, "UIPolicy");
				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The result of the insurance (EKAA) prescription operations: the prescription it carries
		/// is taken as saved.
		/// </summary>
		public void EPrescriptionOperationHandler(WsResponseToUI syncMsg)
		{
			object prescription;
			// Acts only when the response holds a JSPrescription under the key "Prescription".
			if (syncMsg.wsResponses.TryGetValue("Prescription", out prescription) && prescription is JSPrescription)
			{
				PrescriptionSaved((JSPrescription)prescription);
			}
		}

		#endregion

		/// <summary>
		/// Builds the service document from the template file. Each list in the template is used as
		/// a row pattern: its first entry is kept, the list is cleared, and one deep clone of that
		/// entry is added per diagnosis, medicine, active substance, relation, exception or
		/// reference. Values that are missing are sent as the SPECIAL_EMPTY marker. The overrides
		/// are attached to the medicine line whose barcode equals their LineNumber.
		/// </summary>
		private Postman.JsonGeneratedClasses.Prescriptions.JSPrescription GetJSPrescriptionFromControls(List<eDoctor.Entities.PrescriptionRuleOverride> overrides = null, string strPatientMobile = null)
		{
			// The template is read again on every call, so nothing carries over between builds.
			// Each template list must hold at least one entry, since index 0 is taken as the row
			// pattern.
			JSPrescription jsPrescription = JsonConvert.DeserializeObject<JSPrescription>(Postman.JsonModels.XMLandJsonUtils.LoadJsonDocument(Service.preJsonModel_FilePathName).ToString());

			jsPrescription.ResetFields();

			SetDoctorConnectionDataOnPrescription(jsPrescription);

			jsPrescription.preIschronicIllness.value = MyPrescription.PreIsChronicIllness == true ? "1" : "0";
			jsPrescription.isMonthlyPresc.value = MyPrescription.PreIsMonthlyPresc == true ? "1" : "0";
			// Both start-date fields get the same eight-digit year-month-day text.
			jsPrescription.prescStartDate.value = String.Format("{0:yyyyMMdd}", MyPrescription.PreStartDate);
			jsPrescription.preStartDate.value = String.Format("{0:yyyyMMdd}", MyPrescription.PreStartDate);
			jsPrescription.repetitionId.value = MyPrescription.PreRepeatType == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PreRepeatType.ID.ToString();
			jsPrescription.prescType.value = MyPrescription.PrescType == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PrescType.ID.ToString();
			// A period is sent only for a repeat type other than ID 1; with no type, or type 1,
			// the period is the empty marker.
			jsPrescription.ifRepetitive_repetitionPeriod.value = MyPrescription.PreRepeatType == null || MyPrescription.PreRepeatType.ID == 1 ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PreRepeatPeriod.ID.ToString();

			// New and copied prescriptions are sent with status "new" and a fixed barcode. An edit
			// sends the barcode it loaded and status "completed".
			if (ManageMode == PrescriptionManageMode.NEW || ManageMode == PrescriptionManageMode.COPY)
			{
				jsPrescription.preBarcode.value = "0000000000000";
				jsPrescription.preStatusCode.value = "new";
			}
			else if (ManageMode == PrescriptionManageMode.EDIT)
			{
				jsPrescription.preBarcode.value = MyPrescription.PreBarcode;
				jsPrescription.preStatusCode.value = "completed";
			}

			jsPrescription.internalWsPreId.value = "0000000";
			jsPrescription.preIsCopiedFromOtherDoctor.value = MyPrescription.ContainsGnomateusi == true ? "1" : "0";

			// Without a sent barcode, the other doctor's AMKA (or the marker), the date, the name
			// and the specialty ID are written. With a barcode, only the barcode is written and
			// the other four fields get the marker.
			if (MyPrescription.ContainsGnomateusi == true)
			{
				if (HasSendBarcode == false)
				{
					jsPrescription.preOtherDoctorsName.value = MyPrescription.DoctorAMKAGnomateusis == null || MyPrescription.DoctorAMKAGnomateusis == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.DoctorAMKAGnomateusis;
					jsPrescription.preDateCopiedFromOtherDoctor.value = String.Format("{0:yyyyMMdd}", MyPrescription.DateGnomateusis);
					jsPrescription.preNameCopiedFromOtherDoctor.value = MyPrescription.DoctorNameGnomateusis;
					jsPrescription.preIDCopiedFromOtherDoctor.value = GetDoctorSpecialtyIDWithSpecialtyName(MyPrescription.DoctorSpecialityGnomateusis);
				}
				else
				{
					jsPrescription.preBarcodeGnomateusis.value = MyPrescription.BarcodeGnomateusis;

					jsPrescription.preOtherDoctorsName.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
					jsPrescription.preDateCopiedFromOtherDoctor.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
					jsPrescription.preNameCopiedFromOtherDoctor.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
					jsPrescription.preIDCopiedFromOtherDoctor.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
				}
			}

			jsPrescription.prePatientChoiceForHomeDelivery.value = MyPrescription.HomeDelivery == true ? "1" : "0";

			// Written only for EOPYY insurance; otherwise the field keeps its template value.
			if (InsuranceToEOPYY)
			{
				jsPrescription.preAllMedsDeliverable.value = AllMedsDeliverable == true ? "1" : "0";
			}

			jsPrescription.preFreeTextDiagnosis.value = MyPrescription.PreFreeTextDiagnosis == null || MyPrescription.PreFreeTextDiagnosis == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PreFreeTextDiagnosis;

			// The row pattern is taken before the list is cleared. With no diagnoses, the list is
			// sent empty.
			Value3 preIcd10Value = jsPrescription.icd10s.value[0];
			jsPrescription.icd10s.value.Clear();

			foreach (eDoctor.Entities.MyICD10 icd10 in MyPrescription.ICD10s)
			{
				Value3 preIcd10ValueClone = Value3.DeepClone<Value3>(preIcd10Value);
				preIcd10ValueClone.preIcd10Code.value = icd10.ModelICD10.Code;
				preIcd10ValueClone.preIcd10HandWrittenDiagnosis.value = icd10.Icd10CurrentLabel;
				preIcd10ValueClone.preIcd10Label.value = icd10.ModelICD10.Title;

				jsPrescription.icd10s.value.Add(preIcd10ValueClone);
			}

			jsPrescription.preIsHightCost.value = MyPrescription.PreIsHighCost == true ? "1" : "0";
			jsPrescription.preVaccineDesensitization.value = MyPrescription.PreVaccineDesensitization == true ? "1" : "0";
			jsPrescription.prePerformedByByEOPYYpharmacy.value = MyPrescription.PreExecutedOnlyInEopyyPharmacy == true ? "1" : "0";
			jsPrescription.preContainsDrug.value = MyPrescription.PreContainsDrug == true ? "1" : "0";
			jsPrescription.preDrugCategoryId.value = MyPrescription.PreDrugCategoryId.HasValue ? MyPrescription.PreDrugCategoryId.Value.ToString() : JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();

			jsPrescription.preIsOneDose.value = MyPrescription.PreIsOneDose == true ? "1" : "0";
			jsPrescription.preIsIFET.value = MyPrescription.PreIsIfet == true ? "1" : "0";
			jsPrescription.preEoppyApprovalNeeded.value = MyPrescription.PreEoppyApprovalNeeded == true ? "1" : "0";
			jsPrescription.preOutOfEoppyPharmaceuticalExpenditure.value = MyPrescription.PreOutOfEoppyPharmaceuticalExpenditure == true ? "1" : "0";
			jsPrescription.isTwoMonthPresc.value = MyPrescription.IsTwoMonthPresc == true ? "1" : "0";
			jsPrescription.isEkasBeneficiary.value = MyPrescription.IsEkasBeneficiary == true ? "1" : "0";
			jsPrescription.containsMedsOfNegativeList.value = MyPrescription.PreContainsMedsOfNegativeList == true ? "1" : "0";

			jsPrescription.prescWithComName.value = MyPrescription.PreWithCommercialName == true ? "1" : "0";

			if (MyPrescription.PreWithCommercialName == true)
			{
				jsPrescription.prescWithComNameReasonId.value = MyPrescription.PrescribingReasonWithCommercialName == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PrescribingReasonWithCommercialName.ID.ToString();
				jsPrescription.prescWithComNameCommentReasonId.value = MyPrescription.CommentPrescribingWithCommercialName == null || MyPrescription.CommentPrescribingWithCommercialName == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.CommentPrescribingWithCommercialName;
			}

			// Written only when a case is chosen and its name is not ""; otherwise the field keeps
			// its template value.
			if (MyPrescription.ZeroParticipationType != null && MyPrescription.ZeroParticipationType.Name != "")
			{
				jsPrescription.preZeroPartisipationId.value = MyPrescription.ZeroParticipationType.ID.ToString();
			}

			// The note reference is set in every case, but the matching "prescription_notes" item
			// is added further down only when there are comments.
			jsPrescription.preNoteReferenceID.value = "#prescription_notes";

			Value4 preValue2 = jsPrescription.meds.value[0];
			jsPrescription.meds.value.Clear();

			Value2 prescriptionMedicineReferenceValue = jsPrescription.prescriptionReferences.value[0];
			jsPrescription.prescriptionReferences.value.Clear();

			// The 1-based counter ties each line to its reference items. For example, the second
			// medicine gets the item "med_barcode_2", and its line points to "#med_barcode_2". It
			// gets "med_notes_2" only when it has comments. ReferenceValue strips the '#' when
			// reading these back.
			int medCounter = 0;
			foreach (MyPrescriptionMedicine myPrescription in MyPrescription.Meds)
			{
				medCounter++;

				Value2 prescriptionMedicineReferenceBarcodeValue = Value2.DeepClone<Value2>(prescriptionMedicineReferenceValue);
				prescriptionMedicineReferenceBarcodeValue.itemID.value = "med_barcode_" + medCounter.ToString();
				prescriptionMedicineReferenceBarcodeValue.itemValue.value = myPrescription.MDMedicine.Barcode;
				jsPrescription.prescriptionReferences.value.Add(prescriptionMedicineReferenceBarcodeValue);

				if (myPrescription.MedComments != null && !(myPrescription.MedComments == ""))
				{
					Value2 prescriptionMedicineReferenceNotesValue = Value2.DeepClone<Value2>(prescriptionMedicineReferenceValue);
					prescriptionMedicineReferenceNotesValue.itemID.value = "med_notes_" + medCounter.ToString();
					prescriptionMedicineReferenceNotesValue.itemValue.value = myPrescription.MedComments == null || myPrescription.MedComments == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.MedComments;
					jsPrescription.prescriptionReferences.value.Add(prescriptionMedicineReferenceNotesValue);
				}

				Value4 preValueClone = Value4.DeepClone<Value4>(preValue2);

				preValueClone.medBarcodeReferenceItemID.value = "#med_barcode_" + medCounter.ToString();

				if (myPrescription.MedComments != null && !(myPrescription.MedComments == ""))
				{
					preValueClone.medCommentsReferenceItemID.value = "#med_notes_" + medCounter.ToString();
				}

				preValueClone.medCodeId.value = myPrescription.MDMedicine.Eofcode;
				preValueClone.barcodeOfMedLine.value = myPrescription.MDMedicine.Barcode;
				// The name is the commercial name, form, content and package form, joined by
				// spaces; medName below is built the same way.
				preValueClone.epsosContainerPackagedMedicineName.value = myPrescription.MDMedicine.CommercialName + " " + myPrescription.MDMedicine.FormCode + " " + myPrescription.MDMedicine.Content + " " + myPrescription.MDMedicine.PackageForm;
				preValueClone.epsosContainerPackagedMedicineForm.value = myPrescription.MDMedicine.PackageForm;
				preValueClone.medDiseaseDesc.value = myPrescription.MedDisease == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.MedDisease.Disease.Name;
				preValueClone.medDiseaseId.value = myPrescription.MedDisease == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.MedDisease.Disease.ID.ToString();
				preValueClone.medDoseQuantityUnit.value = myPrescription.MDMedicine.DoseUnit;
				preValueClone.medDoseQuantityValue.value = myPrescription.DoseQuantity == null || myPrescription.DoseQuantity == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.DoseQuantity;
				preValueClone.medEpsosForm.value = myPrescription.MDMedicine.FormCode;
				preValueClone.medEpsosFormCode.value = myPrescription.MDMedicine.FormCode;
				preValueClone.medFrequencyUnit.value = myPrescription.getMedFrequencyUnit();
				preValueClone.medFrequencyValue.value = myPrescription.getMedFrequencyValue();

				// No generic-proposal flag is sent when prescribing by commercial name, without an
				// active visit, or when the visit's insurance is not EOPYY for this patient.
				// Otherwise it follows the med's GenSuggestion.
				if (MyPrescription.PreWithCommercialName == true || ActiveVisit == null ||
					!IsEopyyAccordingToActiveSocialInsurance(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value))
				{
					preValueClone.medHasProposalGeneric.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
				}
				else
				{
					preValueClone.medHasProposalGeneric.value = myPrescription.GenSuggestion == true ? "1" : "0";
				}

				preValueClone.medHighRiskGroupDescr.value = (myPrescription.MDHighRiskGroup == null) ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : Utils.GetEscapedCharactersString(myPrescription.MDHighRiskGroup.Description);
				preValueClone.medHighRiskGroupId.value = myPrescription.MDHighRiskGroup == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.MDHighRiskGroup.ID.ToString();
				preValueClone.medName.value = myPrescription.MDMedicine.CommercialName + " " + myPrescription.MDMedicine.FormCode + " " + myPrescription.MDMedicine.Content + " " + myPrescription.MDMedicine.PackageForm;
				preValueClone.medPercentageParticipation.value = myPrescription.ParticipationPercentage == null || myPrescription.ParticipationPercentage == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.ParticipationPercentage;
				preValueClone.medQuantity.value = myPrescription.Quantity == null || myPrescription.Quantity == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.Quantity;
				// Duration is always sent in days ("d"), and the residual quantity below repeats
				// the quantity.
				preValueClone.medRateQuantityUnit.value = "d";
				preValueClone.medRateQuantityValue.value = myPrescription.DurationDays == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.DurationDays.value;
				preValueClone.medResidualQuantity.value = myPrescription.Quantity == null || myPrescription.Quantity == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.Quantity;

				preValueClone.medTreatmentProtocolLabel.value = myPrescription.ProtocolStepDescription == null || myPrescription.ProtocolStepDescription.Equals("") ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.ProtocolStepDescription;
				// A step ID that is empty, or equal to the PROCEDURE_PLAN description, is sent as
				// the empty marker; otherwise the ID goes as it is.
				preValueClone.medTreatmentProtocolStepId.value = myPrescription.ProtocolStepDescription == null || myPrescription.ProtocolStepId.Equals("") ||
					myPrescription.ProtocolStepId.Equals(HL7_CUSTOM_SPECIAL_VALUES.PROCEDURE_PLAN.GetEnumDescription()) ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.ProtocolStepId;

				// Same row-pattern use as above: one clone per active substance of the medicine,
				// carrying its code and description.
				Value5 activeSubstanceValue = preValueClone.epsosPrimeActiveSubstances.value[0];
				preValueClone.epsosPrimeActiveSubstances.value.Clear();
				foreach (MDMedicineActiveSubstance medicineActiveSubstance in myPrescription.MDMedicine.MDMedicineActiveSubstances)
				{
					Value5 cloneValue = Value5.DeepClone<Value5>(activeSubstanceValue);

					cloneValue.epsosPrimeActiveSubstanceCode.value = medicineActiveSubstance.ActiveSubstance.Code;
					cloneValue.epsosPrimeActiveSubstanceName.value = medicineActiveSubstance.ActiveSubstance.Description;

					preValueClone.epsosPrimeActiveSubstances.value.Add(cloneValue);
				}

				Value7 icd10idValue = preValueClone.medIcd10s.value[0];
				preValueClone.medIcd10s.value.Clear();
				foreach (eDoctor.Entities.MyICD10 icd10 in myPrescription.ICD10Relations)
				{
					Value7 preMedIcd10sSetValueClone = Value7.DeepClone<Value7>(icd10idValue);

					preMedIcd10sSetValueClone.medIcd10Code.value = icd10.ModelICD10.Code;
					preMedIcd10sSetValueClone.medIcd10Label.value = icd10.Icd10CurrentLabel;

					preValueClone.medIcd10s.value.Add(preMedIcd10sSetValueClone);
				}

				// The exception pattern is taken even when no overrides are given, so the line's
				// exception list is always cleared. Overrides are matched by barcode, so two lines
				// with the same barcode both get them.
				Value8 exceptionInfoValue = preValueClone.medsExceptionsInfo.value[0];
				preValueClone.medsExceptionsInfo.value.Clear();

				if (overrides != null)
				{
					foreach (eDoctor.Entities.PrescriptionRuleOverride prescriptionRuleOverride in overrides)
					{
						if (prescriptionRuleOverride.LineNumber == myPrescription.MDMedicine.Barcode)
						{
							preValueClone.medsExceptionsInfo.value.Add(NewMedException(exceptionInfoValue, prescriptionRuleOverride));
						}
					}
				}

				jsPrescription.meds.value.Add(preValueClone);
			}

			// Without an active visit, the insurance, patient and visit fields keep their template
			// values.
			if (ActiveVisit != null)
			{
				jsPrescription.patientInsuranceAgencyId_History.value = ActiveVisit.patientInsuranceAgencyId_History.value;
				jsPrescription.patientInsuranceAgencyName_History.value = ActiveVisit.patientInsuranceAgencyName_History.value;
				jsPrescription.patientInsuranceType_History.value = ActiveVisit.patientInsuranceType_History.value;
				jsPrescription.patientAMKA.value = ActiveVisit.patientAMKA.value;
				jsPrescription.visitBarcode.value = ActiveVisit.visitBarcode.value;
				jsPrescription.visitStartDateTime.value = ActiveVisit.visitStartDateTime.value;
				jsPrescription.patientAMA_History.value = ActiveVisit.patientAMA_History.value;
				jsPrescription.visitEndDateTime.value = ActiveVisit.visitEndDateTime.value;
			}

			if (strPatientMobile != null)
			{
				// The mobile number is written after a "tel:+" prefix.
				jsPrescription.patientTelephone.value = "tel:+" + strPatientMobile;
			}

			if (MyPrescription.PreComments != null && !(MyPrescription.PreComments == ""))
			{
				Value2 prescriptionMedicineReferenceNotesValue = Value2.DeepClone<Value2>(prescriptionMedicineReferenceValue);
				prescriptionMedicineReferenceNotesValue.itemID.value = "prescription_notes";
				prescriptionMedicineReferenceNotesValue.itemValue.value = MyPrescription.PreComments == null || MyPrescription.PreComments == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PreComments.ToString();
				jsPrescription.prescriptionReferences.value.Add(prescriptionMedicineReferenceNotesValue);
			}

			// Escaping is applied last, after every text value has been set.
			JSPrescription jsPrescriptionEscaped = JSEntitiesEscaper.GetEscapedCharactersJSPrescription(jsPrescription);

			return jsPrescriptionEscaped;
		}

		/// <summary>
		/// The service's exception entry for a rule the doctor overrode on a line, cloned from the
		/// template's entry. Cancelled is always sent as "0".
		/// </summary>
		internal static Value8 NewMedException(Value8 exceptionInfoValue, eDoctor.Entities.PrescriptionRuleOverride prescriptionRuleOverride)
		{
			// Clones the template entry and fills it from the override; IsChecked is sent as "1"
			// or "0".
			Value8 exceptionInfoValueClone = Value8.DeepClone<Value8>(exceptionInfoValue);

			exceptionInfoValueClone.medExceptionOverrideReasonId.value = prescriptionRuleOverride.WSPresOverrideReason.id;
			exceptionInfoValueClone.medExceptionDescription.value = prescriptionRuleOverride.Exception;
			exceptionInfoValueClone.medExceptionExceededDescription.value = prescriptionRuleOverride.Description;
			exceptionInfoValueClone.medExceptionJustification.value = prescriptionRuleOverride.Reason;
			exceptionInfoValueClone.medExceptionJustificationId.value = prescriptionRuleOverride.OverrideTypeID;
			exceptionInfoValueClone.medExceptionIsAccepted.value = prescriptionRuleOverride.IsChecked ? "1" : "0";
			exceptionInfoValueClone.medExceptionIsCanceled.value = "0";
			return exceptionInfoValueClone;
		}

		private bool IsEopyyAccordingToActiveSocialInsurance(PatientInfo patientInfo, string visitInsuranceId)
		{
			// The first insurance whose ID equals the visit's decides. When none matches, the
			// result is false.
			foreach (SocialInsurance socialInsurance in patientInfo.SocialInsurances)
			{
				if (socialInsurance.ID == visitInsuranceId)
				{
					return socialInsurance.Eopyyy;
				}
			}

			return false;
		}

		private void SetDoctorConnectionDataOnPrescription(JSPrescription jsPrescription)
		{
			if (jsPrescription == null)
			{
				return;
			}

			// The doctor's details are read again on every build.
			DoctorInfo doctorInfo = ConvertersFromModelToUIClass.getDoctor();

			jsPrescription.doctorId.value = doctorInfo.doctorID;
			jsPrescription.doctorAMKA.value = doctorInfo.amka;
			jsPrescription.doctorSpecialityDescription.value = doctorInfo.speciality;
			jsPrescription.doctorSpecialityId.value = doctorInfo.specialityId;
			jsPrescription.doctorETAA.value = doctorInfo.etaa;
			jsPrescription.prescribingUnitId.value = doctorInfo.currentPrescribingUnit.id;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raised only when there are subscribers.
		/// </summary>
		private void RaisePropertyChanged(string p)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(p));
			}
		}

		private void DeleteICD10_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The hyperlink sits in a TextBlock inside the grid cell; its parent row's item is
				// checked to be a diagnosis before removal.
				Telerik.Windows.Controls.GridView.GridViewCell cell = ((TextBlock)((Hyperlink)sender).Parent).Parent as GridViewCell;

				if (((Telerik.Windows.Controls.GridView.GridViewCellBase)cell).ParentRow.Item is eDoctor.Entities.MyICD10)
				{
					eDoctor.Entities.MyICD10 myICD10 = ((eDoctor.Entities.MyICD10)((Telerik.Windows.Controls.GridView.GridViewCellBase)cell).ParentRow.Item);
					RemoveICD10FromPrescription(myICD10);
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void RemoveICD10FromPrescription(eDoctor.Entities.MyICD10 myICD10)
		{
			// Removed from both prescription lists and from every medicine panel's relations, so
			// the diagnosis appears in neither icd10s nor medIcd10s on the next build.
			MyPrescription.ICD10s.Remove(myICD10);
			MyPrescription.ICD10sForRelation.Remove(myICD10);
			RemoveICD10FromMedicineRelations(myICD10);

			this.ContainsICD10s = MyPrescription.ICD10s.Count > 0;
		}

		private void RemoveICD10FromMedicineRelations(eDoctor.Entities.MyICD10 myICD10)
		{
			try
			{
				foreach (UIElement element in pnlMedicines.Children)
				{
					if (element is PrescMedicineUC)
					{
						((PrescMedicineUC)element).RemoveICD10FromRelations(myICD10);
					}
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Relates the diagnosis only to the panels whose barcode matches one of the given
		/// medicines, then adds it to the prescription lists the same way AddICD10InPrescription
		/// does.
		/// </summary>
		private void AddICD10InPrescriptionForMedsList(eDoctor.Entities.MyICD10 myICD10, List<MyPrescriptionMedicine> myMeds)
		{
			foreach (eDoctor.Entities.MyPrescriptionMedicine med in myMeds)
			{
				foreach (UIElement element in pnlMedicines.Children)
				{
					if (element is PrescMedicineUC)
					{
						if (((PrescMedicineUC)element).Medicine.MDMedicine.Barcode == med.MDMedicine.Barcode)
						{
							((PrescMedicineUC)element).AddICD10InRelations(myICD10);
						}
					}
				}
			}

			MyPrescription.ICD10s.Add(myICD10);
			MyPrescription.ICD10sForRelation.Add(myICD10);

			this.ContainsICD10s = MyPrescription.ICD10s.Count > 0;

			this.UpdateMedicinesICD10Text();
		}

		/// <summary>
		/// No duplicate check is made here; FillPrescriptionFromJS compares codes itself before
		/// calling.
		/// </summary>
		private void AddICD10InPrescription(eDoctor.Entities.MyICD10 myICD10)
		{
			MyPrescription.ICD10s.Add(myICD10);
			MyPrescription.ICD10sForRelation.Add(myICD10);

			this.ContainsICD10s = MyPrescription.ICD10s.Count > 0;

			this.UpdateMedicinesICD10Text();
		}

		/// <summary>
		/// Every panel rebuilds its relation text, so a change to the diagnosis list shows on each
		/// medicine.
		/// </summary>
		public void UpdateMedicinesICD10Text()
		{
			try
			{
				foreach (UIElement element in pnlMedicines.Children)
				{
					if (element is PrescMedicineUC)
					{
						((PrescMedicineUC)element).UpdateICD10RelationsText();
					}
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Relates the diagnosis to every medicine panel; an exception is reported once and stops
		/// the remaining panels.
		/// </summary>
		private void AddICD10InMedicineRelations(eDoctor.Entities.MyICD10 myICD10)
		{
			try
			{
				foreach (UIElement element in pnlMedicines.Children)
				{
					if (element is PrescMedicineUC)
					{
						((PrescMedicineUC)element).AddICD10InRelations(myICD10);
					}
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void LoadPage()
		{
			try
			{
				// WPF can raise Loaded again after Unloaded. A new context is created then, but
				// the data is already present, so the method returns before filling anything.
				if (_context == null)
				{
					_context = ServiceLocator.Current.GetInstance<IDataContext>();

					if (_bInitialDataLoaded)
					{
						return;
					}

					InitializeControlsWithData();

					if (ManageMode == PrescriptionManageMode.EDIT)
					{
						InitializePrescriptionForEdit();
					}
					else if (ManageMode == PrescriptionManageMode.COPY)
					{
						InitializePrescriptionForCopy();
					}

					// Automations are switched on for new prescriptions as well, after any edit or
					// copy filling has finished.
					MyPrescription.bAutomationsOn = true;

					// A filled-in opinion (by AMKA or by barcode) is searched at once, so its
					// details are shown on load.
					if (rbOpinionAMKA.IsChecked == true || rbOpinionBarcode.IsChecked == true)
					{
						if (!String.IsNullOrEmpty(txtMedOpinionSearchField.Text))
						{
							SearchGnomateusi(null, null);
						}
					}
				}
			}
			catch (Exception E) when (!(E is CopyPrescriptionException))
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void OnPageLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				LoadPage();
			}
			catch (Exception exception)
			{
				if (exception is CopyPrescriptionException)
				{
					MessageBox.Show(exception.Message, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);

					// Initiate self destruct
					if (SelfDestructRequested != null)
					{
						// The host is asked to remove this screen and show the patient of the
						// prescription that could not be copied.
						SelfDestructRequested(this, new PatientShowEventArgs(_jsPrescriptionForEditOrCopy.patientAMKA.value));
					}
				}
				else
				{
					ExceptionPolicy.HandleException(exception, "UIPolicy");

					MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void OnPageUnLoaded(object sender, RoutedEventArgs e)
		{
			// The connection is disposed before the context, and _context is set to null so that
			// the next Loaded creates a new one.
			if (_context != null)
			{
				((EDoctorContext)_context).Connection.Dispose();
				((IDisposable)_context).Dispose();
				_context = null;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		public void PrescriptionSaved(JSPrescription jsPrescription)
		{
			if (jsPrescription == null)
			{
				return;
			}

			try
			{
				// A status label containing this word sends the prescription on without raising
				// popularity or passing consent; any other saved prescription takes the full path
				// below.
				if (jsPrescription.preStatusLabel.value.Contains("ΠΡΟΣΩΡΙΝΑ"))
				{
					(this.PrescriptionCreated)(this, new PrescriptionEventArgs(jsPrescription));
				}					
				else
				{
					IncreasePopularityByCurrentPre();

					// The patient's consent to a paperless prescription is passed when known;
					// otherwise false with no consent object.
					if (PatientInfo.ConsentForNoPaperPre != null)
					{
						global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription getPatientConsentForNoPaperPrescription = new global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription();

						getPatientConsentForNoPaperPrescription.Consent = PatientInfo.ConsentForNoPaperPre.Value ? "1" : "0";

						PrescriptionCreated(this, new PrescriptionEventArgs(jsPrescription, PatientInfo.ConsentForNoPaperPre.Value, getPatientConsentForNoPaperPrescription));
					}
					else
					{
						PrescriptionCreated(this, new PrescriptionEventArgs(jsPrescription, false, null));
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public void SetDoctorLimits(global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits limits)
		{
			try
			{
				UserUnitLimits = limits;

				// When the patient's current insurance marks NoInnMandatory, prescribing by
				// commercial name is disabled whatever the limits say; otherwise the limits
				// decide.
				if(PatientInfo.CurrentSocialInsurance.NoInnMandatory)
				{
					PrescriptionWithCommercialNameDisabled = true;
				}
				else
				{
					PrescriptionWithCommercialNameDisabled = !limits.canPrescribeWithCommercialName;
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}

	/// <summary>
	/// A prescription cannot be copied (repeated): the message tells the doctor why.
	/// </summary>
	public class CopyPrescriptionException : Exception
	{
		/// <summary>
		/// The message is shown to the doctor unchanged by OnPageLoaded.
		/// </summary>
		public CopyPrescriptionException(string message) : base(message)
		{
		}
	}
}
