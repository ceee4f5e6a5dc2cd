/*
 * Turns parsed prescription lines and master-data feed items into database entities for the main
 * view model. The prescription helpers work in pairs: a getDictOfUniqueFootPrints method turns
 * each stored medicine or consumable into a pipe-joined footprint keyed by its ID. A matching
 * findPre...ByUniqueFootPrint method then builds the same kind of footprint from a parsed Line and
 * maps it back to the stored row, throwing with a dump of all footprints when nothing matches.
 * setPrescExecutionDate fills a missing execution date from the line, and
 * findPartOf3MonthToCopyFrom finds the stored part of a three-month prescription that holds the
 * doctor's searched medicine. The master-data methods upsert a medicine or a medicine–disease link
 * by feed ID and append unseen execution units, active substances and diseases to lists the caller
 * passes in and shares across items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using Utilities;
using Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicinesDiseases;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {
        #region save_prescription_in_eDoctorDB

        /// <summary>
        /// Sets ExecutionDate from the line's CustomPreExecDate, but only when the prescription has
        /// none yet and PrescriptionStatus equals one of the two statuses below. TypeOfSync decides
        /// where the repetition comes from: "DeepSync" reads the line's PrescriptionRepeat field
        /// and "ShallowSync" reads prescription.Repetition.Title. Any other TypeOfSync value, or a
        /// repetition outside the listed ones, reaches the final else and throws, but only once the
        /// status has matched.
        /// </summary>
        void setPrescExecutionDate(Obvatia.Parsing.Model.Line ln, Prescription prescription, string TypeOfSync)
        {
            // An already set ExecutionDate is never overwritten; the method returns without
            // reading the line.
            if (prescription.ExecutionDate == null)
            {
                // Status is compared trimmed and upper-cased with the invariant culture; any other
                // status, including a blank one, leaves ExecutionDate unset without error.
                if (ln.GetStringFieldValue("PrescriptionStatus").Trim().ToUpper(CultureInfo.InvariantCulture) == "ΕΚΤΕΛΕΣΜΕΝΗ" ||
                                        ln.GetStringFieldValue("PrescriptionStatus").Trim().ToUpper(CultureInfo.InvariantCulture) == "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΗ")

                {
                    // A matching status with a null or empty CustomPreExecDate aborts the import
                    // before the repetition is examined.
                    if (string.IsNullOrEmpty(ln.GetStringFieldValue("CustomPreExecDate")))
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. " +
                            "PrescriptionRepeat[" + ln.GetStringFieldValue("PrescriptionRepeat") + "] " +
                            "CustomPreExecDate IsNullOrEmpty.");
                    }

                    // Covers the repetitions "2ΜΗΝΗ" through "6ΜΗΝΗ" for both sync types. In
                    // ShallowSync mode prescription.Repetition must be loaded, because its Title
                    // is dereferenced.
                    if ((TypeOfSync == "DeepSync" && ln.GetStringFieldValue("PrescriptionRepeat").Trim().ToUpper(CultureInfo.InvariantCulture) == "2ΜΗΝΗ") ||
                        (TypeOfSync == "ShallowSync" && prescription.Repetition.Title.Trim().ToUpper(CultureInfo.InvariantCulture) == "2ΜΗΝΗ") ||
                        (TypeOfSync == "DeepSync" && ln.GetStringFieldValue("PrescriptionRepeat").Trim().ToUpper(CultureInfo.InvariantCulture) == "3ΜΗΝΗ") ||
                        (TypeOfSync == "ShallowSync" && prescription.Repetition.Title.Trim().ToUpper(CultureInfo.InvariantCulture) == "3ΜΗΝΗ") ||
                        (TypeOfSync == "DeepSync" && ln.GetStringFieldValue("PrescriptionRepeat").Trim().ToUpper(CultureInfo.InvariantCulture) == "4ΜΗΝΗ") ||
                        (TypeOfSync == "ShallowSync" && prescription.Repetition.Title.Trim().ToUpper(CultureInfo.InvariantCulture) == "4ΜΗΝΗ") ||
                        (TypeOfSync == "DeepSync" && ln.GetStringFieldValue("PrescriptionRepeat").Trim().ToUpper(CultureInfo.InvariantCulture) == "5ΜΗΝΗ") ||
                        (TypeOfSync == "ShallowSync" && prescription.Repetition.Title.Trim().ToUpper(CultureInfo.InvariantCulture) == "5ΜΗΝΗ") ||
                        (TypeOfSync == "DeepSync" && ln.GetStringFieldValue("PrescriptionRepeat").Trim().ToUpper(CultureInfo.InvariantCulture) == "6ΜΗΝΗ") ||
                        (TypeOfSync == "ShallowSync" && prescription.Repetition.Title.Trim().ToUpper(CultureInfo.InvariantCulture) == "6ΜΗΝΗ"))
                    {
                        // Parsed as day/month/year under the el-GR culture; text in another
                        // layout, or with a time part, fails TryParseExact and raises the
                        // exception below instead of storing a wrong date.
                        DateTime dateParsed = DateTime.MinValue;

                        if (DateTime.TryParseExact(
                                ln.GetStringFieldValue("CustomPreExecDate"),
                                "dd/MM/yyyy",
                                CultureInfo.GetCultureInfo("el-GR"),
                                DateTimeStyles.None,
                                out dateParsed))
                            prescription.ExecutionDate = dateParsed;
                        else
                            throw new Exception("Η εισαγωγή απέτυχε. PrescriptionRepeat[" + ln.GetStringFieldValue("PrescriptionRepeat") + "] CustomPreExecDate problem " +
                                ln.GetStringFieldValue("CustomPreExecDate"));
                    }
                    else if ((TypeOfSync == "DeepSync" && ln.GetStringFieldValue("PrescriptionRepeat").Trim().ToUpper(CultureInfo.InvariantCulture) == "ΟΧΙ (ΑΠΛΗ)")
                        || (TypeOfSync == "ShallowSync" && prescription.Repetition.Title.Trim().ToUpper(CultureInfo.InvariantCulture) == "ΟΧΙ (ΑΠΛΗ)"))
                    {
                        // The "ΟΧΙ (ΑΠΛΗ)" repetition parses the date exactly like the multi-month
                        // branch; the two branches differ only in which repetition values they
                        // accept.
                        DateTime dateParsed = DateTime.MinValue;

                        if (DateTime.TryParseExact(
                                ln.GetStringFieldValue("CustomPreExecDate"),
                                "dd/MM/yyyy",
                                CultureInfo.GetCultureInfo("el-GR"),
                                DateTimeStyles.None,
                                out dateParsed))
                            prescription.ExecutionDate = dateParsed;
                        else
                            throw new Exception("Η εισαγωγή απέτυχε. PrescriptionRepeat[" + ln.GetStringFieldValue("PrescriptionRepeat") + "] CustomPreExecDate problem " +
                                ln.GetStringFieldValue("CustomPreExecDate"));
                    }
                    else
                        throw new Exception("Η εισαγωγή απέτυχε. PrescriptionRepeat[" + ln.GetStringFieldValue("PrescriptionRepeat") + "] does NOT match any known one.");
                }
            }
        }

        /// <summary>
        /// Returns the stored part of a three-month prescription that holds a PrescriptionMedicine
        /// with non-blank MedicineSearchedByDoctor. It returns null when the repetition is not the
        /// three-month lookup or when no part has such a medicine. context serves the prescription
        /// query and contextForLookUp serves only the repetition lookup.
        /// </summary>
        Prescription findPartOf3MonthToCopyFrom(IDataContext context, Prescription prescription, int medsNum, IDataContext contextForLookUp)
        {
            Prescription firstPartOfPrescriptionOf3MonthBoud = null;

            // The repetition is compared by lookup ID, so the text "3Μηνη" must match the title
            // under which the Repetition lookup is stored.
            if (prescription.RepetitionId == eDoctor.Common.Utils.GetOrCreateLookup(LookupType.Repetition, "3Μηνη", contextForLookUp).ID)
            {
                PrescriptionRepository precRepos = new PrescriptionRepository(context);
                // Parts are found by publication date, prescription number, medsNum and the
                // patient's AMKA, so prescription.Visit.Patient.PersonalDetail must be loaded.
                IList<Prescription> allPartsOfa3Month = precRepos.FetchAllPartsOfa3Month(prescription.PublicationDate, prescription.PrescriptionNumber, medsNum,
                    prescription.Visit.Patient.PersonalDetail.AMKA);

                // More than three parts for one key aborts, and the message lists the search
                // values so the extra rows can be traced in the database.
                if (allPartsOfa3Month.Count < 0 || allPartsOfa3Month.Count > 3)
                    throw new Exception("Η αναζήτηση στην βάση για τα 3 κομμάτια μιας 3μηνης επέστρεψε " + allPartsOfa3Month.Count + " αποτελέσματα." +
                        "Αναζήτηση με :[" + prescription.PublicationDate + "]" +
                                            "[" + prescription.PrescriptionNumber + "]" +
                                            "[" + prescription.Visit.Patient.PersonalDetail.AMKA + "]");

                // SelectMany flattens the medicines of all parts in query order, and the first
                // medicine with searched text wins; its owning Prescription is the part returned.
                // Example: if part one has only blank searched text and part two has one filled
                // in, part two is returned.
                PrescriptionMedicine precMed = allPartsOfa3Month.SelectMany(p => p.PrescriptionMedicines).Where(pre => pre.MedicineSearchedByDoctor.Trim() != "").FirstOrDefault();
                if (precMed != null)
                    firstPartOfPrescriptionOf3MonthBoud = precMed.Prescription;
            }

            return firstPartOfPrescriptionOf3MonthBoud;
        }

        /// <summary>
        /// Builds the stored-side footprints: each PrescriptionMedicine ID maps to the Quantity,
        /// Dose, Frequency and Days titles plus the raw ActiveSubstance, each part trimmed and
        /// joined with '|'. Two medicines with identical footprints both stay, because the key is
        /// the ID, and an empty collection yields an empty dictionary. Quantity, Dose, Frequency
        /// and Days must be loaded, since their Title is read.
        /// </summary>
        Dictionary<long, string> getDictOfUniqueFootPrints(Prescription prescription)
        {
            Dictionary<long, string> alreadyInDBPrescrMeds = new Dictionary<long, string>();
            if (prescription.PrescriptionMedicines.ToList().Count != 0)
            {
                foreach (var presmed in prescription.PrescriptionMedicines.ToList())
                {
                    string thisPrecMedDistinctText = presmed.Quantity.Title.Trim();
                    thisPrecMedDistinctText = thisPrecMedDistinctText + "|" + presmed.Dose.Title.Trim();
                    thisPrecMedDistinctText = thisPrecMedDistinctText + "|" + presmed.Frequency.Title.Trim();
                    thisPrecMedDistinctText = thisPrecMedDistinctText + "|" + presmed.Days.Title.Trim();
                    thisPrecMedDistinctText = thisPrecMedDistinctText + "|" + presmed.ActiveSubstance.Trim();
                    alreadyInDBPrescrMeds[presmed.ID] = thisPrecMedDistinctText;
                }
            }
            return alreadyInDBPrescrMeds;
        }
        /// <summary>
        /// Consumable counterpart: each ID maps to Quantity|DoseQuantity|DoseUnit.Title|Code,
        /// trimmed. By position these line up with the line's Quantity, DoseQuantity, Dose and
        /// Comment fields joined in _findUniqueFootPrintForConsumables, so the part order must stay
        /// the same on both sides.
        /// </summary>
        Dictionary<long, string> getDictOfUniqueFootPrintsForConsumables(Prescription prescription)
        {
            Dictionary<long, string> alreadyInDBPrescrMeds = new Dictionary<long, string>();
            if (prescription.PrescriptionConsumables.ToList().Count != 0)
            {
                foreach (var prescriptionConsumable in prescription.PrescriptionConsumables.ToList())
                {
                    string thisPrecMedDistinctText = prescriptionConsumable.Quantity.Trim();
                    thisPrecMedDistinctText = thisPrecMedDistinctText + "|" + prescriptionConsumable.DoseQuantity.Trim();
                    thisPrecMedDistinctText = thisPrecMedDistinctText + "|" + prescriptionConsumable.DoseUnit.Title.Trim();
                    thisPrecMedDistinctText = thisPrecMedDistinctText + "|" + prescriptionConsumable.Code.Trim();
                    alreadyInDBPrescrMeds[prescriptionConsumable.ID] = thisPrecMedDistinctText;
                }
            }
            return alreadyInDBPrescrMeds;
        }

        /// <summary>
        /// Resolves a parsed line to one stored PrescriptionMedicine, writes it into
        /// prescribedmedicine and returns its ID. If no footprint matches, or the matched ID is not
        /// in prescription.PrescriptionMedicines, the ref value stays as passed in. The method
        /// throws only when that value is null, so a caller passing a non-null medicine gets -1
        /// back with its object untouched.
        /// </summary>
        long findPreMedByUniqueFootPrint(ref PrescriptionMedicine prescribedmedicine, Prescription prescription, Dictionary<long, string> alreadyInDBPrescrMeds, Obvatia.Parsing.Model.Line ln)
        {
            long prescMedFound = _findUniqueFootPrint(alreadyInDBPrescrMeds, ln);
            if (prescMedFound != -1)
                prescribedmedicine = prescription.PrescriptionMedicines.Where(pm => pm.ID == prescMedFound)
                    .FirstOrDefault();

            // The footprint is rebuilt here only for the error message, in the same part order as
            // _findUniqueFootPrint.
            if (prescribedmedicine == null)
            {
                string prescMedsDistinctText = ln.GetStringFieldValue("Quantity").Trim();
                prescMedsDistinctText = prescMedsDistinctText + "|" + ln.GetStringFieldValue("Dose").Trim();
                prescMedsDistinctText = prescMedsDistinctText + "|" + ln.GetStringFieldValue("Frequency").Trim();
                prescMedsDistinctText = prescMedsDistinctText + "|" + ln.GetStringFieldValue("Days").Trim();
                prescMedsDistinctText = prescMedsDistinctText + "|" +
                        (
                        (ln.GetStringFieldValue("ActiveSubstance").Trim() != "&nbsp;") ? ln.GetStringFieldValue("ActiveSubstance").Trim() : ""
                        );

                // Every stored footprint is listed as [ID,footprint] and joined with '#', so the
                // message shows everything the line was compared against.
                string[] a = alreadyInDBPrescrMeds.Select(x => "[" + x.Key.ToString() + "," + x.Value + "]").ToArray();

                throw new Exception("Cannot match the prescription with prescrMedsDistinctText[" + prescMedsDistinctText + "] with one already in DB." +
                    "\n" + string.Join("#", a));
            }

            return prescMedFound;
        }

        /// <summary>
        /// Same flow as findPreMedByUniqueFootPrint, for consumables. It writes the matched
        /// PrescriptionConsumable into the ref argument and returns its ID. It throws with a dump
        /// of the stored footprints only when the ref value is still null, and returns -1 without
        /// throwing if a non-null consumable was passed in and nothing matched.
        /// </summary>
        long findPreConsumableByUniqueFootPrint(ref PrescriptionConsumable prescribedConsumable, Prescription prescription, Dictionary<long, string> alreadyInDBPrescrCons, Obvatia.Parsing.Model.Line ln)
        {
            long prescConsumableFound = _findUniqueFootPrintForConsumables(alreadyInDBPrescrCons, ln);
            if (prescConsumableFound != -1)
                prescribedConsumable = prescription.PrescriptionConsumables.Where(pm => pm.ID == prescConsumableFound)
                    .FirstOrDefault();

            if (prescribedConsumable == null)
            {
                string prescConsDistinctText = ln.GetStringFieldValue("Quantity").Trim();
                prescConsDistinctText = prescConsDistinctText + "|" + ln.GetStringFieldValue("DoseQuantity").Trim();
                prescConsDistinctText = prescConsDistinctText + "|" + ln.GetStringFieldValue("Dose").Trim();
                prescConsDistinctText = prescConsDistinctText + "|" + ln.GetStringFieldValue("Comment").Trim();

                string[] a = alreadyInDBPrescrCons.Select(x => "[" + x.Key.ToString() + "," + x.Value + "]").ToArray();

                throw new Exception("Cannot match the prescription with prescrConssDistinctText[" + prescConsDistinctText + "] with one already in DB." +
                    "\n" + string.Join("#", a));
            }

            return prescConsumableFound;
        }
        /// <summary>
        /// Exact match only: the line footprint Quantity|DoseQuantity|Dose|Comment must equal a
        /// stored value character for character. The first equal entry in dictionary enumeration
        /// order wins, -1 means no match, and an empty dictionary always yields -1.
        /// </summary>
        long _findUniqueFootPrintForConsumables(Dictionary<long, string> alreadyInDBPrescrMeds, Obvatia.Parsing.Model.Line ln)
        {
            string prescrMedsDistinctText = ln.GetStringFieldValue("Quantity").Trim();
            prescrMedsDistinctText = prescrMedsDistinctText + "|" + ln.GetStringFieldValue("DoseQuantity").Trim();
            prescrMedsDistinctText = prescrMedsDistinctText + "|" + ln.GetStringFieldValue("Dose").Trim();
            prescrMedsDistinctText = prescrMedsDistinctText + "|" + ln.GetStringFieldValue("Comment").Trim();

            long kvpKey = -1;
            foreach (KeyValuePair<long, string> kvp in alreadyInDBPrescrMeds)
            {
                if (kvp.Value == prescrMedsDistinctText)
                {
                    kvpKey = kvp.Key;
                    break;
                }
            }

            return kvpKey;
        }
        /// <summary>
        /// Matches a medicine line in two steps. Both sides are first compared after
        /// RemoveFromLastOccurrence("|"), and when exactly one stored footprint agrees its key is
        /// returned without comparing the full strings. When several agree, only a full-string
        /// match counts, and the first in enumeration order wins. No agreement, or several
        /// candidates with no full match, returns -1. Example: Quantity 1, Dose 2, Frequency 3,
        /// Days 30 and ActiveSubstance "&amp;nbsp;" give "1|2|3|30|".
        /// </summary>
        long _findUniqueFootPrint(Dictionary<long, string> alreadyInDBPrescrMeds, Obvatia.Parsing.Model.Line ln)
        {
            string prescrMedsDistinctText = ln.GetStringFieldValue("Quantity").Trim();
            prescrMedsDistinctText = prescrMedsDistinctText + "|" + ln.GetStringFieldValue("Dose").Trim();
            prescrMedsDistinctText = prescrMedsDistinctText + "|" + ln.GetStringFieldValue("Frequency").Trim();
            prescrMedsDistinctText = prescrMedsDistinctText + "|" + ln.GetStringFieldValue("Days").Trim();
            // "&nbsp;" in the ActiveSubstance field counts as empty. Stored footprints end with
            // the raw ActiveSubstance column, so both sides must use the same part order:
            // quantity|dose|frequency|days|active substance.
            prescrMedsDistinctText = prescrMedsDistinctText + "|" +
                    (
                    (ln.GetStringFieldValue("ActiveSubstance").Trim() != "&nbsp;") ? ln.GetStringFieldValue("ActiveSubstance").Trim() : ""
                    );

            long kvpKey = -1;
            // The count decides between the single-candidate shortcut and the full-string
            // tie-break below.
            int thisDistctDataCount = alreadyInDBPrescrMeds.Where(d => d.Value.RemoveFromLastOccurrence("|") ==
                               prescrMedsDistinctText.RemoveFromLastOccurrence("|")).Count();
            if (thisDistctDataCount == 1)
            {
                kvpKey =
                    alreadyInDBPrescrMeds.Where(d => d.Value.RemoveFromLastOccurrence("|") ==
                                prescrMedsDistinctText.RemoveFromLastOccurrence("|"))
                                .FirstOrDefault().Key;
            }
            else if (thisDistctDataCount > 1)
            {
                // Several stored medicines agree on the shortened text, so the full string, which
                // also carries the active substance, has to tell them apart.
                foreach (KeyValuePair<long, string> kvp in alreadyInDBPrescrMeds)
                {
                    if (kvp.Value == prescrMedsDistinctText)
                    {
                        kvpKey = kvp.Key;
                        break;
                    }
                }
            }

            return kvpKey;
        }
        #endregion

        /// <summary>
        /// Upserts one medicine from the master-data feed. It loads the medicine by the feed id, or
        /// creates it with that ID and CommercialName and adds it to medRepos, and then overwrites
        /// every other mapped field from medItem on each call. CommercialName is set only on
        /// creation. The two lists are owned by the caller and shared across items; new execution
        /// units and active substances are appended to them here, not saved.
        /// </summary>
        MDMedicine GetOrCreateMDMedicine(global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicines.PageItem medItem, MDMedicineRepository medRepos,
                                                List<MDExecutionUnit> MDExecutionUnitsList,
                                                List<MDActiveSubstance> MDActiveSubstancesList)
        {
            // This el-GR culture, with its decimal separator forced to '.', is the one passed to
            // every decimal converter below.
            CultureInfo cc = new CultureInfo("el-GR");
            cc.NumberFormat.NumberDecimalSeparator = ".";

            // The feed id is both the lookup key and the primary key of a newly created row.
            int medId = Utilities.Utils.ConvertStringToInt(medItem.id);
            MDMedicine NEW = medRepos.GetByMedicineId(medId);

            if (NEW == null)
            {
                NEW = new MDMedicine();
                NEW.ID = medId;
                NEW.CommercialName = medItem.commercialName;
                medRepos.Add(NEW);
            }

            //NEW.ID                                        ==              id - see above
            //NEW.CommercialName                            ==              commercialName - see above
            NEW.Eofcode = medItem.eofCode;
            NEW.Barcode = medItem.barcode;
            NEW.FormCode = medItem.formCode;
            NEW.InCirculation = Utilities.Utils.ConvertStringToBoolean(medItem.inCirculation);
            NEW.Content = medItem.content;
            NEW.PiecesPerPackage = Utilities.Utils.convertStringToDecimal(medItem.piecesPerPackage, cc);
            NEW.DosePerPackage = Utilities.Utils.convertStringToDecimal(medItem.dosePerPackage, cc);
            NEW.WholesalePrice = Utilities.Utils.convertStringToDecimal(medItem.wholesalePrice, cc);
            NEW.RetailPrice = Utilities.Utils.convertStringToDecimal(medItem.retailPrice, cc);
            NEW.RetailReducedPrice = Utilities.Utils.convertStringToDecimal(medItem.retailReducedPrice, cc);
            NEW.HospitalPrice = Utilities.Utils.convertStringToDecimal(medItem.hospitalPrice, cc);
            NEW.Withdrawn = Utilities.Utils.ConvertStringToBoolean(medItem.withdrawn);
            NEW.NonPrescriptable = Utilities.Utils.ConvertStringToBoolean(medItem.nonPrescriptable);
            NEW.HighCost = Utilities.Utils.ConvertStringToBoolean(medItem.highCost);
            NEW.ExecutedAtIka = Utilities.Utils.ConvertStringToBoolean(medItem.executedAtIka);
            NEW.Drug = Utilities.Utils.ConvertStringToBoolean(medItem.drug);
            NEW.DesensitizationVaccine = Utilities.Utils.ConvertStringToBoolean(medItem.desensitizationVaccine);
            NEW.HospitalMedicine = Utilities.Utils.ConvertStringToBoolean(medItem.hospitalMedicine);
            NEW.Ifet = Utilities.Utils.ConvertStringToBoolean(medItem.ifet);
            NEW.ATCCode = medItem.atcCode;
            NEW.SpecialAntibiotics = Utilities.Utils.ConvertStringToBoolean(medItem.specialAntibiotics);
            NEW.DoseUnit = medItem.doseUnit;
            NEW.PackageForm = medItem.packageForm;
            NEW.DailyDose = medItem.dailyDose;
            NEW.Producer = medItem.producer;
            NEW.MedicineType = medItem.medicineType;
            NEW.ReferencePrice = Utilities.Utils.convertStringToDecimal(medItem.referencePrice, cc);
            NEW.ReferenceReducedPrice = Utilities.Utils.convertStringToDecimal(medItem.referenceReducedPrice, cc);
            NEW.ParticipationPercentage = Utilities.Utils.ConvertStringToNullableDecimal(medItem.participationPercentage, cc);
            NEW.MedicineGroupID = Utilities.Utils.ConvertStringToNullableLong(medItem.medicineGroupId);
            NEW.DefaultPercentage = Utilities.Utils.ConvertStringToBoolean(medItem.defaultPercentage);
            NEW.NoInn = Utilities.Utils.ConvertStringToBoolean(medItem.noInn);
            NEW.NotAllowedInRepeated = Utilities.Utils.ConvertStringToBoolean(medItem.notAllowedInRepeated);
            NEW.isDeliverable = Utilities.Utils.ConvertStringToNullableBoolean(medItem.isDeliverable);
            NEW.medOpinionRequired = Utilities.Utils.ConvertStringToBoolean(medItem.medOpinionRequired);
            NEW.N3816 = Utilities.Utils.ConvertStringToBoolean(medItem.n3816);

            NEW.NotAllowedInRepeated = Utilities.Utils.ConvertStringToBoolean(medItem.notAllowedInRepeated);
            NEW.isDeliverable = Utilities.Utils.ConvertStringToNullableBoolean(medItem.isDeliverable);
            NEW.medOpinionRequired = Utilities.Utils.ConvertStringToBoolean(medItem.medOpinionRequired);

            // to ExecutionUnit
            long? executionUnitId = Utilities.Utils.ConvertStringToNullableLong(medItem.executionUnit.id);
            // medItem.executionUnit itself must be present; only its id may be empty. A unit whose
            // ID is not yet in the shared list is appended once, so later items with the same unit
            // find it there. ExecutionUnitID is assigned even when the id converts to null.
            if (executionUnitId != null && !MDExecutionUnitsList.Any(eu => eu.ID == (long)executionUnitId))
            {
                MDExecutionUnit executionUnitToDb = new MDExecutionUnit();
                executionUnitToDb.ID = (long)executionUnitId;
                executionUnitToDb.Title = medItem.executionUnit.name;
                MDExecutionUnitsList.Add(executionUnitToDb);
            }
            NEW.ExecutionUnitID = executionUnitId;
            // to ExecutionUnit

            NEW.GroupInfo = medItem.groupInfo;
            NEW.InClusterWithGeneric = Utilities.Utils.ConvertStringToBoolean(medItem.inClusterWithGeneric);
            NEW.ClusterCode = medItem.clusterCode;
            NEW.OnlyByProtocol = Utilities.Utils.ConvertStringToBoolean(medItem.onlyByProtocol);
            NEW.NotInPharCost = Utilities.Utils.ConvertStringToBoolean(medItem.notInPharCost);
            NEW.EopyyPreapproval = Utilities.Utils.ConvertStringToBoolean(medItem.eopyyPreapproval);
            NEW.ivf = Utilities.Utils.ConvertStringToBoolean(medItem.ivf);
            NEW.MedicineTypeAll = medItem.medicineTypeAll;
            NEW.InfoPopup = medItem.infoPopUp;
            NEW.Vaccine = Utilities.Utils.ConvertStringToNullableBoolean(medItem.vaccine.ToString());
            NEW.ContentInternal = medItem.contentInternal;
            NEW.IsConsumable = Utilities.Utils.ConvertStringToBoolean(medItem.isConsumable);
            NEW.IsFluantiviral = Utilities.Utils.ConvertStringToBoolean(medItem.isFluantiviral);
            NEW.UninsuredAllowed = Utilities.Utils.ConvertStringToBoolean(medItem.uninsuredAllowed);

            DateTime parsedItemUpdateDate;
            // A missing or malformed updateDate leaves UpdateDate null. insertDate goes through
            // ParseExact, so a bad value throws FormatException and aborts this medicine. Both
            // expect the year-month-day hour:minute:second layout.
            NEW.UpdateDate = DateTime.TryParseExact(medItem.updateDate, "yyyy-MM-dd HH:mm:ss", cc,
                       DateTimeStyles.None, out parsedItemUpdateDate)
                       ? (DateTime?)parsedItemUpdateDate : null;
            NEW.InsertDate = DateTime.ParseExact(medItem.insertDate, "yyyy-MM-dd HH:mm:ss",
                                CultureInfo.GetCultureInfo("el-GR"),
                                DateTimeStyles.None);
            NEW.TypeOException = Utilities.Utils.ConvertStringToBoolean(medItem.typeOException);

            NEW.DefaultDosageRequired = Utilities.Utils.ConvertStringToNullableBoolean(medItem.defaultDosageRequired);
            NEW.DefaultDoseDaysNo = Utilities.Utils.ConvertStringToNullableLong(medItem.defaultDoseDaysNo);
            // A null defaultMedicineFrequency object gives a null frequency ID instead of a
            // dereference.
            NEW.DefaultMedicineFrequencyID = medItem.defaultMedicineFrequency == null ? (long?)null : Utilities.Utils.ConvertStringToNullableLong(medItem.defaultMedicineFrequency.id);
            NEW.DefaultDoseUnitNo = Utilities.Utils.ConvertStringToNullableDecimal(medItem.defaultDoseUnitNo, cc);
            NEW.DefaultQuantityPrescribed = Utilities.Utils.ConvertStringToNullableLong(medItem.defaultQuantityPrescribed);
            NEW.ValUnderdoseThres = Utilities.Utils.ConvertStringToNullableDecimal(medItem.valUnderdoseThres, cc);
            NEW.ValOverdoseThres = Utilities.Utils.ConvertStringToNullableDecimal(medItem.valOverdoseThres, cc);
            NEW.UnderdoseMessageType = medItem.underdoseMessageType;
            NEW.OverdoseMessageType = medItem.overdoseMessageType;
            NEW.LimitedExecution = Utilities.Utils.ConvertStringToNullableBoolean(medItem.limitedExecution);
            NEW.LimitedExecutionUnitID = Utilities.Utils.ConvertStringToNullableLong(medItem.limitedExecutionUnitId);
            NEW.OnlyByProtocolAgeLimit = medItem.onlyByProtocolAgeLimit;
            NEW.DrugCategoryID = Utilities.Utils.ConvertStringToNullableLong(medItem.drugCategoryId);
            NEW.EPresEnabled = Utilities.Utils.ConvertStringToNullableBoolean(medItem.ePresEnabled);
            NEW.IsAntibiotic = Utilities.Utils.ConvertStringToNullableBoolean(medItem.isAntibiotic);

            // The first pass only builds the medicine-to-substance links for this medicine; the
            // second pass below registers the substances themselves in the shared list.
            List<MDMedicineActiveSubstance> mdMedicineActiveSubstancesList = new List<MDMedicineActiveSubstance>();
            foreach (global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicines.PageItemActiveSubstance actSubstance in medItem.activeSubstances)
            {
                MDMedicineActiveSubstance medActSubToDb = new MDMedicineActiveSubstance
                {
                    MedicineID = Utilities.Utils.ConvertStringToInt(medItem.id),
                    ActiveSubstanceID = Utilities.Utils.ConvertStringToInt(actSubstance.activeSubstance.id),
                    MainActiveSubstance = Utilities.Utils.ConvertStringToBoolean(actSubstance.mainActiveSubstance)
                };
                mdMedicineActiveSubstancesList.Add(medActSubToDb);
            }

            #region for each Active Substance
            foreach (global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicines.PageItemActiveSubstance actSubstance in medItem.activeSubstances)
            {
                // to active substance
                bool isInActSubsAlreadyInDB = false;
                // IDs are compared as text, so the stored ID's ToString must equal the feed id
                // text exactly for the substance to count as known.
                foreach (MDActiveSubstance doNotTouch in MDActiveSubstancesList)
                {
                    if (doNotTouch.ID.ToString().Equals(actSubstance.activeSubstance.id.ToString()))
                    {
                        isInActSubsAlreadyInDB = true;
                        break;
                    }
                }

                if (!isInActSubsAlreadyInDB)
                {
                    MDActiveSubstance activesubstanceToDb = new MDActiveSubstance();
                    activesubstanceToDb.ID = Utilities.Utils.ConvertStringToInt(actSubstance.activeSubstance.id);
                    activesubstanceToDb.Code = actSubstance.activeSubstance.code;
                    activesubstanceToDb.Description = actSubstance.activeSubstance.description;
                    MDActiveSubstancesList.Add(activesubstanceToDb);
                }
            }
            // A null collection takes the new link list as it is. Otherwise links are merged by
            // MedicineID and ActiveSubstanceID: existing pairs only get MainActiveSubstance
            // updated and new pairs are added. Stored links that are absent from the feed are
            // kept.
            if (NEW.MDMedicineActiveSubstances == null)
            {
                NEW.MDMedicineActiveSubstances = mdMedicineActiveSubstancesList;
            }
            else
            {
                foreach (MDMedicineActiveSubstance mdMedicineActiveSubstance in mdMedicineActiveSubstancesList)
                {
                    bool isMedicineAndActSubstanceAlreadyInDB = false;
                    foreach (MDMedicineActiveSubstance locMdMedicineActiveSubstance in NEW.MDMedicineActiveSubstances)
                    {
                        if (locMdMedicineActiveSubstance.MedicineID == mdMedicineActiveSubstance.MedicineID &&
                            locMdMedicineActiveSubstance.ActiveSubstanceID == mdMedicineActiveSubstance.ActiveSubstanceID)
                        {
                            isMedicineAndActSubstanceAlreadyInDB = true;
                            locMdMedicineActiveSubstance.MainActiveSubstance = mdMedicineActiveSubstance.MainActiveSubstance;
                        }
                    }

                    if (!isMedicineAndActSubstanceAlreadyInDB)
                    {
                        NEW.MDMedicineActiveSubstances.Add(mdMedicineActiveSubstance);
                    }
                }
            }

            #endregion for each Active Substance

            return NEW;
        }

        /// <summary>
        /// Upserts one medicine–disease link by its feed id, creating it and adding it to the
        /// repository when missing, then overwrites MedicineID, DiseaseID and
        /// ParticipationPercentageID. The referenced disease is appended to the caller's
        /// currentDiseases list when no entry with that ID exists, so passing the same list for
        /// every item lets later items find it there.
        /// </summary>
        void CreateOrUpadte_MDMedicineDiseaseAndMDDisease(PageItem medDiseaseItem, MDMedicineDiseaseRepository medicineToDiseasesRepo,
                                                IList<MDDisease> currentDiseases)
        {
            int medDiseaseId = Utilities.Utils.ConvertStringToInt(medDiseaseItem.id);
            MDMedicineDisease existingMedDisease = medicineToDiseasesRepo.GetByMedicineDiseaseID(medDiseaseId);
            if (existingMedDisease == null)
            {
                existingMedDisease = new MDMedicineDisease();
                existingMedDisease.ID = medDiseaseId;
                medicineToDiseasesRepo.Add(existingMedDisease);
            }
            existingMedDisease.MedicineID = Utilities.Utils.ConvertStringToInt(medDiseaseItem.medicineId);
            existingMedDisease.DiseaseID = Utilities.Utils.ConvertStringToInt(medDiseaseItem.disease.id);
            existingMedDisease.ParticipationPercentageID = Utilities.Utils.ConvertStringToInt(medDiseaseItem.participationPercent.id);

            // το disease δεν υπάρχει γίνεται τώρα copy στο σετάρισμα
            MDDisease existingMdDisease = currentDiseases.Where(x => x.ID == existingMedDisease.DiseaseID).FirstOrDefault();
            // A new disease gets only ID and Name from the feed; an existing entry is left
            // unchanged, even if the feed name differs.
            if (existingMdDisease == null)
            {
                MDDisease MDDiseaseToCreate = new MDDisease();
                MDDiseaseToCreate.ID = existingMedDisease.DiseaseID;
                MDDiseaseToCreate.Name = medDiseaseItem.disease.name;
                currentDiseases.Add(MDDiseaseToCreate);
            }
        }
    }
}
