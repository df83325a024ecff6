/*
 * Holds the pieces of a spreadsheet template as plain objects. These are a barcode image with its
 * size and offsets, cells, rows that group cells, and columns marked for removal. A cell has a
 * text value, an optional OpenXML cell value type, optional merge spans, a column letter name and
 * a row. TemplateCell and TemplateColumnsToRemove each carry their own identical copy of the
 * conversion between column letters and 1-based column numbers, so a change to one must be
 * mirrored in the other. Barcode bytes are never cached: each read of ValueBytes encodes the value
 * again.
 */
using BarcodeLib;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;

namespace DaltaNia.ExcelWriterClasses
{
    /// <summary>
    /// Describes one barcode image: the text to encode, the pixel size handed to the encoder, and
    /// two long offsets that are stored here but not read anywhere in this class.
    /// </summary>
    class TemplateBarCode
    {
        /// <summary>
        /// Width and Height go straight to the encoder as the image size in pixels.
        /// </summary>
        public int Width;
        public int Height;
        public long OffsetX;
        public long OffsetY;
        public string Value { get; set; }
        /// <summary>
        /// Calls CreateBarCode on every get, so each read encodes the value again and returns a new
        /// array; read it once into a local if the bytes are needed more than once.
        /// </summary>
        public byte[] ValueBytes
        {
            get
            {
                byte[] result = CreateBarCode();
                return result;
            }
        }

        /// <summary>
        /// Parameter order is value, width, height, offsetX, offsetY; the fields are assigned in a
        /// different order, but no field depends on another.
        /// </summary>
        public TemplateBarCode(string value, int width, int height, long offsetX, long offsetY)
        {
            Value = value;
            OffsetX = offsetX;
            OffsetY = offsetY;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Encodes Value as Code 128 with black bars on a white background at Width by Height,
        /// saves the image as JPEG into a memory stream and returns that stream's buffer. Errors
        /// from the encoder, for example text it cannot encode, are not caught here and reach the
        /// caller of ValueBytes.
        /// </summary>
        protected byte[] CreateBarCode()
        {
            Barcode barcode = new Barcode();
            barcode.Encode(TYPE.CODE128, this.Value, System.Drawing.Color.Black, System.Drawing.Color.White, this.Width, this.Height);
            barcode.IncludeLabel = true;

            MemoryStream ms = new MemoryStream();
            barcode.SaveImage(ms, SaveTypes.JPG);
            var bytes = ms.GetBuffer();
            ms.Close();

            return bytes;
        }
    }

    /// <summary>
    /// One value to place in the template. Value is the text, ValueType the optional OpenXML data
    /// type, Column the letter name such as "C", Row an integer row, and MergeCells and MergeRows
    /// optional spans. ColumnNumber is derived from Column on every read, so Column must be set
    /// before it is used. With the two-argument constructor Column stays null, and reading
    /// ColumnNumber then throws from Count.
    /// </summary>
    class TemplateCell
    {
        public string Value { get; set; }
        public CellValues? ValueType { get; set; }
        public int? MergeCells { get; set; }
        public int? MergeRows { get; set; }
        public string Column { get; set; }
        /// <summary>
        /// Recomputed from Column on each get through GetColumnNumber: "C" gives 3 and "AB" gives
        /// 28.
        /// </summary>
        public int ColumnNumber
        {
            get
            {
                int result = GetColumnNumber(this.Column);
                return result;
            }
        }
        public int Row { get; set; }

        /// <summary>
        /// Value-only form: Column stays null, Row is 0 and both merge spans are null.
        /// </summary>
        public TemplateCell(string value, CellValues? valueType = null)
        {
            Value = value;
            ValueType = valueType;
        }

        /// <summary>
        /// Full form with an explicit horizontal merge span; MergeRows defaults to null when left
        /// out.
        /// </summary>
        public TemplateCell(string value, CellValues? valueType, string column, int row, int? mergeCells, int? mergeRows = null)
        {
            Value = value;
            ValueType = valueType;
            MergeCells = mergeCells;
            MergeRows = mergeRows;
            Column = column;
            Row = row;
        }

        /// <summary>
        /// Positioned cell without merging; Row defaults to 0 and both merge spans are set to null
        /// explicitly.
        /// </summary>
        public TemplateCell(string value, CellValues? valueType, string column, int row = 0)
        {
            Value = value;
            ValueType = valueType;
            MergeCells = null;
            MergeRows = null;
            Column = column;
            Row = row;
        }

