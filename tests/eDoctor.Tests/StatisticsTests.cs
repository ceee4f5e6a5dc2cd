/*
 * Checks the prescribing statistics. The Fetch methods of MedicinesStatisticsViewModel read
 * prescriptions, consumables and referrals from an in-memory data context within a date range.
 * MedicineStatisticsOperation.Cook then merges the fetched lines into the quantity, value and
 * per-prescription views. The helpers build each context row by row, with linked visit, patient
 * and lookup objects, so every fetch walks real navigation properties instead of flat rows.
 * Further tests read the raw Excel export back through NPOI, check the validation code printed
 * with statistics, and check the range, AMKA and insurer rules of SearchQuery.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using eDoctor.Common;
using eDoctor.Common.Controls;
using eDoctor.Model;
using eDoctor.Repositories;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;
using Stats = eDoctor.ViewModel.MedicinesStatisticsViewModel;

namespace eDoctor.Tests
{
    /// <summary>
    /// The prescribing statistics (what they read from the database and how their views merge
    /// it) and the rules of the search tabs.
    /// </summary>
    public class StatisticsTests
    {
        /// <summary>
        /// The range most tests use. Both ends are at midnight, so the range tests show whether the
        /// last day counts in full: a referral at 18:00 on the end day is inside, and
        /// SearchQuery.IsInRange takes 23:00 on it.
        /// </summary>
        private static readonly DateTime March1 = new DateTime(2024, 3, 1);
        private static readonly DateTime March31 = new DateTime(2024, 3, 31);

        /// <summary>
        /// Adds a visit whose patient and personal details share the visit's id. Names are "N"+id
        /// and "S"+id, so a test can tell which patient a fetched row came from.
        /// </summary>
        private static Visit AddVisit(IDataContext ctx, long id, DateTime date, string amka)
        {
            var detail = new PersonalDetail { ID = id, AMKA = amka, Name = "N" + id, Surname = "S" + id };
            var visit = new Visit { ID = id, VisitDate = date, Patient = new Patient { ID = id, PersonalDetail = detail } };
            ctx.Visits.AddObject(visit);
            return visit;
        }

        /// <summary>
        /// Adds a prescription numbered "P"+id with repetition title id+"/1", so id 1 gives "1/1".
        /// The lookup ids are offset (100+id, 200+id) so the repetition and status rows of
        /// different prescriptions never share an id.
        /// </summary>
        private static Prescription AddPrescription(IDataContext ctx, long id, Visit visit, DateTime published, DateTime executed)
        {
            var prescription = new Prescription
            {
                ID = id, PrescriptionNumber = "P" + id, PublicationDate = published, ExecutionDate = executed, Visit = visit,
                Repetition = new LookUp { ID = 100 + id, Title = id + "/1" }, Status = new LookUp { ID = 200 + id, Title = "ΕΚΤΕΛΕΣΜΕΝΗ" }
            };
            ctx.Prescriptions.AddObject(prescription);
            return prescription;
        }

        /// <summary>
        /// One prescription published in March and executed in April, another published in
        /// February and executed in March; each with a medicine and a consumable.
        /// </summary>
        private static IDataContext Prescriptions()
        {
            var ctx = InMemoryDataContext.Create();
            // P1 is published inside the range and executed after it; P2 is published before it
            // and executed inside it. Whichever date the fetch filters by, exactly one of the two
            // matches.
            Prescription p1 = AddPrescription(ctx, 1, AddVisit(ctx, 1, new DateTime(2024, 3, 5), "11111111111"), new DateTime(2024, 3, 5), new DateTime(2024, 4, 2));
            Prescription p2 = AddPrescription(ctx, 2, AddVisit(ctx, 2, new DateTime(2024, 2, 20), "22222222222"), new DateTime(2024, 2, 20), new DateTime(2024, 3, 10));
            ctx.PrescriptionMedicines.AddObject(new PrescriptionMedicine { ID = 1, Prescription = p1, Medicine = new Medicine { ID = 1, Barcode = "111" } });
            ctx.PrescriptionMedicines.AddObject(new PrescriptionMedicine { ID = 2, Prescription = p2, Medicine = new Medicine { ID = 2, Barcode = "222" } });
            ctx.PrescriptionConsumables.AddObject(new PrescriptionConsumable { ID = 1, Prescription = p1, Medicine = new Medicine { ID = 3, Barcode = "333" } });
            ctx.PrescriptionConsumables.AddObject(new PrescriptionConsumable { ID = 2, Prescription = p2, Medicine = new Medicine { ID = 4, Barcode = "444" } });
            // Only barcode 111, P1's medicine, has a master-data row. The publication fetch
            // therefore carries a producer, and the execution fetch, which finds P2's barcode 222,
            // has none.
            ctx.MDMedicines.AddObject(new MDMedicine { ID = 1, Barcode = "111", Producer = "HELP", MedicineTypeAll = "G" });
            return ctx;
        }

        [Fact]
        public void MedicinesAreFetchedByPublicationOrExecutionMonthWithTheirMasterData()
        {
            IDataContext ctx = Prescriptions();

            // false filters by publication date, so only P1 is in range; its repetition title,
            // patient names and AMKA are copied onto the row.
            var published = Stats.PrescribedMedicinesWithPreNum.Fetch(ctx, March1, March31, false).Single();
            Assert.Equal("P1", published.PrescriptionNumber);
            Assert.Equal("1/1", published.Repetition);
            Assert.Equal(new[] { "N1", "S1", "11111111111" }, new[] { published.PatientName, published.PatientSurname, published.PatientAMKA });
            Assert.Equal("HELP", published.MDMedData.Producer);

            // true filters by execution date, which gives P2. Its medicine has no master-data row,
            // so MDMedData stays null.
            var executed = Stats.PrescribedMedicinesWithPreNum.Fetch(ctx, March1, March31, true).Single();
            Assert.Equal("P2", executed.PrescriptionNumber);
            Assert.Null(executed.MDMedData);
            // A missing start date gives no rows, not an open-ended range.
            Assert.Empty(Stats.PrescribedMedicinesWithPreNum.Fetch(ctx, null, March31, true));
        }

        [Fact]
        public void ConsumablesAreFetchedByPublicationOrExecutionMonth()
        {
            IDataContext ctx = Prescriptions();

            // Consumables follow the same flag: P1's consumable 333 by publication and P2's 444 by
            // execution, each with the prescription number and patient AMKA copied onto the
            // result.
            Assert.Equal("333", Stats.PrescribedConsumablesWithPreNum.Fetch(ctx, March1, March31, false).Single().prescConsumable.Medicine.Barcode);
            var executed = Stats.PrescribedConsumablesWithPreNum.Fetch(ctx, March1, March31, true).Single();
            Assert.Equal("444", executed.prescConsumable.Medicine.Barcode);
            Assert.Equal(new[] { "P2", "22222222222" }, new[] { executed.PrescriptionNumber, executed.PatientAMKA });
        }

        [Fact]
        public void ReferralsAreFetchedByTheirVisitsDay()
        {
            var ctx = InMemoryDataContext.Create();
            // The evening visit on the end day is still inside the range and the next day's visit
            // is not, so the filter works on whole days.
            Visit march = AddVisit(ctx, 1, new DateTime(2024, 3, 31, 18, 0, 0), "11111111111");
            Visit april = AddVisit(ctx, 2, new DateTime(2024, 4, 1), "22222222222");
            ctx.Referrals.AddObject(new Referral { ID = 1, ReferralNumber = "240331001", Visit = march, Status = new LookUp { ID = 1, Title = "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ" }, ExaminationsCategory = new LookUp { ID = 2, Title = "ΑΙΜΑΤΟΛΟΓΙΚΕΣ" } });
            // This referral has no status or category lookups; the fetch gives an empty string for
            // its status instead of failing.
            ctx.Referrals.AddObject(new Referral { ID = 2, ReferralNumber = "240331002", Visit = march });
            ctx.Referrals.AddObject(new Referral { ID = 3, ReferralNumber = "240401001", Visit = april });

            // Sorted by number because the test does not rely on the order of the fetch.
            var referrals = Stats.PrescribedReferral.Fetch(ctx, March1, March31).OrderBy(r => r.ReferralNumber).ToList();

            Assert.Equal(new[] { "240331001", "240331002" }, referrals.Select(r => r.ReferralNumber));
            Assert.Equal("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ", referrals[0].ReferralStatus);
            Assert.Equal("ΑΙΜΑΤΟΛΟΓΙΚΕΣ", referrals[0].ExaminationCategory);
            Assert.Equal("", referrals[1].ReferralStatus);
            Assert.Equal("11111111111", referrals[1].PatientAMKA);
        }

        /// <summary>
        /// Builds one fetched line. The ordered and sold quantities are both set to sold, and the
        /// pharmacist-change flag is stored as the ΝΑΙ/ΟΧΙ text that the views count.
        /// </summary>
        private static Stats.PrescribedMedicinesExt Line(string prescription, string name, DateTime executed, int sold, decimal price, string amka, bool changed, string status = "ΕΚΤΕΛΕΣΜΕΝΗ")
        {
            return new Stats.PrescribedMedicinesExt
            {
                PrescriptionNumber = prescription, CommercialName = name, ExecutionDate = new Stats.ExecutionDateWithSort(executed),
                quantityAsInt = sold, soldQuantityAsInt = sold, RetailPrice = price, PatientAMKA = amka,
                MedChangedByPharmacist = changed ? "ΝΑΙ" : "ΟΧΙ", PrescriptionStatus = status
            };
        }

        /// <summary>
        /// Runs the merge for one display kind over the lines and returns the rows that view would
        /// show.
        /// </summary>
        private static IList<Stats.PrescribedMedicinesExt> Cook(Stats.StatisticsDisplay display, IList<Stats.PrescribedMedicinesExt> lines)
        {
            return new Stats.MedicineStatisticsOperation { MedicineStatsAction = display }.Cook(lines);
        }

        [Fact]
        public void QuantityAndValueViewsMergeAMedicinesMonthWithoutChangingTheBaseRows()
        {
            var lines = new List<Stats.PrescribedMedicinesExt>
            {
                Line("P1", "DEPON", new DateTime(2024, 3, 5), 2, 9M, "1", false),
                Line("P2", "DEPON", new DateTime(2024, 3, 20), 3, 12M, "2", true),
                Line("P3", "DEPON", new DateTime(2024, 4, 1), 1, 4M, "1", false),
                Line("P4", "ZANTAC", new DateTime(2024, 3, 2), 1, 50M, "1", false),
                Line("P5", "", new DateTime(2024, 3, 2), 9, 99M, "1", false)
            };

            // By quantity, DEPON's two lines in the same month merge into 2+3=5. Its line in the
            // next month (1) stays a separate row, so lines merge per medicine and month. ZANTAC
            // gives 1. The line with an empty name is dropped, or its 9 would appear. Rows come
            // out largest first.
            var byQuantity = Cook(Stats.StatisticsDisplay.MEDICINE_BY_QUANTITY, lines);
            Assert.Equal(new[] { 5, 1, 1 }, byQuantity.Select(l => l.soldQuantityAsInt));
            Stats.PrescribedMedicinesExt depon = byQuantity[0];
            // The merged DEPON row sums the prices (9+12=21), counts two distinct AMKAs ("1" and
            // "2") and one pharmacist change, and keeps the later of its two execution days.
            Assert.Equal(21M, depon.RetailPrice);
            Assert.Equal(2, depon.getDistinctAMKAs());
            Assert.Equal(1, depon.NumOfChanges);
            Assert.Equal(new DateTime(2024, 3, 20), depon.ExecutionDate.ExecutionFullDate);
            // The input lines keep their own quantity and date, so Cook works on copies and the
            // same list can be cooked again for another view, as the next line does.
            Assert.Equal(2, lines[0].soldQuantityAsInt);
            Assert.Equal(new DateTime(2024, 3, 5), lines[0].ExecutionDate.ExecutionFullDate);

            // By value, rows are ordered by summed price: 50 for ZANTAC, 21 for the merged DEPON
            // month and 4 for DEPON's later month.
            Assert.Equal(new[] { 50M, 21M, 4M }, Cook(Stats.StatisticsDisplay.MEDICINE_BY_RETAILPRICE, lines).Select(l => l.RetailPrice));
        }

        [Fact]
        public void AnalyticViewSumsEachPrescriptionAndLeavesOutCancelledOnes()
        {
            var lines = new List<Stats.PrescribedMedicinesExt>
            {
                Line("P1", "DEPON", new DateTime(2024, 3, 5), 2, 9M, "1", false),
                Line("P1", "ZANTAC", new DateTime(2024, 3, 5), 1, 12M, "1", false),
                Line("P2", "DEPON", new DateTime(2024, 3, 6), 1, 5M, "2", false, "ΑΚΥΡΩΜΕΝΗ"),
                Line("P3", "DEPON", new DateTime(2024, 3, 7), 1, 4.5M, "3", true)
            };

            // The analytic view gives one row per prescription. P1's two lines sum to 9+12=21, P3
            // stays at 4.5, and P2, whose status is ΑΚΥΡΩΜΕΝΗ, is left out.
            var analytic = Cook(Stats.StatisticsDisplay.PRESCRIPTIONS_ANALYTIC, lines);

            Assert.Equal(new[] { "P1", "P3" }, analytic.Select(l => l.PrescriptionNumber));
            Assert.Equal(new[] { 21M, 4.5M }, analytic.Select(l => l.RetailPrice));
        }

        [Fact]
        public void RawMedicinesExportWritesEachLineWithItsFiguresAsNumbers()
        {
            // DEPON gets an ordered quantity of 3 against 2 sold, a residual of 1 and a unit
            // price, so the test can tell each figure's column from the others.
            Stats.PrescribedMedicinesExt depon = Line("P1", "DEPON", new DateTime(2024, 3, 5), 2, 9M, "11111111111", false);
            depon.quantityAsInt = 3;
            depon.ResidualQuantity = "1";
            depon.RetailPriceFor1Quantity = 4.5M;
            Stats.PrescribedMedicinesExt zantac = Line("P2", "ZANTAC", new DateTime(2024, 3, 20), 1, 12.25M, "22222222222", true);
            zantac.quantityAsInt = 1;
            // An empty residual quantity checks that a figure that is not a number is written as
            // text and the export goes on.
            zantac.ResidualQuantity = "";
            // One second back, so a write time that the file system rounds cannot fall before the
            // mark.
            DateTime started = DateTime.Now.AddSeconds(-1);

            // The file is written to the temporary folder and then opened, which fails here.
            Exception opened = Record.Exception(() => new XlsRawMedicineExporter(new List<Stats.PrescribedMedicinesExt> { depon, zantac }, March1, March31, "ΜΗΝΑ ΕΚΤΕΛΕΣΗΣ").ExportData());
            // No exception or a Win32Exception from opening the file is accepted. Any other
            // exception fails the test and prints itself as the message.
            Assert.True(opened == null || opened is Win32Exception, opened?.ToString());

            // The export sets only the file name's prefix, so the newest matching file written
            // since the mark is taken.
            FileInfo file = new DirectoryInfo(Path.GetTempPath()).GetFiles("ΔΕΔΟΜΕΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΣΗΣ*.xls")
                .Where(f => f.LastWriteTime >= started).OrderBy(f => f.LastWriteTime).Last();
            ISheet sheet;
            // The workbook is read inside the using block, so the stream is closed before the file
            // is deleted.
            using (FileStream stream = file.OpenRead())
                sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            file.Delete();

            // Row 3 holds the range label passed to the exporter and row 7 the column headers;
            // data starts at row 8 with one line per row, in input order.
            Assert.Equal("ΜΗΝΑ ΕΚΤΕΛΕΣΗΣ", sheet.GetRow(3).GetCell(1).StringCellValue);
            Assert.Equal("ΣΥΝΟΛΙΚΗ ΤΙΜΗ (€)", sheet.GetRow(7).GetCell(8).StringCellValue);
            IRow first = sheet.GetRow(8);
            Assert.Equal(new[] { "DEPON", "ΟΧΙ" }, new[] { first.GetCell(0).StringCellValue, first.GetCell(3).StringCellValue });
            // Quantity (3), residual (1), unit price (4.5) and total (9) are numeric cells, not
            // text.
            Assert.Equal(new[] { 3, 1, 4.5, 9 }, new[] { 4, 5, 7, 8 }.Select(c => first.GetCell(c).NumericCellValue));
            // The execution month is written as MM/yyyy text, with the prescription number and
            // AMKA as text cells.
            Assert.Equal(new[] { "03/2024", "P1", "11111111111" }, new[] { 12, 15, 18 }.Select(c => first.GetCell(c).StringCellValue));
            Assert.Equal(new[] { "ZANTAC", "ΝΑΙ" }, new[] { sheet.GetRow(9).GetCell(0).StringCellValue, sheet.GetRow(9).GetCell(3).StringCellValue });
            Assert.Equal(12.25, sheet.GetRow(9).GetCell(8).NumericCellValue);
            // An empty residual quantity is written as it is and does not stop the export.
            Assert.Equal("", sheet.GetRow(9).GetCell(5).StringCellValue);
        }

        [Fact]
        public void PrintedStatisticsCarryTheCodeOfTheirSyncCheck()
        {
            // The code starts with a letter for the sync-check state. For the not-updated state it
            // adds the count of problematic prescriptions and 1 for a master-data problem, so 3
            // and true give B1-3-1.
            Assert.Equal("A2", new Stats.VerifiedStatisticsData(Stats.VerifiedStatistics.NOT_CHECKED_WITH_HDIKA).getValidationCode());
            Assert.Equal("C0", new Stats.VerifiedStatisticsData(Stats.VerifiedStatistics.CHECKED_AND_UPDATED_BY_HDIKA).getValidationCode());
            var gaps = new Stats.VerifiedStatisticsData(Stats.VerifiedStatistics.CHECKED_AND_NOT_UPDATED_BY_HDIKA) { iProblematicPrescriptions = 3, bProblematicMasterData = true };
            Assert.Equal("B1-3-1", gaps.getValidationCode());
        }

        [Fact]
        public void ASearchNeedsARangeInOrderAndAnElevenDigitAmka()
        {
            // Validate returns a message, not null, when the start date is missing, when the range
            // is reversed, or when the AMKA has only 10 digits.
            Assert.NotNull(new SearchQuery { ToDate = March31 }.Validate());
            Assert.NotNull(new SearchQuery { FromDate = March31, ToDate = March1 }.Validate());
            Assert.NotNull(new SearchQuery { FromDate = March1, ToDate = March31, AMKA = "1234567890" }.Validate());
            // A start 20 hours into the end day still passes, so dates are compared by day.
            // Surrounding spaces are trimmed before the eleven-digit check.
            Assert.Null(new SearchQuery { FromDate = March31.AddHours(20), ToDate = March31, AMKA = " 12345678901 " }.Validate());

            var data = new Dictionary<string, object>();
            // AddTo writes the dates as yyyy-MM-dd and the trimmed AMKA under the request's key
            // names.
            new SearchQuery { FromDate = March1, ToDate = March31, AMKA = " 12345678901 " }.AddTo(data);
            Assert.Equal(new object[] { "2024-03-01", "2024-03-31", "12345678901" }, new[] { data["fromDate"], data["toDate"], data["amka"] });
            data.Clear();
            // An empty AMKA adds no amka key, so the search is not limited to one patient.
            new SearchQuery { FromDate = March1, ToDate = March31, AMKA = "" }.AddTo(data);
            Assert.False(data.ContainsKey("amka"));
        }

        [Fact]
        public void ResultsAreKeptByPatientInsurerAndDay()
        {
            var eopyy = new MDSocialInsurance { Name = "ΕΘΝΙΚΟΣ ΟΡΓΑΝΙΣΜΟΣ ΠΑΡΟΧΗΣ ΥΠΗΡΕΣΙΩΝ ΥΓΕΙΑΣ", ShortName = "ΕΟΠΥΥ" };
            var query = new SearchQuery { FromDate = March1, ToDate = March31, Insurer = eopyy };

            // An insurer matches by short name or by full name. A query with no insurer and no
            // AMKA admits everything, and an AMKA filter turns away other patients.
            Assert.True(query.Admits("11111111111", "ΕΟΠΥΥ"));
            Assert.True(query.Admits("11111111111", eopyy.Name));
            Assert.False(query.Admits("11111111111", "ΟΠΑΔ"));
            Assert.True(new SearchQuery().Admits("11111111111", "ΟΠΑΔ"));
            Assert.False(new SearchQuery { AMKA = "22222222222" }.Admits("11111111111", "ΟΠΑΔ"));

            // The end day counts up to its last hour, while one tick before the start is outside.
            Assert.True(query.IsInRange(March31.AddHours(23)));
            Assert.False(query.IsInRange(March1.AddTicks(-1)));

            var insurers = new List<MDSocialInsurance> { eopyy, new MDSocialInsurance { Name = "ΑΣΦΑΛΙΣΤΙΚΟ ΤΑΜΕΙΟ" } };
            // Sort orders insurers by name, so the name beginning with Α comes before the one
            // beginning with Ε.
            insurers.Sort();
            Assert.Equal("ΑΣΦΑΛΙΣΤΙΚΟ ΤΑΜΕΙΟ", insurers[0].Name);
        }
    }
}
