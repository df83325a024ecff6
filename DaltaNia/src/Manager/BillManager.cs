/*
 * Reads, creates and updates Bill records through named SQL Server stored procedures, opening a
 * new SqlConnection from SqlFunctions.GetConnString for every call and sharing no state between
 * calls. Each read method sends its filters with SqlFunctions.SetParam and passes the resulting
 * SqlDataReader either to GetCollectionFromReader or, for single lookups, to its own Read loop;
 * both hand each row to GetFromReader, which reads every column by name and builds a Bill through
 * one long positional constructor. The write methods Add, Upd, UpdAuthor and AddFRID set
 * parameters the same way, and Add and Upd first turn blank text into null and turn
 * RegionsBindingScope values into strings with RegionsBindingScopeManager. Failures inside a
 * command reach callers as a plain Exception that carries the original message. A separate helper
 * maps a delivery-delay reason to fixed Russian display text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Drawing;
using DaltaNia.Utils;
using DaltaNia.Data;
using System.Resources;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Заказ
    /// </summary>
    internal class BillManager 
    {
        #region Методы

        /// <summary>
        /// Получить строковое представление для причины задержки доставки посылки
        /// </summary>
        /// <param name="reason">Причина задержки доставки посылки</param>
        /// <returns>Строковое представление для причины задержки доставки посылки</returns>
        public static string GetDeliveryDelayReasonDisplay(BillDeliveryDelayReasons reason)
        {
            // The empty string is the fallback: any value outside the nine listed cases, such as
            // an integer cast to BillDeliveryDelayReasons, falls through the switch and returns
            // string.Empty rather than throwing.
            string result = string.Empty;
            // Each case assigns one fixed Russian sentence and breaks, so there is no fallthrough
            // and no default branch. Adding an enum member without adding a case here makes it
            // display as an empty string.
            switch (reason)
            {
                case BillDeliveryDelayReasons.DeliveryDelayByAgreement:
                    result = "Доставка перенесена по договоренности с получателем";
                    break;
                case BillDeliveryDelayReasons.DeliveryDelayFarDistinct:
                    result = "Дальний район, доставки не ежедневные";
                    break;
                case BillDeliveryDelayReasons.DeliveryDelayIncorrectCompanyName:
                    result = "Неправильное название компании или контактного лица";
                    break;
                case BillDeliveryDelayReasons.DeliveryDelayOfficeOrApartsClosed:
                    result = "Офис или квартира получателя закрыты";
                    break;
                case BillDeliveryDelayReasons.DeliveryDelayPhoneNonResponsed:
                    result = "Телефон получателя не отвечает, доставка данного груза, без предварительного звонка невозможна";
                    break;
                case BillDeliveryDelayReasons.DeliveryDelayReciverIsAbsent:
                    result = "Получатель отсутствует в момент доставки";
                    break;
                case BillDeliveryDelayReasons.DeliveryDelayReciverMoved:
                    result = "Получатель переехал";
                    break;
                case BillDeliveryDelayReasons.DeliveryDelayReciverTakeCargoItself:
                    result = "Получатель сам заберет груз";
                    break;
                case BillDeliveryDelayReasons.DeliveryDelayWeatherReasons:
                    result = "Не доставлено в связи с погодными условиями";
                    break;
            }

            // Callers can compare the result with string.Empty to find reasons that have no
            // display text, because every listed case yields non-empty text.
            return result;
        }

        /// <summary>
        /// Создание объекта из Reader
        /// </summary>
        /// <param name="reader">Reader</param>
        /// <returns></returns>
        public static Bill GetFromReader(SqlDataReader reader)
        {
            // The reader must already be on a row, because this method reads named columns and
            // never calls Read itself. The declared type of each out variable picks the ReaderGet
            // that runs, so changing for example double? to double changes how that column is
            // read. The order of reads does not matter, because every column is fetched by name.
            string specialInstructions;
            SqlFunctions.ReaderGet(reader, "SpecialInstructions", out specialInstructions);
            // A missing SpecialInstructions value becomes the empty string, so the Bill never
            // receives null for it. ProjectName, TraceDescription, ConsolidationAgentName,
            // ContactPhone, ContactEMail and Description get the same treatment, while other
            // strings such as ContactAddress, ContactName or SenderName can reach the constructor
            // as null.
            if (specialInstructions == null) specialInstructions = string.Empty;
            DateTime? podDate;
            SqlFunctions.ReaderGet(reader, "PODDate", out podDate);
            bool? isTransit;
            SqlFunctions.ReaderGet(reader, "IsTransit", out isTransit);
            int? transitPlaceID;
            SqlFunctions.ReaderGet(reader, "TransitPlaceID", out transitPlaceID);
            // The transit scope starts as null and is parsed only when the column text is present.
            // A bill with no transit place therefore keeps a null scope instead of a default enum
            // value.
            RegionsBindingScope? transitPlaceScope = null;
            string transitPlaceScopeStr;
            SqlFunctions.ReaderGet(reader, "TransitPlaceScope", out transitPlaceScopeStr);
            if (transitPlaceScopeStr != null)
            {
                // GetScope turns the stored scope text into a RegionsBindingScope. The same parser
                // is used below for the origin and destination scopes, so all three columns have
                // to use the same text form.
                transitPlaceScope = RegionsBindingScopeManager.GetScope(transitPlaceScopeStr);
            }
            string transitPlaceName;
            SqlFunctions.ReaderGet(reader, "TransitPlaceName", out transitPlaceName);
            string projectName;
            SqlFunctions.ReaderGet(reader, "ProjectName", out projectName);
            if (projectName == null) projectName = string.Empty;
            double? codSumm;
            SqlFunctions.ReaderGet(reader, "CODSumm", out codSumm);
            bool? isCache;
            SqlFunctions.ReaderGet(reader, "IsCache", out isCache);
            DateTime? setStatusTime;
            SqlFunctions.ReaderGet(reader, "SetStatusTime", out setStatusTime);
            double? declaredValue;
            SqlFunctions.ReaderGet(reader, "DeclaredValue", out declaredValue);
            string contactCompany;
            SqlFunctions.ReaderGet(reader, "ContactCompany", out contactCompany);
            string lastExecuteStatus;
            SqlFunctions.ReaderGet(reader, "LastExecuteStatus", out lastExecuteStatus);
            DateTime? loadingDateTime;
            SqlFunctions.ReaderGet(reader, "LoadingDateTime", out loadingDateTime);
            // IsHighPriority is read into a plain bool, while IsTransit and IsCache use bool?, so
            // only the latter two can carry a no-value state into the Bill.
            bool isHighPriority;
            SqlFunctions.ReaderGet(reader, "IsHighPriority", out isHighPriority);
            // This value does not come from any column. It starts at 0 and is passed to the
            // constructor unchanged.
            int lastInvoiceStatusID = 0;
            string clientName;
            SqlFunctions.ReaderGet(reader, "ClientName", out clientName);
            int? prevStatusID;
            SqlFunctions.ReaderGet(reader, "PrevStatusID", out prevStatusID);
            int? traceID;
            SqlFunctions.ReaderGet(reader, "TraceID", out traceID);
            string traceName;
            SqlFunctions.ReaderGet(reader, "TraceName", out traceName);
            DateTime? traceDate;
            SqlFunctions.ReaderGet(reader, "TraceDate", out traceDate);
            int? traceAuthorId;
            SqlFunctions.ReaderGet(reader, "TraceAuthorID", out traceAuthorId);
            string traceDescription;
            SqlFunctions.ReaderGet(reader, "TraceDescription", out traceDescription);
            if (traceDescription == null) traceDescription = string.Empty;
            int? consolidationId;
            SqlFunctions.ReaderGet(reader, "ConsolidationID", out consolidationId);
            int? consolidationAgentId;
            SqlFunctions.ReaderGet(reader, "ConsolidationAgentID", out consolidationAgentId);
            string lastInvoiceStatusArticul;
            SqlFunctions.ReaderGet(reader, "LastInvoiceStatusArticul", out lastInvoiceStatusArticul);
            int? requestAgentId;
            SqlFunctions.ReaderGet(reader, "RequestAgentID", out requestAgentId);
            string payTypeArticul;
            SqlFunctions.ReaderGet(reader, "PayTypeArticul", out payTypeArticul);
            string consolidationAgentName;
            SqlFunctions.ReaderGet(reader, "ConsolidationAgentName", out consolidationAgentName);
            if (consolidationAgentName == null) consolidationAgentName = string.Empty;
            DateTime? acceptToStoreDate;
            SqlFunctions.ReaderGet(reader, "AcceptToStoreDate", out acceptToStoreDate);
            string senderName;
            SqlFunctions.ReaderGet(reader, "SenderName", out senderName);

            // FRID is read as nullable, so a bill that never had an FRID attached through AddFRID
            // is built with null here.
            int? frID;
            SqlFunctions.ReaderGet(reader, "FRID", out frID);

            // ID, CreateDate, RequestID, PlaceFromID and StatusID are read into non-nullable
            // types, while PlaceToID is int?. This code treats an origin place as always present
            // and a destination place as optional.
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            string idPub;
            SqlFunctions.ReaderGet(reader, "IDPub", out idPub);
            DateTime createDate;
            SqlFunctions.ReaderGet(reader, "CreateDate", out createDate);
            int requestId;
            SqlFunctions.ReaderGet(reader, "RequestID", out requestId);
            int? placeToId;
            SqlFunctions.ReaderGet(reader, "PlaceToID", out placeToId);
            string placeToScopeStr;
            // The destination scope text is kept as a string for now and parsed further down, only
            // after the null check, because the destination is optional.
            SqlFunctions.ReaderGet(reader, "PlaceToScope", out placeToScopeStr);
            int placeFromId;
            SqlFunctions.ReaderGet(reader, "PlaceFromID", out placeFromId);
            string placeFromScopeStr;
            SqlFunctions.ReaderGet(reader, "PlaceFromScope", out placeFromScopeStr);
            int? userId;
            SqlFunctions.ReaderGet(reader, "UserID", out userId);
            string contactAddress;
            SqlFunctions.ReaderGet(reader, "ContactAddress", out contactAddress);
            string contactName;
            SqlFunctions.ReaderGet(reader, "ContactName", out contactName);
            string contactPhone;
            SqlFunctions.ReaderGet(reader, "ContactPhone", out contactPhone);
            string contactEmail;
            SqlFunctions.ReaderGet(reader, "ContactEMail", out contactEmail);
            string description;
            SqlFunctions.ReaderGet(reader, "Description", out description);
            int? numberOfSeats;
            SqlFunctions.ReaderGet(reader, "NumberOfSeats", out numberOfSeats);
            double? weight;
            SqlFunctions.ReaderGet(reader, "Weight", out weight);
            double? width;
            SqlFunctions.ReaderGet(reader, "Width", out width);
            double? length;
            SqlFunctions.ReaderGet(reader, "Length", out length);
            double? height;
            SqlFunctions.ReaderGet(reader, "Height", out height);
            double? initialPrice;
            SqlFunctions.ReaderGet(reader, "InitialPrice", out initialPrice);
            double? discountPrice;
            SqlFunctions.ReaderGet(reader, "DiscountPrice", out discountPrice);
            int? deliveryTimeMin;
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMin", out deliveryTimeMin);
            int? deliveryTimeMax;
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMax", out deliveryTimeMax);
            int? cargoTypeId;
            SqlFunctions.ReaderGet(reader, "CargoTypeID", out cargoTypeId);
            string cargoTypeName;
            SqlFunctions.ReaderGet(reader, "CargoTypeName", out cargoTypeName);
            int? payTypeID;
            SqlFunctions.ReaderGet(reader, "PayTypeID", out payTypeID);
            string payTypeName;
            SqlFunctions.ReaderGet(reader, "PayTypeName", out payTypeName);
            int? serviceID;
            SqlFunctions.ReaderGet(reader, "ServiceID", out serviceID);
            string serviceName;
            SqlFunctions.ReaderGet(reader, "ServiceName", out serviceName);
            string placeToName;
            // The columns ToName, FromName, FullToName and FullFromName have shorter names than
            // the variables that receive them. A renamed column must be changed in these string
            // literals.
            SqlFunctions.ReaderGet(reader, "ToName", out placeToName);
            string placeFromName;
            SqlFunctions.ReaderGet(reader, "FromName", out placeFromName);
            string fullPlaceToName;
            SqlFunctions.ReaderGet(reader, "FullToName", out fullPlaceToName);
            string fullPlaceFromName;
            SqlFunctions.ReaderGet(reader, "FullFromName", out fullPlaceFromName);
            int statusID;
            SqlFunctions.ReaderGet(reader, "StatusID", out statusID);
            string statusName;
            SqlFunctions.ReaderGet(reader, "StatusName", out statusName);
            // The color comes in as text and is turned into a System.Drawing.Color on the next
            // line, before it reaches the Bill.
            string statusColor;
            SqlFunctions.ReaderGet(reader, "StatusColor", out statusColor);
            // The status color is read by name as StatusManager reads it.
            Color billStatusColor = StatusManager.GetColor(statusColor);

            // StatusIsActive and StatusIsTrace are plain bools copied from the status row joined
            // to the bill, next to its name, color and articul.
            bool statusIsActive;
            SqlFunctions.ReaderGet(reader, "StatusIsActive", out statusIsActive);
            bool statusIsTrace;
            SqlFunctions.ReaderGet(reader, "StatusIsTrace", out statusIsTrace);

            string statusArticul;
            SqlFunctions.ReaderGet(reader, "StatusArticul", out statusArticul);

            // Both GUIDs are nullable, so a bill can have a street identifier, a house identifier,
            // both or neither, and each one goes to the constructor as read.
            Guid? moscowStreetSSFID;
            Guid? moscowHouseSSFID;
            SqlFunctions.ReaderGet(reader, "MoscowStreetSSFID", out moscowStreetSSFID);
            SqlFunctions.ReaderGet(reader, "MoscowHouseSSFID", out moscowHouseSSFID);


            // These three null checks come after all the reads. The only requirement is that they
            // run before the constructor call, so the Bill receives "" rather than null for phone,
            // e-mail and description.
            if (contactPhone == null) contactPhone = string.Empty;
            if (contactEmail == null) contactEmail = string.Empty;
            if (description == null) description = string.Empty;
            // GetScope is called here without a null check, unlike the destination and transit
            // scopes. This code expects every row to carry an origin scope string.
            RegionsBindingScope placeFromScope = RegionsBindingScopeManager.GetScope(placeFromScopeStr);
            RegionsBindingScope? placeToScope = null;
            // The destination scope stays null when PlaceToScope is missing, which matches the
            // nullable PlaceToID read above.
            if (placeToScopeStr != null)
            {
                placeToScope = RegionsBindingScopeManager.GetScope(placeToScopeStr);
            }

            // The constructor is positional, and its order differs from the read order above. For
            // example weight comes before width, length and height, placeFromName before
            // placeToName, and fullPlaceFromName before fullPlaceToName. A new column needs both a
            // read above and an argument in the matching constructor slot. Several arguments share
            // a type, so putting one in the wrong slot still compiles.
            Bill result = new Bill(id, idPub, createDate, requestId, placeToId, placeToScope, 
                                    placeFromId, placeFromScope, userId, contactAddress,
                                    contactName, contactPhone, contactEmail, description,
                                    numberOfSeats, weight, width, length, height, initialPrice,
                                    discountPrice, deliveryTimeMin, deliveryTimeMax, cargoTypeId,
                                    cargoTypeName, payTypeID, payTypeName, serviceID, 
                                    serviceName, placeFromName, placeToName, statusID, 
                                    statusName, billStatusColor, statusIsActive, statusIsTrace, 
                                    statusArticul, lastExecuteStatus, isHighPriority,
                                    loadingDateTime, lastInvoiceStatusID, clientName, prevStatusID,
                                    traceID, traceName, traceDate, traceAuthorId, traceDescription,
                                    fullPlaceFromName, fullPlaceToName, contactCompany, declaredValue,
                                    setStatusTime, isCache, codSumm,consolidationId, consolidationAgentId,
                                    lastInvoiceStatusArticul, requestAgentId, payTypeArticul, consolidationAgentName,
                                    acceptToStoreDate,projectName, isTransit, transitPlaceID, transitPlaceScope,
                                    transitPlaceName, frID, moscowStreetSSFID, moscowHouseSSFID, specialInstructions,
                                    podDate, senderName);
            // Each call returns a new Bill built only from the current row. Nothing is cached
            // between rows or between calls.
            return result;
        }

        /// <summary>
        /// Получить данные в виде коллекции объектов
        /// </summary>
        /// <param name="reader">Reader</param>
        /// <returns>Коллекция объектов</returns>
        public static List<Bill> GetCollectionFromReader(SqlDataReader reader)
        {
            // The list is created before the loop, so a reader with no rows gives an empty list
            // and never null. Every collection query below relies on this.
            List<Bill> result = new List<Bill>();
            // Each successful Read moves to the next row, and GetFromReader builds one Bill from
            // it. The loop ends when Read returns false. The reader is left open, and the calling
            // method closes it.
            while (reader.Read())
            {
                // Bills are added in the order the procedure returns rows, so any sorting done by
                // the procedure is kept in the list.
                result.Add(GetFromReader(reader));
            }
            return result;
        }

        /// <summary>
        /// Привязать FRID к заказу
        /// </summary>
        /// <param name="id"></param>
        /// <param name="frId"></param>
        public static void AddFRID(int id, int frId)
        {
            // Every call opens its own connection. The using blocks dispose the connection and the
            // command even when an exception leaves the method.
            using (SqlConnection connection = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            {
                // BillAddFRID receives only the bill id and the FRID value. Nothing is returned to
                // the caller.
                using (SqlCommand command = new SqlCommand("BillAddFRID", connection))
                {
                    // Open runs before the try block, so a failure to connect reaches the caller
                    // as the original exception type. Only errors from setting parameters or
                    // executing are caught and rewrapped below.
                    connection.Open();
                    try
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ID", id);
                        SqlFunctions.SetParam(command, "@FRID", frId);
                        // The affected row count is not checked, so an id that matches no bill
                        // produces no error from this method.
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Callers receive a System.Exception whose Message is the original text.
                        // The original exception type and its inner details are not carried, so
                        // catching SqlException around this call will not match execution errors.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Close in finally runs on success and on failure. The enclosing using
                        // then disposes the connection that is already closed.
                        connection.Close();
                    }
                }
            }
        }

        #region Работа с хранимыми процедурами
        /// <summary>
        /// Добавление
        /// </summary>
        /// <param name="idPub">Публичный идентификатор</param>
        /// <param name="requestId">Идентификатор заявки</param>
        /// <param name="placeToID">Куда (город или регион)</param>
        /// <param name="placeToScope">Тип зоны получателя</param>
        /// <param name="userId">Пользователь</param>
        /// <param name="contactAddress">Адрес отправки</param>
        /// <param name="contactName">ФИО получателя</param>
        /// <param name="contactPhone">Телефон для связи</param>
        /// <param name="contactEMail">E-Mail</param>
        /// <param name="description">Описание</param>
        /// <param name="numberOfSeats">Кол-во мест</param>
        /// <param name="width">Ширина</param>
        /// <param name="weight">Вес</param>
        /// <param name="height">Высота</param>
        /// <param name="length">Длинна</param>
        /// <param name="initialPrice">Исходная стоимость</param>
        /// <param name="discountPrice">Согласованная стоимость</param>
        /// <param name="deliveryTimeMin">Мин. время доставки</param>
        /// <param name="deliveryTimeMax">Мак. время доставки</param>
        /// <param name="cargoTypeID">Вид заказа (док)</param>
        /// <param name="payTypeID">Кто платит</param>
        /// <param name="serviceID">Вид услуги</param>
        /// <param name="statusID">Статус</param>
        /// <returns>ID предметной записи</returns>
        public static int Add(string idPub, int requestId, int? placeToID, RegionsBindingScope? placeToScope,
            int userID, string contactAddress, string contactName, string contactPhone, string contactEMail,
            string description, int? numberOfSeats, double? width, double? weight, double? height, double? length,
            double? initialPrice, double? discountPrice, int? deliveryTimeMin, int? deliveryTimeMax, int? cargoTypeID, int? payTypeID, 
            int? serviceID, int statusID, string contactCompany, double? declaredValue, bool? isCache, double? codSumm,
            string projectName, Guid? moscowStreetSSFID, Guid? moscowHouseSSFID, string specialInstructions)
        {
            
            // Only an exact empty string becomes null. A project name of "  " is sent unchanged,
            // unlike description, e-mail and phone below, which are trimmed before the emptiness
            // test.
            if (projectName == string.Empty)
                projectName = null;

            // result is overwritten from the procedure's return value on success. On failure an
            // exception leaves the method, so a returned 0 can only come from the procedure
            // itself.
            int result = 0;
            // Whitespace-only text becomes null. For example "   " is sent as null and null stays
            // null, but " abc " is sent as typed, because Trim is used only for the test and not
            // for the value sent.
            if (description != null)
            {
                if (description.Trim() == string.Empty)
                {
                    description = null;
                }
            }
            // The e-mail follows the same blank-to-null rule as description, so a form field
            // holding only spaces is stored as no value.
            if (contactEMail != null)
            {
                if (contactEMail.Trim() == string.Empty)
                {
                    contactEMail = null;
                }
            }
            // The phone follows the same rule. contactAddress, contactName, contactCompany and
            // specialInstructions get no such treatment and go to the procedure as passed.
            if (contactPhone != null)
            {
                if (contactPhone.Trim() == string.Empty)
                {
                    contactPhone = null;
                }
            }
            // A null destination scope is sent as a null string. Otherwise the enum is turned into
            // the same text form that GetFromReader later parses back with GetScope.
            string placeToScopeStr = null;
            if (placeToScope != null)
            {
                placeToScopeStr = RegionsBindingScopeManager.GetScopeString((RegionsBindingScope)placeToScope);
            }

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillAdd", connection))
                {
                    connection.Open();
                    try
                    {
                        // The parameter names set below must match BillAdd's declared parameters.
                        // SetParam is given only the name and the value.
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@IDPub", idPub);
                        SqlFunctions.SetParam(command, "@RequestId", requestId);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToID);
                        SqlFunctions.SetParam(command, "@PlaceToScope", placeToScopeStr);
                        SqlFunctions.SetParam(command, "@UserID", userID);
                        SqlFunctions.SetParam(command, "@ContactAddress", contactAddress);
                        SqlFunctions.SetParam(command, "@ContactName", contactName);
                        SqlFunctions.SetParam(command, "@ContactPhone", contactPhone);
                        SqlFunctions.SetParam(command, "@ContactEMail", contactEMail);
                        SqlFunctions.SetParam(command, "@Description", description);
                        SqlFunctions.SetParam(command, "@NumberOfSeats", numberOfSeats);
                        // The dimensions are sent in the order of Add's signature, which is width,
                        // weight, height, length. The Bill constructor uses weight, width, length,
                        // height. Callers that pass arguments by position must follow Add's order,
                        // because all four are double? and a swap still compiles.
                        SqlFunctions.SetParam(command, "@Width", width);
                        SqlFunctions.SetParam(command, "@Weight", weight);
                        SqlFunctions.SetParam(command, "@Height", height);
                        SqlFunctions.SetParam(command, "@Length", length);
                        SqlFunctions.SetParam(command, "@InitialPrice", initialPrice);
                        SqlFunctions.SetParam(command, "@DiscountPrice", discountPrice);
                        SqlFunctions.SetParam(command, "@DeliveryTimeMin", deliveryTimeMin);
                        SqlFunctions.SetParam(command, "@DeliveryTimeMax", deliveryTimeMax);
                        SqlFunctions.SetParam(command, "@CargoTypeID", cargoTypeID);
                        SqlFunctions.SetParam(command, "@PayTypeID", payTypeID);
                        SqlFunctions.SetParam(command, "@ServiceID", serviceID);
                        // statusID is the only status value Add takes, and it is not nullable, so
                        // every new bill is created with an explicit status.
                        SqlFunctions.SetParam(command, "@StatusID", statusID);
                        SqlFunctions.SetParam(command, "@ContactCompany", contactCompany);
                        SqlFunctions.SetParam(command, "@DeclaredValue", declaredValue);
                        SqlFunctions.SetParam(command, "@IsCache", isCache);
                        SqlFunctions.SetParam(command, "@CODSumm", codSumm);
                        SqlFunctions.SetParam(command, "@ProjectName", projectName);
                        SqlFunctions.SetParam(command, "@MoscowStreetSSFID", moscowStreetSSFID);
                        SqlFunctions.SetParam(command, "@MoscowHouseSSFID", moscowHouseSSFID);
                        SqlFunctions.SetParam(command, "@SpecialInstructions", specialInstructions);
                        // This return-value parameter is added after all inputs and marked
                        // ParameterDirection.ReturnValue, so it receives the integer from the
                        // procedure's RETURN statement. The XML doc describes that value as the id
                        // of the new record.
                        command.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                        command.Parameters["RETURN_VALUE"].Direction = ParameterDirection.ReturnValue;
                        command.ExecuteNonQuery();
                        // The value can only be read after ExecuteNonQuery has completed. The
                        // direct int cast assumes the procedure always executes a RETURN with an
                        // integer.
                        result = (int)command.Parameters["RETURN_VALUE"].Value;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Обновление автора заказа
        /// </summary>
        /// <param name="id">Идентификатор заказа</param>
        /// <param name="authorId">Идентификатор автора</param>
        public static void UpdAuthor(int id, int authorId, int updateUserId)
        {
            // Uses the same per-call connection pattern as AddFRID, with the bill id and the new
            // author sent to BillUpdAuthor.
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillUpdAuthor", connection))
                {
                    connection.Open();
                    try
                    {
                        // Only @ID and @UserID are sent. The value passed as authorId becomes
                        // @UserID.
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ID", id);
                        SqlFunctions.SetParam(command, "@UserID", authorId);
                        int count = command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // As in the other methods, the procedure's error reaches the caller only
                        // as the message of a new Exception.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Обновление
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <param name="placeToID">Куда (город или регион)</param>
        /// <param name="placeToScope">Тип зоны получателя</param>
        /// <param name="contactAddress">Адрес отправки</param>
        /// <param name="contactName">ФИО получателя</param>
        /// <param name="contactPhone">Телефон для связи</param>
        /// <param name="contactEMail">E-Mail</param>
        /// <param name="description">Описание</param>
        /// <param name="numberOfSeats">Кол-во мест</param>
        /// <param name="width">Ширина</param>
        /// <param name="weight">Вес</param>
        /// <param name="height">Высота</param>
        /// <param name="length">Длинна</param>
        /// <param name="initialPrice">Исходная стоимость</param>
        /// <param name="discountPrice">Согласованная стоимость</param>
        /// <param name="deliveryTimeMin">Мин. время доставки</param>
        /// <param name="deliveryTimeMax">Мак. время доставки</param>
        /// <param name="cargoTypeID">Вид заказа (док)</param>
        /// <param name="payTypeID">Кто платит</param>
        /// <param name="serviceID">Вид услуги</param>
        /// <param name="statusID">Статус</param>
        /// <param name="updateUserId">Кто обновляет</param>
        /// <param name="initFromConsolidationUpdateAction">Флаг: обновление по действию консолидации или сразу</param>
        /// <param name="prevStatusId">Предыдущий статус</param>
        /// <param name="traceId">Идентификатор последней трассы</param>
        /// <param name="traceDate">Время трассы</param>
        /// <param name="traceAuthorId">Автор трассы</param>
        /// <param name="traceDescription">Описание</param>
        public static void Upd(int id, int? placeToID, RegionsBindingScope? placeToScope, string contactAddress,
            string contactName, string contactPhone, string contactEMail, string description, int? numberOfSeats,
            double? width, double? weight, double? height, double? length, double? initialPrice, double? discountPrice,
            int? deliveryTimeMin, int? deliveryTimeMax, int? cargoTypeID, int? payTypeID, int? serviceID, int statusID,
            int updateUserId, bool initFromConsolidationUpdateAction, int? prevStatusID, int? traceID, DateTime? traceDate,
            int? traceAuthorId, string traceDescription, string contactCompany, double? declaredValue,DateTime? setStatusTime,
            bool? isCache, double? codSumm, string idPub, string projectName, bool? isTransit,
            Guid? moscowStreetSSFID, Guid? moscowHouseSSFID, string specialInstructions)
        {
            // The same exact-empty rule as in Add applies: "" becomes null, but whitespace is
            // kept.
            if (projectName == string.Empty)
                projectName = null;

            // The trace description is compared with "" and not trimmed. "" becomes null, null
            // stays null because null is not equal to "", and "  " is sent as "  ". A local copy
            // is used, so the parameter keeps its original value.
            string traceDescriptionLocal = null;
            if (traceDescription != string.Empty)
            {
                traceDescriptionLocal = traceDescription;
            }
            // Description, e-mail and phone use the same trim-then-null rule as Add, so a blank
            // field clears the stored value instead of saving spaces.
            if (description != null)
            {
                if (description.Trim() == string.Empty)
                {
                    description = null;
                }
            }
            if (contactEMail != null)
            {
                if (contactEMail.Trim() == string.Empty)
                {
                    contactEMail = null;
                }
            }
            if (contactPhone != null)
            {
                if (contactPhone.Trim() == string.Empty)
                {
                    contactPhone = null;
                }
            }
            // The scope is turned into text only when present. A null destination is sent with a
            // null scope string together with placeToID.
            string placeToScopeStr = null;
            if (placeToScope != null)
            {
                placeToScopeStr = RegionsBindingScopeManager.GetScopeString((RegionsBindingScope)placeToScope);
            }

            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillUpd", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // @ID selects the bill to update. Every other parameter below is sent on
                        // each call, so a caller changing one field must still pass the current
                        // values of the others.
                        SqlFunctions.SetParam(command, "@ID", id);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToID);
                        SqlFunctions.SetParam(command, "@PlaceToScope", placeToScopeStr);
                        SqlFunctions.SetParam(command, "@ContactAddress", contactAddress);
                        SqlFunctions.SetParam(command, "@ContactName", contactName);
                        SqlFunctions.SetParam(command, "@ContactPhone", contactPhone);
                        SqlFunctions.SetParam(command, "@ContactEMail", contactEMail);
                        SqlFunctions.SetParam(command, "@Description", description);
                        SqlFunctions.SetParam(command, "@NumberOfSeats", numberOfSeats);
                        SqlFunctions.SetParam(command, "@Width", width);
                        SqlFunctions.SetParam(command, "@Weight", weight);
                        SqlFunctions.SetParam(command, "@Height", height);
                        SqlFunctions.SetParam(command, "@Length", length);
                        SqlFunctions.SetParam(command, "@InitialPrice", initialPrice);
                        SqlFunctions.SetParam(command, "@DiscountPrice", discountPrice);
                        SqlFunctions.SetParam(command, "@DeliveryTimeMin", deliveryTimeMin);
                        SqlFunctions.SetParam(command, "@DeliveryTimeMax", deliveryTimeMax);
                        SqlFunctions.SetParam(command, "@CargoTypeID", cargoTypeID);
                        SqlFunctions.SetParam(command, "@PayTypeID", payTypeID);
                        SqlFunctions.SetParam(command, "@ServiceID", serviceID);
                        SqlFunctions.SetParam(command, "@StatusID", statusID);
                        // The previous status, the trace id, date, author and description are sent
                        // alongside the new status. The caller supplies them together as one
                        // status change.
                        SqlFunctions.SetParam(command, "@PrevStatusID", prevStatusID);
                        SqlFunctions.SetParam(command, "@TraceID", traceID);
                        SqlFunctions.SetParam(command, "@TraceDate", traceDate);
                        SqlFunctions.SetParam(command, "@TraceAuthorID", traceAuthorId);
                        // The normalized local copy is sent here, not the raw traceDescription
                        // parameter.
                        SqlFunctions.SetParam(command, "@TraceDescription", traceDescriptionLocal);
                        SqlFunctions.SetParam(command, "@ContactCompany", contactCompany);
                        SqlFunctions.SetParam(command, "@DeclaredValue", declaredValue);
                        SqlFunctions.SetParam(command, "@SetStatusTime", setStatusTime);
                        SqlFunctions.SetParam(command, "@IsCache", isCache);
                        SqlFunctions.SetParam(command, "@CODSumm", codSumm);
                        // Unlike Add, where the public id is set once, Upd also sends IDPub, so
                        // the public identifier can change through this method.
                        SqlFunctions.SetParam(command, "@IDPub", idPub);
                        SqlFunctions.SetParam(command, "@ProjectName", projectName);
                        // IsTransit can be set here but is not a parameter of Add, so a bill gets
                        // its transit flag only through an update.
                        SqlFunctions.SetParam(command, "@IsTransit", isTransit);
                        SqlFunctions.SetParam(command, "@MoscowStreetSSFID", moscowStreetSSFID);
                        SqlFunctions.SetParam(command, "@MoscowHouseSSFID", moscowHouseSSFID);
                        SqlFunctions.SetParam(command, "@SpecialInstructions", specialInstructions);
                        int count = command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Execution errors reach the caller as a plain Exception carrying only the
                        // message, the same as in Add.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Получить по ID
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <returns>Объект</returns>
        public static Bill GetByID(int id)
        {
            // Stays null when the procedure returns no rows, so callers must check for null before
            // using the result.
            Bill result = null;
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByID", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ID", id);
                        // The reader is not in a using block. It is closed explicitly after the
                        // loop, and the connection is closed in finally even if building the Bill
                        // throws.
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            // Every row is read and each one replaces the previous result, so if
                            // the procedure returned more than one row, the last one is kept.
                            while (reader.Read())
                            {
                                result = GetFromReader(reader);
                            }
                        }
                        // Closing the reader before the finally block frees the connection so it
                        // can be closed there.
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по публичному идентификатору
        /// </summary>
        /// <param name="idPub">Идентификатор</param>
        /// <returns>Объект</returns>
        public static Bill GetByIDPub(string idPub)
        {
            // null is returned when no bill has this public id. The lookup matches GetByID and
            // differs only in the procedure and the @IDPub parameter.
            Bill result = null;
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByIDPub", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@IDPub", idPub);
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            // As in GetByID, if several rows came back, the last one wins.
                            while (reader.Read())
                            {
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
                        connection.Close();
                    }
                }
            }
            return result;
        }

        #region Выборки из базы
        /// <summary>
        /// Получить по идентификатору заявки
        /// </summary>
        /// <param name="requestId">Идентификатор заявки</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByRequestID(int requestId)
        {
            // The list is replaced by GetCollectionFromReader's result, so the initial empty list
            // only matters if that line is not reached. An exception would leave the method before
            // the return anyway.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByRequestID", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@RequestID", requestId);
                        SqlDataReader reader = command.ExecuteReader();
                        // All bills for the request are built, in the order BillGetByRequestID
                        // returns them.
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sends status, place and region, client, creation-date and agent filters to
        /// BillGetByMassOperationSetBillsToMoscowAgent and returns the bills it selects. The method
        /// only reads; it changes no rows itself.
        /// </summary>
        public static List<Bill> GetByMassOperationSetBillsToMoscowAgent(int statusFromID,
                                                                         int statusInID,
                                                                         int placeMskID,
                                                                         RegionsBindingScope placeMskScope,
                                                                         int placeMskRegionID,
                                                                         RegionsBindingScope placeMskRegionScope,
                                                                         int? requestClientID,
                                                                         DateTime createDateFrom,
                                                                         DateTime createDateTo,
                                                                         int agentToID)
        {
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByMassOperationSetBillsToMoscowAgent", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@StatusFromID", statusFromID);
                        SqlFunctions.SetParam(command, "@StatusInID", statusInID);
                        SqlFunctions.SetParam(command, "@PlaceMskID", placeMskID);
                        // Both scopes are non-nullable enums, so GetScopeString is always called
                        // and the procedure always gets a scope string for the place and for its
                        // region.
                        SqlFunctions.SetParam(command, "@PlaceMskScope", RegionsBindingScopeManager.GetScopeString(placeMskScope));
                        SqlFunctions.SetParam(command, "@PlaceMskRegionID", placeMskRegionID);
                        SqlFunctions.SetParam(command, "@PlaceMskRegionScope", RegionsBindingScopeManager.GetScopeString(placeMskRegionScope));
                        // requestClientID is the only optional filter. A null value is handed to
                        // SetParam as is.
                        SqlFunctions.SetParam(command, "@RequestClientID", requestClientID);
                        // The creation date bounds are sent as given, with no normalization to
                        // whole days here.
                        SqlFunctions.SetParam(command, "@CreateDateFrom", createDateFrom);
                        SqlFunctions.SetParam(command, "@CreateDateTo", createDateTo);
                        SqlFunctions.SetParam(command, "@AgentToID", agentToID);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по идентификатору акта
        /// </summary>
        /// <param name="invoiceId">Идентификатор акта</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByInvoiceID(int invoiceId)
        {
            // Returns the bills that BillGetByInvoiceID links to the given invoice id. An unknown
            // id gives an empty list, not null.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByInvoiceID", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@InvoiceID", invoiceId);
                        SqlDataReader reader = command.ExecuteReader();
                        // Rows are turned into Bills one by one before the reader is closed, so
                        // the whole result is in memory when the connection closes.
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить заказы, ожидающие формирования клиентских актов
        /// </summary>
        /// <param name="contragentId">Идентификатор контрагента</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetAvaliableToInvoice(int contragentId)
        {
            // Only the contragent id is sent. Which bills count as available is decided entirely
            // by BillGetAvaliableToInvoice.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetAvaliableToInvoice", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // The C# name contragentId is sent as @ContragentID, and the procedure
                        // declares the parameter under that name.
                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);

                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить заказы, ожидающие формирования агентских расчётов
        /// </summary>
        /// <param name="agentId">Идентификатор агента</param>
        /// <param name="from">Период: начало</param>
        /// <param name="to">Период: конец</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetAvaliableToAgentInvoice(int agentId, DateTime from, DateTime to)
        {
            // Same pattern with an agent and a period. The procedure receives the period bounds as
            // @DateFrom and @DateTo.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetAvaliableToAgentInvoice", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@AgentID", agentId);
                        // from and to are sent as given. Whether the bounds are inclusive depends
                        // on the procedure.
                        SqlFunctions.SetParam(command, "@DateFrom", from);
                        SqlFunctions.SetParam(command, "@DateTo", to);

                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }




        /// <summary>
        /// Получить по идентификатору статуса
        /// </summary>
        /// <param name="statusId">Идентификатор статуса</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByStatusID(int statusId)
        {
            // A single status id is sent. For several statuses at once, GetByStatuses takes a
            // delimited string instead.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByStatusID", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@StatusID", statusId);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по интервалу создания
        /// </summary>
        /// <param name="dateFrom">Интервал: начало</param>
        /// <param name="dateTo">Интервал: конец</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByCreateDateInterval(DateTime dateFrom, DateTime dateTo)
        {
            // The creation interval is sent as two DateTime parameters and returns all matching
            // bills.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByCreateDateInterval", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // dateFrom and dateTo are sent unchanged, so time-of-day parts count if
                        // the procedure compares full timestamps.
                        SqlFunctions.SetParam(command, "@DateFrom", dateFrom);
                        SqlFunctions.SetParam(command, "@DateTo", dateTo);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Незавершенные заказы
        /// </summary>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetUncompleteBills()
        {
            // Sends no parameters at all. Which bills count as incomplete is decided entirely by
            // BillGetUncompleteBills.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetUncompleteBills", connection))
                {
                    connection.Open();
                    try
                    {
                        // With no parameters to set, the command runs as soon as its type is set
                        // to StoredProcedure.
                        command.CommandType = CommandType.StoredProcedure;
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Незавершенные заказы: по пользователю
        /// </summary>
        /// <param name="userId">Фильтр: идентификатор пользователя</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByUserID(int userId)
        {
            // The user id is the only filter. The XML summary describes the result as incomplete
            // bills, but which rows come back is up to BillGetByUserID.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByUserID", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@UserID", userId);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Незавершенные заказы: по пользователю\статусу
        /// </summary>
        /// <param name="userId">Фильтр: идентификатор пользователя</param>
        /// <param name="statusId">Фильтр: идентификатор статуса</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByUserIDAndStatus(int userId, int statusId)
        {
            // Sends user and status together, narrowing GetByUserID to one status.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByUserIDAndStatus", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@UserID", userId);
                        SqlFunctions.SetParam(command, "@StatusID", statusId);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по идентификатору групповой схемы
        /// </summary>
        /// <param name="consolidationId">Идентификатор групповой схемы</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByConsolidationID(int consolidationId)
        {
            // Returns the bills that BillGetByConsolidationID links to the consolidation. The same
            // id appears as ConsolidationID in each Bill read back.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByConsolidationID", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ConsolidationID", consolidationId);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по месту отправления\статусу
        /// </summary>
        /// <param name="placeFromID">Фильтр: идентификатор места отправления</param>
        /// <param name="placeFromScope">Фильтр: Тип зоны отпраителя (Город или регион)</param>
        /// <param name="statusId">Фильтр: идентификатор статуса</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceFromAndStatus(int placeFromID, RegionsBindingScope placeFromScope, int statusId)
        {
            // The scope is turned into text before any connection is created, so a failure in
            // GetScopeString surfaces before the database is touched.
            string placeFromScopeStr = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceFromAndStatus", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // The order in which the parameters are added differs from the method's
                        // argument order, which is harmless because they are matched by name.
                        SqlFunctions.SetParam(command, "@StatusID", statusId);
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromID);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", placeFromScopeStr);
                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по месту отправления
        /// </summary>
        /// <param name="placeFromID">Фильтр: идентификатор места отправления</param>
        /// <param name="placeFromScope">Фильтр: Тип зоны отпраителя (Город или регион)</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceFrom(int placeFromID, RegionsBindingScope placeFromScope)
        {
            // Same as GetByPlaceFromAndStatus, but without a status filter.
            string placeFromScopeStr = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceFrom", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromID);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", placeFromScopeStr);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Незавершенные заказы по месту отправления
        /// </summary>
        /// <param name="placeID">Идентификатор места</param>
        /// <param name="placeScope">Тип зоны отпраителя (Город или регион)</param>
        /// <param name="from">Интервал актуальности</param>
        /// <param name="to">Интервал актуальности</param>
        /// <param name="userAgentsIDs">Агенты пользователя</param>
        /// <param name="currentUserId">Текущий пользватель</param>
        /// <param name="searchStr">Строка поиска</param>
        /// <param name="rowNumberStart">Нижняя граница записи</param>
        /// <param name="rowNumberEnd">Верхняя граница записи</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetUncompleteBillsByPlaceFrom(int placeID, RegionsBindingScope placeScope, DateTime from, DateTime to, List<int> userAgentsIDs, int currentUserId, string searchStr, int? rowNumberStart, int? rowNumberEnd)
        {
            // Builds a semicolon-separated list of agent ids. For example [3, 7, 12] becomes
            // "3;7;12" after the trailing separator is removed below.
            string userAgentsIDsStr = string.Empty;
            // userAgentsIDs must not be null, because foreach over a null list throws
            // NullReferenceException before any query runs.
            foreach (int id in userAgentsIDs)
            {
                // Each id is followed by ";", so the string always ends with one separator while
                // the list is non-empty.
                userAgentsIDsStr += id.ToString() + ";";
            }
            if (userAgentsIDsStr.Length > 0)
            {
                // Drops only the final ";". For example "3;7;12;" becomes "3;7;12", and a single
                // id "5;" becomes "5".
                userAgentsIDsStr = userAgentsIDsStr.Substring(0, userAgentsIDsStr.Length - 1);
            }
            else
            {
                // An empty agent list is sent as null rather than as an empty string, so the
                // procedure can tell "no agents given" apart from a list.
                userAgentsIDsStr = null;
            }

            // The origin place and its scope are passed as @PlaceID and @PlaceScope, the generic
            // names, not the PlaceFrom names used by GetByPlaceFrom.
            string placeScopeStr = RegionsBindingScopeManager.GetScopeString(placeScope);
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetUncompleteBillsByPlaceFrom", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@PlaceID", placeID);
                        SqlFunctions.SetParam(command, "@PlaceScope", placeScopeStr);
                        SqlFunctions.SetParam(command, "@DateFrom", from);
                        SqlFunctions.SetParam(command, "@DateTo", to);
                        // The current user goes out as @UserID, next to the agent list built
                        // above.
                        SqlFunctions.SetParam(command, "@UserID", currentUserId);
                        SqlFunctions.SetParam(command, "@UserAgentsIDsStr", userAgentsIDsStr);
                        // The search text is sent as passed. Unlike the agent list, an empty
                        // string is not turned into null here.
                        SqlFunctions.SetParam(command, "@SearchStr", searchStr);
                        // Both row bounds are nullable. Together they let the procedure return one
                        // page of rows, for example rows 1 to 50, and null leaves the range up to
                        // the procedure.
                        SqlFunctions.SetParam(command, "@RowNumberStart", rowNumberStart);
                        SqlFunctions.SetParam(command, "@RowNumberEnd", rowNumberEnd);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по месту отправления\получения\статусам
        /// </summary>
        /// <param name="placeId">Фильтр: идентификатор места отправления</param>
        /// <param name="placeScope">Фильтр: Тип зоны отпраителя (Город или регион)</param>
        /// <param name="statusesStr">Фильтр: коллекция статусов разделенная точкой с запятой</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceFromAndPlaceToAndStatusIDs(int placeId, RegionsBindingScope placeScope, string statusesStr)
        {
            #region Проверка входных данных
            // Despite the method name, only one place is sent, through @PlaceID and @PlaceScope,
            // and no destination place is passed.
            string placeScopeStr = RegionsBindingScopeManager.GetScopeString(placeScope);
            #endregion
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceFromAndPlaceToAndStatusIDs", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // statusesStr is sent as the caller built it. The XML doc describes it as
                        // status ids separated by semicolons, and no joining or checking happens
                        // here.
                        SqlFunctions.SetParam(command, "@StatusIDs", statusesStr);
                        SqlFunctions.SetParam(command, "@PlaceID", placeId);
                        SqlFunctions.SetParam(command, "@PlaceScope", placeScopeStr);
                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по месту отправления\получения\статусу
        /// </summary>
        /// <param name="placeFromID">Фильтр: идентификатор места отправления</param>
        /// <param name="placeFromScope">Фильтр: Тип зоны отпраителя (Город или регион) </param>
        /// <param name="placeToID">Фильтр: идентификатор места получения</param>
        /// <param name="placeToScope">Фильтр: Тип зоны получателя (Город или регион)</param>
        /// <param name="statusId">Фильтр: идентификатор статуса</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceFromAndPlaceToAndStatus(int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, int statusId)
        {
            #region Проверка входных данных
            // Both scopes are non-nullable, so both strings are always produced before the
            // connection opens.
            string placeFromScopeStr = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string placeToScopeStr = RegionsBindingScopeManager.GetScopeString(placeToScope);
            #endregion
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceFromAndPlaceToAndStatus", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // One status plus both places with their scopes. All five values are
                        // required by the signature.
                        SqlFunctions.SetParam(command, "@StatusID", statusId);
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromID);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", placeFromScopeStr);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToID);
                        SqlFunctions.SetParam(command, "@PlaceToScope", placeToScopeStr);
                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по месту отправления\получения
        /// </summary>
        /// <param name="placeFromID">Фильтр: идентификатор места отправления</param>
        /// <param name="placeFromScope">Фильтр: Тип зоны получателя (Город или регион)</param>
        /// <param name="placeToID">Фильтр: идентификатор места получения</param>
        /// <param name="placeToScope">Фильтр: Тип зоны получателя (Город или регион)</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceFromAndPlaceTo(int placeFromID, RegionsBindingScope placeFromScope,
                                                                      int placeToID, RegionsBindingScope placeToScope)
        {
            #region Проверка входных данных
            // Same as GetByPlaceFromAndPlaceToAndStatus but without the status filter.
            string placeFromScopeStr = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string placeToScopeStr = RegionsBindingScopeManager.GetScopeString(placeToScope);
            #endregion
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceFromAndPlaceTo", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // Origin and destination are sent under their own parameter names, unlike
                        // the journal and StatusIDs methods, which use a single @PlaceID.
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromID);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", placeFromScopeStr);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToID);
                        SqlFunctions.SetParam(command, "@PlaceToScope", placeToScopeStr);
                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить Заказы по месту отправления\получения. Для Журнала заказов
        /// </summary>
        /// <param name="placeFromID">Фильтр: идентификатор места отправления</param>
        /// <param name="placeFromScope">Фильтр: Тип зоны получателя (Город или регион)</param>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceFromAndPlaceTo_BillJournal_New(int placeFromID, RegionsBindingScope placeFromScope, int userId, DateTime dateFrom, DateTime dateTo, string dateScope, int? rowNumberStart, int? rowNumberEnd, string avaliableStatusIDsStr, string searchStr, string userAgentsIDsStr)
        {
            #region Проверка входных данных
            // Despite the name, only the origin place is sent, as @PlaceID and @PlaceScope. No
            // destination is passed.
            string placeFromScopeStr = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            #endregion
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceFromAndPlaceTo_BillJournal_New", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // placeFromID goes out as @PlaceID, the same generic name used by
                        // GetUncompleteBillsByPlaceFrom.
                        SqlFunctions.SetParam(command, "@PlaceID", placeFromID);
                        SqlFunctions.SetParam(command, "@PlaceScope", placeFromScopeStr);
                        SqlFunctions.SetParam(command, "@UserID", userId);
                        SqlFunctions.SetParam(command, "@DateFrom", dateFrom);
                        SqlFunctions.SetParam(command, "@DateTo", dateTo);
                        // dateScope is a free string sent as passed. Its meaning and allowed
                        // values are defined by the procedure.
                        SqlFunctions.SetParam(command, "@DateScope", dateScope);
                        // The nullable row bounds page the journal the same way as in
                        // GetUncompleteBillsByPlaceFrom.
                        SqlFunctions.SetParam(command, "@RowNumberStart", rowNumberStart);
                        SqlFunctions.SetParam(command, "@RowNumberEnd", rowNumberEnd);
                        // Unlike GetUncompleteBillsByPlaceFrom, this method takes the status and
                        // agent lists already joined into strings, so the caller must produce the
                        // semicolon-separated form.
                        SqlFunctions.SetParam(command, "@AvaliableStatusIDsStr", avaliableStatusIDsStr);
                        SqlFunctions.SetParam(command, "@SearchStr", searchStr);
                        // The agent id string is sent as given. An empty string is not turned into
                        // null here, unlike GetUncompleteBillsByPlaceFrom, where an empty agent
                        // list is sent as null.
                        SqlFunctions.SetParam(command, "@UserAgentsIDsStr", userAgentsIDsStr);
                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить Заказы по месту отправления\получения. Для Журнала заказов
        /// </summary>
        /// <param name="placeFromID">Фильтр: идентификатор места отправления</param>
        /// <param name="placeFromScope">Фильтр: Тип зоны получателя (Город или регион)</param>
        /// <param name="placeToID">Фильтр: идентификатор места получения</param>
        /// <param name="placeToScope">Фильтр: Тип зоны получателя (Город или регион)</param>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceFromAndPlaceTo_BillJournal(int placeFromID, RegionsBindingScope placeFromScope,
                                                                      int placeToID, RegionsBindingScope placeToScope, int userId)
        {
            #region Проверка входных данных
            // Same pair of scope conversions as GetByPlaceFromAndPlaceTo, and the user id is added
            // below.
            string placeFromScopeStr = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string placeToScopeStr = RegionsBindingScopeManager.GetScopeString(placeToScope);
            #endregion
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceFromAndPlaceTo_BillJournal", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromID);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", placeFromScopeStr);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToID);
                        SqlFunctions.SetParam(command, "@PlaceToScope", placeToScopeStr);
                        // The user id is the only difference from GetByPlaceFromAndPlaceTo,
                        // letting the procedure limit the journal to what that user may see.
                        SqlFunctions.SetParam(command, "@UserID", userId);
                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по месту назначения
        /// </summary>
        /// <param name="placeToID">Фильтр: идентификатор места получения</param>
        /// <param name="placeToScope">Фильтр: тип зоны получателя (Город или регион)</param>
        /// <param name="avaliableStatusIDsStr">Id доступных статусов через ;</param>
        /// <param name="userAgentsIDsStr">Id доступных агентов через ;</param>
        /// <param name="userId">Пользователь</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceToAndStatusIDs(int placeToID, RegionsBindingScope placeToScope, string avaliableStatusIDsStr, string userAgentsIDsStr, int userId)
        {
            // The destination place is sent as @PlaceID and @PlaceScope, the generic names, even
            // though the arguments are called placeToID and placeToScope.
            string placeToScopeStr = RegionsBindingScopeManager.GetScopeString(placeToScope);
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceToAndStatusIDs", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // Both ID lists arrive pre-joined, with ids separated by ";" according to
                        // the XML doc, and are passed through unchanged.
                        SqlFunctions.SetParam(command, "@StatusIDs", avaliableStatusIDsStr);
                        SqlFunctions.SetParam(command, "@PlaceID", placeToID);
                        SqlFunctions.SetParam(command, "@PlaceScope", placeToScopeStr);
                        // The parameter name is spelled @UserId here and @UserID elsewhere in this
                        // class.
                        SqlFunctions.SetParam(command, "@UserAgentsIDsStr", userAgentsIDsStr);
                        SqlFunctions.SetParam(command, "@UserId", userId);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по месту назначения\статусу
        /// </summary>
        /// <param name="placeToID">Фильтр: идентификатор места получения</param>
        /// <param name="placeToScope">Фильтр: тип зоны получателя (Город или регион)</param>
        /// <param name="statusId">Фильтр: идентификатор статуса</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceToAndStatus(int placeToID, RegionsBindingScope placeToScope, int statusId)
        {
            // One destination place with its scope plus one status id. The scope is turned into
            // text before connecting.
            string placeToScopeStr = RegionsBindingScopeManager.GetScopeString(placeToScope);
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceToAndStatus", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@StatusID", statusId);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToID);
                        SqlFunctions.SetParam(command, "@PlaceToScope", placeToScopeStr);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по месту назначения
        /// </summary>
        /// <param name="placeToID">Фильтр: идентификатор места получения</param>
        /// <param name="placeToScope">Фильтр: тип зоны получателя (Город или регион)</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByPlaceTo(int placeToID, RegionsBindingScope placeToScope)
        {
            // Same as GetByPlaceToAndStatus without the status filter.
            string placeToScopeStr = RegionsBindingScopeManager.GetScopeString(placeToScope);
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByPlaceTo", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToID);
                        SqlFunctions.SetParam(command, "@PlaceToScope", placeToScopeStr);
                        SqlDataReader reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по коллекциям идентификаторов контрагентов и статусов
        /// </summary>
        /// <param name="contragents">Контрагенты</param>
        /// <param name="statuses">Статусы</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByContragentsAndStatuses(string contragents, string statuses)
        {
            // Both arguments are pre-built id lists in string form, passed through without parsing
            // or checks.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByContragentsAndStatuses", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // The contragent and status lists are sent as @Contragents and @Statuses.
                        // An empty string reaches the procedure as an empty string.
                        SqlFunctions.SetParam(command, "@Contragents", contragents);
                        SqlFunctions.SetParam(command, "@Statuses", statuses);

                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по коллекции идентификаторов статусов
        /// </summary>
        /// <param name="statuses">Статусы</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByStatuses(string statuses)
        {
            // Same as GetByContragentsAndStatuses but with the status list only.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByStatuses", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@Statuses", statuses);

                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Получить по идентификатору заявки и коллекции идентификаторов статусов
        /// </summary>
        /// <param name="requestId">Идентификатор заявки</param>
        /// <param name="statuses">Статусы</param>
        /// <returns>Коллекция записей</returns>
        public static List<Bill> GetByRequestIDAndStatuses(int requestId, string statuses)
        {
            // One request id plus a status list string, which narrows GetByRequestID to the given
            // statuses.
            List<Bill> result = new List<Bill>();
            using (SqlConnection connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("BillGetByRequestIDAndStatuses", connection))
                {
                    connection.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // The request id is an int and the statuses a string, so the procedure
                        // receives a typed id and text it splits itself.
                        SqlFunctions.SetParam(command, "@RequestID", requestId);
                        SqlFunctions.SetParam(command, "@Statuses", statuses);

                        SqlDataReader reader = command.ExecuteReader();

                        result = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            // Returns the filled list. As in the other collection queries, no rows give an empty
            // list and never null.
            return result;
        }

        #endregion
        #endregion
        #endregion
    }
}
