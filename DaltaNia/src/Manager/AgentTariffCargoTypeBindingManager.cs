/*
 * Reads, creates and deletes the links between an agent tariff and a cargo type, each link being
 * one row with its own ID, a tariff ID and a cargo type ID. It uses the same pattern as the other
 * managers: each static method opens its own connection, calls one stored procedure, and maps rows
 * through GetFromReader or GetCollectionFromReader. Links cannot be updated here, only added or
 * deleted by ID.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
using System.Data;
using System;


namespace DaltaNia.Manager
{
    class AgentTariffCargoTypeBindingManager
    {
        /// <summary>
        /// Из рида в внутренний объект
        /// </summary>
        /// <param name="reader">Коннект</param>
        /// <returns>AgentTariffCargoTypeBinding</returns>
        public static AgentTariffCargoTypeBinding GetFromReader(SqlDataReader reader)
        {
            int id;
            // All three columns are read as plain ints, so this object has no optional fields.
            SqlFunctions.ReaderGet(reader, "ID", out id);
            int tariffID;
            SqlFunctions.ReaderGet(reader, "TariffID", out tariffID);
            int cargoTypeID;
            SqlFunctions.ReaderGet(reader, "CargoTypeID", out cargoTypeID);
            return new AgentTariffCargoTypeBinding(id, tariffID, cargoTypeID);
        }

        /// <summary>
        /// Из рида в коллекцию объектов
        /// </summary>
        /// <param name="reader">Коннект</param>
        /// <returns>Лист AgentTariffCargoTypeBinding</returns>
        public static List<AgentTariffCargoTypeBinding> GetCollectionFromReader(SqlDataReader reader)
        {
            // Starts empty, so a tariff with no linked cargo types yields an empty list, never
            // null.
            List<AgentTariffCargoTypeBinding> collection = new List<AgentTariffCargoTypeBinding>();
            // Reads every remaining row. A caller that has already advanced the reader loses that
            // row.
            while (reader.Read())
            {
                collection.Add(GetFromReader(reader));
            }

            return collection;
        }


        /// <summary>
        /// Создает связь тарифа с типом груза
        /// </summary>
        /// <param name="tariffId">ID тарифа</param>
        /// <param name="cargoTypeId">ID типа груза</param>
        public static int Add(int tariffId, int cargoTypeId)
        {
            // Holds the integer returned by AgentTariffCargoTypeBindingAdd. It reaches the caller
            // only after a successful run, because failures throw.
            int res = 0;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffCargoTypeBindingAdd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@TariffID", tariffId);
                    SqlFunctions.SetParam(cmd, "@CargoTypeID", cargoTypeId);
                    // The ReturnValue parameter is added after the input parameters. It is read
                    // back after ExecuteNonQuery, and SQL Server gives 0 if the procedure states
                    // no value.
                    cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    res = (int)cmd.Parameters["RETURN_VALUE"].Value;
                }
                catch (Exception ex)
                {
                    // Failures inside the try reach the caller as a new plain Exception with only
                    // the original message. Connection open errors above the try keep their own
                    // type.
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
        /// Удаляет связь тарифа с типом груза
        /// </summary>
        /// <param name="id">ID записи</param>
        public static void Del(int id)
        {
            // Deletes by the link's own ID, not by the tariff and cargo type pair. Nothing is
            // returned, so callers cannot tell here whether a row existed.
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffCargoTypeBindingDel", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    cmd.ExecuteNonQuery();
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
        /// Получает связь тарифа с типом груза по ID
        /// </summary>
        /// <param name="id">ID записи</param>
        /// <returns>AgentTariffCargoTypeBinding</returns>
        public static AgentTariffCargoTypeBinding GetByID(int id)
        {
            // Returned as null when no row matches the ID.
            AgentTariffCargoTypeBinding res = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffCargoTypeBindingGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlDataReader reader = cmd.ExecuteReader();

                    // Only the first row is mapped, after HasRows confirms there is one.
                    if (reader.HasRows)
                    {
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
        /// Получает связи с типами груза по ID тарифа
        /// </summary>
        /// <param name="tariffId">ID тарифа</param>
        /// <returns>Лист AgentTariffCargoTypeBinding</returns>
        public static List<AgentTariffCargoTypeBinding> GetByTariffID(int tariffId)
        {
            // Lists every link for one tariff, in the order the procedure returns them.
            List<AgentTariffCargoTypeBinding> res = new List<AgentTariffCargoTypeBinding>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffCargoTypeBindingGetByTariffID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@TariffID", tariffId);
                    SqlDataReader reader = cmd.ExecuteReader();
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
    }
}
