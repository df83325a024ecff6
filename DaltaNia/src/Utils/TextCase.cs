/*
 * Names six grammatical cases for inflecting text, with Nominative as the zero default.
 */
namespace DaltaNia.Utils
{
    public enum TextCase
    {
        Nominative,
        Genitive,
        Dative,
        Accusative,
        Instrumental,
        Prepositional
    }
}
