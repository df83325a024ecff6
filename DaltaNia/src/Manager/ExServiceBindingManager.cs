/*
 * Maps extra-service article values between the ExServiceArticul enum, the string kept in the
 * database and a human-readable label in Russian. It also reads and writes service-to-article
 * bindings through stored procedures. Writes turn the enum into its stored string with
 * GetExServiceArticulStr. Reads turn each row back into an ExServiceBinding through GetFromReader,
 * which parses that string with GetExServiceArticul. Every database method opens its own
 * connection, runs one stored procedure and closes the connection in finally, so calls share no
 * connection or reader state. Single-row lookups return null when nothing matches, and the list
 * lookup returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Utils;
using DaltaNia.Data;

namespace DaltaNia.Manager
{
    /// <summary>
    /// All members are static and the class has no fields, so calls need no instance and share no
    /// state.
    /// </summary>
    internal class ExServiceBindingManager
    {
        #region EXSERVICEARTICUL

        /// <summary>
        /// Parses a stored article string without regard to case by upper-casing it first, so
        /// "EmptyTravel", "emptytravel" and "EMPTYTRAVEL" all give EmptyTravel. The argument must
        /// not be null, because ToUpper is called on it directly.
        /// </summary>
        public static ExServiceArticul GetExServiceArticul(string exServiceArticulStr)
        {
            // COD is the starting value, so any string that matches none of the cases below comes
            // back as COD and does not throw.
            ExServiceArticul exServiceArticul = ExServiceArticul.COD;

            switch (exServiceArticulStr.ToUpper())
            {
                case ("COD"):
                    exServiceArticul = ExServiceArticul.COD;
                    break;

                case ("PALLET"):
                    exServiceArticul = ExServiceArticul.Pallet;
                    break;

                case ("EMPTYTRAVEL"):
                    exServiceArticul = ExServiceArticul.EmptyTravel;
                    break;

                case ("PACK"):
                    exServiceArticul = ExServiceArticul.Pack;
                    break;

                case ("RETURNDOCUMENTS"):
                    exServiceArticul = ExServiceArticul.ReturnDocuments;
                    break;

                case ("SORT"):
                    exServiceArticul = ExServiceArticul.Sort;
                    break;

                case ("INSURANCE"):
                    exServiceArticul = ExServiceArticul.Insurance;
                    break;

                case ("TAKEOUTOFPACK"):
                    exServiceArticul = ExServiceArticul.TakeOutOfPack;
                    break;
            }

            return exServiceArticul;
        }

        public static string GetExServiceArticulStr(ExServiceArticul exServiceArticul)
        {
            // An enum value with no case below, such as an undefined integer cast to the enum,
            // yields an empty string.
            string exServiceArticulStr = string.Empty;

            switch (exServiceArticul)
            {
                case (ExServiceArticul.COD):
                    exServiceArticulStr = "COD";
                    break;

                case (ExServiceArticul.EmptyTravel):
                    exServiceArticulStr = "EmptyTravel";
                    break;

                case (ExServiceArticul.Pack):
                    exServiceArticulStr = "Pack";
                    break;

                case (ExServiceArticul.Pallet):
                    exServiceArticulStr = "Pallet";
                    break;

                case (ExServiceArticul.ReturnDocuments):
                    exServiceArticulStr = "ReturnDocuments";
                    break;

                case (ExServiceArticul.Sort):
                    exServiceArticulStr = "Sort";
                    break;

                case (ExServiceArticul.Insurance):
                    exServiceArticulStr = "Insurance";
                    break;

                case (ExServiceArticul.TakeOutOfPack):
                    exServiceArticulStr = "TakeOutOfPack";
                    break;
            }

            return exServiceArticulStr;
        }

        /// <summary>
        /// Returns the label shown to users, which differs from the stored string, so the result
        /// does not convert back through GetExServiceArticul. "C.O.D" matches no case and comes
        /// back as COD only through the default, and every other label also falls back to COD.
        /// </summary>
        public static string GetExServiceArticulStrDisplay(ExServiceArticul exServiceArticul)
        {
            string exServiceArticulStr = string.Empty;

            switch (exServiceArticul)
            {
                case (ExServiceArticul.COD):
                    exServiceArticulStr = "C.O.D";
                    break;

                case (ExServiceArticul.EmptyTravel):
                    exServiceArticulStr = "Холостой проезд";
                    break;

                case (ExServiceArticul.Pack):
                    exServiceArticulStr = "Дополнительная упаковка";
                    break;

                case (ExServiceArticul.Pallet):
                    exServiceArticulStr = "Опалечивание";
                    break;

                case (ExServiceArticul.ReturnDocuments):
                    exServiceArticulStr = "Возврат документов";
                    break;

                case (ExServiceArticul.Sort):
                    exServiceArticulStr = "Сортировка";
                    break;

                case (ExServiceArticul.Insurance):
                    exServiceArticulStr = "Страхование";
                    break;

                case (ExServiceArticul.TakeOutOfPack):
                    exServiceArticulStr = "Вынос без упаковки";
                    break;
            }

            return exServiceArticulStr;
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Maps the reader's current row to an ExServiceBinding. The caller must already have
        /// called Read, and the row must carry the ID, ServiceID, ExServiceArticul,
        /// ComputeByServiceTarif and IsPrivate columns.
        /// </summary>
        public static ExServiceBinding GetFromReader(SqlDataReader reader)
        {
            int id;
            // Each ReaderGet call reads one named column into its out variable, so these names
            // must match the columns the Get procedures return.
            SqlFunctions.ReaderGet(reader, "ID", out id);

            int serviceID;
            SqlFunctions.ReaderGet(reader, "ServiceID", out serviceID);

            string exServiceArticulStr;
            SqlFunctions.ReaderGet(reader, "ExServiceArticul", out exServiceArticulStr);

            bool computeByServiceTarif;
            SqlFunctions.ReaderGet(reader, "ComputeByServiceTarif", out computeByServiceTarif);

            bool isPrivate;
            SqlFunctions.ReaderGet(reader, "IsPrivate", out isPrivate);

            // The stored string is parsed with GetExServiceArticul, so an unrecognised value in
            // the column becomes COD.
            ExServiceArticul exServiceArticul = GetExServiceArticul(exServiceArticulStr);

            return new ExServiceBinding(id, serviceID, exServiceArticul, computeByServiceTarif, isPrivate);
        }

        /// <summary>
        /// Advances the reader through every remaining row, so the reader must not have been
        /// advanced yet. An empty result gives an empty list, not null, and the reader is left past
        /// its last row.
        /// </summary>
        public static List<ExServiceBinding> GetCollectionFromReader(SqlDataReader reader)
        {
            List<ExServiceBinding> collection = new List<ExServiceBinding>();

            while (reader.Read())
            {
                collection.Add(GetFromReader(reader));
            }

            return collection;
        }

        #endregion

        #region ADD

        // Добавить связку
        public static void Add(int serviceID, ExServiceArticul exServiceArticul, bool computeByServiceTarif, bool isPrivate, int userId)
        {
            // The enum is converted to its stored string before the connection opens, in the same
            // form that GetFromReader later parses back.
            string exServiceArticulStr = ExServiceBindingManager.GetExServiceArticulStr(exServiceArticul);

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ExServiceBindingAdd", conn))
                {
                    // The connection is opened before the try, so a failure to open propagates as
                    // the original exception and does not pass through the catch below.
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        // Stored procedure parameters are bound by name, so the order of these
                        // SetParam calls does not matter.
                        SqlFunctions.SetParam(comm, "@ServiceID", serviceID);
                        SqlFunctions.SetParam(comm, "@ExServiceArticul", exServiceArticulStr);
                        SqlFunctions.SetParam(comm, "@ComputeByServiceTarif", computeByServiceTarif);
                        SqlFunctions.SetParam(comm, "@IsPrivate", isPrivate);

                        int result = comm.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Any failure inside the try is rethrown as a plain Exception carrying
                        // only the original message, so callers see neither the original type,
                        // such as SqlException, nor its stack trace.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        #endregion

        #region UPDATE

        // Обновить связку
        public static void Upd(int id, int serviceID, ExServiceArticul exServiceArticul, bool computeByServiceTarif, bool isPrivate, int userId)
        {
            // This uses the same conversion as Add, and @ID is sent together with the same four
            // values that Add passes.
            string exServiceArticulStr = ExServiceBindingManager.GetExServiceArticulStr(exServiceArticul);

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ExServiceBindingUpd", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@ID", id);
                        SqlFunctions.SetParam(comm, "@ServiceID", serviceID);
                        SqlFunctions.SetParam(comm, "@ExServiceArticul", exServiceArticulStr);
                        SqlFunctions.SetParam(comm, "@ComputeByServiceTarif", computeByServiceTarif);
                        SqlFunctions.SetParam(comm, "@IsPrivate", isPrivate);

                        int result = comm.ExecuteNonQuery();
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

        #endregion

        #region DELETE

        // Удалить связку
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ExServiceBindingDel", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@ID", id);

                        int result = comm.ExecuteNonQuery();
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

        #endregion

        #region GET

        // Получить связку по ID
        public static ExServiceBinding GetByID(int id)
        {
            // The result stays null when the procedure returns no row, so callers must check for
            // null.
            ExServiceBinding exServiceBinding = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ExServiceBindingGetById", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        comm.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = id;

                        SqlDataReader reader = comm.ExecuteReader();

                        // Only the first row is mapped, and any further rows the procedure returns
                        // are ignored.
                        if (reader.HasRows)
                        {
                            if(reader.Read())
                            {
                                exServiceBinding = GetFromReader(reader);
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

            return exServiceBinding;
        }

        // Получить связку по ServiceID и артиклу
        public static ExServiceBinding GetByServiceIDAndArticul(int serviceId, ExServiceArticul exServiceArticul)
        {
            // The article is converted to its stored string, so the lookup uses the same form that
            // Add and Upd write.
            string exServiceArticulStr = ExServiceBindingManager.GetExServiceArticulStr(exServiceArticul);

            ExServiceBinding exServiceBinding = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ExServiceBindingGetByServiceIDAndArticul", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@ServiceID", serviceId);
                        SqlFunctions.SetParam(comm, "@ExServiceArticul", exServiceArticulStr);

                        SqlDataReader reader = comm.ExecuteReader();

                        // As in GetByID, a missing row leaves the result null and only the first
                        // matching row is used.
                        if (reader.HasRows)
                        {
                            if(reader.Read())
                            {
                                exServiceBinding = GetFromReader(reader);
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

            return exServiceBinding;
        }

        // Получить все связки по ServiceID
        public static List<ExServiceBinding> GetByServiceID(int serviceID)
        {
            // The starting empty list is replaced by the list GetCollectionFromReader builds, so a
            // service with no bindings gives an empty list.
            List<ExServiceBinding> exServiceBindingList = new List<ExServiceBinding>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ExServiceBindingGetByServiceID", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = System.Data.CommandType.StoredProcedure;

                        comm.Parameters.Add("@ServiceID", System.Data.SqlDbType.Int).Value = serviceID;

                        SqlDataReader reader = comm.ExecuteReader();

                        exServiceBindingList = GetCollectionFromReader(reader);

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

            return exServiceBindingList;
        }

        #endregion
    }
}
