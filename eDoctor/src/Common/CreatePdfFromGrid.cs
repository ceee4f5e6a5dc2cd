/*
 * Builds a paged, landscape PDF in the temp folder from a Telerik RadGridView and then opens it.
 * ExportData calls CreateDocument, which puts an info table and a data table into a single
 * section. The data table gets a header row, then either a nested group hierarchy (AddGroupRow,
 * which recurses and calls AddDataRows at the leaves) or plain item rows, then optional column
 * footers. Every cell's text goes through AddCellValue for styling and through calculateCellWidth
 * for sizing. The header pass also counts the printable columns in numOfColumnsForPrint, which the
 * group rows later use for their column span.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI.TextDecorations.DecorationProviders;

namespace eDoctor.Common
{
    // Summary:
    //     Simple class to create a PDF from a Grid and related info presented in a list

    public class CreatePdfFromGrid
    {
        /// <summary>
        /// Cell background colours applied per element type. Only ColumnFooterBackground differs
        /// from white, and MedsPrescrByDoctorSummary is never read when building the document.
        /// </summary>
        private Color HeaderBackground;
        private Color RowBackground;
        private Color GroupHeaderBackground;
        private Color ColumnFooterBackground;
        private Color MedsPrescrByDoctorSummary;
        /// <summary>
        /// Grid being exported, taken from the constructor argument. It is null if that argument
        /// was not a RadGridView.
        /// </summary>
        private RadGridView gridView;
        /// <summary>
        /// Count of columns not tagged "HiddenInPdf". It is incremented only while the header row
        /// is built, so it stays 0 when ShowColumnHeaders is false. It also grows on every export
        /// from the same instance, because it is never reset.
        /// </summary>
        private int numOfColumnsForPrint;
        /// <summary>
        /// Label/value pairs written as rows of the info table above the grid data.
        /// </summary>
        private IList<InfoSection> infoList = new List<InfoSection>();

        /// <summary>
        /// Create a class to provide methods to export data from a Telerik RadGridView to a PDF file.
        /// </summary>
        public CreatePdfFromGrid(object grid)
        {
            HeaderBackground = Colors.White;
            RowBackground = Colors.White;
            GroupHeaderBackground = Colors.White;
            ColumnFooterBackground = Colors.PowderBlue;
            MedsPrescrByDoctorSummary = Colors.White;

            // Seeds the info table with one entry whose label is empty and whose value is a single
            // space, so the info table has exactly one row.
            infoList.Add(new InfoSection("", " "));
            // The `as` cast gives null for any non-RadGridView argument, and the next line's
            // Columns access would then throw a NullReferenceException.
            this.gridView = grid as RadGridView;
            var columns = this.gridView.Columns.OfType<GridViewBoundColumnBase>().OrderBy(c => c.DisplayIndex).ToList();

        }

        /// <summary>
        /// Exports a data grid to a PDF file
        /// </summary>
        public void ExportData()
        {
            string basefolderPath = System.IO.Path.GetTempPath();
            // The file name combines a fixed prefix with the current time formatted down to
            // seconds. Two exports within the same second share a path, and FileMode.Create then
            // overwrites the earlier file.
            string pdfPath = System.IO.Path.GetTempPath() + "DapyVisits_" + DateTime.Now.ToString("ddMMyyy H_mm_ss") + ".pdf";
            Stream myStream = new FileStream(pdfPath, FileMode.Create);
            RadDocument document = CreateDocument(gridView);
            document.LineSpacing = 1.0f;
            document.SectionDefaultPageOrientation = Telerik.Windows.Documents.Model.PageOrientation.Landscape;
            document.LayoutMode = DocumentLayoutMode.Paged;
            // The document must be measured and arranged in paged layout before the PDF provider
            // exports it. The landscape orientation is set first so that the page size is applied
            // during layout.
            document.Measure(RadDocument.MAX_DOCUMENT_SIZE);
            document.Arrange(new RectangleF(PointF.Empty, document.DesiredSize));

            PdfFormatProvider provider = new PdfFormatProvider();
            provider.Export(document, myStream);
            myStream.Close();
            // Hands the file path to the shell, which opens the PDF with whatever program is
            // associated with the extension. The stream is closed just before this, so the file is
            // complete when the viewer reads it.
            Process.Start(pdfPath);

        }
        /// <summary>
        /// Creates the document from the grid
        /// </summary>
        /// <returns></returns>
        private RadDocument CreateDocument(RadGridView grid)
        {
            // Only bound columns are exported, in their on-screen DisplayIndex order. This keeps
            // the header cells and the data cells in the same column sequence.
            var columns = grid.Columns.OfType<GridViewBoundColumnBase>().OrderBy(c => c.DisplayIndex).ToList();

            Table tableData = new Table();

            RadDocument document = new RadDocument();
            document.LineSpacing = 1.0f;

            Table tableInfo = new Table();

            Telerik.Windows.Documents.Model.Section documentSection = new Telerik.Windows.Documents.Model.Section();
            // The info table is added to the section before the data table, so it prints above the
            // grid data. AddInfoTable fills it from infoList.
            documentSection.Blocks.Add(tableInfo);
            AddInfoTable(tableInfo);
            documentSection.Blocks.Add(tableData);

            //grid header
            if (grid.ShowColumnHeaders)
            {
                // One header cell per column that is not tagged "HiddenInPdf". Each counted column
                // raises numOfColumnsForPrint by one.
                TableRow tableRow = new TableRow();
                int numberOfGroups = grid.GroupDescriptors.Count;

                for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
                {
                    if (columns[columnIndex].Tag != null && columns[columnIndex].Tag.ToString() == "HiddenInPdf")
                        continue;
                    else
                        numOfColumnsForPrint++;
                    TableCell cell = new TableCell();
                    cell.Background = HeaderBackground;
                    Telerik.Windows.Documents.Model.Border left = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
                    Telerik.Windows.Documents.Model.Border top = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
                    Telerik.Windows.Documents.Model.Border right = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
                    Telerik.Windows.Documents.Model.Border bottom = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
                    cell.Borders = new TableCellBorders(left, top, right, bottom);
                    // The header text comes from getPDFGridHeader, not from the grid's own column
                    // header. Unmapped columns therefore get an empty header, which prints as a
                    // space.
                    AddCellValue(cell, getPDFGridHeader(columns[columnIndex]), ElementType.Header);
                    calculateCellWidth(columns[columnIndex], cell);
                    tableRow.Cells.Add(cell);
                }

                tableData.Rows.Add(tableRow);
            }

            // When the view exposes groups, each top-level group starts a recursive walk.
            // Otherwise every item in grid.Items becomes one flat row.
            if (grid.Items.Groups != null)
            {
                for (int i = 0; i < grid.Items.Groups.Count; i++)
                {
                    AddGroupRow(tableData, grid.Items.Groups[i] as QueryableCollectionViewGroup, columns, grid);
                }
            }
            else
            {
                AddDataRows(tableData, grid.Items, columns, grid);
            }

            if (grid.ShowColumnFooters)
            {
                // Footers are appended after all data rows, so they follow the last group.
                AddColumnFooterRow(tableData, columns);
            }

            document.Sections.Add(documentSection);
            return document;
        }

        /// <summary>
        /// Add rows
        /// </summary>
        /// <param name="table"></param>
        /// <param name="items"></param>
        /// <param name="columns"></param>

        private void AddDataRows(Table table, IList items, IList<GridViewBoundColumnBase> columns, RadGridView grid)
        {
            // One table row per item. A column tagged "HiddenInPdf" is skipped here too, so each
            // row has the same cell count as the header.
            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                TableRow tableRow = new TableRow();
                int numberOfGroups = grid.GroupDescriptors.Count;

                for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
                {
                    if (columns[columnIndex].Tag != null && columns[columnIndex].Tag.ToString() == "HiddenInPdf")
                        continue;
                    TableCell cell = new TableCell();

                    // The column resolves the item's display value. A null value leaves valClean
                    // empty, and AddCellValue prints that as a space.
                    object val = columns[columnIndex].GetValueForItem(items[itemIndex]);
                    string valClean = string.Empty;
                    if (val != null)
                    {
                        // For this column the value is matched against the text "True": a match
                        // prints ΝΑΙ, and any other non-null value, such as "False", prints ΟΧΙ.
                        if(columns[columnIndex].UniqueName.Equals("RegisteredEDiagnosis"))
                        {
                            valClean = (val.ToString().Equals("True")) ? "ΝΑΙ" : "ΟΧΙ";
                        }
                        else
                        {
                            valClean = val.ToString();
                        }
                    }

                    AddCellValue(cell, valClean, ElementType.Row);
                    calculateCellWidth(columns[columnIndex], cell);
                    cell.Background = RowBackground;
                    Telerik.Windows.Documents.Model.Border left = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
                    Telerik.Windows.Documents.Model.Border top = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
                    Telerik.Windows.Documents.Model.Border right = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
                    Telerik.Windows.Documents.Model.Border bottom = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
                    cell.Borders = new TableCellBorders(left, top, right, bottom);

                    tableRow.Cells.Add(cell);
                }

                table.Rows.Add(tableRow);
            }
        }

        /// <summary>
        /// Add Grouprow
        /// </summary>
        /// <param name="table"></param>
        /// <param name="group"></param>
        /// <param name="columns"></param>
        private void AddGroupRow(Table table, QueryableCollectionViewGroup group, IList<GridViewBoundColumnBase> columns, RadGridView grid)
        {
            var tableRow = new TableRow();
            // Adds a one-cell spacer row before every group header, nested groups included.
            tableRow.Cells.Add(new TableCell());
            table.Rows.Add(tableRow);

            tableRow = new TableRow();
            // Nested groups get a leading blank cell whose preferred width is 20 per level. For
            // example, level 2 gives a width of 40 and level 0 gives no indent cell.
            int level = GetGroupLevel(group);

            if (level > 0)
            {
                TableCell emptyCell = new TableCell();
                emptyCell.PreferredWidth = new TableWidthUnit(level * 20);
                emptyCell.Background = GroupHeaderBackground;
                tableRow.Cells.Add(emptyCell);
            }

            var groupCell = new TableCell();
            groupCell.Background = GroupHeaderBackground;
            // The group header spans as many columns as the header pass counted. With column
            // headers hidden this count is 0.
            groupCell.ColumnSpan = numOfColumnsForPrint;
            Telerik.Windows.Documents.Model.Border left = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
            Telerik.Windows.Documents.Model.Border top = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
            Telerik.Windows.Documents.Model.Border right = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
            Telerik.Windows.Documents.Model.Border bottom = new Telerik.Windows.Documents.Model.Border(BorderStyle.Single, Colors.Black);
            groupCell.Borders = new TableCellBorders(left, top, right, bottom);

            var groupName = group.Key != null ? group.Key.ToString() : string.Empty;
            var result = "";

            // The group key becomes the first, underlined paragraph, followed by two spaces. A
            // null key leaves only those spaces.
            AddCellValue(groupCell, groupName + "  " + result, ElementType.Group);

            // Each aggregate is added as its own paragraph in the same cell, as "Caption
            // FormattedValue". One with a null FormattedValue adds a blank paragraph instead.
            foreach (AggregateResult aggregateResult in group.AggregateResults)
            {
                AddCellValue(groupCell, aggregateResult.FormattedValue != null ? aggregateResult.Caption + " " + aggregateResult.FormattedValue.ToString() : string.Empty, ElementType.AggregateGroup);
            }

            tableRow.Cells.Add(groupCell);
            table.Rows.Add(tableRow);

            // Recursion ends at groups without subgroups, whose items become data rows. Every leaf
            // group's rows therefore appear directly under its chain of group headers.
            if (group.HasSubgroups)
            {
                foreach (IGroup subgroup in group.Subgroups)
                {
                    AddGroupRow(table, subgroup as QueryableCollectionViewGroup, columns, grid);
                }
            }
            else
            {
                AddDataRows(table, group.Items, columns, grid);
            }
        }

        /// <summary>
        /// Create Column Footer Row
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columns"></param>
        private void AddColumnFooterRow(Table table, IList<GridViewBoundColumnBase> columns)
        {
            var tableRow = new TableRow();
            // Spacer row separating the footers from the last data row.
            tableRow.Cells.Add(new TableCell());
            table.Rows.Add(tableRow);

            for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
            {
                tableRow = new TableRow();
                TableCell cell = new TableCell();
                cell.Background = ColumnFooterBackground;
                // Each footer gets its own full-width row, spanning one more column than there are
                // bound columns.
                cell.ColumnSpan = columns.Count + 1;
                // Only footers built as a StackPanel are exported. For other footers no row is
                // added, so nothing is printed for that column.
                var columnFooterStackPanel = columns[columnIndex].Footer as StackPanel;
                if (columnFooterStackPanel != null)
                {
                    var UiElementList = columnFooterStackPanel.Children;
                    foreach (UIElement elem in UiElementList)
                    {
                        foreach (var panel in elem.ChildrenOfType<StackPanel>())
                        {
                            // Each horizontal StackPanel that ChildrenOfType returns becomes one
                            // paragraph in the footer cell.
                            if (panel.Orientation.ToString() == "Horizontal")
                            {
                                var textBlOcks = panel.ChildrenOfType<TextBlock>();
                                string resultsString = string.Empty;
                                foreach (var txtBlock in textBlOcks)
                                {
                                    // Each TextBlock's text is prefixed with a space, so "Sum" and
                                    // "12" give " Sum 12".
                                    resultsString = resultsString + " " + txtBlock.Text;
                                }
                                AddCellValue(cell, resultsString, ElementType.ColumnFooters);
                            }
                        }
                    }


                    tableRow.Cells.Add(cell);
                    table.Rows.Add(tableRow);
                }
            }
        }


        /// <summary>
        /// Inserts information into the infotable
        /// </summary>
        /// <param name="tableInfo">Table to insert information</param>
        private void AddInfoTable(Table tableInfo)
        {
            // A throwaway column object that only carries a UniqueName, so calculateCellWidth can
            // size the label cell and the value cell.
            GridViewBoundColumnBase column = new GridViewBoundColumnBase();
            foreach (InfoSection line in infoList)
            {
                TableRow tableRow = new TableRow();

                TableCell cell = new TableCell();
                // Each InfoSection produces a row with two bold cells, label then value. Null
                // parts print as a space.
                AddCellValue(cell, line.Label != null ? line.Label.ToString() : string.Empty, ElementType.InfoData);
                column.UniqueName = "InfoLabel";
                calculateCellWidth(column, cell);
                cell.Background = RowBackground;
                tableRow.Cells.Add(cell);

                cell = new TableCell();
                AddCellValue(cell, line.Value != null ? line.Value.ToString() : string.Empty, ElementType.InfoData);
                column.UniqueName = "InfoValue";
                calculateCellWidth(column, cell);
                cell.Background = RowBackground;
                tableRow.Cells.Add(cell);

                tableInfo.Rows.Add(tableRow);
            }
        }
        /// <summary>
        /// Add a value into a cell
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="value"></param>
        private void AddCellValue(TableCell cell, string value, ElementType insertedTo)
        {
            // Each call adds a new paragraph, so repeated calls on one cell stack lines
            // vertically; group aggregates and footer panels rely on this.
            var paragraph = new Paragraph();
            cell.Blocks.Add(paragraph);
            Span span = new Span();
            // An empty string is replaced with one space, so the span always carries text and
            // blank cells are still rendered.
            if (value == "")
                value = " ";
            span.Text = value;
            // Styling is chosen by element type, with font size 9 for data rows and 10 or bold
            // text for most other types. A type that matches no branch keeps the span's default
            // formatting.
            if (insertedTo == ElementType.Header)
            {
                span.FontWeight = System.Windows.FontWeights.Bold;
                span.FontSize = 10;
                span.ForeColor = Colors.Black;
            }
            else if (insertedTo == ElementType.Group)
            {
                span.FontSize = 10;
                span.ForeColor = Colors.DarkSeaGreen;
                span.UnderlineDecoration = UnderlineTypes.Line;
            }
            else if (insertedTo == ElementType.AggregateGroup)
            {
                span.FontSize = 10;
                span.ForeColor = Colors.Black;
            }
            else if (insertedTo == ElementType.ColumnFooters)
            {
                span.FontWeight = System.Windows.FontWeights.Bold;
                span.FontSize = 10;
                span.ForeColor = Colors.Black;
            }
            else if (insertedTo == ElementType.Row)
            {
                span.FontSize = 9;
                span.ForeColor = Colors.Black;
            }
            else if (insertedTo == ElementType.InfoData)
            {
                span.FontWeight = System.Windows.FontWeights.Bold;
                span.FontSize = 10;
                span.ForeColor = Colors.Black;
            }
            else if (insertedTo == ElementType.MedsPrescrByDoctorSummary)
            {
                span.FontSize = 10;
                span.ForeColor = Colors.Black;
                paragraph.SpacingAfter = 1;
            }
            else if (insertedTo == ElementType.SecurityText)
            {
                span.FontWeight = System.Windows.FontWeights.Bold;
                span.FontSize = 8;
                span.ForeColor = Colors.Black;
                paragraph.SpacingAfter = 1;
            }
            paragraph.Inlines.Add(span);
        }

        /// <summary>
        /// Calculate Column Width
        /// </summary>
        /// <param name="column"></param>
        /// <param name="cell"></param>
        private void calculateCellWidth(GridViewBoundColumnBase column, TableCell cell)
        {

            // The named columns and the final fallback all set the same preferred width of 20.
            // Every cell therefore gets 20 whatever its column.
            if (column.UniqueName == "V.VisitNumber")
                cell.PreferredWidth = new TableWidthUnit(20);

            if (column.UniqueName == "VisitTruncateTime")
                cell.PreferredWidth = new TableWidthUnit(20);

            if (column.UniqueName == "PatientSurname")
                cell.PreferredWidth = new TableWidthUnit(20);

            if (column.UniqueName == "PatientName")
                cell.PreferredWidth = new TableWidthUnit(20);

            if (column.UniqueName == "AMKA")
                cell.PreferredWidth = new TableWidthUnit(20);

            if (column.UniqueName == "AM")
                cell.PreferredWidth = new TableWidthUnit(20);

            if (column.UniqueName == "Telephone")
                cell.PreferredWidth = new TableWidthUnit(20);

            if (column.UniqueName == "Tameio")
                cell.PreferredWidth = new TableWidthUnit(20);

            if (column.UniqueName == "RegisteredEDiagnosis")
                cell.PreferredWidth = new TableWidthUnit(20);

            // This last if/else covers every column name, so the width is set to 20 even when none
            // of the earlier names match.
            if (column.UniqueName == "V.EDAPYSystemNumber")
                cell.PreferredWidth = new TableWidthUnit(20);

            else
                cell.PreferredWidth = new TableWidthUnit(20);
        }

        /// <summary>
        /// Gets the group level of the supplied group
        /// </summary>
        /// <param name="group">Group to process</param>
        /// <returns>Integer value group level</returns>
        private int GetGroupLevel(IGroup group)
        {
            // Counts ancestors by walking ParentGroup up to the root. A top-level group returns 0
            // and its direct subgroup returns 1.
            var groupLevel = 0;
            var parentGroup = group.ParentGroup;
            while (parentGroup != null)
            {
                groupLevel++;
                parentGroup = parentGroup.ParentGroup;
            }
            return groupLevel;
        }

        /// <summary>
        /// Returns the textual representation of each grid column name
        /// </summary>
        /// <param name="column">GridViewBoundColumnBase</param>
        /// <returns>Greek display header (string)</returns>
        private string getPDFGridHeader(GridViewBoundColumnBase column)
        {
            // Maps a column's UniqueName to a fixed Greek header. The comparisons are exact and
            // case-sensitive.
            if (column.UniqueName == "V.VisitNumber")
                return "ΑΡΙΘΜΟΣ ΕΠΙΣΚ.";

            if (column.UniqueName == "VisitTime")
                return "ΩΡΑ";

            if (column.UniqueName == "VisitTruncateTime")
                return "ΗΜΕΡΟΜ.";

            if (column.UniqueName == "PatientSurname")
                return "ΕΠΙΘΕΤΟ";

            if (column.UniqueName == "PatientName")
                return "ΟΝΟΜΑ";

            if (column.UniqueName == "AMKA")
                return "AMKA";

            if (column.UniqueName == "AM")
                return "AM";

            if (column.UniqueName == "Telephone")
                return "ΤΗΛΕΦΩΝΟ";

            if (column.UniqueName == "Tameio")
                return "ΤΑΜΕΙΟ";

            if (column.UniqueName == "RegisteredEDiagnosis")
                return "ΧΡΕΩΣ. ΕΠΙΣΚ.";

            if (column.UniqueName == "V.EDAPYSystemNumber")
                return "ΑΡ. eΔΑΠΥ";

            // Any column not listed gets an empty header. AddCellValue turns that into a blank
            // header cell.
            return "";

        }
    }
}
