/*
 * Reads and writes links between a tariff and a service through SQL Server stored procedures.
 * GetFromReader turns the current reader row into an AgentTariffServiceBinding from its ID,
 * TariffID and ServiceID columns, and GetCollectionFromReader does the same for every remaining
 * row. Both lookup methods pass their readers through these two. Each database method opens its
 * own connection from SqlFunctions.GetConnString, runs one procedure and closes the connection, so
 * no connection or state is shared between calls. Errors are rethrown as a plain Exception that
 * carries only the original message.
 */
using System;
using System.Collections.Generic;
using DaltaNia.Data;
using System.Data.SqlClient;
using DaltaNia.Utils;
using System.Data;

namespace DaltaNia.Manager
{
    class AgentTariffServiceBindingManager
    {
        /// <summary>
        /// The reader must already be positioned on a row, because this method never calls Read.
        /// Columns are fetched by name, so any procedure feeding it must return columns named ID,
        /// TariffID and ServiceID.
        /// </summary>
        public static AgentTariffServiceBinding GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            int tariffID;
            SqlFunctions.ReaderGet(reader, "TariffID", out tariffID);
            int serviceID;
            SqlFunctions.ReaderGet(reader, "ServiceID", out serviceID);

            return new AgentTariffServiceBinding(id, tariffID, serviceID);
        }

        public static List<AgentTariffServiceBinding> GetCollectionFromReader(SqlDataReader reader)
        {
            List<AgentTariffServiceBinding> list = new List<AgentTariffServiceBinding>();
            // Reading starts from the reader's current position. If no rows remain, the result is
            // an empty list, never null.
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }

        /// <summary>
        /// Добавить привязку услуги
        /// </summary>
        public static int Add(int tariffId, int serviceId)
        {
            // The value stays 0 only until the procedure returns; on an error the exception leaves
            // the method before the return is reached.
            int result = 0;
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("AgentTariffServiceBindingAdd", Conn))
                {
                    // The connection is opened outside the try, so a failure to connect reaches
                    // the caller with its original exception type and is not rewrapped.
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@TariffID", tariffId);
                        SqlFunctions.SetParam(Cmd, "@ServiceID", serviceId);
                        // The ReturnValue parameter captures the integer from the procedure's
                        // RETURN statement after execution, and Add hands that value to the caller
                        // unchanged.
                        Cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                        Cmd.ExecuteNonQuery();
                        result = (int)Cmd.Parameters["RETURN_VALUE"].Value;
                    }
                    catch (Exception ex)
                    {
                        // Only the message survives the rewrap, so callers cannot catch
                        // SqlException or read its error number.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Удалить привязку услуги
        /// </summary>
        public static void Del(int id)
        {
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("AgentTariffServiceBindingDel", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@ID", id);
                        Cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Получить привязку услуги по ID
        /// </summary>
        public static AgentTariffServiceBinding GetByID(int id)
        {
            // If no row matches the ID, null is returned.
            AgentTariffServiceBinding atsb = null;
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("AgentTariffServiceBindingGetByID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@ID", id);
                        SqlDataReader reader = Cmd.ExecuteReader();
                        // Only the first row is mapped, and any further rows are ignored.
                        if (reader.HasRows == true)
                        {
                            if (reader.Read())
                            {
                                atsb = GetFromReader(reader);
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
                        Conn.Close();
                    }
                }
            }
            return atsb;
        }

        /// <summary>
        /// Получить привязку услуги по ID тарифа
        /// </summary>
        public static List<AgentTariffServiceBinding> GetByTariffID(int tariffId)
        {
            // This list is replaced by the one GetCollectionFromReader builds, so a tariff with no
            // bindings yields an empty list rather than null.
            List<AgentTariffServiceBinding> atsbList = new List<AgentTariffServiceBinding>();
            using (SqlConnection Conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand Cmd = new SqlCommand("AgentTariffServiceBindingGetByTariffID", Conn))
                {
                    Conn.Open();
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(Cmd, "@TariffID", tariffId);
                        SqlDataReader reader = Cmd.ExecuteReader();
                        atsbList = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }
            return atsbList;
        }
    }
}
