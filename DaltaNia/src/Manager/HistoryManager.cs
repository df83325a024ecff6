/*
 * Writes and reads history entries for requests, bills, consolidations, courier tasks, invoices
 * and agent invoices through stored procedures. Each entry holds an object id, a scope stored as a
 * fixed string, a message, an optional author, a display id and a flag for whether clients may see
 * it. GetScopeString turns the enum into the stored string for HistoryAdd and for scoped queries,
 * and GetFromScopeString turns it back as GetFromReader builds each History object from a row.
 * CommentsManager calls Add to log comment changes. Each method opens and closes its own
 * connection, and the class keeps no state between calls.
 */
using System;
using System.Web;
using DaltaNia.Data;
using System.Data.SqlClient;
using DaltaNia.Utils;
using System.Data;
using System.Collections.Generic;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Static members only, with no fields, so every call reaches the database directly.
    /// </summary>
    public class HistoryManager
    {
        /// <summary>
        /// Parses a stored scope name without regard to case, because ToUpper runs before matching.
        /// "courierTask" and "COURIERTASK" both give CourierTask. Unknown names, including an empty
        /// string, give Undefined, and a null argument throws at ToUpper.
        /// </summary>
        public static HistoryScope GetFromScopeString(string scopeString)
        {
            HistoryScope scope = HistoryScope.Undefined;

            switch (scopeString.ToUpper())
            {
                case "REQUEST":
                    scope = HistoryScope.Request;
                    break;
                case "BILL":
                    scope = HistoryScope.Bill;
                    break;
                case "CONSOLIDATION":
                    scope = HistoryScope.Consolidation;
                    break;
                case "COURIERTASK":
                    scope = HistoryScope.CourierTask;
                    break;
                case "INVOICE":
                    scope = HistoryScope.Invoice;
                    break;
                case "AGENTINVOICE":
                    scope = HistoryScope.AgentInvoice;
                    break;
            }

            return scope;
        }

        public static string GetScopeString(HistoryScope scope)
        {
            string res = string.Empty;
            switch (scope)
            {
                case HistoryScope.Request:
                    res = "Request";
                    break;
                case HistoryScope.Bill:
                    res = "Bill";
                    break;
                case HistoryScope.Consolidation:
                    res = "Consolidation";
                    break;
                case HistoryScope.CourierTask:
                    res = "CourierTask";
                    break;
                case HistoryScope.Invoice:
                    res = "Invoice";
                    break;
                case HistoryScope.AgentInvoice:
                    res = "AgentInvoice";
                    break;
            }

            return res;

        }

        /// <summary>
        /// Builds one History object from the reader's current row, so the caller must already have
        /// called Read. AuthorID is read into a nullable int, matching Add, which accepts a null
        /// author. Scope text that does not parse becomes HistoryScope.Undefined instead of
        /// failing.
        /// </summary>
        public static History GetFromReader(SqlDataReader reader)
        {


            int ID;
            SqlFunctions.ReaderGet(reader, "ID", out ID);

            string message;

            int objectID;
            SqlFunctions.ReaderGet(reader, "ObjectID", out objectID);
            SqlFunctions.ReaderGet(reader, "Message", out message);

            DateTime createDate;
            SqlFunctions.ReaderGet(reader, "CreateDate", out createDate);
            string scope;
            SqlFunctions.ReaderGet(reader, "Scope", out scope);
            int? authorId;
            SqlFunctions.ReaderGet(reader, "AuthorID", out authorId);
            string objectIDDisplay;
            SqlFunctions.ReaderGet(reader, "ObjectIDDisplay", out objectIDDisplay);
            bool ShowToClient;
            SqlFunctions.ReaderGet(reader, "ShowToClient", out ShowToClient);

            HistoryScope he = GetFromScopeString(scope);

            return new History(ID, objectID, message, createDate, he, authorId, objectIDDisplay, ShowToClient);
        }

        /// <summary>
        /// Calls Read until the rows run out. No rows give an empty list, never null. The reader
        /// stays open for the caller to close.
        /// </summary>
        public static List<History> GetCollectionFromReader(SqlDataReader reader)
        {
            List<History> res = new List<History>();

            while (reader.Read())
            {
                res.Add(GetFromReader(reader));
            }

            return res;
        }

        /// <summary>
        /// Runs HistoryAdd once per call; nothing here checks for an identical earlier entry.
        /// showToClient defaults to false, so a caller that leaves it out creates an entry hidden
        /// from clients. CommentsManager always passes it explicitly. authorId may be null for
        /// entries with no author.
        /// </summary>
        public static void Add(int objectId, HistoryScope scope, string message, int? authorId, string objectIDDisplay, bool showToClient = false)
        {
            // The scope string is computed before the connection opens, so HistoryScope.Undefined
            // is sent as an empty string instead of being rejected.
            string stringScope = GetScopeString(scope);
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("HistoryAdd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ObjectID", objectId);
                    SqlFunctions.SetParam(cmd, "@Scope", stringScope);
                    SqlFunctions.SetParam(cmd, "@AuthorID", authorId);
                    SqlFunctions.SetParam(cmd, "@Message", message);
                    SqlFunctions.SetParam(cmd, "@ObjectIDDisplay", objectIDDisplay);
                    SqlFunctions.SetParam(cmd, "@ShowToClient", showToClient);


                    int result = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Any failure, including a failure to run the procedure, is rethrown as a
                    // plain Exception that keeps only the message. Callers such as
                    // CommentsManager.Add therefore see an ordinary Exception.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Lists the history of one object in one scope, with the scope sent as its stored string;
        /// for example HistoryScope.Request goes out as "Request". An empty result gives an empty
        /// list.
        /// </summary>
        public static List<History> GetByObjectID(int objectId, HistoryScope scope)
        {
            string stringScope = GetScopeString(scope);
            List<History> res = new List<History>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("HistoryGetByObjectID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ObjectID", objectId);
                    SqlFunctions.SetParam(cmd, "@Scope", stringScope);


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
        /// Fetches history by a request id through a procedure that takes no scope, so which
        /// entries belong to the request is decided by HistoryGetByRequestID.
        /// </summary>
        public static List<History> GetByRequestID(int requestId)
        {
            List<History> res = new List<History>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("HistoryGetByRequestID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@RequestID", requestId);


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
        /// Same pattern, keyed by invoice id through HistoryGetByInvoiceID, with an empty list when
        /// nothing matches.
        /// </summary>
        public static List<History> GetByInvoiceID(int invoiceId)
        {
            List<History> res = new List<History>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("HistoryGetByInvoiceID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@InvoiceID", invoiceId);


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
        /// Same pattern, keyed by agent invoice id through HistoryGetByAgentInvoiceID.
        /// </summary>
        public static List<History> GetByAgentInvoiceID(int agentInvoiceId)
        {
            List<History> res = new List<History>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("HistoryGetByAgentInvoiceID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@AgentInvoiceID", agentInvoiceId);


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
        /// Same pattern, keyed by courier task id through HistoryGetByCourierTaskID, with an empty
        /// list when nothing matches.
        /// </summary>
        public static List<History> GetByCourierTaskID(int courierTaskId)
        {
            List<History> res = new List<History>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("HistoryGetByCourierTaskID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@CourierTaskID", courierTaskId);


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
        /// Same pattern, keyed by bill id through HistoryGetByBillID. The procedure alone chooses
        /// which entries belong to the bill.
        /// </summary>
        public static List<History> GetByBillID(int billId)
        {
            List<History> res = new List<History>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("HistoryGetByBillID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@BillID", billId);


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
        /// Same pattern, keyed by consolidation id through HistoryGetByConsolidationID. The reader
        /// is closed before the finally block closes the connection.
        /// </summary>
        public static List<History> GetByConsolidationID(int consolidationId)
        {
            List<History> res = new List<History>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("HistoryGetByConsolidationID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ConsolidationID", consolidationId);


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
