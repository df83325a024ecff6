/*
 * Converts configuration constants between their enum form and the text stored in the database,
 * and reads and writes them through stored procedures. The helper methods map articul and scope
 * values in both directions. GetFromReader uses the text-to-enum direction to build Constants
 * objects from reader rows, and the data methods use the enum-to-text direction to fill procedure
 * parameters. Every member is static and the class keeps no fields, so calls need no particular
 * order. Each database method opens and closes its own connection.
 */
using DaltaNia.Data;
using DaltaNia.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PostSharp.Aspects;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    class ConstantsManager
    {
        /// <summary>
        /// Доступные константы по области доступа
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static List<ConstantsArticul> GetAvaliableConstantsByScope(ConstantsScope scope)
        {
            // A new list is built on every call, so a caller may change the result without
            // affecting later calls.
            List<ConstantsArticul> res = new List<ConstantsArticul>();

            // The scope decides which articuls are offered: nine for Base and five for Contragent,
            // with no articul in both. Any other scope value reaches default and returns an empty
            // list.
            switch (scope)
            {
                case ConstantsScope.Base:
                    res.Add(ConstantsArticul.DefaultDeclaredValue);
                    res.Add(ConstantsArticul.MaxBillDeliveryDelayStatusTime);
                    res.Add(ConstantsArticul.MaxRequestFenceTime);
                    res.Add(ConstantsArticul.VolumeWeightDenominator);
                    res.Add(ConstantsArticul.DefaultDeliveryTimesServiceID);
                    res.Add(ConstantsArticul.CourierIDToBillDeliveryCompleteForce);
                    res.Add(ConstantsArticul.MoscowRegionID);
                    res.Add(ConstantsArticul.MoscowOblID);
                    res.Add(ConstantsArticul.DefaultCountryID);
                    break;
                case ConstantsScope.Contragent:
                    res.Add(ConstantsArticul.InvoiceHiddenColumns);
                    res.Add(ConstantsArticul.ContragentPlaceFromID);
                    res.Add(ConstantsArticul.ContragentPlaceFromScope);
                    res.Add(ConstantsArticul.ContragentPrintDoubleBill);
                    res.Add(ConstantsArticul.ContragentPrintBillLabel);
                    break;
                default:
                    break;
            }

            return res;
        }

        public static ConstantsScope GetScope(string scopeStr)
        {
            // Base is preset so that unrecognised text, such as "global", falls through default
            // and still yields Base instead of failing.
            ConstantsScope res = ConstantsScope.Base;
            // ToUpper makes the match case-insensitive, so "contragent" and "CONTRAGENT" both give
            // Contragent. A null scopeStr throws NullReferenceException here.
            switch (scopeStr.ToUpper())
            {
                case "BASE":
                    res = ConstantsScope.Base;
                    break;
                case "CONTRAGENT":
                    res = ConstantsScope.Contragent;
                    break;
                default:
                    break;
            }
            return res;
        }
        public static string GetScopeStr(ConstantsScope scope)
        {
            // Any scope value other than the two cases keeps the empty string. GetScope would read
            // that text back as Base.
            string res = string.Empty;
            switch (scope)
            {
                case ConstantsScope.Base:
                    // This text is what Add, Upd and GetByScopeAndObjectID send as @Scope.
                    // GetScope reads it back case-insensitively, so Contragent becomes
                    // "Contragent" and then Contragent again.
                    res = "Base";
                    break;
                case ConstantsScope.Contragent:
                    res = "Contragent";
                    break;
                default:
                    break;
            }
            return res;
        }

        public static ConstantsArticul GetArticul(string articulStr)
        {
            // Undefined is the result when no name matches. That includes a null or empty
            // articulStr, because string.Equals with null returns false against every enum name.
            ConstantsArticul res = ConstantsArticul.Undefined;
            // The loop stops at the first name that matches by ordinal comparison ignoring case.
            // For example, "VOLUMEWEIGHTDENOMINATOR" and "volumeweightdenominator" both give
            // VolumeWeightDenominator.
            foreach (ConstantsArticul ca in Enum.GetValues(typeof(ConstantsArticul))) // перебираем значения перечисления ConstantsArticul
            {
                if (string.Equals(ca.ToString(), articulStr, StringComparison.OrdinalIgnoreCase))
                {
                    res = ca;
                    break;
                }
            }
            return res;
        }
        public static string GetArticulStr(ConstantsArticul articul)
        {
            string res = string.Empty;
            // Some articuls map to all-lowercase text and others to their enum name. Because
            // GetArticul ignores case, each spelling maps back to the same value when read, for
            // example "maxrequestfencetime" to MaxRequestFenceTime. How the stored procedures
            // compare this text is up to the database.
            switch (articul)
            {
                case ConstantsArticul.VolumeWeightDenominator:
                    res = "volumeweightdenominator";
                    break;
                case ConstantsArticul.DefaultDeclaredValue:
                    res = "defaultdeclaredvalue";
                    break;
                case ConstantsArticul.MaxBillDeliveryDelayStatusTime:
                    res = "maxbilldeliverydelaystatustime";
                    break;
                case ConstantsArticul.MaxRequestFenceTime:
                    res = "maxrequestfencetime";
                    break;
                case ConstantsArticul.InvoiceHiddenColumns:
                    res = "invoicehiddencolumns";
                    break;
                case ConstantsArticul.ContragentPlaceFromID:
                    res = "ContragentPlaceFromID";
                    break;
                case ConstantsArticul.ContragentPlaceFromScope:
                    res = "ContragentPlaceFromScope";
                    break;
                case ConstantsArticul.ContragentPrintDoubleBill:
                    res = "ContragentPrintDoubleBill";
                    break;
                default:
                    // Articuls without a case of their own, such as ContragentPrintBillLabel or
                    // MoscowRegionID, are sent under their enum name exactly as written.
                    res = articul.ToString();
                    break;
            }
            return res;
        }

        // для отображения
        /// <summary>
        /// Отображаемое название константы
        /// </summary>
        /// <param name="articul">constant</param>
        /// <returns></returns>
        public static string GetArticulStrDisplay(ConstantsArticul articul)
        {
            // Articuls without a case here, such as MaxBillDeliveryDelayStatusTime,
            // MaxRequestFenceTime and Undefined, return an empty label.
            string res = string.Empty;
            switch (articul)
            {
                case ConstantsArticul.VolumeWeightDenominator:
                    res = "Знаменатель формулы объемного веса";
                    break;
                case ConstantsArticul.DefaultDeclaredValue:
                    res = "Объявленная ценность груза по умолчанию";
                    break;
                case ConstantsArticul.InvoiceHiddenColumns:
                    res = "Список столбцов, которые будут скрыты в счете (через ,)";
                    break;
                case ConstantsArticul.ContragentPrintDoubleBill:
                    res = "Признак печати двойного бланка накладной (введите любое значение)";
                    break;
                case ConstantsArticul.ContragentPrintBillLabel:
                    res = "Признак печати марки места в ЛК (введите любое значение)";
                    break;
                case ConstantsArticul.ContragentPlaceFromID:
                    res = "Код привязки отправки";
                    break;
                case ConstantsArticul.ContragentPlaceFromScope:
                    res = "Уровень привязки отправки";
                    break;
                case ConstantsArticul.DefaultDeliveryTimesServiceID:
                    res = "Номер услуги, которая содержит сроки доставки по умолчанию";
                    break;
                case ConstantsArticul.CourierIDToBillDeliveryCompleteForce:
                    res = "Код курьера для автоматического перевода накладной в статус груз доставлен без задачи курьеру. Для выставления ПОДов";
                    break;
                case ConstantsArticul.MoscowRegionID:
                    res = "Код Москвы в базе";
                    break;
                case ConstantsArticul.MoscowOblID:
                    res = "Код Московской области в базе";
                    break;
                case ConstantsArticul.DefaultCountryID:
                    res = "Код страны по умолчанию";
                    break;
                default:
                    break;
            }
            return res;
        }

        public static Constants GetFromReader(SqlDataReader reader)
        {
            int id;
            // The reader must already be on a row through a prior Read, because this method reads
            // the current row by column name and never moves the reader.
            SqlFunctions.ReaderGet(reader, "ID", out id);
            string articulStr;
            SqlFunctions.ReaderGet(reader, "Articul", out articulStr);
            string value;
            SqlFunctions.ReaderGet(reader, "Value", out value);
            string scopeStr;
            SqlFunctions.ReaderGet(reader, "Scope", out scopeStr);
            // ObjectID is read into a nullable int, so a constant may carry no object binding.
            int? objectId;
            SqlFunctions.ReaderGet(reader, "ObjectID", out objectId);

            // Text is turned back into enum values without throwing on unknown input. Unknown
            // articul text becomes Undefined and unknown scope text becomes Base, so such rows
            // still load.
            ConstantsArticul articul = GetArticul(articulStr);
            ConstantsScope scope = GetScope(scopeStr);

            Constants res = new Constants(id, articul, value, scope, objectId);
            return res;
        }

        public static List<Constants> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Constants> res = new List<Constants>();
            // Read is called until it returns false, so the reader is used up to its end, and a
            // result with no rows gives an empty list. Closing the reader is left to the caller.
            while (reader.Read())
            {
                res.Add(GetFromReader(reader));
            }
            return res;
        }

        #region Данные
        [Logger]
        public static void Add(ConstantsArticul articul, string value, ConstantsScope scope, int? objectId, int userId)
        {
            // Both enum values are converted to stored text before any database work, using the
            // same mappings that GetByArticul sends and GetFromReader reads back.
            string articulStr = GetArticulStr(articul);
            string scopeStr = GetScopeStr(scope);

            using (SqlConnection sqlCn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("ConstantsAdd", sqlCn))
                {
                    // Open sits outside both try blocks. A connection failure therefore propagates
                    // as the original exception, and the catch below does not rewrap it.
                    sqlCn.Open();
                    try
                    {
                        try
                        {
                            sqlCmd.CommandType = CommandType.StoredProcedure;

                            SqlFunctions.SetParam(sqlCmd, "@Articul", articulStr);
                            SqlFunctions.SetParam(sqlCmd, "@Value", value);
                            SqlFunctions.SetParam(sqlCmd, "@Scope", scopeStr);
                            // objectId is passed on as given. How a null value is written into the
                            // parameter is decided by SqlFunctions.SetParam.
                            SqlFunctions.SetParam(sqlCmd, "@ObjectID", objectId);
                            sqlCmd.ExecuteNonQuery();
                        }
                        catch (Exception err)
                        {
                            // Errors during execution reach the caller as a plain Exception
                            // holding only the original message. A caller cannot catch
                            // SqlException from this method or see the inner exception's stack
                            // trace.
                            throw new Exception(err.Message);
                        }
                    }
                    finally
                    {
                        // The connection is closed whether or not the procedure succeeded. The
                        // enclosing using also disposes it.
                        sqlCn.Close();
                    }
                }
            }
        }

        [Logger]
        public static void Upd(int id, ConstantsArticul articul, string value, ConstantsScope scope, int? objectId, int userId)
        {
            string articulStr = GetArticulStr(articul);
            string scopeStr = GetScopeStr(scope);

            using (SqlConnection sqlCn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("ConstantsUpd", sqlCn))
                {
                    sqlCn.Open();
                    try
                    {
                        try
                        {
                            sqlCmd.CommandType = CommandType.StoredProcedure;

                            // @ID selects the row to change, and every other field is replaced
                            // from the arguments. A scope outside the two mapped values is
                            // therefore sent as an empty string.
                            SqlFunctions.SetParam(sqlCmd, "@ID", id);
                            SqlFunctions.SetParam(sqlCmd, "@Articul", articulStr);
                            SqlFunctions.SetParam(sqlCmd, "@Value", value);
                            SqlFunctions.SetParam(sqlCmd, "@Scope", scopeStr);
                            SqlFunctions.SetParam(sqlCmd, "@ObjectID", objectId);
                            sqlCmd.ExecuteNonQuery();
                        }
                        catch (Exception err)
                        {
                            // As in Add, execution errors are rethrown as a plain Exception
                            // carrying only the message.
                            throw new Exception(err.Message);
                        }
                    }
                    finally
                    {
                        sqlCn.Close();
                    }
                }
            }
        }

        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection sqlCn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("ConstantsDel", sqlCn))
                {
                    sqlCn.Open();
                    try
                    {
                        try
                        {
                            sqlCmd.CommandType = CommandType.StoredProcedure;

                            // Only the ID identifies the row to remove. No articul or scope check
                            // is made here.
                            SqlFunctions.SetParam(sqlCmd, "@ID", id);
                            
                            sqlCmd.ExecuteNonQuery();
                        }
                        catch (Exception err)
                        {
                            // Execution errors are rethrown as a plain Exception with the original
                            // message, as in Add and Upd.
                            throw new Exception(err.Message);
                        }
                    }
                    finally
                    {
                        sqlCn.Close();
                    }
                }
            }
        }

        #endregion Данные

        #region Выборка

        public static Constants GetByID(int id)
        {
            Constants res = null;
            using (SqlConnection sqlCn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("ConstantsGetByID", sqlCn))
                {
                    sqlCn.Open();
                    try
                    {
                        try
                        {
                            sqlCmd.CommandType = CommandType.StoredProcedure;

                            SqlFunctions.SetParam(sqlCmd, "@ID", id);

                            SqlDataReader reader = sqlCmd.ExecuteReader();
                            // If the procedure returns no row, res stays null, so callers must
                            // check for null. Only the first row is read, even if the procedure
                            // returns more.
                            if (reader.HasRows)
                            {
                                if (reader.Read())
                                {
                                    res = GetFromReader(reader);
                                }
                            }
                            // The reader is closed on the normal path before the finally block
                            // closes the connection.
                            reader.Close();
                        }
                        catch (Exception err)
                        {
                            throw new Exception(err.Message);
                        }
                    }
                    finally
                    {
                        sqlCn.Close();
                    }
                }
            }
            return res;
        }

        public static Constants GetByArticul(ConstantsArticul articul)
        {
            // The lookup uses the text from GetArticulStr, so the match depends on how the
            // procedure compares that text with stored values.
            string articulStr = GetArticulStr(articul);

            Constants res = null;

            using (SqlConnection sqlCn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("ConstantsGetByArticul", sqlCn))
                {
                    sqlCn.Open();
                    try
                    {
                        try
                        {
                            sqlCmd.CommandType = CommandType.StoredProcedure;

                            SqlFunctions.SetParam(sqlCmd, "@Articul", articulStr);

                            SqlDataReader reader = sqlCmd.ExecuteReader();
                            if (reader.HasRows)
                            {
                                // Only the first returned row is used, even if several constants
                                // share this articul, for example under different scopes or
                                // objects. Which row comes first is decided by the procedure.
                                if (reader.Read())
                                {
                                    res = GetFromReader(reader);
                                }
                            }
                            reader.Close();
                        }
                        catch (Exception err)
                        {
                            throw new Exception(err.Message);
                        }
                    }
                    finally
                    {
                        sqlCn.Close();
                    }
                }
            }
            return res;
        }



        public static List<Constants> GetAll()
        {
            List<Constants> res = new List<Constants>();

            using (SqlConnection sqlCn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("ConstantsGetAll", sqlCn))
                {
                    sqlCn.Open();
                    try
                    {
                        try
                        {
                            sqlCmd.CommandType = CommandType.StoredProcedure;

                            SqlDataReader reader = sqlCmd.ExecuteReader();
                            // GetCollectionFromReader reads every row, so the result is an empty
                            // list rather than null when no constants exist.
                            res = GetCollectionFromReader(reader);
                            reader.Close();
                        }
                        catch (Exception err)
                        {
                            throw new Exception(err.Message);
                        }
                    }
                    finally
                    {
                        sqlCn.Close();
                    }
                }
            }

            return res;
        }

        public static List<Constants> GetByScopeAndObjectID(ConstantsScope scope, int? objectID)
        {
            List<Constants> res = new List<Constants>();

            using (SqlConnection sqlCn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("ConstantsGetByObjectIDAndScope", sqlCn))
                {
                    sqlCn.Open();
                    try
                    {
                        try
                        {
                            sqlCmd.CommandType = CommandType.StoredProcedure;

                            // The scope goes in as text from GetScopeStr. A null objectID is
                            // passed through to SetParam unchanged.
                            SqlFunctions.SetParam(sqlCmd, "@Scope", GetScopeStr(scope));
                            SqlFunctions.SetParam(sqlCmd, "@ObjectID", objectID);

                            SqlDataReader reader = sqlCmd.ExecuteReader();
                            // The result is an empty list rather than null when nothing matches
                            // the scope and object.
                            res = GetCollectionFromReader(reader);
                            reader.Close();
                        }
                        catch (Exception err)
                        {
                            throw new Exception(err.Message);
                        }
                    }
                    finally
                    {
                        sqlCn.Close();
                    }
                }
            }

            return res;
        }

        #endregion Выборка
    }
}
