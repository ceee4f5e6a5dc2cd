/*
 * Builds a PDF report of medicine statistics from a Telerik RadGridView and its grouped data, then
 * password-protects the file and opens it. The constructor fixes the report mode, the column
 * headers and the info entries. ExportData then picks one of two builders: a single section with
 * one table, or one page section per top-level grid group. For the grouped modes, every printed
 * value is also fed, in print order, to a SecurityTextCalculator and to a per-group QrCodeMaker. A
 * security footer and QR images come from those two. The report dates, the calculator and the info
 * list are shared state that the per-group builder rewrites for each group.
 */
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using CommonServiceLocator;
using Microsoft.Win32;
using Newtonsoft.Json;
using Postman.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using Telerik.Windows.Documents.FormatProviders;
using Utilities;
using ZXing;
using ZXing.QrCode;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Windows.Media.Color;
using Border = Telerik.Windows.Documents.Model.Border;
using RectangleF = Telerik.Windows.Documents.Model.RectangleF;
using PointF = Telerik.Windows.Documents.Model.PointF;

namespace eDoctor.Common
{
    /// <summary>
    /// Turns one grid and its statistics mode into a PDF. Create it, optionally call
    /// SetExecutedByMedicineType, then call ExportData; most state set in the constructor is read
    /// by the builders and partly rewritten by CreateDocumentBrokenPages.
    /// </summary>
    public class CreatePdfDocument
    {
        /// <summary>
        /// The statistics portal (appSettings StatisticsPortalUrl, ending with '/'): it stores the
        /// QR texts (api/QR) and shows them (Home/Statistics).
        /// </summary>
        private static readonly string StatisticsPortalUrl = System.Configuration.ConfigurationManager.AppSettings["StatisticsPortalUrl"] ?? "https://statsportal.example/reports/";

        /// <summary>
        /// Accumulates the values written into data rows, via AddLicenseKey, AddDates, AddText,
        /// AddDecimal, AddMoneyValueText and setTzirosValue. The footer security text is produced
        /// from it, so what is fed and in what order must match what the rows print.
        /// </summary>
        SecurityTextCalculator securityTextCalculator;

        /// <summary>
        /// Background of the security-text footer cell; every background colour here is set to
        /// white in the constructor, so the document prints without shading.
        /// </summary>
        private Color SecurityBackground;
        /// <summary>
        /// Background for plain data cells, title and info cells.
        /// </summary>
        private Color RowBackground;
        /// <summary>
        /// Background for group and aggregate cells in the grouped rows.
        /// </summary>
        private Color GroupHeaderBackground;
        /// <summary>
        /// Background for column and group footer cells.
        /// </summary>
        private Color ColumnFooterBackground;
        /// <summary>
        /// Background for the last "changes" cell of grouped and per-medicine rows.
        /// </summary>
        private Color MedsPrescrByDoctorSummary;
        /// <summary>
        /// Background for the column header cells.
        /// </summary>
        private Color HeaderBackground;

        /// <summary>
        /// Report start date. CreateDocumentBrokenPages overwrites it for each group from the
        /// group's name, and the row builders print it in every data row.
        /// </summary>
        private System.DateTime _fromDate;
        /// <summary>
        /// Report end date, rewritten per group together with _fromDate.
        /// </summary>
        private System.DateTime _toDate;
        private String doctorAcronym = "";
        /// <summary>
        /// Holds the grid, display mode and verified data; supplies titles, headers, columns,
        /// aggregates and the output file name.
        /// </summary>
        private GridPrintManager gridPrintManager;
        /// <summary>
        /// True for the three medicine modes, which makes ExportData build one section per
        /// top-level group instead of a single table.
        /// </summary>
        private bool brokenPagesByGroup = false;

        /// <summary>
        /// Label/value pairs for the info block. There are five entries normally and four for
        /// REFERRALS, which has no search-by entry; AddInfoTableInSection and
        /// CreateDocumentBrokenPages rely on these counts and positions.
        /// </summary>
        private IList<InfoSectionObj> infoList = new List<InfoSectionObj>();
        /// <summary>
        /// Header texts for the data table, copied once from the print manager so the PDF header
        /// row and the QR headers use the same list.
        /// </summary>
        private IList<String> tableHeaderList = new List<String>();


        /// <summary>
        /// Wires the calculator and print manager to the same dates and acronym. It fills the
        /// header and info lists and throws unless lastSearchedBy is one of the two accepted month
        /// labels. The check runs only after all fields are set, so a failing call still leaves no
        /// usable object to the caller.
        /// </summary>
        public CreatePdfDocument(Object grid, 
            MedicinesStatisticsViewModel.StatisticsDisplay statsDisplay, 
            DateTime fromDate, DateTime toDate, 
            String lastSearchedBy, 
            String doctorAcronym,
            MedicinesStatisticsViewModel.VerifiedStatisticsData verifiedStatisticsData)
        {
            // The calculator is created first because the print manager receives it and may feed
            // it too.
            securityTextCalculator = new SecurityTextCalculator(fromDate, toDate, doctorAcronym);
            // A grid that is not a RadGridView reaches the print manager as null.
            gridPrintManager = new GridPrintManager(grid as RadGridView, statsDisplay, securityTextCalculator, verifiedStatisticsData);
            gridPrintManager.setFromToDates(fromDate, toDate);
            // These three displays are the ones that CreateDocumentBrokenPages knows how to render
            // row by row; any other display goes through CreateDocument.
            if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE
                || statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY
                || statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                brokenPagesByGroup = true;
            this.doctorAcronym = doctorAcronym;
            SecurityBackground = Colors.White;
            HeaderBackground = Colors.White;
            RowBackground = Colors.White;
            GroupHeaderBackground = Colors.White;
            ColumnFooterBackground = Colors.White;
            MedsPrescrByDoctorSummary = Colors.White;

            this._fromDate = fromDate;
            this._toDate = toDate;

            // The true argument asks for the printable header set; the list is copied so later
            // changes on the manager side do not alter it.
            List<String> printableHeaders = gridPrintManager.getColumnHeaders(true);
            foreach (String item in printableHeaders)
            {
                this.tableHeaderList.Add(item);
            }

            // Skipping this entry for REFERRALS is what makes infoList hold four entries instead
            // of five, which shifts every index used later.
            if (statsDisplay != MedicinesStatisticsViewModel.StatisticsDisplay.REFERRALS) {
                this.infoList.Add(new InfoSectionObj("Αναζήτηση με:", lastSearchedBy));
            }
            this.infoList.Add(new InfoSectionObj("Αριθμός Εγκατάστασης:", App.license.Key));
            this.infoList.Add(new InfoSectionObj("ΗΜ/ΝΙΑ Εκτύπωσης:", DateTime.Now.ToString("dd-MM-yyyy")));
            this.infoList.Add(new InfoSectionObj("Από ΗΜ/ΝΙΑ:", fromDate.ToString("dd-MM-yyyy")));
            this.infoList.Add(new InfoSectionObj("Έως ΗΜ/ΝΙΑ:", toDate.ToString("dd-MM-yyyy")));

            // Only the two month-based search labels are accepted; CreateDocumentBrokenPages later
            // parses month ranges out of group names, which assumes month grouping.
            if (!(lastSearchedBy == "ΜΗΝΑ ΕΚΤΕΛΕΣΗΣ" || lastSearchedBy == "ΜΗΝΑ ΈΚΔΟΣΗΣ"))
            {
                throw new Exception("Πρόβλημα με το lastSearchedBy=" + lastSearchedBy);
            }
        }

        /// <summary>
        /// Passes the pie type through to the print manager; does nothing if the manager was never
        /// created.
        /// </summary>
        public void SetExecutedByMedicineType(MedicinesStatisticsViewModel.ExecutedByMedicineType pieType)
        {
            if(gridPrintManager!=null) 
                gridPrintManager.SetExecutedByMedicineType(pieType);
        }

