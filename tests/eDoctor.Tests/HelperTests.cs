/*
 * Checks shared helpers with no database or network. The tests cover turning names into an
 * uppercase Latin search form from a greeklish table held in an in-memory context, and stripping
 * accents. They also cover reading app settings under a site prefix, and the Parser's handling of
 * sync-file lines (by header, by position and with quotes) and of HTML page tables. The Parser is
 * given the layout by a name such as "EDapySyncFromFile" and returns lines or pages whose fields
 * are read by name.
 */
using System;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories;
using Obvatia.Parsing;
using Obvatia.Parsing.Model;
using Utilities;
using Xunit;
using CommonUtils = eDoctor.Common.Utils;

namespace eDoctor.Tests
{
    /// <summary>
    /// The shared helpers: name search forms, settings and the parsing of
    /// the sync files and site pages.
    /// </summary>
    public class HelperTests
    {
        [Fact]
        public void GreeklishGivesGreekAndLatinSpellingsOneSearchForm()
        {
            // Each table row is added with a RowOrder that follows its place in the table.
            IDataContext context = InMemoryDataContext.Create();
            string[][] table = { new[] { "ου", "ou" }, new[] { "π", "p" }, new[] { "α", "a" }, new[] { "δ", "d" },
                                 new[] { "ο", "o" }, new[] { "λ", "l" }, new[] { "σ", "s" }, new[] { "υ", "y" } };
            for (int i = 0; i < table.Length; i++)
                context.GreeklishCharacters.AddObject(new GreeklishCharacter { FromLetter = table[i][0], ToLetter = table[i][1], RowOrder = i + 1 });

            // The two-letter row comes first, so "ου" is not read as "o" + "y"; accents and final
            // sigma do not matter.
            Assert.Equal("PAPADOPOULOS", CommonUtils.ToGreeklish("Παπαδόπουλος", context));
            // Latin input passes through to the same uppercase form, so the Greek and Latin
            // spellings meet.
            Assert.Equal("PAPADOPOULOS", CommonUtils.ToGreeklish("papadopoulos", context));
            // Without a context the table last read is used.
            Assert.Equal("PAPAS", CommonUtils.ToGreeklish("Παπάς"));
            // Null input gives an empty string, not null.
            Assert.Equal("", CommonUtils.ToGreeklish(null, context));
        }

        [Fact]
        public void AccentInsensitiveDropsAccentsAndKeepsCase()
        {
            Assert.Equal("Αποδειξη Παροχης Υπηρεσιων", CommonUtils.getAccentInsensitive("Απόδειξη Παροχής Υπηρεσιών"));
            // Both the tonos and the dialytika are removed, in capitals and small letters alike.
            Assert.Equal("ΕΥΡΩΠΑΙΚΗ ευρωπαικη", CommonUtils.getAccentInsensitive("ΕΥΡΩΠΑΪΚΗ ευρωπαϊκή"));
        }

        [Fact]
        public void SettingsAreReadUnderTheSitePrefixFirst()
        {
            // The test configuration selects the test site, whose prefix is tried first for each
            // key.
            Assert.Equal(APP_CONFIG_PREFIX_VAVUES._TESTSITE_, AppConfigManager.Site);
            // Under "_TestSite_AuthorizationToken", not the plain key that the file also holds.
            Assert.Equal("<TEST_SITE_TOKEN>", AppConfigManager.License_Settings.AuthorizationToken);
            // No prefixed key: the plain one.
            Assert.Equal("/tmp/PatientReceipts/", AppConfigManager.PATIENT_RECEIPTS_FOLDER);
            // A key that is missing both with and without the prefix reads as null.
            Assert.Null(AppConfigManager.TEMP_MOBILEXPORT_FILE);

            bool before = AppConfigManager.moveLeftOvers;
            // ToggleErrorLog flips moveLeftOvers, and the second call restores it for other tests.
            AppConfigManager.ToggleErrorLog();
            Assert.NotEqual(before, AppConfigManager.moveLeftOvers);
            AppConfigManager.ToggleErrorLog();
        }

