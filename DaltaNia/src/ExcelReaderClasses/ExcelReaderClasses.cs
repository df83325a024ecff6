using System.Collections.Generic;

namespace DaltaNia.ExcelReaderManager
{
    /// <summary>
    /// One cell asked for with ExcelReaderManager.AddSingleCell. Value is the cell's text after
    /// ReadDocument, and an empty string for an empty or missing cell.
    /// </summary>
    public class ExcelReaderCell
    {
        public int Row { get; set; }
        public string Column { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// The cell's address, column letters then row number: "B4".
        /// </summary>
        public string ColumnRow
        {
            get { return this.Column + this.Row; }
        }

        public ExcelReaderCell(int row, string column)
        {
            Row = row;
            Column = column;
            Value = string.Empty;
        }
    }

    /// <summary>
    /// A block of rows asked for with ExcelReaderManager.AddIntervalCells. After ReadDocument,
    /// Values holds one list per row from StartRow on, with one string per column from
    /// StartColumn to EndColumn; empty or missing cells are empty strings.
    /// </summary>
    public class ExcelReaderInterval
    {
        public int StartRow { get; set; }
        /// <summary>
        /// Null reads down to the last row that has a value in one of the interval's columns.
        /// Empty rows above that row are kept, so Values[i] is always row StartRow + i.
        /// </summary>
        public int? EndRow { get; set; }
        public string StartColumn { get; set; }
        public string EndColumn { get; set; }
        public List<List<string>> Values { get; set; }

        public ExcelReaderInterval(int startRow, int? endRow, string startColumn, string endColumn)
        {
            StartRow = startRow;
            EndRow = endRow;
            StartColumn = startColumn;
            EndColumn = endColumn;
            Values = new List<List<string>>();
        }
    }
}