        /// <summary>
        /// Builds the document, lays it out and writes the PDF. It then replaces the file with a
        /// password-protected one through Utils.ProtectPdfFileWithRandomPass and shows that result.
        /// The path used for display is the one returned by the protect call, not the first one
        /// written.
        /// </summary>
        public void ExportData()
        {
            RadDocument doc = null;
            // The choice was fixed by the constructor through brokenPagesByGroup.
            if (!brokenPagesByGroup)
            { 
                doc = this.CreateDocument();
            }
            else {
                doc = this.CreateDocumentBrokenPages();
            }

            // These settings are applied after building, so they override any per-section
            // defaults; each group section in paged mode starts on its own page.
            doc.LineSpacing = 1.0;
            doc.LayoutMode = DocumentLayoutMode.Paged;
            doc.SectionDefaultPageOrientation = PageOrientation.Portrait;
            doc.SectionDefaultPageMargin = new Padding(25);
            // A document built in code has no layout yet; Measure and Arrange must run before
            // PdfFormatProvider.Export so that pages and table sizes exist.
            doc.Measure(RadDocument.MAX_DOCUMENT_SIZE);
            doc.Arrange(new RectangleF(PointF.Empty, doc.DesiredSize));
            PdfFormatProvider provider = new PdfFormatProvider();

            // FileMode.Create overwrites an existing file with the same name.
            String pdfPath = gridPrintManager.getFilenameWithoutExtension()+".pdf";
            Stream output = new FileStream(pdfPath, FileMode.Create);
            provider.Export(doc, output);
            output.Close();

            // The unprotected file written above is the input; the returned path is what gets
            // opened.
            pdfPath = Utilities.Utils.ProtectPdfFileWithRandomPass(pdfPath);
            Utils.ShowPDF(pdfPath, Application.Current.MainWindow.Content);
        }