        /// <summary>
        /// Maps 1 to "A" through 26 to "Z". Any other number, including 0, yields an empty string,
        /// and GetColumnLetter relies on that to drop the prefix for one-letter columns.
        /// </summary>
        protected string GetLetterByNumber(int number)
        {
            string result = string.Empty;

            switch (number)
            {
                case 1:
                    {
                        result = "A";
                    }; break;
                case 2:
                    {
                        result = "B";
                    }; break;
                case 3:
                    {
                        result = "C";
                    }; break;
                case 4:
                    {
                        result = "D";
                    }; break;
                case 5:
                    {
                        result = "E";
                    }; break;
                case 6:
                    {
                        result = "F";
                    }; break;
                case 7:
                    {
                        result = "G";
                    }; break;
                case 8:
                    {
                        result = "H";
                    }; break;
                case 9:
                    {
                        result = "I";
                    }; break;
                case 10:
                    {
                        result = "J";
                    }; break;
                case 11:
                    {
                        result = "K";
                    }; break;
                case 12:
                    {
                        result = "L";
                    }; break;
                case 13:
                    {
                        result = "M";
                    }; break;
                case 14:
                    {
                        result = "N";
                    }; break;
                case 15:
                    {
                        result = "O";
                    }; break;
                case 16:
                    {
                        result = "P";
                    }; break;
                case 17:
                    {
                        result = "Q";
                    }; break;
                case 18:
                    {
                        result = "R";
                    }; break;
                case 19:
                    {
                        result = "S";
                    }; break;
                case 20:
                    {
                        result = "T";
                    }; break;
                case 21:
                    {
                        result = "U";
                    }; break;
                case 22:
                    {
                        result = "V";
                    }; break;
                case 23:
                    {
                        result = "W";
                    }; break;
                case 24:
                    {
                        result = "X";
                    }; break;
                case 25:
                    {
                        result = "Y";
                    }; break;
                case 26:
                    {
                        result = "Z";
                    }; break;
            }
            return result;
        }

        /// <summary>
        /// Inverse of GetLetterByNumber for upper-case letters only: 'A' is 1 through 'Z' is 26.
        /// Any other character, lower-case included, counts as 0 instead of failing.
        /// </summary>
        protected int GetNumberOfLetter(char letter)
        {
            int result = 0;

            switch (letter)
            {
                case ('A'):
                    {
                        result = 1;
                    }; break;
                case ('B'):
                    {
                        result = 2;
                    }; break;
                case ('C'):
                    {
                        result = 3;
                    }; break;
                case ('D'):
                    {
                        result = 4;
                    }; break;
                case ('E'):
                    {
                        result = 5;
                    }; break;
                case ('F'):
                    {
                        result = 6;
                    }; break;
                case ('G'):
                    {
                        result = 7;
                    }; break;
                case ('H'):
                    {
                        result = 8;
                    }; break;
                case ('I'):
                    {
                        result = 9;
                    }; break;
                case ('J'):
                    {
                        result = 10;
                    }; break;
                case ('K'):
                    {
                        result = 11;
                    }; break;
                case ('L'):
                    {
                        result = 12;
                    }; break;
                case ('M'):
                    {
                        result = 13;
                    }; break;
                case ('N'):
                    {
                        result = 14;
                    }; break;
                case ('O'):
                    {
                        result = 15;
                    }; break;
                case ('P'):
                    {
                        result = 16;
                    }; break;
                case ('Q'):
                    {
                        result = 17;
                    }; break;
                case ('R'):
                    {
                        result = 18;
                    }; break;
                case ('S'):
                    {
                        result = 19;
                    }; break;
                case ('T'):
                    {
                        result = 20;
                    }; break;
                case ('U'):
                    {
                        result = 21;
                    }; break;
                case ('V'):
                    {
                        result = 22;
                    }; break;
                case ('W'):
                    {
                        result = 23;
                    }; break;
                case ('X'):
                    {
                        result = 24;
                    }; break;
                case ('Y'):
                    {
                        result = 25;
                    }; break;
                case ('Z'):
                    {
                        result = 26;
                    }; break;
            }
            return result;
        }

