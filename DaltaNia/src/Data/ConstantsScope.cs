/*
 * Lists three constant scopes; an uninitialised value defaults to Base, which is 0.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum ConstantsScope
    {
        Base,
        Contragent,
        DeliveryDelay,
    }
}
