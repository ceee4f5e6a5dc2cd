/*
 * Converts replies from the doctor and myDATA web services into the UI's model objects, and builds
 * the XML strings sent back to those services. Reader methods walk paged replies, usually a list
 * of pages each with a contents array, and flatten every item into one list in reply order. Most
 * of them wrap the walk in a catch that rethrows, so one missing field or malformed date ends the
 * whole conversion instead of skipping that item. Writer methods build tags by string
 * concatenation: free-text values go through EscapeXmlText, while ids, codes and flags are written
 * as they are. The only shared state is the cached doctor record that getDoctor fills on demand.
 * The allergy reader opens its own database context and disposes it before returning.
 */
using eDoctor.Entities;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using CommonServiceLocator;
using Model;
using Model.MyDataApi.GeneratedClassFromXSD;
using Postman;
using Postman.JsonGeneratedClasses;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonModels;
using Postman.Services;
using Postman.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using Utilities;
using static eDoctor.Forms.PaymentMethod;
using UCDhpcMsg = eDoctor.Common.Controls.UCDhpcMsg;
using MyData = eDoctor.Common.myDATA;
using System.Xml;
using DoctorApi = Model.DoctorApi.GeneratedClassFromXSD;
using MyDataApi = Model.MyDataApi.GeneratedClassFromXSD;

namespace eDoctor.Common
{
    /// <summary>
    /// Every member is static. Apart from the cached doctor record, the methods keep no state
    /// between calls, so each conversion depends only on its arguments and on the services or
    /// database it queries.
    /// </summary>
    public static class ConvertersFromModelToUIClass
    {
        /// <summary>
        /// Cached doctor record, written only by setDoctorInfoAndConvert and read through
        /// getDoctor. It stays null until the service returns a record, and a null reply sets it
        /// back to null.
        /// </summary>
        private static DoctorInfo doctorInfo;

