/*
 * Maps agent invoice rows from SQL Server stored procedures to AgentInvoice objects and sends
 * invoice creation and updates back through other procedures. Every public method is static and
 * opens its own connection from SqlFunctions.GetConnString, so calls share no state and need no
 * particular order. The reading methods run a procedure and pass the open SqlDataReader to
 * GetCollectionFromReader or GetFromReader. Those turn each row into an AgentInvoice, so every
 * query procedure here must return the same set of named columns. Add and Upd only send
 * parameters; Add reads back the procedure's integer return value.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
using System.Data;
using System;


namespace DaltaNia.Manager
{
    /// <summary>
    /// Holds no fields; the same open, run, wrap-errors and close pattern repeats in every database
    /// method below.
    /// </summary>
    class AgentInvoiceManager
    {
        /// <summary>
        /// Из рида в внутренний объект
        /// </summary>
        /// <param name="reader">Коннект</param>
        /// <returns>AgentInvoice</returns>
        public static AgentInvoice GetFromReader(SqlDataReader reader)
        {
            int id;
            // ReaderGet is chosen by the type of each out variable, and each column is asked for
            // by name. The int, string, bool and DateTime reads below therefore go through
            // different overloads than the nullable int? and DateTime? reads.
            SqlFunctions.ReaderGet(reader, "ID", out id);
            int agentID;
            SqlFunctions.ReaderGet(reader, "AgentID", out agentID);
            string aName;
            SqlFunctions.ReaderGet(reader, "AgentName", out aName);
            int? traceID;
            // TraceID, TraceDate and TraceAuthorID are held in nullable types and handed to
            // AgentInvoice as nullable, unlike the plain int AgentID and StatusID.
            SqlFunctions.ReaderGet(reader, "TraceID", out traceID);
            DateTime? traceDate;
            SqlFunctions.ReaderGet(reader, "TraceDate", out traceDate);
            int? traceAuthorID;
            SqlFunctions.ReaderGet(reader, "TraceAuthorID", out traceAuthorID);
            int statusID;
            SqlFunctions.ReaderGet(reader, "StatusID", out statusID);
            string statusName;
            SqlFunctions.ReaderGet(reader, "StatusName", out statusName);
            string statusColor;
            SqlFunctions.ReaderGet(reader, "StatusColor", out statusColor);
            bool isTrace;
            SqlFunctions.ReaderGet(reader, "StatusIsTrace", out isTrace);
            string statusArticul;
            SqlFunctions.ReaderGet(reader, "StatusArticul", out statusArticul);
            bool statusIsActive;
            SqlFunctions.ReaderGet(reader, "StatusIsActive", out statusIsActive);
            DateTime createDate;
            SqlFunctions.ReaderGet(reader, "CreateDate", out createDate);
            int billsInInvoice;
            SqlFunctions.ReaderGet(reader, "BillsInInvoice", out billsInInvoice);
            int? prevStatus;
            // PrevStatusID is nullable as well, the same as the trace fields and FixedDate, while
            // BillsInInvoice, AuthorID and RequestsInInvoice are plain ints.
            SqlFunctions.ReaderGet(reader, "PrevStatusID", out prevStatus);
            string tName;
            SqlFunctions.ReaderGet(reader, "TraceName", out tName);
            int aID;
            SqlFunctions.ReaderGet(reader, "AuthorID", out aID);
            int rii;
            SqlFunctions.ReaderGet(reader, "RequestsInInvoice", out rii);
            DateTime? fixedDate;
            SqlFunctions.ReaderGet(reader, "FixedDate", out fixedDate);
            // The status color is read by name as StatusManager reads it.
            System.Drawing.Color scol = StatusManager.GetColor(statusColor);
            // The constructor arguments are positional, and many neighbouring ones share the type
            // int (agentID, statusID, billsInInvoice, aID, rii). If two of them are swapped the
            // code still compiles but the fields get the wrong values. The parsed Color is passed
            // here, not the raw statusColor text.
            return new AgentInvoice(id, agentID, aName, traceID, traceDate, traceAuthorID, statusID, statusName, scol, isTrace, statusArticul, statusIsActive, createDate, billsInInvoice, prevStatus, tName, aID, rii, fixedDate);
        }

        /// <summary>
        /// Из рида в коллекцию объектов
        /// </summary>
        /// <param name="reader">Коннект</param>
        /// <returns>Лист аггентских накладных</returns>
        public static List<AgentInvoice> GetCollectionFromReader(SqlDataReader reader)
        {
            // The list is built fresh, so a query with no rows yields an empty list, never null.
            List<AgentInvoice> collection = new List<AgentInvoice>();
            // Each Read moves to the next row, and GetFromReader reads whatever row is current. If
            // a caller has already called Read, that row is skipped. The reader is left open here,
            // and the caller closes it.
            while (reader.Read())
            {
                collection.Add(GetFromReader(reader));
            }

            return collection;
        }

        /// <summary>
        /// Создает накладную
        /// </summary>
        /// <param name="statusID">статус, со значиением "Подсчет"</param>
        /// <param name="agentID">контрагент</param>
        /// <param name="authorID">автор</param>
        public static int Add(int statusID, int agentID, int authorID)
        {
            // Add is the one method in this class that returns a value from the database rather
            // than rows.
            int res = 0;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentInvoiceAdd", conn))
            {
                // Open is outside the try block. A failure to connect therefore reaches the caller
                // with its original exception type and is not rewrapped by the catch below.
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@AgentID", agentID);
                    SqlFunctions.SetParam(cmd, "@AuthorID", authorID);
                    SqlFunctions.SetParam(cmd, "@StatusID", statusID);
                    // A ReturnValue parameter captures the integer given by the procedure's RETURN
                    // statement. SQL Server always supplies one, 0 when the procedure returns no
                    // explicit value, so the cast below has a value to convert.
                    cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    // The result is whatever AgentInvoiceAdd returns, passed to the caller
                    // unchanged.
                    res = (int)cmd.Parameters["RETURN_VALUE"].Value;
                }
                catch (Exception ex)
                {
                    // A failure while setting parameters or running the procedure reaches the
                    // caller as a plain Exception carrying only the message text. Its original
                    // type, stack and inner exception are not attached.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Close runs even when the catch rethrows. The using block then disposes the
                    // already closed connection, and SqlConnection tolerates this.
                    conn.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// Обновляет счет
        /// </summary>
        /// <param name="id">ID накладной</param>
        /// <param name="statusID">ID статуса</param>
        /// <param name="agentID">ID контрагента</param>
        /// <param name="traceID">ID статуса/плана</param>
        /// <param name="traceDate">время плана</param>
        /// <param name="traceAuthorID">ID автора плана</param>
        public static void Upd(int id, int statusID, int agentID, int? traceID, DateTime? traceDate, int? traceAuthorID, int? prevStatusID, DateTime? fixedDate)
        {
            // Sends ID, status, trace fields, previous status and fixed date to AgentInvoiceUpd
            // through ExecuteNonQuery. Nothing is read back, so the caller gets no row count or
            // confirmation.
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentInvoiceUpd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlFunctions.SetParam(cmd, "@StatusID", statusID);
                    SqlFunctions.SetParam(cmd, "@TraceID", traceID);
                    SqlFunctions.SetParam(cmd, "@TraceDate", traceDate);
                    SqlFunctions.SetParam(cmd, "@TraceAuthorID", traceAuthorID);
                    SqlFunctions.SetParam(cmd, "@PrevStatusID", prevStatusID);
                    SqlFunctions.SetParam(cmd, "@FixedDate", fixedDate);
                    cmd.ExecuteNonQuery();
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
        }

        public static AgentInvoice GetByID(int id)
        {
            // Stays null when the procedure returns no row, so callers must check for null before
            // using the result.
            AgentInvoice res = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentInvoiceGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlDataReader reader = cmd.ExecuteReader();
                    // HasRows is checked first, then a single Read. Only the first row is mapped,
                    // and any further rows are ignored.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            res = GetFromReader(reader);
                        }
                    }
                    // The reader is closed before the finally block closes the connection. It is
                    // closed only on the success path.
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
        /// Получает накладные по ID заявки
        /// </summary>
        /// <param name="billID">ID заявки</param>
        /// <returns>Список накладных</returns>
        public static List<AgentInvoice> GetByBillID(int billID)
        {
            // This starting list is replaced by the one from GetCollectionFromReader. It is
            // returned only if no assignment happens, and that path always throws instead.
            List<AgentInvoice> res = new List<AgentInvoice>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentInvoiceGetByBillID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The filter is the single bill ID. One bill can give several invoices, hence
                    // the list result.
                    SqlFunctions.SetParam(cmd, "@BillID", billID);
                    SqlDataReader reader = cmd.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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
        /// Получает список накладных из базы данных за срок
        /// </summary>
        /// <param name="from">С какой даты</param>
        /// <param name="to">Дата по какую</param>
        /// <returns>Возвращат список накладных</returns>
        public static List<AgentInvoice> GetAll(DateTime from, DateTime to)
        {
            List<AgentInvoice> res = new List<AgentInvoice>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentInvoiceGetAll", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Both DateTime values are sent as given, including their time parts. A caller
                    // wanting whole days must set the times itself.
                    SqlFunctions.SetParam(cmd, "@DateFrom", from);
                    SqlFunctions.SetParam(cmd, "@DateTo", to);
                    SqlDataReader reader = cmd.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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
        /// Получает лист накладных из базы данных по ID контрагента
        /// </summary>
        /// <param name="agentID">ID контрагента</param>
        /// <param name="from">Дата с какой</param>
        /// <param name="to">Дата по какую</param>
        /// <returns>Список накладных</returns>
        public static List<AgentInvoice> GetByAgentID(int agentID, DateTime from, DateTime to)
        {
            List<AgentInvoice> res = new List<AgentInvoice>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentInvoiceGetByAgentID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The agent filter and the date range go in the same call. The range is passed
                    // exactly as in GetAll.
                    SqlFunctions.SetParam(cmd, "@AgentID", agentID);
                    SqlFunctions.SetParam(cmd, "@DateFrom", from);
                    SqlFunctions.SetParam(cmd, "@DateTo", to);
                    SqlDataReader reader = cmd.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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
        /// Получает лист накладных из базы данных по ID автора
        /// </summary>
        /// <param name="authorID">ID автора</param>
        /// <param name="from">Дата с какой</param>
        /// <param name="to">Дата по какую</param>
        /// <returns>Список накладных</returns>
        public static List<AgentInvoice> GetByAuthorID(int authorID, DateTime from, DateTime to)
        {
            List<AgentInvoice> res = new List<AgentInvoice>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentInvoiceGetByAuthorID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Same shape as GetByAgentID, with the author ID as the filter instead of the
                    // agent ID.
                    SqlFunctions.SetParam(cmd, "@AuthorID", authorID);
                    SqlFunctions.SetParam(cmd, "@DateFrom", from);
                    SqlFunctions.SetParam(cmd, "@DateTo", to);
                    SqlDataReader reader = cmd.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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
    }
}
