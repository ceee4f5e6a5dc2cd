/*
 * Builds the Entity Framework ObjectContext for the application's database and exposes each entity
 * set as a lazily created IObjectSet. The default constructor reads the connection string named by
 * ContainerName from configuration. It fills in the database folder and the password, then hands
 * the result to ObjectContext. The password comes from GetDBEncryptionPassword, which loads it
 * from a file in DBFOLDER_PATH, or has that file created, and then caches it in a static field for
 * the whole process. This static state is shared by every instance, so DBFOLDER_PATH must be set
 * before the first context is built or ConnectionString is read. Save, RefreshWrapper and the
 * explicit IDataContext members pass straight through to ObjectContext's SaveChanges, Refresh and
 * DetectChanges.
 */
using System;
using System.Linq.Expressions;
using System.Data.Objects;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Data.EntityClient;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Implements IDataContext on top of ObjectContext, so repositories receive this context
    /// through the interface and take their object sets from it, as ExternalSystemRepository does
    /// with ExternalSystemMappings.
    /// </summary>
    public class EDoctorContext : ObjectContext, IDataContext
    {
        /// <summary>
        /// Folder for the database and the password file. It is put in place of |%AppData%| in the
        /// connection string and glued straight before the password file name, so it needs a
        /// trailing separator. Set it before the first password lookup, because the password read
        /// from this folder is cached afterwards.
        /// </summary>
        public static string DBFOLDER_PATH = "";

        public static readonly string dbUnencryptedZipPassword = "<ZIP_PASSWORD>";
        public static readonly string eoppyMedExcelPassword = "<EXCEL_PASSWORD>";

        public static readonly string dbProtectionPassword = "";

        /// <summary>
        /// Process-wide cache of the database password, where empty means not loaded yet.
        /// GetDBEncryptionPassword fills it on its first call. Any non-empty value assigned here
        /// from outside is returned as is, without the file lookup.
        /// </summary>
        public static string DB_ENCRYPTION_PASS = "";

        private static List<String> Old_dbEncryptionPasswords = new List<string>() { "<OLD_DB_PASSWORD_1>", "<OLD_DB_PASSWORD_2>" };
        /// <summary>
        /// Exposes the single static list, so every context and caller sees the same entries. The
        /// private setter lets only this class swap the list.
        /// </summary>
        public static List<String> old_dbEncryptionPasswords
        {
            get
            {
                return Old_dbEncryptionPasswords;
            }

            private set
            {
                Old_dbEncryptionPasswords = value;
            }
        }
        /// <summary>
        /// Appends without a duplicate check, so adding the same password twice leaves two entries.
        /// The change lasts only for the process, since the list lives in a static field.
        /// </summary>
        public static void AddTo_old_dbEncryptionPasswords(string pass)
        {
            old_dbEncryptionPasswords.Add(pass);
        }

        /// <summary>
        /// Resolves the password in three steps. First it returns the cached value. Otherwise, if
        /// the file DBFOLDER_PATH + DpapiManager.EncryptFilename exists, it reads the password from
        /// that file. Otherwise it takes whatever CreateEncryptedPasswordFile returns after
        /// creating the file. Either result is cached in DB_ENCRYPTION_PASS, so the file system is
        /// touched only on the first call in a process.
        /// </summary>
        public static string GetDBEncryptionPassword()
        {
            if (DB_ENCRYPTION_PASS != "")
                return DB_ENCRYPTION_PASS;

            // Plain string concatenation, not Path.Combine. For example, folder "C:\Data" with
            // file name "p.bin" gives "C:\Datap.bin" rather than a file inside Data.
            string dbEncryptionPasswordFilename = DBFOLDER_PATH + DpapiManager.EncryptFilename;

            // File.Exists also returns false for an invalid or inaccessible path, and that case
            // too falls into the create branch below.
            if (System.IO.File.Exists(dbEncryptionPasswordFilename))
            {
                DB_ENCRYPTION_PASS = DpapiManager.getPasswordFromEncryptedFile(dbEncryptionPasswordFilename);
                return DB_ENCRYPTION_PASS;
            }
            else
            {
                DB_ENCRYPTION_PASS = DpapiManager.CreateEncryptedPasswordFile(dbEncryptionPasswordFilename, false);
                return DB_ENCRYPTION_PASS;
            }
        }

        /// <summary>
        /// Takes the configured connection string named ContainerName and replaces two markers.
        /// |%AppData%| becomes DBFOLDER_PATH, and |%DbPassword%| becomes
        /// ";Password=&lt;password&gt;;". For example, "data
        /// source=|%AppData%|db.s3db|%DbPassword%|" with folder "C:\D\" and password "pw" becomes
        /// "data source=C:\D\db.s3db;Password=pw;". Reading this property may create the password
        /// file. If no entry named ContainerName exists, the indexer returns null and
        /// .ConnectionString throws NullReferenceException.
        /// </summary>
        public static String ConnectionString
        {
            get
            {
                return ConfigurationManager.ConnectionStrings[ContainerName].ConnectionString.Replace("|%AppData%|", DBFOLDER_PATH).Replace("|%DbPassword%|", ";Password=" + EDoctorContext.GetDBEncryptionPassword() + ";");
            }
        }

        /// <summary>
        /// Builds the connection from ConnectionString and sets ContainerName as the default
        /// container, which lets CreateObjectSet below resolve bare entity set names such as
        /// "Doctors". With lazy loading on, navigation properties of loaded entities are fetched on
        /// first access while the context is alive.
        /// </summary>
        public EDoctorContext()
            : base(ConnectionString, ContainerName)
        {
            ContextOptions.LazyLoadingEnabled = true;
        }
        /// <summary>
        /// True once Dispose has run on this instance; setting it is all the Dispose override below
        /// does.
        /// </summary>
        public bool IsDisposed { get; private set; }
        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            // no actual operation required
        }
        /// <summary>
        /// Wraps an EntityConnection supplied by the caller instead of reading configuration.
        /// ConnectionString and GetDBEncryptionPassword are not used, so that connection must
        /// already point to the right folder and carry the password.
        /// </summary>
        public EDoctorContext(EntityConnection conn)
            : base(conn, ContainerName)
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Serves both as the key into the configuration's connection strings and as the default
        /// entity container passed to ObjectContext. The config entry and the model's container
        /// must therefore share this name.
        /// </summary>
        public const string ContainerName = "jalvoZaConnStr";

        #region object sets
        /// <summary>
        /// Backing fields for the properties below; each stays null until its property is first
        /// read on this context instance.
        /// </summary>
        private IObjectSet<ContactDetail> _contactDetails;
        private IObjectSet<Diagnosis> _diagnoses;
        private IObjectSet<Doctor> _doctors;
        private IObjectSet<ExternalSystemMapping> _externalSystemMappings;
        private IObjectSet<LookUp> _lookUps;
        private IObjectSet<Medicine> _medicines;
        private IObjectSet<Patient> _patients;
        private IObjectSet<Prescription> _prescriptions;
        private IObjectSet<PrescriptionMedicine> _prescriptionMedicines;
        private IObjectSet<PrescriptionConsumable> _prescriptionConsumables;
        private IObjectSet<Referral> _referrals;
        private IObjectSet<ReferralExamination> _referralExaminations;
        private IObjectSet<Visit> _visits;
        private IObjectSet<Setting> _settings;
        private IObjectSet<GreeklishCharacter> _greeklishCharacters;
        private IObjectSet<PersonalDetail> _personalDetails;

        private IObjectSet<Icd10> _Icd10s;
        private IObjectSet<DocMonthBudget> _DocMonthBudgets;
        private IObjectSet<EOPPYmed> _EOPPYmeds;

        private IObjectSet<MasterDataUpdate> _MasterDataUpdates;
        private IObjectSet<MDActiveSubstance> _MDActiveSubstances;
        private IObjectSet<MDParticipationPercentage> _MDParticipationPercentages;
        private IObjectSet<MDDisease> _MDDiseases;
        private IObjectSet<MDPrescType> _MDPrescTypes;
        private IObjectSet<MDMeasurementUnit> _MDMeasurementUnits;
        private IObjectSet<MDNullParticipationCase> _MDNullParticipationCases;
        private IObjectSet<MDExamCategory> _MDExamCategories;
        private IObjectSet<MDExamSubCategory> _MDExamSubCategories;
        private IObjectSet<MDExamWideGroup> _MDExamWideGroups;
        private IObjectSet<MDSocialInsurance> _MDSocialInsurances;
        private IObjectSet<MDSocialInsuranceEUCountry> _MDSocialInsuranceEUCountries;
        private IObjectSet<MDDHPCMessage> _MDDHPCMessages;
        private IObjectSet<DHPCMedicine> _DHPCMedicines;
        private IObjectSet<MDPrescriptionRepeatType> _MDPrescriptionRepeatTypes;
        private IObjectSet<MDPrescriptionType> _MDPrescriptionTypes;
        private IObjectSet<MDMedicine> _MDMedicines;
        private IObjectSet<MDMedicineFrequency> _MDMedicineFrequencies;
        private IObjectSet<MDMedicineForm> _MDMedicineForms;
        private IObjectSet<MDPrescribingReasonWithCommercialName> _MDPrescribingReasonsWithCommercialName;
        private IObjectSet<MDICD10> _MDICD10s;
        private IObjectSet<MDICPC2> _MDICPC2s;
        private IObjectSet<MDExamination> _MDExaminations;
        private IObjectSet<MDExaminationPrice> _MDExaminationPrices;
        private IObjectSet<MDMedicineDisease> _MDMedicineDiseases;
        private IObjectSet<MDMedicineActiveSubstance> _MDMedicineActiveSubstances;
        private IObjectSet<MDExecutionUnit> _MDExecutionUnits;
        private IObjectSet<MDMedicineSPCFilter> _MDMedicineSPCFilters;
        private IObjectSet<MDExaminationSPCFilter> _MDExaminationSPCFilters;
        private IObjectSet<MDSex> _MDSexes;
        private IObjectSet<MDInsurancePersonType> _MDInsurancePersonTypes;
        private IObjectSet<MDHighRiskGroup> _MDHighRiskGroups;
        private IObjectSet<MDMDC> _MDMDCs;
        private IObjectSet<MDDrugCategory> _MDDrugCategories;
        private IObjectSet<DoctorsICD10> _DoctorsICD10s;
        private IObjectSet<DoctorsMedicine> _DoctorsMedicines;
        private IObjectSet<DoctorsExamination> _DoctorsExaminations;
        private IObjectSet<DoctorsReferralCategory> _DoctorsReferralCategories;
        private IObjectSet<MDExamSocialInsurance> _MDExamSocialInsurances;
        private IObjectSet<MDMedicineInShortage> _MDMedicinesInShortage;
        private IObjectSet<DoctorsActiveSubstanceToICD10sRelation> _DoctorsActiveSubstanceToICD10sRelations;

        /// <summary>
        /// Every set property follows this pattern. The first read calls CreateObjectSet&lt;T&gt;
        /// with the entity set name and caches the result in its field, and later reads return that
        /// same set. The string must match a set name in the container; a mismatch throws
        /// InvalidOperationException on first access, not at construction.
        /// </summary>
        public IObjectSet<ContactDetail> ContactDetails
        {
            get { return _contactDetails ?? (_contactDetails = CreateObjectSet<ContactDetail>("ContactDetails")); }
        }
        public IObjectSet<Diagnosis> Diagnoses
        {
            get { return _diagnoses ?? (_diagnoses = CreateObjectSet<Diagnosis>("Diagnoses")); }
        }
        public IObjectSet<Doctor> Doctors
        {
            get { return _doctors ?? (_doctors = CreateObjectSet<Doctor>("Doctors")); }
        }
        public IObjectSet<ExternalSystemMapping> ExternalSystemMappings
        {
            get { return _externalSystemMappings ?? (_externalSystemMappings = CreateObjectSet<ExternalSystemMapping>("ExternalSystemMappings")); }
        }
        public IObjectSet<LookUp> LookUps
        {
            get { return _lookUps ?? (_lookUps = CreateObjectSet<LookUp>("LookUps")); }
        }
        public IObjectSet<Medicine> Medicines
        {
            get { return _medicines ?? (_medicines = CreateObjectSet<Medicine>("Medicines")); }
        }
        public IObjectSet<Patient> Patients
        {
            get { return _patients ?? (_patients = CreateObjectSet<Patient>("Patients")); }
        }
        public IObjectSet<Prescription> Prescriptions
        {
            get { return _prescriptions ?? (_prescriptions = CreateObjectSet<Prescription>("Prescriptions")); }
        }
        public IObjectSet<PrescriptionMedicine> PrescriptionMedicines
        {
            get { return _prescriptionMedicines ?? (_prescriptionMedicines = CreateObjectSet<PrescriptionMedicine>("PrescriptionMedicines")); }
        }
        public IObjectSet<PrescriptionConsumable> PrescriptionConsumables
        {
            get { return _prescriptionConsumables ?? (_prescriptionConsumables = CreateObjectSet<PrescriptionConsumable>("PrescriptionConsumables")); }
        }
        public IObjectSet<Referral> Referrals
        {
            get { return _referrals ?? (_referrals = CreateObjectSet<Referral>("Referrals")); }
        }
        public IObjectSet<ReferralExamination> ReferralExaminations
        {
            get { return _referralExaminations ?? (_referralExaminations = CreateObjectSet<ReferralExamination>("ReferralExaminations")); }
        }
        public IObjectSet<Visit> Visits
        {
            get { return _visits ?? (_visits = CreateObjectSet<Visit>("Visits")); }
        }
        public IObjectSet<Setting> Settings
        {
            get { return _settings ?? (_settings = CreateObjectSet<Setting>("Settings")); }
        }

        public IObjectSet<GreeklishCharacter> GreeklishCharacters
        {
            get { return _greeklishCharacters ?? (_greeklishCharacters = CreateObjectSet<GreeklishCharacter>("GreeklishCharacters")); }
        }

        public IObjectSet<PersonalDetail> PersonalDetails
        {
            get { return _personalDetails ?? (_personalDetails = CreateObjectSet<PersonalDetail>("PersonalDetails")); }
        }

        public IObjectSet<Icd10> Icd10s
        {
            get { return _Icd10s ?? (_Icd10s = CreateObjectSet<Icd10>("Icd10s")); }
        }

        public IObjectSet<DocMonthBudget> DocMonthBudgets
        {
            get { return _DocMonthBudgets ?? (_DocMonthBudgets = CreateObjectSet<DocMonthBudget>("DocMonthBudgets")); }
        }

        public IObjectSet<EOPPYmed> EOPPYmeds
        {
            get { return _EOPPYmeds ?? (_EOPPYmeds = CreateObjectSet<EOPPYmed>("EOPPYmeds")); }
        }
        public IObjectSet<MasterDataUpdate> MasterDataUpdates
        {
            get { return _MasterDataUpdates ?? (_MasterDataUpdates = CreateObjectSet<MasterDataUpdate>("MasterDataUpdates")); }
        }
        public IObjectSet<MDActiveSubstance> MDActiveSubstances
        {
            get { return _MDActiveSubstances ?? (_MDActiveSubstances = CreateObjectSet<MDActiveSubstance>("MDActiveSubstances")); }
        }
        public IObjectSet<MDParticipationPercentage> MDParticipationPercentages
        {
            get { return _MDParticipationPercentages ?? (_MDParticipationPercentages = CreateObjectSet<MDParticipationPercentage>("MDParticipationPercentages")); }
        }
        public IObjectSet<MDDisease> MDDiseases
        {
            get { return _MDDiseases ?? (_MDDiseases = CreateObjectSet<MDDisease>("MDDiseases")); }
        }
        public IObjectSet<MDPrescType> MDPrescTypes
        {
            get { return _MDPrescTypes ?? (_MDPrescTypes = CreateObjectSet<MDPrescType>("MDPrescTypes")); }
        }
        public IObjectSet<MDMeasurementUnit> MDMeasurementUnits
        {
            get { return _MDMeasurementUnits ?? (_MDMeasurementUnits = CreateObjectSet<MDMeasurementUnit>("MDMeasurementUnits")); }
        }
        public IObjectSet<MDNullParticipationCase> MDNullParticipationCases
        {
            get { return _MDNullParticipationCases ?? (_MDNullParticipationCases = CreateObjectSet<MDNullParticipationCase>("MDNullParticipationCases")); }
        }
        public IObjectSet<MDExamCategory> MDExamCategories
        {
            get { return _MDExamCategories ?? (_MDExamCategories = CreateObjectSet<MDExamCategory>("MDExamCategories")); }
        }
        public IObjectSet<MDExamSubCategory> MDExamSubCategories
        {
            get { return _MDExamSubCategories ?? (_MDExamSubCategories = CreateObjectSet<MDExamSubCategory>("MDExamSubCategories")); }
        }
        public IObjectSet<MDExamWideGroup> MDExamWideGroups
        {
            get { return _MDExamWideGroups ?? (_MDExamWideGroups = CreateObjectSet<MDExamWideGroup>("MDExamWideGroups")); }
        }
        public IObjectSet<MDSocialInsurance> MDSocialInsurances
        {
            get { return _MDSocialInsurances ?? (_MDSocialInsurances = CreateObjectSet<MDSocialInsurance>("MDSocialInsurances")); }
        }
        public IObjectSet<MDSocialInsuranceEUCountry> MDSocialInsuranceEUCountries
        {
            get { return _MDSocialInsuranceEUCountries ?? (_MDSocialInsuranceEUCountries = CreateObjectSet<MDSocialInsuranceEUCountry>("MDSocialInsuranceEUCountries")); }
        }
        public IObjectSet<MDDHPCMessage> MDDHPCMessages
        {
            get { return _MDDHPCMessages ?? (_MDDHPCMessages = CreateObjectSet<MDDHPCMessage>("MDDHPCMessages")); }
        }
        public IObjectSet<DHPCMedicine> DHPCMedicines
        {
            get { return _DHPCMedicines ?? (_DHPCMedicines = CreateObjectSet<DHPCMedicine>("DHPCMedicines")); }
        }
        public IObjectSet<MDPrescriptionRepeatType> MDPrescriptionRepeatTypes
        {
            get { return _MDPrescriptionRepeatTypes ?? (_MDPrescriptionRepeatTypes = CreateObjectSet<MDPrescriptionRepeatType>("MDPrescriptionRepeatTypes")); }
        }
        public IObjectSet<MDPrescriptionType> MDPrescriptionTypes
        {
            get { return _MDPrescriptionTypes ?? (_MDPrescriptionTypes = CreateObjectSet<MDPrescriptionType>("MDPrescriptionTypes")); }
        }
        public IObjectSet<MDMedicine> MDMedicines
        {
            get { return _MDMedicines ?? (_MDMedicines = CreateObjectSet<MDMedicine>("MDMedicines")); }
        }
        public IObjectSet<MDMedicineFrequency> MDMedicineFrequencies
        {
            get { return _MDMedicineFrequencies ?? (_MDMedicineFrequencies = CreateObjectSet<MDMedicineFrequency>("MDMedicineFrequencies")); }
        }
        public IObjectSet<MDMedicineForm> MDMedicineForms
        {
            get { return _MDMedicineForms ?? (_MDMedicineForms = CreateObjectSet<MDMedicineForm>("MDMedicineForms")); }
        }
        /// <summary>
        /// This set name pluralizes the middle word, not the end, so set names here must be copied
        /// from the model rather than derived from the type name.
        /// </summary>
        public IObjectSet<MDPrescribingReasonWithCommercialName> MDPrescribingReasonsWithCommercialName
        {
            get { return _MDPrescribingReasonsWithCommercialName ?? (_MDPrescribingReasonsWithCommercialName = CreateObjectSet<MDPrescribingReasonWithCommercialName>("MDPrescribingReasonsWithCommercialName")); }
        }
        public IObjectSet<MDICD10> MDICD10s
        {
            get { return _MDICD10s ?? (_MDICD10s = CreateObjectSet<MDICD10>("MDICD10s")); }
        }
        public IObjectSet<MDICPC2> MDICPC2s
        {
            get { return _MDICPC2s ?? (_MDICPC2s = CreateObjectSet<MDICPC2>("MDICPC2s")); }
        }
        public IObjectSet<MDExamination> MDExaminations
        {
            get { return _MDExaminations ?? (_MDExaminations = CreateObjectSet<MDExamination>("MDExaminations")); }
        }
        public IObjectSet<MDExaminationPrice> MDExaminationPrices
        {
            get { return _MDExaminationPrices ?? (_MDExaminationPrices = CreateObjectSet<MDExaminationPrice>("MDExaminationPrices")); }
        }
        public IObjectSet<MDMedicineDisease> MDMedicineDiseases
        {
            get { return _MDMedicineDiseases ?? (_MDMedicineDiseases = CreateObjectSet<MDMedicineDisease>("MDMedicineDiseases")); }
        }
        public IObjectSet<MDMedicineActiveSubstance> MDMedicineActiveSubstances
        {
            get { return _MDMedicineActiveSubstances ?? (_MDMedicineActiveSubstances = CreateObjectSet<MDMedicineActiveSubstance>("MDMedicineActiveSubstances")); }
        }
        public IObjectSet<MDExecutionUnit> MDExecutionUnits
        {
            get { return _MDExecutionUnits ?? (_MDExecutionUnits = CreateObjectSet<MDExecutionUnit>("MDExecutionUnits")); }
        }
        public IObjectSet<MDMedicineSPCFilter> MDMedicineSPCFilters
        {
            get { return _MDMedicineSPCFilters ?? (_MDMedicineSPCFilters = CreateObjectSet<MDMedicineSPCFilter>("MDMedicineSPCFilters")); }
        }
        public IObjectSet<MDExaminationSPCFilter> MDExaminationSPCFilters
        {
            get { return _MDExaminationSPCFilters ?? (_MDExaminationSPCFilters = CreateObjectSet<MDExaminationSPCFilter>("MDExaminationSPCFilters")); }
        }
        public IObjectSet<MDSex> MDSexes
        {
            get { return _MDSexes ?? (_MDSexes = CreateObjectSet<MDSex>("MDSexes")); }
        }
        public IObjectSet<MDInsurancePersonType> MDInsurancePersonTypes
        {
            get { return _MDInsurancePersonTypes ?? (_MDInsurancePersonTypes = CreateObjectSet<MDInsurancePersonType>("MDInsurancePersonTypes")); }
        }
        public IObjectSet<MDHighRiskGroup> MDHighRiskGroups
        {
            get { return _MDHighRiskGroups ?? (_MDHighRiskGroups = CreateObjectSet<MDHighRiskGroup>("MDHighRiskGroups")); }
        }
        public IObjectSet<MDMDC> MDMDCs
        {
            get { return _MDMDCs ?? (_MDMDCs = CreateObjectSet<MDMDC>("MDMDCs")); }
        }
        public IObjectSet<MDDrugCategory> MDDrugCategories
        {
            get { return _MDDrugCategories ?? (_MDDrugCategories = CreateObjectSet<MDDrugCategory>("MDDrugCategories")); }
        }
        public IObjectSet<DoctorsICD10> DoctorsICD10s
        {
            get { return _DoctorsICD10s ?? (_DoctorsICD10s = CreateObjectSet<DoctorsICD10>("DoctorsICD10s")); }
        }
        public IObjectSet<DoctorsMedicine> DoctorsMedicines
        {
            get { return _DoctorsMedicines ?? (_DoctorsMedicines = CreateObjectSet<DoctorsMedicine>("DoctorsMedicines")); }
        }
        public IObjectSet<DoctorsExamination> DoctorsExaminations
        {
            get { return _DoctorsExaminations ?? (_DoctorsExaminations = CreateObjectSet<DoctorsExamination>("DoctorsExaminations")); }
        }
        public IObjectSet<DoctorsReferralCategory> DoctorsReferralCategories
        {
            get { return _DoctorsReferralCategories ?? (_DoctorsReferralCategories = CreateObjectSet<DoctorsReferralCategory>("DoctorsReferralCategories")); }
        }
        public IObjectSet<MDExamSocialInsurance> MDExamSocialInsurances
        {
            get { return _MDExamSocialInsurances ?? (_MDExamSocialInsurances = CreateObjectSet<MDExamSocialInsurance>("MDExamSocialInsurances")); }
        }
        /// <summary>
        /// Same as MDPrescribingReasonsWithCommercialName: the plural sits in the middle of the set
        /// name.
        /// </summary>
        public IObjectSet<MDMedicineInShortage> MDMedicinesInShortage
        {
            get { return _MDMedicinesInShortage ?? (_MDMedicinesInShortage = CreateObjectSet<MDMedicineInShortage>("MDMedicinesInShortage")); }
        }

        public IObjectSet<DoctorsActiveSubstanceToICD10sRelation> DoctorsActiveSubstanceToICD10sRelations
        {
            get { return _DoctorsActiveSubstanceToICD10sRelations ?? (_DoctorsActiveSubstanceToICD10sRelations = CreateObjectSet<DoctorsActiveSubstanceToICD10sRelation>("DoctorsActiveSubstanceToICD10sRelations")); }
        }

        #endregion

        /// <summary>
        /// Commits all tracked changes and returns an empty string on success. On failure the
        /// exception is thrown again, so the string never carries an error and callers must catch.
        /// With the default options, SaveChanges detects changes first, so edits to tracked
        /// entities are saved without an explicit DetectChanges call.
        /// </summary>
        public string Save()
        {
            try
            {
                SaveChanges();
                return "";
            }

            catch (Exception ex)
            {
                var m = ex.Message;
                throw ex;
            }
        }
        /// <summary>
        /// obj is typed Object, so this always binds at compile time to the single-entity Refresh
        /// overload, even if a list is passed. To refresh a collection, go through
        /// IDataContext.Refresh with an IEnumerable argument.
        /// </summary>
        public void RefreshWrapper(RefreshMode refreshMode, Object obj)
        {
            Refresh(refreshMode, obj);
        }

        /// <summary>
        /// Explicit implementations route IDataContext calls to ObjectContext's own methods and are
        /// reachable only through an IDataContext reference. This one brings the state manager up
        /// to date with edits made to tracked entities.
        /// </summary>
        void IDataContext.DetectChanges()
        {
            DetectChanges();
        }

        /// <summary>
        /// Refreshes each entity in the collection. With StoreWins, local changes are overwritten
        /// by database values. With ClientWins, local values are kept and marked modified, so the
        /// next SaveChanges writes them. The entities must be attached to this context.
        /// </summary>
        void IDataContext.Refresh(RefreshMode mode, System.Collections.IEnumerable collection)
        {
            Refresh(mode, collection);
        }

        /// <summary>
        /// Single-entity form of the collection refresh above, with the same RefreshMode rules.
        /// </summary>
        void IDataContext.Refresh(RefreshMode mode, object entity)
        {
            Refresh(mode, entity);
        }

        /// <summary>
        /// Hands the password from GetDBEncryptionPassword to the store connection beneath the
        /// EntityConnection. Nothing happens when Connection is null. The casts throw
        /// InvalidCastException if Connection is not an EntityConnection or its store connection is
        /// not a SQLiteConnection. The console lines mark before and after the call.
        /// </summary>
        private void setEncryptionPasswordToConnection()
        {
            if (Connection != null)
            {
                System.Console.WriteLine("connection.SetPassword(dbEncryptionPassword_1);");
                ((System.Data.SQLite.SQLiteConnection)((System.Data.EntityClient.EntityConnection)Connection).StoreConnection).SetPassword(GetDBEncryptionPassword());
                System.Console.WriteLine("connection.SetPassword(dbEncryptionPassword_2);");
            }
        }
    }
}
