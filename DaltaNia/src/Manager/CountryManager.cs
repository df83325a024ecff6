/*
 * Reads and writes countries through stored procedures, opening one connection per call. Every
 * method that returns countries passes its rows through GetFromReader, which also loads each
 * country's regions through RegionManager. Fetching N countries therefore makes N further region
 * lookups while the country reader is still open. Most lookups take a showDel flag that is sent to
 * the procedure as @ShowDel, and the procedure, not this class, decides what that flag filters.
 * GetById, GetByPosition and GetByName return the first row or null, while Search and GetAll
 * return lists. Add, Upd and Del carry the Logger attribute, and the read methods do not.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using PostSharp.Aspects;

using DaltaNia.Data;
using DaltaNia.Utils;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Класс управления Country
    /// </summary>
    public class CountryManager
    {
        /// <summary>
        /// Возвращает объект Country из ридера
        /// </summary>
        /// <param name="reader">ридер</param>
        /// <returns>объект</returns>
        public static Country GetFromReader(SqlDataReader reader)
        {
            // получаем идент
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);

            // получаем имя
            string name;
            SqlFunctions.ReaderGet(reader, "Name", out name);

            // получаем позицию
            int position;
            SqlFunctions.ReaderGet(reader, "Position", out position);

            // получаем дату удаления
            DateTime? deleteDate;
            // Read into a nullable DateTime so that a row with no deletion date can still be
            // turned into a Country.
            SqlFunctions.ReaderGet(reader, "DeleteDate", out deleteDate);

            bool isRegionRequired;
            SqlFunctions.ReaderGet(reader, "IsRegionRequired", out isRegionRequired);

            // Regions are fetched by this country's id with the second argument fixed to true,
            // whatever showDel the outer query used. The call runs once per country row, inside
            // the read loop when a list is being built, so a list of 20 countries triggers 20
            // region lookups.
            List<Region> regions = RegionManager.GetByCountryId(id, true);

            // возвращаем результат
            Country tmp = new Country(id, name, position, deleteDate, regions, isRegionRequired);
            return tmp;
        }
        /// <summary>
        /// Возвращает коллекцию объектов Country из ридера
        /// </summary>
        /// <param name="reader">ридер</param>
        /// <returns>объект</returns>
        public static List<Country> GetCollectionFromReader(SqlDataReader reader)
        {
            // Consumes rows from the reader's current position to the end, and each row also loads
            // its regions. An empty result gives an empty list, not null, and the reader stays
            // open for the caller to close.
            List<Country> tmp_list = new List<Country>();

            while (reader.Read())
            {
                tmp_list.Add(GetFromReader(reader));
            }

            return tmp_list;
        }

        /// <summary>
        /// Добавляет новую страну
        /// </summary>
        /// <param name="name">название</param>
        /// <param name="position">позиция</param>
        /// <param name="userId">ид созд["удаливший"] пользователя</param>
        [Logger]
        public static void Add(string name, int position,  bool isRegionRequired, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountryAdd", conn))
                {
                    // The connection is opened outside the try, so a failure to connect surfaces
                    // with its original exception type rather than being rewrapped below.
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // The procedure receives these three values. The id of the new country is
                        // not returned, so a caller that needs it has to look the country up
                        // afterwards, for example with GetByName.
                        SqlFunctions.SetParam(comm, "@Name", name);
                        SqlFunctions.SetParam(comm, "@Position", position);
                        SqlFunctions.SetParam(comm, "@IsRegionRequired", isRegionRequired);
                        int i = comm.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Failures inside the procedure call come back as a plain Exception with
                        // only the original message, so the SQL error number and type are not
                        // available to callers. The same wrapping is used in every method of this
                        // class.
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
        /// Обновляет страну
        /// </summary>
        /// <param name="id">ид</param>
        /// <param name="name">название</param>
        /// <param name="position">позиция</param>
        /// <param name="deleteDate">Дата удаления</param>
        /// <param name="userId">ид создающего правило["удаливший"] пользователя</param>
        [Logger]
        public static void Upd(int id, string name, int position, DateTime? deleteDate,
            bool isRegionRequired, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountryUpd", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // All five values are sent to CountryUpd on every call, and this method
                        // has no path for updating only some fields, so callers pass the full set
                        // of values each time.
                        SqlFunctions.SetParam(comm, "@ID", id);
                        SqlFunctions.SetParam(comm, "@Name", name);
                        SqlFunctions.SetParam(comm, "@Position", position);
                        SqlFunctions.SetParam(comm, "@DeleteDate", deleteDate);
                        SqlFunctions.SetParam(comm, "@IsRegionRequired", isRegionRequired);
                        int i = comm.ExecuteNonQuery();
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
        /// Возвращает страну по ид
        /// </summary>
        /// <param name="id">ид </param>
        /// <param name="showDel">показать удаленные</param>
        /// <returns>страну</returns>
        public static Country GetById(int id, bool showDel)
        {
            // Parameters are bound by name for a stored-procedure command, so setting @ShowDel
            // before @ID here, while GetByPosition sets it after @Position, makes no difference on
            // the server.
            Country result = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountryGetById", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@ShowDel", showDel);
                        SqlFunctions.SetParam(comm, "@ID", id);

                        SqlDataReader reader = comm.ExecuteReader();

                        // HasRows guards the Read, and only the first row is turned into a
                        // Country, with its regions loaded. When there is no row the method
                        // returns null, so callers must check for null before using the result.
                        if (reader.HasRows)
                        {
                            // получаем результат чтения из бд
                            if (reader.Read())
                            {
                                // получаем объект
                                result = GetFromReader(reader);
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

            return result;
        }

        /// <summary>
        /// Возвращает страну по позиции
        /// </summary>
        /// <param name="position">позиция </param>
        /// <param name="showDel">показать удаленные</param>
        /// <returns>страну</returns>
        public static Country GetByPosition(int position, bool showDel)
        {
            // Finds the country at a given position. If the procedure returns several rows, only
            // the first one is used, and null means that none was found.
            Country result = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountryGetByPosition", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@Position", position);

                        SqlFunctions.SetParam(comm, "@ShowDel", showDel);

                        SqlDataReader reader = comm.ExecuteReader();

                        if (reader.HasRows)
                        {
                            // получаем результат чтения из бд
                            if (reader.Read())
                            {
                                // получаем объект
                                result = GetFromReader(reader);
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

            return result;
        }

        /// <summary>
        /// Возвращает страну по имени
        /// </summary>
        /// <param name="name">имя </param>
        /// <param name="showDel">показать удаленные</param>
        /// <returns>страну</returns>
        public static Country GetByName(string name, bool showDel)
        {
            // Returns the first country that CountryGetByName yields, or null. Unlike Search,
            // which takes the same two parameters, it never returns more than one country.
            Country result = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountryGetByName", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(comm, "@ShowDel", showDel);
                        SqlFunctions.SetParam(comm, "@Name", name);

                        SqlDataReader reader = comm.ExecuteReader();

                        if (reader.HasRows)
                        {
                            // получаем результат чтения из бд
                            if (reader.Read())
                            {
                                // получаем объект
                                result = GetFromReader(reader);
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

            return result;
        }

        /// <summary>
        /// Выполняет поиск стран
        /// </summary>
        /// <param name="name">имя</param>
        /// <param name="showDel">показать удаленные</param>
        /// <returns>найденные страны</returns>
        public static List<Country> Search(string name, bool showDel)
        {
            // Uses the same two parameters as GetByName, but every returned row becomes a Country
            // with its regions loaded. No match gives an empty list rather than null.
            List<Country> result = new List<Country>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountrySearch", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(comm, "@ShowDel", showDel);
                        SqlFunctions.SetParam(comm, "@Name", name);

                        SqlDataReader reader = comm.ExecuteReader();

                        result = GetCollectionFromReader(reader);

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
            return result;
        }

        /// <summary>
        /// Удаляет страну
        /// </summary>
        /// <param name="id">ид страны</param>
        /// <param name="userId">ид удаливший пользователя</param>
        [Logger]
        public static void Del(int id, int userId)
        {
            // Sends only the id to CountryDel. Whether the row is removed or only marked with a
            // deletion date is decided by the procedure, not by this method.
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountryDel", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(comm, "@ID", id);
                        int i = comm.ExecuteNonQuery();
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
        /// Получает максимальное значение позиции в таблице стран
        /// </summary>
        /// <param name="showDel">показать удаленных</param>
        /// <returns>позиция</returns>
        public static int GetMaxPosition(bool showDel)
        {
            // The result starts at 0 and stays 0 when the procedure returns no row, so an empty
            // result reports a maximum position of 0.
            int result = 0;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountryGetMaxPosition", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        // @ShowDel is added here directly as a Bit parameter instead of through
                        // SqlFunctions.SetParam, so true is sent as 1 and false as 0.
                        comm.Parameters.Add("@ShowDel", System.Data.SqlDbType.Bit).Value = showDel;

                        SqlDataReader reader = comm.ExecuteReader();

                        // если есть данные то считываем их
                        if (reader.HasRows)
                        {
                            // получаем результат чтения из бд
                            if (reader.Read())
                            {
                                // The value is read from the column named maxposition, so the
                                // procedure has to return its result under that name for this read
                                // to find it.
                                SqlFunctions.ReaderGet(reader, "maxposition", out result);                                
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
            return result;
        }

        /// <summary>
        /// Возвращает список всех объектов
        /// </summary>
        /// <param name="showDel">показать удаленных</param>
        /// <returns>список объектов</returns>
        public static List<Country> GetAll(bool showDel)
        {
            // Works like Search without the name filter, so the whole table, as filtered by
            // showDel in the procedure, is loaded with one region lookup per country. An empty
            // table gives an empty list.
            List<Country> result = new List<Country>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("CountryGetAll", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.Add("@ShowDel", System.Data.SqlDbType.Bit).Value = showDel;

                        SqlDataReader reader = comm.ExecuteReader();

                        // если есть данные то считываем их
                        result = GetCollectionFromReader(reader);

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

            return result;
        }
    }
}
