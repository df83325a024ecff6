/*
 * A scheduled action: which task it is (its articul), an interval given as a type and a number,
 * and when it last ran. The class only holds values; nothing here computes the next run time.
 */
using System;
using DaltaNia.Manager;
using DaltaNia.Model;
namespace DaltaNia.Data
{
    /// <summary>
    /// Запланированное действие
    /// </summary>
    public class SheduledTasks
    {
        public int ID;

        public SheduledTasksArticul Articul;

        public SheduledTasksIntervalType IntervalType;

        public int IntervalValue;

        /// <summary>
        /// Nullable, so a task can exist with no recorded run.
        /// </summary>
        public DateTime? LastExecuteDate;  


        public SheduledTasks(
int id,
SheduledTasksArticul articul,
SheduledTasksIntervalType intervalType,
int intervalValue,
DateTime? lastExecuteDate
)
        {
            this.ID = id;
            this.Articul = articul;
            this.IntervalType = intervalType;
            this.LastExecuteDate = lastExecuteDate;
            this.IntervalValue = intervalValue;
        }
    }
}
