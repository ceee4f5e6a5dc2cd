/*
 * Runs the repositories' queries against InMemoryDataContext, so each LINQ query runs over lists
 * instead of a database. Each test fills only the sets its repository reads, through the context's
 * properties. It relies on every read of a property returning the same set. Links between entities
 * are set by hand on their navigation properties: an entity reached only through another, such as
 * the Visit under a Referral, is not added to any set.
 */
using System;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The repository queries that the program calls, over in-memory sets.
    /// </summary>
    public class RepositoryTests
    {
        /// <summary>
        /// The detail and the patient share the ID and are linked through the patient's
        /// PersonalDetail. Name and Surname follow the id, for example N1 and S1.
        /// </summary>
        private static Patient AddPatient(IDataContext ctx, long id, string amka, string searchField, DateTime birth)
        {
            var detail = new PersonalDetail { ID = id, AMKA = amka, SearchField = searchField, DateOfBirth = birth, Name = "N" + id, Surname = "S" + id };
            var patient = new Patient { ID = id, PersonalDetail = detail };
            ctx.PersonalDetails.AddObject(detail);
            ctx.Patients.AddObject(patient);
            return patient;
        }

        /// <summary>
        /// Birth years are 1970, 1980 and 1990, so each comparison below picks out a different
        /// patient. Two of the search fields begin with PAPA.
        /// </summary>
        private static IDataContext Patients()
        {
            var ctx = InMemoryDataContext.Create();
            AddPatient(ctx, 1, "01017012345", "PAPADOPOULOS", new DateTime(1970, 1, 1));
            AddPatient(ctx, 2, "02028054321", "PAPAS", new DateTime(1980, 2, 2));
            AddPatient(ctx, 3, "03039099999", "NIKOLAOU", new DateTime(1990, 3, 3));
            return ctx;
        }

        [Fact]
        public void PatientsAreFoundByAmkaNameAndBirthYear()
        {
            var repository = new PatientRepository(Patients());

            Assert.Equal(2, repository.SearchPatientsByAMKA("02028054321").Single().ID);
            // AMKA search needs the whole number: the first ten of the eleven digits find nothing.
            Assert.Empty(repository.SearchPatientsByAMKA("0202805432"));
            // The empty prefix matches all three patients.
            Assert.Equal(3, repository.SearchPatientsByAmkaStartingWith("").Count);
            Assert.Equal(1, repository.SearchPatientsByAmkaStartingWith("0101").Single().ID);
            // The two whose search field contains PAPA are found. NIKOLAOU is not.
            Assert.Equal(new long[] { 1, 2 }, repository.SearchPatients("PAPA").Select(p => p.ID).OrderBy(i => i));

            // "<1980" takes years before 1980, so only 1970 (patient 1). "> 1980" with a space
            // still parses and gives 1990, and "=1980" gives patient 2.
            Assert.Equal(1, repository.SearchPatientsByDateOfBirth("<1980").Single().ID);
            Assert.Equal(3, repository.SearchPatientsByDateOfBirth("> 1980").Single().ID);
            Assert.Equal(2, repository.SearchPatientsByDateOfBirth("=1980").Single().ID);
            // A range includes both end years, so 1970-1980 gives patients 1 and 2.
            Assert.Equal(new long[] { 1, 2 }, repository.SearchPatientsByDateOfBirth("1970-1980").Select(p => p.ID).OrderBy(i => i));
            // A blank search or a sign without a year matches nothing.
            Assert.Empty(repository.SearchPatientsByDateOfBirth(" "));
            // A year that is not a number gives an empty result, with no exception.
            Assert.Empty(repository.SearchPatientsByDateOfBirth("<abc"));
        }

        [Fact]
        public void VisitsAreListedByMonthAndForSubmission()
        {
            var ctx = InMemoryDataContext.Create();
            // The boundaries are built from today's date, so the test holds in any month.
            var firstOfMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            ctx.Visits.AddObject(new Visit { ID = 1, VisitDate = firstOfMonth.AddMonths(-3) });
            // Visit 2 is one tick earlier than visit 1, which is exactly three months before the
            // first of this month.
            ctx.Visits.AddObject(new Visit { ID = 2, VisitDate = firstOfMonth.AddMonths(-3).AddTicks(-1) });
            ctx.Visits.AddObject(new Visit { ID = 3, VisitDate = firstOfMonth.AddDays(2) });
            var repository = new VisitRepository(ctx);

            // Submission takes visits from that boundary on, so visits 1 and 3 are in and visit 2
            // is out.
            Assert.Equal(new long[] { 1, 3 }, repository.GetVisitsForSubmition().Select(v => v.ID).OrderBy(i => i));
            // Any day of the month, here the 21st, selects that calendar month, which holds only
            // visit 3.
            Assert.Equal(3, repository.GetVisitsByMonth(firstOfMonth.AddDays(20)).Single().ID);
        }

        [Fact]
        public void SettingsAreFoundByTheCodeOfEitherName()
        {
            var ctx = InMemoryDataContext.Create();
            ctx.Settings.AddObject(new Setting { ID = 1, Code = 28, Value = "key" });
            ctx.Settings.AddObject(new Setting { ID = 2, Code = 54, Value = "SickButton," });
            var repository = new SettingRepository(ctx);

            Assert.Equal("key", repository.GetSettingByCode(SettingsCode.LICENSE_KEY).Value);
            // Both enum names return the same Setting instance.
            Assert.Same(repository.GetSettingByCode(SettingsCode.LicenseKey), repository.GetSettingByCode(SettingsCode.LicenceKey));
            Assert.Equal("SickButton,", repository.GetSettingByCode(SettingsCode.PatientTabButtons).Value);
            // A code with no stored setting gives null.
            Assert.Null(repository.GetSettingByCode(SettingsCode.USERNAME));
        }

        [Fact]
        public void Icd10SearchMatchesCodesAndFoldedTitles()
        {
            var ctx = InMemoryDataContext.Create();
            ctx.Icd10s.AddObject(new Icd10 { ID = 1, Code = "J45", Title = "Άσθμα", SearchTitle = "ΑΣΘΜΑ", IsFavourite = true });
            ctx.Icd10s.AddObject(new Icd10 { ID = 2, Code = "J45.0", Title = "Αλλεργικό άσθμα", SearchTitle = "ΑΛΛΕΡΓΙΚΟ ΑΣΘΜΑ" });
            ctx.Icd10s.AddObject(new Icd10 { ID = 3, Code = "I10", Title = "Υπέρταση", SearchTitle = "ΥΠΕΡΤΑΣΗ" });
            var repository = new Icd10Repository(ctx);

            // The accented lower-case search finds both asthma entries and not I10.
            Assert.Equal(new long[] { 1, 2 }, repository.searchAll("άσθμα").Select(i => i.ID).OrderBy(i => i));
            // Lower-case "j45" still matches code J45.0. J45 is left out as a favourite.
            Assert.Equal(2, repository.searchAllNotFavourites("j45").Single().ID);
            // The search text acts as a regular expression: "^I10|^J45" matches codes starting
            // with either, again without the favourite.
            Assert.Equal(new long[] { 2, 3 }, repository.searchAllNotFavourites("^I10|^J45").Select(i => i.ID).OrderBy(i => i));
            Assert.Equal(1, repository.getFavourites().Single().ID);
        }

        [Fact]
        public void LatestExaminationsOfAPatientComeOncePerExaminationNewestFirst()
        {
            var ctx = InMemoryDataContext.Create();
            var patient = AddPatient(ctx, 1, "01017012345", "P", new DateTime(1970, 1, 1));
            var other = AddPatient(ctx, 2, "02028054321", "Q", new DateTime(1980, 1, 1));
            // IDs rise in creation order. The first referral gets 1 (exam 10) and 2 (exam 11), the
            // second gets 3 (exam 10) and 4 (exam 12), and the other patient's gets 5 (exam 13).
            long id = 0;
            Action<Patient, DateTime, long[]> refer = (p, date, exams) =>
            {
                // The referral and its visit are reached only through navigation from each
                // ReferralExamination.
                var referral = new Referral { Visit = new Visit { Patient = p, VisitDate = date } };
                foreach (long exam in exams)
                {
                    var re = new ReferralExamination { ID = ++id, ExaminationId = exam };
                    referral.ReferralExaminations.Add(re);
                    ctx.ReferralExaminations.AddObject(re);
                }
            };
            refer(patient, new DateTime(2024, 1, 1), new long[] { 10, 11 });
            refer(patient, new DateTime(2024, 3, 1), new long[] { 10, 12 });
            refer(other, new DateTime(2024, 5, 1), new long[] { 13 });
            var repository = new ReferralExaminationRepository(ctx);

            var latest = repository.FetchLatestByAMKA("01017012345", 10);
            // Newest first, once per examination: 3 and 4 from the later referral, then 2. Entry 1
            // repeats exam 10 and is dropped, and 5 belongs to another patient.
            Assert.Equal(new long[] { 3, 4, 2 }, latest.Select(re => re.ID));
            // The second argument caps the count, so 2 keeps two of the three.
            Assert.Equal(2, repository.FetchLatestByAMKA("01017012345", 2).Count);
        }

        [Fact]
        public void ReferredExaminationsAreFoundByTheTitleOfTheirExamination()
        {
            var ctx = InMemoryDataContext.Create();
            string[] titles = { "ΓΕΝΙΚΗ ΑΙΜΑΤΟΣ", "ΟΥΡΙΑ", "ΣΑΚΧΑΡΟ ΑΙΜΑΤΟΣ" };
            for (int i = 0; i < titles.Length; i++)
                ctx.ReferralExaminations.AddObject(new ReferralExamination { ID = i + 1, Examination = new LookUp { Title = titles[i] } });
            var repository = new ReferralExaminationRepository(ctx);

            // As SearchExaminationViewModel searches on each key press.
            Assert.Equal(new long[] { 1, 3 }, repository.SearchExaminations("ΑΙΜΑΤΟΣ").Select(re => re.ID));
            // A title that no examination contains gives an empty result.
            Assert.Empty(repository.SearchExaminations("ΚΡΕΑΤΙΝΙΝΗ"));
        }

        [Fact]
        public void ThePartsOfAThreeMonthPrescriptionAreFoundByDayNumberMedicinesAndPatient()
        {
            var ctx = InMemoryDataContext.Create();
            var patient = AddPatient(ctx, 1, "01017012345", "P", new DateTime(1970, 1, 1));
            var visit = new Visit { Patient = patient };
            var day = new DateTime(2024, 6, 3, 10, 0, 0);
            // Every prescription hangs off the same visit, and so the same patient, with the given
            // number of medicines.
            Func<string, DateTime, int, Prescription> add = (number, published, meds) =>
            {
                var prescription = new Prescription { PrescriptionNumber = number, PublicationDate = published, Visit = visit };
                for (int i = 0; i < meds; i++) prescription.PrescriptionMedicines.Add(new PrescriptionMedicine());
                ctx.Prescriptions.AddObject(prescription);
                return prescription;
            };
            var first = add("2406031234561", day, 2);
            var second = add("2406031234562", day.AddHours(1), 2);
            // The third shares the day but has three medicines. The fourth has two but falls on
            // the next day.
            add("2406031234563", day, 3);
            add("2406041234564", day.AddDays(1), 2);

            var parts = new PrescriptionRepository(ctx).FetchAllPartsOfa3Month(day, "2406031234562", 2, "01017012345");
            // Only the same-day, two-medicine prescriptions come back, in insertion order,
            // including the one whose number was passed.
            Assert.Equal(new[] { first, second }, parts);
            // The same search under another patient's AMKA finds nothing.
            Assert.Empty(new PrescriptionRepository(ctx).FetchAllPartsOfa3Month(day, "2406031234562", 2, "02028054321"));
        }

        [Fact]
        public void APrescriptionIsListedOnceWhateverTheNumberOfItsMedicines()
        {
            var ctx = InMemoryDataContext.Create();
            var day = new DateTime(2024, 6, 3);
            var prescription = new Prescription { ID = 1, PublicationDate = day, IsForConsumables = true, Status = new LookUp { Title = "ΕΚΤΕΛΕΣΜΕΝΗ" } };
            ctx.Prescriptions.AddObject(prescription);
            for (int i = 1; i <= 2; i++)
            {
                var medicine = new PrescriptionMedicine { ID = i, TreatmentProtocol = "P" };
                prescription.PrescriptionMedicines.Add(medicine);
                ctx.PrescriptionMedicines.AddObject(medicine);
            }
            var consumable = new PrescriptionConsumable { ID = 1 };
            prescription.PrescriptionConsumables.Add(consumable);
            ctx.PrescriptionConsumables.AddObject(consumable);
            // The medicines and the consumable sit both in the prescription's collections and in
            // their own sets, so a query starting from either side reaches them. The result must
            // still hold the prescription only once.
            var repository = new PrescriptionRepository(ctx);

            // Two protocol medicines and a consumable protocol, yet one prescription.
            Assert.Equal(new[] { prescription }, repository.FetchPrescribed_WithTrtmntProtInfo(day, day, new[] { "ΕΚΤΕΛΕΣΜΕΝΗ" }));
            // The mobile export over the same one-day range also lists it once.
            Assert.Equal(new[] { prescription }, repository.FetchPrescriptionsForMobileExport(day, day));
        }

        [Fact]
        public void DoctorInitialsAreEmptyWhenThereIsNoSingleDoctor()
        {
            var ctx = InMemoryDataContext.Create();
            var repository = new DoctorRepository(ctx);
            // With no doctors the initials are an empty string.
            Assert.Equal("", repository.getDocInitials());

            ctx.Doctors.AddObject(new Doctor { ID = 1, PersonalDetail = new PersonalDetail { Name = "Maria", Surname = "Georgiou" } });
            // With one doctor they are the first letter of the name, then of the surname.
            Assert.Equal("MG", repository.getDocInitials());
        }
    }
}
