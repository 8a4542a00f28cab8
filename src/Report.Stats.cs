/*
 * Builds a one-sheet Excel workbook that lists a project's properties, then either uploads it
 * through PW or opens it locally. GenerateStats picks an output path, reads the project and its
 * properties from MainWindow.db, and writes the workbook with the Open XML SDK. The workbook holds
 * a stylesheet whose formats are referenced by position, a title row, a project header block, a
 * column header row and one row per property. Every text value goes through
 * InsertSharedStringItem, and the number it returns becomes the cell's shared-string index. Once
 * the document is closed, the file is either passed to PW and then deleted, or opened with the
 * shell.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SurveyStats
{
	public static partial class Report
	{
		/// <summary>
		/// The export target depends on pwMode and the UsePW setting together. Only when both are
		/// true does the workbook go to a temp file and then to PW; in every other case the user
		/// picks a path and the file is opened afterwards.
		/// </summary>
		public static void GenerateStats( string pi, bool pwMode )
		{
			// Any exception, from the database, the date parse, file access or the upload, ends
			// the export with a message, and a document already created is released.
			SpreadsheetDocument document = null;
			try
			{
				string filespec = String.Empty;

				// The same pwMode && UsePW test is repeated after the document is closed, so both
				// branches must stay in step: a temp file here means the upload-and-delete branch
				// later.
				if ( pwMode && Properties.Settings.Default.UsePW )
				{
					// No dialog is shown in this mode. The file lands in the user's temp folder
					// under the same "PS_<pi>.xlsx" name that is later passed to the upload call.
					filespec = System.IO.Path.GetTempPath() + "PS_" + pi + ".xlsx";
				}
				else
				{
					SaveFileDialog sfd = new SaveFileDialog();
					sfd.Filter = "Excel Document(*.xlsx)|*.xlsx";
					sfd.DefaultExt = ".xlsx";
					sfd.FileName = "PS_" + pi + ".xlsx";
					// Cancelling the dialog returns before anything is read or created, so no file
					// is written and no message is shown.
					if ( sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK )
					{
						return;
					}
					filespec = sfd.FileName;
				}

				// Both database reads happen before SpreadsheetDocument.Create. If either throws,
				// the catch runs with document still null and no workbook has been started.
				Project proj = MainWindow.db.GetProject( pi );
				System.Collections.Generic.List<Property> lstProps = MainWindow.db.GetProperties( pi, null );
				document = SpreadsheetDocument.Create( filespec, SpreadsheetDocumentType.Workbook );
				WorkbookPart workbookPart = document.AddWorkbookPart();
				workbookPart.Workbook = new Workbook();
				Workbook workbook = workbookPart.Workbook;
				// document.WorkbookPart is the same part as workbookPart just added, so the shared
				// string table is attached to this workbook.
				SharedStringTablePart sstPart = document.WorkbookPart.AddNewPart<SharedStringTablePart>();
				sstPart.SharedStringTable = new SharedStringTable();
				SharedStringTable sst = sstPart.SharedStringTable;
				WorkbookStylesPart wbsp = workbookPart.AddNewPart<WorkbookStylesPart>();
				wbsp.Stylesheet = new Stylesheet();
				Stylesheet ss = wbsp.Stylesheet;
				// Fonts, borders and cell formats are addressed by their position in these lists,
				// starting at 0. The order of the Append calls therefore fixes every FontId,
				// BorderId and StyleIndex used below, and reordering them changes the look of
				// every cell.
				ss.Fonts = new Fonts();
				DocumentFormat.OpenXml.Spreadsheet.Font fontN = new DocumentFormat.OpenXml.Spreadsheet.Font();
				fontN.FontSize = new FontSize() { Val = 10 };
				fontN.FontName = new FontName() { Val = "Arial" };
				ss.Fonts.Append( fontN );
				// Font 1: 24-point bold Arial, used only by the title format.
				fontN = new DocumentFormat.OpenXml.Spreadsheet.Font();
				fontN.FontSize = new FontSize() { Val = 24 };
				fontN.FontName = new FontName() { Val = "Arial" };
				fontN.Bold = new Bold();
				ss.Fonts.Append( fontN );
				// Font 2: 10-point bold Arial, used by the row 2 header labels.
				fontN = new DocumentFormat.OpenXml.Spreadsheet.Font();
				fontN.FontSize = new FontSize() { Val = 10 };
				fontN.FontName = new FontName() { Val = "Arial" };
				fontN.Bold = new Bold();
				ss.Fonts.Append( fontN );
				// Font 3: 8-point bold Arial, used by the column headers in row 5.
				fontN = new DocumentFormat.OpenXml.Spreadsheet.Font();
				fontN.FontSize = new FontSize() { Val = 8 };
				fontN.FontName = new FontName() { Val = "Arial" };
				fontN.Bold = new Bold();
				ss.Fonts.Append( fontN );
				ss.Borders = new Borders();
				// Border 0 is empty (no lines). Border 1 below draws thin lines on all four sides
				// and is used by the title and header formats.
				ss.Borders.Append( new DocumentFormat.OpenXml.Spreadsheet.Border() );

				Border border = new Border();
				border.TopBorder = new TopBorder() { Style = BorderStyleValues.Thin };
				border.LeftBorder = new LeftBorder() { Style = BorderStyleValues.Thin };
				border.RightBorder = new RightBorder() { Style = BorderStyleValues.Thin };
				border.BottomBorder = new BottomBorder() { Style = BorderStyleValues.Thin };
				ss.Borders.Append( border );
				ss.Fills = new Fills();
				ss.Fills.Append( new Fill() );

				ss.CellFormats = new CellFormats();
				// Format 0 is the default. Cells created without a StyleIndex, such as A3 and C3,
				// use it.
				ss.CellFormats.Append( new CellFormat() { FillId = 0, FontId = 0, BorderId = 0 } );
				// Format 1: large bold centred title with a thin border, applied to every cell of
				// row 1.
				CellFormat cfTopTitle = new CellFormat();
				cfTopTitle.FontId = 1;
				cfTopTitle.Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center };
				cfTopTitle.BorderId = 1;
				ss.CellFormats.Append( cfTopTitle );
				// Format 2: bold centred header label with a thin border, applied to all of row 2.
				CellFormat cfHead = new CellFormat();
				cfHead.FontId = 2;
				cfHead.Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center };
				cfHead.BorderId = 1;
				ss.CellFormats.Append( cfHead );
				CellFormat cfDate = new CellFormat();
				// Format 3 uses the spreadsheet's built-in short date number format, 14, so the
				// serial number written into E3 is displayed as a date.
				cfDate.NumberFormatId = 14;
				ss.CellFormats.Append( cfDate );
				// Format 4 only turns on wrapping. Property rows use it so the multi-line owner
				// block in column M shows one part per line.
				CellFormat cfWrapText = new CellFormat();
				cfWrapText.Alignment = new Alignment() { WrapText = true };
				ss.CellFormats.Append( cfWrapText );
				// Format 5: small bold centred wrapped text with a border, used by the row 5
				// column headers whose labels contain line breaks.
				CellFormat cfSmallTitle = new CellFormat();
				cfSmallTitle.FontId = 3;
				cfSmallTitle.Alignment = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, WrapText = true };
				cfSmallTitle.BorderId = 1;
				ss.CellFormats.Append( cfSmallTitle );

				workbook.Sheets = new Sheets();

				// create the worksheet
				WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
				worksheetPart.Worksheet = new Worksheet();
				Worksheet worksheet = worksheetPart.Worksheet;
				Columns columns = new Columns();
				// Min and Max are 1-based column numbers. Columns 1 to 12 (A to L) are narrow, and
				// column 13 (M) is wider for the owner name and address.
				columns.Append( new Column() { Min = 1, Max = 12, Width = 8, CustomWidth = true } );
				columns.Append( new Column() { Min = 13, Max = 13, Width = 23, CustomWidth = true } );
				// The worksheet's children are appended in the order the schema requires: columns,
				// then sheet data, then merge cells, then page setup.
				worksheet.Append( columns );

				// append new sheet and associate with worksheet
				SheetData data = new SheetData();           // Create sheet data
				worksheet.Append( data );                   // Add sheet data to sheet

				// The relationship id from GetIdOfPart links this sheet entry in the workbook to
				// the worksheet part created above.
				Sheet sheet = new Sheet()
				{
					Id = workbookPart.GetIdOfPart( worksheetPart ),
					SheetId = 1,
					Name = "Stats"
				};

				workbook.Sheets.Append( sheet );

				// row
				Row row = new Row() { RowIndex = 1 };
				data.Append( row );

				// cell
				Cell cell = new Cell() { CellReference = "A1", StyleIndex = 1 };
				row.Append( cell );
				int stringId = InsertSharedStringItem( "Property Stats", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "B1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "C1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "D1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "E1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "F1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "G1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "H1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "I1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "J1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "K1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "L1", StyleIndex = 1 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "M1", StyleIndex = 1 };
				row.Append( cell );

				// row
				row = new Row() { RowIndex = 2 };
				data.Append( row );

				// cell
				cell = new Cell() { CellReference = "A2", StyleIndex = 2 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "PI No", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "B2", StyleIndex = 2 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "C2", StyleIndex = 2 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "County", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "D2", StyleIndex = 2 };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "E2", StyleIndex = 2 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Date", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "F2", StyleIndex = 2 };
				row.Append( cell );

				// row
				row = new Row() { RowIndex = 3 };
				data.Append( row );

				// cell
				cell = new Cell() { CellReference = "A3" };
				row.Append( cell );
				// The project number is stored as a shared string, so the spreadsheet treats it as
				// text rather than as a number.
				stringId = InsertSharedStringItem( pi, sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "B3" };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "C3" };
				row.Append( cell );
				stringId = InsertSharedStringItem( proj.County, sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "D3" };
				row.Append( cell );

				// cell
				cell = new Cell() { CellReference = "E3", StyleIndex = 3 };
				row.Append( cell );
				// DateTime.Parse reads proj.Date using the current culture and throws on text it
				// cannot parse, which ends the export through the catch below.
				DateTime dte = DateTime.Parse( proj.Date );
				// The spreadsheet stores dates as OLE Automation serial numbers: whole days plus a
				// fraction of a day, so noon adds 0.5. Format 3 then displays that number as a
				// date.
				cell.CellValue = new CellValue( dte.ToOADate().ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.Number );

				// cell
				cell = new Cell() { CellReference = "F3", StyleIndex = 3 };
				row.Append( cell );

				// row
				row = new Row() { RowIndex = 4 };
				data.Append( row );

				// row
				row = new Row() { RowIndex = 5 };
				data.Append( row );

				// cell
				cell = new Cell() { CellReference = "A5", StyleIndex = 5 };
				row.Append( cell );
				// The embedded newline, combined with the wrapping in format 5, splits the label
				// over two lines inside the 8-wide column.
				stringId = InsertSharedStringItem( "Land" + System.Environment.NewLine + "District", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "B5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Land" + System.Environment.NewLine + "Section", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "C5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Land" + System.Environment.NewLine + "Lot #", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "D5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Tax" + System.Environment.NewLine + "Map #", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "E5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Block" + System.Environment.NewLine + "Number", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "F5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Parcel" + System.Environment.NewLine + "Number", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "G5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Area/" + System.Environment.NewLine + "Acres", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "H5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Deed Book", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "I5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Deed Page", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "J5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Plat Book", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "K5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Plat Page", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "L5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Chain" + System.Environment.NewLine + "Number", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// cell
				cell = new Cell() { CellReference = "M5", StyleIndex = 5 };
				row.Append( cell );
				stringId = InsertSharedStringItem( "Owner Name" + System.Environment.NewLine + "and Address", sst );
				cell.CellValue = new CellValue( stringId.ToString() );
				cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

				// Property rows start at 6 because rows 1 to 5 hold the title, header labels,
				// project values, spacer and column headers. With an empty list only those five
				// rows are written.
				int iRow = 6;
				foreach ( Property prop in lstProps )
				{
					// row
					row = new Row() { RowIndex = (uint) iRow };
					data.Append( row );

					// cell
					cell = new Cell() { CellReference = "A" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.District, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "B" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.Section, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "C" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.Lot, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "D" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.Map, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "E" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.Block, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "F" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.Parcel, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "G" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.Area, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "H" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.DeedBook, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "I" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.DeedPage, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "J" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.PlatBook, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "K" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.PlatPage, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "L" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					stringId = InsertSharedStringItem( prop.Chain, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// cell
					cell = new Cell() { CellReference = "M" + iRow.ToString(), StyleIndex = 4 };
					row.Append( cell );
					// The owner cell joins name, address and city on separate lines and ends with
					// "State, Zip". For example, state "WV" and zip "26501" give a last line of
					// "WV, 26501".
					stringId = InsertSharedStringItem( prop.Name + System.Environment.NewLine + prop.Address + System.Environment.NewLine + prop.City + System.Environment.NewLine + prop.State + ", " + prop.Zip, sst );
					cell.CellValue = new CellValue( stringId.ToString() );
					cell.DataType = new EnumValue<CellValues>( CellValues.SharedString );

					// Each property advances exactly one row, so the next property's row index and
					// cell references move down together.
					iRow++;
				}

				// Each merge range matches a cell written with a value followed by styled empty
				// cells: the title spans A1:M1, and each header label and its value spans two
				// columns.
				MergeCells mergeCells = new MergeCells();
				mergeCells.Append( new MergeCell() { Reference = new StringValue( "A1:M1" ) } );
				mergeCells.Append( new MergeCell() { Reference = new StringValue( "A2:B2" ) } );
				mergeCells.Append( new MergeCell() { Reference = new StringValue( "C2:D2" ) } );
				mergeCells.Append( new MergeCell() { Reference = new StringValue( "E2:F2" ) } );
				mergeCells.Append( new MergeCell() { Reference = new StringValue( "A3:B3" ) } );
				mergeCells.Append( new MergeCell() { Reference = new StringValue( "C3:D3" ) } );
				mergeCells.Append( new MergeCell() { Reference = new StringValue( "E3:F3" ) } );

				worksheet.Append( mergeCells );

				// Landscape layout fits the thirteen columns across the page. PageSetup is
				// appended after MergeCells to keep the schema order.
				worksheet.Append( new PageSetup() { Orientation = OrientationValues.Landscape } );

				// Saving the workbook part and then closing the document writes the package to
				// disk and releases the file. Both the upload and Process.Start need the finished
				// file.
				workbookPart.Workbook.Save();
				document.Close();

				if ( pwMode && Properties.Settings.Default.UsePW )
				{
					// The name returned here is passed as-is to SaveSurveyStatsDoc along with the
					// local path and the file name.
					string name = PW.SelectProject();

					Program.Log( ">>> FILESPEC = " + filespec );

					// Both ids start at -1 and are set through the ref parameters of
					// SaveSurveyStatsDoc. OpenSurveyStatsDoc receives them only when the save
					// reports success.
					long fid = -1;
					long vid = -1;
					bool success = PW.SaveSurveyStatsDoc( filespec, name, "PS_" + pi + ".xlsx", ref fid, ref vid );

					// The temp file is deleted right after the save attempt, whether or not it
					// succeeded, so no local copy is kept in this mode.
					File.Delete( filespec );

					if ( success )
					{
						PW.OpenSurveyStatsDoc( fid, vid );
					}
				}
				else
				{
					// Passing a document path to Process.Start lets the shell open it with
					// whatever program is registered for .xlsx files.
					Process.Start( filespec );
				}
			}
			catch ( Exception ex )
			{
				// Only the exception's message is shown to the user, after a fixed first line. The
				// export then ends with no retry.
				MessageBox.Show( "The Stats report failed." + Environment.NewLine + ex.Message, "Report Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
				if ( document != null ) document.Dispose();
			}
		}
	}
}
