/*
 * Wraps each cargo type stored procedure in a static method that opens its own SQL connection,
 * binds parameters by name, runs the procedure and closes the connection, so calls share no state
 * and need no particular order. Add, Upd and Del execute without reading results. GetById,
 * GetByPosition and GetByName map at most one row through GetFromReader and return null when
 * nothing matches. GetAll maps every row through GetCollectionFromReader. Errors raised inside the
 * try blocks reach callers as a plain Exception that holds only the original message.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using PostSharp.Aspects;
using DaltaNia.Utils;
using System.Collections.Generic;
using DaltaNia.Data;
using DaltaNia.Model;
namespace DaltaNia.Manager
{
    public partial class CargoTypeManager
    {
        /// <summary>
        /// Inserts a cargo type through CargoTypeAdd with the name, weight flag, position and
        /// default flag. It returns nothing, so a caller that needs the stored row must look it up
        /// again, for example with GetByName or GetByPosition.
        /// </summary>
        [Logger]
        public static void Add(string name, bool haveWeight, int position, bool isDefault, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CargoTypeAdd", conn))
                {
                    // The connection opens before the try, so a failure to open propagates as the
                    // original exception and is not rewrapped by the catch below.
                    conn.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@Name", name);
                        SqlFunctions.SetParam(command, "@HaveWeight", haveWeight);
                        SqlFunctions.SetParam(command, "@Position", position);
                        SqlFunctions.SetParam(command, "@IsDefault", isDefault);
                        // The affected-row count stored in i is never examined, so Add returns
                        // normally whenever the procedure runs without raising an error.
                        int i = command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Rewrapping keeps only the message text. The original exception type,
                        // inner exception and stack trace are dropped, so callers can only catch
                        // Exception.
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
        /// Sends every field of the cargo type with the given id to CargoTypeUpd. The nullable
        /// deleteDate is passed through as given, along with the other values.
        /// </summary>
        [Logger]
        public static void Upd(int id, string name, bool haveWeight, int position, DateTime? deleteDate, bool isDefault, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CargoTypeUpd", conn))
                {
                    conn.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ID", id);
                        SqlFunctions.SetParam(command, "@Name", name);
                        SqlFunctions.SetParam(command, "@HaveWeight", haveWeight);
                        SqlFunctions.SetParam(command, "@Position", position);
                        SqlFunctions.SetParam(command, "@DeleteDate", deleteDate);
                        SqlFunctions.SetParam(command, "@IsDefault", isDefault);
                        int i = command.ExecuteNonQuery();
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
        /// Returns the row matched by id, or null when the procedure yields no rows. Only the first
        /// row is mapped, even if more come back.
        /// </summary>
        public static CargoType GetById(int id, bool showDel)
        {
            CargoType cargoType = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CargoTypeGetById", conn))
                {
                    conn.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ShowDel", showDel);
                        SqlFunctions.SetParam(command, "@ID", id);
                        SqlDataReader reader = command.ExecuteReader();

                        // HasRows guards the single Read. On an empty result cargoType keeps its
                        // initial null, and that null is what the method returns.
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                cargoType = GetFromReader(reader);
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
            return cargoType;
        }

        /// <summary>
        /// Looks up a cargo type by its position value. Parameters are bound in a different order
        /// than in GetById, which does not matter because stored procedure parameters are matched
        /// by name.
        /// </summary>
        public static CargoType GetByPosition(int position, bool showDel)
        {
            CargoType cargoType = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CargoTypeGetByPosition", conn))
                {
                    conn.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@Position", position);
                        SqlFunctions.SetParam(command, "@ShowDel", showDel);
                        SqlDataReader reader = command.ExecuteReader();

                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                cargoType = GetFromReader(reader);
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
            return cargoType;
        }

        /// <summary>
        /// Follows the same single-row pattern keyed by name. If several rows share the name, the
        /// first row the procedure returns is the one mapped.
        /// </summary>
        public static CargoType GetByName(string name, bool showDel)
        {
            CargoType cargoType = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CargoTypeGetByName", conn))
                {
                    conn.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ShowDel", showDel);
                        SqlFunctions.SetParam(command, "@Name", name);
                        SqlDataReader reader = command.ExecuteReader();

                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                cargoType = GetFromReader(reader);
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
            return cargoType;
        }

        /// <summary>
        /// Runs CargoTypeDel for the given id. Unlike Add and Upd, it carries no Logger attribute
        /// and takes no user id.
        /// </summary>
        public static void Del(int id)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CargoTypeDel", conn))
                {
                    conn.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ID", id);
                        int i = command.ExecuteNonQuery();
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
        /// Returns the maxposition column of the first result row, or 0 when the procedure returns
        /// no rows. An empty result and a highest position of 0 therefore look the same to callers.
        /// </summary>
        public static int GetMaxPosition(bool showDel)
        {
            int maxPos = 0;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CargoTypeGetMaxPosition", conn))
                {
                    conn.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // @ShowDel is bound here with an explicit bit type instead of going
                        // through SetParam.
                        command.Parameters.Add("@ShowDel", SqlDbType.Bit).Value = showDel;

                        SqlDataReader reader = command.ExecuteReader();

                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                // The column name is lowercase here, while GetFromReader reads
                                // capitalized names such as Position.
                                SqlFunctions.ReaderGet(reader, "maxposition", out maxPos);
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
            return maxPos;
        }

        /// <summary>
        /// Hands the reader straight to GetCollectionFromReader, which advances it itself, so no
        /// HasRows check is needed. An empty result yields an empty list rather than null.
        /// </summary>
        public static List<CargoType> GetAll(bool showDel)
        {
            List<CargoType> cargoTypes = new List<CargoType>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CargoTypeGetAll", conn))
                {
                    conn.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Add("@ShowDel", SqlDbType.Bit).Value = showDel;
                        SqlDataReader reader = command.ExecuteReader();
                        cargoTypes = GetCollectionFromReader(reader);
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
            return cargoTypes;
        }
    }
}
