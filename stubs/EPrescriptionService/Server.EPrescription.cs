// Stand-in for the national e-prescription service: the calls of the program's Postman client
// (AlvarelWS.runOperation and its get* calls), answered from the Store.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EPrescriptionService
{
    public partial class Server
    {
        /// <summary>
        /// Code lists and other documents that are served as they are stored (one page at a time
        /// when they are lists).
        /// </summary>
        private static readonly string[] StoredLists = { "application-parameters", "allergies/types", "allergies/reactions", "specialities", "consumables/types", "social-insurances", "doctor/protocols", "doctor/favorite-examinations", "override-types", "biometrics", "genders", "countries", "reference-doctor-categories" };

        private Reply EPrescription(string method, string path, NameValueCollection query, string body, Doctor doctor)
        {
            Match m;
            Reply visitsAndExecution = VisitsAndExecution(method, path, query, body, doctor);
            if (visitsAndExecution != null)
                return visitsAndExecution;
            if (method == "GET" && StoredLists.Contains(path))
                return Xml(Page(store.GetXml(path) ?? throw NotFound("Δεν υπάρχει ο κατάλογος " + path + "."), query));
            if (method == "GET" && path == "doctor")
                return Xml(doctor.Info);
            if (method == "GET" && path == "doctor/units")
                return Xml(doctor.Units);
            if ((m = Route(path, "doctor/units/([^/]+)/(select|limits)")).Success)
            {
                string unitId = m.Groups[1].Value;
                if (!doctor.Units.Descendants("id").Any(id => id.Parent.Parent.Name == "contents" && id.Value == unitId))
                    throw NotFound("Η μονάδα συνταγογράφησης δεν ανήκει στον ιατρό.", unitId);
                if (m.Groups[2].Value == "select")
                    doctor.SelectedUnitId = unitId;
                return Xml(store.GetXml("doctor/units/" + unitId + "/limits") ?? new XElement("SearchUserUnitLimits", new XElement("canPrescribeWithCommercialName", "false")));
            }
            if (method == "GET" && path == "doctor/references")
                return Xml(References(doctor, query["direction"], query["amka"]));
            if ((m = Route(path, "doctors/([^/]+)")).Success)
                return Xml(CopyDoctor(m.Groups[1].Value));

            if (method == "GET" && path == "visits/active")
            {
                JObject active = store.Under("visits/").Select(v => JObject.Parse(v.Value))
                    .FirstOrDefault(v => Field(v, "visitStatusCode") == "active" && Field(v, "prescribingUnitId") == query["unitId"]);
                return Json(active == null ? "null" : active.ToString(Formatting.None));
            }
            if ((m = Route(path, "visits/([^/]+)/steps")).Success)
                return Xml(store.GetXml(path) ?? new XElement("GetVisitStepsTreatmentProtocol"));
            if ((m = Route(path, "visits/([^/]+)/steps/([^/]+)/delete")).Success)
                return DeleteVisitStep(m.Groups[1].Value, m.Groups[2].Value);
            if ((m = Route(path, "(prescriptions|referrals|visits)/([^/]+)/cancel")).Success)
                return Json(Cancel(doctor, m.Groups[1].Value, m.Groups[2].Value).ToString(Formatting.None));
            if ((m = Route(path, "(prescriptions|referrals)/([^/]+)/nopaper")).Success)
                return SendWithoutPaper(m.Groups[1].Value, m.Groups[2].Value);
            if ((m = Route(path, "referrals/([^/]+)/results")).Success)
                return Xml(Page(store.GetXml(path) ?? new XElement("SearchExaminationResults", new XElement("contents")), query));
            if ((m = Route(path, "(prescriptions|referrals|visits)/([^/]+)")).Success && method == "GET")
                return Json(Document(m.Groups[1].Value, m.Groups[2].Value).ToString(Formatting.None));
            if ((path == "prescriptions" || path == "referrals") && method == "POST")
                return Json(Save(doctor, path, JObject.Parse(body), query["temporary"] == "true").ToString(Formatting.None));
            if ((path == "prescriptions" || path == "referrals") && method == "GET")
                return Xml(Search(doctor, path, query));

            if ((m = Route(path, "patients/([^/]+)/(prescriptions|referrals)/([^/]+)")).Success)
            {
                // Another doctor's document, shown only with the patient's consent.
                if (query["consent"] != "true")
                    throw new ServiceException(403, 403, "Απαιτείται η συναίνεση του ασθενή.");
                JObject document = Document(m.Groups[2].Value, m.Groups[3].Value);
                if (Field(document, "patientAMKA") != m.Groups[1].Value)
                    throw NotFound("Το έγγραφο δεν ανήκει στον ασθενή.", m.Groups[3].Value);
                return Json(document.ToString(Formatting.None));
            }
            if ((m = Route(path, "patients/([^/]+)/consent/(prescriptions|referrals)")).Success)
                return Xml(store.GetXml(path) ?? new XElement(m.Groups[2].Value == "prescriptions" ? "GetPatientConsentForNoPaperPrescription" : "GetPatientConsentForNoPaperExpres", new XElement("Consent", "0")));
            if ((m = Route(path, "patients/([^/]+)/allergies")).Success)
                return Xml(method == "POST" ? UpdateAllergies(path, XElement.Parse(body)) : store.GetXml(path) ?? new XElement("GetPatientAllergies"));
            if ((m = Route(path, "patients/([^/]+)/exam-limits")).Success)
                return Xml(store.GetXml(path) ?? new XElement("SearchInsurancePersonExamsLimit"));
            if ((m = Route(path, "patients/([^/]+)/protocols/([^/]+)/deactivate")).Success)
            {
                PatientProtocol(m.Groups[1].Value, m.Groups[2].Value);
                store.Put(path.Replace("/deactivate", "/deactivated"), new XElement("Deactivated", new XElement("date", Now()), new XElement("doctor", doctor.Amka), body).ToString());
                return Empty();
            }
            if (path == "doctor/dhpc-messages/confirm" && method == "POST")
            {
                // The DHPC messages the doctor read and acknowledged, kept per doctor.
                string acknowledgedPath = "doctors/" + doctor.Amka + "/dhpc-messages";
                XElement acknowledged = store.GetXml(acknowledgedPath) ?? new XElement("AcknowledgedDHPCMessages");
                foreach (XElement item in XElement.Parse(body).Elements("item"))
                {
                    string messageId = ((string)item.Element("dhpcMessageId") ?? "").Trim();
                    if (messageId.Length == 0)
                        throw new ServiceException(400, 400, "Λείπει ο κωδικός του μηνύματος DHPC.");
                    if (!acknowledged.Elements("dhpcMessageId").Any(e => e.Value == messageId))
                        acknowledged.Add(new XElement("dhpcMessageId", messageId, new XAttribute("date", Now())));
                }
                store.Put(acknowledgedPath, acknowledged.ToString());
                return Empty();
            }
            if ((m = Route(path, "patients/([^/]+)/protocols/([^/]+)/steps/([^/]+)/(substances|repeat)")).Success)
                return Xml(ProtocolStep(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value == "repeat"));
            if ((m = Route(path, "protocols/([^/]+)/intolerances")).Success && method == "GET")
                return Xml(Page(store.GetXml(path) ?? new XElement("SearchIntolerances", new XElement("contents")), query));
            if ((m = Route(path, "patients/([^/]+)/protocols/([^/]+)/intolerances")).Success && method == "POST")
            {
                store.Put(path, XElement.Parse(body).ToString());
                return Empty();
            }
            if ((m = Route(path, "patients/([^/]+)/protocols")).Success && method == "GET")
                return Xml(PatientProtocols(m.Groups[1].Value));
            if ((m = Route(path, "patients/([^/]+)/biometrics")).Success)
                return Xml(method == "POST" ? UpdateBiometrics(path, XElement.Parse(body)) : store.GetXml(path) ?? new XElement("GetPatientBiovalues"));
            if ((m = Route(path, "patients/([^/]+)/bind")).Success && method == "POST")
            {
                // Bound to the doctor's e-prescription user, the patient takes prescriptions without paper.
                if (store.Get("patients/" + m.Groups[1].Value) == null)
                    throw NotFound("Ο ασθενής δεν βρέθηκε.", m.Groups[1].Value);
                store.Put("patients/" + m.Groups[1].Value + "/consent/prescriptions", new XElement("GetPatientConsentForNoPaperPrescription", new XElement("Consent", "1")).ToString());
                return Empty();
            }
            if (path == "patients" && method == "POST")
                return Xml(SavePatient(null, XElement.Parse(body)));
            if ((m = Route(path, "patients/([^/]+)")).Success && method == "POST")
                return Xml(SavePatient(m.Groups[1].Value, XElement.Parse(body)));
            if (path == "references" && method == "POST")
            {
                // A new reference of the patient, numbered as the references stored, which another
                // doctor finds by its number.
                JObject reference = JObject.Parse(body);
                if (store.Get("patients/" + Field(reference, "patientAMKA")) == null)
                    throw new ServiceException(400, 167, "Ο ασθενής της παραπομπής δεν είναι έγκυρος.", Field(reference, "patientAMKA"));
                string number = (store.Under("references/").Count() + 1).ToString(CultureInfo.InvariantCulture);
                reference["barcode"] = number;
                reference["madeBy"] = doctor.Amka;
                reference["visitId"] = query["visitId"];
                store.Put("references/" + number, reference.ToString(Formatting.None));
                return Json(reference.ToString(Formatting.None));
            }
            if ((m = Route(path, "patients/([^/]+)/references")).Success && method == "POST")
                return Json(AnswerReference(doctor, m.Groups[1].Value, query["visitId"], JObject.Parse(body)).ToString(Formatting.None));
            if ((m = Route(path, "patients/([^/]+)(/opinions/[^/]+)?")).Success && method == "GET")
                return Xml(store.GetXml(path) ?? throw NotFound(m.Groups[2].Success ? "Η γνωμάτευση δεν βρέθηκε." : "Ο ασθενής δεν βρέθηκε.", m.Groups[1].Value));

            if (method == "GET" && path == "masterdata/medicines")
                return Xml(Page(ChangedSince(store.GetXml(path) ?? new XElement("SearchNewOrUpdatedMedicines", new XElement("contents")), query["from"]), query));
            if (method == "GET" && path == "print")
                return new Reply { ContentType = "application/pdf", Body = Pdf.Write(PrintLines(doctor, query)) };
            Reply sync = Sync(method, path, query, doctor);
            if (sync != null)
                return sync;
            throw NotFound("Άγνωστη κλήση " + method + " " + path + ".");
        }

        private JObject Document(string kind, string id)
        {
            string text = store.Get(kind + "/" + id);
            if (text == null)
                throw NotFound("Το έγγραφο " + id + " δεν βρέθηκε.", id);
            return JObject.Parse(text);
        }

        private static readonly Dictionary<string, string[]> Statuses = new Dictionary<string, string[]>
        {
            // new, provisional, cancelled: code and label
            { "prescriptions", new[] { "completed", "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", "provisional", "ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ", "cancelled", "ΑΚΥΡΩΜΕΝΗ" } },
            { "referrals", new[] { "completed", "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ", "provisional", "ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ", "cancelled", "ΑΚΥΡΩΜΕΝΟ" } }
        };

        private static string BarcodeField(string kind)
        {
            return kind == "prescriptions" ? "preBarcode" : kind == "referrals" ? "referralBarcode" : "visitBarcode";
        }

        private static string StatusLabelField(string kind)
        {
            return kind == "prescriptions" ? "preStatusLabel" : "refStatusLabel";
        }

        /// <summary>
        /// Issues a prescription or referral: a new one (no barcode, or the all-zeros one) gets the
        /// next barcode; an existing one is replaced, if it is the doctor's and still prescribed.
        /// The doctor, the selected unit and the status are the service's to set.
        /// </summary>
        private JObject Save(Doctor doctor, string kind, JObject document, bool temporary)
        {
            if (string.IsNullOrEmpty(Field(document, "patientAMKA")) || store.Get("patients/" + Field(document, "patientAMKA")) == null)
                throw new ServiceException(400, 167, "Ο ασθενής του εγγράφου δεν είναι έγκυρος.", Field(document, "patientAMKA"));
            if (doctor.SelectedUnitId == null)
                throw new ServiceException(400, 400, "Δεν έχει επιλεγεί μονάδα συνταγογράφησης.");
            string barcode = Field(document, BarcodeField(kind));
            if (string.IsNullOrEmpty(barcode) || barcode.Trim('0').Length == 0 || barcode.StartsWith("__"))
            {
                // The day of issue (yyMMdd) and a running number of seven digits.
                long last = store.Under(kind + "/").Select(d => long.Parse(d.Key.Substring(d.Key.Length - 7))).DefaultIfEmpty(0L).Max();
                barcode = Now().Substring(2, 6) + (last + 1).ToString("0000000", CultureInfo.InvariantCulture);
            }
            else
            {
                JObject existing = Document(kind, barcode);
                if (Field(existing, "doctorAMKA") != doctor.Amka || Field(existing, StatusLabelField(kind)) == Statuses[kind][5])
                    throw new ServiceException(409, 409, "Το έγγραφο δεν μπορεί να τροποποιηθεί.", barcode);
            }
            if (kind == "prescriptions")
                CheckRules(document, barcode);
            string[] status = Statuses[kind];
            SetField(document, BarcodeField(kind), barcode);
            SetField(document, "doctorAMKA", doctor.Amka);
            SetField(document, "prescribingUnitId", doctor.SelectedUnitId);
            if (kind == "prescriptions")
                SetField(document, "preStatusCode", temporary ? status[2] : status[0]);
            SetField(document, StatusLabelField(kind), temporary ? status[3] : status[1]);
            string startField = kind == "prescriptions" ? "prescStartDate" : "referralStartDateTime";
            if (Util.ParseDate(Field(document, startField)) == null)
                SetField(document, startField, kind == "prescriptions" ? Now().Substring(0, 8) : Now());
            // The last day a prescription can be dispensed: ten days after its start, in the stand-in.
            if (kind == "prescriptions" && Util.ParseDate(Field(document, "prescDeadLineDate")) == null)
                SetField(document, "prescDeadLineDate", Util.ParseDate(Field(document, startField)).Value.AddDays(10).ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            store.Put(kind + "/" + barcode, document.ToString(Formatting.None));
            return document;
        }

        /// <summary>
        /// The rules of a prescription: no more medicines than the application parameter
        /// MAX_VALUE_OF_MEDICINE_FOR_EACH_PRESCRIPTION allows (the first medicine too many is
        /// named), and no medicine the patient is allergic to unless its line justifies the
        /// override ("ALLERGY", accepted) - otherwise the broken rules are listed for override.
        /// </summary>
        private void CheckRules(JObject prescription, string barcode)
        {
            List<JObject> meds = prescription["meds"] == null ? new List<JObject>() : prescription["meds"]["value"].Children<JObject>().ToList();
            XElement maxMeds = (store.GetXml("application-parameters") ?? new XElement("none")).Descendants("item").FirstOrDefault(i => (string)i.Element("id") == "MAX_VALUE_OF_MEDICINE_FOR_EACH_PRESCRIPTION");
            int max;
            if (maxMeds != null && int.TryParse((string)maxMeds.Element("value"), out max) && meds.Count > max)
                throw new ServiceException(400, 202, "Η συνταγή έχει περισσότερα από " + max + " φάρμακα.", Field(meds[max], "barcodeOfMedLine"));

            XElement allergies = store.GetXml("patients/" + Field(prescription, "patientAMKA") + "/allergies") ?? new XElement("GetPatientAllergies");
            XElement medicines = store.GetXml("masterdata/medicines") ?? new XElement("SearchNewOrUpdatedMedicines");
            ServiceException broken = new ServiceException(400, 203, "Η συνταγή παραβιάζει κανόνες που χρειάζονται αιτιολόγηση.");
            foreach (JObject med in meds)
            {
                XElement medicine = medicines.Descendants("item").FirstOrDefault(i => (string)i.Element("barcode") == Field(med, "barcodeOfMedLine"));
                bool allergic = medicine != null && allergies.Elements("item").Any(a => (string)a.Element("medicineId") == (string)medicine.Element("id")
                    && (string)a.Element("isCancelled") != "true" && (string)a.Element("isExpired") != "true");
                bool justified = med["medsExceptionsInfo"] != null && med["medsExceptionsInfo"]["value"].Children<JObject>()
                    .Any(e => Field(e, "medExceptionJustificationId") == "ALLERGY" && Field(e, "medExceptionIsAccepted") == "1");
                if (allergic && !justified)
                    broken.Violations.Add(new XElement("violation", new XElement("overrideTypeID", "ALLERGY"),
                        new XElement("ViolationDetailsDescription", "Ο ασθενής έχει αλλεργία στο " + (string)medicine.Element("commercialName") + "."),
                        new XElement("LineNumber", Field(med, "barcodeOfMedLine")), new XElement("PrescriptionID", barcode)));
            }
            if (broken.Violations.Count > 0)
                throw broken;
        }

        /// <summary>Cancels one of the doctor's documents that is not cancelled yet.</summary>
        private JObject Cancel(Doctor doctor, string kind, string id)
        {
            JObject document = Document(kind, id);
            if (kind == "visits")
            {
                if (Field(document, "visitStatusCode") == "cancelled")
                    throw new ServiceException(409, 409, "Η επίσκεψη έχει ήδη ακυρωθεί.", id);
                SetField(document, "visitStatusCode", "cancelled");
            }
            else
            {
                if (Field(document, "doctorAMKA") != doctor.Amka)
                    throw new ServiceException(403, 403, "Το έγγραφο δεν ανήκει στον ιατρό.", id);
                if (Field(document, StatusLabelField(kind)) == Statuses[kind][5])
                    throw new ServiceException(409, 409, "Το έγγραφο έχει ήδη ακυρωθεί.", id);
                if (kind == "prescriptions")
                    SetField(document, "preStatusCode", Statuses[kind][4]);
                SetField(document, StatusLabelField(kind), Statuses[kind][5]);
            }
            store.Put(kind + "/" + id, document.ToString(Formatting.None));
            return document;
        }

        /// <summary>Sends a document to the patient without paper, if the patient consents.</summary>
        private Reply SendWithoutPaper(string kind, string id)
        {
            string amka = Field(Document(kind, id), "patientAMKA");
            XElement consent = store.GetXml("patients/" + amka + "/consent/" + kind);
            if (consent == null || (string)consent.Element("Consent") != "1")
                throw new ServiceException(403, 403, "Ο ασθενής δεν έχει συναινέσει στην αποστολή χωρίς χαρτί.", amka);
            store.Put(kind + "/" + id + "/nopaper", new XElement("SentWithoutPaper", new XElement("date", Now())).ToString());
            return Empty();
        }

        /// <summary>
        /// The doctor's prescriptions or referrals, of a patient (amka), of a prescribing unit
        /// (unitId) and issued between fromDate and toDate (yyyy-MM-dd) when those are given, as a
        /// page of the search.
        /// </summary>
        private XElement Search(Doctor doctor, string kind, NameValueCollection query)
        {
            XElement categories = kind == "referrals" ? store.GetXml("masterdata/examination-categories") : null;
            DateTime? from = Util.ParseDate(query["fromDate"]);
            DateTime? to = Util.ParseDate(query["toDate"]);
            string startField = kind == "prescriptions" ? "prescStartDate" : "referralStartDateTime";
            IEnumerable<XElement> items = store.Under(kind + "/").Select(d => JObject.Parse(d.Value))
                .Where(d => Field(d, "doctorAMKA") == doctor.Amka)
                .Where(d => query["amka"] == null || Field(d, "patientAMKA") == query["amka"])
                .Where(d => query["unitId"] == null || Field(d, "prescribingUnitId") == query["unitId"])
                .Where(d => (from == null || Util.ParseDate(Field(d, startField)) >= from) && (to == null || Util.ParseDate(Field(d, startField)) < to.Value.AddDays(1)))
                .OrderBy(d => Field(d, BarcodeField(kind)))
                .Select(d => new XElement("item",
                    new XElement("barcode", Field(d, BarcodeField(kind))),
                    new XElement("issueDate", Util.ParseDate(Field(d, startField)).Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                    new XElement("patientInfo", new XElement("amka", Field(d, "patientAMKA")), new XElement("firstName", Field(d, "patientName")),
                        new XElement("lastName", Field(d, "patientSurname")), new XElement("socialInsuranceShortName", Field(d, "patientInsuranceAgencyName_History"))),
                    new XElement("status", new XElement("status", Field(d, StatusLabelField(kind)))),
                    kind == "referrals" ? new XElement("examinationGroup", new XElement("name", CategoryName(categories, Field(d, "categoryExamId")))) : null));
            return Page(new XElement(kind == "prescriptions" ? "SearchPrescriptions" : "SearchReferrals", new XElement("contents", items)), query);
        }

        /// <summary>The name of the examination category of a referral, from the list of categories.</summary>
        private static string CategoryName(XElement categories, string id)
        {
            return categories == null ? null : categories.Descendants("item").Where(c => (string)c.Element("id") == id).Select(c => (string)c.Element("name")).FirstOrDefault();
        }

        private XElement CopyDoctor(string amka)
        {
            Doctor other = store.Doctors.FirstOrDefault(d => d.Amka == amka);
            if (other == null)
                throw NotFound("Δεν βρέθηκε ιατρός με ΑΜΚΑ " + amka + ".", amka);
            return new XElement("GetCopyDoctor", new XElement("amka", amka),
                new XElement("firstName", (string)other.Info.Element("name").Element("firstname")),
                new XElement("lastName", (string)other.Info.Element("name").Element("lastname")),
                new XElement("specialty", (string)other.Info.Element("doctorSpecialty").Element("name")));
        }

        /// <summary>The patient's treatment protocols with their steps, but those deactivated.</summary>
        private XElement PatientProtocols(string amka)
        {
            XElement protocols = store.GetXml("patients/" + amka + "/protocols") ?? new XElement("GetUsedTreatmentProtocolsAndDiagnosisByDoctor");
            protocols.Elements("item").Where(p => store.Get("patients/" + amka + "/protocols/" + (string)p.Element("treatmentProtocol").Element("id") + "/deactivated") != null).Remove();
            return protocols;
        }

        private XElement PatientProtocol(string amka, string protocolId)
        {
            return PatientProtocols(amka).Elements("item").FirstOrDefault(p => (string)p.Element("treatmentProtocol").Element("id") == protocolId)
                ?? throw NotFound("Ο ασθενής δεν έχει ενεργό το θεραπευτικό πρωτόκολλο.", protocolId);
        }

        /// <summary>
        /// The active substances of a step of the patient's protocol (the step by its own id or by
        /// its protocol step's id), as one group named after the step. A repeat also adds the step
        /// to the patient's active visit, one line for each substance.
        /// </summary>
        private XElement ProtocolStep(string amka, string protocolId, string stepId, bool repeat)
        {
            XElement step = PatientProtocol(amka, protocolId).Elements("steps").Elements("item")
                .FirstOrDefault(s => (string)s.Element("id") == stepId || (string)s.Element("step").Element("id") == stepId)
                ?? throw NotFound("Το βήμα δεν ανήκει στο θεραπευτικό πρωτόκολλο του ασθενή.", stepId);
            List<XElement> substances = step.Elements("stepSubstances").Elements("item").ToList();
            if (repeat)
            {
                JObject visit = Visits().FirstOrDefault(v => Field(v, "patientAMKA") == amka && Field(v, "visitStatusCode") == "active")
                    ?? throw new ServiceException(409, 409, "Ο ασθενής δεν έχει ενεργή επίσκεψη.", amka);
                string path = "visits/" + Field(visit, "visitBarcode") + "/steps";
                XElement steps = store.GetXml(path) ?? new XElement("GetVisitStepsTreatmentProtocol");
                int next = steps.Elements("item").Select(i => int.TryParse(((string)i.Element("visitPastId")).TrimStart('S'), out int n) ? n : 0).DefaultIfEmpty(0).Max();
                foreach (XElement substance in substances)
                    steps.Add(new XElement("item", new XElement("visitPastId", "S" + ++next), new XElement(step.Element("step")),
                        new XElement("activeSubstance", substance.Element("id"), substance.Element("description")), new XElement("content", (string)substance.Element("displayContent"))));
                store.Put(path, steps.ToString());
            }
            return new XElement("GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient", new XElement("message"),
                new XElement("groups", new XElement("item", new XElement("description", (string)step.Element("step").Element("description")), new XElement("protocolGroupSubstances", substances))));
        }

        private Reply DeleteVisitStep(string visitId, string stepId)
        {
            string path = "visits/" + visitId + "/steps";
            XElement steps = store.GetXml(path);
            XElement step = steps == null ? null : steps.Descendants("visitPastId").Where(id => id.Value == stepId).Select(id => id.Parent).FirstOrDefault();
            if (step == null)
                throw NotFound("Το βήμα δεν βρέθηκε στην επίσκεψη.", stepId);
            step.Remove();
            store.Put(path, steps.ToString());
            return Empty();
        }

        /// <summary>
        /// Applies a change of the patient's allergies (a Collection of items): an item with a
        /// known id changes that allergy (expired, cancelled); an item without one is a new
        /// allergy, whose reactions get their description from the list of reactions.
        /// </summary>
        private XElement UpdateAllergies(string path, XElement change)
        {
            XElement allergies = store.GetXml(path) ?? new XElement("GetPatientAllergies");
            XElement reactions = store.GetXml("allergies/reactions") ?? new XElement("SearchAllergiesReactions");
            foreach (XElement item in change.Elements("item"))
            {
                string id = (string)item.Element("id");
                if (!string.IsNullOrEmpty(id))
                {
                    XElement existing = allergies.Elements("item").FirstOrDefault(a => (string)a.Element("id") == id);
                    if (existing == null)
                        throw NotFound("Η αλλεργία δεν βρέθηκε.", id);
                    foreach (string flag in new[] { "isExpired", "isCancelled" })
                        if (item.Element(flag) != null)
                            existing.SetElementValue(flag, ((string)item.Element(flag)).ToLowerInvariant());
                    if ((string)existing.Element("isExpired") == "true")
                        existing.SetElementValue("expirationDate", Now());
                    continue;
                }
                int next = allergies.Elements("item").Select(a => int.Parse((string)a.Element("id"))).DefaultIfEmpty(0).Max() + 1;
                XElement added = new XElement("item", new XElement("id", next),
                    new XElement("activeSubstanceId", (string)item.Element("activeSubstanceId")),
                    new XElement("medicineId", (string)item.Element("medicineId")),
                    new XElement("allergyType", (string)item.Element("allergyType")),
                    new XElement("patientAllergyReactions", item.Descendants("patientAllergyReaction").Select(r =>
                    {
                        string reactionId = (string)r.Element("allergyReaction").Element("id");
                        XElement known = reactions.Descendants("id").Where(e => e.Value == reactionId).Select(e => e.Parent).FirstOrDefault();
                        return new XElement("item",
                            new XElement("allergyReaction", new XElement("id", reactionId),
                                new XElement("allergyType", known == null ? null : (string)known.Element("allergyType")),
                                new XElement("description", known == null ? null : (string)known.Element("description"))),
                            new XElement("freeText", (string)r.Element("freeText")));
                    })),
                    new XElement("allergyReactionFreeText", (string)item.Element("allergyReactionFreeText")),
                    new XElement("comment", (string)item.Element("comment")),
                    new XElement("insertDate", Now()),
                    new XElement("isCancelled", "false"),
                    new XElement("isExpired", "false"));
                allergies.Add(added);
            }
            store.Put(path, allergies.ToString());
            return allergies;
        }

        /// <summary>
        /// Enters a patient (amka null: a new one, whose id must be free) or changes the details
        /// of one: the elements sent replace those held.
        /// </summary>
        private XElement SavePatient(string amka, XElement change)
        {
            string id = amka ?? ((string)change.Element("amka") ?? "").Trim();
            XElement patient = store.GetXml("patients/" + id);
            if (amka == null && (id.Length == 0 || patient != null))
                throw new ServiceException(409, 409, "Υπάρχει ήδη ασθενής με αυτόν τον αριθμό ή δεν δόθηκε αριθμός.", id);
            if (amka != null && patient == null)
                throw NotFound("Ο ασθενής δεν βρέθηκε.", amka);
            if (patient == null)
                patient = new XElement("SearchPatientInfo", new XElement("amka", id), new XElement("greekCitizen", "false"), new XElement("showInfo", "false"),
                    new XElement("euPpa", "false"), new XElement("ekasLoss", "false"), new XElement("patientPartExceptions"), new XElement("activeInsurances"));
            foreach (XElement element in change.Elements().Where(e => e.Name != "amka"))
            {
                // Flags as the service writes them; the gender and country as its code lists hold them.
                if (element.Value == "True" || element.Value == "False")
                    element.Value = element.Value.ToLowerInvariant();
                XElement listed = element.Name == "sex" ? store.GetXml("genders").Elements("item").FirstOrDefault(i => (string)i.Element("id") == (string)element.Element("id"))
                    : element.Name == "country" ? store.GetXml("countries").Descendants("item").FirstOrDefault(i => (string)i.Element("Id") == (string)element.Element("Id")) : null;
                XElement value = listed == null ? element : new XElement(element.Name, listed.Elements());
                XElement held = patient.Element(element.Name);
                if (held != null)
                    held.ReplaceWith(value);
                else
                    patient.Element("patientPartExceptions").AddBeforeSelf(value);
            }
            store.Put("patients/" + id, patient.ToString());
            return patient;
        }

        /// <summary>
        /// Sets the patient's biometric values (a Collection of items): each measurement of the
        /// catalogue sent takes its new value, dated now; a blank value removes it.
        /// </summary>
        private XElement UpdateBiometrics(string path, XElement change)
        {
            XElement values = store.GetXml(path) ?? new XElement("GetPatientBiovalues");
            XElement catalogue = store.GetXml("biometrics") ?? new XElement("SearchBiometricData");
            foreach (XElement item in change.Elements("item"))
            {
                string id = (string)item.Element("biometricsPool").Element("id");
                XElement known = catalogue.Descendants("id").Where(e => e.Value == id).Select(e => e.Parent).FirstOrDefault();
                if (known == null)
                    throw NotFound("Η βιομετρική μέτρηση δεν υπάρχει.", id);
                values.Elements("item").Where(v => (string)v.Element("biometricsPool").Element("id") == id).Remove();
                string value = ((string)item.Element("bioValue") ?? "").Trim();
                if (value.Length > 0)
                    values.Add(new XElement("item", new XElement("bioValue", value),
                        new XElement("biometricsPool", new XElement("id", id), new XElement(known.Element("description")), new XElement(known.Element("mesUnit"))),
                        new XElement("dateInserted", Now())));
            }
            store.Put(path, values.ToString());
            return values;
        }

        /// <summary>Keeps the doctor's answer to a reference of the patient.</summary>
        private JObject AnswerReference(Doctor doctor, string amka, string visitId, JObject reference)
        {
            if (Field(reference, "patientAMKA") != amka)
                throw new ServiceException(400, 400, "Η παραπομπή δεν αφορά τον ασθενή.", amka);
            int next = store.Under("references/").Count() + 1;
            reference["answeredBy"] = doctor.Amka;
            reference["visitId"] = visitId;
            store.Put("references/" + next, reference.ToString(Formatting.None));
            return reference;
        }

        /// <summary>
        /// The patient's references: those the doctor answered (outgoing) or those other doctors
        /// answered (incoming), one item each.
        /// </summary>
        private XElement References(Doctor doctor, string direction, string amka)
        {
            IEnumerable<JObject> references = store.Under("references/").Select(r => JObject.Parse(r.Value)).Where(r => Field(r, "patientAMKA") == amka);
            references = direction == "outgoing" ? references.Where(r => (string)r["answeredBy"] == doctor.Amka) : references.Where(r => (string)r["answeredBy"] != doctor.Amka && (string)r["madeBy"] != doctor.Amka);
            List<XElement> items = references.Select(r => new XElement("item")).ToList();
            return new XElement(direction == "outgoing" ? "SearchReferenceOfSameDoctor" : "SearchReferenceOfAnotherDoctor",
                new XElement("totalEntries", items.Count), new XElement("contents", items));
        }

        /// <summary>The items of a list changed (updated or inserted) on or after the date, when one is given.</summary>
        private static XElement ChangedSince(XElement document, string from)
        {
            DateTime? since = Util.ParseDate(from);
            XElement result = new XElement(document);
            if (since != null)
                result.Element("contents").Elements().Where(i => (Util.ParseDate((string)i.Element("updateDate")) ?? Util.ParseDate((string)i.Element("insertDate"))) < since).Remove();
            return result;
        }

        /// <summary>
        /// The lines of the printed document: a prescription, referral or visit by its number; one
        /// of another doctor only with the patient's consent.
        /// </summary>
        private IEnumerable<string> PrintLines(Doctor doctor, NameValueCollection query)
        {
            string printType = query["printType"] ?? "";
            string kind = printType.Contains("Prescription") ? "prescriptions" : printType.Contains("Referral") ? "referrals" : "visits";
            JObject document = Document(kind, query["number"]);
            if (printType.EndsWith("FromAnotherDoctor") && (query["consent"] != "true" || Field(document, "patientAMKA") != query["amka"]))
                throw new ServiceException(403, 403, "Απαιτείται η συναίνεση του ασθενή.");
            yield return printType + " " + query["number"];
            foreach (JProperty property in document.Properties())
            {
                string value = property.Value is JObject && property.Value["value"] is JValue ? (string)property.Value["value"] : null;
                if (!string.IsNullOrEmpty(value))
                    yield return property.Name + ": " + value;
            }
        }
    }
}
