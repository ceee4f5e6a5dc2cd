/*
 * Imports downloaded master-data pages into the sync data context: medicines, medicine–disease
 * links, medicine and examination SPC filters, ICD10 and ICPC2 codes, and EU social insurance
 * bodies. Every method reads a named data list from the FilesEquivalentBean and requires each
 * entry to be a list of the matching generated page type. It then walks pages and their items,
 * pushes progress text to the UI thread, checks each item's required ids, and hands the item to a
 * GetOrCreate or CreateOrUpadte helper. Save runs once on cntxForSync after all items; all but the
 * EU insurance import first record the first "Update" entry through UpdateMasterDataUpdate. Any
 * failure is rethrown as an ApplicationException whose message carries how many items had been
 * handled.
 */
using Postman;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Utilities;
using eDoctor.Common;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using NPOI.Util;
using Microsoft.Win32;
using System.Security.Principal;
using System.Runtime.Serialization.Json;
using Utilities.Common.Beans;
using Telerik.Windows.Data;
using Microsoft.Web.WebView2.Core;
using Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedICD10;
using Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedICPC2s;
using Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicines;
using Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicinesDiseases;
using Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicinesSPCFilters;
using Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExaminationsSPCFilters;
using Model.DoctorApi.GeneratedClassFromXSD.GetEUCountriesSocInsurance;
using NPOI.Util.Collections;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel : NavigationViewModel
    {
        //MDMedicines
        private void saveMDMedicinesToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            // Counts only items passed to GetOrCreateMDMedicine, and is reported as the failing
            // position. Items skipped for having no commercial name are not counted. If two
            // medicines are saved and the third has a blank barcode, the message reports position
            // 2.
            int counter = 0;
            try
            {
                // Collects insert statements only while bBuildMDSQLFiles is set. The script files
                // are written after Save returns.
                MDInsertsSQLKreator clsSQLCreator = new MDInsertsSQLKreator();

                MDMedicineRepository medRepository = new MDMedicineRepository(cntxForSync);
                MDExecutionUnitRepository execUnitRepository = new MDExecutionUnitRepository(cntxForSync);
                MDActiveSubstanceRepository activeSubstanceRepository = new MDActiveSubstanceRepository(cntxForSync);
                MDDiseaseRepository diseaseRepository = new MDDiseaseRepository(cntxForSync);

                // The two "new" lists are passed to GetOrCreateMDMedicine for every medicine. The
                // two "old" snapshots are loaded once, before any item is handled. After the loop,
                // a new entry is added to its repository only if no snapshot entry has the same
                // ID.
                List<MDExecutionUnit> newExecUnitCol = new List<MDExecutionUnit>();
                List<MDExecutionUnit> oldExecUnitCol = execUnitRepository.All().ToList();
                List<MDActiveSubstance> newActiveSubstances = new List<MDActiveSubstance>();
                List<MDActiveSubstance> oldActiveSubstances = activeSubstanceRepository.All().ToList();

                // Only the first element of the update list is used, so that list must not be
                // empty. If it is, the indexing below throws and the error is wrapped like any
                // other failure.
                IList<object> objectsLst = dataFromSite.retrieveVirtualFileDataByName<object>("MDMedicinesData");
                IList<object> objectsUpdate = dataFromSite.retrieveVirtualFileDataByName<object>("MDMedicinesUpdate");

                foreach (var objMedPage in objectsLst)
                {
                    // Any entry that is not a list of medicine pages aborts the whole import
                    // through the generic exception below.
                    if (objMedPage is List<SearchNewOrUpdatedMedicines>)
                    {
                        List<SearchNewOrUpdatedMedicines> data = objMedPage as List<SearchNewOrUpdatedMedicines>;

                        foreach (var PageMed in data)
                        {
                            // totalEntries is compared as a string, so only the exact text "0"
                            // leaves the queue panel as it is. These methods only ever set it to
                            // Visible and never hide it.
                            if (!PageMed.totalEntries.Equals("0"))
                            {
                                // Dispatcher.Invoke runs the lambda on the UI thread and blocks
                                // until it finishes. The bound properties are therefore changed on
                                // the dispatcher thread, and nothing is set when there is no main
                                // window.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueMDVisibility = Visibility.Visible;
                                    }
                                }));
                            }
                            foreach (var item in PageMed.contents)
                            {
                                // The Invoke is synchronous, so the captured counter still holds
                                // its value from before this item is handled. For the first item
                                // of a 120-entry page the label ends in "0/120". QueueLength shows
                                // how many virtual file blocks are still queued.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                        QueueSaveMasterData = "Αποθήκευση Φαρμάκων: " + counter.ToString() + "/" + PageMed.totalEntries;
                                    }
                                }));
                                // A null id makes Trim throw a NullReferenceException, and that is
                                // wrapped the same way as this explicit error. The barcode, by
                                // contrast, is checked for null first.
                                if (item.id.Trim() == "")
                                {
                                    throw new Exception("Tried to enter medicine with empty id.");
                                }
                                if (item.barcode == null || item.barcode.Trim() == "")
                                {
                                    throw new Exception("Tried to enter medicine with empty barcode.");
                                }
                                // A medicine with a missing or blank commercial name is skipped
                                // silently: nothing is stored, no SQL is built and the counter
                                // does not move.
                                if (item.commercialName != null && !item.commercialName.Trim().Equals(""))
                                {
                                    MDMedicine medicine = GetOrCreateMDMedicine(item, medRepository, newExecUnitCol, newActiveSubstances);
                                    counter++;
                                    // The SQL statement is built from the entity the helper
                                    // returns, not from the raw page item.
                                    if (bBuildMDSQLFiles)
                                    {
                                        clsSQLCreator.addMDMedicineInsertSQLString(medicine);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("WHOAAAA");
                    }
                }
                // Each candidate execution unit is checked against the whole snapshot by ID with a
                // linear scan, so the cost grows with new × old counts. Units that already existed
                // before the import are not added again.
                foreach (MDExecutionUnit execUnit in newExecUnitCol)
                {
                    bool isin = false;
                    foreach (MDExecutionUnit oldExecUnit in oldExecUnitCol)
                    {
                        if (execUnit.ID == oldExecUnit.ID)
                        {
                            isin = true;
                        }
                    }
                    if (!isin)
                    {
                        execUnitRepository.Add(execUnit);
                    }
                }
                int changeCounter = 0;
                // Same ID-membership test as for execution units, applied to the active substances
                // the medicine helper collected.
                foreach (MDActiveSubstance activeSubstance in newActiveSubstances)
                {
                    bool isin = false;
                    foreach (MDActiveSubstance oldActiveSubstance in oldActiveSubstances)
                    {
                        if (activeSubstance.ID == oldActiveSubstance.ID)
                        {
                            isin = true;
                        }
                    }
                    if (!isin)
                    {
                        activeSubstanceRepository.Add(activeSubstance);
                        changeCounter++;
                    }
                }
                // The update record is passed to the same context before Save, so it is stored by
                // that single Save call together with the imported rows.
                UpdateMasterDataUpdate(objectsUpdate[0], cntxForSync);
                // This is the only Save in the method. An exception anywhere above leaves it
                // unreached and goes straight to the wrapping catch.
                string str = cntxForSync.Save();
                if (bBuildMDSQLFiles)
                {
                    // Written only after Save succeeds. The execution-unit script is built from
                    // the full newExecUnitCol, which includes units whose IDs were already in the
                    // database.
                    clsSQLCreator.CreateSQLScript("MDMedicinesInsert.txt");
                    MDInsertsSQLKreator clsSQLCreatorExecutionUnit = new MDInsertsSQLKreator();
                    clsSQLCreatorExecutionUnit.addMDExecutionUnitsListInsertSQLString(newExecUnitCol);
                    clsSQLCreatorExecutionUnit.CreateSQLScript("MDExecutionUnitsInsert.txt");
                }
            }
            catch (Exception e)
            {
                // Wraps the original exception as the inner exception. The Greek message names the
                // medicines file and the position taken from counter.
                string data = "Πρόβλημα με το αρχείο φαρμάκων στην θέση " + counter;
                throw new ApplicationException(data, e);
            }

        }

        //MDMedicineDiseases
        private void saveMDMedDiseasesToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            // Number of links passed to the helper, reported as the failing position in the
            // wrapped error.
            int counter = 0;
            try
            {
                MDMedicineDiseaseRepository medDiseaseRepository = new MDMedicineDiseaseRepository(cntxForSync);
                MDDiseaseRepository diseaseRepository = new MDDiseaseRepository(cntxForSync);
                IList<object> objectsLst = dataFromSite.retrieveVirtualFileDataByName<object>("MDMedDiseasesData");
                IList<object> objectsUpdate = dataFromSite.retrieveVirtualFileDataByName<object>("MDMedDiseasesUpdate");
                // Loaded once and passed to every CreateOrUpadte_MDMedicineDiseaseAndMDDisease
                // call, so all links in the run share this one disease list.
                IList<MDDisease> oldDiseases = diseaseRepository.All();

                foreach (var objMedDiseasePage in objectsLst)
                {
                    // A page list of any other type aborts the whole import through the generic
                    // exception below.
                    if (objMedDiseasePage is List<SearchNewOrUpdatedMedicinesDiseases>)
                    {
                        List<SearchNewOrUpdatedMedicinesDiseases> data = objMedDiseasePage as List<SearchNewOrUpdatedMedicinesDiseases>;

                        foreach (var PageMedDisease in data)
                        {
                            // Only the exact string "0" skips showing the queue panel.
                            if (!PageMedDisease.totalEntries.Equals("0"))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueMDVisibility = Visibility.Visible;
                                    }
                                }));
                            }
                            foreach (var item in PageMedDisease.contents)
                            {
                                // Synchronous UI-thread update. The label shows the count from
                                // before this item.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                        QueueSaveMasterData = "Αποθήκευση Ασθενειών: " + counter.ToString() + "/" + PageMedDisease.totalEntries;
                                    }
                                }));
                                // The null check on item runs first thanks to short-circuit
                                // evaluation. A null disease, or a null id field, throws a
                                // NullReferenceException instead, which is wrapped the same way.
                                if (item == null || item.id.Trim() == "" || item.medicineId.Trim() == "" || item.disease.id.Trim() == "")
                                {
                                    throw new Exception("Tried to enter medDisease with no disease or empty id or empty disease id or empty medicineId");
                                }
                                CreateOrUpadte_MDMedicineDiseaseAndMDDisease(item, medDiseaseRepository, oldDiseases);
                                counter++;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("WHOAAAA");
                    }
                }
                // Re-reads the repository after the loop. Any disease in the earlier list that
                // this read does not return is added, so the shared list can carry diseases that
                // were placed in it during the loop. Except compares with MDDisease's default
                // equality, so a match depends on how that type implements Equals.
                IList<MDDisease> diseases = diseaseRepository.All();
                IEnumerable<MDDisease> dis = oldDiseases.Except(diseases);
                foreach (MDDisease item in dis)
                {
                    diseaseRepository.Add(item);
                }
                // Requires at least one entry in the update list; it is recorded in the same
                // context before the single Save.
                UpdateMasterDataUpdate(objectsUpdate[0], cntxForSync);
                string str = cntxForSync.Save();
            }
            catch (Exception e)
            {
                // The Greek message names the medicine-disease file and the position taken from
                // counter.
                string data = "Πρόβλημα με το αρχείο ασθενειών φαρμάκων στην θέση " + counter;
                throw new ApplicationException(data, e);
            }

        }

        //MDMedicines SPC Filters
        private void saveMDMedSPCFiltersToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            // Number of filters passed to the helper, reported as the failing position.
            int counter = 0;
            try
            {
                // Filters are written through cntxForSync; cntxForLookup is passed to the helper
                // for each item.
                MDMedicineSPCFilterRepository medSPCFiltersRepository = new MDMedicineSPCFilterRepository(cntxForSync);
                IList<object> objectsLst = dataFromSite.retrieveVirtualFileDataByName<object>("MDMedSPCFiltersData");
                IList<object> objectsUpdate = dataFromSite.retrieveVirtualFileDataByName<object>("MDMedSPCFiltersUpdate");

                foreach (var objMedSPCFiltersPage in objectsLst)
                {
                    // Any other entry type aborts the import through the generic exception below.
                    if (objMedSPCFiltersPage is List<SearchNewOrUpdatedMedicinesSPCFilters>)
                    {
                        List<SearchNewOrUpdatedMedicinesSPCFilters> data = objMedSPCFiltersPage as List<SearchNewOrUpdatedMedicinesSPCFilters>;

                        foreach (var PageMedSPCFilters in data)
                        {
                            // The queue panel is shown unless the page's total is exactly the
                            // string "0".
                            if (!PageMedSPCFilters.totalEntries.Equals("0"))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueMDVisibility = Visibility.Visible;
                                    }
                                }));
                            }
                            foreach (var item in PageMedSPCFilters.contents)
                            {
                                // Synchronous UI-thread update; the label shows the count from
                                // before this item.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                        QueueSaveMasterData = "Αποθήκευση SPC Φίλτρων: " + counter.ToString() + "/" + PageMedSPCFilters.totalEntries;
                                    }
                                }));
                                // Only id and medicineId are checked for blank values. A null item
                                // short-circuits to this error, while a null id field throws a
                                // NullReferenceException that is wrapped the same way.
                                if (item == null || item.id.Trim() == "" || item.medicineId.Trim() == "")
                                {
                                    throw new Exception("Tried to enter medSPCFilter with empty id or empty icd10 id or empty medicineId");
                                }
                                // The returned filter is not used further here; the helper's work
                                // on the repository is what Save persists.
                                MDMedicineSPCFilter medSPCFilter = GetOrCreateMDMedicineSPCFilter(item, medSPCFiltersRepository, cntxForLookup);
                                counter++;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("WHOAAAA");
                    }
                }
                // Records the first update entry in the same context, then one Save stores
                // everything.
                UpdateMasterDataUpdate(objectsUpdate[0], cntxForSync);
                string str = cntxForSync.Save();
            }
            catch (Exception e)
            {
                // The Greek message names the SPC filter file and the position taken from counter.
                string data = "Πρόβλημα με το αρχείο SPC Φίλτρων στην θέση " + counter;
                throw new ApplicationException(data, e);
            }

        }

        //MDExaminations SPC Filters
        private void saveMDExamSPCFiltersToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            // Number of examination filters passed to the helper, reported as the failing
            // position.
            int counter = 0;
            try
            {
                // Filters are written through cntxForSync, while cntxForLookup goes to the helper.
                MDExaminationSPCFilterRepository examSPCFiltersRepository = new MDExaminationSPCFilterRepository(cntxForSync);
                IList<object> objectsLst = dataFromSite.retrieveVirtualFileDataByName<object>("MDExamSPCFiltersData");
                IList<object> objectsUpdate = dataFromSite.retrieveVirtualFileDataByName<object>("MDExamSPCFiltersUpdate");

                foreach (var objExamSPCFiltersPage in objectsLst)
                {
                    // A page list of any other type aborts the import.
                    if (objExamSPCFiltersPage is List<SearchNewOrUpdatedExaminationsSPCFilters>)
                    {
                        List<SearchNewOrUpdatedExaminationsSPCFilters> data = objExamSPCFiltersPage as List<SearchNewOrUpdatedExaminationsSPCFilters>;

                        foreach (var PageExamSPCFilters in data)
                        {
                            // The queue panel is shown unless the total is exactly "0".
                            if (!PageExamSPCFilters.totalEntries.Equals("0"))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueMDVisibility = Visibility.Visible;
                                    }
                                }));
                            }
                            foreach (var item in PageExamSPCFilters.contents)
                            {
                                // Synchronous UI-thread update; the label shows the count from
                                // before this item.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                        QueueSaveMasterData = "Αποθήκευση SPC Φίλτρων Εξετάσεων: " + counter.ToString() + "/" + PageExamSPCFilters.totalEntries;
                                    }
                                }));
                          
                                // Checks id and examinationId only. A null item short-circuits
                                // here, while a null field throws a NullReferenceException that is
                                // also wrapped.
                                if (item == null || item.id.Trim() == "" || item.examinationId.Trim() == "")
                                {
                                    throw new Exception("Tried to enter examSPCFilter with empty id or empty icd10 id or empty medicineId");
                                }
                                // Filters are stored through the repository inside the helper; the
                                // returned object is not used here.
                                MDExaminationSPCFilter examSPCFilter = GetOrCreateMDExaminationSPCFilter(item, examSPCFiltersRepository, cntxForLookup);
                                counter++;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("WHOAAAA");
                    }
                }
                // Records the first update entry before the single Save, so both are stored
                // together.
                UpdateMasterDataUpdate(objectsUpdate[0], cntxForSync);
                string str = cntxForSync.Save();
            }
            catch (Exception e)
            {
                // This text is the same as in the medicine SPC filter import; the inner exception
                // carries the specific cause.
                string data = "Πρόβλημα με το αρχείο SPC Φίλτρων στην θέση " + counter;
                throw new ApplicationException(data, e);
            }

        }

        //MDICD10s
        private void saveMDICD10ToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            // Number of ICD10 codes passed to the helper, reported as the failing position.
            int counter = 0;
            try
            {
                // Accumulates insert statements only when bBuildMDSQLFiles is set. They are
                // written to a file after Save.
                MDInsertsSQLKreator clsSQLCreator = new MDInsertsSQLKreator();

                MDICD10Repository icd10Repository = new MDICD10Repository(cntxForSync);
                IList<object> objectsLst = dataFromSite.retrieveVirtualFileDataByName<object>("MDICD10Data");
                IList<object> objectsUpdate = dataFromSite.retrieveVirtualFileDataByName<object>("MDICD10Update");

                // Any entry that is not a list of ICD10 pages aborts the import.
                foreach (var objICD10Page in objectsLst)
                {
                    if (objICD10Page is List<SearchNewOrUpdatedICD10>)
                    {
                        List<SearchNewOrUpdatedICD10> data = objICD10Page as List<SearchNewOrUpdatedICD10>;

                        foreach (var PageICD10 in data)
                        {
                            // Shows the queue panel unless the page total is exactly "0".
                            if (!PageICD10.totalEntries.Equals("0"))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueMDVisibility = Visibility.Visible;
                                    }
                                }));
                            }
                            foreach (var item in PageICD10.contents)
                            {
                                // Synchronous UI-thread update; the label shows the count from
                                // before this item.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                        QueueSaveMasterData = "Αποθήκευση ICD10: " + counter.ToString() + "/" + PageICD10.totalEntries;
                                    }
                                }));
                              
                                // Both id and code must be non-blank; a null value for either
                                // throws a NullReferenceException from Trim, which is wrapped too.
                                if (item.id.Trim() == "")
                                {
                                    throw new Exception("Tried to enter icd10 with empty id.");
                                }
                                if (item.code.Trim() == "")
                                {
                                    throw new Exception("Tried to enter icd10 with empty code.");
                                }
                                // The SQL statement below is built from this returned entity.
                                MDICD10 icd10 = GetOrCreateMDICD10(item, icd10Repository, cntxForLookup);
                                counter++;
                                if (bBuildMDSQLFiles)
                                {
                                    clsSQLCreator.addMDICD10InsertSQLString(icd10);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("WHOAAAA");
                    }
                }

                // Requires a non-empty update list; the update is recorded before the single Save.
                UpdateMasterDataUpdate(objectsUpdate[0], cntxForSync);
                string str = cntxForSync.Save();
                if (bBuildMDSQLFiles)
                {
                    // Written only after Save succeeds, so a failed import never produces the
                    // script file.
                    clsSQLCreator.CreateSQLScript("MDICD10sInsert.txt");
                }
            }
            catch (Exception e)
            {
                // The Greek message names the ICD10 file and the position taken from counter.
                string data = "Πρόβλημα με το αρχείο ICD10 στην θέση " + counter;
                throw new ApplicationException(data, e);
            }

        }

        //MDICPC2s
        private void saveMDICPC2ToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            // Number of ICPC2 codes passed to the helper, reported as the failing position.
            int counter = 0;
            try
            {
                // Codes are written through cntxForSync, while cntxForLookup is passed to the
                // helper.
                MDICPC2Repository icpc2Repository = new MDICPC2Repository(cntxForSync);
                IList<object> objectsLst = dataFromSite.retrieveVirtualFileDataByName<object>("MDICPC2Data");
                IList<object> objectsUpdate = dataFromSite.retrieveVirtualFileDataByName<object>("MDICPC2Update");

                foreach (var objICPC2Page in objectsLst)
                {
                    // Any entry that is not a list of ICPC2 pages aborts the import.
                    if (objICPC2Page is List<SearchNewOrUpdatedICPC2s>)
                    {
                        List<SearchNewOrUpdatedICPC2s> data = objICPC2Page as List<SearchNewOrUpdatedICPC2s>;

                        foreach (var PageICPC2 in data)
                        {
                            // Shows the queue panel unless the page total is exactly "0".
                            if (!PageICPC2.totalEntries.Equals("0"))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueMDVisibility = Visibility.Visible;
                                    }
                                }));
                            }
                            foreach (var item in PageICPC2.contents)
                            {
                                // Synchronous UI-thread update; the label shows the count from
                                // before this item.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                        QueueSaveMasterData = "Αποθήκευση ICPC2: " + counter.ToString() + "/" + PageICPC2.totalEntries;
                                    }
                                }));
                               
                                // Both id and code must be non-blank; a null value for either
                                // throws from Trim and is wrapped the same way.
                                if (item.id.Trim() == "")
                                {
                                    throw new Exception("Tried to enter icpc2 with empty id.");
                                }
                                if (item.code.Trim() == "")
                                {
                                    throw new Exception("Tried to enter icpc2 with empty code.");
                                }
                                // The returned entity is not used here; the helper's changes to
                                // the repository are what Save stores.
                                MDICPC2 icpc2 = GetOrCreateMDICPC2(item, icpc2Repository, cntxForLookup);
                                counter++;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("WHOAAAA");
                    }
                }
                // Records the first update entry in the same context, then one Save stores
                // everything.
                UpdateMasterDataUpdate(objectsUpdate[0], cntxForSync);
                string str = cntxForSync.Save();
            }
            catch (Exception e)
            {
                // The Greek message names the ICPC2 file and the position taken from counter.
                string data = "Πρόβλημα με το αρχείο ICPC2 στην θέση " + counter;
                throw new ApplicationException(data, e);
            }

        }

        //MDSocialInsuranceEUCountries
        private void saveMDSocosialInsuranceCountriesEUToDB(FilesEquivalentBean dataFromSite, IDataContext cntxForSync, IDataContext cntxForLookup)
        {
            // Number of insurance bodies passed to the helper, reported as the failing position.
            int counter = 0;
            try
            {
                MDInsertsSQLKreator clsSQLCreator = new MDInsertsSQLKreator();

                // Only the data list is read for this import. No "Update" list is fetched, and
                // UpdateMasterDataUpdate is not called before Save.
                MDSocialInsuranceEUCountryFromRepository socInsuranceEUCountries = new MDSocialInsuranceEUCountryFromRepository(cntxForSync);
                IList<object> objectsLst = dataFromSite.retrieveVirtualFileDataByName<object>("MDSocialInsuranceEUCountries");

                foreach (var objpage in objectsLst)
                {
                    // Any entry that is not a list of EU insurance pages aborts the import.
                    if (objpage is List<GetEUCountriesSocInsurance>)
                    {
                        List<GetEUCountriesSocInsurance> data = objpage as List<GetEUCountriesSocInsurance>;

                        foreach (var collection in data)
                        {
                            // Shows the queue panel unless the collection's total is exactly "0".
                            if (!collection.totalEntries.Equals("0"))
                            {
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueMDVisibility = Visibility.Visible;
                                    }
                                }));
                            }
                            foreach (var item in collection.contents)
                            {
                                // Synchronous UI-thread update; the label shows the count from
                                // before this item.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    if (Application.Current.MainWindow != null)
                                    {
                                        QueueLength = AppConfigManager.virtualFilesBlockCol.Count().ToString();
                                        QueueSaveMasterData = "Αποθήκευση Ασφαλιστικών Φορέων Ε.Ε.: " + counter.ToString() + "/" + collection.totalEntries;
                                    }
                                }));
                              
                                // Only the id is checked. A null id throws a
                                // NullReferenceException from Trim, which is wrapped like the
                                // explicit error.
                                if (item.id.Trim() == "")
                                {
                                    throw new Exception("Tried to enter SocialInsurance from EU country  with empty id.");
                                }
                                // The entity is created or found through the repository on
                                // cntxForSync; cntxForLookup is passed along for the helper's use.
                                MDSocialInsuranceEUCountry soc = GetOrCreateMDSocialInsuraceEUCountry(item, socInsuranceEUCountries, cntxForLookup);
                                counter++;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("WHOAAAA");
                    }
                }

                // The only Save, reached only after every item has been handled without error.
                string str = cntxForSync.Save();
              
            }
            catch (Exception e)
            {
                // The Greek message names the EU insurance body file and the position taken from
                // counter.
                string data = "Πρόβλημα με το αρχείο  Ασφαλιστικού Φορέα Ε.Ε στην θέση " + counter;
                throw new ApplicationException(data, e);
            }

        }
    }
}
