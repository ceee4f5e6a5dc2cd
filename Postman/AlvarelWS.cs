/*
 * Runs one command of the program at a time. runOperation stores the command's credentials, then
 * either hands the command to RunSync or builds a ServiceClient and lets Run map the operation to
 * its HTTP calls, which write their parsed replies into the response's wsResponses dictionary
 * under fixed keys. SetError turns any exception on that path into the error object the screens
 * read, and Logged appends the outcome to the trace. Helper methods build resource paths and fetch
 * the pieces that several operations share, such as a patient's references or a referral's
 * results. The public get* lookups reuse the credentials kept by the last runOperation, so until a
 * command has run they pass null credentials to BasicAuthorization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.References;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using Postman.Services;
using Xsd = Model.DoctorApi.GeneratedClassFromXSD;

namespace Postman
{
    /// <summary>
    /// The client of the national e-prescription service, whose address is the appSettings key
    /// EPrescriptionServiceUrl. runOperation carries out one command of the program: it calls the
    /// service (with the doctor's credentials, HTTP basic), and puts the parts of the reply, under
    /// the names the screens read them by, into a WsResponseToUI, or the service's error into it.
    /// The synchronous get* calls use the credentials of the last command.
    /// </summary>
    public static partial class AlvarelWS
    {
        /// <summary>
        /// This is the name of the appSettings key, not the address itself. ServiceClient receives
        /// this name, and Logged reads the address through it for each trace line.
        /// </summary>
        public const string ServiceUrlSetting = "EPrescriptionServiceUrl";

        /// <summary>
        /// Every runOperation call writes these before its operation runs, and SessionService reads
        /// them. They are static, so the latest command's credentials serve all later get* calls,
        /// whoever makes them.
        /// </summary>
        private static string sessionUsername;
        private static string sessionPassword;

        public static WsResponseToUI runOperation(AlvarelWS_CMD_Generic cmd, SyncProgress progress = null)
        {
            WsResponseToUI response = new WsResponseToUI();
            try
            {
                // The cast sits inside the try, so a command of another AlvarelWS_CMD_Generic type
                // ends as an InvalidCastException. SetError reports it with code 0, and no
                // credentials are stored.
                AlvarelWS_CMD command = (AlvarelWS_CMD)cmd;
                sessionUsername = command.ws_docUsername;
                sessionPassword = command.ws_docPassword;
                // RunSync answers the commands listed in SyncOperations, and its response is
                // logged and returned as it is, without this method setting the success message.
                // An exception from RunSync falls to the catch below like any other.
                if (SyncOperations.Contains(command.wsOperation))
                    return Logged(RunSync(command, progress), cmd, ServiceUrlSetting);
                // Each call builds a new ServiceClient with HTTP basic credentials taken from the
                // command. Run writes its results straight into response.wsResponses.
                Run(command, new ServiceClient(ServiceUrlSetting, ServiceClient.BasicAuthorization(command.ws_docUsername, command.ws_docPassword)), response.wsResponses);
                // Reached only when Run returned without throwing; the Greek text is the success
                // message shown to the user.
                response.setUserMsg("Η ενέργεια ολοκληρώθηκε επιτυχώς.");
            }
            catch (Exception ex)
            {
                // Entries Run had already written into wsResponses before the exception stay in
                // the reply, next to the error. For example, a refused issue keeps the "Overrides"
                // list, and GET_ACTIVE_VISIT keeps "visit" and "Limits" when a later lookup fails.
                SetError(response, ex);
            }
            // Both the success and the error path of Run are traced here; the sync path is traced
            // on its own return.
            return Logged(response, cmd, ServiceUrlSetting);
        }

        /// <summary>
        /// Shared by all Logged calls, so that appends to trace.log from concurrent callers are
        /// written one at a time.
        /// </summary>
        private static readonly object traceLock = new object();

        /// <summary>
        /// While AppConfigManager.LogCalls is on, writes the call to the program's trace (trace.log
        /// beside it): the operation, the service's address and the reply's status or error.
        /// </summary>
        internal static T Logged<T>(T response, AlvarelWS_CMD_Generic cmd, string serviceUrlSetting) where T : WsResponseToUI
        {
            // Nothing is written while LogCalls is off. Each entry is one line: local time as
            // yyyy-MM-dd HH:mm:ss, " [Call] ", the operation, the current value of the appSettings
            // key (a missing key concatenates as empty), then "OK" or "error: " with the user
            // message. File.AppendAllText creates the file when it does not exist.
            if (Utilities.AppConfigManager.LogCalls)
                lock (traceLock)
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trace.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [Call] " + cmd.wsOperation + " "
                        + System.Configuration.ConfigurationManager.AppSettings[serviceUrlSetting] + " " + (response.hasError() ? "error: " + response.getUserMsg() : "OK") + Environment.NewLine);
            // The same object comes back, typed as T, so callers can wrap a return in Logged and
            // keep the derived response type.
            return response;
        }

        /// <summary>
        /// Puts an exception into the reply the way the screens expect it: a refusal of the service
        /// as an IncorrectWSResponseErrorObj with its code and broken rules, an unreadable reply as a
        /// ParsingResponseErrorObj, anything else (the service cannot be reached, an argument is
        /// missing) as an IncorrectWSResponseErrorObj with code 0.
        /// </summary>
        internal static void SetError(WsResponseToUI response, Exception ex)
        {
            // The checks run in order. A ServiceErrorException is matched first, so only other
            // exceptions reach the parsing and fallback branches.
            if (ex is ServiceErrorException)
            {
                ServiceErrorException serviceError = (ServiceErrorException)ex;
                // The service's numeric Code is cast to APPI_ERROR_CODES as it stands. Its message
                // serves both as the error object's text and as the user message.
                response.setError(NewIncorrectResponse(response, (APPI_ERROR_CODES)serviceError.Code, serviceError.Message, serviceError.Violations), serviceError.Message);
                // Tells the screens which entity the refusal concerns, as the service named it.
                response.IdentifierForErroneousEntity = serviceError.Entity;
            }
            else if (ex is ParsingException || ex is JsonException)
            {
                // The technical text joins the exception's message with its inner exception's
                // message. With no inner exception it joins an empty string, which leaves a
                // trailing space. The user sees a fixed Greek message instead.
                response.setError(new ParsingResponseErrorObj(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "")), "Η απάντηση της υπηρεσίας δεν ήταν δυνατό να διαβαστεί.");
            }
            else
            {
                // Every other exception lands here with code APPI_CASE0. That includes the
                // ArgumentException from Arg, the NotSupportedException from Run's default case, a
                // cast or missing-key failure while reading cmd.data, and WebException. Only
                // WebException gets the Greek prefix for an unavailable service; the rest show
                // their own message.
                string message = ex is WebException ? "Η υπηρεσία δεν είναι διαθέσιμη: " + ex.Message : ex.Message;
                response.setError(NewIncorrectResponse(response, APPI_ERROR_CODES.APPI_CASE0, message, null), message);
            }
        }

        private static IncorrectWSResponseErrorObj NewIncorrectResponse(WsResponseToUI response, APPI_ERROR_CODES code, string message, List<ViolationDetail> violations)
        {
            // A WsResponseToUI_MyDATA reply gets the MyDATA error type, which is built without the
            // violations list; every other reply carries the broken rules.
            return response is WsResponseToUI_MyDATA ? new IncorrectWSResponseErrorObj_MyDATA(code, message) : new IncorrectWSResponseErrorObj(code, message, violations);
        }

        /// <summary>
        /// Reads a required entry of cmd.data as text.
        /// </summary>
        private static string Arg(AlvarelWS_CMD_Generic cmd, string key)
        {
            object value;
            // A missing key and a key present with null are both refused with an ArgumentException
            // naming the key and the operation, which SetError reports with code 0.
            if (!cmd.data.TryGetValue(key, out value) || value == null)
                throw new ArgumentException("Λείπει το στοιχείο " + key + " της εντολής " + cmd.wsOperation + ".");
            // Convert.ToString turns non-string values into text, so a number 42 becomes "42".
            return Convert.ToString(value);
        }

        /// <summary>
        /// Does the same lookup as Arg, but returns null instead of throwing, for query parameters
        /// and body fields that may be absent.
        /// </summary>
        private static string OptionalArg(AlvarelWS_CMD_Generic cmd, string key)
        {
            object value;
            // The null is passed on as it is, to WithQuery or into a JSON body.
            return cmd.data.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : null;
        }

        /// <summary>
        /// Uses default Json.NET settings, so null members are written as JSON null rather than
        /// left out; the visit bodies' OptionalArg results are an example.
        /// </summary>
        private static string Json(object document)
        {
            return JsonConvert.SerializeObject(document);
        }

        /// <summary>
        /// Maps one operation to its service calls. r is the response's wsResponses dictionary, and
        /// each case writes its results under the key names the screens read. Service errors travel
        /// up to runOperation; only Issue catches one, and it rethrows.
        /// </summary>
        private static void Run(AlvarelWS_CMD cmd, ServiceClient service, Dictionary<string, object> r)
        {
            switch (cmd.wsOperation)
            {
                case AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS:
                    // GetXml and PostXml return typed replies in the XSD-generated classes.
                    // GetJson and PostJson return raw strings, which stay strings unless a case
                    // deserializes them.
                    r["DoctorsPrescribingUnits"] = service.GetXml<Xsd.SearchDoctorsPrescribingUnits.SearchDoctorsPrescribingUnits>("doctor/units");
                    break;

                case AlvarelWS_OPERATION.GET_TREATMENT_PROTOCOLS_AND_LIMITS_AND_UNIT:
                case AlvarelWS_OPERATION.GET_LIMITS_AND_UNIT:
                    // Selecting the unit makes it the one the doctor's documents are issued in.
                    r["Limits"] = service.PostXml<Xsd.SearchUserUnitLimits.SearchUserUnitLimits>("doctor/units/" + ServiceClient.Segment(Arg(cmd, "UnitId")) + "/select", "");
                    // Both operations select the unit first; only the protocols variant adds the
                    // doctor's protocols, flattened by TreatmentProtocolsByDoctor.
                    if (cmd.wsOperation == AlvarelWS_OPERATION.GET_TREATMENT_PROTOCOLS_AND_LIMITS_AND_UNIT)
                        r["TreatmentProtocolsByDoctor"] = TreatmentProtocolsByDoctor(service);
                    break;

                case AlvarelWS_OPERATION.GET_ACTIVE_VISIT:
                    {
                        string unitId = Arg(cmd, "UnitId");
                        // The active visit is looked up per unit, and its raw JSON goes to
                        // "visit". The unit's limits are read every time, whether or not a visit
                        // is active.
                        string visit = service.GetJson(ServiceClient.WithQuery("visits/active", "unitId", unitId));
                        r["visit"] = visit;
                        r["Limits"] = service.GetXml<Xsd.SearchUserUnitLimits.SearchUserUnitLimits>("doctor/units/" + ServiceClient.Segment(unitId) + "/limits");
                        // A reply of JSON null, meaning no active visit, parses to a token of type
                        // Null, which the next line checks.
                        JToken active = JToken.Parse(visit);
                        // Without an active visit, amka stays null. With one, the explicit string
                        // conversion of patientAMKA.value yields null when that value is JSON
                        // null, so such a visit also takes the no-patient branch.
                        string amka = active.Type == JTokenType.Null ? null : (string)active["patientAMKA"]["value"];
                        // The no-patient branch sets "patient" and "TreatmentProtocolSteps" to
                        // null but writes no consent keys. The two consent keys therefore appear
                        // only when there is a patient.
                        if (amka == null)
                        {
                            r["patient"] = null;
                            r["TreatmentProtocolSteps"] = null;
                        }
                        else
                        {
                            r["patient"] = Patient(service, amka);
                            // The steps are fetched by the visit's barcode, read from
                            // visitBarcode.value of the same JSON.
                            r["TreatmentProtocolSteps"] = service.GetXml<Xsd.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol>("visits/" + ServiceClient.Segment((string)active["visitBarcode"]["value"]) + "/steps");
                            r["patientConsentForNoPaperPre"] = ConsentForPrescriptions(service, amka);
                            r["patientConsentForNoPaperRef"] = ConsentForReferrals(service, amka);
                        }
                        // Runs in both branches; with a null amka it writes empty lists without
                        // calling the service.
                        References(service, amka, r);
                        break;
                    }

                case AlvarelWS_OPERATION.GET_VISIT_BY_BARCODE:
                    {
                        string json = service.GetJson("visits/" + ServiceClient.Segment(Arg(cmd, "VisitId")));
                        // The raw JSON and its deserialized JSVisit are both kept, under different
                        // keys. The AMKA for the references comes from the deserialized form.
                        JSVisit visit = JsonConvert.DeserializeObject<JSVisit>(json);
                        r["jsvisit"] = visit;
                        r["jsonData_GetVisitData"] = json;
                        References(service, visit.patientAMKA.value, r);
                        break;
                    }

                case AlvarelWS_OPERATION.CANCEL_VISIT:
                    r["visit"] = service.PostJson("visits/" + ServiceClient.Segment(Arg(cmd, "VisitId")) + "/cancel", "");
                    break;

                case AlvarelWS_OPERATION.DELETE_VISIT_STEP:
                    service.Post("visits/" + ServiceClient.Segment(Arg(cmd, "visitId")) + "/steps/" + ServiceClient.Segment(Arg(cmd, "stepId")) + "/delete");
                    break;

                case AlvarelWS_OPERATION.GET_PRESCRIPTION_BY_BARCODE:
                case AlvarelWS_OPERATION.GET_PRESCRIPTION_FROM_HISTORY:
                    {
                        // From history, the prescription is read under the patient's path, with
                        // the optional consent as a query value; by barcode, it is read directly.
                        // Both store the raw JSON.
                        string prescription = cmd.wsOperation == AlvarelWS_OPERATION.GET_PRESCRIPTION_FROM_HISTORY
                            ? service.GetJson(ServiceClient.WithQuery("patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/prescriptions/" + ServiceClient.Segment(Arg(cmd, "preBarcode")), "consent", OptionalArg(cmd, "patientsConsent")))
                            : service.GetJson("prescriptions/" + ServiceClient.Segment(Arg(cmd, "preBarcode")));
                        r["jsonData_GetPrescriptionData"] = prescription;
                        // Only the presence of the key counts, not its value. The prescription
                        // JSON is deserialized here just to take its patient's AMKA.
                        if (cmd.data.ContainsKey("getNoPaperConsent"))
                            r["patientConsentForNoPaper"] = ConsentForPrescriptions(service, JsonConvert.DeserializeObject<JSPrescription>(prescription).patientAMKA.value);
                        break;
                    }

                case AlvarelWS_OPERATION.WI_setPrescription:
                case AlvarelWS_OPERATION.WI_setPrescription_Temporarily:
                    // The temporary parameter is "true" only for the _Temporarily operation and
                    // null otherwise. The JSPrescription comes straight from cmd.data, so a
                    // missing "Prescription" entry, or one of another type, throws and is reported
                    // with code 0. Going through Issue lets a refusal with broken rules bring the
                    // "Overrides" list.
                    r["prescription"] = Issue(service, ServiceClient.WithQuery("prescriptions", "temporary", cmd.wsOperation == AlvarelWS_OPERATION.WI_setPrescription_Temporarily ? "true" : null),
                        Json((JSPrescription)cmd.data["Prescription"]), r);
                    break;

                case AlvarelWS_OPERATION.CANCEL_PRESCRIPTION:
                case AlvarelWS_OPERATION.CANCEL_PRESCRIPTION_HL7:
                    // Both cancel operations use the same endpoint and store the service's JSON
                    // reply.
                    r["prescription"] = service.PostJson("prescriptions/" + ServiceClient.Segment(Arg(cmd, "PrescriptionId")) + "/cancel", "");
                    break;

                case AlvarelWS_OPERATION.NO_PAPER_PRESCRIPTION:
                    service.Post("prescriptions/" + ServiceClient.Segment(Arg(cmd, "preBarcode")) + "/nopaper");
                    break;

                case AlvarelWS_OPERATION.FETCH_PRESCRIPTIONS_INFO:
                    // Filters missing from the command are passed as null. GetAllPages gets a
                    // counter of the items on a page (zero for a page without contents) and the
                    // page's totalEntries. The key holds the list of page objects, not their
                    // items.
                    r["Prescriptions"] = service.GetAllPages<Xsd.SearchPrescriptions.SearchPrescriptions>(
                        ServiceClient.WithQuery("prescriptions", "amka", OptionalArg(cmd, "amka"), "fromDate", OptionalArg(cmd, "fromDate"), "toDate", OptionalArg(cmd, "toDate"), "unitId", OptionalArg(cmd, "UnitId")),
                        page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries);
                    break;

                case AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE:
                case AlvarelWS_OPERATION.GET_REFERRAL_FROM_HISTORY:
                case AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE_FOR_EDIT:
                    {
                        string barcode = Arg(cmd, "refBarcode");
                        string referral = cmd.wsOperation == AlvarelWS_OPERATION.GET_REFERRAL_FROM_HISTORY
                            ? service.GetJson(ServiceClient.WithQuery("patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/referrals/" + ServiceClient.Segment(barcode), "consent", OptionalArg(cmd, "patientsConsent")))
                            : service.GetJson("referrals/" + ServiceClient.Segment(barcode));
                        r["jsonData_GetReferralData"] = referral;
                        // The referral is deserialized for all three operations, even when neither
                        // consent nor exam limits is asked for, so a reply that does not read as a
                        // JSReferral ends in a parsing error.
                        string amka = JsonConvert.DeserializeObject<JSReferral>(referral).patientAMKA.value;
                        // As with getNoPaperConsent, only the presence of the key matters. The
                        // results are collected over all pages, and the second function returns
                        // null, so no total is given.
                        if (cmd.data.ContainsKey("requestExamResults"))
                            r["examResults"] = service.GetAllPages<Xsd.SearchExaminationResults.SearchExaminationResults>("referrals/" + ServiceClient.Segment(barcode) + "/results",
                                page => page.contents == null ? 0 : page.contents.Count, page => null);
                        if (cmd.data.ContainsKey("getNoPaperConsent"))
                            r["patientConsentForNoPaper"] = ConsentForReferrals(service, amka);
                        // Only the edit variant reads the patient's examination limits, using the
                        // AMKA taken from the referral.
                        if (cmd.wsOperation == AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE_FOR_EDIT)
                            r["examLimits"] = service.GetXml<Xsd.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit>("patients/" + ServiceClient.Segment(amka) + "/exam-limits");
                        break;
                    }

                case AlvarelWS_OPERATION.WI_setReferral:
                case AlvarelWS_OPERATION.WI_setReferral_Temporarily:
                    r["referral"] = Issue(service, ServiceClient.WithQuery("referrals", "temporary", cmd.wsOperation == AlvarelWS_OPERATION.WI_setReferral_Temporarily ? "true" : null),
                        Json((JSReferral)cmd.data["Referral"]), r);
                    break;

                case AlvarelWS_OPERATION.CANCEL_REFERRAL:
                    r["referral"] = service.PostJson("referrals/" + ServiceClient.Segment(Arg(cmd, "ReferralId")) + "/cancel", "");
                    break;

                case AlvarelWS_OPERATION.NO_PAPER_EXPRES:
                    service.Post("referrals/" + ServiceClient.Segment(Arg(cmd, "refBarcode")) + "/nopaper");
                    break;

                case AlvarelWS_OPERATION.FETCH_REFERRALS_INFO:
                    r["Referrals"] = service.GetAllPages<Xsd.SearchReferrals.SearchReferrals>(
                        ServiceClient.WithQuery("referrals", "amka", OptionalArg(cmd, "amka"), "fromDate", OptionalArg(cmd, "fromDate"), "toDate", OptionalArg(cmd, "toDate")),
                        page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries);
                    break;

                case AlvarelWS_OPERATION.PRINT:
                case AlvarelWS_OPERATION.PREP_FOR_PRINT:
                case AlvarelWS_OPERATION.PRINT_PDF:
                    {
                        // printType and number are required. AMKA and consent are optional query
                        // values.
                        string printType = Arg(cmd, "printType");
                        string number = Arg(cmd, "number");
                        byte[] pdf = service.GetBytes(ServiceClient.WithQuery("print", "printType", printType, "number", number, "amka", OptionalArg(cmd, "amka"), "consent", OptionalArg(cmd, "patientsConsent")));
                        // The PDF goes to the temp folder under printType_number_timestamp.pdf;
                        // printType "X" and number "5" give "X_5_" followed by yyyyMMddHHmmss. The
                        // timestamp has one-second resolution, and WriteAllBytes replaces an
                        // existing file of that name.
                        string filename = Path.Combine(Path.GetTempPath(), printType + "_" + number + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf");
                        File.WriteAllBytes(filename, pdf);
                        // Only the path goes into the reply; the PDF bytes are not kept there.
                        r["filename"] = filename;
                        break;
                    }

                case AlvarelWS_OPERATION.GET_COPY_DOCTOR_INFO:
                    r["CopyDoctor"] = service.GetXml<Xsd.GetCopyDoctor.GetCopyDoctor>("doctors/" + ServiceClient.Segment(Arg(cmd, "amka")));
                    break;

                case AlvarelWS_OPERATION._GetDoctorOpinion:
                    r["DoctorOpinion"] = service.GetXml<Xsd.GetDoctorOpinion.GetDoctorOpinion>("patients/" + ServiceClient.Segment(Arg(cmd, "patientamka")) + "/opinions/" + ServiceClient.Segment(Arg(cmd, "barcode")));
                    break;

                case AlvarelWS_OPERATION.GET_PATIENT_ALLERGIES:
                case AlvarelWS_OPERATION.PATIENT_ALLERGIES_GET:
                    r["patientAllergies"] = service.GetXml<Xsd.GetPatientAllergies.GetPatientAllergies>("patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/allergies");
                    break;

                case AlvarelWS_OPERATION.PATIENT_ALLERGIES_UPD:
                case AlvarelWS_OPERATION.ALVAREL_PATIENT_ALLERGIES_UPDATE:
                    // The body is sent as the command gives it, and the reply goes under the same
                    // key and type the two read operations use.
                    r["patientAllergies"] = service.PostXml<Xsd.GetPatientAllergies.GetPatientAllergies>("patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/allergies", Arg(cmd, "body"));
                    break;

                case AlvarelWS_OPERATION.YPOSTIRIKTIKA_ASTHENI_SINTAGOLOGISIS_OU_DRWNTOS:
                    r["groupOfActiveSubstances"] = service.PostXml<Xsd.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient>(
                        ProtocolPath(Arg(cmd, "amka"), Arg(cmd, "id")) + "/steps/" + ServiceClient.Segment(Arg(cmd, "stepId")) + "/substances", Arg(cmd, "body"));
                    break;

                case AlvarelWS_OPERATION.ENARXI_VIMATOS_ANTIMETOPISIS_ASTHENI:
                    r["groupOfActiveSubstances"] = service.PostXml<Xsd.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient>(
                        ProtocolPath(Arg(cmd, "amka"), Arg(cmd, "trProtocolId")) + "/steps/" + ServiceClient.Segment(Arg(cmd, "trProtocolStepId")) + "/repeat", "");
                    break;

                case AlvarelWS_OPERATION.WI_confirmDHPCMessages:
                    service.Post("doctor/dhpc-messages/confirm", Arg(cmd, "body"));
                    break;

                case AlvarelWS_OPERATION.DEACTIVATE_TREATMENT_PROTOCOLS:
                    // The body is optional here, unlike the other posts, which take Arg(cmd,
                    // "body").
                    service.Post(ProtocolPath(Arg(cmd, "amka"), Arg(cmd, "trProtocolId")) + "/deactivate", OptionalArg(cmd, "body"));
                    break;

                case AlvarelWS_OPERATION.SET_REFERENCE_ANSWER:
                    {
                        string amka = Arg(cmd, "amka");
                        // The service's reply to the post is not kept. Both of the patient's
                        // reference lists are read again afterwards, so the reply carries them as
                        // the service returns them after the save.
                        service.PostJson(ServiceClient.WithQuery("patients/" + ServiceClient.Segment(amka) + "/references", "visitId", OptionalArg(cmd, "activeVisitId")), Json((JSReference)cmd.data["Reference"]));
                        References(service, amka, r);
                        break;
                    }

                case AlvarelWS_OPERATION.GetSocInsur:
                    // Reads every page of social insurances and flattens their items into one
                    // list; a page without contents adds nothing.
                    r["SocialInsurances"] = service.GetAllPages<Xsd.SearchSocialInsurances.SearchSocialInsurances>("social-insurances", page => page.contents == null ? 0 : page.contents.Count, page => null)
                        .SelectMany(page => page.contents ?? new List<Xsd.SearchSocialInsurances.PageItem>()).ToList();
                    break;

                case AlvarelWS_OPERATION.FETCH_MD_SPEC_DATA:
                    {
                        // The prescriptions the service holds for the period, for the program to
                        // compare with its own, and whether its medicines are still the service's.
                        r["preBarcodes"] = service.GetAllPages<Xsd.SearchPrescriptions.SearchPrescriptions>(
                            ServiceClient.WithQuery("prescriptions", "fromDate", Arg(cmd, "fromDate"), "toDate", Arg(cmd, "toDate")),
                            page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries)
                            .SelectMany(page => page.contents ?? new List<Xsd.SearchPrescriptions.PageItem>()).Select(item => item.barcode).ToList();
                        // Asks only for the first page of medicines changed since the stored date,
                        // because its totalEntries is enough to tell whether anything changed.
                        Xsd.SearchNewOrUpdatedMedicines.SearchNewOrUpdatedMedicines changed = service.GetXml<Xsd.SearchNewOrUpdatedMedicines.SearchNewOrUpdatedMedicines>(
                            ServiceClient.WithQuery("masterdata/medicines", "from", Arg(cmd, "MedicineLastUpdatedAtFromDB"), "page", "1"));
                        // True only when totalEntries is exactly the string "0"; a total of "3",
                        // or a null one, gives false.
                        r["MDMedicinesUpToDate"] = changed.totalEntries == "0";
                        break;
                    }

                case AlvarelWS_OPERATION.WI_getPatient:
                    {
                        Xsd.SearchPatientInfo.SearchPatientInfo patient = Patient(service, Arg(cmd, "amka"));
                        r["patient"] = patient;
                        // A patient without a last prescription date gets an empty string rather
                        // than null.
                        r["lastPrescriptionDt"] = patient.lastPrescriptionDate ?? "";
                        break;
                    }

                // The visits of the doctor's selected unit: started for a patient and insurance,
                // changed, closed (charged or not), reopened once closed. Rules a visit breaks are
                // overridden with the reasons the command carries ("overrides").
                case AlvarelWS_OPERATION.WI_createVisit:
                    // The body always carries all six keys, and optional ones missing from the
                    // command go out as JSON null. The Arg calls in the initializer run before the
                    // post, so a missing amka, insuranceId or UnitId fails the command without
                    // calling the service.
                    r["visit"] = Issue(service, ServiceClient.WithQuery("visits", "unitId", Arg(cmd, "UnitId")), Json(new Dictionary<string, string>
                    {
                        { "patientAMKA", Arg(cmd, "amka") }, { "insuranceId", Arg(cmd, "insuranceId") }, { "visitCause", OptionalArg(cmd, "visitCause") },
                        { "visitComments", OptionalArg(cmd, "visitComments") }, { "uninsuredException", OptionalArg(cmd, "uninsuredException") }, { "overrides", OptionalArg(cmd, "overrides") }
                    }), r);
                    break;

                case AlvarelWS_OPERATION.WI_updateVisit:
                    // Not sent through Issue, so a refusal here does not bring the override types.
                    r["visit"] = service.PostJson("visits/" + ServiceClient.Segment(Arg(cmd, "VisitId")) + "/update", Json(new Dictionary<string, string>
                    {
                        { "visitCause", OptionalArg(cmd, "visitCause") }, { "visitComments", OptionalArg(cmd, "visitComments") }
                    }));
                    break;

                case AlvarelWS_OPERATION.WI_closeVisit:
                    // "xreosimi" is required. Because the close goes through Issue, a close
                    // refused for broken rules fills "Overrides" for a second attempt with
                    // reasons.
                    r["visit"] = Issue(service, "visits/" + ServiceClient.Segment(Arg(cmd, "VisitId")) + "/close", Json(new Dictionary<string, string>
                    {
                        { "xreosimi", Arg(cmd, "xreosimi") }, { "overrides", OptionalArg(cmd, "overrides") }
                    }), r);
                    break;

                case AlvarelWS_OPERATION.WI_openVisit:
                    r["visit"] = service.PostJson("visits/" + ServiceClient.Segment(Arg(cmd, "VisitId")) + "/open", "");
                    break;

                case AlvarelWS_OPERATION.WI_getFreeVisitsLimit:
                    // Without a VisitId, null is passed as the query value.
                    r["visitQuota"] = service.GetXml<Xsd.GetVisitLimitWithoutCharge.GetVisitLimitWithoutCharge>(ServiceClient.WithQuery("doctor/visit-quota", "visitId", OptionalArg(cmd, "VisitId")));
                    break;

                case AlvarelWS_OPERATION.WI_getRelocationData_Barcode:
                    // Stores the raw JSON reply; the AMKA is an optional query value.
                    r["reference"] = service.GetJson(ServiceClient.WithQuery("references/" + ServiceClient.Segment(Arg(cmd, "barcode")), "amka", OptionalArg(cmd, "amka")));
                    break;

                // A referral executed (dispensed) by the doctor: found for execution, executed
                // wholly or in the examinations given, and the results of its examinations.
                case AlvarelWS_OPERATION.WI_getReferralDataInitial_Barcode:
                    {
                        string barcode = Arg(cmd, "refBarcode");
                        r["referral"] = service.GetJson("referrals/" + ServiceClient.Segment(barcode));
                        // The referral's raw JSON and the list of its result pages are read one
                        // after the other with the same barcode.
                        r["examResults"] = ExaminationResults(service, barcode);
                        break;
                    }

                case AlvarelWS_OPERATION.WI_completeReferral:
                case AlvarelWS_OPERATION.WI_completeReferralPartly:
                    // Full execution passes null for examIds. The partial one requires "examIds"
                    // and passes it as given.
                    r["referral"] = service.PostJson(ServiceClient.WithQuery("referrals/" + ServiceClient.Segment(Arg(cmd, "refBarcode")) + "/execute",
                        "examIds", cmd.wsOperation == AlvarelWS_OPERATION.WI_completeReferralPartly ? Arg(cmd, "examIds") : null), "");
                    break;

                case AlvarelWS_OPERATION.WI_getCompletedReferrals:
                    // Reads the executed referrals, optionally within dates, and deserializes them
                    // to a list of JSReferral. A reply that does not read as that list ends in a
                    // parsing error.
                    r["jsreferrals"] = JsonConvert.DeserializeObject<List<JSReferral>>(service.GetJson(ServiceClient.WithQuery("referrals/executed",
                        "fromDate", OptionalArg(cmd, "fromDate"), "toDate", OptionalArg(cmd, "toDate"))));
                    break;

                case AlvarelWS_OPERATION.WI_getReferralResultsKeysData:
                    {
                        string barcode = Arg(cmd, "refBarcode");
                        // Ids are split on commas with empty pieces dropped, so "12,,15" makes one
                        // request for 12 and then one for 15. ToList runs the requests here,
                        // inside runOperation's try, and the first failing request ends the
                        // command.
                        r["ExamIndicatorRelations"] = Arg(cmd, "examIds").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(id => service.GetXml<Xsd.SearchExamIndicatorRelations.SearchExamIndicatorRelations>("examinations/" + ServiceClient.Segment(id) + "/indicators")).ToList();
                        r["ExaminationResults"] = ExaminationResults(service, barcode);
                        break;
                    }

                case AlvarelWS_OPERATION.WI_setReferralResultsData:
                    {
                        string barcode = Arg(cmd, "refBarcode");
                        // The results are posted first and then read back, so the reply holds the
                        // results as the service returns them after the save.
                        service.Post("referrals/" + ServiceClient.Segment(barcode) + "/results", Arg(cmd, "body"));
                        r["ExaminationResults"] = ExaminationResults(service, barcode);
                        break;
                    }

                // The patient's prescriptions and referrals from every doctor; another doctor's
                // need the patient's consent.
                case AlvarelWS_OPERATION.WI_getHistory:
                    {
                        // Both lists use the same base path and the same optional consent; the
                        // prescriptions are read before the referrals.
                        string path = "patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/history/";
                        r["jsprescriptions"] = JsonConvert.DeserializeObject<List<JSPrescription>>(service.GetJson(ServiceClient.WithQuery(path + "prescriptions", "consent", OptionalArg(cmd, "patientsConsent"))));
                        r["jsreferrals"] = JsonConvert.DeserializeObject<List<JSReferral>>(service.GetJson(ServiceClient.WithQuery(path + "referrals", "consent", OptionalArg(cmd, "patientsConsent"))));
                        break;
                    }

                // The patient's treatment protocols with their steps; with RetrieveProtocolsBySpecialty
                // also the protocols of the doctor's specialty.
                case AlvarelWS_OPERATION.WI_getTreatmentProtocols:
                    r["TreatmentProtocols"] = service.GetXml<Xsd.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.GetUsedTreatmentProtocolsAndDiagnosisByDoctor>("patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/protocols");
                    // Presence of the key alone adds the doctor's protocols, as in
                    // GET_TREATMENT_PROTOCOLS_AND_LIMITS_AND_UNIT.
                    if (cmd.data.ContainsKey("RetrieveProtocolsBySpecialty"))
                        r["TreatmentProtocolsByDoctor"] = TreatmentProtocolsByDoctor(service);
                    break;

                // The patient's biometric values with the catalogue of measurements; a change
                // answers with the values as they stand after it.
                case AlvarelWS_OPERATION.WI_getBiometrics:
                    // The catalogue is read first and the patient's values second, each under its
                    // own key.
                    r["BiometricData"] = service.GetXml<Xsd.SearchBiometricData.SearchBiometricData>("biometrics");
                    r["patientBiometrics"] = service.GetXml<Xsd.GetPatientBiovalues.GetPatientBiovalues>("patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/biometrics");
                    break;

                case AlvarelWS_OPERATION.WI_setBiometrics:
                    r["patientBiometrics"] = service.PostXml<Xsd.GetPatientBiovalues.GetPatientBiovalues>("patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/biometrics", Arg(cmd, "body"));
                    break;

                // A patient's details changed, a patient with a European health insurance card
                // (EKAA) entered, and the code lists of their form.
                case AlvarelWS_OPERATION.WI_getPatientData:
                    r["genders"] = service.GetXml<Xsd.SearchGenders.SearchGenders>("genders");
                    r["countries"] = service.GetXml<Xsd.SearchCountries.SearchCountries>("countries");
                    break;

                case AlvarelWS_OPERATION.WI_updatePatient:
                    r["patient"] = service.PostXml<Xsd.SearchPatientInfo.SearchPatientInfo>("patients/" + ServiceClient.Segment(Arg(cmd, "amka")), Arg(cmd, "body"));
                    break;

                case AlvarelWS_OPERATION.WI_createPatient:
                    r["patient"] = service.PostXml<Xsd.SearchPatientInfo.SearchPatientInfo>("patients", Arg(cmd, "body"));
                    break;

                // A new reference of the patient to another doctor, and the categories of doctors
                // and the specialities it can be made to.
                case AlvarelWS_OPERATION.WI_getRelocationData:
                    // Categories pass totalEntries to GetAllPages, while specialities pass null.
                    // Both keys hold lists of pages.
                    r["CategoriesOfReferenceDoctors"] = service.GetAllPages<Xsd.SearchCategoriesOfReferenceDoctors.SearchCategoriesOfReferenceDoctors>("reference-doctor-categories",
                        page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries);
                    r["MedicalSpecialities"] = service.GetAllPages<Xsd.SearchMedicalSpecialities.SearchMedicalSpecialities>("specialities", page => page.contents == null ? 0 : page.contents.Count, page => null);
                    break;

                case AlvarelWS_OPERATION.WI_relocate:
                    // Unlike SET_REFERENCE_ANSWER, this keeps the service's JSON reply and does
                    // not read the reference lists again.
                    r["reference"] = service.PostJson(ServiceClient.WithQuery("references", "visitId", OptionalArg(cmd, "activeVisitId")), Json((JSReference)cmd.data["Reference"]));
                    break;

                // The patient's intolerances to the substances of a treatment protocol.
                case AlvarelWS_OPERATION.WS_OPERATION_TREATMENT_PROTOCOL_SAVE_INTOLERANCES:
                    service.Post(ProtocolPath(Arg(cmd, "amka"), Arg(cmd, "trProtocolId")) + "/intolerances", Arg(cmd, "body"));
                    break;

                // The patient is bound to the doctor's e-prescription user: their prescriptions
                // can then be sent to them without paper.
                case AlvarelWS_OPERATION.WS_OPERATION_I_PRESCRIPTION_ACTIVE_USER_BIND:
                    service.Post("patients/" + ServiceClient.Segment(Arg(cmd, "amka")) + "/bind");
                    break;

                default:
                    // Any operation without a case here ends with this exception, which SetError
                    // reports with code 0 and the Greek message naming the operation.
                    throw new NotSupportedException("Η λειτουργία " + cmd.wsOperation + " δεν εκτελείται από την υπηρεσία ηλεκτρονικής συνταγογράφησης.");
            }
        }

        /// <summary>
        /// Issues a document. When the service refuses it for rules that may be overridden, the
        /// kinds of override with their reasons go into the reply under "Overrides", for the doctor
        /// to justify each broken rule and send the document again.
        /// </summary>
        private static string Issue(ServiceClient service, string path, string json, Dictionary<string, object> r)
        {
            try
            {
                return service.PostJson(path, json);
            }
            catch (ServiceErrorException ex) when (ex.Violations.Count > 0)
            {
                // The exception filter lets refusals without violations, and every other
                // exception, pass untouched. A null contents in the catalogue becomes an empty
                // list. If this fetch itself fails, its exception replaces the refusal.
                r["Overrides"] = service.GetXml<Xsd.SearchOverrideTypes.SearchOverrideTypes>("override-types").contents ?? new List<Xsd.SearchOverrideTypes.PageItem>();
                // throw; rethrows the same exception with its stack trace, so SetError still sees
                // the ServiceErrorException with its code and violations.
                throw;
            }
        }

        private static List<Xsd.SearchExaminationResults.SearchExaminationResults> ExaminationResults(ServiceClient service, string referralBarcode)
        {
            // Reads all pages of the referral's results; the second function returns null, so no
            // total is given.
            return service.GetAllPages<Xsd.SearchExaminationResults.SearchExaminationResults>("referrals/" + ServiceClient.Segment(referralBarcode) + "/results",
                page => page.contents == null ? 0 : page.contents.Count, page => null);
        }

        private static string ProtocolPath(string amka, string protocolId)
        {
            // Builds patients/{amka}/protocols/{id}, passing each value through Segment. The
            // intolerance, deactivation, step-substance and repeat operations append their own
            // endings to it.
            return "patients/" + ServiceClient.Segment(amka) + "/protocols/" + ServiceClient.Segment(protocolId);
        }

        private static Xsd.SearchPatientInfo.SearchPatientInfo Patient(ServiceClient service, string amka)
        {
            // Shared by GET_ACTIVE_VISIT and WI_getPatient, which both store the result under
            // "patient".
            return service.GetXml<Xsd.SearchPatientInfo.SearchPatientInfo>("patients/" + ServiceClient.Segment(amka));
        }

        private static Xsd.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription ConsentForPrescriptions(ServiceClient service, string amka)
        {
            // Reads consent for prescriptions without paper. ConsentForReferrals reads the same
            // for referrals, under consent/referrals.
            return service.GetXml<Xsd.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription>("patients/" + ServiceClient.Segment(amka) + "/consent/prescriptions");
        }

        private static Xsd.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres ConsentForReferrals(ServiceClient service, string amka)
        {
            return service.GetXml<Xsd.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres>("patients/" + ServiceClient.Segment(amka) + "/consent/referrals");
        }

        private static List<Xsd.SearchTreatmentProtocolsByDoctor.PageItem> TreatmentProtocolsByDoctor(ServiceClient service)
        {
            // Reads every page of the doctor's protocols and flattens their items into one list;
            // pages without contents add none.
            return service.GetAllPages<Xsd.SearchTreatmentProtocolsByDoctor.SearchTreatmentProtocolsByDoctor>("doctor/protocols", page => page.contents == null ? 0 : page.contents.Count, page => null)
                .SelectMany(page => page.contents ?? new List<Xsd.SearchTreatmentProtocolsByDoctor.PageItem>()).ToList();
        }

        /// <summary>
        /// The references of the patient to the doctor from other doctors and those the doctor made;
        /// empty lists without a patient.
        /// </summary>
        private static void References(ServiceClient service, string amka, Dictionary<string, object> r)
        {
            // Both lists use the same doctor/references path and differ only in direction:
            // incoming for other doctors' references, outgoing for the doctor's own. The empty
            // lists have the same element type as the fetched ones.
            r["ReferencesOfAnotherDoctor"] = amka == null ? new List<Xsd.SearchReferenceOfAnotherDoctor.SearchReferenceOfAnotherDoctor>()
                : service.GetAllPages<Xsd.SearchReferenceOfAnotherDoctor.SearchReferenceOfAnotherDoctor>(ServiceClient.WithQuery("doctor/references", "direction", "incoming", "amka", amka),
                    page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries);
            r["ReferencesOfSameDoctor"] = amka == null ? new List<Xsd.SearchReferenceOfSameDoctor.SearchReferenceOfSameDoctor>()
                : service.GetAllPages<Xsd.SearchReferenceOfSameDoctor.SearchReferenceOfSameDoctor>(ServiceClient.WithQuery("doctor/references", "direction", "outgoing", "amka", amka),
                    page => page.contents == null ? 0 : page.contents.Count, page => page.totalEntries);
        }

        /// <summary>
        /// The client with the credentials of the last command; a refusal or a failure of the
        /// service is thrown as it is.
        /// </summary>
        private static ServiceClient SessionService()
        {
            // Builds a new client on each call. Before any runOperation, both fields are null and
            // are passed to BasicAuthorization as they are.
            return new ServiceClient(ServiceUrlSetting, ServiceClient.BasicAuthorization(sessionUsername, sessionPassword));
        }

        public static List<Xsd.SearchApplicationParameters.PageItem> getApplicationParameters()
        {
            // Each of these list lookups turns a null contents into an empty list, so callers get
            // an empty list rather than null.
            return SessionService().GetXml<Xsd.SearchApplicationParameters.SearchApplicationParameters>("application-parameters").contents ?? new List<Xsd.SearchApplicationParameters.PageItem>();
        }

        public static List<Xsd.SearchAllergiesTypes.ListItem> getAllergiesTypes()
        {
            // The allergy types come in item, not contents.
            return SessionService().GetXml<Xsd.SearchAllergiesTypes.SearchAllergiesTypes>("allergies/types").item ?? new List<Xsd.SearchAllergiesTypes.ListItem>();
        }

        public static List<Xsd.SearchAllergiesReactions.PageItem> getAllergiesReactions()
        {
            return SessionService().GetXml<Xsd.SearchAllergiesReactions.SearchAllergiesReactions>("allergies/reactions").contents ?? new List<Xsd.SearchAllergiesReactions.PageItem>();
        }

        public static List<Xsd.SearchMedicalSpecialities.PageItem> getSearchMedicalSpecialities()
        {
            return SessionService().GetXml<Xsd.SearchMedicalSpecialities.SearchMedicalSpecialities>("specialities").contents ?? new List<Xsd.SearchMedicalSpecialities.PageItem>();
        }

        public static Xsd.GetDoctorInfo.GetDoctorInfo getDoctorInfo()
        {
            return SessionService().GetXml<Xsd.GetDoctorInfo.GetDoctorInfo>("doctor");
        }

        public static List<Xsd.SearchDoctorFavoriteExaminations.SearchDoctorFavoriteExaminations> getDoctorFavoriteExaminations()
        {
            // Returns the pages themselves, not flattened items, and gives no total.
            return SessionService().GetAllPages<Xsd.SearchDoctorFavoriteExaminations.SearchDoctorFavoriteExaminations>("doctor/favorite-examinations",
                page => page.contents == null ? 0 : page.contents.Count, page => null);
        }

        public static List<Xsd.SearchIntolerances.SearchIntolerances> getTreatmentProtocolIntolerances(string treatmentProtocolId)
        {
            // Reads the intolerances by protocol id alone, without the patient path that
            // ProtocolPath builds.
            return SessionService().GetAllPages<Xsd.SearchIntolerances.SearchIntolerances>("protocols/" + ServiceClient.Segment(treatmentProtocolId) + "/intolerances",
                page => page.contents == null ? 0 : page.contents.Count, page => null);
        }

        public static List<Xsd.SearchConsumablesTypes.PageItem> getConsumablesTypes()
        {
            return SessionService().GetXml<Xsd.SearchConsumablesTypes.SearchConsumablesTypes>("consumables/types").contents ?? new List<Xsd.SearchConsumablesTypes.PageItem>();
        }
    }
}
