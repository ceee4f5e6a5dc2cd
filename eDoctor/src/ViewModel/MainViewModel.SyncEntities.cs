/*
 * Turns lines parsed from prescription and referral files into database entities, and writes visit
 * registration responses back onto visits. The get-or-create methods each take a line, look for an
 * existing record and reuse it or build a new one. They all work inside an IDataContext supplied
 * by the caller, and none of them calls Save. Lookup IDs come from a second context. A patient has
 * to be resolved before a visit can be found for it, and a visit before a referral can be attached
 * to it. RefreshMasterDataInWorkingArea reloads the working area's master data from a background
 * thread, and saveToDBFromDAPY_multiInserts applies a batch of per-visit response lines and saves
 * them in one call.
 */
using Postman;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using eDoctor.Common;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Management;
using System.Globalization;
using CommonServiceLocator;
using eDoctor.Repositories;
using eDoctor.Model;
using Utilities;
using System.ComponentModel;
using Ionic.Zip;
using Obvatia.Parsing;
using Obvatia.Parsing.Model;
using Utilities.Common.Beans;
using GalaSoft.MvvmLight;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using Microsoft.Win32;
using System.Data.Objects;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {
        /// <summary>
        /// Resolves the medicine for one line by its trimmed Barcode and returns it unsaved.
        /// emptyMedicineInPre stands in for lines that have no barcode, so several such lines can
        /// share one medicine.
        /// </summary>
        Medicine GetOrCreateMedicine(Line ln, IDataContext context, Medicine emptyMedicineInPre)
        {
            MedicineRepository medRep = new MedicineRepository(context);
            // Barcode is trimmed for the lookup and for every comparison below, so spaces around
            // it never produce a different medicine.
            var med = medRep.GetByBarcode(ln.GetStringFieldValue("Barcode").Trim());
            if (med == null)
            {
                // A blank barcode with no match reuses the placeholder only when one was passed;
                // with a null placeholder a new medicine with an empty barcode is created instead.
                if (ln.GetStringFieldValue("Barcode").Trim() == "" && emptyMedicineInPre != null)
                {
                    med = emptyMedicineInPre;
                }
                else
                {
                    // The descriptive fields are set to empty strings rather than left null, and
                    // Add registers the new medicine with the context so the caller's save
                    // persists it.
                    med = new Medicine
                    {
                        Barcode = ln.GetStringFieldValue("Barcode").Trim(),
                        CommercialName = ln.GetStringFieldValue("Description"),
                        Form = "",
                        Comprehensiveness = "",
                        Packaging = "",
                        ATC = "",
                        PG = ""
                    };
                    medRep.Add(med);
                }
            }
            else
            {
                // A known medicine with a real barcode takes the line's Description as its name,
                // so the latest file wins; a medicine matched on a blank barcode is skipped here.
                if (ln.GetStringFieldValue("Barcode").Trim() != "" && med.CommercialName != ln.GetStringFieldValue("Description"))
                {
                    med.CommercialName = ln.GetStringFieldValue("Description");
                }
            }

            // Applies to every path. Example: with Barcode "  ", Description "X" and a placeholder
            // passed, the placeholder comes back with CommercialName "", because a medicine
            // without a barcode never keeps a name from a line.
            if (med.Barcode.Trim() == "" && ln.GetStringFieldValue("Description").Trim() != "")
            {
                med.CommercialName = "";
            }

            return med;
        }

        /// <summary>
        /// Finds or creates the visit that a prescription or referral line belongs to. The date
        /// comes from the first six characters of the prescription or referral number, read as
        /// yyMMdd. If those characters are not a valid date, the method returns null and creates
        /// nothing.
        /// </summary>
        Visit GetOrCreateVisitForPatient(string operation, Line ln, Patient patient, IDataContext context, IDataContext contextForLookUp)
        {
            NEW_VISIT_ACTION action = NEW_VISIT_ACTION.EMPTY;

            string visitNumberFromPrescRef = "";
            // operation must be exactly "Prescription" or "Referral", and that kind's number field
            // must be non-blank; anything else throws before any lookup.
            if (operation == "Prescription")
            {
                visitNumberFromPrescRef = ln.GetStringFieldValue("PrescriptionNumber");
                if (ln.GetStringFieldValue("PrescriptionNumber").Trim() == "")
                {
                    throw new Exception("Η εισαγωγή απέτυχε. PrescriptionNumber is empty.");
                }
            }
            else if (operation == "Referral")
            {
                visitNumberFromPrescRef = ln.GetStringFieldValue("ReferralNumber");
                if (ln.GetStringFieldValue("ReferralNumber").Trim() == "")
                {
                    throw new Exception("Η εισαγωγή απέτυχε. ReferralNumber is empty.");
                }
            }
            else
            {
                throw new Exception("No operation");
            }

            
            if (ln.GetStringFieldValue("VisitNumber").Trim() != "" && ln.GetStringFieldValue("VisitDateInPrescOrRefFile").Trim() == "")
            {
                //If with visit number there is no date, then we have a problem. The December issue.
                throw new Exception("Η εισαγωγή απέτυχε. VisitNumber is NOT empty but VisitDateInPrescOrRefFile is empty.");
            }

            // A visit number, when present, must be numeric, so a later GetByVisitNumber lookup
            // can only see digit strings.
            if (ln.GetStringFieldValue("VisitNumber").Trim() != "" && !Utilities.Utils.IsNumeric(ln.GetStringFieldValue("VisitNumber")))
            {
                throw new Exception("Η εισαγωγή απέτυχε.VisitNumber Is not empty AND Is not Numeric..");
            }






            // Only the yyMMdd prefix is kept. A number shorter than six characters makes Substring
            // throw ArgumentOutOfRangeException.
            if (!string.IsNullOrEmpty(visitNumberFromPrescRef))
                visitNumberFromPrescRef = visitNumberFromPrescRef.Substring(0, 6);
            Visit visitToAddTo = null;

            DateTime dt = DateTime.MinValue;
            // If the prefix does not parse, visitToAddTo stays null and the whole block is
            // skipped, so the caller receives null.
            if (DateTime.TryParseExact(visitNumberFromPrescRef, "yyMMdd", CultureInfo.InvariantCulture,
                 DateTimeStyles.None, out dt))
            {
                if (operation == "Prescription")
                {
                    PrescriptionRepository pr = new PrescriptionRepository(context);
                    Prescription presc = pr.GetByPrescriptionNumber(ln.GetStringFieldValue("PrescriptionNumber"));

                    // A prescription already stored under this number fixes the visit. Its own
                    // visit is reused unless that visit is unnumbered and the line now carries a
                    // visit number.
                    if (presc != null)
                    {
                        visitToAddTo = presc.Visit;
                        // Comparing AMKA values stops a prescription number that already exists
                        // from being linked to a second patient.
                        if (patient.PersonalDetail.AMKA != visitToAddTo.Patient.PersonalDetail.AMKA)
                        {
                            throw new Exception("Trying to match a visit to a visit of a different patient." + patient.PersonalDetail.AMKA + "!=" + visitToAddTo.Patient.PersonalDetail.AMKA);
                        }
                        //Update visit if needed
                        if (visitToAddTo.VisitNumber == "" && ln.GetStringFieldValue("VisitNumber").Trim() != "")
                        {
                            //1. There is another visit on the db with the same visit number
                            Visit anotherVisitWithTheSameVisitNumber = patient.Visits.Where(v => v.VisitNumber == ln.GetStringFieldValue("VisitNumber")).FirstOrDefault();
                            // Only this patient's visits are searched, and the match uses the
                            // untrimmed VisitNumber. A missing target is created from
                            // VisitDateInPrescOrRefFile, not from the prefix date.
                            if (anotherVisitWithTheSameVisitNumber == null)
                            {
                                anotherVisitWithTheSameVisitNumber = createNewVisitFromPrescRef(context, ln, dt, NEW_VISIT_ACTION.CREATE_VISIT_WITH_NUM_AND_DATE_FROM_VISIT, patient, contextForLookUp);
                            }

                            //move presc to other
                            visitToAddTo.Prescriptions.Remove(presc);
                            // The prescription moves from the unnumbered visit to the numbered
                            // one, so the earlier placeholder visit gives way to the official
                            // visit number.
                            anotherVisitWithTheSameVisitNumber.Prescriptions.Add(presc);

                            //copy diagnoeses
                            IList<string> diagnosesForAnotherVisit = anotherVisitWithTheSameVisitNumber.Diagnoses.Select(d => d.DiagnosisText).ToList();
                            // Only diagnosis texts the target lacks are copied, as new Diagnosis
                            // objects. For example, a source with "A" and "B" and a target with
                            // "A" adds just "B".
                            foreach (var diagnoid in visitToAddTo.Diagnoses.ToList())
                            {
                                if (diagnosesForAnotherVisit.Where(t => t == diagnoid.DiagnosisText).Count() == 0)
                                {
                                    anotherVisitWithTheSameVisitNumber.Diagnoses.Add(new Diagnosis() { DiagnosisText = diagnoid.DiagnosisText });
                                }
                            }
                            //delete empty visitToAddTo

                            if (visitToAddTo.Prescriptions.Count() == 0 && visitToAddTo.Referrals.Count() == 0)
                            {
                                // The old visit is deleted only once it has no prescriptions or
                                // referrals left. Its diagnoses are deleted first so none stay
                                // behind without a visit.
                                foreach (Diagnosis d in visitToAddTo.Diagnoses.ToList())
                                {
                                    context.Diagnoses.DeleteObject(d);
                                }
                                context.Visits.DeleteObject(visitToAddTo);
                            }

                            // Returns at once, so the final creation step never runs for this
                            // path.
                            return anotherVisitWithTheSameVisitNumber;
                        }
                    }
                    else if (ln.GetStringFieldValue("VisitNumber").Trim() != "")
                    {
                        // With no stored prescription, the visit number is looked up across all
                        // visits, not only this patient's.
                        VisitRepository vr = new VisitRepository(context);

                        //Is there another visit on the db with the same visit number?
                        visitToAddTo = vr.GetByVisitNumber(ln.GetStringFieldValue("VisitNumber"));
                        // This ownership check uses the line's AMKA field, not patient, because
                        // the found visit may belong to anyone.
                        if (visitToAddTo != null && visitToAddTo.Patient.PersonalDetail.AMKA != ln.GetStringFieldValue("AMKA"))
                        {
                            throw new Exception("Trying to match a visit to a visit of a different patient.." + visitToAddTo.Patient.PersonalDetail.AMKA + "!=" + ln.GetStringFieldValue("AMKA"));
                        }

                        if (visitToAddTo == null)
                        {
                            // The literal date string marks a visit date that cannot be used, so
                            // the new visit takes its date from the number prefix instead of the
                            // visit date field.
                            if (ln.GetStringFieldValue("VisitDateInPrescOrRefFile").Trim() == "31-12-9999 στις 00:00:00")
                                action = NEW_VISIT_ACTION.CREATE_VISIT_WITH_NUM_AND_DATE_FROM_PRESCR_REF_NUM;
                            else
                                action = NEW_VISIT_ACTION.CREATE_VISIT_WITH_NUM_AND_DATE_FROM_VISIT;

                        }
                    }
                    else
                    {
                        // Without a visit number, the patient's unnumbered visit on the prefix day
                        // is reused. This keeps several prescriptions from one day on a single
                        // visit.
                        visitToAddTo = patient.Visits.Where(v => v.VisitDate.Date == dt.Date && v.VisitNumber == "").FirstOrDefault();
                        if (visitToAddTo == null)
                        {
                            action = NEW_VISIT_ACTION.CREATE_VISIT_WITH_EMTPY_NUM_AND_DATE_FROM_PRESCR_REF_NUM;
                        }
                    }
                }
                else if (operation == "Referral")
                {
                    ReferralRepository rr = new ReferralRepository(context);

                    Referral referral = rr.GetByReferralNumber(ln.GetStringFieldValue("ReferralNumber"));

                    // Mirrors the prescription branch for referrals, with the same ownership check
                    // and the same move to a numbered visit.
                    if (referral != null)
                    {
                        visitToAddTo = referral.Visit;
                        if (patient.PersonalDetail.AMKA != visitToAddTo.Patient.PersonalDetail.AMKA)
                        {
                            throw new Exception("Trying to match a visit to a visit of a different patient." + patient.PersonalDetail.AMKA + "!=" + visitToAddTo.Patient.PersonalDetail.AMKA);
                        }
                        //Update visit if needed
                        if (visitToAddTo.VisitNumber == "" && ln.GetStringFieldValue("VisitNumber").Trim() != "")
                        {
                            Visit anotherVisitWithTheSameVisitNumber = patient.Visits.Where(v => v.VisitNumber == ln.GetStringFieldValue("VisitNumber")).FirstOrDefault();
                            if (anotherVisitWithTheSameVisitNumber == null)
                            {
                                anotherVisitWithTheSameVisitNumber = createNewVisitFromPrescRef(context, ln, dt, NEW_VISIT_ACTION.CREATE_VISIT_WITH_NUM_AND_DATE_FROM_VISIT, patient, contextForLookUp);
                            }

                            //move presc to other
                            visitToAddTo.Referrals.Remove(referral);
                            anotherVisitWithTheSameVisitNumber.Referrals.Add(referral);

                            //copy diagnoeses
                            foreach (var diagnoid in visitToAddTo.Diagnoses.ToList())
                            {
                                // Unlike the prescription branch, every diagnosis text is copied,
                                // even when the target visit already has the same text.
                                anotherVisitWithTheSameVisitNumber.Diagnoses.Add(new Diagnosis() { DiagnosisText = diagnoid.DiagnosisText });
                            }


                            if (visitToAddTo.Prescriptions.Count() == 0 && visitToAddTo.Referrals.Count() == 0)
                            {
                                foreach (Diagnosis d in visitToAddTo.Diagnoses.ToList())
                                {
                                    context.Diagnoses.DeleteObject(d);
                                }
                                context.Visits.DeleteObject(visitToAddTo);
                            }

                            return anotherVisitWithTheSameVisitNumber;
                        }
                    }
                    else if (ln.GetStringFieldValue("VisitNumber").Trim() != "")
                    {
                        VisitRepository vr = new VisitRepository(context);

                        //Is there another visit on the db with the same visit number?
                        visitToAddTo = vr.GetByVisitNumber(ln.GetStringFieldValue("VisitNumber"));
                        if (visitToAddTo != null && visitToAddTo.Patient.PersonalDetail.AMKA != ln.GetStringFieldValue("AMKA"))
                        {
                            throw new Exception("Trying to match a visit to a visit of a different patient.." + visitToAddTo.Patient.PersonalDetail.AMKA + "!=" + ln.GetStringFieldValue("AMKA"));
                        }


                        if (visitToAddTo == null)
                        {
                            if (ln.GetStringFieldValue("VisitDateInPrescOrRefFile").Trim() == "31-12-9999 στις 00:00:00")
                                action = NEW_VISIT_ACTION.CREATE_VISIT_WITH_NUM_AND_DATE_FROM_PRESCR_REF_NUM;
                            else
                                action = NEW_VISIT_ACTION.CREATE_VISIT_WITH_NUM_AND_DATE_FROM_VISIT;


                        }
                    }
                    else
                    {
                        visitToAddTo = patient.Visits.Where(v => v.VisitDate.Date == dt.Date && v.VisitNumber == "").FirstOrDefault();
                        if (visitToAddTo == null)
                        {
                            action = NEW_VISIT_ACTION.CREATE_VISIT_WITH_EMTPY_NUM_AND_DATE_FROM_PRESCR_REF_NUM;
                        }
                    }
                }

                // action was set only on paths where no visit was found, so it is never EMPTY
                // here. createNewVisitFromPrescRef throws for EMPTY.
                if (visitToAddTo == null)
                {
                    visitToAddTo = createNewVisitFromPrescRef(context, ln, dt, action, patient, contextForLookUp);
                }


            }


            // Null here means the number's prefix was not a yyMMdd date.
            return visitToAddTo;
        }

        /// <summary>
        /// Builds a visit for the given action and attaches it to patient. The prefix date is used
        /// as visitDate except for CREATE_VISIT_WITH_NUM_AND_DATE_FROM_VISIT, which parses the
        /// line's own date field.
        /// </summary>
        Visit createNewVisitFromPrescRef(IDataContext context, Line ln, DateTime visitDate, NEW_VISIT_ACTION action, Patient patient, IDataContext contextForLookUp)
        {
            Visit visitToAddTo = new Visit();

            if (action == NEW_VISIT_ACTION.CREATE_VISIT_WITH_NUM_AND_DATE_FROM_VISIT)
            {
                visitToAddTo.VisitNumber = ln.GetStringFieldValue("VisitNumber");


                // The field reads as dd-MM-yyyy στις HH:mm:ss. Replacing the word with a space
                // leaves the exact dd-MM-yyyy HH:mm:ss pattern that TryParseExact needs, and any
                // other shape throws.
                string dateToConvert = ln.GetStringFieldValue("VisitDateInPrescOrRefFile").Replace(" στις ", " ");
                DateTime visitDateDT = DateTime.MinValue;
                if (DateTime.TryParseExact(dateToConvert, "dd-MM-yyyy HH:mm:ss",
                     CultureInfo.InvariantCulture, DateTimeStyles.None, out visitDateDT))
                {
                    visitToAddTo.VisitDate = visitDateDT;
                }
                else
                {
                    throw new Exception("Could not convert visit date [" + dateToConvert + "]");
                }
            }
            else if (action == NEW_VISIT_ACTION.CREATE_VISIT_WITH_NUM_AND_DATE_FROM_PRESCR_REF_NUM)
            {
                // Both prefix-date actions keep only the date part, so the time is midnight.
                visitToAddTo.VisitNumber = ln.GetStringFieldValue("VisitNumber");
                visitToAddTo.VisitDate = visitDate.Date;
            }
            else if (action == NEW_VISIT_ACTION.CREATE_VISIT_WITH_EMTPY_NUM_AND_DATE_FROM_PRESCR_REF_NUM)
            {
                visitToAddTo.VisitNumber = "";
                visitToAddTo.VisitDate = visitDate.Date;
            }
            else
            {
                throw new Exception("No such action");
            }




            visitToAddTo.VisitCause = "";
            visitToAddTo.VisitComment = "";
            visitToAddTo.IsRegisteredDiagnosis = false;
            // The status lookup with empty text is resolved through contextForLookUp, and only its
            // ID is stored, so no lookup entity is shared across contexts.
            visitToAddTo.StatusId = Common.Utils.GetOrCreateLookup(LookupType.StatusField, "", contextForLookUp).ID;

            visitToAddTo.EDAPYSystemNumber = "";
            visitToAddTo.PrescriptionsNum = "-1";
            visitToAddTo.ReferralsNum = "-1";

            visitToAddTo.DoctorId = 1;

            // The visit is not passed to a repository. Adding it to patient.Visits is what links
            // it to the patient and to the context.
            patient.Visits.Add(visitToAddTo);

            return visitToAddTo;
        }

        /// <summary>
        /// Finds the patient by AMKA or creates one, then refreshes insurance data from the line.
        /// Personal and contact details are refreshed too, unless the AMKA matches a doctor's
        /// personal details. It also updates the main window title as progress.
        /// </summary>
        Patient GetOrCreatePatient(Line ln, IDataContext context, IDataContext contextForLookUp)
        {
            string name = ln.GetStringFieldValue("Name");
            string amka = ln.GetStringFieldValue("AMKA");
            string insurance = ln.GetStringFieldValue("Insurance");
            string insuranceNumber = ln.GetStringFieldValue("InsuranceNumber");
            string isuranceType = ln.GetStringFieldValue("InsuranceType");
            DateTime? birthDate = ln.GetDateFieldValue("BirthDate");
            string streetNumber = ln.GetStringFieldValue("StreetNumber");
            string postalCode = ln.GetStringFieldValue("PostalCode");
            string city = ln.GetStringFieldValue("City");
            string phone = ln.GetStringFieldValue("Phone");

            // AMKA and Insurance are both required; a blank value aborts the import before any
            // lookup or change.
            if (amka.Trim() == "")
            {
                throw new Exception("Η εισαγωγή απέτυχε. AMKA [" + amka + "]");
            }

            if (insurance.Trim() == "")
            {
                throw new Exception("Η εισαγωγή απέτυχε. Το Ταμείο ασφάλισης είναι κενό.");
            }

            //Search patient
            Patient patient = null;

            PatientRepository pr = new PatientRepository(context);
            // Only the first patient with this AMKA is used, and a new patient is added to the
            // repository before any field is set.
            patient = pr.SearchPatientsByAMKA(amka).FirstOrDefault();

            if (patient == null)
            {
                //Create patient
                patient = new Patient();
                pr.Add(patient);
            }

            // Insurance fields are overwritten on every sync, for new and existing patients alike.
            patient.HealthFundId = Common.Utils.GetOrCreateLookup(LookupType.Health_Fund, insurance, contextForLookUp).ID;
            patient.AM = insuranceNumber;
            // Direct insurance holds only when the type equals "άμεσος" after invariant
            // lower-casing; any other value, including blank, gives false.
            patient.IsDirectlyInsured = (isuranceType.ToLower(CultureInfo.InvariantCulture) == "άμεσος");

            bool manipulatePersonalDetails = false;
            if (patient.PersonalDetail == null)
            {
                // When the AMKA matches a doctor's personal details, that record is attached
                // instead of a new one, and manipulatePersonalDetails keeps the line from
                // overwriting it.
                PersonalDetail pd = pr.PatientIsDoctor(amka);
                if (pd != null)
                {
                    patient.PersonalDetail = pd;
                    manipulatePersonalDetails = true;
                }
                else
                {
                    patient.PersonalDetail = new PersonalDetail();
                }

            }
            else
            {
                // An existing patient also switches to the doctor's personal details when the AMKA
                // matches one.
                PersonalDetail pd = pr.PatientIsDoctor(amka);
                if (pd != null)
                {
                    patient.PersonalDetail = pd;
                    manipulatePersonalDetails = true;
                }
            }




            if (manipulatePersonalDetails == false)
            {
                patient.PersonalDetail.AMKA = amka;
                // A missing birth date is stored as 1 January 1950 instead of null.
                patient.PersonalDetail.DateOfBirth = birthDate.HasValue ? birthDate.Value : new DateTime(1950, 1, 1); ;
                // The name is split on single spaces, with the first token as name and the last as
                // surname. "A B C" gives "A" and "C"; a one-word name fills both fields with that
                // word.
                patient.PersonalDetail.Name = name.Split(' ').FirstOrDefault();
                patient.PersonalDetail.Surname = name.Split(' ').LastOrDefault();

                // The search field holds the surname converted by ToGreeklish, which uses context.
                patient.PersonalDetail.SearchField = (patient.PersonalDetail.Surname == null ? "" : Common.Utils.ToGreeklish(patient.PersonalDetail.Surname, context));

                // The mobile-app phone is filled only when empty, so a number already set is kept.
                if (string.IsNullOrEmpty(patient.PersonalDetail.PhoneForMobileApp))
                {
                    patient.PersonalDetail.PhoneForMobileApp = phone;
                }

                //Create/update contact details
                ContactDetail cd = patient.PersonalDetail.ContactDetails.FirstOrDefault();
                // Only the first contact detail is updated, and it is always typed as "Οικία" and
                // overwritten with the line's address and phone.
                if (cd == null)
                {
                    cd = new ContactDetail();
                    patient.PersonalDetail.ContactDetails.Add(cd);
                }

                cd.CommunicationTypeId = Common.Utils.GetOrCreateLookup(LookupType.CommunicationType, "Οικία", contextForLookUp).ID;
                cd.StreetNumber = streetNumber;
                cd.PostCode = postalCode;
                cd.City = city;
                cd.PhoneNumber = phone;
            }





            string syncUiMsgText = string.Format("easymed v{0}", Assembly.GetEntryAssembly().GetName().Version) + $"                    Συγχρονισμός ασθενή {name} στις {DateTime.Now.ToString("t")}";

            // Invoke waits for the UI thread to apply the title and queue length, so the caller is
            // held up while the UI thread is busy.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Title = syncUiMsgText;
                    QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                }
            }));

            return patient;

        }

        /// <summary>
        /// Finds the visit's referral by number or creates it with its examinations. Examinations
        /// are read from companion files named from primaryFileName, and any failure is rethrown
        /// naming the exams file.
        /// </summary>
        Referral GetOrCreateReferral(FilesEquivalentBean dataFromSite, Line refLn, IDataContext context, Visit visit, IDataContext contextForLookUp)
        {
            try
            {
                // "&nbsp;" counts as empty, as the portal's HTML can leave it in a blank cell.
                if (refLn.GetStringFieldValue("ReferralExaminationsCategory").Trim() == "" || refLn.GetStringFieldValue("ReferralExaminationsCategory").Trim() == "&nbsp;")
                {
                    throw new Exception("Η εισαγωγή απέτυχε. ReferralExaminationsCategory is empty");
                }

                // The match is by number within this visit only, and the examinations and
                // diagnosis below are added only when the referral is new.
                Referral referral = visit.Referrals.Where(r => r.ReferralNumber == refLn.GetStringFieldValue("ReferralNumber")).FirstOrDefault();
                if (referral == null)
                {
                    referral = new Referral();

                    // Replacing "_ref_pre" with "_exams_h" names the header file, whose first line
                    // gives the column layout for the exam lines. First throws if that file has no
                    // lines.
                    string headerLine = dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName.Replace("_ref_pre", "_exams_h")).First();
                    if (headerLine.Trim() == "")
                        throw new Exception("To αρχείο: " + refLn.GetStringFieldValue("ReferralNumber") + "_exams_h.txt δεν έχει δεδομένα.");
                    // The referral's diagnosis is added to the visit once, when the referral is
                    // created, and a repeat sync of the same referral adds none.
                    visit.Diagnoses.Add(new Diagnosis() { DiagnosisText = refLn.GetStringFieldValue("Diagnosis") });

                    // Each exam line is parsed with the header, and a blank or "&nbsp;" title
                    // aborts the whole referral.
                    foreach (string exmLine in dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName.Replace("_ref_pre", "_exams")))
                    {
                        Line exmi = Parser.ParseLine(exmLine, "ExaminationFromFile", headerLine);
                        if (exmi.GetStringFieldValue("ExaminationTitle").Trim() == "" || exmi.GetStringFieldValue("ExaminationTitle").Trim() == "&nbsp;")
                        {
                            throw new Exception("Η εισαγωγή απέτυχε. ExaminationTitle is empty");
                        }

                        //Save referral Examinations
                        ReferralExamination refExamination = new ReferralExamination();
                        refExamination.ExaminationId = Common.Utils.GetOrCreateLookup(LookupType.ReferralExamination, exmi.GetStringFieldValue("ExaminationTitle"), contextForLookUp).ID;
                        refExamination.Comments = exmi.GetStringFieldValue("ExaminationComment");
                        referral.ReferralExaminations.Add(refExamination);
                    }
                    visit.Referrals.Add(referral);
                }

                // These fields are set for new and existing referrals alike, so a repeat sync
                // refreshes category, notes, status and cause.
                referral.ReferralNumber = refLn.GetStringFieldValue("ReferralNumber");
                referral.ExaminationsCategoryId = Common.Utils.GetOrCreateLookup(LookupType.ReferralExaminationsCategory, refLn.GetStringFieldValue("ReferralExaminationsCategory"), contextForLookUp).ID;
                referral.ReferralNotes = refLn.GetStringFieldValue("ReferralNotes");
                referral.StatusId = Common.Utils.GetOrCreateLookup(LookupType.ReferralStatus, refLn.GetStringFieldValue("ReferralStatus"), contextForLookUp).ID;
                referral.ReferralCause = refLn.GetStringFieldValue("ReferralExaminationsCause");
                referral.ParticipationId = Common.Utils.GetOrCreateLookup(LookupType.ParticipationTime, "0", contextForLookUp).ID;





                return referral;

            }
            catch (Exception ex)
            {
                // Every failure, validation errors included, is wrapped with the exams file name
                // and the original kept as inner exception.
                throw new Exception("Πρόβλημα με το αρχείο: " + dataFromSite.primaryFileName.Replace("_ref_pre", "_exams"), ex);
            }
        }

        /// <summary>
        /// Starts a background thread named "MDUpdater" that schedules a master-data reload on the
        /// UI thread. Exceptions inside the thread are dropped, and only a failure to create or
        /// start it reaches UIPolicy.
        /// </summary>
        public void RefreshMasterDataInWorkingArea()
        {
            try
            {
                // BeginInvoke queues the reload without waiting, so the thread ends just after
                // scheduling it.
                var MDUpdaterThread = new Thread(
                () =>
                {
                    try
                    {
                        IsBusyLoadingData = true;
                        App app = App.Current as App;
                        Application.Current.Dispatcher.BeginInvoke(
                         (Action)(() =>
                         {
                             System.Windows.Controls.Page ActivePage = Application.Current.MainWindow.Content as System.Windows.Controls.Page;
                             // The reload runs only if the working area finished its first data
                             // load, so a refresh before that does nothing.
                             if (app != null && ((WorkingAreaViewModel)app.WorkingAreaView.DataContext).bInitialDataLoaded == true)
                             {
                                 ((WorkingAreaViewModel)app.WorkingAreaView.DataContext).LoadBasicMasterData();
                             }
                         }), null);
                        // IsBusyLoadingData goes back to false as soon as the reload is queued,
                        // before the UI thread runs it.
                        IsBusyLoadingData = false;
                    }
                    catch (Exception ex)
                    {
                    }
                });
                MDUpdaterThread.Name = "MDUpdater";
                MDUpdaterThread.Start();
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");

            }
        }

        /// <summary>
        /// Reads the response lines in "visitId#text" form, fetches those visits in one query and
        /// sets their registration fields from each text. All changes are saved with one Save call.
        /// </summary>
        private void saveToDBFromDAPY_multiInserts(FilesEquivalentBean dataFromSite)
        {
            Dictionary<string, string> responseLines = new Dictionary<string, string>();

            try
            {
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    EDoctorContext tmpcontext = (EDoctorContext)context;
                    // Opening the ObjectContext connection explicitly keeps one connection open
                    // for the fetch and the save, and the finally block disposes it.
                    try
                    {
                        ((System.Data.Objects.ObjectContext)tmpcontext).Connection.Open();
                        foreach (string respLine in dataFromSite.retrieveVirtualFileDataByName<string>(dataFromSite.primaryFileName))
                        {
                            string[] respLineArray = respLine.Split('#');
                            // Key is the text before the first '#' and value the text after the
                            // last '#'. A repeated visit ID keeps the last line, and a line
                            // without '#' uses the whole text for both.
                            responseLines[respLineArray.FirstOrDefault()] = respLineArray.LastOrDefault();
                        }

                        if (responseLines.Count > 0)
                        {
                            VisitRepository vr = new VisitRepository(context);
                            // Each key must parse as a long, or long.Parse throws and the whole
                            // batch goes to the catch block unsaved.
                            IList<Visit> visitsForUpdate = vr.FetchByIds(responseLines.Keys.ToList().Select(x => long.Parse(x)).ToList());
                            foreach (var item in responseLines)
                            {
                                long keyInt = long.Parse(item.Key);
                                Visit currentVisitForUpdate = visitsForUpdate.Where(v => v.ID == keyInt).FirstOrDefault();
                                var value = item.Value;
                                // Double quotes are removed, and so are literal backslash-n pairs
                                // (two characters, not newlines).
                                value = value.Replace("\"", "");
                                value = value.Replace("\\n", "");


                                // Both a NOT_REGISTERED_ response and an empty one mark the visit
                                // unregistered and clear its system number and registration date.
                                if (value.Contains("NOT_REGISTERED_"))
                                {
                                    currentVisitForUpdate.IsRegisteredEDAPY = false;
                                    currentVisitForUpdate.EDAPYSystemNumber = "";
                                    currentVisitForUpdate.RegisteredToEdapyDate = null;
                                }
                                else if (value == "")
                                {
                                    currentVisitForUpdate.IsRegisteredEDAPY = false;
                                    currentVisitForUpdate.EDAPYSystemNumber = "";
                                    currentVisitForUpdate.RegisteredToEdapyDate = null;
                                }
                                else
                                {
                                    currentVisitForUpdate.IsRegisteredEDAPY = true;

                                    string theResponse = value.Replace("OK_OK  Η αποθήκευση της Ιατρικής Επίσκεψης πραγματοποιήθηκε επιτυχώς με Αριθμό Συστήματος:", "").Trim();
                                    // The system number is what follows the success text. If the
                                    // part after its first '/' is shorter than three characters it
                                    // is zero-padded; "7" becomes "007".
                                    if (theResponse.Split('/')[1].Trim().Length < 3)
                                    {
                                        theResponse = Utilities.Utils.RemoveFromLastOccurrence(theResponse, "/") + "/" + theResponse.Split('/')[1].Trim().PadLeft(3, '0');
                                    }

                                    currentVisitForUpdate.EDAPYSystemNumber = theResponse.Trim();
                                    currentVisitForUpdate.RegisteredToEdapyDate = DateTime.Now;
                                }

                                // The stored result is the cleaned text without its
                                // NOT_REGISTERED_ or OK_ prefix, whatever branch ran.
                                currentVisitForUpdate.EDAPYSubitionResult = value.Replace("NOT_REGISTERED_", "").Replace("OK_", "");

                            }
                        }

                        // Save runs only after every line is processed, so a failure on any line
                        // saves none of the batch.
                        context.Save();
                    }
                    finally
                    {
                        ((System.Data.Objects.ObjectContext)tmpcontext).Connection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // When moveLeftOvers is set, the virtual files are written out as real files in
                // syncDataErrorFolder so the responses are kept.
                if (AppConfigManager.moveLeftOvers == true)
                {
                    dataFromSite.createRealFiles(syncDataErrorFolder);
                }

                string message = "Πρόβλημα με το αρχείο: " + dataFromSite.primaryFileName + ".txt";
                ExceptionPolicy.HandleException(
                    new ApplicationException(message, ex), "UIPolicy");

                // The message tells the user that the registration went through but the local
                // database was not updated.
                MessageBox.Show("Η αποθήκευση στο ΔΑΠΥ για κάποια επίσκεψη έγινε αλλά δεν ενημερώθηκε η βάση του easymed.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);


            }
        }
    }
}
