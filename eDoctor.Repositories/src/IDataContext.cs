/*
 * Declares the data context that each repository here is built on: one IObjectSet per entity
 * table, grouped into main entities, master data lookup tables and doctor-specific composite sets,
 * plus change detection, saving and refresh. Each repository constructor shown takes an
 * IDataContext, passes the matching set to BaseRepository and keeps the context for its own
 * queries. Several repositories built from one instance therefore read and write through the same
 * context.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Extends IDisposable, so a context can be scoped with a using block; the repositories shown
    /// keep a reference to it but never dispose it themselves.
    /// </summary>
    public interface IDataContext : IDisposable
    {
        #region Main Entities

        /// <summary>
        /// Prefixed MD like the master data sets but declared among the main entities; no
        /// repository shown here reads it.
        /// </summary>
        IObjectSet<MDExamSocialInsurance> MDExamSocialInsurances
        {
            get;
        }
        IObjectSet<ContactDetail> ContactDetails
        {
            get;
        }

        IObjectSet<Diagnosis> Diagnoses
        {
            get;
        }

        IObjectSet<Doctor> Doctors
        {
            get;
        }

        IObjectSet<ExternalSystemMapping> ExternalSystemMappings
        {
            get;
        }

        IObjectSet<LookUp> LookUps
        {
            get;
        }

        IObjectSet<Medicine> Medicines
        {
            get;
        }

        IObjectSet<Patient> Patients
        {
            get;
        }

        IObjectSet<Prescription> Prescriptions
        {
            get;
        }
        IObjectSet<PrescriptionMedicine> PrescriptionMedicines
        {
            get;
        }
        IObjectSet<PrescriptionConsumable> PrescriptionConsumables
        {
            get;
        }
        IObjectSet<Referral> Referrals
        {
            get;
        }

        IObjectSet<ReferralExamination> ReferralExaminations
        {
            get;
        }

        IObjectSet<Visit> Visits
        {
            get;
        }

        IObjectSet<Setting> Settings
        {
            get;
        }
        IObjectSet<GreeklishCharacter> GreeklishCharacters
        {
            get;
        }

        IObjectSet<PersonalDetail> PersonalDetails
        {
            get;
        }

        IObjectSet<Icd10> Icd10s
        {
            get;
        }

        IObjectSet<DocMonthBudget> DocMonthBudgets
        {
            get;
        }
        IObjectSet<EOPPYmed> EOPPYmeds
        {
            get;
        }

        IObjectSet<MasterDataUpdate> MasterDataUpdates
        {
            get;
        }
        #endregion

        #region Master Data Entities
        /// <summary>
        /// Sets in this region back the MasterData repositories, most of which only pass their set
        /// to BaseRepository.
        /// </summary>
        IObjectSet<MDParticipationPercentage> MDParticipationPercentages
        {
            get;
        }
        IObjectSet<MDActiveSubstance> MDActiveSubstances
        {
            get;
        }

        IObjectSet<MDDisease> MDDiseases
        {
            get;
        }

        IObjectSet<MDPrescType> MDPrescTypes
        {
            get;
        }
        IObjectSet<MDMeasurementUnit> MDMeasurementUnits
        {
            get;
        }

        /// <summary>
        /// Backs MDNullParticipationCaseRepository, whose getActive and getActiveForConsumable
        /// filter this set by the Active and Consumable flags and by ID.
        /// </summary>
        IObjectSet<MDNullParticipationCase> MDNullParticipationCases
        {
            get;
        }

        IObjectSet<MDExamCategory> MDExamCategories
        {
            get;
        }

        /// <summary>
        /// Backs MDSocialInsuranceRepository, which adds nothing beyond handing this set to its
        /// base class.
        /// </summary>
        IObjectSet<MDSocialInsurance> MDSocialInsurances
        {
            get;
        }

        /// <summary>
        /// Backs MDSocialInsuranceEUCountryFromRepository; its GetBySocialInsuranceEUID filters
        /// this set by ID and returns the first match or null.
        /// </summary>
        IObjectSet<MDSocialInsuranceEUCountry> MDSocialInsuranceEUCountries
        {
            get;
        }
        IObjectSet<MDDHPCMessage> MDDHPCMessages
        {
            get;
        }
        IObjectSet<DHPCMedicine> DHPCMedicines
        {
            get;
        }
        IObjectSet<MDPrescriptionRepeatType> MDPrescriptionRepeatTypes
        {
            get;
        }

        IObjectSet<MDPrescriptionType> MDPrescriptionTypes
        {
            get;
        }

        IObjectSet<MDMedicine> MDMedicines
        {
            get;
        }

        IObjectSet<MDMedicineFrequency> MDMedicineFrequencies
        {
            get;
        }

        IObjectSet<MDMedicineForm> MDMedicineForms
        {
            get;
        }

        IObjectSet<MDPrescribingReasonWithCommercialName> MDPrescribingReasonsWithCommercialName
        {
            get;
        }

        IObjectSet<MDICD10> MDICD10s
        {
            get;
        }

        IObjectSet<MDICPC2> MDICPC2s
        {
            get;
        }

        /// <summary>
        /// Backs MDExamWideGroupRepository, which passes it to BaseRepository and adds no queries.
        /// </summary>
        IObjectSet<MDExamWideGroup> MDExamWideGroups
        {
            get;
        }

        IObjectSet<MDExamSubCategory> MDExamSubCategories
        {
            get;
        }
        IObjectSet<MDExamination> MDExaminations
        {
            get;
        }

        IObjectSet<MDExaminationPrice> MDExaminationPrices
        {
            get;
        }

        IObjectSet<MDMedicineActiveSubstance> MDMedicineActiveSubstances
        {
            get;
        }
        IObjectSet<MDMedicineDisease> MDMedicineDiseases
        {
            get;
        }
        IObjectSet<MDMedicineSPCFilter> MDMedicineSPCFilters
        {
            get;
        }
        IObjectSet<MDExaminationSPCFilter> MDExaminationSPCFilters
        {
            get;
        }
        IObjectSet<MDExecutionUnit> MDExecutionUnits
        {
            get;
        }
        IObjectSet<MDSex> MDSexes
        {
            get;
        }
        IObjectSet<MDInsurancePersonType> MDInsurancePersonTypes
        {
            get;
        }

        IObjectSet<MDHighRiskGroup> MDHighRiskGroups
        {
            get;
        }
        IObjectSet<MDMDC> MDMDCs
        {
            get;
        }
        IObjectSet<MDDrugCategory> MDDrugCategories
        {
            get;
        }
        #endregion

        #region Composite Repositories
        IObjectSet<DoctorsICD10> DoctorsICD10s
        {
            get;
        }
        IObjectSet<DoctorsMedicine> DoctorsMedicines
        {
            get;
        }
        IObjectSet<DoctorsExamination> DoctorsExaminations
        {
            get;
        }
        IObjectSet<DoctorsReferralCategory> DoctorsReferralCategories
        {
            get;
        }
        /// <summary>
        /// Declared in the composite region, although its element type is MD-prefixed like the
        /// master data sets.
        /// </summary>
        IObjectSet<MDMedicineInShortage> MDMedicinesInShortage
        {
            get;
        }
        IObjectSet<DoctorsActiveSubstanceToICD10sRelation> DoctorsActiveSubstanceToICD10sRelations
        {
            get;
        }
        #endregion

        //DataContext functions
        void DetectChanges();
        /// <summary>
        /// Declared to return a string rather than a count of affected rows, so what the text
        /// reports is decided by the implementing context.
        /// </summary>
        string Save();
        /// <summary>
        /// Takes the same arguments as Refresh(RefreshMode, object). RefreshMode is the Entity
        /// Framework enum, where StoreWins overwrites local values with database values and
        /// ClientWins keeps local changes.
        /// </summary>
        void RefreshWrapper(RefreshMode refreshMode, object entity);
        /// <summary>
        /// Overload for many entities at once, typed as a non-generic IEnumerable so any entity
        /// list or query result can be passed.
        /// </summary>
        void Refresh(RefreshMode mode, System.Collections.IEnumerable collection);
        void Refresh(RefreshMode mode, object entity);
    }
}
