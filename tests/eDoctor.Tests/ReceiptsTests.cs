/*
 * Exercises receipt and statistics code from input to output. It covers QR and security text
 * building, the monthly Excel receipt register written through NPOI and read back, the turning of
 * receipts into myDATA invoice documents, and calls to the receipt, usage-report and referral-pack
 * services. VendorServicesStandIn is an xUnit class fixture, so one VendorServices.Server is
 * started before the first test of ReceiptsTests and disposed after the last. The service tests
 * need it answering at the host taken from EasyReceiptServiceUrl. Tests that write files use fresh
 * names under the temp folder and delete them after reading them back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using eDoctor.Common;
using eDoctor.Common.ApiManager;
using eDoctor.Common.myDATA;
using eDoctor.Common.XlsExporters;
using eDoctor.Entities;
using eDoctor.Forms;
using Model.MyDataApi.GeneratedClassFromXSD.InvoicesDoc;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Postman.JsonGeneratedClasses;
using Postman.JsonGeneratedClasses.Referrals;
using Postman;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The vendor and partner services' stand-in, started in this process at the address of the
    /// program's settings (EasyReceiptServiceUrl and the others in App.config).
    /// </summary>
    public class VendorServicesStandIn : IDisposable
    {
        /// <summary>
        /// Created and started in the constructor, and owned by the fixture until Dispose.
        /// </summary>
        private readonly VendorServices.Server server;

        public VendorServicesStandIn()
        {
            // GetLeftPart(UriPartial.Authority) keeps only the scheme, host and port of the
            // setting, so any path in it is dropped. The added slash makes the server's prefix the
            // root of that host.
            server = new VendorServices.Server(new Uri(ConfigurationManager.AppSettings["EasyReceiptServiceUrl"]).GetLeftPart(UriPartial.Authority) + "/");
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    /// <summary>
    /// Printing and export of statistics (QR texts, security text), receipts (register, myDATA
    /// invoices), and the receipt, usage and referral-pack services through their stand-in.
    /// </summary>
    [Collection(nameof(StandInService))]
    public class ReceiptsTests : IClassFixture<VendorServicesStandIn>
    {
        /// <summary>
        /// Every receipt from here has the same issuer VAT number, AMKA, name and reason, series A
        /// and branch "0". The amount goes into both Amount and netValue, and the VAT category is
        /// built with a rate argument of 0, so gross and net start out equal.
        /// </summary>
        private static ReceiptData Receipt(string aa, DateTime issued, double amount, bool canceled = false)
        {
            return new ReceiptData
            {
                AA = aa, Series = "A", BranchNum = "0", IssueDate = issued, Amount = amount, netValue = amount, VATNumber = "123456789",
                AMKA = "15057812345", SurnameAndName = "ΠΑΠΑΔΟΠΟΥΛΟΣ ΓΙΩΡΓΟΣ", Reason = "Επίσκεψη", IsCanceled = canceled,
                VatCategory = new VatCategory(7, "0", 0), PaymentMethod = PaymentMethod.GetPaymentMethodsForMyDATA(3)
            };
        }

        /// <summary>
        /// A QR text holds the title, name, info items, headers, rows, footers and the row added
        /// with true, one per line. It ends with a part counter and is URL-escaped after "data=".
        /// </summary>
        [Fact]
        public void QrTextCarriesHeaderRowsFootersAndSecurityInEachPart()
        {
            QrCodeMaker maker = new QrCodeMaker { Title = "ΣΤΑΤΙΣΤΙΚΑ", Name = "ΓΙΑΤΡΟΣ" };
            maker.AddInfoTableItem("Από ΗΜ/ΝΙΑ:", "01-03-2024");
            maker.AddHeaders(new List<string> { "BARCODE", "ΑΣΘ." });
            maker.AddData(new List<string> { "2800000000001", "3" }, false);
            maker.AddFooter(new List<string> { "ΣΥΝΟΛΟ: 12,50" });
            maker.AddData(new List<string> { "ΓΠ 7F3A" }, true);

            // Everything added so far fits in one code, so there is one part.
            Assert.Single(maker.SplittedDataTable);
            // An info item prints as label, space, value, and a row's cells are joined with ';'.
            // The row added with the true flag is placed after the footer and before the "1/1"
            // counter.
            Assert.Equal("data=" + Uri.EscapeDataString("ΣΤΑΤΙΣΤΙΚΑ\nΓΙΑΤΡΟΣ\nΑπό ΗΜ/ΝΙΑ: 01-03-2024\nBARCODE;ΑΣΘ.\n2800000000001;3\nΣΥΝΟΛΟ: 12,50\nΓΠ 7F3A\n1/1"), maker.GetText(0));

            // Rows beyond one code's room go to further parts, in order, none too long.
            List<string> rows = Enumerable.Range(0, 300).Select(i => (2800000000000L + i) + ";" + i).ToList();
            // Three hundred more data rows, each a barcode and a count, are added to overflow one
            // code.
            foreach (string row in rows)
                maker.AddData(row.Split(';').ToList(), false);
            List<List<string>> parts = maker.SplittedDataTable;
            Assert.True(parts.Count > 1);
            // SplittedDataTable holds data rows only, with no headers, footers or true-flag row.
            // Flattening the parts gives back the first row, then the 300 rows in the order they
            // were added.
            Assert.Equal(new[] { "2800000000001;3" }.Concat(rows), parts.SelectMany(p => p));
            // Each part's text, escaped, stays within MaxPartLength plus the "data=" prefix.
            for (int i = 0; i < parts.Count; i++)
                Assert.True(maker.GetText(i).Length <= QrCodeMaker.MaxPartLength + "data=".Length);

            // By reference: the portal keeps the part's text under a new id, which the code holds.
            Dictionary<string, string> service = maker.GetServiceText(1);
            // For the second part the dictionary's toReturn is "id=" followed by its own UUID
            // entry.
            Assert.Equal("id=" + service["UUID"], service["toReturn"]);
            // fileEncrypt is the Base64 of the part's unescaped UTF-8 text, so decoding it gives
            // back what GetText(1) carries.
            Assert.Equal(Uri.UnescapeDataString(maker.GetText(1).Substring("data=".Length)), Encoding.UTF8.GetString(Convert.FromBase64String(service["fileEncrypt"])));
        }

        /// <summary>
        /// The security text is checked by building the same calculator several times and changing
        /// one fed value at a time.
        /// </summary>
        [Fact]
        public void SecurityTextChangesWithAnyPrintedValueButNotWithItsFormatting()
        {
            DateTime from = new DateTime(2024, 3, 1), to = new DateTime(2024, 3, 31);
            // Each call builds a new calculator over the same period and prefix, with the same
            // licence key, decimal and setTzirosValue input. Only the barcode and the money text
            // vary between calls.
            Func<string, string, SecurityTextCalculator> fed = (barcode, money) =>
            {
                SecurityTextCalculator calculator = new SecurityTextCalculator(from, to, "ΓΠ");
                calculator.AddLicenseKey("ABCDEFGHIJKL");
                calculator.AddDates();
                calculator.AddText(barcode);
                calculator.AddDecimal(12.5m);
                calculator.AddMoneyValueText(money);
                calculator.setTzirosValue("125000");
                return calculator;
            };

            // The final text starts with the prefix, the argument given to getFinalCipherText and
            // the value given to setTzirosValue, each followed by a space.
            string text = fed("2800000000001", "1.234,50 €").getFinalCipherText("61");
            Assert.StartsWith("ΓΠ 61 125000 ", text);
            // "1.234,50 €" and "1234,50" give the same text, so thousands dots and the currency
            // sign do not count. A different barcode, a ten-cent change or another argument each
            // change it.
            Assert.Equal(text, fed("2800000000001", "1234,50").getFinalCipherText("61"));
            Assert.NotEqual(text, fed("2800000000002", "1.234,50 €").getFinalCipherText("61"));
            Assert.NotEqual(text, fed("2800000000001", "1.234,60 €").getFinalCipherText("61"));
            Assert.NotEqual(text, fed("2800000000001", "1.234,50 €").getFinalCipherText("62"));

            // A reset section starts over: it no longer carries the rows fed before.
            SecurityTextCalculator reset = fed("2800000000009", "1,00");
            reset.Reset(from, to);
            // After Reset, the text equals that of a new calculator with the same period and
            // prefix.
            Assert.Equal(new SecurityTextCalculator(from, to, "ΓΠ").getFinalCipherText("61"), reset.getFinalCipherText("61"));

            // The default security text depends on the key passed to it.
            Assert.NotEqual(reset.getDefaultSecurityText("KEY1", "61"), reset.getDefaultSecurityText("KEY2", "61"));
        }

        /// <summary>
        /// The register gets one sheet per month, with its rows sorted and a monthly total.
        /// </summary>
        [Fact]
        public void ReceiptRegisterHasOneSheetPerMonthInOrderWithTheTotalOfUncancelledReceipts()
        {
            // March holds two receipts of the same day numbered "10" and "9", plus an earlier
            // cancelled one of 40. April holds one receipt.
            ReceiptsPerMonth march = new ReceiptsPerMonth(new DateTime(2024, 3, 1));
            march.MontlyReceiptList.AddRange(new[]
            {
                Receipt("10", new DateTime(2024, 3, 20), 30),
                Receipt("9", new DateTime(2024, 3, 20), 25.5),
                Receipt("2", new DateTime(2024, 3, 5), 40, canceled: true)
            });
            ReceiptsPerMonth april = new ReceiptsPerMonth(new DateTime(2024, 4, 1));
            april.MontlyReceiptList.Add(Receipt("11", new DateTime(2024, 4, 2), 12.34));
            // A new GUID in the name keeps runs from writing over each other's files.
            string file = Path.Combine(Path.GetTempPath(), "receipts-" + Guid.NewGuid().ToString("N") + ".xls");

            // The register is opened once written; this machine has no program to open it with.
            Exception opened = Record.Exception(() => new XlsReceiptExporter(new List<ReceiptsPerMonth> { march, april }, "doctorAcronym", file));
            // Only no exception or a Win32Exception passes. Any other exception fails the test,
            // with its text as the message.
            Assert.True(opened == null || opened is Win32Exception, opened?.ToString());

            HSSFWorkbook workbook;
            using (FileStream stream = File.OpenRead(file))
                workbook = new HSSFWorkbook(stream);
            // The workbook was read into memory inside the using block, so the file can be deleted
            // before the checks.
            File.Delete(file);
            // Sheets are named month-year and appear in month order.
            Assert.Equal(new[] { "03-2024", "04-2024" }, Enumerable.Range(0, workbook.NumberOfSheets).Select(i => workbook.GetSheetName(i)));

            ISheet sheet = workbook.GetSheetAt(0);
            // Row index 4 (zero-based) is the header, and the receipts start at index 5.
            IRow header = sheet.GetRow(4);
            Assert.Equal(new[] { "AA", "Ημερομηνία", "Υποκατάστημα", "Σειρά", "Αριθμός", "Ποσό", "ΑΜΚΑ", "Αιτιολογία", "Τρόπος Πληρωμής", "Ακυρωμένη" },
                header.Cells.Select(c => c.StringCellValue));
            // By date, then by number as a number (9 before 10).
            Assert.Equal(new[] { "2", "9", "10" }, new[] { 5, 6, 7 }.Select(r => sheet.GetRow(r).GetCell(4).StringCellValue));
            // The cancelled "2" is dated earlier, so it comes first. Receipt "9" (25.5) is at
            // index 6.
            Assert.Equal(25.5, sheet.GetRow(6).GetCell(5).NumericCellValue);
            // The cancelled receipt is marked "ΝΑΙ" in the last column.
            Assert.Equal("ΝΑΙ", sheet.GetRow(5).GetCell(9).StringCellValue);
            Assert.Equal("Σύνολο Μήνα:", sheet.GetRow(10).GetCell(0).StringCellValue);
            // The month total sits at index 10, column 5: 30 + 25.5 = 55.5, and the cancelled 40
            // is left out.
            Assert.Equal(55.5, sheet.GetRow(10).GetCell(5).NumericCellValue);
            // The April sheet has the same layout, with its one receipt at index 5.
            Assert.Equal(12.34, workbook.GetSheetAt(1).GetRow(5).GetCell(5).NumericCellValue);
        }

        /// <summary>
        /// The invoice takes its type, VAT fields and income classification from the receipt.
        /// </summary>
        [Fact]
        public void InvoiceFromAReceiptFollowsItsTypeAndVatCategory()
        {
            // A retail receipt typed "11.1" with a 24% category: net 100 plus VAT 24 gives an
            // amount of 124.
            ReceiptData retail = Receipt("7", new DateTime(2024, 3, 5), 124);
            retail.ReceiptTypeID = "11.1";
            retail.VatCategory = new VatCategory(1, "24", 24);
            retail.netValue = 100;
            retail.Vat = 24;
            retail.PaymentMethod = PaymentMethod.GetPaymentMethodsForMyDATA(7);

            // CreateInvoicesDoc wraps the one receipt as the only invoice of the document.
            AadeBookInvoiceType invoice = myDATAConverter.CreateInvoicesDoc(retail).invoice.Single();
            Assert.Equal("123456789", invoice.issuer.vatNumber);
            // BranchNum "0" becomes the numeric branch 0.
            Assert.Equal(0, invoice.issuer.branch);
            Assert.Equal(InvoiceType.Item11_1, invoice.invoiceHeader.invoiceType);
            Assert.Equal("7", invoice.invoiceHeader.aa);
            // The payment type is the 7 picked through GetPaymentMethodsForMyDATA, and its amount
            // is the gross 124.
            Assert.Equal(7, invoice.paymentMethods.Single().type);
            Assert.Equal(124m, invoice.paymentMethods.Single().amount);
            InvoiceRowType row = invoice.invoiceDetails.Single();
            Assert.Equal(1, row.vatCategory);
            // With a non-zero VAT category no exemption is set.
            Assert.False(row.vatExemptionCategorySpecified);
            Assert.Equal(24m, row.vatAmount);
            Assert.Equal(IncomeClassificationCategoryType.Item1, row.incomeClassification.Single().classificationCategory);
            // Summary totals: net 100, and gross 100 + 24 = 124.
            Assert.Equal(100m, invoice.invoiceSummary.totalNetValue);
            Assert.Equal(124m, invoice.invoiceSummary.totalGrossValue);
            Assert.Equal(IncomeClassificationCategoryType.Item1, invoice.invoiceSummary.incomeClassification.Single().classificationCategory);

            // Without a type id the name decides: a service receipt is 11.2; VAT-free rows carry
            // the exemption.
            ReceiptData service = Receipt("8", new DateTime(2024, 3, 5), 49.999);
            // ReceiptTypeID stays unset here, so the type is chosen from this name.
            service.ReceiptType = "Απόδειξη Παροχής Υπηρεσιών";
            service.netValue = 49.999;
            // The list form gives one invoice per receipt, here one.
            AadeBookInvoiceType serviceInvoice = myDATAConverter.CreateMultipleInvoicesDoc(new List<ReceiptData> { service }).invoice.Single();
            Assert.Equal(InvoiceType.Item11_2, serviceInvoice.invoiceHeader.invoiceType);
            Assert.Equal(IncomeClassificationCategoryType.category11, serviceInvoice.invoiceDetails.Single().incomeClassification.Single().classificationCategory);
            Assert.True(serviceInvoice.invoiceDetails.Single().vatExemptionCategorySpecified);
            Assert.Equal(7, serviceInvoice.invoiceDetails.Single().vatExemptionCategory);
            // 49.999 is rounded to two decimals, so the gross is 50.
            Assert.Equal(50m, serviceInvoice.invoiceSummary.totalGrossValue);
            // The conversion also writes the rounded 50 back into the receipt's Amount.
            Assert.Equal(50, service.Amount);
        }

        /// <summary>
        /// The receipt service stores each receipt once and returns it only to the user who owns
        /// it.
        /// </summary>
        [Fact]
        public void ReceiptServiceKeepsAReceiptOnceAndGivesItBackOnlyToItsUser()
        {
            // The token is the Base64 of "user:password", the form of HTTP Basic credentials. The
            // owner is identified separately by the hash of the user name.
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes("receipts-user:secret"));
            string hashedUser = Utilities.Utils.createHash("receipts-user");
            ReceiptData receipt = Receipt("17", new DateTime(2024, 3, 5), 40);
            // CreateUUID gives the receipt its UUID from the hashed user before it is sent.
            receipt.CreateUUID(hashedUser);
            string message;

            Assert.True(EasyReceiptManager.CreateReceipt(out message, token, hashedUser, new List<ReceiptData> { receipt }));
            // A second send of the same receipt, with the same UUID, is refused.
            Assert.False(EasyReceiptManager.CreateReceipt(out message, token, hashedUser, new List<ReceiptData> { receipt }));

            List<ReceiptData> found;
            // GetReceipts fills found with the owner's receipts of the period. The one stored
            // receipt comes back with its UUID, number and amount.
            Assert.True(EasyReceiptManager.GetReceipts(out message, token, hashedUser, out found, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31)));
            ReceiptData stored = found.Single();
            Assert.Equal(receipt.UUID, stored.UUID);
            Assert.Equal("17", stored.AA);
            Assert.Equal(40, stored.Amount);

            // The same token with another user's hash gets false instead of the receipt.
            Assert.False(EasyReceiptManager.GetReceipts(out message, token, Utilities.Utils.createHash("someone-else"), out found, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31)));
        }

        /// <summary>
        /// A usage report is accepted only when it carries a licence key.
        /// </summary>
        [Fact]
        public void UsageReportIsRecordedOnlyWithItsLicenceAndUser()
        {
            // Filled as MainViewModel's SendStatsAndUpdateHasInfoAuthLogRun and PopulateStatisticsBase fill it (both read WPF types).
            EasyStatisticsManager.EasyStatistics report = new EasyStatisticsManager.EasyStatistics { LicenceKey = "KEY-0001", HashedID = Utilities.Utils.createHash("docent-1"), CustomerID = "C-17" };
            report.OSInfo.DotNetVersion = Environment.Version.ToString();
            // emOpen returns the service's verdict and also keeps the reply in report.Responce.
            Assert.True(EasyStatisticsManager.emOpen(report));
            Assert.True(report.Responce.success);

            report.LicenceKey = null;
            // Without the licence key the call returns false, and the stored reply says so too.
            Assert.False(EasyStatisticsManager.emOpen(report));
            Assert.False(report.Responce.success);
        }

        /// <summary>
        /// Referral packs go up to the data service for a user and come back unchanged.
        /// </summary>
        [Fact]
        public void ReferralPackIsUploadedAndReadBack()
        {
            // As ReferralPacksView stores the doctor's packs and reads them again.
            ReferralPackManager manager = new ReferralPackManager();
            // A pack with no referrals is rejected. Only the second pack enters PackList, as the
            // Single() on the read-back below needs.
            Assert.False(manager.AddReferralPack("Κενό", "", new List<JSReferral>()));
            Assert.True(manager.AddReferralPack("Αιματολογικές", "Ετήσιος έλεγχος", new List<JSReferral> { new JSReferral { referralCase = new JSField { value = "Έλεγχος" } } }));
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes("doctor1:doctor1-password")), hashedUser = Utilities.Utils.createHash("doctor1");
            string message;

            // The service message is the assertion message, so a failure shows what the service
            // said.
            Assert.True(EasyDoctorDataManager.CreateOrUpdatePacks(out message, token, hashedUser, manager.PackList), message);
            ReferralPack read = EasyDoctorDataManager.GetReferralPacks(out message, token, hashedUser).Single();
            Assert.Equal(new[] { "Αιματολογικές", "Ετήσιος έλεγχος" }, new[] { read.Title, read.Description });
            Assert.Equal("Έλεγχος", read.ReferralList.Single().referralCase.value);
        }

        [Fact]
        public void ReceiptRegisterIsBuiltFromTheReceiptPdfsThroughPdfToText()
        {
            // FilterTheReceipt asks the e-prescription service for the doctor's AMKA, as the signed-in doctor.
            AlvarelWS.runOperation(new AlvarelWS_CMD { ws_docUsername = "doctor1", ws_docPassword = "doctor1-password", wsOperation = AlvarelWS_OPERATION.GET_COPY_DOCTOR_INFO });
            // The folder path ends with a separator because the code below builds file paths as
            // folder + name.
            string folder = Path.Combine(Path.GetTempPath(), "receipts-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            ReceiptUtils utils = new ReceiptUtils();
            ReceiptData printed = Receipt("17", new DateTime(2024, 3, 5), 40);
            printed.Signature = printed.Address = printed.Profession = "";

            // Named as PrintReceipt names it and filled as fillPdfTemplateForReceipt fills it (the
            // series in brackets, DejaVu Sans Mono); that method finds the font by a Windows path,
            // so here Utilities' fill, with the same font, writes it.
            Dictionary<string, string> fields = utils.CreateDictFromReceiptData(printed);
            fields["ReceiptSeries"] = "[A]";
            // The file name follows the printed receipts' pattern, with the receipt number in it,
            // so GetPDFDirectories lists it for the period.
            Utilities.Utils.fillPdfTemplate(fields, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "PatientReceipt_template_Single.pdf"), folder + "PatientReceipt$(17)_05032024 14_07_09.pdf");

            // Each receipt PDF of the period is read as PrintMontlyReceipts reads it: ExecuteCommand's
            // call of the tool next to the program, then ReadTxt; the register is written by month.
            DateTime from = new DateTime(2024, 3, 1), to = new DateTime(2024, 3, 31);
            // GetPDFDirectories returns bare file names, which are joined to the folder for each
            // call.
            List<ReceiptData> read = utils.GetPDFDirectories(folder, from, to).Select(name =>
            {
                // pdftotext with -enc UTF-8 -raw writes a .txt beside the PDF, in content-stream
                // order. UseShellExecute is false so the exe starts directly.
                Process tool = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "PdfToText", "pdftotext.exe"), " -enc UTF-8 -raw \"" + folder + name + "\"") { UseShellExecute = false });
                tool.WaitForExit();
                // A non-zero exit code fails the test before ReadTxt sees a missing or partial
                // file.
                Assert.Equal(0, tool.ExitCode);
                // The last 4 characters (".pdf") are replaced by ".txt" to reach pdftotext's
                // output.
                return utils.ReadTxt(folder + name.Substring(0, name.Length - 4) + ".txt");
            }).ToList();
            // The register is opened once written; this machine has no program to open it with.
            Exception opened = Record.Exception(() => utils.PrintMontlyReceipts(folder, read, from, to));
            // Only no exception or a Win32Exception passes.
            Assert.True(opened == null || opened is Win32Exception, opened?.ToString());

            HSSFWorkbook workbook;
            // Exactly one .xls must have been written into the folder.
            using (FileStream stream = File.OpenRead(Directory.GetFiles(folder, "*.xls").Single()))
                workbook = new HSSFWorkbook(stream);
            // The workbook is already in memory, so the folder and everything in it can go.
            Directory.Delete(folder, true);
            IRow row = workbook.GetSheet("03-2024").GetRow(5);
            // Columns 1, 3 and 4 hold the date as day/month/year text, the series read back
            // without the brackets the fill put around it, and the number.
            Assert.Equal(new[] { "05/03/2024", "A", "17" }, new[] { 1, 3, 4 }.Select(c => row.GetCell(c).StringCellValue));
            Assert.Equal(40, row.GetCell(5).NumericCellValue);
            // The AMKA stays text, keeping its full eleven digits.
            Assert.Equal("15057812345", row.GetCell(6).StringCellValue);

            // A date that shares its line with other text is read from its own token.
            Assert.Equal(new DateTime(2024, 3, 5, 6, 0, 0), utils.FilterTheReceipt(new List<string> { "Ημερομηνία: 5/3/2024" }, "PatientReceipt$(17)_05032024 14_07_09.pdf").IssueDate);
        }
    }
}