        /// <summary>
        /// Builds one Section per top-level grid group, each a self-contained report. Each has its
        /// title, info block with that group's dates, data rows, footer with aggregates and
        /// security text, and up to three QR images. The calculator is reset per group, so each
        /// section's security text covers only that group's rows.
        /// </summary>
        private RadDocument CreateDocumentBrokenPages() 
        {
            RadGridView grid = this.gridPrintManager.GridView;
            List<GridViewBoundColumnBase> columns = this.gridPrintManager.getAllColumns();
            RadDocument doc = new RadDocument();
            doc.LineSpacing = 1.0;
        
            // With no groups the document is returned with no sections at all.
            if (grid.Items.Groups!=null)
            {
                Telerik.Windows.Data.QueryableCollectionViewGroup group=null;
                for (int mIndex = 0; mIndex < grid.Items.Groups.Count; mIndex++)
                {
                    group = grid.Items.Groups[mIndex] as Telerik.Windows.Data.QueryableCollectionViewGroup;
                    // The group name is parsed into a date range that replaces _fromDate and
                    // _toDate. Every row built below prints these, and the values left after the
                    // last group stay in the fields.
                    gridPrintManager.getDatesFromExecutionMonthText(group.Name.ToString(), ref this._fromDate, ref this._toDate);
                    // Only the five-entry layout has the from/to dates at indexes 3 and 4; with
                    // four entries the info block keeps the constructor's overall dates.
                    if (infoList.Count == 5)
                    {
                        this.infoList[3] = new InfoSectionObj("Από ΗΜ/ΝΙΑ:", this._fromDate.ToString("dd-MM-yyyy"));
                        this.infoList[4] = new InfoSectionObj("Έως ΗΜ/ΝΙΑ:", this._toDate.ToString("dd-MM-yyyy"));
                    }
                    // Resets the accumulated security input to this group's range, so values from
                    // earlier groups do not leak into this section's security text.
                    securityTextCalculator.Reset(_fromDate, _toDate);
                    
                    Section section = new Section();
                    Table table = new Table();
                    table.Borders = new TableBorders(new Border(1.1f, BorderStyle.Single, Colors.Black));
                    Table tableTitle = new Table();
                    section.Blocks.Add(tableTitle);
                    this.AddTitleTable(tableTitle);
                    Paragraph emptyParTitle = new Paragraph();
                    emptyParTitle.FontSize = 1;
                    section.Blocks.Add(emptyParTitle);

                    this.AddInfoTableInSection(section);
                    emptyParTitle = new Paragraph();
                    emptyParTitle.FontSize = 4;
                    section.Blocks.Add(emptyParTitle);
                    section.Blocks.Add(table);
                    TableRow rowHeader = new TableRow();
                    this.AddHeaders(rowHeader);
                    table.Rows.Add(rowHeader);

                    // A fresh QR builder per group, so each section's QR images encode only that
                    // group's data.
                    QrCodeMaker QrMaker = new QrCodeMaker();
                    // The data context comes from the service locator and is opened and disposed
                    // here just to read the doctor's name. This happens once per group, and the
                    // name goes into the QR payload.
                    var context = ServiceLocator.Current.GetInstance<IDataContext>() as EDoctorContext;

                    context.Connection.Open();
                    PersonalDetail doctor = new DoctorRepository(context).GetDoctor().PersonalDetail;
                    QrMaker.Name = doctor.Name + " " + doctor.Surname + " " + doctor.FatherName;
                    context.Connection.Dispose();
                    context.Dispose();
                    context = null;


                    // The QR header gets the title, the non-empty info entries (already updated
                    // with this group's dates) and the column headers.
                    CreateQRInfoHeader(QrMaker);

                    // In ALL_MEDICINE each item of the top group is itself a subgroup, rendered as
                    // one aggregated row. The same values are added to the QR data first.
                    if (gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
                    {
                        foreach (QueryableCollectionViewGroup items in group.Items)
                        {
                            this.CreateQRDataALL_MEDICINE(QrMaker, items);

                            this.AddGroupRowForDefaultStats(table, items, columns, grid);
                        }
                    }
                    else if (gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE 
                        || gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
                    {
                        // For the price and quantity modes the group holds medicine items
                        // directly; anything of another type is skipped silently.
                        foreach (object medItem in group.Items)
                        {
                            if (medItem is eDoctor.ViewModel.MedicinesStatisticsViewModel.PrescribedMedicinesExt)
                            {
                                MedicinesStatisticsViewModel.PrescribedMedicinesExt med = (MedicinesStatisticsViewModel.PrescribedMedicinesExt)medItem;
                                this.CreateQRDataRetailPriceAndQuatnity(QrMaker, med);
                                this.AddMedicineRow(table, med, columns);
                            }
                        }
                    }


                    Paragraph emptyParTitle2 = new Paragraph();
                    emptyParTitle2.FontSize = 4;
                    section.Blocks.Add(emptyParTitle2);
                    Table tableFooter = new Table();
                    tableFooter.Borders = new TableBorders(new Border(1.1f, BorderStyle.Single, Colors.Black));
                    section.Blocks.Add(tableFooter);

                    // The aggregate footer and its QR copy are added only when the grid shows
                    // column footers. The QR footer reads five aggregate entries, so
                    // getAggregatesOfGroup must return at least five strings here.
                    if (grid.ShowColumnFooters)
                    {
                        this.QRAddFooter(QrMaker, group);
                        this.AddGroupFooterRow(tableFooter, group);
                    }

                    TableRow rowFooter = new TableRow();
                    TableCell cellFooter = new TableCell();
                    cellFooter.Background = this.SecurityBackground;
                    // Spans three columns to line up under the three cells that AddGroupFooterRow
                    // puts in its value row.
                    cellFooter.ColumnSpan = 3;
                    // All three broken-page modes take this branch, so the default security text
                    // below is reached only if the mode set changes. The calculator has by now
                    // received every row value of this group.
                    if (gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE
                        || gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE
                        || gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
                    {
                        String finalCypherText = securityTextCalculator.getFinalCipherText(App.license.CustomerID);
                        String validationCode = gridPrintManager.VerifiedStatisticsData.getValidationCode();
                        this.QRAddSecurityLabel(QrMaker, finalCypherText);
                        this.AddCellValue(cellFooter, finalCypherText + "\t" + validationCode, TypeOfElement.SecurityText);
                    }
                    else
                    {
                        String defaultSecurityText = securityTextCalculator.getDefaultSecurityText(App.license.Key, App.license.CustomerID);
                        this.QRAddSecurityLabel(QrMaker, defaultSecurityText);
                        this.AddCellValue(cellFooter, defaultSecurityText, TypeOfElement.SecurityText);
                    }

                    cellFooter.Padding = new Padding(2);
                    rowFooter.Cells.Add(cellFooter);
                    tableFooter.Rows.Add(rowFooter);
                    // One paragraph, right-aligned, collects the QR images side by side.
                    Paragraph qrCodeParagraph = new Paragraph();
                    //Print QR Codes
                    emptyParTitle2 = new Paragraph();
                    emptyParTitle2.FontSize = 4;
                    section.Blocks.Add(emptyParTitle2);
                    // Requests one image per split QR data chunk. The loop stops after the first
                    // image when the service path is used, and after index 2 otherwise, so at most
                    // three images print.
                    for (int i = 0; i < QrMaker.SplittedDataTable.Count; i++)
                    {
                        ImageInline imgP;

                        using (var ms = new System.IO.MemoryStream())
                        {
                            string url = StatisticsPortalUrl + "Home/Statistics?";
                            // QRPrint sets QrMaker.QRMethod as a side effect, so the size checks
                            // just below see the method used for this very image. The stream must
                            // stay open until ImageInline has read it.
                            QRPrint(i, QrMaker, url).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            imgP = new ImageInline(ms);
                            // A full-text QR is printed larger (286) than a short
                            // service-reference QR (150), since it carries more modules.
                            if (QrMaker.QRMethod == QRMethodType.BigQR)
                            {
                                imgP.Size = new System.Windows.Size(286, 286);
                            }
                            else if (QrMaker.QRMethod == QRMethodType.Service)
                            {
                                imgP.Size = new System.Windows.Size(150, 150);
                            }

                        }
                        qrCodeParagraph.Inlines.Add(imgP);
                        qrCodeParagraph.TextAlignment = RadTextAlignment.Right;
                        // Example: with four chunks and no service, images 0, 1 and 2 are printed
                        // and the loop breaks at i = 2; with the service, only image 0 is printed,
                        // because its reference can point to the whole stored text.
                        if (QrMaker.QRMethod == QRMethodType.Service || i >= 2)
                        {
                            break;
                        }

                    }
                    section.Blocks.Add(qrCodeParagraph);

                    // The finished group section is appended in grid group order.
                    doc.Sections.Add(section);
                }
            }
            return doc;
        }

        /// <summary>
        /// Builds the whole report as a single section: title, info block, one data table and a
        /// footer table with optional column footers and the security text. ALL_MEDICINE lists one
        /// aggregated row per subgroup; other modes list the print manager's printable rows.
        /// </summary>
        private RadDocument CreateDocument()
        {
            RadGridView grid = this.gridPrintManager.GridView;
            List<GridViewBoundColumnBase> columns = this.gridPrintManager.getAllColumns();
            Section section = new Section();
            Table table = new Table();
            table.Borders = new TableBorders(new Border(1.1f, BorderStyle.Single, Colors.Black));
            RadDocument doc = new RadDocument();
            doc.LineSpacing = 1.0;


            Table tableInfo = new Table();
            section.Blocks.Add(tableInfo);
            this.AddTitleTable(tableInfo);
            Paragraph emptyParTitle = new Paragraph();
            emptyParTitle.FontSize = 1;
            section.Blocks.Add(emptyParTitle);

            this.AddInfoTableInSection(section);
            emptyParTitle = new Paragraph();
            emptyParTitle.FontSize = 4;
            section.Blocks.Add(emptyParTitle);
            section.Blocks.Add(table);

            // In ALL_MEDICINE with no groups, not even the header row is added, leaving the data
            // table empty.
            if (gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
            {
                if (grid.Items.Groups != null)
                {
                    TableRow rowHeader = new TableRow();
                    this.AddHeaders(rowHeader);
                    table.Rows.Add(rowHeader);
                    for (int mIndex = 0; mIndex < grid.Items.Groups.Count; mIndex++)
                    {
                        Telerik.Windows.Data.QueryableCollectionViewGroup mGroup = grid.Items.Groups[mIndex] as Telerik.Windows.Data.QueryableCollectionViewGroup;

                        foreach (QueryableCollectionViewGroup itemGroup in mGroup.Items)
                        {
                            this.AddGroupRowForDefaultStats(table, itemGroup, columns, grid);
                        }
                    }
                }
            }
            else {
                TableRow rowHeader = new TableRow();
                this.AddHeaders(rowHeader);
                table.Rows.Add(rowHeader);

                // Rows come ready-made from the print manager, with values, decimal flags and
                // widths per cell.
                List<PrintableGridRowItem> printableRowItems = gridPrintManager.getPrintableRowItems(true);
               
                foreach (PrintableGridRowItem item in printableRowItems)
                {
                    this.AddPrintableRow(table, item, columns);
                }
            }


            Paragraph emptyParTitle2 = new Paragraph();
            emptyParTitle2.FontSize = 4;
            section.Blocks.Add(emptyParTitle2);
            Table tableFooter = new Table();
            tableFooter.Borders = new TableBorders(new Border(1.1f, BorderStyle.Single, Colors.Black));
            section.Blocks.Add(tableFooter);

            // Column footers also set the calculator's total through setTzirosValue, so they must
            // be processed before the security text is asked for below.
            if (grid.ShowColumnFooters)
            {

                this.AddColumnFooterRow(tableFooter, columns);
            }

            TableRow rowFooter = new TableRow();
            TableCell cellFooter = new TableCell();
            cellFooter.Background = this.SecurityBackground;
            // One more than the column count, to cover the extra indent cell that grouped rows may
            // carry.
            cellFooter.ColumnSpan = columns.Count+1;
            if (gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE
                || gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE
                || gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
            {
                String finalCypherText = securityTextCalculator.getFinalCipherText(App.license.CustomerID);
                String validationCode = gridPrintManager.VerifiedStatisticsData.getValidationCode();
                this.AddCellValue(cellFooter, finalCypherText + "\t" + validationCode, TypeOfElement.SecurityText);
            }
            else {
                String defaultSecurityText = securityTextCalculator.getDefaultSecurityText(App.license.Key, App.license.CustomerID);
                this.AddCellValue(cellFooter, defaultSecurityText, TypeOfElement.SecurityText);
            }
            

            cellFooter.Padding = new Padding(2);
            rowFooter.Cells.Add(cellFooter);
            tableFooter.Rows.Add(rowFooter);




            doc.Sections.Add(section);

            return doc;


        }

        /// <summary>
        /// Appends to an existing row one cell that counts the rows marked "ΝΑΙ" in the "ΑΛΛΑΓΗ"
        /// column whose "ΠΡΟΤΕΙΝΟΜΕΝΟ ΣΚΕΥΑΣΜΑ" value has a non-empty first word. Any other value
        /// than "ΝΑΙ" or "ΟΧΙ" in that column throws.
        /// </summary>
        private void AddDataRowsMedsPrescrByDoctorSummary(TableRow row, IList items, IList<GridViewBoundColumnBase> columns, RadGridView grid)
        {
            // Finds the column index of the "ΠΡΟΤΕΙΝΟΜΕΝΟ ΣΚΕΥΑΣΜΑ" header; it stays -1 if no
            // column has that header. The outer loop repeats the same search once per item.
            int index = -1;
            for (int item = 0; item < items.Count; item++)
            {
                for (int col = 0; col < columns.Count; col++)
                {
                    if (columns[col].Header.ToString() == "ΠΡΟΤΕΙΝΟΜΕΝΟ ΣΚΕΥΑΣΜΑ")
                    {
                        index = col;
                        break;
                    }
                }
            }


            // packageList gets the first space-separated word of the proposed value for each "ΝΑΙ"
            // row. Example: "ABC 10MG TAB" contributes "ABC".
            int counterAllterMed = 0;
            List<string> packageList = new List<string>();
            for (int item = 0; item < items.Count; item++)
            {
                for (int col = 0; col < columns.Count; col++)
                {
                    if (columns[col].Header.ToString() == "ΑΛΛΑΓΗ" && columns[col].GetValueForItem(items[item]).ToString() == "ΟΧΙ")
                    {
                        counterAllterMed++;
                    }
                    else if (columns[col].Header.ToString() == "ΑΛΛΑΓΗ" && columns[col].GetValueForItem(items[item]).ToString() == "ΝΑΙ")
                    {
                        string val = (string)columns[index].GetValueForItem(items[item]);
                        string strVal = val.Split(' ')[0];
                        packageList.Add(strVal ?? "");
                    }
                    else if (columns[col].Header.ToString() == "ΑΛΛΑΓΗ")
                    {
                        // Any third value in the "ΑΛΛΑΓΗ" column aborts the whole export.
                        throw new Exception("Η Στήλη " + columns[col].Header.ToString() + "(=ΑΛΛΑΓΗ) δεν περιέχει τις τιμές ΟΧΙ ή ΝΑΙ");
                    }
                }
            }

            GridViewBoundColumnBase columnLabel = new GridViewBoundColumnBase();
            columnLabel.UniqueName = "MedsPrescrByDoctorSummaryLabel";
            GridViewBoundColumnBase columnValues = new GridViewBoundColumnBase();
            columnValues.UniqueName = "MedsPrescrByDoctorSummaryValue";

            TableCell cellValues = new TableCell();
            // Counts duplicates too. Example: three "ΝΑΙ" rows with first words "ABC", "ABC" and
            // "" give 2.
            this.AddCellValue(cellValues, packageList.Where(s => s.ToString() != "").Count().ToString() , TypeOfElement.MedsPrescrByDoctorSummary);
            calculateCellWidth(columnValues, cellValues);
            cellValues.Background = this.MedsPrescrByDoctorSummary;
            row.Cells.Add(cellValues);
        }

        /// <summary>
        /// Writes one table row per item, with one cell per column, using each column's own value
        /// getter. A null value prints as an empty cell, which AddCellValue turns into a space.
        /// </summary>
        private void AddDataRows(Table table, IList items, IList<GridViewBoundColumnBase> columns, RadGridView grid)
        {
            for (int item = 0; item < items.Count; item++)
            {
                TableRow rowItem = new TableRow();
                // When the grid is grouped, a leading blank cell indents data rows, 20 units per
                // group level. Example: two group descriptors give a width of 40.
                if (grid.GroupDescriptors.Count > 0)
                {
                    TableCell cellItem = new TableCell();
                    cellItem.PreferredWidth = new TableWidthUnit(grid.GroupDescriptors.Count * 20);
                    cellItem.Background = this.RowBackground;
                    rowItem.Cells.Add(cellItem);
                }
                for (int col = 0; col < columns.Count; col++)
                {
                    TableCell cellItem = new TableCell();
                    object itemValue = columns[col].GetValueForItem(items[item]);
                    this.AddCellValue(cellItem, itemValue != null ? itemValue.ToString() : string.Empty, TypeOfElement.Row);
                    calculateCellWidth(columns[col], cellItem);
                    cellItem.Background = this.RowBackground;
                    rowItem.Cells.Add(cellItem);
                }
                table.Rows.Add(rowItem);
            }
        }

        /// <summary>
        /// Adds one header cell per entry of tableHeaderList, in list order and with aggregate
        /// styling.
        /// </summary>
        private void AddHeaders(TableRow row) {
            int index = 0;

            foreach (String h in tableHeaderList)
            {
                TableCell cellHeader = new TableCell();
                cellHeader.Padding = new Padding(2);
                this.AddCellValue(cellHeader, h, TypeOfElement.AggregateGroup);
                cellHeader.Background = this.HeaderBackground;
                row.Cells.Add(cellHeader);
                index++;
            }
        }

        /// <summary>
        /// Renders one aggregated subgroup as a row. Its cells are license prefix, from and to
        /// dates, an optional indent, the group key, the truncated substance, the first item's
        /// barcode, the patient count, every aggregate except the active-substance quantity total,
        /// and for leaf groups the change count. Barcode, patient count and money aggregates go to
        /// the calculator in that printed order.
        /// </summary>
        private void AddGroupRowForDefaultStats(Table table, QueryableCollectionViewGroup group, IList<GridViewBoundColumnBase> columns, RadGridView grid)
        {
            TableRow rowGroup = new TableRow();
            
            TableCell cellGroup = new TableCell();
            // Takes the first nine characters of the license key, so the key must be at least nine
            // characters long.
            this.AddCellValue(cellGroup, App.license.Key.Substring(0, 9), TypeOfElement.AggregateGroup);
            cellGroup.Padding = new Padding(2);
            cellGroup.Background = this.RowBackground;
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 6);
            rowGroup.Cells.Add(cellGroup);

            // The full key is fed to the calculator, while only its prefix is printed.
            securityTextCalculator.AddLicenseKey(App.license.Key);


            cellGroup = new TableCell();
            this.AddCellValue(cellGroup, this._fromDate.ToString("dd-MM-yyyy"), TypeOfElement.AggregateGroup);
            cellGroup.Padding = new Padding(2);
            cellGroup.Background = this.RowBackground;
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 6);
            rowGroup.Cells.Add(cellGroup);

            cellGroup = new TableCell();
            this.AddCellValue(cellGroup, this._toDate.ToString("dd-MM-yyyy"), TypeOfElement.AggregateGroup);
            cellGroup.Padding = new Padding(2);
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 6);
            cellGroup.Background = this.RowBackground;
            rowGroup.Cells.Add(cellGroup);

            // Reads the dates already given to the calculator, after the two printed date cells.
            securityTextCalculator.AddDates();

            // Subgroups deeper than the first level get an indent cell of 20 units per level.
            // Example: level 3 gives 60.
            int level = gridPrintManager.GetGroupLevel(group);
            if (level > 1)
            {
                TableCell cell = new TableCell();

                cell.PreferredWidth = new TableWidthUnit(level * 20);
                cell.Background = this.GroupHeaderBackground;
                rowGroup.Cells.Add(cell);
            }

            string amka = string.Empty;
            string activeSubstance = string.Empty;

            // A null key prints as a blank cell.
            string groupName= group.Key != null ? group.Key.ToString() : string.Empty;

            // Only first-level groups with a key read details from their first item, which must be
            // a PrescribedMedicinesExt. Deeper groups leave barcode and substance blank and feed
            // nothing for them.
            if (group.Key != null && level == 1)
            {
                amka = ((MedicinesStatisticsViewModel.PrescribedMedicinesExt)group.Items[0]).Barcode.Trim();
                activeSubstance = ((MedicinesStatisticsViewModel.PrescribedMedicinesExt)group.Items[0]).ActiveSubstance;
                // Keeps at most 32 characters. Example: a 40-character substance prints as its
                // first 32.
                activeSubstance = activeSubstance.Length <= 32 ? activeSubstance : activeSubstance.Substring(0, 32);
                this.securityTextCalculator.AddText(amka);
            }



            cellGroup = new TableCell();
            cellGroup.Background = this.GroupHeaderBackground;
            this.AddCellValue(cellGroup, groupName, TypeOfElement.Group);
            cellGroup.Padding = new Padding(2);
            rowGroup.Cells.Add(cellGroup);

            cellGroup = new TableCell();
            cellGroup.Background = this.RowBackground;
            cellGroup.Padding = new Padding(2);
            this.AddCellValue(cellGroup, activeSubstance, TypeOfElement.Group);
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 20);
            rowGroup.Cells.Add(cellGroup);

            cellGroup = new TableCell();
            cellGroup.Background = this.GroupHeaderBackground;
            cellGroup.Padding = new Padding(2);
            this.AddCellValue(cellGroup, amka, TypeOfElement.AggregateGroup);
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 7);
            rowGroup.Cells.Add(cellGroup);

            cellGroup = new TableCell();
            cellGroup.Background = this.GroupHeaderBackground;
            String patientsSum = gridPrintManager.getPatientsWhoTookItInsideGroup(group);
            this.AddCellValue(cellGroup, patientsSum, TypeOfElement.AggregateGroup);
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
            rowGroup.Cells.Add(cellGroup);

            securityTextCalculator.AddText(patientsSum);

            // Aggregates are taken in the group's own order. The euro sign is removed only from
            // the printed text, while the calculator gets the formatted value with the sign still
            // in it.
            foreach (AggregateResult aggregate in group.AggregateResults)
            {
                if (!aggregate.Caption.Contains("ΣΥΝΟΛ. ΣΥΝΤ. ΠΟΣΟΤΗΤΑ ΔΡΑΣΤΙΚΗΣ"))
                {
                    cellGroup = new TableCell();
                    cellGroup.Background = this.GroupHeaderBackground;
                    this.AddCellValue(cellGroup, aggregate.FormattedValue != null ? aggregate.FormattedValue.ToString().Replace("€", "") : string.Empty, TypeOfElement.AggregateGroup);
                    cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
                    rowGroup.Cells.Add(cellGroup);

                    securityTextCalculator.AddMoneyValueText(aggregate.FormattedValue != null ? aggregate.FormattedValue.ToString() : string.Empty);
                }
            }
            // Leaf groups, with no subgroups, get the extra change-count cell.
            if (!group.HasSubgroups)
            {
                TableCell cellGroup1 = new TableCell();
                cellGroup1.Background = this.MedsPrescrByDoctorSummary;
                String changes = gridPrintManager.getChangesInsideGroup(group);
                this.AddCellValue(cellGroup1, changes, TypeOfElement.MedsPrescrByDoctorSummary);
                cellGroup1.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
                rowGroup.Cells.Add(cellGroup1);
            }

            table.Rows.Add(rowGroup);

        }

