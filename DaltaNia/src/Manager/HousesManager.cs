/*
 * Reads and inserts house records through stored procedures, and each call opens its own
 * connection and closes it in finally. Rows become Houses objects through GetFromReader.
 * GetCollectionFromReader calls it once per row for the street lookup, and the single-row lookups
 * call it once after a successful Read. Lookups by SSFID or ID return null when nothing matches,
 * while the lookup by street returns a list that is empty when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    internal class HousesManager
    {
        #region PRIVATE

        /// <summary>
        /// Maps the current row, after the caller's Read, to a Houses object built from the ID,
        /// Number, Building, Stroen, StreetID and SSFID columns.
        /// </summary>
        public static Houses GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            
            string number;
            SqlFunctions.ReaderGet(reader, "Number", out number);

            string bulding;
            SqlFunctions.ReaderGet(reader, "Building", out bulding);
            
            string stroen;
            SqlFunctions.ReaderGet(reader, "Stroen", out stroen);
            
            int streetId;
            SqlFunctions.ReaderGet(reader, "StreetID", out streetId);

            Guid ssfId;
            SqlFunctions.ReaderGet(reader, "SSFID", out ssfId);

            // The constructor takes its arguments in a different order from the reads above: id,
            // streetId and ssfId come first, then number, bulding and stroen.
            return new Houses(id, streetId, ssfId, number, bulding, stroen);
        }

        /// <summary>
        /// Reads every remaining row, so the reader must not have been advanced yet, and no rows
        /// give an empty list.
        /// </summary>
        public static List<Houses> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Houses> collection = new List<Houses>();

            while (reader.Read())
            {
                Houses houses = HousesManager.GetFromReader(reader);

                collection.Add(houses);
            }

            return collection;
        }

        #endregion

        #region ADD

        // Добавить дом
        public static void Add(int streetId, Guid ssfid, string number, string building, string stroen)
        {
            // Runs HousesAdd on a connection of its own. The parameters are bound by name, so it
            // does not matter that they are set in a different order from the method signature.
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("HousesAdd", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@Number", number);
                        SqlFunctions.SetParam(comm, "@Building", building);
                        SqlFunctions.SetParam(comm, "@Stroen", stroen);
                        SqlFunctions.SetParam(comm, "@SSFID", ssfid);
                        SqlFunctions.SetParam(comm, "@StreetID", streetId);

                        int result = comm.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Failures inside the try are rethrown as a plain Exception with only the
                        // original message, so the SqlException type and stack trace are lost.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        #endregion

        #region GET

        // Получить дом по SSFID
        public static Houses GetBySSFID(Guid ssfid)
        {
            // Stays null when no house has this SSFID, and only the first returned row is mapped.
            Houses houses = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("HousesGetBySSFID", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        // The Guid is sent with an explicit UniqueIdentifier type, the same kind
                        // of value that GetFromReader reads back from SSFID.
                        comm.Parameters.Add("@SSFID", SqlDbType.UniqueIdentifier).Value = ssfid;

                        SqlDataReader reader = comm.ExecuteReader();

                        if(reader.HasRows)
                        {
                            if(reader.Read())
                            {
                                houses = GetFromReader(reader);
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
            }
            
            return houses;
        }
        
        // Получить дома по StreetID
        public static List<Houses> GetByStreetID(int streetID)
        {
            // Replaced by the list GetCollectionFromReader builds, so a street with no houses
            // gives an empty list and not null.
            List<Houses> housesList = new List<Houses>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("HousesGetByStreetID", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@StreetID", streetID);

                        SqlDataReader reader = comm.ExecuteReader();

                        housesList = GetCollectionFromReader(reader);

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

            return housesList;
        }

        // Получить дом по ID
        public static Houses GetByID(int id)
        {
            // Stays null when no row matches, and as in GetBySSFID only the first row is used.
            Houses houses = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("HousesGetByID", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        comm.Parameters.Add("@ID", SqlDbType.Int).Value = id;

                        SqlDataReader reader = comm.ExecuteReader();

                        if(reader.HasRows)
                        {
                            if(reader.Read())
                            {
                                houses = GetFromReader(reader);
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
            }

            return houses;
        }
        #endregion
    }
}