        /// <summary>
        /// Turns a 1-based column number into its letter name, a numbering with no zero digit, so
        /// 26 is "Z" and 27 is "AA". firstOff counts the whole 26-letter blocks before the last
        /// letter, and secondOff is that last letter, 1 to 26 for positive input. Example: 28 gives
        /// firstOff 27/26 = 1 and secondOff 28 - 26 = 2, so "A" + "B" = "AB". 26 gives firstOff 0
        /// and secondOff 26, so "" + "Z" = "Z". 0 gives two empty parts and an empty string.
        /// </summary>
        public string GetColumnLetter(int columnNumber)
        {
            int firstOff = (columnNumber - 1) / 26;
            int secondOff = columnNumber - firstOff * 26;

            string secondStr = GetLetterByNumber(secondOff);

            // A prefix above 26 needs two or more letters itself, so it is converted recursively.
            // 703 gives firstOff 27 and secondOff 1; 27 becomes "AA", so the result is "AAA". A
            // prefix of 26 stays one letter: 702 gives "Z" + "Z" = "ZZ".
            if (firstOff > 26)
            {
                return GetColumnLetter(firstOff) + secondStr;
            }
            else
            {
                return GetLetterByNumber(firstOff) + secondStr;
            }
        }

        /// <summary>
        /// Reads the letters as base-26 digits weighted by position from the right, each digit
        /// worth 1 to 26. "AB" gives 1*26 + 2 = 28, and "AAA" gives 676 + 26 + 1 = 703. An empty
        /// string gives 0, a character outside A to Z adds nothing, and a null string throws from
        /// Count.
        /// </summary>
        protected int GetColumnNumber(string colName)
        {
            int result = 0;

            int letterCount = colName.Count();
            for (int i = 0; i < letterCount; i++)
            {
                int col = letterCount - i - 1;
                int curLet = GetNumberOfLetter(colName[i]);
                if (col != 0)
                {
                    // Math.Pow works in double, so the product is converted back to int; positions
                    // to the left weigh 26, 676, 17576 and so on.
                    result += Convert.ToInt32(Math.Pow(26, col) * curLet);
                }
                else
                {
                    result += curLet;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Groups the cells of one template row block; NeedModify is only stored for callers and is not
    /// read here. The list passed to the constructor is kept as the same reference, so AddCell also
    /// changes the caller's list.
    /// </summary>
    class TemplateRow
    {
        public bool NeedModify;
        public List<TemplateCell> Cells { get; set; }
        /// <summary>
        /// Number of rows the block spans, taken as the highest cell Row plus one: cells on rows 0
        /// and 2 give 3. With no cells, Max throws InvalidOperationException.
        /// </summary>
        public int Rows
        {
            get
            {
                return this.Cells.Max(p => p.Row) + 1;
            }
        }

        public TemplateRow(List<TemplateCell> cells, bool needModify = false)
        {
            NeedModify = needModify;
            Cells = cells;
        }

        /// <summary>
        /// Starts with an empty list, so Rows cannot be read until at least one cell has been
        /// added.
        /// </summary>
        public TemplateRow(bool needModify)
        {
            NeedModify = needModify;
            Cells = new List<TemplateCell>();
        }

        public void AddCell(TemplateCell item)
        {
            this.Cells.Add(item);
        }
    }

    /// <summary>
    /// Names one column by its letters. ColumnNumber converts it with the same rules as
    /// TemplateCell, so "D" gives 4 and "AA" gives 27.
    /// </summary>
    class TemplateColumnsToRemove
    {
        public string Column { get; set; }
        public int ColumnNumber
        {
            get
            {
                int result = GetColumnNumber(this.Column);
                return result;
            }
        }

        public TemplateColumnsToRemove(string column)
        {
            Column = column;
        }

        /// <summary>
        /// Same table as TemplateCell.GetLetterByNumber: 1 to 26 give "A" to "Z", and anything else
        /// gives an empty string.
        /// </summary>
        protected string GetLetterByNumber(int number)
        {
            string result = string.Empty;

            switch (number)
            {
                case 1:
                    {
                        result = "A";
                    }; break;
                case 2:
                    {
                        result = "B";
                    }; break;
                case 3:
                    {
                        result = "C";
                    }; break;
                case 4:
                    {
                        result = "D";
                    }; break;
                case 5:
                    {
                        result = "E";
                    }; break;
                case 6:
                    {
                        result = "F";
                    }; break;
                case 7:
                    {
                        result = "G";
                    }; break;
                case 8:
                    {
                        result = "H";
                    }; break;
                case 9:
                    {
                        result = "I";
                    }; break;
                case 10:
                    {
                        result = "J";
                    }; break;
                case 11:
                    {
                        result = "K";
                    }; break;
                case 12:
                    {
                        result = "L";
                    }; break;
                case 13:
                    {
                        result = "M";
                    }; break;
                case 14:
                    {
                        result = "N";
                    }; break;
                case 15:
                    {
                        result = "O";
                    }; break;
                case 16:
                    {
                        result = "P";
                    }; break;
                case 17:
                    {
                        result = "Q";
                    }; break;
                case 18:
                    {
                        result = "R";
                    }; break;
                case 19:
                    {
                        result = "S";
                    }; break;
                case 20:
                    {
                        result = "T";
                    }; break;
                case 21:
                    {
                        result = "U";
                    }; break;
                case 22:
                    {
                        result = "V";
                    }; break;
                case 23:
                    {
                        result = "W";
                    }; break;
                case 24:
                    {
                        result = "X";
                    }; break;
                case 25:
                    {
                        result = "Y";
                    }; break;
                case 26:
                    {
                        result = "Z";
                    }; break;
            }
            return result;
        }

        /// <summary>
        /// Upper-case A to Z give 1 to 26; every other character counts as 0.
        /// </summary>
        protected int GetNumberOfLetter(char letter)
        {
            int result = 0;

            switch (letter)
            {
                case ('A'):
                    {
                        result = 1;
                    }; break;
                case ('B'):
                    {
                        result = 2;
                    }; break;
                case ('C'):
                    {
                        result = 3;
                    }; break;
                case ('D'):
                    {
                        result = 4;
                    }; break;
                case ('E'):
                    {
                        result = 5;
                    }; break;
                case ('F'):
                    {
                        result = 6;
                    }; break;
                case ('G'):
                    {
                        result = 7;
                    }; break;
                case ('H'):
                    {
                        result = 8;
                    }; break;
                case ('I'):
                    {
                        result = 9;
                    }; break;
                case ('J'):
                    {
                        result = 10;
                    }; break;
                case ('K'):
                    {
                        result = 11;
                    }; break;
                case ('L'):
                    {
                        result = 12;
                    }; break;
                case ('M'):
                    {
                        result = 13;
                    }; break;
                case ('N'):
                    {
                        result = 14;
                    }; break;
                case ('O'):
                    {
                        result = 15;
                    }; break;
                case ('P'):
                    {
                        result = 16;
                    }; break;
                case ('Q'):
                    {
                        result = 17;
                    }; break;
                case ('R'):
                    {
                        result = 18;
                    }; break;
                case ('S'):
                    {
                        result = 19;
                    }; break;
                case ('T'):
                    {
                        result = 20;
                    }; break;
                case ('U'):
                    {
                        result = 21;
                    }; break;
                case ('V'):
                    {
                        result = 22;
                    }; break;
                case ('W'):
                    {
                        result = 23;
                    }; break;
                case ('X'):
                    {
                        result = 24;
                    }; break;
                case ('Y'):
                    {
                        result = 25;
                    }; break;
                case ('Z'):
                    {
                        result = 26;
                    }; break;
            }
            return result;
        }

        /// <summary>
        /// Same algorithm as TemplateCell.GetColumnLetter: 52 gives firstOff 51/26 = 1 and
        /// secondOff 26, hence "A" + "Z" = "AZ".
        /// </summary>
        public string GetColumnLetter(int columnNumber)
        {
            int firstOff = (columnNumber - 1) / 26;
            int secondOff = columnNumber - firstOff * 26;

            string secondStr = GetLetterByNumber(secondOff);

            if (firstOff > 26)
            {
                return GetColumnLetter(firstOff) + secondStr;
            }
            else
            {
                return GetLetterByNumber(firstOff) + secondStr;
            }
        }

        /// <summary>
        /// Base-26 reading identical to TemplateCell.GetColumnNumber: "Z" gives 26, and "BA" gives
        /// 2*26 + 1 = 53.
        /// </summary>
        protected int GetColumnNumber(string colName)
        {
            int result = 0;

            int letterCount = colName.Count();
            for (int i = 0; i < letterCount; i++)
            {
                int col = letterCount - i - 1;
                int curLet = GetNumberOfLetter(colName[i]);
                if (col != 0)
                {
                    result += Convert.ToInt32(Math.Pow(26, col) * curLet);
                }
                else
                {
                    result += curLet;
                }
            }

            return result;
        }
    }
}
