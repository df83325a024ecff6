/*
 * Stores, edits, deletes and loads comments attached to requests, bills, consolidations, courier
 * tasks, invoices and agent invoices through stored procedures, and records comment changes in the
 * history log through HistoryManager.Add. A comment's scope is an enum in code and a fixed string
 * in the database. GetScopeString converts it before writes and scoped queries, and
 * GetFromScopeString converts it back when GetFromReader builds each Comments object from a row.
 * GetHistoryScope maps the same scope onto the history enum, so Add, Upd and Del log against the
 * same kind of object. Every database method opens its own connection, and Upd and Del open a
 * second one through GetById while their own is still open.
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
    /// Static members only, with no fields, so each call works straight against the database and
    /// nothing is cached between calls.
    /// </summary>
    public class CommentsManager
    {
        /// <summary>
        /// Returns true as soon as the user holds the Manager, Storekeeper or Agent role. Each
        /// later check runs only while res is still false, so a Manager costs one role lookup and
        /// anyone else up to three. A user with none of these roles, or with no roles at all, gets
        /// false.
        /// </summary>
        public static bool ShowPrivateData(int currUserID)
        {
            bool res = false;

            if (Model.RoleModel.IsUserInRole(currUserID, RoleArticul.Manager))
            {
                res = true;
            }

            if (!res)
            {
                if (Model.RoleModel.IsUserInRole(currUserID, RoleArticul.Storekeeper))
                {
                    res = true;
                }
            }

            if (!res)
            {
                if (Model.RoleModel.IsUserInRole(currUserID, RoleArticul.Agent))
                {
                    res = true;
                }
            }



            return res;
        }

        /// <summary>
        /// Parses a scope name without regard to case, because ToUpper runs before matching:
        /// "bill", "Bill" and "BILL" all give Bill. Any name not listed, including an empty string,
        /// leaves the initial Undefined. A null argument throws at ToUpper before the switch is
        /// reached.
        /// </summary>
        public static CommentsScope GetFromScopeString(string scopeString)
        {
            CommentsScope scope = CommentsScope.Undefined;

            switch (scopeString.ToUpper())
            {
                case "REQUEST":
                    scope = CommentsScope.Request;
                    break;
                case "BILL":
                    scope = CommentsScope.Bill;
                    break;
                case "CONSOLIDATION":
                    scope = CommentsScope.Consolidation;
                    break;
                case "COURIERTASK":
                    scope = CommentsScope.CourierTask;
                    break;
                case "INVOICE":
                    scope = CommentsScope.Invoice;
                    break;
                case "AGENTINVOICE":
                    scope = CommentsScope.AgentInvoice;
                    break;
            }

            return scope;
        }

        public static string GetScopeString(CommentsScope scope)
        {
            string res = string.Empty;
            switch (scope)
            {
                case CommentsScope.Request:
                    res = "Request";
                    break;
                case CommentsScope.Bill:
                    res = "Bill";
                    break;
                case CommentsScope.Consolidation:
                    res = "Consolidation";
                    break;
                case CommentsScope.CourierTask:
                    res = "CourierTask";
                    break;
                case CommentsScope.Invoice:
                    res = "Invoice";
                    break;
                case CommentsScope.AgentInvoice:
                    res = "AgentInvoice";
                    break;
            }

            return res;

        }

        /// <summary>
        /// Pairs each comment scope with the history scope of the same name so that comment events
        /// land in the history of the same object type. Any unlisted value, including Undefined,
        /// gives HistoryScope.Undefined, which HistoryManager.GetScopeString then turns into an
        /// empty scope string.
        /// </summary>
        public static HistoryScope GetHistoryScope(CommentsScope scope)
        {
            HistoryScope res = HistoryScope.Undefined;
            switch (scope)
            {
                case CommentsScope.Request:
                    res = HistoryScope.Request;
                    break;
                case CommentsScope.Bill:
                    res = HistoryScope.Bill;
                    break;
                case CommentsScope.Consolidation:
                    res = HistoryScope.Consolidation;
                    break;
                case CommentsScope.CourierTask:
                    res = HistoryScope.CourierTask;
                    break;
                case CommentsScope.Invoice:
                    res = HistoryScope.Invoice;
                    break;
                case CommentsScope.AgentInvoice:
                    res = HistoryScope.AgentInvoice;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Builds one Comments object from the reader's current row, so the caller must already
        /// have called Read and got true. Columns are fetched by name, so the order of the
        /// ReaderGet calls does not matter, but every named column must be in the procedure's
        /// result set. Stored scope text the parser does not know becomes CommentsScope.Undefined
        /// rather than an error.
        /// </summary>
        public static Comments GetFromReader(SqlDataReader reader)
        {
            
            int ID;
            SqlFunctions.ReaderGet(reader, "ID", out ID);

            int objectID;
            SqlFunctions.ReaderGet(reader, "ObjectID", out objectID);

            int authorID;

            string scope;
            SqlFunctions.ReaderGet(reader, "Scope", out scope);
            SqlFunctions.ReaderGet(reader, "AuthorID", out authorID);
            string message;
            SqlFunctions.ReaderGet(reader, "Comment", out message);
            DateTime createDate;

            bool isPrivate;
            SqlFunctions.ReaderGet(reader, "IsPrivate", out isPrivate);
            SqlFunctions.ReaderGet(reader, "CreateDate", out createDate);
            string objectIDDisplay;
            SqlFunctions.ReaderGet(reader, "ObjectIDDisplay", out objectIDDisplay);


            // The scope column holds the string written by GetScopeString; for example "Invoice"
            // upper-cases to "INVOICE" and parses to CommentsScope.Invoice.
            CommentsScope sc = GetFromScopeString(scope);

            return new Comments(ID, objectID, sc, authorID, message, createDate, isPrivate, objectIDDisplay);
        }

        /// <summary>
        /// Calls Read until it returns false, so an empty result gives an empty list, never null.
        /// The reader is left at its end but still open, so each caller closes it afterwards.
        /// </summary>
        public static List<Comments> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Comments> res = new List<Comments>();

            while (reader.Read())
            {
                res.Add(GetFromReader(reader));
            }

            return res;
        }

        /// <summary>
        /// Inserts a comment through CommentsAdd. Only when the comment is not private does it then
        /// log a client-visible history entry on the same object and scope, so private comments
        /// leave no history trace when added. The history entry goes through a separate connection
        /// after the insert has already run. If that step throws, the comment row stays and the
        /// caller still receives the exception.
        /// </summary>
        public static void Add(int objectId, CommentsScope scope, int authorId, string comment, bool isPrivate, string objectIDDisplay)
        {
            

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsAdd", conn))
            {
                conn.Open();
                try
                {
                    string stringScope = GetScopeString(scope);

                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ObjectID", objectId);
                    SqlFunctions.SetParam(cmd, "@Scope", stringScope);
                    SqlFunctions.SetParam(cmd, "@AuthorID", authorId);
                    SqlFunctions.SetParam(cmd, "@Comment", comment);
                    SqlFunctions.SetParam(cmd, "@IsPrivate", isPrivate);
                    SqlFunctions.SetParam(cmd, "@ObjectIDDisplay", objectIDDisplay);

                    int result = cmd.ExecuteNonQuery();

                    if (!isPrivate)
                    {
                        // The history message is fixed text and does not include the comment
                        // itself. The final true marks the entry visible to clients.
                        HistoryManager.Add(objectId, GetHistoryScope(scope), "Добавлен комментарий", authorId, objectIDDisplay, true);                        
                    }

                }
                catch (Exception ex)
                {
                    // Every failure in the try block, including one from the history step, is
                    // rethrown as a plain Exception that keeps only the original message. Callers
                    // cannot catch SqlException or other specific types from this method.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Changes only the text and the privacy flag of comment id through CommentsUpd. Object,
        /// scope and author are not sent, so a comment stays on its object. The authorId argument
        /// is used only as the author of the history entry.
        /// </summary>
        public static void Upd(int id, string comment, bool isPrivate, int authorId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsUpd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlFunctions.SetParam(cmd, "@Comment", comment);
                    SqlFunctions.SetParam(cmd, "@IsPrivate", isPrivate);

                    int result = cmd.ExecuteNonQuery();

                    // For a comment that is now public, it reloads the comment to learn its
                    // object, scope and display id, then logs a client-visible message built from
                    // the id: id 42 gives "Комментарий №42 изменен". Marking a comment private in
                    // this call logs nothing.
                    if (!isPrivate)
                    {
                        Comments c = GetById(id);
                        HistoryManager.Add(c.ObjectID, GetHistoryScope(c.Scope), "Комментарий №" + id.ToString() + " изменен", authorId, c.ObjectIDDisplay, true);                        
                    }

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

        /// <summary>
        /// Deletes comment id through CommentsDel, then looks the comment up with GetById to find
        /// the object, scope and display id for the history entry, and records userId as that
        /// entry's author. Unlike Add and Upd, it logs whether or not the comment is private and
        /// only uses the privacy flag to decide whether clients see the entry.
        /// </summary>
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsDel", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);

                    int result = cmd.ExecuteNonQuery();

                    Comments c = GetById(id);                    
                    // A private comment's deletion is still recorded, with ShowToClient false, so
                    // only internal views of the history show it.
                    bool showToClient = !c.IsPrivate;
                    HistoryManager.Add(c.ObjectID, GetHistoryScope(c.Scope), "Удален комментарий №" + id.ToString(), userId, c.ObjectIDDisplay, showToClient);
                    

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

        /// <summary>
        /// Returns the first row of CommentsGetByID as a Comments object, or null when the
        /// procedure returns no rows, so callers must handle null. Upd and Del depend on this
        /// method to learn which object and scope a comment id belongs to.
        /// </summary>
        public static Comments GetById(int Id)
        {
            Comments comments = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", Id);

                    SqlDataReader reader = cmd.ExecuteReader();
                    // HasRows is checked first, so an unknown id gives null instead of building a
                    // comment from an empty result. Only one row is read even if more come back.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        comments = GetFromReader(reader);
                    }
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
            return comments;
        }

        /// <summary>
        /// Lists the comments of one object in one scope. The scope goes out as the string from
        /// GetScopeString, so for example CommentsScope.Bill is sent as "Bill", and Undefined is
        /// sent as an empty string.
        /// </summary>
        public static List<Comments> GetByObjectID(int objectId, CommentsScope scope)
        {
            string stringScope = GetScopeString(scope);
            List<Comments> res = new List<Comments>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsGetByObjectID", conn))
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
        /// Fetches comments by a request id through a dedicated procedure that receives no scope;
        /// which comments belong to the request is decided by that procedure. No matching rows give
        /// an empty list.
        /// </summary>
        public static List<Comments> GetByRequestID(int requestId)
        {
            List<Comments> res = new List<Comments>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsGetByRequestID", conn))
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
        /// Same pattern as GetByRequestID, keyed by courier task id through
        /// CommentsGetByCourierTaskID, with an empty list when nothing matches.
        /// </summary>
        public static List<Comments> GetByCourierTaskID(int courierTaskId)
        {
            List<Comments> res = new List<Comments>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsGetByCourierTaskID", conn))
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
        /// Same pattern, keyed by bill id through CommentsGetByBillID. The procedure alone decides
        /// which comments count as belonging to the bill.
        /// </summary>
        public static List<Comments> GetByBillID(int billId)
        {
            List<Comments> res = new List<Comments>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsGetByBillID", conn))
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
        /// Same pattern, keyed by invoice id through CommentsGetByInvoiceID, with an empty list
        /// when nothing matches.
        /// </summary>
        public static List<Comments> GetByInvoiceID(int invoiceId)
        {
            List<Comments> res = new List<Comments>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsGetByInvoiceID", conn))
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
        /// Same pattern, keyed by agent invoice id through CommentsGetByAgentInvoiceID.
        /// </summary>
        public static List<Comments> GetByAgentInvoiceID(int agentInvoiceId)
        {
            List<Comments> res = new List<Comments>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsGetByAgentInvoiceID", conn))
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
        /// Same pattern, keyed by consolidation id through CommentsGetByConsolidationID. As in the
        /// other getters, the reader is closed before the finally block closes the connection.
        /// </summary>
        public static List<Comments> GetByConsolidationID(int consolidationId)
        {
            List<Comments> res = new List<Comments>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("CommentsGetByConsolidationID", conn))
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
