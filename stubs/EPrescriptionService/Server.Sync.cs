// Stand-in for the national e-prescription service: what the program's sync reads besides the
// documents themselves - the doctor's visits of a period, the master-data lists changed since a
// date, the doctor's monthly budget and the doctor's share of generics against the targets -
// computed from the register and from the documents saved.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace EPrescriptionService
{
    public partial class Server
    {
        /// <summary>
        /// The calls of this part, or null for a call it does not answer.
        /// </summary>
        private Reply Sync(string method, string path, NameValueCollection query, Doctor doctor)
        {
            if (method != "GET")
                return null;
            if (path == "doctor/visits")
                return Xml(DoctorVisits(doctor, query));
            if (path.StartsWith("masterdata/"))
                return Xml(Page(ChangedSince(store.GetXml(path) ?? throw NotFound("Δεν υπάρχει ο κατάλογος " + path + "."), query["from"]), query));
            if (path == "doctor/budgets")
                return Xml(Budgets(doctor, Month(query["fromDate"], 0), Month(query["toDate"], 0)));
            if (path == "doctor/generic-target-indices")
                return Xml(GenericTargetIndices(doctor, Month(query["fromDate"], -5), Month(query["toDate"], 0)));
            return null;
        }

        /// <summary>The first day of the date's month; without a date, of this month moved by the months given.</summary>
        private static DateTime Month(string date, int monthsFromNow)
        {
            DateTime day = Util.ParseDate(date) ?? DateTime.Today.AddMonths(monthsFromNow);
            return new DateTime(day.Year, day.Month, 1);
        }

        /// <summary>
        /// The visits of the doctor's prescribing units started between fromDate and toDate (whole
        /// days, when given), as a page of the search.
        /// </summary>
        private XElement DoctorVisits(Doctor doctor, NameValueCollection query)
        {
            DateTime? from = Util.ParseDate(query["fromDate"]);
            DateTime? to = Util.ParseDate(query["toDate"]);
            List<string> units = doctor.Units.Element("contents").Elements("item").Select(u => (string)u.Element("id")).ToList();
            IEnumerable<XElement> items = Visits()
                .Where(v => units.Contains(Field(v, "prescribingUnitId")))
                .Where(v => (from == null || Util.ParseDate(Field(v, "visitStartDateTime")) >= from) && (to == null || Util.ParseDate(Field(v, "visitStartDateTime")) < to.Value.AddDays(1)))
                .OrderBy(v => Field(v, "visitBarcode"))
                .Select(v => new XElement("item",
                    new XElement("id", Field(v, "visitBarcode")),
                    new XElement("startDate", Field(v, "visitStartDateTime")),
                    new XElement("endDate", Field(v, "visitEndDateTime")),
                    new XElement("inQuota", Field(v, "xreosimi") == "true" ? "true" : "false"),
                    new XElement("patientInfo", new XElement("amka", Field(v, "patientAMKA")), new XElement("firstName", Field(v, "patientName")),
                        new XElement("lastName", Field(v, "patientSurname")), new XElement("socialInsuranceShortName", Field(v, "patientInsuranceAgencyName_History"))),
                    new XElement("status", new XElement("status", Field(v, "visitStatusCode")))));
            return Page(new XElement("SearchVisits", new XElement("contents", items)), query);
        }

        /// <summary>
        /// The lines of the doctor's issued prescriptions (neither provisional nor cancelled) of a
        /// month, each with its medicine from the master data (null when it is not there).
        /// </summary>
        private IEnumerable<Tuple<JObject, XElement>> IssuedLines(Doctor doctor, DateTime month)
        {
            List<XElement> medicines = (store.GetXml("masterdata/medicines") ?? new XElement("none")).Descendants("item").Where(i => i.Element("barcode") != null).ToList();
            return store.Under("prescriptions/").Select(d => JObject.Parse(d.Value))
                .Where(p => Field(p, "doctorAMKA") == doctor.Amka && Field(p, "preStatusCode") == Statuses["prescriptions"][0])
                .Where(p => Util.ParseDate(Field(p, "prescStartDate")) >= month && Util.ParseDate(Field(p, "prescStartDate")) < month.AddMonths(1))
                .SelectMany(p => p["meds"] == null ? Enumerable.Empty<JObject>() : p["meds"]["value"].Children<JObject>())
                .Select(line => Tuple.Create(line, medicines.FirstOrDefault(m => (string)m.Element("barcode") == Field(line, "barcodeOfMedLine"))));
        }

        private static decimal Number(string value)
        {
            decimal number;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number) ? number : 0m;
        }

        /// <summary>
        /// The doctor's budget of each month from the first month to the last: the monthly limit of
        /// the register (doctors/&lt;amka&gt;/budget), what the month's issued prescriptions cost
        /// (retail price of each medicine times its quantity) and that cost carried to the end of
        /// the month while the month runs.
        /// </summary>
        private XElement Budgets(Doctor doctor, DateTime first, DateTime last)
        {
            XElement budget = store.GetXml("doctors/" + doctor.Amka + "/budget") ?? throw NotFound("Δεν υπάρχει προϋπολογισμός για τον ιατρό.", doctor.Amka);
            XElement result = new XElement("DoctorBudgets");
            for (DateTime month = first; month <= last; month = month.AddMonths(1))
            {
                decimal spent = IssuedLines(doctor, month).Where(l => l.Item2 != null)
                    .Sum(l => Number((string)l.Item2.Element("retailPrice")) * Number(Field(l.Item1, "medQuantity")));
                decimal estimated = month > DateTime.Today ? 0m
                    : month.AddMonths(1) <= DateTime.Today ? spent
                    : Math.Round(spent * DateTime.DaysInMonth(month.Year, month.Month) / DateTime.Today.Day, 2);
                result.Add(new XElement("item", new XElement("month", month.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                    new XElement("limit", (string)budget.Element("monthLimit")), new XElement("spent", spent.ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("estimated", estimated.ToString("0.00", CultureInfo.InvariantCulture))));
            }
            return result;
        }

        /// <summary>
        /// For each target of the register (generic-targets, by ATC4 group) and each month from the
        /// first to the last: how many lines of the doctor's issued prescriptions fall in the group
        /// (their medicine's ATC code starts with it), and how many of them are generics (the
        /// medicine's medicineTypeAll is G).
        /// </summary>
        private XElement GenericTargetIndices(Doctor doctor, DateTime first, DateTime last)
        {
            XElement targets = store.GetXml("generic-targets") ?? throw NotFound("Δεν υπάρχουν δείκτες στόχων γενοσήμων.");
            XElement result = new XElement("DoctorGenericTargetIndices");
            for (DateTime month = first; month <= last; month = month.AddMonths(1))
            {
                List<XElement> medicines = IssuedLines(doctor, month).Select(l => l.Item2).Where(m => m != null).ToList();
                foreach (XElement target in targets.Elements("item"))
                {
                    List<XElement> inGroup = medicines.Where(m => ((string)m.Element("atcCode") ?? "").StartsWith((string)target.Element("atc4"))).ToList();
                    XElement index = new XElement(target);
                    index.Element("id").AddAfterSelf(new XElement("year", month.Year), new XElement("month", month.Month));
                    index.AddFirst(new XElement("indexId", result.Elements().Count() + 1));
                    index.Add(new XElement("totalNo", inGroup.Count), new XElement("genNo", inGroup.Count(m => (string)m.Element("medicineTypeAll") == "G")));
                    result.Add(index);
                }
            }
            return result;
        }
    }
}
