/*
 * Finds patient receipt PDFs in a folder by the date held in their file names, extracts each one's
 * text with pdftotext.exe, parses that text back into ReceiptData, groups the results by calendar
 * month and hands them to XlsReceiptExporter; it also fills PDF receipt templates from a field
 * dictionary with iTextSharp. The monthly path runs on a BackgroundWorker. GetPDFDirectories and
 * IsInTimeRange select the files, one task per file runs ExecuteCommand, ReadTxt and
 * FilterTheReceipt, and the completed handler sets branch data and exports. The PDF writers and
 * FilterTheReceipt share conventions: the series is written in square brackets, the description is
 * wrapped in ʿ and ʾ, and receipt file names hold the number in parentheses and a ddMMyyyy date
 * after the first underscore. Worker threads push progress text and the busy flag onto the App
 * object through the UI dispatcher.
 */
namespace eDoctor.Common
{
    using eDoctor.Entities;
    using eDoctor.Repositories;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Data;
    using CommonServiceLocator;
    using System.Globalization;
    using Telerik.Windows.Controls;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using System.Windows.Threading;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using eDoctor.Common.XlsExporters;
    using Postman;
    using iTextSharp.text;
    using iTextSharp.text.pdf;
    using Utilities;
    using eDoctor.Model;

    /// <summary>
    /// Has no fields; the only state its methods share is the App object reached through
    /// Application.Current and the files they create on disk.
    /// </summary>
    public class ReceiptUtils
    {
        /// <summary>
        /// Both bounds parse as dd/MM/yyyy at midnight and IsInTimeRange includes both ends, so an
        /// end of 10/02/2024 still takes receipts named with 10022024. fieldValues must hold
        /// StartDateMonth and EndDateMonth, or the lookups throw before the worker starts; the scan
        /// and export happen after this method returns.
        /// </summary>
        public void PrintMontlyReceipts(string eDoctorPatientReceiptsPath, Dictionary<string, string> fieldValues)
        {
            DateTime startDate = DateTime.ParseExact(fieldValues["StartDateMonth"], "dd/MM/yyyy", CultureInfo.InvariantCulture);
            DateTime endDate = DateTime.ParseExact(fieldValues["EndDateMonth"], "dd/MM/yyyy", CultureInfo.InvariantCulture);

            // DoWork runs off the UI thread, so its UI updates go through
            // LocalBusyIndicatorMessage and GlobalBusyIndicator, and the grouped list reaches the
            // completed handler through e.Result.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                // ErrorMessages collects the names of files whose task threw, for the message box;
                // ExceptionList collects detail lines for every failure, including pdftotext
                // failures that never reach ErrorMessages.
                List<string> ErrorMessages = new List<string>();
                List<string> ExceptionList = new List<string>();
                try
                {
                    // Returns bare file names, which is why every use below prefixes
                    // eDoctorPatientReceiptsPath or a temp folder.
                    List<string> ListToProcess = GetPDFDirectories(eDoctorPatientReceiptsPath, startDate, endDate);
                    string totalReceipts = ListToProcess.Count.ToString();

                    // busy Message
                    LocalBusyIndicatorMessage = "Εξαγωγή " + totalReceipts + " Αποδείξεων.";
                    GlobalBusyIndicator(true);

                    // create a list for model
                    int numberOfMonth = (endDate.Year - startDate.Year) * 12 + endDate.Month - startDate.Month + 1;
                    List<ReceiptsPerMonth> totalReceiptsList = new List<ReceiptsPerMonth>(); // small

                    // start the tasks
                    int processedcount = 1;
                    // Starts one task per file name; each task returns ReceiptData, or null on
                    // failure, and any null later fails the whole run. processedcount starts at 1,
                    // so the first progress text counts the first file as 1 of the total.
                    Task<ReceiptData>[] taskArray = ListToProcess.Select(p =>
                    Task<ReceiptData>.Factory.StartNew(() =>
                    {
                        try
                        {
                            lock (LocalBusyIndicatorMessage)
                            {
                                LocalBusyIndicatorMessage = "Επεξεργασια Συγκεντρωτικού Αποδείξεων\n Απόδειξη: " + processedcount.ToString() + " από " + totalReceipts;
                                processedcount++;
                            }
                            // Ends up naming the .txt beside whichever PDF copy pdftotext
                            // succeeded on.
                            string readFilePath = "";
                            bool flag = false;
                            // pdftotext writes the .txt next to the PDF it reads, and exit code
                            // "0" means success. The attempts go in order: the original location,
                            // then a copy in the user temp folder, then a copy in the fixed folder
                            // on drive C, each tried only after the previous one fails.
                            string errorCode1 = ExecuteCommand(eDoctorPatientReceiptsPath + p);
                            if (errorCode1 != "0")
                            {
                                // CopyToTempp returns the folder, not the file, so p is appended
                                // again; this temp copy is not deleted after reading.
                                string localTemp = CopyToTempp(eDoctorPatientReceiptsPath + p);
                                string errorCode2 = ExecuteCommand(localTemp + p);
                                if (errorCode2 != "0")
                                {
                                    flag = true;
                                    // The second fallback copies to C:\AlvarelTemp. The flag marks
                                    // that a copy was made there, so the copied PDF is removed
                                    // after reading.
                                    string localCTemp = CopyToCAlvarelTemp(eDoctorPatientReceiptsPath + p);
                                    string errorCode3 = ExecuteCommand(localCTemp + p);
                                    if (errorCode3 != "0")
                                    {
                                        // The entry goes only to ExceptionList, so ErrorMessages
                                        // gets no file name for this kind of failure.
                                        ExceptionList.Add(p + ",IN LOCAL, Exited with pdftotext.exe ErrorCode: " + errorCode1 + "  errorCode2 " + errorCode2 + "  errorCode3 " + errorCode3);
                                        return null;
                                    }

                                    // Dropping the last four characters removes ".pdf", so
                                    // "PatientReceipt$(5)_01022024 10_00_00.pdf" leads to reading
                                    // "PatientReceipt$(5)_01022024 10_00_00.txt" in that folder.
                                    readFilePath = localCTemp + p.Substring(0, p.Length - 4) + ".txt";
                                }
                                else
                                {
                                    readFilePath = localTemp + p.Substring(0, p.Length - 4) + ".txt";
                                }
                            }
                            else if (errorCode1 == "0")
                            {
                                readFilePath = eDoctorPatientReceiptsPath + p.Substring(0, p.Length - 4) + ".txt";
                            }
                            // The .txt is removed right after parsing, whichever folder it was in;
                            // if reading or parsing throws, the catch below records p and the .txt
                            // stays on disk.
                            ReceiptData receiptData = ReadTxt(readFilePath);
                            RemoveCreatedTxt(readFilePath);
                            if (flag)
                            {
                                // This rebuilds the copied PDF's path inside C:\AlvarelTemp from
                                // the .txt path by swapping the four-character extension.
                                RemoveCreatedTxt(readFilePath.Substring(0, readFilePath.Length - 4) + ".pdf");
                            }
                            return receiptData;
                        }
                        catch (Exception ex)
                        {
                            // task failed
                            lock (LocalBusyIndicatorMessage)
                            {
                                LocalBusyIndicatorMessage = "Εξαγωγή Συγκεντρωτικού Αποδείξεων\n Απόδειξη: " + processedcount.ToString() + " απέτυχε.";
                            }
                            // p goes into both lists: ErrorMessages feeds the list shown to the
                            // user, and ExceptionList feeds the logged detail.
                            ErrorMessages.Add(p);
                            ExceptionList.Add(p + " Message: " + ex.Message + "\n");
                            return null;
                        }
                    })
                    ).ToArray();

                    ReceiptData[] resultArray1;
                    ReceiptData[] resultArray2;
                    // The tasks catch their own exceptions and return null, so failures show up as
                    // null results rather than as exceptions from WaitAll.
                    Task.WaitAll(taskArray);
                    // resultArray1 keeps the successful parses; resultArray2 serves only to count
                    // failures.
                    resultArray1 = taskArray.Select(task => task.Result).Where(i => i != null).ToArray();
                    resultArray2 = taskArray.Select(task => task.Result).Where(i => i == null).ToArray();
                    // One failed file aborts the whole export: this throw lands in the catch
                    // below, which reports the failure and sets e.Result to null.
                    if (resultArray2.Count() != 0)
                    {
                        throw new Exception();
                    }

                    // numberOfMonth counts calendar months inclusive, so 15/11/2023 to 10/02/2024
                    // gives (2024-2023)*12 + 2 - 11 + 1 = 4, November to February. Each pass
                    // rescans every receipt and matches on the month and year of IssueDate.
                    for (int i = 0; i < numberOfMonth; i++)
                    {
                        ReceiptsPerMonth receiptPerMonth = new ReceiptsPerMonth(startDate.AddMonths(i));
                        for (int j = 0; j < resultArray1.Count(); j++)
                        {
                            // Month and year must both match, so a range spanning years keeps
                            // same-named months apart; a receipt whose IssueDate falls in no month
                            // of the range joins no group.
                            bool validMonth = resultArray1[j].IssueDate.Month == startDate.AddMonths(i).Month;
                            bool validYear = resultArray1[j].IssueDate.Year == startDate.AddMonths(i).Year;
                            if (validMonth && validYear)
                            {
                                receiptPerMonth.MontlyReceiptList.Add(resultArray1[j]);
                            }
                        }
                        // Months without receipts are skipped, so the list can be shorter than
                        // numberOfMonth, or empty.
                        if (receiptPerMonth.MontlyReceiptList.Count != 0)
                        {
                            totalReceiptsList.Add(receiptPerMonth);
                        }
                    }
                    e.Result = totalReceiptsList;
                }
                catch (Exception ex)
                {
                    string messageBoxText = "Η δημιουργία συγκεντρωτικού αποδείξεων δεν ήταν εφικτή.";
                    // File names are listed only when one to ten tasks threw; with more than ten,
                    // or with only pdftotext exit-code failures, the box shows just the first
                    // sentence.
                    if (ErrorMessages.Count != 0 && ErrorMessages.Count <= 10)
                    {
                        if (ErrorMessages.Count == 1)
                        {
                            messageBoxText += "\nΥπήρξε πρόβλημα στην απόδειξη:\n";
                        }
                        else
                        {
                            messageBoxText += "\nΥπήρξε πρόβλημα στις αποδείξεις:\n";
                        }
                        messageBoxText += ErrorMessages[0] + "\n";
                        for (int i = 1; i < ErrorMessages.Count; i++)
                        {
                            messageBoxText += ErrorMessages[i] + "\n";
                        }
                    }
                    MessageBox.Show(messageBoxText, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                    string exceptionListMessage = "ReceiptUtils-One or more Tasks failed on: \n";
                    foreach (string el in ExceptionList)
                    {
                        exceptionListMessage += el + "\n";
                    }
                    // All detail lines are joined into one ApplicationException and handed to the
                    // "UIPolicy" exception-handling policy.
                    ExceptionPolicy.HandleException(new ApplicationException(exceptionListMessage), "UIPolicy");
                    // A null result tells the completed handler to skip the export.
                    e.Result = null;
                }
                finally
                {
                    // Runs after both success and failure, so the busy indicator is cleared either
                    // way.
                    GlobalBusyIndicator(false);
                }
            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                try
                {
                    // Null means DoWork failed and has already reported it; the throw goes to the
                    // empty catch, so nothing further happens.
                    if (e.Result == null)
                    {
                        throw new Exception();
                    }
                    List<ReceiptsPerMonth> totalReceiptsList = (List<ReceiptsPerMonth>)e.Result;
                    if (totalReceiptsList.Count() != 0)
                    {
                        // The connection is opened before SettingsManager.Initialize, which
                        // receives the same context.
                        var dataContext = ServiceLocator.Current.GetInstance<IDataContext>();
                        ((EDoctorContext)dataContext).Connection.Open();
                        SettingsManager settingsManager = new SettingsManager();
                        settingsManager.Initialize(dataContext);

                        foreach (var y in totalReceiptsList)
                        {
                            foreach (var x in y.MontlyReceiptList)
                            {
                                // Every receipt gets the same branch acronym setting, looked up
                                // again for each receipt.
                                x.BranchNum = settingsManager.getCompleteSetting(SettingsCode.BranchAcronym).Value;
                            }
                        }
                        // The name holds each bound as month-year without zero padding, plus the
                        // current time. A November 2023 to February 2024 export at 14:30:12 on 5
                        // March 2024 ends in "11-2023 ΕΩΣ 2-2024 05032024143012.xls", so exports
                        // made in different seconds get different names.
                        string fileToExport = eDoctorPatientReceiptsPath + "Αποδείξεις ΑΠΟ " + startDate.Month.ToString() + "-" + startDate.Year.ToString() + " ΕΩΣ "
                                                + endDate.Month.ToString() + "-" + endDate.Year.ToString() + " " + DateTime.Now.ToString("ddMMyyyyHHmmss") + ".xls";
                        // Creating the exporter is the only export step here; the last argument is
                        // false, where the other overload passes detailedXls.
                        XlsReceiptExporter xlsReceiptExporter = new XlsReceiptExporter(totalReceiptsList, "doctorAcronym", fileToExport, false);
                    }
                }
                catch (Exception)
                {
                }
            };
            // Returns at once: DoWork runs on a pool thread, and RunWorkerCompleted runs on the
            // synchronization context of the calling thread.
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Copies the file under its own name into the user temp folder and returns that folder, so
        /// the caller appends the name. Path.GetTempPath ends in a separator, so for "D:\R\a.pdf"
        /// the copy is the temp folder plus "a.pdf".
        /// </summary>
        public string CopyToTempp(string path)
        {
            string tempDirectory = Path.GetTempPath();
            // With no backslash, LastIndexOf gives -1 and the +1 keeps the whole string as the
            // file name.
            int keepFromChar = path.LastIndexOf("\\") + 1;
            string completeFilePath = tempDirectory + path.Substring(keepFromChar, path.Length - keepFromChar);
            // A file already present under that name is reused as is, without comparing contents.
            if (!File.Exists(completeFilePath))
            {
                File.Copy(path, completeFilePath);
            }
            return tempDirectory;
        }

        /// <summary>
        /// Creates C:\AlvarelTemp on demand and returns it with a trailing backslash, so callers
        /// can append the file name directly.
        /// </summary>
        public string CopyToCAlvarelTemp(string path)
        {
            string alvarelTemp = @"C:\AlvarelTemp";
            if (!Directory.Exists(alvarelTemp))
            {
                Directory.CreateDirectory(alvarelTemp);
            }
            alvarelTemp += "\\";
            int keepFromChar = path.LastIndexOf("\\") + 1;
            string completeFilePath = alvarelTemp + path.Substring(keepFromChar, path.Length - keepFromChar);
            if (!File.Exists(completeFilePath))
            {
                File.Copy(path, completeFilePath);
            }
            return alvarelTemp;
        }

        /// <summary>
        /// Empties C:\AlvarelTemp but keeps the folder. It throws if the folder does not exist.
        /// </summary>
        public void DeleteAllInsideCAlvarelTemp()
        {
            string alvarelTemp = @"C:\AlvarelTemp";
            DirectoryInfo di = new DirectoryInfo(alvarelTemp);
            // Files go first, then subfolders are deleted recursively, so nested content is
            // removed as well.
            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in di.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Overwrites one fixed text file on each call, writing nine fields one per line;
        /// PaymentMethod must be set, or the Description access throws a NullReferenceException.
        /// </summary>
        public void PrintReceipt(ReceiptData receiptData)
        {
            DateTime date = DateTime.Now;
            string path = @"C:\Users\User\Documents\PatientReceipts\my_file.txt";
            StreamWriter objWriter = File.CreateText(path);
            objWriter.WriteLine(receiptData.ReceiptType);
            objWriter.WriteLine(receiptData.Series);
            objWriter.WriteLine(receiptData.AA);
            objWriter.WriteLine(receiptData.IssueDate);
            objWriter.WriteLine(receiptData.Signature);
            objWriter.WriteLine(receiptData.Amount);
            objWriter.WriteLine(receiptData.SurnameAndName);
            objWriter.WriteLine(receiptData.AMKA);
            objWriter.WriteLine(receiptData.PaymentMethod.Description);
            objWriter.Close();
        }

        /// <summary>
        /// Builds the output name from the receipt number, the receipt's date and the current time
        /// of day, fills the chosen template, stores the path on App and opens the PDF. fieldValues
        /// must hold Date as d/M/yyyy and ReceiptNumber.
        /// </summary>
        public void PrintReceipt(Dictionary<string, string> fieldValues, string eDoctorPatientReceiptsPath, bool printsTwoReceipts, string qrLink)
        {
            string receiptTemplate = "PatientReceipt_template";
            DateTime FileCreateTime = DateTime.Now;
            DateTime ReceiptDateTime = DateTime.ParseExact(fieldValues["Date"], "d/M/yyyy", CultureInfo.InvariantCulture);
            // The date part comes from the receipt and the clock part from now, so two receipts
            // with the same date get names that differ by the second they were made.
            DateTime CombinedDateTime = new DateTime(ReceiptDateTime.Year, ReceiptDateTime.Month, ReceiptDateTime.Day, FileCreateTime.Hour, FileCreateTime.Minute, FileCreateTime.Second);
            // Underscores in the format are literal: for 5 March 2024 at 14:30:12, "_template"
            // becomes "_05032024 14_30_12".
            string fileToExport = receiptTemplate.Replace("_template", CombinedDateTime.ToString("_ddMMyyy HH_mm_ss"));

            // For receipt 57 this gives "PatientReceipt$(57)_05032024 14_30_12", the shape
            // IsPatientReceipt and GetReceiptDateFromName parse; the $ marks the newer naming that
            // acceptOnlyOld rejects.
            fileToExport = fileToExport.Replace("PatientReceipt", "PatientReceipt$(" + fieldValues["ReceiptNumber"] + ")");
            // Templates are looked up in the Assets folder beside the entry assembly.
            string path = (Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)) + @"\Assets\";
            // Picks between the template without "_Single" and the "_Single" one; that suffix in
            // the path also decides how many QR images fillPdfTemplateForReceipt places.
            if (printsTwoReceipts)
            {
                fillPdfTemplateForReceipt(fieldValues, path + receiptTemplate + ".pdf", eDoctorPatientReceiptsPath + fileToExport + ".pdf", qrLink);
            }
            else
            {
                fillPdfTemplateForReceipt(fieldValues, path + receiptTemplate + "_Single.pdf", eDoctorPatientReceiptsPath + fileToExport + ".pdf", qrLink);
            }

            // If Application.Current is not an App, app is null and the next line throws.
            App app = Application.Current as App;
            app.ReceiptPathFile = eDoctorPatientReceiptsPath + fileToExport + ".pdf";
            Utils.ShowPDF(eDoctorPatientReceiptsPath + fileToExport + ".pdf", Application.Current.MainWindow.Content);
        }

        /// <summary>
        /// Stamps each dictionary value into the AcroForm field named by its key using the DejaVu
        /// font, optionally adds QR images, flattens the form and writes newFile, replacing any
        /// existing file.
        /// </summary>
        public static void fillPdfTemplateForReceipt(Dictionary<string, string> fieldValues, string templatePath,
                                               string newFile, string qrLink)
        {
            PdfReader pdfReader = null;
            PdfStamper pdfStamper = null;
            try
            {
                // Finds the font through the executing assembly's folder, while PrintReceipt finds
                // the templates through the entry assembly.
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                path = path.Substring(0, path.LastIndexOf(@"\"));
                // IDENTITY_H encoding lets the font render any Unicode text, such as Greek field
                // values.
                BaseFont bfTimes = BaseFont.CreateFont(path + @"\Assets\DejaVuSansMono.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);

                pdfReader = new PdfReader(templatePath);
                pdfStamper = new PdfStamper(pdfReader, new FileStream(newFile, FileMode.Create));


                AcroFields pdfFormFields = pdfStamper.AcroFields;
                bool success = false;
                foreach (string key in fieldValues.Keys)
                {
                    string value = fieldValues[key];
                    if (key == "ReceiptSeries")
                    {
                        // "." stands for no series and prints nothing; any other series is
                        // bracketed, so "A" prints "[A]", which FilterTheReceipt later reads back
                        // from between the brackets.
                        if (value == ".")
                        {
                            value = "";
                        }
                        else
                        {
                            value = ("[" + value + "]");
                        }
                    }
                    pdfFormFields.SetFieldProperty(key, "textfont", bfTimes, null);
                    // SetField returns false when no field has that key; the result is stored but
                    // not checked, so extra keys pass without effect.
                    success = pdfFormFields.SetField(key, value);
                }

                // A null link or the text "error" leaves the PDF without a QR image.
                if (qrLink != null && qrLink != "error")
                {
                    QrCodeMaker qrGen = new QrCodeMaker();

                    // The match is case-sensitive here. A "_Single.pdf" template gets one image;
                    // any other template gets two images of the same link at different heights.
                    if (templatePath.Contains("_Single.pdf"))
                    {
                        Image img = Utils.CreateQR(qrLink, 440, 760);
                        pdfStamper.GetOverContent(1).AddImage(img);
                    }
                    else
                    {
                        Image img = Utils.CreateQR(qrLink, 468, 760);
                        Image imgCopy = Utils.CreateQR(qrLink, 468, 342);
                        pdfStamper.GetOverContent(1).AddImage(img);
                        pdfStamper.GetOverContent(1).AddImage(imgCopy);
                    }
                }

                // Flattening merges the field values into the page content, so they are no longer
                // editable form fields; Close writes the output file.
                pdfStamper.FormFlattening = true;
                pdfStamper.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (pdfReader != null)
                {
                    pdfReader.Close();
                }
                if (pdfStamper != null)
                {
                    pdfStamper.Close();
                }
            }
        }

        public static void fillPdfTemplateForReceiptSingle(Dictionary<string, string> fieldValues, string templatePath,
                                              string newFile, string qrLink, bool sendMyAADE)
        {
            PdfReader pdfReader = null;
            PdfStamper pdfStamper = null;
            try
            {
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                path = path.Substring(0, path.LastIndexOf(@"\"));
                BaseFont bfTimes = BaseFont.CreateFont(path + @"\Assets\DejaVuSansMono.ttf", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);

                pdfReader = new PdfReader(templatePath);
                pdfStamper = new PdfStamper(pdfReader, new FileStream(newFile, FileMode.Create));


                AcroFields pdfFormFields = pdfStamper.AcroFields;
                bool success = false;
                foreach (string key in fieldValues.Keys)
                {
                    string value = fieldValues[key];
                    if (key == "ReceiptSeries")
                    {
                        if (value == ".")
                        {
                            value = "";
                        }
                        else
                        {
                            value = ("[" + value + "]");
                        }
                    }
                    if (key == "Description" && !String.IsNullOrEmpty(value))
                    {
                        // The markers let FilterTheReceipt find the description in the extracted
                        // text and skip that line when looking for dates, so "Check-up" is stamped
                        // as "ʿCheck-upʾ".
                        value = "ʿ" + value + "ʾ";
                    }
                    pdfFormFields.SetFieldProperty(key, "textfont", bfTimes, null);
                    success = pdfFormFields.SetField(key, value);
                }

                // Any non-empty link qualifies here, including "error", unlike the check in
                // fillPdfTemplateForReceipt.
                if (qrLink != null && qrLink.Length > 0)
                {
                    QrCodeMaker qrGen = new QrCodeMaker();

                    // The QR code is added only when the template path contains "_single.pdf",
                    // compared without regard to case.
                    if (templatePath.IndexOf("_single.pdf", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Image img = Utils.CreateQR(qrLink, 488, 744);
                        pdfStamper.GetOverContent(1).AddImage(img);
                        System.Console.WriteLine(qrLink);
                    }
                }


                pdfStamper.FormFlattening = true;
                pdfStamper.Close();
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                if (pdfReader != null)
                {
                    pdfReader.Close();
                }
                if (pdfStamper != null)
                {
                    pdfStamper.Close();
                }
            }

        }

        /// <summary>
        /// Accepts a bare file name only if it has _, space, ( and ), has no -, and, with the
        /// parenthesised part cut out, starts with "PatientReceipt_" or "PatientReceipt$_", ends in
        /// ".pdf" and has a valid ddMMyyyy date after the first underscore.
        /// "PatientReceipt$(57)_05032024 14_30_12.pdf" reduces to "PatientReceipt$_05032024
        /// 14_30_12.pdf", which passes unless acceptOnlyOld is set.
        /// </summary>
        private bool IsPatientReceipt(string name, bool acceptOnlyOld)
        {
            try
            {
                if (!name.Contains('_'))
                {
                    return false;
                }
                if (!name.Contains(' '))
                {
                    return false;
                }
                if (!name.Contains('('))
                {
                    return false;
                }
                if (!name.Contains(')'))
                {
                    return false;
                }
                // A hyphen anywhere rejects the name, including one inside the parentheses.
                if (name.Contains('-'))
                {
                    return false;
                }
                if (acceptOnlyOld && name.Contains('$'))
                {
                    return false;
                }

                string oldStart = "PatientReceipt_";
                string newStart = "PatientReceipt$_";
                string end = ".pdf";
                // The text from the first ( to the first ) is dropped, so the receipt number does
                // not affect the prefix and suffix tests.
                int firstBrackets = name.IndexOf('(');
                int secondBracket = name.IndexOf(')');
                string firstPart = name.Substring(0, firstBrackets);
                string secondPart = name.Substring(secondBracket + 1, name.Length - secondBracket - 1);
                string mainPart = firstPart + secondPart;



                bool isValidStart = false;
                if (acceptOnlyOld)
                {
                    isValidStart = mainPart.StartsWith(oldStart) && !mainPart.StartsWith(newStart); // is valid if it's an old PDF
                }
                else
                {
                    isValidStart = mainPart.StartsWith(oldStart) || mainPart.StartsWith(newStart); // is valid if it's an old or new PDF
                }
                // A mainPart shorter than four characters makes Substring throw, and the catch
                // returns false.
                bool isValidEnd = mainPart.Substring(mainPart.Length - 4) == end;

                // For the example name this yields "05032024"; the exact parse lets only real
                // calendar dates pass.
                string check = GetReceiptDateFromName(name);
                bool success = DateTime.TryParseExact(check, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);



                return isValidStart && isValidEnd && success;
            }
            catch (Exception)
            {
                // Any exception from the string slicing counts as not a receipt.
                return false;
            }
        }

        /// <summary>
        /// The setter marshals the text onto App.BusyIndicatorLocalMessage through
        /// Dispatcher.Invoke, which blocks the calling worker until the UI thread has applied it;
        /// reading the property does not return the stored message.
        /// </summary>
        string LocalBusyIndicatorMessage
        {
            get { return ""; }
            set
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        App app = Application.Current as App;
                        app.BusyIndicatorLocalMessage = value;
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged under "UIPolicy" and shown in a message box instead
                        // of propagating back to the worker.
                        ExceptionPolicy.HandleException(ex, "UIPolicy");
                        Utils.ShowMessageBoxFromThread("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error, null);
                    }
                }));
            }
        }

        /// <summary>
        /// Sets App.IsBusyIndicatorLocalFlag on the UI thread and waits for it; errors are handled
        /// as in LocalBusyIndicatorMessage.
        /// </summary>
        public void GlobalBusyIndicator(bool isbusy)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    App app = Application.Current as App;
                    app.IsBusyIndicatorLocalFlag = isbusy;
                }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    Utils.ShowMessageBoxFromThread("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error, null);
                }
            }));
        }

        /// <summary>
        /// Runs pdftotext.exe from Assets\PdfToText in a hidden window on the given PDF, waits for
        /// it to finish and returns its exit code as text. Given no output name, the tool writes
        /// the .txt beside the PDF, which is the path the callers read.
        /// </summary>
        public string ExecuteCommand(string path)
        {
            Process process = new Process();
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processInfo.FileName = "pdftotext.exe";
            string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Assets\PdfToText\";
            processInfo.WorkingDirectory = exePath;
            // UTF-8 output keeps Greek text and the €, ʿ and ʾ characters that the parsing relies
            // on; the path is quoted because receipt names contain spaces.
            processInfo.Arguments = " -enc UTF-8 -raw " + "\"" + path + "\"";
            process.StartInfo = processInfo;
            process.Start();
            // WaitForExit has to come before ExitCode, which throws while the process is still
            // running.
            process.WaitForExit();
            string exitCode = process.ExitCode.ToString();
            process.Close();

            return exitCode;
        }

        /// <summary>
        /// Blank and whitespace-only lines are dropped first; the path is passed on because the
        /// receipt number is read from it.
        /// </summary>
        public ReceiptData ReadTxt(string path)
        {
            List<string> lst = File.ReadAllLines(path).ToList();
            lst.RemoveAll(string.IsNullOrWhiteSpace);
            ReceiptData receiptData = FilterTheReceipt(lst, path);
            return receiptData;
        }

        /// <summary>
        /// Lists *.pdf files directly in the folder, not in subfolders, keeps the bare names and
        /// filters them through IsInTimeRange; the default acceptOnlyOld of false accepts both
        /// naming forms.
        /// </summary>
        public List<string> GetPDFDirectories(string directory, DateTime startDate, DateTime endDate, bool acceptOnlyOld = false)
        {
            return Directory.GetFiles(directory, ("*" + ".pdf"))
                .Select(Path.GetFileName)
                .Where(x => IsInTimeRange(x, startDate, endDate, acceptOnlyOld))
                .ToList();
        }

        /// <summary>
        /// True only for a receipt name whose ddMMyyyy date, taken at midnight, lies between
        /// startDate and endDate inclusive.
        /// </summary>
        public bool IsInTimeRange(string valueDate, DateTime startDate, DateTime endDate, bool acceptOnlyOld)
        {
            if (IsPatientReceipt(valueDate, acceptOnlyOld))
            {
                try
                {

                    string receiptDate = GetReceiptDateFromName(valueDate);
                    bool success = DateTime.TryParseExact(receiptDate, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime valueDateConverted);

                    // A failed parse leaves the date at DateTime.MinValue, and success being false
                    // rejects the name as well.
                    return valueDateConverted >= startDate && valueDateConverted <= endDate && success;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the file if present and ignores any error, so a locked or missing file does not
        /// stop the receipt from being processed; also used to remove the copied PDF.
        /// </summary>
        public void RemoveCreatedTxt(string pathTxt)
        {
            try
            {
                if (File.Exists(pathTxt))
                {
                    File.Delete(pathTxt);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Fills a ReceiptData in separate passes: the issue date from a d/M/yyyy token, the number
        /// from the path's parentheses, the amount from a word with €, the AMKA from an 11- or
        /// 20-digit number other than the doctor's, the series from square brackets and the reason
        /// from the ʿ ʾ markers. Within a pass, later matches overwrite earlier ones, and fields
        /// with no match keep their defaults.
        /// </summary>
        public ReceiptData FilterTheReceipt(List<string> lst, string path)
        {
            ReceiptData rec = new ReceiptData();
            try
            {

                foreach (var line in lst)
                {
                    // Lines with the description markers are skipped, so a date typed in the
                    // description is not taken as the issue date.
                    if (line.Contains("/") &&
                        !line.Contains("ʿ") &&
                        !line.Contains("ʾ"))
                    {
                        var tokens = line.Split();
                        var count = 0;
                        foreach (var token in tokens)
                        {
                            // Only the first three whitespace-separated tokens of each line are
                            // checked for a date.
                            if (count > 2)
                            {
                                break;
                            }

                            count++;
                            var subTokens = token.Split(new char[] { '/' });
                            // Each of the three parts must be digits only, as in "5/3/2024". A
                            // digits-only but impossible date such as "31/02/2024" makes
                            // ParseExact throw, which ends the date scan for all later lines while
                            // the other passes still run.
                            if (subTokens.Length == 3 && global::Utilities.Utils.IsDigitsOnly(subTokens[0])
                                && global::Utilities.Utils.IsDigitsOnly(subTokens[1])
                                && global::Utilities.Utils.IsDigitsOnly(subTokens[2]))
                            {
                                // The matched token is parsed, so other text on the line does
                                // not affect the date. The six-hour
                                // shift keeps the date from moving to the previous day when
                                // converted to an earlier time zone.
                                rec.IssueDate = DateTime.ParseExact(token, "d/M/yyyy", CultureInfo.InvariantCulture).AddHours(6); ;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // Reached even when date parsing failed. The number is the text between the first (
            // and first ) of the whole path, so "...\PatientReceipt$(57)_05032024 14_30_12.txt"
            // gives "57".
            int firstIndex = path.IndexOf("(") + 1;
            int secondIndex = path.IndexOf(")");
            string mystring = path.Substring(firstIndex, secondIndex - firstIndex);
            rec.AA = mystring;
            foreach (string line in lst)
            {
                if (line.Contains("€"))
                {
                    foreach (var w in line.Split())
                    {
                        if (w.Contains("€"))
                        {
                            double totalAmount;
                            // The last character, the €, is cut before parsing, so "45€" gives 45;
                            // a failed parse stores 0, and the current culture decides the decimal
                            // separator.
                            double.TryParse(w.Substring(0, w.Length - 1), out totalAmount);
                            rec.Amount = totalAmount;
                        }
                    }
                }
            }

            // The doctor's own AMKA is fetched for every receipt so it can be excluded; if the
            // call throws, the exception leaves this method and fails that receipt's task.
            string doctorsAMKA = AlvarelWS.getDoctorInfo().amka;
            foreach (var line in lst)
            {
                foreach (var x in line.Split())
                {
                    // Exactly 11 or 20 digits qualify, and the last such number in the text wins.
                    if (x.Length == 11 || x.Length == 20)
                    {
                        if (global::Utilities.Utils.IsDigitsOnly(x) && doctorsAMKA != x)
                        {
                            rec.AMKA = x;
                        }
                    }
                    if (x.Contains("[") && x.Contains("]") && x.Length >= 3)
                    {
                        if (x.IndexOf('[') < x.IndexOf(']'))
                        {
                            rec.Series = x.Substring(x.IndexOf('[') + 1, x.IndexOf(']') - x.IndexOf('[') - 1);
                        }
                        // "." inside brackets means no series, matching the PDF fillers; if ]
                        // comes before [, the extraction is skipped and Series keeps its previous
                        // value.
                        rec.Series = rec.Series == "." ? "" : rec.Series;
                    }
                }
            }
            foreach (var line in lst)
            {
                // Reason is the text between the markers that fillPdfTemplateForReceiptSingle adds
                // around Description, and the last marked line wins.
                if (line.Contains("ʿ") && line.Contains("ʾ") && line.Length >= 3)
                {
                    if (line.IndexOf('ʿ') < line.IndexOf('ʾ'))
                    {
                        rec.Reason = line.Substring(line.IndexOf('ʿ') + 1, line.IndexOf('ʾ') - line.IndexOf('ʿ') - 1);
                    }
                }
            }

            return rec;
        }

        /// <summary>
        /// Takes the last path segment, then the text between its first underscore and the next
        /// space, so "PatientReceipt(57)_05032024 14_30_12.pdf" gives "05032024". A name with no
        /// underscore makes parts[1] throw an IndexOutOfRangeException.
        /// </summary>
        public string GetReceiptDateFromName(string name)
        {
            var directory = new DirectoryInfo(name);
            var fileName = directory.Name;
            string[] parts = fileName.Split(new char[] { '_' }, 2);
            string[] parts2 = parts[1].Split(new char[] { ' ' }, 2);
            string date = parts2[0];
            return date;
        }

        /// <summary>
        /// Builds the dictionary the PDF fillers stamp, with each key naming a template form field;
        /// Date uses d/M/yyyy, the format PrintReceipt parses.
        /// </summary>
        public Dictionary<string, string> CreateDictFromReceiptData(ReceiptData receiptData)
        {
            Dictionary<string, string> tempDictionary = new Dictionary<string, string>();
            tempDictionary.Add("Date", receiptData.IssueDate.ToString("d/M/yyyy", CultureInfo.InvariantCulture));
            tempDictionary.Add("Signature", receiptData.Signature);
            tempDictionary.Add("ReceiptNumber", receiptData.AA);
            tempDictionary.Add("ReceiptSeries", receiptData.Series);
            tempDictionary.Add("PatientName", receiptData.SurnameAndName);
            tempDictionary.Add("PatientAddress", receiptData.Address);
            tempDictionary.Add("PatientAMKA", receiptData.AMKA);
            tempDictionary.Add("PatientProfession", receiptData.Profession);
            tempDictionary.Add("Description", receiptData.Reason);
            // Price carries a € suffix for display, while PriceDouble keeps the bare number.
            tempDictionary.Add("Price", receiptData.Amount.ToString() + "€");
            tempDictionary.Add("PriceDouble", receiptData.Amount.ToString());
            tempDictionary.Add("netValue", receiptData.netValue.ToString());
            // The VAT fields are added only when a VAT category is set; VatPrice is the
            // difference, so an Amount of 124 with a netValue of 100 gives "24€".
            if (receiptData.VatCategory != null)
            {
                tempDictionary.Add("PreVatPrice", receiptData.netValue.ToString() + "€");
                tempDictionary.Add("VatPrice", (receiptData.Amount - receiptData.netValue).ToString() + "€");

                // A zero rate adds the exemption note and marks the rate with an asterisk, as
                // "0%*".
                if (receiptData.VatCategory.VatPercentage == 0)
                {
                    tempDictionary.Add("ExceptionText", "* -Χωρίς ΦΠΑ - άρθρο 22 του Κώδικα ΦΠΑ");
                    tempDictionary.Add("Vat", receiptData.VatCategory.VatPercentage.ToString() + "%*");
                }
                else
                {
                    tempDictionary.Add("Vat", receiptData.VatCategory.VatPercentage.ToString() + "%");
                }
            }
            tempDictionary.Add("PriceFullDescription", NumberToGreekDescriptionConverter.ConvertToFullDescription(receiptData.Amount));
            // A null or empty type falls back to the default service-receipt title; either way the
            // text passes through Utils.getAccentInsensitive.
            if (receiptData.ReceiptType == null || receiptData.ReceiptType == "")
            {
                tempDictionary["ReceiptType"] = Utils.getAccentInsensitive("Απόδειξη Παροχής Υπηρεσιών");
            }
            else
            {
                tempDictionary["ReceiptType"] = Utils.getAccentInsensitive(receiptData.ReceiptType);
            }

            return tempDictionary;
        }

        /// <summary>
        /// Groups already-loaded receipts by calendar month over the range and exports them
        /// synchronously on the calling thread, without the file scan, worker or branch-acronym
        /// step of the other overload; nothing is exported when no receipt falls in a month of the
        /// range.
        /// </summary>
        public void PrintMontlyReceipts(string eDoctorPatientReceiptsPath, List<ReceiptData> receipts, DateTime fromDate, DateTime toDate, bool detailedXls = false)
        {
            // Same inclusive month count as the worker path, so 1/1/2024 to 31/3/2024 gives 3.
            int numberOfMonth = (toDate.Year - fromDate.Year) * 12 + toDate.Month - fromDate.Month + 1;
            List<ReceiptsPerMonth> totalReceiptsList = new List<ReceiptsPerMonth>(); // small

            for (int i = 0; i < numberOfMonth; i++)
            {
                ReceiptsPerMonth receiptPerMonth = new ReceiptsPerMonth(fromDate.AddMonths(i));
                for (int j = 0; j < receipts.Count(); j++)
                {
                    bool validMonth = receipts[j].IssueDate.Month == fromDate.AddMonths(i).Month;
                    bool validYear = receipts[j].IssueDate.Year == fromDate.AddMonths(i).Year;
                    if (validMonth && validYear)
                    {
                        receiptPerMonth.MontlyReceiptList.Add(receipts[j]);
                    }
                }
                if (receiptPerMonth.MontlyReceiptList.Count != 0)
                {
                    totalReceiptsList.Add(receiptPerMonth);
                }
            }

            if (totalReceiptsList.Count() != 0)
            {
                string fileToExport = eDoctorPatientReceiptsPath + "Αποδείξεις ΑΠΟ " + fromDate.Month.ToString() + "-" + fromDate.Year.ToString() + " ΕΩΣ "
                                        + toDate.Month.ToString() + "-" + toDate.Year.ToString() + " " + DateTime.Now.ToString("ddMMyyyyHHmmss") + ".xls";
                XlsReceiptExporter xlsReceiptExporter = new XlsReceiptExporter(totalReceiptsList, "doctorAcronym", fileToExport, detailedXls);
            }
        }
    }

    class WSInterfaces
    {
    }
}
