/*
 * Bundles the text files that belong to one record set into in-memory VirtualFileData entries and
 * writes them back out. createBeanFromFiles picks a layout from the primary file path and reads
 * the primary file and any related data and header files through
 * VirtualFileData._createVirtualFile. It then reads the FEBSource stored in the matching
 * _c_processName file. createRealFiles does the reverse: each entry writes its own rows to the
 * folder, and the bean writes c_processName beside the primary file. Lookups and createRealFiles
 * need allFiles already set, while createVirtualFile and createVirtualFiles create the list when
 * it is null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using Newtonsoft.Json;
using System.IO;

namespace Utilities.Common.Beans
{
    /// <summary>
    /// Members are stored as text by name through ToString() in createRealFiles and read back with
    /// a case-sensitive Enum.Parse, so renaming a member stops older _c_processName files from
    /// parsing.
    /// </summary>
    public enum FEBSource
    {
        NONE,
        SYNT,
        SYNC,
        RETRIEVE_PRESCRIPTION
    }
    public class FilesEquivalentBean
    {
        /// <summary>
        /// Stays NONE until createBeanFromFiles sets it from the _c_processName file, and
        /// createRealFiles writes it out only when primaryFileName contains _pre.
        /// </summary>
        public FEBSource c_processName;
        /// <summary>
        /// Holds the name, without .txt, of the file the bean was built from; createRealFiles
        /// derives the _c_processName file name from it.
        /// </summary>
        public string primaryFileName;
        /// <summary>
        /// Null on a new bean. Each entry may carry a data list, a header list, or both, under
        /// separate names.
        /// </summary>
        public IList<VirtualFileData> allFiles;
        #region VirtualFileData
        /// <summary>
        /// Επιστρέφει το IList με τα δεδομένα που αντιστοιχούν στο δοθέν όνομα αρχείου. Εάν δεν βρεθεί επιστρέφει exception
        /// </summary>
        /// <typeparam name="T">
        /// ο τύπος των δεδομένων </typeparam>
        public IList<T> retrieveVirtualFileDataByName<T>(string fileName)
        {
            // Walks allFiles in order and returns at the first entry whose fName, checked before
            // fHeaderName, equals fileName. Each element is cast to T into a new list, so an
            // element that is not a T throws InvalidCastException.
            foreach (VirtualFileData virtualFile in allFiles)
            {
                if (virtualFile.fName == fileName)
                    return (from x in virtualFile.fData select (T)x).ToList();
                if (virtualFile.fHeaderName == fileName)
                    return (from x in virtualFile.fHeaderData select (T)x).ToList();
            }
            // Reached only when no entry's data or header name matches; fileName is passed as the
            // paramName of the exception.
            throw new ArgumentException("Argument not found in FilesEquivalentBean.", fileName);
        }
        /// <summary>
        /// Unlike virtualFileExists, this matches data names only, so a name that exists only as a
        /// header returns false.
        /// </summary>
        public bool ContainsVirtualFile(string fileName)
        {
            foreach (VirtualFileData virtualFile in allFiles)
            {
                if (virtualFile.fName == fileName)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Adds a data-only entry with no header. allFiles is created on first use, so this works
        /// on a fresh bean.
        /// </summary>
        public void createVirtualFile(string fName, IList<object> fData)
        {
            VirtualFileData virtualFile = new VirtualFileData();
            virtualFile.fName = fName;
            virtualFile.fData = fData;
            if (allFiles == null)
                allFiles = new List<VirtualFileData>();
            allFiles.Add(virtualFile);
        }
        /// <summary>
        /// Works like createVirtualFile but also sets the header name and rows in the same entry,
        /// so retrieveVirtualFileDataByName finds either list by its own name.
        /// </summary>
        public void createVirtualFiles(string fName, IList<object> fData, string fHeaderName, IList<object> fHeaderData)
        {
            VirtualFileData virtualFile = new VirtualFileData();
            virtualFile.fName = fName;
            virtualFile.fData = fData;
            virtualFile.fHeaderName = fHeaderName;
            virtualFile.fHeaderData = fHeaderData;
            if (allFiles == null)
                allFiles = new List<VirtualFileData>();
            allFiles.Add(virtualFile);
        }
        /// <summary>
        /// Writes every entry first and then the c_processName marker; allFiles must be non-null
        /// here.
        /// </summary>
        public void createRealFiles(string folder)
        {
            foreach (VirtualFileData virtualFile in allFiles)
            {
                virtualFile._createRealFile(folder);
            }

            //c_processName
            if (primaryFileName != null)
            {
                // The marker name comes from replacing every _pre in primaryFileName. For example,
                // abc_pre gives abc_c_processName.txt, which is the path createBeanFromFiles reads
                // back for abc_pre.txt.
                if (primaryFileName.Contains("_pre"))
                {
                    Utils.createFileAndInsertData(folder + Path.DirectorySeparatorChar + primaryFileName.Replace("_pre", "_c_processName") + ".txt", new List<string>() { c_processName.ToString() });
                }
            }
        }
        /// <summary>
        /// Matches an entry by either its data name or its header name, through _virtuaFileExists.
        /// </summary>
        public bool virtualFileExists(string vfName)
        {
            foreach (VirtualFileData virtualFile in allFiles)
            {
                if (virtualFile._virtuaFileExists(vfName))
                    return true;
            }
            return false;
        }

        #endregion VirtualFileData
        #region Static methods
        /// <summary>
        /// Builds a bean from the path of a primary .txt file. The branches are tested with
        /// Contains in order, the first match decides which related files are loaded, and the last
        /// branch is the default for any other name.
        /// </summary>
        public static FilesEquivalentBean createBeanFromFiles(string filePathName)
        {
            FilesEquivalentBean febean = new FilesEquivalentBean();
            // For example, /d/abc_pre.txt gives fileName abc_pre; Replace removes every .txt in
            // the name, not only the extension.
            string fileName = Path.GetFileName(filePathName).Replace(".txt", "");

            // In this layout only the primary file is loaded, with no header.
            if (filePathName.Contains(AppConfigManager.dapyMultiInsertsResultsFileName))
            {
                febean.allFiles = new List<FilesEquivalentBean.VirtualFileData>();
                febean.primaryFileName = fileName;
                VirtualFileData vfile1 = VirtualFileData._createVirtualFile<string>(fileName, filePathName, null, null);
                // _createVirtualFile returns null when neither of its files exists, so an absent
                // file simply leaves no entry.
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
            }
            else if (filePathName.Contains(AppConfigManager.dapySyncResultsFileName))
            {
                string fName = fileName;
                // The header sits beside the primary file: x_pre.txt pairs with x_pre_h.txt, and
                // both are held in one entry.
                string fHeaderName = fileName.Replace("_pre", "_pre_h");
                febean.allFiles = new List<FilesEquivalentBean.VirtualFileData>();
                febean.primaryFileName = fName;
                VirtualFileData vfile1 = VirtualFileData._createVirtualFile<string>(fName, filePathName, fHeaderName, filePathName.Replace("_pre.txt", "_pre_h.txt"));
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
            }
            else if (filePathName.Contains("doctorBudgets_pre.txt"))
            {
                string fName = fileName;
                string fHeaderName = fileName.Replace("doctorBudgets_pre", "doctorBudgets_pre_h");
                febean.allFiles = new List<FilesEquivalentBean.VirtualFileData>();
                febean.primaryFileName = fName;
                VirtualFileData vfile1 = VirtualFileData._createVirtualFile<string>(fName, filePathName, fHeaderName, filePathName.Replace("doctorBudgets_pre.txt", "doctorBudgets_pre_h.txt"));
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
            }
            else if (filePathName.Contains("doctor_pre.txt"))
            {
                // The primary file is loaded alone, then a second entry pairs doctor_contacts with
                // doctor_contacts_h from the same folder.
                string fName = fileName;
                string fName2 = fileName.Replace("doctor_pre", "doctor_contacts");
                string fHeaderName = fileName.Replace("doctor_pre", "doctor_contacts_h");
                febean.allFiles = new List<FilesEquivalentBean.VirtualFileData>();
                febean.primaryFileName = fName;
                VirtualFileData vfile1 = VirtualFileData._createVirtualFile<string>(fName, filePathName, null, null);
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
                vfile1 = VirtualFileData._createVirtualFile<string>(fName2, filePathName.Replace("doctor_pre.txt", "doctor_contacts.txt"), fHeaderName, filePathName.Replace("doctor_pre.txt", "doctor_contacts_h.txt"));
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
            }
            else if (filePathName.Contains("patient_pre.txt"))
            {
                string fName = fileName;
                febean.allFiles = new List<FilesEquivalentBean.VirtualFileData>();
                febean.primaryFileName = fName;
                VirtualFileData vfile1 = VirtualFileData._createVirtualFile<string>(fName, filePathName, null, null);
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
            }
            else if (filePathName.Contains("_ref_pre.txt"))
            {
                // The primary file is stored without a header, and a second entry pairs the _exams
                // rows with the _exams_h header.
                string fName = fileName;
                string fName2 = fileName.Replace("_ref_pre", "_exams");
                string fHeaderName = fileName.Replace("_ref_pre", "_exams_h");
                febean.allFiles = new List<FilesEquivalentBean.VirtualFileData>();
                febean.primaryFileName = fName;
                VirtualFileData vfile1 = VirtualFileData._createVirtualFile<string>(fName, filePathName, null, null);
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
                vfile1 = VirtualFileData._createVirtualFile<string>(fName2, filePathName.Replace("_ref_pre.txt", "_exams.txt"), fHeaderName, filePathName.Replace("_ref_pre.txt", "_exams_h.txt"));
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
            }
            else if (filePathName.Contains("_visit_pre.txt"))
            {
                string fName = fileName;
                febean.allFiles = new List<FilesEquivalentBean.VirtualFileData>();
                febean.primaryFileName = fName;
                VirtualFileData vfile1 = VirtualFileData._createVirtualFile<string>(fName, filePathName, null, null);
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
            }
            else
            {
                // Default layout: for /d/abc_pre.txt this loads abc_pre, then an entry named
                // abc_meds with rows from /d/abc_meds.txt and header abc_meds_h from
                // /d/abc_meds_h.txt.
                string fName = fileName;
                string fName2 = fileName.Replace("_pre", "_meds");
                string fHeaderName = fileName.Replace("_pre", "_meds_h");
                febean.allFiles = new List<FilesEquivalentBean.VirtualFileData>();
                febean.primaryFileName = fName;
                VirtualFileData vfile1 = VirtualFileData._createVirtualFile<string>(fName, filePathName, null, null);
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
                vfile1 = VirtualFileData._createVirtualFile<string>(fName2, filePathName.Replace("_pre.txt", "_meds.txt"), fHeaderName, filePathName.Replace("_pre.txt", "_meds_h.txt"));
                if (vfile1 != null)
                    febean.allFiles.Add(vfile1);
            }



            //c_processName
            string c_processName_FilePathName = filePathName.Replace("_pre.txt", "_c_processName.txt");
            // The marker file is required for every layout. By this point _createVirtualFile has
            // already read the data files and passed them to
            // Utils.deleteFilesFromFolderAndSubFolder.
            if (File.Exists(c_processName_FilePathName))
            {
                // Only the first row is used, and its text must match a FEBSource member name
                // exactly. For example, SYNC gives FEBSource.SYNC; any other text makes Enum.Parse
                // throw.
                string val = Utils.createListFromFileRows(c_processName_FilePathName)[0];
                febean.c_processName = (FEBSource)Enum.Parse(typeof(FEBSource), val, false);
                // The marker is handed to Utils.deleteFilesFromFolderAndSubFolder only after its
                // value has been parsed.
                Utils.deleteFilesFromFolderAndSubFolder(Path.GetDirectoryName(c_processName_FilePathName), fileName.Replace("_pre", "_c_processName"));
            }
            else
            {
                throw new ArgumentException("Old data error files without *.c_processName.txt file.");
            }

            return febean;
        }

        #endregion Static methods
        #region
        /// <summary>
        /// Represents one logical file: a data list under fName and an optional header list under
        /// fHeaderName, where either name may be null.
        /// </summary>
        public class VirtualFileData
        {
            public string fName;
            public IList<object> fData;
            public string fHeaderName;
            public IList<object> fHeaderData;
            /// <summary>
            /// Writes fName.txt and fHeaderName.txt into folder, each only when its name is set and
            /// its list is non-empty. The first element's runtime type picks the format, so that
            /// element must be non-null.
            /// </summary>
            public void _createRealFile(string folder)
            {
                if (fName != null)
                {
                    if (fData.Count != 0)
                    {
                        if (fData[0].GetType() == typeof(string))
                        {
                            // String rows are written one per element.
                            Utils.createFileAndInsertData(folder + Path.DirectorySeparatorChar + fName + ".txt", (from i in fData select i.ToString()).ToList());
                        }
                        else
                        {
                            // Any other element type is written as one JSON array string. If
                            // serialization throws, createFileAndInsertData is still called, with
                            // the literal NotImplemented as the text.
                            string serializedData = "NotImplemented";
                            try
                            {
                                serializedData = JsonConvert.SerializeObject(fData);
                            }
                            catch
                            { }
                            Utils.createFileAndInsertData(folder + Path.DirectorySeparatorChar + fName + ".txt", serializedData);
                        }
                    }
                }
                if (fHeaderName != null)
                {
                    if (fHeaderData.Count != 0)
                    {
                        if (fHeaderData[0].GetType() == typeof(string))
                        {
                            Utils.createFileAndInsertData(folder + Path.DirectorySeparatorChar + fHeaderName + ".txt", (from i in fHeaderData select i.ToString()).ToList());
                        }
                        else
                        {
                            string serializedData = "NotImplemented";
                            try
                            {
                                serializedData = JsonConvert.SerializeObject(fHeaderData);
                            }
                            catch
                            { }
                            Utils.createFileAndInsertData(folder + Path.DirectorySeparatorChar + fHeaderName + ".txt", serializedData);
                        }
                    }
                }

            }

            /// <summary>
            /// Reads the data and header files into one entry and returns null when neither file
            /// exists. Only TClass string is supported; any other type throws
            /// NotImplementedException once a file is found.
            /// </summary>
            public static VirtualFileData _createVirtualFile<TClass>(string fName, string fPathName, string fHeaderName, string fHeaderPathName)
            {
                VirtualFileData virtualFile = null;
                if (fName != null)
                {
                    if (File.Exists(fPathName))
                    {
                        virtualFile = new VirtualFileData();
                        virtualFile.fName = fName;
                        if (typeof(TClass) == typeof(string))
                        {
                            virtualFile.fData = Utils.createListFromFileRows(fPathName);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }
                    }
                }
                // The header is read even when the data file is missing, which gives an entry with
                // a null fName and fData.
                if (fHeaderName != null)
                {
                    if (File.Exists(fHeaderPathName))
                    {
                        if (virtualFile == null)
                            virtualFile = new VirtualFileData();
                        virtualFile.fHeaderName = fHeaderName;
                        if (typeof(TClass) == typeof(string))
                        {
                            virtualFile.fHeaderData = Utils.createListFromFileRows(fHeaderPathName);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }
                    }
                }

                // The delete helper is called only after both reads, so each file is loaded before
                // it is handed over. File.Exists returns false for a null path, which skips a
                // header that was never given.
                if (File.Exists(fPathName))
                {
                    Utils.deleteFilesFromFolderAndSubFolder(Path.GetDirectoryName(fPathName), fName);
                }

                if (File.Exists(fHeaderPathName))
                {
                    Utils.deleteFilesFromFolderAndSubFolder(Path.GetDirectoryName(fHeaderPathName), fHeaderName);
                }

                return virtualFile;
            }

            /// <summary>
            /// Uses an exact, case-sensitive comparison, and a null srch matches an entry whose
            /// data or header name is null.
            /// </summary>
            public bool _virtuaFileExists(string srch)
            {
                if (fName == srch || fHeaderName == srch)
                    return true;

                return false;
            }
        }
        #endregion
    }
}
