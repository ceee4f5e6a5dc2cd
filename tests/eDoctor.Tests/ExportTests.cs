/*
 * Exercises the caller-ID mobile export and the services around it in a temporary folder per test.
 * The tests build the patients' export model and apply its maintenance rules, then write it into a
 * password-protected zip and read it back. Others check CardDAV logins against a local server,
 * escape visit text, and pass a sync bean over the cross-domain channel into the import queue. The
 * rest create and export a questionnaire through a local service, and upload a file into a new
 * Google Drive folder. Local servers read their addresses from the app settings and run inside
 * using blocks, so each one stops when its test ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using eDoctor.Common;
using eDoctor.Common.MobileExport;
using eDoctor.Common.MobileExport.CloudManager;
using eDoctor.Common.Tracker;
using eDoctor.Common.XlsExporters.MyHealthExporters;
using eDoctor.Model;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Ionic.Zip;
using Microsoft.ServiceModel.Samples;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Postman.JsonGeneratedClasses;
using Postman.JsonGeneratedClasses.Visits;
using Utilities;
using Utilities.Common.Beans;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The caller-ID export's file, its updates and its upload to Drive, the CardDAV credentials
    /// check against the stand-in, the questionnaires' export, the escaping of free text for the
    /// service and the cross-domain channel. The exporter's own steps that read the App or convert
    /// notes with WPF do not run here.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Unique for each instance, and xUnit creates a new instance for each test, so no two
        /// tests share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each medicine is given as "barcode:commercial name" and must contain a colon, since the
        /// name is read from the second part of the split.
        /// </summary>
        private static Prescription NewPrescription(string number, DateTime published, params string[] medicines)
        {
            Prescription prescription = new Prescription { PrescriptionNumber = number, PublicationDate = published };
            foreach (string medicine in medicines)
            {
                string[] parts = medicine.Split(':');
                prescription.PrescriptionMedicines.Add(new PrescriptionMedicine { Medicine = new Medicine { Barcode = parts[0], CommercialName = parts[1] } });
            }
            return prescription;
        }

        [Fact]
        public void ExportFileIsTheJsonOfThePatientsInAnAesZipThatOnlyThePinOpens()
        {
            // iDaysBack bounds how far back exported entries may reach before DoMaintenance drops
            // them, as the next test shows.
            PatientsExport export = new PatientsExport { iDaysBack = 5, dtLastUpdated = DateTime.Now };
            PatientDataExport patient = new PatientDataExport { AMKA = "01017012345", Surname = "ΠΑΠΑΣ", Name = "ΓΙΑΝΝΗΣ", Telephone = "6912345678", dtBirthDate = new DateTime(1970, 1, 1), dtLastVisit = DateTime.Today, dtLastUpdated = DateTime.Now };
            // The list holds the barcodes of medicines already executed, and only those medicines
            // go into the export.
            patient.UpdateOrAddPrescription(NewPrescription("2412051234567", DateTime.Today, "111:DEPON TAB 500MG"), "ΕΚΤΕΛΕΣΜΕΝΗ", "Απλή", new List<string> { "111" });
            // The referral carries no date other than the yyMMdd prefix of its number, and its
            // exported dtPrescribed is checked below as today.
            patient.UpdateOrAddReferral(new Referral { ReferralNumber = DateTime.Today.ToString("yyMMdd") + "7654321" }, "ΕΚΤΕΛΕΣΜΕΝΟ", "Αιματολογικές");
            patient.ICD10s.Add(new PatientICD10Export("Διαβήτης", "E11", DateTime.Today));
            export.patients.Add(patient);

            // Written as the exporter writes it; the path ends in "\<name>.zip" as on Windows.
            string file = folder + "/mobile\\CallerID.zip";
            // The private static writer is called by reflection with the path, the PIN and the
            // JSON text.
            typeof(DataExporter).GetMethod("CreateProtectedZippedFile", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { file, "1234", JsonConvert.SerializeObject(export) });

            PatientsExport read;
            using (ZipFile zip = ZipFile.Read(file))
            {
                // Single also proves that the zip holds exactly one entry.
                ZipEntry entry = zip.Single();
                Assert.Equal(EncryptionAlgorithm.WinZipAes256, entry.Encryption);
                // The test by which the exporter finds its entry again.
                Assert.Contains(entry.FileName, file.Replace(".zip", ".json"));
                // The entry password is the PIN followed by a fixed suffix, so a different PIN
                // makes Extract throw BadPasswordException.
                entry.Password = "4321" + MatchingStrings.MOBILEDB_PASS_SUFFIX;
                Assert.Throws<BadPasswordException>(() => entry.Extract(new MemoryStream()));
                entry.Password = "1234" + MatchingStrings.MOBILEDB_PASS_SUFFIX;
                using (MemoryStream memory = new MemoryStream())
                {
                    entry.Extract(memory);
                    // Rewound after Extract so that the reader starts at the first byte.
                    memory.Position = 0;
                    using (StreamReader reader = new StreamReader(memory))
                        read = JsonConvert.DeserializeObject<PatientsExport>(reader.ReadToEnd());
                }
            }

            PatientDataExport back = read.patients.Single();
            Assert.Equal(new[] { "01017012345", "ΠΑΠΑΣ", "6912345678" }, new[] { back.AMKA, back.Surname, back.Telephone });
            Assert.Equal("DEPON TAB 500MG", back.Prescriptions.Single().Medicines.Single().CommercialName);
            Assert.Equal("ΕΚΤΕΛΕΣΜΕΝΟ", back.Referrals.Single().Status);
            Assert.Equal(DateTime.Today, back.Referrals.Single().dtPrescribed);
            Assert.Equal("E11", back.ICD10s.Single().Code);
        }

        [Fact]
        public void SavedPrescriptionsAndReferralsUpdateThePatientAndOldOnesAreDropped()
        {
            PatientDataExport patient = new PatientDataExport { AMKA = "01017012345", dtLastUpdated = DateTime.Now };
            Prescription prescription = NewPrescription("2412051234567", DateTime.Today, "111:DEPON", "222:AUGMENTIN");

            // Partly executed, with its deadline still ahead: not exported yet.
            prescription.DeadlineDate = DateTime.Today.AddDays(3);
            patient.UpdateOrAddPrescription(prescription, "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΗ", "Απλή", new List<string> { "111" });
            Assert.Empty(patient.Prescriptions);
            // Once past its deadline it is, with only the medicines executed so far.
            prescription.DeadlineDate = DateTime.Today.AddDays(-1);
            patient.UpdateOrAddPrescription(prescription, "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΗ", "Απλή", new List<string> { "111" });
            // Only barcode 111 is in the executed list, so AUGMENTIN (222) is left out.
            Assert.Equal(new[] { "DEPON" }, patient.Prescriptions.Single().Medicines.Select(m => m.CommercialName));
            // Saved again: the same prescription with its medicines refreshed.
            patient.UpdateOrAddPrescription(prescription, "ΕΚΤΕΛΕΣΜΕΝΗ", "Απλή", new List<string> { "111", "222" });
            // The same prescription number updates the existing entry in place, so Single still
            // holds, and its medicines now follow both executed barcodes.
            Assert.Equal(new[] { "DEPON", "AUGMENTIN" }, patient.Prescriptions.Single().Medicines.Select(m => m.CommercialName));

            Referral referral = new Referral { ReferralNumber = DateTime.Today.ToString("yyMMdd") + "7654321" };
            patient.UpdateOrAddReferral(referral, "ΑΚΥΡΩΜΕΝΟ", "Αιματολογικές");
            // A cancelled referral that was never exported is not added.
            Assert.Empty(patient.Referrals);
            // This status adds the referral with the category Αιματολογικές.
            patient.UpdateOrAddReferral(referral, "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ", "Αιματολογικές");
            // An exported referral keeps its category and takes the new status.
            patient.UpdateOrAddReferral(referral, "ΑΚΥΡΩΜΕΝΟ", "Άλλη");
            Assert.Equal(new[] { "ΑΚΥΡΩΜΕΝΟ", "Αιματολογικές" }, new[] { patient.Referrals.Single().Status, patient.Referrals.Single().ExamCategory });

            // With two days back, the prescription and the ICD10 dated three days ago fall
            // outside, and DoMaintenance removes them while today's prescription stays.
            PatientsExport export = new PatientsExport { iDaysBack = 2 };
            patient.UpdateOrAddPrescription(NewPrescription("2411011111111", DateTime.Today.AddDays(-3), "333:ASPIRIN"), "ΕΚΤΕΛΕΣΜΕΝΗ", "Απλή", new List<string> { "333" });
            patient.ICD10s.Add(new PatientICD10Export("Υπέρταση", "I10", DateTime.Today.AddDays(-3)));
            export.patients.Add(patient);
            // This second patient has no dtLastUpdated, so GetPatientsThatHaveUpdateDate leaves it
            // out.
            export.patients.Add(new PatientDataExport { AMKA = "02028012345" });
            export.DoMaintenance();
            Assert.Equal(new[] { "2412051234567" }, patient.Prescriptions.Select(p => p.Barcode));
            Assert.Empty(patient.ICD10s);
            // Only patients that an update has stamped are written.
            Assert.Equal(new[] { "01017012345" }, export.GetPatientsThatHaveUpdateDate().Select(p => p.AMKA));
        }

        [Fact]
        public void CardDavCredentialsAreCheckedAgainstTheServer()
        {
            // One account line, in user:password form, is written to the folder that the server is
            // given.
            File.WriteAllLines(Path.Combine(folder, "accounts.txt"), new[] { "doctor1:1234" });
            using (CardDavServer.Server server = new CardDavServer.Server(ConfigurationManager.AppSettings["CardDavServerUrl"], folder))
            {
                server.Start();
                CardavHelper helper = new CardavHelper();
                // Only the exact pair passes; a wrong password and an unknown user both fail.
                Assert.True(helper.TestCardDavAuth("doctor1", "1234"));
                Assert.False(helper.TestCardDavAuth("doctor1", "4321"));
                Assert.False(helper.TestCardDavAuth("doctor2", "1234"));
            }
        }

        [Fact]
        public void FreeTextOfAVisitIsEscapedForTheService()
        {
            JSVisit visit = new JSVisit
            {
                visitCause = new JSField { value = "Πόνος \"έντονος\" & πυρετός <38>" },
                visitComments = new JSField { value = "Πρώτη γραμμή\nΔεύτερη 'γραμμή'" },
                patientInsuranceAgencyName_History = new JSField { value = "ΕΟΠΥΥ" }
            };

            // The escaper changes the visit in place and returns the same object.
            Assert.Same(visit, JSEntitiesEscaper.GetEscapedCharactersJSVisit(visit));
            // Double quotes, ampersands and < become entities, while > is left as it is.
            Assert.Equal("Πόνος &quot;έντονος&quot; &amp; πυρετός &lt;38>", visit.visitCause.value);
            // Newlines and apostrophes pass unchanged.
            Assert.Equal("Πρώτη γραμμή\nΔεύτερη 'γραμμή'", visit.visitComments.value);
            // Each text field is escaped, including the history field, though this one holds
            // nothing to change.
            Assert.Equal("ΕΟΠΥΥ", visit.patientInsuranceAgencyName_History.value);
        }

        [Fact]
        public void SyncResultsSentThroughTheChannelReachTheImportQueue()
        {
            FilesEquivalentBean bean = new FilesEquivalentBean { primaryFileName = "dapySyncResults_05032020_pre", c_processName = FEBSource.SYNC };
            // The primary name and a second name with an _h suffix hold the data rows and the
            // header row.
            bean.createVirtualFiles(bean.primaryFileName, new List<object> { "4711_7#GR#01017012345" }, bean.primaryFileName + "_h", new List<object> { "A/A#Φορέας#Α.Μ.Κ.Α." });

            // The host is opened before Client.Start and closed in finally even when an assertion
            // fails, so that a later test can open it again.
            System.ServiceModel.ServiceHost host = CrossAppDomainComService.startService();
            try
            {
                Client.Start();
                Assert.Equal(0, Client.Proxy.AddToQueue(bean));
                Client.Proxy.Close();
            }
            finally
            {
                CrossAppDomainComService.stopService(host);
            }

            FilesEquivalentBean queued;
            // The bean lands in the shared static queue, so TryTake finds it after the host is
            // closed, and its rows come back under their names.
            Assert.True(AppConfigManager.virtualFilesBlockCol.TryTake(out queued));
            Assert.Equal(FEBSource.SYNC, queued.c_processName);
            Assert.Equal(new[] { "4711_7#GR#01017012345" }, queued.retrieveVirtualFileDataByName<string>(bean.primaryFileName));
            Assert.Equal(new[] { "A/A#Φορέας#Α.Μ.Κ.Α." }, queued.retrieveVirtualFileDataByName<string>(bean.primaryFileName + "_h"));
        }

        [Fact]
        public void QuestionnaireIsReadBackWithItsAnswersAndExportedInTheSheetOfItsKind()
        {
            using (QuestionnaireService.Server server = new QuestionnaireService.Server(ConfigurationManager.AppSettings["QuestionnaireServiceUrl"], folder))
            {
                server.Start();
                // The token is the Base64 of user:password, while the user and the patient are
                // sent as hashes. The service keeps the record under
                // folder/userhash/patienthash.json, which is the path opened below.
                string token = Convert.ToBase64String(Encoding.UTF8.GetBytes("doctor1:doctor1-password")), user = Utilities.Utils.createHash("doctor1"), patient = Utilities.Utils.createHash("15057812345");
                string message;
                // On failure, the message returned by the call becomes the assertion's text.
                Assert.True(new TrackerManager().CreateQuestionnaire(out message, token, user, patient, "Πίεσης", 30, 1, 1, DateTime.Today.AddDays(30), true, new CustomQuestionnaireAlert()), message);
                // The patient's phone app, which is not here, adds an answer to the service's record.
                string record = Path.Combine(folder, user, patient + ".json");
                JObject stored = JObject.Parse(File.ReadAllText(record));
                // The answer is written straight into the stored JSON so that GetPatientData has
                // something to read back.
                stored["questionnaires"][0]["Answers"] = JArray.FromObject(new[] { new Answers { DateTaken = new DateTime(2024, 3, 1),
                    AnswerList = new[] { "135", "85", "70", "82", "false" }.Select(v => new SingleAnswer { value = v }).ToList() } });
                File.WriteAllText(record, stored.ToString());

                // As UCPatientQuestionnaire searches and exports (a WPF control).
                string pass;
                // Single also proves that exactly one questionnaire exists for this user and
                // patient.
                EasyHealthQuestionaireAnswers questionnaire = new TrackerManager().GetPatientData(out pass, token, user, patient, "ΜΑΡΙΑ", "ΓΕΩΡΓΙΟΥ", "Παθολόγος", "6900000000").Single();
                Assert.True(questionnaire.IsPressure());
                string file = Path.Combine(folder, "Questionnaire.xls");
                Patient patientRow = new Patient { PersonalDetail = new PersonalDetail { AMKA = "15057812345", Surname = "ΚΩΝΣΤΑΝΤΙΝΟΥ", Name = "ΜΑΡΙΑ" } };
                // A Win32Exception from the exporter is accepted, and any other exception fails
                // the test; the written file is checked either way.
                Exception opened = Record.Exception(() => new XlsQuestionnariesExporters().XlsPressureExporter(questionnaire.Answers, "ΓΕΩΡΓΙΟΥ ΜΑΡΙΑ", file, patientRow));
                Assert.True(opened == null || opened is Win32Exception, opened?.ToString());
                // Row 7 of the first sheet holds the single answer: its number, the date, the four
                // readings, and the false value shown as a text.
                using (FileStream stream = File.OpenRead(file))
                    Assert.Equal(new[] { "1", "01/03/2024", "135", "85", "70", "82", "Παράλειψη της φαρμακευτικής αγωγής" },
                        new HSSFWorkbook(stream).GetSheetAt(0).GetRow(7).Cells.Select(c => c.StringCellValue));
            }
        }

        [Fact]
        public async Task CallerIdExportIsUploadedIntoItsDriveFolder()
        {
            // The account signed in before, as Google's sign-in (a browser) leaves its token in the program's store.
            await new FileDataStore("AlvarelCallerIDGoogleDrive").StoreAsync("user", new TokenResponse { AccessToken = "access", RefreshToken = "refresh", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow });
            try
            {
                // As BrowseFolderWindow finds or makes the export folder and UploadAndroid uploads the file (both WPF-bound).
                string name = "CallerID-" + Guid.NewGuid().ToString("N");
                Assert.Empty((await GoogleDriveHelper.GetDirectoriesNamed(name)).Files);
                DirectoryItem created = await GoogleDriveHelper.CreateFolder(name);
                // The search by name now finds exactly the folder that was just created.
                Assert.Equal(created.ID, (await GoogleDriveHelper.GetDirectoriesNamed(name)).Files.Single().Id);
                string zip = Path.Combine(folder, "CallerID.zip");
                File.WriteAllBytes(zip, new byte[] { 80, 75, 5, 6 });
                await GoogleDriveHelper.GoogleDrive_UploadFile(zip, created.ID, "Easymed Export for Caller ID");

                Google.Apis.Drive.v3.FilesResource.ListRequest inFolder = new Google.Apis.Drive.v3.DriveService(null).Files.List();
                // Drive query syntax: files whose parents include the new folder.
                inFolder.Q = "'" + created.ID + "' in parents";
                Assert.Equal("CallerID.zip", inFolder.Execute().Files.Single().Name);
            }
            finally
            {
                // Runs even when an assertion fails, after the token stored at the start has been
                // used.
                GoogleDriveHelper.DeleteCurrentAuthData();
            }
        }
    }
}
