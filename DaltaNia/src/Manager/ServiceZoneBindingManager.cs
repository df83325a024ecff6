/*
 * Loads and changes the links between service zones and regional objects through stored
 * procedures. Each link is stored as a zone id, an object id and a scope. Every public method
 * opens its own connection and runs one procedure. Queries turn the result rows into
 * ServiceZoneBinding objects through GetCollectionFromReader or GetFromReader, so those two
 * methods are the only place where column names meet the data class. The scope goes to the
 * database as a string from RegionsBindingScopeManager.GetScopeString and comes back through
 * GetScope. All methods are static and keep no state between calls.
 */
using DaltaNia.Data;
using DaltaNia.Utils;
using PostSharp.Aspects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using DaltaNia.Model;


namespace DaltaNia.Manager
{
    public class ServiceZoneBindingManager
    {
        /// <summary>
        /// Builds one binding from the row the reader is currently on, so the caller must already
        /// have called Read and got true. The row must carry the columns ID, ZoneId, ZoneName,
        /// ServiceName, ObjectID and Scope, spelled as below.
        /// </summary>
        public static ServiceZoneBinding GetFromReader(SqlDataReader reader)
        {
            int Id;
            int ZoneId;
            string scope;
            // The City start value is always replaced below by the result of GetScope, so the
            // scope that is returned always comes from the Scope column.
            RegionsBindingScope Scope = RegionsBindingScope.City;
            int ObjectId;
            string ZoneName;
            string ServiceName;

            SqlFunctions.ReaderGet(reader, "ID", out Id);
            SqlFunctions.ReaderGet(reader, "ZoneId", out ZoneId);
            SqlFunctions.ReaderGet(reader, "ZoneName", out ZoneName);
            SqlFunctions.ReaderGet(reader, "ServiceName", out ServiceName);
            SqlFunctions.ReaderGet(reader, "ObjectID", out ObjectId);
            // The Scope column holds text, and GetScope maps it to the enum; Add and GetByObjectId
            // send the scope the other way, with GetScopeString.
            SqlFunctions.ReaderGet(reader, "Scope", out scope); Scope = RegionsBindingScopeManager.GetScope(scope);
 
            return new ServiceZoneBinding( Id,  ZoneId,  ObjectId, Scope, ZoneName, ServiceName);
        }
        /// <summary>
        /// Reads every remaining row from the reader's current position and maps each one with
        /// GetFromReader. An empty result gives an empty list, never null. The reader is left at
        /// its end without being closed; the callers close it.
        /// </summary>
        public static List<ServiceZoneBinding> GetCollectionFromReader(SqlDataReader reader)
        {
            List<ServiceZoneBinding> list = new List<ServiceZoneBinding>();
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }

        /// <summary>
        /// Returns every binding the procedure yields for the zone, or an empty list if there are
        /// none. ServiceZoneManager.GetFromReader calls this once for each zone row it maps.
        /// </summary>
        public static List<ServiceZoneBinding> GetByZoneId(int zoneId)
        {
            List<ServiceZoneBinding> list = new List<ServiceZoneBinding>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneBindingGetByZoneID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ZoneID", zoneId);
                        SqlDataReader reader = cmd.ExecuteReader();
                        list = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        // Errors raised after the connection opens are rethrown as a plain
                        // Exception that carries only the message, so callers lose the
                        // SqlException type and the original stack trace. conn.Open sits outside
                        // the try, so a failure to connect comes out as its own exception type.
                        // Every method in this class follows the same pattern.
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return list;
        }
        public static List<ServiceZoneBinding> GetByServiceId(int serviceId)
        {
            List<ServiceZoneBinding> list = new List<ServiceZoneBinding>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneBindingGetByServiceID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ServiceID", serviceId);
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
                        conn.Close();
                    }
                }
            }
            return list;
        }        
        /// <summary>
        /// Runs the procedure with no parameters and maps every row it returns.
        /// </summary>
        public static List<ServiceZoneBinding> GetAll()
        {
            List<ServiceZoneBinding> list = new List<ServiceZoneBinding>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneBindingGetAll", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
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
                        conn.Close();
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Returns null when the procedure yields no rows. When it yields several rows, only the
        /// first is mapped, and the rest are dropped when the reader closes.
        /// </summary>
        public static ServiceZoneBinding GetById(int Id)
        {
            ServiceZoneBinding item = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneBindingGetByID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", Id);
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            reader.Read();
                            item = GetFromReader(reader);
                        }
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return item;
        }
        /// <summary>
        /// Sends both the object id and the scope string, so the lookup is for that pair. As in
        /// GetById, it returns null when there are no rows and maps only the first row otherwise.
        /// </summary>
        public static ServiceZoneBinding GetByObjectId(int ObjectId, RegionsBindingScope scope)
        {
            ServiceZoneBinding item = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneBindingGetByObjectID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ObjectID", ObjectId);
                        string scopeStr = RegionsBindingScopeManager.GetScopeString(scope);
                        SqlFunctions.SetParam(cmd, "@Scope", scopeStr);

                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            reader.Read();
                            item = GetFromReader(reader);
                        }
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return item;
        }

        [Logger]
        public static void Add(int zoneId, RegionsBindingScope scope, int objectId, int userId)
        {
            // The scope is converted before the connection is created, so if the conversion
            // throws, no connection has been opened.
            string scopeStr = RegionsBindingScopeManager.GetScopeString(scope);
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneBindingAdd", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ZoneID", zoneId);
                        SqlFunctions.SetParam(cmd, "@ObjectID", objectId);
                        SqlFunctions.SetParam(cmd, "@Scope", scopeStr);
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Sends only the id. Deleting an id that does not exist raises nothing here unless the
        /// procedure itself reports an error.
        /// </summary>
        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneBindingDel", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        int rows = cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }


        }


    }
}
