/*
 * Maps agent tariff rows to AgentTariff objects and runs the stored procedures that create,
 * update, delete and query tariffs. Each row carries prices, optional delivery times, and a
 * placement given as an ID with a scope text. It also carries two packed text columns listing
 * linked services and cargo types. GetFromReader unpacks those texts into dictionaries and turns
 * the scope text into a RegionsBindingScope through RegionsBindingScopeManager. Add and Upd
 * convert the scope back to text before sending it. Every method is static and opens its own
 * connection, so no state is shared between calls.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
using System.Data;
using System;


namespace DaltaNia.Manager
{
    class AgentTariffManager
    {
        /// <summary>
        /// Из рида в внутренний объект
        /// </summary>
        /// <param name="reader">Коннект</param>
        /// <returns>AgentTariff</returns>
        public static AgentTariff GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            int contragentID;
            SqlFunctions.ReaderGet(reader, "ContragentID", out contragentID);
            double priceBase;
            // The three prices are read as double, and Add and Upd send them back as double.
            SqlFunctions.ReaderGet(reader, "PriceBase", out priceBase);
            double priceOneKilo;
            SqlFunctions.ReaderGet(reader, "PriceOneKilo", out priceOneKilo);
            double priceNextKilo;
            SqlFunctions.ReaderGet(reader, "PriceNextKilo", out priceNextKilo);
            int? deliveryTimeMin;
            // Minimum and maximum delivery times are nullable, so a tariff may carry neither, one
            // or both. This code does not check that the minimum is no greater than the maximum.
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMin", out deliveryTimeMin);
            int? deliveryTimeMax;
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMax", out deliveryTimeMax);
            string name;
            SqlFunctions.ReaderGet(reader, "Name", out name);
            string contragentName;
            SqlFunctions.ReaderGet(reader, "ContragentName", out contragentName);
            bool isDelivery;
            SqlFunctions.ReaderGet(reader, "IsDelivery", out isDelivery);
            string binSer;
            // BindedServices and BindedCargoTypes are each one text of "id,name" pairs separated
            // by ';', unpacked into dictionaries below.
            SqlFunctions.ReaderGet(reader, "BindedServices", out binSer);
            string binTC;
            SqlFunctions.ReaderGet(reader, "BindedCargoTypes", out binTC);

            Dictionary<int, string> binServices = new Dictionary<int, string>();
            // When the text equals String.Empty the dictionary stays empty. For example,
            // "3,Courier;7,Packing" gives {3: "Courier", 7: "Packing"}.
            if (binSer != String.Empty)
                foreach (string pair in binSer.Split(new char[] { ';' }))
                {
                    // Each pair is split on ',', and part 0 is converted to an int key while part
                    // 1 becomes the value. A repeated ID makes Dictionary.Add throw. A pair
                    // without a comma, or a trailing ';' that leaves an empty pair, throws from
                    // the indexer or Convert.ToInt32. A name containing a comma keeps only its
                    // text up to that comma.
                    binServices.Add(Convert.ToInt32(pair.Split(new char[] { ',' })[0]), pair.Split(new char[] { ',' })[1]);
                }

            Dictionary<int, string> binCargoTypes = new Dictionary<int, string>();
            if (binTC != String.Empty)
                foreach (string pair in binTC.Split(new char[] { ';' }))
                {
                    // Same parsing rules for linked cargo types. For example, "2,Fragile" gives
                    // {2: "Fragile"}.
                    binCargoTypes.Add(Convert.ToInt32(pair.Split(new char[] { ',' })[0]), pair.Split(new char[] { ',' })[1]);
                }

            int placeID;
            SqlFunctions.ReaderGet(reader, "PlaceID", out placeID);
            string placeName;
            SqlFunctions.ReaderGet(reader, "PlaceName", out placeName);
            string placeScope;
            SqlFunctions.ReaderGet(reader, "PlaceScope", out placeScope);

            RegionsBindingScope scope;
            // The scope text from PlaceScope becomes a RegionsBindingScope here. Add and Upd do
            // the reverse with GetScopeString, so both conversions must stay in step.
            scope = Manager.RegionsBindingScopeManager.GetScope(placeScope);
            // The argument order here differs from Add's parameter order: the two dictionaries
            // come before placeID, and scope comes before placeName. isDelivery goes last. The int
            // IDs and double prices sit next to values of the same type, so a swap would still
            // compile.
            return new AgentTariff(id, contragentID, priceBase, priceOneKilo, priceNextKilo, deliveryTimeMin, deliveryTimeMax, name, contragentName, binServices, binCargoTypes, placeID, scope, placeName, isDelivery);
        }

        /// <summary>
        /// Из рида в коллекцию объектов
        /// </summary>
        /// <param name="reader">Коннект</param>
        /// <returns>Лист AgentTariff</returns>
        public static List<AgentTariff> GetCollectionFromReader(SqlDataReader reader)
        {
            // An empty result set gives an empty list.
            List<AgentTariff> collection = new List<AgentTariff>();
            while (reader.Read())
            {
                collection.Add(GetFromReader(reader));
            }

            return collection;
        }

        /// <summary>
        /// Создает новый агентский тариф
        /// </summary>
        /// <param name="contragentId">ID контрагента</param>
        /// <param name="name">Название тарифа</param>
        /// <param name="priceBase">Базовая стоимость</param>
        /// <param name="priceOneKilo">Цена за 1ю кг</param>
        /// <param name="priceNextKilo">Цена за последующие кг груза</param>
        /// <param name="deliveryTimeMin">Минимальный срок доставки</param>
        /// <param name="deliveryTimeMax">Максимальный срок доставки</param>
        /// <param name="placeId">ID фиксирующего объекта</param>
        /// <param name="placeScope">Уровень фиксации</param>
        public static int Add(int contragentId, string name, double priceBase, double priceOneKilo, double priceNextKilo, int? deliveryTimeMin, int? deliveryTimeMax, int placeId, RegionsBindingScope placeScope, bool isDelivery)
        {
            // Only Add takes a contragent ID; Upd has no such parameter, so this class sets a
            // tariff's contragent only at creation.
            int res = 0;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffAdd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The enum is converted to the stored text form before any parameter is set. A
                    // scope that GetScopeString cannot convert fails before the procedure runs.
                    string scope = RegionsBindingScopeManager.GetScopeString(placeScope);
                    SqlFunctions.SetParam(cmd, "@Name", name);
                    SqlFunctions.SetParam(cmd, "@ContragentID", contragentId);
                    SqlFunctions.SetParam(cmd, "@PriceBase", priceBase);
                    SqlFunctions.SetParam(cmd, "@PriceOneKilo", priceOneKilo);
                    SqlFunctions.SetParam(cmd, "@PriceNextKilo", priceNextKilo);
                    SqlFunctions.SetParam(cmd, "@DeliveryTimeMin", deliveryTimeMin);
                    SqlFunctions.SetParam(cmd, "@DeliveryTimeMax", deliveryTimeMax);
                    SqlFunctions.SetParam(cmd, "@PlaceID", placeId);
                    SqlFunctions.SetParam(cmd, "@PlaceScope", scope);
                    SqlFunctions.SetParam(cmd, "@IsDelivery", isDelivery);
                    // The procedure's integer return value is read after execution and returned to
                    // the caller.
                    cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    // A ReturnValue parameter is always filled by SQL Server, 0 when the procedure
                    // states none.
                    res = (int)cmd.Parameters["RETURN_VALUE"].Value;
                }
                catch (Exception ex)
                {
                    // The caller receives a plain Exception holding only the message text.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }

            return res;
        }

        /// <summary>
        /// Редактирует аггентский тариф
        /// </summary>
        /// <param name="id">ID записи</param>
        /// <param name="name">Название тарифа</param>
        /// <param name="priceBase">Базовая стоимость</param>
        /// <param name="priceOneKilo">Цена за 1ю кг</param>
        /// <param name="priceNextKilo">Цена за последующие кг груза</param>
        /// <param name="deliveryTimeMin">Минимальный срок доставки</param>
        /// <param name="deliveryTimeMax">Максимальный срок доставки</param>
        /// <param name="placeId">ID фиксирующего объекта</param>
        /// <param name="placeScope">Уровень фиксации</param>
        public static void Upd(int id, string name, double priceBase, double priceOneKilo, double priceNextKilo, int? deliveryTimeMin, int? deliveryTimeMax, int placeId, RegionsBindingScope placeScope, bool isDelivery)
        {
            // Sends every editable field at once, identified by ID. There is no partial update, so
            // a caller changing one price still passes all the other values.
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffUpd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Converts the scope the same way as Add, so both procedures receive the same
                    // text form.
                    string scope = RegionsBindingScopeManager.GetScopeString(placeScope);
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlFunctions.SetParam(cmd, "@Name", name);
                    SqlFunctions.SetParam(cmd, "@PriceBase", priceBase);
                    SqlFunctions.SetParam(cmd, "@PriceOneKilo", priceOneKilo);
                    SqlFunctions.SetParam(cmd, "@PriceNextKilo", priceNextKilo);
                    SqlFunctions.SetParam(cmd, "@DeliveryTimeMin", deliveryTimeMin);
                    SqlFunctions.SetParam(cmd, "@DeliveryTimeMax", deliveryTimeMax);
                    SqlFunctions.SetParam(cmd, "@PlaceID", placeId);
                    SqlFunctions.SetParam(cmd, "@PlaceScope", scope);
                    SqlFunctions.SetParam(cmd, "@IsDelivery", isDelivery);
                    cmd.ExecuteNonQuery();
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

        /// <summary>
        /// Удаляет аггентский тариф
        /// </summary>
        /// <param name="id">ID записи</param>
        public static void Del(int id)
        {
            // Deletes by tariff ID through AgentTariffDel and reads nothing back.
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffDel", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    cmd.ExecuteNonQuery();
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

        /// <summary>
        /// Получает агенский тариф по ID
        /// </summary>
        /// <param name="id">ID записи</param>
        /// <returns>AgentTariff</returns>
        public static AgentTariff GetByID(int id)
        {
            // Null when no tariff has this ID.
            AgentTariff res = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlDataReader reader = cmd.ExecuteReader();

                    // Only the first row is mapped. Its packed service and cargo-type texts are
                    // parsed in GetFromReader, so a malformed text makes this call throw.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            res = GetFromReader(reader);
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
            return res;
        }

        /// <summary>
        /// Получает агенские тарифы по ID контрагента
        /// </summary>
        /// <param name="contragentId">ID контрагента</param>
        /// <returns>Лист AgentTariff</returns>
        public static List<AgentTariff> GetByContragentID(int contragentId)
        {
            // Lists all tariffs of one contragent. An unknown contragent gives an empty list.
            List<AgentTariff> res = new List<AgentTariff>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffGetByContragentID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ContragentID", contragentId);
                    SqlDataReader reader = cmd.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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

            return res;
        }

        /// <summary>
        /// Takes no filter and returns every row that AgentTariffGetAll yields. Each row's packed
        /// texts are parsed, so one malformed row makes the whole call fail.
        /// </summary>
        public static List<AgentTariff> GetAll()
        {
            List<AgentTariff> res = new List<AgentTariff>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("AgentTariffGetAll", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader = cmd.ExecuteReader();
                    res = GetCollectionFromReader(reader);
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

            return res;
        }
    }
}
