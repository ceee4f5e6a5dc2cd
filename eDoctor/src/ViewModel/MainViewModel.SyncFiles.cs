/*
 * Imports data files received during sync and shows the results in the view model. Each handler
 * takes a FilesEquivalentBean of virtual files, parses its records with Parser.ParseLine using a
 * named layout and, where needed, a header record, and writes doctor, patient, budget,
 * prescription or master data through repositories. Handlers that receive two contexts write on
 * the sync context and resolve lookup texts on the lookup context. On failure they dispose both
 * contexts and their connections, copy the virtual files to syncDataErrorFolder when
 * AppConfigManager.moveLeftOvers is set, and pass an ApplicationException wrapping the cause to
 * the "UIPolicy" exception policy. Window title, queue length and indicator changes go through the
 * application Dispatcher. Generic target indices are kept in memory and shown one month at a time,
 * and GetPreviousMonth and GetNextMonth move CurrentATCDateTime.
 */
namespace eDoctor.ViewModel
{
	using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
	using Utilities;
	using Utilities.Common.Beans;
	using eDoctor.Common;
	using eDoctor.Common.MobileExport;
	using eDoctor.Model;
	using eDoctor.Repositories;
	using CommonServiceLocator;
	using Obvatia.Parsing;
	using global::Model.DoctorApi.WSEntities;
	using System;
	using System.Collections.Generic;
	using System.Data.Objects;
	using System.Globalization;
	using System.Linq;
	using System.Windows;

	public partial class MainViewModel : NavigationViewModel
	{
		#region File processing methods

