/*
 * Maps SQL Server stored procedure results into ServiceTarif objects and runs the add, update,
 * delete and lookup procedures for tariffs. Each public operation opens its own connection from
 * SqlFunctions.GetConnString, sets the command type to stored procedure, binds parameters through
 * SqlFunctions.SetParam and closes the connection before it returns. Queries hand their reader to
 * GetCollectionFromReader, or straight to GetFromReader for a single row, so every lookup
 * procedure must return the twelve columns that GetFromReader fetches by name. The class keeps no
 * state between calls. The threshold lookup reuses the zone and cargo type query and filters its
 * result in memory.
 */
using System;

using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
using System.Data;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is shared between calls and they can run
    /// in any order.
    /// </summary>
    internal class ServiceTarifManager
    {
        /// <summary>
        /// Maps the row the reader is already on and never calls Read itself, so the caller must
        /// have advanced the reader and got true first. Each value is fetched by column name
        /// through SqlFunctions.ReaderGet, so the column order in the result set doesn't matter.
        /// </summary>
        public static ServiceTarif GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id); // 1
            int zoneId;
            SqlFunctions.ReaderGet(reader, "ZoneID", out zoneId); // 2
            int cargoTypeId;
            SqlFunctions.ReaderGet(reader, "CargoTypeID", out cargoTypeId); // 3
            double priceBase;
            SqlFunctions.ReaderGet(reader, "PriceBase", out priceBase); // 4
            double priceOneKilo;
            SqlFunctions.ReaderGet(reader, "PriceOneKilo", out priceOneKilo); // 5
            double priceNextKilo;
            SqlFunctions.ReaderGet(reader, "PriceNextKilo", out priceNextKilo); // 6
            string CargoType;
            SqlFunctions.ReaderGet(reader, "CargoType", out CargoType); //7
            string service;
            SqlFunctions.ReaderGet(reader, "Service", out service); //8
            string serviceZone;
            SqlFunctions.ReaderGet(reader, "ServiceZone", out serviceZone); //9
            int deliveryTimeMin;
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMin", out deliveryTimeMin); //10
            int deliveryTimeMax;
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMax", out deliveryTimeMax); //11
            int thresoldWeight;
            SqlFunctions.ReaderGet(reader, "ThresoldWeight", out thresoldWeight); //12

            // The values are passed by position, so this list must follow the ServiceTarif
            // constructor's parameter order; serviceZone goes in before service here, the reverse
            // of the order in which they were read.
            return new ServiceTarif(id, zoneId, cargoTypeId, priceBase, priceOneKilo, priceNextKilo, CargoType, serviceZone, service, deliveryTimeMin, deliveryTimeMax, thresoldWeight);
        }

        /// <summary>
        /// Calls Read until it returns false and maps one tariff per row, so a result with no rows
        /// gives an empty list rather than null. The reader is left at its end but still open, and
        /// the caller closes it.
        /// </summary>
        public static List<ServiceTarif> GetCollectionFromReader(SqlDataReader reader)
        {
            List<ServiceTarif> list = new List<ServiceTarif>();
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }

            return list;
        }

        /// <summary>
        /// Inserts one tariff through ServiceTarifAdd, using the zone and cargo type it belongs to,
        /// the three prices, the delivery time range and the threshold weight.
        /// </summary>
        public static void Add(int cargoTypeId, int zoneId, double priceBase, double priceOneKilo, double priceNextKilo, int deliveryTimeMin, int deliveryTimeMax, int thresoldWeight, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifAdd", conn))
            {
                // Open runs before the try, so a failure to connect reaches the caller as the
                // original exception and not as the wrapped one below.
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ZoneID", zoneId);
                    SqlFunctions.SetParam(cmd, "@CargoTypeID", cargoTypeId);
                    SqlFunctions.SetParam(cmd, "@PriceBase", priceBase);
                    SqlFunctions.SetParam(cmd, "@PriceOneKilo", priceOneKilo);
                    SqlFunctions.SetParam(cmd, "@PriceNextKilo", priceNextKilo);
                    SqlFunctions.SetParam(cmd, "@DeliveryTimeMin", deliveryTimeMin);
                    SqlFunctions.SetParam(cmd, "@DeliveryTimeMax", deliveryTimeMax);
                    SqlFunctions.SetParam(cmd, "@ThresoldWeight", thresoldWeight);
                    // The row count returned by ExecuteNonQuery isn't checked, so a call that
                    // affects no rows still returns normally.
                    int result = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Rethrows as a plain Exception that carries only the original message, so
                    // callers can't catch SqlException from these methods and the inner exception
                    // isn't attached.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Close runs on success and on failure; the using blocks then also dispose the
                    // command and the connection.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Finds the row by id alone and sends only the prices, delivery times and threshold
        /// weight; zone and cargo type aren't parameters here, so this call can't move a tariff to
        /// another zone or cargo type.
        /// </summary>
        public static void Upd(int id, double priceBase, double priceOneKilo, double priceNextKilo, int deliveryTimeMin, int deliveryTimeMax, int thresoldWeight, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifUpd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlFunctions.SetParam(cmd, "@PriceBase", priceBase);
                    SqlFunctions.SetParam(cmd, "@PriceOneKilo", priceOneKilo);
                    SqlFunctions.SetParam(cmd, "@PriceNextKilo", priceNextKilo);
                    SqlFunctions.SetParam(cmd, "@DeliveryTimeMin", deliveryTimeMin);
                    SqlFunctions.SetParam(cmd, "@DeliveryTimeMax", deliveryTimeMax);
                    SqlFunctions.SetParam(cmd, "@ThresoldWeight", thresoldWeight);
                    int result = cmd.ExecuteNonQuery();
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
        /// Deletes one tariff through ServiceTarifDel, and the row is picked by id only.
        /// </summary>
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifDel", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    int result = cmd.ExecuteNonQuery();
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
        /// Returns every row that ServiceTarifGetAll yields. When the procedure returns no rows,
        /// the caller gets an empty list.
        /// </summary>
        public static List<ServiceTarif> GetAll()
        {
            List<ServiceTarif> list = new List<ServiceTarif>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifGetAll", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlDataReader reader = cmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    // The reader is closed here on the success path, before the finally block
                    // closes the connection it runs on.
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
            return list;
        }

        /// <summary>
        /// Returns null when the procedure yields no rows; when it yields several rows, only the
        /// first is mapped and the rest are ignored.
        /// </summary>
        public static ServiceTarif GetByID(int id)
        {
            ServiceTarif business = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlDataReader reader = cmd.ExecuteReader();
                    // The HasRows check keeps GetFromReader from running on a reader that isn't
                    // positioned on a row, which leaves business as null.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        business = GetFromReader(reader);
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
            return business;
        }

        /// <summary>
        /// Lists the tariffs for one cargo type; an unknown id gives an empty list, not null.
        /// </summary>
        public static List<ServiceTarif> GetByCargoTypeID(int cargoTypeID)
        {
            List<ServiceTarif> list = new List<ServiceTarif>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifGetByCargoTypeID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@CargoTypeID", cargoTypeID);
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
                    conn.Close();
                }
            }
            return list;
        }

        public static List<ServiceTarif> GetByServiceID(int serviceID)
        {
            List<ServiceTarif> list = new List<ServiceTarif>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifGetByServiceID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ServiceID", serviceID);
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
                    conn.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Lists the tariffs for one zone and follows the same open, bind, read and close steps as
        /// the other list queries.
        /// </summary>
        public static List<ServiceTarif> GetByZoneID(int zoneID)
        {
            List<ServiceTarif> list = new List<ServiceTarif>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifGetByZoneID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ZoneID", zoneID);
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
                    conn.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Sends both keys to a single procedure, so the database does the combined filtering and
        /// returns only the matching rows.
        /// </summary>
        public static List<ServiceTarif> GetByServiceIDAndCargoTypeID(int serviceID,int cargoTypeID)
        {
            List<ServiceTarif> list = new List<ServiceTarif>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifGetByServiceIDAndCargoTypeID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ServiceID", serviceID);
                    SqlFunctions.SetParam(cmd, "@CargoTypeID", cargoTypeID);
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
                    conn.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Returns every threshold row for a zone and cargo type pair.
        /// GetByZoneIDAndCargoTypeIDAndThresoldWeight builds on this result.
        /// </summary>
        public static List<ServiceTarif> GetByZoneIDAndCargoTypeID(int zoneID, int cargoTypeID)
        {
            List<ServiceTarif> list = new List<ServiceTarif>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ServiceTarifGetByZoneIDAndCargoTypeID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ZoneID", zoneID);
                    SqlFunctions.SetParam(cmd, "@CargoTypeID", cargoTypeID);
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
                    conn.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Fetches all rows for the zone and cargo type and then keeps the first one whose
        /// ThresoldWeight equals the argument exactly. For example, with stored thresholds 5, 10
        /// and 20, asking for 10 returns the 10 row, while asking for 15 returns null because Find
        /// does no range matching. Each call makes a full database round trip.
        /// </summary>
        public static ServiceTarif GetByZoneIDAndCargoTypeIDAndThresoldWeight(int zoneID, int cargoTypeID, int thresoldWeight)
        {
            var list = GetByZoneIDAndCargoTypeID(zoneID, cargoTypeID);
            // Find returns the first match in list order, so if two rows share a threshold, the
            // order the procedure returns them in decides which one comes back.
            ServiceTarif tarif = list.Find(p => p.ThresoldWeight == thresoldWeight);
            return tarif;
        }
    }
}
