/*
 * Reads and writes route type records through SQL Server stored procedures, opening a new
 * connection from SqlFunctions.GetConnString for each call. Add and Upd set parameters and run a
 * non-query. GetAll, GetById and GetByArticul run a reader and turn rows into RouteType objects
 * through GetCollectionFromReader and GetFromReader. Any exception thrown inside a call's try
 * block reaches the caller as a plain Exception carrying only the message text, not the original
 * exception type.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    public class RouteTypeManager
    {
        /// <summary>
        /// Maps the reader's current row to a RouteType, so the caller must already have called
        /// Read and got true. Columns are looked up by name, so the procedure behind the reader has
        /// to return ID, Articul, Name, IsDefault and DeleteDate.
        /// </summary>
        public static RouteType GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            string name;
            string articul;
            SqlFunctions.ReaderGet(reader, "Articul", out articul);
            SqlFunctions.ReaderGet(reader, "Name", out name);
            bool isDefault;
            SqlFunctions.ReaderGet(reader, "IsDefault", out isDefault);
            // Nullable, so the value passed to RouteType can be empty rather than a DateTime.
            DateTime? deleteDate;
            SqlFunctions.ReaderGet(reader, "DeleteDate", out deleteDate);
            return new RouteType(id, name, articul, isDefault, deleteDate);
        }

        /// <summary>
        /// Reads every remaining row, one RouteType each, so an empty result set gives an empty
        /// list, not null. The reader is left at its end but stays open; closing it is up to the
        /// caller.
        /// </summary>
        public static List<RouteType> GetCollectionFromReader(SqlDataReader reader)
        {
            var collection = new List<RouteType>();
            while (reader.Read())
            {
                collection.Add(GetFromReader(reader));
            }
            return collection;
        }

        /// <summary>
        /// Creates a route type from a name, an articul and a default flag. The new ID is not
        /// returned, so a caller that needs the record can look it up again with GetByArticul.
        /// </summary>
        public static void Add(string name, string articul, bool isDefault, int userId)
        {
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RouteTypeAdd", cn))
                {
                    // Open runs before the try, so a failure to connect reaches the caller as the
                    // original exception rather than the rewrapped one.
                    cn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@Articul", articul);
                        SqlFunctions.SetParam(cmd, "@IsDefault", isDefault);
                        int i = cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        // Rethrows with only the message, so callers can't catch SqlException
                        // specifically.
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Changes the name, default flag and delete date of the record with this id. No articul is
        /// sent, so the articul can't be changed through this method.
        /// </summary>
        public static void Upd(int id, string name, bool isDefault, DateTime? deleteDate, int userId)
        {
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RouteTypeUpd", cn))
                {
                    cn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@DeleteDate", deleteDate);
                        SqlFunctions.SetParam(cmd, "@IsDefault", isDefault);
                        int i = cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally 
                    {
                        cn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// showDel goes straight to the procedure, which decides which rows to return. The result
        /// is whatever GetCollectionFromReader builds, so no rows gives an empty list.
        /// </summary>
        public static List<RouteType> GetAll(bool showDel)
        {
            List<RouteType> list = new List<RouteType>();
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RouteTypeGetAll", cn))
                {
                    cn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        // If reading fails, this reader is not closed by the try block; closing
                        // the connection in finally ends it instead.
                        SqlDataReader reader = cmd.ExecuteReader();
                        list = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the first row the procedure gives for this id, or null when there is none; any
        /// later rows are ignored.
        /// </summary>
        public static RouteType GetById(int id, bool showDel)
        {
            RouteType route = null;
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RouteTypeGetById", cn))
                {
                    cn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlDataReader reader = cmd.ExecuteReader();
                        // With no rows, Read would also return false, so the result is null
                        // whether this check or the next one stops it.
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                route = GetFromReader(reader);
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            return route;
        }

        /// <summary>
        /// Works like GetById but matches on articul. If several records share an articul, only the
        /// first one the procedure returns is used.
        /// </summary>
        public static RouteType GetByArticul(string articul, bool showDel)
        {
            RouteType route = null;
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RouteTypeGetByArticul", cn))
                {
                    cn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@Articul", articul);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                route = GetFromReader(reader);
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            return route;
        }
    }
}