        /// <summary>
        /// Replaces only the angle brackets with their entity forms and leaves ampersands and
        /// quotes unchanged, so "a&lt;b" becomes "a&amp;lt;b". It is applied to protocol parameter
        /// labels. A null input throws, since Replace is called on it.
        /// </summary>
        private static string ReplaceLessAndGreaterChars(string strValue)
        {
            return strValue.Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Escapes &lt;, &gt;, &amp;, double quote and apostrophe through SecurityElement.Escape,
        /// so free text cannot break the tags around it. A null input returns null, which string
        /// concatenation turns into an empty element.
        /// </summary>
        private static string EscapeXmlText(string value)
        {
            return System.Security.SecurityElement.Escape(value);
        }

        #region Entities

        /// <summary>
        /// Returns the cached doctor and calls the service only while the cache is empty. A null
        /// reply leaves the cache null, so every later call asks the service again until a record
        /// arrives. From then on, each call returns that same instance without another request.
        /// </summary>
        public static DoctorInfo getDoctor()
        {
            if (doctorInfo == null)
            {
                setDoctorInfoAndConvert(Postman.AlvarelWS.getDoctorInfo());
            }
            return doctorInfo;
        }

        #region Searches

        /// <summary>
        /// Flattens every page of visit search results into one list of summaries, one row per page
        /// item, in page order. An empty input list gives an empty result. A null list, a null
        /// contents array or a missing patientInfo or status throws.
        /// </summary>
        public static List<VisitSummary> convertToVisitSummaries(List<DoctorApi.SearchVisits.SearchVisits> dataList)
        {
            List<VisitSummary> obsVisitSummaries = new List<VisitSummary>();
            try
            {
                foreach (DoctorApi.SearchVisits.SearchVisits searchVisits in dataList)
                {
                    foreach (DoctorApi.SearchVisits.PageItem pageItem in searchVisits.contents)
                    {
                        VisitSummary visitSummary = new VisitSummary();
                        visitSummary.visitNum = pageItem.id;
                        visitSummary.Surname = pageItem.patientInfo.lastName;
                        visitSummary.Name = pageItem.patientInfo.firstName;
                        visitSummary.AMKA = pageItem.patientInfo.amka;
                        // Start and end dates use TryParseExact, so a missing or oddly formatted
                        // date leaves that property unset instead of failing the whole list. The
                        // prescription and referral converters below use ParseExact and do fail.
                        // For example "2021-03-15 09:30:00" parses to 15 March 2021 09:30.
                        DateTime result;
                        if (DateTime.TryParseExact(pageItem.startDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out result))
                            visitSummary.StartDate = result;
                        if (DateTime.TryParseExact(pageItem.endDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out result))
                            visitSummary.EndDate = result;
                        visitSummary.SocialInsuranceName = pageItem.patientInfo.socialInsuranceShortName;
                        visitSummary.inQuota = pageItem.inQuota;
                        visitSummary.Status = pageItem.status.status;
                        obsVisitSummaries.Add(visitSummary);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return obsVisitSummaries;
        }

        /// <summary>
        /// Flattens prescription search pages into summaries and decides for each row whether it
        /// can be edited. The issue date is parsed with ParseExact, so one item whose date is not
        /// in yyyy-MM-dd HH:mm:ss form throws, and no list is returned.
        /// </summary>
        public static List<PrescriptionSummary> convertToPrescriptionSummaries(List<DoctorApi.SearchPrescriptions.SearchPrescriptions> dataList)
        {
            List<PrescriptionSummary> obsPrescriptionSummaries = new List<PrescriptionSummary>();

            try
            {
                foreach (DoctorApi.SearchPrescriptions.SearchPrescriptions searchPrescriptions in dataList)
                {
                    foreach (DoctorApi.SearchPrescriptions.PageItem pageItem in searchPrescriptions.contents)
                    {
                        PrescriptionSummary prescriptionSummary = new PrescriptionSummary();
                        prescriptionSummary.prescriptionNum = pageItem.barcode;
                        prescriptionSummary.Surname = pageItem.patientInfo.lastName;
                        prescriptionSummary.Name = pageItem.patientInfo.firstName;
                        prescriptionSummary.AMKA = pageItem.patientInfo.amka;
                        prescriptionSummary.PublicationDate = DateTime.ParseExact(pageItem.issueDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None);
                        prescriptionSummary.SocialInsuranceName = pageItem.patientInfo.socialInsuranceShortName;
                        prescriptionSummary.Status = pageItem.status.status;
                        // CanBeEdited comes from Util.PrescHasEpexergasiaButton. That call gets
                        // the publication date re-formatted as yyyyMMddHHmmss, the status and two
                        // empty strings. An issue date of "2021-03-15 09:30:00" is passed as
                        // "20210315093000".
                        if (Util.PrescHasEpexergasiaButton(prescriptionSummary.PublicationDate.Value.ToString("yyyyMMddHHmmss"),prescriptionSummary.Status,"",""))
                            prescriptionSummary.CanBeEdited = true;
                        else
                            prescriptionSummary.CanBeEdited = false;
                        obsPrescriptionSummaries.Add(prescriptionSummary);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return obsPrescriptionSummaries;
        }

        /// <summary>
        /// Builds summaries for prescriptions issued by another doctor. The service returns only
        /// barcode strings here, so each summary has just the number and a date taken from the
        /// barcode. Name, AMKA, insurance and status stay unset.
        /// </summary>
        public static List<PrescriptionSummary> convertToPrescriptionSummaries(List<DoctorApi.SearchPreHistoryFromAnotherDoctor.SearchPreHistoryFromAnotherDoctor> dataList)
        {
            List<PrescriptionSummary> obsPrescriptionSummaries = new List<PrescriptionSummary>();

            try
            {
                foreach (DoctorApi.SearchPreHistoryFromAnotherDoctor.SearchPreHistoryFromAnotherDoctor searchPrescriptions in dataList)
                {
                    foreach (string preNumber in searchPrescriptions.contents)
                    {
                        PrescriptionSummary prescriptionSummary = new PrescriptionSummary();
                        prescriptionSummary.prescriptionNum = preNumber;
                        // The first six barcode characters are read as yyMMdd, so a barcode
                        // starting "210315" is dated 15 March 2021. A barcode shorter than six
                        // characters, or one with a non-date prefix, throws and aborts the whole
                        // list.
                        prescriptionSummary.PublicationDate = DateTime.ParseExact(preNumber.Substring(0, 6), "yyMMdd", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None);
                        obsPrescriptionSummaries.Add(prescriptionSummary);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return obsPrescriptionSummaries;
        }

        /// <summary>
        /// Flattens referral search pages in the same way as the prescription search and adds the
        /// examination group name as the category. Every item needs examinationGroup, patientInfo
        /// and status present, and an issue date in yyyy-MM-dd HH:mm:ss form.
        /// </summary>
        public static List<ReferralSummary> convertToReferralSummaries(List<DoctorApi.SearchReferrals.SearchReferrals> dataList)
        {
            List<ReferralSummary> obsReferralSummaries = new List<ReferralSummary>();

            try
            {
                foreach (DoctorApi.SearchReferrals.SearchReferrals searchReferrals in dataList)
                {
                    foreach (DoctorApi.SearchReferrals.PageItem pageItem in searchReferrals.contents)
                    {
                        ReferralSummary referralSummary = new ReferralSummary();
                        referralSummary.referralNum = pageItem.barcode;
                        referralSummary.examsCategory = pageItem.examinationGroup.name;
                        referralSummary.Surname = pageItem.patientInfo.lastName;
                        referralSummary.Name = pageItem.patientInfo.firstName;
                        referralSummary.AMKA = pageItem.patientInfo.amka;
                        referralSummary.PublicationDate = DateTime.ParseExact(pageItem.issueDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None);
                        referralSummary.SocialInsuranceName = pageItem.patientInfo.socialInsuranceShortName;
                        referralSummary.Status = pageItem.status.status;
                        obsReferralSummaries.Add(referralSummary);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return obsReferralSummaries;
        }

        /// <summary>
        /// Referral counterpart of the other-doctor prescription history. Each barcode becomes a
        /// summary dated from its leading yyMMdd digits, so "210315..." gives 15 March 2021, and
        /// nothing else is filled.
        /// </summary>
        public static List<ReferralSummary> convertToReferralSummaries(List<DoctorApi.SearchRefHistoryFromAnotherDoctor.SearchRefHistoryFromAnotherDoctor> dataList)
        {
            List<ReferralSummary> obsRefSummaries = new List<ReferralSummary>();

            try
            {
                foreach (DoctorApi.SearchRefHistoryFromAnotherDoctor.SearchRefHistoryFromAnotherDoctor searchReferrals in dataList)
                {
                    foreach (string refNumber in searchReferrals.contents)
                    {
                        ReferralSummary referralSummary = new ReferralSummary();
                        referralSummary.referralNum = refNumber;
                        referralSummary.PublicationDate = DateTime.ParseExact(refNumber.Substring(0, 6), "yyMMdd", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None);
                        obsRefSummaries.Add(referralSummary);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return obsRefSummaries;
        }

        /// <summary>
        /// Produces one history row per medicine, not per prescription. A prescription with three
        /// medicines gives three rows that repeat its barcode, status, date and doctor, and a
        /// prescription with no medicines gives no row at all.
        /// </summary>
        public static List<HistoryMedicine> convertToHistoryMedicines(List<JSPrescription> jsPrescriptions)
        {
            List<HistoryMedicine> historyMedicines = new List<HistoryMedicine>();
            
            try
            {
                foreach (JSPrescription jsPrescription in jsPrescriptions)
                {
                    foreach (Postman.JsonGeneratedClasses.Prescriptions.Value4 med in jsPrescription.meds.value)
                    {
                        HistoryMedicine hisMed = new HistoryMedicine();
                        hisMed.PrescriptionNum = jsPrescription.preBarcode.value;
                        hisMed.Status = jsPrescription.preStatusLabel.value;
                        // Only the first eight characters of the start date are used, read as
                        // yyyyMMdd, so "20210315103000" gives 15 March 2021 with no time part. A
                        // shorter or non-numeric value throws.
                        hisMed.PublicationDate = DateTime.ParseExact(jsPrescription.prescStartDate.value.Substring(0, 8), "yyyyMMdd", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None);

                        hisMed.Description = med.medName.value;
                        hisMed.Quantity = med.medQuantity.value;
                        hisMed.QuantityLeft = med.medResidualQuantity.value;
                        // The doctor is shown as surname, then first name, with a single space
                        // between them.
                        hisMed.Doctor = jsPrescription.doctorSurname.value + " " + jsPrescription.doctorName.value;
                        hisMed.DoctorAMKA = jsPrescription.doctorAMKA.value;
                        historyMedicines.Add(hisMed);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
            return historyMedicines;
        }

        /// <summary>
        /// Builds one history row per referral and resolves its category name from the master data
        /// passed in. The start date must parse from its first eight characters as yyyyMMdd or the
        /// whole list fails. The execution date is optional.
        /// </summary>
        public static List<HistoryReferral> convertToHistoryReferrals(List<JSReferral> jsReferrals, IList<MDExamCategory> mdExamCategories)
        {
            List<HistoryReferral> historyReferrals = new List<HistoryReferral>();

            try
            {
                foreach (JSReferral jsReferral in jsReferrals)
                {
                    HistoryReferral hisRef = new HistoryReferral();
                    hisRef.ReferralNum = jsReferral.referralBarcode.value;
                    hisRef.PublicationDate = DateTime.ParseExact(jsReferral.referralStartDateTime.value.Substring(0, 8), "yyyyMMdd", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None);
                    // Linear search for the category whose numeric ID, as text, equals
                    // categoryExamId. The first match wins. With no match, ExamsCategory stays
                    // unset.
                    foreach (MDExamCategory examCategory in mdExamCategories)
                    {
                        if (examCategory.ID.ToString() == jsReferral.categoryExamId.value)
                        {
                            hisRef.ExamsCategory = examCategory.Name;
                            break;
                        }
                    }
                    // The service marks missing notes with a special label value, the description
                    // of LBL_NULL. That label becomes an empty string so it never appears as note
                    // text.
                    hisRef.Notes = jsReferral.referralNotes.value == Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.LBL_NULL) ? "" : jsReferral.referralNotes.value;
                    hisRef.SocialInsuranceName = jsReferral.patientInsuranceAgencyName_History.value;
                    hisRef.Status = jsReferral.refStatusLabel.value;
                    hisRef.Doctor = jsReferral.doctorSurname.value + " " + jsReferral.doctorName.value;
                    hisRef.DoctorAMKA = jsReferral.doctorAMKA.value;
                    hisRef.PatientAMKA = jsReferral.patientAMKA.value;
                    hisRef.PatientName = jsReferral.patientName.value;
                    hisRef.PatientSurname = jsReferral.patientSurname.value;
                    // The execution date is set only when the value is longer than eight
                    // characters and its first eight parse as yyyyMMdd. "20210315120000" gives 15
                    // March 2021, but a value of exactly "20210315" is ignored.
                    DateTime result;
                    if (jsReferral.referralExecDateTime.value.Length > 8
                        && DateTime.TryParseExact(jsReferral.referralExecDateTime.value.Substring(0, 8), "yyyyMMdd", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out result))
                        hisRef.ExecutionDate = result;
                    historyReferrals.Add(hisRef);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return historyReferrals;
        }

        /// <summary>
        /// Flattens treatment protocol parameter pages into rows of label, value, unit and
        /// measurement date. paramExtraLabel becomes the unit. A measurement date not in yyyy-MM-dd
        /// HH:mm:ss form throws.
        /// </summary>
        public static List<TreatmentProtocolParameter> convertToTreatmentProtocolParameters(List<DoctorApi.GetTreatmentProtocolsParameters.GetTreatmentProtocolsParameters> dataList)
        {
            List<TreatmentProtocolParameter> obsTreatmentProtocolParameters = new List<TreatmentProtocolParameter>();

            try
            {
                foreach (DoctorApi.GetTreatmentProtocolsParameters.GetTreatmentProtocolsParameters getTreatmentProtocolsParameters in dataList)
                {
                    foreach (DoctorApi.GetTreatmentProtocolsParameters.PageItem pageItem in getTreatmentProtocolsParameters.contents)
                    {
                        TreatmentProtocolParameter treatmentProtocolParameter = new TreatmentProtocolParameter();
                        treatmentProtocolParameter.ParamLabel = pageItem.paramLabel;
                        treatmentProtocolParameter.ParamValue = pageItem.paramValue;
                        treatmentProtocolParameter.Unit = pageItem.paramExtraLabel;
                        treatmentProtocolParameter.DateMeasured = DateTime.ParseExact(pageItem.dateMeasured, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None);
                        obsTreatmentProtocolParameters.Add(treatmentProtocolParameter);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return obsTreatmentProtocolParameters;
        }

        /// <summary>
        /// Field-by-field copy of the intolerance pages into display rows, one per page item, in
        /// page order.
        /// </summary>
        public static List<PatientIntolerance> convertToPatientIntolerances(List<DoctorApi.SearchPatientIntolerances.SearchPatientIntolerances> dataList)
        {
            List<PatientIntolerance> obsPatientIntolerances = new List<PatientIntolerance>();

            try
            {
                foreach (DoctorApi.SearchPatientIntolerances.SearchPatientIntolerances searchPatientIntolerances in dataList)
                {
                    foreach (DoctorApi.SearchPatientIntolerances.PageItem pageItem in searchPatientIntolerances.contents)
                    {
                        PatientIntolerance patientIntolerance = new PatientIntolerance();
                        patientIntolerance.TreatmentProtocol = pageItem.treatmentProtocol;
                        patientIntolerance.ActiveSubstance = pageItem.activeSubstance;
                        patientIntolerance.Intolerance = pageItem.intolerance;
                        patientIntolerance.Remarks = pageItem.remarks;
                        obsPatientIntolerances.Add(patientIntolerance);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return obsPatientIntolerances;
        }

        /// <summary>
        /// Converts the patient's allergy collection. Each entry is enriched with the allergy type
        /// from the service and with the active substance or medicine read from the local database.
        /// A null reply or a missing item array returns an empty list before any connection is
        /// opened.
        /// </summary>
        public static List<AllergyIntoleranceItem> convertToAllergyItems(DoctorApi.GetPatientAllergies.GetPatientAllergies getPatientAllergies)
        {
            List<AllergyIntoleranceItem> allergies = new List<AllergyIntoleranceItem>();
            IDataContext dataContext = null;

            try
            {
                if (getPatientAllergies == null || getPatientAllergies.item == null)
                    return allergies;

                // The context comes from the service locator and its connection is opened
                // explicitly. Both repositories share this one context. The finally block disposes
                // the connection and the context whether conversion succeeded or threw.
                dataContext = ServiceLocator.Current.GetInstance<IDataContext>();
                ((EDoctorContext)dataContext).Connection.Open();
                MDActiveSubstanceRepository mdActiveSubstanceRepository = new MDActiveSubstanceRepository(dataContext);
                MDMedicineRepository mdMedicineRepository = new MDMedicineRepository(dataContext);

                foreach (DoctorApi.GetPatientAllergies.CollectionItem patientAllergy in getPatientAllergies.item)
                {
                    AllergyIntoleranceItem allergyIntoleranceItem = new AllergyIntoleranceItem();
                    allergyIntoleranceItem.ID = patientAllergy.id;
                    // The allergy type list is fetched from the service inside the loop, once per
                    // allergy. The scan has no break, so the last type whose value equals the
                    // allergy's type is kept. If none matches, MDAllergyType stays unset.
                    List<DoctorApi.SearchAllergiesTypes.ListItem> allergiesTypes = Postman.AlvarelWS.getAllergiesTypes();
                    foreach (DoctorApi.SearchAllergiesTypes.ListItem allergyType in allergiesTypes)
                    {
                        if (patientAllergy.allergyType == allergyType.value)
                            allergyIntoleranceItem.MDAllergyType = allergyType;
                    }

                    // A lookup happens only when the id parses as a long. An empty or non-numeric
                    // activeSubstanceId leaves MDActiveSubstance unset, and the same holds for the
                    // medicine, so an allergy can end up with a substance, a medicine, both or
                    // neither.
                    long i = -1;
                    if (long.TryParse(patientAllergy.activeSubstanceId, out i))
                    {
                        MDActiveSubstance mdActiveSubstance = mdActiveSubstanceRepository.GetByActiveSubstanceID(long.Parse(patientAllergy.activeSubstanceId));
                        allergyIntoleranceItem.MDActiveSubstance = mdActiveSubstance;
                    }

                    long j = -1;
                    if (long.TryParse(patientAllergy.medicineId, out j))
                    {
                        MDMedicine mdMedicine = mdMedicineRepository.GetById(long.Parse(patientAllergy.medicineId));
                        allergyIntoleranceItem.MDMedicine = mdMedicine;
                    }

                    List<AllergyReactionItem> allergyReactions = new List<AllergyReactionItem>();
                    // patientAllergyReactions and each reaction's allergyReaction must be present,
                    // because both are read without a null check.
                    foreach (DoctorApi.GetPatientAllergies.CollectionItemPatientAllergyReaction patientAllergyReaction in patientAllergy.patientAllergyReactions)
                    {
                        AllergyReactionItem allergyReactionItem = new AllergyReactionItem();
                        DoctorApi.SearchAllergiesReactions.PageItem pageItem = null;
                        // A reaction gets master-data details only when its id and description
                        // are both present. Otherwise the reaction keeps only its free
                        // text.
                        if (patientAllergyReaction.allergyReaction.id != null
                            && patientAllergyReaction.allergyReaction.description != null)
                        {
                            pageItem = new DoctorApi.SearchAllergiesReactions.PageItem();
                            pageItem.id = patientAllergyReaction.allergyReaction.id;
                            pageItem.allergyType = patientAllergyReaction.allergyReaction.allergyType;
                            pageItem.description = patientAllergyReaction.allergyReaction.description;
                        }

                        allergyReactionItem.MDAllergyReaction = pageItem;
                        allergyReactionItem.FreeText = patientAllergyReaction.freeText;
                        allergyReactions.Add(allergyReactionItem);
                    }
                    allergyIntoleranceItem.AllergyReactions = allergyReactions;
                    allergyIntoleranceItem.comment = patientAllergy.comment;
                    allergyIntoleranceItem.allergyReactionFreeText = patientAllergy.allergyReactionFreeText;
                    // Insert and expiration dates go through the item's own setters, which receive
                    // the raw service values.
                    allergyIntoleranceItem.setInsertDate(patientAllergy.insertDate);
                    allergyIntoleranceItem.isCancelled = patientAllergy.isCancelled;
                    allergyIntoleranceItem.isExpired = patientAllergy.isExpired;
                    allergyIntoleranceItem.setExpirationDate(patientAllergy.expirationDate);
                    allergies.Add(allergyIntoleranceItem);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Cleanup runs only when a context was obtained, so the early return for an empty
                // reply skips it.
                if (dataContext != null)
                {
                    ((EDoctorContext)dataContext).Connection.Dispose();
                    (dataContext as IDisposable).Dispose();
                    dataContext = null;
                }
            }

            return allergies;
        }

        /// <summary>
        /// Converts examination result pages into rows for the referral result display. Each row
        /// takes its description from the matching examination on the given referral, so jsReferral
        /// and its exams list must be present.
        /// </summary>
        public static List<Controls.RefExaminationResult> convertToRefExaminationResults(List<DoctorApi.SearchExaminationResults.SearchExaminationResults> dataList, JSReferral jsReferral)
        {
            List<Controls.RefExaminationResult> examResults = new List<Controls.RefExaminationResult>();
            try
            {
                foreach (DoctorApi.SearchExaminationResults.SearchExaminationResults examRes in dataList)
                {
                    foreach (DoctorApi.SearchExaminationResults.PageItem pageItem in examRes.contents)
                    {
                        Controls.RefExaminationResult result = new Controls.RefExaminationResult();
                        result.ExaminationPrescribedID = pageItem.examinationPrescribedId;
                        DateTime resultOut;
                        // Matches examinations by id with no break, so the last matching
                        // examination supplies the description. With no match the description
                        // stays unset.
                        foreach (Postman.JsonGeneratedClasses.Referrals.Value2 Exam in jsReferral.exams.value)
                        {
                            if (Exam.examinationId.value == pageItem.examinationPrescribedId)
                                result.ExaminationPrescribedDescription = Exam.examinationTitle.value;
                        }
                        result.ExamIndicatorRelationID = pageItem.examIndicatorRelationId;
                        result.UnitOfMeasure = pageItem.unitOfMeasure;
                        result.ValueFrom = pageItem.valueFrom;
                        result.ValueTo = pageItem.valueTo;
                        result.NormalValueFrom = pageItem.normalValueFrom;
                        result.NormalValueTo = pageItem.normalValueTo;
                        result.Comments = pageItem.comments;
                        result.DoctorAMKA = pageItem.comments;
                        // A result date in any other format is ignored, and the row is still added
                        // without it.
                        if (DateTime.TryParseExact(pageItem.resultDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out resultOut))
                            result.ResultDate = resultOut;
                        examResults.Add(result);

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return examResults;
        }

        #endregion

        #region XMLs

        /// <summary>
        /// Builds the edit request that changes only an allergy's expired and cancelled flags. The
        /// flags go through bool.ToString and appear as "True" or "False". For example, id 42, not
        /// expired and cancelled, gives
        /// &lt;Collection&gt;&lt;item&gt;&lt;id&gt;42&lt;/id&gt;&lt;isExpired&gt;False&lt;/isExpired&gt;&lt;isCancelled&gt;True&lt;/isCancelled&gt;&lt;/item&gt;&lt;/Collection&gt;.
        /// </summary>
        public static string convertEditAllergyItemToXML(AllergyIntoleranceItem allergyIntoleranceItem,bool bisExpired,bool bisCancelled)
        {
            string xml = "";
            xml += "<Collection>";
            xml += "<item>";
            xml = xml + "<id>" + allergyIntoleranceItem.ID + "</id>";
            xml = xml + "<isExpired>" + bisExpired.ToString() + "</isExpired>";
            xml = xml + "<isCancelled>" + bisCancelled.ToString() + "</isCancelled>";
            xml += "</item>";
            xml += "</Collection>";
            return xml;
        }

        /// <summary>
        /// Builds the full allergy record for saving. When both an active substance and a medicine
        /// are set, only the substance is sent, with an empty medicineId element. When neither is
        /// set, neither element appears. MDAllergyType and every reaction's MDAllergyReaction must
        /// be set, because their ids are read without a null check.
        /// </summary>
        public static string convertEditAllergyItemToXML(AllergyIntoleranceItem allergyIntoleranceItem)
        {
            string xml = "";
            xml += "<Collection>";
            xml += "<item>";
            if (allergyIntoleranceItem.MDActiveSubstance != null)
            {
                xml = xml + "<activeSubstanceId>" + allergyIntoleranceItem.MDActiveSubstance.ID.ToString() + "</activeSubstanceId>";
                xml += "<medicineId/>";
            }
            else if (allergyIntoleranceItem.MDMedicine != null)
            {
                xml += "<activeSubstanceId/>";
                xml = xml + "<medicineId>" + allergyIntoleranceItem.MDMedicine.ID.ToString() + "</medicineId>";
            }

            xml = xml + "<allergyType>" + allergyIntoleranceItem.MDAllergyType.value + "</allergyType>";
            xml += "<patientAllergyReactions>";
            foreach (AllergyReactionItem allergyReactionItem in allergyIntoleranceItem.AllergyReactions)
            {
                xml += "<patientAllergyReaction>";
                // Only the reaction id goes inside allergyReaction. The free text is escaped, but
                // the id is written as it is.
                xml = xml + "<allergyReaction><id>" + allergyReactionItem.MDAllergyReaction.id + "</id></allergyReaction>";
                xml = xml + "<freeText>" + EscapeXmlText(allergyReactionItem.FreeText) + "</freeText>";
                xml += "</patientAllergyReaction>";
            }
            xml += "</patientAllergyReactions>";
            xml = xml + "<allergyReactionFreeText>" + EscapeXmlText(allergyIntoleranceItem.allergyReactionFreeText) + "</allergyReactionFreeText>";
            xml = xml + "<comment>" + EscapeXmlText(allergyIntoleranceItem.comment) + "</comment>";
            xml += "</item>";
            xml += "</Collection>";
            return xml;
        }

        /// <summary>
        /// Reads the visit limit that applies without charge. maxVisits and currentVisits arrive as
        /// untyped values. When one deserializes as an XmlNode array, the first node's text is
        /// converted to int, so a node holding "20" gives 20. Otherwise that counter keeps its
        /// default, and non-numeric text throws a FormatException.
        /// </summary>
        public static VisitQuota convertToVisitQuota(DoctorApi.GetVisitLimitWithoutCharge.GetVisitLimitWithoutCharge data)
        {
            try
            {
                VisitQuota visitQuota = new VisitQuota();
                if (data.maxVisits is System.Xml.XmlNode[]) { visitQuota.maxVisits = System.Convert.ToInt32(((System.Xml.XmlNode[])data.maxVisits)[0].Value); }
                if (data.currentVisits is System.Xml.XmlNode[]) { visitQuota.currentVisits = System.Convert.ToInt32(((System.Xml.XmlNode[])data.currentVisits)[0].Value); }
                visitQuota.payable = data.payable;
                visitQuota.message = data.message;
                return visitQuota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Doctor
        
        /// <summary>
        /// Copies the service's doctor record into the cached DoctorInfo that getDoctor returns,
        /// and a null record clears the cache. The cache is assigned only after every field has
        /// been copied, so a missing name or specialty throws and leaves the previous cache
        /// untouched.
        /// </summary>
        private static void setDoctorInfoAndConvert(DoctorApi.GetDoctorInfo.GetDoctorInfo docInfo)
        {
            try
            {
                DoctorInfo doctor = new DoctorInfo();
                if (docInfo == null)
                {
                    doctorInfo = null;
                    return;
                }

                doctor.doctorID = docInfo.id;
                doctor.amka = docInfo.amka;
                doctor.name = docInfo.name.firstname;
                doctor.surname = docInfo.name.lastname;
                doctor.speciality = docInfo.doctorSpecialty.name;
                doctor.specialityId = docInfo.doctorSpecialty.id;
                doctor.etaa = docInfo.etaaRegNo;
                doctor.specialtyTrainee = docInfo.specialtyTrainee;
                doctorInfo = doctor;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Converts the doctor's prescribing units and keeps only those whose IsActive reports
        /// true. isEmergency is normalised to the strings "true" or "false": anything other than
        /// exactly "true", including null, becomes "false". A null reply or contents array throws.
        /// </summary>
        public static List<PrescribingUnit> convertToDoctorsPrescribingUnits(DoctorApi.SearchDoctorsPrescribingUnits.SearchDoctorsPrescribingUnits data)
        {
            List<PrescribingUnit> prescribingUnits = new List<PrescribingUnit>();
            try
            {
                foreach (DoctorApi.SearchDoctorsPrescribingUnits.ListItem doctorsPrescribingUnit in data.contents)
                {
                    PrescribingUnit prescribingUnit = new PrescribingUnit();
                    prescribingUnit.id = doctorsPrescribingUnit.id;
                    prescribingUnit.healthCareUnitId = doctorsPrescribingUnit.healthCareUnit.id;
                    // The unit's name comes from the health care unit's description, while
                    // description holds the prescribing unit's own text.
                    prescribingUnit.name = doctorsPrescribingUnit.healthCareUnit.description;
                    prescribingUnit.publicHealthProvider = doctorsPrescribingUnit.healthCareUnit.unitType.publicHealthProvider;
                    prescribingUnit.description = doctorsPrescribingUnit.description;
                    prescribingUnit.startDate = doctorsPrescribingUnit.startDate;
                    prescribingUnit.expiryDate = doctorsPrescribingUnit.expiryDate;
                    prescribingUnit.canPrescribeUninsured = doctorsPrescribingUnit.healthCareUnit.unitType.canPrescribeUninsured;
                    prescribingUnit.validateException = doctorsPrescribingUnit.healthCareUnit.unitType.validateException;
                    prescribingUnit.IsMilitary = doctorsPrescribingUnit.healthCareUnit.unitType.isMilitary;
                    prescribingUnit.IsEmergency = doctorsPrescribingUnit.healthCareUnit.unitType.isEmergency == "true" ? "true" : "false";
                    if (prescribingUnit.IsActive())
                        prescribingUnits.Add(prescribingUnit);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Sorting uses PrescribingUnit's own ordering and runs after the filter, on the kept
            // units only.
            prescribingUnits.Sort();
            return prescribingUnits;
        }

        /// <summary>
        /// Converts a patient's stored biometric values into display items. A null reply or a
        /// missing item array gives an empty list.
        /// </summary>
        public static List<BiometricItem> convertToBiometricItems(DoctorApi.GetPatientBiovalues.GetPatientBiovalues data)
        {
            List<BiometricItem> bioItems = new List<BiometricItem>();
            if (data == null || data.item == null)
                return bioItems;
            try
            {
                foreach (DoctorApi.GetPatientBiovalues.CollectionItem bio in data.item)
                {
                    BiometricItem biometricItem = new BiometricItem();
                    biometricItem.description = bio.biometricsPool.description;
                    biometricItem.ID = bio.biometricsPool.id;
                    biometricItem.biovalue = bio.bioValue;
                    biometricItem.unit = bio.biometricsPool.mesUnit;
                    biometricItem.setInsertDate(bio.dateInserted);
                    bioItems.Add(biometricItem);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bioItems;
        }

        /// <summary>
        /// Same mapping for the reply to a biometric edit, but without the null guard, so a null
        /// reply or item array throws.
        /// </summary>
        public static List<BiometricItem> convertToBiometricItems(DoctorApi.EditInsurancePersonBiovalues.EditInsurancePersonBiovalues data)
        {
            List<BiometricItem> bioItems = new List<BiometricItem>();
            try
            {
                foreach (DoctorApi.EditInsurancePersonBiovalues.CollectionItem bio in data.item)
                {
                    BiometricItem biometricItem = new BiometricItem();
                    biometricItem.description = bio.biometricsPool.description;
                    biometricItem.ID = bio.biometricsPool.id;
                    biometricItem.biovalue = bio.bioValue;
                    biometricItem.unit = bio.biometricsPool.mesUnit;
                    biometricItem.setInsertDate(bio.dateInserted);
                    bioItems.Add(biometricItem);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bioItems;
        }

        /// <summary>
        /// Builds the biometric save request, where each item carries only the pool id and the
        /// value. A null list gives "&lt;Collection&gt;&lt;/Collection&gt;".
        /// </summary>
        public static string convertBiometricItemsToXML(List<BiometricItem> biometricItems)
        {
            string xml = "";
            xml += "<Collection>";
            if (biometricItems != null)
            {
                foreach (BiometricItem bioItem in biometricItems)
                {
                    xml += "<item>";
                    xml += "<biometricsPool>";
                    xml = xml + "<id>" + bioItem.ID + "</id>";
                    xml += "</biometricsPool>";
                    // An empty value is sent as a single space instead of an empty element. A null
                    // biovalue throws, since Equals is called on it.
                    xml = xml + "<bioValue>" + (bioItem.biovalue.Equals("") ? " " : EscapeXmlText(bioItem.biovalue)) + "</bioValue>";
                    xml += "</item>";
                }
            }
            xml += "</Collection>";
            return xml;
        }

        /// <summary>
        /// Builds the referral examination results to save, using only the first indicator of each
        /// result. A null list gives an empty collection.
        /// </summary>
        public static string convertExaminationResultsToXML(List<ReferralExaminationResult> examinationResults)
        {
            string xml = ""; 
            xml += "<Collection>";
            if (examinationResults != null)
            {
                foreach (ReferralExaminationResult examResult in examinationResults)
                {
                    // Results with no indicators, or whose first indicator has an empty valueFrom,
                    // are skipped, so unfilled results send nothing.
                    if (examResult.ExamIndicatorsList.Count == 0)
                        continue;
                    if (examResult.ExamIndicatorsList[0].WSResultItem.valueFrom == "")
                        continue;
                    xml += "<item>";
                    // The stored result id is written only when HasResults is true. Otherwise the
                    // item has no id element.
                    if (examResult.HasResults)
                        xml = xml + "<id>" + examResult.ExamIndicatorsList[0].WSResultItem.id + "</id>";
                    xml = xml + "<unitOfMeasure>" + examResult.ExamIndicatorsList[0].WSItem.examIndicator.unitOfMeasure + "</unitOfMeasure>";
                    xml = xml + "<valueFrom>" + EscapeXmlText(examResult.ExamIndicatorsList[0].WSResultItem.valueFrom) + "</valueFrom>";
                    xml = xml + "<valueTo>" + EscapeXmlText(examResult.ExamIndicatorsList[0].WSResultItem.valueTo) + "</valueTo>";
                    // resultDate must hold a value here, since .Value is read, and it is sent in
                    // yyyy-MM-dd HH:mm:ss form.
                    xml = xml + "<resultDate>" + examResult.ExamIndicatorsList[0].resultDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "</resultDate>";
                    // The normal range comes from the indicator definition in WSItem. The measured
                    // range and the comments come from the entered result in WSResultItem.
                    xml = xml + "<normalValueFrom>" + examResult.ExamIndicatorsList[0].WSItem.examIndicator.valueFrom + "</normalValueFrom>";
                    xml = xml + "<normalValueTo>" + examResult.ExamIndicatorsList[0].WSItem.examIndicator.valueTo + "</normalValueTo>";
                    xml = xml + "<comments>" + EscapeXmlText(examResult.ExamIndicatorsList[0].WSResultItem.comments) + "</comments>";
                    xml = xml + "<examinationPrescribedId>" + examResult.PrescribedExaminationID + "</examinationPrescribedId>";
                    xml = xml + "<examIndicatorRelationId>" + examResult.ExamIndicatorsList[0].WSItem.id + "</examIndicatorRelationId>";
                    xml += "</item>";
                }
            }
            xml += "</Collection>";
            return xml;
        }

        #region search patient by amka

        /// <summary>
        /// Maps a patient search reply, plus optional consent replies, into PatientInfo, and a null
        /// reply returns null. Each active insurance becomes a SocialInsurance. When there is
        /// exactly one, it is preselected as the current insurance.
        /// </summary>
        public static PatientInfo convertToPatientInfo(DoctorApi.SearchPatientInfo.SearchPatientInfo data,
            DoctorApi.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription noPaperPre = null,
            DoctorApi.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres noPaperRef = null)
        {
            if (data == null)
                return null;

            PatientInfo patientInfo = new PatientInfo();
            List<SocialInsurance> socialInsurances = new List<SocialInsurance>();
            try
            {
                patientInfo.FirstName = data.firstName;
                patientInfo.LastName = data.lastName;
                patientInfo.AMKA = data.amka;
                patientInfo.Telephone = data.telephone;
                patientInfo.Address = data.address;
                patientInfo.City = data.city;
                patientInfo.PostalCode = data.postalCode;
                patientInfo.setBirthDate(data.birthDate);
                patientInfo.Sex = new DoctorApi.SearchGenders.ListItem();
                patientInfo.Sex.id = data.sex.id;
                patientInfo.Sex.name = data.sex.name;
                patientInfo.Country = new DoctorApi.SearchCountries.PageItem();
                patientInfo.Country.Id = data.country.Id;
                patientInfo.Country.name = data.country.name;
                patientInfo.Country.nameInEnglish = data.country.nameInEnglish;
                patientInfo.Country.code = data.country.code;
                patientInfo.County = data.county;
                patientInfo.Email = data.email;
                patientInfo.GreekCitizen = data.greekCitizen;
                // ShowInfo is true only for exactly "true", and a null showInfo throws.
                patientInfo.ShowInfo = data.showInfo.Equals("true") ? true : false;
                patientInfo.Info = data.info;
                // euPpa and ekasLoss change only for exactly "true" or "false". Any other value
                // leaves the property as the new PatientInfo set it.
                if (data.euPpa.Equals("true"))
                    patientInfo.euPpa = true;
                else if (data.euPpa.Equals("false"))
                    patientInfo.euPpa = false;
                patientInfo.euInsurance = data.euInsurance;
                patientInfo.euRegistryNo = data.euRegistryNo;
                patientInfo.seteuCardStartDate(data.euCardStartDate);
                patientInfo.seteuCardExpiration(data.euCardExpiration);
                patientInfo.setLastPrescriptionDate(data.lastPrescriptionDate);
                patientInfo.setMyLastVisitDate(data.myLastVisitDate);
                if (data.ekasLoss == "true")
                    patientInfo.ekasLoss = true;
                else if (data.ekasLoss == "false")
                    patientInfo.ekasLoss = false;
                patientInfo.message = data.message;
                patientInfo.ekaaInfoMessageEN = data.ekaaInfoMessageEN;
                patientInfo.ekaaInfoMessageGR = data.ekaaInfoMessageGR;

                foreach (DoctorApi.SearchPatientInfo.PatientPatientPartExceptions patientPartExceptionsItem in data.patientPartExceptions)
                {
                    PatientPartExceptions item = new PatientPartExceptions();
                    item.presc = patientPartExceptionsItem.presc;
                    item.expre = patientPartExceptionsItem.expre;
                    item.id = patientPartExceptionsItem.id;
                    item.exceptionReason = patientPartExceptionsItem.exceptionReason;
                    item.effectiveFrom = patientPartExceptionsItem.effectiveFrom;
                    item.effectiveTo = patientPartExceptionsItem.effectiveTo;
                    // Items are added straight to PatientPartException and SocialInsurances, so
                    // PatientInfo must create those lists itself. Null patientPartExceptions or
                    // activeInsurances arrays throw.
                    patientInfo.PatientPartException.Add(item);
                }

                foreach (DoctorApi.SearchPatientInfo.PatientActiveInsurance activeInsurances in data.activeInsurances)
                {
                    SocialInsurance socialInsurance = new SocialInsurance();
                    socialInsurance.ID = activeInsurances.socialInsurance.id;
                    socialInsurance.Name = activeInsurances.socialInsurance.name;
                    socialInsurance.ShortName = activeInsurances.socialInsurance.shortName;
                    socialInsurance.DirectTypeID = activeInsurances.memberType.id;
                    socialInsurance.DirectType = activeInsurances.memberType.name;
                    socialInsurance.AM = activeInsurances.ama;
                    socialInsurance.Eopyyy = activeInsurances.socialInsurance.Eopyy;
                    socialInsurance.NoInn = activeInsurances.socialInsurance.noInn;
                    socialInsurance.ParentSocialInsuranceID = activeInsurances.socialInsurance.parentSocialInsuranceId;
                    socialInsurance.CanPrescribeExams = activeInsurances.socialInsurance.canPrescribeExam;
                    socialInsurance.setExpiryDate(activeInsurances.expiryDate);
                    socialInsurance.spcFilterCheckQuantity = activeInsurances.socialInsurance.spcFilterCheckQuantity;
                    socialInsurance.PatientInfoMsg = activeInsurances.socialInsurance.patientInfoMsg;
                    socialInsurance.NoInnLimitedIncluded = activeInsurances.socialInsurance.noInnLimitIncluded;
                    socialInsurance.NoInnMandatory = activeInsurances.socialInsurance.noInnMandatory;
                    socialInsurance.RetailPriceDispense = activeInsurances.socialInsurance.retailPriceDispense;
                    socialInsurance.EkasEnabled = activeInsurances.socialInsurance.ekasEnabled;
                    socialInsurance.IsN4368 = activeInsurances.socialInsurance.isN4368;
                    socialInsurance.ParticipationPercentLov = activeInsurances.socialInsurance.participationPercentLov;
                    socialInsurance.CanPrescribeConsumable = activeInsurances.socialInsurance.canPrescribeConsumable;
                    socialInsurance.TreatmentProtocolCompliance = activeInsurances.socialInsurance.treatmentProtocolCompliance;
                    socialInsurance.RetiredEnabled = activeInsurances.socialInsurance.retiredEnabled;
                    socialInsurance.IsMilitary = activeInsurances.socialInsurance.isMilitary;
                    socialInsurance.TwoMonthEnabled = activeInsurances.socialInsurance.twoMonthEnabled.Equals("true") ? true : false;
                    // IsRetired is overwritten on each pass, so the last active insurance's flag
                    // is the one that remains.
                    patientInfo.IsRetired = activeInsurances.isRetired;
                    patientInfo.SocialInsurances.Add(socialInsurance);
                }

                // Consent is true for "1" and false for any other non-null value. A missing reply
                // or a null Consent leaves the flag untouched.
                if (noPaperPre != null && noPaperPre.Consent != null)
                    patientInfo.ConsentForNoPaperPre = (noPaperPre.Consent == "1") ? true : false;
                if (noPaperRef != null && noPaperRef.Consent != null)
                    patientInfo.ConsentForNoPaperRef = (noPaperRef.Consent == "1") ? true : false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // With zero or several insurances, CurrentSocialInsurance stays unset.
            if (patientInfo.SocialInsurances.Count == 1)
                patientInfo.CurrentSocialInsurance = patientInfo.SocialInsurances[0];

            return patientInfo;
        }

        /// <summary>
        /// Converts social insurance master data, one entry per page item. isN4368 is true only for
        /// exactly "true".
        /// </summary>
        public static List<MDSocialInsurance> convertToMDSocialInsurances(List<DoctorApi.SearchSocialInsurances.PageItem> dataList)
        {
            List<MDSocialInsurance> mdSocialInsurances = new List<MDSocialInsurance>();
            try
            {
                foreach (DoctorApi.SearchSocialInsurances.PageItem pageItem in dataList)
                {
                    MDSocialInsurance mdSocialInsurance = new MDSocialInsurance();
                    mdSocialInsurance.ID = pageItem.id;
                    mdSocialInsurance.Name = pageItem.name;
                    mdSocialInsurance.ShortName = pageItem.shortName;
                    mdSocialInsurance.Active = pageItem.active;
                    mdSocialInsurance.Eopyy = pageItem.Eopyy;
                    mdSocialInsurance.ParentSocialInsuranceID = pageItem.parentSocialInsuranceId;
                    mdSocialInsurance.IsN4368 = pageItem.isN4368 == "true"? true : false;
                    mdSocialInsurance.MaxPrescriptionNo = pageItem.maxPrescriptionNo;
                    mdSocialInsurance.CanPrescribeConsumables = pageItem.canPrescribeConsumable;
                    mdSocialInsurance.TreatmentProtocolCompliance = pageItem.treatmentProtocolCompliance;
                    mdSocialInsurance.retiredEnabled = pageItem.retiredEnabled;
                    mdSocialInsurance.IsMilitary = pageItem.isMilitary;
                    // A missing twoMonthEnabled defaults to true. A present value is true only
                    // when it is exactly "true".
                    if (pageItem.twoMonthEnabled == null)
                        mdSocialInsurance.TwoMonthEnabled = true;
                    else
                        mdSocialInsurance.TwoMonthEnabled = pageItem.twoMonthEnabled.Equals("true") ? true : false;
                    mdSocialInsurances.Add(mdSocialInsurance);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return mdSocialInsurances;
        }

        #endregion

        #region search exams limit

        /// <summary>
        /// Flattens the patient's exam limit replies into actual-versus-limit rows per examination
        /// group and subgroup.
        /// </summary>
        public static List<InsurancePersonExamLimit> convertToInsurancePersonExamLimits(List<DoctorApi.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit> dataList)
        {
            List<InsurancePersonExamLimit> insurancePersonExamLimits = new List<InsurancePersonExamLimit>();
            try
            {
                foreach (DoctorApi.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit searchInsurancePersonExamsLimit in dataList)
                {
                    // A reply with no item array is skipped instead of throwing.
                    if (searchInsurancePersonExamsLimit.item == null)
                        continue;
                    foreach (DoctorApi.SearchInsurancePersonExamsLimit.CollectionItem collectionItem in searchInsurancePersonExamsLimit.item)
                    {
                        InsurancePersonExamLimit insurancePersonExamLimit = new InsurancePersonExamLimit();
                        insurancePersonExamLimit.examinationGroupId = collectionItem.examinationGroupId;
                        // The group description goes through ToString, so a null value throws
                        // here, while a null subgroup description is copied as null.
                        insurancePersonExamLimit.examinationGroupDescription = collectionItem.examinationGroupDescription.ToString();
                        insurancePersonExamLimit.examinationSubgroupId = collectionItem.examinationSubgroupId;
                        insurancePersonExamLimit.examinationSubgroupDescription = collectionItem.examinationSubgroupDescription;
                        insurancePersonExamLimit.actual = collectionItem.actual;
                        insurancePersonExamLimit.limit = collectionItem.limit;
                        insurancePersonExamLimits.Add(insurancePersonExamLimit);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return insurancePersonExamLimits;
        }

        #endregion

        #region visit rule overrides

        /// <summary>
        /// Turns rule violations returned for a visit into override rows that can be ticked and
        /// given a reason. A null violation list returns null, not an empty list. Each row starts
        /// unchecked, with an empty reason, an empty reasons list and a fresh selected-reason
        /// object.
        /// </summary>
        public static List<VisitRuleOverride> convertToVisitRuleOverrides(List<ViolationDetail> violationDetails, List<DoctorApi.SearchOverrideTypes.PageItem> masterdata)
        {
            List<VisitRuleOverride> visitRuleOverrides = new List<VisitRuleOverride>();
            try
            {

                if (violationDetails == null)
                    return null;
                foreach (ViolationDetail ViolationDetail in violationDetails)
                {
                    VisitRuleOverride visitrule = new VisitRuleOverride();
                    visitrule.OverrideTypeID = ViolationDetail.overrideTypeID;
                    visitrule.Description = ViolationDetail.ViolationDetailsDescription;
                    visitrule.Reason = "";
                    visitrule.IsChecked = false;
                    visitrule.Reasons = new List<DoctorApi.SearchOverrideTypes.PageItemReason>();
                    visitrule.WSPresOverrideReason = new DoctorApi.SearchOverrideTypes.PageItemReason();

                    // Each master-data entry with the same override type id is visited. An entry
                    // with master data copies its reasons and stops the search. Entries without
                    // master data only set Exception and hasMasterData and let the search go on,
                    // so a later match can overwrite them.
                    foreach (DoctorApi.SearchOverrideTypes.PageItem pageItem in masterdata)
                    {
                        if (ViolationDetail.overrideTypeID.Equals(pageItem.id))
                        {
                            visitrule.Exception = pageItem.description;
                            // hasMasterData is stored as text through bool.ToString, giving "True"
                            // or "False".
                            visitrule.hasMasterData = pageItem.hasMasterData.ToString();
                            if (pageItem.hasMasterData)
                            {
                                foreach (DoctorApi.SearchOverrideTypes.PageItemReason reason in pageItem.reasons)
                                {
                                    visitrule.Reasons.Add(reason);
                                }
                                break;
                            }
                        }
                    }
                    visitRuleOverrides.Add(visitrule);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return visitRuleOverrides;
        }

        /// <summary>
        /// Builds the override submission, one item per row: the escaped reason, the override type
        /// id, and the ticked state as "True" or "False". A null list gives an empty collection.
        /// </summary>
        public static string convertVisitRuleOverridesToXML(List<VisitRuleOverride> ruleOverrides)
        {
            string xml = "";
            xml += "<Collection>";
            if (ruleOverrides != null)
            {
                foreach (VisitRuleOverride ruleOverride in ruleOverrides)
                {
                    xml += "<item>";
                    xml = xml + "<reason>" + EscapeXmlText(ruleOverride.Reason) + "</reason>";
                    xml += "<overrideType>";
                    xml = xml + "<id>" + ruleOverride.OverrideTypeID + "</id>";
                    xml += "</overrideType>";
                    xml = xml + "<isChecked>" + ruleOverride.IsChecked.ToString() + "</isChecked>";
                    xml += "</item>";
                }
            }
            xml += "</Collection>";
            return xml;
        }

        #endregion

        #region referral rule overrides

        /// <summary>
        /// Referral version of the override conversion. It also carries the examination, line
        /// number and ICD-10 id of each violation. Checkable is the inverse of notCheckable and
        /// ExceedsLimit is copied as it is. A null violation list returns null.
        /// </summary>
        public static List<ReferralRuleOverride> convertToReferralRuleOverrides(List<ViolationDetail> violationDetails, List<DoctorApi.SearchOverrideTypes.PageItem> masterdata)
        {
            List<ReferralRuleOverride> refRuleOverrides = new List<ReferralRuleOverride>();
            try
            {

                if (violationDetails == null)
                    return null;
                foreach (ViolationDetail ViolationDetail in violationDetails)
                {
                    ReferralRuleOverride refRuleOverride = new ReferralRuleOverride();
                    refRuleOverride.ExaminationID = ViolationDetail.ExaminationID;
                    refRuleOverride.LineNumber = ViolationDetail.LineNumber;
                    refRuleOverride.Icd10ID = ViolationDetail.ICD10ID;
                    refRuleOverride.OverrideTypeID = ViolationDetail.overrideTypeID;
                    refRuleOverride.Description = ViolationDetail.ViolationDetailsDescription;
                    refRuleOverride.Reason = "";
                    refRuleOverride.Reasons = new List<DoctorApi.SearchOverrideTypes.PageItemReason>();
                    refRuleOverride.WSPresOverrideReason = new DoctorApi.SearchOverrideTypes.PageItemReason();
                    refRuleOverride.IsChecked = false;
                    refRuleOverride.Checkable = !ViolationDetail.notCheckable;
                    refRuleOverride.ExceedsLimit = ViolationDetail.exceedsLimit;
                    // The master-data lookup works as in the visit version: the search stops only
                    // at a matching entry that has master data.
                    foreach (DoctorApi.SearchOverrideTypes.PageItem pageItem in masterdata)
                    {
                        if (ViolationDetail.overrideTypeID.Equals(pageItem.id))
                        {
                            refRuleOverride.Exception = pageItem.description;
                            refRuleOverride.hasMasterData = pageItem.hasMasterData.ToString();
                            if (pageItem.hasMasterData)
                            {
                                foreach (DoctorApi.SearchOverrideTypes.PageItemReason reason in pageItem.reasons)
                                {
                                    refRuleOverride.Reasons.Add(reason);
                                }
                                break;
                            }
                        }
                    }
                    refRuleOverrides.Add(refRuleOverride);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return refRuleOverrides;
        }

        #endregion 

        #region prescription rule overrides

        /// <summary>
        /// Prescription version of the override conversion. It carries the prescription id and line
        /// number of each violation, and a null violation list returns null.
        /// </summary>
        public static List<PrescriptionRuleOverride> convertToPrescriptionRuleOverrides(List<ViolationDetail> violationDetails, List<DoctorApi.SearchOverrideTypes.PageItem> masterdata)
        {
            List<PrescriptionRuleOverride> prescriptionRuleOverrides = new List<PrescriptionRuleOverride>();
            try
            {

                if (violationDetails == null)
                    return null;
                foreach (ViolationDetail ViolationDetail in violationDetails)
                {
                    PrescriptionRuleOverride prescriptionrule = new PrescriptionRuleOverride();
                    prescriptionrule.PrescriptionID = ViolationDetail.PrescriptionID;
                    prescriptionrule.LineNumber = ViolationDetail.LineNumber;
                    prescriptionrule.OverrideTypeID = ViolationDetail.overrideTypeID;
                    prescriptionrule.Description = ViolationDetail.ViolationDetailsDescription;
                    prescriptionrule.IsChecked = false;
                    prescriptionrule.Reasons = new List<DoctorApi.SearchOverrideTypes.PageItemReason>();
                    prescriptionrule.Reason = "";
                    prescriptionrule.WSPresOverrideReason = new DoctorApi.SearchOverrideTypes.PageItemReason();

                    foreach (DoctorApi.SearchOverrideTypes.PageItem pageItem in masterdata)
                    {
                        if (ViolationDetail.overrideTypeID.Equals(pageItem.id))
                        {
                            prescriptionrule.Exception = pageItem.description;
                            prescriptionrule.hasMasterData = pageItem.hasMasterData.ToString();
                            if (pageItem.hasMasterData)
                            {
                                foreach (DoctorApi.SearchOverrideTypes.PageItemReason reason in pageItem.reasons)
                                {
                                    prescriptionrule.Reasons.Add(reason);
                                }
                            }
                           // Here the search stops at the first matching override type whether it
                           // has master data or not, so that first match alone sets Exception and
                           // the reasons.
                           break;
                        }
                    }
                    prescriptionRuleOverrides.Add(prescriptionrule);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return prescriptionRuleOverrides;
        }

        #endregion

        #region XML Converters

        /// <summary>
        /// Builds the patient registration request with every demographic field, escaping free
        /// text. birthDate is sent as yyyy-MM-dd. The EU card dates get a fixed "
        /// 00:00:00.000+0000" suffix, so 15 March 2021 is sent as "2021-03-15 00:00:00.000+0000",
        /// and a missing date gives an empty element.
        /// </summary>
        public static string convertPatientInfoToXML(PatientInfo patientInfo)
        {
            string xml = "";
            xml += "<Patient>";
            xml = xml + "<firstName>" + EscapeXmlText(patientInfo.FirstName) + "</firstName>";
            xml = xml + "<lastName>" + EscapeXmlText(patientInfo.LastName) + "</lastName>";
            xml = xml + "<amka>" + EscapeXmlText(patientInfo.AMKA) + "</amka>";
            xml += "<sex>";
            // The sex and country ids are empty when those objects are null, so the wrapping
            // elements are always present.
            xml = xml + "<id>" + (patientInfo.Sex != null ? patientInfo.Sex.id.ToString() : "") + "</id>";
            xml += "</sex>";
            xml = xml + "<birthDate>" + (patientInfo.BirthDate != null ? ((DateTime)patientInfo.BirthDate).ToString("yyyy-MM-dd") : "") + "</birthDate>";
            xml = xml + "<address>" + EscapeXmlText(patientInfo.Address) + "</address>";
            xml = xml + "<postalCode>" + EscapeXmlText(patientInfo.PostalCode) + "</postalCode>";
            xml = xml + "<city>" + EscapeXmlText(patientInfo.City) + "</city>";
            xml = xml + "<county>" + EscapeXmlText(patientInfo.County) + "</county>";
            xml = xml + "<telephone>" + EscapeXmlText(patientInfo.Telephone) + "</telephone>";
            xml = xml + "<email>" + EscapeXmlText(patientInfo.Email) + "</email>";
            xml += "<country>";
            xml = xml + "<Id>" + (patientInfo.Country != null ? patientInfo.Country.Id.ToString() : "") + "</Id>";
            xml += "</country>";
            xml = xml + "<euPpa>" + patientInfo.euPpa.ToString() + "</euPpa>";
            xml = xml + "<euSocialInsurance><id>" + patientInfo.euSocialInsurance.ToString() + "</id></euSocialInsurance>";
            xml = xml + "<euRegistryNo>" + EscapeXmlText(patientInfo.euRegistryNo) + "</euRegistryNo>";
            xml = xml + "<euCardExpiration>" + (patientInfo.euCardExpiration != null ? ((DateTime)patientInfo.euCardExpiration).ToString("yyyy-MM-dd") + " 00:00:00.000+0000" : "") + "</euCardExpiration>";
            xml = xml + "<euCardStartDate>" + (patientInfo.euCardStartDate != null ? ((DateTime)patientInfo.euCardStartDate).ToString("yyyy-MM-dd") + " 00:00:00.000+0000" : "") + "</euCardStartDate>";
            xml += "</Patient>";
            return xml;
        }

        /// <summary>
        /// Builds the patient edit request and chooses the fields by AMKA length. Any length other
        /// than 11 or 20 produces an empty "&lt;Patient&gt;&lt;/Patient&gt;", and a null AMKA
        /// throws.
        /// </summary>
        public static string convertPatientInfoForEditToXML(PatientInfo patientInfo)
        {
            string xml = "";
            xml += "<Patient>";
            // An 11-character AMKA sends only the AMKA and the contact details: address, postal
            // code, city, telephone and email.
            if (patientInfo.AMKA.Length == 11)
            {
                xml = xml + "<amka>" + EscapeXmlText(patientInfo.AMKA) + "</amka>";
                xml = xml + "<address>" + EscapeXmlText(patientInfo.Address) + "</address>";
                xml = xml + "<postalCode>" + EscapeXmlText(patientInfo.PostalCode) + "</postalCode>";
                xml = xml + "<city>" + EscapeXmlText(patientInfo.City) + "</city>";
                xml = xml + "<telephone>" + EscapeXmlText(patientInfo.Telephone) + "</telephone>";
                xml = xml + "<email>" + EscapeXmlText(patientInfo.Email) + "</email>";
            }
            else if (patientInfo.AMKA.Length == 20)
            {
                // A 20-character AMKA sends the full record: names, sex, birth date, contact
                // details and EU card fields. greekCitizen is fixed to false.
                xml = xml + "<firstName>" + EscapeXmlText(patientInfo.FirstName) + "</firstName>";
                xml = xml + "<lastName>" + EscapeXmlText(patientInfo.LastName) + "</lastName>";
                xml = xml + "<amka>" + EscapeXmlText(patientInfo.AMKA) + "</amka>";
                xml += "<sex>";
                xml = xml + "<id>" + (patientInfo.Sex != null ? patientInfo.Sex.id.ToString() : "") + "</id>";
                xml += "</sex>";
                xml = xml + "<birthDate>" + (patientInfo.BirthDate != null ? ((DateTime)patientInfo.BirthDate).ToString("yyyy-MM-dd") : "") + "</birthDate>";
                xml = xml + "<address>" + EscapeXmlText(patientInfo.Address) + "</address>";
                xml = xml + "<postalCode>" + EscapeXmlText(patientInfo.PostalCode) + "</postalCode>";
                xml = xml + "<city>" + EscapeXmlText(patientInfo.City) + "</city>";
                xml = xml + "<county>" + EscapeXmlText(patientInfo.County) + "</county>";
                xml = xml + "<telephone>" + EscapeXmlText(patientInfo.Telephone) + "</telephone>";
                xml = xml + "<email>" + EscapeXmlText(patientInfo.Email) + "</email>";
                xml += "<greekCitizen>false</greekCitizen>";
                xml += "<country>";
                xml = xml + "<Id>" + (patientInfo.Country != null ? patientInfo.Country.Id.ToString() : "") + "</Id>";
                xml += "</country>";
                xml = xml + "<euPpa>" + patientInfo.euPpa.ToString() + "</euPpa>";
                xml = xml + "<euInsurance>" + EscapeXmlText(patientInfo.euInsurance) + "</euInsurance>";
                xml = xml + "<euRegistryNo>" + EscapeXmlText(patientInfo.euRegistryNo) + "</euRegistryNo>";
                xml = xml + "<euCardExpiration>" + (patientInfo.euCardExpiration != null ? ((DateTime)patientInfo.euCardExpiration).ToString("yyyy-MM-dd") + " 00:00:00.000+0000" : "") + "</euCardExpiration>";
                xml = xml + "<euCardStartDate>" + (patientInfo.euCardStartDate != null ? ((DateTime)patientInfo.euCardStartDate).ToString("yyyy-MM-dd") + " 00:00:00.000+0000" : "") + "</euCardStartDate>";
            }
            xml += "</Patient>";
            return xml;
        }

        /// <summary>
        /// Builds the parameter collection for a treatment protocol step, one item per parameter in
        /// the service's order. A null parameters object gives an empty collection, but a null
        /// collection array throws. The flags decide each value: ICD10IDS takes the chosen
        /// diagnoses, bCopyPreviousValue prefills from earlier values, bIsDummy sends the previous
        /// value, and EmulateEmpty replaces WEIGHT and HEIGHT with fixed empty items.
        /// </summary>
        public static string convertTreatmentProtocolParametersToXML(DoctorApi.GetParameterOfTreatmentProtocolsByPatient.GetParameterOfTreatmentProtocolsByPatient parameters,
                                                                     bool bCopyPreviousValue, bool bUseFakeAMKA, IList<Controls.UCTreatmentProtocolICD10s.TreatmentProtocolICD10> icd10s = null,
                                                                     bool bIsDummy = false, bool EmulateEmpty = false)
        {
            string xml = "";
            xml += "<Collection>";
            if (parameters != null)
            {
                for (int i = 0; i < parameters.collection.Length; i++)
                {
                    DoctorApi.GetParameterOfTreatmentProtocolsByPatient.ProtocolParameterDTOItem tpparameter = parameters.collection[i];
                    
                    // With EmulateEmpty, the WEIGHT parameter is written from a fixed template
                    // whatever the service sent. The template has an empty value, readOnly False
                    // and a fixed amka literal, and it keeps its non-breaking spaces and line
                    // breaks between the tags.
                    if ((EmulateEmpty) && ((tpparameter.protocolParamPool.id == "WEIGHT")))
                        {
                            xml = xml + "\u00A0<item>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<protocolParamPool>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<id>WEIGHT</id>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<label>Σωματικό\u00A0Βάρος</label>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<dataType>NUMBER</dataType>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<style>PLAIN</style>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<control>TEXT</control>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<extraLabel>Kg</extraLabel>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<minValue/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<maxValue/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<inPatientHistory>true</inPatientHistory>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0</protocolParamPool>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<value/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<measuredDate/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<previousValue/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<previousDate/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<readOnly>False</readOnly>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<amka>01019900000</amka>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<firstName/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<lastName/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<prevAmka/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<prevFirstName/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<prevLastName/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<errorMessage/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<infoMessage/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0</item>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0";
                    }
                    else if ((EmulateEmpty) && ((tpparameter.protocolParamPool.id == "HEIGHT")))
                        {
                            // The HEIGHT template matches the WEIGHT one apart from its id, label
                            // and cm unit. Unlike WEIGHT, it starts without a leading non-breaking
                            // space.
                            xml = xml + "<item>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<protocolParamPool>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<id>HEIGHT</id>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<label>Ύψος</label>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<dataType>NUMBER</dataType>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<style>PLAIN</style>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<control>TEXT</control>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<extraLabel>cm</extraLabel>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<minValue/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<maxValue/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<inPatientHistory>true</inPatientHistory>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0</protocolParamPool>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<value/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<measuredDate/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<previousValue/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<previousDate/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<readOnly>False</readOnly>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<amka>01019900000</amka>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<firstName/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<lastName/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<prevAmka/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<prevFirstName/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<prevLastName/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<errorMessage/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0<infoMessage/>\r\n"
                                + "\u00A0\u00A0\u00A0\u00A0</item>";
                    }
                    else
                    {
                        // The normal path copies the parameter definition as given. Only the label
                        // passes through ReplaceLessAndGreaterChars, and the other definition
                        // fields are written as they are.
                        xml += "<item>";
                        xml += "<protocolParamPool>";
                        xml = xml + "<id>" + tpparameter.protocolParamPool.id + "</id>";
                        xml = xml + "<label>" + ReplaceLessAndGreaterChars(tpparameter.protocolParamPool.label) + "</label>";
                        xml = xml + "<dataType>" + tpparameter.protocolParamPool.dataType + "</dataType>";
                        xml = xml + "<style>" + tpparameter.protocolParamPool.style + "</style>";
                        xml = xml + "<control>" + tpparameter.protocolParamPool.control + "</control>";
                        xml = xml + "<extraLabel>" + tpparameter.protocolParamPool.extraLabel + "</extraLabel>";
                        xml = xml + "<minValue>" + tpparameter.protocolParamPool.minValue + "</minValue>";
                        xml = xml + "<maxValue>" + tpparameter.protocolParamPool.maxValue + "</maxValue>";
                        xml = xml + "<inPatientHistory>" + tpparameter.protocolParamPool.inPatientHistory + "</inPatientHistory>";
                        xml += "</protocolParamPool>";
                        xml += "<value>";
                        // ICD10IDS takes its value from the diagnoses passed in, joined with
                        // commas in list order, so ids "E11" and "I10" give "E11,I10". With no
                        // list, or an empty one, the value element stays empty.
                        if (tpparameter.protocolParamPool.id == "ICD10IDS")
                        {
                            if (icd10s != null) if (icd10s.Count > 0)
                                {
                                    string strIcd10IDs = icd10s[0].id;
                                    for (int i2 = 1; i2 < icd10s.Count; i2++)
                                        strIcd10IDs += "," + icd10s[i2].id;
                                    xml += strIcd10IDs;
                                }
                        }
                        else
                        {
                            // Prefill mode. When both minValue and maxValue parse as numbers, the
                            // value is range-checked, and an out-of-range value is replaced by
                            // maxValue.
                            if (bCopyPreviousValue)
                            {
                                double minValueAsDouble;
                                double maxValueAsDouble;
                                // dependOnRange needs both bounds to parse, so with either bound
                                // missing, values are copied without a check. double.TryParse here
                                // uses the current culture's number format.
                                bool dependOnRange = (double.TryParse(tpparameter.protocolParamPool.minValue, out minValueAsDouble)
                                    && double.TryParse(tpparameter.protocolParamPool.maxValue, out maxValueAsDouble));
                                bool minValueWithinRange = double.TryParse(tpparameter.protocolParamPool.minValue, out minValueAsDouble);
                                bool maxValueWithinRange = double.TryParse(tpparameter.protocolParamPool.maxValue, out maxValueAsDouble);
                                bool prevValueWithinRange = double.TryParse(tpparameter.previousValue, out double prevValueAsDouble);
                                bool valueWithinRange = double.TryParse(tpparameter.value, out double valueAsDouble);
                                // In prefill mode, values are appended as they are, without
                                // EscapeXmlText.
                                if (!tpparameter.readOnly)
                                {
                                    // For an editable parameter, the previous value comes first,
                                    // then the current one, and maxValue when both are empty. With
                                    // min 30 and max 250, a previous "300" is out of range and
                                    // "250" is written. An empty previous value with value "80"
                                    // gives "80".
                                    if (tpparameter.previousValue != "")
                                    {
                                        if (dependOnRange)
                                        {
                                            if (prevValueAsDouble >= minValueAsDouble && prevValueAsDouble <= maxValueAsDouble)
                                                xml += (tpparameter.previousValue);
                                            else
                                                xml += (tpparameter.protocolParamPool.maxValue);
                                        }
                                        else
                                            xml += (tpparameter.previousValue);
                                    }
                                    else if (tpparameter.value != "")
                                    {
                                        if (dependOnRange)
                                        {
                                            if (valueAsDouble >= minValueAsDouble && valueAsDouble <= maxValueAsDouble)
                                                xml += (tpparameter.value);
                                            else
                                                xml += (tpparameter.protocolParamPool.maxValue);
                                        }
                                        else
                                            xml += (tpparameter.value);
                                    }
                                    else
                                        xml += (tpparameter.protocolParamPool.maxValue);
                                }
                                else
                                {
                                    // For a read-only parameter, the current value comes first,
                                    // then the previous one, then maxValue, with no range check.
                                    if (tpparameter.value != "")
                                        xml += (tpparameter.value);
                                    else if (tpparameter.previousValue != "")
                                        xml += (tpparameter.previousValue);
                                    else
                                        xml += (tpparameter.protocolParamPool.maxValue);
                                }
                            }
                            else
                            {
                                // Without prefill, a read-only parameter sends its own value, a
                                // dummy submission sends the previous value, and any other case
                                // sends the current value. Non-empty values are escaped.
                                if (tpparameter.readOnly)
                                {
                                    if (tpparameter.value.Equals(""))
                                        xml += (tpparameter.value);
                                    else
                                        xml += EscapeXmlText(tpparameter.value);
                                }
                                else if (bIsDummy)
                                    xml += EscapeXmlText(tpparameter.previousValue);
                                else
                                    xml += EscapeXmlText(tpparameter.value);
                            }
                        }

                        xml += "</value>";
                        DateTime measuredDateTime = DateTime.MinValue;
                        // The measured date arrives as dd/MM/yyyy HH:mm:ss, possibly containing
                        // "πμ" or "μμ", which are removed before parsing. It is re-sent as
                        // yyyy-MM-dd HH:mm:ss, so "15/03/2021 14:30:00" becomes "2021-03-15
                        // 14:30:00". An unparsable date is sent empty, and a null measuredDate
                        // throws.
                        string strMeasuredDate = DateTime.TryParseExact(tpparameter.measuredDate.Replace("πμ", "").Replace("μμ", "").Trim(), "dd/MM/yyyy HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out measuredDateTime) ?
                            measuredDateTime.ToString("yyyy-MM-dd HH:mm:ss") : "";
                        xml = xml + "<measuredDate>" + strMeasuredDate + "</measuredDate>";
                        xml = xml + "<previousValue>" + tpparameter.previousValue + "</previousValue>";
                        xml = xml + "<previousDate>" + tpparameter.previousDate + "</previousDate>";
                        xml = xml + "<readOnly>" + tpparameter.readOnly.ToString() + "</readOnly>";
                        // With bUseFakeAMKA, the logged-in doctor's amka from the session replaces
                        // the parameter's own amka, so the session must already hold a doctor.
                        if (bUseFakeAMKA)
                            xml = xml + "<amka>" + MainViewModel.doctorSessionInfo.doctor.amka + "</amka>";
                        else
                            xml = xml + "<amka>" + tpparameter.amka + "</amka>";
                        // The name, previous-identity and message fields are always sent empty.
                        xml += "<firstName></firstName>";
                        xml += "<lastName></lastName>";
                        xml += "<prevAmka></prevAmka>";
                        xml += "<prevFirstName></prevFirstName>";
                        xml += "<prevLastName></prevLastName>";
                        xml += "<errorMessage></errorMessage>";
                        xml += "<infoMessage></infoMessage>";
                        xml += "</item>";
                    }
                }
            }
            xml += "</Collection>";
            return xml;
        }

        /// <summary>
        /// Linear search of the collection for a parameter pool id, returning on the first hit.
        /// parameters and its collection must not be null.
        /// </summary>
        private static bool ContainsProtocolParameter(string ProtocolParameterID, DoctorApi.GetParameterOfTreatmentProtocolsByPatient.GetParameterOfTreatmentProtocolsByPatient parameters)
        {
            foreach (DoctorApi.GetParameterOfTreatmentProtocolsByPatient.ProtocolParameterDTOItem tpparameter in parameters.collection)
            {
                if (tpparameter.protocolParamPool.id == ProtocolParameterID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the input for submitting a treatment protocol step: the step comment, the chosen
        /// result key, the active substance groups, the diagnoses, and every parameter with its
        /// current value. activeSubstanceGroupIDs and parameters must not be null. Only the comment
        /// and the non-ICD values are escaped.
        /// </summary>
        public static string convertTreatmentProtocolDataToXML(string strResultKey, string strStepComment, DoctorApi.GetParameterOfTreatmentProtocolsByPatient.GetParameterOfTreatmentProtocolsByPatient parameters, 
                                                               IList<Controls.UCTreatmentProtocolICD10s.TreatmentProtocolICD10> icd10s, List<string> activeSubstanceGroupIDs)
        {
            string xml = "";
            xml += "<ProtocolInput>";
            xml = xml + "<stepComment>" + EscapeXmlText(strStepComment) + "</stepComment>";
            xml += "<resultSet>";
            xml = xml + "<resultKey>" + strResultKey + "</resultKey>";
            xml += "</resultSet>";
            xml += "<groupSubstances>";
            foreach (string groupID in activeSubstanceGroupIDs)
                xml = xml + "<groupSubstance><id>" + groupID + "</id></groupSubstance>";
            xml += "</groupSubstances>";
            // Diagnoses are sent as a separate block only when no ICD10IDS parameter exists.
            // Otherwise they travel inside that parameter's value, so they are never sent twice.
            // In this branch icd10s must not be null.
            if (!ContainsProtocolParameter("ICD10IDS", parameters))
            {
                xml += "<diagnoses>";
                foreach (Controls.UCTreatmentProtocolICD10s.TreatmentProtocolICD10 icd10 in icd10s)
                    xml = xml + "<icd10><id>" + icd10.id + "</id></icd10>";
                xml += "</diagnoses>";
            }
            xml += "<parameters>";
            foreach (DoctorApi.GetParameterOfTreatmentProtocolsByPatient.ProtocolParameterDTOItem protocolParameter in parameters.collection)
            {
                xml += "<parameter>";
                xml += "<protocolParamPool>";
                xml = xml + "<id>" + protocolParameter.protocolParamPool.id + "</id>";
                xml = xml + "<label>" + ReplaceLessAndGreaterChars(protocolParameter.protocolParamPool.label) + "</label>";
                xml = xml + "<dataType>" + protocolParameter.protocolParamPool.dataType + "</dataType>";
                xml = xml + "<style>" + protocolParameter.protocolParamPool.style + "</style>";
                xml = xml + "<control>" + protocolParameter.protocolParamPool.control + "</control>";
                xml = xml + "<extraLabel>" + protocolParameter.protocolParamPool.extraLabel + "</extraLabel>";
                // A null source gives an empty element.
                xml = xml + "<source>" + protocolParameter.protocolParamPool.source?.ToString() + "</source>";
                xml = xml + "<minValue>" + protocolParameter.protocolParamPool.minValue + "</minValue>";
                xml = xml + "<maxValue>" + protocolParameter.protocolParamPool.maxValue + "</maxValue>";
                xml = xml + "<inPatientHistory>" + protocolParameter.protocolParamPool.inPatientHistory + "</inPatientHistory>";
                xml += "</protocolParamPool>";
                xml += "<step></step>";
                // The same comma-joined diagnosis list as in the parameter collection builder,
                // such as "E11,I10".
                if (protocolParameter.protocolParamPool.id == "ICD10IDS")
                {
                    xml += "<value>";
                    if (icd10s != null) if (icd10s.Count > 0)
                        {
                            string strIcd10IDs = icd10s[0].id;
                            for (int i = 1; i < icd10s.Count; i++)
                                strIcd10IDs += "," + icd10s[i].id;
                            xml += strIcd10IDs;
                        }
                    xml += "</value>";
                }
                else
                {
                    // Every other parameter sends its current value, escaped, with no prefill or
                    // range check.
                    xml = xml + "<value>" + EscapeXmlText(protocolParameter.value) + "</value>";
                }
                
                DateTime measuredDateTime = DateTime.MinValue;
                string strMeasuredDate = DateTime.TryParseExact(protocolParameter.measuredDate.Replace("πμ", "").Replace("μμ", "").Trim(), "dd/MM/yyyy HH:mm:ss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out measuredDateTime) ?
                    measuredDateTime.ToString("yyyy-MM-dd HH:mm:ss") : "";
                xml = xml + "<measuredDate>" + strMeasuredDate + "</measuredDate>";
                xml = xml + "<previousValue>" + protocolParameter.previousValue + "</previousValue>";
                xml = xml + "<previousDate>" + protocolParameter.previousDate + "</previousDate>";
                // readOnly is written in lowercase here ("true" or "false"), while the parameter
                // collection builder writes bool.ToString's "True" or "False".
                xml = xml + "<readOnly>" + (protocolParameter.readOnly == true ? "true" : "false") + "</readOnly>";
                xml = xml + "<amka>" + protocolParameter.amka + "</amka>";
                xml += "<firstName></firstName>";
                xml += "<lastName></lastName>";
                xml += "<prevAmka></prevAmka>";
                xml += "<prevFirstName></prevFirstName>";
                xml += "<prevLastName></prevLastName>";
                xml += "<errorMessage></errorMessage>";
                xml += "<infoMessage></infoMessage>";
                xml += "</parameter>";
            }
            xml += "</parameters>";
            xml += "</ProtocolInput>";
            return xml;
        }

        /// <summary>
        /// Collects the distinct active substances that appear in the intolerance search pages.
        /// Entries are matched by substance id, and the first occurrence supplies the code and
        /// description, so ids 5, 7, 5 give two entries, 5 then 7. Each membership check scans the
        /// result list built so far.
        /// </summary>
        public static List<ActiveSubstanceForIntolerance> convertToTreatmentProtocolIntolerances(List<DoctorApi.SearchIntolerances.SearchIntolerances> data)
        {
            List<ActiveSubstanceForIntolerance> activeSubstanceForIntolerance = new List<ActiveSubstanceForIntolerance>();
            try
            {

                foreach (DoctorApi.SearchIntolerances.SearchIntolerances searchIntolerances in data)
                {
                    foreach (DoctorApi.SearchIntolerances.PageItem pageItem in searchIntolerances.contents)
                    {
                        ActiveSubstanceForIntolerance activesubstanceforintolerance = null;
                        foreach (ActiveSubstanceForIntolerance act in activeSubstanceForIntolerance)
                        {
                            if (act.ID.Equals(pageItem.activeSubstance.id))
                            {
                                activesubstanceforintolerance = act;
                                break;
                            }
                        }
                        if (activesubstanceforintolerance == null)
                        {
                            ActiveSubstanceForIntolerance item = new ActiveSubstanceForIntolerance();
                            item.ID = pageItem.activeSubstance.id;
                            item.description = pageItem.activeSubstance.description;
                            item.Code = pageItem.activeSubstance.code;
                            activeSubstanceForIntolerance.Add(item);
                            activesubstanceforintolerance = item;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return activeSubstanceForIntolerance;
        }

        /// <summary>
        /// Builds the save request for a patient's treatment protocol intolerances, repeating the
        /// substance inside each intolerance. Only the intolerance description and the remarks are
        /// escaped. Ids, codes, ordinals and substance descriptions are written as they are. A null
        /// reply or item array throws.
        /// </summary>
        public static string convertTreatmentProtocolIntolerancesToXML(DoctorApi.GetTreatmentProtocolIntolerancesByPatient.GetTreatmentProtocolIntolerancesByPatient getTreatmentProtocolIntolerances)
        {
            string xml = "";
            xml += "<Collection>";
            foreach (DoctorApi.GetTreatmentProtocolIntolerancesByPatient.CollectionItem tpintol in getTreatmentProtocolIntolerances.item)
            {
                xml += "<item>";
                xml += "<activeSubstance>";
                xml = xml + "<id>" + tpintol.activeSubstance.id + "</id>";
                xml = xml + "<code>" + tpintol.activeSubstance.code + "</code>";
                xml = xml + "<description>" + tpintol.activeSubstance.description + "</description>";
                xml += "</activeSubstance>";
                xml += "<substanceIntolerance>";
                xml = xml + "<id>" + tpintol.substanceIntolerance.id + "</id>";
                xml += "<activeSubstance>";
                xml = xml + "<id>" + tpintol.substanceIntolerance.activeSubstance.id + "</id>";
                xml = xml + "<code>" + tpintol.substanceIntolerance.activeSubstance.code + "</code>";
                xml = xml + "<description>" + tpintol.substanceIntolerance.activeSubstance.description + "</description>";
                xml += "</activeSubstance>";
                xml = xml + "<description>" + EscapeXmlText(tpintol.substanceIntolerance.description) + "</description>";
                xml = xml + "<ordinal>" + tpintol.substanceIntolerance.ordinal + "</ordinal>";
                xml += "</substanceIntolerance>";
                xml = xml + "<remarks>" + EscapeXmlText(tpintol.remarks) + "</remarks>";
                xml += "</item>";
            }
            xml += "</Collection>";
            return xml;
        }

        /// <summary>
        /// Flattens the pages of protocol parameter master data into one list that keeps the
        /// service's own item objects, in page order.
        /// </summary>
        public static List<DoctorApi.SearchTreatmentProtocolParameters.PageItem> convertToMDTreatmentProtocolParameters(List<DoctorApi.SearchTreatmentProtocolParameters.SearchTreatmentProtocolParameters> data)
        {
            List<DoctorApi.SearchTreatmentProtocolParameters.PageItem> mdTPParameters = new List<DoctorApi.SearchTreatmentProtocolParameters.PageItem>();
            try
            {

                foreach (DoctorApi.SearchTreatmentProtocolParameters.SearchTreatmentProtocolParameters searchTPParameters in data)
                {
                    foreach (DoctorApi.SearchTreatmentProtocolParameters.PageItem tpParametersPageItem in searchTPParameters.contents)
                    {
                        mdTPParameters.Add(tpParametersPageItem);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return mdTPParameters;
        }
        
        #region MyDATA

        /// <summary>
        /// Converts at most N invoices from a myDATA reply into display rows and sorts them. A null
        /// reply, or one without an invoice list, gives an empty result.
        /// </summary>
        public static MyData.MyDATARequestedInvoices convertToFirstNInvoiceItems(MyDataApi.RequestedInvoicesDoc.RequestedDoc data, int N)
        {
            MyData.MyDATARequestedInvoices invoices = new MyData.MyDATARequestedInvoices();
            if (data == null)
                return invoices;
            try
            {
                if (data.invoicesDoc != null && data.invoicesDoc.invoice != null)
                {
                    // i counts the invoices taken so far. It is checked after each add, so N = 3
                    // returns the first three in reply order, and N of zero or less still returns
                    // one invoice.
                    int i = 0;
                    foreach (MyDataApi.RequestedInvoicesDoc.AadeBookInvoiceType invoice in data.invoicesDoc.invoice)
                    {
                        i++;
                        MyData.MyDATAInvoice obsInvoice = new MyData.MyDATAInvoice();
                        obsInvoice.Uid = invoice.uid;
                        obsInvoice.Mark = invoice.mark;
                        obsInvoice.Series = invoice.invoiceHeader.series;
                        obsInvoice.AA = invoice.invoiceHeader.aa;
                        obsInvoice.IssueDate = invoice.invoiceHeader.issueDate;
                        obsInvoice.Amount = invoice.invoiceSummary.totalGrossValue;
                        obsInvoice.BranchNum = invoice.issuer.branch.ToString();
                        obsInvoice.VATNumber = invoice.issuer.vatNumber;
                        // Payment method text is set only when exactly one payment method exists.
                        // Type codes 1 to 7 map to fixed labels and any other code to an empty
                        // string. With none or several methods, PaymentMethod keeps its default.
                        if (invoice.paymentMethods != null && invoice.paymentMethods.Length == 1)
                        {
                            switch (invoice.paymentMethods[0].type)
                            {
                                case 1:
                                    obsInvoice.PaymentMethod = "Επαγ.Λογαριασμός Πληρωμών Ημεδαπής";
                                    break;
                                case 2:
                                    obsInvoice.PaymentMethod = "Επαγ.Λογαριασμός Πληρωμών Αλλοδαπής";
                                    break;
                                case 3:
                                    obsInvoice.PaymentMethod = "Μετρητά";
                                    break;
                                case 4:
                                    obsInvoice.PaymentMethod = "Επιταγή";
                                    break;
                                case 5:
                                    obsInvoice.PaymentMethod = "Επί Πιστώσει";
                                    break;
                                case 6:
                                    obsInvoice.PaymentMethod = "Web Banking";
                                    break;
                                case 7:
                                    obsInvoice.PaymentMethod = "POS/ e-POS";
                                    break;
                                default:
                                    obsInvoice.PaymentMethod = "";
                                    break;
                            }
                        }
                        // An invoice counts as cancelled only when cancelledByMark is present and
                        // greater than zero. Every other invoice is marked as submitted.
                        if (invoice.cancelledByMarkSpecified == true && invoice.cancelledByMark > 0)
                            obsInvoice.SetCancelStatus();
                        else
                            obsInvoice.SetSubmittedStatus();

                        invoices.Invoices.Add(obsInvoice);
                        if (i >= N)
                            break;
                    }
                    // Sorting uses MyDATAInvoice's own ordering and runs after the cut-off, so it
                    // reorders only the invoices already taken.
                    invoices.Invoices.Sort();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return invoices;
        }

        /// <summary>
        /// Converts every invoice in a myDATA reply into ReceiptData, with no limit, and marks each
        /// one as present in myDATA. The type label comes from the invoice type's description and
        /// the type id from its XML enum value. The amount is converted from decimal to double.
        /// </summary>
        public static List<ReceiptData> convertFromInvoiceToReceiptData(MyDataApi.RequestedInvoicesDoc.RequestedDoc data)
        {
            List<ReceiptData> receipts = new List<ReceiptData>();
            if (data == null)
                return receipts;

            try
            {
                if (data.invoicesDoc != null && data.invoicesDoc.invoice != null)
                {
                    int i = 0;
                    foreach (MyDataApi.RequestedInvoicesDoc.AadeBookInvoiceType invoice in data.invoicesDoc.invoice)
                    {
                        i++;
                        ReceiptData receiptData = new ReceiptData
                        {
                            Mark = invoice.mark.ToString(),
                            Series = invoice.invoiceHeader.series,
                            AA = invoice.invoiceHeader.aa,
                            IssueDate = invoice.invoiceHeader.issueDate,
                            Amount = decimal.ToDouble(invoice.invoiceSummary.totalGrossValue),
                            BranchNum = invoice.issuer.branch.ToString(),
                            VATNumber = invoice.issuer.vatNumber,
                            myDATAStatus = true,
                            ReceiptType = Utils.GetEnumDescription((Enum)invoice.invoiceHeader.invoiceType),
                            ReceiptTypeID = Utils.GetXmlEnumAttribute((Enum)invoice.invoiceHeader.invoiceType)
                           
                        };

                        // The payment method is looked up only when exactly one method exists.
                        // Otherwise it stays unset.
                        if (invoice.paymentMethods != null && invoice.paymentMethods.Length == 1)
                            receiptData.PaymentMethod = eDoctor.Forms.PaymentMethod.GetPaymentMethodsForMyDATA(invoice.paymentMethods[0].type);
                           
                        // A cancelled receipt keeps the cancelling mark as text alongside the
                        // IsCanceled flag.
                        if (invoice.cancelledByMarkSpecified == true && invoice.cancelledByMark > 0)
                        {
                            receiptData.cancelledByMark = invoice.cancelledByMark.ToString();
                            receiptData.IsCanceled = true;
                        }
                        
                        receipts.Add(receiptData);                                                
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to the "UIPolicy" handler instead of being rethrown, and its return
                // value is ignored. Unless the policy itself throws, the method returns the
                // receipts converted before the failure.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
            return receipts;
        }


        #endregion

        /// <summary>
        /// Builds the update that marks each listed DHPC message as both presented and
        /// acknowledged, one item per id in list order. Ids are written as they are, the items
        /// contain non-breaking spaces, and an empty list gives an empty collection.
        /// </summary>
        public static string convertToDHPCUpdateReadStatusXML(List<string> messagesID)
        {
            string xml = "<Collection>";
            foreach(string ID in messagesID)
                xml += "<item>\u00A0<dhpcMessageId>" + ID + "</dhpcMessageId><presented>true</presented><acknowledged>true</acknowledged>\u00A0\u00A0\u00A0\u00A0</item>";
            xml += "</Collection>";
            return xml;
        }
        #endregion

        #endregion
    }
}
