/*
 * Builds an Excel 97 (.xls) workbook with NPOI from one patient's list of questionnaire Answers,
 * writes it to a file and opens that file. Each public XlsXxxExporter stores a fresh HSSFWorkbook
 * in the wb field, calls the matching CreateSheet method (diabetes, blood pressure, body pain or
 * epilepsy), writes the workbook and then starts a process on the path. Every CreateSheet method
 * fills the shared infoList through SetInfoList and lays out one sheet the same way: a title row,
 * a patient info block, a header row with a running-number column 'AA', and one data row per
 * Answers. The cells of each row are picked out of AnswerList by fixed index. getStyle builds
 * every style from the wb field, so wb must hold the workbook being filled.
 */
using eDoctor.Common.Tracker;
using eDoctor.Common.Tracker.Questiontypes;
using eDoctor.Model;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Utilities;

namespace eDoctor.Common.XlsExporters.MyHealthExporters
{
    class XlsQuestionnariesExporters
    {
        /// <summary>
        /// Set by each public exporter before it calls CreateSheet; getStyle reads this field, so a
        /// workbook passed straight to a CreateSheet method must also be stored here. While wb is
        /// null, getStyle throws and the sheet build ends in the catch.
        /// </summary>
        private HSSFWorkbook wb;
        /// <summary>
        /// Label/value pairs for the patient block. SetInfoList clears and refills this list, and
        /// its Count decides how far down the header row goes.
        /// </summary>
        IList<InfoSectionObj> infoList = new List<InfoSectionObj>();

        /// <summary>Xls diabetes exporter</summary>
        /// <param name="Answers">   The answers</param>
        /// <param name="doctorAcronym"> The doctor acronym.</param>
        /// <param name="strFileName">   Name of the file.</param>
        /// <param name="patient">   The patient.</param>
        public void XlsDiabetesExporter(List<Answers> Answers, string doctorAcronym, string strFileName, Patient patient)
        {
            // Among the four exporters, only this one makes sure the configured receipts folder
            // exists. The stream below still opens strFileName as given, in whatever folder it
            // names.
            if (!Directory.Exists(AppConfigManager.PATIENT_RECEIPTS_FOLDER))
            {
                Directory.CreateDirectory(AppConfigManager.PATIENT_RECEIPTS_FOLDER);
            }

            // FileMode.Create makes a new file or truncates an existing one. The stream is closed
            // when the using block ends, before the file is opened.
            using (FileStream stream = new FileStream(strFileName, FileMode.Create, FileAccess.Write))
            {
                // A new workbook for each export, stored in the field so that getStyle creates its
                // styles in this same workbook.
                wb = new HSSFWorkbook();
                // Errors are handled inside CreateSheetDiabetes, so unless the exception policy
                // throws, a partly built sheet is still written to the file.
                CreateSheetDiabetes(wb, Answers, patient);
                this.wb.Write(stream);
            }

            // Opens the written file by starting a process with its path as the file name.
            Process.Start(strFileName);
        }


        /// <summary>Xls pressure exporter</summary>
        /// <param name="Answers">   The answers</param>
        /// <param name="doctorAcronym"> The doctor acronym.</param>
        /// <param name="strFileName">   Name of the file.</param>
        /// <param name="patient">   The patient.</param>
        public void XlsPressureExporter(List<Answers> Answers, string doctorAcronym, string strFileName, Patient patient)
        {
            // Same sequence as XlsDiabetesExporter, but no folder is created, so the target folder
            // must already exist or the FileStream constructor throws DirectoryNotFoundException.
            using (FileStream stream = new FileStream(strFileName, FileMode.Create, FileAccess.Write))
            {
                wb = new HSSFWorkbook();
                // Builds the blood pressure sheet into the workbook that was just stored in wb.
                CreateSheetPressure(wb, Answers, patient);
                this.wb.Write(stream);
            }

            Process.Start(strFileName);
        }


