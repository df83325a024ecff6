/*
 * Reads and writes SLA calendar-day records through SQL Server stored procedures, opening a new
 * connection for each call. Add and Upd turn the given date into a whole-day window of seconds
 * counted from 1970 (00:00:00 to 23:59:59) using GetUnixtime, then send that window with the date,
 * holiday flag and name, while Del removes a record by ID. The lookup methods run a procedure and
 * pass the open reader to GetFromReader for one row or to GetCollectionFromReader for many rows,
 * which is why both helpers must run before the reader is closed. Errors thrown inside each try
 * block are rethrown as a plain Exception that carries only the original message. No state is kept
 * between calls.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

using DaltaNia.Utils;

using PostSharp.Aspects;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Has only static methods and no fields, so callers can use it from any thread without
    /// creating an instance.
    /// </summary>
    public class SLAManager
    {
        /// <summary>
        /// Maps the row the reader is currently on, so the caller must already have called Read and
        /// got true. The column names must match those returned by the SLA procedures, because each
        /// value is pulled by name through SqlFunctions.ReaderGet.
        /// </summary>
        public static Data.SLA GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            long startInterval;
            SqlFunctions.ReaderGet(reader, "StartInterval", out startInterval);
            long endInterval;
            SqlFunctions.ReaderGet(reader, "EndInterval", out endInterval);
            System.DateTime calendarDate;
            SqlFunctions.ReaderGet(reader, "CalendarDate", out calendarDate);
            bool isHoliday;
            SqlFunctions.ReaderGet(reader, "IsHoliday", out isHoliday);
            string name;
            SqlFunctions.ReaderGet(reader, "Name", out name);

            // The arguments follow the Data.SLA constructor order, and the two interval values are
            // passed before the date.
            Data.SLA item = new Data.SLA(id, startInterval, endInterval, calendarDate, isHoliday, name);

            return item;
        }
        
        /// <summary>
        /// Чтение данных из SqlDataReader
        /// </summary>
        /// <param name="reader">SqlDataReader</param>
        /// <returns>Коллекцию</returns>
        public static List<Data.SLA> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Data.SLA> itemsList = new List<Data.SLA>();

            // Stops when Read returns false. An empty result gives an empty list, and the reader
            // is left at its end for the caller to close.
            while (reader.Read())
            {
                itemsList.Add(GetFromReader(reader));
            }

            return itemsList;
        }

        /// <summary>
        /// Subtracts the DateTime fields directly and does no time-zone conversion, so the date is
        /// counted as given. For example, a value exactly one day after the start point gives
        /// 86400, and dates before 1970 give negative seconds.
        /// </summary>
        protected static double GetUnixtime(System.DateTime calendarDate)
        {
            System.DateTime sTime = new System.DateTime(1970, 1, 1);
            System.TimeSpan calcTs = calendarDate - sTime;
            double seconds = calcTs.TotalSeconds;

            return seconds;
        }

        [Logger]
        public static void Add(System.DateTime calendarDate, bool isHoliday, string name, int userId)
        {
            // Truncates to the start and end of the same day and drops the time of day. For a date
            // one day after 1970 began, at any hour, this gives startInterval 86400 and
            // endInterval 172799 (86400 + 86399).
            System.DateTime startInt = new System.DateTime(calendarDate.Year, calendarDate.Month, calendarDate.Day, 0, 0, 0);
            System.DateTime endInt = new System.DateTime(calendarDate.Year, calendarDate.Month, calendarDate.Day, 23, 59, 59);

            // TotalSeconds is a whole number here because every part of the value is in whole
            // seconds, so the rounding in Convert.ToInt64 changes nothing.
            long startInterval = System.Convert.ToInt64(GetUnixtime(startInt));
            long endInterval = System.Convert.ToInt64(GetUnixtime(endInt));

            // The using blocks dispose of the command and the connection even when an exception
            // escapes, and this includes a failure in Open, which sits outside the try.
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SLAAdd", connection))
            {
                // 4. Open the connection
                connection.Open();

                try
                {
                    // 1. Specify that we are dealing with a Stored Procedure
                    command.CommandType = CommandType.StoredProcedure;

                    // 2. Specify parameters
                    SqlFunctions.SetParam(command, "@StartInterval", startInterval);
                    // Both ends of the window count from the same start point, so the end is
                    // always 86399 seconds after the start.
                    SqlFunctions.SetParam(command, "@EndInterval", endInterval);
                    // The untruncated calendarDate is sent, so any time of day it holds reaches
                    // the procedure together with the truncated interval.
                    SqlFunctions.SetParam(command, "@CalendarDate", calendarDate);
                    SqlFunctions.SetParam(command, "@IsHoliday", isHoliday);
                    SqlFunctions.SetParam(command, "@Name", name);

                    // 3. Execute the procedure
                    int retVal = command.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    // Callers get a new Exception with the same message, and the original
                    // exception is not attached as its inner exception.
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    // 5. Close the connection after SQL command completes
                    connection.Close();
                }
            }
        }

        [Logger]
        public static void Upd(int id, System.DateTime calendarDate, bool isHoliday, string name, int userId)
        {
            // This is the same midnight-to-23:59:59 truncation that Add uses, so a record keeps
            // the same interval whether it was added or updated.
            System.DateTime startInt = new System.DateTime(calendarDate.Year, calendarDate.Month, calendarDate.Day, 0, 0, 0);
            System.DateTime endInt = new System.DateTime(calendarDate.Year, calendarDate.Month, calendarDate.Day, 23, 59, 59);

            long startInterval = System.Convert.ToInt64(GetUnixtime(startInt));
            long endInterval = System.Convert.ToInt64(GetUnixtime(endInt));

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SLAUpd", connection))
            {
                // 4. Open the connection
                connection.Open();

                try
                {
                    // 1. Specify that we are dealing with a Stored Procedure
                    command.CommandType = CommandType.StoredProcedure;

                    // 2. Specify parameters
                    SqlFunctions.SetParam(command, "@ID", id);
                    SqlFunctions.SetParam(command, "@StartInterval", startInterval);
                    SqlFunctions.SetParam(command, "@EndInterval", endInterval);
                    SqlFunctions.SetParam(command, "@CalendarDate", calendarDate);
                    SqlFunctions.SetParam(command, "@IsHoliday", isHoliday);
                    SqlFunctions.SetParam(command, "@Name", name);

                    // 3. Execute the procedure
                    int retVal = command.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    // 5. Close the connection after SQL command completes
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Sends only the ID to SLADel, and the number of affected rows is not checked.
        /// </summary>
        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SLADel", connection))
            {
                // 4. Open the connection
                connection.Open();

                try
                {
                    // 1. Specify that we are dealing with a Stored Procedure
                    command.CommandType = CommandType.StoredProcedure;

                    // 2. Specify parameters
                    SqlFunctions.SetParam(command, "@ID", id);

                    // 3. Execute the procedure
                    int retVal = command.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    // 5. Close the connection after SQL command completes
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns null when the procedure returns no rows. If it returns several rows, only the
        /// first is mapped.
        /// </summary>
        public static Data.SLA GetByCalendarDate(System.DateTime calendarDate)
        {
            Data.SLA sla = null;

            //create a connection
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SLAGetByCalendarDate", connection))
            {
                // Open sits outside the try, so an open failure is passed on unwrapped and not
                // through the catch below.
                connection.Open(); //open the connection

                try
                {
                    //specify that we are dealing with a Stored Procedure
                    command.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(command, "@CalendarDate", calendarDate);

                    // The reader is closed only on the success path. If mapping throws, the
                    // connection close in finally ends it.
                    SqlDataReader reader = command.ExecuteReader(); //execute the query    

                    // HasRows guards the single Read, so GetFromReader is never called on a reader
                    // that has no current row.
                    if (reader.HasRows)
                    {
                        reader.Read();

                        sla = GetFromReader(reader);
                    }

                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    connection.Close(); //close the connection
                }
            }

            return sla;
        }

        /// <summary>
        /// Получение данных из таблицы по ID
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>Объект</returns>
        public static Data.SLA GetByID(int id)
        {
            // Stays null if SLAGetByID returns no rows, and that null is what the method returns.
            Data.SLA item = null;

            //create a connection
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using(SqlCommand command = new SqlCommand("SLAGetByID", connection))
            {
                connection.Open(); //open the connection

                try
                {
                    //specify that we are dealing with a Stored Procedure
                    command.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(command, "@ID", id);
                
                    SqlDataReader reader = command.ExecuteReader(); //execute the query    

                    // Only the first row is read, so any extra rows that share the ID are ignored.
                    if (reader.HasRows)
                    {
                        reader.Read();

                        item = GetFromReader(reader);
                    }

                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    connection.Close(); //close the connection
                }
            }
            
            return item;
        }

        /// <summary>
        /// Получение данных из таблицы по Year
        /// </summary>
        /// <param name="year">Year</param>
        /// <returns>Коллекция</returns>
        public static List<Data.SLA> GetByYear(int year)
        {
            // This empty list is replaced by the one built from the reader. It is returned as it
            // is only if an exception leaves the method first, and since the exception is
            // rethrown, callers in practice always get the built list.
            List<Data.SLA> itemsList = new List<Data.SLA>();

            //create a connection
            using(SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SLAGetByYear", connection))
            {
                connection.Open(); //open the connection

                try
                {
                    //specify that we are dealing with a Stored Procedure
                    command.CommandType = CommandType.StoredProcedure;

                    // The filter by @Year is done inside SLAGetByYear, and no date calculation
                    // happens on this side.
                    SqlFunctions.SetParam(command, "@Year", year);

                    SqlDataReader reader = command.ExecuteReader(); //execute the query    

                    // This must run before reader.Close, because GetCollectionFromReader reads
                    // rows from the live reader.
                    itemsList = GetCollectionFromReader(reader);

                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    connection.Close(); //close the connection
                }
            }

            return itemsList;
        }

        /// <summary>
        /// Получение всех данных
        /// </summary>
        /// <returns>Коллекция</returns>
        public static List<Data.SLA> GetAll()
        {
            // An empty table produces an empty list, not null.
            List<Data.SLA> itemsList = new List<Data.SLA>();
            
            //create a connection
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SLAGetAll", connection))
            {
                connection.Open(); //open the connection

                try
                {
                    //specify that we are dealing with a Stored Procedure
                    command.CommandType = CommandType.StoredProcedure;

                    // No parameters are set because SLAGetAll takes none.
                    SqlDataReader reader = command.ExecuteReader(); //execute the query    

                    itemsList = GetCollectionFromReader(reader);

                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    connection.Close(); //close the connection
                }
            }
            
            return itemsList;
        }

        /// <summary>
        /// Returns the year values that SLAGetAllYears lists, in the order the procedure gives
        /// them, with no sorting or removal of duplicates on this side.
        /// </summary>
        public static List<int> GetAllYears()
        {
            List<int> itemsList = new List<int>();
            
            //create a connection
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("SLAGetAllYears", connection))
            {
                connection.Open(); //open the connection

                try
                {
                    //specify that we are dealing with a Stored Procedure
                    command.CommandType = CommandType.StoredProcedure;

                    SqlDataReader reader = command.ExecuteReader(); //execute the query    

                    while (reader.Read())
                    {
                        // Reads a column named year and converts it through its text form, so any
                        // column type whose text is an integer will work.
                        itemsList.Add(System.Convert.ToInt32(reader["year"].ToString()));
                    }

                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    connection.Close(); //close the connection
                }
            }
            
            return itemsList;
        }
    }
}
