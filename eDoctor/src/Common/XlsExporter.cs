/*
 * Writes the contents of a Telerik RadGridView to an Excel 97-2003 (.xls) workbook with NPOI, then
 * opens the file. The constructor wraps the grid in a GridPrintManager, which supplies headers,
 * rows, footers, title and file name. It also fills an information list with the print date, the
 * search criterion and the date range. ExportData creates the workbook and stores it in the wb
 * field that getStyle relies on. It then builds either one sheet or, for the all-medicines
 * statistics, one sheet per grid group, each with a title in row 0, the information block from row
 * 2, headers, data, a print-date row and optional footers.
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
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace eDoctor.Common
{
    /*************************************
     * Export Grid Data to indicated 
     * Export program 
     * *************************************/
    public class XlsExporter
    {
        /// <summary>
        /// Date range for the information block; CreateSheetsByGroup overwrites both through
        /// getDatesFromExecutionMonthText for each group it exports.
        /// </summary>
        private DateTime _fromDate;
        private DateTime _toDate;
        /// <summary>
        /// Source of all grid-derived content: column headers, printable rows and footers, group
        /// rows and aggregates, the title and the output file name.
        /// </summary>
        private GridPrintManager gridPrintManager;
        /// <summary>
        /// Built from the date range and doctor acronym; in this class it is only handed to the
        /// GridPrintManager.
        /// </summary>
        private SecurityTextCalculator securityTextCalculator;

        /// <summary>
        /// Must run before any export, because it creates the GridPrintManager and fills infoList,
        /// which every sheet builder reads. The grid is cast with as, so an object that is not a
        /// RadGridView reaches GridPrintManager as null.
        /// </summary>
        public XlsExporter(
            Object grid,
            MedicinesStatisticsViewModel.StatisticsDisplay statsDisplay,
            DateTime fromDate,
            DateTime toDate,
            string lastSearchedBy,
            string doctorAcronym,
            MedicinesStatisticsViewModel.VerifiedStatisticsData verifiedStatisticsData)
        {
            securityTextCalculator = new SecurityTextCalculator(
                fromDate,
                toDate,
                doctorAcronym);

            gridPrintManager = new GridPrintManager(
                grid as RadGridView,
                statsDisplay,
                securityTextCalculator,
                verifiedStatisticsData);
            gridPrintManager.setFromToDates(fromDate, toDate);

            // The all-medicines statistics (grouped by month) are exported as one sheet per grid
            // group instead of a single sheet.
            if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
            {
                newSheetsByGroup = true;
            }

            _fromDate = fromDate;
            _toDate = toDate;

            //setup the info section
            infoList.Add(new InfoSectionObj("ΗΜ/ΝΙΑ Εκτύπωσης:",
                DateTime.Now.ToString("dd-MM-yyyy")));
            // For REFERRALS the search-criterion entry is left out, so the list has three entries
            // instead of four. That moves the header row up by one, and CreateSheetsByGroup only
            // rewrites the date entries when four are present.
            if (statsDisplay != MedicinesStatisticsViewModel.StatisticsDisplay.REFERRALS)
            {
                //do not show the search select by dates
                infoList.Add(new InfoSectionObj("Αναζήτηση με:",
                    lastSearchedBy));
            }
            infoList.Add(new InfoSectionObj("Από ΗΜ/ΝΙΑ:",
                fromDate.ToString("dd-MM-yyyy")));
            infoList.Add(new InfoSectionObj("Έως ΗΜ/ΝΙΑ:",
                toDate.ToString("dd-MM-yyyy")));
        }

        #region Fields

        /// <summary>
        /// Ordered label/value pairs for the information block. With all four entries present,
        /// positions 2 and 3 hold the from and to dates, which CreateSheetsByGroup relies on.
        /// </summary>
        private System.Collections.Generic.IList<InfoSectionObj> infoList = new System.Collections.Generic.List<InfoSectionObj>();
        private System.Collections.Generic.IList<string> tableHeaderList = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Workbook in which getStyle creates every style and font. ExportData assigns it before
        /// building sheets, so a sheet builder called any other way needs this field set to the
        /// same workbook first.
        /// </summary>
        private HSSFWorkbook wb;
        /// <summary>
        /// Set in the constructor: true sends ExportData to CreateSheetsByGroup, false to
        /// CreateSheet.
        /// </summary>
        private bool newSheetsByGroup = false;

        #endregion

        #region new Xls implementation (NPOI)

        /// <summary>
        /// Builds one sheet from every printable grid row. The title row and the information rows
        /// are reserved first and filled last. The title cell is created and styled at once but
        /// gets its text only at the end, and the information rows are written after the data by
        /// resetting rowIndex to 2.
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
            // Skips the information block plus one blank row. With four info entries, 0 + 2 + 4 +
            // 1 = 7, so the info rows are 2 to 5, row 6 stays empty, the header row is 7 and data
            // starts at row 8.
            rowIndex += infoList.Count + 1;

            // export grid headers
            List<string> columnHeadersText = gridPrintManager.getColumnHeaders(false);
            row = sheet1.CreateRow(rowIndex);
            foreach (var colHeaderText in columnHeadersText)
            {
                cell = row.CreateCell(colindex);
                cell.CellStyle = getStyle(TypeOfElement.Header);
                cell.SetCellValue(colHeaderText);
                colindex++;
            }

            // export grid cells
            rowIndex++;
            // Rows come in the order GridPrintManager returns them, and each row's cells fill
            // consecutive columns from 0.
            List<PrintableGridRowItem> printableGridRowItems = gridPrintManager.getPrintableRowItems(false);
            foreach (var printableGridRowItem in printableGridRowItems)
            {
                row = sheet1.CreateRow(rowIndex);
                colindex = 0;
                foreach (var printableGridCellItem in printableGridRowItem.printableCells)
                {
                    cell = row.CreateCell(colindex);
                    // Numeric columns are stored as numbers, parsed with the current culture's
                    // number format. If parsing fails, the cell is created but left without any
                    // value rather than falling back to text.
                    if (printableGridCellItem.bContainsNumeric)
                    {
                        double numericCellValue = 0;
                        if (Double.TryParse(printableGridCellItem.strColumnValue, out numericCellValue))
                        {
                            cell.SetCellValue(numericCellValue);
                        }
                    }
                    else
                    {
                        cell.SetCellValue(printableGridCellItem.strColumnValue);
                    }
                    colindex++;
                }
                rowIndex++;
            }

            // skip two rows
            rowIndex += 2;
            sheet1.SetActiveCell(rowIndex, 0);

            // Auto width all columns
            for (int i = 0; i < columnHeadersText.Count; i++)
            {
                // NPOI sizes each column from the cells that exist at this point, which are the
                // header and data rows. The title has no text yet, and the information, print-date
                // and footer rows are written later, so they do not affect the widths.
                sheet1.AutoSizeColumn(i);
            }

            // export report time of execution
            row = sheet1.CreateRow(rowIndex);
            cell = row.CreateCell(0);
            cell.CellStyle = getStyle(TypeOfElement.InfoData);
            cell.SetCellValue(@"ΗΜ/ΝΙΑ Εκτύπωσης:");
            cell = row.CreateCell(3);
            cell.SetCellValue(DateTime.Now.ToString("dd-MM-yyyy"));
            // The label spans columns 0 to 2, so the date in column 3 sits right after it. With 10
            // data rows (rows 8 to 17), the skip above puts this row at 18 + 2 = 20.
            sheet1.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, 0, 2));
            rowIndex++;

            // export grid footers if they are visible
            if (gridPrintManager.GridView.ShowColumnFooters)
            {
                // Footer cells are written as text, without the numeric parsing used for data
                // cells, starting on the row after the print date.
                List<PrintableGridRowItem> printableGridFooterRowItems = gridPrintManager.getPrintableFooterRowItems();
                foreach (var printableGridRowItem in printableGridFooterRowItems)
                {
                    row = sheet1.CreateRow(rowIndex);
                    colindex = 0;
                    foreach (var printableGridCellItem in printableGridRowItem.printableCells)
                    {
                        cell = row.CreateCell(colindex);
                        cell.SetCellValue(printableGridCellItem.strColumnValue);
                        colindex++;
                    }
                    rowIndex++;
                }
            }

            // skip one row
            rowIndex++;

            // iterate the Information Section table and export info itemss
            rowIndex = 2;
            // rowIndex has just been reset to 2, so these rows fill the gap left above the header
            // row; none of them was created earlier.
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

            // The title text is written last, after all grid content has been read.
            titleCell.SetCellValue(gridPrintManager.getTitle());
        }

        /// <summary>
        /// Builds one sheet per top-level group of the grid's items, repeating CreateSheet's layout
        /// with that group's rows and aggregates. When Groups is null, no sheet is added. Each pass
        /// changes shared state: the date fields and infoList entries 2 and 3 take the group's
        /// dates. So every sheet shows its own range, and the last group's dates remain afterwards.
        /// </summary>
        public void CreateSheetsByGroup(HSSFWorkbook wb)
        {
            if (gridPrintManager.GridView.Items.Groups != null)
            {
                for (int i = 0; i < gridPrintManager.GridView.Items.Groups.Count; i++)
                {
                    // The group's Name is used twice below: parsed into the date range and turned
                    // into the sheet name.
                    Telerik.Windows.Data.QueryableCollectionViewGroup group = gridPrintManager.GridView.Items.Groups[i] as Telerik.Windows.Data.QueryableCollectionViewGroup;

                    //read dates
                    gridPrintManager.getDatesFromExecutionMonthText(group.Name.ToString(), ref _fromDate, ref _toDate);

                    //modify print date if needed
                    if (infoList.Count == 4)
                    {
                        // Only done with all four info entries, because then index 2 is the from
                        // date and index 3 the to date; with three entries those positions hold
                        // other items.
                        infoList[2] = new InfoSectionObj("Από ΗΜ/ΝΙΑ:", _fromDate.ToString("dd-MM-yyyy"));
                        infoList[3] = new InfoSectionObj("Έως ΗΜ/ΝΙΑ:", _toDate.ToString("dd-MM-yyyy"));
                    }

                    // excel sheet name with '/' is not acceptable create new sheet with '-' instead
                    string sheetName = group.Name.ToString().Replace('/', '-');
                    // With '/' replaced, a group name such as 01/02 gives the sheet name 01-02;
                    // every other character passes through unchanged.
                    ISheet sheet1 = wb.CreateSheet(sheetName);

                    int rowIndex = 0;
                    int colindex = 0;

                    IRow row = null;
                    ICell cell;

                    row = sheet1.CreateRow(rowIndex);
                    ICell titleCell = row.CreateCell(0);
                    titleCell.CellStyle = getStyle(TypeOfElement.ReportTitle);

                    //goto column headers
                    rowIndex += 2;
                    // Same arithmetic as CreateSheet: with four info entries the header row is 7
                    // and the group's rows start at 8.
                    rowIndex += infoList.Count + 1;

                    // export grid headers
                    List<string> columnHeadersText = gridPrintManager.getColumnHeaders(false);
                    row = sheet1.CreateRow(rowIndex);
                    foreach (var colHeaderText in columnHeadersText)
                    {
                        cell = row.CreateCell(colindex);
                        cell.CellStyle = getStyle(TypeOfElement.Header);
                        cell.SetCellValue(colHeaderText);
                        colindex++;
                    }

                    // export grid cells
                    rowIndex++;
                    // Only the rows belonging to this group are printed, so each sheet holds one
                    // group's data.
                    List<PrintableGridRowItem> printableGridRowItems =
                        gridPrintManager.getPrintableGridRowItemsFromGroup(false, group);
                    foreach (var printableGridRowItem in printableGridRowItems)
                    {
                        row = sheet1.CreateRow(rowIndex);
                        colindex = 0;
                        foreach (var printableGridCellItem in printableGridRowItem.printableCells)
                        {
                            cell = row.CreateCell(colindex);
                            // As in CreateSheet, an unparsable value in a numeric column leaves
                            // the cell empty.
                            if (printableGridCellItem.bContainsNumeric)
                            {
                                double numericCellValue = 0;
                                if (Double.TryParse(printableGridCellItem.strColumnValue, out numericCellValue))
                                {
                                    cell.SetCellValue(numericCellValue);
                                }
                            }
                            else
                            {
                                cell.SetCellValue(printableGridCellItem.strColumnValue);
                            }
                            colindex++;
                        }
                        rowIndex++;
                    }

                    // skip two rows
                    rowIndex += 2;
                    sheet1.SetActiveCell(rowIndex, 0);

                    // Auto width all columns
                    for (int j = 0; j < columnHeadersText.Count; j++)
                    {
                        sheet1.AutoSizeColumn(j);
                    }

                    // export report time of execution
                    row = sheet1.CreateRow(rowIndex);
                    cell = row.CreateCell(0);
                    cell.CellStyle = getStyle(TypeOfElement.InfoData);
                    cell.SetCellValue(@"ΗΜ/ΝΙΑ Εκτύπωσης:");
                    cell = row.CreateCell(3);
                    cell.SetCellValue(DateTime.Now.ToString("dd-MM-yyyy"));
                    // Label merged over columns 0 to 2 with the date in column 3, two rows after
                    // the group's last data row.
                    sheet1.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, 0, 2));
                    rowIndex++;

                    // export grid footers if they are visible
                    if (gridPrintManager.GridView.ShowColumnFooters)
                    {
                        // Each aggregate string of the group goes into column 0 of its own row
                        // below the print-date row, whereas CreateSheet writes whole footer rows
                        // cell by cell.
                        List<string> aggregatesOfGroup = gridPrintManager.getAggregatesOfGroup(group);
                        foreach (var aggregate in aggregatesOfGroup)
                        {
                            row = sheet1.CreateRow(rowIndex);
                            cell = row.CreateCell(0);
                            cell.SetCellValue(aggregate);
                            rowIndex++;
                        }
                    }

                    // skip one row
                    rowIndex++;

                    // iterate the Information Section table and export info itemss
                    rowIndex = 2;
                    // rowIndex is back at 2, so this group's already updated dates fill the
                    // reserved block.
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

                    // Every sheet gets the same title text from GridPrintManager.
                    titleCell.SetCellValue(gridPrintManager.getTitle());
                }
            }
        }

        /// <summary>
        /// Writes the workbook to the name GridPrintManager supplies plus .xls, replacing any
        /// existing file, then opens it. wb is set before the sheet builders run because getStyle
        /// reads the field, not their parameter.
        /// </summary>
        public void ExportData()
        {
            string excelFile = gridPrintManager.getFilenameWithoutExtension() + ".xls";
            // open excel file to export data
            using (FileStream file = new FileStream(excelFile, FileMode.Create, FileAccess.Write))
            {
                wb = new HSSFWorkbook();

                if (newSheetsByGroup)
                {
                    CreateSheetsByGroup(wb);
                }
                else
                {
                    CreateSheet(wb);
                }

                // Serialises the whole workbook into the stream. The using block then closes the
                // file before Process.Start hands its path to the shell, which opens it with the
                // program registered for .xls.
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
            // Adds a new style and font to wb on each call, so every styled cell gets its own
            // style object, and wb must already be set. Header and title fonts are bold with
            // different color indexes, and InfoData is bold only. SecurityText sets italics and a
            // font height of 150, and any other value keeps the default font.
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
