/*
 * Runs every scheduled task once against the database and checks the bill statuses left behind: a
 * bill backdated 61 days becomes closewithtrace, a fresh one stays fence, and a bill with a
 * delivery delay of 5 and its status time backdated by 3 becomes deliveryexpired. The test clears
 * each task's last-run date so every task counts as due. It then collects the run's report lines
 * and requires each task's new run time to fall after the start mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Model;
using MySqlConnector;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>The scheduled bill jobs through SheduledTasksModel, against MariaDB.</summary>
    public class SheduledTasksTests
    {
        [Fact]
        public void RunAllTasksClosesOldBillsExpiresLateDeliveriesAndMarksTheRun()
        {
            Bill old = BillTests.NewBill(false);
            Bill young = BillTests.NewBill(false);
            BillSearchTests.Backdate(old.ID, "CreateDate", 61);
            Bill delayed = BillTests.NewBill(true);
            BillModel.DeliveryDelay(delayed.ID, "задержка", 5);
            BillSearchTests.Backdate(delayed.ID, "SetStatusTime", 3);
            // Starts the mark two seconds back to leave a margin for the >= check on the stamps
            // written during the run.
            DateTime started = DateTime.Now.AddSeconds(-2);
            // Test setup only: make every task due, as on a fresh database.
            using (MySqlConnection conn = new MySqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (MySqlCommand cmd = new MySqlCommand("UPDATE SheduledTasks SET LastExecuteDate = NULL", conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }

            List<string> report = new List<string>();
            SheduledTasksModel.RunAllTasks(report.Add);

            Assert.All(SheduledTasksModel.GetAll(), t => Assert.True(t.LastExecuteDate >= started));
            Assert.Equal("closewithtrace", BillModel.GetByID(old.ID).StatusArticul);
            Assert.Equal("fence", BillModel.GetByID(young.ID).StatusArticul);
            Assert.Equal("deliveryexpired", BillModel.GetByID(delayed.ID).StatusArticul);
            Assert.DoesNotContain(report, r => r.Contains("Ошибка"));
        }
    }
}
