/*
 * Three courier task statuses; default(CourierTaskStatus) is Active, with value 0.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum CourierTaskStatus
    {
        Active,
        Success,
        Failure,
    }
}
