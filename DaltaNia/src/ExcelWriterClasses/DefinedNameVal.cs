using System;

namespace DaltaNia.ExcelWriterClasses
{
    /// <summary>
    /// One defined name of a template workbook, split into its sheet and cell addresses. For
    /// 'Sheet 1'!$A$1:$C$5 the sheet is "Sheet 1", the start is column "A" row "1" and the end is
    /// column "C" row "5"; a single cell such as $A$1 has no end column and no end row.
    /// </summary>
    class DefinedNameVal
    {
        public string Key { get; set; }
        public string SheetName { get; set; }
        public string StartColumn { get; set; }
        /// <summary>
        /// Kept as text; PullDownRows moves it down by writing a new number here.
        /// </summary>
        public string StartRow { get; set; }
        public string EndColumn { get; set; }
        /// <summary>
        /// Null for a single cell.
        /// </summary>
        public string EndRow { get; set; }

        public int StartRowNumber
        {
            get { return Convert.ToInt32(this.StartRow); }
        }

        public int StartColumnNumber
        {
            get { return GetColumnNumber(this.StartColumn); }
        }

        /// <summary>
        /// Null when the name has no end row.
        /// </summary>
        public int? EndRowNumber
        {
            get
            {
                if (this.EndRow == null)
                {
                    return null;
                }
                return Convert.ToInt32(this.EndRow);
            }
        }

        /// <summary>
        /// Single for one cell (or a range whose two ends are the same cell), Row for a range
        /// inside one row, Column for a range inside one column, Table for anything wider.
        /// </summary>
        public DefinedNameValType Type
        {
            get
            {
                bool sameRow = this.EndRow == null || this.EndRow == this.StartRow;
                bool sameColumn = this.EndColumn == null || this.EndColumn == this.StartColumn;
                if (sameRow && sameColumn)
                {
                    return DefinedNameValType.Single;
                }
                if (sameRow)
                {
                    return DefinedNameValType.Row;
                }
                if (sameColumn)
                {
                    return DefinedNameValType.Column;
                }
                return DefinedNameValType.Table;
            }
        }

        public DefinedNameVal(string key, string sheetName, string startColumn, string startRow, string endColumn, string endRow)
        {
            Key = key;
            SheetName = sheetName;
            StartColumn = startColumn;
            StartRow = startRow;
            EndColumn = endColumn;
            EndRow = endRow;
        }

        /// <summary>
        /// 1-based column number to letters, as TemplateColumnsToRemove.GetColumnLetter: 28 gives "AB".
        /// </summary>
        public static string GetColumnLetter(int columnNumber)
        {
            return new TemplateColumnsToRemove(null).GetColumnLetter(columnNumber);
        }

        /// <summary>
        /// Column letters to a 1-based number, as TemplateColumnsToRemove.ColumnNumber: "AB" gives 28.
        /// A null string throws.
        /// </summary>
        public static int GetColumnNumber(string colName)
        {
            return new TemplateColumnsToRemove(colName).ColumnNumber;
        }
    }
}
