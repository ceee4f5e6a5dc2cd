/*
 * These helpers copy one page item from the master-data web service (types generated from XSD)
 * onto a local master-data entity. Each one gets the entity from a repository by the item's id.
 * When the entity is missing, it creates one, sets the key and adds it to that repository, and
 * then overwrites its fields from the item. Timestamps arrive as "yyyy-MM-dd HH:mm:ss" text parsed
 * with an el-GR culture. Optional dates fall back to null or a default on parse failure, while
 * required dates use ParseExact and throw on bad input. UpdateMasterDataUpdate then records, per
 * master-data table, the timestamp of the last update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using System.Globalization;
using Utilities;
using Xsd = Model.DoctorApi.GeneratedClassFromXSD;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {

        /// <summary>
        /// Upserts a medicine SPC filter keyed by the item's id; the medicine id and all limits are
        /// rewritten on every call, so an existing row ends up mirroring the latest item.
        /// </summary>
        private MDMedicineSPCFilter GetOrCreateMDMedicineSPCFilter(Xsd.SearchNewOrUpdatedMedicinesSPCFilters.PageItem medSPCFilterItem, MDMedicineSPCFilterRepository medSPCFiltersRepos, IDataContext contextForLookup)
        {

            // el-GR normally uses a comma as decimal separator; forcing "." keeps numbers in the
            // service's format, though here the culture only drives the date parsing below.
            var ci = new CultureInfo("el-GR")
            {
                NumberFormat =
                {
                    NumberDecimalSeparator = "."
                }
            };

            MDMedicineSPCFilter mdMedSPCFilter = null;
            var medSPCFilterId = Utils.ConvertStringToInt(medSPCFilterItem.id);
            var medId = Utils.ConvertStringToInt(medSPCFilterItem.medicineId);
            // icd10Ids is first tried as a single integer; when that conversion yields null, the
            // raw text is kept separately further down.
            var icd10Id = Utils.ConvertStringToNullableInt(medSPCFilterItem.icd10Ids);

            // A new filter gets its ID and MDMedicineID before Add, so the repository receives an
            // entity that already carries its key.
            mdMedSPCFilter = medSPCFiltersRepos.GetSPCFilterRequestedByID(medSPCFilterId);
            if (mdMedSPCFilter == null)
            {
                mdMedSPCFilter = new MDMedicineSPCFilter()
                {
                    ID = medSPCFilterId,
                    MDMedicineID = medId
                };

                medSPCFiltersRepos.Add(mdMedSPCFilter);
            }

            // Set again outside the creation branch so an existing filter moved to another
            // medicine is updated too.
            mdMedSPCFilter.MDMedicineID = medId;
            mdMedSPCFilter.MDSexID = Utils.ConvertStringToNullableInt(medSPCFilterItem.sex.id);
            mdMedSPCFilter.AgeFrom = Utils.ConvertStringToNullableInt(medSPCFilterItem.ageFrom);
            mdMedSPCFilter.AgeTo = Utils.ConvertStringToNullableInt(medSPCFilterItem.ageTo);
            mdMedSPCFilter.WeightFrom = Utils.ConvertStringToNullableInt(medSPCFilterItem.weightFrom);
            mdMedSPCFilter.WeightTo = Utils.ConvertStringToNullableInt(medSPCFilterItem.weightTo);
            mdMedSPCFilter.Quantity = Utils.ConvertStringToNullableInt(medSPCFilterItem.quantity);
            mdMedSPCFilter.MedicalLimitDays = Utils.ConvertStringToNullableInt(medSPCFilterItem.medicalLimitDays);
            // When the item has no specialty, the previous MDSpecialtyID is left untouched rather
            // than cleared.
            if (medSPCFilterItem.specialty != null)
                mdMedSPCFilter.MDSpecialtyID = Utils.ConvertStringToNullableInt(medSPCFilterItem.specialty.id);

            DateTime updatedAt, insertedAt;
            // Both dates are nullable here: a missing value or one not matching the exact pattern
            // stores null instead of throwing.
            mdMedSPCFilter.UpdateDate = DateTime.TryParseExact(medSPCFilterItem.updateDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out updatedAt) ? updatedAt : (DateTime?)null;
            mdMedSPCFilter.InsertDate = DateTime.TryParseExact(medSPCFilterItem.insertDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out insertedAt) ? insertedAt : (DateTime?)null;

            mdMedSPCFilter.MDICD10ID = icd10Id;
            // Exactly one of the two ICD10 fields carries the value: for "123" MDICD10ID is 123
            // and MDICD10IDstr is null; when the integer conversion gives null, MDICD10ID is null
            // and the original text is stored in MDICD10IDstr.
            mdMedSPCFilter.MDICD10IDstr = icd10Id == null ? medSPCFilterItem.icd10Ids : null;

            mdMedSPCFilter.Threshold = Utils.ConvertStringToNullableInt(medSPCFilterItem.threshold);
            mdMedSPCFilter.TotalQuantity = Utils.ConvertStringToNullableInt(medSPCFilterItem.totalQuantity);

            return mdMedSPCFilter;
        }

        /// <summary>
        /// Upserts an examination SPC filter keyed by the item's id, following the same lookup,
        /// create-and-add, then overwrite pattern as the medicine filter.
        /// </summary>
        private MDExaminationSPCFilter GetOrCreateMDExaminationSPCFilter(Xsd.SearchNewOrUpdatedExaminationsSPCFilters.PageItem examSPCFilterItem, MDExaminationSPCFilterRepository examSPCFilters, IDataContext contextForLookup)
        {

            var ci = new CultureInfo("el-GR")
            {
                NumberFormat =
                {
                    NumberDecimalSeparator = "."
                }
            };
            MDExaminationSPCFilter mdExamSPCFilter = null;
            var examSPCFilterId = Utils.ConvertStringToInt(examSPCFilterItem.id);
            var examId = Utils.ConvertStringToInt(examSPCFilterItem.examinationId);

            var icd10Id = Utils.ConvertStringToNullableInt(examSPCFilterItem.icd10Id);

            mdExamSPCFilter = examSPCFilters.GetSPCFilterRequestedByID(examSPCFilterId);
            if (mdExamSPCFilter == null)
            {
                mdExamSPCFilter = new MDExaminationSPCFilter()
                {
                    ID = examSPCFilterId,
                    MDExaminationID = examId
                };

                examSPCFilters.Add(mdExamSPCFilter);
            }

            mdExamSPCFilter.MDExaminationID = examId;
            // Unlike the other optional fields, the social insurance id goes through the
            // non-nullable conversion.
            mdExamSPCFilter.MDSocialInsuranceID = Utils.ConvertStringToInt(examSPCFilterItem.socialInsuranceId);
            // A null specialtyId leaves the stored SpecialtyID as it was; only a present value
            // overwrites it.
            if (examSPCFilterItem.specialtyId != null)
                mdExamSPCFilter.SpecialtyID = Utils.ConvertStringToNullableInt(examSPCFilterItem.specialtyId);
            mdExamSPCFilter.MDICD10ID = icd10Id;
            mdExamSPCFilter.MDSexID = Utils.ConvertStringToNullableInt(examSPCFilterItem.sexId);
            mdExamSPCFilter.AgeFrom = Utils.ConvertStringToNullableInt(examSPCFilterItem.ageFrom);
            mdExamSPCFilter.AgeTo = Utils.ConvertStringToNullableInt(examSPCFilterItem.ageTo);

            DateTime insertedAt;
            // The insert date falls back to DateTime.MinValue rather than null when it is missing
            // or malformed, so InsertDate always gets a value.
            mdExamSPCFilter.InsertDate = DateTime.TryParseExact(examSPCFilterItem.insertDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out insertedAt) ?
                insertedAt : DateTime.MinValue;

            DateTime updatedAt;
            mdExamSPCFilter.UpdateDate = DateTime.TryParseExact(examSPCFilterItem.updateDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out updatedAt)
                ? updatedAt : (DateTime?)null;


            return mdExamSPCFilter;
        }



        /// <summary>
        /// Upserts an ICD10 entry keyed by its numeric id and copies code, texts, validity dates
        /// and two flags from the item.
        /// </summary>
        private MDICD10 GetOrCreateMDICD10(Xsd.SearchNewOrUpdatedICD10.PageItem icd10Item, MDICD10Repository medRepos, IDataContext contextForLookup)
        {
            CultureInfo ci = new CultureInfo("el-GR") { NumberFormat = { NumberDecimalSeparator = "." } };
            var icd10Id = Utils.ConvertStringToInt(icd10Item.id);

            MDICD10 mdICD10 = medRepos.GetByICD10Id(icd10Id);
            if (mdICD10 == null)
            {
                mdICD10 = new MDICD10();
                mdICD10.ID = icd10Id;
                medRepos.Add(mdICD10);
            }

            mdICD10.Code = icd10Item.code;
            mdICD10.Description = icd10Item.description;
            mdICD10.Title = icd10Item.title;
            mdICD10.UpdateDate = DateTime.TryParseExact(icd10Item.updateDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime updateDate) ? updateDate : (DateTime?)null;
            // default(DateTime) equals DateTime.MinValue, so an unparseable insert date is stored
            // as that minimum instead of null.
            mdICD10.InsertDate = DateTime.TryParseExact(icd10Item.insertDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime insertDate) ? insertDate : default(DateTime);
            mdICD10.StartDate = DateTime.TryParseExact(icd10Item.startDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime startDate) ? startDate : (DateTime?)null;
            mdICD10.EndDate = DateTime.TryParseExact(icd10Item.endDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime endDate) ? endDate : (DateTime?)null;
            // The two flags are turned into text with ToString and converted back through
            // Utils.ConvertStringToBoolean, so the result depends on how that helper reads the
            // text form.
            mdICD10.NotUpdPharCost = Utils.ConvertStringToBoolean(icd10Item.notUpdPharCost.ToString());
            mdICD10.OnlyByProtocol = Utils.ConvertStringToBoolean(icd10Item.onlyByProtocol.ToString());

            return mdICD10;
        }

        /// <summary>
        /// Upserts a social-insurance EU country record by id and refreshes its name, description
        /// and country id on every call.
        /// </summary>
        private MDSocialInsuranceEUCountry GetOrCreateMDSocialInsuraceEUCountry(Xsd.GetEUCountriesSocInsurance.PageItem item, MDSocialInsuranceEUCountryFromRepository mdRepo, IDataContext contextForLookup)
        {
            var mdID = Utils.ConvertStringToInt(item.id);
            MDSocialInsuranceEUCountry mdEU = mdRepo.GetBySocialInsuranceEUID(mdID);
            if (mdEU == null)
            {
                mdEU = new MDSocialInsuranceEUCountry();
                mdEU.ID = mdID;
                mdRepo.Add(mdEU);
            }
            mdEU.socialInsuranceName = item.socialInsuranceName;
            mdEU.socialInsuranceDescription = item.socialInsuranceDescription;
            mdEU.countryID = Utils.ConvertStringToInt(item.country.Id);


            return mdEU;
        }

        /// <summary>
        /// Upserts a medicine-shortage entry without returning it; the caller relies on the
        /// repository Add or on tracked changes to keep it.
        /// </summary>
        private void CreateOrUpdateMDMedicinesInShortage(Xsd.GetMedicineShortage.PageItem item, MDMedicineInShortageRepository mdRepo, IDataContext contextForLookup)
        {
            CultureInfo ci = new CultureInfo("el-GR");

            var mdID = Utils.ConvertStringToInt(item.id);
            MDMedicineInShortage med = mdRepo.GetMDMedicineInShortageBy_ID(mdID);
            if (med == null)
            {
                med = new MDMedicineInShortage();
                med.ID = mdID;
                mdRepo.Add(med);
            }
            med.MedicineId = Utils.ConvertStringToInt(item.medicineId);
            med.InfoMessage = item.infoMessage;
            // EffectiveFrom is required: ParseExact throws when the text is null or does not match
            // the pattern, which aborts this item.
            med.EffectiveFrom = DateTime.ParseExact(item.effectiveFrom, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None);
            // EffectiveTo is optional and becomes null when absent or malformed.
            med.EffectiveTo = DateTime.TryParseExact(item.effectiveTo, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime effTo) ? effTo : (DateTime?)null;

        }

        /// <summary>
        /// Upserts an examination category by id; active, name and showWideGroup are copied as
        /// given, with no conversion.
        /// </summary>
        private void CreateorUpdateMDExaminationCategories(Xsd.SearchExaminationCategories.PageItem item, MDExamCategoryRepository mdRepo)
        {
            CultureInfo ci = new CultureInfo("el-GR");

            var mdID = Utils.ConvertStringToInt(item.id);
            MDExamCategory examcat = mdRepo.GetMDExaminationCategoryBy_ID(mdID);
            if (examcat == null)
            {
                examcat = new MDExamCategory();
                examcat.ID = mdID;
                mdRepo.Add(examcat);
            }
            examcat.Active = item.active;
            examcat.Name = item.name;
            examcat.ShowWideGroup = item.showWideGroup;
        }

        /// <summary>
        /// Upserts a DHPC message by id and merges its medicine list, returning the message so the
        /// caller can keep working with it.
        /// </summary>
        private MDDHPCMessage GetOrCreateMDDHPCMessage(Xsd.GetDHPCMessages.PageItem item, MDDHPCMessageRepository mdRepo, IDataContext contextForLookup)
        {
            CultureInfo ci = new CultureInfo("el-GR");

            var mdID = Utils.ConvertStringToInt(item.id);
            MDDHPCMessage message = mdRepo.GetByDHPCMessage_ID(mdID);
            if (message == null)
            {
                message = new MDDHPCMessage();
                message.ID = mdID;
                // MessageID is set equal to ID only when the message is created; later calls never
                // change either.
                message.MessageID = mdID;
                mdRepo.Add(message);
            }

            message.ShortTitle = item.shortTitle;
            message.MessageUrl = item.messageUrl;
            // DateFm is required and throws on bad text.
            message.DateFm = DateTime.ParseExact(item.dateFm, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None);
            // DateTo is null when the field is absent, but a present value that does not match the
            // pattern still throws.
            message.DateTo = item.dateTo == null ? (DateTime?)null : DateTime.ParseExact(item.dateTo, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None);
            var meds = item.medicines;
            foreach (var med in meds)
            {
                // Matching is done on text, so a stored MedicineID of 42 matches an incoming id
                // "42"; only unmatched medicines are added, and existing ones are never updated or
                // removed here.
                if (!message.DHPCMedicine.Any(o => o.MedicineID.ToString() == med.id))
                {
                    var newMed = new DHPCMedicine();
                    // The link uses the message's ID, which for a new message was already assigned
                    // above.
                    newMed.MDDHPCMessageID = message.ID;
                    newMed.MedicineID = Utils.ConvertStringToInt(med.id);
                    newMed.MedicineGroupID = Utils.ConvertStringToInt(med.medicineGroupId);
                    message.DHPCMedicine.Add(newMed);
                }
            }
            return message;
        }

        /// <summary>
        /// Upserts an ICPC2 code by id, copying code and title and parsing its dates.
        /// </summary>
        private MDICPC2 GetOrCreateMDICPC2(Xsd.SearchNewOrUpdatedICPC2s.PageItem icpc2Item, MDICPC2Repository icpc2Repos, IDataContext contextForLookup)
        {
            var ci = new CultureInfo("el-GR")
            {
                NumberFormat =
                {
                    NumberDecimalSeparator = "."
                }
            };
            var icpc2Id = Utils.ConvertStringToInt(icpc2Item.id);
            MDICPC2 mdICPC2 = icpc2Repos.GetByICPC2Id(icpc2Id);
            if (mdICPC2 == null)
            {
                mdICPC2 = new MDICPC2();
                mdICPC2.ID = icpc2Id;
                icpc2Repos.Add(mdICPC2);
            }

            mdICPC2.Code = icpc2Item.code;
            mdICPC2.Title = icpc2Item.title;
            mdICPC2.UpdateDate = DateTime.TryParseExact(icpc2Item.updateDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime updateDate) ? updateDate : (DateTime?)null;
            // InsertDate is required and throws on missing or malformed text, unlike UpdateDate
            // just above, which becomes null.
            mdICPC2.InsertDate = DateTime.ParseExact(icpc2Item.insertDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None);

            return mdICPC2;
        }

        /// <summary>
        /// Upserts an examination by id, rewrites its scalar fields and merges its
        /// per-social-insurance settings into the existing collection.
        /// </summary>
        private MDExamination GetOrCreateMDExamination(Xsd.SearchNewOrUpdatedExams.PageItem examinationItem, MDExaminationRepository examRepos, IDataContext contextForLookup)
        {
            var ci = new CultureInfo("el-GR")
            {
                NumberFormat =
                {
                    NumberDecimalSeparator = "."
                }
            };
            var examinationId = Utils.ConvertStringToInt(examinationItem.id);
            MDExamination mdExam = examRepos.GetByExaminationId(examinationId);
            if (mdExam == null)
            {
                mdExam = new MDExamination();
                mdExam.ID = examinationId;
                examRepos.Add(mdExam);
            }

            // The group, subgroup and wide-group objects are read directly; only their ids are
            // stored.
            mdExam.ExaminationGroupID = Utils.ConvertStringToInt(examinationItem.examinationGroup.id);
            mdExam.ExaminationSubgroupID = Utils.ConvertStringToNullableLong(examinationItem.examinationSubgroup.id);
            mdExam.Description = examinationItem.description;
            mdExam.Keywords = examinationItem.keyWords;
            // Boolean flags arrive as text and are interpreted by Utils.ConvertStringToBoolean.
            mdExam.Active = Utils.ConvertStringToBoolean(examinationItem.active);
            mdExam.IsTreatment = Utils.ConvertStringToBoolean(examinationItem.isTreatment);
            mdExam.CodeEdapi = examinationItem.codeEdapi;
            mdExam.Screening = Utils.ConvertStringToBoolean(examinationItem.screening);
            mdExam.DoctorSortOrder = Utils.ConvertStringToNullableLong(examinationItem.doctorSortOrder);
            mdExam.ExaminationWideGroupID = Utils.ConvertStringToNullableLong(examinationItem.examinationWideGroup.id);
            mdExam.UpdateDate = DateTime.TryParseExact(examinationItem.updateDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime updateDate) ? updateDate : (DateTime?)null;
            mdExam.InsertDate = DateTime.ParseExact(examinationItem.insertDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None);
            mdExam.IsHighCost = Utils.ConvertStringToBoolean(examinationItem.isHighCost);
            mdExam.InfoExternalLink = examinationItem.infoExternalLink;
            // Builds candidate rows from the feed first, so the merge below can compare them
            // against rows already attached to the examination.
            var newExamSocInsurances = new List<MDExamSocialInsurance>();
            if (examinationItem.examinationSocialInsurances != null)
            {
                foreach (var examSocInsItem in examinationItem.examinationSocialInsurances)
                {
                    MDExamSocialInsurance mdExamSocInsurance = new MDExamSocialInsurance
                    {
                        ExaminationID = mdExam.ID
                        , SocialInsuranceID = Utils.ConvertStringToInt(examSocInsItem.socialInsuranceId)
                        , Description = examSocInsItem.description
                        , IsCompensatable = Utils.ConvertStringToBoolean(examSocInsItem.isCompensatable)
                        , IsActive = Utils.ConvertStringToBoolean(examSocInsItem.isActive)
                        , InfoMessage = examSocInsItem.infoMessage,
                    };
                    newExamSocInsurances.Add(mdExamSocInsurance);
                }
            }

            // With no existing collection, the freshly built list becomes the collection as is,
            // duplicates included.
            if (mdExam.MDExamSocialInsurances == null)
            {
                mdExam.MDExamSocialInsurances = newExamSocInsurances;
            }
            else
            {
                // Do the update of existing ones & Add new ones
                foreach (var newExamSocIns in newExamSocInsurances)
                {
                    // Rows are matched on ExaminationID plus SocialInsuranceID; because every new
                    // row carries mdExam.ID, this is in effect a match on social insurance. There
                    // is no break, so every matching existing row is updated. Existing rows absent
                    // from the feed stay as they are.
                    var found = false;
                    foreach (var existingExamSocIns in mdExam.MDExamSocialInsurances)
                    {
                        if (existingExamSocIns.ExaminationID == newExamSocIns.ExaminationID &&
                            existingExamSocIns.SocialInsuranceID == newExamSocIns.SocialInsuranceID)
                        {
                            found = true;
                            existingExamSocIns.Description = newExamSocIns.Description;
                            existingExamSocIns.IsCompensatable = newExamSocIns.IsCompensatable;
                            existingExamSocIns.IsActive = newExamSocIns.IsActive;
                            existingExamSocIns.InfoMessage = newExamSocIns.InfoMessage;
                        }
                    }

                    if (!found)
                    {
                        // Added to the live collection, so a later feed row with the same social
                        // insurance finds this one and overwrites its fields instead of adding a
                        // second copy.
                        mdExam.MDExamSocialInsurances.Add(newExamSocIns);
                    }
                }
            }


            return mdExam;
        }

        /// <summary>
        /// Upserts an examination price keyed by examination id plus an optional social insurance
        /// id; the entity gets no ID of its own here.
        /// </summary>
        private MDExaminationPrice GetOrCreateMDExaminationPrice(Xsd.SearchNewOrUpdatedExamsValues.PageItem examinationPriceItem, MDExaminationPriceRepository examPriceRepos, IDataContext contextForLookup)
        {
            CultureInfo ci = new CultureInfo("el-GR") { NumberFormat = { NumberDecimalSeparator = "." } };

            // Stays null when the item has no social insurance, so the lookup then looks for the
            // price row without an insurance.
            int? socialInsuranceId = null;
            if (examinationPriceItem.socialInsurance != null)
            {
                socialInsuranceId = Utils.ConvertStringToNullableInt(examinationPriceItem.socialInsurance.id);
            }
            var examinationId = Utils.ConvertStringToInt(examinationPriceItem.examination.id);

            MDExaminationPrice mdExamPrice = examPriceRepos.GetByExaminationIdAndSocialIncID(examinationId, socialInsuranceId);
            if (mdExamPrice == null)
            {
                mdExamPrice = new MDExaminationPrice();
                // A new price is added before its fields are set; it still receives all of them
                // below, including the lookup keys.
                examPriceRepos.Add(mdExamPrice);
            }

            mdExamPrice.ExaminationID = examinationId;
            // StartDate and InsertDate are required and throw on bad text; ExpiryDate and
            // UpdateDate become null instead.
            mdExamPrice.StartDate = DateTime.ParseExact(examinationPriceItem.startDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None);
            mdExamPrice.ExpiryDate = DateTime.TryParseExact(examinationPriceItem.expiryDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime expiryDate) ? expiryDate : (DateTime?)null;
            // Parsed with the "." separator from ci, so "12.50" becomes 12.50 rather than being
            // read in the usual Greek comma format.
            mdExamPrice.Price = Utils.ConvertStringToNullableDecimal(examinationPriceItem.price, ci);
            mdExamPrice.UpdateDate = DateTime.TryParseExact(examinationPriceItem.updateDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None, out DateTime updateDate) ? updateDate : (DateTime?)null;
            mdExamPrice.InsertDate = DateTime.ParseExact(examinationPriceItem.insertDate, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.None);
            mdExamPrice.PriceLock = examinationPriceItem.priceLock;
            // Written last, after the lookup, so the stored key matches the one used to find the
            // row.
            mdExamPrice.MDSocialInsuranceID = socialInsuranceId;

            return mdExamPrice;
        }

        

        /// <summary>
        /// Expects UpdateObject to be a List&lt;string&gt; with the table name at index 0 and the
        /// timestamp at index 1. Any other object makes the as-cast yield null and the indexing
        /// throw.
        /// </summary>
        private void UpdateMasterDataUpdate(Object UpdateObject, IDataContext context)
        {
            // The repository is built on the caller's context, so the change joins whatever unit
            // of work that context tracks.
            var masterDataUpdateRepos = new MasterDataUpdateRepository(context);
            var updateInformation = UpdateObject as List<string>;
            var dataTable = updateInformation[0];
            var date = updateInformation[1];

            // Keeps one row per table name: creates it on first sight, otherwise only moves
            // LastUpdate forward to the new value.
            var masterDataUpdate = masterDataUpdateRepos.GetMasterDataUpdate(dataTable);
            if (masterDataUpdate == null)
            {
                // The timestamp format here ("yyyy-MM-ddTHH:mm:ss.fff", invariant culture) differs
                // from the item dates above and must match exactly, milliseconds included, or
                // ParseExact throws.
                masterDataUpdate = new MasterDataUpdate
                {
                    MasterDataTable = dataTable,
                    LastUpdate = DateTime.ParseExact(date, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)
                };
                masterDataUpdateRepos.Add(masterDataUpdate);
            }
            else
            {
                masterDataUpdate.LastUpdate = DateTime.ParseExact(date, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
        }
  

    }

}
