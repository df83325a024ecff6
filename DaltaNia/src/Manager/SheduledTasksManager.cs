/*
 * Loads scheduled tasks from the database and turns their stored text fields into enum values.
 * GetFromReader reads one row and uses GetArticul and GetIntervalType to match the stored strings
 * to enum names without regard to case. Any unknown string becomes Undefined. GetAll maps all rows
 * through GetCollectionFromReader. Execute runs a task by id through a stored procedure, using the
 * same open, rethrow and close pattern as the other managers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Utils;
using DaltaNia.Data;

namespace DaltaNia.Manager
{
    /// <summary>
    /// A static class with no state; each database call uses its own connection.
    /// </summary>
    class SheduledTasksManager
    {
        #region Сервисные методы

        /// <summary>
        /// Наименование артикула задания
        /// </summary>
        /// <param name="articulStr"></param>
        /// <returns></returns>
        public static SheduledTasksArticul GetArticul(string articulStr)
        {
            // Undefined is the default, so a string that matches no enum name gives Undefined
            // rather than an exception.
            SheduledTasksArticul res = SheduledTasksArticul.Undefined;
            foreach (SheduledTasksArticul item in Enum.GetValues(typeof(SheduledTasksArticul)))
            {
                // Both sides are upper-cased before comparing, for example "closebills" becomes
                // "CLOSEBILLS", which equals CloseBills.ToString().ToUpper(), so CloseBills is
                // returned; a null articulStr throws NullReferenceException here.
                if (item.ToString().ToUpper() == articulStr.ToUpper())
                {
                    res = item;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Наименование артикула задания для отображения
        /// </summary>
        /// <param name="articul"></param>
        /// <returns></returns>
        public static string GetArticulDisplay(SheduledTasksArticul articul)
        {
            // Any value not listed in the switch, Undefined included, gives an empty string.
            string res = "";
            switch (articul)
            {
                case SheduledTasksArticul.CloseBills: res = "Закрыть просроченные накладные"; break;
                case SheduledTasksArticul.BillsDeliveryExpired: res = "Выставить просрочку доставки накладных"; break;
            }
            return res;
        }


        /// <summary>
        /// Получить тип интервала
        /// </summary>
        /// <param name="intervalStr"></param>
        /// <returns></returns>
        public static SheduledTasksIntervalType GetIntervalType(string intervalStr)
        {
            // Works the same way as GetArticul, but over the interval-type enum, and returns
            // Undefined when nothing matches.
            SheduledTasksIntervalType res = SheduledTasksIntervalType.Undefined;
            foreach (SheduledTasksIntervalType item in Enum.GetValues(typeof(SheduledTasksIntervalType)))
            {
                if (item.ToString().ToUpper() == intervalStr.ToUpper())
                {
                    res = item;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Заполнение данными из ридера
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static SheduledTasks GetFromReader(SqlDataReader reader)
        {
            int id;
            string articulStr;
            string intervalTypeStr;
            int intervalValue;
            // Declared as a nullable DateTime, so a row can carry no last-execution date.
            DateTime? lastExecuteDate;

            SqlFunctions.ReaderGet(reader, "ID", out id);
            SqlFunctions.ReaderGet(reader, "Articul", out articulStr);
            SqlFunctions.ReaderGet(reader, "IntervalType", out intervalTypeStr);
            SqlFunctions.ReaderGet(reader, "IntervalValue", out intervalValue);
            SqlFunctions.ReaderGet(reader, "LastExecuteDate", out lastExecuteDate);

            // The stored text becomes an enum here; an unknown value arrives as Undefined instead
            // of failing the read.
            SheduledTasksArticul articul = GetArticul(articulStr);
            SheduledTasksIntervalType intervalType = GetIntervalType(intervalTypeStr);

            return new SheduledTasks(id, articul, intervalType, intervalValue, lastExecuteDate);

        }

        /// <summary>
        /// разбор результирующего набора
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static List<SheduledTasks> GetCollectionFromReader(SqlDataReader reader)
        {
            List<SheduledTasks> coll = new List<SheduledTasks>();
            // The reader must start before its first row; an empty result gives an empty list.
            while (reader.Read())
            {
                coll.Add(GetFromReader(reader));
            }
            return coll;
        }


        #endregion

        #region CRUD







        #endregion




        #region Методы выборки


        /// <summary>
        /// Получить все задания
        /// </summary>
        /// <returns></returns>
        public static List<SheduledTasks> GetAll()
        {
            // Replaced by the mapped list, so the method returns an empty list when there are no
            // rows and never null.
            List<SheduledTasks> res = new List<SheduledTasks>();

            using (SqlConnection conn = new SqlConnection(Utils.SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SheduledTasksGetAll", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;

                    SqlDataReader reader = command.ExecuteReader();
                    // The reader is closed after mapping, before the finally block closes the
                    // connection.
                    res = SheduledTasksManager.GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return res;
        }


        /// <summary>
        /// Выполнить
        /// </summary>
        /// <param name="id"></param>
        public static void Execute(int id)
        {
            // Only the task id is passed; the procedure does the task's work, and its affected-row
            // count is ignored.
            using (SqlConnection conn = new SqlConnection(Utils.SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SheduledTasksExecute", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    Utils.SqlFunctions.SetParam(command, "@ID", id);

                    int k = command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Failures reach the caller as a plain Exception carrying only the original
                    // message.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }



        #endregion
    }
}
