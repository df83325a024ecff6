/*
 * Records which bill belongs to which consolidation, together with a storekeeper ID and an
 * optional description, and logs each addition and removal in the consolidation's history.
 * GetFromReader maps one row and turns a null description into an empty string. Add does the
 * reverse and sends null instead of an empty string, so objects built here never hold a null
 * description. Add and Del write a history entry through HistoryManager only after their stored
 * procedure has run without an exception. Del first reads the row through GetByID so the message
 * can name the bill and the consolidation. Every call, including that inner GetByID, opens its own
 * connection.
 */
using System;
using System.Collections.Generic;
using DaltaNia;
using DaltaNia.Data;
using System.Data.SqlClient;
using DaltaNia.Utils;
using System.Data;

namespace DaltaNia.Manager
{
    public class BillInConsolidationManager
    {
        /// <summary>
        /// Expects the reader to be on a row with ID, BillID, ConsolidationID, CreateDate,
        /// StorekeeperID and Description columns.
        /// </summary>
        public static BillInConsolidation GetFromReader(SqlDataReader reader)
        {
            int iD;
            SqlFunctions.ReaderGet(reader, "ID", out iD);
            int BillID;
            SqlFunctions.ReaderGet(reader, "BillID", out BillID);
            int ConsolidationID;
            SqlFunctions.ReaderGet(reader, "ConsolidationID", out ConsolidationID);
            DateTime CreateDate;
            SqlFunctions.ReaderGet(reader, "CreateDate", out CreateDate);
            int storekeeperId;
            SqlFunctions.ReaderGet(reader, "StorekeeperID", out storekeeperId);
            string description;
            SqlFunctions.ReaderGet(reader, "Description", out description);
            // Example: a row read with no description comes back as an empty string, so callers
            // can display or compare Description without a null check.
            if (description == null)
            {
                description = string.Empty;
            }
            return new BillInConsolidation(iD, BillID, ConsolidationID, CreateDate, storekeeperId, description);
        }

        public static List<BillInConsolidation> GetCollectionFromReader(SqlDataReader reader)
        {
            List<BillInConsolidation> list = new List<BillInConsolidation>();
            // Advances the reader itself before each mapping; a reader with no rows gives an empty
            // list.
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }

        /// <summary>
        /// Добавить накладную в консолидацию
        /// </summary>
        public static void Add(int billId, int consolidationId, int storekeeperId, string description)
        {
            // Example: an empty string becomes null before sending, while a text such as "abc" is
            // sent as is. A null argument also stays null, because null is not equal to
            // string.Empty.
            string descriptionToDb = null;
            if (description != string.Empty)
            {
                descriptionToDb = description;
            }
            // The insert runs first, and the history entry after the using blocks is written only
            // if it returns without throwing. That entry uses the consolidation ID as its key and
            // carries the storekeeper ID.
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillInConsolidationAdd", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@BillID", billId);
                        SqlFunctions.SetParam(Cmd, "@ConsolidationID", consolidationId);
                        SqlFunctions.SetParam(Cmd, "@StorekeeperID", storekeeperId);
                        SqlFunctions.SetParam(Cmd, "@Description", descriptionToDb);
                        int returnValue = Cmd.ExecuteNonQuery();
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
            //история
            HistoryManager.Add(
                consolidationId,
                HistoryScope.Consolidation,
                "Добавлена накладная № " + billId.ToString() + " в консолидацию № " + consolidationId.ToString(),
                 storekeeperId, consolidationId.ToString());
        }



        /// <summary>
        /// The row is read before it is deleted because the history text needs its bill and
        /// consolidation numbers, which cannot be looked up once the row is gone. The udpateUserId
        /// is used only for that history entry.
        /// </summary>
        public static void Del(int id, int udpateUserId)
        {
            BillInConsolidation bic=GetByID(id);
            int returnValue;
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillInConsolidationDel", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@ID", id);
                        // The returned affected-row count is kept in a variable, but nothing later
                        // in the method reads it.
                        returnValue = Cmd.ExecuteNonQuery();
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
            ////История
            HistoryManager.Add(
                bic.ConsolidationID,
                HistoryScope.Consolidation,
                "Удалена накладная № " + bic.BillID +" из консолидации № " + bic.ConsolidationID.ToString(),
                udpateUserId, bic.ConsolidationID.ToString());
        }



        public static BillInConsolidation GetByID(int id)
        {
            // If no row matches the ID, null is returned.
            BillInConsolidation bc = null;
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillinConsolidationGetByID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@ID", id);
                        SqlDataReader reader = Cmd.ExecuteReader();
                        if (reader.HasRows == true)
                        {
                            if (reader.Read())
                            {
                                bc = GetFromReader(reader);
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
            return bc;
        }

        /// <summary>
        /// Returns a single link, even though the procedure may return several rows for one bill.
        /// </summary>
        public static BillInConsolidation GetByBillID(int billId)
        {
            BillInConsolidation bc = null;
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillinConsolidationGetByBillID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@BillID", billId);
                        SqlDataReader reader = Cmd.ExecuteReader();
                        if (reader.HasRows == true)
                        {
                            // Unlike GetByID, this loops over every row and overwrites bc each
                            // time, so the last row read wins. Example: rows with IDs 5 then 9
                            // return the link with ID 9.
                            while (reader.Read())
                            {
                                bc = GetFromReader(reader);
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
            return bc;
        }

        /// <summary>
        /// Получить список накладных по ID консолидации 
        /// </summary>
        public static List<BillInConsolidation> GetByConsolidationID(int consolidationId)
        {
            // The result is an empty list, never null, when the consolidation holds no bills.
            List<BillInConsolidation> bicList = new List<BillInConsolidation>();
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillinConsolidationGetByConsolidationID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@ConsolidationID", consolidationId);
                        SqlDataReader reader = Cmd.ExecuteReader();
                        // Each returned row becomes one BillInConsolidation, kept in the order the
                        // procedure returns the rows.
                        bicList = GetCollectionFromReader(reader);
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
            return bicList;
        }
    }
}
