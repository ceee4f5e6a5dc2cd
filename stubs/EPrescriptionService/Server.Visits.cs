// Stand-in for the national e-prescription service: the visits of the doctor's unit, the
// references (παραπομπές) of patients, the execution of referrals and their results, and the
// patient's history, answered from the Store.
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
        /// The calls of this part, or null for a call it does not answer.
        /// </summary>
        private Reply VisitsAndExecution(string method, string path, NameValueCollection query, string body, Doctor doctor)
        {
            Match m;
            if (method == "POST" && path == "visits")
                return Json(CreateVisit(doctor, query["unitId"], JObject.Parse(body)).ToString(Formatting.None));
            if (method == "POST" && (m = Route(path, "visits/([^/]+)/(update|close|open)")).Success)
                return Json(ChangeVisit(doctor, m.Groups[1].Value, m.Groups[2].Value, body == "" ? new JObject() : JObject.Parse(body)).ToString(Formatting.None));
            if (method == "GET" && path == "doctor/visit-quota")
                return Xml(VisitQuota(doctor));
            if (method == "GET" && (m = Route(path, "references/([^/]+)")).Success)
            {
                JObject reference = Document("references", m.Groups[1].Value);
                if (query["amka"] != null && Field(reference, "patientAMKA") != query["amka"])
                    throw NotFound("Η παραπομπή δεν αφορά τον ασθενή.", m.Groups[1].Value);
                return Json(reference.ToString(Formatting.None));
            }
            if (method == "GET" && path == "referrals/executed")
                return Json(new JArray(ExecutedReferrals(doctor, Util.ParseDate(query["fromDate"]), Util.ParseDate(query["toDate"]))).ToString(Formatting.None));
            if (method == "POST" && (m = Route(path, "referrals/([^/]+)/execute")).Success)
                return Json(Execute(doctor, m.Groups[1].Value, query["examIds"]).ToString(Formatting.None));
            if (method == "POST" && (m = Route(path, "referrals/([^/]+)/results")).Success)
                return Xml(SaveResults(m.Groups[1].Value, XElement.Parse(body)));
            if (method == "GET" && (m = Route(path, "examinations/([^/]+)/indicators")).Success)
                return Xml(store.GetXml(path) ?? new XElement("SearchExamIndicatorRelations", new XElement("contents")));
            if (method == "GET" && (m = Route(path, "patients/([^/]+)/history/(prescriptions|referrals)")).Success)
            {
                // Another doctor's documents only with the patient's consent.
                IEnumerable<JObject> documents = store.Under(m.Groups[2].Value + "/").Where(d => !d.Key.Substring(m.Groups[2].Value.Length + 1).Contains("/"))
                    .Select(d => JObject.Parse(d.Value)).Where(d => Field(d, "patientAMKA") == m.Groups[1].Value)
                    .Where(d => query["consent"] == "true" || Field(d, "doctorAMKA") == doctor.Amka);
                return Json(new JArray(documents).ToString(Formatting.None));
            }
            return null;
        }

        private IEnumerable<JObject> Visits()
        {
            return store.Under("visits/").Where(v => !v.Key.Substring("visits/".Length).Contains("/")).Select(v => JObject.Parse(v.Value));
        }

        /// <summary>
        /// A visit of the patient, with one of the patient's insurances, in the doctor's selected
        /// unit, which must have no active visit. A second visit of the patient on the same day
        /// is a rule to override (VISIT_SAME_DAY, with a reason).
        /// </summary>
        private JObject CreateVisit(Doctor doctor, string unitId, JObject request)
        {
            if (doctor.SelectedUnitId == null || doctor.SelectedUnitId != unitId)
                throw new ServiceException(400, 400, "Δεν έχει επιλεγεί η μονάδα συνταγογράφησης.", unitId);
            if (Visits().Any(v => Field(v, "visitStatusCode") == "active" && Field(v, "prescribingUnitId") == unitId))
                throw new ServiceException(409, 409, "Υπάρχει ήδη ενεργή επίσκεψη στη μονάδα.", unitId);
            string amka = (string)request["patientAMKA"];
            XElement patient = store.GetXml("patients/" + amka);
            if (patient == null)
                throw new ServiceException(400, 167, "Ο ασθενής δεν βρέθηκε.", amka);
            XElement insurance = patient.Descendants("socialInsurance").FirstOrDefault(i => (string)i.Element("id") == (string)request["insuranceId"]);
            if (insurance == null)
                throw new ServiceException(400, 168, "Ο ασθενής δεν έχει ενεργή την ασφάλιση αυτή.", (string)request["insuranceId"]);

            string today = Now().Substring(0, 8);
            bool sameDay = Visits().Any(v => Field(v, "patientAMKA") == amka && Field(v, "doctorAMKA") == doctor.Amka
                && (Field(v, "visitStartDateTime") ?? "").StartsWith(today) && Field(v, "visitStatusCode") != "cancelled");
            if (sameDay && !Overridden((string)request["overrides"], "VISIT_SAME_DAY"))
            {
                ServiceException broken = new ServiceException(400, 204, "Η επίσκεψη παραβιάζει κανόνες που χρειάζονται αιτιολόγηση.");
                broken.Violations.Add(new XElement("violation", new XElement("overrideTypeID", "VISIT_SAME_DAY"),
                    new XElement("ViolationDetailsDescription", "Ο ασθενής έχει ήδη επίσκεψη σήμερα.")));
                throw broken;
            }

            int next = Visits().Count(v => Field(v, "prescribingUnitId") == unitId) + 1;
            JObject visit = new JObject();
            SetField(visit, "visitBarcode", unitId + next.ToString("0000", CultureInfo.InvariantCulture));
            SetField(visit, "visitStatusCode", "active");
            SetField(visit, "prescribingUnitId", unitId);
            SetField(visit, "visitStartDateTime", Now());
            SetField(visit, "visitEndDateTime", "");
            SetField(visit, "visitCause", (string)request["visitCause"] ?? "");
            SetField(visit, "visitComments", (string)request["visitComments"] ?? "");
            SetField(visit, "patientAMKA", amka);
            SetField(visit, "patientName", (string)patient.Element("firstName"));
            SetField(visit, "patientSurname", (string)patient.Element("lastName"));
            SetField(visit, "patientInsuranceAgencyId_History", (string)insurance.Element("id"));
            SetField(visit, "patientInsuranceAgencyName_History", (string)insurance.Element("shortName"));
            SetField(visit, "patientInsuranceType_History", (string)insurance.Parent.Element("memberType").Element("id"));
            SetField(visit, "patientAMA_History", (string)insurance.Parent.Element("ama"));
            SetField(visit, "doctorAMKA", doctor.Amka);
            store.Put("visits/" + Field(visit, "visitBarcode"), visit.ToString(Formatting.None));
            return visit;
        }

        private static bool Overridden(string overrides, string overrideTypeId)
        {
            if (string.IsNullOrEmpty(overrides))
                return false;
            return XElement.Parse(overrides).Elements("item").Any(i => (string)i.Element("overrideType").Element("id") == overrideTypeId
                && (string)i.Element("isChecked") == "True" && !string.IsNullOrWhiteSpace((string)i.Element("reason")));
        }

        /// <summary>
        /// Changes the cause and comments of the doctor's active visit, closes it (charged or
        /// not), or reopens a closed one while its unit has no other active visit.
        /// </summary>
        private JObject ChangeVisit(Doctor doctor, string visitId, string change, JObject request)
        {
            JObject visit = Document("visits", visitId);
            if (Field(visit, "doctorAMKA") != null && Field(visit, "doctorAMKA") != doctor.Amka)
                throw new ServiceException(403, 403, "Η επίσκεψη δεν ανήκει στον ιατρό.", visitId);
            string status = Field(visit, "visitStatusCode");
            if (change == "open")
            {
                if (status != "completed")
                    throw new ServiceException(409, 409, "Ανοίγει ξανά μόνο ολοκληρωμένη επίσκεψη.", visitId);
                if (Visits().Any(v => Field(v, "visitStatusCode") == "active" && Field(v, "prescribingUnitId") == Field(visit, "prescribingUnitId")))
                    throw new ServiceException(409, 409, "Υπάρχει ήδη ενεργή επίσκεψη στη μονάδα.", visitId);
                SetField(visit, "visitStatusCode", "active");
            }
            else
            {
                if (status != "active")
                    throw new ServiceException(409, 409, "Η επίσκεψη δεν είναι ενεργή.", visitId);
                if (change == "update")
                {
                    SetField(visit, "visitCause", (string)request["visitCause"] ?? "");
                    SetField(visit, "visitComments", (string)request["visitComments"] ?? "");
                }
                else
                {
                    SetField(visit, "visitStatusCode", "completed");
                    SetField(visit, "visitEndDateTime", Now());
                    SetField(visit, "xreosimi", (string)request["xreosimi"] == "true" ? "true" : "false");
                }
            }
            store.Put("visits/" + visitId, visit.ToString(Formatting.None));
            return visit;
        }

        /// <summary>
        /// The doctor's quota of charged visits this month: the maximum of the register
        /// (doctor/visit-quota), how many charged visits the doctor closed this month, and
        /// whether one more may be charged.
        /// </summary>
        private XElement VisitQuota(Doctor doctor)
        {
            XElement quota = store.GetXml("doctor/visit-quota") ?? throw NotFound("Δεν υπάρχει όριο επισκέψεων για τον ιατρό.");
            int max = (int)quota.Element("maxVisits");
            string month = Now().Substring(0, 6);
            int current = Visits().Count(v => Field(v, "doctorAMKA") == doctor.Amka && Field(v, "xreosimi") == "true"
                && Field(v, "visitStatusCode") == "completed" && (Field(v, "visitEndDateTime") ?? "").StartsWith(month));
            bool payable = current < max;
            return new XElement("GetVisitLimitWithoutCharge", new XElement("maxVisits", max), new XElement("currentVisits", current),
                new XElement("payable", payable ? "true" : "false"), new XElement("message", payable ? "" : "Έχει συμπληρωθεί το όριο των χρεώσιμων επισκέψεων."));
        }

        /// <summary>
        /// Executes the examinations of a referral (all, or those named) as performed by the
        /// doctor; the referral is executed when no examination is left.
        /// </summary>
        private JObject Execute(Doctor doctor, string barcode, string examIds)
        {
            JObject referral = Document("referrals", barcode);
            string status = Field(referral, "refStatusLabel");
            if (status != "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ" && status != "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΟ")
                throw new ServiceException(409, 409, "Το παραπεμπτικό δεν εκτελείται.", barcode);
            List<string> ids = examIds == null ? null : examIds.Split(',').ToList();
            List<JObject> exams = referral["exams"]["value"].Children<JObject>().ToList();
            foreach (JObject exam in exams.Where(e => ids == null || ids.Contains(Field(e, "examinationId"))))
            {
                if (string.IsNullOrEmpty(Field(exam, "examPerfomerDoctorAMKA")) || Field(exam, "examPerfomerDoctorAMKA").StartsWith("__"))
                    SetField(exam, "examPerfomerDoctorAMKA", doctor.Amka);
            }
            bool all = exams.All(e => !string.IsNullOrEmpty(Field(e, "examPerfomerDoctorAMKA")) && !Field(e, "examPerfomerDoctorAMKA").StartsWith("__"));
            SetField(referral, "refStatusLabel", all ? "ΕΚΤΕΛΕΣΜΕΝΟ" : "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΟ");
            SetField(referral, "referralExecDateTime", Now());
            store.Put("referrals/" + barcode, referral.ToString(Formatting.None));
            return referral;
        }

        private IEnumerable<JObject> ExecutedReferrals(Doctor doctor, DateTime? from, DateTime? to)
        {
            return store.Under("referrals/").Where(d => !d.Key.Substring("referrals/".Length).Contains("/")).Select(d => JObject.Parse(d.Value))
                .Where(r => r["exams"]["value"].Children<JObject>().Any(e => Field(e, "examPerfomerDoctorAMKA") == doctor.Amka))
                .Where(r =>
                {
                    DateTime? executed = Util.ParseDate(Field(r, "referralExecDateTime"));
                    return executed != null && (from == null || executed >= from) && (to == null || executed < to.Value.AddDays(1));
                });
        }

        /// <summary>
        /// Keeps the results of a referral's examinations (a Collection of items): an item with
        /// an id replaces that result, one without is added with a new id.
        /// </summary>
        private XElement SaveResults(string barcode, XElement collection)
        {
            Document("referrals", barcode);
            string path = "referrals/" + barcode + "/results";
            XElement results = store.GetXml(path) ?? new XElement("SearchExaminationResults", new XElement("contents"));
            XElement contents = results.Element("contents");
            foreach (XElement item in collection.Elements("item"))
            {
                XElement result = new XElement(item);
                result.Name = "item";
                string id = (string)item.Element("id");
                XElement existing = id == null ? null : contents.Elements("item").FirstOrDefault(r => (string)r.Element("id") == id);
                if (existing != null)
                {
                    existing.ReplaceWith(result);
                    continue;
                }
                int next = contents.Elements("item").Select(r => int.Parse((string)r.Element("id"))).DefaultIfEmpty(0).Max() + 1;
                result.AddFirst(new XElement("id", next));
                contents.Add(result);
            }
            store.Put(path, results.ToString());
            return results;
        }
    }
}