        /// <summary>
        /// Renders one medicine as a row in the same column layout as AddGroupRowForDefaultStats.
        /// Its values come straight from the medicine, and the numbers go to the calculator in
        /// printed order.
        /// </summary>
        private void AddMedicineRow(Table table, MedicinesStatisticsViewModel.PrescribedMedicinesExt med, IList<GridViewBoundColumnBase> columns)
        {
            TableRow rowGroup = new TableRow();

            TableCell cellGroup = new TableCell();
            this.AddCellValue(cellGroup, App.license.Key.Substring(0, 9), TypeOfElement.AggregateGroup);
            cellGroup.Padding = new Padding(2);
            cellGroup.Background = this.RowBackground;
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 6);
            rowGroup.Cells.Add(cellGroup);

            // The calculator sequence here is license key, dates, barcode, distinct count,
            // quantity, retail price, changed count and doctor price. NumOfChanges is printed but
            // not fed.
            securityTextCalculator.AddLicenseKey(App.license.Key);


            cellGroup = new TableCell();
            this.AddCellValue(cellGroup, this._fromDate.ToString("dd-MM-yyyy"), TypeOfElement.AggregateGroup);
            cellGroup.Padding = new Padding(2);
            cellGroup.Background = this.RowBackground;
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 6);
            rowGroup.Cells.Add(cellGroup);

