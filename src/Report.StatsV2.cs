/*
 * Builds a one-sheet Excel workbook listing the property records of one project, then either opens
 * it on this machine or passes it to the PW calls. GenerateStatsV2 first picks the output path: a
 * temp file when pwMode and the UsePW setting are both on, otherwise a save dialog. It then reads
 * the project and its properties from MainWindow.db and creates the workbook, shared string table
 * and stylesheet before it writes any cells. Cells point to styles by their position in the
 * stylesheet lists and to text by the index InsertSharedStringItem returns, so those lists are
 * filled first and in a fixed order. The document is saved and closed before the file is handed
 * on, because the next steps either open the file or delete it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Diagnostics;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SurveyStats
{
    public static partial class Report
    {
        /// <summary>
        /// Takes the project key pi, which is used both to query the data and to name the file, and
        /// pwMode, which only matters when the UsePW setting is also true.
        /// </summary>
        public static void GenerateStatsV2(string pi, bool pwMode)
        {
            // A failure anywhere ends the report with a message and releases the document.
            SpreadsheetDocument spreadsheetDocument = null;
            try
            {
                string filespec = string.Empty;
                // Both flags must be true for the temp-file route, and the same test is repeated
                // after saving to choose how the file is handed off. For example, pi "123" gives
                // the temp path followed by "PS_123.xlsx", since GetTempPath ends with a directory
                // separator.
                if (pwMode && Properties.Settings.Default.UsePW)
                {
                    filespec = Path.GetTempPath() + "PS_" + pi + ".xlsx";
                } else
                {
                    // get output file  
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = "Excel Document(*.xlsx)|*.xlsx";
                    dlg.DefaultExt = ".xlsx";
                    dlg.FileName = "PS_" + pi + ".xlsx";
                    Nullable<bool> result = dlg.ShowDialog();
                    // ShowDialog returns a nullable bool, and a cancelled or closed dialog counts
                    // as not true, so the method leaves before any data is read or any file is
                    // created.
                    if (result != true) return;
                    filespec = dlg.FileName;
                }

                // get the project and properties
                Project proj = MainWindow.db.GetProject(pi);
                // The order of this list is the order of the data rows written from row 6 down.
                List<Property> properties = MainWindow.db.GetProperties(pi, null);

                // create the worksheet
                spreadsheetDocument = SpreadsheetDocument.Create(filespec, SpreadsheetDocumentType.Workbook);
                // The workbook part is the root that the shared strings, styles and worksheet
                // parts below are attached to.
                WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                Workbook workbook = workbookPart.Workbook;

                // create shared strings
                SharedStringTablePart shareStringPart = spreadsheetDocument.WorkbookPart.AddNewPart<SharedStringTablePart>();
                shareStringPart.SharedStringTable = new SharedStringTable();
                SharedStringTable sharedStrings = shareStringPart.SharedStringTable;

                // create style settings
                WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = new Stylesheet();
                Stylesheet stylesheet = stylesPart.Stylesheet;

                // create merges
                MergeCells merges = new MergeCells();

                // fonts array 
                stylesheet.Fonts = new Fonts();

                // Fonts are referenced by position through FontId, so this append order fixes the
                // ids: 0 normal 10pt, 1 bold 24pt title, 2 bold 10pt label, 3 bold 8pt column
                // header.
                Font fontNormal = new Font();
                fontNormal.FontSize = new FontSize() { Val = 10 };
                fontNormal.FontName = new FontName() { Val = "Arial" };
                stylesheet.Fonts.Append(fontNormal);

                Font fontTitleLarge = new Font();
                fontTitleLarge.FontSize = new FontSize() { Val = 24 };
                fontTitleLarge.FontName = new FontName() { Val = "Arial" };
                fontTitleLarge.Bold = new Bold();
                stylesheet.Fonts.Append(fontTitleLarge);

                Font fontLabel = new Font();
                fontLabel.FontSize = new FontSize() { Val = 10 };
                fontLabel.FontName = new FontName() { Val = "Arial" };
                fontLabel.Bold = new Bold();
                stylesheet.Fonts.Append(fontLabel);

                Font fontColumnHeader = new Font();
                fontColumnHeader.FontSize = new FontSize() { Val = 8 };
                fontColumnHeader.FontName = new FontName() { Val = "Arial" };
                fontColumnHeader.Bold = new Bold();
                stylesheet.Fonts.Append(fontColumnHeader);

                // border array
                stylesheet.Borders = new Borders();

                // The empty first border is index 0, which plain cells fall back to. The boxed
                // border must therefore come second to match BorderId 1 in the header formats.
                stylesheet.Borders.Append(new Border());        //index 0 - default

                Border borderBox = new Border();                 
                borderBox.TopBorder = new TopBorder() { Style = BorderStyleValues.Thin };    //index 1 - for boxed cells
                borderBox.LeftBorder = new LeftBorder() { Style = BorderStyleValues.Thin };
                borderBox.RightBorder = new RightBorder() { Style = BorderStyleValues.Thin };
                borderBox.BottomBorder = new BottomBorder() { Style = BorderStyleValues.Thin };
                stylesheet.Borders.Append(borderBox);

                Border borderBottom = new Border();
                borderBottom.BottomBorder = new BottomBorder() { Style = BorderStyleValues.Thin };  //Index 2 - bordered bottom
                stylesheet.Borders.Append(borderBottom);

                // fills array
                stylesheet.Fills = new Fills();
                stylesheet.Fills.Append(new Fill());            // index 0 - default

                // cell formats array
                stylesheet.CellFormats = new CellFormats();

                // The StyleIndex values used on cells below are positions in this CellFormats
                // list, so inserting a format ahead of another would shift every later index and
                // restyle the sheet.
                CellFormat cellFormatDefault = new CellFormat() { FillId = 0, FontId = 0, BorderId = 0 };  //index 0
                stylesheet.CellFormats.Append(cellFormatDefault);

                // The title format uses the large bold font inside a thin box. It is applied to
                // every cell of row 1 so that the box is drawn around the whole merged title span.
                CellFormat cellFormatTitle = new CellFormat() { FontId = 1 };           //index 1
                cellFormatTitle.Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, WrapText = true };
                cellFormatTitle.BorderId = 1;
                stylesheet.CellFormats.Append(cellFormatTitle);

                CellFormat cellFormatLabel = new CellFormat() { FontId = 2 };          //index 2
                cellFormatLabel.Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, WrapText = true };
                cellFormatLabel.BorderId = 1;
                stylesheet.CellFormats.Append(cellFormatLabel);

                // Used only for the project date in C3, whose value is stored as a serial number
                // rather than text.
                CellFormat cellFormatDate = new CellFormat();  //index 3
                cellFormatDate.Alignment = new Alignment() { WrapText = true };
                cellFormatDate.NumberFormatId = 14; // built-in format ID - native MM/DD/YYYY
                stylesheet.CellFormats.Append(cellFormatDate);

                // Column headers get their own small bold font so that the two-line labels in row
                // 5 fit the 14-wide columns.
                CellFormat cellFormatColumnHeader = new CellFormat() { FontId = 3 };          //index 4
                cellFormatColumnHeader.Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, WrapText = true };
                cellFormatColumnHeader.BorderId = 1;
                stylesheet.CellFormats.Append(cellFormatColumnHeader);

                // The data format draws only a bottom rule, which separates one property's row
                // from the next.
                CellFormat cellFormatDataRow = new CellFormat();  //index 5
                cellFormatDataRow.Alignment = new Alignment() { WrapText = true };
                cellFormatDataRow.BorderId = 2;
                stylesheet.CellFormats.Append(cellFormatDataRow);

                workbook.Sheets = new Sheets();

                // No WorksheetParts by default, so add one!
                WorksheetPart newWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                newWorksheetPart.Worksheet = new Worksheet();
                Worksheet worksheet = newWorksheetPart.Worksheet;
                // add cell widths
                Columns columns = new Columns();
                // Columns A to G share width 14, and column H is wider at 24 because it holds the
                // three-line owner address.
                columns.Append(new Column() { Min = 1, Max = 7, Width = 14, CustomWidth = true });
                columns.Append(new Column() { Min = 8, Max = 8, Width = 24, CustomWidth = true });
                // Columns is appended before SheetData because the worksheet schema requires cols
                // to come before sheetData. The merges and page setup appended later must also
                // follow in that order, or the file may be reported as damaged when opened.
                worksheet.Append(columns);
                // add sheetdata
                SheetData sheetData = new SheetData();
                worksheet.Append(sheetData);
                // create sheet
                Sheet sheet = new Sheet() { Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(newWorksheetPart), SheetId = 1, Name = "Stats" };
                // This returns the same Sheets element assigned to workbook.Sheets above.
                Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                sheets.Append(sheet);

                Row row1 = new Row() { RowIndex = 1 };
                sheetData.Append(row1);
                // Only A1 carries the title text. B1 to H1 are created empty with the same style
                // so that the A1:H1 merge below shows one boxed, centred title across all eight
                // columns.
                Cell cellAs = new Cell() { CellReference = "A1", StyleIndex = 1 };
                row1.Append(cellAs);
                int idx = InsertSharedStringItem("Property Stats", sharedStrings);
                // A shared-string cell stores the index returned by InsertSharedStringItem as its
                // value. The SharedString data type makes the spreadsheet look that index up in
                // the table instead of showing the number.
                cellAs.CellValue = new CellValue(idx.ToString());
                cellAs.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellBs = new Cell() { CellReference = "B1", StyleIndex = 1 };
                row1.Append(cellBs);
                Cell cellCs = new Cell() { CellReference = "C1", StyleIndex = 1 };
                row1.Append(cellCs);
                Cell cellDs = new Cell() { CellReference = "D1", StyleIndex = 1 };
                row1.Append(cellDs);
                Cell cellEs = new Cell() { CellReference = "E1", StyleIndex = 1 };
                row1.Append(cellEs);
                Cell cellFs = new Cell() { CellReference = "F1", StyleIndex = 1 };
                row1.Append(cellFs);
                Cell cellGs = new Cell() { CellReference = "G1", StyleIndex = 1 };
                row1.Append(cellGs);
                Cell cellHs = new Cell() { CellReference = "H1", StyleIndex = 1 };
                row1.Append(cellHs);
                merges.Append(new MergeCell() { Reference = new StringValue("A1:H1") });

                Row row2 = new Row() { RowIndex = 2 };
                sheetData.Append(row2);
                // Row 2 holds the bold boxed labels for the project fields in row 3, covering
                // columns A to C only.
                Cell cellA2 = new Cell() { CellReference = "A2", StyleIndex = 2 };
                row2.Append(cellA2);
                idx = InsertSharedStringItem("PI No", sharedStrings);
                cellA2.CellValue = new CellValue(idx.ToString());
                cellA2.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellB2 = new Cell() { CellReference = "B2", StyleIndex = 2 };
                row2.Append(cellB2);
                idx = InsertSharedStringItem("County", sharedStrings);
                cellB2.CellValue = new CellValue(idx.ToString());
                cellB2.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellC2 = new Cell() { CellReference = "C2", StyleIndex = 2 };
                row2.Append(cellC2);
                idx = InsertSharedStringItem("Date", sharedStrings);
                cellC2.CellValue = new CellValue(idx.ToString());
                cellC2.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                Row row3 = new Row() { RowIndex = 3 };
                sheetData.Append(row3);
                Cell cellA3 = new Cell() { CellReference = "A3" };
                row3.Append(cellA3);
                idx = InsertSharedStringItem(pi, sharedStrings);
                cellA3.CellValue = new CellValue(idx.ToString());
                cellA3.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellB3 = new Cell() { CellReference = "B3" };
                row3.Append(cellB3);
                // County and the pi key are written as shared strings, so they show exactly as
                // given and are not read as numbers.
                idx = InsertSharedStringItem(proj.County, sharedStrings);
                cellB3.CellValue = new CellValue(idx.ToString());
                cellB3.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellC3 = new Cell() { CellReference = "C3", StyleIndex = 3 };
                row3.Append(cellC3);
                // The date text is parsed into a DateTime so that it can be stored as a number and
                // shown through format 14.
                DateTime dt = DateTime.Parse(proj.Date);
                // ToOADate turns the date into a day count of the kind spreadsheets use for dates.
                // For example, 1 January 2000 becomes 36526, and style 3 shows that number as a
                // date.
                cellC3.CellValue = new CellValue(dt.ToOADate().ToString());
                cellC3.DataType = new EnumValue<CellValues>(CellValues.Number);
                // Row 4 is added with no cells so that a blank line separates the project block
                // from the column headers.
                Row row4 = new Row() { RowIndex = 4 };
                sheetData.Append(row4);                
                Row row5 = new Row() { RowIndex = 5 };
                sheetData.Append(row5);

                Cell cellAd = new Cell() { CellReference = "A5", StyleIndex = 4 };
                row5.Append(cellAd);
                // Each header pairs two field names on two lines, matching the two values stacked
                // in the data cell under it. The header only shows as two lines because the column
                // header format sets WrapText.
                idx = InsertSharedStringItem("Land District" + Environment.NewLine + "Land Section", sharedStrings);
                cellAd.CellValue = new CellValue(idx.ToString());
                cellAd.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellBd = new Cell() { CellReference = "B5", StyleIndex = 4 };
                row5.Append(cellBd);
                idx = InsertSharedStringItem("Land Lot #" + Environment.NewLine + "Tax Map #", sharedStrings);
                cellBd.CellValue = new CellValue(idx.ToString());
                cellBd.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellCd = new Cell() { CellReference = "C5", StyleIndex = 4 };
                row5.Append(cellCd);
                idx = InsertSharedStringItem("Block #" + Environment.NewLine + "Parcel #", sharedStrings);
                cellCd.CellValue = new CellValue(idx.ToString());
                cellCd.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellDd = new Cell() { CellReference = "D5", StyleIndex = 4 };
                row5.Append(cellDd);
                idx = InsertSharedStringItem("Area/Acres" + Environment.NewLine + "Chain #", sharedStrings);
                cellDd.CellValue = new CellValue(idx.ToString());
                cellDd.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellEd = new Cell() { CellReference = "E5", StyleIndex = 4 };
                row5.Append(cellEd);
                idx = InsertSharedStringItem("Deed Book" + Environment.NewLine + "Deed Page", sharedStrings);
                cellEd.CellValue = new CellValue(idx.ToString());
                cellEd.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellFd = new Cell() { CellReference = "F5", StyleIndex = 4 };
                row5.Append(cellFd);
                idx = InsertSharedStringItem("Plat Book" + Environment.NewLine + "Plat Page", sharedStrings);
                cellFd.CellValue = new CellValue(idx.ToString());
                cellFd.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellGd = new Cell() { CellReference = "G5", StyleIndex = 4 };
                row5.Append(cellGd);
                idx = InsertSharedStringItem("Owner Name" + Environment.NewLine + "Care Name", sharedStrings);
                cellGd.CellValue = new CellValue(idx.ToString());
                cellGd.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                Cell cellHd = new Cell() { CellReference = "H5", StyleIndex = 4 };
                row5.Append(cellHd);
                idx = InsertSharedStringItem("Owner Address", sharedStrings);
                cellHd.CellValue = new CellValue(idx.ToString());
                cellHd.DataType = new EnumValue<CellValues>(CellValues.SharedString);

                // insert the property data into the new worksheet
                int rowIdx = 6;
                foreach (Property prop in properties)
                {
                    // create a row
                    Row rdata = new Row() { RowIndex = (uint)rowIdx };
                    sheetData.Append(rdata);
                    Cell cellAp = new Cell() { CellReference = "A" + rowIdx.ToString(), StyleIndex = 5 };
                    rdata.Append(cellAp);
                    // Two line breaks put a blank line between the paired values, so District sits
                    // on top, then an empty line, then Section, inside one wrapped cell.
                    idx = InsertSharedStringItem(prop.District + Environment.NewLine + Environment.NewLine + prop.Section, sharedStrings);
                    cellAp.CellValue = new CellValue(idx.ToString());
                    cellAp.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    Cell cellBp = new Cell() { CellReference = "B" + rowIdx.ToString(), StyleIndex = 5 };
                    rdata.Append(cellBp);
                    idx = InsertSharedStringItem(prop.Lot + Environment.NewLine + Environment.NewLine + prop.Map, sharedStrings);
                    cellBp.CellValue = new CellValue(idx.ToString());
                    cellBp.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    Cell cellCp = new Cell() { CellReference = "C" + rowIdx.ToString(), StyleIndex = 5 };
                    rdata.Append(cellCp);
                    idx = InsertSharedStringItem(prop.Block + Environment.NewLine + Environment.NewLine + prop.Parcel, sharedStrings);
                    cellCp.CellValue = new CellValue(idx.ToString());
                    cellCp.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    Cell cellDp = new Cell() { CellReference = "D" + rowIdx.ToString(), StyleIndex = 5 };
                    rdata.Append(cellDp);
                    idx = InsertSharedStringItem(prop.Area + Environment.NewLine + Environment.NewLine + prop.Chain, sharedStrings);
                    cellDp.CellValue = new CellValue(idx.ToString());
                    cellDp.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    Cell cellEp = new Cell() { CellReference = "E" + rowIdx.ToString(), StyleIndex = 5 };
                    rdata.Append(cellEp);
                    idx = InsertSharedStringItem(prop.DeedBook + Environment.NewLine + Environment.NewLine + prop.DeedPage, sharedStrings);
                    cellEp.CellValue = new CellValue(idx.ToString());
                    cellEp.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    Cell cellFp = new Cell() { CellReference = "F" + rowIdx.ToString(), StyleIndex = 5 };
                    rdata.Append(cellFp);
                    idx = InsertSharedStringItem(prop.PlatBook + Environment.NewLine + Environment.NewLine + prop.PlatPage, sharedStrings);
                    cellFp.CellValue = new CellValue(idx.ToString());
                    cellFp.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    Cell cellGp = new Cell() { CellReference = "G" + rowIdx.ToString(), StyleIndex = 5 };
                    rdata.Append(cellGp);
                    idx = InsertSharedStringItem(prop.Name + Environment.NewLine + Environment.NewLine + prop.Care, sharedStrings);
                    cellGp.CellValue = new CellValue(idx.ToString());
                    cellGp.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    Cell cellHp = new Cell() { CellReference = "H" + rowIdx.ToString(), StyleIndex = 5 };
                    rdata.Append(cellHp);
                    // The address uses single line breaks, giving three lines: street, city, and
                    // state joined to the zip by a comma and space.
                    string fulladdress = prop.Address + Environment.NewLine + prop.City + Environment.NewLine + prop.State + ", " + prop.Zip;
                    idx = InsertSharedStringItem(fulladdress, sharedStrings);
                    cellHp.CellValue = new CellValue(idx.ToString());
                    cellHp.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                    
                    // rowIdx advances only after all eight cells are added, so every property gets
                    // exactly one row.
                    rowIdx++;
                }

                // The merge list is appended after SheetData, as the worksheet schema orders
                // mergeCells after sheetData. It holds only the A1:H1 title merge.
                worksheet.Append(merges);


                // Set page properties
                worksheet.Append(new PageSetup { Orientation = OrientationValues.Landscape });

                // save workbook
                workbookPart.Workbook.Save();

                // Closing releases the file so it can be opened or deleted by the hand-off below.
                // The same file cannot be used by those steps while the document still holds it.
                spreadsheetDocument.Close();

                if (pwMode && Properties.Settings.Default.UsePW)
                {
                    // handle PW Report
                    string subpath = PW.SelectProject();
                    Program.Log(">>> FILESPEC = " + filespec);
                    long saveid = -1;
                    long docsversion = -1;
                    // saveid and docsversion start at -1 and are filled through ref by this call.
                    // They are passed to PW.OpenSurveyStatsDoc only when the call returns true.
                    bool pwok = PW.SaveSurveyStatsDoc(filespec, subpath, "PS_" + pi + ".xlsx", ref saveid, ref docsversion);
                    // The temp file is removed right after the call, whether or not the call
                    // succeeded, so a failed hand-off leaves no local copy.
                    File.Delete(filespec);

                    if (!pwok) return;
                    PW.OpenSurveyStatsDoc(saveid, docsversion);
                } 
                else
                {
                    // The path is passed to the shell, which opens the file in whatever program is
                    // registered for .xlsx.
                    Process.Start(filespec);  
                }

            }
            catch (Exception ex)
            {
                // Any exception from the dialog, the data calls, building the sheet or the
                // hand-off ends up here and is shown with its own message text.
                MessageBox.Show("The Stats V2 report failed." + Environment.NewLine + ex.Message, "Report Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                // The document is null only if the failure happened before
                // SpreadsheetDocument.Create ran, for example while reading the project or
                // properties.
                if (spreadsheetDocument != null) spreadsheetDocument.Dispose();
            }
        }
    }
}
