/*
 * Loads and saves City records through SQL Server stored procedures and maps their result rows to
 * City objects. Each public method opens its own SqlConnection from SqlFunctions.GetConnString,
 * sets CommandType.StoredProcedure, binds parameters, runs the procedure and closes the
 * connection, so calls share no state and need no set-up order. Single-row lookups map one row
 * with GetFromReader; list queries pass the whole reader to GetCollectionFromReader, which calls
 * GetFromReader once per row. Add, Upd and Del carry the Logger attribute. Errors raised inside
 * each try block reach callers as a plain Exception carrying the original message.
 */
using DaltaNia.Data;
using DaltaNia.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    public class CityManager
    {
        /// <summary>
        /// Maps the row the reader is currently on, so the caller must already have called Read()
        /// and got true. The result set must supply the columns ID, RegionID, Name, Position,
        /// IsDefault and DeleteDate under exactly these names.
        /// </summary>
        public static City GetFromReader(SqlDataReader reader)
        {
            int id;
            int regionID;
            string name;
            int position;
            // Declared as DateTime? so that the ReaderGet call below uses the nullable out
            // overload.
            DateTime? deleteDate;
            bool isDefault;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            SqlFunctions.ReaderGet(reader, "RegionID", out regionID);
            SqlFunctions.ReaderGet(reader, "Name", out name);
            SqlFunctions.ReaderGet(reader, "Position", out position);
            SqlFunctions.ReaderGet(reader, "IsDefault", out isDefault);
            SqlFunctions.ReaderGet(reader, "DeleteDate", out deleteDate);

            // The City constructor takes isDefault before deleteDate, which is not the order the
            // columns are read in, so keep that order if either list changes.
            return new City(id, regionID, name, position, isDefault, deleteDate);
        }

        /// <summary>
        /// Calls Read() before mapping each row. A reader that was already advanced by the caller
        /// therefore loses its current row. With no rows the result is an empty list, never null.
        /// The reader is left at its end, and the caller closes it.
        /// </summary>
        public static List<City> GetCollectionFromReader(SqlDataReader reader)
        {
            List<City> items = new List<City>();

            while (reader.Read())
            {
                items.Add(GetFromReader(reader));
            }

            return items;
        }


        /// <summary>
        /// Inserts a city through CityAdd. Position and isDefault are sent as given, with no range
        /// or uniqueness check in this method.
        /// </summary>
        [Logger]
        public static void Add(int regionID, string name, int position, bool isDefault, int userId)
        {
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityAdd", conn))
            {
                // Open runs before the try block, so a connection failure reaches the caller as
                // the original exception. Failures inside the try block are rewrapped.
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@RegionID", regionID);
                    SqlFunctions.SetParam(com, "@Name", name);
                    SqlFunctions.SetParam(com, "@Position", position);
                    SqlFunctions.SetParam(com, "@IsDefault", isDefault);
                    // Errors raised by the stored procedure surface here as a SqlException and are
                    // handled by the catch below.
                    int i = com.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Only the message survives. The new exception is a plain System.Exception, so
                    // callers catching SqlException here will not match, and the original stack
                    // trace is dropped.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The using block also disposes the connection. Calling Close and then Dispose
                    // on a SqlConnection is allowed.
                    conn.Close();
                }
            }


        }


        /// <summary>
        /// Every column, DeleteDate included, is sent to CityUpd. A caller changing one field
        /// should first load the record, for example with GetById, and pass back the other current
        /// values so they are not overwritten.
        /// </summary>
        [Logger]
        public static void Upd(int id, int regionID, string name, int position, bool isDefault, DateTime? deleteDate, int userId)
        {
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityUpd", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ID", id);
                    SqlFunctions.SetParam(com, "@RegionID", regionID);
                    SqlFunctions.SetParam(com, "@Name", name);
                    SqlFunctions.SetParam(com, "@Position", position);
                    SqlFunctions.SetParam(com, "@IsDefault", isDefault);
                    SqlFunctions.SetParam(com, "@DeleteDate", deleteDate);
                    int i = com.ExecuteNonQuery();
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
        /// Returns null when the procedure yields no row. Parameters here are added with explicit
        /// SqlDbType values (Bit, Int) instead of SetParam, so their SQL types do not depend on
        /// inference.
        /// </summary>
        public static City GetById(int id, bool showDel)
        {
            City item = null;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityGetById", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.Add("@ShowDel", SqlDbType.Bit).Value = showDel;
                    com.Parameters.Add("@ID", SqlDbType.Int).Value = id;

                    // The reader is not in a using block. If GetFromReader throws, the explicit
                    // Close below is skipped, and the reader closes when the connection is
                    // disposed.
                    SqlDataReader reader = com.ExecuteReader();

                    // If the procedure returns several rows, only the first is mapped. The rest
                    // are discarded when the reader closes.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            item = GetFromReader(reader);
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
                    conn.Close();
                }
            }
            return item;
        }


        /// <summary>
        /// Looks up one city by region and position. It returns null when nothing matches, and the
        /// first row when several rows share that position.
        /// </summary>
        public static City GetByPosition(int regionId, int position, bool showDel)
        {
            City item = null;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityGetByPosition", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ShowDel", showDel);
                    SqlFunctions.SetParam(com, "@RegionID", regionId);
                    SqlFunctions.SetParam(com, "@Position", position);

                    SqlDataReader reader = com.ExecuteReader();

                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            item = GetFromReader(reader);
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
                    conn.Close();
                }
            }
            return item;
        }

        /// <summary>
        /// Whether the name must match exactly or by pattern is decided inside CityGetByName. This
        /// method returns null when there is no row, and otherwise the first row.
        /// </summary>
        public static City GetByName(int regionId, string name, bool showDel)
        {
            City item = null;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityGetByName", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ShowDel", showDel);
                    SqlFunctions.SetParam(com, "@RegionID", regionId);
                    SqlFunctions.SetParam(com, "@Name", name);

                    SqlDataReader reader = com.ExecuteReader();

                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            item = GetFromReader(reader);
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
                    conn.Close();
                }
            }
            return item;
        }

        /// <summary>
        /// Returns null when the procedure yields no row for the region. If more than one row comes
        /// back, the first is taken.
        /// </summary>
        public static City GetDefaultByRegionId(int regionId, bool showDel)
        {
            City item = null;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityGetDefaultByRegionId", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.Add("@ShowDel", SqlDbType.Bit).Value = showDel;
                    com.Parameters.Add("@RegionID", SqlDbType.Int).Value = regionId;

                    SqlDataReader reader = com.ExecuteReader();

                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            item = GetFromReader(reader);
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
                    conn.Close();
                }
            }
            return item;
        }

        [Logger]
        public static void Del(int id, int userId)
        {
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityDel", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ID", id);
                    int i = com.ExecuteNonQuery();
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
    /// Returns an empty list, never null, when the region has no rows. The initial list is replaced
    /// by the one GetCollectionFromReader builds.
    /// </summary>
    public static List<City> GetByRegionId(int regionId, bool showDel)
        {
            List<City> items = new List<City>();
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityGetByRegionId", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.Add("@ShowDel", SqlDbType.Bit).Value = showDel;
                    com.Parameters.Add("@RegionID", SqlDbType.Int).Value = regionId;

                    // The reader stays open while GetCollectionFromReader walks it, so the
                    // connection must remain open until Close below.
                    SqlDataReader reader = com.ExecuteReader();

                    items = GetCollectionFromReader(reader);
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
            return items;
        }


        /// <summary>
        /// Returns every row CitySearch yields for the given name and showDel flag, in the
        /// procedure's order. It returns an empty list when nothing matches.
        /// </summary>
        public static List<City> Search(string name, bool showDel)
        {
            List<City> items = new List<City>();
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CitySearch", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ShowDel", showDel);
                    SqlFunctions.SetParam(com, "@Name", name);

                    SqlDataReader reader = com.ExecuteReader();

                    items = GetCollectionFromReader(reader);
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
            return items;
        }

        public static List<City> GetByCountryId(int countryId, bool showDel)
        {
            List<City> items = new List<City>();
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityGetByCountryId", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ShowDel", showDel);
                    SqlFunctions.SetParam(com, "@CountryID", countryId);

                    SqlDataReader reader = com.ExecuteReader();

                    items = GetCollectionFromReader(reader);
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
            return items;
        }



        public static List<City> GetAll(bool showDel)
        {
            List<City> items = new List<City>();
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityGetAll", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ShowDel", showDel);

                    SqlDataReader reader = com.ExecuteReader();

                    items = GetCollectionFromReader(reader);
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
            return items;
        }

        /// <summary>
        /// Returns the single value the procedure reports for the region. The result stays 0 when
        /// the procedure returns no row, so an empty result and a maximum of 0 cannot be told apart
        /// here.
        /// </summary>
        public static int GetMaxPosition(int regionId, bool showDel) {
            int items = 0;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var com = new SqlCommand("CityGetMaxPosition", conn))
            {
                conn.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    com.Parameters.Add("@ShowDel", SqlDbType.Bit).Value = showDel;
                    com.Parameters.Add("@RegionID", SqlDbType.Int).Value = regionId;

                    // Unlike the City lookups, this reader is not passed to GetFromReader, because
                    // the row carries just one value.
                    SqlDataReader reader = com.ExecuteReader();

                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            // Reads the column named maxposition, in lower case, from the first
                            // row. Any further rows are ignored.
                            SqlFunctions.ReaderGet(reader, "maxposition", out items);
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
                    conn.Close();
                }
            }
            return items;

        }
    }
}
