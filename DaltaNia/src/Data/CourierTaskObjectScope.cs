/*
 * Two courier task object scopes: Bill is 0 and Request is 1.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum CourierTaskObjectScope
    {
        Bill,
        Request,
    }
}
