/*
 * Maps rows of reserved bill-ID intervals per contragent and runs the stored procedures that add,
 * update, delete and look them up. Query methods pass their SqlDataReader to GetFromReader, either
 * directly for single-row lookups or through GetCollectionFromReader for lists, and every public
 * database method opens and closes its own connection. Descriptions are normalised both ways: Add
 * and Upd send an empty description as null, and GetFromReader turns a null Description back into
 * an empty string, so callers see empty text rather than null. Errors inside the try blocks reach
 * callers as plain Exception objects carrying only the original message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Every member is static and no fields are kept, so calls need no particular order.
    /// </summary>
    public class ContragentReservedBillsManager
    {
        /// <summary>
        /// Преобразование из результата выполнения SP в reader
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static ContragentReservedBills GetFromReader(SqlDataReader reader)
        {
            // Expects a reader already on a row. Fields are read by column name, including
            // ContragentName, which the query procedures must return alongside the interval
            // bounds.
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);

            int contragentId;
            SqlFunctions.ReaderGet(reader, "ContragentID", out contragentId);

            string contragentName;
            SqlFunctions.ReaderGet(reader, "ContragentName", out contragentName);

            int startBillIdInterval;
            SqlFunctions.ReaderGet(reader, "StartBillIDInterval", out startBillIdInterval);

            int endBillIdInterval;
            SqlFunctions.ReaderGet(reader, "EndBillIDInterval", out endBillIdInterval);

            string desc;
            SqlFunctions.ReaderGet(reader, "Description", out desc);
            // If ReaderGet leaves desc null, it is replaced with an empty string, so the
            // constructed object is never given a null description.
            if(desc == null)
            {
                desc = string.Empty;
            }

            return new ContragentReservedBills(id, contragentId, contragentName, startBillIdInterval, endBillIdInterval, desc);
        }

        /// <summary>
        /// Преобразование из результата выполнения SP в коллекцию
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static List<ContragentReservedBills> GetCollectionFromReader(SqlDataReader reader)
        {
            var contragentReservedBills = new List<ContragentReservedBills>();
            // Consumes the reader to its end; zero rows give an empty list.
            while (reader.Read())
            {
                var el = GetFromReader(reader);
                contragentReservedBills.Add(el);
            }
            return contragentReservedBills;
        }

        /// <summary>
        /// Добавление резервированного интервала признаков у грузоотправителя
        /// </summary>
        public static void Add(int contragentId, int startBillIdInterval, int endBillIdInterval, string description)
        {
            // Trace: description "" gives desc null, "urgent" stays "urgent", and null also stays
            // null, because null != string.Empty is true and desc is then set to that null.
            string desc = null;
            if(description != string.Empty)
            {
                desc = description;
            }
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentReservedBillsAdd", con))
                {
                    // Open is outside the try, so a connection failure escapes with its original
                    // exception type instead of being rewrapped.
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ContragentID", contragentId);
                        // Bounds are sent unchanged; this method does not compare them, so a start
                        // above the end reaches the procedure as is.
                        SqlFunctions.SetParam(cmd, "@StartBillIDInterval", startBillIdInterval);
                        SqlFunctions.SetParam(cmd, "@EndBillIDInterval", endBillIdInterval);
                        SqlFunctions.SetParam(cmd, "@Description", desc);

                        cmd.ExecuteNonQuery();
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
        /// Обновление резервированного интервала признаков у грузоотправителя
        /// </summary>
        public static void Upd(int id, int contragentId, int startBillIdInterval, int endBillIdInterval, string description)
        {
            string desc = null;
            if (description != string.Empty)
            {
                desc = description;
            }
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentReservedBillsUpd", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Upd sends every field, including ContragentID, so an interval can be
                        // moved to another contragent; the description goes through the same
                        // empty-to-null step as in Add.
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@ContragentID", contragentId);
                        SqlFunctions.SetParam(cmd, "@StartBillIDInterval", startBillIdInterval);
                        SqlFunctions.SetParam(cmd, "@EndBillIDInterval", endBillIdInterval);
                        SqlFunctions.SetParam(cmd, "@Description", desc);

                        // As in Add, the number of affected rows is not read, so updating a
                        // missing ID returns normally.
                        cmd.ExecuteNonQuery();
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
        /// Удаление резервированного интервала признаков у грузоотправителя
        /// </summary>
        public static void Del(int id)
        {
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentReservedBillsDel", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ID", id);
                        // Deletes by record ID only, and returns normally even when no row
                        // matches.
                        cmd.ExecuteNonQuery();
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
        /// Получение резервированного интервала признаков у грузоотправителя по ID записи
        /// </summary>
        public static ContragentReservedBills GetById(int id)
        {
            // Stays null when no row comes back, signalling that the ID does not exist.
            ContragentReservedBills contragentReservedBills = null;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentReservedBillsGetByID", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            // Reads just the first row; HasRows only guards against an empty
                            // result before Read.
                            if (reader.Read())
                            {
                                contragentReservedBills = GetFromReader(reader);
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
                        con.Close();
                    }
                }
            }
            return contragentReservedBills;
        }

        /// <summary>
        /// Получение резервированного интервала признаков у грузоотправителя по ID контрагента
        /// </summary>
        public static List<ContragentReservedBills> GetByContragentId(int contragentId)
        {
            // The initial empty list is overwritten by the list from GetCollectionFromReader on
            // success; if the query throws, the method exits through the catch and this value is
            // never returned.
            List<ContragentReservedBills> contragentReservedBills = new List<ContragentReservedBills>();
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentReservedBillsGetByContragentID", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ContragentID", contragentId);
                        SqlDataReader reader = cmd.ExecuteReader();
                        contragentReservedBills = GetCollectionFromReader(reader);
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
            }
            return contragentReservedBills;
        }

        /// <summary>
        /// Поиск интервала признаков, включающего данный BillID, у контрагентов
        /// </summary>
        public static ContragentReservedBills FindInBillIDInterval(int billId)
        {
            // Null means that no reserved interval matched the bill ID.
            ContragentReservedBills contragentReservedBills = null;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentReservedBillsFindInBillIDInterval", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Which intervals count as containing the bill ID, and in what order they
                        // come back, is decided by the procedure; the method only passes the
                        // value.
                        SqlFunctions.SetParam(cmd, "@BillID", billId);
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            // Only the first matching row is used, so if the intervals of several
                            // contragents contain the same bill ID, the others are ignored.
                            if (reader.Read())
                            {
                                contragentReservedBills = GetFromReader(reader);
                            }
                        }
                        // The reader is closed before the finally closes the connection; if
                        // ExecuteReader or GetFromReader throws, the reader is left open until the
                        // connection's Close.
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        // Callers receive a base Exception without InnerException, so SqlException
                        // details such as the error number are not available to them.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return contragentReservedBills;
        }
    }
}
