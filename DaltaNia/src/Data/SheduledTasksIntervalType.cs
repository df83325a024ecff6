/*
 * Names the time units for a scheduled task's repeat interval, each with a fixed number.
 */
namespace DaltaNia.Data
{
    public enum SheduledTasksIntervalType
    {
        Minutely = 0,
        Hourly = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4,
        Yearly = 5,
        /// <summary>
        /// Undefined is 6, so a default-initialized value reads as Minutely (0), not Undefined.
        /// </summary>
        Undefined = 6
    }
}