		/// <summary>
		/// This method will save the doctor's  details, profile info and the contact details.
		/// The implementation is specific ot the Syntagogikopoihsh response files from OTE/EDDY
		/// </summary>
		private void saveDoctorToDBFromSyntag(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext contextForLookUp)
		{

			try
			{
				// Only the first record of the "doctor_pre" virtual file is read. First throws
				// when there is no record, and that failure reaches the catch below.
				var mainFile = dataFromSite.retrieveVirtualFileDataByName<string>("doctor_pre").First();
				var line = Parser.ParseLine(mainFile, "DoctorInformation",null);
				// A blank AMKA stops the import before any repository is created, so nothing is
				// written. The exception message shows the raw value between brackets.
				if (line.GetStringFieldValue("AMKA").Trim() == "")
				{
					throw new Exception("Η εισαγωγή απέτυχε. AMKA [" + line.GetStringFieldValue("AMKA") + "]");
				}

				Doctor doctor = null;

				
				DoctorRepository doctorRepo = new DoctorRepository(cntxForSync);
				LookupRepository lookupRepo = new LookupRepository(cntxForSync);

				// Only one doctor record is kept: the first row of page 0 (page size 1) is reused.
				// A new Doctor is added only when none is stored, so repeated syncs update the
				// same record.
				doctor = doctorRepo.GetPage(0, 1).FirstOrDefault();
				if (doctor == null)
				{
					doctor = new Doctor();
					
					doctorRepo.Add(doctor);

				}

				doctor.ADSL = line.GetStringFieldValue("ADSL");
				doctor.EtaaAm = line.GetStringFieldValue("AMETAA");
				doctor.EtaaRegistrationDate = line.GetDateFieldValue("ETAARegisterDate").HasValue ? line.GetDateFieldValue("ETAARegisterDate") : null;
				doctor.LicenseNumber = line.GetStringFieldValue("LicenceNumber");
				doctor.MedicalAssociationAm = line.GetStringFieldValue("MedicalCouncilNumber");
				// Speciality and medical association are stored as lookup IDs. GetOrCreateLookup
				// resolves them from the file's text on the lookup context, not on the sync
				// context.
				doctor.SpecialityId = Common.Utils.GetOrCreateLookup(LookupType.DoctorSpeciality, line.GetStringFieldValue("Speciality"), contextForLookUp).ID;
				doctor.MedicalAssociationId = Common.Utils.GetOrCreateLookup(LookupType.DoctorMedicalAssociation, line.GetStringFieldValue("MedicalCouncil"), contextForLookUp).ID;
				// A new doctor gets a fresh PersonalDetail. For an existing doctor, patients are
				// searched by the file's AMKA. If one is found under a different PersonalDetail,
				// the doctor is pointed at that patient's PersonalDetail, which the doctor and
				// patient then share, and the assignments below overwrite its fields.
				if (doctor.PersonalDetail == null)
				{
					doctor.PersonalDetail = new PersonalDetail();
				} else {
					PatientRepository patInfoRepo = new PatientRepository(cntxForSync);
					Patient pat = patInfoRepo.SearchPatientsByAMKA(line.GetStringFieldValue("AMKA")).FirstOrDefault();
					if (pat != null && doctor.PersonalDetail.ID != pat.PersonalDetail.ID) {
						doctor.PersonalDetail = pat.PersonalDetail;						
					}
				}
				doctor.PersonalDetail.AFM = line.GetStringFieldValue("AFM");
				doctor.PersonalDetail.AMKA = line.GetStringFieldValue("AMKA");
				// A missing date of birth is stored as 1 January 1910 instead of being left empty.
				doctor.PersonalDetail.DateOfBirth = line.GetDateFieldValue("DateOfBirth").HasValue ? line.GetDateFieldValue("DateOfBirth").Value : new DateTime(1910, 1, 1);
				doctor.PersonalDetail.FatherName = line.GetStringFieldValue("FathersName");
				doctor.PersonalDetail.MobileNumber = line.GetStringFieldValue("Mobile");
				doctor.PersonalDetail.MotherName = line.GetStringFieldValue("MothersName");
				doctor.PersonalDetail.Name = line.GetStringFieldValue("FirstName");
				doctor.PersonalDetail.Surname = line.GetStringFieldValue("Surname");
				doctor.PersonalDetail.SexId = Common.Utils.GetOrCreateLookup(LookupType.PatientSex, line.GetStringFieldValue("Gender"), contextForLookUp).ID;
				// SearchField holds the surname converted by ToGreeklish. It is an empty string
				// when the surname is null.
				doctor.PersonalDetail.SearchField = doctor.PersonalDetail.Surname == null ? "" : Common.Utils.ToGreeklish(doctor.PersonalDetail.Surname,cntxForSync);
				// Saving before the refresh lets StoreWins reload the doctor from the database, so
				// the contact list read next matches what is stored.
				cntxForSync.Save();
				cntxForSync.RefreshWrapper(RefreshMode.StoreWins, doctor);
				
				//remove the current contact details
				var contacts = doctor.PersonalDetail.ContactDetails.ToList();
				// The loop deletes from a ToList snapshot, not from ContactDetails itself, so the
				// collection is not changed while it is being enumerated. After this save, the
				// doctor's only contacts are the ones built from the file below.
				foreach (var contact in contacts)
				{
					cntxForSync.ContactDetails.DeleteObject(contact);
				}
				cntxForSync.Save();
				
				//Parse contact details, start with legend of fields and continue with the contact details
				var virtualFileData = dataFromSite.retrieveVirtualFileDataByName<string>("doctor_contacts_h").First();
				// The doctor_contacts_h record is the field legend that ParseLine uses to map each
				// contact row. A blank legend stops the import at this point, after the old
				// contacts have already been deleted and saved.
				if (virtualFileData.Trim() == "")
				{
					throw new Exception("To αρχείο: doctor_contacts_h.txt δεν έχει δεδομένα.");
				}
				
				// Each doctor_contacts record becomes a new ContactDetail attached to the doctor's
				// PersonalDetail. The variable line is reused for these rows.
				foreach (var virtualFile in dataFromSite.retrieveVirtualFileDataByName<string>("doctor_contacts"))
				{
					line = Parser.ParseLine(virtualFile, "DoctorContactDetailsInformation", virtualFileData);
					ContactDetail contact = new ContactDetail();
					contact.PersonalDetail = doctor.PersonalDetail;
					contact.CommunicationTypeId = Common.Utils.GetOrCreateLookup(LookupType.PatientCommunicationType, line.GetStringFieldValue("ContactType"), contextForLookUp).ID;
					// The site sends "&nbsp;" for empty cells, and it is stored as an empty
					// string.
					contact.StreetNumber = line.GetStringFieldValue("StreetNumber").Trim() != "&nbsp;" ? line.GetStringFieldValue("StreetNumber").Trim() : "";
					contact.PostCode = line.GetStringFieldValue("PostalCode").Trim() != "&nbsp;" ? line.GetStringFieldValue("PostalCode").Trim() : "";
					contact.City = line.GetStringFieldValue("City").Trim() != "&nbsp;" ? line.GetStringFieldValue("City").Trim() : "";
					contact.PhoneNumber = line.GetStringFieldValue("Phone").Trim() != "&nbsp;" ? line.GetStringFieldValue("Phone").Trim() : "";
					cntxForSync.Save();
				}
				SettingRepository repoSettings = new SettingRepository(cntxForSync);
				// When the CurrentDoctorContactID setting exists, it is set to the ID of the first
				// contact as text. With no contacts, FirstOrDefault gives null.
				Setting settingCalerIDContactID = repoSettings.GetSettingByCode(SettingsCode.CurrentDoctorContactID);
				if (settingCalerIDContactID != null)
				{
					settingCalerIDContactID.Value = doctor.PersonalDetail.ContactDetails.Select(cd => cd.ID.ToString()).FirstOrDefault();
					cntxForSync.Save();
				}
				// The doctor is stored now, so the silent master-data sync may run.
				System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.Resources["HasDoctor"] = true);

			}
			catch (Exception ex)
			{				
				((EDoctorContext)contextForLookUp).Connection.Dispose();
				if (contextForLookUp != null)
				{
					contextForLookUp.Dispose();
				}
				((EDoctorContext)cntxForSync).Connection.Dispose();
				if (cntxForSync != null)
				{
					cntxForSync.Dispose();
				}
				// preserve old content here before we delete the files
				if (AppConfigManager.moveLeftOvers)
				{
					dataFromSite.createRealFiles(syncDataErrorFolder);
				}
				// The message always names doctor_pre.txt, even when a contacts file caused the
				// failure. The original exception is kept as the inner exception.
				string newMessage = "Πρόβλημα με το αρχείο: doctor_pre.txt";
				ExceptionPolicy.HandleException(new ApplicationException(newMessage, ex),
												"UIPolicy");
			}


		}

