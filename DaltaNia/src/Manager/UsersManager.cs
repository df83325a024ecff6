/*
 * Maps user rows to User objects and wraps the Users stored procedures: lookup by user ID or by
 * login, a map of every user ID to display name, and add-or-update. Each method opens its own
 * connection, runs one procedure and either maps the first row with GetFromReader or loops over
 * all rows. Single lookups return null when nothing matches. Errors raised while the command runs
 * are rethrown as a plain Exception with the original message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Utils;
using DaltaNia.Data;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly; every member is
    /// static.
    /// </summary>
    class UsersManager
    {

        /// <summary>
        /// Создает экземпляр объекта по данным из полей
        /// </summary>
        public static User GetFromReader(SqlDataReader reader)
        {
            // Expects the reader on a current row with ID, UserID, Login and DisplayName columns;
            // ID and UserID are read separately and both passed to User.
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);

            int userId;
            SqlFunctions.ReaderGet(reader, "UserID", out userId);

            string login;
            SqlFunctions.ReaderGet(reader, "Login", out login);

            string displayName;
            SqlFunctions.ReaderGet(reader, "DisplayName", out displayName);

            return new User(id, userId, login, displayName);
        }

        /// <summary>
        /// Получить коллекцию объектов по выборке
        /// </summary>
        public static List<User> GetCollectionFromReader(SqlDataReader reader)
        {
            // Reads to the end of the result; no rows gives an empty list, never null.
            var list = new List<User>();
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }

        /// <summary>
        /// Получить запись по ID пользователя
        /// </summary>
        public static User GetByUserID(int userId)
        {
            User retVal = null;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UsersGetByUserID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@UserID", userId);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    // No row leaves the result null; with several rows only the first is mapped.
                    if (rdr.HasRows)
                    {
                        if (rdr.Read())
                        {
                            retVal = GetFromReader(rdr);
                        }
                    }
                    rdr.Close();
                }
                catch (Exception exc)
                {
                    // Rewrapped with only the message, so callers see a plain Exception rather
                    // than the SqlException raised by the command.
                    throw new Exception(exc.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Получить отображаемые имена пользователей
        /// </summary>
        public static Dictionary<int, string> GetAllUserNames()
        {
            // Each row's UserID becomes a key; Dictionary.Add throws on a repeated key, so two
            // rows with UserID 5 make the whole call fail with an Exception and no partial map is
            // returned.
            var retVal = new Dictionary<int, string>();
            int userId;
            string displayName;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UsersGetAll", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        SqlFunctions.ReaderGet(rdr, "UserID", out userId);
                        SqlFunctions.ReaderGet(rdr, "DisplayName", out displayName);
                        retVal.Add(userId, displayName);
                    }
                    rdr.Close();
                }
                catch (Exception exc)
                {
                    throw new Exception(exc.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Получить запись по логину пользователя
        /// </summary>
        public static User GetByLogin(string login)
        {
            User retVal = null;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UsersGetByLogin", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The login is upper-cased with the current culture before lookup, so "admin"
                    // is sent as "ADMIN"; a null login throws inside the try and surfaces as a
                    // rewrapped Exception.
                    SqlFunctions.SetParam(cmd, "@Login", login.ToUpper());
                    SqlDataReader rdr = cmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        if (rdr.Read())
                        {
                            retVal = GetFromReader(rdr);
                        }
                    }
                    rdr.Close();
                }
                catch (Exception exc)
                {
                    throw new Exception(exc.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Добавить или изменить запись
        /// </summary>
        public static void AddOrUpdate(int userId, string login, string displayName, int authorId)
        {
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UsersAddOrUpdate", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@UserID", userId);
                    // The login is sent as given, not upper-cased as in GetByLogin; whether a row
                    // is inserted or updated is decided by the UsersAddOrUpdate procedure.
                    SqlFunctions.SetParam(cmd, "@Login", login);
                    SqlFunctions.SetParam(cmd, "@DisplayName", displayName);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    throw new Exception(exc.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

    }
}
