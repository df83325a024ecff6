/*
 * Maps invoice rows returned by SQL Server stored procedures into Invoice objects, and writes
 * invoices back through stored procedures. Each public operation opens its own connection from
 * SqlFunctions.GetConnString, runs one named procedure with parameters set through
 * SqlFunctions.SetParam, and closes the connection in finally, so calls share no connection or
 * state. Read operations either hand the open reader to GetCollectionFromReader, which calls
 * GetFromReader once per row, or call GetFromReader directly for a single row. Add gives back the
 * integer the InvoiceAdd procedure returns, while Upd returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Has no fields and only static members, so its methods can be called in any order and from
    /// any caller without setup.
    /// </summary>
    class InvoiceManager
    {
        #region SP
        /// <summary>
        /// Наполнение объекта из sql'я
        /// </summary>
        /// <param name="reader">sql reader</param>
        /// <returns></returns>
        public static Invoice GetFromReader(SqlDataReader reader)
        {
            // Expects the reader to be positioned on a row already, because it never calls Read
            // itself. Each column is fetched by name through SqlFunctions.ReaderGet into a local
            // of the matching type, so the procedure's result set has to supply all seventeen
            // column names read here.
            int ID; SqlFunctions.ReaderGet(reader, "ID", out ID);
            int ContragentID; SqlFunctions.ReaderGet(reader, "ContragentID", out ContragentID);
            string ContragentName; SqlFunctions.ReaderGet(reader, "ContragentName", out ContragentName);
            // The trace ID, date and author are read into nullable locals, so an invoice can carry
            // none of these three values.
            int? TraceID; SqlFunctions.ReaderGet(reader, "TraceID", out TraceID);
            DateTime? TraceDate; SqlFunctions.ReaderGet(reader, "TraceDate", out TraceDate);
            int? TraceAuthorID; SqlFunctions.ReaderGet(reader, "TraceAuthorID", out TraceAuthorID);
            int StatusID; SqlFunctions.ReaderGet(reader, "StatusID", out StatusID);
            string StatusName; SqlFunctions.ReaderGet(reader, "StatusName", out StatusName);
            string StatusColor; SqlFunctions.ReaderGet(reader, "StatusColor", out StatusColor);
            bool StatusIsTrace; SqlFunctions.ReaderGet(reader, "StatusIsTrace", out StatusIsTrace);
            string StatusArticul; SqlFunctions.ReaderGet(reader, "StatusArticul", out StatusArticul);
            bool StatusIsActive; SqlFunctions.ReaderGet(reader, "StatusIsActive", out StatusIsActive);
            DateTime CreateDate; SqlFunctions.ReaderGet(reader, "CreateDate", out CreateDate);
            int AgentID; SqlFunctions.ReaderGet(reader, "AgentID", out AgentID);
            int BillsInInvoice; SqlFunctions.ReaderGet(reader, "BillsInInvoice", out BillsInInvoice);
            // PrevStatusID is nullable like the trace fields, so an invoice may have no previous
            // status.
            int? PrevStatusID; SqlFunctions.ReaderGet(reader, "PrevStatusID", out PrevStatusID);
            string TraceName; SqlFunctions.ReaderGet(reader, "TraceName", out TraceName);

            // The status colour is stored as a name and read as StatusManager reads it.
            Color statusColor = StatusManager.GetColor(StatusColor);

            // The constructor receives the converted Color rather than the raw StatusColor string.
            // Its other arguments follow the column reads in the same order.
            var d = new Invoice(ID, ContragentID, ContragentName, TraceID, TraceDate, TraceAuthorID, StatusID, StatusName, statusColor,
                StatusIsTrace, StatusArticul, StatusIsActive, CreateDate, AgentID, BillsInInvoice, PrevStatusID, TraceName);

            return d;
        }

        /// <summary>
        /// Consumes the reader from its current position to the end and calls GetFromReader once
        /// per row. A result with no rows gives an empty list, never null. Because the loop calls
        /// Read before mapping, a reader that the caller has already advanced loses the row it was
        /// on.
        /// </summary>
        public static List<Invoice> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Invoice> lst = new List<Invoice>();
            while (reader.Read())
            {
                lst.Add(InvoiceManager.GetFromReader(reader));
            }
            return lst;
        }

        /// <summary>
        /// Добавление накладной
        /// </summary>
        /// <param name="statusID"></param>
        /// <param name="contragentID"></param>
        /// <param name="agentID"></param>
        /// <returns></returns>
        public static int Add(int statusID, int contragentID, int agentID)
        {
            // Is replaced by the procedure's return value on success. Any failure after Open
            // throws, so this initial 0 is never returned.
            int bid = 0;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("InvoiceAdd", con))
            {
                // Open sits outside the try. A failure to connect therefore reaches the caller as
                // the original exception, while failures inside the try are rewrapped by the catch
                // below.
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@AgentID", agentID);
                    SqlFunctions.SetParam(com, "@StatusID", statusID);
                    SqlFunctions.SetParam(com, "@ContragentID", contragentID);
                    // Registers a ReturnValue parameter so the integer that InvoiceAdd returns can
                    // be read once the command has run. The name only serves as the key for
                    // reading it back.
                    com.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    com.ExecuteNonQuery();
                    // The value is cast straight to int and becomes the method's result. For
                    // example, if the procedure ends by returning 57, Add returns 57. The value is
                    // only available after ExecuteNonQuery, which is why it is read here and not
                    // before.
                    bid = (int)com.Parameters["RETURN_VALUE"].Value;
                }
                catch (Exception ex)
                {
                    // Rethrows as a plain Exception that carries only the message. Callers see
                    // neither the original exception type nor an inner exception.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs whether the procedure succeeded or failed. The using blocks then
                    // dispose the command and the connection.
                    con.Close();
                }
            }
            return bid;
        }


        /// <summary>
        /// Обновление накладной.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="statusID"></param>
        /// <param name="contragentID"></param>
        /// <param name="traceID"></param>
        /// <param name="traceDate"></param>
        /// <param name="traceAuthorID"></param>
        /// <param name="prevStatusID"></param>
        public static void Upd(int id, int statusID, int contragentID, int? traceID, DateTime? traceDate, int? traceAuthorID, int? prevStatusID)
        {
            // Every call passes all seven values to InvoiceUpd, and nothing is read back from it.
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("InvoiceUpd", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ID", id);
                    SqlFunctions.SetParam(com, "@StatusID", statusID);
                    SqlFunctions.SetParam(com, "@ContragentID", contragentID);
                    // The trace values and the previous status are passed as nullables.
                    // SqlFunctions.SetParam decides how an empty value reaches the procedure.
                    SqlFunctions.SetParam(com, "@TraceID", traceID);
                    SqlFunctions.SetParam(com, "@TraceDate", traceDate);
                    SqlFunctions.SetParam(com, "@TraceAuthorID", traceAuthorID);
                    SqlFunctions.SetParam(com, "@PrevStatusID", prevStatusID);
                    com.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Получение объекта по id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Invoice GetByID(int id)
        {
            // Stays null when InvoiceGetByID returns no row, which is how an unknown ID shows up
            // to the caller.
            Invoice lst = null;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("InvoiceGetByID", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ID", id);
                    var reader = com.ExecuteReader();

                    // HasRows guards the single Read. Only the first row is mapped, and any
                    // further rows are ignored.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            lst = InvoiceManager.GetFromReader(reader);
                        }
                    }
                    // Is closed inside the try, so this call runs only when mapping succeeded. On
                    // failure, only the connection is closed in finally.
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    con.Close();
                }
            }
            return lst;
        }

        /// <summary>
        /// Получение накладных, в которые добавлена накладная
        /// </summary>
        /// <param name="billID"></param>
        /// <returns></returns>
        public static List<Invoice> GetByBillID(int billID)
        {
            // Starts as an empty list and is replaced by the mapped result, so a bill with no
            // matching rows yields an empty list rather than null.
            List<Invoice> lst = new List<Invoice>();
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("InvoiceGetByBillID", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@BillID", billID);
                    var reader = com.ExecuteReader();
                    // Each row becomes one Invoice, so a single bill can return several invoices.
                    lst = InvoiceManager.GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    con.Close();
                }
            }
            return lst;
        }


        /// <summary>
        /// Получение накладных за период
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static List<Invoice> GetAll(DateTime from, DateTime to)
        {
            // Returns an empty list when the period has no rows.
            List<Invoice> lst = new List<Invoice>();
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("InvoiceGetAll", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    // Both dates are passed as given. Whether either bound is inclusive is decided
                    // inside InvoiceGetAll.
                    SqlFunctions.SetParam(com, "@DateFrom", from);
                    SqlFunctions.SetParam(com, "@DateTo", to);
                    var reader = com.ExecuteReader();
                    lst = InvoiceManager.GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    con.Close();
                }
            }
            return lst;
        }


        /// <summary>
        /// Получение по контрагенту.
        /// </summary>
        /// <param name="contragentID"></param>
        /// <returns></returns>
        public static List<Invoice> GetByContragentID(int contragentID, DateTime from, DateTime to)
        {
            // Follows the same pattern as GetAll, adding the contragent ID alongside the same two
            // date parameters. It yields an empty list when nothing matches.
            List<Invoice> lst = new List<Invoice>();
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("InvoiceGetByContragentID", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ContragentID", contragentID);
                    SqlFunctions.SetParam(com, "@DateFrom", from);
                    SqlFunctions.SetParam(com, "@DateTo", to);
                    var reader = com.ExecuteReader();
                    lst = InvoiceManager.GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    con.Close();
                }
            }
            return lst;
        }

        /// <summary>
        /// Получение по агенту.
        /// </summary>
        /// <param name="agentID"></param>
        /// <returns></returns>
        public static List<Invoice> GetByAgentID(int agentID, DateTime from, DateTime to)
        {
            // Follows the same pattern as GetAll, narrowed by agent ID. It yields an empty list
            // when nothing matches.
            List<Invoice> lst = new List<Invoice>();
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("InvoiceGetByAgentID", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@AgentID", agentID);
                    SqlFunctions.SetParam(com, "@DateFrom", from);
                    SqlFunctions.SetParam(com, "@DateTo", to);
                    var reader = com.ExecuteReader();
                    lst = InvoiceManager.GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    con.Close();
                }
            }
            return lst;
        }
        #endregion
    }
}