		/// <summary>
		/// Saves the patient of a patient_pre file (one line, PatientFromFile): found by AMKA or
		/// created, then filled from the file as the visit and prescription imports fill theirs.
		/// </summary>
		private void savePatientToDBFromSyntag(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext contextForLookUp)
		{
			try
			{
				// The patient record is the first record of the bean's primaryFileName, parsed
				// without a header. GetOrCreatePatient does the lookup and fills the fields.
				var line = Parser.ParseLine(dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName).First(), "PatientFromFile", null);
				GetOrCreatePatient(line, cntxForSync, contextForLookUp);
				// Nothing for this patient is written until this Save. A failure before it reaches
				// the catch, which disposes the contexts.
				cntxForSync.Save();
			}
			catch (Exception ex)
			{
				((EDoctorContext)contextForLookUp).Connection.Dispose();
				contextForLookUp.Dispose();
				((EDoctorContext)cntxForSync).Connection.Dispose();
				cntxForSync.Dispose();
				if (AppConfigManager.moveLeftOvers)
				{
					dataFromSite.createRealFiles(syncDataErrorFolder);
				}
				// The message is built from primaryFileName plus ".txt".
				ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το αρχείο: " + dataFromSite.primaryFileName + ".txt", ex), "UIPolicy");
			}
		}

		/// <summary>
		/// Saves the doctor's monthly budgets of a doctorBudgets_pre file (DocBudgetFromFile, under
		/// its header file): a month already stored is updated, a new one added. Then the budget of
		/// the current month is shown again.
		/// </summary>
		private void saveDocBudgetToDBFromSyntag(FilesEquivalentBean dataFromSite)
		{
			try
			{
				// The header is the first record of a companion virtual file. Its name is the
				// primary name with "doctorBudgets_pre" replaced by "doctorBudgets_pre_h"; for
				// example, "doctorBudgets_pre" becomes "doctorBudgets_pre_h". The same header is
				// passed to ParseLine for every row.
				string header = dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName.Replace("doctorBudgets_pre", "doctorBudgets_pre_h")).First();
				// This handler gets its own IDataContext from the ServiceLocator and opens its
				// connection itself. The using block disposes the context on every exit, so the
				// catch has no contexts to release.
				using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
				{
					((EDoctorContext)context).Connection.Open();
					DocMonthBudgetRepository repository = new DocMonthBudgetRepository(context);
					foreach (string row in dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName))
					{
						var line = Parser.ParseLine(row, "DocBudgetFromFile", header);
						DateTime? date = line.GetDateFieldValue("MonthBudgetDate");
						// A row without a month date stops the whole file. The single Save comes
						// after the loop, so none of the file's rows are stored.
						if (!date.HasValue)
						{
							throw new Exception("Η εισαγωγή απέτυχε. MonthBudgetDate [" + line.GetStringFieldValue("MonthBudgetDate") + "]");
						}
						// The date is moved to the first of its month, and the search covers that
						// whole month. For example, 17 February 2024 gives 1 February to 1 March
						// minus one day, which is 29 February. A budget found in that range is
						// updated; otherwise one is added with the first-of-month date.
						DateTime month = new DateTime(date.Value.Year, date.Value.Month, 1);
						DocMonthBudget budget = repository.fetchDocBudgetByDateRange(month, month.AddMonths(1).AddDays(-1)).FirstOrDefault();
						if (budget == null)
						{
							budget = new DocMonthBudget { MonthBudgetDate = month };
							repository.Add(budget);
						}
						// The three amounts are converted with the current culture, so the decimal
						// separator follows the machine's settings. RowUpdateTime is local time.
						budget.MonthBudgetLimit = Utilities.Utils.convertStringToDecimal(line.GetStringFieldValue("MonthBudgetLimit"), CultureInfo.CurrentCulture);
						budget.MonthBudgetSpent = Utilities.Utils.convertStringToDecimal(line.GetStringFieldValue("MonthBudgetSpent"), CultureInfo.CurrentCulture);
						budget.EstimatedMonthBudgetSpent = Utilities.Utils.convertStringToDecimal(line.GetStringFieldValue("EstimatedMonthBudgetSpent"), CultureInfo.CurrentCulture);
						budget.RowUpdateTime = DateTime.Now;
					}
					context.Save();
					// After saving, the budget of the current calendar month is reloaded on the
					// same context before it is disposed, whatever months the file contained.
					DateTime thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
					LoadDocBudgetData(thisMonth, thisMonth.AddMonths(1).AddDays(-1), context);
					((EDoctorContext)context).Connection.Dispose();
				}
			}
			catch (Exception ex)
			{
				if (AppConfigManager.moveLeftOvers)
				{
					dataFromSite.createRealFiles(syncDataErrorFolder);
				}
				ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με το αρχείο: doctorBudgets_pre.txt", ex), "UIPolicy");
			}
		}

		/// <summary>
		/// This method handles the consumption, processing and display of doctors generic target indices
		/// </summary>
		private void DisplayDoctorGenericTargetIndices(FilesEquivalentBean dataFromSite)
		{
			string syncUiMsgText;
			try
			{
				//rows data format:
				//"DoctorGenericTargetIndex.ID","DoctorGenericTargetIndexID","Year","Month","ATCName","ATC4","ATCDescription","SubclusterCodeMaster","SubclusterCode","Subcluster","ProvidingWayCode","ProvidingWayCodeDoc","ProvidingWay"
				//"DoctorGenericTargetIndex.ID","DoctorGenericTargetIndexId","Year","Month","ATC","ATC4","ATCDescription","SubclusterCode","SubclusterCodeDoc","Subcluster","ProvidingWayCode","ProvidingWayCodeDoc","ProvidingWay","Target","TotalNo","genNo"

				List<DoctorGenericTargetIndex> doctorGenericTargetIndices = new List<DoctorGenericTargetIndex>();

				// Each record of the primary file is one target index, parsed without a header
				// layout.
				IList<string> genericTargetIndices = dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName).ToList();

				foreach (var aRow in genericTargetIndices)
				{
					var row = Parser.ParseLine(aRow, "DoctorGenericTargetIndex",null);

					DoctorGenericTargetIndex newDoctorGenericTargetIndex = new DoctorGenericTargetIndex();
					newDoctorGenericTargetIndex.genericTargetIndexId = row.GetStringFieldValue("DoctorGenericTargetIndexId");
					// Month, Year, genNo and TotalNo go through Convert.ToInt32, which throws on
					// text that is not a whole number. Any throw abandons the file, because the
					// collected list is passed on only after the loop.
					newDoctorGenericTargetIndex.month = Convert.ToInt32(row.GetStringFieldValue("Month"));
					newDoctorGenericTargetIndex.ATC4 = row.GetStringFieldValue("ATC4");
					// The per-doctor entry takes SubclusterCodeDoc and ProvidingWayCodeDoc. The
					// GenericTargetIndex built below takes SubclusterCodeMaster and
					// ProvidingWayCode.
					newDoctorGenericTargetIndex.subclusterCode = row.GetStringFieldValue("SubclusterCodeDoc");
					newDoctorGenericTargetIndex.providingWayCode = row.GetStringFieldValue("ProvidingWayCodeDoc");
					newDoctorGenericTargetIndex.year = Convert.ToInt32(row.GetStringFieldValue("Year"));
					newDoctorGenericTargetIndex.genNo = Convert.ToInt32(row.GetStringFieldValue("genNo"));
					newDoctorGenericTargetIndex.totalNo = Convert.ToInt32(row.GetStringFieldValue("TotalNo"));

					GenericTargetIndex newGenericTargetIndex = new GenericTargetIndex();
					newGenericTargetIndex.ATCName = row.GetStringFieldValue("ATCName");
					newGenericTargetIndex.SubclusterCode = row.GetStringFieldValue("SubclusterCodeMaster");
					newGenericTargetIndex.Subcluster = row.GetStringFieldValue("Subcluster");
					newGenericTargetIndex.ATCDescription = row.GetStringFieldValue("ATCDescription");
					newGenericTargetIndex.providingWayCode = row.GetStringFieldValue("ProvidingWayCode");
					newGenericTargetIndex.providingWay = row.GetStringFieldValue("ProvidingWay");
					
					// A blank Target is stored as -1 and not parsed, because Convert.ToDecimal
					// throws on an empty string. A non-blank value is converted with the current
					// culture.
					if (row.GetStringFieldValue("Target").Trim() == "")
					{
						newGenericTargetIndex.TargetIndex = -1;
					} 
					else
					{
						newGenericTargetIndex.TargetIndex = Convert.ToDecimal(row.GetStringFieldValue("Target"));
					}	

					newDoctorGenericTargetIndex.GenericTargetIndex = newGenericTargetIndex;

					doctorGenericTargetIndices.Add(newDoctorGenericTargetIndex);
				}
				// The full list is passed to setAllDoctorTargetIndices. Then the month of
				// DateTime.Now is shown; other months are shown from the same list through the
				// month buttons.
				setAllDoctorTargetIndices(doctorGenericTargetIndices);
				DisplayDoctorGenericTargetIndicesOfMonth(DateTime.Now);
				syncUiMsgText = string.Format("easymed v{0}", System.Reflection.Assembly.GetEntryAssembly().GetName().Version) +
															"                    Συγχρονισμός δεικτών στόχων γενοσήμου στις " + System.DateTime.Now.ToString("t");
				// The title and queue length are set on the UI thread through Dispatcher.Invoke,
				// which waits until they are done. The title shows the entry assembly's version
				// and the short time; QueueLength is the number of items in virtualFilesBlockCol.
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{				
					System.Windows.Application.Current.MainWindow.Title = syncUiMsgText;
					QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
				});
			}
			catch (Exception ex)
			{
				if (AppConfigManager.moveLeftOvers)
				{
					dataFromSite.createRealFiles(syncDataErrorFolder);
				}
				string newMessage = "Πρόβλημα με το αρχείο: doctor_GenericTargetIndices.txt";
				ExceptionPolicy.HandleException(new ApplicationException(newMessage, ex),
												"UIPolicy");
			}
		}

		#region Methods for exploring previous and next month through buttons

		private void GetPreviousMonth()
		{
			// January wraps to December of the year before. The result is always the first of the
			// month; for example, 1 January 2024 becomes 1 December 2023.
			if (CurrentATCDateTime.Month == 1)
			{
				CurrentATCDateTime = new DateTime(CurrentATCDateTime.Year - 1, 12, 1);
			} else
			{
				CurrentATCDateTime = new DateTime(CurrentATCDateTime.Year, CurrentATCDateTime.Month - 1, 1);
			}
			
			DisplayDoctorGenericTargetIndicesOfMonth(CurrentATCDateTime);
		}

		private void GetNextMonth()
		{
			// December wraps to January of the next year; for example, 1 December 2023 becomes 1
			// January 2024.
			if (CurrentATCDateTime.Month == 12)
			{
				CurrentATCDateTime = new DateTime(CurrentATCDateTime.Year + 1, 1, 1);
			}
			else
			{
				CurrentATCDateTime = new DateTime(CurrentATCDateTime.Year, CurrentATCDateTime.Month + 1, 1);
			}

			DisplayDoctorGenericTargetIndicesOfMonth(CurrentATCDateTime);
		}

		private void DisplayDoctorGenericTargetIndicesOfMonth(DateTime ATCDateTime)
		{
			int dateMonth = ATCDateTime.Month;
			int dateYear = ATCDateTime.Year;

			List<DoctorGenericTargetIndex> displayDoctorGenericTargetIndices = new List<DoctorGenericTargetIndex>();
			
			// With no indices loaded, the shown list is cleared and the button flags keep their
			// values.
			if (_AllDoctorGenericTargetIndices == null)
			{
				DoctorGenericTargetIndices = null;
				return;
			}
			// Every stored index is checked, and only those matching both the year and the month
			// of the given date are kept.
			foreach (DoctorGenericTargetIndex gti in _AllDoctorGenericTargetIndices)
			{
				if ((gti.year == dateYear) && (gti.month == dateMonth))
				{
					displayDoctorGenericTargetIndices.Add(gti);
				}
			}

			// Next is enabled whenever the shown month number differs from today's month number.
			// Previous is enabled while the shown month is under six months back. For example, in
			// March 2024, October 2023 gives 12 + 3 − 10 = 5, so Previous is enabled; September
			// 2023 gives 6, so it is disabled.
			NextMonthATCEnabled = (dateMonth != DateTime.Now.Month ? true : false);
			PreviousMonthATCEnabled = (((DateTime.Now.Year - dateYear) * 12) + DateTime.Now.Month - dateMonth) < 6 ? true : false;
			DoctorGenericTargetIndices = displayDoctorGenericTargetIndices;
		}

		#endregion
				
		private void savePrescriptionToDBFromSyntag(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext contextForLookUp)
		{
			string syncUiMsgText;
			try
			{
				var virtualFileData = dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName).First();				
				var line = Parser.ParseLine(virtualFileData, "PrescriptionFromFile",null);
				string statusRel = "";
				// The status is trimmed and upper-cased with the invariant culture, then compared
				// with four accepted texts. Any other value stops the import before anything is
				// changed.
				if (line.GetStringFieldValue("PrescriptionStatus").Trim().ToUpper(CultureInfo.InvariantCulture) !=
				    "ΕΚΤΕΛΕΣΜΕΝΗ" &&
				    line.GetStringFieldValue("PrescriptionStatus").Trim().ToUpper(CultureInfo.InvariantCulture) != 
				    "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΗ" &&
				    line.GetStringFieldValue("PrescriptionStatus").Trim().ToUpper(CultureInfo.InvariantCulture) != 
				    "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ" &&
				    line.GetStringFieldValue("PrescriptionStatus").Trim().ToUpper(CultureInfo.InvariantCulture) != 
				    "ΑΚΥΡΩΜΕΝΗ")
				{
					throw new Exception("Η εισαγωγή απέτυχε. PrescriptionStatus=" + line.GetStringFieldValue("PrescriptionStatus").Trim().ToUpper(CultureInfo.InvariantCulture));
				}

				// The presence of a "_meds" companion file chooses the path. Without it, the
				// prescription must already be stored. Its number is the primary name without
				// "_pre" (for example, "ABC_pre" gives "ABC"), and only the status, deadline,
				// visit and execution date are updated.
				if (!dataFromSite.virtualFileExists(dataFromSite.primaryFileName.Replace("_pre","_meds")))
				{
					string prescriptionNumber = dataFromSite.primaryFileName.Replace("_pre", "");
					PrescriptionRepository prescRepo = new PrescriptionRepository(cntxForSync);
					Prescription storedPresc = prescRepo.GetByPrescriptionNumber(prescriptionNumber);
					storedPresc.StatusId = Common.Utils.GetOrCreateLookup(LookupType.PrescriptionStatus, line.GetStringFieldValue("PrescriptionStatus"), contextForLookUp).ID;
					// A missing deadline date makes .Value throw, and that failure goes to the
					// catch.
					storedPresc.DeadlineDate = line.GetDateFieldValue("PrescriptionDeadlineDate").Value;
					// A visit is fetched or created for the stored patient only when the stored
					// visit has an empty VisitNumber and the file supplies one.
					if (storedPresc.Visit.VisitNumber == "" && line.GetStringFieldValue("VisitNumber").Trim() != "")
					{
						Visit newVisit = GetOrCreateVisitForPatient("Prescription", line, storedPresc.Visit.Patient, cntxForSync,contextForLookUp);
					}
					setPrescExecutionDate(line, storedPresc,"ShallowSync");
					syncUiMsgText = string.Format("easymed v{0}", System.Reflection.Assembly.GetEntryAssembly().GetName().Version) +
						"                    Συγχρονισμός ασθενή " + line.GetStringFieldValue("AMKA") + " στις " + System.DateTime.Now.ToString("t");
					System.Windows.Application.Current.Dispatcher.Invoke(() =>
					{
						System.Windows.Application.Current.MainWindow.Title = syncUiMsgText;
						QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
					});
					// Saving and returning here skips the full import and the mobile export below.
					cntxForSync.Save();
					return;

				}
				
				// The full import builds the patient, then the visit, then the prescription, each
				// from the result of the step before. Items are then added as consumables only
				// when IsForConsumables is exactly "1", and as medicines otherwise.
				var currPatient = GetOrCreatePatient(line, cntxForSync, contextForLookUp);

				var currVisit = GetOrCreateVisitForPatient("Prescription", line, currPatient, cntxForSync,contextForLookUp);

				Prescription presc = GetOrCreatePrescription(line, cntxForSync, currVisit, contextForLookUp);

				if (line.GetStringFieldValue("IsForConsumables") == "1")
				{
					GetOrCreateConsumables(line, dataFromSite, cntxForSync, presc, contextForLookUp);
				} else {
					GetOrCreateMedicines(line, dataFromSite, cntxForSync, presc, contextForLookUp);
				}

				statusRel = cntxForSync.Save();

				// The mobile export runs after the save, only when a settings manager exists and
				// the application's CallerIDExportEnabled is on.
				if (_settingsManager != null)
				{
					if (((App)System.Windows.Application.Current).CallerIDExportEnabled)
					{
						DataExporter.UpdateMobileData(currPatient, currVisit, dataFromSite, presc);
					}
				}
				
			}
			catch (Exception ex)
			{
				((EDoctorContext)contextForLookUp).Connection.Dispose();
				if (contextForLookUp != null)
				{
					contextForLookUp.Dispose();
				}
				((EDoctorContext)cntxForSync).Connection.Dispose();
				if (cntxForSync != null)
				{
					cntxForSync.Dispose();
				}
				// preserve old content here before we delete the files
				if (AppConfigManager.moveLeftOvers)
				{
					dataFromSite.createRealFiles(syncDataErrorFolder);
				}
				string newMessage = "Πρόβλημα με το αρχείο: " + dataFromSite.primaryFileName;
				ExceptionPolicy.HandleException(new ApplicationException(newMessage, ex),
												"UIPolicy");
			}

		}

		/// <summary>
		/// Updates the queue length and hides the master data indicator without running a master data sync.
		/// </summary>
		private void SkipMasterDataDelay(FilesEquivalentBean fakeData)
		{
			// Only UI state changes here: the queue length and the hidden master-data indicator,
			// and only when a main window exists. Nothing is read from the bean.
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				if (System.Windows.Application.Current.MainWindow != null)
				{
					QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
					QueueMDVisibility = Visibility.Collapsed;
				}
				
			});
		}
		
		
		private void saveMasterDataToDB(FilesEquivalentBean dataFromWS, IDataContext cntxForSync, IDataContext contextForLookUp)
		{
			try
			{
				string syncDataMsg = "Δεδομένων Η/Σ";
				// The first matching virtual file name, in this order, decides which master-data
				// kind is saved, so one call saves one kind. When none matches, nothing is saved
				// and the title uses the default label.
				if (dataFromWS.ContainsVirtualFile("MDMedicinesData"))
				{
					saveMDMedicinesToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "Φαρμάκων";
				}
				else if (dataFromWS.ContainsVirtualFile("MDMedDiseasesData"))
				{
					saveMDMedDiseasesToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "Ασθενειών";
				}
				else if (dataFromWS.ContainsVirtualFile("MDMedSPCFiltersData"))
				{
					saveMDMedSPCFiltersToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "SPC Φίλτρων Φαρμάκων";
				}
				else if (dataFromWS.ContainsVirtualFile("MDExamSPCFiltersData"))
				{
					saveMDExamSPCFiltersToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "SPC Φίλτρων Εξετάσεων";
				}
				else if (dataFromWS.ContainsVirtualFile("MDICD10Data"))
				{
					saveMDICD10ToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "ICD10";
				}
				else if (dataFromWS.ContainsVirtualFile("MDExaminationsData"))
				{
					saveMDExaminationsToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "Εξετάσεων";
				}
				else if (dataFromWS.ContainsVirtualFile("MDExamPricesData"))
				{
					saveMDExamPricesToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "Τιμών Εξετάσεων";
				}
				else if (dataFromWS.ContainsVirtualFile("MDICPC2Data"))
				{
					saveMDICPC2ToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "ICPC2";
				}
				else if (dataFromWS.ContainsVirtualFile("MDSocialInsuranceEUCountries"))
				{
					saveMDSocosialInsuranceCountriesEUToDB(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "Ασφαλιστικών Φορέων Ε.Ε";
				}
				else if (dataFromWS.ContainsVirtualFile("MDDHPCMessages"))
				{
					saveMDDHPCMessages(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "DHPC Μηνυμάτων";
				}
				else if (dataFromWS.ContainsVirtualFile("MDMedicineInShortage"))
				{
					saveMDMedicinesInShortage(dataFromWS, cntxForSync, contextForLookUp);
					syncDataMsg = "Φαρμάκων σε έλλειψη";
				}else if (dataFromWS.ContainsVirtualFile("MDExaminationCategories"))
				{
					// The examination-categories branch is the only one that receives no lookup
					// context.
					saveMDExaminationCategories(dataFromWS, cntxForSync);
					syncDataMsg = "Κατηγοριών Εξετάσεων";
				}
				string syncUiMsgText = "";
				// When the batch holds MDICPC2Data, the title reports that the master-data sync
				// has completed and RefreshMasterDataInWorkingArea runs. Any other batch reports
				// the label of the kind it saved.
				if (dataFromWS.ContainsVirtualFile("MDICPC2Data"))
				{
					syncUiMsgText = string.Format("easymed v{0}", System.Reflection.Assembly.GetEntryAssembly().GetName().Version) +
																"                    Ο συγχρονισμός των δεδομένων Η/Σ ολοκληρώθηκε στις " + System.DateTime.Now.ToString("t");
					RefreshMasterDataInWorkingArea();
				} else
				{
					syncUiMsgText = string.Format("easymed v{0}", System.Reflection.Assembly.GetEntryAssembly().GetName().Version) +
															"                    Συγχρονισμός " + syncDataMsg + " στις " + System.DateTime.Now.ToString("t");
				}
				
				// The UI is updated only when a main window exists. The master-data indicator is
				// hidden on success here and on failure in the catch.
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					if (System.Windows.Application.Current.MainWindow != null)
					{
						System.Windows.Application.Current.MainWindow.Title = syncUiMsgText;
						QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
						QueueMDVisibility = Visibility.Collapsed;
					}
				});
			}
			catch (Exception ex)
			{
				// The indicator is hidden first, before the contexts are released and the error is
				// reported.
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					if (System.Windows.Application.Current.MainWindow != null)
					{
						QueueMDVisibility = Visibility.Collapsed;
					}
				});
				((EDoctorContext)contextForLookUp).Connection.Dispose();
				if (contextForLookUp != null)
				{
					contextForLookUp.Dispose();
				}
				((EDoctorContext)cntxForSync).Connection.Dispose();
				if (cntxForSync != null)
				{
					cntxForSync.Dispose();
				}
				// preserve old content here before we delete the files
				if (AppConfigManager.moveLeftOvers)
				{
					dataFromWS.createRealFiles(syncDataErrorFolder);
				}
				// The message uses primaryFileName as it is, without adding ".txt".
				string newMessage = "Πρόβλημα με το αρχείο: " + dataFromWS.primaryFileName;
				ExceptionPolicy.HandleException(new ApplicationException(newMessage, ex),
												"UIPolicy");
			}
		}

		#endregion
	}
}
