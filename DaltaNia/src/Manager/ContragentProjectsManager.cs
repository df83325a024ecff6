/*
 * Wraps stored procedures for a contragent's projects. Add, Upd and Del send parameters and
 * execute without reading results, while GetByID and GetByContragentID run a query procedure and
 * hand its SqlDataReader to GetFromReader or GetCollectionFromReader. Each public database method
 * opens its own connection from SqlFunctions.GetConnString, so no connection or state is shared
 * between calls. Any failure inside a try block is rethrown as a plain Exception carrying only the
 * original message, so callers cannot catch SqlException by type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
using PostSharp.Patterns.Diagnostics;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Every member is static and the class keeps no fields, so methods can be called in any order.
    /// </summary>
    class ContragentProjectsManager
    {
        /// <summary>
        /// Преобразование из результата выполнения SP в reader
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static ContragentProjects GetFromReader(SqlDataReader reader)
        {
            // The reader must already be positioned on a row, and columns are looked up by name,
            // so the procedure's result set must expose ID, ContragentID and Name.
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);

            int contragentId;
            SqlFunctions.ReaderGet(reader, "ContragentID", out contragentId);

            string name;
            SqlFunctions.ReaderGet(reader, "Name", out name);

            return new ContragentProjects(id, contragentId, name);
        }

        /// <summary>
        /// Преобразование из результата выполнения SP в коллекцию
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static List<ContragentProjects> GetCollectionFromReader(SqlDataReader reader)
        {
            var contragentProjects = new List<ContragentProjects>();
            // Advances the reader to its end, so the reader is consumed and cannot be iterated
            // again; an empty result set gives an empty list, not null.
            while (reader.Read())
            {
                var el = GetFromReader(reader);
                contragentProjects.Add(el);
            }
            return contragentProjects;
        }

        /// <summary>
        /// Добавление проекта контрагента
        /// </summary>
        /// <param name="contragentID"></param>
        /// <param name="name"></param>
        [Log(AttributePriority = 2)]
        public static void Add(int contragentID, string name, int userId)
        {
            // A new connection is built per call, and the using blocks dispose the command and
            // connection even when the rethrow below leaves the method.
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentProjectsAdd", con))
                {
                    // The connection is opened before the try, so an Open failure escapes as the
                    // original exception rather than through the rewrapping catch.
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ContragentID", contragentID);
                        SqlFunctions.SetParam(cmd, "@Name", name);

                        // Returns normally even when the procedure affects no rows.
                        int ret = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The new Exception has no InnerException, so the original stack trace and
                        // SQL error number do not reach callers.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Closing in finally runs before the rethrow leaves the method; the using
                        // block then disposes the already closed connection.
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Обновление проекта контрагента
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        [Log(AttributePriority = 1)]
        public static void Upd(int id, string name, int userId)
        {
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentProjectsUpd", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Only the record ID and the new name are sent, so the owning contragent
                        // cannot be changed through this call.
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@Name", name);

                        int ret = cmd.ExecuteNonQuery();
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
        /// Удаление проекта контрагента
        /// </summary>
        /// <param name="id"></param>
        [Log(AttributePriority = 1)]
        public static void Del(int id, int userId)
        {
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentProjectsDel", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(cmd, "@ID", id);

                        int ret = cmd.ExecuteNonQuery();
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
        /// Получение проекта контрагента по ID записи
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ContragentProjects GetByID(int id)
        {
            // Stays null when the procedure returns no row, which is how callers learn that the ID
            // was not found.
            ContragentProjects contragentProjects = null;

            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentProjectsGetById", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Here the parameter is added directly with an explicit Int type instead
                        // of through SqlFunctions.SetParam.
                        cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = id;
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            // Only the first row is read; any further rows the procedure returns
                            // are ignored.
                            if (reader.Read())
                            {
                                contragentProjects = GetFromReader(reader);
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
            return contragentProjects;
        }

        /// <summary>
        /// Получение проекта контрагента по ID контрагента
        /// </summary>
        /// <param name="contragentId"></param>
        /// <returns></returns>
        public static List<ContragentProjects> GetByContragentID(int contragentId)
        {
            // Starts as null but is replaced by the list from GetCollectionFromReader, which is
            // never null, so a successful call returns an empty list when the contragent has no
            // projects.
            List<ContragentProjects> contragentProjects = null;

            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var cmd = new SqlCommand("ContragentProjectsGetByContragentId", con))
                {
                    con.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ContragentID", System.Data.SqlDbType.Int).Value = contragentId;
                        SqlDataReader reader = cmd.ExecuteReader();
                        contragentProjects = GetCollectionFromReader(reader);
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
            return contragentProjects;
        }
    }
}
