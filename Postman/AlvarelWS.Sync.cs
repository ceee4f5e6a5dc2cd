/*
 * Runs one sync command against the service and reports the outcome through a WsResponseToUI.
 * RunSync opens a ServiceClient with the command's username and password and picks the work by
 * operation. A Synchronization object then fetches records, turns each into a FilesEquivalentBean
 * of '#'-separated rows and queues it, reporting its counters to the progress delegate after each
 * item. Within one run it shares caches of patients and visits. It handles prescriptions and
 * referrals before visits, so each visit row can count the documents that point to it. The static
 * helpers Text, Row and Date shape every cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Postman.JsonGeneratedClasses;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using Postman.JsonModels;
using Postman.Services;
using Utilities;
using Utilities.Common.Beans;
using Xsd = Model.DoctorApi.GeneratedClassFromXSD;

namespace Postman
{
    /// <summary>
    /// The sync operations: the doctor's data of the service (master data, visits, prescriptions,
    /// referrals, the doctor's record and budget, the generic-target indices) becomes sync files
    /// (FilesEquivalentBean, under the names and in the row layouts of Obvatia.Parsing's ParsingConfig.xml)
    /// that are added to AppConfigManager.virtualFilesBlockCol, where the main window's consumer
    /// stores them. The progress goes to the caller's SyncProgress. Also here, the two checks
    /// whose refusal the screens take as a Pass_expired_ErrorObj: the credentials
    /// (WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN) and the patient of a consumables opinion
    /// (WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE).
    /// </summary>
    public static partial class AlvarelWS
    {
        /// <summary>
        /// Each of these nine operations has its own case in RunSync's switch.
        /// </summary>
        private static readonly AlvarelWS_OPERATION[] SyncOperations =
        {
            AlvarelWS_OPERATION.MASTER_DATA, AlvarelWS_OPERATION.Synch_VISIT, AlvarelWS_OPERATION.Synch_PRESC, AlvarelWS_OPERATION.FETCH_FROM_DATE,
            AlvarelWS_OPERATION.getEOrdersForUser_EOBrowser, AlvarelWS_OPERATION.getDoctorInfo_and_EOsForUser_DoctorBrowser,
            AlvarelWS_OPERATION.getDoctorGenericTargetIndices, AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN,
            AlvarelWS_OPERATION.WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE
        };

        private static WsResponseToUI RunSync(AlvarelWS_CMD cmd, SyncProgress progress)
        {
            // Every result the screens read goes into response.wsResponses: "files" for the sync
            // operations, "doctor" or "patient" for the two checks.
            WsResponseToUI response = new WsResponseToUI();
            Dictionary<string, object> r = response.wsResponses;
            // Set before the try so that the exception filter below can read it. For the two
            // checks only, any 4xx reply from the service becomes a Pass_expired_ErrorObj. A 403
            // is caught that way, while a 500, or a 4xx during a sync operation, goes to SetError.
            bool refusalIsPassExpired = cmd.wsOperation == AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN || cmd.wsOperation == AlvarelWS_OPERATION.WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE;
            try
            {
                // A new client per run, authorized with the credentials the command carries.
                // Creating the Synchronization makes no request yet.
                Synchronization sync = new Synchronization(new ServiceClient(ServiceUrlSetting, ServiceClient.BasicAuthorization(cmd.ws_docUsername, cmd.ws_docPassword)), cmd, progress);
                switch (cmd.wsOperation)
                {
                    case AlvarelWS_OPERATION.MASTER_DATA:
                        sync.MasterData();
                        break;
                    case AlvarelWS_OPERATION.Synch_VISIT:
                    case AlvarelWS_OPERATION.FETCH_FROM_DATE:
                        // Both operations fetch visits, prescriptions and referrals of the
                        // command's period.
                        sync.Documents(true, true, true);
                        break;
                    case AlvarelWS_OPERATION.Synch_PRESC:
                        sync.Documents(false, true, false);
                        break;
                    case AlvarelWS_OPERATION.getEOrdersForUser_EOBrowser:
                        // Prescriptions and referrals, but no visits.
                        sync.Documents(false, true, true);
                        break;
                    case AlvarelWS_OPERATION.getDoctorInfo_and_EOsForUser_DoctorBrowser:
                        // The doctor's files are queued before the documents, so they come first
                        // in Files.
                        sync.DoctorInfo();
                        sync.Documents(false, true, true);
                        break;
                    case AlvarelWS_OPERATION.getDoctorGenericTargetIndices:
                        sync.GenericTargetIndices();
                        break;
                    case AlvarelWS_OPERATION.WS_OPERATION_E_PRESCRIPTION_WRONG_LOGIN:
                        // The doctor record only proves that the credentials work. After the break
                        // this case also gets an empty "files" entry and the summary message with
                        // zero counts.
                        r["doctor"] = sync.Service.GetXml<Xsd.GetDoctorInfo.GetDoctorInfo>("doctor");
                        break;
                    case AlvarelWS_OPERATION.WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE:
                        {
                            // The patient must be found and insured where consumables are prescribed.
                            Xsd.SearchPatientInfo.SearchPatientInfo patient = sync.Service.GetXml<Xsd.SearchPatientInfo.SearchPatientInfo>("patients/" + ServiceClient.Segment(Arg(cmd, "amka")));
                            // An insurance with no socialInsurance is skipped. A patient with no
                            // active insurances, or none that allows consumables, gets a 403
                            // thrown here, which the filter below turns into a
                            // Pass_expired_ErrorObj carrying this message.
                            if (patient.activeInsurances == null || !patient.activeInsurances.Any(i => i.socialInsurance != null && i.socialInsurance.canPrescribeConsumable))
                                throw new ServiceErrorException(403, "Ο ασθενής δεν έχει ασφάλιση που καλύπτει αναλώσιμα ΕΚΠΥ.", patient.amka, null);
                            r["patient"] = patient;
                            response.setUserMsg("Ο ασθενής " + patient.lastName + " " + patient.firstName + " μπορεί να λάβει αναλώσιμα ΕΚΠΥ.");
                            // Returns early, so the consumables check gets neither a "files" entry
                            // nor the sync summary.
                            return response;
                        }
                }
                // The primary file names of the beans, in the order they were queued.
                r["files"] = sync.Files;
                response.setUserMsg("Ο συγχρονισμός ολοκληρώθηκε: επισκέψεις " + sync.VisitsDone + ", συνταγές " + sync.PrescriptionsDone
                    + ", παραπεμπτικά " + sync.ReferralsDone + ", λίστες δεδομένων Η/Σ " + sync.MasterDataDone + ".");
            }
            catch (ServiceErrorException ex) when (refusalIsPassExpired && ex.Code >= 400 && ex.Code < 500)
            {
                response.setError(new Pass_expired_ErrorObj(ex.Message), ex.Message);
            }
            catch (Exception ex)
            {
                SetError(response, ex);
            }
            // The consumables check on success has already returned above; every other path ends
            // here, with or without an error set.
            return response;
        }

        /// <summary>One run of a sync: what it fetched, the files it queued, its progress.</summary>
        private class Synchronization
        {
            /// <summary>
            /// Used directly by RunSync for the two checks, which read single replies without
            /// building files.
            /// </summary>
            public readonly ServiceClient Service;
            private readonly AlvarelWS_CMD cmd;
            private readonly SyncProgress progress;
            /// <summary>
            /// Patients by AMKA, with null stored for a 404 reply. Each AMKA is therefore asked for
            /// at most once per run, however many documents name it.
            /// </summary>
            private readonly Dictionary<string, Xsd.SearchPatientInfo.SearchPatientInfo> patients = new Dictionary<string, Xsd.SearchPatientInfo.SearchPatientInfo>();
            /// <summary>
            /// Visits by visit number; null is stored for a 404 reply, so a missing visit is not
            /// asked for again.
            /// </summary>
            private readonly Dictionary<string, JSVisit> visits = new Dictionary<string, JSVisit>();
            /// <summary>
            /// The visit number of each prescription handled so far, duplicates kept. VisitBean
            /// counts matches here, so prescriptions must be processed before visits.
            /// </summary>
            private readonly List<string> prescriptionVisits = new List<string>();
            /// <summary>
            /// The same for referrals, filled by ReferralBean.
            /// </summary>
            private readonly List<string> referralVisits = new List<string>();
            /// <summary>
            /// Loaded on the first call of ExaminationCategory and reused for the rest of the run.
            /// </summary>
            private Dictionary<string, string> examinationCategories;
            public readonly List<string> Files = new List<string>();
            /// <summary>
            /// The totals are set once a list is known. Each Done counter rises after its item and
            /// is reported at once, so the screen sees, for example, 3 of 12.
            /// </summary>
            public int VisitsDone, VisitsTotal, PrescriptionsDone, PrescriptionsTotal, ReferralsDone, ReferralsTotal, MasterDataDone, MasterDataTotal;

            public Synchronization(ServiceClient service, AlvarelWS_CMD cmd, SyncProgress progress)
            {
                Service = service;
                this.cmd = cmd;
                this.progress = progress;
            }

            /// <summary>A reply of the service that the sync reads as it stands.</summary>
            private XElement ReadXml(string path)
            {
                // Decodes the reply as UTF-8 text and parses it as XML without a generated class.
                // Callers read missing elements as null or "".
                return XElement.Parse(Encoding.UTF8.GetString(Service.GetBytes(path)));
            }

            private void Report()
            {
                // The progress delegate is optional; without it the counters are still kept for
                // the final message.
                if (progress != null)
                    progress(VisitsDone, VisitsTotal, PrescriptionsDone, PrescriptionsTotal, ReferralsDone, ReferralsTotal, MasterDataDone, MasterDataTotal);
            }

            private void Queue(FilesEquivalentBean bean)
            {
                // The source is marked before the bean enters the shared collection, so the
                // consumer never sees it unmarked.
                bean.c_processName = FEBSource.SYNC;
                Files.Add(bean.primaryFileName);
                AppConfigManager.virtualFilesBlockCol.Add(bean);
            }

            private static FilesEquivalentBean Bean(string primaryFileName, params string[] rows)
            {
                // The bean's primary file and its first virtual file share one name, holding the
                // given rows.
                FilesEquivalentBean bean = new FilesEquivalentBean { primaryFileName = primaryFileName };
                bean.createVirtualFile(primaryFileName, rows.Cast<object>().ToList());
                return bean;
            }

            private static void AddRows(FilesEquivalentBean bean, string name, string header, IEnumerable<string> rows)
            {
                // Adds a data file and a header file whose name adds "_h". For example, "123_meds"
                // holds the rows and "123_meds_h" holds the single header line.
                bean.createVirtualFiles(name, rows.Cast<object>().ToList(), name + "_h", new List<object> { header });
            }

            #region Master data

            /// <summary>
            /// A master-data list: its path under masterdata/, the name of its file and of its update
            /// file, and its table in MasterDataUpdate (null for the lists that come whole each time).
            /// </summary>
            private class MasterDataList
            {
                /// <summary>
                /// Path follows "masterdata/"; Data and Update are file names; Table is both the
                /// key read from cmd.data and the first cell of the update row.
                /// </summary>
                public string Path, Data, Update, Table;
                /// <summary>
                /// Takes the client and the "from" date (null for a whole list) and returns the
                /// fetched pages.
                /// </summary>
                public Func<ServiceClient, string, IList> Fetch;
                /// <summary>
                /// True when the data file gets the flat items; false when it gets one object, the
                /// list of pages.
                /// </summary>
                public bool ItemsNotPages;
            }

            private static MasterDataList MDList<TPage>(string path, string data, string update, string table, bool itemsNotPages = false)
            {
                // Each list's page type differs, so its item count and "totalEntries" value are
                // read by reflection rather than through a shared type.
                return new MasterDataList
                {
                    Path = path, Data = data, Update = update, Table = table, ItemsNotPages = itemsNotPages,
                    Fetch = (service, since) => service.GetAllPages<TPage>(ServiceClient.WithQuery("masterdata/" + path, "from", since),
                        page => Contents(page).Count, page => (string)typeof(TPage).GetProperty("totalEntries").GetValue(page, null))
                };
            }

            private static IList Contents(object page)
            {
                // A page whose contents are null counts as empty, which makes both the page size
                // and the item count zero.
                return (IList)page.GetType().GetProperty("contents").GetValue(page, null) ?? new object[0];
            }

            // ICPC2 comes last: the consumer takes its arrival as the end of the master-data sync.
            private static readonly MasterDataList[] MasterDataLists =
            {
                MDList<Xsd.SearchExaminationCategories.SearchExaminationCategories>("examination-categories", "MDExaminationCategories", null, null, true),
                MDList<Xsd.GetEUCountriesSocInsurance.GetEUCountriesSocInsurance>("eu-social-insurances", "MDSocialInsuranceEUCountries", null, null),
                MDList<Xsd.GetDHPCMessages.GetDHPCMessages>("dhpc-messages", "MDDHPCMessages", null, null),
                MDList<Xsd.GetMedicineShortage.GetMedicineShortage>("medicine-shortages", "MDMedicineInShortage", null, null),
                MDList<Xsd.SearchNewOrUpdatedMedicines.SearchNewOrUpdatedMedicines>("medicines", "MDMedicinesData", "MDMedicinesUpdate", "Medicine"),
                MDList<Xsd.SearchNewOrUpdatedMedicinesDiseases.SearchNewOrUpdatedMedicinesDiseases>("medicine-diseases", "MDMedDiseasesData", "MDMedDiseasesUpdate", "MedicineDisease"),
                MDList<Xsd.SearchNewOrUpdatedMedicinesSPCFilters.SearchNewOrUpdatedMedicinesSPCFilters>("medicine-spc-filters", "MDMedSPCFiltersData", "MDMedSPCFiltersUpdate", "MedicineSPCFilter"),
                MDList<Xsd.SearchNewOrUpdatedExaminationsSPCFilters.SearchNewOrUpdatedExaminationsSPCFilters>("examination-spc-filters", "MDExamSPCFiltersData", "MDExamSPCFiltersUpdate", "ExaminationSPCFilter"),
                MDList<Xsd.SearchNewOrUpdatedICD10.SearchNewOrUpdatedICD10>("icd10", "MDICD10Data", "MDICD10Update", "ICD10"),
                MDList<Xsd.SearchNewOrUpdatedExams.SearchNewOrUpdatedExams>("examinations", "MDExaminationsData", "MDExaminationsUpdate", "Examination"),
                MDList<Xsd.SearchNewOrUpdatedExamsValues.SearchNewOrUpdatedExamsValues>("examination-prices", "MDExamPricesData", "MDExamPricesUpdate", "ExaminationPrice"),
                MDList<Xsd.SearchNewOrUpdatedICPC2s.SearchNewOrUpdatedICPC2s>("icpc2", "MDICPC2Data", "MDICPC2Update", "ICPC2")
            };

            /// <summary>
            /// Used both to parse the stored date of a list and to write the next one, milliseconds
            /// included.
            /// </summary>
            private const string UpdateFormat = "yyyy-MM-ddTHH:mm:ss.fff";
            /// <summary>
            /// The format in which master-data items carry their update and insert dates.
            /// </summary>
            private const string ItemDateFormat = "yyyy-MM-dd HH:mm:ss";

            /// <summary>
            /// Each master-data list with something in it (for the dated lists: changed since the
            /// date the command carries under the list's table, as getSyncMDValues puts it) becomes
            /// one MasterDataSync file: its pages, and the date to ask from next time - the second
            /// after its latest change.
            /// </summary>
            public void MasterData()
            {
                // Twelve lists. Reporting before the first fetch lets the screen show 0 of 12
                // while the first list loads.
                MasterDataTotal = MasterDataLists.Length;
                Report();
                foreach (MasterDataList list in MasterDataLists)
                {
                    DateTime lastUpdate = DateTime.MinValue;
                    object stored;
                    // A list is dated only when it has a table, the command carries a non-null
                    // value under it and that value parses in UpdateFormat. Otherwise lastUpdate
                    // stays DateTime.MinValue and the whole list is fetched.
                    bool dated = list.Table != null && cmd.data.TryGetValue(list.Table, out stored) && stored != null
                        && DateTime.TryParseExact(Convert.ToString(stored), UpdateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastUpdate);
                    // The "from" date sent to the service keeps the seconds and drops the
                    // milliseconds.
                    IList pages = list.Fetch(Service, dated ? lastUpdate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : null);
                    // Flattens the items of all pages into one list; it is used to decide whether
                    // anything came and to find the latest change.
                    List<object> items = pages.Cast<object>().SelectMany(page => Contents(page).Cast<object>()).ToList();
                    // An empty list queues no file, but it still counts as done below.
                    if (items.Count > 0)
                    {
                        FilesEquivalentBean bean = new FilesEquivalentBean { primaryFileName = "MasterDataSync_" + list.Data };
                        // Lists marked ItemsNotPages get the items themselves. The rest get a
                        // single entry, the list of pages as fetched.
                        bean.createVirtualFile(list.Data, list.ItemsNotPages ? items : new List<object> { pages });
                        if (list.Update != null)
                        {
                            // The latest item date. When no item carries a parsable date it falls
                            // back to lastUpdate, which is MinValue for an undated fetch.
                            DateTime latest = items.Select(ItemDate).Where(d => d.HasValue).Select(d => d.Value).DefaultIfEmpty(lastUpdate).Max();
                            // One second is added so that the next fetch starts after the latest
                            // change. An item changed at 10:15:30 gives a next "from" of
                            // 10:15:31.000.
                            bean.createVirtualFile(list.Update, new List<object> { new List<string> { list.Table, latest.AddSeconds(1).ToString(UpdateFormat, CultureInfo.InvariantCulture) } });
                        }
                        // Files are queued in the order of MasterDataLists, which keeps ICPC2
                        // last.
                        Queue(bean);
                    }
                    MasterDataDone++;
                    Report();
                }
            }

            /// <summary>When a master-data item last changed: its updateDate, else its insertDate.</summary>
            private static DateTime? ItemDate(object item)
            {
                // updateDate is tried first. When it is absent, null or does not parse in
                // ItemDateFormat, insertDate is tried.
                foreach (string name in new[] { "updateDate", "insertDate" })
                {
                    DateTime date;
                    System.Reflection.PropertyInfo property = item.GetType().GetProperty(name);
                    if (property != null && DateTime.TryParseExact((string)property.GetValue(item, null), ItemDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        return date;
                }
                // Null dates are dropped before the maximum is taken in MasterData.
                return null;
            }

            #endregion

            #region Documents

            /// <summary>
            /// Sixteen columns. Their order must match the cells that PrescriptionBean writes for
            /// each medicine line: Dose takes the unit, DoseQuantity the value and Days the rate.
            /// </summary>
            private const string MedicinesHeader = "Barcode#Description#MedDescription#ActiveSubstance#MedicineSearchedByDoctor#Comment#Quantity#ResidualQuantity#Dose#DoseQuantity#Frequency#Days#Participation#PatientParticipation#RetailPrice#TreatmentProtocol";
            /// <summary>
            /// The two columns of each row that ReferralBean writes for an examination.
            /// </summary>
            private const string ExaminationsHeader = "ExaminationTitle#ExaminationComment";

            /// <summary>
            /// The doctor's documents of the period (fromDate to toDate of the command): each
            /// prescription as &lt;barcode&gt;_pre with its lines (_meds), each referral as
            /// &lt;barcode&gt;_ref_pre with its examinations (_exams), then each visit as
            /// &lt;number&gt;_visit_pre with the number of its documents. Provisional documents are
            /// not issued yet and are left out.
            /// </summary>
            public void Documents(bool withVisits, bool withPrescriptions, bool withReferrals)
            {
                string fromDate = Arg(cmd, "fromDate");
                string toDate = Arg(cmd, "toDate");
                // A flag set to false gives an empty list and makes no request. A status object of
                // null is kept, since Provisional treats a null status as issued.
                List<string> prescriptions = !withPrescriptions ? new List<string>() : Service.GetAllPages<Xsd.SearchPrescriptions.SearchPrescriptions>(
                        ServiceClient.WithQuery("prescriptions", "fromDate", fromDate, "toDate", toDate), page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries)
                    .SelectMany(page => page.contents ?? new List<Xsd.SearchPrescriptions.PageItem>()).Where(i => !Provisional(i.status == null ? null : i.status.status)).Select(i => i.barcode).ToList();
                List<string> referrals = !withReferrals ? new List<string>() : Service.GetAllPages<Xsd.SearchReferrals.SearchReferrals>(
                        ServiceClient.WithQuery("referrals", "fromDate", fromDate, "toDate", toDate), page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries)
                    .SelectMany(page => page.contents ?? new List<Xsd.SearchReferrals.PageItem>()).Where(i => !Provisional(i.status == null ? null : i.status.status)).Select(i => i.barcode).ToList();
                // Visits are not filtered by status, unlike the two kinds of document.
                List<string> visitIds = !withVisits ? new List<string>() : Service.GetAllPages<Xsd.SearchVisits.SearchVisits>(
                        ServiceClient.WithQuery("doctor/visits", "fromDate", fromDate, "toDate", toDate), page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries)
                    .SelectMany(page => page.contents ?? new List<Xsd.SearchVisits.PageItem>()).Select(i => i.id).ToList();
                // All three totals are set after the searches and before any detail is fetched, so
                // progress counts against fixed totals.
                PrescriptionsTotal = prescriptions.Count;
                ReferralsTotal = referrals.Count;
                VisitsTotal = visitIds.Count;
                Report();

                // Prescriptions and referrals come first: they fill prescriptionVisits and
                // referralVisits and load visits into the cache through VisitDate, which the visit
                // loop then reuses.
                foreach (string barcode in prescriptions)
                {
                    Queue(PrescriptionBean(JsonConvert.DeserializeObject<JSPrescription>(Service.GetJson("prescriptions/" + ServiceClient.Segment(barcode)))));
                    PrescriptionsDone++;
                    Report();
                }
                foreach (string barcode in referrals)
                {
                    Queue(ReferralBean(JsonConvert.DeserializeObject<JSReferral>(Service.GetJson("referrals/" + ServiceClient.Segment(barcode)))));
                    ReferralsDone++;
                    Report();
                }
                foreach (string id in visitIds)
                {
                    Queue(VisitBean(Visit(id)));
                    VisitsDone++;
                    Report();
                }
            }

            private static bool Provisional(string status)
            {
                // Matches the start of the status text; a null status is not provisional.
                return status != null && status.StartsWith("ΠΡΟΣΩΡΙΝΑ");
            }

            /// <summary>A prescription as PrescriptionFromFile, with its lines as MedicinesFromFile.</summary>
            private FilesEquivalentBean PrescriptionBean(JSPrescription p)
            {
                string barcode = Text(p.preBarcode);
                string status = Text(p.preStatusLabel);
                string visit = Text(p.visitBarcode);
                prescriptionVisits.Add(visit);
                int repetitions;
                // A repetition count above 1 gives, for example, "3ΜΗΝΗ". A count of 1 or 0, an
                // empty value or one that is not a number gives "ΟΧΙ (ΑΠΛΗ)".
                string repeat = int.TryParse(Text(p.repetitionId), out repetitions) && repetitions > 1 ? repetitions + "ΜΗΝΗ" : "ΟΧΙ (ΑΠΛΗ)";
                // The execution date cell is filled only for an executed or partly executed
                // prescription.
                bool executed = status == "ΕΚΤΕΛΕΣΜΕΝΗ" || status == "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΗ";
                // Each ICD-10 code and its label are joined and trimmed, so a missing label leaves
                // the code alone. With no codes, the free-text diagnosis is used.
                string diagnosis = p.icd10s == null || p.icd10s.value.Count == 0 ? Text(p.preFreeTextDiagnosis)
                    : string.Join(", ", p.icd10s.value.Select(i => (Text(i.preIcd10Code) + " " + Text(i.preIcd10Label)).Trim()));
                // Twelve prescription cells, followed by the ten patient cells, in the column
                // order the consumer reads. Any flag other than "1" is written as "0".
                List<string> cells = new List<string>
                {
                    barcode, status, Text(p.prescType), repeat, Date(Text(p.prescStartDate), "dd/MM/yyyy"), Date(Text(p.prescDeadLineDate), "dd/MM/yyyy"),
                    executed ? Date(Text(p.preDeadLineDate), "dd/MM/yyyy") : "", diagnosis,
                    Text(p.preHasConsumables) == "1" ? "1" : "0", Text(p.preOutOfEoppyPharmaceuticalExpenditure) == "1" ? "1" : "0",
                    visit, VisitDate(visit)
                };
                cells.AddRange(PatientCells(Text(p.patientAMKA), Text(p.patientInsuranceAgencyId_History), Text(p.patientInsuranceAgencyName_History), Text(p.patientAMA_History)));
                FilesEquivalentBean bean = Bean(barcode + "_pre", Row(cells));
                AddRows(bean, barcode + "_meds", MedicinesHeader, (p.meds == null ? new List<Value4>() : p.meds.value).Select(m =>
                {
                    // A medicine's comment is the reference whose itemID, with "#" in front,
                    // equals the medicine's reference. An itemID "5" matches "#5".
                    JsonGeneratedClasses.Prescriptions.Value2 comment = p.prescriptionReferences == null ? null : p.prescriptionReferences.value.FirstOrDefault(c => "#" + Text(c.itemID) == Text(m.medCommentsReferenceItemID));
                    string quantity = Text(m.medQuantity);
                    string residual = Text(m.medResidualQuantity);
                    string protocol = Text(m.medTreatmentProtocolLabel);
                    // The Comment cell prefers the consumable type and falls back to the
                    // referenced comment. An empty residual quantity repeats the quantity, and an
                    // empty protocol becomes "ΟΧΙ". The doctor-search and price cells stay empty.
                    return Row(Text(m.barcodeOfMedLine), Text(m.medName), Text(m.medName),
                        m.epsosPrimeActiveSubstances == null ? "" : string.Join(", ", m.epsosPrimeActiveSubstances.value.Select(s => Text(s.epsosPrimeActiveSubstanceName)).Where(s => s != "")),
                        "", Text(m.medConsumableTypeID) != "" ? Text(m.medConsumableTypeID) : comment == null ? "" : Text(comment.itemValue),
                        quantity, residual == "" ? quantity : residual, Text(m.medDoseQuantityUnit), Text(m.medDoseQuantityValue),
                        (Text(m.medFrequencyValue) + " " + Text(m.medFrequencyUnit)).Trim(), Text(m.medRateQuantityValue),
                        Text(m.medPercentageParticipation), Text(m.medParticipation), "", protocol == "" ? "ΟΧΙ" : protocol);
                }));
                return bean;
            }

            /// <summary>A referral as ReferralFromFile, with its examinations as ExaminationFromFile.</summary>
            private FilesEquivalentBean ReferralBean(JSReferral referral)
            {
                string barcode = Text(referral.referralBarcode);
                string visit = Text(referral.visitBarcode);
                // Recorded so that VisitBean can count this referral under its visit.
                referralVisits.Add(visit);
                List<JsonGeneratedClasses.Referrals.Value2> exams = referral.exams == null ? new List<JsonGeneratedClasses.Referrals.Value2>() : referral.exams.value;
                // The diagnosis cell joins the distinct, non-empty diagnosis labels of the
                // examinations with ", ".
                List<string> cells = new List<string>
                {
                    barcode, Text(referral.refStatusLabel), ExaminationCategory(Text(referral.categoryExamId)), Text(referral.referralCase), Text(referral.referralNotes),
                    string.Join(", ", exams.Select(e => Text(e.examICD10DiagnosisLabelCauseReference)).Where(d => d != "").Distinct()),
                    visit, VisitDate(visit)
                };
                // Referrals carry no AMA of their own, so AMA falls back to "" when no active
                // insurance of the patient is found.
                cells.AddRange(PatientCells(Text(referral.patientAMKA), Text(referral.patientInsuranceAgencyId_History), Text(referral.patientInsuranceAgencyName_History), ""));
                FilesEquivalentBean bean = Bean(barcode + "_ref_pre", Row(cells));
                AddRows(bean, barcode + "_exams", ExaminationsHeader, exams.Select(e => Row(Text(e.examinationTitle), Text(e.examinationComment))));
                return bean;
            }

            /// <summary>The name of a category of examinations, from the master data; the id when it is not there.</summary>
            private string ExaminationCategory(string id)
            {
                // The whole category list, with no "from" date. When an id occurs more than once,
                // its first name is kept.
                if (examinationCategories == null)
                    examinationCategories = Service.GetAllPages<Xsd.SearchExaminationCategories.SearchExaminationCategories>("masterdata/examination-categories",
                            page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries)
                        .SelectMany(page => page.contents ?? new List<Xsd.SearchExaminationCategories.PageItem>()).GroupBy(c => c.id).ToDictionary(g => g.Key, g => g.First().name);
                string name;
                // An id not in the list is written as the id itself, so "7" stays "7".
                return examinationCategories.TryGetValue(id, out name) ? name : id;
            }

            /// <summary>
            /// Turns the service's status codes into the labels the files hold; any other code is
            /// written raw.
            /// </summary>
            private static readonly Dictionary<string, string> VisitStatuses = new Dictionary<string, string>
            {
                { "active", "Σε Εκκρεμότητα" }, { "completed", "Ολοκληρωμένη" }, { "cancelled", "Ακυρωμένη" }
            };

            /// <summary>A visit as VisitFromFile, with how many of the documents synced with it belong to it.</summary>
            private FilesEquivalentBean VisitBean(JSVisit visit)
            {
                string number = Text(visit.visitBarcode);
                string status;
                // An unknown code leaves status null, so the raw code is used below.
                VisitStatuses.TryGetValue(Text(visit.visitStatusCode), out status);
                // The activation cell is empty only for a cancelled visit. The last two cells
                // count this run's documents that name the visit: two prescriptions and one
                // referral give "2" and "1".
                List<string> cells = new List<string>
                {
                    number, status ?? Text(visit.visitStatusCode), Date(Text(visit.visitStartDateTime), VisitDateFormat), Date(Text(visit.visitEndDateTime), VisitDateFormat),
                    Text(visit.visitCause), Text(visit.visitComments), Text(visit.visitStatusCode) == "cancelled" ? "" : "Ενεργοποιημένο",
                    prescriptionVisits.Count(v => v == number).ToString(), referralVisits.Count(v => v == number).ToString()
                };
                cells.AddRange(PatientCells(Text(visit.patientAMKA), Text(visit.patientInsuranceAgencyId_History), Text(visit.patientInsuranceAgencyName_History), Text(visit.patientAMA_History)));
                return Bean(number + "_visit_pre", Row(cells));
            }

            /// <summary>
            /// The quoted 'στις' is written literally between the date and the time.
            /// </summary>
            private const string VisitDateFormat = "dd-MM-yyyy 'στις' HH:mm:ss";

            /// <summary>The start of a visit as the visit fields of the files hold it; the marker date when the visit is not known.</summary>
            private string VisitDate(string number)
            {
                JSVisit visit = Visit(number);
                string date = visit == null ? "" : Date(Text(visit.visitStartDateTime), VisitDateFormat);
                // An empty number gives "". A visit that is unknown, or has no parsable start,
                // gets the far-future marker instead of an empty cell.
                return number == "" ? "" : date == "" ? "31-12-9999 στις 00:00:00" : date;
            }

            private JSVisit Visit(string number)
            {
                JSVisit visit = null;
                // An empty number returns null with no request and no cache entry. A cached number
                // returns its entry, which may be null.
                if (number == "" || visits.TryGetValue(number, out visit))
                    return visit;
                try
                {
                    // Only a 404 is absorbed. Any other failure leaves this method and ends the
                    // run through RunSync's catch.
                    visit = JsonConvert.DeserializeObject<JSVisit>(Service.GetJson("visits/" + ServiceClient.Segment(number)));
                }
                catch (ServiceErrorException ex) when (ex.Code == 404)
                {
                    visit = null;
                }
                // The result is cached even when null.
                visits[number] = visit;
                return visit;
            }

            /// <summary>
            /// The patient fields of the files (AMKA to Phone): the patient of the service, with the
            /// insurance the document names (else the first active one, else the document's own).
            /// </summary>
            private IEnumerable<string> PatientCells(string amka, string insuranceId, string insuranceName, string ama)
            {
                Xsd.SearchPatientInfo.SearchPatientInfo patient;
                // Same caching as Visit: a 404 stores null, and other failures end the run.
                if (!patients.TryGetValue(amka, out patient))
                {
                    try
                    {
                        patient = Service.GetXml<Xsd.SearchPatientInfo.SearchPatientInfo>("patients/" + ServiceClient.Segment(amka));
                    }
                    catch (ServiceErrorException ex) when (ex.Code == 404)
                    {
                        patient = null;
                    }
                    patients[amka] = patient;
                }
                List<Xsd.SearchPatientInfo.PatientActiveInsurance> insurances = patient == null || patient.activeInsurances == null ? new List<Xsd.SearchPatientInfo.PatientActiveInsurance>() : patient.activeInsurances;
                // Prefers the active insurance whose id the document names, then the first active
                // one. With none, the document's own insurance name and AMA are used.
                Xsd.SearchPatientInfo.PatientActiveInsurance insurance = insurances.FirstOrDefault(i => i.socialInsurance != null && i.socialInsurance.id == insuranceId) ?? insurances.FirstOrDefault();
                // Upper-casing keeps the Greek accent, so both "ΑΜΕΣ" and "ΆΜΕΣ" read as direct.
                // Any other non-empty type is indirect, and an empty type gives an empty cell.
                string memberType = insurance == null || insurance.memberType == null ? "" : (insurance.memberType.name ?? "").ToUpperInvariant();
                // Ten cells: AMKA, first and last name, birth date, insurance, AMA, member type,
                // address, postal code, city and phone.
                return new[]
                {
                    amka, patient == null ? "" : (patient.firstName + " " + patient.lastName).Trim(), patient == null ? "" : Date(patient.birthDate, "dd/MM/yyyy"),
                    insurance == null ? insuranceName : insurance.socialInsurance.shortName, insurance == null ? ama : insurance.ama,
                    memberType == "" ? "" : memberType.StartsWith("ΑΜΕΣ") || memberType.StartsWith("ΆΜΕΣ") ? "Άμεσος" : "Έμμεσος",
                    patient == null ? "" : patient.address, patient == null ? "" : patient.postalCode, patient == null ? "" : patient.city, patient == null ? "" : patient.telephone
                };
            }

            #endregion

            #region The doctor

            /// <summary>
            /// The doctor's record as doctor_pre (DoctorInformation) with the contacts
            /// (DoctorContactDetailsInformation), and the monthly budgets of the period as
            /// doctorBudgets_pre (DocBudgetFromFile).
            /// </summary>
            public void DoctorInfo()
            {
                XElement doctor = ReadXml("doctor");
                // A missing top-level element reads as "".
                Func<string, string> value = element => (string)doctor.Element(element) ?? "";
                XElement name = doctor.Element("name") ?? new XElement("name");
                XElement specialty = doctor.Element("doctorSpecialty") ?? new XElement("doctorSpecialty");
                // Sixteen cells of the doctor's record, with dates converted to dd/MM/yyyy.
                FilesEquivalentBean bean = Bean("doctor_pre", Row(value("amka"), value("taxRegistryNo"), (string)name.Element("lastname"), (string)name.Element("firstname"),
                    value("fatherName"), value("motherName"), Date(value("birthDate"), "dd/MM/yyyy"), value("sex"), value("mobile"), (string)specialty.Element("name"),
                    value("medicalAssociation"), value("medicalAssociationRegNo"), value("licenceNo"), value("etaaRegNo"), Date(value("etaaRegDate"), "dd/MM/yyyy"), value("adsl")));
                // Each contacts/item becomes one five-cell row under the header given here.
                AddRows(bean, "doctor_contacts", "ContactType#StreetNumber#PostalCode#City#Phone", doctor.Elements("contacts").Elements("item")
                    .Select(c => Row((string)c.Element("type"), (string)c.Element("address"), (string)c.Element("postalCode"), (string)c.Element("city"), (string)c.Element("telephone"))));
                Queue(bean);

                // The budgets cover the same period the command gives for the documents.
                XElement budgets = ReadXml(ServiceClient.WithQuery("doctor/budgets", "fromDate", Arg(cmd, "fromDate"), "toDate", Arg(cmd, "toDate")));
                FilesEquivalentBean budgetBean = new FilesEquivalentBean { primaryFileName = "doctorBudgets_pre" };
                // Built with createVirtualFiles so that the rows and their header share this bean,
                // under the names doctorBudgets_pre and doctorBudgets_pre_h.
                budgetBean.createVirtualFiles("doctorBudgets_pre", budgets.Elements("item").Select(b => (object)Row(Date((string)b.Element("month"), "dd/MM/yyyy"),
                        Amount((string)b.Element("limit")), Amount((string)b.Element("spent")), Amount((string)b.Element("estimated")))).ToList(),
                    "doctorBudgets_pre_h", new List<object> { "MonthBudgetDate#MonthBudgetLimit#MonthBudgetSpent#EstimatedMonthBudgetSpent" });
                Queue(budgetBean);
            }

            /// <summary>An amount of the service ("." for decimals) as the consumer reads it, in the culture of this machine.</summary>
            private static string Amount(string value)
            {
                decimal amount;
                // Parses with the invariant culture and writes two decimals in the machine's
                // culture. "1234.5" becomes "1234,50" where the comma is the decimal sign; a null
                // or unparsable value becomes "".
                return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) ? amount.ToString("0.00", CultureInfo.CurrentCulture) : "";
            }

            /// <summary>
            /// The doctor's generic-target indices of the last months as doctor_GenericTargetIndices:
            /// quoted, comma-separated rows in the order of the DoctorGenericTargetIndex layout.
            /// </summary>
            public void GenericTargetIndices()
            {
                XElement indices = ReadXml("doctor/generic-target-indices");
                // subclusterCode and providingWayCode appear twice each, so their values fill two
                // adjacent cells. That gives sixteen cells per row.
                string[] columns = { "indexId", "id", "year", "month", "atcName", "atc4", "atcDescription", "subclusterCode", "subclusterCode", "subcluster", "providingWayCode", "providingWayCode", "providingWay", "target", "totalNo", "genNo" };
                // Every cell is quoted and inner quotes are doubled, so a"b becomes "a""b". A
                // missing element becomes "". No header file is written.
                Queue(Bean("doctor_GenericTargetIndices", indices.Elements("item")
                    .Select(i => string.Join(",", columns.Select(c => "\"" + ((string)i.Element(c) ?? "").Replace("\"", "\"\"") + "\""))).ToArray()));
            }

            #endregion
        }

        #region Cells of the sync files

        /// <summary>
        /// The description of each JSON_OBJ_SPECIAL_VALUES member, computed once for the class.
        /// </summary>
        private static readonly string[] Markers = Enum.GetValues(typeof(JSON_OBJ_SPECIAL_VALUES)).Cast<JSON_OBJ_SPECIAL_VALUES>().Select(v => v.GetEnumDescription()).ToArray();

        /// <summary>The text of a document's field; "" for a marker value (not set, empty, ...).</summary>
        private static string Text(JSField field)
        {
            // A value equal to one of those descriptions counts as no value.
            return field == null || field.value == null || Markers.Contains(field.value) ? "" : field.value;
        }

        /// <summary>One line of a file: the cells at the separator #, which no cell may hold, as no line may break.</summary>
        private static string Row(IEnumerable<string> cells)
        {
            // A null cell becomes "", and '#', CR and LF become spaces. "a#b" therefore stays one
            // cell, "a b", and each row keeps its column count.
            return string.Join("#", cells.Select(c => (c ?? "").Replace('#', ' ').Replace('\r', ' ').Replace('\n', ' ')));
        }

        private static string Row(params string[] cells)
        {
            // The cast makes the call go to the IEnumerable overload; without it this overload
            // would call itself.
            return Row((IEnumerable<string>)cells);
        }

        /// <summary>
        /// Tried together, so a compact digit string or a dashed value, each with or without a
        /// time, is accepted.
        /// </summary>
        private static readonly string[] ServiceDateFormats = { "yyyyMMddHHmmss", "yyyyMMdd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };

        /// <summary>A date of the service in the given format; "" when there is none.</summary>
        private static string Date(string value, string format)
        {
            DateTime date;
            // Null and surrounding spaces are tolerated. Output uses the invariant culture, so
            // separators appear exactly as the format gives them.
            return DateTime.TryParseExact((value ?? "").Trim(), ServiceDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                ? date.ToString(format, CultureInfo.InvariantCulture) : "";
        }

        #endregion
    }
}
