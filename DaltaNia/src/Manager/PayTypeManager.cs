/*
 * Reads and writes payment-type records through stored procedures and turns result rows into
 * PayType objects. GetAll, GetById and GetByArticul each open their own connection, pass a showDel
 * flag to their procedure, and map the result through GetFromReader: once for the first row, or
 * once per row through GetCollectionFromReader. Add and Upd carry the PostSharp Log aspect and
 * return nothing. Every method closes its connection in finally, so calls share no state.
 */
using DaltaNia.Data;
using DaltaNia.Utils;
using PostSharp.Patterns.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Has no fields and only static data-access methods, so calls need no setup and can come in
    /// any order.
    /// </summary>
    public class PayTypeManager
    {
        #region SP
        /// <summary>
        /// Наполнение объекта из sql'я
        /// </summary>
        /// <param name="reader">sql reader</param>
        /// <returns></returns>
        public static PayType GetFromReader(SqlDataReader reader)
        {
            // The reader must already be on a row, because this method never calls Read. Five
            // columns are read by name through SqlFunctions.ReaderGet.
            int ID; SqlFunctions.ReaderGet(reader, "ID", out ID);
            string Name; SqlFunctions.ReaderGet(reader, "Name", out Name);
            string Articul; SqlFunctions.ReaderGet(reader, "Articul", out Articul);
            bool IsDefault; SqlFunctions.ReaderGet(reader, "IsDefault", out IsDefault);
            // DeleteDate is nullable, so a row can map to a PayType that has no deletion date.
            DateTime? DeleteDate; SqlFunctions.ReaderGet(reader, "DeleteDate", out DeleteDate);

            return new PayType(ID, Name, Articul, IsDefault, DeleteDate);
        }

        /// <summary>
        /// Reads until the reader is exhausted, mapping each row through GetFromReader. A result
        /// with no rows gives an empty list, never null.
        /// </summary>
        public static List<PayType> GetCollectionFromReader(SqlDataReader reader)
        {
            List<PayType> lst = new List<PayType>();
            while (reader.Read())
            {
                lst.Add(PayTypeManager.GetFromReader(reader));
            }
            return lst;
        }

        /// <summary>
        /// Добавление записи типа оплаты.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="articul"></param>
        /// <param name="isDefault"></param>
        /// <param name="userId"></param>
        [Log]
        public static void Add(string name, string articul,bool isDefault, int userId)
        {
            // Open is outside the try, so a connection failure propagates unchanged. Failures
            // while running PayTypeAdd are rethrown as a plain Exception that holds only the
            // message.
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("PayTypeAdd", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    // The procedure receives the name, the articul and the default flag.
                    SqlFunctions.SetParam(com, "@Name", name);
                    SqlFunctions.SetParam(com, "@Articul", articul);
                    SqlFunctions.SetParam(com, "@IsDefault", isDefault);
                    int s = com.ExecuteNonQuery();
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

        /// <summary>
        /// Обновление записи типа оплаты.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="isDefault"></param>
        /// <param name="deleteDate"></param>
        /// <param name="userId"></param>
        [Log]
        public static void Upd(int id, string name, bool isDefault, DateTime? deleteDate,  int userId)
        {
            // Follows the same connection and error handling as Add. The values sent to PayTypeUpd
            // are the ID, name, deletion date and default flag.
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("PayTypeUpd", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ID", id);
                    SqlFunctions.SetParam(com, "@Name", name);
                    // deleteDate is nullable, so the call can pass an empty deletion date.
                    SqlFunctions.SetParam(com, "@DeleteDate", deleteDate);
                    SqlFunctions.SetParam(com, "@IsDefault", isDefault);
                    int s = com.ExecuteNonQuery();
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


        /// <summary>
        /// Получение списка типов оплаты
        /// </summary>
        /// <returns></returns>
        public static List<PayType> GetAll(bool showDel)
        {
            // Is replaced by the mapped rows. A procedure result with no rows gives an empty list
            // rather than null.
            List<PayType> lst = new List<PayType>();
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("PayTypeGetAll", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    // showDel is forwarded as @ShowDel. PayTypeGetAll decides which rows the flag
                    // lets through.
                    SqlFunctions.SetParam(com, "@ShowDel", showDel);
                    var reader = com.ExecuteReader();
                    lst = PayTypeManager.GetCollectionFromReader(reader);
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
            return lst;
        }

        /// <summary>
        /// Получение типа оплаты по id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static PayType GetById(int id, bool showDel)
        {
            // Stays null when no row matches the ID under the given showDel flag, so callers must
            // check for null.
            PayType pt = null;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("PayTypeGetById", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@ID", id);
                    SqlFunctions.SetParam(com, "@ShowDel", showDel);
                    var reader = com.ExecuteReader();

                    // HasRows guards the single Read. Only the first row is mapped, and any
                    // further rows are ignored.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            pt = PayTypeManager.GetFromReader(reader);
                        }
                    }
                    // Runs only when mapping succeeded. On an exception, only the connection is
                    // closed in finally.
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
            return pt;
        }


        /// <summary>
        /// Получение типа оплаты по артикулу
        /// </summary>
        /// <returns></returns>
        public static PayType GetByArticul(string articul, bool showDel)
        {
            // Uses the same single-row lookup as GetById, keyed by the articul string instead of
            // the ID, and stays null when nothing matches.
            PayType s = null;
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("PayTypeGetByArticul", con))
            {
                con.Open();
                try
                {
                    com.CommandType = CommandType.StoredProcedure;
                    // The articul is passed as given. Matching rules such as case or trimming are
                    // left to PayTypeGetByArticul.
                    SqlFunctions.SetParam(com, "@Articul", articul);
                    SqlFunctions.SetParam(com, "@ShowDel", showDel);
                    var reader = com.ExecuteReader();

                    // Only the first matching row is mapped, so if several rows share an articul,
                    // the procedure's row order decides which one is returned.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            s = PayTypeManager.GetFromReader(reader);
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
            return s;
        }
        #endregion
    }
}
