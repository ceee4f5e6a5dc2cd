/*
 * Writes receipts to an .xls workbook with one sheet per month that has receipts, saves it to the
 * given path and opens it. The constructor makes sure the configured receipts folder exists,
 * builds each sheet through CreateSheet, then writes the workbook. CreateSheet sorts the month's
 * receipts and lays out a title, a reserved info block, a header row, numbered data rows and a
 * month total, filling the info block and title text last. The wb field is shared: getStyle
 * creates every style and font in it, so it must be set before CreateSheet runs.
 */
using eDoctor.Entities;
using log4net;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Utilities;

namespace eDoctor.Common.XlsExporters
{
    class XlsReceiptExporter
    {
        /// <summary>
        /// getStyle creates styles in this field, so the workbook passed to CreateSheet must be
        /// this same instance.
        /// </summary>
        private HSSFWorkbook wb;
        /// <summary>
        /// Label and value pairs for the info block, refilled for each sheet and written near the
        /// end of CreateSheet.
        /// </summary>
        private IList<InfoSectionObj> infoList = new List<InfoSectionObj>();

        public XlsReceiptExporter(List<ReceiptsPerMonth> DataPerSheet, string doctorAcronym, string strFileName, bool detailedXls = false)
        {
            if (!Directory.Exists(AppConfigManager.PATIENT_RECEIPTS_FOLDER))
            {
                Directory.CreateDirectory(AppConfigManager.PATIENT_RECEIPTS_FOLDER);
            }

            // FileMode.Create overwrites any existing file; the stream is closed before
            // Process.Start opens the file with its associated program.
            using (System.IO.FileStream fs = new System.IO.FileStream(strFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                wb = new HSSFWorkbook();
                foreach (var item in DataPerSheet)
                {
                    // Empty months get no sheet, which also keeps CreateSheet from reading element
                    // 0 of an empty list.
                    if (item.MontlyReceiptList.Count > 0)
                    {
                        CreateSheet(wb, item, detailedXls);
                    }
                }
                wb.Write(fs);
            }
            Process.Start(strFileName); // this will open excel 
        }

        private void SetInfoList(ReceiptsPerMonth receipts)
        {
            // The list is reused across sheets, so it is cleared first or entries would pile up.
            infoList.Clear();
            // Info table for the excel
            infoList.Add(new InfoSectionObj("ΗΜ/ΝΙΑ Εκτύπωσης:", DateTime.Now.ToString("dd-MM-yyyy")));
        }

        private List<string> GetColoumnHeaders(IReceipt receipt,  bool detailedXls = false)
        {
            List<string> listOfColumnHeaders = new List<string>();
            Dictionary<string, string> printableAttributesDictionary = receipt.GetPrintableAttributes();
            foreach (var pair in printableAttributesDictionary)
            {
                // Unless detailedXls is set, these five keys are dropped and the short sheet omits
                // those columns.
                if(detailedXls || (pair.Key != "ID Είδους Παρ." && pair.Key != "Είδoς Παραστατικού" && pair.Key != "Mark" && pair.Key != "Mark Ακύρωσης" && pair.Key != "Ονοματεπώνυμο"))
                {
                    listOfColumnHeaders.Add(pair.Key);
                }
            }
            
            return listOfColumnHeaders;
        }

        public void CreateSheet(HSSFWorkbook wb, ReceiptsPerMonth receipts, bool detailedXls = false)
        {

            try
            {
                // Uses the receipts' own ordering and reorders the caller's list in place.
                receipts.MontlyReceiptList.Sort();
                SetInfoList(receipts);


               
                ISheet sheet = wb.CreateSheet(receipts.GetSheetName());

                // Row cursor: it moves down through title, info gap, headers and data, then is
                // reset to 2 for the info block.
                int HeaderRowPosition = 0;      //where the header will be drawn;
                int FirstColumnPosition = 0;    //Point X common 

                IRow row = null;
                ICell cell = null;
                 

                // 1. Draw Title
                row = sheet.CreateRow(HeaderRowPosition);
                ICell titleCell = row.CreateCell(FirstColumnPosition);
                titleCell.CellStyle = getStyle(TypeOfElement.ReportTitle);
                // Row 0 is the title; the info block starts at row 2.
                HeaderRowPosition = HeaderRowPosition + 2;


                // 2. Draw Info
                HeaderRowPosition += infoList.Count + 1;


                // 3. Draw Table headers
                List<string> listColHeaders = new List<string>();
                // Headers come from the first receipt only, so every receipt must expose these
                // keys or AttrList[key] throws.
                listColHeaders.AddRange(GetColoumnHeaders(receipts.MontlyReceiptList[0], detailedXls));

                row = sheet.CreateRow(HeaderRowPosition);
                cell = row.CreateCell(FirstColumnPosition);
                cell.CellStyle = getStyle(TypeOfElement.Header);
                // Column 0 holds a running number under the header "AA", so data columns start at
                // 1.
                cell.SetCellValue("AA");
                FirstColumnPosition++;
                foreach (var header in listColHeaders)
                {
                    cell = row.CreateCell(FirstColumnPosition);
                    cell.CellStyle = getStyle(TypeOfElement.Header);
                    cell.SetCellValue(header);
                    FirstColumnPosition++;
                }
                HeaderRowPosition++;

                // 4. Draw Data 
                int index = 1;             

                foreach (IReceipt receiptItem in receipts.MontlyReceiptList)
                {
                    row = sheet.CreateRow(HeaderRowPosition);
                    FirstColumnPosition = 0;

                    //X,0
                    cell = row.CreateCell(FirstColumnPosition);
                    // Row numbers start at 1 and are stored as text, not numbers.
                    cell.SetCellValue(index.ToString());
                    index++;
                    FirstColumnPosition++;

                    //X,Y
                    Dictionary<string, string> AttrList = receiptItem.GetPrintableAttributes();
                    // The amount text uses a comma as decimal separator, so "12,50" becomes 12.5;
                    // all other values are written as text.
                    NumberFormatInfo nfi = new NumberFormatInfo();
                    nfi.NumberDecimalSeparator = ",";
                    foreach (string key in listColHeaders)
                    {
                        cell = row.CreateCell(FirstColumnPosition);
                        if (key == "Ποσό") // convert incase of Ποσό
                        {
                            cell.SetCellValue(Convert.ToDouble(AttrList[key], nfi));
                        }
                        else
                        {
                            cell.SetCellValue(AttrList[key]);
                        }
                        
                        FirstColumnPosition++;
                    }

                    HeaderRowPosition++;
                }

                // Leaves two blank rows between the last data row and the total row.
                HeaderRowPosition = HeaderRowPosition + 2;

                sheet.SetActiveCell(HeaderRowPosition, 0);

                // autosize columns
                for (int c = 0; c < listColHeaders.Count+1; c++)
                {
                    // Runs before the total and info rows exist, so their text does not widen the
                    // columns.
                    sheet.AutoSizeColumn(c);
                }

                row = sheet.CreateRow(HeaderRowPosition);

                // total amount of month
                cell = row.CreateCell(0);
                cell.CellStyle = getStyle(TypeOfElement.InfoData);
                cell.SetCellValue("Σύνολο Μήνα:");

                // The sum goes in fixed column 5, while the label's cell is merged across columns
                // 0 to 3.
                cell = row.CreateCell(5);
                cell.SetCellValue(receipts.GetSumOfMonth());

                sheet.AddMergedRegion(new CellRangeAddress(HeaderRowPosition, HeaderRowPosition, 0, 3));

                HeaderRowPosition++;

                // Goes back to the rows reserved at step 2; labels go in column 0, values in
                // column 3.
                HeaderRowPosition = 2;

                foreach (InfoSectionObj item in infoList)
                {
                    row = sheet.CreateRow(HeaderRowPosition);
                    cell = row.CreateCell(0);
                    cell.CellStyle = getStyle(TypeOfElement.InfoData);
                    cell.SetCellValue(item.Label);

                    cell = row.CreateCell(3);
                    cell.SetCellValue(item.Value);

                    HeaderRowPosition++;
                }

                // The title cell was created first but gets its text last, from the sheet's month
                // and year.
                titleCell.SetCellValue("Αποδείξεις: " + receipts.Month + " " + receipts.Year);


            }
            catch (Exception ex)
            {
                // The result of HandleException is ignored, so the sheet loop goes on unless the
                // policy itself throws, and a half-filled sheet stays in the workbook.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }

        }

        /// <summary>
        /// Each call adds a new style and font to wb, even for the same element type; any type
        /// without a case gets an unchanged font.
        /// </summary>
        private ICellStyle getStyle(TypeOfElement typeOfElement)
        {
            ICellStyle cellStyle = wb.CreateCellStyle();
            NPOI.SS.UserModel.IFont font = wb.CreateFont();
            
            switch (typeOfElement)
            {
                case TypeOfElement.Header:
                    font.Boldweight = (short)800;
                    font.Color = (short)4;
                    break;
                case TypeOfElement.ReportTitle:
                    font.Boldweight = (short)800;
                    font.Color = (short)2;
                    break;

                case TypeOfElement.InfoData:
                    font.Boldweight = (short)800;
                    break;
                case TypeOfElement.SecurityText:
                    font.FontHeight = (short)150;
                    font.IsItalic = true;
                    break;
                default:
                    break;
            }
            cellStyle.SetFont(font);
            
            return cellStyle;
        }
    }
}