        /// <summary>Xls body pain exporter</summary>
        /// <param name="Answers">   The answers</param>
        /// <param name="doctorAcronym"> The doctor acronym.</param>
        /// <param name="strFileName">   Name of the file.</param>
        /// <param name="patient">   The patient.</param>
        public void XlsBodyPainExporter(List<Answers> Answers, string doctorAcronym, string strFileName, Patient patient)
        {
            using (FileStream stream = new FileStream(strFileName, FileMode.Create, FileAccess.Write))
            {
                wb = new HSSFWorkbook();
                // Builds the body pain sheet; any error inside it is routed to the exception
                // policy there.
                CreateSheetBodyPain(wb, Answers, patient);
                this.wb.Write(stream);
            }

            Process.Start(strFileName);
        }


        /// <summary>Xls epilepsy exporter</summary>
        /// <param name="Answers">   The answers</param>
        /// <param name="doctorAcronym"> The doctor acronym.</param>
        /// <param name="strFileName">   Name of the file.</param>
        /// <param name="patient">   The patient.</param>
        public void XlsEpilepsyExporter(List<Answers> Answers, string doctorAcronym, string strFileName, Patient patient)
        {
            using (FileStream stream = new FileStream(strFileName, FileMode.Create, FileAccess.Write))
            {
                wb = new HSSFWorkbook();
                // Builds the epilepsy sheet; the write and the process start below follow the same
                // order as the other exporters.
                CreateSheetEpilepsy(wb, Answers, patient);
                this.wb.Write(stream);
            }

            Process.Start(strFileName);
        }


        /// <summary>Sets the information list.</summary>
        /// <param name="patient">The patient.</param>
        private void SetInfoList(Patient patient)
        {
            // Clearing first keeps rows from an earlier sheet or export out of this one, so the
            // list always holds exactly three entries when this method returns.
            infoList.Clear();
            // Print date taken from the local clock, in day-month-year order with hyphens.
            infoList.Add(new InfoSectionObj("ΗΜ/ΝΙΑ Εκτύπωσης:", DateTime.Now.ToString("dd-MM-yyyy")));
            // Patient identifier, followed by the full name as 'surname name'. A null
            // PersonalDetail throws here, inside the caller's try block.
            infoList.Add(new InfoSectionObj("ΑΜΚΑ Ασθενή :", patient.PersonalDetail.AMKA));
            infoList.Add(new InfoSectionObj("Ονοματεπώνυμο Ασθενή", patient.PersonalDetail.Surname + " " + patient.PersonalDetail.Name));
        }


        /// <summary>Gets the coloumn headers.</summary>
        /// <param name="receipt">The receipt.</param>
        private List<string> GetColoumnHeaders(eDoctor.Entities.IReceipt receipt)
        {
            var res = new List<string>();

            // Collects only the keys of GetPrintableAttributes, in the order it enumerates them;
            // the values are dropped.
            foreach (var kv in receipt.GetPrintableAttributes())
                res.Add(kv.Key);

            return res;
        }


