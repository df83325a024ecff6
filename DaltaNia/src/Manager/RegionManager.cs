/*
 * Reads and writes regions through SQL Server stored procedures. Each public method is static,
 * keeps no shared state, opens its own connection, runs one named procedure and closes the
 * connection in a finally block. Query methods turn result rows into Region objects through
 * GetFromReader or GetCollectionFromReader. Building each Region also loads its cities through
 * CityManager. Add, Upd and Del carry the Logger attribute and take a userId that no statement
 * here sends to the database.
 */
using DaltaNia.Utils;
using DaltaNia.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    public class RegionManager
    {
        /// <summary>
        /// Maps the row the reader is currently on, so the caller must already have called Read and
        /// had it return true. Columns are fetched by name through SqlFunctions.ReaderGet, so the
        /// procedure's result set must use exactly these column names.
        /// </summary>
        public static Region GetFromReader(SqlDataReader reader)
        {
            
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);

            int countryID;
            SqlFunctions.ReaderGet(reader, "CountryID", out countryID);

            string name;
            SqlFunctions.ReaderGet(reader, "Name", out name);

            int position;
            SqlFunctions.ReaderGet(reader, "Position", out position);

            DateTime? deleteDate;
            SqlFunctions.ReaderGet(reader, "DeleteDate", out deleteDate);

            // The id read above keys this lookup, so it must come first. Every mapped row triggers
            // a separate city query, always with true as the second argument. A search returning
            // 20 regions therefore makes 20 extra city lookups.
            var cities = CityManager.GetByRegionId(id, true);

            return new Region(id, countryID, name, position, deleteDate, cities);
        }

        /// <summary>
        /// Advances the reader until Read returns false. An empty result set gives an empty list,
        /// never null. The reader is left exhausted but open, so closing it is the caller's job.
        /// </summary>
        public static List<Region> GetCollectionFromReader(SqlDataReader reader)
        {
            var list = new List<Region>();

            while (reader.Read())
            {               
                list.Add(GetFromReader(reader));
            }

            return list;
        }

        
        [Logger]
        public static int Add(int countryID, string name, int position, int userId)
        {
            int result = 0;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RegionAdd", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@CountryID", countryID);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@Position", position);

                        // The stored procedure's RETURN value is captured through a parameter
                        // whose direction is ReturnValue. It is filled only after the command
                        // executes, so it must be read after ExecuteNonQuery. A procedure ending
                        // in RETURN 7 makes Add return 7.
                        cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                        cmd.ExecuteNonQuery();
                        result = (int)cmd.Parameters["RETURN_VALUE"].Value;

                    }
                    catch (Exception ex)
                    {
                        // Only the message is carried over, so callers receive a plain Exception
                        // rather than the SqlException or other original type and stack. The
                        // finally block still closes the connection before the exception leaves.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return result;
        }

        [Logger]
        public static void Upd(int id, int countryID, string name, int position, DateTime? deleteDate, int userId)
        {
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RegionUpd", con))
                {
                    con.Open();

                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@CountryID", countryID);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@Position", position);
                        SqlFunctions.SetParam(cmd, "@DeleteDate", deleteDate);

                        var t = cmd.ExecuteNonQuery();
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
        /// Returns null when the procedure yields no row. If several rows come back, only the first
        /// is mapped. Unlike most methods here, it types the parameters explicitly as Bit and Int
        /// instead of going through SetParam.
        /// </summary>
        public static Region GetById(int id,bool showDel)
        {
            Region item = null;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RegionGetById", con))
                {
                    con.Open();
                    try
                    {

                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        cmd.Parameters.Add("@ShowDel", System.Data.SqlDbType.Bit).Value = showDel;
                        cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = id;                        
                        SqlDataReader reader = cmd.ExecuteReader();

                        // HasRows guards the single Read. When there are no rows, item keeps its
                        // initial null.
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                item = GetFromReader(reader);
                            }
                        }
                        // The reader is closed before the finally block closes the connection.
                        // Closing it here does not depend on the connection's disposal.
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
            return item;
        }

        /// <summary>
        /// The name and showDel flag are passed through SetParam unchanged. How the procedure
        /// matches the name is decided by RegionSearch, not here.
        /// </summary>
        public static List<Region> Search(string name,bool showDel)
        {
            List<Region> list = new List<Region>();
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RegionSearch", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);

                        SqlDataReader reader = cmd.ExecuteReader();

                        // Replaces the empty list created above. If ExecuteReader throws, the
                        // exception is rethrown, so the caller never receives that placeholder
                        // list.
                        list = GetCollectionFromReader(reader);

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
            return list;
        }

        /// <summary>
        /// Looks up the region at a given position within one country. It returns null when no row
        /// matches and maps only the first row otherwise, the same way GetById does.
        /// </summary>
        public static Region GetByPosition(int countryId,int position, bool showDel)
        {
            Region item = null;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RegionGetByPosition", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlFunctions.SetParam(cmd, "@Position", position);
                        SqlFunctions.SetParam(cmd, "@CountryID", countryId);
                        
                        SqlDataReader reader = cmd.ExecuteReader();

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
                        con.Close();
                    }
                }
            }
            return item;
        }

        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RegionDel", con))
                {
                    con.Open();

                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ID", id);

                        var t = cmd.ExecuteNonQuery();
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
        /// The country id is nullable and goes to SetParam as it is. A null value's handling is
        /// therefore decided by SetParam and the procedure. The result is an empty list, not null,
        /// when nothing matches.
        /// </summary>
        public static List<Region> GetByCountryId(int? countryID,bool showDel)
        {
            var list = new List<Region>();
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RegionGetByCountryId", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlFunctions.SetParam(cmd, "@CountryID", countryID);                        

                        SqlDataReader reader = cmd.ExecuteReader();

                        list = GetCollectionFromReader(reader);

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
            return list;
        }
        
        /// <summary>
        /// Returns the value the procedure reports for the country. If no row comes back, the
        /// result stays at its initial 0, so a caller computing the next position as max plus one
        /// would get 1 for an empty country.
        /// </summary>
        public static int GetMaxPosition(int countryID,bool showDel)
        {
            int result = 0;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("RegionGetMaxPosition", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        cmd.Parameters.Add("@ShowDel", System.Data.SqlDbType.Bit).Value = showDel;
                        cmd.Parameters.Add("@CountryID", System.Data.SqlDbType.Int).Value = countryID;                        

                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                // The column is read as lowercase "maxposition", which must match
                                // the name the procedure gives its result column.
                                SqlFunctions.ReaderGet(reader, "maxposition", out result);                                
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
            return result;
        }
    }
}
