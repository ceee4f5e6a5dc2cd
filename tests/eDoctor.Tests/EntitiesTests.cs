/*
 * Checks rules of the UI entity wrappers, built from in-memory model objects with no database. The
 * tests cover an ICD10's validity window against today, a patient's match against a medicine's SPC
 * sex and age filter, and how a referral examination picks its price and sorts among others. The
 * helpers Icd, Examination and Price set dates relative to DateTime.Today, so each test holds on
 * whichever day it runs.
 */
using System;
using System.Collections.Generic;
using eDoctor.Entities;
using eDoctor.Model;
using Xunit;
using Xsd = Model.DoctorApi.GeneratedClassFromXSD;

namespace eDoctor.Tests
{
    /// <summary>
    /// The rules the UI entities (eDoctor.Entities) carry: which ICD10 is in force, which patient
    /// a medicine's SPC filter admits, and the examinations offered for a referral.
    /// </summary>
    public class EntitiesTests
    {
        /// <summary>
        /// Only the dates vary between cases; the code is fixed at E11.
        /// </summary>
        private static MyICD10 Icd(DateTime? start, DateTime? end)
        {
            return new MyICD10 { ModelICD10 = new MDICD10 { Code = "E11", StartDate = start, EndDate = end } };
        }

        [Fact]
        public void IcdIsActiveFromItsStartUntilTheDayBeforeItsEnd()
        {
            DateTime today = DateTime.Today;
            Assert.True(Icd(today.AddYears(-1), null).isActive());
            // A range that starts today and ends tomorrow counts as active, so the start day
            // itself is included.
            Assert.True(Icd(today, today.AddDays(1)).isActive());
            // An ICD10 that ends today is already replaced, as MDICD10Repository.GetActiveICD10ByCode has it.
            Assert.False(Icd(today.AddYears(-1), today).isActive());
            // A start date of tomorrow means the ICD10 is not yet in force.
            Assert.False(Icd(today.AddDays(1), null).isActive());
            // With no start date at all it is not active, even with no end date.
            Assert.False(Icd(null, null).isActive());
        }

        [Fact]
        public void SpcFilterAdmitsOnlyPatientsOfItsSexAndAgeRange()
        {
            DateTime today = DateTime.Today;
            // Sex is matched by the list item's id, here 2, against the filter's MDSexID.
            PatientInfo patient = new PatientInfo { Sex = new Xsd.SearchGenders.ListItem { id = "2" } };
            // 18 tomorrow: still 17 today.
            patient.BirthDate = today.AddYears(-18).AddDays(1);

            // An empty filter sets no limits and admits the patient.
            Assert.True(patient.ValidateAgainstSPCFilter(new MDMedicineSPCFilter()));
            // Age is counted in whole years, so a patient one day short of 18 is 17, which AgeTo
            // 17 still admits.
            Assert.True(patient.ValidateAgainstSPCFilter(new MDMedicineSPCFilter { MDSexID = 2, AgeTo = 17 }));
            Assert.False(patient.ValidateAgainstSPCFilter(new MDMedicineSPCFilter { AgeFrom = 18 }));
            Assert.False(patient.ValidateAgainstSPCFilter(new MDMedicineSPCFilter { MDSexID = 1 }));

            patient.BirthDate = null;
            // With no birth date, any age limit rejects the patient, while a filter on sex alone
            // still admits.
            Assert.False(patient.ValidateAgainstSPCFilter(new MDMedicineSPCFilter { AgeFrom = 18 }));
            Assert.True(patient.ValidateAgainstSPCFilter(new MDMedicineSPCFilter { MDSexID = 2 }));
        }

        /// <summary>
        /// A null doctorSortOrder means the doctor has given the examination no order of its own.
        /// </summary>
        private static MDExamination Examination(string description, long? doctorSortOrder, params MDExaminationPrice[] prices)
        {
            MDExamination examination = new MDExamination { Description = description, DoctorSortOrder = doctorSortOrder };
            foreach (MDExaminationPrice price in prices)
                examination.MDExaminationPrices.Add(price);
            return examination;
        }

