/*
 * Stores and looks up extra services attached to a bill, each with an article and a price, through
 * stored procedures. In code the article is an ExServiceArticul value; in the database it is a
 * string. Add and the article lookup convert it with ExServiceBindingModel.GetExServiceArticulStr
 * before sending, and GetFromReader turns the ExServiceArticul column back with
 * GetExServiceArticul. GetFromReader maps one positioned row and GetCollectionFromReader maps all
 * remaining rows, and the lookup methods route their readers through them. Every method uses its
 * own short-lived connection and rethrows errors as a plain Exception that keeps only the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Model;
using DaltaNia.Utils;


namespace DaltaNia.Manager
{
    class BillExServiceManager
    {
        /// <summary>
        /// Reads the row the reader is already on. The ID, BillID, ExServiceArticul and Price
        /// columns must all be present in that row.
        /// </summary>
        public static BillExService GetFromReader(SqlDataReader reader)
        {
            int iD;
            SqlFunctions.ReaderGet(reader, "ID", out iD);
            int billID;
            SqlFunctions.ReaderGet(reader, "BillID", out billID);
            string exServiceArticulStr;
            SqlFunctions.ReaderGet(reader, "ExServiceArticul", out exServiceArticulStr);
            double price;
            SqlFunctions.ReaderGet(reader, "Price", out price);

            // What a null or unrecognised article string turns into is decided by
            // GetExServiceArticul, not by this method.
            ExServiceArticul exServiceArticul = ExServiceBindingModel.GetExServiceArticul(exServiceArticulStr);

            return new BillExService(iD, billID, exServiceArticul, price);
        }


        /// <summary>
        /// Read is called before each mapping, so the reader must not already be advanced onto its
        /// first row; otherwise that row would be skipped. No rows gives an empty list.
        /// </summary>
        public static List<BillExService> GetCollectionFromReader(SqlDataReader reader)
        {
            List<BillExService> list = new List<BillExService>();
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }


        /// <summary>
        /// Nothing is returned. A caller that needs the new row can look it up afterwards, for
        /// example with GetByBilIDAndExServiceArticul.
        /// </summary>
        public static void Add(int billID, ExServiceArticul exServiceArticul, double price)
        {
            // The procedure receives the article in the same string form that GetFromReader later
            // converts back.
            string exServiceArticulStr = ExServiceBindingModel.GetExServiceArticulStr(exServiceArticul);
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillExServiceAdd", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@BillID", billID);
                        SqlFunctions.SetParam(Cmd, "@ExServiceArticul", exServiceArticulStr);
                        // The price is sent as a double exactly as given; no rounding is applied
                        // here.
                        SqlFunctions.SetParam(Cmd, "@Price", price);
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Because only the message is kept, callers see a plain Exception and lose
                        // the SqlException type, its error number and the original stack.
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
        /// Deletes one row by its own ID, not by bill. Removing all services of a bill takes one
        /// call per ID returned by GetByBillID.
        /// </summary>
        public static void Del(int id)
        {
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillExServiceDel", Conn))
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
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }

        }

        public static List<BillExService> GetByBillID(int billId)
        {
            // The list stays empty if the procedure returns no rows, so callers get an empty list
            // rather than null.
            List<BillExService> list=new List<BillExService>();
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillExServiceGetByBillID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@BillID", billId);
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


        public static BillExService GetByBilIDAndExServiceArticul(int billID, ExServiceArticul exServiceArticul)
        {
            // Rows are matched on the article's string form, so this lookup finds only rows
            // written with the same conversion that Add uses.
            string exServiceArticulStr = ExServiceBindingModel.GetExServiceArticulStr(exServiceArticul);

            BillExService result = null;
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillExServiceGetByBilIDAndExServiceArticul", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@BillID", billID);
                        SqlFunctions.SetParam(Cmd, "@ExServiceArticul", exServiceArticulStr);
                        SqlDataReader reader = Cmd.ExecuteReader();
                        // With several matching rows only the first is mapped; with none, null is
                        // returned.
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


        public static BillExService GetByID(int id)
        {
            BillExService result = null;
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("BillExServiceGetByID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        // Unlike the other methods here, this parameter is declared directly as
                        // SqlDbType.Int instead of going through SqlFunctions.SetParam.
                        Cmd.Parameters.Add("@ID", SqlDbType.Int).Value = id;
                        SqlDataReader reader = Cmd.ExecuteReader();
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
    }
}
