/*
 * Lists three address book scopes: Sender is 0, Reciver is 1 and All is 2.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum AddressBookScope
    {
        Sender,
        Reciver,
        All,
    }
}