            cellGroup = new TableCell();
            this.AddCellValue(cellGroup, this._toDate.ToString("dd-MM-yyyy"), TypeOfElement.AggregateGroup);
            cellGroup.Padding = new Padding(2);
            cellGroup.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 6);
            cellGroup.Background = this.RowBackground;
            rowGroup.Cells.Add(cellGroup);

            securityTextCalculator.AddDates();

            // prod name 
            TableCell cellRow = new TableCell();
            AddCellValue(cellRow,med.CommercialName,TypeOfElement.Row);
            cellRow.Padding= new Padding(2);
            cellRow.Background = this.RowBackground;
            rowGroup.Cells.Add(cellRow);

            // subst name 
            string sub = med.ActiveSubstance.Length <= 32 ? med.ActiveSubstance : med.ActiveSubstance.Substring(0, 32);
            cellRow = new TableCell();
            this.AddCellValue(cellRow, sub, TypeOfElement.Row);
            cellRow.Padding= new Padding(2);
            cellRow.Background = this.RowBackground;
            cellRow.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 20);
            rowGroup.Cells.Add(cellRow);


            // barcode
            cellRow = new TableCell();
            this.AddCellValue(cellRow, med.Barcode, TypeOfElement.Row);
            cellRow.Padding = new Padding(2);
            cellRow.Background = this.RowBackground;
            cellRow.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 7);
            rowGroup.Cells.Add(cellRow);
            // Here the barcode is fed untrimmed; the grouped row trims it first.
            securityTextCalculator.AddText(med.Barcode);


            // DistinctAMKAs
            TableCell cell = new TableCell();
            int numDistinctAMKAs = med.getDistinctAMKAs();
            this.AddCellValue(cell, numDistinctAMKAs.ToString(), TypeOfElement.AggregateGroup);
            cell.Background = this.GroupHeaderBackground;
            cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
            rowGroup.Cells.Add(cell);
            securityTextCalculator.AddText(numDistinctAMKAs.ToString());

            // totals
            TableCell cellGroup1 = new TableCell();
            this.AddCellValue(cellGroup1, med.soldQuantityAsInt.ToString(), TypeOfElement.AggregateGroup);
            cellGroup1.Background = this.GroupHeaderBackground;
            cellGroup1.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
            rowGroup.Cells.Add(cellGroup1);
            securityTextCalculator.AddText(med.soldQuantityAsInt.ToString());

            // Price
            cellGroup1 = new TableCell();
            this.AddCellValue(cellGroup1, String.Format("{0:n2}", med.RetailPrice), TypeOfElement.AggregateGroup);
            cellGroup1.Background = this.GroupHeaderBackground;
            cellGroup1.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
            rowGroup.Cells.Add(cellGroup1);
            securityTextCalculator.AddDecimal(med.RetailPrice);

            // Alterations
            cellGroup1 = new TableCell();
            this.AddCellValue(cellGroup1, med.MedChangedByPharmacistInt.ToString(), TypeOfElement.AggregateGroup);
            cellGroup1.Background = this.GroupHeaderBackground;
            cellGroup1.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
            rowGroup.Cells.Add(cellGroup1);
            securityTextCalculator.AddText(med.MedChangedByPharmacistInt.ToString());

            // Price
            cellGroup1 = new TableCell();
            this.AddCellValue(cellGroup1, String.Format("{0:n2}", med.RetailPriceMedPrescrByDoctor), TypeOfElement.AggregateGroup);
            cellGroup1.Background = this.GroupHeaderBackground;
            cellGroup1.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
            rowGroup.Cells.Add(cellGroup1);
            securityTextCalculator.AddDecimal(med.RetailPriceMedPrescrByDoctor);


            // Last cell, styled as a summary. Its value is not fed to the calculator, but it is
            // included in the QR row by CreateQRDataRetailPriceAndQuatnity.
            TableCell cellGroup2 = new TableCell();
            cellGroup2.Background = this.MedsPrescrByDoctorSummary;
            AddCellValue(cellGroup2, med.NumOfChanges.ToString(), TypeOfElement.MedsPrescrByDoctorSummary);
            cellGroup2.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 3);
            rowGroup.Cells.Add(cellGroup2);

            table.Rows.Add(rowGroup);
        }

        /// <summary>
        /// Writes one row from a print-manager row item. Each cell's width is a percentage taken
        /// from the item, so the cell widths together define the column layout.
        /// </summary>
        private void AddPrintableRow(Table table, PrintableGridRowItem rowItem, IList<GridViewBoundColumnBase> columns)
        {
            TableRow rowGroup = new TableRow();


            foreach (PrintableGridCellItem item in rowItem.printableCells)
            {

                TableCell cellRow = new TableCell();
                // Decimal cells are reparsed and formatted with n2, which gives two decimals and
                // group separators from the current culture. The stored string must therefore
                // parse under that culture.
                if (item.IsDecimal)
                {
                    this.AddCellValue(cellRow,String.Format("{0:n2}", Decimal.Parse(item.strColumnValue)), TypeOfElement.Row);
                }
                else
                {
                    this.AddCellValue(cellRow, item.strColumnValue, TypeOfElement.Row);
                }
                // Numeric cells get no padding, while text cells get 2.
                if (!item.bContainsNumeric)
                {
                    cellRow.Padding = new Padding(2);
                }
                cellRow.Background = this.RowBackground;
                cellRow.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, item.iCellWidth);
                rowGroup.Cells.Add(cellRow);

            }

            table.Rows.Add(rowGroup);
        }

        /// <summary>
        /// Adds a print-date row, then one row per column whose footer is a StackPanel, holding the
        /// text of its horizontal child panels. Any "ΣΥΝΟΛΟ: " total found there becomes the
        /// calculator's total value.
        /// </summary>
        private void AddColumnFooterRow(Table table, IList<GridViewBoundColumnBase> columns)
        {
            
            TableRow rowFooter = new TableRow();
            TableCell cellFooter = new TableCell();
            // The print date uses the clock at the time of building, so it can differ from the
            // info block's date across midnight.
            this.AddCellValue(cellFooter, "ΗΜ/ΝΙΑ Εκτύπωσης:" + DateTime.Now.ToString("dd-MM-yyyy"), TypeOfElement.ColumnFooters);
            cellFooter.Padding = new Padding(2);
            cellFooter.Background = this.ColumnFooterBackground;
            cellFooter.ColumnSpan = columns.Count+1;
            rowFooter.Cells.Add(cellFooter);
            table.Rows.Add(rowFooter);
            
            // Columns whose footer is not a StackPanel add no row at all.
            for (int col = 0; col < columns.Count; col++)
            {
                rowFooter = new TableRow();
                TableCell cellColumn = new TableCell();
                cellColumn.Background = this.ColumnFooterBackground;
                cellColumn.ColumnSpan = columns.Count+1;
                // Footers built as other control types are skipped.
                StackPanel panel = columns[col].Footer as StackPanel;
                if (panel != null)
                {
                    
                    foreach (UIElement item in panel.Children)
                    {
                            // Each horizontal StackPanel found under a footer child contributes
                            // one paragraph to the same cell, so a footer with several such panels
                            // prints several lines.
                            foreach (StackPanel stackPanel2 in item.ChildrenOfType<StackPanel>())
                            {
                                // The orientation is compared through its string name, which
                                // matches only Horizontal.
                                if (stackPanel2.Orientation.ToString() == "Horizontal")
                                {
                                    IEnumerable<System.Windows.Controls.TextBlock> txtblks = stackPanel2.ChildrenOfType<System.Windows.Controls.TextBlock>();
                                    string value = string.Empty;
                                    foreach (System.Windows.Controls.TextBlock child in txtblks)
                                    {
                                        // Each TextBlock is preceded by a space. Example:
                                        // "ΣΥΝΟΛΟ:" and "1.234,56 €" join into " ΣΥΝΟΛΟ: 1.234,56
                                        // €".
                                        value += " " + child.Text;
                                       
                                    }

                                    // Tziros. Basing on this value, create the "Security Text Tziros"
                                    if (gridPrintManager.StatsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
                                    {
                                        // The total is stripped of the label, commas, dots and the
                                        // euro sign. Example: " ΣΥΝΟΛΟ: 1.234,56 €" gives
                                        // "123456". A later matching footer replaces an earlier
                                        // one.
                                        string[] tziroiLabel = new string[] {  "ΣΥΝΟΛΟ: " };
                                        foreach (string tziros in tziroiLabel)
                                        {
                                            if (value.Contains(tziros))
                                            {
                                                securityTextCalculator.setTzirosValue(value.Replace(tziros, "").Trim().Replace(",", "").Replace(".", "").Replace("€", "").Trim());
                                                break;
                                            }
                                        }
                                    }
                                    else if( value.Contains("ΣΥΝΟΛΟ: ") )
                                    {
                                        securityTextCalculator.setTzirosValue(value.Replace("ΣΥΝΟΛΟ: ", "").Trim().Replace(",", "").Replace(".", "").Replace("€", "").Trim());
                                    }

                                    // The text is printed as read, including the leading space and
                                    // currency sign.
                                    this.AddCellValue(cellColumn, value, TypeOfElement.ColumnFooters);
                                    cellColumn.Padding = new Padding(2);
                                }
                            }
                    }
                    
                    // One row per footer column, each spanning the full table width.
                    rowFooter.Cells.Add(cellColumn);
                    table.Rows.Add(rowFooter);

                }
            }
            
        }

        /// <summary>
        /// Writes the group footer: a print-date row, then one row of three cells from
        /// getAggregatesOfGroup. Items 0 and 1 go into the first cell, item 2 into the last and
        /// items 3 and up into the middle. Any item with "ΣΥΝΟΛΟ: " sets the calculator's total.
        /// </summary>
        private void AddGroupFooterRow(Table tableFooter, QueryableCollectionViewGroup group)
        {
            TableRow rowFooter = new TableRow();
            TableCell cellFooter = new TableCell();
            this.AddCellValue(cellFooter, "ΗΜ/ΝΙΑ Εκτύπωσης:" + DateTime.Now.ToString("dd-MM-yyyy"), TypeOfElement.ColumnFooters);
            cellFooter.Padding = new Padding(2);
            cellFooter.Background = this.ColumnFooterBackground;
            cellFooter.ColumnSpan = 3;
            rowFooter.Cells.Add(cellFooter);
            tableFooter.Rows.Add(rowFooter);

            // The same list feeds QRAddFooter, which reads indexes 0 to 4.
            IList<String> items = gridPrintManager.getAggregatesOfGroup(group);
            rowFooter = new TableRow();
            TableCell cell1Label = new TableCell();
            cell1Label.Background = this.ColumnFooterBackground;
            cell1Label.ColumnSpan = 1;
            TableCell cell2Label = new TableCell();
            cell2Label.Background = this.ColumnFooterBackground;
            cell2Label.ColumnSpan = 1;
            cell2Label.Borders = new TableCellBorders(new Border(BorderStyle.None), new Border(), new Border(BorderStyle.None), new Border());
            TableCell cellValue = new TableCell();
            cellValue.Background = this.ColumnFooterBackground;
            cellValue.ColumnSpan = 1;
            cellValue.Borders = new TableCellBorders(new Border(BorderStyle.None), new Border(), new Border(), new Border());
            int i = 0;
            
            // Each AddCellValue call adds a new paragraph, so a cell that receives several items
            // prints them on separate lines.
            foreach (String item in items)
            {
                // Same stripping as the column footers. Example: "ΣΥΝΟΛΟ: 2.500,00 €" gives
                // "250000".
                if (item.Contains("ΣΥΝΟΛΟ: "))
                {
                    securityTextCalculator.setTzirosValue(item.Replace("ΣΥΝΟΛΟ: ", "")
                        .Trim()
                        .Replace(",", "")
                        .Replace(".", "")
                        .Replace("€", "")
                        .Trim()
                    );
                }
                // Position decides the cell, not content; the order of getAggregatesOfGroup's
                // result is the layout.
                if (i == 0 || i == 1)
                {
                    this.AddCellValue(cell1Label, item, TypeOfElement.ColumnFooters);
                    cell1Label.Padding = new Padding(5);
                }
                else if (i == 2)
                {
                    this.AddCellValue(cellValue, item, TypeOfElement.ColumnFooters);
                    cellValue.Padding = new Padding(5);
                }
                else
                {
                    this.AddCellValue(cell2Label, item, TypeOfElement.ColumnFooters);
                    cell2Label.Padding = new Padding(5);
                    
                }
                
                i++;
            }
            // Cells are added in the order first, middle, last, so item 2 prints right of items 3
            // and up.
            rowFooter.Cells.Add(cell1Label);
            rowFooter.Cells.Add(cell2Label);
            rowFooter.Cells.Add(cellValue);
            tableFooter.Rows.Add(rowFooter);

        }

        /// <summary>
        /// Adds two tables to the section. The first has one row per leading info entry; the second
        /// has a single row with the last three entries, each printed as label and value.
        /// </summary>
        private void AddInfoTableInSection(Section section)
        {
            Table tableInfo = new Table();
            tableInfo.Borders = new TableBorders(new Border(1.1f, BorderStyle.Single, Colors.Black));
            section.Blocks.Add(tableInfo);
            GridViewBoundColumnBase columnInfo = new GridViewBoundColumnBase();
            foreach (InfoSectionObj data in this.infoList)
            {
                // Stops at the first date-related entry. With five entries, indexes 0 and 1
                // (search-by and installation number) become rows; with four, only index 0.
                // IndexOf finds the first equal entry, so positions are found by equality.
                if (this.infoList.Count == 4 && this.infoList.IndexOf(data) == 1 || this.infoList.Count == 5 && this.infoList.IndexOf(data) == 2) 
                {
                    break;
                }
                TableRow rowInfo = new TableRow();
                TableCell cellInfoLabel = new TableCell();
                object item = data.Label;
                this.AddCellValue(cellInfoLabel, item != null ? item.ToString() : string.Empty, TypeOfElement.InfoData);
                columnInfo.UniqueName = "InfoLabel";
                calculateCellWidth(columnInfo, cellInfoLabel);
                cellInfoLabel.Background = this.RowBackground;
                rowInfo.Cells.Add(cellInfoLabel);

                TableCell cellInfoValue = new TableCell();
                item = data.Value;
                this.AddCellValue(cellInfoValue, item != null ? item.ToString() : string.Empty, TypeOfElement.InfoData);
                columnInfo.UniqueName = "InfoValue";
                calculateCellWidth(columnInfo, cellInfoValue);
                cellInfoValue.Background = this.RowBackground;
                rowInfo.Cells.Add(cellInfoValue);

                tableInfo.Rows.Add(rowInfo);
            }
           
            InfoSectionObj fromDate = null;
            InfoSectionObj toDate = null;
            InfoSectionObj datePrinted =null;
            // The names do not match the content: with five entries this picks indexes 2, 3 and 4,
            // which the constructor filled with print date, from date and to date. The row shows
            // them in that order.
            if (this.infoList.Count == 5)
            {
                fromDate = this.infoList[2];
                toDate = this.infoList[3];
                datePrinted = this.infoList[4];
            }
            else if (this.infoList.Count == 4)
            {
                fromDate = this.infoList[1];
                toDate = this.infoList[2];
                datePrinted = this.infoList[3];
            }
            else
            {
                return;
            }
            
            // Any other count returns before this point, so the dates table exists only for four
            // or five entries.
            Table tableInfoDates = new Table();
            tableInfoDates.Borders = new TableBorders(new Border(1.1f, BorderStyle.Single, Colors.Black));
            section.Blocks.Add(tableInfoDates);
            
           
            TableRow rowInfoDates = new TableRow();
            TableCell cellInfoDatesatePrintedLabel1 = new TableCell();
            
            Object item1 = fromDate.Label + " " + fromDate.Value;
            this.AddCellValue(cellInfoDatesatePrintedLabel1, item1 != null ? item1.ToString() : string.Empty, TypeOfElement.InfoData);
            columnInfo.UniqueName = "InfoLabel";
            calculateCellWidth(columnInfo, cellInfoDatesatePrintedLabel1);
            cellInfoDatesatePrintedLabel1.Background = this.RowBackground;
            rowInfoDates.Cells.Add(cellInfoDatesatePrintedLabel1);

            TableCell cellInfoDateValue = new TableCell();
           
            Object item2 = toDate.Label + " " + toDate.Value;
            this.AddCellValue(cellInfoDateValue, item2 != null ? item2.ToString() : string.Empty, TypeOfElement.InfoData);
            columnInfo.UniqueName = "InfoDates3";
            calculateCellWidth(columnInfo, cellInfoDateValue);
            cellInfoDateValue.Background = this.RowBackground;
            cellInfoDateValue.TextAlignment = Telerik.Windows.Documents.Layout.RadTextAlignment.Center;
            rowInfoDates.Cells.Add(cellInfoDateValue);

            TableCell cell2InfoDateValue = new TableCell();
            
            Object item3 = datePrinted.Label + " " + datePrinted.Value;
            this.AddCellValue(cell2InfoDateValue, item3 != null ? item3.ToString() : string.Empty, TypeOfElement.InfoData);
            columnInfo.UniqueName = "InfoDates3";
            calculateCellWidth(columnInfo, cell2InfoDateValue);
            cell2InfoDateValue.Background = this.RowBackground;
            cell2InfoDateValue.Borders = new TableCellBorders(new Border(BorderStyle.None), new Border(), new Border(), new Border());
            rowInfoDates.Cells.Add(cell2InfoDateValue);

            tableInfoDates.Rows.Add(rowInfoDates);

        }

        /// <summary>
        /// Fills the given table with a single centered cell holding the print manager's title in
        /// bold 11-point text.
        /// </summary>
        private void AddTitleTable(Table tableInfo)
        {
            GridViewBoundColumnBase columnInfo = new GridViewBoundColumnBase();


            TableRow rowInfo = new TableRow();
            TableCell cellInfoLabel = new TableCell();

            this.AddCellValue(cellInfoLabel, this.gridPrintManager.getTitle(), TypeOfElement.ReportTitle);
            
            cellInfoLabel.TextAlignment = Telerik.Windows.Documents.Layout.RadTextAlignment.Center;
            
            cellInfoLabel.Background = this.RowBackground;
            rowInfo.Cells.Add(cellInfoLabel);
           
            tableInfo.Rows.Add(rowInfo);

        }

        /// <summary>
        /// Appends a new paragraph with one span to the cell, so repeated calls stack lines. Font
        /// size and colour depend on the element type: 7 for security text, 8 for rows and groups,
        /// 9 for info and footers, 11 bold for the title. Any other type keeps the span's defaults.
        /// </summary>
        private void AddCellValue(TableCell cell, String value, TypeOfElement insertedTo)
        {
            Paragraph p = new Paragraph();
            cell.Blocks.Add(p);

            Span span = new Span();

            // An empty or null value becomes a single space, so every cell gets a span with
            // visible text.
            if (value == "" || value == null)
            {
                value = " ";
            }

            span.Text = value;

            // Only Header uses blue; the others print black. Footers and security text add 1
            // spacing after the paragraph; the title adds 10 before.
            switch (insertedTo)
            {
                case TypeOfElement.Header:
                    {
                        span.FontSize = 9;
                        span.ForeColor = Colors.Blue;
                        break;
                    }
                case TypeOfElement.Group:
                    {
                        span.FontSize = 8;
                        span.ForeColor = Colors.Black;

                        break;
                    }
                case TypeOfElement.AggregateGroup:
                    {
                        span.FontSize = 8;
                        span.ForeColor = Colors.Black;
                        break;
                    }
                case TypeOfElement.ColumnFooters:
                    {
                        span.FontSize = 9;
                        span.ForeColor = Colors.Black;
                        p.SpacingAfter = 1;
                        break;
                    }
                case TypeOfElement.Row:
                    {
                        span.FontSize = 8;
                        span.ForeColor = Colors.Black;
                        break;
                    }
                case TypeOfElement.InfoData:
                    {
                        span.FontSize = 9;
                        span.ForeColor = Colors.Black;
                        break;
                    }
                case TypeOfElement.MedsPrescrByDoctorSummary:
                    {
                        span.FontSize = 8;
                        span.ForeColor = Colors.Black;
                        break;
                    }
                case TypeOfElement.SecurityText:
                    {
                        span.FontSize = 7;
                        span.ForeColor = Colors.Black;
                        p.SpacingAfter = 1;
                        break;
                    }
                case TypeOfElement.ReportTitle:
                    {
                        span.FontWeight = FontWeights.Bold;
                        span.FontSize = 11;
                        span.ForeColor = Colors.Black;
                        p.SpacingBefore = 10;
                        break;
                    }


            }

            p.Inlines.Add(span);
        }

        /// <summary>
        /// Always sets padding 2, then a preferred width chosen by the column's UniqueName. Names
        /// without a match get 40. Info and summary labels use percentages, while the other names
        /// use plain numbers.
        /// </summary>
        private void calculateCellWidth(GridViewBoundColumnBase column, TableCell cell)
        {
            cell.Padding = new Padding(2);
            // Example: "Quantity" gets 30, "PublicationDate" 10, "InfoDates3" 40 percent, and an
            // unlisted name such as "Total" 40.
            if (column.UniqueName == "Barcode")
            {
                cell.PreferredWidth = new TableWidthUnit(5);
            }
            else if (column.UniqueName == "CommercialName")
            {
                cell.PreferredWidth = new TableWidthUnit(5);
            }
            else if (column.UniqueName == "ActiveSubstance")
            {
                cell.PreferredWidth = new TableWidthUnit(5);
            }
            else if (column.UniqueName == "Quantity")
            {
                cell.PreferredWidth = new TableWidthUnit(30);
            }
            else if (column.UniqueName == "ResidualQuantity")
            {
                cell.PreferredWidth = new TableWidthUnit(30);
            }
            else if (column.UniqueName == "PrescriptionStatus")
            {
                cell.PreferredWidth = new TableWidthUnit(9);
            }
            else if (column.UniqueName == "DoseTitle")
            {
                cell.PreferredWidth = new TableWidthUnit(9);
            }
            else if (column.UniqueName == "PublicationDate")
            {
                cell.PreferredWidth = new TableWidthUnit(10);
            }
            else if (column.UniqueName == "InfoLabel")
            {
                cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 20);
            }
            else if (column.UniqueName == "InfoValue")
            {
                cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 80);
            }
            else if (column.UniqueName == "InfoDates3")
            {
                cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 40);
            }
            else if (column.UniqueName == "MedsPrescrByDoctorSummaryLabel")
            {
                cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 50);
            }
            else if (column.UniqueName == "MedsPrescrByDoctorSummaryValue")
            {
                cell.PreferredWidth = new TableWidthUnit(40 );
            }
            else
            {
                cell.PreferredWidth = new TableWidthUnit(40);
            }
        }

        /// <summary>
        /// Gives the QR builder the title, every info entry whose label and value are both
        /// non-empty, and the header list. Call it once per QR builder, before any data rows.
        /// </summary>
        public void CreateQRInfoHeader(QrCodeMaker QrMaker)
        {
            QrMaker.Title = this.gridPrintManager.getTitle();
            foreach (var info in this.infoList)
            {
                if (!string.IsNullOrEmpty(info.Label) && !string.IsNullOrEmpty(info.Value))
                { 
                    QrMaker.AddInfoTableItem(info.Label, info.Value);
                }
            }
            QrMaker.AddHeaders(this.tableHeaderList);
        }

        /// <summary>
        /// Adds the QR copy of one ALL_MEDICINE subgroup row: barcode, patient count, aggregates
        /// and change count. These are the values of AddGroupRowForDefaultStats without the
        /// license, dates, key and substance.
        /// </summary>
        public void CreateQRDataALL_MEDICINE(QrCodeMaker QrMaker, QueryableCollectionViewGroup groupItem)
        {
            List<string> tableItem = new List<string>();
            // Assumes the subgroup is not empty and its first item is a PrescribedMedicinesExt;
            // the cast throws otherwise.
            MedicinesStatisticsViewModel.PrescribedMedicinesExt  medItem = (MedicinesStatisticsViewModel.PrescribedMedicinesExt)groupItem.Items[0];
            tableItem.Add(medItem.Barcode);
            tableItem.Add(this.gridPrintManager.getPatientsWhoTookItInsideGroup(groupItem));

            foreach (AggregateResult aggregate in groupItem.AggregateResults)
            {
                if (!aggregate.Caption.Contains("ΣΥΝΟΛ. ΣΥΝΤ. ΠΟΣΟΤΗΤΑ ΔΡΑΣΤΙΚΗΣ"))
                {
                    tableItem.Add(aggregate.FormattedValue != null ? aggregate.FormattedValue.ToString().Replace("€", "") : string.Empty);
                }
            }
            tableItem.Add(this.gridPrintManager.getChangesInsideGroup(groupItem));

            QrMaker.AddData(tableItem, false);
        }

        /// <summary>
        /// Adds the QR copy of one medicine row: barcode, distinct count, quantity, n2 retail
        /// price, changed count, n2 doctor price and number of changes.
        /// </summary>
        private void CreateQRDataRetailPriceAndQuatnity(QrCodeMaker qrMaker, MedicinesStatisticsViewModel.PrescribedMedicinesExt med)
        {

            List<string> tableItem = new List<string>();
            tableItem.Add(med.Barcode);
            tableItem.Add(med.getDistinctAMKAs().ToString());
            tableItem.Add(med.soldQuantityAsInt.ToString());
            tableItem.Add(String.Format("{0:n2}", med.RetailPrice));
            tableItem.Add(med.MedChangedByPharmacistInt.ToString());
            tableItem.Add(String.Format("{0:n2}", med.RetailPriceMedPrescrByDoctor));
            tableItem.Add(med.NumOfChanges.ToString());

            qrMaker.AddData(tableItem, false);
        }

        /// <summary>
        /// Adds three footer rows to the QR data: the print date, five group aggregates reordered
        /// as indexes 0, 3, 2, 1, 4, and the validation code. getAggregatesOfGroup must return at
        /// least five items, or indexing throws.
        /// </summary>
        private void QRAddFooter(QrCodeMaker qrMaker, QueryableCollectionViewGroup group)
        {

            List<string> tableFooter = new List<string>();
            tableFooter.Add("ΗΜ/ΝΙΑ Εκτύπωσης:" + DateTime.Now.ToString("dd-MM-yyyy"));
            qrMaker.AddFooter(tableFooter);

            tableFooter = new List<string>();
            // This list is fetched again, separately from the call made in AddGroupFooterRow.
            IList<string> responses = this.gridPrintManager.getAggregatesOfGroup(group);
            tableFooter.Add(responses[0]);
            tableFooter.Add(responses[3]);
            tableFooter.Add(responses[2]);
            tableFooter.Add(responses[1]);
            tableFooter.Add(responses[4]);
            qrMaker.AddFooter(tableFooter);

            tableFooter = new List<string>();
            tableFooter.Add("ValidationCode:" + gridPrintManager.VerifiedStatisticsData.getValidationCode());
            qrMaker.AddFooter(tableFooter);
        }

        /// <summary>
        /// Adds the security text as a single-item data row, with true as AddData's second
        /// argument, where table rows pass false.
        /// </summary>
        private void QRAddSecurityLabel(QrCodeMaker qrMaker, String securityText)
        {
            List<string> tableFooter = new List<string>();
            tableFooter.Add(securityText);
            qrMaker.AddData(tableFooter, true);
        }

        /// <summary>
        /// Renders QR image i. When online, it posts that chunk's UUID and encoded data as JSON to
        /// the portal's api/QR endpoint. A successful post leads to a short QR of url plus the
        /// returned key; otherwise the QR holds url plus the full chunk text. It sets
        /// QrMaker.QRMethod, which the caller reads for sizing and for stopping the loop.
        /// </summary>
        private Bitmap QRPrint(int i,QrCodeMaker QrMaker, string url)
        {
            // Without a connection the service is skipped and the full-text QR is always used.
            if (Utilities.Utils.CheckForInternetConnection())
            {
                Dictionary<string,string> QRserviceText = QrMaker.GetServiceText(i);
                EncodedQR dataQREncoded = new EncodedQR();
                dataQREncoded.UUID = QRserviceText["UUID"];
                dataQREncoded.EncodedData = QRserviceText["fileEncrypt"];

                var serializer = new JavaScriptSerializer();
                string serializeJsonObj = serializer.Serialize(dataQREncoded);

                //save QR TEXT to server
                string url2 = StatisticsPortalUrl + "api/QR";
                string exception;
                // Only a reply exactly equal to "false" selects the full-text fallback; any other
                // reply is treated as success. The exception text is not examined.
                string returnedString = Service.PostMessage(out exception, url2, serializeJsonObj, "application/json");

                //if everything is ok then you can use QR CODE API
                if (returnedString != "false")
                {
                    QrMaker.QRMethod = QRMethodType.Service;
                    return QRDataPrint(url + QRserviceText["toReturn"]);
                }
                else
                {
                    //if service is not working use the normal QR CODE TEXT
                    QrMaker.QRMethod = QRMethodType.BigQR;
                    return QRDataPrint(url + QrMaker.GetText(i));
                }
            }
            else
            {
                //there is no internet connection, use the normal QR CODE TEXT
                QrMaker.QRMethod = QRMethodType.BigQR;
                return QRDataPrint(url + QrMaker.GetText(i));
            }

        }

        /// <summary>
        /// Encodes the text as a QR bitmap through ZXing. Longer text gives a denser symbol, which
        /// is why full-text codes are printed larger.
        /// </summary>
        private Bitmap QRDataPrint(string qrText)
        {


            // Level L error correction keeps the most capacity for data. The margin of 20 sets the
            // quiet zone around the symbol.
            QrCodeEncodingOptions options = new QrCodeEncodingOptions()
            {
                ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
            };
            options.Margin = 20;
            //generate the QR CODE
            var writer = new BarcodeWriter();
            writer.Format = BarcodeFormat.QR_CODE;
            writer.Options = options;
            // The writer's bitmap is wrapped in a new Bitmap before it is returned, and the caller
            // saves that result as PNG.
            Bitmap qrCode = new Bitmap(writer.Write(qrText));

            return qrCode;

        }

     

    }
}