        /// <summary>Creates the sheet diabetes.</summary>
        /// <param name="wb">           The wb.</param>
        /// <param name="answers">      The answers.</param>
        /// <param name="patient">      The patient.</param>
        public void CreateSheetDiabetes(HSSFWorkbook wb, List<Answers> answers, Patient patient)
        {
            try
            {
                // This must run before the header row position is computed, because infoList.Count
                // decides that position.
                SetInfoList(patient);

                // Sheet names must be unique within a workbook, so each CreateSheet method can be
                // run only once per workbook.
                ISheet sheet = wb.CreateSheet("Ερωτηματολόγιο Διαβήτη");

                int rowNum = 0;
                int columnNum = 0;
                IRow row = null;
                ICell cell = null;

                row = sheet.CreateRow(rowNum);
                // The title cell is created and styled now but gets its text only at the end. If
                // an exception stops the build, the cell keeps its style and no text.
                ICell cell0 = row.CreateCell(0);
                cell0.CellStyle = getStyle(TypeOfElement.ReportTitle);
                rowNum += 2;

                // With three info entries this gives: title at row 0, info rows 2 to 4, blank row
                // 5, header row at 2 + 3 + 1 = 6, and data from row 7.
                rowNum = rowNum + infoList.Count + 1;
                List<string> Headers = new List<string>();
                Headers.Add("Ημερομηνία");
                Headers.Add("Χρονική περίοδος");
                Headers.Add("Μέτρηση γλυκόζης");
                Headers.Add("Υπογλυκαιμία");
                Headers.Add("Βάρος");


                row = sheet.CreateRow(rowNum);
                columnNum = 0;
                // Column 0 is the running-number column headed 'AA'. The five question columns
                // follow in Headers order, at columns 1 to 5.
                cell = row.CreateCell(columnNum);
                cell.CellStyle = getStyle(TypeOfElement.Header);
                cell.SetCellValue("AA");
                columnNum++;
                foreach (string header in Headers)
                {
                    cell = row.CreateCell(columnNum); cell.CellStyle = getStyle(TypeOfElement.Header);
                    cell.SetCellValue(header);
                    columnNum++;
                }

                rowNum++;
                // The running number starts at 1 and is written as text, not as a numeric cell.
                int aA = 1;
                // One row per Answers, in list order; an empty list leaves only the header row.
                foreach (Answers ans in answers)
                {
                    row = sheet.CreateRow(rowNum);
                    columnNum = 0;
                    cell = row.CreateCell(columnNum);
                    cell.SetCellValue(aA.ToString());
                    aA++;
                    columnNum++;

                    var format = new NumberFormatInfo();
                    format.NumberDecimalSeparator = ",";


                    // Each branch is chosen by comparing the header text, so changing a header
                    // string without changing its branch leaves that column empty.
                    foreach (string header in Headers)
                    {
                        cell = row.CreateCell(columnNum);
                        if (header == "Ημερομηνία")
                            cell.SetCellValue(ans.DateTaken.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                        if (header == "Χρονική περίοδος")
                        {
                            string string1 = "";
                            // AnswerList[1] holds the period code: 0 to 5 map to before and after
                            // breakfast, lunch and dinner. Any other value leaves an empty string
                            // in the cell.
                            if (ans.AnswerList[1].value == "0")
                                string1 = "Πριν το πρωινό";
                            if (ans.AnswerList[1].value == "1")
                                string1 = "Μετά το πρωινό";
                            if (ans.AnswerList[1].value == "2")
                                string1 = "Πριν το μεσημεριανό";
                            if (ans.AnswerList[1].value == "3")
                                string1 = "Μετά το μεσημεριανό";
                            if (ans.AnswerList[1].value == "4")
                                string1 = "Πριν το βραδινό";
                            if (ans.AnswerList[1].value == "5")
                                string1 = "Μετά το βραδινό";

                            cell.SetCellValue(string1);
                        }
                        if (header == "Μέτρηση γλυκόζης")
                            cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].value));
                        if (header == "Υπογλυκαιμία")
                        {
                            string strin2 = "";
                            // Only the exact lowercase strings 'true' and 'false' produce ΝΑΙ or
                            // ΟΧΙ; any other value leaves an empty cell.
                            if (ans.AnswerList[2].value == "true")
                                strin2 = "ΝΑΙ";
                            if (ans.AnswerList[2].value == "false")
                                strin2 = "ΟΧΙ";
                            cell.SetCellValue(strin2);
                        }
                        if (header == "Βάρος")
                            cell.SetCellValue(Convert.ToDouble(ans.AnswerList[3].value));

                        columnNum++;
                    }

                    rowNum++;
                }
                rowNum += 2;
                // Sets the active cell two rows below the last data row.
                sheet.SetActiveCell(rowNum, 0);

                //AUTOSIZE COLUMNS
                for (var i = 0; i < Headers.Count + 1; i++)
                {
                    // Runs Headers.Count + 1 times so the 'AA' column is included. It runs before
                    // the info block is written, so the info text plays no part in the column
                    // widths.
                    sheet.AutoSizeColumn(i);
                }


                // Info rows go back to row 2, which the header offset left free, so they sit
                // between the title and the table without overwriting either.
                rowNum = 2;
                foreach (var i in infoList)
                {
                    row = sheet.CreateRow(rowNum);
                    cell = row.CreateCell(0);
                    cell.CellStyle = getStyle(TypeOfElement.InfoData);
                    cell.SetCellValue(i.Label);


                    // Values go in column 3, leaving columns 1 and 2 empty beside the label.
                    cell = row.CreateCell(3);
                    cell.SetCellValue(i.Value);
                    rowNum++;
                }

