/*
 * Three template file types: Excel is 0, Word is 1 and CSV is 2.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum DocumentTemplatesFileType
    {
        Excel,
        Word,
        CSV,
    }
}
