/*
 * Reads and writes ServiceZoneMatrix rows through SQL Server stored procedures, and keeps no state
 * between calls because every member is static. Each data method opens its own connection from
 * SqlFunctions.GetConnString, runs one procedure and closes the connection before returning. List
 * queries pass the open SqlDataReader to GetCollectionFromReader, which maps each row with
 * GetFromReader. Single-row lookups call Read once themselves and map only that row. Add, Upd and
 * Del run their procedure with ExecuteNonQuery and return nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    public class ServiceZoneMatrixManager
    {
        /// <summary>
        /// Maps the row the reader currently points at, so the caller must already have called Read
        /// and had it return true. Nine columns are fetched by name through SqlFunctions.ReaderGet,
        /// each into its own local.
        /// </summary>
        public static ServiceZoneMatrix GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            int serviceId;
            SqlFunctions.ReaderGet(reader, "ServiceID", out serviceId);
            int zoneFromId;
            SqlFunctions.ReaderGet(reader, "ZoneFromID", out zoneFromId);
            string zoneFromName;
            SqlFunctions.ReaderGet(reader, "ZoneFromName", out zoneFromName);
            int zoneToId;
            SqlFunctions.ReaderGet(reader, "ZoneToID", out zoneToId);
            string zoneToName;
            SqlFunctions.ReaderGet(reader, "ZoneToName", out zoneToName);
            int zoneResultId;
            SqlFunctions.ReaderGet(reader, "ZoneResultID", out zoneResultId);
            string zoneResultName;
            SqlFunctions.ReaderGet(reader, "ZoneResultName", out zoneResultName);
            string serviceName;
            SqlFunctions.ReaderGet(reader, "ServiceName", out serviceName);

            // The constructor takes the five ids first and then the four names, with ServiceName
            // leading the names even though it is read last. Keep this order in step with the
            // constructor when columns change.
            var o = new ServiceZoneMatrix(id, serviceId, zoneFromId, zoneToId, zoneResultId, serviceName, zoneFromName, zoneToName, zoneResultName);

            return o;
        }

        /// <summary>
        /// Shared by all the list queries.
        /// </summary>
        public static List<ServiceZoneMatrix> GetCollectionFromReader(SqlDataReader reader)
        {
            var result = new List<ServiceZoneMatrix>();
            // Read is called until it returns false, and each row is mapped in turn, so the list
            // keeps the order the procedure returned. An empty result set yields an empty list,
            // never null. The reader is left past its last row and is not closed here; the calling
            // method closes it.
            while (reader.Read())
            {
                result.Add(GetFromReader(reader));
            }

            return result;
        }

        /// <summary>
        /// Inserts one matrix entry by running ServiceZoneMatrixAdd with the service id and the
        /// from, to and result zone ids. The affected-row count is read but not checked, so an
        /// insert that changes nothing still returns normally.
        /// </summary>
        public static void Add(int serviceId, int zoneFromID, int zoneToID, int zoneResultID, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("ServiceZoneMatrixAdd", conn))
                {
                    // Open sits outside the try, so a failure to connect reaches the caller with
                    // its own exception type. The using blocks still dispose the command and the
                    // connection.
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ServiceID", serviceId);
                        SqlFunctions.SetParam(command, "@ZoneFromID", zoneFromID);
                        SqlFunctions.SetParam(command, "@ZoneToID", zoneToID);
                        SqlFunctions.SetParam(command, "@ZoneResultID", zoneResultID);

                        int result = command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Errors raised after Open are rethrown as a plain Exception holding only
                        // the message text. The original exception type and inner exception are
                        // not kept, so callers can tell failures apart only by message.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Runs on both success and failure; disposing the connection at the end of
                        // the using block would close it as well.
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the result zone of the entry with the given id, via ServiceZoneMatrixUpd.
        /// The service, from zone and to zone are not passed, so this method cannot change them.
        /// </summary>
        public static void Upd(int id, int zoneResultID, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("ServiceZoneMatrixUpd", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ID", id);
                        SqlFunctions.SetParam(command, "@ZoneResultID", zoneResultID);

                        int result = command.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Removes the entry with the given id through ServiceZoneMatrixDel. An id with no matching
        /// row returns normally, because the affected-row count is not examined.
        /// </summary>
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("ServiceZoneMatrixDel", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ID", id);

                        int result = command.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Looks up the entry for a from/to zone pair with no service filter, and returns null when
        /// the procedure yields no rows. If several rows match, for instance zones 3 to 7 under
        /// services 1 and 2, only the first row returned is mapped.
        /// </summary>
        public static ServiceZoneMatrix GetByZoneFromAndZoneTo(int zoneFrom, int zoneTo)
        {
            ServiceZoneMatrix result = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("ServiceZoneMatrixGetByZoneFromAndZoneTo", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        
                        SqlFunctions.SetParam(command, "@ZoneFromID", zoneFrom);
                        SqlFunctions.SetParam(command, "@ZoneToID", zoneTo);

                        var reader = command.ExecuteReader();
                        // HasRows guards the single Read, so GetFromReader only runs when a row
                        // exists.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            result = GetFromReader(reader);
                        }

                        // Closing the reader here discards any further rows of the result set.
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

        /// <summary>
        /// Returns the entry with the given id, or null when the procedure returns no rows. Only
        /// the first row is mapped.
        /// </summary>
        public static ServiceZoneMatrix GetByID(int id)
        {
            ServiceZoneMatrix result = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("ServiceZoneMatrixGetByID", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ID", id);

                        var reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            reader.Read();
                            result = GetFromReader(reader);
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

            return result;
        }

        /// <summary>
        /// Returns every entry for one service, or an empty list when none match.
        /// </summary>
        public static List<ServiceZoneMatrix> GetByServiceId(int serviceId)
        {
            var result = new List<ServiceZoneMatrix>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("ServiceZoneMatrixGetByServiceID", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ServiceID", serviceId);

                        var reader = command.ExecuteReader();
                        // The whole result set is consumed here before the reader is closed.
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

        /// <summary>
        /// Returns all entries whose source zone is zoneFromId, across every service, or an empty
        /// list when there are none.
        /// </summary>
        public static List<ServiceZoneMatrix> GetByZoneFromId(int zoneFromId)
        {
            var result = new List<ServiceZoneMatrix>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("ServiceZoneMatrixGetByZoneFromID", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ZoneFromID", zoneFromId);

                        var reader = command.ExecuteReader();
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

        /// <summary>
        /// Takes no parameters and returns every row from ServiceZoneMatrixGetAll, in the order the
        /// procedure returns them.
        /// </summary>
        public static List<ServiceZoneMatrix> GetAll()
        {
            var result = new List<ServiceZoneMatrix>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("ServiceZoneMatrixGetAll", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        var reader = command.ExecuteReader();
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
