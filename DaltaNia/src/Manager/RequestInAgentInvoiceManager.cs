/*
 * Reads, creates, updates and deletes the rows that attach a request to an agent invoice, each
 * through a stored procedure on a fresh connection. GetFromReader turns the current reader row
 * into a RequestInAgentInvoice, and it also builds the attached Request from the same row. So
 * every query procedure must return the request's columns alongside the riai-prefixed ones.
 * GetCollectionFromReader drives GetFromReader across a whole result set for the two list lookups.
 * Errors raised after the connection opens reach callers as a plain Exception that carries only
 * the original message.
 */
using DaltaNia.Data;
using DaltaNia.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DaltaNia.Manager
{
    internal class RequestInAgentInvoiceManager
    {
        /// <summary>
        /// Expects the reader to already sit on a row, so callers must have called Read and got
        /// true. It reads nothing past that row. The price stays null when the column holds no
        /// value.
        /// </summary>
        public static RequestInAgentInvoice GetFromReader(SqlDataReader reader)
        {
            int id; SqlFunctions.ReaderGet(reader, "riaiID", out id);
            int requestID; SqlFunctions.ReaderGet(reader, "riaiRequestID", out requestID);
            int agentInvoiceID; SqlFunctions.ReaderGet(reader, "riaiAgentInvoiceID", out agentInvoiceID);
            double? price; SqlFunctions.ReaderGet(reader, "riaiPrice", out price);

            // Reads the embedded request from the same row, with no separate query.
            var request = RequestManager.GetFromReader(reader);

            // The constructor takes the agent invoice ID before the request ID, the reverse of the
            // order the columns are read in above.
            return new RequestInAgentInvoice(id, agentInvoiceID, requestID,
                request, price);
        }

        /// <summary>
        /// Consumes the reader up to its end, so an empty result set gives an empty list. Closing
        /// the reader is left to the caller.
        /// </summary>
        public static List<RequestInAgentInvoice> GetCollectionFromReader(SqlDataReader reader)
        {
            var ret = new List<RequestInAgentInvoice>();
            while (reader.Read())
            {
                ret.Add(GetFromReader(reader));
            }

            return ret;
        }

        /// <summary>
        /// Creates the link without a price. Upd is the only method here that sets one afterwards.
        /// </summary>
        public static void Add(int agentInvoiceID, int requestID)
        {
            using (var con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var com = new SqlCommand("RequestInAgentInvoiceAdd", con))
                {
                    // Open runs outside the try, so a connection failure escapes with its own
                    // exception type instead of being rewrapped.
                    con.Open();

                    try
                    {
                        com.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(com, "@AgentInvoiceID", agentInvoiceID);
                        SqlFunctions.SetParam(com, "@RequestID", requestID);
                        com.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Only the message survives the rewrap. The original type and inner
                        // exception are dropped.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the nullable price straight to SetParam. Whether null clears the stored price
        /// depends on SetParam and the procedure.
        /// </summary>
        public static void Upd(int id, double? price)
        {
            using (var con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var com = new SqlCommand("RequestInAgentInvoiceUpd", con))
                {
                    con.Open();

                    try
                    {
                        com.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(com, "@ID", id);
                        SqlFunctions.SetParam(com, "@Price", price);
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
        }

        /// <summary>
        /// Removes a single link by its own ID, not by request or invoice.
        /// </summary>
        public static void Del(int id)
        {
            using (var con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var com = new SqlCommand("RequestInAgentInvoiceDel", con))
                {
                    con.Open();

                    try
                    {
                        com.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(com, "@ID", id);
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
        }

        /// <summary>
        /// Returns null when the procedure yields no row. When it yields several, only the first is
        /// mapped.
        /// </summary>
        public static RequestInAgentInvoice GetByID(int id)
        {
            RequestInAgentInvoice ret = null;

            using (var con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var com = new SqlCommand("RequestInAgentInvoiceGetByID", con))
                {
                    con.Open();

                    try
                    {
                        com.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(com, "@ID", id);
                        SqlDataReader dr = com.ExecuteReader();

                        // HasRows is checked first, and then Read moves onto the first row that
                        // GetFromReader needs.
                        if (dr.HasRows)
                        {
                            if (dr.Read())
                            {
                                ret = GetFromReader(dr);
                            }
                        }

                        // Closed inside the try, so if mapping throws, the reader is released only
                        // when the connection closes in finally.
                        dr.Close();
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

            return ret;
        }

        /// <summary>
        /// Returns every invoice link for one request. The result is an empty list, never null,
        /// when none exist.
        /// </summary>
        public static List<RequestInAgentInvoice> GetByRequestID(int requestID)
        {
            var ret = new List<RequestInAgentInvoice>();

            using (var con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var com = new SqlCommand("RequestInAgentInvoiceGetByRequestID", con))
                {
                    con.Open();

                    try
                    {
                        com.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(com, "@RequestID", requestID);
                        SqlDataReader dr = com.ExecuteReader();

                        // Replaces the empty list created above with the mapped rows.
                        ret = GetCollectionFromReader(dr);

                        dr.Close();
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

            return ret;
        }

        /// <summary>
        /// Returns all requests linked to one agent invoice, or an empty list when none are linked,
        /// mirroring GetByRequestID with the invoice parameter.
        /// </summary>
        public static List<RequestInAgentInvoice> GetByAgentInvoiceID(int agentInvoiceID)
        {
            var ret = new List<RequestInAgentInvoice>();

            using (var con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var com = new SqlCommand("RequestInAgentInvoiceGetByAgentInvoiceID", con))
                {
                    con.Open();

                    try
                    {
                        com.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(com, "@AgentInvoiceID", agentInvoiceID);
                        SqlDataReader dr = com.ExecuteReader();

                        ret = GetCollectionFromReader(dr);

                        dr.Close();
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

            return ret;
        }
    }
}