                // The title text is written only after every other row has been built without an
                // exception.
                cell0.SetCellValue("Ερωτηματολόγιο Διαβήτη: " + patient.PersonalDetail.Surname + " " + patient.PersonalDetail.Name);
            }
            catch (Exception ex)
            {
                // The flag HandleException returns is ignored, so unless the configured "UIPolicy"
                // throws, control goes back to the exporter, which writes the workbook as it
                // stands.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }


        /// <summary>Creates the sheet pressure.</summary>
        /// <param name="wb">           The wb.</param>
        /// <param name="answers">      The answers.</param>
        /// <param name="patient">      The patient.</param>
        public void CreateSheetPressure(HSSFWorkbook wb, List<Answers> answers, Patient patient)
        {
            try
            {
                // Refills infoList for this patient; the header row position below depends on it.
                SetInfoList(patient);

                ISheet sheet = wb.CreateSheet("Ερωτηματολόγιο Πίεσης");

                int rowNum = 0;
                int columnNum = 0;
                IRow row = null;
                ICell cell = null;

                row = sheet.CreateRow(rowNum);
                ICell cell0 = row.CreateCell(0);
                cell0.CellStyle = getStyle(TypeOfElement.ReportTitle);
                rowNum += 2;

                // Same layout as the diabetes sheet: with three info entries the header row is row
                // 6, and the six question columns follow column 0.
                rowNum = rowNum + infoList.Count + 1;
                List<string> Headers = new List<string>();
                Headers.Add("Ημερομηνία");
                Headers.Add("Συστολικη");
                Headers.Add("Διαστολική");
                Headers.Add("Παλμοί");
                Headers.Add("Βάρος");
                Headers.Add("Φαρμακευτική αγωγή");


                row = sheet.CreateRow(rowNum);
                columnNum = 0;
                cell = row.CreateCell(columnNum); cell.CellStyle = getStyle(TypeOfElement.Header);
                cell.SetCellValue("AA");
                columnNum++;
                foreach (string header in Headers)
                {
                    cell = row.CreateCell(columnNum); cell.CellStyle = getStyle(TypeOfElement.Header);
                    cell.SetCellValue(header);
                    columnNum++;
                }

                rowNum++;
                int aA = 1;
                foreach (Answers ans in answers)
                {
                    row = sheet.CreateRow(rowNum);
                    columnNum = 0;
                    cell = row.CreateCell(columnNum);
                    cell.SetCellValue(aA.ToString());
                    aA++;
                    columnNum++;

                    var format = new NumberFormatInfo();
                    format.NumberDecimalSeparator = ",";

                    foreach (string header in Headers)
                    {
                        cell = row.CreateCell(columnNum);
                        if (header == "Ημερομηνία")
                            cell.SetCellValue(ans.DateTaken.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                        if (header == "Συστολικη")
                            cell.SetCellValue(ans.AnswerList[0].value);
                        if (header == "Διαστολική")
                        {
                            cell.SetCellValue(ans.AnswerList[1].value);
                        }
                        if (header == "Παλμοί")
                            cell.SetCellValue(ans.AnswerList[2].value);
                        if (header == "Βάρος")
                            cell.SetCellValue(ans.AnswerList[3].value);
                        if (header == "Φαρμακευτική αγωγή")
                        {
                            // Only the string 'false' fills this column, with a note that the
                            // medication was skipped; any other value leaves the cell blank.
                            if (ans.AnswerList[4].value == "false")
                                cell.SetCellValue("Παράλειψη της φαρμακευτικής αγωγής");
                        }

                        columnNum++;
                    }

                    rowNum++;
                }
                rowNum = rowNum + 2;
                sheet.SetActiveCell(rowNum, 0);

                //AUTOSIZE COLUMNS
                for (var i = 0; i < Headers.Count + 1; i++)
                {
                    sheet.AutoSizeColumn(i);
                }


                // The info block goes back into rows 2 to 4, as in the other sheets.
                rowNum = 2;
                foreach (var i in infoList)
                {
                    row = sheet.CreateRow(rowNum);
                    cell = row.CreateCell(0); cell.CellStyle = getStyle(TypeOfElement.InfoData);
                    cell.SetCellValue(i.Label);


                    cell = row.CreateCell(3);
                    cell.SetCellValue(i.Value);
                    rowNum++;
                }


                // The title names the sheet and the patient, as 'surname name'.
                cell0.SetCellValue("Ερωτηματολόγιο Πίεσης: " + patient.PersonalDetail.Surname + " " + patient.PersonalDetail.Name);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }


        /// <summary>Creates the sheet body pain.</summary>
        /// <param name="wb">           The wb.</param>
        /// <param name="answers">      The answers.</param>
        /// <param name="patient">      The patient.</param>
        public void CreateSheetBodyPain(HSSFWorkbook wb, List<Answers> answers, Patient patient)
        {
            try
            {
                SetInfoList(patient);

                ISheet sheet = wb.CreateSheet("Ερωτηματολόγιο Πόνου Σώματος");

                int rowNum = 0;
                int columnNum = 0;
                IRow row = null;
                ICell cell = null;

                row = sheet.CreateRow(rowNum);
                ICell cell0 = row.CreateCell(0);
                cell0.CellStyle = getStyle(TypeOfElement.ReportTitle);
                rowNum += 2;

                // Ten body regions follow the date, so the table spans columns 0 to 11.
                rowNum = rowNum + infoList.Count + 1;
                List<string> Headers = new List<string>();
                Headers.Add("Ημερομηνία");
                Headers.Add("Κεφάλι/Λαιμός");
                Headers.Add("Ώμοι");
                Headers.Add("Χέρια");
                Headers.Add("Πλάτη");
                Headers.Add("Μέση");
                Headers.Add("Γλουτοί");
                Headers.Add("Μηροί");
                Headers.Add("Γόνατα");
                Headers.Add("Κνήμες");
                Headers.Add("Πόδια");




                row = sheet.CreateRow(rowNum);
                columnNum = 0;
                cell = row.CreateCell(columnNum); cell.CellStyle = getStyle(TypeOfElement.Header);
                cell.SetCellValue("AA");
                columnNum++;
                foreach (string header in Headers)
                {
                    cell = row.CreateCell(columnNum); cell.CellStyle = getStyle(TypeOfElement.Header);
                    cell.SetCellValue(header);
                    columnNum++;
                }

                rowNum++;
                int aA = 1;
                foreach (Answers ans in answers)
                {
                    row = sheet.CreateRow(rowNum);
                    columnNum = 0;
                    cell = row.CreateCell(columnNum);
                    cell.SetCellValue(aA.ToString());
                    aA++;
                    columnNum++;

                    var format = new NumberFormatInfo();
                    format.NumberDecimalSeparator = ",";

                    foreach (string header in Headers)
                    {
                        cell = row.CreateCell(columnNum);
                        if (header == "Ημερομηνία")
                            cell.SetCellValue(ans.DateTaken.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                        if (header == "Κεφάλι/Λαιμός")
                        {

                            // AnswerList[0].values holds one score per region in header order,
                            // from index 0 (head/neck) to index 9 (feet). A score of 0 shows '-';
                            // any other score is written as a number.
                            if (Convert.ToDouble(ans.AnswerList[0].values[0]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[0]));
                        }
                        if (header == "Ώμοι")
                        {
                            // Each branch parses its string with the current culture. Non-numeric
                            // text throws, and the catch then skips the remaining rows, the info
                            // block and the title.
                            if (Convert.ToDouble(ans.AnswerList[0].values[1]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[1]));
                        }
                        if (header == "Χέρια")
                        {
                            if (Convert.ToDouble(ans.AnswerList[0].values[2]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[2]));
                        }
                        if (header == "Πλάτη")
                        {
                            if (Convert.ToDouble(ans.AnswerList[0].values[3]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[3]));
                        }
                        if (header == "Μέση")
                        {
                            if (Convert.ToDouble(ans.AnswerList[0].values[4]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[4]));
                        }
                        if (header == "Γλουτοί")
                        {
                            if (Convert.ToDouble(ans.AnswerList[0].values[5]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[5]));
                        }
                        if (header == "Μηροί")
                        {
                            if (Convert.ToDouble(ans.AnswerList[0].values[6]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[6]));
                        }
                        if (header == "Γόνατα")
                        {
                            if (Convert.ToDouble(ans.AnswerList[0].values[7]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[7]));
                        }
                        if (header == "Κνήμες")
                        {
                            if (Convert.ToDouble(ans.AnswerList[0].values[8]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[8]));
                        }
                        if (header == "Πόδια")
                        {
                            // Index 9 is the last one read, so values must hold at least ten
                            // entries or an out-of-range exception ends the build.
                            if (Convert.ToDouble(ans.AnswerList[0].values[9]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[0].values[9]));
                        }

                        columnNum++;
                    }

                    rowNum++;
                }
                rowNum = rowNum + 2;
                sheet.SetActiveCell(rowNum, 0);

                //AUTOSIZE COLUMNS
                for (var i = 0; i < Headers.Count + 1; i++)
                {
                    // Autosizes 10 + 1 + 1 = 12 columns: the 'AA' column, the date and the ten
                    // regions.
                    sheet.AutoSizeColumn(i);
                }


                rowNum = 2;
                foreach (var i in infoList)
                {
                    row = sheet.CreateRow(rowNum);
                    cell = row.CreateCell(0);
                    cell.CellStyle = getStyle(TypeOfElement.InfoData);
                    cell.SetCellValue(i.Label);


                    cell = row.CreateCell(3);
                    cell.SetCellValue(i.Value);
                    rowNum++;
                }

                cell0.SetCellValue("Ερωτηματολόγιο Πόνου Σώματος: " + patient.PersonalDetail.Surname + " " + patient.PersonalDetail.Name);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }


        /// <summary>Creates the sheet epilepsy.</summary>
        /// <param name="wb">           The wb.</param>
        /// <param name="answers">      The answers.</param>
        /// <param name="patient">      The patient.</param>
        public void CreateSheetEpilepsy(HSSFWorkbook wb, List<Answers> answers, Patient patient)
        {
            try
            {
                SetInfoList(patient);

                ISheet sheet = wb.CreateSheet("Ερωτηματολόγιο Επιληψίας");

                int rowNum = 0;
                int columnNum = 0;
                IRow row = null;
                ICell cell = null;

                row = sheet.CreateRow(rowNum);
                ICell cell0 = row.CreateCell(0);
                cell0.CellStyle = getStyle(TypeOfElement.ReportTitle);
                rowNum += 2;

                // The header row lands at row 6, as in the other sheets; the eight headers then
                // fill columns 1 to 8.
                rowNum = rowNum + infoList.Count + 1;
                List<string> Headers = new List<string>();
                Headers.Add("Ημερομηνία");
                Headers.Add("Αριθμός Grand Mal");
                Headers.Add("Αριθμός Απλών Εστιακών");
                Headers.Add("Αριθμός Σύνθετων Εστιακών");
                Headers.Add("Παράγοντες Πυροδότησης Κρίσης");
                Headers.Add("Έλαβε Αγωγή?");
                Headers.Add("Ανεπιθύμητες Ενέργειες");
                Headers.Add("Αξιολόγηση Ζωής");

                row = sheet.CreateRow(rowNum);
                columnNum = 0;
                cell = row.CreateCell(columnNum); cell.CellStyle = getStyle(TypeOfElement.Header);
                cell.SetCellValue("AA");
                columnNum++;
                foreach (string header in Headers)
                {
                    cell = row.CreateCell(columnNum); cell.CellStyle = getStyle(TypeOfElement.Header);
                    cell.SetCellValue(header);
                    columnNum++;
                }

                rowNum++;
                int aA = 1;
                foreach (Answers ans in answers)
                {
                    row = sheet.CreateRow(rowNum);
                    columnNum = 0;
                    cell = row.CreateCell(columnNum);
                    cell.SetCellValue(aA.ToString());
                    aA++;
                    columnNum++;

                    var format = new NumberFormatInfo();
                    format.NumberDecimalSeparator = ",";

                    foreach (string header in Headers)
                    {
                        cell = row.CreateCell(columnNum);
                        if (header == "Ημερομηνία")
                            cell.SetCellValue(ans.DateTaken.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                        if (header == "Αριθμός Grand Mal")
                        {
                            // AnswerList[1].values holds three seizure counts in header order:
                            // grand mal, simple focal and complex focal, at indices 0 to 2. A
                            // count of 0 shows '-'.
                            if (Convert.ToDouble(ans.AnswerList[1].values[0]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[1].values[0]));
                        }
                        if (header == "Αριθμός Απλών Εστιακών")
                        {
                            if (Convert.ToDouble(ans.AnswerList[1].values[1]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[1].values[1]));
                        }
                        if (header == "Αριθμός Σύνθετων Εστιακών")
                        {
                            if (Convert.ToDouble(ans.AnswerList[1].values[2]) == 0)
                                cell.SetCellValue("-");
                            else
                                cell.SetCellValue(Convert.ToDouble(ans.AnswerList[1].values[2]));
                        }
                        if (header == "Παράγοντες Πυροδότησης Κρίσης")
                        {
                            var f = "";
                            // Puts ' , ' before every trigger; for example, values a and b build '
                            // , a , b'.
                            foreach (var v in ans.AnswerList[2].values)
                                f += " , " + v;

                            // Dropping the first three characters removes the leading separator,
                            // giving 'a , b'. An empty list leaves f empty, and the length check
                            // then skips Substring.
                            if (f.Length >= 3)
                                f = f.Substring(3);

                            cell.SetCellValue(f);
                        }
                        if (header == "Έλαβε Αγωγή?")
                        {
                            // Any value other than the string 'true', null included, shows ΟΧΙ.
                            if (ans.AnswerList[3].value == "true")
                                cell.SetCellValue("ΝΑΙ");
                            else
                                cell.SetCellValue("ΟΧΙ");
                        }
                        if (header == "Ανεπιθύμητες Ενέργειες")
                        {
                            var f = "";
                            // AnswerList[4].values, the adverse effects, is joined the same way,
                            // with the leading ' , ' cut off.
                            foreach (var v in ans.AnswerList[4].values)
                                f += " , " + v;

                            if (f.Length >= 3)
                                f = f.Substring(3);
                            cell.SetCellValue(f);
                        }
                        if (header == "Αξιολόγηση Ζωής")
                        {
                            // AnswerList[5].value goes in unchanged as text, so every Answers
                            // needs at least six AnswerList entries.
                            cell.SetCellValue(ans.AnswerList[5].value);
                        }

                        columnNum++;
                    }

                    rowNum++;
                }

                rowNum = rowNum + 2;
                sheet.SetActiveCell(rowNum, 0);

                //AUTOSIZE COLUMNS
                for (var i = 0; i < Headers.Count + 1; i++)
                {
                    sheet.AutoSizeColumn(i);
                }


                rowNum = 2;
                foreach (var i in infoList)
                {
                    row = sheet.CreateRow(rowNum);
                    cell = row.CreateCell(0); cell.CellStyle = getStyle(TypeOfElement.InfoData);
                    cell.SetCellValue(i.Label);


                    cell = row.CreateCell(3);
                    cell.SetCellValue(i.Value);
                    rowNum++;
                }

                // Written last, so a failure earlier in the build leaves the title cell empty.
                cell0.SetCellValue("Ερωτηματολόγιο Επιληψίας: " + patient.PersonalDetail.Surname + " " + patient.PersonalDetail.Name);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }


        /// <summary>Gets the style.</summary>
        /// <param name="typeOfElement">The type of element.</param>
        NPOI.SS.UserModel.ICellStyle getStyle(TypeOfElement typeOfElement)
        {
            // Every call creates a new style and font in wb, even for the same element type, so
            // cells never share a style object.
            ICellStyle cs = wb.CreateCellStyle();
            IFont cFont = wb.CreateFont();

            switch (typeOfElement)
            {
                case TypeOfElement.Header:
                    {
                        // NPOI's normal weight is 400 and bold is 700, so 800 renders bold.
                        cFont.Boldweight = 800;
                        // Color is an index into the workbook's palette: headers use index 4 and
                        // the title uses index 2.
                        cFont.Color = 4;

                        break;
                    }

                case TypeOfElement.ReportTitle:
                    {
                        cFont.Boldweight = 800;
                        cFont.Color = 2;
                        break;
                    }
                case TypeOfElement.InfoData:
                    {
                        // Info labels are bold but keep the default font color.
                        cFont.Boldweight = 800;
                        break;
                    }
                case TypeOfElement.SecurityText:
                    {
                        // FontHeight is in twentieths of a point, so 150 gives 7.5 pt, in italics.
                        cFont.FontHeight = 150;
                        cFont.IsItalic = true;
                        break;
                    }
            }

            // An element type with no case above still gets the new, unchanged default font and
            // style.
            cs.SetFont(cFont);
            return cs;
        }
    }
}
