/*
 * Imports master-data files (medicines in shortage, DHPC messages, examination categories,
 * examinations and exam prices) and single referral or visit files from the virtual file bundle
 * into the database. The master-data methods share one pattern. They walk the pages of a named
 * virtual file, reject entries with an empty id, and upsert each entry through a repository bound
 * to the sync context. They report progress through dispatcher calls on the UI thread, save once
 * at the end, and wrap any failure in an ApplicationException with the item position. The referral
 * and visit methods parse one line of the primary file and resolve patient, visit and referral in
 * that order before saving. On failure they dispose both contexts and hand the error to the
 * exception policy instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using eDoctor.Common;
using eDoctor.Common.MobileExport;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using Obvatia.Parsing;
using Utilities;
using Utilities.Common.Beans;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {
        /// <summary>
        /// Upserts every medicine-in-shortage entry from the "MDMedicineInShortage" virtual file
        /// through a repository on cntxForSync, using cntxForLookup for lookups. Any failure,
        /// including a page of the wrong type or an empty id, is rethrown wrapped with the count of
        /// entries already handled.
        /// </summary>
        private void saveMDMedicinesInShortage(FilesEquivalentBean dataFromSite, IDataContext cntxForSync ,IDataContext cntxForLookup)
        {
            // Counts processed entries across all pages. It feeds both the progress text and the
            // error position: if the fourth entry fails, the message reports position 3.
            int counter = 0;
            try
            {
                
                var mdInserter = new MDInsertsSQLKreator();
                var MDMedicineInShortageRepository = new MDMedicineInShortageRepository(cntxForSync);
                // Each element of the virtual file is expected to be a list of response pages;
                // anything else is rejected below.
                var list = dataFromSite.retrieveVirtualFileDataByName<object>("MDMedicineInShortage");
                foreach (var item in list)
                {
                    if (!(item is List<global::Model.DoctorApi.GeneratedClassFromXSD.GetMedicineShortage.GetMedicineShortage>))
                        throw new Exception("WHOAAAA");
                    List<global::Model.DoctorApi.GeneratedClassFromXSD.GetMedicineShortage.GetMedicineShortage> pageExaminations = (item as List<global::Model.DoctorApi.GeneratedClassFromXSD.GetMedicineShortage.GetMedicineShortage>);
                    foreach (var pageExamination in pageExaminations)
                    {
                        // totalEntries is a string, so it is compared with the text "0". Any page
                        // that reports entries makes the master-data queue indicator visible.
                        if (!pageExamination.totalEntries.Equals("0"))
                        {
                            // Dispatcher.Invoke runs the property change on the UI thread and
                            // blocks until it completes. The MainWindow check skips the update
                            // when no main window exists.
                            App.Current.Dispatcher.Invoke(delegate
                            {
                                if (Application.Current.MainWindow != null)
                                {
                                    QueueMDVisibility = Visibility.Visible;
                                }
                            });
                        }

                        foreach (var examination in pageExamination.contents)
                        {
                            App.Current.Dispatcher.Invoke(delegate
                            {
                                if (Application.Current.MainWindow != null)
                                {
                                    QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                    // counter is read before it is incremented, so the first entry
                                    // of a page with 50 entries shows 0/50.
                                    QueueSaveMasterData = "Αποθήκευση φαρμάκων σε έλλειψη: " + counter + "/" + pageExamination.totalEntries;
                                }
                            });
                            // Trim assumes id is not null; a blank or whitespace id aborts the
                            // whole file through the catch below.
                            if (examination.id.Trim() == "")
                                throw new Exception("Tried to enter ShortageMedicine with empty id.");
                            CreateOrUpdateMDMedicinesInShortage(examination, MDMedicineInShortageRepository , cntxForLookup);
                            counter++;
                            
                        }
                    }
                }
                // Save is called only once, after every page and entry has been processed.
                var savedEntries = cntxForSync.Save();


            }
            catch (Exception e)
            {
                // counter here is the number of entries handled before the failure, which locates
                // the failing entry.
                var errorMessage = "Πρόβλημα με το αρχείο  Ασφαλιστικού Φορέα Ε.Ε στην θέση " + counter;
                throw new ApplicationException(errorMessage, e);
            }
        }

        /// <summary>
        /// Same pipeline as the shortage import, but for the "MDDHPCMessages" virtual file,
        /// resolving each message through GetOrCreateMDDHPCMessage.
        /// </summary>
        private void saveMDDHPCMessages(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            int counter = 0;
            try
            {

                var mdInserter = new MDInsertsSQLKreator();
                var MDDHPCMessageRepository = new MDDHPCMessageRepository(cntxForSync);
                var list = dataFromSite.retrieveVirtualFileDataByName<object>("MDDHPCMessages");
                foreach (var item in list)
                {
                    // A page list of another type aborts the import through the catch block.
                    if (!(item is List<global::Model.DoctorApi.GeneratedClassFromXSD.GetDHPCMessages.GetDHPCMessages>))
                        throw new Exception("WHOAAAA");
                    List<global::Model.DoctorApi.GeneratedClassFromXSD.GetDHPCMessages.GetDHPCMessages> pageExaminations = (item as List<global::Model.DoctorApi.GeneratedClassFromXSD.GetDHPCMessages.GetDHPCMessages>);
                    foreach (var pageExamination in pageExaminations)
                    {
                        if (!pageExamination.totalEntries.Equals("0"))
                        {
                            App.Current.Dispatcher.Invoke(delegate
                            {
                                if (Application.Current.MainWindow != null)
                                {
                                    QueueMDVisibility = Visibility.Visible;
                                }
                            });
                        }
                        
                        foreach (var examination in pageExamination.contents)
                        {
                            App.Current.Dispatcher.Invoke(delegate
                            {
                                if (Application.Current.MainWindow != null)
                                {
                                    QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                    QueueSaveMasterData = "Αποθήκευση DHPC Μηνμάτων: " + counter + "/" + pageExamination.totalEntries;
                                }
                            });
                            if (examination.id.Trim() == "")
                                throw new Exception("Tried to enter DHPC Message with empty id.");
                            // The returned message is not used further here; the call is made for
                            // its effect on the repository's context.
                            var DHPCMessage = GetOrCreateMDDHPCMessage(examination, MDDHPCMessageRepository, cntxForLookup);
                            counter++;
                        }
                    }
                }
                // Commits all messages gathered above in a single save.
                var savedEntries = cntxForSync.Save();


            }
            catch (Exception e)
            {
                var errorMessage = "Πρόβλημα με το αρχείο  Ασφαλιστικού Φορέα Ε.Ε στην θέση " + counter;
                throw new ApplicationException(errorMessage, e);
            }
        }

        /// <summary>
        /// Upserts examination categories from the "MDExaminationCategories" virtual file. Unlike
        /// the other master-data imports, this file is read directly as a flat list of page items
        /// rather than pages holding contents.
        /// </summary>
        private void saveMDExaminationCategories(FilesEquivalentBean dataFromSite, IDataContext cntxForSync)
        {
            int counter = 0;
            try
            {
                var mdInserter = new MDInsertsSQLKreator();
                var examinationRepository = new MDExamCategoryRepository(cntxForSync);
                // There is no totalEntries here, so the list's own Count serves as the progress
                // total.
                var SearchExaminationCategories = dataFromSite.retrieveVirtualFileDataByName<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationCategories.PageItem>("MDExaminationCategories");

                foreach (var examCaterogy in SearchExaminationCategories)
                {
                    // The check sits inside the loop, so whenever it is reached the list has at
                    // least one item and the indicator is shown.
                    if (int.Parse(SearchExaminationCategories.Count.ToString()) > 0)
                    {
                        App.Current.Dispatcher.Invoke(delegate
                        {
                            if (Application.Current.MainWindow != null)
                            {
                                QueueMDVisibility = Visibility.Visible;
                            }
                        });
                    }
                    App.Current.Dispatcher.Invoke(delegate
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                            // Progress reads counter/Count, for example 0/12 before the first
                            // category is stored.
                            QueueSaveMasterData = "Αποθήκευση Κατηγοριών Εξετάσεων : " + counter + "/" + SearchExaminationCategories.Count.ToString();
                        }
                    });
                    if (examCaterogy.id.Trim() == "")
                        throw new Exception("Tried to enter examCaterogy with empty id.");
                    // Category upserts use only the sync repository; no lookup context is passed.
                    CreateorUpdateMDExaminationCategories(examCaterogy, examinationRepository);
                    counter++;

                }
                // All categories are committed together after the loop.
                var savedEntries = cntxForSync.Save();


            }
            catch (Exception e)
            {
                var errorMessage = "Πρόβλημα με το αρχείο Κατηγορίες Εξετάσεων στην θέση " + counter;
                throw new ApplicationException(errorMessage, e);
            }
        }

        /// <summary>
        /// Imports new or updated examinations from "MDExaminationsData" and records the sync
        /// marker from "MDExaminationsUpdate". When bBuildMDSQLFiles is set, it also writes an
        /// insert script for every stored examination.
        /// </summary>
        private void saveMDExaminationsToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            int counter = 0;
            try
            {
                var mdInserter = new MDInsertsSQLKreator();
                var examinationRepository = new MDExaminationRepository(cntxForSync);
                var examinationsFromSite = dataFromSite.retrieveVirtualFileDataByName<object>("MDExaminationsData");
                // The update-info file is read up front. Only its first element is used, after all
                // examinations are processed.
                var examinationsUpdateInfoFromSite = dataFromSite.retrieveVirtualFileDataByName<object>("MDExaminationsUpdate");
                foreach (var item in examinationsFromSite)
                {
                    if (!(item is List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExams.SearchNewOrUpdatedExams>))
                        throw new Exception("WHOAAAA");
                    List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExams.SearchNewOrUpdatedExams> pageExaminations = (item as List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExams.SearchNewOrUpdatedExams>);
                    foreach (var PageExamination in pageExaminations)
                    {
                        if (!PageExamination.totalEntries.Equals("0"))
                        {
                            App.Current.Dispatcher.Invoke(delegate
                            {
                                if (Application.Current.MainWindow != null)
                                {
                                    QueueMDVisibility = Visibility.Visible;
                                }
                            });
                        }

                        foreach (var examination in PageExamination.contents)
                        {
                            App.Current.Dispatcher.Invoke(delegate
                            {
                                if (Application.Current.MainWindow != null)
                                {
                                    QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                    QueueSaveMasterData = "Αποθήκευση Εξετάσεων: " + counter + "/" + PageExamination.totalEntries;
                                }
                            });
                            if (examination.id.Trim() == "")
                                throw new Exception("Tried to enter examination with empty id.");
                            // GetOrCreateMDExamination returns the entity, which is needed below
                            // to generate its SQL insert line.
                            var examToDB = GetOrCreateMDExamination(examination, examinationRepository, cntxForLookup);
                            counter++;
                            // SQL lines are only collected per examination here; the script file
                            // itself is written after the save succeeds.
                            if (this.bBuildMDSQLFiles)
                            {
                                mdInserter.addMDExaminationInsertSQLString(examToDB);
                            }
                        }
                    }
                }
                // Uses element [0] of the update file, so that file must hold at least one element
                // or the import fails into the catch. It runs before Save, so the marker is
                // committed together with the examinations.
                UpdateMasterDataUpdate(examinationsUpdateInfoFromSite[0], cntxForSync);
                var savedEntries = cntxForSync.Save();
                // The script is written only after a successful Save, so a failed import produces
                // no MDExaminationsInsert.txt from this run.
                if (this.bBuildMDSQLFiles)
                {
                    mdInserter.CreateSQLScript("MDExaminationsInsert.txt");
                }

            }
            catch (Exception e)
            {
                var errorMessage = "Πρόβλημα με το αρχείο εξετάσεων στην θέση " + counter;
                throw new ApplicationException(errorMessage, e);
            }
        }

        /// <summary>
        /// Imports examination prices from "MDExamPricesData" page by page and records the
        /// "MDExamPricesUpdate" marker. It mirrors saveMDExamPricesToDB's sibling for examinations,
        /// including optional SQL script output to MDExaminationPricesInsert.txt.
        /// </summary>
        private void saveMDExamPricesToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            int counter = 0;
            try
            {
                var mdInserter = new MDInsertsSQLKreator();
                var examinationPriceRepository = new MDExaminationPriceRepository(cntxForSync);
                var examinationPricesFromSite = dataFromSite.retrieveVirtualFileDataByName<object>("MDExamPricesData");
                var examinationPricesUpdateInfoFromSite = dataFromSite.retrieveVirtualFileDataByName<object>("MDExamPricesUpdate");
                foreach (var item in examinationPricesFromSite)
                {
                    if (!(item is List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExamsValues.SearchNewOrUpdatedExamsValues>))
                        throw new Exception("WHOAAAA");
                    // The cast is safe at this point because the type check above throws for any
                    // other element type.
                    List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExamsValues.SearchNewOrUpdatedExamsValues> pageExaminationPrices = (item as List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExamsValues.SearchNewOrUpdatedExamsValues>);
                    foreach (var PageExaminationPrice in pageExaminationPrices)
                    {
                        if (!PageExaminationPrice.totalEntries.Equals("0"))
                        {
                            App.Current.Dispatcher.Invoke(delegate
                            {
                                if (Application.Current.MainWindow != null)
                                {
                                    QueueMDVisibility = Visibility.Visible;
                                }
                            });
                        }

                        foreach (var examinationPrice in PageExaminationPrice.contents)
                        {
                            App.Current.Dispatcher.Invoke(delegate
                            {
                                if (Application.Current.MainWindow != null)
                                {
                                    QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                    QueueSaveMasterData = "Αποθήκευση Τιμών Εξετάσεων: " + counter + "/" + PageExaminationPrice.totalEntries;
                                }
                            });
                            // The || short-circuits, so a null price entry is rejected before its
                            // examination is dereferenced.
                            if (examinationPrice == null || examinationPrice.examination.id.Trim() == "")
                                throw new Exception("Tried to enter examinationPrice with no examination or empty id.");
                            var examToDB = GetOrCreateMDExaminationPrice(examinationPrice, examinationPriceRepository, cntxForLookup);
                            counter++;
                            if (this.bBuildMDSQLFiles)
                            {
                                // Each stored price contributes one insert line when SQL file
                                // building is enabled.
                                mdInserter.addMDExaminationPriceInsertSQLString(examToDB);
                            }
                        }
                    }
                }
                // Element [0] of the update file is required. It is applied before Save so the
                // marker and the prices are committed together.
                UpdateMasterDataUpdate(examinationPricesUpdateInfoFromSite[0], cntxForSync);
                var savedEntries = cntxForSync.Save();
                if (this.bBuildMDSQLFiles)
                {
                    mdInserter.CreateSQLScript("MDExaminationPricesInsert.txt");
                }
            }
            catch (Exception e)
            {

                // Wraps the failure with the position of the failing price; the caller receives
                // the ApplicationException.
                var errorMessage = "Πρόβλημα με το αρχείο τιμών εξετάσεων στην θέση " + counter;
                throw new ApplicationException(errorMessage, e);
            }

        }

        /// <summary>
        /// Imports one referral from the primary file of the bundle. Unlike the master-data
        /// methods, errors are handled here rather than rethrown.
        /// </summary>
        private void saveReferralToDBFromSyntag(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext contextForLookUp)
        {
            int counter = 0;
            try
            {
                // Only the first string of the primary virtual file is parsed, using the
                // "ReferralFromFile" layout.
                var valueString = dataFromSite.retrieveVirtualFileDataByName<String>(dataFromSite.primaryFileName).First();
                var line = Parser.ParseLine(valueString, "ReferralFromFile");
                var xmlForInsert = "";
                if (line.GetStringFieldValue("VisitNumber").Trim() == "")
                    throw new Exception("Tried to enter visit with empty visitNumber.");
                // Status is upper-cased with the invariant culture before comparison, so case
                // differences in the file do not matter; a matching status aborts the import with
                // the status in the message.
                if (line.GetStringFieldValue("ReferralStatus").Trim().ToUpper(CultureInfo.InvariantCulture) == "ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ")
                    throw new Exception("Η εισαγωγή απέτυχε. ReferralStatus=" + line.GetStringFieldValue("ReferralStatus").Trim().ToUpper(CultureInfo.InvariantCulture));

                //if the filenames does not exist in the list of files, mean that is shallow sync and we do not need all the data.
                if (!dataFromSite.virtualFileExists(dataFromSite.primaryFileName.Replace("_ref_pre", "_exams")))
                {
                    // In the shallow case the referral must already exist in the database, looked
                    // up by ReferralNumber.
                    var repo = new ReferralRepository(cntxForSync);
                    var dbref = repo.GetByReferralNumber(line.GetStringFieldValue("ReferralNumber"));
                    //not found in DB
                    if (dbref == null)
                        throw new Exception("No referral found in db. Referral shouldn't be retrieved with shallow sync.");
                    // Only the status is refreshed, resolved or created as a ReferralStatus lookup
                    // through contextForLookUp.
                    dbref.StatusId = Common.Utils.GetOrCreateLookup(LookupType.ReferralStatus, line.GetStringFieldValue("ReferralStatus"), contextForLookUp).ID;
                    // When the stored visit has no visit number but the line has one, a visit is
                    // resolved for the referral's existing patient from the line's data.
                    if (dbref.Visit.VisitNumber == "" && line.GetStringFieldValue("VisitNumber").Trim() != "")
                    {
                        var visitToUse = GetOrCreateVisitForPatient("Referral", line, dbref.Visit.Patient, cntxForSync, contextForLookUp);
                    }

                    // Saves and returns early, skipping the patient, visit and referral creation
                    // below.
                    cntxForSync.Save();
                    return;
                }
                // Order matters: the visit needs the patient and the referral needs the visit,
                // each resolved or created from the same parsed line.
                var patientFromDb = GetOrCreatePatient(line, cntxForSync, contextForLookUp);
                var visitFromDb = GetOrCreateVisitForPatient("Referral", line, patientFromDb, cntxForSync, contextForLookUp);
                var looki = GetOrCreateReferral(dataFromSite, line, cntxForSync, visitFromDb, contextForLookUp);
                var savedEntries = cntxForSync.Save();
                // Mobile export runs only after a successful save, and only when a settings
                // manager exists and the app has caller ID export enabled.
                if(_settingsManager != null)
                {
                    if (((App)App.Current).CallerIDExportEnabled)
                    {
                        DataExporter.UpdateMobileData(patientFromDb, visitFromDb, dataFromSite , null, looki);
                    }
                }
                counter++;

            }
            catch (Exception e)
            {
                ((EDoctorContext)contextForLookUp).Connection.Dispose();
                (contextForLookUp as IDisposable)?.Dispose();
                ((EDoctorContext)cntxForSync).Connection.Dispose();
                (cntxForSync as IDisposable)?.Dispose();
                // When leftovers are to be kept, the bundle is written out as real files into
                // syncDataErrorFolder. This happens after both contexts have been disposed.
                if (AppConfigManager.moveLeftOvers)
                {
                    //Create the files for the error.
                    dataFromSite.createRealFiles(syncDataErrorFolder);
                }
                // The error is routed through the "UIPolicy" exception policy instead of being
                // rethrown, so the caller carries on after a failed referral file.
                string errorMessage = "Πρόβλημα με το αρχείο: " + dataFromSite.primaryFileName; ;
                ExceptionPolicy.HandleException(new ApplicationException(errorMessage, e), "UIPolicy");
            }

        }
        /// <summary>
        /// Imports one visit from the primary file using the "VisitFromFile" layout, creating the
        /// visit under the patient or updating the stored one with the same visit number.
        /// </summary>
        private void saveVisitToDBFromSyntag(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext contextForLookUp)
        {
            int counter = 0;
            try
            {
                var valueString = dataFromSite.retrieveVirtualFileDataByName<String>(dataFromSite.primaryFileName).First();
                var line = Parser.ParseLine(valueString, "VisitFromFile");
                if (line.GetStringFieldValue("VisitNumber").Trim() == "")
                    throw new Exception("Tried to enter visit with empty visitNumber.");
                // Visit numbers must be numeric as well as non-blank; otherwise the file is
                // rejected.
                if (!Utilities.Utils.IsNumeric(line.GetStringFieldValue("VisitNumber")))
                    throw new Exception("Η εισαγωγή απέτυχε.VisitNumber Is not Numeric.");
                var xmlForInsert = "";
                var patientFromDb = GetOrCreatePatient(line, cntxForSync, contextForLookUp);
                var visitRepo = new VisitRepository(cntxForSync);
                var visitFromDb = visitRepo.GetByVisitNumber(line.GetStringFieldValue("VisitNumber"));
                if (visitFromDb == null)
                {
                    // A new visit gets an empty EDAPYSystemNumber and DoctorId 1. Adding it to the
                    // patient's Visits collection is what links it for the save.
                    visitFromDb = new Visit();
                    visitFromDb.VisitNumber = line.GetStringFieldValue("VisitNumber");
                    visitFromDb.EDAPYSystemNumber = "";
                    visitFromDb.DoctorId = 1;
                    patientFromDb.Visits.Add(visitFromDb);
                }
                else
                {
                    // An existing visit must belong to the same patient, matched by AMKA,
                    // otherwise the import is aborted with both values in the message.
                    if (visitFromDb.Patient.PersonalDetail.AMKA != line.GetStringFieldValue("AMKA"))
                        throw new Exception("Trying to match a visit to a visit of a different patient." + visitFromDb.Patient.PersonalDetail.AMKA + "!=" + line.GetStringFieldValue("AMKA"));
                }
                // Dates arrive as "dd-MM-yyyy στις HH:mm:ss". Replacing " στις " with a space
                // yields the "dd-MM-yyyy HH:mm:ss" form parsed below.
                var dateString = line.GetStringFieldValue("VisitStartDate").Replace(" στις ", " ");
                var date = DateTime.MinValue;
                if (DateTime.TryParseExact(dateString, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    visitFromDb.VisitDate = date;
                    visitFromDb.VisitCause = line.GetStringFieldValue("VisitCause");
                    visitFromDb.VisitComment = line.GetStringFieldValue("VisitComment");
                    // Only the exact text "Ενεργοποιημένο" marks the visit as registered; any
                    // other value, including blank, gives false.
                    visitFromDb.IsRegisteredDiagnosis = line.GetStringFieldValue("VisitRegisteredAsVisit") == "Ενεργοποιημένο" ? true : false;
                    visitFromDb.StatusId = Common.Utils.GetOrCreateLookup(LookupType.VisitStatus, line.GetStringFieldValue("VisitStatus"), contextForLookUp).ID;
                    // If either count is non-numeric, both counts are set to "-1" rather than
                    // keeping one valid value.
                    if (!Utilities.Utils.IsNumeric(line.GetStringFieldValue("VisitPrescriptionsNum")) || !Utilities.Utils.IsNumeric(line.GetStringFieldValue("VisitReferralsNum")))
                    {
                        visitFromDb.PrescriptionsNum = "-1";
                        visitFromDb.ReferralsNum = "-1";
                    }
                    else
                    {
                        visitFromDb.PrescriptionsNum = line.GetStringFieldValue("VisitPrescriptionsNum").Trim();
                        visitFromDb.ReferralsNum = line.GetStringFieldValue("VisitReferralsNum").Trim();
                    }



                    // An end date is applied only when present and the status is not "Σε
                    // Εκκρεμότητα"; a present but unparsable end date aborts the import.
                    if (line.GetStringFieldValue("VisitEndDate").Trim() != "" && line.GetStringFieldValue("VisitStatus").Trim() != "Σε Εκκρεμότητα")
                    {
                        var dateEndString = line.GetStringFieldValue("VisitEndDate").Replace(" στις ", " ");
                        var endDate = DateTime.MinValue;
                        if (DateTime.TryParseExact(dateEndString, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate))
                            visitFromDb.EndDate = endDate;
                        else
                            throw new Exception("Could not convert visit end date [" + dateEndString + "]");
                    }
                }
                else
                    throw new Exception("Could not convert visit date [" + dateString + "]");

                // The patient and visit changes are committed in one save; export to mobile data
                // follows only after it succeeds.
                var savedEntries = cntxForSync.Save();
                counter++;
                if (_settingsManager != null)
                {
                    if (((App)App.Current).CallerIDExportEnabled)
                    {
                        DataExporter.UpdateMobileData(patientFromDb, visitFromDb, dataFromSite, null, null);
                    }
                }

            }
            catch (Exception e)
            {
                ((EDoctorContext)contextForLookUp).Connection.Dispose();
                (contextForLookUp as IDisposable)?.Dispose();
                ((EDoctorContext)cntxForSync).Connection.Dispose();
                (cntxForSync as IDisposable)?.Dispose();
                // As in the referral import, the bundle is written to syncDataErrorFolder only
                // when moveLeftOvers is enabled.
                if (AppConfigManager.moveLeftOvers)
                {
                    //Create the files for the error.

                    dataFromSite.createRealFiles(syncDataErrorFolder);
                }

                // The failure is reported through the "UIPolicy" handler with the primary file
                // name, and is not rethrown to the caller.
                string errorMessage = "Πρόβλημα με το αρχείο: " + dataFromSite.primaryFileName; ;
                ExceptionPolicy.HandleException(new ApplicationException(errorMessage, e), "UIPolicy");
            }

        }

    }
}
