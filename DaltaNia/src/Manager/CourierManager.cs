/*
 * Reads courier rows returned by SQL Server stored procedures into Courier objects, and writes
 * courier inserts and updates back through other procedures. Each data method opens its own
 * connection from SqlFunctions.GetConnString, switches the command to stored-procedure mode and
 * binds parameters by name through SqlFunctions.SetParam. It then either runs a non-query or reads
 * rows. Every read maps rows through GetFromReader, either directly for a single lookup or through
 * GetCollectionFromReader for lists, so the column-to-field mapping sits in one place. Errors
 * raised inside the try blocks are rethrown as a plain Exception carrying only the original
 * message, and the class holds no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using PostSharp.Aspects;

using DaltaNia.Utils;
using DaltaNia.Data;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Менеджер объекта Курьер
    /// </summary>
    public class CourierManager
    {

        /// <summary>
        /// Получение объекта из строки выборки данных из БД
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static Courier GetFromReader(SqlDataReader reader)
        {
            // Columns are looked up by name, so the result set of every courier read procedure
            // must expose ID, CourierTreeID, LastName, FirstName, Patronymic, Description and
            // DeleteDate. CourierTreeID and DeleteDate are read into nullable variables.
            int id; SqlFunctions.ReaderGet(reader, "ID", out id);
            int? courierTreeId; SqlFunctions.ReaderGet(reader, "CourierTreeID", out courierTreeId);
            string lastName; SqlFunctions.ReaderGet(reader, "LastName", out lastName);
            string firstName; SqlFunctions.ReaderGet(reader, "FirstName", out firstName);
            string patronymic; SqlFunctions.ReaderGet(reader, "Patronymic", out patronymic);
            string description; SqlFunctions.ReaderGet(reader, "Description", out description);
            DateTime? deleteDate; SqlFunctions.ReaderGet(reader, "DeleteDate", out deleteDate);
            // A null description becomes an empty string on the object. Add and Upd do the reverse
            // and store null for a blank description. For example, "  " is sent as null, comes
            // back as null and ends up as "" in the Courier.
            if (description == null)
                description = String.Empty;
            // The constructor arguments are positional, so this order must match the Courier
            // constructor's parameter order.
            return new Courier(id, courierTreeId, lastName, firstName, patronymic, description, deleteDate);
        }
        /// <summary>
        /// Получение коллекции из строк выборки данных из БД
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static List<Courier> GetCollectionFromReader(SqlDataReader reader)
        {
            // The loop starts from the reader's current position and runs until Read returns
            // false. An empty result gives an empty list, never null. A reader already advanced by
            // the caller would lose the rows it skipped.
            List<Courier> rval = new List<Courier>();
            while (reader.Read())
                rval.Add(GetFromReader(reader));
            return rval;
        }

        /// <summary>
        /// Добавление курьера в БД
        /// </summary>
        /// <param name="courierTreeID">Указатель на класс в дереве классов</param>
        /// <param name="lastName">Фамилия курьера</param>
        /// <param name="firstName">Имя курьера</param>
        /// <param name="patronymic">Отчество курьера</param>
        /// <param name="description">Описание курьера</param>
        /// <param name="userId">ID куратора, вносившего информацию</param>
        [Logger]
        public static void Add(int? courierTreeID, string lastName, string firstName, string patronymic, string description, int userId)
        {
            // Blank text is turned into null: "   " trims to "" and leaves descriptionValue null,
            // while "Fragile " is passed on untrimmed. The description must not be null, because
            // Trim on null throws a NullReferenceException before any connection is opened.
            string descriptionValue = null;
            if (description.Trim() != String.Empty)
                descriptionValue = description;
            // A fresh connection is created for each call, and the using blocks dispose the
            // command and the connection even if an exception escapes.
            using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("CourierAdd", c))
                {
                    // Open is called before the try, so a failure to connect reaches the caller as
                    // the original exception and is not rewrapped by the catch below.
                    c.Open();
                    try
                    {

                        // StoredProcedure mode makes the command text "CourierAdd" a procedure
                        // name. The parameter names bound below must match that procedure's
                        // parameter names.
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@CourierTreeID", courierTreeID);
                        SqlFunctions.SetParam(cmd, "@LastName", lastName);
                        SqlFunctions.SetParam(cmd, "@FirstName", firstName);
                        SqlFunctions.SetParam(cmd, "@Patronymic", patronymic);
                        SqlFunctions.SetParam(cmd, "@Description", descriptionValue);
                        // The affected-row count is stored but not inspected, so a call that
                        // changes no row still returns normally.
                        int rows = cmd.ExecuteNonQuery();
                    }
                    catch (System.Exception e)
                    {
                        // Callers receive a plain System.Exception with only the message text. The
                        // original exception's type, such as SqlException, and its stack trace are
                        // not attached.
                        throw new System.Exception(e.Message);
                    }
                    finally
                    {
                        // Close runs on both success and failure. The enclosing using also
                        // disposes the connection afterwards.
                        c.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Обновление свойств курьера в БД
        /// </summary>
        /// <param name="id">ID обновляемого курьера</param>
        /// <param name="courierTreeID">Указатель на класс в дереве классов</param>
        /// <param name="lastName">Фамилия курьера</param>
        /// <param name="firstName">Имя курьера</param>
        /// <param name="patronymic">Отчество курьера</param>
        /// <param name="description">Описание курьера</param>
        /// <param name="deleteDate">Дата удаления курьера</param>
        /// <param name="userId">ID куратора, вносившего информацию</param>
        [Logger]
        public static void Upd(int id, int? courierTreeID, string lastName, string firstName, string patronymic, string description, DateTime? deleteDate, int userId)
        {
            // The same blank-to-null rule as in Add applies: a whitespace-only description is
            // stored as null, and a null description throws here.
            string descriptionValue = null;
            if (description.Trim() != String.Empty)
                descriptionValue = description;
            using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("CourierUpd", c))
                {
                    c.Open();
                    try
                    {

                        cmd.CommandType = CommandType.StoredProcedure;
                        // @ID picks the courier row to change. Every editable field, including
                        // @DeleteDate, is bound on each call, so callers pass the full set of
                        // values and not only the changed ones.
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@CourierTreeID", courierTreeID);
                        SqlFunctions.SetParam(cmd, "@LastName", lastName);
                        SqlFunctions.SetParam(cmd, "@FirstName", firstName);
                        SqlFunctions.SetParam(cmd, "@Patronymic", patronymic);
                        SqlFunctions.SetParam(cmd, "@Description", descriptionValue);
                        SqlFunctions.SetParam(cmd, "@DeleteDate", deleteDate);
                        int rows = cmd.ExecuteNonQuery();
                    }
                    catch (System.Exception e)
                    {
                        throw new System.Exception(e.Message);
                    }
                    finally
                    {
                        c.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Получить курьера по ID
        /// </summary>
        /// <param name="id">ID курьера</param>
        /// <param name="showDel">Учитывать удаленных курьеров?</param>
        /// <returns></returns>
        public static Courier GetByID(int id, bool showDel)
        {
            // This stays null when the procedure returns no row, so a missing courier (or one
            // hidden by showDel) gives null rather than an exception.
            Courier rval = null;
            using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("CourierGetByID", c))
                {
                    c.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlDataReader reader = cmd.ExecuteReader();
                        // Only the first row is mapped. Any further rows the procedure returns are
                        // ignored.
                        if (reader.HasRows)
                            if (reader.Read())
                                rval = GetFromReader(reader);
                        // The reader is closed before the connection is closed in finally. If
                        // mapping throws, this line is skipped and the reader is released when the
                        // connection closes.
                        reader.Close();
                    }
                    catch (System.Exception e)
                    {
                        throw new System.Exception(e.Message);
                    }
                    finally
                    {
                        c.Close();
                    }
                }
            }
            // The result is returned after the connection has been closed. The Courier is fully
            // built from the reader, so it does not depend on the open connection.
            return rval;
        }

        /// <summary>
        /// Получить список курьеров по начальному совпадению имени и ID дерева курьеров
        /// </summary>
        /// <param name="name">Начальное совпадение имен курьеров</param>
        /// <param name="courierTreeId">ID дерева курьеров</param>
        /// <param name="showDel">Учитывать удаленных курьеров?</param>
        /// <returns></returns>
        public static List<Courier> GetByName(string name, int? courierTreeId, bool showDel)
        {
            // The empty list is only a starting value. On success it is replaced by the list built
            // from the reader, and on failure the method throws instead of returning it.
            List<Courier> rval = new List<Courier>();
            using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("CourierGetByName", c))
                {
                    c.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Parameters are bound by name, so the order of these SetParam calls does
                        // not have to follow the procedure's parameter order.
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        // courierTreeId is nullable and is passed to the procedure as given. How a
                        // null tree ID filters the rows is decided inside CourierGetByName.
                        SqlFunctions.SetParam(cmd, "@CourierTreeID", courierTreeId);
                        SqlDataReader reader = cmd.ExecuteReader();
                        // GetCollectionFromReader consumes the whole result set, so the reader has
                        // no rows left when it is closed.
                        rval = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (System.Exception e)
                    {
                        throw new System.Exception(e.Message);
                    }
                    finally
                    {
                        c.Close();
                    }
                }
            }
            return rval;
        }

        /// <summary>
        /// Получить список курьеров у определенного куратора
        /// </summary>
        /// <param name="userInPlaceID">ID привязки пользователя (куратора) к региону</param>
        /// <param name="userInPlaceScope">На какие дочерние регионы распространяется привязка</param>
        ///<param name="showDel">Учитывать удаленных курьеров?</param>
        /// <returns></returns>
        public static List<Courier> GetByUserInPlaceID(int userInPlaceID, RegionsBindingScope userInPlaceScope, bool showDel)
        {
            // The scope enum is converted to a string before any connection is opened, and the
            // procedure receives that text, not the numeric enum value. An exception from this
            // conversion reaches the caller unwrapped, because it sits outside the try.
            string scopeStr = RegionsBindingScopeManager.GetScopeString(userInPlaceScope);
            List<Courier> rval = new List<Courier>();
            using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("CourierGetByUserInPlaceID", c))
                {
                    c.Open();
                    try
                    {

                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@UserInPlaceID", userInPlaceID);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        // The parameter name here is @UserInPlaceScope, whereas GetByPlaceID uses
                        // @PlaceScope. Each name must match its own procedure.
                        SqlFunctions.SetParam(cmd, "@UserInPlaceScope", scopeStr);
                        SqlDataReader reader = cmd.ExecuteReader();
                        rval = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (System.Exception e)
                    {
                        throw new System.Exception(e.Message);
                    }
                    finally
                    {
                        c.Close();
                    }
                }
            }
            return rval;
        }
        /// <summary>
        /// Получить список курьеров курируемых региона
        /// </summary>
        /// <param name="placeID">ID региона</param>
        /// <param name="placeScope">На какие дочерние регионы распространяется привязка</param>
        ///<param name="showDel">Учитывать удаленных курьеров?</param>
        /// <returns></returns>
        public static List<Courier> GetByPlaceID(int placeID, RegionsBindingScope placeScope, bool showDel)
        {
            // As in GetByUserInPlaceID, the scope is turned into a string outside the try, so
            // conversion errors are not rewrapped and no connection is opened if it fails.
            string scopeStr = RegionsBindingScopeManager.GetScopeString(placeScope);
            List<Courier> rval = new List<Courier>();
            using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("CourierGetByPlaceID", c))
                {
                    c.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // @PlaceID selects the region, and the scope string tells the procedure
                        // which child regions to include.
                        SqlFunctions.SetParam(cmd, "@PlaceID", placeID);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlFunctions.SetParam(cmd, "@PlaceScope", scopeStr);
                        SqlDataReader reader = cmd.ExecuteReader();
                        rval = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (System.Exception e)
                    {
                        throw new System.Exception(e.Message);
                    }
                    finally
                    {
                        c.Close();
                    }
                }
            }
            return rval;
        }

        /// <summary>
        /// Получить список курьеров по ID дерева классов
        /// </summary>
        /// <param name="courierTreeId">ID дерева классов</param>
        /// <param name="showDel">Учитывать удаленных курьеров?</param>
        /// <returns></returns>
        public static List<Courier> GetByCourierTreeID(int? courierTreeId, bool showDel)
        {
            // The list always holds the full result of CourierGetByCourierTreeID, and a query with
            // no matches gives an empty list.
            List<Courier> rval = new List<Courier>();
            using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("CourierGetByCourierTreeID", c))
                {
                    c.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        // courierTreeId may be null and is forwarded unchanged. Which couriers a
                        // null ID selects depends on the procedure.
                        SqlFunctions.SetParam(cmd, "@CourierTreeID", courierTreeId);
                        SqlDataReader reader = cmd.ExecuteReader();
                        rval = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (System.Exception e)
                    {
                        throw new System.Exception(e.Message);
                    }
                    finally
                    {
                        c.Close();
                    }
                }
            }
            return rval;
        }
        /// <summary>
        /// Поиск курьера по фамилии, имени и отчеству (поверхностное совпадение)
        /// </summary>
        /// <param name="name">фамилия + имя + отчество</param>
        /// <param name="showDel">Учитывать удаленных курьеров?</param>
        /// <returns></returns>
        public static List<Courier> SearchByName(string name, bool showDel)
        {
            // Unlike GetByName, this search binds no tree filter, so it sends only the name text
            // and the showDel flag.
            List<Courier> rval = new List<Courier>();
            using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("CourierSearchByName", c))
                {
                    c.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The whole name string goes to the procedure in one parameter. Any
                        // splitting into last, first and middle names happens in
                        // CourierSearchByName, not here.
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlDataReader reader = cmd.ExecuteReader();
                        // Each matching row goes through GetFromReader, so search results get the
                        // same null-to-empty description handling as every other read.
                        rval = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (System.Exception e)
                    {
                        throw new System.Exception(e.Message);
                    }
                    finally
                    {
                        c.Close();
                    }
                }
            }
            // The list is returned after the connection is closed, and an empty list means no
            // courier matched.
            return rval;
        }



    }
}
