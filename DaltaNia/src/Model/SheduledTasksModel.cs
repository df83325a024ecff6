/*
 * Runs periodic maintenance jobs over bills. RunAllTasks fetches every scheduled task, asks
 * IsNeedToExecute whether its interval has passed since LastExecuteDate, dispatches due tasks by
 * articul to a job method, and then passes the task ID to Execute. The public RunTask does the
 * same for one task chosen by articul. All progress and error text goes to the caller's
 * RunAllTasksReport callback. Job methods catch their own exceptions and report them, so one
 * failing job neither stops the loop nor prevents Execute from being called for that task.
 */
namespace DaltaNia.Model
{
    using DaltaNia.Data;
    using DaltaNia.Manager;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    public class SheduledTasksModel
    {
        public static string GetArticulDisplay(SheduledTasksArticul articul)
        {
            return SheduledTasksManager.GetArticulDisplay(articul);
        }

        public static List<SheduledTasks> GetAll()
        {
            return SheduledTasksManager.GetAll();
        }

        public static void Execute(int id)
        {
            SheduledTasksManager.Execute(id);
        }

        /// <summary>
        /// A task with no LastExecuteDate is always due. Otherwise the elapsed local time since the
        /// last run is converted to the interval's unit and compared with IntervalValue. Monthly,
        /// weekly and yearly are approximated as 30, 7 and 365 days. For example, Weekly with
        /// IntervalValue 2 and a last run 10 days ago gives 10 / 7 ≈ 1.43, which is not due. At 14
        /// days it gives 2.0, which is due. An interval type not listed in the switch leaves flag
        /// true, so the task is due on every call.
        /// </summary>
        public static bool IsNeedToExecute(SheduledTasks item)
        {
            bool flag = true;
            if (item.LastExecuteDate.HasValue)
            {
                switch (item.IntervalType)
                {
                    case SheduledTasksIntervalType.Daily:
                        flag = (DateTime.Now - item.LastExecuteDate.Value).TotalDays >= item.IntervalValue;
                        break;

                    case SheduledTasksIntervalType.Hourly:
                        flag = (DateTime.Now - item.LastExecuteDate.Value).TotalHours >= item.IntervalValue;
                        break;

                    case SheduledTasksIntervalType.Minutely:
                        flag = (DateTime.Now - item.LastExecuteDate.Value).TotalMinutes >= item.IntervalValue;
                        break;

                    case SheduledTasksIntervalType.Monthly:
                        flag = ((DateTime.Now - item.LastExecuteDate.Value).TotalDays / 30.0) >= item.IntervalValue;
                        break;

                    case SheduledTasksIntervalType.Weekly:
                        flag = ((DateTime.Now - item.LastExecuteDate.Value).TotalDays / 7.0) >= item.IntervalValue;
                        break;

                    case SheduledTasksIntervalType.Yearly:
                        flag = ((DateTime.Now - item.LastExecuteDate.Value).TotalDays / 365.0) >= item.IntervalValue;
                        break;
                }
            }
            return flag;
        }

        public static void RunAllTasks(RunAllTasksReport rpt)
        {
            rpt("Старт программы выполнения назначенных заданий.");
            rpt("Получим все возможные задания");
            // RunTask must come before Execute for each due task. Tasks are handled one after
            // another in the order GetAll returns them.
            foreach (SheduledTasks tasks in GetAll())
            {
                rpt("Найдено задание: " + GetArticulDisplay(tasks.Articul) + ".");
                if (IsNeedToExecute(tasks))
                {
                    rpt("Задание необходимо выполнять.");
                    RunTask(tasks, rpt);
                    Execute(tasks.ID);
                }
                else
                {
                    rpt("Заданию не требуется выполнение в данный момент");
                }
            }
        }

        /// <summary>
        /// Single-task entry point keyed by articul. It still checks IsNeedToExecute, so a task
        /// that is not yet due is reported and skipped rather than forced.
        /// </summary>
        public static void RunTask(SheduledTasksArticul taskArticul, RunAllTasksReport rpt)
        {
            rpt("Старт программы выполнения назначенных заданий. Запуск конкретного задания " + GetArticulDisplay(taskArticul));
            // Single throws InvalidOperationException when no task or more than one task has this
            // articul, and nothing is reported after the opening line.
            SheduledTasks item = SheduledTasksManager.GetAll().Single(p => p.Articul == taskArticul);
            rpt("Найдено задание: " + GetArticulDisplay(item.Articul) + ".");
            if (IsNeedToExecute(item))
            {
                rpt("Задание необходимо выполнять.");
                RunTask(item, rpt);
                Execute(item.ID);
            }
            else
            {
                rpt("Заданию не требуется выполнение в данный момент");
            }
        }

        /// <summary>
        /// Articuls other than CloseBills and BillsDeliveryExpired fall through without running
        /// anything, yet both callers still call Execute afterwards.
        /// </summary>
        protected static void RunTask(SheduledTasks item, RunAllTasksReport rpt)
        {
            switch (item.Articul)
            {
                case SheduledTasksArticul.CloseBills:
                    RunTask_CloseBills(item, rpt);
                    break;

                case SheduledTasksArticul.BillsDeliveryExpired:
                    RunTask_DeliveryExpired(item, rpt);
                    break;
            }
        }

        /// <summary>
        /// Moves bills out of the "deliverydelay" status into "deliveryexpired" once the status has
        /// been held longer than the MaxBillDeliveryDelayStatusTime constant, read as hours. For
        /// example, a constant of 48 and a status set Monday at 10:00 expires the bill on any run
        /// after Wednesday 10:00. Bills without SetStatusTime are skipped.
        /// </summary>
        protected static void RunTask_DeliveryExpired(SheduledTasks item, RunAllTasksReport rpt)
        {
            rpt("Начало выполнения задания \"" + GetArticulDisplay(item.Articul) + "\"");
            try
            {
                Constants constantsByArticul = ConstantsModel.GetByArticul(ConstantsArticul.MaxBillDeliveryDelayStatusTime);
                Status status2 = StatusModel.GetByArticul("deliverydelay", StatusScope.Bill);
                Status statusByArticul = StatusModel.GetByArticul("deliveryexpired", StatusScope.Bill);
                foreach (Bill bill in BillModel.GetByStatusID(status2.ID))
                {
                    // The constant is converted on each bill inside the loop. A value that cannot
                    // be converted fails on the first bill that has a SetStatusTime.
                    if (bill.SetStatusTime.HasValue && (DateTime.Now > bill.SetStatusTime.Value.AddHours(Convert.ToDouble(constantsByArticul.Value))))
                    {
                        rpt("Накладная № " + bill.IDPub + " просрочена. Выставлен соответствующий статус.");
                        BillModel.SetStatus(bill, statusByArticul, 0, false);
                    }
                }
                rpt("Конец выполнения задания \"" + GetArticulDisplay(item.Articul) + "\"");
            }
            catch (Exception exception)
            {
                rpt("Ошибка при выполнении задания \"" + GetArticulDisplay(item.Articul) + "\". Текст ошибки:" + exception.Message);
            }
        }

        /// <summary>
        /// Bills still in the "fence" status more than 60 days after CreateDate are moved to
        /// "closewithtrace". The comparison is strict, so a bill exactly 60.0 days old stays open.
        /// Errors are handled as in the delivery job.
        /// </summary>
        protected static void RunTask_CloseBills(SheduledTasks item, RunAllTasksReport rpt)
        {
            rpt("Начало выполнения задания \"" + GetArticulDisplay(item.Articul) + "\"");
            try
            {
                Status status = StatusModel.GetByArticul("closewithtrace", StatusScope.Bill);
                foreach (Bill bill in BillModel.GetByStatusID(StatusModel.GetByArticul("fence", StatusScope.Bill).ID))
                {
                    if ((DateTime.Now - bill.CreateDate).TotalDays > 60.0)
                    {
                        rpt("Накладная " + bill.IDPub + " находится в статусе \"Создана\" более 60 дней и будет автоматически закрыта");
                        BillModel.SetStatus(bill, status, 0, false);
                    }
                }
                rpt("Конец выполнения задания \"" + GetArticulDisplay(item.Articul) + "\"");
            }
            catch (Exception exception)
            {
                rpt("Ошибка при выполнении задания \"" + GetArticulDisplay(item.Articul) + "\". Текст ошибки:" + exception.Message);
            }
        }
        /// <summary>
        /// Receives each progress or error line as soon as it is produced. The caller decides where
        /// the text goes.
        /// </summary>
        public delegate void RunAllTasksReport(string reportStr);
    }
}
