/*
 * Names the shapes a defined name's value can take: single, row, column or table.
 */
namespace DaltaNia.ExcelWriterClasses
{
    public enum DefinedNameValType
    {
        Single,
        Row,
        Column,
        Table
    }
}
