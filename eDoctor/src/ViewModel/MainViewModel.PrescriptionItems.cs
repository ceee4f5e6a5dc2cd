/*
 * Turns one prescription's parsed rows into Prescription, PrescriptionMedicine and
 * PrescriptionConsumable entities. GetOrCreatePrescription finds the prescription on the visit by
 * number, or builds a new one and adds a diagnosis for it. GetOrCreateMedicines and
 * GetOrCreateConsumables read two virtual files from the FilesEquivalentBean: the first
 * "<number>_meds_h" entry, which is passed to the parser with every row, and the "<number>_meds"
 * rows. Each item method makes three passes over those rows: it validates every row, chooses an
 * action by matching rows against footprints of the items already stored, and then creates or
 * updates one item per row. Item entities are changed through context, while lookups are resolved
 * or created through contextForLookUp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using eDoctor.Repositories;
using System.Globalization;
using eDoctor.Model;
using Obvatia.Parsing;
using Telerik.Windows.Controls;
using Utilities;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using Telerik.Windows.Documents.FormatProviders.Html;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using eDoctor.Common;
using System.Timers;
using Postman;
using PdfSharp;
using Microsoft.Win32;
using Telerik.Windows;
using Utilities.Common;
using Utilities.Common.Beans;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {  

        /// <summary>
        /// Validates and stores the consumable rows of a prescription, in the same three passes as
        /// GetOrCreateMedicines. Any exception thrown inside is rethrown wrapped in a new Exception
        /// that names "&lt;number&gt;.txt" and keeps the original as InnerException. Validation
        /// finishes for every row before anything is deleted or created, so a bad row aborts the
        /// import with the stored consumables untouched.
        /// </summary>
        private void GetOrCreateConsumables(Obvatia.Parsing.Model.Line preln, FilesEquivalentBean dataFromSite, IDataContext context, Prescription prescription, IDataContext contextForLookUp)
        {
            try
            {
                // First() throws if the virtual file has no entries, and the outer catch then
                // wraps that exception. The string is passed as the third argument of every
                // ParseLine call below.
                var _meds = dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds_h").First();
                if (_meds.Trim() == "")
                {
                    throw new Exception("To αρχείο: " + prescription.PrescriptionNumber + "_meds_h.txt δεν έχει δεδομένα.");
                }

               
                if (dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds").Count() == 0)
                {
                    throw new Exception("To αρχείο: " + prescription.PrescriptionNumber + "_meds.txt δεν έχει δεδομένα.");
                }

                // This snapshot is taken before any deletion. Its count and keys drive the choice
                // of action and, in the append case, which stored row each incoming row updates.
                Dictionary<long, string> dictUniqueFootPrintsForConsumable = getDictOfUniqueFootPrintsForConsumables(prescription);

                // The row list is fetched again here and again on every later pass, rather than
                // being kept in a variable.
                int numOfConsumablesInPresc = dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds").Count();
              
                // Only 1 to 100 rows are accepted. Zero cannot reach this point because of the
                // earlier check, so in practice only counts above 100 fail here.
                if (numOfConsumablesInPresc <= 0 || numOfConsumablesInPresc > 100)
                {
                    throw new Exception("Η εισαγωγή απέτυχε. Τα αναλώσιμα στη συνταγή είναι " + numOfConsumablesInPresc);
                }

                foreach (string medrow in dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds"))
                {
                    Obvatia.Parsing.Model.Line medln;
                    medln = Obvatia.Parsing.Parser.ParseLine(medrow, "MedicinesFromFile", _meds);

                    // Decimal halves and quarters are rewritten as fractions, using either a comma
                    // or a dot as the separator. For example, "0,25" becomes "1/4". For "2,5", the
                    // first replacements change nothing, and then the loop at whole = 2 turns it
                    // into "2 1/2".
                    string doseQuantity = medln.GetStringFieldValue("DoseQuantity").Replace("0,25", "1/4").Replace("0.25", "1/4").Replace("0,5", "1/2").Replace("0.5", "1/2");
                    for (int whole = 1; whole <= 9; whole++)
                    {
                        doseQuantity = doseQuantity.Replace(whole + ",5", whole + " 1/2").Replace(whole + ".5", whole + " 1/2");
                    }
                    // The rewritten value is written back into the parsed line. The numeric check
                    // below and the DoseQuantity assignment in the last pass read it from there,
                    // but the last pass parses the row again, so it reads the raw value.
                    medln.SetStringFieldValue("DoseQuantity", doseQuantity);

                    string quantity = medln.GetStringFieldValue("Quantity").Trim();
                    // "&nbsp;" is treated as empty because the parsed rows can carry that entity
                    // in place of a blank cell.
                    if (quantity == "" || quantity == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Quantity is empty");
                    }

                    // The "Comment" field holds the consumable code. Later it is matched against
                    // the web service supply types and stored in pmed.Code.
                    string code = medln.GetStringFieldValue("Comment").Trim();
                    if (code == "" || code == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Consumable Code is empty");
                    }

                    string participation = medln.GetStringFieldValue("Participation").Trim().Replace("%", "");
                    if (participation == "" || participation == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Participation is empty");
                    }

                    // The numeric checks read the untrimmed field values. For DoseQuantity, spaces
                    // and slashes are stripped first so that fractions pass the check: "2 1/2"
                    // becomes "212". The message mentions Days, but this method does not check
                    // Days.
                    if (!Utilities.Utils.IsNumeric(medln.GetStringFieldValue("Quantity"))
                        || !Utilities.Utils.IsNumeric(medln.GetStringFieldValue("ResidualQuantity"))
                        || !Utilities.Utils.IsNumeric(medln.GetStringFieldValue("DoseQuantity").Replace(" ", "").Replace("/", ""))
                        || !Utilities.Utils.IsNumeric(participation))
                    {
                        throw new Exception("Η εισαγωγή απέτυχε.Quantity, ResidualQuantity, DoseQuantity, Days, or Participation Is not Numeric.");
                    }

                    // A retail price is required only when Quantity and ResidualQuantity differ as
                    // plain strings. A blank price also covers a lone "€" sign, because the sign
                    // is removed before the check.
                    if (medln.GetStringFieldValue("Quantity") != medln.GetStringFieldValue("ResidualQuantity") && medln.GetStringFieldValue("RetailPrice").Replace("€", "").Trim() == "")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Για κάποιο αναλώσιμο ο ασθενής έχει πάρει έστω και ένα πακέτο και η Λιανική τιμή είναι άδεια.");
                    }
                }

                // The action is chosen as follows. If nothing is stored, every row is inserted. If
                // the stored and incoming counts differ, or the process is RETRIEVE_PRESCRIPTION,
                // the stored items are replaced. Otherwise the stored items are appended to, or
                // updated, only when every row matches a stored footprint.
                GET_OR_CREATE_MED_ACTION ACTION = GET_OR_CREATE_MED_ACTION.NONE;
                if (dictUniqueFootPrintsForConsumable.Count() == 0)
                {
                    ACTION = GET_OR_CREATE_MED_ACTION.INSERT_NEW_PREMEDS;
                }
                else if (dictUniqueFootPrintsForConsumable.Count() != numOfConsumablesInPresc)
                {
                    ACTION = GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS;
                }
                else if (dataFromSite.c_processName == FEBSource.RETRIEVE_PRESCRIPTION)
                {
                    ACTION = GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS;
                }
                else
                {
                    // The matching runs on a copy, and each matched key is removed from it. As a
                    // result two identical rows must match two different stored footprints, and
                    // the original dictionary is kept for the final pass. A returned key of -1
                    // means no match, and it ends the search.
                    Dictionary<long, string> dictUniqueFootPrintsForConsumableInLoop = new Dictionary<long, string>(dictUniqueFootPrintsForConsumable);
                    bool exists = true;
                 
                    foreach (string medrow in dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds"))
                    {
                        Obvatia.Parsing.Model.Line medln;
                        medln = Obvatia.Parsing.Parser.ParseLine(medrow, "MedicinesFromFile", _meds);
                        
                        long foundKey = _findUniqueFootPrintForConsumables(dictUniqueFootPrintsForConsumableInLoop, medln);
                        if (foundKey == -1)
                        {
                            exists = false;
                            break;
                        }
                        else
                        {
                            dictUniqueFootPrintsForConsumableInLoop.Remove(foundKey);
                        }
                    }
                    if (exists)
                    {
                        ACTION = GET_OR_CREATE_MED_ACTION.APPEND_TO_OLD_PREMEDS;
                    }
                    else
                    {
                        ACTION = GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS;
                    }
                }



                // The patient's AMKA must equal the AMKA on the prescription line before any
                // stored consumables are deleted. A mismatch throws before the first DeleteObject
                // call.
                if (ACTION == GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS)
                {

                    if (prescription.Visit.Patient.PersonalDetail.AMKA != preln.GetStringFieldValue("AMKA"))
                    {
                        throw new Exception("Trying to match a prescription of a different patient." + prescription.Visit.Patient.PersonalDetail.AMKA + "!=" + preln.GetStringFieldValue("AMKA"));
                    }
                    // ToList takes a snapshot, so the loop does not enumerate the collection that
                    // DeleteObject may change.
                    foreach (PrescriptionConsumable preC in prescription.PrescriptionConsumables.ToList())
                    {
                        context.PrescriptionConsumables.DeleteObject(preC);
                    }
                }

                
                // This holds the first Medicine met in this call whose Barcode is empty. It is
                // passed to every later GetOrCreateMedicine call in the loop.
                Medicine empty = null;

                foreach (string medrow in dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds"))
                {
                    Obvatia.Parsing.Model.Line medln;
                    
                    medln = Obvatia.Parsing.Parser.ParseLine(medrow, "MedicinesFromFile", _meds);



                    PrescriptionConsumable pmed = null;

                    // New items get MedicinePrescribedByDoctor from the supply type whose code
                    // equals the row's Comment. If several types match, the last one wins. If none
                    // matches, the property is left unset.
                    if (ACTION == GET_OR_CREATE_MED_ACTION.INSERT_NEW_PREMEDS || ACTION == GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS)
                    {
                        pmed = new PrescriptionConsumable();
                    
                        

                        // The consumable types are fetched from the AlvarelWS service once for
                        // every row that creates a new item.
                        var consumablesTypes = Postman.AlvarelWS.getConsumablesTypes();


                        foreach (var supplyType in consumablesTypes)
                        {
                            if (supplyType.code == medln.GetStringFieldValue("Comment"))
                            {
                                pmed.MedicinePrescribedByDoctor = supplyType.description;
                            }
                        }

                        
                    }
                    else if (ACTION == GET_OR_CREATE_MED_ACTION.APPEND_TO_OLD_PREMEDS)
                    {

                        // pmed is passed by ref and is read right after this call, so the call
                        // must leave it pointing at the stored item. The matched key is then
                        // removed from the original dictionary, so a later identical row cannot
                        // claim the same stored item.
                        long foundKey = findPreConsumableByUniqueFootPrint(ref pmed, prescription, dictUniqueFootPrintsForConsumable, medln);
                        dictUniqueFootPrintsForConsumable.Remove(foundKey);

                    }
                    else
                    {
                        // This branch is reached only if ACTION is still NONE. The decision code
                        // above always assigns one of the other three actions.
                        throw new Exception("GET_OR_CREATE_MED_ACTION=" + ACTION.ToString());
                    }


                    pmed.Medicine = GetOrCreateMedicine(medln, context, empty);
                    // An empty Barcode is compared to "" only. The first Medicine that matches is
                    // remembered once and never replaced.
                    if (pmed.Medicine.Barcode == "" && empty == null)
                    {
                        empty = pmed.Medicine;
                    }
                    


                    pmed.Code = medln.GetStringFieldValue("Comment");

                    pmed.Quantity = medln.GetStringFieldValue("Quantity");
                    pmed.ResidualQuantity = medln.GetStringFieldValue("ResidualQuantity");
                    // The measurement unit is stored as the ID of a ConsumableMeasurementUnit
                    // lookup for the "Dose" text. The lookup is created through contextForLookUp
                    // if it does not exist.
                    pmed.DoseUnitId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.ConsumableMeasurementUnit, medln.GetStringFieldValue("Dose"), contextForLookUp).ID;


                  
                    pmed.DoseQuantity = medln.GetStringFieldValue("DoseQuantity");

                    // Participation is stored as text with the "%" removed, and it is not
                    // converted to a number.
                    pmed.Participation = medln.GetStringFieldValue("Participation").Trim().Replace("%", "");
                    


                    // A fresh el-GR culture is built on every row, with a dot as the group
                    // separator and a comma as the decimal separator for both numbers and
                    // currency. Both prices are parsed with it.
                    CultureInfo tmpCultureInfo = new CultureInfo("el-GR");
                    tmpCultureInfo.NumberFormat.CurrencyGroupSeparator = ".";
                    tmpCultureInfo.NumberFormat.NumberGroupSeparator = ".";
                    tmpCultureInfo.NumberFormat.CurrencyDecimalSeparator = ",";
                    tmpCultureInfo.NumberFormat.NumberDecimalSeparator = ",";

                



                    pmed.RetailPrice = Utilities.Utils.convertStringToDecimal(medln.GetStringFieldValue("RetailPrice"), tmpCultureInfo);
                    pmed.ParticipationPrice = Utilities.Utils.convertStringToDecimal(medln.GetStringFieldValue("PatientParticipation"), tmpCultureInfo);


                    // The item is added to the prescription's collection in every branch,
                    // including the append branch, where pmed came from the stored items.
                    prescription.PrescriptionConsumables.Add(pmed);

                    
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Πρόβλημα με το αρχείο: " + prescription.PrescriptionNumber + ".txt", ex);
            }
        }

        /// <summary>
        /// Validates and stores the medicine rows of a prescription. It uses the same header check,
        /// 1-to-100 row limit, footprint matching, AMKA check and wrapping of exceptions as
        /// GetOrCreateConsumables. It differs in its stricter row validation, in how the prescribed
        /// name is chosen, and in storing most fields as lookup IDs.
        /// </summary>
        private void GetOrCreateMedicines(Obvatia.Parsing.Model.Line preln, FilesEquivalentBean dataFromSite, IDataContext context, Prescription prescription, IDataContext contextForLookUp)
        {

            try
            {
               
                var _meds = dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds_h").First();
                if (_meds.Trim() == "")
                {
                    throw new Exception("To αρχείο: " + prescription.PrescriptionNumber + "_meds_h.txt δεν έχει δεδομένα.");
                }

                if (dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds").Count() == 0)
                {
                    throw new Exception("To αρχείο: " + prescription.PrescriptionNumber + "_meds.txt δεν έχει δεδομένα.");
                }
                // The footprints of the stored PrescriptionMedicines come from
                // getDictOfUniqueFootPrints. The consumables path uses its own variant of that
                // method.
                Dictionary<long, string> dictUniqueFootPrints = getDictOfUniqueFootPrints(prescription);
                int numOfMedsInPresc = dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds").Count();
                if (numOfMedsInPresc <= 0 || numOfMedsInPresc > 100)
                {
                    throw new Exception("Η εισαγωγή απέτυχε. Τα φάρμακα στη συνταγή είναι " + numOfMedsInPresc);
                }

                // Rows on a prescription whose PublicationDate falls on or after this cutoff must
                // carry an ActiveSubstance. Older prescriptions may leave it empty.
                DateTime activeSubstanceRequiredFrom = new DateTime(2013, 1, 1);

                foreach (string medrow in dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds"))
                {
                    Obvatia.Parsing.Model.Line medln;
                    medln = Obvatia.Parsing.Parser.ParseLine(medrow, "MedicinesFromFile", _meds);

                    // This is the same rewrite as for consumables. For example, "0.5" becomes
                    // "1/2", and "3.5" becomes "3 1/2" when the loop reaches whole = 3.
                    string doseQuantity = medln.GetStringFieldValue("DoseQuantity").Replace("0,25", "1/4").Replace("0.25", "1/4").Replace("0,5", "1/2").Replace("0.5", "1/2");
                    for (int whole = 1; whole <= 9; whole++)
                    {
                        doseQuantity = doseQuantity.Replace(whole + ",5", whole + " 1/2").Replace(whole + ".5", whole + " 1/2");
                    }
                    medln.SetStringFieldValue("DoseQuantity", doseQuantity);

                    string quantity = medln.GetStringFieldValue("Quantity").Trim();
                    if (quantity == "" || quantity == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Quantity is empty");
                    }

                    string dose = medln.GetStringFieldValue("Dose").Trim();
                    if (dose == "" || dose == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Dose is empty");
                    }

                    string frequency = medln.GetStringFieldValue("Frequency").Trim();
                    if (frequency == "" || frequency == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Frequency is empty");
                    }

                    string days = medln.GetStringFieldValue("Days").Trim();
                    if (days == "" || days == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Days is empty");
                    }

                    string activeSubstance = medln.GetStringFieldValue("ActiveSubstance").Trim();
                    // This check reads prescription.PublicationDate, so the prescription passed in
                    // must already have its date set. Both sides are compared by date only.
                    if ((activeSubstance == "" || activeSubstance == "&nbsp;") && prescription.PublicationDate.Date >= activeSubstanceRequiredFrom.Date)
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. ActiveSubstance cannot be empty after " + activeSubstanceRequiredFrom.ToString("dd/MM/yyyy"));
                    }

                    string treatmentProtocol = medln.GetStringFieldValue("TreatmentProtocol").Trim();
                    if (treatmentProtocol == "" || treatmentProtocol == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. TreatmentProtocol is empty");
                    }

                    string participation = medln.GetStringFieldValue("Participation").Trim().Replace("%", "");
                    if (participation == "" || participation == "&nbsp;")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Participation is empty");
                    }

                    // Days must be numeric here. Any dots are removed from Participation before
                    // its check, so a value such as "1.5" is tested as "15". DoseQuantity has its
                    // spaces and slashes removed, as in the consumables path.
                    if (!Utilities.Utils.IsNumeric(medln.GetStringFieldValue("Quantity"))
                        || !Utilities.Utils.IsNumeric(medln.GetStringFieldValue("ResidualQuantity"))
                        || !Utilities.Utils.IsNumeric(medln.GetStringFieldValue("DoseQuantity").Replace(" ", "").Replace("/", ""))
                        || !Utilities.Utils.IsNumeric(medln.GetStringFieldValue("Days"))
                        || !Utilities.Utils.IsNumeric(participation.Replace(".", "")))
                    {
                        throw new Exception("Η εισαγωγή απέτυχε.Quantity, ResidualQuantity, DoseQuantity, Days, or Participation Is not Numeric.");
                    }

                    // At least one dispensed package means Quantity and ResidualQuantity differ as
                    // strings. In that case a non-blank retail price, apart from a "€" sign, is
                    // required.
                    if (medln.GetStringFieldValue("Quantity") != medln.GetStringFieldValue("ResidualQuantity") && medln.GetStringFieldValue("RetailPrice").Replace("€", "").Trim() == "")
                    {
                        throw new Exception("Η εισαγωγή απέτυχε. Για κάποιο φάρμακο ο ασθενής έχει πάρει έστω και ένα πακέτο και η Λιανική τιμή είναι άδεια.");
                    }
                }

                // The action is chosen by the same rules as for consumables: insert when nothing
                // is stored, replace when the counts differ or the process is
                // RETRIEVE_PRESCRIPTION, and append only when every row matches a distinct stored
                // footprint.
                GET_OR_CREATE_MED_ACTION ACTION = GET_OR_CREATE_MED_ACTION.NONE;
                if (dictUniqueFootPrints.Count() == 0)
                {
                    ACTION = GET_OR_CREATE_MED_ACTION.INSERT_NEW_PREMEDS;
                }
                else if (dictUniqueFootPrints.Count() != numOfMedsInPresc)
                {
                    ACTION = GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS;
                }
                else if (dataFromSite.c_processName == FEBSource.RETRIEVE_PRESCRIPTION)
                {
                    ACTION = GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS;
                }
                else
                {
                    // The copy lets each stored footprint be consumed by one row at most, while
                    // dictUniqueFootPrints stays whole for the update pass.
                    Dictionary<long, string> dictUniqueFootPrintsInLoop = new Dictionary<long, string>(dictUniqueFootPrints);

                    bool exists = true;
                    
                    foreach (string medrow in dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds") )
                    {
                        Obvatia.Parsing.Model.Line medln;



                        medln = Obvatia.Parsing.Parser.ParseLine(medrow, "MedicinesFromFile", _meds);

                        long foundKey = _findUniqueFootPrint(dictUniqueFootPrintsInLoop, medln);
                        if (foundKey == -1)
                        {
                            exists = false;
                            break;
                        }
                        else
                        {
                            dictUniqueFootPrintsInLoop.Remove(foundKey);
                        }
                    }
                    if (exists)
                    {
                        ACTION = GET_OR_CREATE_MED_ACTION.APPEND_TO_OLD_PREMEDS;

                    }
                    else
                    {
                        ACTION = GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS;
                    }
                }

                if (ACTION == GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS)
                {

                    // The deletion of stored medicines is guarded by the AMKA comparison. Nothing
                    // is deleted when the incoming line belongs to another patient.
                    if (prescription.Visit.Patient.PersonalDetail.AMKA != preln.GetStringFieldValue("AMKA"))
                    {
                        throw new Exception("Trying to match a prescription of a different patient." + prescription.Visit.Patient.PersonalDetail.AMKA + "!=" + preln.GetStringFieldValue("AMKA"));
                    }
                    // A snapshot is taken with ToList, so the deletions do not change the sequence
                    // being enumerated.
                    foreach (PrescriptionMedicine preM in prescription.PrescriptionMedicines.ToList())
                    {
                        context.PrescriptionMedicines.DeleteObject(preM);
                    }
                }




                Medicine empty = null;

                foreach (string medrow in dataFromSite.retrieveVirtualFileDataByName<string>(prescription.PrescriptionNumber + "_meds"))
                {
                    Obvatia.Parsing.Model.Line medln;
               
                    medln = Obvatia.Parsing.Parser.ParseLine(medrow, "MedicinesFromFile", _meds);


                    PrescriptionMedicine pmed = null;


                    if (ACTION == GET_OR_CREATE_MED_ACTION.INSERT_NEW_PREMEDS || ACTION == GET_OR_CREATE_MED_ACTION.DELETE_OLD_PREMEDS_INSERT_NEW_PREMEDS)
                    {
                        pmed = new PrescriptionMedicine();
                        // The prescription status is compared after Trim and invariant ToUpper.
                        // When it equals this one value, the prescribed name is taken from
                        // MedDescription. Any other status takes it from Comment.
                        if (preln.GetStringFieldValue("PrescriptionStatus").Trim().ToUpper(CultureInfo.InvariantCulture) == "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ")
                        {
                            pmed.MedicinePrescribedByDoctor = medln.GetStringFieldValue("MedDescription");
                            
                        }
                        else
                        {
                            pmed.MedicinePrescribedByDoctor = medln.GetStringFieldValue("Comment");
                        }
                        
                        pmed.MedicineSearchedByDoctor = medln.GetStringFieldValue("MedicineSearchedByDoctor");


                       

                    }
                    else if (ACTION == GET_OR_CREATE_MED_ACTION.APPEND_TO_OLD_PREMEDS)
                    {

                        // pmed is filled through ref with the stored item matched by footprint.
                        // Removing the key keeps duplicate rows mapped to different stored items.
                        long foundKey = findPreMedByUniqueFootPrint(ref pmed, prescription, dictUniqueFootPrints, medln);
                        dictUniqueFootPrints.Remove(foundKey);
                    }
                    else
                    {
                        throw new Exception("GET_OR_CREATE_MED_ACTION=" + ACTION.ToString());
                    }

                    // The first Medicine with an empty Barcode is kept and handed to the remaining
                    // GetOrCreateMedicine calls in this loop.
                    pmed.Medicine = GetOrCreateMedicine(medln, context, empty);
                    if (pmed.Medicine.Barcode == "" && empty == null)
                    {
                        empty = pmed.Medicine;
                    }

                    


                    // "&nbsp;" is stored as an empty string, and any other value is stored
                    // trimmed.
                    pmed.ActiveSubstance = medln.GetStringFieldValue("ActiveSubstance").Trim() != "&nbsp;" ? medln.GetStringFieldValue("ActiveSubstance").Trim() : "";
                    // The Quantity text is stored as the ID of a MedicineForm lookup, while
                    // ResidualQuantity below is stored as plain text.
                    pmed.QuantityId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.MedicineForm, medln.GetStringFieldValue("Quantity"), contextForLookUp).ID;

                    pmed.ResidualQuantity = medln.GetStringFieldValue("ResidualQuantity");
                    pmed.DoseId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.MedicineDefaultMeasurementUnit, medln.GetStringFieldValue("Dose"), contextForLookUp).ID;
                   



                    // DoseQuantity is looked up after the parse in this pass, so the lookup uses
                    // the raw field text rather than the fraction rewrite made during validation.
                    pmed.DoseQuantityId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.MedicineDose, medln.GetStringFieldValue("DoseQuantity"), contextForLookUp).ID;

                    pmed.FrequencyId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.MedicineFrequency, medln.GetStringFieldValue("Frequency"), contextForLookUp).ID;
                    pmed.DaysId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.MedicineDays, medln.GetStringFieldValue("Days"), contextForLookUp).ID;

                    // Participation is stored as a PatientMedicinePricing lookup ID for the
                    // trimmed value with "%" removed. For example, "25%" becomes the lookup "25".
                    pmed.ParticipationId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.PatientMedicinePricing, medln.GetStringFieldValue("Participation").Trim().Replace("%", ""), contextForLookUp).ID;

                    


                    // The culture is rebuilt on every row with a dot as the group separator and a
                    // comma as the decimal separator. Both price fields are converted with it.
                    CultureInfo tmpCultureInfo = new CultureInfo("el-GR");
                    tmpCultureInfo.NumberFormat.CurrencyGroupSeparator = ".";
                    tmpCultureInfo.NumberFormat.NumberGroupSeparator = ".";
                    tmpCultureInfo.NumberFormat.CurrencyDecimalSeparator = ",";
                    tmpCultureInfo.NumberFormat.NumberDecimalSeparator = ",";

                    pmed.RetailPrice = Utilities.Utils.convertStringToDecimal(medln.GetStringFieldValue("RetailPrice"), tmpCultureInfo);
                    pmed.ParticipationPrice = Utilities.Utils.convertStringToDecimal(medln.GetStringFieldValue("PatientParticipation"), tmpCultureInfo);
                    // TreatmentProtocol is stored trimmed, and "&nbsp;" is stored as an empty
                    // string. Validation has already rejected rows where it is blank.
                    pmed.TreatmentProtocol = medln.GetStringFieldValue("TreatmentProtocol").Trim() != "&nbsp;" ? medln.GetStringFieldValue("TreatmentProtocol").Trim() : "";

                    prescription.PrescriptionMedicines.Add(pmed);
                }



            }
            catch (Exception ex)
            {
                throw new Exception("Πρόβλημα με το αρχείο: " + prescription.PrescriptionNumber + ".txt", ex);
            }
        }

        /// <summary>
        /// Returns the visit's prescription whose PrescriptionNumber equals the line's value
        /// exactly, or creates one and adds it to the visit. Either way, the status, deadline and
        /// LastSyncDate are refreshed, and setPrescExecutionDate runs in "DeepSync" mode before the
        /// prescription is returned.
        /// </summary>
        private Prescription GetOrCreatePrescription(Obvatia.Parsing.Model.Line ln, IDataContext context, Visit visit, IDataContext contextForLookUp)
        {
            // The empty check trims the number, but the lookup in visit.Prescriptions below
            // compares the untrimmed value.
            if (ln.GetStringFieldValue("PrescriptionNumber").Trim() == "")
            {
                throw new Exception("Η εισαγωγή απέτυχε. PrescriptionNumber is empty.");
            }

            // Only "1" and "0" are accepted after trimming: "1" is stored as "FALSE" and "0" as
            // "TRUE". Any other value, blank included, throws.
            string countedInBudget = "";
            if (ln.GetStringFieldValue("CountedInBudget").Trim() == "1")
            {
                countedInBudget = "FALSE";
            }
            else if (ln.GetStringFieldValue("CountedInBudget").Trim() == "0")
            {
                countedInBudget = "TRUE";
            }
            else
            {
                throw new Exception("Η εισαγωγή απέτυχε. CountedInBudget is empty.");
            }

            

            // Only the prescriptions already on this visit are searched, so the same number on
            // another visit is not found here.
            Prescription prescription = visit.Prescriptions.Where(p => p.PrescriptionNumber == ln.GetStringFieldValue("PrescriptionNumber")).FirstOrDefault();

            if (prescription == null)
            {
                // Both dates are required only when a new prescription is built. Each check throws
                // before any entity is created or added.
                if (ln.GetDateFieldValue("IssueDate") == null)
                {
                    throw new ArgumentNullException("Prescription IssueDate can not be Null");
                }

                if (ln.GetDateFieldValue("PrescriptionDeadlineDate") == null)
                {
                    throw new ArgumentNullException("Prescription PrescriptionDeadlineDate can not be Null. Pre status=" + ln.GetStringFieldValue("PrescriptionStatus"));
                }

                prescription = new Prescription();
                prescription.PrescriptionNumber = ln.GetStringFieldValue("PrescriptionNumber");
                prescription.PrescriptionType = ln.GetStringFieldValue("PrescriptionType");
                prescription.RepetitionId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.PrescriptionRepetition, ln.GetStringFieldValue("PrescriptionRepeat"), contextForLookUp).ID;

                prescription.PublicationDate = ln.GetDateFieldValue("IssueDate").Value;
                prescription.DeadlineDate = ln.GetDateFieldValue("PrescriptionDeadlineDate").Value;
                prescription.ExecutionDate = null;
               
                prescription.StatusId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.PrescriptionStatus, ln.GetStringFieldValue("PrescriptionStatus"), contextForLookUp).ID;
                prescription.CountedInBudget = countedInBudget;
                prescription.LastSyncDate = DateTime.Now;

                // GetBooleanFieldValueFromBit reads the flag that later tells whether this
                // prescription's rows go to consumables or medicines.
                prescription.IsForConsumables = ln.GetBooleanFieldValueFromBit("IsForConsumables");
                visit.Prescriptions.Add(prescription);


                // A new Diagnosis is added to the visit only together with a new prescription.
                // Updating an existing prescription adds no diagnosis.
                Diagnosis diagnos = new Diagnosis();
                diagnos.DiagnosisText = ln.GetStringFieldValue("Diagnosis");
                visit.Diagnoses.Add(diagnos);

               
            }
            else
            {
                // An existing prescription keeps its number, type, repetition and publication
                // date. Only its status, deadline and LastSyncDate are refreshed.
                prescription.StatusId = eDoctor.Common.Utils.GetOrCreateLookup(LookupType.PrescriptionStatus, ln.GetStringFieldValue("PrescriptionStatus"), contextForLookUp).ID;
                prescription.DeadlineDate = ln.GetDateFieldValue("PrescriptionDeadlineDate").Value;
                prescription.LastSyncDate = DateTime.Now;
            }

            // This runs for both new and existing prescriptions, after the status has been set.
            setPrescExecutionDate(ln, prescription, "DeepSync");
            
           
            
            return prescription;
        }
    }
}
