using DaltaNia.ExcelWriterClasses;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DaltaNia.ExcelReaderManager
{
    /// <summary>
    /// Read side of ExcelWriterManager: register single cells and row intervals, then
    /// ReadDocument fills them from the first sheet of an .xlsx file. Shared strings, inline
    /// strings, numbers and booleans ("TRUE"/"FALSE") all come back as their text; numbers and
    /// dates are the stored value as written in the file (e.g. "12.5", a date as its serial number).
    /// </summary>
    public class ExcelReaderManager
    {
        protected byte[] FileData { get; set; }
        /// <summary>
        /// In the order of the AddSingleCell calls.
        /// </summary>
        public List<ExcelReaderCell> CellsSingle { get; protected set; }
        /// <summary>
        /// In the order of the AddIntervalCells calls.
        /// </summary>
        public List<ExcelReaderInterval> CellsInterval { get; protected set; }

        public ExcelReaderManager(byte[] fileData)
        {
            FileData = fileData;
            CellsSingle = new List<ExcelReaderCell>();
            CellsInterval = new List<ExcelReaderInterval>();
        }

        public void AddIntervalCells(int startRow, int? endRow, string startColumn, string endColumn)
        {
            CellsInterval.Add(new ExcelReaderInterval(startRow, endRow, startColumn.ToUpper(), endColumn.ToUpper()));
        }

        public void AddSingleCell(int row, string column)
        {
            CellsSingle.Add(new ExcelReaderCell(row, column.ToUpper()));
        }

        public void ReadDocument()
        {
            // Row number -> column number -> text of every cell that has a value.
            Dictionary<int, Dictionary<int, string>> sheetValues;

            using (MemoryStream mem = new MemoryStream(FileData, false))
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(mem, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                // The first sheet in the workbook's tab order.
                Sheet sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().First();
                WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                sheetValues = ReadSheet(worksheetPart, workbookPart.SharedStringTablePart);
            }

            foreach (ExcelReaderCell cell in CellsSingle)
            {
                cell.Value = GetValue(sheetValues, cell.Row, DefinedNameVal.GetColumnNumber(cell.Column));
            }

            foreach (ExcelReaderInterval interval in CellsInterval)
            {
                int startColumn = DefinedNameVal.GetColumnNumber(interval.StartColumn);
                int endColumn = DefinedNameVal.GetColumnNumber(interval.EndColumn);
                int endRow;
                if (interval.EndRow != null)
                {
                    endRow = interval.EndRow.Value;
                }
                else
                {
                    // The last row with a value inside the interval's columns; startRow - 1 when
                    // there is none, which leaves Values empty.
                    endRow = interval.StartRow - 1;
                    foreach (KeyValuePair<int, Dictionary<int, string>> row in sheetValues)
                    {
                        if (row.Key > endRow && row.Value.Keys.Any(p => p >= startColumn && p <= endColumn))
                        {
                            endRow = row.Key;
                        }
                    }
                }

                interval.Values = new List<List<string>>();
                for (int r = interval.StartRow; r <= endRow; r++)
                {
                    List<string> rowValues = new List<string>();
                    for (int c = startColumn; c <= endColumn; c++)
                    {
                        rowValues.Add(GetValue(sheetValues, r, c));
                    }
                    interval.Values.Add(rowValues);
                }
            }
        }

        protected static string GetValue(Dictionary<int, Dictionary<int, string>> sheetValues, int row, int column)
        {
            Dictionary<int, string> rowValues;
            string value;
            if (sheetValues.TryGetValue(row, out rowValues) && rowValues.TryGetValue(column, out value))
            {
                return value;
            }
            return string.Empty;
        }

        protected static Dictionary<int, Dictionary<int, string>> ReadSheet(WorksheetPart worksheetPart, SharedStringTablePart sharedStringPart)
        {
            Dictionary<int, Dictionary<int, string>> ret = new Dictionary<int, Dictionary<int, string>>();
            List<SharedStringItem> sharedStrings = sharedStringPart == null || sharedStringPart.SharedStringTable == null
                ? new List<SharedStringItem>()
                : sharedStringPart.SharedStringTable.Elements<SharedStringItem>().ToList();

            SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            if (sheetData == null)
            {
                return ret;
            }

            // Row and cell references are optional in the file format; a missing one follows on
            // from the previous row or cell.
            int rowNumber = 0;
            foreach (Row row in sheetData.Elements<Row>())
            {
                rowNumber = row.RowIndex != null ? (int)row.RowIndex.Value : rowNumber + 1;
                int columnNumber = 0;
                foreach (Cell cell in row.Elements<Cell>())
                {
                    if (cell.CellReference != null && cell.CellReference.Value != null)
                    {
                        string letters = new string(cell.CellReference.Value.TakeWhile(char.IsLetter).ToArray());
                        columnNumber = DefinedNameVal.GetColumnNumber(letters.ToUpper());
                    }
                    else
                    {
                        columnNumber++;
                    }

                    string text = GetCellText(cell, sharedStrings);
                    if (!string.IsNullOrEmpty(text))
                    {
                        if (!ret.ContainsKey(rowNumber))
                        {
                            ret.Add(rowNumber, new Dictionary<int, string>());
                        }
                        ret[rowNumber][columnNumber] = text;
                    }
                }
            }
            return ret;
        }

        protected static string GetCellText(Cell cell, List<SharedStringItem> sharedStrings)
        {
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
            {
                return cell.InlineString != null ? GetStringItemText(cell.InlineString) : string.Empty;
            }
            if (cell.CellValue == null)
            {
                return string.Empty;
            }
            string value = cell.CellValue.Text;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                int index;
                if (int.TryParse(value, out index) && index >= 0 && index < sharedStrings.Count)
                {
                    return GetStringItemText(sharedStrings[index]);
                }
                return string.Empty;
            }
            if (cell.DataType != null && cell.DataType.Value == CellValues.Boolean)
            {
                return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ? "TRUE" : "FALSE";
            }
            return value ?? string.Empty;
        }

        /// <summary>
        /// Text of a shared or inline string: its plain text or the text of its rich-text runs.
        /// Phonetic runs (furigana) are left out.
        /// </summary>
        protected static string GetStringItemText(OpenXmlElement item)
        {
            StringBuilder sb = new StringBuilder();
            foreach (OpenXmlElement child in item.ChildElements)
            {
                if (child is Text)
                {
                    sb.Append(((Text)child).Text);
                }
                else if (child is Run)
                {
                    Text runText = ((Run)child).Text;
                    if (runText != null)
                    {
                        sb.Append(runText.Text);
                    }
                }
            }
            return sb.ToString();
        }
    }
}
