#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
#endregion

namespace DaltaNia.Manager
{
    /// <summary>
    /// Класс для работы с бизнес-данными
    /// </summary>
    public class CourierInPlaceManager
    {

        #region Работа со входящими данными
        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        /// <param name="reader">SqlDataReader</param>
        /// <returns>CourierInPlace</returns>
        public static CourierInPlace GetFromReader(SqlDataReader reader)
        {
            // Создаем переменные
            int id; SqlFunctions.ReaderGet(reader, "ID", out id);
            int cid; SqlFunctions.ReaderGet(reader, "CourierID", out cid);
            int pid; SqlFunctions.ReaderGet(reader, "PlaceID", out pid);
            string s; SqlFunctions.ReaderGet(reader, "PlaceScope", out s);
            // CourierLFP is read alongside the link columns, so every procedure whose rows pass
            // through this method must return a column of this name, together with ID, CourierID,
            // PlaceID and PlaceScope.
            string slfp; SqlFunctions.ReaderGet(reader, "CourierLFP", out slfp);

            // The scope travels as a string in the PlaceScope column and is mapped back to the
            // enum here; the write methods convert the other way with GetScopeString, so both
            // mappings must stay in step or rows written by one will not be read back by the
            // other.
            RegionsBindingScope scope = RegionsBindingScopeManager.GetScope(s);

            // Возвращаем созданный объект
            return new CourierInPlace(id,cid, pid, scope, slfp);
        }

        /// <summary>
        /// Создает коллекцию объектов из reader'а
        /// </summary>
        /// <param name="reader">SqlDataReader</param>
        /// <returns>Список(CourierInPlace)</returns>
        public static List<CourierInPlace> GetCollectionFromReader(SqlDataReader reader)
        {
            // Создаем временную коллекцию
            List<CourierInPlace> lst = new List<CourierInPlace>();
            // Считываем построчно
            while (reader.Read())
            {
                // Добавляем объект в коллекцию
                lst.Add(GetFromReader(reader));
            }
            // Возвращаем созданную коллекцию
            return lst;
        }
        #endregion

        #region Работа с данными в таблице
        /// <summary>
        /// Добавление объекта в БД
        /// </summary>
        /// <param name="courierId"></param>
        /// <param name="placeId"></param>
        /// <param name="scope"></param>
        /// <param name="userId"></param>
        public static void AddCourierInPlace(int courierId, int placeId, RegionsBindingScope scope, int userId)
        {
            // Получаем строку
            string scopeString = RegionsBindingScopeManager.GetScopeString(scope);
            // Подключение к БД
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                // The procedure receives courier, place and scope only; userId is accepted by this
                // method but not passed to the database.
                using (SqlCommand cmd = new SqlCommand("CourierInPlaceAdd", con))
                // И обработка исключений
                {
                    // Открываем подключение
                    con.Open();
                    // The connection is opened before try, so a failure to open escapes unwrapped,
                    // while failures inside try are rethrown as a plain Exception carrying only
                    // the message: the SqlException type, its error number and the stack trace are
                    // lost to callers.
                    try
                    {
                        // Задаем параметры
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Цепляем параметры
                        SqlFunctions.SetParam(cmd, "@CourierID", courierId);
                        SqlFunctions.SetParam(cmd, "@PlaceID", placeId);
                        // The scope is sent as its string form, the same form GetFromReader
                        // expects back in PlaceScope.
                        SqlFunctions.SetParam(cmd, "@PlaceScope", scopeString);
                        // Выполняем
                        int i = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Работа с ошибкой
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Закрываем подключение
                        con.Close();
                    }
                }
            }
        }     

