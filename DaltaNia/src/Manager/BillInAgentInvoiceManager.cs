/*
 * Manages entries that place bills into an agent invoice, each entry with an optional price of its
 * own, through stored procedures. GetFromReader builds a BillInAgentInvoice from the entry's
 * biai-prefixed columns and, from the same row, a full Bill through BillManager.GetFromReader.
 * Every procedure read here must therefore return entry and bill columns together. Add takes no
 * price; a price is set or changed later through Upd by the entry's ID. Lookups work by entry ID,
 * by bill or by agent invoice, and return null or an empty list when nothing comes back. Each call
 * opens and closes its own connection and rethrows failures as a plain Exception holding the
 * original message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    class BillInAgentInvoiceManager
    {

        /// <summary>
        /// The reader must already sit on a row. Both this method and BillManager.GetFromReader
        /// read from that same row without advancing the reader.
        /// </summary>
        public static BillInAgentInvoice GetFromReader(SqlDataReader reader)
        {
            int biaiID;
            SqlFunctions.ReaderGet(reader, "biaiID", out biaiID);
            int biaiBillID;
            SqlFunctions.ReaderGet(reader, "biaiBillID", out biaiBillID);
            int biaiAgentInvoiceID;
            SqlFunctions.ReaderGet(reader, "biaiAgentInvoiceID", out biaiAgentInvoiceID);
            // The price is kept nullable so the entry can carry a missing price, and the value
            // passes unchanged into the constructor.
            double? dbPrice;
            SqlFunctions.ReaderGet(reader, "biaiPrice", out dbPrice);
            
            // The bill is mapped from this same row, so the row must also hold every column
            // BillManager.GetFromReader expects. The entry's own columns are told apart by their
            // biai prefix.
            Bill billEntity = BillManager.GetFromReader(reader);

            return new BillInAgentInvoice(biaiID, biaiBillID, biaiAgentInvoiceID, billEntity, dbPrice);
        }

        public static List<BillInAgentInvoice> GetCollectionFromReader(SqlDataReader reader)
        {
            List<BillInAgentInvoice> list = new List<BillInAgentInvoice>();
            // Each row yields a new entry with its own Bill object, so the same bill returned in
            // two rows becomes two separate Bill instances.
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }


        /// <summary>
        /// The parameters come in invoice-then-bill order, the reverse of the constructor's
        /// bill-then-invoice order, so check positional calls carefully.
        /// </summary>
        public static void Add(int agentInvoiceID, int billID)
        {
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillInAgentInvoiceAdd", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@AgentInvoiceID", agentInvoiceID);
                        SqlFunctions.SetParam(Cmd, "@BillID", billID);
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Only the entry ID and the price are sent, so this call cannot move an entry to another
        /// bill or invoice. A null price is handed to SetParam as is.
        /// </summary>
        public static void Upd(int id, double? price)
        {
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillInAgentInvoiceUpd", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@ID", id);
                        SqlFunctions.SetParam(Cmd, "@Price", price);
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Takes the entry's own ID, not a bill or invoice ID.
        /// </summary>
        public static void Del(int id)
        {
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillInAgentInvoiceDel", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@ID", id);
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The rewrap keeps only the message text, so the SqlException type, its
                        // error number and the original stack trace are lost to callers.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }
        }

        
        public static BillInAgentInvoice GetByID(int id)
        {
            BillInAgentInvoice result=null;
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillInAgentInvoiceGetByID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@ID", id);
                        SqlDataReader reader = Cmd.ExecuteReader();
                        // If the procedure returns several rows for the ID, only the first is
                        // used; if it returns none, the result stays null.
                        if (reader.HasRows == true)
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
                        Conn.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every entry row the procedure gives for the bill, as a list that is empty when
        /// none are returned.
        /// </summary>
        public static List<BillInAgentInvoice> GetByBillID(int billID)
        {
            List<BillInAgentInvoice> list = new List<BillInAgentInvoice>();
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillInAgentInvoiceGetByBillID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@BillID", billID);
                        SqlDataReader reader = Cmd.ExecuteReader();
                        list = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Collects one entry per returned row, each carrying its mapped Bill. The result is an
        /// empty list when the invoice has no entries.
        /// </summary>
        public static List<BillInAgentInvoice> GetByAgentInvoiceID(int agentInvoiceID)
        {
            List<BillInAgentInvoice> result=new List<BillInAgentInvoice>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("BillInAgentInvoiceGetByAgentInvoiceID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@AgentInvoiceID", agentInvoiceID);
                        SqlDataReader reader = cmd.ExecuteReader();
                        result = GetCollectionFromReader(reader);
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
            }
            return result;
        }






    }
}
