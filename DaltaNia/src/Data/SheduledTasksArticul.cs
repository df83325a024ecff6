/*
 * Two task members plus Undefined, which is 2; the default value is CloseBills.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum SheduledTasksArticul
    {
        CloseBills,
        BillsDeliveryExpired,
        Undefined,
    }
}