        /// <summary>
        /// Удаление объекта из БД
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userId"></param>
        public static void DelCourierInPlace(int id, int userId)
        {
            // Подключение к БД
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                // Deletion is by the link record's own ID, not by courier or place;
                // ExecuteNonQuery's row count is not checked, so deleting an ID that does not
                // exist completes without error.
                using (SqlCommand cmd = new SqlCommand("CourierInPlaceDel", con))
                // И обработка исключений
                {
                    // Открываем подключение
                    con.Open();
                    try
                    {
                        // Задаем параметры
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Цепляем параметры
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        // Выполняем
                        int i = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Работа с ошибкой
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Закрываем подключение
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Удаление всех вложенных объектов курьера в связи с назначением данных о курьере
        /// </summary>
        /// <param name="courierId"></param>
        /// <param name="objectId"></param>
        /// <param name="scope"></param>
        /// <param name="userId"></param>
        public static void DelAllNestedObjects(int courierId, int objectId, RegionsBindingScope scope, int  userId)
        {
            // Получаем строку
            string scopeString = RegionsBindingScopeManager.GetScopeString(scope);
            // Подключение к БД
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                // Removes every link nested under the given object for this courier in the given
                // scope; call it before assigning the courier at a wider level so narrower links
                // do not remain alongside the new one. userId is not sent here either.
                using (SqlCommand cmd = new SqlCommand("CourierInPlaceDelAllNestedObjects", con))
                // И обработка исключений
                {
                    // Открываем подключение
                    con.Open();
                    try
                    {
                        // Задаем параметры
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Цепляем параметры
                        SqlFunctions.SetParam(cmd, "@CourierID", courierId);
                        // This procedure names its scope parameter @Scope, unlike @PlaceScope in
                        // the add and lookup procedures; the name must match the procedure's
                        // declaration exactly.
                        SqlFunctions.SetParam(cmd, "@Scope", scopeString);
                        SqlFunctions.SetParam(cmd, "@ObjectID", objectId);
                        // Выполняем
                        int i = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Работа с ошибкой
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Закрываем подключение
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает по id
        /// </summary>
        /// <param name="Id">int</param>
        /// <returns>CourierInPlace</returns>
        public static CourierInPlace GetById(int Id)
        {
            // Создаем временную переменную
            CourierInPlace ci = null;
            // Подключение к БД
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                // A single record is looked up by its ID through the same reader mapping used for
                // lists.
                using (SqlCommand cmd = new SqlCommand("CourierInPlaceGetByID", con))
                // И обработка исключений
                {
                    // Открываем подключение
                    con.Open();
                    try
                    {
                        // Задаем параметры
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Цепляем параметры
                        SqlFunctions.SetParam(cmd, "@ID", Id);
                        // Выполняем запрос
                        SqlDataReader reader = cmd.ExecuteReader();

                        // HasRows guards the single Read, so a missing ID yields null to the
                        // caller instead of an object built from an empty reader.
                        if (reader.HasRows)
                        {
                            // Устанавливаемся на первую запись
                            reader.Read();
                            // Создаем объект
                            ci = GetFromReader(reader);                           
                        }
                        // Закрываем устройство чтения
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        // Работа с ошибкой
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Закрываем подключение
                        con.Close();
                    }
                }
            }
            // Возвращаем найденное значение
            return ci;
        }
        
        /// <summary>
        /// Возвращает по id'шникам курьера и региона/филиала
        /// </summary>
        /// <param name="placeId"></param>
        /// <param name="courierId"></param>
        /// <param name="placeScope"></param>
        /// <returns></returns>
        public static CourierInPlace GetByPlaceAndCourierId(int placeId, int courierId, RegionsBindingScope placeScope)
        {
            // Получаем строку
            string scopeString = RegionsBindingScopeManager.GetScopeString(placeScope);
            // Создаем временную переменную
            CourierInPlace ci = null;
            // Подключение к БД
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                // All three values together identify one assignment: the same place ID under a
                // different scope string refers to a different place, so scope must always be
                // passed.
                using (SqlCommand cmd = new SqlCommand("CourierInPlaceGetByPlaceIDAndCourierID", con))
                // И обработка исключений
                {
                    // Открываем подключение
                    con.Open();
                    try
                    {
                        // Задаем параметры
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Цепляем параметры
                        SqlFunctions.SetParam(cmd, "@CourierID", courierId);
                        // Parameters are bound by name, so their order here does not have to match
                        // the procedure's declaration.
                        SqlFunctions.SetParam(cmd, "@PlaceID", placeId);
                        SqlFunctions.SetParam(cmd, "@PlaceScope", scopeString);
                        // Выполняем запрос
                        SqlDataReader reader = cmd.ExecuteReader();

                        // Only the first row is read; if the procedure returns several rows for
                        // the same courier, place and scope, the rest are ignored and the result
                        // depends on the order the procedure returns them in. With no rows the
                        // method returns null rather than throwing.
                        if (reader.HasRows)
                        {
                            // Устанавливаемся на первую запись
                            reader.Read();
                            // Создаем объект
                            ci = GetFromReader(reader);
                        }
                        // Закрываем устройство чтения
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        // Работа с ошибкой
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Закрываем подключение
                        con.Close();
                    }
                }
            }
            // Возвращаем найденное значение
            return ci;
        }

        /// <summary>
        /// Возвращает по id'шнику курьера
        /// </summary>
        /// <param name="courierId"></param>
        /// <returns></returns>
        public static List<CourierInPlace> GetByCourierId(int courierId)
        {
            // Создаем временную переменную
            List<CourierInPlace> courInPlaceCollection = new List<CourierInPlace>();
            // Подключение к БД
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            {
                // Returns every assignment of the courier across all scopes; an empty list, never
                // null, when the courier has none, because the list is created before the query
                // and GetCollectionFromReader always returns a list.
                using (SqlCommand cmd = new SqlCommand("CourierInPlaceGetByCourierID", con))
                // И обработка исключений
                {
                    // Открываем подключение
                    con.Open();
                    // The reader is closed inside try, so if mapping a row throws, it is left to
                    // close with the connection in finally.
                    try
                    {
                        // Задаем параметры
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Цепляем параметры
                        SqlFunctions.SetParam(cmd, "@CourierID", courierId);
                        // Выполняем запрос
                        SqlDataReader reader = cmd.ExecuteReader();
                        // Создаем объект
                        courInPlaceCollection = CourierInPlaceManager.GetCollectionFromReader(reader);                                             
                        // Закрываем устройство чтения
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        // Работа с ошибкой
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Закрываем подключение
                        con.Close();
                    }
                }
            }
            // Возвращаем найденное значение
            return courInPlaceCollection;
        }
        
        #endregion




    }
}
