/*
 * Reads and writes service zones through stored procedures, and returns each loaded zone with its
 * region bindings already attached. Queries map rows with GetFromReader, which makes a separate
 * ServiceZoneBindingManager.GetByZoneId call for every zone row. That call opens a second
 * connection while this class's reader is still open, so loading N zones costs N + 1 procedure
 * calls. Add returns the new zone id taken from the procedure's return value, while Upd and Del
 * return nothing. All methods are static and share no state.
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
    public class ServiceZoneManager
    {
        /// <summary>
        /// Maps the current row's ID, ServiceID and Name, then loads the zone's bindings by that id
        /// before the outer reader moves on. If the binding query fails, its wrapped exception
        /// leaves through the caller's catch and is wrapped once more with the same message.
        /// </summary>
        public static ServiceZone GetFromReader(SqlDataReader reader)
        {
            int Id;
            int ServiceId;
            string Name;
            SqlFunctions.ReaderGet(reader, "ID", out Id);
            SqlFunctions.ReaderGet(reader, "ServiceID", out ServiceId);
            SqlFunctions.ReaderGet(reader, "Name", out Name);
            List<ServiceZoneBinding> list = ServiceZoneBindingManager.GetByZoneId(Id);

            return new ServiceZone(Id, ServiceId, Name, list);
        }
        /// <summary>
        /// Each row starts a binding query inside GetFromReader. For example, three zone rows cause
        /// three more procedure calls after the one that produced this reader.
        /// </summary>
        public static List<ServiceZone> GetCollectionFromReader(SqlDataReader reader)
        {
            List<ServiceZone> list = new List<ServiceZone>();
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }
        /// <summary>
        /// Creates a zone for a service and returns the id that the procedure hands back as its
        /// return value. The new zone starts with no bindings; those are added separately through
        /// ServiceZoneBindingManager.Add, which takes a zone id.
        /// </summary>
        [Logger]
        public static int Add(int serviceId, string name, int userId)
        {
            int Id = 0;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneAdd", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ServiceID", serviceId);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        // The return-value parameter has to be in the collection before
                        // ExecuteNonQuery, or nothing gets filled. A SQL Server procedure's return
                        // value is always an int, and 0 when it does not return one explicitly, so
                        // the cast below reads 0 in that case and Add returns 0.
                        cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                        cmd.ExecuteNonQuery();

                        Id = (int)cmd.Parameters["RETURN_VALUE"].Value;
                    }
                    catch (Exception e)
                    {
                        // conn.Open sits outside the try, so a failure to connect is not wrapped.
                        // Every other failure comes back as a plain Exception that carries only
                        // the message.
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return Id;
        }
        /// <summary>
        /// Only the id and the name are sent, so this method cannot move a zone to another service
        /// or change its bindings.
        /// </summary>
        [Logger]
        public static void Upd(int id, string name, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneUpd", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@Name", name);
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
        /// <summary>
        /// Sends only the zone id and makes no call to ServiceZoneBindingManager.Del for the zone's
        /// bindings.
        /// </summary>
        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneDel", conn))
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


        /// <summary>
        /// Returns the zones for the service, each with its bindings loaded, or an empty list when
        /// the procedure yields none.
        /// </summary>
        public static List<ServiceZone> GetByServiceId(int serviceId)
        {
            List<ServiceZone> list = new List<ServiceZone>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneGetByServiceID", conn))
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
        /// Sends the service id, the object id and the scope as a string, encoded the same way as
        /// in the binding lookups. Returns null when there are no rows, and maps only the first row
        /// otherwise, together with its bindings.
        /// </summary>
        public static ServiceZone GetByServiceAndObject(int serviceId, int objectId, RegionsBindingScope scope)
        {
            ServiceZone item = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneGetByServiceAndObject", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ServiceID", serviceId);
                        string scopeStr = RegionsBindingScopeManager.GetScopeString(scope);
                        SqlFunctions.SetParam(cmd, "@ObjectID", objectId);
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
        /// <summary>
        /// Returns null when no row comes back. Otherwise the zone carries its bindings, loaded by
        /// a second query while this reader is still open.
        /// </summary>
        public static ServiceZone GetById(int id)
        {
            ServiceZone item = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneGetByID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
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
        /// Takes the name first and the service id second, the reverse of the other methods' order.
        /// Both values are sent to the procedure, and the method returns null when nothing matches.
        /// </summary>
        public static ServiceZone GetByName(string name, int serviceId)
        {
            ServiceZone item = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceZoneGetByName", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ServiceID", serviceId);
                        SqlFunctions.SetParam(cmd, "@Name", name);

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
    }
}
