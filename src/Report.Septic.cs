/*
 * Produces one .xlsx septic survey sheet for a project by assembling every Open XML part by hand:
 * extended properties, a workbook with one sheet, a stylesheet whose entries the cells refer to by
 * position, a shared string table, a worksheet, a drawing part and a VML drawing part. Fixed
 * header rows 1 to 5 come first. After them comes one row per entry returned by
 * MainWindow.db.GetProperties(project.PI), starting at row 6. Three AddCheckBox calls per row
 * share the Controls element, the drawing part and a StringBuilder whose VML text is closed and
 * written to its part only after the loop. The document must be closed before the file is opened
 * or passed to PW, and on the PW path the temp file is deleted after that call.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using X15 = DocumentFormat.OpenXml.Office2013.Excel;
using X15AC = DocumentFormat.OpenXml.Office2013.ExcelAc;
using System.Xml;
using System.Text;

namespace SurveyStats
{
    static public partial class Report
    {
        /// <summary>
        /// Builds the septic survey workbook for one project: title, project header, column
        /// headings, then one row per property with three checkboxes in column E. It writes to a
        /// temp file for upload when pwMode and the UsePW setting are both on, otherwise to a path
        /// the user picks. A failure anywhere ends the method with a message and releases the
        /// document, and a partly written file may be left behind.
        /// </summary>
        public static void GenerateSeptic(Project project, bool pwMode)
        {
            // Declared outside the try so the catch can reach it; it is still null if an exception
            // comes before SpreadsheetDocument.Create, and the catch then skips Dispose.
            SpreadsheetDocument document = null;
            try
            {
                string filespec = string.Empty;

                // The same two-flag test is repeated after the document is closed, so the temp
                // path chosen here is exactly the one that branch passes to PW.SaveSurveyStatsDoc
                // and then deletes.
                if (pwMode && Properties.Settings.Default.UsePW)
                {
                    // GetTempPath ends with a separator, so the name is appended directly; for
                    // example project.PI "123" gives ST_123.xlsx inside the temp folder.
                    filespec = System.IO.Path.GetTempPath() + "ST_" + project.PI + ".xlsx";
                }
                else
                {
                    // get filespec from user
                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                    saveFileDialog1.Filter = "Excel Document(*.xlsx)|*.xlsx";
                    saveFileDialog1.DefaultExt = ".xlsx";
                    saveFileDialog1.FileName = "ST_" + project.PI + ".xlsx";
                    // Cancelling returns before anything is read or created, so no file is written
                    // and no message is shown.
                    if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
                    filespec = saveFileDialog1.FileName;
                }

                // Read before the document is created; an exception here reaches the catch with
                // document still null.
                List<Property> properties = MainWindow.db.GetProperties(project.PI);

                // create the document
                document = SpreadsheetDocument.Create(filespec, SpreadsheetDocumentType.Workbook);

                // This id names a package-level relationship. The styles part later reuses "rId3"
                // without a clash because it belongs to the workbook part, and relationship ids
                // only need to be unique within the part that owns them.
                ExtendedFilePropertiesPart extendedFilePropertiesPart1 = document.AddNewPart<ExtendedFilePropertiesPart>("rId3");
                extendedFilePropertiesPart1.Properties = new DocumentFormat.OpenXml.ExtendedProperties.Properties();
                extendedFilePropertiesPart1.Properties.AddNamespaceDeclaration("vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");
                extendedFilePropertiesPart1.Properties.Application = new DocumentFormat.OpenXml.ExtendedProperties.Application();
                extendedFilePropertiesPart1.Properties.Application.Text = "Microsoft Excel";
                extendedFilePropertiesPart1.Properties.DocumentSecurity = new DocumentFormat.OpenXml.ExtendedProperties.DocumentSecurity();
                extendedFilePropertiesPart1.Properties.DocumentSecurity.Text = "0";
                extendedFilePropertiesPart1.Properties.ScaleCrop = new DocumentFormat.OpenXml.ExtendedProperties.ScaleCrop();
                extendedFilePropertiesPart1.Properties.ScaleCrop.Text = "false";
                extendedFilePropertiesPart1.Properties.HeadingPairs = new DocumentFormat.OpenXml.ExtendedProperties.HeadingPairs();
                // Size must equal the number of children appended below: two variants, the heading
                // text and its count.
                extendedFilePropertiesPart1.Properties.HeadingPairs.VTVector = new DocumentFormat.OpenXml.VariantTypes.VTVector() { BaseType = DocumentFormat.OpenXml.VariantTypes.VectorBaseValues.Variant, Size = 2U };

                DocumentFormat.OpenXml.VariantTypes.Variant variant1 = new DocumentFormat.OpenXml.VariantTypes.Variant();
                extendedFilePropertiesPart1.Properties.HeadingPairs.VTVector.Append(variant1);
                DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR1 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
                vTLPSTR1.Text = "Worksheets";

                variant1.Append(vTLPSTR1);

                DocumentFormat.OpenXml.VariantTypes.Variant variant2 = new DocumentFormat.OpenXml.VariantTypes.Variant();
                extendedFilePropertiesPart1.Properties.HeadingPairs.VTVector.Append(variant2);
                DocumentFormat.OpenXml.VariantTypes.VTInt32 vTInt321 = new DocumentFormat.OpenXml.VariantTypes.VTInt32();
                vTInt321.Text = "1";

                variant2.Append(vTInt321);

                extendedFilePropertiesPart1.Properties.TitlesOfParts = new DocumentFormat.OpenXml.ExtendedProperties.TitlesOfParts();
                // Size 1 matches the single title string appended next.
                extendedFilePropertiesPart1.Properties.TitlesOfParts.VTVector = new DocumentFormat.OpenXml.VariantTypes.VTVector() { BaseType = DocumentFormat.OpenXml.VariantTypes.VectorBaseValues.Lpstr, Size = 1U };

                DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR2 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
                vTLPSTR2.Text = "Sheet1";

                extendedFilePropertiesPart1.Properties.TitlesOfParts.VTVector.Append(vTLPSTR2);
                extendedFilePropertiesPart1.Properties.Company = new DocumentFormat.OpenXml.ExtendedProperties.Company();
                extendedFilePropertiesPart1.Properties.Company.Text = "";
                extendedFilePropertiesPart1.Properties.LinksUpToDate = new DocumentFormat.OpenXml.ExtendedProperties.LinksUpToDate();
                extendedFilePropertiesPart1.Properties.LinksUpToDate.Text = "false";
                extendedFilePropertiesPart1.Properties.SharedDocument = new DocumentFormat.OpenXml.ExtendedProperties.SharedDocument();
                extendedFilePropertiesPart1.Properties.SharedDocument.Text = "false";
                extendedFilePropertiesPart1.Properties.HyperlinksChanged = new DocumentFormat.OpenXml.ExtendedProperties.HyperlinksChanged();
                extendedFilePropertiesPart1.Properties.HyperlinksChanged.Text = "false";
                extendedFilePropertiesPart1.Properties.ApplicationVersion = new DocumentFormat.OpenXml.ExtendedProperties.ApplicationVersion();
                extendedFilePropertiesPart1.Properties.ApplicationVersion.Text = "16.0300";

                WorkbookPart wbp = document.AddWorkbookPart();
                wbp.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                // Each prefix listed in Ignorable must be declared on this element, which the next
                // calls do for x15 and xr2; a reader that does not know them may skip their
                // content.
                wbp.Workbook.MCAttributes = new DocumentFormat.OpenXml.MarkupCompatibilityAttributes() { Ignorable = "x15 xr2" };
                wbp.Workbook.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                wbp.Workbook.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
                wbp.Workbook.AddNamespaceDeclaration("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
                wbp.Workbook.AddNamespaceDeclaration("xr2", "http://schemas.microsoft.com/office/spreadsheetml/2015/revision2");
                // Children reach the XML in Append order, so these calls keep fileVersion,
                // workbookPr, the alternate content, bookViews, sheets, calcPr and extLst in that
                // sequence.
                wbp.Workbook.Append(new FileVersion { ApplicationName = "xl", LastEdited = "7", LowestEdited = "7", BuildVersion = "18431" });
                wbp.Workbook.Append(new WorkbookProperties { DefaultThemeVersion = 166925U });

                // add custom stuff (don't know why)
                AlternateContent alternateContent1 = new AlternateContent();
                alternateContent1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");

                wbp.Workbook.Append(alternateContent1);
                // Only a reader that understands the x15 namespace takes this choice; there is no
                // fallback, so other readers see nothing of it.
                AlternateContentChoice alternateContentChoice1 = new AlternateContentChoice() { Requires = "x15" };

                alternateContent1.Append(alternateContentChoice1);

                X15AC.AbsolutePath absolutePath1 = new X15AC.AbsolutePath() { Url = "C:\\SurveyStats\\SurveyStats\\bin\\Debug\\" };
                absolutePath1.AddNamespaceDeclaration("x15ac", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/ac");

                alternateContentChoice1.Append(absolutePath1);

                WorkbookView workbookView = new WorkbookView { XWindow = 0, YWindow = 0, WindowWidth = 24120U,
                    WindowHeight = 8730U };
                workbookView.SetAttribute(new OpenXmlAttribute("xr2", "uid", "http://schemas.microsoft.com/office/spreadsheetml/2015/revision2", "{18BDA760-3770-45B2-9A8E-AD9FD77602C8}"));
                wbp.Workbook.Append(new BookViews(workbookView));


                Sheets sheets = new Sheets();
                Sheet sheet = new Sheet();
                sheet.Name = "Septic";
                sheet.SheetId = 1U;
                // Must equal the id given to AddNewPart<WorksheetPart> below, because the sheet
                // entry reaches its worksheet only through that relationship id.
                sheet.Id = "rId1";
                sheets.Append(sheet);

                wbp.Workbook.Append(sheets);
                wbp.Workbook.Append(new CalculationProperties { CalculationId = 171027U });

                WorkbookExtensionList wbel = new WorkbookExtensionList();
                wbp.Workbook.Append(wbel);
                WorkbookExtension wbe = new WorkbookExtension();
                wbe.Uri = "{140A7094-0E35-4892-8432-C4D2E57EDEB5}";
                wbe.AddNamespaceDeclaration("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
                wbel.Append(wbe);
                X15.WorkbookProperties x15wbp = new X15.WorkbookProperties() { ChartTrackingReferenceBase = true };
                wbe.Append(x15wbp);

                // Styles are linked only by position. CellFormat FontId and BorderId point into
                // Fonts and Borders, and each cell's StyleIndex points into CellFormats, so
                // inserting or reordering any Append below shifts every index that follows it.
                WorkbookStylesPart wbsp = document.WorkbookPart.AddNewPart<WorkbookStylesPart>("rId3");
                wbsp.Stylesheet = new DocumentFormat.OpenXml.Spreadsheet.Stylesheet();
                wbsp.Stylesheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
                wbsp.Stylesheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");
                wbsp.Stylesheet.AddNamespaceDeclaration("x16r2", "http://schemas.microsoft.com/office/spreadsheetml/2015/02/main");
                wbsp.Stylesheet.AddNamespaceDeclaration("xr", "http://schemas.microsoft.com/office/spreadsheetml/2014/revision");
                DocumentFormat.OpenXml.Spreadsheet.Stylesheet ss = wbsp.Stylesheet;

                // Its relationship id is generated because nothing refers to this part by id;
                // cells instead store the indexes that InsertSharedStringItem returns for this
                // table.
                SharedStringTablePart shareStringPart = document.WorkbookPart.AddNewPart<SharedStringTablePart>();
                shareStringPart.SharedStringTable = new SharedStringTable();
                SharedStringTable sstbl = shareStringPart.SharedStringTable;

                ss.Fonts = new Fonts();
                // Font 0 is the default used by format 0; font 1 is the 24-point bold title font
                // and font 2 the bold heading font.
                ss.Fonts.Append(new Font());
                Font fntTitle = new Font();
                fntTitle.FontSize = new FontSize() { Val = 24 };
                fntTitle.Bold = new Bold();
                ss.Fonts.Append(fntTitle);
                Font fntCol = new Font();
                fntCol.Bold = new Bold();
                ss.Fonts.Append(fntCol);

                // border - 0
                ss.Borders = new Borders();
                ss.Borders.Append(new Border());

                // Create "cell header border" cellformat
                Border bdrTopLeftRight = new Border();
                // Thin lines on all four sides, bottom included; this is border 1, used by formats
                // 1, 2 and 4.
                bdrTopLeftRight.TopBorder = new TopBorder() { Style = BorderStyleValues.Thin };
                bdrTopLeftRight.LeftBorder = new LeftBorder() { Style = BorderStyleValues.Thin };
                bdrTopLeftRight.RightBorder = new RightBorder() { Style = BorderStyleValues.Thin };
                bdrTopLeftRight.BottomBorder = new BottomBorder() { Style = BorderStyleValues.Thin };
                ss.Borders.Append(bdrTopLeftRight); // append to the Borders collection, 1

                // Create "cell header border" cellformat
                Border bdrBottom = new Border();
                // Border 2 draws only the bottom line, so each data row gets a rule under it;
                // formats 5 and 6 use it.
                bdrBottom.BottomBorder = new BottomBorder() { Style = BorderStyleValues.Thin };
                ss.Borders.Append(bdrBottom); // append to the Borders collection, 2

                ss.Fills = new Fills();
                ss.Fills.Append(new Fill());

                ss.CellFormats = new CellFormats();
                // Format 0 applies to cells given no StyleIndex, such as A3 to C3.
                ss.CellFormats.Append(new CellFormat() { FillId = 0, FontId = 0, BorderId = 0 });

                // borders
                // title cell
                CellFormat cfmtTitle = new CellFormat();
                // Font 1 and border 1, centered with wrapping. A1 to F1 all carry this format, so
                // the border runs across the whole merged title.
                cfmtTitle.FontId = 1;
                cfmtTitle.Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, WrapText = true };
                cfmtTitle.Alignment.Horizontal = HorizontalAlignmentValues.Center;
                cfmtTitle.BorderId = 1;
                ss.CellFormats.Append(cfmtTitle); // index 1

                // col header cell
                CellFormat cfmtColHeader = new CellFormat();
                // Bold, centered and fully bordered; used for the row 2 labels.
                cfmtColHeader.FontId = 2;
                cfmtColHeader.Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, WrapText = true };
                cfmtColHeader.BorderId = 1;
                ss.CellFormats.Append(cfmtColHeader); // index 2

                // date
                CellFormat cfmtDate = new CellFormat();
                // 14 is a built-in date number format, so D3 shows its numeric day value as a
                // date.
                cfmtDate.NumberFormatId = 14;
                ss.CellFormats.Append(cfmtDate); // index 3

                // data headings
                CellFormat cfmtDataHeading = new CellFormat();
                // Like format 2 but with no horizontal alignment set, so the row 5 headings keep
                // the default alignment.
                cfmtDataHeading.FontId = 2;
                cfmtDataHeading.Alignment = new Alignment() { WrapText = true };
                cfmtDataHeading.BorderId = 1;
                ss.CellFormats.Append(cfmtDataHeading); // index 4

                // data with botoom open border
                CellFormat cfmtDataBdr = new CellFormat();
                cfmtDataBdr.Alignment = new Alignment() { WrapText = true };
                // Wrapping plus the bottom-only border; used by columns A to D and F of each data
                // row.
                cfmtDataBdr.BorderId = 2;
                ss.CellFormats.Append(cfmtDataBdr); // index 5

                // notes box
                CellFormat cfmtBox = new CellFormat();
                // Adds top vertical alignment so the three label lines in column E start at the
                // top of the cell.
                cfmtBox.Alignment = new Alignment() { WrapText = true, Vertical = VerticalAlignmentValues.Top };
                cfmtBox.BorderId = 2;
                ss.CellFormats.Append(cfmtBox); // index 6

                // "rId1" here matches sheet.Id set on the Sheet entry.
                WorksheetPart wwp = document.WorkbookPart.AddNewPart<WorksheetPart>("rId1");
                wwp.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();
                wwp.Worksheet.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                wwp.Worksheet.AddNamespaceDeclaration("xdr", "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing");
                wwp.Worksheet.AddNamespaceDeclaration("x14", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");

                wwp.Worksheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
                wwp.Worksheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");
                wwp.Worksheet.AddNamespaceDeclaration("xr", "http://schemas.microsoft.com/office/spreadsheetml/2014/revision");
                wwp.Worksheet.AddNamespaceDeclaration("xr2", "http://schemas.microsoft.com/office/spreadsheetml/2015/revision2");
                wwp.Worksheet.AddNamespaceDeclaration("xr3", "http://schemas.microsoft.com/office/spreadsheetml/2016/revision3");
                wwp.Worksheet.SetAttribute(new OpenXmlAttribute("xr", "uid", "http://schemas.microsoft.com/office/spreadsheetml/2014/revision", "{E8D8ECFF-7639-4B15-9D77-68E12DB92085}"));
                // The four prefixes made ignorable here are each declared just above.
                wwp.Worksheet.MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "x14ac xr xr2 xr3" };

                // set column widths (1-based)
                DocumentFormat.OpenXml.Spreadsheet.Columns columns = new DocumentFormat.OpenXml.Spreadsheet.Columns();
                // Min and Max are inclusive 1-based column numbers, so 1 to 2 sets A and B to
                // width 10; C gets 20, D 35, E 23 and F 20.
                columns.Append(new DocumentFormat.OpenXml.Spreadsheet.Column() { Min = 1, Max = 2, Width = 10, CustomWidth = true });
                columns.Append(new DocumentFormat.OpenXml.Spreadsheet.Column() { Min = 3, Max = 3, Width = 20, CustomWidth = true });
                columns.Append(new DocumentFormat.OpenXml.Spreadsheet.Column() { Min = 4, Max = 4, Width = 35, CustomWidth = true });
                columns.Append(new DocumentFormat.OpenXml.Spreadsheet.Column() { Min = 5, Max = 5, Width = 23, CustomWidth = true });
                columns.Append(new DocumentFormat.OpenXml.Spreadsheet.Column() { Min = 6, Max = 6, Width = 20, CustomWidth = true });
                wwp.Worksheet.Append(columns);

                wwp.Worksheet.SheetDimension = new SheetDimension() { Reference = "A1" };

                SheetViews sheetViews = new SheetViews();
                SheetView sheetView = new SheetView
                {
                    TabSelected = true,
                    WorkbookViewId = 0U
                };

                sheetViews.Append(sheetView);
                // SheetViews, SheetDimension and SheetFormatProperties are set through properties,
                // so the SDK places them at their schema positions; the plain Append calls add
                // children in call order.
                wwp.Worksheet.SheetViews = sheetViews;
                wwp.Worksheet.SheetFormatProperties = new SheetFormatProperties { DefaultRowHeight = 15D, DyDescent = 0.25D };

                SheetData sheetData = new SheetData();
                // Kept in a variable and filled later; rows appended to sheetData below land
                // inside this element, which is already part of the worksheet.
                wwp.Worksheet.Append(sheetData);

                MergeCells sheetMergeCells = new MergeCells();
                // Appended empty after sheetData; the three merges added later go into it in
                // place.
                wwp.Worksheet.Append(sheetMergeCells);

                wwp.Worksheet.Append(new PageSetup { Orientation = OrientationValues.Landscape });

                // Drawing must use the id later given to wwp.AddNewPart<DrawingsPart>, and
                // LegacyDrawing the id of the VmlDrawingPart. These ids are scoped to the
                // worksheet part, so "rId1" here does not clash with the workbook's "rId1".
                Drawing drawing2 = new Drawing { Id = "rId1" };
                wwp.Worksheet.Append(drawing2);

                // test to see if we can make checkboxes
                LegacyDrawing legacyDrawing1 = new LegacyDrawing();
                legacyDrawing1.Id = "rId2";
                wwp.Worksheet.Append(legacyDrawing1);

                // test to see if we can make checkboxes
                AlternateContent alternateContentCB = new AlternateContent();
                alternateContentCB.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
                wwp.Worksheet.Append(alternateContentCB);

                // Only readers that understand x14 take this choice. The Controls element inside
                // it starts empty and is passed to every AddCheckBox call.
                AlternateContentChoice alternateContentChoiceCB = new AlternateContentChoice() { Requires = "x14" };
                alternateContentCB.Append(alternateContentChoiceCB);

                Controls controls = new Controls();
                alternateContentChoiceCB.Append(controls);

                // Created before the rows so that every AddCheckBox call can receive it.
                DrawingsPart dp = wwp.AddNewPart<DrawingsPart>("rId1");

                dp.WorksheetDrawing = new DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing();
                dp.WorksheetDrawing.AddNamespaceDeclaration("xdr", "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing");
                dp.WorksheetDrawing.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

                // add the checkboxes...
                var sb = new StringBuilder();
                // Opens the VML root and declares one shape type, written as given. The root is
                // left open here and closed after the loop, once every AddCheckBox call has had
                // the builder.
                sb.Append("<xml xmlns:v=\"urn:schemas-microsoft-com:vml\"\r\n" +
                "xmlns:o=\"urn:schemas-microsoft-com:office:office\"\r\n" +
                "xmlns:x=\"urn:schemas-microsoft-com:office:excel\">\r\n" +
                "<o:shapelayout v:ext=\"edit\">\r\n" +
                "<o:idmap v:ext=\"edit\" data=\"1\"/>\r\n" +
                "</o:shapelayout><v:shapetype id=\"_x0000_t201\" coordsize=\"21600,21600\" o:spt=\"201\"\r\n" +
                "path=\"m,l,21600r21600,l21600,xe\">\r\n" +
                "<v:stroke joinstyle=\"miter\"/>\r\n" +
                "<v:path shadowok=\"f\" o:extrusionok=\"f\" strokeok=\"f\" fillok=\"f\" o:connecttype=\"rect\"/>\r\n" +
                "<o:lock v:ext=\"edit\" shapetype=\"t\"/>\r\n" +
                "</v:shapetype>");

                // Row 1: A1 holds the title, and B1 to F1 are empty cells with the same format, so
                // the border of format 1 is drawn across the whole merged A1:F1 range.
                Row newRow = new Row();
                newRow.RowIndex = 1U;
                sheetData.Append(newRow);

                Cell cell = new Cell();
                cell.CellReference = "A1";
                cell.StyleIndex = 1;
                newRow.Append(cell);
                // The returned index, not the text, becomes the cell value; the SharedString type
                // tells readers to look that index up in sstbl.
                int index = InsertSharedStringItem("Septic Tank", sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "B1";
                cell.StyleIndex = 1;
                newRow.Append(cell);

                cell = new Cell();
                cell.CellReference = "C1";
                cell.StyleIndex = 1;
                newRow.Append(cell);

                cell = new Cell();
                cell.CellReference = "D1";
                cell.StyleIndex = 1;
                newRow.Append(cell);

                cell = new Cell();
                cell.CellReference = "E1";
                cell.StyleIndex = 1;
                newRow.Append(cell);

                cell = new Cell();
                cell.CellReference = "F1";
                cell.StyleIndex = 1;
                newRow.Append(cell);

                sheetMergeCells.Append(new MergeCell() { Reference = new StringValue("A1:F1") });

                // Row 2 labels in format 2: PI No in the merged A2:B2, then County in C2 and Date
                // in D2; E2 and F2 are not created.
                newRow = new Row();
                newRow.RowIndex = 2U;
                sheetData.Append(newRow);

                cell = new Cell();
                cell.CellReference = "A2";
                cell.StyleIndex = 2;
                newRow.Append(cell);
                index = InsertSharedStringItem("PI No", sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "B2";
                cell.StyleIndex = 2;
                newRow.Append(cell);
                sheetMergeCells.Append(new MergeCell() { Reference = new StringValue("A2:B2") });

                cell = new Cell();
                cell.CellReference = "C2";
                cell.StyleIndex = 2;
                newRow.Append(cell);
                index = InsertSharedStringItem("County", sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "D2";
                cell.StyleIndex = 2;
                newRow.Append(cell);
                index = InsertSharedStringItem("Date", sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);



                // Row 3 values sit under the row 2 labels: project.PI in the merged A3:B3, County
                // in C3 and the date in D3; A3 to C3 use format 0.
                newRow = new Row();
                newRow.RowIndex = 3U;
                sheetData.Append(newRow);

                cell = new Cell();
                cell.CellReference = "A3";
                newRow.Append(cell);
                index = InsertSharedStringItem(project.PI, sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "B3";
                newRow.Append(cell);
                sheetMergeCells.Append(new MergeCell() { Reference = new StringValue("A3:B3") });

                cell = new Cell();
                cell.CellReference = "C3";
                newRow.Append(cell);
                index = InsertSharedStringItem(project.County, sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "D3";
                cell.StyleIndex = 3;
                newRow.Append(cell);
                // DateTime.Parse uses the current culture and throws on text it cannot read. A
                // throw here ends the whole report in the catch below, which shows the error.
                DateTime date = DateTime.Parse(project.Date);
                // ToOADate counts days from 30 Dec 1899; for example 1 Jan 2020 at midnight
                // becomes 43831, which format 3 displays as a date.
                cell.CellValue = new CellValue(date.ToOADate().ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.Number);

                // Row 4 is appended with no cells, leaving a blank line between the header block
                // and the column headings.
                newRow = new Row();
                newRow.RowIndex = 4U;
                sheetData.Append(newRow);

                newRow = new Row();
                newRow.RowIndex = 5U;
                sheetData.Append(newRow);

                // Row 5 column headings use format 4. E5 is created empty so the bordered heading
                // row has no gap above the checkbox column.
                cell = new Cell();
                cell.CellReference = "A5";
                cell.StyleIndex = 4;
                newRow.Append(cell);
                string text = "Parcel #";
                index = InsertSharedStringItem(text, sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "B5";
                cell.StyleIndex = 4;
                newRow.Append(cell);
                text = "Chain #";
                index = InsertSharedStringItem(text, sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "C5";
                cell.StyleIndex = 4;
                newRow.Append(cell);
                index = InsertSharedStringItem("Owner Name", sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "D5";
                cell.StyleIndex = 4;
                newRow.Append(cell);
                index = InsertSharedStringItem("Owner Address", sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                cell = new Cell();
                cell.CellReference = "E5";
                cell.StyleIndex = 4;
                newRow.Append(cell);

                cell = new Cell();
                cell.CellReference = "F5";
                cell.StyleIndex = 4;
                newRow.Append(cell);
                index = InsertSharedStringItem("Notes", sstbl);
                cell.CellValue = new CellValue(index.ToString());
                cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                //
                //add properties
                //
                int i = 6;
                // i is the sheet row and starts at 6, just under the headings. shapeId starts at
                // 1024 and rises by one per AddCheckBox call, so row 6 passes 1024, 1025 and 1026,
                // and row 7 passes 1027 to 1029.
                int shapeId = 1024;
                // An empty list writes no data rows and makes no AddCheckBox call, so the VML
                // holds only the shape type and Controls stays empty.
                foreach (Property property in properties)
                {
                    newRow = new Row();
                    // Rows follow list order: the k-th property, counting from 0, goes to row 6 +
                    // k, and every cell reference in that row is a column letter plus i.
                    newRow.RowIndex = (uint)i;
                    sheetData.Append(newRow);

                    cell = new Cell();
                    cell.CellReference = "A" + i.ToString();
                    cell.StyleIndex = 5;
                    newRow.Append(cell);
                    index = InsertSharedStringItem(property.Parcel, sstbl);
                    cell.CellValue = new CellValue(index.ToString());
                    cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                    cell = new Cell();
                    cell.CellReference = "B" + i.ToString();
                    cell.StyleIndex = 5;
                    newRow.Append(cell);
                    index = InsertSharedStringItem(property.Chain, sstbl);
                    cell.CellValue = new CellValue(index.ToString());
                    cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                    cell = new Cell();
                    cell.CellReference = "C" + i.ToString();
                    cell.StyleIndex = 5;
                    newRow.Append(cell);
                    index = InsertSharedStringItem(property.Name, sstbl);
                    cell.CellValue = new CellValue(index.ToString());
                    cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                    cell = new Cell();
                    cell.CellReference = "D" + i.ToString();
                    cell.StyleIndex = 5;
                    newRow.Append(cell);
                    // Example: Address "X", City "Y", State "Z" and Zip "1" give three lines, "X",
                    // "Y" and "Z, 1"; format 5 wraps, so each shows on its own line.
                    text = property.Address + Environment.NewLine + property.City + Environment.NewLine + property.State + ", " + property.Zip;
                    index = InsertSharedStringItem(text, sstbl);
                    cell.CellValue = new CellValue(index.ToString());
                    cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                    cell = new Cell();
                    cell.CellReference = "E" + i.ToString();
                    cell.StyleIndex = 6;
                    newRow.Append(cell);
                    // Three label lines shown in format 6, matching the three AddCheckBox calls
                    // below with positions 0, 1 and 2.
                    text = "Contact Health Dept:" + Environment.NewLine +
                           "Contact Owner:" + Environment.NewLine +
                           "Physically Located:";
                    index = InsertSharedStringItem(text, sstbl);

                    cell.CellValue = new CellValue(index.ToString());
                    cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                    // Each call gets the same row i, the next shapeId, and the shared Controls,
                    // StringBuilder, drawing part and worksheet part. The post-increment passes
                    // the current value and leaves shapeId ready for the next call.
                    AddCheckBox(controls, shapeId++, i, sb, dp, wwp, 0);
                    AddCheckBox(controls, shapeId++, i, sb, dp, wwp, 1);
                    AddCheckBox(controls, shapeId++, i, sb, dp, wwp, 2);

                    // F holds no text but gets format 5, so the bottom rule also runs under the
                    // Notes column.
                    cell = new Cell();
                    cell.CellReference = "F" + i.ToString();
                    cell.StyleIndex = 5;
                    newRow.Append(cell);

                    // Advanced only at the end of the loop body, so all six cells and the three
                    // calls for one property share the same row number.
                    i++;
                }

                // Closes the root opened before the rows; every AddCheckBox call must run first,
                // so this line has to stay after the loop.
                sb.Append("</xml>");

                // "rId2" matches legacyDrawing1.Id.
                VmlDrawingPart vdp = wwp.AddNewPart<VmlDrawingPart>("rId2");

                // FileMode.Create starts the part's stream empty, and WriteRaw copies the builder
                // text as is, without escaping, so that text must already be well-formed XML.
                using (XmlTextWriter writer = new XmlTextWriter(vdp.GetStream(FileMode.Create), Encoding.UTF8))
                {
                    writer.WriteRaw(sb.ToString());
                    writer.Flush();
                    writer.Close();
                }

                document.PackageProperties.Creator = "GARTATOR";
                document.PackageProperties.Created = DateTime.Now;
                document.PackageProperties.Modified = DateTime.Now;
                document.PackageProperties.LastModifiedBy = "GARTATOR";
                // Close writes the package to filespec, which must happen before the file is
                // opened or passed on below.
                wbp.Workbook.Save();
                document.Close();

                // click to open excel
                if (pwMode && Properties.Settings.Default.UsePW)
                {
                    // The returned value is passed unchanged as the folder argument of the save
                    // call.
                    string folderID = PW.SelectProject();

                    Program.Log(">>> FILESPEC = " + filespec);

                    long folder_id = -1, doc_id = -1;

                    // folder_id and doc_id start at -1 and are filled through ref by this call;
                    // they are used only when it returns true.
                    bool saved = PW.SaveSurveyStatsDoc(filespec, folderID, "ST_" + project.PI + ".xlsx", ref folder_id, ref doc_id);

                    // The temp file is deleted before the result is checked, so it is removed
                    // whether or not the save call succeeded.
                    File.Delete(filespec);

                    if (!saved)
                        return;

                    PW.OpenSurveyStatsDoc(folder_id, doc_id);
                }
                else
                {
                    // Reached on the save-dialog path, whether or not pwMode was set, with the
                    // path the user chose.
                    System.Diagnostics.Process.Start(filespec);
                }
            }
            catch (Exception ex)
            {
                // Shows only the exception's Message. The document is then disposed if it was
                // created, so the file is no longer held open.
                MessageBox.Show("The Septic report failed." + Environment.NewLine + ex.Message, "Report Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (document != null) document.Dispose();
            }
        }
    }

}