        /// <summary>
        /// The day arguments are offsets from today, and a null expiryDays means the price has no
        /// end date.
        /// </summary>
        private static MDExaminationPrice Price(long? insuranceId, decimal price, int startDays, int? expiryDays = null)
        {
            return new MDExaminationPrice
            {
                MDSocialInsuranceID = insuranceId,
                Price = price,
                StartDate = DateTime.Today.AddDays(startDays),
                ExpiryDate = expiryDays == null ? (DateTime?)null : DateTime.Today.AddDays(expiryDays.Value)
            };
        }

        [Fact]
        public void ExaminationIsPricedForThePatientsInsuranceOrItsParentElseAtTheGeneralPrice()
        {
            // Fund 5 falls back to fund 1 through ParentSocialInsuranceID when it has no price of
            // its own.
            SocialInsurance insurance = new SocialInsurance { ID = "5", ParentSocialInsuranceID = "1" };
            MDExamination examination = Examination("ΓΕΝΙΚΗ ΑΙΜΑΤΟΣ", null,
                Price(null, 3m, -100), Price(5, 9m, -100, -1), Price(5, 4m, -10), Price(5, 6m, 1));
            // The expired and the future price of fund 5 are not in force.
            Assert.Equal(4m, new CheckingExamination(examination, new MDExamCategory(), 0, insurance).Price);

            examination = Examination("ΓΕΝΙΚΗ ΑΙΜΑΤΟΣ", null, Price(null, 3m, -100), Price(1, 2.5m, -100));
            // Fund 5 has no price here, so its parent fund's 2.5 is chosen ahead of the general 3.
            Assert.Equal(2.5m, new CheckingExamination(examination, new MDExamCategory(), 0, insurance).Price);
            // An empty parent id leaves only the price that has no insurance.
            Assert.Equal(3m, new CheckingExamination(examination, new MDExamCategory(), 0, new SocialInsurance { ID = "7", ParentSocialInsuranceID = "" }).Price);
            // No price rows at all give a null Price rather than zero.
            Assert.Null(new CheckingExamination(Examination("ΣΑΚΧΑΡΟ", null), new MDExamCategory(), 0, insurance).Price);
        }

        [Fact]
        public void ExaminationsAreListedCheckedThenRecentThenByPopularityOrByTheDoctorsOrder()
        {
            SocialInsurance insurance = new SocialInsurance { ID = "5", ParentSocialInsuranceID = "" };
            // The third constructor argument ranks examinations in the default sort, and popular
            // is given the highest value, 7.
            CheckingExamination popular = new CheckingExamination(Examination("Β", 2), new MDExamCategory(), 7, insurance);
            CheckingExamination plainB = new CheckingExamination(Examination("Δ", null), new MDExamCategory(), 0, insurance);
            CheckingExamination plainA = new CheckingExamination(Examination("Γ", null), new MDExamCategory(), 0, insurance);
            CheckingExamination recent = new CheckingExamination(Examination("Ε", 1), new MDExamCategory(), 0, insurance) { RecentForPatient = true };
            CheckingExamination checkedOne = new CheckingExamination(Examination("Ζ", 3), new MDExamCategory(), 1, insurance) { check = true, Quantity = 2 };

            List<CheckingExamination> list = new List<CheckingExamination> { plainB, popular, recent, plainA, checkedOne };
            // The default CompareTo puts the checked examination first, then the RecentForPatient
            // one, then the higher third-argument value, then sorts by description. That is why
            // plainA (Γ) comes before plainB (Δ) although it was added later.
            list.Sort();
            Assert.Equal(new[] { checkedOne, recent, popular, plainA, plainB }, list);

            // SortByDoctorSortOrder puts orders 1, 2 and 3 first whatever the checked state
            // (recent, popular, checkedOne), then the two with no order, by description.
            list.Sort(new SortByDoctorSortOrder());
            Assert.Equal(new[] { recent, popular, checkedOne, plainA, plainB }, list);
        }
    }
}
