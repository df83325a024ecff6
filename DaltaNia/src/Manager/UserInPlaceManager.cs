/*
 * Maps rows describing a user's binding to a place into UserInPlace objects, and runs the stored
 * procedures that add, update, delete and look up those bindings. Each data method opens its own
 * SqlConnection, marks the command as a stored procedure and binds parameters through
 * SqlFunctions.SetParam. It then either executes a non-query or hands the reader to GetFromReader
 * or GetCollectionFromReader. Scopes go to the database as text made by
 * RegionsBindingScopeManager.GetScopeString and come back as RegionsBindingScope values through
 * GetScope. The class keeps no state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is shared between calls beyond the
    /// connection string each method fetches for itself.
    /// </summary>
    public class UserInPlaceManager
    {
        /// <summary>
        /// Создает экземпляр объекта по данным из полей
        /// </summary>
        public static UserInPlace GetFromReader(SqlDataReader reader)
        {
            // The reader must already be positioned on a row, that is, after Read has returned
            // true; both callers in this class do that first. All seven named columns must be
            // present in the result set the procedure returns.
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);

            int userId;
            SqlFunctions.ReaderGet(reader, "UserID", out userId);

            int placeId;
            SqlFunctions.ReaderGet(reader, "PlaceID", out placeId);

            string placeScope;
            SqlFunctions.ReaderGet(reader, "PlaceScope", out placeScope);

            string placeName;
            SqlFunctions.ReaderGet(reader, "PlaceName", out placeName);

            string fullPlaceName;
            SqlFunctions.ReaderGet(reader, "FullPlaceName", out fullPlaceName);

            // Read as bool?, so the value handed to UserInPlace may be null, unlike the plain bool
            // that Upd sends.
            bool? isResidentPlace;
            SqlFunctions.ReaderGet(reader, "IsResidentPlace", out isResidentPlace);

            // Turns the stored scope text back into the enum, the reverse of GetScopeString used
            // when writing, so both conversions must agree on the same strings.
            RegionsBindingScope scope = RegionsBindingScopeManager.GetScope(placeScope);

            return new UserInPlace(id, userId, placeId, scope, placeName, fullPlaceName, isResidentPlace);
        }

        /// <summary>
        /// Получить коллекцию объектов по выборке
        /// </summary>
        public static List<UserInPlace> GetCollectionFromReader(SqlDataReader reader)
        {
            // Calls Read until it returns false, so it consumes every remaining row; an empty
            // result gives an empty list, never null.
            var list = new List<UserInPlace>();
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }
        
        /// <summary>
        /// Добавить место проживания/работы пользователя
        /// </summary>
        public static void AddUserInPlace(int userId, int placeId, RegionsBindingScope scope, bool? isResidentPlace, int authorId)
        {
            // Converted before the connection is created, so a failing conversion throws before
            // any database work starts.
            string strScope = RegionsBindingScopeManager.GetScopeString(scope);

            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UserInPlaceAdd", conn))
            {
                // Open sits outside the try, so a failed open reaches the caller as its original
                // exception, while failures inside the try are rewrapped.
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@UserID", userId);
                    SqlFunctions.SetParam(cmd, "@PlaceID", placeId);
                    SqlFunctions.SetParam(cmd, "@PlaceScope", strScope);
                    SqlFunctions.SetParam(cmd, "@IsResidentPlace", isResidentPlace);
                    int rows = cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    // Callers receive a plain Exception carrying only the message text; the
                    // original exception type, such as SqlException, and its inner details are not
                    // attached.
                    throw new Exception(exc.Message);
                }
                finally
                {
                    // Runs whether or not the command failed; the using block then disposes the
                    // command and connection as well.
                    conn.Close();
                }   
            }
        }

        /// <summary>
        /// Обновить данные записи
        /// </summary>
        public static void Upd(int Id, bool isResidentPlace, int userId)
        {
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UserInPlaceUpd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The binding is identified by its record ID alone; only the ID and the new
                    // flag reach the procedure.
                    SqlFunctions.SetParam(cmd, "@ID", Id);
                    // The flag is a plain bool here, so Upd cannot store null, whereas
                    // AddUserInPlace accepts bool?.
                    SqlFunctions.SetParam(cmd, "@IsResidentPlace", isResidentPlace);
                    int rows = cmd.ExecuteNonQuery();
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

        /// <summary>
        /// Удалить запись
        /// </summary>
        public static void DelUserInPlace(int id, int userId)
        {
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UserInPlaceDel", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Deletion is keyed by the record ID only.
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    int rows = cmd.ExecuteNonQuery();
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

        /// <summary>
        /// Удалить все записи привязки пользователя к объекту
        /// </summary>
        public static void DelAllNestedObjects(int userId, int objectId, RegionsBindingScope scope, int authorId)
        {
            // The scope is sent as text, produced the same way as in AddUserInPlace and the
            // lookups.
            string strScope = RegionsBindingScopeManager.GetScopeString(scope);

            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UserInPlaceDelAllNestedObjects", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@UserID", userId);
                    // Which rows count as nested under the object and get removed is decided
                    // inside the UserInPlaceDelAllNestedObjects procedure; this method only passes
                    // user, scope text and object ID.
                    SqlFunctions.SetParam(cmd, "@Scope", strScope);
                    SqlFunctions.SetParam(cmd, "@ObjectID", objectId);
                    int rows = cmd.ExecuteNonQuery();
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


        /// <summary>
        /// Получить запись по ID
        /// </summary>
        public static UserInPlace GetById(int Id)
        {
            UserInPlace retVal = null;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UserInPlaceGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", Id);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    // With no rows the result stays null; with several, only the first is mapped
                    // and the rest are dropped when the reader closes.
                    if (rdr.HasRows)
                    {
                        rdr.Read();
                        retVal = GetFromReader(rdr);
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
        /// Получить запись привязки пользователя к определенному населенному пункту
        /// </summary>
        public static UserInPlace GetByPlaceAndUserId(int placeId, int userId, RegionsBindingScope placeScope)
        {
            string strScope = RegionsBindingScopeManager.GetScopeString(placeScope);
            UserInPlace retVal = null;
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UserInPlaceGetByPlaceIDAndUserID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@UserID", userId);
                    SqlFunctions.SetParam(cmd, "@PlaceID", placeId);
                    SqlFunctions.SetParam(cmd, "@PlaceScope", strScope);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    // The match is by user, place and scope text together; no match returns null,
                    // and only the first of several rows is used.
                    if (rdr.HasRows)
                    {
                        rdr.Read();
                        retVal = GetFromReader(rdr);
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
        /// Получить записи привязки пользователей к месту проживания/работы по Id места проживания/работы
        /// </summary>
        public static List<UserInPlace> GetByPlaceId(int placeId, RegionsBindingScope placeScope)
        {
            string strScope = RegionsBindingScopeManager.GetScopeString(placeScope);
            List<UserInPlace> retVal = new List<UserInPlace>();
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UserInPlaceGetByPlaceID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@PlaceID", placeId);
                    SqlFunctions.SetParam(cmd, "@PlaceScope", strScope);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    // Every row is mapped; an empty result gives an empty list, while an exception
                    // means the method throws instead of returning the initial empty list.
                    retVal = GetCollectionFromReader(rdr);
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
        /// Получить все записи привязки пользователя к районам, населенным пунктам и улицам
        /// </summary>
        public static List<UserInPlace> GetByUserId(int userId)
        {
            List<UserInPlace> retVal = new List<UserInPlace>();
            using (var conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (var cmd = new SqlCommand("UserInPlaceGetByUserID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@UserID", userId);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    // Covers every binding the procedure returns for the user, in whatever order
                    // it returns them; no rows gives an empty list.
                    retVal = GetCollectionFromReader(rdr);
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
    }
}
