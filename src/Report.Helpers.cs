/*
 * Builds the Open XML parts of spreadsheet form checkboxes and adds strings to a workbook's shared
 * string table. AddCheckBox records each checkbox in three linked places: a control entry in the
 * worksheet's controls list tied to a new ControlPropertiesPart by a shared relationship id, a
 * shape in the drawings part with the same numeric id, and VML markup for that same id appended to
 * a StringBuilder the caller supplies. InsertSharedStringItem finds or appends a string and
 * returns its zero-based index in the table. Both methods catch every exception silently, and the
 * second then returns -1.
 */
using System;
using System.Text;
using System.Windows;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using CDraw = System.Drawing;
using Drawing = DocumentFormat.OpenXml.Drawing;
using W = DocumentFormat.OpenXml.Office2010.Word;
using WinF = System.Windows.Forms;

namespace SurveyStats
{
    public static partial class Report
    {

        /// <summary>
        /// The id ties together the control, the drawing shape and the VML shape. i is the
        /// one-based row. offset picks one of three vertical slots in that row: 0 and 1 get their
        /// own slots, and any other value takes the third.
        /// </summary>
        private static void AddCheckBox(Controls controls, int id, int i, StringBuilder vdpSB, DrawingsPart dp, WorksheetPart wsp, int offset)
        {
            try
            {
                AlternateContent altStoreItems;
                AlternateContentChoice AltChoice;

                Control control1;
                ObjectAnchor CtlAnchor;

                ControlPropertiesPart controlPropertiesPart1;

                Drawing.Spreadsheet.TwoCellAnchor TwoCell;

                Drawing.Spreadsheet.Shape shape1;
                Drawing.Spreadsheet.NonVisualDrawingProperties shape1NVDP;
                Drawing.Transform2D shpTrans2D;
                Drawing.Offset offset2;
                Drawing.Extents extents1;
                Drawing.PresetGeometry preGeom;
                Drawing.Outline outline1;

                // The control sits in an AlternateContent choice that requires x14, so only
                // readers that understand that prefix use it. The mc namespace is declared on the
                // element itself.
                altStoreItems = new AlternateContent();
                altStoreItems.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");

                controls.Append(altStoreItems);
                AltChoice = new AlternateContentChoice();
                AltChoice.Requires = "x14";

                altStoreItems.Append(AltChoice);
                control1 = new Control();
                control1.ShapeId = (UInt32)id;
                // The relationship id and the name both come from 3*i+offset, so i=4 and offset=2
                // give "rId14" and "CB14". This id must match the one passed to AddNewPart below
                // so that the control resolves to its properties part. With offsets 0 to 2, each
                // (i, offset) pair yields a different number.
                control1.Id = "rId" + (3 * i + offset).ToString();
                control1.Name = "CB" + (3 * i + offset).ToString();
                AltChoice.Append(control1);
                control1.ControlProperties = new ControlProperties();
                control1.ControlProperties.DefaultSize = false;
                control1.ControlProperties.AutoFill = false;
                control1.ControlProperties.AutoLine = false;
                control1.ControlProperties.AutoPict = false;
                CtlAnchor = new ObjectAnchor();
                CtlAnchor.MoveWithCells = true;
                control1.ControlProperties.Append(CtlAnchor);
                CtlAnchor.FromMarker = new FromMarker();
                // Marker columns are zero-based, so "4" is the fifth column. The offsets are in
                // EMUs, which makes the box span from 1,250,000 to 1,450,000, 200,000 EMUs wide.
                CtlAnchor.FromMarker.ColumnId = new Drawing.Spreadsheet.ColumnId("4");
                CtlAnchor.FromMarker.ColumnOffset = new Drawing.Spreadsheet.ColumnOffset("1250000");
                // Marker rows are zero-based while i is one-based, so i=5 anchors to RowId 4. The
                // from and to markers share the same row, so the box never crosses a row boundary.
                CtlAnchor.FromMarker.RowId = new Drawing.Spreadsheet.RowId((i - 1).ToString());
                // The vertical slot comes from offset. Offset 0 spans 15000 to 195000 EMUs from
                // the row top, offset 1 spans 190000 to 390000, and any other value spans 390000
                // to 590000.
                if (offset == 0) { CtlAnchor.FromMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("15000"); }
                else if (offset == 1) { CtlAnchor.FromMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("190000"); }
                else { CtlAnchor.FromMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("390000"); }
                CtlAnchor.ToMarker = new ToMarker();
                CtlAnchor.ToMarker.ColumnId = new Drawing.Spreadsheet.ColumnId("4");
                CtlAnchor.ToMarker.ColumnOffset = new Drawing.Spreadsheet.ColumnOffset("1450000");
                CtlAnchor.ToMarker.RowId = new Drawing.Spreadsheet.RowId((i - 1).ToString());
                if (offset == 0) { CtlAnchor.ToMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("195000"); }
                else if (offset == 1) { CtlAnchor.ToMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("390000"); }
                else { CtlAnchor.ToMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("590000"); }
                // This is the relationship id already set on control1.Id, which links the control
                // entry to this part.
                controlPropertiesPart1 = wsp.AddNewPart<ControlPropertiesPart>("rId" + (3 * i + offset).ToString());

                controlPropertiesPart1.FormControlProperties = new DocumentFormat.OpenXml.Office2010.Excel.FormControlProperties();
                // The properties part marks the object as a checkbox, which matches the ObjectType
                // written into the VML below.
                controlPropertiesPart1.FormControlProperties.ObjectType = DocumentFormat.OpenXml.Office2010.Excel.ObjectTypeValues.CheckBox;
                controlPropertiesPart1.FormControlProperties.LockText = true;
                controlPropertiesPart1.FormControlProperties.NoThreeD = true;

                // A second AlternateContent goes into the drawing. Its choice requires a14, and
                // that namespace is declared on the choice so the prefix resolves.
                altStoreItems = new AlternateContent();
                altStoreItems.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");

                dp.WorksheetDrawing.Append(altStoreItems);
                AltChoice = new AlternateContentChoice();
                AltChoice.Requires = "a14";
                AltChoice.AddNamespaceDeclaration("a14", "http://schemas.microsoft.com/office/drawing/2010/main");

                altStoreItems.Append(AltChoice);
                TwoCell = new Drawing.Spreadsheet.TwoCellAnchor();
                // EditAs OneCell sets how the shape responds when the cells around it are moved or
                // resized.
                TwoCell.EditAs = Drawing.Spreadsheet.EditAsValues.OneCell;
                AltChoice.Append(TwoCell);
                TwoCell.FromMarker = new Drawing.Spreadsheet.FromMarker();
                TwoCell.FromMarker.ColumnId = new Drawing.Spreadsheet.ColumnId("4");
                TwoCell.FromMarker.ColumnOffset = new Drawing.Spreadsheet.ColumnOffset("1250000");
                // These markers repeat the control anchor above value for value. If one set
                // changes, the other must change to match.
                TwoCell.FromMarker.RowId = new Drawing.Spreadsheet.RowId((i - 1).ToString());
                if (offset == 0) { TwoCell.FromMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("15000"); }
                else if (offset == 1) { TwoCell.FromMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("190000"); }
                else { TwoCell.FromMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("390000"); }
                TwoCell.ToMarker = new Drawing.Spreadsheet.ToMarker();
                TwoCell.ToMarker.ColumnId = new Drawing.Spreadsheet.ColumnId("4");
                TwoCell.ToMarker.ColumnOffset = new Drawing.Spreadsheet.ColumnOffset("1450000");
                TwoCell.ToMarker.RowId = new Drawing.Spreadsheet.RowId((i - 1).ToString());
                if (offset == 0) { TwoCell.ToMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("195000"); }
                else if (offset == 1) { TwoCell.ToMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("390000"); }
                else { TwoCell.ToMarker.RowOffset = new Drawing.Spreadsheet.RowOffset("590000"); }

                shape1 = new Drawing.Spreadsheet.Shape();
                shape1.Macro = "";
                shape1.TextLink = "";
                TwoCell.Append(shape1);
                shape1.NonVisualShapeProperties = new Drawing.Spreadsheet.NonVisualShapeProperties();
                shape1NVDP = new Drawing.Spreadsheet.NonVisualDrawingProperties();
                // The shape id and name match control1's ShapeId and Name, which pairs the drawing
                // shape with its control.
                shape1NVDP.Id = (UInt32)id;
                shape1NVDP.Name = "CB" + (3 * i + offset).ToString();
                // The shape draws nothing itself: it is hidden, has zero offset and size, and has
                // no fill and no outline.
                shape1NVDP.Hidden = true;
                shape1.NonVisualShapeProperties.NonVisualDrawingProperties = shape1NVDP;
                shape1.NonVisualShapeProperties.NonVisualShapeDrawingProperties = new Drawing.Spreadsheet.NonVisualShapeDrawingProperties();
                shape1.ShapeProperties = new Drawing.Spreadsheet.ShapeProperties();
                shape1.ShapeProperties.BlackWhiteMode = Drawing.BlackWhiteModeValues.Auto;
                shape1.ShapeProperties.Transform2D = new Drawing.Transform2D();
                shpTrans2D = shape1.ShapeProperties.Transform2D;
                offset2 = new Drawing.Offset();
                offset2.X = 0;
                offset2.Y = 0;
                shpTrans2D.Offset = offset2;
                extents1 = new Drawing.Extents();
                extents1.Cx = 0;
                extents1.Cy = 0;
                shpTrans2D.Extents = extents1;
                preGeom = new Drawing.PresetGeometry();
                preGeom.Preset = Drawing.ShapeTypeValues.Rectangle;
                shape1.ShapeProperties.Append(preGeom);
                preGeom.AdjustValueList = new Drawing.AdjustValueList();
                shape1.ShapeProperties.Append(new Drawing.NoFill());

                outline1 = new Drawing.Outline();
                outline1.Append(new Drawing.NoFill());
                shape1.ShapeProperties.Append(outline1);
                TwoCell.Append(new Drawing.Spreadsheet.ClientData());
                // The fallback is empty, so readers that do not support a14 get nothing from this
                // block.
                altStoreItems.Append(new AlternateContentFallback());

                // The VML shape id is "_x0000_s" followed by id, so id 1025 gives "_x0000_s1025".
                // The Anchor list receives i as its second value, and the other values are fixed.
                // The label text is empty.
                vdpSB.Append("<v:shape id=\"_x0000_s" + id + "\" type=\"#_x0000_t201\" style='position:absolute;\r\n" +
                    "margin-left:9.75pt;margin-top:5.25pt;width:63.75pt;height:16.5pt;z-index:1;\r\n" +
                    "mso-wrap-style:tight' filled=\"f\" fillcolor=\"window [65]\" stroked=\"f\"\r\n" +
                    "strokecolor=\"windowText [64]\" o:insetmode=\"auto\">\r\n" +
                    "<v:path shadowok=\"t\" strokeok=\"t\" fillok=\"t\"/>\r\n" +
                    "<o:lock v:ext=\"edit\" rotation=\"t\"/>\r\n" +
                    "<v:textbox style='mso-direction-alt:auto' o:singleclick=\"f\">\r\n" +
                    "<div style='text-align:left'><font face=\"Segoe UI\" size=\"160\" color=\"auto\"></font></div>\r\n" +
                    "</v:textbox>\r\n" +
                    "<x:ClientData ObjectType=\"Checkbox\">\r\n" +
                    "<x:SizeWithCells/>\r\n" +
                    "<x:Anchor>\r\n" +
                    "0, " + i.ToString() + ", 0, 7, 1, 34, 1, 9</x:Anchor>\r\n" +
                    "<x:AutoFill>False</x:AutoFill>\r\n" +
                    "<x:AutoLine>False</x:AutoLine>\r\n" +
                    "<x:TextVAlign>Center</x:TextVAlign>\r\n" +
                    "<x:NoThreeD/>\r\n" +
                    "</x:ClientData>\r\n" +
                    "</v:shape>");
            }
            catch { }

        }

        /// <summary>
        /// Returns the zero-based position of text among the table's items, adding the text when it
        /// is absent. On an exception it returns -1.
        /// </summary>
        private static int InsertSharedStringItem(string text, SharedStringTable sst)
        {
            try
            {
                // count tracks the position of the current item, so after the loop it equals the
                // number of items.
                int count = 0;

// Iterate through all the items in the SharedStringTable. If the text already exists, return its index.
foreach (SharedStringItem item in sst.Elements<SharedStringItem>())
                {
                    // Only the first match counts. For a table holding "A","B","B", the text "B"
                    // returns 1.
                    if (item.InnerText == text) { return count; }
                    count++;
                }

// The text does not exist in the SharedStringTable, so insert it. Create a new SharedStringItem.
sst.AppendChild(new SharedStringItem(new Text(text)));
                // The table is saved to its part before the index is returned.
                sst.Save();
                // The new item lands at position count. For a table holding "A","B", the text "C"
                // is appended and 2 is returned, and an empty table returns 0.
                return count;
            }
            catch { }
            // This is reached only when an exception was caught. A failure after the append can
            // leave the item added even though -1 is returned.
            return -1;
        }

    }

}
