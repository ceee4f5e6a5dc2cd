/*
 * Drives the e-prescription client through AlvarelWS.runOperation, and AlvarelWS_MyDATA for
 * invoices, against a local service that StandInService starts on a temporary copy of its
 * register. Each test builds an AlvarelWS_CMD with an operation and its data keys, runs it, and
 * reads typed objects or JSON strings out of the reply's wsResponses dictionary. Refusals come
 * back as error objects inside the reply, not as exceptions. All tests share one service and
 * register through the xUnit collection fixture, so saved documents pile up across tests, and
 * tests that change shared records undo them or use a separate patient. The sync tests also read
 * the static queue AppConfigManager.virtualFilesBlockCol.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Model.MyDataApi.GeneratedClassFromXSD.InvoicesDoc;
using Model.MyDataApi.GeneratedClassFromXSD.Response;
using Newtonsoft.Json;
using Obvatia.Parsing;
using Obvatia.Parsing.Model;
using Postman;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonModels;
using Postman.Services;
using Postman.Utils;
using Utilities;
using Utilities.Common.Beans;
using Xunit;
using Xsd = Model.DoctorApi.GeneratedClassFromXSD;
using ReferralExam = Postman.JsonGeneratedClasses.Referrals.Value2;

namespace eDoctor.Tests
{
    /// <summary>
    /// The e-prescription stand-in, started in this process at the address the settings of the
    /// program (EPrescriptionServiceUrl, MyDataServiceUrl in App.config) point at, on a copy of
    /// its register.
    /// </summary>
    public class StandInService : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can stop the running server.
        /// </summary>
        private readonly EPrescriptionService.Server server;
        private readonly string dataFolder;

        public StandInService()
        {
            // A new folder per run, named with a GUID, so each run writes to its own copy of the
            // register and the store.xml shipped beside the tests is never changed.
            dataFolder = Path.Combine(Path.GetTempPath(), "eprescription-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "store.xml"), Path.Combine(dataFolder, "store.xml"));
            // The server listens at the address under the same setting,
            // AlvarelWS.ServiceUrlSetting, that the client reads, so the client reaches it with no
            // other configuration.
            server = new EPrescriptionService.Server(ConfigurationManager.AppSettings[AlvarelWS.ServiceUrlSetting], dataFolder);
            server.Start();
        }

        public void Dispose()
        {
            // The server is disposed first, so its files are no longer in use when the folder is
            // deleted recursively.
            server.Dispose();
            Directory.Delete(dataFolder, true);
        }
    }

    /// <summary>The test classes that call the e-prescription stand-in, which they share.</summary>
    [CollectionDefinition(nameof(StandInService))]
    public class StandInServiceCollection : ICollectionFixture<StandInService>
    {
    }

    /// <summary>
    /// The client of the e-prescription and myDATA services (Postman), through
    /// AlvarelWS.runOperation as the program calls it, against the stand-in service.
    /// </summary>
    [Collection(nameof(StandInService))]
    public class WebServiceTests
    {
        /// <summary>
        /// The insured register patient that most tests use. Tests that need another patient, with
        /// no earlier prescriptions or no insurance, use 20129012345.
        /// </summary>
        private const string Patient = "15057812345";

        /// <summary>
        /// Every command logs in as doctor1; passing another password gives the refused-credentials
        /// cases.
        /// </summary>
        private static AlvarelWS_CMD Command(AlvarelWS_OPERATION operation, string password = "doctor1-password")
        {
            return new AlvarelWS_CMD { ws_docUsername = "doctor1", ws_docPassword = password, wsOperation = operation };
        }

        private static WsResponseToUI Run(AlvarelWS_CMD cmd)
        {
            // Fails the test with the reply's user message when the call reports an error, and
            // otherwise hands back the reply for the caller to read.
            WsResponseToUI response = AlvarelWS.runOperation(cmd);
            Assert.False(response.hasError(), response.getUserMsg());
            return response;
        }

        private static void SelectUnit()
        {
            // Selects unit 7001. A prescription saved afterwards is reported with this unit as its
            // prescribingUnitId, and the test expects this unit to allow prescribing by commercial
            // name.
            AlvarelWS_CMD select = Command(AlvarelWS_OPERATION.GET_LIMITS_AND_UNIT);
            select.data["UnitId"] = "7001";
            Assert.True(((Xsd.SearchUserUnitLimits.SearchUserUnitLimits)Run(select).wsResponses["Limits"]).canPrescribeWithCommercialName);
        }

        private static JSPrescription NewPrescription(string amka)
        {
            // Starts from the JSON template the program loads and clears its fields. It then fills
            // only the barcode sent, the patient and the first medicine line, which is all a save
            // needs here.
            JSPrescription prescription = JsonConvert.DeserializeObject<JSPrescription>(XMLandJsonUtils.LoadJsonDocument(Service.preJsonModel_FilePathName).ToString());
            prescription.ResetFields();
            prescription.preBarcode.value = "0000000000000";
            prescription.patientAMKA.value = amka;
            prescription.meds.value[0].barcodeOfMedLine.value = "2800000000017";
            return prescription;
        }

        private static string SavePrescription(string amka)
        {
            AlvarelWS_CMD save = Command(AlvarelWS_OPERATION.WI_setPrescription);
            save.data["Prescription"] = NewPrescription(amka);
            // The reply holds the saved prescription as a JSON string; its barcode is the one the
            // service issued.
            return JsonConvert.DeserializeObject<JSPrescription>((string)Run(save).wsResponses["prescription"]).preBarcode.value;
        }

        [Fact]
        public void SavedPrescriptionIsFetchedBackByItsBarcode()
        {
            SelectUnit();
            string barcode = SavePrescription(Patient);
            // The service issues its own barcode in place of the one sent.
            Assert.NotEqual("0000000000000", barcode);

            AlvarelWS_CMD fetch = Command(AlvarelWS_OPERATION.GET_PRESCRIPTION_BY_BARCODE);
            fetch.data["preBarcode"] = barcode;
            // Asking for the no-paper consent adds patientConsentForNoPaper to the reply, which
            // the last assertion reads.
            fetch.data["getNoPaperConsent"] = true;
            WsResponseToUI response = Run(fetch);

            JSPrescription fetched = JsonConvert.DeserializeObject<JSPrescription>((string)response.wsResponses["jsonData_GetPrescriptionData"]);
            Assert.Equal(Patient, fetched.patientAMKA.value);
            Assert.Equal("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", fetched.preStatusLabel.value);
            // The doctor's AMKA and the unit come from the login and the unit selected, not from
            // the template.
            Assert.Equal("01017012345", fetched.doctorAMKA.value);
            Assert.Equal("7001", fetched.prescribingUnitId.value);
            Assert.Equal("2800000000017", fetched.meds.value[0].barcodeOfMedLine.value);
            Assert.Equal("1", ((Xsd.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription)response.wsResponses["patientConsentForNoPaper"]).Consent);
        }

        [Fact]
        public void ConsumablesPrescriptionIsFetchedBackWithItsConsumables()
        {
            SelectUnit();
            // Marked and filled as PrescriptionConsumableControl fills the template: each line with its kind and diagnosis.
            JSPrescription prescription = NewPrescription(Patient);
            // preHasConsumables "1" marks the prescription as one for consumables. The first line
            // then becomes a consumable with a quantity, a kind id and a diagnosis id.
            prescription.preHasConsumables.value = "1";
            Value4 line = prescription.meds.value[0];
            line.barcodeOfMedLine.value = "2900000000011";
            line.medQuantity.value = "3";
            line.medConsumableTypeID.value = "1";
            line.medConsumableDiseaseID.value = "E11";
            AlvarelWS_CMD save = Command(AlvarelWS_OPERATION.WI_setPrescription);
            save.data["Prescription"] = prescription;
            AlvarelWS_CMD fetch = Command(AlvarelWS_OPERATION.GET_PRESCRIPTION_BY_BARCODE);
            // The save runs inside the setup of the fetch; the barcode in its reply is the key the
            // fetch uses.
            fetch.data["preBarcode"] = JsonConvert.DeserializeObject<JSPrescription>((string)Run(save).wsResponses["prescription"]).preBarcode.value;

            JSPrescription fetched = JsonConvert.DeserializeObject<JSPrescription>((string)Run(fetch).wsResponses["jsonData_GetPrescriptionData"]);
            Assert.Equal("1", fetched.preHasConsumables.value);
            // The line as ucprescdisplay shows it: the kind by its name in the service's list.
            Value4 consumable = fetched.meds.value.Single();
            // Single shows that the fetch returns exactly the one line saved. HL7ValueConverters
            // turns the kind and diagnosis ids into their labels.
            Assert.Equal(new[] { "2900000000011", "3", "Αναλώσιμα διαβήτη", "E11" }, new[] { consumable.barcodeOfMedLine.value, consumable.medQuantity.value,
                HL7ValueConverters.getConsumableGroupLabel(consumable.medConsumableTypeID.value), HL7ValueConverters.getConsumableDiseaseLabel(consumable.medConsumableDiseaseID.value) });
        }

        [Fact]
        public void SavedPrescriptionIsPrintedToAPdf()
        {
            SelectUnit();
            // As UCPrescriptionHL7 prints the doctor's own prescription; the reply's file is what DisplayPdf shows.
            AlvarelWS_CMD print = Command(AlvarelWS_OPERATION.PRINT);
            // printType picks the kind of document, and number is the barcode of the prescription
            // just saved.
            print.data["printType"] = "PrintPrescription";
            print.data["number"] = SavePrescription(Patient);
            // The reply's filename is a PDF on disk. PdfReader opening it and counting one page
            // shows the file is complete.
            Assert.Equal(1, new iTextSharp.text.pdf.PdfReader((string)Run(print).wsResponses["filename"]).NumberOfPages);
        }

        [Fact]
        public void DoctorsUnitsAreListedOneIsSelectedAndAnotherDoctorsUnitIsRefused()
        {
            // As the working area lists the units to choose from and then selects the one chosen.
            List<eDoctor.Entities.PrescribingUnit> units = eDoctor.Common.ConvertersFromModelToUIClass.convertToDoctorsPrescribingUnits(
                (Xsd.SearchDoctorsPrescribingUnits.SearchDoctorsPrescribingUnits)Run(Command(AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS)).wsResponses["DoctorsPrescribingUnits"]);
            // Each unit's display text is its name and type joined by " - ", in the order the
            // service lists them.
            Assert.Equal(new[] { "ΙΔΙΩΤΙΚΟ ΙΑΤΡΕΙΟ ΑΘΗΝΑΣ - Ιατρείο", "ΚΕΝΤΡΟ ΥΓΕΙΑΣ ΠΕΙΡΑΙΑ - Κέντρο Υγείας" }, units.Select(u => u.getHtmlSiteEquivalentText()));

            AlvarelWS_CMD change = Command(AlvarelWS_OPERATION.GET_LIMITS_AND_UNIT);
            // Switching to the second listed unit succeeds, and its limits do not allow
            // prescribing by commercial name, unlike 7001.
            change.data["UnitId"] = units[1].id;
            Assert.False(((Xsd.SearchUserUnitLimits.SearchUserUnitLimits)Run(change).wsResponses["Limits"]).canPrescribeWithCommercialName);

            // Unit 7003 is not one of this doctor's units. The refusal is a 404 and names the unit
            // id as the erroneous entity.
            change.data["UnitId"] = "7003";
            WsResponseToUI refused = AlvarelWS.runOperation(change);
            Assert.Equal(404, (int)((IncorrectWSResponseErrorObj)refused.getError()).getApiErrorCode());
            Assert.Equal("7003", refused.IdentifierForErroneousEntity);
        }

        [Fact]
        public void CallLoggerWritesEachCallToTheTraceWhileOn()
        {
            // The trace file may not exist yet, so a missing file counts as no calls. Only lines
            // marked " [Call] " are counted, against the count taken before the call.
            string trace = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trace.log");
            Func<List<string>> calls = () => File.Exists(trace) ? File.ReadAllLines(trace).Where(l => l.Contains(" [Call] ")).ToList() : new List<string>();
            int before = calls().Count;
            // A wrong password makes the call fail, so the logged line must carry the error as
            // well.
            AlvarelWS_CMD refused = Command(AlvarelWS_OPERATION.GET_LIMITS_AND_UNIT, "wrong-password");
            refused.data["UnitId"] = "7001";
            // ToggleLog flips shared logging state. The second call in finally switches it back
            // off even if the call throws, so the other tests run with logging off.
            AppConfigManager.ToggleLog();
            try
            {
                AlvarelWS.runOperation(refused);
            }
            finally
            {
                AppConfigManager.ToggleLog();
            }
            // Exactly one new line appears; it names the operation and the service address and
            // then the error.
            Assert.Contains("GET_LIMITS_AND_UNIT " + ConfigurationManager.AppSettings[AlvarelWS.ServiceUrlSetting] + " error: ", Assert.Single(calls().Skip(before)));

            // Off, as the program starts: no line.
            SelectUnit();
            // With logging off again, the successful SelectUnit adds no line, so the count stays
            // at one more than before.
            Assert.Equal(before + 1, calls().Count);
        }

        [Fact]
        public void SavedReferralIsFetchedBackForEditWithThePatientsExamLimits()
        {
            SelectUnit();
            // Only the barcode field, the patient and the case are filled. The barcode field is
            // left empty so the service issues one.
            JSReferral referral = new JSReferral
            {
                referralBarcode = new Postman.JsonGeneratedClasses.JSField(),
                patientAMKA = new Postman.JsonGeneratedClasses.JSField { value = Patient },
                referralCase = new Postman.JsonGeneratedClasses.JSField { value = "Έλεγχος" }
            };
            // Saving temporarily leaves the referral provisional, which its status label shows.
            AlvarelWS_CMD save = Command(AlvarelWS_OPERATION.WI_setReferral_Temporarily);
            save.data["Referral"] = referral;
            JSReferral saved = JsonConvert.DeserializeObject<JSReferral>((string)Run(save).wsResponses["referral"]);
            Assert.Equal("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ", saved.refStatusLabel.value);

            AlvarelWS_CMD fetch = Command(AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE_FOR_EDIT);
            fetch.data["refBarcode"] = saved.referralBarcode.value;
            // requestExamResults adds examLimits and examResults to the reply.
            fetch.data["requestExamResults"] = true;
            WsResponseToUI response = Run(fetch);

            Assert.Equal("Έλεγχος", JsonConvert.DeserializeObject<JSReferral>((string)response.wsResponses["jsonData_GetReferralData"]).referralCase.value);
            Xsd.SearchInsurancePersonExamsLimit.CollectionItem limit = ((Xsd.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit)response.wsResponses["examLimits"]).item.Single();
            // The patient's limit and usage for the exam come from the register: 12 allowed and 3
            // used.
            Assert.Equal("12", limit.limit);
            Assert.Equal("3", limit.actual);
            // Exam results come as a list of pages; the single page here has no contents.
            Assert.Empty(((List<Xsd.SearchExaminationResults.SearchExaminationResults>)response.wsResponses["examResults"]).Single().contents);
        }

        [Fact]
        public void ReferralSearchNamesTheExaminationCategoryOfEachReferral()
        {
            SelectUnit();
            JSReferral referral = new JSReferral
            {
                referralBarcode = new Postman.JsonGeneratedClasses.JSField(),
                patientAMKA = new Postman.JsonGeneratedClasses.JSField { value = Patient },
                categoryExamId = new Postman.JsonGeneratedClasses.JSField { value = "1" }
            };
            // categoryExamId "1" is the category whose name the search reply must give.
            AlvarelWS_CMD save = Command(AlvarelWS_OPERATION.WI_setReferral);
            save.data["Referral"] = referral;
            string barcode = JsonConvert.DeserializeObject<JSReferral>((string)Run(save).wsResponses["referral"]).referralBarcode.value;

            // As the visit tab lists the patient's referrals issued since the visit's start (VisitControl.LoadDocuments).
            AlvarelWS_CMD search = Command(AlvarelWS_OPERATION.FETCH_REFERRALS_INFO);
            search.data["amka"] = Patient;
            // The search starts today, so only referrals issued today are returned. Single picks
            // the saved one by barcode because other tests may have saved referrals for the same
            // patient.
            search.data["fromDate"] = DateTime.Today.ToString("yyyy-MM-dd");
            eDoctor.Entities.ReferralSummary found = eDoctor.Common.ConvertersFromModelToUIClass.convertToReferralSummaries((List<Xsd.SearchReferrals.SearchReferrals>)Run(search).wsResponses["Referrals"])
                .Single(s => s.referralNum == barcode);

            Assert.Equal(new[] { "ΑΙΜΑΤΟΛΟΓΙΚΕΣ", "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ", Patient }, new[] { found.examsCategory, found.Status, found.AMKA });
        }

        [Fact]
        public void SearchFindsEverySavedPrescriptionOfThePatientAcrossPages()
        {
            SelectUnit();
            const string other = "20129012345";
            // 23 prescriptions for a patient that no other test in this class saves for, so the
            // search must return exactly these.
            List<string> saved = Enumerable.Range(0, 23).Select(i => SavePrescription(other)).ToList();

            AlvarelWS_CMD search = Command(AlvarelWS_OPERATION.FETCH_PRESCRIPTIONS_INFO);
            search.data["amka"] = other;
            List<Xsd.SearchPrescriptions.SearchPrescriptions> pages = (List<Xsd.SearchPrescriptions.SearchPrescriptions>)Run(search).wsResponses["Prescriptions"];

            // The 23 items span two pages. The pages keep the order of saving, so their flattened
            // barcodes equal the saved list.
            Assert.Equal(2, pages.Count);
            Assert.Equal(saved, pages.SelectMany(p => p.contents).Select(i => i.barcode));
            Assert.All(pages.SelectMany(p => p.contents), i => Assert.Equal(other, i.patientInfo.amka));
        }

        [Fact]
        public void BrokenRuleComesWithItsOverrideReasonsAndAJustifiedResendIsIssued()
        {
            SelectUnit();
            JSPrescription prescription = NewPrescription(Patient);
            // The patient of the register is allergic to this medicine.
            prescription.meds.value[0].barcodeOfMedLine.value = "2800000000024";
            // The template's exception entry is kept aside and removed, so the first save carries
            // no justification and is refused.
            Value8 justification = prescription.meds.value[0].medsExceptionsInfo.value[0];
            prescription.meds.value[0].medsExceptionsInfo.value.Clear();
            AlvarelWS_CMD save = Command(AlvarelWS_OPERATION.WI_setPrescription);
            save.data["Prescription"] = prescription;

            WsResponseToUI refused = AlvarelWS.runOperation(save);
            // The refusal lists one violation: its type is ALLERGY, and its line number is the
            // barcode of the medicine.
            ViolationDetail violation = ((IncorrectWSResponseErrorObj)refused.getError()).getViolationDetails().Single();
            Assert.Equal("ALLERGY", violation.overrideTypeID);
            Assert.Equal("2800000000024", violation.LineNumber);
            // The refusal reply also carries the override types; the one matching the violation
            // offers two reasons.
            Xsd.SearchOverrideTypes.PageItem overrideType = ((List<Xsd.SearchOverrideTypes.PageItem>)refused.wsResponses["Overrides"]).Single(o => o.id == violation.overrideTypeID);
            Assert.Equal(2, overrideType.reasons.Count);

            // The kept entry is filled with the violation's type, the first reason and acceptance
            // "1", and is put back. The same command is then sent again and issued.
            justification.medExceptionJustificationId.value = violation.overrideTypeID;
            justification.medExceptionOverrideReasonId.value = overrideType.reasons[0].id;
            justification.medExceptionIsAccepted.value = "1";
            prescription.meds.value[0].medsExceptionsInfo.value.Add(justification);
            Assert.Equal("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", JsonConvert.DeserializeObject<JSPrescription>((string)Run(save).wsResponses["prescription"]).preStatusLabel.value);
        }

        [Fact]
        public void CancellingTwiceIsRefusedAndTheRefusalReachesTheScreen()
        {
            SelectUnit();
            AlvarelWS_CMD cancel = Command(AlvarelWS_OPERATION.CANCEL_PRESCRIPTION_HL7);
            // The key of the cancel is the barcode of a prescription saved just before.
            cancel.data["PrescriptionId"] = SavePrescription(Patient);
            Assert.Equal("ΑΚΥΡΩΜΕΝΗ", JsonConvert.DeserializeObject<JSPrescription>((string)Run(cancel).wsResponses["prescription"]).preStatusLabel.value);

            // Cancelling the already cancelled prescription is refused with 409, and the reply
            // names its barcode as the erroneous entity for the screen to show.
            WsResponseToUI again = AlvarelWS.runOperation(cancel);
            Assert.True(again.hasError());
            Assert.Equal(409, (int)((IncorrectWSResponseErrorObj)again.getError()).getApiErrorCode());
            Assert.Equal(cancel.data["PrescriptionId"], again.IdentifierForErroneousEntity);
        }

        [Fact]
        public void BadCredentialsAreRefusedIntoTheReply()
        {
            // A wrong password gives a 401 with its user message, and the reply has no response
            // entries.
            WsResponseToUI response = AlvarelWS.runOperation(Command(AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS, "wrong"));

            Assert.True(response.hasError());
            IncorrectWSResponseErrorObj error = Assert.IsType<IncorrectWSResponseErrorObj>(response.getError());
            Assert.Equal(401, (int)error.getApiErrorCode());
            Assert.Equal("Λανθασμένο όνομα χρήστη ή κωδικός πρόσβασης.", response.getUserMsg());
            Assert.Empty(response.wsResponses);
        }

        [Fact]
        public void AnOperationTheServiceDoesNotCarryOutIsAnErrorNotAnException()
        {
            // The program names WI_getDoctorRating (Utils' progress messages); the client does not carry it out.
            WsResponseToUI response = AlvarelWS.runOperation(Command(AlvarelWS_OPERATION.WI_getDoctorRating));

            // runOperation turns an operation it does not carry out into an APPI_CASE0 error whose
            // message names the operation.
            Assert.Equal(APPI_ERROR_CODES.APPI_CASE0, ((IncorrectWSResponseErrorObj)response.getError()).getApiErrorCode());
            Assert.Contains("WI_getDoctorRating", response.getUserMsg());
        }

        [Fact]
        public void ActiveVisitComesWithItsPatientStepsAndReferences()
        {
            AlvarelWS_CMD cmd = Command(AlvarelWS_OPERATION.GET_ACTIVE_VISIT);
            cmd.data["UnitId"] = "7001";
            // Unit 7001 has an active visit in the register. The reply holds the visit as JSON,
            // the patient, two treatment steps and a no-paper consent of "0".
            Dictionary<string, object> reply = Run(cmd).wsResponses;

            Assert.Contains("70010001", (string)reply["visit"]);
            Assert.Equal(Patient, ((SearchPatientInfo)reply["patient"]).amka);
            Assert.Equal(new[] { "S1", "S2" }, ((Xsd.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol)reply["TreatmentProtocolSteps"]).item.Select(s => s.visitPastId));
            Assert.Equal("0", ((Xsd.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres)reply["patientConsentForNoPaperRef"]).Consent);

            cmd.data["UnitId"] = "7002";
            // Unit 7002 has no active visit. The visit JSON deserializes to null and the patient
            // entry is null, while the references list is present but empty.
            reply = Run(cmd).wsResponses;
            Assert.Null(JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)reply["visit"]));
            Assert.Null(reply["patient"]);
            Assert.Empty((List<Xsd.SearchReferenceOfAnotherDoctor.SearchReferenceOfAnotherDoctor>)reply["ReferencesOfAnotherDoctor"]);
        }

        [Fact]
        public void VisitIsFetchedByItsNumberAndAnUnknownNumberIsRefused()
        {
            // As the patient's record asks for a visit of its list (PatientRecordViewModel.ShowVisitCommand).
            AlvarelWS_CMD fetch = Command(AlvarelWS_OPERATION.GET_VISIT_BY_BARCODE);
            fetch.data["VisitId"] = "70010001";
            // Unlike the active-visit reply, this reply holds a JSVisit object, not a JSON string.
            Postman.JsonGeneratedClasses.Visits.JSVisit visit = (Postman.JsonGeneratedClasses.Visits.JSVisit)Run(fetch).wsResponses["jsvisit"];
            // The start time is a yyyyMMddHHmmss string.
            Assert.Equal(new[] { Patient, "Επανεκτίμηση", "20240610100000" }, new[] { visit.patientAMKA.value, visit.visitCause.value, visit.visitStartDateTime.value });

            // An unknown visit number is refused with 404 and is named as the erroneous entity.
            fetch.data["VisitId"] = "70019999";
            WsResponseToUI refused = AlvarelWS.runOperation(fetch);
            Assert.Equal(404, (int)((IncorrectWSResponseErrorObj)refused.getError()).getApiErrorCode());
            Assert.Equal("70019999", refused.IdentifierForErroneousEntity);
        }

        [Fact]
        public void RepeatedProtocolStepIsAddedToTheActiveVisitAndADeactivatedProtocolIsNoLongerListed()
        {
            // Repeating step ST1 of protocol TP1 for the patient returns that step's group of
            // active substances.
            AlvarelWS_CMD repeat = Command(AlvarelWS_OPERATION.ENARXI_VIMATOS_ANTIMETOPISIS_ASTHENI);
            repeat.data["trProtocolId"] = "TP1";
            repeat.data["trProtocolStepId"] = "ST1";
            repeat.data["amka"] = Patient;
            Xsd.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient substances =
                (Xsd.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient)Run(repeat).wsResponses["groupOfActiveSubstances"];
            Assert.Equal("METFORMIN", substances.groups.Single().protocolGroupSubstances.Single().description);

            AlvarelWS_CMD active = Command(AlvarelWS_OPERATION.GET_ACTIVE_VISIT);
            active.data["UnitId"] = "7001";
            Xsd.GetVisitStepsTreatmentProtocol.CollectionItem[] steps = ((Xsd.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol)Run(active).wsResponses["TreatmentProtocolSteps"]).item;
            // The repeated step is added to the active visit as S3, with step ST1 and substance
            // 51.
            Assert.Equal(new[] { "S1", "S2", "S3" }, steps.Select(s => s.visitPastId));
            Assert.Equal(new[] { "ST1", "51" }, new[] { steps[2].step.id, steps[2].activeSubstance.id });
            // Deleted again from the visit, which is left as the register holds it.
            AlvarelWS_CMD delete = Command(AlvarelWS_OPERATION.DELETE_VISIT_STEP);
            // S3 is deleted so the active visit again holds only S1 and S2.
            // ActiveVisitComesWithItsPatientStepsAndReferences expects those two whichever test
            // runs first.
            delete.data["visitId"] = "70010001";
            delete.data["stepId"] = "S3";
            Run(delete);

            // The other patient does not follow TP1, so the same repeat is refused.
            repeat.data["amka"] = "20129012345";
            Assert.True(AlvarelWS.runOperation(repeat).hasError());

            AlvarelWS_CMD list = Command(AlvarelWS_OPERATION.WI_getTreatmentProtocols);
            list.data["amka"] = Patient;
            Assert.Equal("TP1", ((Xsd.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.GetUsedTreatmentProtocolsAndDiagnosisByDoctor)Run(list).wsResponses["TreatmentProtocols"]).item.Single().treatmentProtocol.id);
            AlvarelWS_CMD deactivate = Command(AlvarelWS_OPERATION.DEACTIVATE_TREATMENT_PROTOCOLS);
            deactivate.data["amka"] = Patient;
            deactivate.data["trProtocolId"] = "TP1";
            // Deactivating TP1 removes it from the doctor's list of protocols for this patient.
            Run(deactivate);
            // The list may come back with no item array at all, so null counts as empty.
            Assert.Empty(((Xsd.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.GetUsedTreatmentProtocolsAndDiagnosisByDoctor)Run(list).wsResponses["TreatmentProtocols"]).item ?? new List<Xsd.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem>());
        }

        [Fact]
        public void InvoiceIsMarkedOrRefusedByTheInvoiceService()
        {
            // A consistent invoice (net 50, VAT 0, gross 50) is accepted.
            WsResponseToUI_MyDATA sent = AlvarelWS_MyDATA.runOperation(Invoice("A1", 50m, 50m));
            Assert.False(sent.hasError(), sent.getUserMsg());
            ResponseType response = ((ResponseDoc)sent.wsResponses["requestedDoc"]).response.Single();
            // The reply's second item is a positive number, and the third is a path to the stored
            // invoice.
            Assert.True((long)response.Items[1] > 0);
            Assert.Contains("/mydata/invoices/", (string)response.Items[2]);

            // Gross 60 against net 50 with VAT 0 does not add up. The refusal has the
            // invoice-service error type, and its message names the total value.
            WsResponseToUI_MyDATA wrongTotal = AlvarelWS_MyDATA.runOperation(Invoice("A2", 50m, 60m));
            Assert.IsType<IncorrectWSResponseErrorObj_MyDATA>(wrongTotal.getError());
            Assert.Contains("συνολική αξία", wrongTotal.getUserMsg());
        }

        /// <summary>
        /// Builds a send command for one invoice of series A, numbered aa, issued today with VAT 0.
        /// ServiceClient.WriteXml turns the document into the XML body.
        /// </summary>
        private static AlvarelWS_CMD_MyDATA Invoice(string aa, decimal net, decimal gross)
        {
            InvoicesDoc doc = new InvoicesDoc
            {
                invoice = new[]
                {
                    new AadeBookInvoiceType
                    {
                        issuer = new PartyType { vatNumber = "123456789", country = CountryType.GR, branch = 0 },
                        invoiceHeader = new InvoiceHeaderType { series = "A", aa = aa, issueDate = DateTime.Today, invoiceType = InvoiceType.Item11_2, currency = CurrencyType.EUR, currencySpecified = true },
                        invoiceSummary = new InvoiceSummaryType { totalNetValue = net, totalVatAmount = 0m, totalGrossValue = gross }
                    }
                }
            };
            AlvarelWS_CMD_MyDATA cmd = new AlvarelWS_CMD_MyDATA { ws_docAadeUserID = "doctor1-mydata", ws_docSubscriptionKey = "doctor1-subscription-key", wsOperation = AlvarelWS_OPERATION.WS_OPERATION_MYDATA_SEND_INVOICE_OBJ };
            cmd.data["body"] = ServiceClient.WriteXml(doc);
            return cmd;
        }

        [Fact]
        public void PatientsBiometricValuesAreChangedAndReadBackWithTheCatalogue()
        {
            AlvarelWS_CMD set = Command(AlvarelWS_OPERATION.WI_setBiometrics);
            set.data["amka"] = Patient;
            // Item 1 is set to 82 and item 2 to 171; item 2 is then sent again with an empty
            // value.
            set.data["body"] = eDoctor.Common.ConvertersFromModelToUIClass.convertBiometricItemsToXML(new List<eDoctor.Entities.BiometricItem>
            {
                new eDoctor.Entities.BiometricItem { ID = "1", biovalue = "82" }, new eDoctor.Entities.BiometricItem { ID = "2", biovalue = "171" }
            });
            Run(set);
            set.data["body"] = eDoctor.Common.ConvertersFromModelToUIClass.convertBiometricItemsToXML(new List<eDoctor.Entities.BiometricItem> { new eDoctor.Entities.BiometricItem { ID = "2", biovalue = "" } });
            Run(set);

            AlvarelWS_CMD get = Command(AlvarelWS_OPERATION.WI_getBiometrics);
            get.data["amka"] = Patient;
            WsResponseToUI reply = Run(get);
            // The catalogue lists three biometric kinds, while the patient keeps only item 1, so
            // sending an empty value removes an item.
            Assert.Equal(3, ((Xsd.SearchBiometricData.SearchBiometricData)reply.wsResponses["BiometricData"]).contents.Count);
            eDoctor.Entities.BiometricItem weight = Assert.Single(eDoctor.Common.ConvertersFromModelToUIClass.convertToBiometricItems((Xsd.GetPatientBiovalues.GetPatientBiovalues)reply.wsResponses["patientBiometrics"]));
            // The converted item carries its value, the unit kg and an insert date.
            Assert.Equal(new[] { "1", "82", "kg" }, new[] { weight.ID, weight.biovalue, weight.unit });
            Assert.NotNull(weight.InsertDate);
        }

        [Fact]
        public void EuropeanCardPatientIsEnteredOnceAndTheirDetailsChanged()
        {
            eDoctor.Entities.PatientInfo patient = new eDoctor.Entities.PatientInfo
            {
                AMKA = "DE000000000000000042", FirstName = "ANNA", LastName = "SCHMIDT", BirthDate = new DateTime(1985, 3, 2),
                Sex = new Xsd.SearchGenders.ListItem { id = "2" }, Country = new Xsd.SearchCountries.PageItem { Id = "2" }, City = "BERLIN",
                euPpa = true, euSocialInsurance = "AOK", euRegistryNo = "80276", euCardExpiration = new DateTime(2030, 1, 31)
            };
            AlvarelWS_CMD create = Command(AlvarelWS_OPERATION.WI_createPatient);
            // The first create succeeds; sending the same create again is refused, so a patient is
            // entered only once.
            create.data["body"] = eDoctor.Common.ConvertersFromModelToUIClass.convertPatientInfoToXML(patient);
            Run(create);
            Assert.True(AlvarelWS.runOperation(create).hasError());

            patient.City = "ΑΘΗΝΑ";
            AlvarelWS_CMD update = Command(AlvarelWS_OPERATION.WI_updatePatient);
            update.data["amka"] = patient.AMKA;
            // Editing uses its own converter and the AMKA as the key; only the city differs from
            // what was created.
            update.data["body"] = eDoctor.Common.ConvertersFromModelToUIClass.convertPatientInfoForEditToXML(patient);
            Run(update);

            AlvarelWS_CMD get = Command(AlvarelWS_OPERATION.WI_getPatient);
            get.data["amka"] = patient.AMKA;
            eDoctor.Entities.PatientInfo stored = eDoctor.Common.ConvertersFromModelToUIClass.convertToPatientInfo((SearchPatientInfo)Run(get).wsResponses["patient"]);
            // The stored record keeps the unchanged surname, EU registry number and card expiry
            // along with the new city.
            Assert.Equal(new[] { "SCHMIDT", "ΑΘΗΝΑ", "80276" }, new[] { stored.LastName, stored.City, stored.euRegistryNo });
            Assert.Equal(new DateTime(2030, 1, 31), stored.euCardExpiration);
        }

        [Fact]
        public void NewReferenceIsFoundByAnotherDoctorByItsNumber()
        {
            WsResponseToUI data = Run(Command(AlvarelWS_OPERATION.WI_getRelocationData));
            // The reference-doctor categories come in pages, two items in all.
            Assert.Equal(2, ((List<Xsd.SearchCategoriesOfReferenceDoctors.SearchCategoriesOfReferenceDoctors>)data.wsResponses["CategoriesOfReferenceDoctors"]).Sum(page => page.contents.Count));

            // The reference starts from the program's JSON template, with only the patient and the
            // diagnosis filled.
            Postman.JsonGeneratedClasses.References.JSReference reference = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.References.JSReference>(XMLandJsonUtils.LoadJsonDocument(Service.referenceJsonModel_FilePathName).ToString());
            reference.patientAMKA.value = Patient;
            reference.referenceCustomDiagnosis.value = "Δύσπνοια";
            AlvarelWS_CMD relocate = Command(AlvarelWS_OPERATION.WI_relocate);
            relocate.data["Reference"] = reference;
            // The reply is a JSON string whose barcode field holds the number the service issued.
            string number = (string)Newtonsoft.Json.Linq.JObject.Parse((string)Run(relocate).wsResponses["reference"])["barcode"];

            // A second doctor, logged in with their own credentials, finds the reference by its
            // number and the patient.
            AlvarelWS_CMD find = new AlvarelWS_CMD { ws_docUsername = "doctor2", ws_docPassword = "doctor2-password", wsOperation = AlvarelWS_OPERATION.WI_getRelocationData_Barcode };
            find.data["barcode"] = number;
            find.data["amka"] = Patient;
            Postman.JsonGeneratedClasses.References.JSReference found = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.References.JSReference>((string)Run(find).wsResponses["reference"]);
            Assert.Equal("Δύσπνοια", found.referenceCustomDiagnosis.value);
        }

        // The next tests build the commands that the screens build (VisitControl, DispenseReferralControl,
        // InsertExaminationResultsWindow, AddPatientIntoleranceWindow, PrescMedicineUC, CompleteReferenceWindow);
        // the screens themselves are WPF and do not run here.
        [Fact]
        public void VisitClosedChargedCountsInTheQuotaOfVisitsWithoutCharge()
        {
            // Unit 7002 is selected and then named again in the create, so the visit opens under
            // it.
            AlvarelWS_CMD unit = Command(AlvarelWS_OPERATION.GET_LIMITS_AND_UNIT);
            unit.data["UnitId"] = "7002";
            Run(unit);
            AlvarelWS_CMD open = Command(AlvarelWS_OPERATION.WI_createVisit);
            open.data["amka"] = Patient;
            open.data["insuranceId"] = "1";
            open.data["UnitId"] = "7002";
            // The barcode of the new visit is the key of both the quota request and the close.
            string visit = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)Run(open).wsResponses["visit"]).visitBarcode.value;
            AlvarelWS_CMD quota = Command(AlvarelWS_OPERATION.WI_getFreeVisitsLimit);
            quota.data["VisitId"] = visit;
            Func<eDoctor.Entities.VisitQuota> Quota = () => eDoctor.Common.ConvertersFromModelToUIClass.convertToVisitQuota((Xsd.GetVisitLimitWithoutCharge.GetVisitLimitWithoutCharge)Run(quota).wsResponses["visitQuota"]);
            eDoctor.Entities.VisitQuota before = Quota();
            // Before the close the visit is payable, and the quota allows 200 visits.
            Assert.True(before.payable);
            Assert.Equal(200, before.maxVisits);

            AlvarelWS_CMD close = Command(AlvarelWS_OPERATION.WI_closeVisit);
            close.data["VisitId"] = visit;
            // xreosimi "true" closes the visit as charged.
            close.data["xreosimi"] = "true";
            Assert.Equal("completed", JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)Run(close).wsResponses["visit"]).visitStatusCode.value);
            // After the charged close, currentVisits is one higher than before.
            Assert.Equal(before.currentVisits + 1, Quota().currentVisits);
        }

        [Fact]
        public void ExecutedReferralTakesTheResultsOfItsExaminationsIndicators()
        {
            SelectUnit();
            JSReferral referral = new JSReferral
            {
                referralBarcode = new Postman.JsonGeneratedClasses.JSField(),
                patientAMKA = new Postman.JsonGeneratedClasses.JSField { value = Patient },
                exams = new Postman.JsonGeneratedClasses.JSList<ReferralExam> { value = { new ReferralExam { examinationId = new Postman.JsonGeneratedClasses.JSField { value = "1101" }, examPerfomerDoctorAMKA = new Postman.JsonGeneratedClasses.JSField { value = "" } },
                    new ReferralExam { examinationId = new Postman.JsonGeneratedClasses.JSField { value = "1102" }, examPerfomerDoctorAMKA = new Postman.JsonGeneratedClasses.JSField { value = "" } } } }
            };
            AlvarelWS_CMD save = Command(AlvarelWS_OPERATION.WI_setReferral);
            save.data["Referral"] = referral;
            string barcode = JsonConvert.DeserializeObject<JSReferral>((string)Run(save).wsResponses["referral"]).referralBarcode.value;
            AlvarelWS_CMD find = Command(AlvarelWS_OPERATION.WI_getReferralDataInitial_Barcode);
            find.data["refBarcode"] = barcode;
            // The initial fetch reports the new referral as published within the last month.
            Assert.True(JsonConvert.DeserializeObject<JSReferral>((string)Run(find).wsResponses["referral"]).PublishedInLastMonth());
            AlvarelWS_CMD execute = Command(AlvarelWS_OPERATION.WI_completeReferral);
            execute.data["refBarcode"] = barcode;
            JSReferral executed = JsonConvert.DeserializeObject<JSReferral>((string)Run(execute).wsResponses["referral"]);
            Assert.Equal("ΕΚΤΕΛΕΣΜΕΝΟ", executed.refStatusLabel.value);
            // Completion sets each exam's performer to the logged-in doctor's AMKA, the same AMKA
            // fetched prescriptions report.
            Assert.All(executed.exams.value, exam => Assert.Equal("01017012345", exam.examPerfomerDoctorAMKA.value));

            // The examinations' indicators, in their order, as InsertExaminationResultsWindow asks for them.
            AlvarelWS_CMD keys = Command(AlvarelWS_OPERATION.WI_getReferralResultsKeysData);
            keys.data["refBarcode"] = barcode;
            // The exam ids are sent comma-separated, and one relations entry comes back for each
            // id, in that order.
            keys.data["examIds"] = "1101,1102";
            List<Xsd.SearchExamIndicatorRelations.SearchExamIndicatorRelations> relations = (List<Xsd.SearchExamIndicatorRelations.SearchExamIndicatorRelations>)Run(keys).wsResponses["ExamIndicatorRelations"];
            Assert.Equal(2, relations.Count);
            List<Xsd.SearchExamIndicatorRelations.PageItem> indicators = relations[0].contents;
            // The first exam has three indicators, each with a unit and a normal range; the second
            // adds a fourth description.
            Assert.Equal(new[] { "g/dL", "10^3/μL", "10^3/μL" }, indicators.Select(i => i.examIndicator.unitOfMeasure));
            Assert.Equal(new[] { "12", "16" }, new[] { indicators[0].examIndicator.valueFrom, indicators[0].examIndicator.valueTo });
            Assert.Equal(new[] { "Αιμοσφαιρίνη (HGB)", "Λευκά αιμοσφαίρια (WBC)", "Αιμοπετάλια (PLT)", "Ταχύτητα καθίζησης ερυθρών (ΤΚΕ) 1ης ώρας" },
                relations.SelectMany(r => r.contents).Select(i => i.examIndicator.description));

            // A result for each indicator of both, one row each as InsertExaminationResultsWindow builds them.
            AlvarelWS_CMD results = Command(AlvarelWS_OPERATION.WI_setReferralResultsData);
            results.data["refBarcode"] = barcode;
            // One result row per indicator. The index i pairs each exam id with its own relations
            // entry, and every result is 13.5.
            results.data["body"] = eDoctor.Common.ConvertersFromModelToUIClass.convertExaminationResultsToXML(new[] { "1101", "1102" }.SelectMany((exam, i) => relations[i].contents.Select(indicator =>
            {
                eDoctor.Entities.ReferralExaminationResult row = new eDoctor.Entities.ReferralExaminationResult { PrescribedExaminationID = exam };
                row.ExamIndicatorsList.Add(new eDoctor.Entities.ExamIndicatorResult { WSItem = indicator, WSResultItem = new Xsd.SearchExaminationResults.PageItem { valueFrom = "13.5", valueTo = "", comments = "" }, resultDate = DateTime.Now });
                return row;
            })).ToList());
            List<Xsd.SearchExaminationResults.PageItem> stored = ((List<Xsd.SearchExaminationResults.SearchExaminationResults>)Run(results).wsResponses["ExaminationResults"]).Single().contents;
            // The stored results follow the indicators' order, and each carries the id of its
            // exam.
            Assert.Equal(relations.SelectMany(r => r.contents).Select(i => i.id), stored.Select(r => r.examIndicatorRelationId));
            Assert.Equal(new[] { "1101", "1101", "1101", "1102" }, stored.Select(r => r.examinationPrescribedId));
            Assert.All(stored, r => Assert.Equal("13.5", r.valueFrom));
            // The stored rows carry the indicators' upper normal values, 400 and 20.
            Assert.Equal(new[] { "400", "20" }, new[] { stored[2].normalValueTo, stored[3].normalValueTo });
        }

        [Fact]
        public void AllergyToASubstanceIsAddedWithItsReaction()
        {
            Run(Command(AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS));
            eDoctor.Entities.AllergyIntoleranceItem allergy = new eDoctor.Entities.AllergyIntoleranceItem
            {
                MDActiveSubstance = new eDoctor.Model.MDActiveSubstance { ID = 51 }, MDAllergyType = AlvarelWS.getAllergiesTypes()[0], comment = "Εξάνθημα", allergyReactionFreeText = ""
            };
            // The first reaction the client lists is attached with empty free text.
            Xsd.SearchAllergiesReactions.PageItem reaction = AlvarelWS.getAllergiesReactions()[0];
            allergy.AllergyReactions.Add(new eDoctor.Entities.AllergyReactionItem { MDAllergyReaction = reaction, FreeText = "" });
            AlvarelWS_CMD add = Command(AlvarelWS_OPERATION.ALVAREL_PATIENT_ALLERGIES_UPDATE);
            add.data["amka"] = Patient;
            add.data["body"] = eDoctor.Common.ConvertersFromModelToUIClass.convertEditAllergyItemToXML(allergy);

            // The reply lists all of the patient's allergies; the new one is last.
            Xsd.GetPatientAllergies.CollectionItem added = ((Xsd.GetPatientAllergies.GetPatientAllergies)Run(add).wsResponses["patientAllergies"]).item.Last();
            Assert.Equal(new[] { "51", "ALLERGY", "Εξάνθημα" }, new[] { added.activeSubstanceId, added.allergyType, added.comment });
            Assert.Equal(reaction.id, added.patientAllergyReactions.Single().allergyReaction.id);
        }

        [Fact]
        public void DhpcNoticeIsAcknowledged()
        {
            AlvarelWS_CMD confirm = Command(AlvarelWS_OPERATION.WI_confirmDHPCMessages);
            // Acknowledges notice id 1; the check is only that the call succeeds.
            confirm.data["body"] = eDoctor.Common.ConvertersFromModelToUIClass.convertToDHPCUpdateReadStatusXML(new List<string> { "1" });
            Run(confirm);
        }

        [Fact]
        public void AnotherDoctorsReferenceIsFoundByItsNumberAndAnswered()
        {
            AlvarelWS_CMD find = Command(AlvarelWS_OPERATION.WI_getRelocationData_Barcode);
            // R1 is a reference of another doctor in the register.
            find.data["barcode"] = "R1";
            find.data["amka"] = Patient;
            Postman.JsonGeneratedClasses.References.JSReference reference = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.References.JSReference>((string)Run(find).wsResponses["reference"]);
            // Only the closing comments are filled in before the answer is sent.
            reference.closingComments.value = "Ρύθμιση της αγωγής.";

            AlvarelWS_CMD answer = Command(AlvarelWS_OPERATION.SET_REFERENCE_ANSWER);
            answer.data["amka"] = reference.patientAMKA.value;
            answer.data["Reference"] = reference;
            answer.data["activeVisitId"] = "70010001";
            Dictionary<string, object> reply = Run(answer).wsResponses;
            // The reply lists the references of the same doctor, one item across its pages.
            Assert.Equal(1, ((List<Xsd.SearchReferenceOfSameDoctor.SearchReferenceOfSameDoctor>)reply["ReferencesOfSameDoctor"]).Sum(page => page.contents.Count));
        }

        [Fact]
        public void EditIsOfferedOnlyForRecentPrescribedSingleDocuments()
        {
            string today = DateTime.Today.ToString("yyyyMMdd");
            // One day beyond the window in which editing is offered.
            string longAgo = DateTime.Today.AddDays(-(Util.EditableDays + 1)).ToString("yyyyMMdd");
            // A prescribed document from today with third argument "1" offers editing. An older
            // one, a cancelled one, or one with "2" in place of "1" does not.
            Assert.True(Util.PrescHasEpexergasiaButton(today, "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", "1", ""));
            Assert.False(Util.PrescHasEpexergasiaButton(longAgo, "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", "1", ""));
            Assert.False(Util.PrescHasEpexergasiaButton(today, "ΑΚΥΡΩΜΕΝΗ", "1", ""));
            Assert.False(Util.PrescHasEpexergasiaButton(today, "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", "2", ""));
            // A provisional prescription has no set date, so the fourth argument, a yyyyMMddHHmmss
            // time of today, decides.
            Assert.True(Util.PrescHasEpexergasiaButton(JSON_OBJ_SPECIAL_VALUES.NOT_SET.GetEnumDescription(), "ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", "", today + "093000"));
            // Referrals are judged by their date-time and status only, within the same window.
            Assert.True(Util.RefHasEpexergasiaButton(today + "101500", "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ"));
            Assert.False(Util.RefHasEpexergasiaButton(longAgo + "101500", "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ"));
        }
        /// <summary>Takes every sync file from the queue that the main window's consumer reads.</summary>
        private static List<FilesEquivalentBean> TakeQueued()
        {
            List<FilesEquivalentBean> beans = new List<FilesEquivalentBean>();
            FilesEquivalentBean bean;
            // TryTake returns false once the queue is empty, so the loop empties it without
            // blocking. Tests call this before a sync to drop beans that earlier operations left.
            while (AppConfigManager.virtualFilesBlockCol.TryTake(out bean))
                beans.Add(bean);
            return beans;
        }

        private static WsResponseToUI RunSync(AlvarelWS_CMD cmd, List<int[]> progress)
        {
            // Each call of the progress callback is stored as one array of its eight numbers; the
            // last array is the final state.
            WsResponseToUI response = AlvarelWS.runOperation(cmd, (v, vt, p, pt, r, rt, m, mt) => progress.Add(new[] { v, vt, p, pt, r, rt, m, mt }));
            Assert.False(response.hasError(), response.getUserMsg());
            return response;
        }

        [Fact]
        public void PrescriptionsSyncQueuesEachIssuedPrescriptionInTheLayoutsTheConsumerParses()
        {
            SelectUnit();
            JSPrescription prescription = NewPrescription(Patient);
            prescription.meds.value[0].medQuantity.value = "2";
            prescription.meds.value[0].medRateQuantityValue.value = "30";
            AlvarelWS_CMD save = Command(AlvarelWS_OPERATION.WI_setPrescription);
            save.data["Prescription"] = prescription;
            string barcode = JsonConvert.DeserializeObject<JSPrescription>((string)Run(save).wsResponses["prescription"]).preBarcode.value;
            AlvarelWS_CMD provisional = Command(AlvarelWS_OPERATION.WI_setPrescription_Temporarily);
            provisional.data["Prescription"] = NewPrescription(Patient);
            string provisionalBarcode = JsonConvert.DeserializeObject<JSPrescription>((string)Run(provisional).wsResponses["prescription"]).preBarcode.value;
            // Drops the beans that the two saves queued, so only the sync's beans are checked.
            TakeQueued();

            AlvarelWS_CMD sync = Command(AlvarelWS_OPERATION.Synch_PRESC);
            // Both ends are today, which covers the two saves.
            sync.data["fromDate"] = sync.data["toDate"] = DateTime.Today.ToString("yyyy-MM-dd");
            List<int[]> progress = new List<int[]>();
            RunSync(sync, progress);
            List<FilesEquivalentBean> queued = TakeQueued();

            // The provisional prescription is not queued.
            Assert.DoesNotContain(queued, b => b.primaryFileName == provisionalBarcode + "_pre");
            // The final progress gives the queued count in the third pair, as done of total, and
            // zero elsewhere.
            Assert.Equal(new[] { 0, 0, queued.Count, queued.Count, 0, 0, 0, 0 }, progress.Last());
            FilesEquivalentBean bean = queued.Single(b => b.primaryFileName == barcode + "_pre");
            Assert.Equal(FEBSource.SYNC, bean.c_processName);
            // The primary file holds a single line, parsed with the PrescriptionFromFile layout.
            Line line = Parser.ParseLine(bean.retrieveVirtualFileDataByName<string>(bean.primaryFileName).Single(), "PrescriptionFromFile", null);
            Assert.Equal(barcode, line.GetStringFieldValue("PrescriptionNumber"));
            Assert.Equal("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", line.GetStringFieldValue("PrescriptionStatus"));
            Assert.Equal("ΟΧΙ (ΑΠΛΗ)", line.GetStringFieldValue("PrescriptionRepeat"));
            Assert.Equal(DateTime.Today, line.GetDateFieldValue("IssueDate"));
            // The deadline falls ten days after the issue date.
            Assert.Equal(DateTime.Today.AddDays(10), line.GetDateFieldValue("PrescriptionDeadlineDate"));
            Assert.Equal(Patient, line.GetStringFieldValue("AMKA"));
            Assert.Equal("ΜΑΡΙΑ ΚΩΝΣΤΑΝΤΙΝΟΥ", line.GetStringFieldValue("Name"));
            Assert.Equal(new DateTime(1978, 5, 15), line.GetDateFieldValue("BirthDate"));
            Assert.Equal("ΕΟΠΥΥ", line.GetStringFieldValue("Insurance"));
            Assert.Equal("άμεσος", line.GetStringFieldValue("InsuranceType").ToLowerInvariant());

            // The medicines file is parsed with its own header, kept in the file with the _meds_h
            // suffix.
            string header = bean.retrieveVirtualFileDataByName<string>(barcode + "_meds_h").Single();
            Line med = Parser.ParseLine(bean.retrieveVirtualFileDataByName<string>(barcode + "_meds").Single(), "MedicinesFromFile", header);
            Assert.Equal("2800000000017", med.GetStringFieldValue("Barcode"));
            Assert.Equal("2", med.GetStringFieldValue("Quantity"));
            // The residual quantity equals the ordered 2.
            Assert.Equal("2", med.GetStringFieldValue("ResidualQuantity"));
            Assert.Equal("30", med.GetStringFieldValue("Days"));
        }

        [Fact]
        public void MasterDataSyncQueuesTheListsChangedSinceTheStoredDatesWithTheNextDate()
        {
            // Empties the queue so only this sync's beans remain.
            TakeQueued();
            AlvarelWS_CMD sync = Command(AlvarelWS_OPERATION.MASTER_DATA);
            // The stored date of each list. Medicine's date lies before a change in the register,
            // while ICPC2's date is later than any change, so ICPC2 gives nothing.
            sync.data["Medicine"] = "2024-03-01T00:00:00.000";
            sync.data["ICPC2"] = "2030-01-01T00:00:00.000";
            List<int[]> progress = new List<int[]>();
            RunSync(sync, progress);
            List<FilesEquivalentBean> queued = TakeQueued();

            // The final progress reports 12 of 12 in the last pair.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 12, 12 }, progress.Last());
            Assert.DoesNotContain(queued, b => b.primaryFileName.Contains("ICPC2"));
            Assert.All(queued, b => Assert.Contains("MasterDataSync", b.primaryFileName));
            FilesEquivalentBean medicines = queued.Single(b => b.ContainsVirtualFile("MDMedicinesData"));
            List<Xsd.SearchNewOrUpdatedMedicines.SearchNewOrUpdatedMedicines> pages = Assert.IsType<List<Xsd.SearchNewOrUpdatedMedicines.SearchNewOrUpdatedMedicines>>(medicines.retrieveVirtualFileDataByName<object>("MDMedicinesData").Single());
            // Only one medicine changed since the stored date; it comes with its active substance.
            Xsd.SearchNewOrUpdatedMedicines.PageItem medicine = pages.SelectMany(p => p.contents).Single();
            Assert.Equal("2800000000024", medicine.barcode);
            Assert.Equal("C09AA05", medicine.activeSubstances.Single().activeSubstance.code);
            // The update entry pairs the list's name with the date to store for the next sync.
            Assert.Equal(new List<string> { "Medicine", "2024-06-01T12:00:01.000" }, medicines.retrieveVirtualFileDataByName<object>("MDMedicinesUpdate").Single());
            Assert.Equal("ΑΙΜΑΤΟΛΟΓΙΚΕΣ", queued.Single(b => b.ContainsVirtualFile("MDExaminationCategories"))
                .retrieveVirtualFileDataByName<Xsd.SearchExaminationCategories.PageItem>("MDExaminationCategories").Single().name);
        }

        [Fact]
        public void RefusedCredentialsCheckIsThePassExpiredErrorTheSettingsScreenAwaits()
        {
            // A wrong password for this check comes back as Pass_expired_ErrorObj, and the right
            // one gives no error.
            WsResponseToUI refused = AlvarelWS.runOperation(Command(AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN, "wrong"));
            Assert.IsType<Pass_expired_ErrorObj>(refused.getError());
            Assert.False(Run(Command(AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN)).hasError());
        }

        [Fact]
        public void ConsumablesOpinionTakesAnInsuredPatientAndRefusesAnUninsuredOne()
        {
            // As EKPYConsumablesWindow checks the AMKA: RunWS hands the patient to its setPatientInfo, a Pass_expired_ErrorObj to ErrorAMKAGiven.
            AlvarelWS_CMD check = Command(AlvarelWS_OPERATION.WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE);
            check.data["amka"] = Patient;
            // The insured patient comes back with name and telephone for the window to fill in.
            SearchPatientInfo patient = (SearchPatientInfo)Run(check).wsResponses["patient"];
            Assert.Equal(new[] { "ΚΩΝΣΤΑΝΤΙΝΟΥ", "ΜΑΡΙΑ", "2101234567" }, new[] { patient.lastName, patient.firstName, patient.telephone });

            check.data["amka"] = "20129012345";
            // The uninsured patient gives the same error type that the window handles.
            Assert.IsType<Pass_expired_ErrorObj>(AlvarelWS.runOperation(check).getError());
        }
    }
}
