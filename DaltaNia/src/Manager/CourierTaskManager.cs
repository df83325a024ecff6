/*
 * Stores and loads courier tasks in SQL Server, each public data method running one stored
 * procedure over its own freshly opened connection. Enum values are turned into fixed text codes
 * before they are sent (GetStatusString, GetObjectScopeString,
 * RegionsBindingScopeManager.GetScopeString), and text read back is turned into enums by the
 * matching parse methods. Every row read goes through GetFromReader, and every list query goes
 * through GetCollectionFromReader, so a change to the result-set columns only needs to be made
 * there. Empty strings become NULL on writes and NULL becomes an empty string on reads for several
 * contact fields. Any failure inside a command is re-raised as a plain Exception that keeps only
 * the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using DaltaNia.Manager;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    /// <summary>
    /// A static-only helper. It holds no fields, so calls share no state except the database
    /// itself, and any order of calls is allowed.
    /// </summary>
    class CourierTaskManager
    {
        #region Вспомогательные функции

        #region GetStatus
        /// <summary>
        /// Parses a status code case-insensitively: "success" becomes "SUCCESS" and then Success. A
        /// null argument throws NullReferenceException at ToUpper, because the switch is evaluated
        /// before any default applies.
        /// </summary>
        public static CourierTaskStatus GetStatus(string statusStr)
        {
            // This is the fallback for any text the switch does not match. An unknown code such as
            // "DONE" therefore becomes Active instead of failing, so bad data in the Status column
            // shows up as an active task.
            CourierTaskStatus status = CourierTaskStatus.Active;

            switch (statusStr.ToUpper())
            {
                case "ACTIVE":
                    status = CourierTaskStatus.Active;
                    break;
                case "SUCCESS":
                    status = CourierTaskStatus.Success;
                    break;
                case "FAILURE":
                    status = CourierTaskStatus.Failure;
                    break;
            }

            return status;
        }
        #endregion

        #region GetStatusString
        public static string GetStatusString(CourierTaskStatus status)
        {
            string result = String.Empty;
            switch (status)
            {
                case CourierTaskStatus.Active :
                    result = "Active";
                    break;
                case CourierTaskStatus.Success :
                    result = "Success";
                    break;
                case CourierTaskStatus.Failure :
                    result = "Failure";
                    break;
            }
            return result; 
        }
        #endregion

        
        #region string GetStatusStringDisplay(CourierTaskStatus)
        /// <summary>
        /// Returns user-facing labels only. They are never sent to the database, and GetStatus
        /// cannot parse them, so they must not be used where a stored code is expected.
        /// </summary>
        public static string GetStatusStringDisplay(CourierTaskStatus status)
        {
            string result = String.Empty;
            switch (status)
            {
                case CourierTaskStatus.Active:
                    result = "Активный";
                    break;
                case CourierTaskStatus.Success:
                    result = "Успешно выполнен";
                    break;
                case CourierTaskStatus.Failure:
                    result = "Не выполнен";
                    break;
            }
            return result;
        } 
        #endregion

        #region GetObjectScope objectScope
        /// <summary>
        /// Same pattern as GetStatus: ToUpper makes "request" match "REQUEST", a null argument
        /// throws NullReferenceException, and any unmatched text falls back to Bill.
        /// </summary>
        public static CourierTaskObjectScope GetObjectScope(string objectScopeStr)
        {
            CourierTaskObjectScope objectScope = CourierTaskObjectScope.Bill;

            switch (objectScopeStr.ToUpper())
            {
                case "BILL":
                    objectScope = CourierTaskObjectScope.Bill;
                    break;
                case "REQUEST":
                    objectScope = CourierTaskObjectScope.Request;
                    break;
            }

            return objectScope;
        } 
        #endregion

        #region GetObjectScopeString(CourierTaskObjectScope)
        public static string GetObjectScopeString(CourierTaskObjectScope objectScope)
        {
            string result = String.Empty;
            switch (objectScope )
            {
                case CourierTaskObjectScope.Bill:
                    result = "Bill";
                    break;
                case CourierTaskObjectScope.Request:
                    result = "Request";
                    break;
            }

            return result; 
        }
        #endregion

        #region GetObjectScopeStringDisplay
        /// <summary>
        /// Display labels for the two object scopes, meant for the UI only; they are not valid
        /// input for GetObjectScope.
        /// </summary>
        public static string GetObjectScopeStringDisplay(CourierTaskObjectScope objectScope)
        {            
            string result = String.Empty;
            switch (objectScope)
            {
                case CourierTaskObjectScope.Bill:
                    result = "Накладная";
                    break;
                case CourierTaskObjectScope.Request:
                    result = "Заявка";
                    break;
            }

            return result; 
        }
        #endregion

        #region GetFromReader
        /// <summary>
        /// Builds one CourierTask from the row the reader is currently on. The caller must already
        /// have called Read and got true, as GetByID and GetCollectionFromReader do. The method
        /// does not advance the reader.
        /// </summary>
        public static CourierTask GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);

            int objectID;
            string objectScope;
            int managerID, courierID;
            bool isDelivery;
            string status;
            string address;
            string comment;
            DateTime createDate;
            DateTime executionDate;
            // The date and numeric fields declared nullable here are the ones that can be absent
            // for a task. CreateDate and ExecutionDate are read into non-nullable DateTime values.
            DateTime? closeDate;
            int placeID;
            string placeScope;
            string placeName;
            string contactName;
            string contactEMail;
            string contactPhone;
            bool isHighPriority;
            string description;
            string courierLastName;
            string courierFirstName;
            string courierPatronymic;
            string contactCompany;
            double? paySumm;
            double? weight;
            int? numberOfSeats;
            DateTime? executedDate;
            string clientLFP;
            string objectIDDisplay;
            int? agentID;

            // Each column is fetched by name through SqlFunctions.ReaderGet, so the order of these
            // calls does not matter. Every procedure whose rows reach this method must return all
            // of these column names.
            SqlFunctions.ReaderGet(reader, "ObjectIDDisplay", out objectIDDisplay);
            SqlFunctions.ReaderGet(reader, "ObjectID", out objectID);
            SqlFunctions.ReaderGet(reader, "ObjectScope", out objectScope);
            SqlFunctions.ReaderGet(reader, "ManagerID", out managerID);
            SqlFunctions.ReaderGet(reader, "CourierID", out courierID);
            SqlFunctions.ReaderGet(reader, "IsDelivery", out isDelivery);
            SqlFunctions.ReaderGet(reader, "Status", out status);
            SqlFunctions.ReaderGet(reader, "Address", out address);
            SqlFunctions.ReaderGet(reader, "Comment", out comment);
            SqlFunctions.ReaderGet(reader, "CreateDate", out createDate);
            SqlFunctions.ReaderGet(reader, "ExecutionDate", out executionDate);
            SqlFunctions.ReaderGet(reader, "CloseDate", out closeDate);
            SqlFunctions.ReaderGet(reader, "PlaceID", out placeID);
            SqlFunctions.ReaderGet(reader, "PlaceScope", out placeScope);
            SqlFunctions.ReaderGet(reader, "PlaceName", out placeName);
            SqlFunctions.ReaderGet(reader, "ContactName", out contactName);
            SqlFunctions.ReaderGet(reader, "ContactEMail", out contactEMail);
            SqlFunctions.ReaderGet(reader, "ContactPhone", out contactPhone);
            SqlFunctions.ReaderGet(reader, "IsHighPriority", out isHighPriority);
            SqlFunctions.ReaderGet(reader, "Description", out description);
            SqlFunctions.ReaderGet(reader, "CourierLastName", out courierLastName);
            SqlFunctions.ReaderGet(reader, "CourierFirstName", out courierFirstName);
            SqlFunctions.ReaderGet(reader, "CourierPatronymic", out courierPatronymic);
            SqlFunctions.ReaderGet(reader, "ContactCompany", out contactCompany);
            SqlFunctions.ReaderGet(reader, "PaySumm", out paySumm);
            SqlFunctions.ReaderGet(reader, "Weight", out weight);
            SqlFunctions.ReaderGet(reader, "NumberOfSeats", out numberOfSeats);
            SqlFunctions.ReaderGet(reader, "ExecutedDate", out executedDate);
            SqlFunctions.ReaderGet(reader, "ClientLFP", out clientLFP);
            SqlFunctions.ReaderGet(reader, "AgentID", out agentID);

            // These four text fields become empty strings when the column is NULL. Add and Upd
            // turn empty strings back into NULL, so a task read here and saved unchanged through
            // Upd keeps NULL in the database. Other text fields, such as ContactName, keep
            // whatever ReaderGet produced.
            if (contactPhone == null) contactPhone = String.Empty;
            if (contactEMail == null) contactEMail = String.Empty;
            if (description == null) description = String.Empty;
            if (comment == null) comment = String.Empty;

            // Place scope text is converted by RegionsBindingScopeManager. Object scope and
            // status, on the next lines, go through this class's parsers, which fall back to Bill
            // and Active for unknown text.
            RegionsBindingScope placeScope2 = RegionsBindingScopeManager.GetScope(placeScope);            

            CourierTaskObjectScope objectScope2 = GetObjectScope(objectScope);
            CourierTaskStatus status2 = GetStatus(status);
            
            // The arguments are positional, so their order must match the CourierTask constructor
            // exactly. Swapping two arguments of the same type, such as courierLastName and
            // courierFirstName or paySumm and weight, would compile and silently mix the fields
            // up.
            CourierTask result = new CourierTask(id,
                                                 objectID,
                                                 objectScope2,
                                                 managerID,
                                                 courierID,
                                                 isDelivery,
                                                 status2,
                                                 address,
                                                 comment,
                                                 createDate,
                                                 executionDate,
                                                 closeDate,
                                                 placeID,
                                                 placeScope2,
                                                 placeName,
                                                 contactName,
                                                 contactEMail,
                                                 contactPhone,
                                                 isHighPriority,
                                                 description,
                                                 courierLastName,
                                                 courierFirstName,
                                                 courierPatronymic,
                                                 contactCompany,
                                                 paySumm,
                                                 weight,
                                                 numberOfSeats,
                                                 executedDate,
                                                 clientLFP,
                                                 objectIDDisplay,
                                                 agentID);

            return result;
        } 
        #endregion

        #region GetCollectionFromReader
        /// <summary>
        /// Calls Read until it returns false and maps each row through GetFromReader. An empty
        /// result set gives an empty list, never null. The reader is left exhausted and still open;
        /// the caller closes it.
        /// </summary>
        public static List<CourierTask> GetCollectionFromReader(SqlDataReader reader)
        {
            List<CourierTask> result = new List<CourierTask>();
            while (reader.Read())
            {
                result.Add(GetFromReader(reader));
            }
            return result;
        } 
        #endregion

        #endregion

        #region Calssic CRUD methods

        #region Del(int id)
        public static void Del(int id, int authorId)
        {
            // The using statements dispose the command and the connection even when an exception
            // escapes the try block.
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskDel", connection))
            {
                // Open sits before the try block. A connection failure therefore escapes with its
                // original exception type, while failures after this point are re-wrapped by the
                // catch below.
                connection.Open();
                try
                {
                    // GetByID opens a second, separate connection while this one is already open.
                    // If the lookup throws, the catch re-wraps the error and CourierTaskDel is not
                    // executed.
                    CourierTask courierTask = GetByID(id);
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ID", id);                
                    command.ExecuteNonQuery();                
                }
                catch (Exception ex)
                {
                    // Callers get a plain System.Exception that carries only the message text. The
                    // original type (for example SqlException), its error number and the inner
                    // exception are not passed on, so callers can only inspect Message.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
        } 
        #endregion

        #region int Add
        /// <summary>
        /// Inserts a task through CourierTaskAdd and returns the integer that the procedure
        /// returns. Enums are sent as their text codes, and email, phone and description are sent
        /// as NULL when they are empty strings. Only the parameters set in this method reach the
        /// procedure; authorId is not among them.
        /// </summary>
        public static int Add(int objectId, CourierTaskObjectScope objectScope, int managerId, int courierId,
            bool isDelivery, CourierTaskStatus status, string address, 
            DateTime executionDate, int placeId, RegionsBindingScope placeScope, bool isHighPriority, 
            string contactName, string contactEMail, string contactPhone,
            string description, string contactCompany, double? paySumm, int? numberOfSeats, double? weight, string objectIDDisplay, int authorId)
        {
            // Zero is only the initial value. On success it is overwritten with the procedure's
            // return value, and on failure the method throws instead of returning.
            int returnValue = 0;            

            string objectScopeString = GetObjectScopeString(objectScope);
            string statusString = GetStatusString(status);
            string scopeString = RegionsBindingScopeManager.GetScopeString(placeScope);

            // Only an exact empty string becomes null here; a null argument stays null. A
            // whitespace value such as " " is sent unchanged. The same rule applies to phone and
            // description below.
            string contactEMail2 = null;
            if (contactEMail != String.Empty) contactEMail2 = contactEMail;

            string contactPhone2 = null;
            if (contactPhone != String.Empty) contactPhone2 = contactPhone;

            string description2 = null;
            if (description != String.Empty) description2 = description;

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskAdd", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ObjectID", objectId);
                    SqlFunctions.SetParam(command, "@ObjectScope", objectScopeString);
                    SqlFunctions.SetParam(command, "@ManagerID", managerId);
                    SqlFunctions.SetParam(command, "@CourierID", courierId);
                    SqlFunctions.SetParam(command, "@IsDelivery", isDelivery);
                    SqlFunctions.SetParam(command, "@Status", statusString);
                    SqlFunctions.SetParam(command, "@Address", address);
                    SqlFunctions.SetParam(command, "@ExecutionDate", executionDate);
                    SqlFunctions.SetParam(command, "@PlaceID", placeId);
                    SqlFunctions.SetParam(command, "@PlaceScope", scopeString);
                    SqlFunctions.SetParam(command, "@IsHighPriority", isHighPriority);
                    // ContactName, ContactCompany and ObjectIDDisplay are not normalised, so an
                    // empty string for these is sent as an empty string, not NULL.
                    SqlFunctions.SetParam(command, "@ContactName", contactName);
                    SqlFunctions.SetParam(command, "@ContactEMail", contactEMail2);
                    SqlFunctions.SetParam(command, "@ContactPhone", contactPhone2);
                    SqlFunctions.SetParam(command, "@Description", description2);
                    SqlFunctions.SetParam(command, "@ContactCompany", contactCompany);
                    SqlFunctions.SetParam(command, "@PaySumm", paySumm);
                    SqlFunctions.SetParam(command, "@Weight", weight);
                    SqlFunctions.SetParam(command, "@NumberOfSeats", numberOfSeats);
                    SqlFunctions.SetParam(command, "@ObjectIDDisplay", objectIDDisplay);
                    // This parameter is added after the inputs and read only after
                    // ExecuteNonQuery. A SQL Server procedure always returns an int (0 when it has
                    // no RETURN statement), so the cast to int expects that value.
                    command.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    command.ExecuteNonQuery();
                    returnValue = (int)command.Parameters["RETURN_VALUE"].Value;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return returnValue;
        } 
        #endregion

        #region void Upd(...)
        /// <summary>
        /// Overwrites one task through CourierTaskUpd, sending the same fields as Add plus the ID,
        /// comment, close and executed dates, and ClientLFP. Only the parameters set below reach
        /// the procedure; isClose and authorId are not among them.
        /// </summary>
        public static void Upd(int id, int objectId, CourierTaskObjectScope objectScope, int managerId, 
            int courierId, bool isDelivery, CourierTaskStatus status, string address, 
            DateTime executionDate, int placeId, RegionsBindingScope placeScope, bool isHighPriority, string contactName, 
            string contactEMail, string contactPhone, string description, string comment, DateTime? closeDate, 
            bool isClose, string contactCompany, Double? paySumm, int? numberOfSeats, double? weight,
            DateTime? executedDate, string clientLFP, int authorId)
        {
            // These conversions use the same text codes as Add, so a task saved by either method
            // is read back by GetFromReader with the same enum values.
            string objectScopeString = GetObjectScopeString(objectScope);            
            string statusString = GetStatusString(status);
            string scopeString = RegionsBindingScopeManager.GetScopeString(placeScope);

            string contactEMail2 = null;
            if (contactEMail != String.Empty) contactEMail2 = contactEMail;

            string contactPhone2 = null;
            if (contactPhone != String.Empty) contactPhone2 = contactPhone;

            string description2 = null;
            if (description != String.Empty) description2 = description;

            // Comment is normalised like email, phone and description: "" is sent as NULL. This
            // matches GetFromReader, which turns a NULL Comment back into "".
            string comment2 = null;
            if (comment != String.Empty) comment2 = comment;

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskUpd", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ID", id);
                    SqlFunctions.SetParam(command, "@ObjectID", objectId);
                    SqlFunctions.SetParam(command, "@ObjectScope", objectScopeString);
                    SqlFunctions.SetParam(command, "@ManagerID", managerId);
                    SqlFunctions.SetParam(command, "@CourierID", courierId);
                    SqlFunctions.SetParam(command, "@IsDelivery", isDelivery);
                    SqlFunctions.SetParam(command, "@Status", statusString);
                    SqlFunctions.SetParam(command, "@Address", address);
                    SqlFunctions.SetParam(command, "@ExecutionDate", executionDate);
                    SqlFunctions.SetParam(command, "@PlaceID", placeId);
                    SqlFunctions.SetParam(command, "@PlaceScope", scopeString);
                    SqlFunctions.SetParam(command, "@IsHighPriority", isHighPriority);
                    SqlFunctions.SetParam(command, "@ContactName", contactName);
                    SqlFunctions.SetParam(command, "@ContactEMail", contactEMail2);
                    SqlFunctions.SetParam(command, "@ContactPhone", contactPhone2);
                    SqlFunctions.SetParam(command, "@Description", description2);
                    SqlFunctions.SetParam(command, "@Comment", comment2);
                    // CloseDate and ExecutedDate are nullable and are passed to SetParam as they
                    // arrive. How a null becomes a database value is left to SetParam.
                    SqlFunctions.SetParam(command, "@CloseDate", closeDate);                
                    SqlFunctions.SetParam(command, "@ContactCompany", contactCompany);
                    SqlFunctions.SetParam(command, "@PaySumm", paySumm);
                    SqlFunctions.SetParam(command, "@Weight", weight);
                    SqlFunctions.SetParam(command, "@NumberOfSeats", numberOfSeats);
                    SqlFunctions.SetParam(command, "@ExecutedDate", executedDate);
                    SqlFunctions.SetParam(command, "@ClientLFP", clientLFP);
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
        }
        #endregion

        #region GetByObjectID
        public static List<CourierTask> GetByObjectID(int objectId, CourierTaskObjectScope objectScope)
        {
            string objectScopeString = GetObjectScopeString(objectScope);
            List<CourierTask> result = new List<CourierTask>();

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskGetByObjectID", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ObjectID", objectId);
                    SqlFunctions.SetParam(command, "@ObjectScope", objectScopeString);
                    // The reader is closed explicitly on success. If mapping a row throws, this
                    // Close is skipped, but closing the connection in the finally block also ends
                    // the open reader.
                    SqlDataReader reader = command.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }
        #endregion

        #region GetByID
        /// <summary>
        /// Returns the task with this ID, or null when the procedure returns no row. If several
        /// rows came back, only the first would be mapped.
        /// </summary>
        public static CourierTask GetByID(int id)
        {
            CourierTask result = null;            

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskGetByID", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ID", id);
                    SqlDataReader reader = command.ExecuteReader();
                    // HasRows is checked before Read, so an empty result skips the mapping and
                    // leaves result as null.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            result = GetFromReader(reader);
                        }
                    }
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }
        #endregion

        #region GetByCourierIDAndDateInterval
        /// <summary>
        /// Passes the courier, both dates and the delivery flag straight to the procedure. Whether
        /// the interval bounds are inclusive, and which date column is filtered, is decided by
        /// CourierTaskGetByCourierIDAndDateInterval, not here.
        /// </summary>
        public static List<CourierTask> GetByCourierIDAndDateInterval(int courierId, DateTime dateFrom, DateTime dateTo, bool isDelivery)
        {
            List<CourierTask> result = new List<CourierTask>();

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskGetByCourierIDAndDateInterval", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@CourierID", courierId);
                    SqlFunctions.SetParam(command, "@DateFrom", dateFrom);
                    SqlFunctions.SetParam(command, "@DateTo", dateTo);
                    SqlFunctions.SetParam(command, "@IsDelivery", isDelivery);
                    SqlDataReader reader = command.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }
        #endregion

        #region GetByManagerID
        /// <summary>
        /// Lists all tasks for one manager ID, mapped through GetCollectionFromReader. An empty
        /// result gives an empty list.
        /// </summary>
        public static List<CourierTask> GetByManagerID(int managerId)
        {
            List<CourierTask> result = new List<CourierTask>();

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskGetByManagerID", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ManagerID", managerId);                
                    SqlDataReader reader = command.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }
        #endregion

        #region GetByPlaceIDAndStatus
        /// <summary>
        /// Filters by place and status. Both enums are converted to text first, so a status value
        /// with no code would be sent as an empty string.
        /// </summary>
        public static List<CourierTask> GetByPlaceIDAndStatus(int placeId, RegionsBindingScope placeScope, CourierTaskStatus status)
        {
            List<CourierTask> result = new List<CourierTask>();
            string statusString = GetStatusString(status);
            string scopeString = RegionsBindingScopeManager.GetScopeString(placeScope);

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskGetByPlaceIDAndStatus", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@PlaceID", placeId);
                    SqlFunctions.SetParam(command, "@PlaceScope", scopeString);
                    SqlFunctions.SetParam(command, "@Status", statusString);
                    SqlDataReader reader = command.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }
        #endregion

        #region GetByIsDeliveryAndStatus
        public static List<CourierTask> GetByIsDeliveryAndStatus(bool isDelivery, CourierTaskStatus status)
        {
            List<CourierTask> result = new List<CourierTask>();
            string statusString = GetStatusString(status);

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskGetByIsDeliveryAndStatus", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@IsDelivery", isDelivery);
                    SqlFunctions.SetParam(command, "@Status", statusString);
                    SqlDataReader reader = command.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }
        #endregion

        #region GetToCourierTasksJournal
        /// <summary>
        /// Feeds a paged, sorted and filtered task list. RowNumberStart and RowNumberEnd may be
        /// null. The user agent IDs, the allowed statuses and the search text are passed as raw
        /// strings whose format is interpreted by the procedure. The order key is uppercased before
        /// it is sent, so "date" and "DATE" reach the procedure as the same value.
        /// </summary>
        public static List<CourierTask> CourierTaskGetToCourierTasksJournal(int placeID, RegionsBindingScope placeScope,
                                                                            DateTime dateFrom, DateTime dateTo,
                                                                            int? rowNumberStart, int? rowNumberEnd,
                                                                            string userAgentsIDsStr, string orderBy, 
                                                                            bool showTaskIsDelivery, bool showTaskIsFence, 
                                                                            string avalStatuses,
                                                                            int managerId,
                                                                            string searchStr)
        {
            List<CourierTask> result = new List<CourierTask>();
            // This conversion runs before the connection opens, so any failure here escapes
            // without the message-only re-wrapping.
            string scopeString = RegionsBindingScopeManager.GetScopeString(placeScope);

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskGetToCourierTasksJournal", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@PlaceID", placeID);
                    SqlFunctions.SetParam(command, "@PlaceScope", scopeString);
                    SqlFunctions.SetParam(command, "@DateFrom", dateFrom);
                    SqlFunctions.SetParam(command, "@DateTo", dateTo);
                    SqlFunctions.SetParam(command, "@RowNumberStart", rowNumberStart);
                    SqlFunctions.SetParam(command, "@RowNumberEnd", rowNumberEnd);
                    SqlFunctions.SetParam(command, "@UserAgentsIDsStr", userAgentsIDsStr);
                    // orderBy must not be null. ToUpper would throw NullReferenceException here,
                    // inside the try, and the caller would receive it re-wrapped as a plain
                    // Exception after the connection had already been opened.
                    SqlFunctions.SetParam(command, "@OrderBy", orderBy.ToUpper());
                    SqlFunctions.SetParam(command, "@ShowTaskIsDelivery", showTaskIsDelivery);
                    SqlFunctions.SetParam(command, "@ShowTaskIsFence", showTaskIsFence);
                    SqlFunctions.SetParam(command, "@AvalStatuses", avalStatuses);
                    SqlFunctions.SetParam(command, "@ManagerID", managerId);                
                    SqlFunctions.SetParam(command, "@SearchStr", searchStr);
                    SqlDataReader reader = command.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        } 
        #endregion 

        #region GetByPlaceID
        /// <summary>
        /// Returns every task for one place, whatever its status. Use GetByPlaceIDAndStatus when
        /// only one status is wanted.
        /// </summary>
        public static List<CourierTask> GetByPlaceID(int placeId, RegionsBindingScope placeScope)
        {
            List<CourierTask> result = new List<CourierTask>();
            string scopeString = RegionsBindingScopeManager.GetScopeString(placeScope);

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("CourierTaskGetByPlaceID", connection))
            {
                connection.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@PlaceID", placeId);
                    SqlFunctions.SetParam(command, "@PlaceScope", scopeString);
                    SqlDataReader reader = command.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return result;
        }
        #endregion

        #endregion
    }
}
