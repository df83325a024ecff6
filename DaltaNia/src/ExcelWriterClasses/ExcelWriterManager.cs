/*
 * Fills an Excel workbook template held as bytes. Callers register values under keys that match
 * the workbook's defined names. Parse then copies the template into a memory stream, opens it for
 * editing and applies the values in a fixed order: single cells, repeated row blocks, barcode
 * images, then column removals. The defined names are read once into DefinedNameVal objects that
 * every step shares. Inserting row blocks shifts those objects' rows, so steps that run later find
 * their targets at the moved positions. Each step saves the worksheet it changed, and the result
 * is the stream's bytes after the document is closed.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DW = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using D = DocumentFormat.OpenXml.Drawing;
using A = DocumentFormat.OpenXml.Drawing;
namespace DaltaNia.ExcelWriterClasses
{
    /// <summary>
    /// Registered data lives in the dictionaries below and is never cleared, so calling Parse twice
    /// applies the same data to a fresh copy of the template each time.
    /// </summary>
    internal class ExcelWriterManager
    {
        /// <summary>
        /// The template bytes as passed to the constructor; Parse writes them into its own stream,
        /// so this array is only read.
        /// </summary>
        protected byte[] TemplateData { get; set; }
        /// <summary>
        /// Each key is a defined name marking the top of a repeating block; every TemplateRow in
        /// its list becomes one copy of that block, in the order added.
        /// </summary>
        protected Dictionary<string, List<TemplateRow>> Rows { get; set; }
        /// <summary>
        /// Each key must be a defined name that refers to a single cell, or ParseCells throws.
        /// </summary>
        protected Dictionary<string, TemplateCell> Cells { get; set; }
        /// <summary>
        /// The key only selects the worksheet through its defined name; where the picture lands
        /// comes from the barcode's own offsets.
        /// </summary>
        protected Dictionary<string, TemplateBarCode> BarCodes { get; set; }
        /// <summary>
        /// Keyed by column name, so the same column cannot be registered twice.
        /// </summary>
        protected Dictionary<string, TemplateColumnsToRemove> ColumnsToRemove { get; set; }

        /// <summary>
        /// A second barcode for the same key raises an exception instead of replacing the first;
        /// the message says the key is already taken. AddCell and AddColumnToRemove follow the same
        /// rule.
        /// </summary>
        public void AddBarCode(string key, TemplateBarCode barCode)
        {
            if (!BarCodes.ContainsKey(key))
            {
                BarCodes.Add(key, barCode);
            }
            else
            {
                throw new Exception("Ключ " + key + " уже занят другим значением");
            } 
        }

        public void AddCell(string key, TemplateCell cell)
        {
            if (!Cells.ContainsKey(key))
            {
                Cells.Add(key, cell);
            }
            else
            {
                throw new Exception("Ключ " + key + " уже занят другим значением");
            } 
        }

        /// <summary>
        /// Unlike the other Add methods, repeating a key is the normal case: each call appends one
        /// more block to that key's list, so call order decides the order of blocks on the sheet.
        /// </summary>
        public void AddRow(string key, TemplateRow row)
        {
            if (!Rows.ContainsKey(key))
            {
                var lst = new List<TemplateRow>();
                lst.Add(row);
                Rows.Add(key, lst);
            }
            else
            {
                var lst = Rows[key];
                lst.Add(row);
                Rows[key] = lst;
            } 
        }

        public void AddColumnToRemove(string colName, TemplateColumnsToRemove col)
        {
            if (!ColumnsToRemove.ContainsKey(colName))
            {
                ColumnsToRemove.Add(colName, col);
            }
            else
            {
                throw new Exception("Ключ " + colName + " уже занят другим значением");
            }
        }


        /// <summary>
        /// All collections start empty; the template array is kept by reference and is not opened
        /// until Parse runs.
        /// </summary>
        public ExcelWriterManager(byte[] templateData)
        {
            TemplateData = templateData;
            Rows = new Dictionary<string, List<TemplateRow>>();
            Cells = new Dictionary<string, TemplateCell>();
            BarCodes = new Dictionary<string, TemplateBarCode>();
            ColumnsToRemove = new Dictionary<string, TemplateColumnsToRemove>();
        }

        public byte[] Parse()
        {
            byte[] ret = null;

            // A growable stream is needed because opening the package for editing writes the
            // changed parts back into the same stream.
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(TemplateData, 0, TemplateData.Length);
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(mem, true))
                {
                    WorkbookPart workbookPart = document.WorkbookPart;
                    // Read once here and passed to every step, so changes PullDownRows makes to
                    // these objects carry over to the keys handled after it.
                    List<DefinedNameVal> definedNames = GetDefinedNamesCollection(workbookPart);

                    // Single cells are filled while the template rows are still in place; rows
                    // moved later by ParseRows carry these filled cells with them.
                    foreach (string key in Cells.Keys)
                    {
                        ParseCells(workbookPart, definedNames, key, Cells[key]);
                    }

                    foreach (string key in Rows.Keys)
                    {
                        ParseRows(workbookPart, definedNames, key, Rows[key]);
                    }

                    foreach (string key in BarCodes.Keys)
                    {
                        ParseBarCodes(workbookPart, definedNames, key, BarCodes[key]);
                    }

                    // Column removal runs last, after cells, rows and images have been placed
                    // using the original column letters.
                    foreach (string key in ColumnsToRemove.Keys)
                    {
                        var c = ColumnsToRemove[key];
                        ParseColumnsToRemove(workbookPart, definedNames, key, c);
                    }
                }
                // ToArray is called only after the document's using block has ended, because
                // disposing the SpreadsheetDocument is what flushes the edited parts into the
                // stream.
                ret = mem.ToArray();
            }
            return ret;
        }

        /// <summary>
        /// Adds the barcode bytes as a picture on the sheet of defined name key; Single throws if
        /// that name is missing or appears more than once.
        /// </summary>
        protected void ParseBarCodes(WorkbookPart workbookPart,List<DefinedNameVal> definedNamesColl ,string key, TemplateBarCode templateBarCode)
        {
            DefinedNameVal dfItem = definedNamesColl.Single(p => p.Key == key);

            var worksheetPart = GetWorkSheetPart(workbookPart, dfItem);
            DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing worksheetDrawing = null;
            DrawingsPart drawingsPart = worksheetPart.DrawingsPart;
            // A sheet without drawings gets a new drawings part, an empty drawing root declaring
            // the xdr and a namespaces, and a drawing element in the worksheet that points to the
            // part by relationship id. A sheet that already has drawings reuses its root, so
            // several barcodes share it.
            if (drawingsPart == null)
            {
                drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
                worksheetDrawing = new DW.WorksheetDrawing();
                worksheetDrawing.AddNamespaceDeclaration("xdr", "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing");
                worksheetDrawing.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
                drawingsPart.WorksheetDrawing = worksheetDrawing;
                worksheetPart.Worksheet.Append(new Drawing() { Id = worksheetPart.GetIdOfPart(drawingsPart) });
                worksheetPart.Worksheet.Save();
            }
            else
            {
                worksheetDrawing = drawingsPart.WorksheetDrawing;
            }
            
            // The image part holds the raw barcode bytes; the blip below links to it through the
            // part's relationship id within the drawings part.
            ImagePart imgPart = drawingsPart.AddImagePart(ImagePartType.Jpeg);
            using (MemoryStream strm = new MemoryStream(templateBarCode.ValueBytes))
            {
                imgPart.FeedData(strm);                
            }

            DW.NonVisualDrawingProperties nvdp = new DW.NonVisualDrawingProperties();
            nvdp.Id = 1025;
            // The shape name is "barcode" plus the value with hyphens removed, while the
            // description keeps the value as given.
            nvdp.Name = "barcode" + templateBarCode.Value.Replace("-", "");
            nvdp.Description = templateBarCode.Value;
            DocumentFormat.OpenXml.Drawing.PictureLocks picLocks = new DocumentFormat.OpenXml.Drawing.PictureLocks();
            picLocks.NoChangeAspect = true;
            picLocks.NoChangeArrowheads = true;
            DW.NonVisualPictureDrawingProperties nvpdp = new DW.NonVisualPictureDrawingProperties();
            nvpdp.PictureLocks = picLocks;
            DW.NonVisualPictureProperties nvpp = new DW.NonVisualPictureProperties();
            nvpp.NonVisualDrawingProperties = nvdp;
            nvpp.NonVisualPictureDrawingProperties = nvpdp;

            DocumentFormat.OpenXml.Drawing.Stretch stretch = new DocumentFormat.OpenXml.Drawing.Stretch();
            stretch.FillRectangle = new DocumentFormat.OpenXml.Drawing.FillRectangle();
            DW.BlipFill blipFill = new DW.BlipFill();
            DocumentFormat.OpenXml.Drawing.Blip blip = new DocumentFormat.OpenXml.Drawing.Blip();
            blip.Embed = drawingsPart.GetIdOfPart(imgPart);
            blip.CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print;
            blipFill.Blip = blip;
            blipFill.SourceRectangle = new DocumentFormat.OpenXml.Drawing.SourceRectangle();
            blipFill.Append(stretch);

            A.Transform2D t2d = new A.Transform2D();
            A.Offset offset = new A.Offset();
            offset.X = 0;
            offset.Y = 0;
            t2d.Offset = offset;
            var extents = new A.Extents();
            // The bytes are decoded a second time with System.Drawing, only to read the pixel size
            // and resolution.
            using (System.Drawing.Bitmap bm = new System.Drawing.Bitmap(new MemoryStream(templateBarCode.ValueBytes)))
            {
                // Sizes are in EMUs, 914400 per inch. The per-pixel factor 914400 / dpi is cut to
                // a whole number before multiplying, so 200 px at 96 dpi gives 200 × 9525 =
                // 1,905,000 EMU, about 2.08 inches.
                extents.Cx = bm.Width * (long)(914400 / bm.HorizontalResolution);
                extents.Cy = bm.Height * (long)(914400 / bm.VerticalResolution);
                t2d.Extents = extents;
            }
            
            
            DW.ShapeProperties sp = new DW.ShapeProperties();
            sp.BlackWhiteMode = DocumentFormat.OpenXml.Drawing.BlackWhiteModeValues.Auto;
            sp.Transform2D = t2d;
            DocumentFormat.OpenXml.Drawing.PresetGeometry prstGeom = new DocumentFormat.OpenXml.Drawing.PresetGeometry();
            prstGeom.Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle;
            prstGeom.AdjustValueList = new DocumentFormat.OpenXml.Drawing.AdjustValueList();
            sp.Append(prstGeom);
            sp.Append(new DocumentFormat.OpenXml.Drawing.NoFill());

            DW.Picture picture = new DW.Picture();
            picture.NonVisualPictureProperties = nvpp;
            picture.BlipFill = blipFill;
            picture.ShapeProperties = sp;

            // Absolute anchoring places the picture at OffsetX and OffsetY from the sheet's
            // top-left corner, read as EMUs, so it does not move with cells when rows shift; its
            // extent repeats the size computed above.
            DW.Position pos = new DW.Position();
            pos.X = templateBarCode.OffsetX;
            pos.Y = templateBarCode.OffsetY;
            DW.Extent ext = new DW.Extent();
            ext.Cx = extents.Cx;
            ext.Cy = extents.Cy;

            DW.AbsoluteAnchor anchor = new DW.AbsoluteAnchor();
            anchor.Position = pos;
            anchor.Extent = ext;
            anchor.Append(picture);
            anchor.Append(new DW.ClientData());
            worksheetDrawing.Append(anchor);
            Drawing drawing = new Drawing();
            drawing.Id = drawingsPart.GetIdOfPart(imgPart);

            
            workbookPart.Workbook.Save();
        }

        /// <summary>
        /// Writes one registered value into the cell the defined name points at. A name covering
        /// more than one cell is refused with an exception whose message says the field is not a
        /// separate cell and parsing was stopped.
        /// </summary>
        protected void ParseCells(WorkbookPart workbookPart, List<DefinedNameVal> definedNamesColl, string key, TemplateCell templateCell)
        {
            DefinedNameVal dfItem = definedNamesColl.Single(p => p.Key == key);
            if (dfItem.Type != DefinedNameValType.Single)
            {
                throw new Exception("Поле " + dfItem.Key + " не является отдельной ячейкой. Операция парсинга была прервана.");
            }
            // The cell element must already exist in the template's sheet data, because GetCell
            // looks it up and does not create it.
            var cell = GetCell(workbookPart, dfItem);
            FillCell(cell, templateCell);
            var worksheetPart = GetWorkSheetPart(workbookPart, dfItem);
            worksheetPart.Worksheet.Save();

            
        }

        /// <summary>
        /// Deletes, row by row, the cell whose reference is colName followed by that row's number,
        /// compared without regard to case. Cells to its right keep their references here;
        /// ParseColumnsToRemove renames them.
        /// </summary>
        public static string RemoveAColumn(WorksheetPart worksheetPart, string colName)
        {
            var rows = worksheetPart.Worksheet.GetFirstChild<SheetData>().Elements<Row>();

            // An empty sheet returns a status string without saving; otherwise the removal is
            // saved and "Removed Column" is returned.
            if (rows.Count() == 0)
            {
                return "Rows doesn't exist";
            }
            else
            {
                foreach (Row r in rows)
                {
                    int i = Convert.ToInt32(r.RowIndex.Value);
                    var cells = r.Elements<Cell>();
                    var cellsToRemove = cells.Where(c => string.Compare(c.CellReference.Value, colName + i, true) == 0);

                    // At most one cell per row is removed: the first match.
                    if (cellsToRemove.Count() > 0)
                    {
                        cellsToRemove.First().Remove();
                    }
                }
                worksheetPart.Worksheet.Save();
                return "Removed Column";
            }
        }

        /// <summary>
        /// Applies one column removal to the sheet named by the first defined name in the list. It
        /// then renames each cell whose column number is greater than ColumnNumber one letter to
        /// the left.
        /// </summary>
        protected void ParseColumnsToRemove(WorkbookPart workbookPart, List<DefinedNameVal> definedNamesColl,
           string key, TemplateColumnsToRemove tColumn)
        {
            var xworkSheet = GetWorkSheetPart(workbookPart, definedNamesColl[0]);
            var answer = ExcelWriterManager.RemoveAColumn(xworkSheet, tColumn.Column);
            // tColumn.Column, a letter, drives the deletion, while tColumn.ColumnNumber is the
            // threshold compared with each cell's GetColumnNumber, so both must describe the same
            // column.
            int colNum = tColumn.ColumnNumber;

            foreach (DocumentFormat.OpenXml.Spreadsheet.Cell c in xworkSheet.Worksheet.Descendants<Cell>())
            {
                // Any exception while renaming a cell is caught and ignored, and that cell keeps
                // its reference.
                try
                {
                    var wkRef = (string)c.CellReference;
                    var cellRefArray = wkRef.Split(':');
                    // Stripping digits and hyphens leaves the column letters, and removing those
                    // letters from the reference leaves the row digits: "E7" gives "E" and "7".
                    var oldChars = Regex.Replace(cellRefArray[0], "[\\d-]", string.Empty);
                    var oldNumbers = cellRefArray[0].Replace(oldChars, string.Empty);
                    var oldColNum = DefinedNameVal.GetColumnNumber(oldChars);
                    // Only cells past the removed column move; the new letter is GetColumnLetter
                    // of one less than the old number, joined with the unchanged row digits.
                    if (oldColNum > colNum)
                    {
                        var newLetter = DefinedNameVal.GetColumnLetter(oldColNum - 1);
                        var newRef = newLetter + oldNumbers;

                        if (cellRefArray.Length > 1)
                        {
                            var oldChars1 = Regex.Replace(cellRefArray[0], "[\\d-]", string.Empty);
                            var oldNumbers1 = cellRefArray[0].Replace(oldChars1, string.Empty);
                            var oldColNum1 = DefinedNameVal.GetColumnNumber(oldChars1);
                            var newLetter1 = DefinedNameVal.GetColumnLetter(oldColNum1 - 1);
                            var newRef1 = newLetter1 + oldNumbers1;

                            newRef = newRef + ":" + newRef1;
                        }
                        c.CellReference = newRef;
                    }
                }
                catch { }
            }
            xworkSheet.Worksheet.Save();
        }

        /// <summary>
        /// Builds one copy of the block at defined name key for each TemplateRow and adds the
        /// merges each copy asks for. Only after that does it write the values.
        /// </summary>
        protected void ParseRows(WorkbookPart workbookPart, List<DefinedNameVal> definedNamesColl, string key, List<TemplateRow> tRows)
        {
            DefinedNameVal dfItem = definedNamesColl.Single(p => p.Key == key);
            var worksheetPart = GetWorkSheetPart(workbookPart, dfItem);
            SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            int insertNumber = 0;

            // Block k starts at StartRowNumber + k × its height: with start 5 and blocks of 2
            // rows, the blocks sit at rows 5, 7 and 9.
            int rowIndex = dfItem.StartRowNumber;
            int columnStart = dfItem.StartColumnNumber;
            foreach (TemplateRow tRow in tRows)
            {
                int rowNumber = rowIndex + insertNumber * tRow.Rows;
                // The first block is the template's own rows and is used in place; each later one
                // needs room and a copy of the block just above it.
                if (insertNumber != 0)
                {
                    // Everything from rowNumber down moves down by the block height, leaving a gap
                    // of exactly that many rows. This covers rows, merges and registered names.
                    PullDownRows(workbookPart, dfItem, rowNumber, tRow.Rows, definedNamesColl);

                    // Copies are made from the previous block's top row downwards, each inserted
                    // after the row placed just before it. For rowNumber 7 and height 2, the first
                    // pass clones row 5 as row 7 after row 6, and the second clones row 6 as row 8
                    // after the new row 7.
                    for (int i = tRow.Rows; i > 0; i--)
                    {
                        // Single requires exactly one row element for each index, so every row of
                        // the block must be present in the sheet data.
                        Row lastRow = sheetData.Descendants<Row>().Single(p => p.RowIndex == (uint)rowNumber - 1 + Convert.ToUInt32(tRow.Rows) - Convert.ToUInt32(i));
                        Row oldRow = sheetData.Descendants<Row>().Single(p => p.RowIndex == rowNumber - i);
                        Row newRow = (Row)oldRow.CloneNode(true);

                        newRow.RowIndex = (UInt32)oldRow.RowIndex.Value + Convert.ToUInt32(tRow.Rows);

                        foreach (Cell cell in newRow.Elements<Cell>())
                        {
                            uint newRowIndex = Convert.ToUInt32(oldRow.RowIndex.Value + Convert.ToUInt32(tRow.Rows));
                            string cellRef1 = cell.CellReference.Value;
                            // Cell references are rewritten by replacing the old row number text
                            // with the new one, so B5 becomes B7.
                            cell.CellReference = new StringValue(cellRef1.Replace(oldRow.RowIndex.Value.ToString(), newRowIndex.ToString()));
                        }

                        sheetData.InsertAfter(newRow, lastRow);
                        worksheetPart.Worksheet.Save();
                    }

                    // Merged ranges live in the worksheet's mergeCells element, not in the row
                    // XML, so a cloned block gets merges only from these entries. The template
                    // must already contain that element.
                    if (tRow.NeedModify)
                    {
                        foreach (TemplateCell templateTRow in tRow.Cells)
                        {
                            if (templateTRow.MergeRows != null)
                            {
                                // A vertical merge stays in one column: Column C, block row 7, Row
                                // 0 and MergeRows 3 give C7:C9.
                                var referenceFirst = templateTRow.Column + (rowNumber + templateTRow.Row);
                                var referenceLast = templateTRow.Column + (rowNumber + templateTRow.Row + templateTRow.MergeRows.Value - 1);
                                var mergeReference = referenceFirst + ":" + referenceLast;

                                var mergeCells = worksheetPart.Worksheet.GetFirstChild<MergeCells>();
                                mergeCells.Append(new MergeCell()
                                {
                                    Reference = new StringValue(mergeReference)
                                });
                                worksheetPart.Worksheet.Save();
                            }

                            // A horizontal merge spans MergeCells columns from ColumnNumber on a
                            // single row, ending at the letter GetColumnLetter returns for
                            // ColumnNumber + MergeCells - 1.
                            if (templateTRow.MergeCells != null)
                            {
                                var columnFirst = templateTRow.ColumnNumber;
                                var columnLast = columnFirst + (templateTRow.MergeCells.Value - 1);
                                var referenceLast = templateTRow.GetColumnLetter(columnLast);


                                var mergeReference = templateTRow.Column + (rowNumber + templateTRow.Row) + ":" + referenceLast + (rowNumber + templateTRow.Row);
                                var mergeCells = worksheetPart.Worksheet.GetFirstChild<MergeCells>();
                                mergeCells.Append(new MergeCell()
                                {
                                    Reference = new StringValue(mergeReference)
                                });
                                worksheetPart.Worksheet.Save();
                            }
                        }
                    }
                }
                else
                {
                    // The first block gets the same merges, computed from its own start row
                    // without any copying.
                    if (tRow.NeedModify)
                    {
                        foreach (TemplateCell templateTRow in tRow.Cells)
                        {
                            if (templateTRow.MergeRows != null)
                            {
                                var referenceFirst = templateTRow.Column + (rowNumber + templateTRow.Row);
                                var referenceLast = templateTRow.Column + (rowNumber + templateTRow.Row + templateTRow.MergeRows.Value - 1);
                                var mergeReference = referenceFirst + ":" + referenceLast;

                                var mergeCells = worksheetPart.Worksheet.GetFirstChild<MergeCells>();
                                mergeCells.Append(new MergeCell()
                                {
                                    Reference = new StringValue(mergeReference)
                                });
                                worksheetPart.Worksheet.Save();
                            }

                            if (templateTRow.MergeCells != null)
                            {
                                var columnFirst = templateTRow.ColumnNumber;
                                var columnLast = columnFirst + (templateTRow.MergeCells.Value - 1);
                                var referenceLast = templateTRow.GetColumnLetter(columnLast);

                                var mergeReference = templateTRow.Column + (rowNumber + templateTRow.Row) + ":" + referenceLast + (rowNumber + templateTRow.Row);
                                var mergeCells = worksheetPart.Worksheet.GetFirstChild<MergeCells>();
                                mergeCells.Append(new MergeCell()
                                {
                                    Reference = new StringValue(mergeReference)
                                });
                                worksheetPart.Worksheet.Save();
                            }
                        }
                    }
                }
                insertNumber++;

            }
            // The second pass recomputes the same block rows. Values are written only now, after
            // every copy exists, because GetCell finds cells by reference and creates none.
            insertNumber = 0;
            foreach (TemplateRow tRow in tRows)
            {
                int rowNumber = rowIndex + insertNumber * tRow.Rows;

                foreach (TemplateCell tCell in tRow.Cells)
                {
                    // Each template cell lands at its Column, on the block start row plus its Row
                    // offset.
                    var cell = GetCell(workbookPart, dfItem, (rowNumber + tCell.Row).ToString(), tCell.Column);
                    FillCell(cell, tCell);
                }
                insertNumber++;
            }
        }

        /// <summary>
        /// Turns each defined name into a DefinedNameVal by splitting strings, not by parsing
        /// formulas. "'Sheet 1'!$B$5" gives sheet Sheet 1 with "B" and "5". "Sheet1!$B$5:$D$9" also
        /// yields "D" and "9" for the range end.
        /// </summary>
        protected List<DefinedNameVal> GetDefinedNamesCollection(WorkbookPart workbookPart)
        {
            List<DefinedNameVal> ret = new List<DefinedNameVal>();
            foreach (DefinedName dfItem in workbookPart.Workbook.GetFirstChild<DefinedNames>())
            {
                string key = dfItem.Name;
                string sheetRef = dfItem.InnerText;
                string shName = sheetRef.Split('!')[0];
                shName = shName.Trim('\'');
                string rangeRef = sheetRef.Split('!')[1];
                // Splitting on '$' puts an empty string first, so the parts used start at index 1.
                // Every defined name in the workbook needs a sheet part and absolute references,
                // or the indexing throws.
                var split = rangeRef.Split('$');
                var startCell = split[1];
                // This trims off the colon that ends the first half of a range, leaving only the
                // row.
                var endCell = split[2].TrimEnd(':');
                string endCell2 = null;
                string endColumn = null;
                if (split.Length > 3)
                {
                    endCell2 = split[3];
                    endColumn = split[4];
                }
                ret.Add(new DefinedNameVal(key, shName, startCell, endCell, endCell2, endColumn));
            }
            return ret;
        }

        /// <summary>
        /// Finds the sheet by exact name and resolves its relationship id to the worksheet part;
        /// First throws when no sheet has that name.
        /// </summary>
        protected WorksheetPart GetWorkSheetPart(WorkbookPart workbookPart, DefinedNameVal definedName)
        {
            string relationshipId = workbookPart.Workbook.Descendants<Sheet>().Where(s => definedName.SheetName.Equals(s.Name)).First().Id;
            return (WorksheetPart)workbookPart.GetPartById(relationshipId);
        }

        /// <summary>
        /// Looks up the existing cell at the defined name's start column and row by exact,
        /// case-sensitive reference text; First throws if the template has no such cell element.
        /// </summary>
        protected Cell GetCell(WorkbookPart workbookPart, DefinedNameVal definedName)
        {
            var worksheet = GetWorkSheetPart(workbookPart, definedName);
            string reference = definedName.StartColumn + definedName.StartRow;
            Cell theCell = worksheet.Worksheet.Descendants<Cell>().Where(c => reference.Equals(c.CellReference)).First();
            return theCell;
        }
        /// <summary>
        /// The same lookup for an explicit column and row, used for cells inside row blocks.
        /// </summary>
        protected Cell GetCell(WorkbookPart workbookPart, DefinedNameVal definedName, string row, string column)
        {
            var worksheet = GetWorkSheetPart(workbookPart, definedName);
            string reference = column + row;
            Cell theCell = worksheet.Worksheet.Descendants<Cell>().Where(c => reference.Equals(c.CellReference)).First();
            return theCell;
        }

        /// <summary>
        /// Replaces the cell's value text and data type. Without a ValueType the value is typed as
        /// a string, so numbers passed without one are stored as text.
        /// </summary>
        protected void FillCell(Cell cell, TemplateCell templateCell)
        {
            cell.CellValue = new CellValue(templateCell.Value);
            if (templateCell.ValueType != null)
            {
                cell.DataType = new EnumValue<CellValues>(templateCell.ValueType.Value);
            }
            else
            {
                cell.DataType = new EnumValue<CellValues>(CellValues.String);
            }
        }

        /// <summary>
        /// Moves every row at or below rowIndex down by rows to open a gap for a new block. Their
        /// cell references move with them, as do merged ranges touching them and registered names
        /// starting there.
        /// </summary>
        protected void PullDownRows(WorkbookPart workbookPart, DefinedNameVal dfItem, int rowIndex, int rows, List<DefinedNameVal> dfColl)
        {
            var worksheetPart = GetWorkSheetPart(workbookPart, dfItem);
            SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            var rowsToPull = sheetData.Descendants<Row>().Where(r => r.RowIndex >= rowIndex);

            foreach (Row row in rowsToPull)
            {
                // With rowIndex 7 and rows 2, row 7 becomes row 9 and its cell B7 becomes B9.
                uint newIndex = Convert.ToUInt32(row.RowIndex + rows);

                foreach (Cell cell in row.Elements<Cell>())
                {
                    string cellRef = cell.CellReference.Value;
                    cell.CellReference = new StringValue(cellRef.Replace(row.RowIndex.Value.ToString(), newIndex.ToString()));
                    worksheetPart.Worksheet.Save();
                }
                // RowIndex is updated only after the cells have been rewritten from its old value.
                row.RowIndex = new UInt32Value(newIndex);
            }
            var mergeCells = worksheetPart.Worksheet.GetFirstChild<MergeCells>();
            if (mergeCells != null)
            {
                foreach (MergeCell mC in mergeCells)
                {
                    string[] refs = mC.Reference.Value.Split(':');
                    var firstCellLetter = System.Text.RegularExpressions.Regex.Replace(refs[0], "\\d", "");
                    var firstCellRow = Convert.ToInt32((System.Text.RegularExpressions.Regex.Replace(refs[0], "[A-Za-z]", "")));
                    var secondCellLetter = System.Text.RegularExpressions.Regex.Replace(refs[1], "\\d", "");
                    var secondCellRow = Convert.ToInt32((System.Text.RegularExpressions.Regex.Replace(refs[1], "[A-Za-z]", "")));
                    // A range moves as a whole if either end is at or below rowIndex: with
                    // rowIndex 7 and rows 2, A7:C8 becomes A9:C10.
                    if (firstCellRow >= rowIndex || secondCellRow >= rowIndex)
                    {
                        firstCellRow = firstCellRow + rows;
                        secondCellRow = secondCellRow + rows;
                        string newReference = firstCellLetter + firstCellRow + ":" + secondCellLetter + secondCellRow;

                        mC.Reference = new StringValue(newReference);
                        worksheetPart.Worksheet.Save();
                    }
                }
            }
            // Only the in-memory DefinedNameVal objects change, so keys handled later resolve to
            // the moved rows; the workbook's stored defined names keep their template text.
            foreach (DefinedNameVal dFitem in dfColl)
            {
                if (dFitem.StartRowNumber >= rowIndex)
                {
                    dFitem.StartRow = (dFitem.StartRowNumber + rows).ToString();
                    if (dFitem.EndRow != null)
                    {
                        dFitem.EndRow = (((int)dFitem.EndRowNumber) + rows).ToString();
                    }
                }
            }
        }
    }
}
