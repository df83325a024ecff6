/*
 * Reads and writes delivery-time records for a service, cargo type and pair of origin and
 * destination objects, using one stored procedure per operation and a fresh SQL connection per
 * call. Each read procedure's rows are mapped to ServiceDeliveryTimes objects by GetFromReader,
 * either for one row or, through GetCollectionFromReader, for every row in the result. The write
 * and lookup methods take scopes as RegionsBindingScope values, and RegionsBindingScopeManager
 * converts them to strings before they are sent as parameters, while GetFromReader converts stored
 * strings back. Every database method catches any failure and rethrows it as a plain Exception
 * holding only the original message, and closes its connection in a finally block. No state is
 * shared between calls, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Utils;
using DaltaNia.Data;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Every member is static and the class keeps no fields, so each call opens, uses and closes
    /// its own connection.
    /// </summary>
    class ServiceDeliveryTimesManager
    {
        #region Сервисные методы

        /// <summary>
        /// Заполнение данными из ридера
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static ServiceDeliveryTimes GetFromReader(SqlDataReader reader)
        {
            // One local per result-set column, each filled by an out parameter before the entity
            // is built.
            int id;
            int serviceID;
            string serviceName;
            int cargoTypeID;
            string cargoTypeName;
            int objectFromID;
            string objectFromScope;
            string fromName;
            int objectToID;
            string objectToScope;
            string toName;
            int deliveryTimeMin;
            int deliveryTimeMax;

            // Columns are read by name, so the procedures that feed this method must return every
            // column below with exactly these names; column order does not matter.
            SqlFunctions.ReaderGet(reader, "ID", out id);
            SqlFunctions.ReaderGet(reader, "ServiceID", out serviceID);
            SqlFunctions.ReaderGet(reader, "ServiceName", out serviceName);
            SqlFunctions.ReaderGet(reader, "CargoTypeID", out cargoTypeID);
            SqlFunctions.ReaderGet(reader, "CargoTypeName", out cargoTypeName);
            SqlFunctions.ReaderGet(reader, "ObjectFromID", out objectFromID);
            SqlFunctions.ReaderGet(reader, "ObjectFromScope", out objectFromScope);
            SqlFunctions.ReaderGet(reader, "FromName", out fromName);
            SqlFunctions.ReaderGet(reader, "ObjectToID", out objectToID);
            SqlFunctions.ReaderGet(reader, "ObjectToScope", out objectToScope);
            SqlFunctions.ReaderGet(reader, "ToName", out toName);
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMin", out deliveryTimeMin);
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMax", out deliveryTimeMax);

            // Scopes are stored as strings and become RegionsBindingScope values here, the reverse
            // of the GetScopeString calls in Add, Upd and GetByFromAndTo.
            var fromScope = RegionsBindingScopeManager.GetScope(objectFromScope);
            var toScope = RegionsBindingScopeManager.GetScope(objectToScope);

            // The constructor takes its arguments by position, so the order must stay id, service,
            // cargo type, origin (id, scope, name), destination (id, scope, name), then minimum
            // and maximum time.
            return new ServiceDeliveryTimes(id, serviceID, serviceName, cargoTypeID, cargoTypeName, objectFromID, fromScope, fromName, objectToID, toScope, toName, deliveryTimeMin, deliveryTimeMax);

        }

        /// <summary>
        /// разбор результирующего набора
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static List<ServiceDeliveryTimes> GetCollectionFromReader(SqlDataReader reader)
        {
            // The method does not call Read before the loop, so the reader must be positioned
            // before its first row; an empty result gives an empty list, never null.
            List<ServiceDeliveryTimes> coll = new List<ServiceDeliveryTimes>();
            // Each Read moves to the next row, and GetFromReader maps only the current row, so
            // every row produces exactly one entry in result order.
            while (reader.Read())
            {
                coll.Add(GetFromReader(reader));
            }
            return coll;
        }


        #endregion


        #region CRUD

        /// <summary>
        /// Добавить
        /// </summary>
        /// <returns></returns>
        [Logger]
        public static void Add(int serviceID, int cargoTypeID, int objectFromID, RegionsBindingScope objectFromScope, int objectToID, RegionsBindingScope objectToScope, int deliveryTimeMin, int deliveryTimeMax, int userId)
        {
            // Both scope enums are turned into strings before the connection opens, so a failure
            // in the conversion happens before any database work.
            string fromScope = RegionsBindingScopeManager.GetScopeString(objectFromScope);
            string toScope = RegionsBindingScopeManager.GetScopeString(objectToScope);

            // Connection and command are disposed by the using blocks even if Open or the
            // procedure fails; the explicit Close in finally only closes the connection sooner.
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesAdd", conn))
            {
                // Open sits outside the try, so a connection failure reaches the caller as the
                // original exception rather than the rewrapped one.
                conn.Open();
                try
                {
                    // With CommandType.StoredProcedure the command text is taken as a procedure
                    // name, and the parameter names must match that procedure's declared names.
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ServiceID", serviceID);
                    SqlFunctions.SetParam(command, "@CargoTypeID", cargoTypeID);
                    SqlFunctions.SetParam(command, "@ObjectFromID", objectFromID);
                    // The scope goes to the procedure as its string form, the same form
                    // GetFromReader expects to read back.
                    SqlFunctions.SetParam(command, "@ObjectFromScope", fromScope);
                    SqlFunctions.SetParam(command, "@ObjectToID", objectToID);
                    SqlFunctions.SetParam(command, "@ObjectToScope", toScope);
                    SqlFunctions.SetParam(command, "@DeliveryTimeMin", deliveryTimeMin);
                    SqlFunctions.SetParam(command, "@DeliveryTimeMax", deliveryTimeMax);

                    // The affected-row count is not returned or checked, so the method ends
                    // normally even when the procedure changes no rows.
                    int k = command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Callers receive a plain Exception with the original message only, so they
                    // cannot catch SqlException or read its error number from this method.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Обновление
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userId"></param>
        [Logger]
        public static void Upd(int id, int serviceID, int cargoTypeID, int objectFromID, RegionsBindingScope objectFromScope, int objectToID, RegionsBindingScope objectToScope, int deliveryTimeMin, int deliveryTimeMax, int userId)
        {
            // Update sends the same fields as Add plus the record id, with scopes converted the
            // same way.
            string fromScope = RegionsBindingScopeManager.GetScopeString(objectFromScope);
            string toScope = RegionsBindingScopeManager.GetScopeString(objectToScope);

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesUpd", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The id selects the row to update; the remaining parameters replace its
                    // stored values.
                    SqlFunctions.SetParam(command, "@ID", id);
                    SqlFunctions.SetParam(command, "@ServiceID", serviceID);
                    SqlFunctions.SetParam(command, "@CargoTypeID", cargoTypeID);
                    SqlFunctions.SetParam(command, "@ObjectFromID", objectFromID);
                    SqlFunctions.SetParam(command, "@ObjectFromScope", fromScope);
                    SqlFunctions.SetParam(command, "@ObjectToID", objectToID);
                    SqlFunctions.SetParam(command, "@ObjectToScope", toScope);
                    SqlFunctions.SetParam(command, "@DeliveryTimeMin", deliveryTimeMin);
                    SqlFunctions.SetParam(command, "@DeliveryTimeMax", deliveryTimeMax);

                    int k = command.ExecuteNonQuery();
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
        /// Deletes by id alone; as in Add, the count of affected rows is not checked.
        /// </summary>
        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesDel", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ID", id);

                    int k = command.ExecuteNonQuery();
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

        #endregion


        #region Методы выборки

        /// <summary>
        /// Получить по id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ServiceDeliveryTimes GetByID(int id)
        {
            // Stays null when the procedure returns no row, so callers must check for null.
            ServiceDeliveryTimes res = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesGetByID", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ID", id);

                    // The reader is closed explicitly below, before the finally block closes the
                    // connection.
                    SqlDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        // Only the first row is mapped; any further rows the procedure returns are
                        // ignored.
                        if (reader.Read())
                        {
                            res = GetFromReader(reader);
                        }
                    }
                    // Closing the reader here releases the result set; if mapping throws, this
                    // line is skipped and the connection's Close and dispose end the reader
                    // instead.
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
            // Returns a mapped record or null, never an empty object.
            return res;
        }

        /// <summary>
        /// Получить по уникальным ключам (без учета id)
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public static ServiceDeliveryTimes GetByFromAndTo(int serviceId, int cargoTypeId, int objectFromID, RegionsBindingScope fromScope, int objectToID, RegionsBindingScope toScope)
        {
            // Looks up a record by service, cargo type, origin and destination with their scopes,
            // leaving out the id; the scopes are sent as strings, so this matches rows written by
            // Add or Upd with the same enum values.
            string objectFromScope = RegionsBindingScopeManager.GetScopeString(fromScope);
            string objectToScope = RegionsBindingScopeManager.GetScopeString(toScope);
            // Null when no record matches the given combination.
            ServiceDeliveryTimes res = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesGetByFromAndTo", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ServiceID", serviceId);
                    SqlFunctions.SetParam(command, "@CargoTypeID", cargoTypeId);
                    SqlFunctions.SetParam(command, "@ObjectFromID", objectFromID);
                    SqlFunctions.SetParam(command, "@ObjectFromScope", objectFromScope);
                    SqlFunctions.SetParam(command, "@ObjectToID", objectToID);
                    SqlFunctions.SetParam(command, "@ObjectToScope", objectToScope);

                    SqlDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        // If the key matches several rows, only the first one the procedure
                        // returns is used.
                        if (reader.Read())
                        {
                            res = GetFromReader(reader);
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
            return res;
        }

        /// <summary>
        /// Получить по типу услуги и типу груза
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="cargoTypeId"></param>
        /// <returns></returns>
        public static List<ServiceDeliveryTimes> GetByServiceAndCargoType(int serviceId, int cargoTypeId)
        {
            // Starts as an empty list, and GetCollectionFromReader replaces it, so callers get an
            // empty list when nothing matches and never null.
            List<ServiceDeliveryTimes> res = new List<ServiceDeliveryTimes>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesGetByServiceAndCargoType", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ServiceID", serviceId);
                    SqlFunctions.SetParam(command, "@CargoTypeID", cargoTypeId);

                    SqlDataReader reader = command.ExecuteReader();
                    // Filters by service and cargo type together; the result holds every row the
                    // procedure returns, in its order.
                    res = GetCollectionFromReader(reader);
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
            return res;
        }

        /// <summary>
        /// Получить по типу услуги
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public static List<ServiceDeliveryTimes> GetByService(int serviceId)
        {
            // Like the method above, but filtered by service alone.
            List<ServiceDeliveryTimes> res = new List<ServiceDeliveryTimes>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesGetByService", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@ServiceID", serviceId);

                    SqlDataReader reader = command.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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
            return res;
        }

        /// <summary>
        /// Получить по типу груза
        /// </summary>
        /// <param name="cargoTypeId"></param>
        /// <returns></returns>
        public static List<ServiceDeliveryTimes> GetByCargoType(int cargoTypeId)
        {
            // Filtered by cargo type alone; an empty list when no row has that type.
            List<ServiceDeliveryTimes> res = new List<ServiceDeliveryTimes>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesGetByCargoType", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(command, "@CargoTypeID", cargoTypeId);

                    SqlDataReader reader = command.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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
            return res;
        }

        /// <summary>
        /// Получить все
        /// </summary>
        /// <returns></returns>
        public static List<ServiceDeliveryTimes> GetAll()
        {
            // Takes no parameters and maps every row the procedure returns.
            List<ServiceDeliveryTimes> res = new List<ServiceDeliveryTimes>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand command = new SqlCommand("ServiceDeliveryTimesGetAll", conn))
            {
                conn.Open();
                try
                {
                    command.CommandType = CommandType.StoredProcedure;

                    SqlDataReader reader = command.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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
            return res;
        }

        #endregion

    }
}
