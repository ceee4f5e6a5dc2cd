/*
 * Exports a list of prescribed-medicine records to a single-sheet .xls workbook with NPOI and
 * opens it. The constructor keeps the list and fills a four-entry information block of print date,
 * search criterion and date range. ExportData names a timestamped file in the temporary folder,
 * assigns the wb field that getStyle needs, and calls CreateSheet. CreateSheet writes a fixed
 * title, the information block, a fixed 19-column header and one row per record, with columns and
 * cell types set in code rather than read from a grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.FormatProviders.Html;
using System.Data.OleDb;
using eDoctor.ViewModel;
using System.Diagnostics;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.HSSF.UserModel;
using Utilities;
using System.IO;

namespace eDoctor.Common
{
    /*************************************
     * Export Grid Data to indicated 
     * Export program 
     * *************************************/
    public class XlsRawMedicineExporter
    {
        private DateTime _fromDate;
        private DateTime _toDate;

        /// <summary>
        /// Records to export, one sheet row each, in enumeration order.
        /// </summary>
        private IList<MedicinesStatisticsViewModel.PrescribedMedicinesExt> _data;

        /// <summary>
        /// The search-criterion entry is always added, so infoList always has four entries and the
        /// header row is always row 7.
        /// </summary>
        public XlsRawMedicineExporter(IList<MedicinesStatisticsViewModel.PrescribedMedicinesExt> data, DateTime fromDate, DateTime toDate, string lastSearchedBy)
        {
            _data = data;

            _fromDate = fromDate;
            _toDate = toDate;

            //setup the info section
            infoList.Add(new InfoSectionObj("ΗΜ/ΝΙΑ Εκτύπωσης:", DateTime.Now.ToString("dd-MM-yyyy")));
            infoList.Add(new InfoSectionObj("Αναζήτηση με:", lastSearchedBy));
            infoList.Add(new InfoSectionObj("Από ΗΜ/ΝΙΑ:", fromDate.ToString("dd-MM-yyyy")));
            infoList.Add(new InfoSectionObj("Έως ΗΜ/ΝΙΑ:", toDate.ToString("dd-MM-yyyy")));
        }

        #region Fields

        private System.Collections.Generic.IList<InfoSectionObj> infoList = new System.Collections.Generic.List<InfoSectionObj>();
        private System.Collections.Generic.IList<string> tableHeaderList = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Set by ExportData; getStyle builds every style and font in it.
        /// </summary>
        private HSSFWorkbook wb;

        #endregion

        #region new Xls implementation (NPOI)

        /// <summary>
        /// Writes all records to one sheet named Sheet1. The title cell is styled first and gets
        /// its fixed text at the end. Rows 2 to 5 are reserved for the information block, which is
        /// written after the data.
        /// </summary>
        public void CreateSheet(HSSFWorkbook wb)
        {
            ISheet sheet1 = wb.CreateSheet("Sheet1");

            int rowIndex = 0;
            int colindex = 0;

            IRow row = null;
            ICell cell;

            row = sheet1.CreateRow(rowIndex);
            ICell titleCell = row.CreateCell(0);
            titleCell.CellStyle = getStyle(TypeOfElement.ReportTitle);

            //goto column headers
            rowIndex += 2;
            // 0 + 2 + 4 + 1 = 7: info rows 2 to 5, row 6 blank, headers on row 7, records from row
            // 8.
            rowIndex += infoList.Count + 1;

            // export grid headers
            List<string> columnHeadersText = new List<string>()
            {
                "ΕΜΠΟΡΙΚΗ ΟΝΟΜΑΣΙΑ", //0
                "ΠΡΟΤΕΙΝΟΜΕΝΟ ΣΚΕΥΑΣΜΑ", //1
                "ΔΡΑΣΤΙΚΗ ΟΥΣΙΑ", //2
                "ΑΛΛΑΓΗ", //3
                "ΠΟΣΟΤΗΤΑ", //4
                "ΥΠΟΛΟΙΠΟ", //5
                "STATUS ΣΥΝΤΑΓΗΣ", //6 
                "ΛΙΑΝΙΚΗ ΤΙΜΗ (€)", //7
                "ΣΥΝΟΛΙΚΗ ΤΙΜΗ (€)", //8
                "ΜΟΡΦΗ", //9 
                "ΕΚΔΟΣΗ", //10
                "ΠΡΟΘΕΣΜΙΑ", //11
                "ΕΚΤΕΛΕΣΗ", //12
                "ΕΙΔΟΣ", //13
                "BARCODE", //14 
                "BARCODE ΣΥΝΤΑΓΗΣ", //15
                "ΟΝΟΜΑ", //16
                "ΕΠΩΝΥΜΟ", //17
                "ΑΜΚΑ", //18,
            };

            // The index comments in the header list match the CreateCell column numbers in the
            // record loop below, so adding or reordering a header needs the same change there. The
            // header count also sets how many columns are auto-sized.
            row = sheet1.CreateRow(rowIndex);
            foreach (var colHeaderText in columnHeadersText)
            {
                cell = row.CreateCell(colindex);
                cell.CellStyle = getStyle(TypeOfElement.Header);
                cell.SetCellValue(colHeaderText);
                colindex++;
            }

            rowIndex++;

            // export grid cells
            foreach (MedicinesStatisticsViewModel.PrescribedMedicinesExt data in _data)
            {
                row = sheet1.CreateRow(rowIndex);
                cell = row.CreateCell(0);
                cell.SetCellValue(data.CommercialName);

                cell = row.CreateCell(1);
                cell.SetCellValue(data.MedicinePrescribedByDoctor);

                cell = row.CreateCell(2);
                cell.SetCellValue(data.ActiveSubstance);

                cell = row.CreateCell(3);
                cell.SetCellValue(data.MedChangedByPharmacist);

                cell = row.CreateCell(4);
                // Quantity is written as a numeric cell from quantityAsInt, not from its text
                // form.
                cell.SetCellValue((double)data.quantityAsInt);

                cell = row.CreateCell(5);
                // A residual quantity that is not a plain integer is written as text as it is.
                int residualQuantity;
                // For example "3" is stored as the number 3, while "2.5" or an empty string stays
                // text.
                if (Int32.TryParse(data.ResidualQuantity, out residualQuantity))
                    cell.SetCellValue(residualQuantity);
                else
                    cell.SetCellValue(data.ResidualQuantity);

                cell = row.CreateCell(6);
                cell.SetCellValue(data.PrescriptionStatus);

                cell = row.CreateCell(7);
                // Both prices are decimals converted to double for the numeric cell, and the
                // conversion can round values that carry many decimal places.
                cell.SetCellValue(decimal.ToDouble(data.RetailPriceFor1Quantity));

                cell = row.CreateCell(8);
                cell.SetCellValue(decimal.ToDouble(data.RetailPrice));

                cell = row.CreateCell(9);
                cell.SetCellValue(data.DoseTitle);

                cell = row.CreateCell(10);
                cell.SetCellValue(data.PublicationDate);

                cell = row.CreateCell(11);
                cell.SetCellValue(data.DeadlineDate);

                cell = row.CreateCell(12);
                // Only the execution month is taken from ExecutionDate.
                cell.SetCellValue(data.ExecutionDate.ExecutionMonth);

                cell = row.CreateCell(13);
                cell.SetCellValue(data.Repetition);

                cell = row.CreateCell(14);
                cell.SetCellValue(data.Barcode);

                cell = row.CreateCell(15);
                cell.SetCellValue(data.PrescriptionNumber);

                cell = row.CreateCell(16);
                cell.SetCellValue(data.PatientName);

                cell = row.CreateCell(17);
                cell.SetCellValue(data.PatientSurname);

                cell = row.CreateCell(18);
                cell.SetCellValue(data.PatientAMKA);

                rowIndex++;
            }

            // skip two rows
            rowIndex += 2;
            // With n records the last one sits on row 7 + n, so the print-date row lands on row 10
            // + n; for 5 records that is row 15.
            sheet1.SetActiveCell(rowIndex, 0);

            // Auto width all columns
            for (int i = 0; i < columnHeadersText.Count; i++)
            {
                // Widths come from the header and record rows, the only rows with text at this
                // point.
                sheet1.AutoSizeColumn(i);
            }

            // export report time of execution
            row = sheet1.CreateRow(rowIndex);
            cell = row.CreateCell(0);
            cell.CellStyle = getStyle(TypeOfElement.InfoData);
            cell.SetCellValue(@"ΗΜ/ΝΙΑ Εκτύπωσης:");
            // No merged region here: the date goes straight into column 1 next to the label.
            cell = row.CreateCell(1);
            cell.SetCellValue(DateTime.Now.ToString("dd-MM-yyyy"));
            rowIndex++;

            // iterate the Information Section table and export info itemss
            rowIndex = 2;
            // rowIndex was reset to 2, so the four information entries fill the rows reserved
            // above the header.
            foreach (InfoSectionObj infoItem in infoList)
            {
                row = sheet1.CreateRow(rowIndex);
                cell = row.CreateCell(0);
                cell.CellStyle = getStyle(TypeOfElement.InfoData);
                cell.SetCellValue(infoItem.Label);
                cell = row.CreateCell(1);
                cell.SetCellValue(infoItem.Value);
                rowIndex++;
            }

            titleCell.SetCellValue("ΔΕΔΟΜΕΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΣΗΣ");
        }

        /// <summary>
        /// Each export creates a file in the user's temp folder named by the fixed title plus day,
        /// month, year and time joined with underscores. Two exports in the same second share a
        /// name, and the second replaces the first through FileMode.Create. wb is assigned before
        /// CreateSheet because getStyle reads the field.
        /// </summary>
        public void ExportData()
        {
            string fileName = "ΔΕΔΟΜΕΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΣΗΣ" + DateTime.Now.ToString("ddMMyyy H_mm_ss") + ".xls";
            string excelFile = Path.GetTempPath() + fileName;

            // open excel file to export data
            using (FileStream file = new FileStream(excelFile, FileMode.Create, FileAccess.Write))
            {
                wb = new HSSFWorkbook();

                CreateSheet(wb);

                wb.Write(file);
            }

            //Open excel file
            Process.Start(excelFile);
        }

        /// <summary>
        /// Get a cell style depending the cell type
        /// </summary>
        /// <param name="typeOfElement"></param>
        /// <returns></returns>
        private ICellStyle getStyle
            (
            TypeOfElement typeOfElement
            )
        {
            // Same mapping as XlsExporter.getStyle: each call adds a new style and font to wb, so
            // wb must be set first.
            ICellStyle style = wb.CreateCellStyle();

            NPOI.SS.UserModel.IFont font = wb.CreateFont();

            switch (typeOfElement)
            {
                case TypeOfElement.Header:
                    font.Boldweight = (Int16)800;
                    font.Color = (Int16)4;
                    break;
                case TypeOfElement.ReportTitle:
                    font.Boldweight = (Int16)800;
                    font.Color = (Int16)2;
                    break;
                case TypeOfElement.InfoData:
                    font.Boldweight = (Int16)800;
                    break;
                case TypeOfElement.SecurityText:
                    font.FontHeight = 150;
                    font.IsItalic = true;
                    break;
                default:
                    break;
            }

            style.SetFont(font);

            return style;
        }

        #endregion
    }
}