        [Fact]
        public void EDapyRowsAreReadByTheColumnsOfTheirHeader()
        {
            // The header exactly as the browser writes it.
            string header = "A/A#Φορέας#Α.Μ.Α.#Α.Μ.Κ.Α.#Ονοματεπώνυμο#Ημ. Καταχώρησης#Ημ.Εξέτασης#Αιτ.Ποσό#Κατάσταση";
            // The header is passed in, so fields are found by their column titles rather than by
            // position.
            Line line = Parser.ParseLine("4711_7#GR#123#01017012345#ΠΑΠΑΣ ΓΙΑΝΝΗΣ#05/03/2020 10:15#04/03/2020#10,00#Εκτελεσμένη", "EDapySyncFromFile", header);

            Assert.Equal("4711_7", line.GetStringFieldValue("SysNumAA_cvh"));
            Assert.Equal("01017012345", line.GetStringFieldValue("AMKA_cvh"));
            Assert.Equal("Εκτελεσμένη", line.GetStringFieldValue("VisitStatus_cvh"));
            Assert.Equal(new DateTime(2020, 3, 4), line.GetDateFieldValue("VisitDate_cvh"));
            // Dates are read day first, either with or without a time part.
            Assert.Equal(new DateTime(2020, 3, 5, 10, 15, 0), line.GetDateFieldValue("RegisteredToEdapyDate_cvh"));

            // A short line with no header throws ParseException, as does asking for a field the
            // layout does not have.
            Assert.Throws<ParseException>(() => Parser.ParseLine("4711_7#GR", "EDapySyncFromFile"));
            Assert.Throws<ParseException>(() => line.GetStringFieldValue("Barcode"));
        }

        [Fact]
        public void PositionalLinesGiveEmptyTextForMissingCellsAndNullForBadDates()
        {
            // The PrescriptionFromFile layout matches fields by position in the line.
            Line line = Parser.ParseLine("2003041234567#ΕΚΤΕΛΕΣΜΕΝΗ#Απλή#ΟΧΙ (ΑΠΛΗ)#04-03-2020 στις 10:30:00#31/02/2020#05/03/2020#E11::Διαβήτης#1", "PrescriptionFromFile");

            Assert.Equal("ΕΚΤΕΛΕΣΜΕΝΗ", line.GetStringFieldValue("PrescriptionStatus"));
            Assert.Equal(new DateTime(2020, 3, 4, 10, 30, 0), line.GetDateFieldValue("IssueDate"));
            // 31/02 is no real day, so the date reads as null rather than throwing.
            Assert.Null(line.GetDateFieldValue("PrescriptionDeadlineDate"));
            // A bit field of 1 reads as true.
            Assert.True(line.GetBooleanFieldValueFromBit("IsForConsumables"));
            // Fields past the end of the line give empty text for strings and null for dates.
            Assert.Equal("", line.GetStringFieldValue("AMKA"));
            Assert.Null(line.GetDateFieldValue("BirthDate"));
        }

        [Fact]
        public void QuotedLinesKeepTheSeparatorInsideQuotes()
        {
            // Commas inside quotes stay part of the value, and the quotes themselves are removed.
            Line row = Parser.ParseLine("\"1\",\"77\",\"2020\",\"3\",\"A10\",\"A10BA\",\"Biguanides, plain\",\"5\",\"6\",\"Sub\",\"1\",\"2\",\"Way\",\"0,45\",\"20\",\"9\"", "DoctorGenericTargetIndex");

            Assert.Equal("77", row.GetStringFieldValue("DoctorGenericTargetIndexId"));
            Assert.Equal("Biguanides, plain", row.GetStringFieldValue("ATCDescription"));
            Assert.Equal("9", row.GetStringFieldValue("genNo"));
        }

        [Fact]
        public void PageTablesAreReadByColumn()
        {
            string html = "<html><body><div id=\"submissionShow:submissionTable\"><table>" +
                          "<thead><tr><th>Περίοδος</th><th>Κατάσταση</th></tr></thead>" +
                          "<tbody><tr><td> 03/2020 </td><td>Ανοιχτή</td></tr><tr><td>04/2020</td><td>Κλειστή&nbsp;</td></tr></tbody>" +
                          "</table></div></body></html>";

            PageData page = Parser.ParsePage(html, "EdapyPeriods");

            // The EdapyPeriods layout names its table Periods.
            Table periods = page.Tables.Single(t => t.Name == "Periods");
            Assert.Equal("Περίοδος", periods.Columns[0].Name);
            // Cell text is trimmed, and this trimming also removes the non-breaking space in the
            // last cell.
            Assert.Equal(new[] { "03/2020", "04/2020" }, periods.Columns[0].Values);
            Assert.Equal("Κλειστή", periods.Columns[1].Values[1]);

            // Without the identifying div, no table is found, which gives an empty list rather
            // than an error.
            Assert.Empty(Parser.ParsePage("<html><body><table><tr><td>03/2020</td></tr></table></body></html>", "EdapyPeriods").Tables);
        }
    }
}
