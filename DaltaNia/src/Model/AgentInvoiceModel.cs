using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    /// <summary>
    /// Модуль для работы с сущностями АГЕНТСКИХ счетов для агентов-отделений (НЕ отправителей/получателей)
    /// </summary>
    public class AgentInvoiceModel
    {

               #region Tariffs

        /// <summary>
        /// Добавляет тариф
        /// </summary>
        /// <param name="contragentId">ID контрагента</param>
        /// <param name="name">Имя тарифа</param>
        /// <param name="priceBase">Стоимость базового диапазона</param>
        /// <param name="priceOneKilo">Доплата за второй (неполный) килограмм</param>
        /// <param name="priceNextKilo">Доплата за килограмм свыше 2-го</param>
        /// <param name="deliveryTimeMin">Срок доставки мин, дней</param>
        /// <param name="deliveryTimeMax">Срок доставки макс, дней</param>
        /// <param name="placeId">ID места</param>
        /// <param name="placeScope">Область места — страна, регион или город</param>
        /// <param name="isDelivery">Это тариф на доставку или приём</param>
        public static int TariffAdd(int contragentId, string name, double priceBase, double priceOneKilo, double priceNextKilo, int? deliveryTimeMin, int? deliveryTimeMax, int placeId, RegionsBindingScope placeScope, bool isDelivery)
        {
            // Thin pass-through to the tariff manager; this layer adds no validation and writes no
            // history for tariff changes.
            return AgentTariffManager.Add(contragentId, name, priceBase, priceOneKilo, priceNextKilo, deliveryTimeMin, deliveryTimeMax, placeId, placeScope, isDelivery);
        }

        /// <summary>
        /// Редактирует тариф
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">Имя тарифа</param>
        /// <param name="priceBase">Стоимость базового диапазона</param>
        /// <param name="priceOneKilo">Доплата за второй (неполный) килограмм</param>
        /// <param name="priceNextKilo">Доплата за килограмм свыше 2-го</param>
        /// <param name="deliveryTimeMin">Срок доставки мин, дней</param>
        /// <param name="deliveryTimeMax">Срок доставки макс, дней</param>
        /// <param name="placeId">ID места</param>
        /// <param name="placeScope">Область места — страна, регион или город</param>
        /// <param name="isDelivery">Это тариф на доставку или приём</param>
        public static void TariffUpd(int id, string name, double priceBase, double priceOneKilo, double priceNextKilo, int? deliveryTimeMin, int? deliveryTimeMax, int placeId, RegionsBindingScope placeScope, bool isDelivery)
        {
            // Every field is overwritten, so callers must pass the current values for anything
            // they do not mean to change.
            AgentTariffManager.Upd(id, name, priceBase, priceOneKilo, priceNextKilo, deliveryTimeMin, deliveryTimeMax, placeId, placeScope, isDelivery);
        }

        /// <summary>
        /// Удаляет тариф
        /// </summary>
        /// <param name="id">ID</param>
        public static void TariffDel(int id)
        {
            AgentTariffManager.Del(id);
        }

        /// <summary>
        /// Возвращает тариф по ID
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>Тариф</returns>
        public static AgentTariff TariffGetByID(int id)
        {
            return AgentTariffManager.GetByID(id);
        }

        /// <summary>
        /// Возвращает список тарифов по ID контрагента
        /// </summary>
        /// <param name="contragentId">ID контрагента</param>
        /// <returns>Список тарифов</returns>
        public static List<AgentTariff> TariffGetByContragentID(int contragentId)
        {
            return AgentTariffManager.GetByContragentID(contragentId);
        }

        /// <summary>
        /// Возвращает список всех тарифов в БД
        /// </summary>
        /// <returns>Список всех тарифов в БД</returns>
        public static List<AgentTariff> TariffGetAll()
        {
            return AgentTariffManager.GetAll();
        }

        /// <summary>
        /// Добавить связь тариф-тип услуги
        /// </summary>
        /// <param name="tariffId">ID тарифа</param>
        /// <param name="serviceId">ID типа услуги (Доставка, страхование, хранение-упаковка)</param>
        /// <returns>ID новой связи</returns>
        public static int ServiceBindingAdd(int tariffId, int serviceId)
        {
            return AgentTariffServiceBindingManager.Add(tariffId, serviceId);
        }

        /// <summary>
        /// Удалить связь тариф-тип услуги
        /// </summary>
        /// <param name="id">ID связки</param>
        public static void ServiceBindingDel(int id)
        {
            AgentTariffServiceBindingManager.Del(id);
        }

        /// <summary>
        /// Получить связь тариф-тип услуги по ID
        /// </summary>
        /// <param name="id">ID связки</param>
        /// <returns>Связка тариф-тип услуги</returns>
        public static AgentTariffServiceBinding ServiceBindingGetByID(int id)
        {
            return AgentTariffServiceBindingManager.GetByID(id);
        }

        /// <summary>
        /// Получить список связок тариф-тип услуги по ID тарифа
        /// </summary>
        /// <param name="tariffId">ID тарифа</param>
        /// <returns>Список связок тариф-тип услуги</returns>
        public static List<AgentTariffServiceBinding> ServiceBindingGetByTariffID(int tariffId)
        {
            return AgentTariffServiceBindingManager.GetByTariffID(tariffId);
        }

        /// <summary>
        /// Добавить связь тариф-тип коробки
        /// </summary>
        /// <param name="tariffId">ID тарифа</param>
        /// <param name="cargoTypeId">ID типа коробки</param>
        /// <returns>ID новой связи</returns>
        public static int CargoTypeBindingAdd(int tariffId, int cargoTypeId)
        {
            return AgentTariffCargoTypeBindingManager.Add(tariffId, cargoTypeId);
        }

        /// <summary>
        /// Удалить связь тариф-тип коробки
        /// </summary>
        /// <param name="id">ID связки</param>
        public static void CargoTypeDel(int id)
        {
            AgentTariffCargoTypeBindingManager.Del(id);
        }

        /// <summary>
        /// Получить связь тариф-тип коробки по ID
        /// </summary>
        /// <param name="id">ID связки</param>
        /// <returns>Связка тариф-тип коробки</returns>
        public static AgentTariffCargoTypeBinding CargoTypeGetByID(int id)
        {
            return AgentTariffCargoTypeBindingManager.GetByID(id);
        }

        /// <summary>
        /// Получить список связок тариф-тип коробки по ID тарифа
        /// </summary>
        /// <param name="tariffId">ID тарифа</param>
        /// <returns>Список связок тариф-тип коробки</returns>
        public static List<AgentTariffCargoTypeBinding> CargoTypeGetByTariffID(int tariffId)
        {
            return AgentTariffCargoTypeBindingManager.GetByTariffID(tariffId);
        }


        #endregion


        #region БилИнАгентИнвоис

        /// <summary>
        /// Получить список накладных по ID счета
        /// </summary>
        /// <param name="agentInvoiceID">ID счета</param>
        /// <returns>Список накладных, в данном счете</returns>
        public static List<BillInAgentInvoice> BillInAgentInvoiceGetByAgentInvoiceID(int agentInvoiceID)
        {
            return BillInAgentInvoiceManager.GetByAgentInvoiceID(agentInvoiceID);
        }

        /// <summary>
        /// Получить счета, в которых выставлена накладная
        /// </summary>
        /// <param name="billID">ID накладной</param>
        /// <returns>Список счетов</returns>
        public static List<BillInAgentInvoice> BillInAgentInvoiceGetByBillID(int billID)
        {
            return BillInAgentInvoiceManager.GetByBillID(billID);
        }

        /// <summary>
        /// Возвращает информацию о накладной в счете по ID
        /// </summary>
        /// <param name="id">ID накладной в счете</param>
        /// <returns>информацию о накладной в счете</returns>
        public static BillInAgentInvoice BillInAgentInvoiceGetByID(int id)
        {
            return BillInAgentInvoiceManager.GetByID(id);
        }

        /// <summary>
        /// Удалить информацию о накладной в счете по ID
        /// </summary>
        /// <param name="id">ID накладной в счете</param>
        /// <param name="authorId">ID автора изменений (для истории удаления)</param>
         public static void BillInAgentInvoiceDel(int id, int authorId)
        {


            // The row is read before deletion because the history text needs its invoice ID and
            // bill ID, which are gone once the row is deleted.
            BillInAgentInvoice pObj = BillInAgentInvoiceGetByID(id);


            BillInAgentInvoiceManager.Del(id);

            // The entry is filed under the invoice, not the bill, so it shows in the invoice
            // history; the bill ID goes in as the reference text.
            HistoryManager.Add(pObj.AgentInvoiceID, HistoryScope.AgentInvoice, "Удалена накладная № " + pObj.BillID.ToString()+" в счет агенту №" +pObj.AgentInvoiceID, authorId, pObj.BillID.ToString(),
                    false);

        }

        /// <summary>
        /// Добавить информацию о накладной в счете
        /// </summary>
        /// <param name="agentInvoiceID">ID счета</param>
        /// <param name="billID">ID накладной</param>
        /// <param name="authorId">ID автора изменений (для истории добавления)</param>
         public static void BillInAgentInvoiceAdd(int agentInvoiceID, int billID, int authorId)
        {

            // The link row is written first, and the history entry only after the add returns
            // without throwing.
            BillInAgentInvoiceManager.Add(agentInvoiceID, billID );

            HistoryManager.Add(agentInvoiceID, HistoryScope.AgentInvoice, "Добавлена накладная № " + billID.ToString() + " в счет агенту №" + agentInvoiceID, authorId, billID.ToString(), false);

        }

        /// <summary>
        /// Обновить информацию о накладной в счете
        /// </summary>
        /// <param name="id">ID накладной в счете</param>
        /// <param name="price">Стоимость, которую зафиксировали для этой накладной, если null - то цену не меняли</param>
        /// <param name="authorId">ID автора изменений (для истории обновления)</param>

        public static void BillInAgentInvoiceUpd(int id, double? price, int authorId)
        {

            // Read before the update so the history entry can name the invoice and bill, which the
            // update does not return.
            BillInAgentInvoice pObj = BillInAgentInvoiceGetByID(id);


            // A null price clears the locked price; UnfixTariff relies on this to reset every row.
            BillInAgentInvoiceManager.Upd(id, price);


            // When price is null, the concatenation prints nothing for the sum, so an unfix leaves
            // an entry ending in "Сумма  руб.".
            HistoryManager.Add(pObj.AgentInvoiceID, HistoryScope.AgentInvoice, "Зафиксирована стоимость накладной № " + pObj.BillID.ToString() + " в счете агенту №" + pObj.AgentInvoiceID + ". Сумма " + price + " руб.", authorId, pObj.BillID.ToString(),
             false);


        }

        #endregion


        #region РеквестИнАгентИнвоис

        /// <summary>
        /// Получить список заявок по ID счета
        /// </summary>
        /// <param name="agentInvoiceID">ID счета</param>
        /// <returns>Список заявок, в данном счете</returns>
        public static List<RequestInAgentInvoice> RequestInAgentInvoiceGetByAgentInvoiceID(int agentInvoiceID)
        {
            return RequestInAgentInvoiceManager.GetByAgentInvoiceID(agentInvoiceID);
        }

        /// <summary>
        /// Получить счета, в которых выставлена заявка
        /// </summary>
        /// <param name="requestID">ID заявки</param>
        /// <returns>Список счетов</returns>
        public static List<RequestInAgentInvoice> RequestInAgentInvoiceGetByRequestID(int requestID)
        {
            return RequestInAgentInvoiceManager.GetByRequestID(requestID);
        }

        /// <summary>
        /// Возвращает информацию о заявках в счетах по ID
        /// </summary>
        /// <param name="id">ID заявки в счете</param>
        /// <returns>информацию о заявках в счетах</returns>
        public static RequestInAgentInvoice RequestInAgentInvoiceGetByID(int id)
        {
            return RequestInAgentInvoiceManager.GetByID(id);
        }

        /// <summary>
        /// Удалить информацию о заявках в счетах по ID
        /// </summary>
        /// <param name="id">ID заявки в счете</param>
        /// <param name="authorId">ID автора изменений (для истории удаления)</param>
        public static void RequestInAgentInvoiceDel(int id, int authorId)
        {


            // Read before deletion for the same reason as for bills: the history text needs the
            // invoice and request IDs.
            RequestInAgentInvoice pObj = RequestInAgentInvoiceGetByID(id);


            RequestInAgentInvoiceManager.Del(id);

            HistoryManager.Add(pObj.AgentInvoiceID, HistoryScope.AgentInvoice, "Удалена заявка № " + pObj.RequestID.ToString() + " из счета агенту №" + pObj.AgentInvoiceID, authorId, pObj.RequestID.ToString(),
                    false);

        }

        /// <summary>
        /// Добавить информацию о заявке в счете
        /// </summary>
        /// <param name="agentInvoiceID">ID счета</param>
        /// <param name="requestID">ID заявки</param>
        /// <param name="authorId">ID автора изменений (для истории добавления)</param>
        public static void RequestInAgentInvoiceAdd(int agentInvoiceID, int requestID, int authorId)
        {

            RequestInAgentInvoiceManager.Add(agentInvoiceID, requestID );

             HistoryManager.Add(agentInvoiceID, HistoryScope.AgentInvoice, "Добавлена заявка № " + requestID.ToString() + " в счет агенту №" + agentInvoiceID, authorId, requestID.ToString(), false);

         }
 
        /// <summary>
        /// Обновить информацию о заявке в счете
        /// </summary>
        /// <param name="id">ID заявки в счете</param>
        /// <param name="price">Стоимость, которую зафиксировали для этой заявки, если null - то цену не меняли</param>
        /// <param name="authorId">ID автора изменений (для истории обновления)</param>

        public static void RequestInAgentInvoiceUpd(int id, double? price, int authorId)
        {

            // Read before the update so the history entry can name the invoice and request.
            RequestInAgentInvoice pObj = RequestInAgentInvoiceGetByID(id);

            // A null price clears the locked price, as for bills; UnfixTariff passes null here.
            RequestInAgentInvoiceManager.Upd(id, price);

            // A null price prints as an empty sum in the entry text.
            HistoryManager.Add(pObj.AgentInvoiceID, HistoryScope.AgentInvoice, "Зафиксирована цена для заявки № " + pObj.RequestID.ToString() + " в счет агенту №" + pObj.AgentInvoiceID + ". Сумма " + price + " руб.", authorId, pObj.RequestID.ToString(),
              false);
        }


        #endregion

        #region АгентИнвоис

        /// <summary>
        /// Получить список счетов по ID агента за указанный период
        /// </summary>
        /// <param name="agentID">ID агента</param>
        /// <param name="from">Начало периода</param>
        /// <param name="to">Конец периода</param>
         /// <returns>Список счетов</returns>
        public static List<AgentInvoice> AgentInvoiceGetByAgentID(int agentID, DateTime from, DateTime to)
        {
            return AgentInvoiceManager.GetByAgentID(agentID, from, to);
        }

        /// <summary>
        /// Получает список всех счетов БД за указанный период (с открытым концом)
        /// </summary>
        /// <param name="from">Дата начала периода (включительно)</param>
        /// <param name="to">Дата конца периода (не включительно)</param>
        /// <returns>Список всех счетов БД за указанный период</returns>
        public static List<AgentInvoice> AgentInvoiceGetAll(DateTime from, DateTime to)
        {
            return AgentInvoiceManager.GetAll(from, to);
        }

        /// <summary>
        /// Получить список счетов, в которые входит данная накладная
        /// </summary>
        /// <param name="billID">ID накладной</param>
        /// <returns>Список счетов</returns>
        public static List<AgentInvoice> AgentInvoiceGetByBillID(int billID)
        {
            return AgentInvoiceManager.GetByBillID(billID);
        }


        /// <summary>
        /// Возвращает информацию о счетах по ID
        /// </summary>
        /// <param name="id">ID счета</param>
        /// <returns>Информацию о счетах</returns>
        public static AgentInvoice AgentInvoiceGetByID(int id)
        {
            return AgentInvoiceManager.GetByID(id);
        }

        /// <summary>
        /// Обновить информацию о счетах по ID
        /// </summary>
        /// <param name="id">ID счета</param>
        /// <param name="statusID">Статус</param>
        public static void AgentInvoiceUpd(int id, int statusID, int agentID, int? traceID,
                                    DateTime? traceDate, int? traceAuthorID, int? prevStatusID, DateTime? fixedDate, int updateUserId)
        {

            // Snapshot taken before the write so the changes can be diffed afterwards.
            AgentInvoice newPinv = AgentInvoiceGetByID(id);

            // All fields are replaced, so callers pass the current value of every field they keep;
            // the status and trace helpers below do that.
            AgentInvoiceManager.Upd(id, statusID, agentID, traceID, traceDate, traceAuthorID, prevStatusID, fixedDate);

            // Re-read rather than built from the arguments, so display names such as agent and
            // status names and derived counts come from storage.
            AgentInvoice newPinv2 = AgentInvoiceGetByID(id);

            // History comes only from this diff; an update that changes nothing writes no entry.
            AgentInvoiceCompareChanges(newPinv, newPinv2, updateUserId);





        }

        /// <summary>
        /// Добавить информацию о счетах
        /// </summary>
        /// <param name="statusID">Состояние</param>
        /// <param name="agentID">Агент</param>
        /// <param name="authorID">ID автора</param>
        /// <returns>ID вставленной записи</returns>
        public static int AgentInvoiceAdd(int statusID, int agentID, int authorID)
        {
            int pNewID;


            // The new ID is needed before the history entry, because entries are keyed by it.
            pNewID = AgentInvoiceManager.Add( statusID, agentID, authorID );


            HistoryManager.Add(pNewID, HistoryScope.AgentInvoice, "Создан счет для агента № " + pNewID.ToString(), authorID, pNewID.ToString(), false);

            return pNewID;

        }

        /// <summary>
        /// Получает список всех счетов, созданных за заданный период указанным  пользователем (с открытым концом)
        /// </summary>
        /// <param name="authorID">ID автора счетов</param>
        /// <param name="from">Дата начала периода (включительно)</param>
        /// <param name="to">Дата конца периода (не включительно)</param>
        /// <returns>Список всех счетов, созданных за заданный период указанным пользователем</returns>
        public static List<AgentInvoice> AgentInvoiceGetByAuthorID(int authorID, DateTime from, DateTime to)
        {
            return AgentInvoiceManager.GetByAuthorID(authorID, from, to);
        }



        /// <summary>
        /// Проверяет допустимость возможного действия для данного счета
        /// </summary>
        /// <param name="iObj">Счет</param>
        /// <param name="action">Действие, если трэйс, то в состоянии должен быть трэйс, если нет, то трэйса быть не должно </param>
        /// <returns>Разрешение проведения данного действия</returns>
        public static bool AgentInvoiceCheckPossibleAction(AgentInvoice iObj, AgentInvoiceAvaliableActions action)
        {


            // Any action without a case below stays false.
            bool res = false;


            switch (action)
            {
                case AgentInvoiceAvaliableActions.CloseWithTrace:
                    // Compared in upper case, so the stored articul may be in any letter case.
                    if (iObj.StatusArticul.ToUpper() == "TRACE")
                    {
                        res = true;
                    }
                    break;

                case AgentInvoiceAvaliableActions.SetAcceptToExecution:
                    // Not allowed while the invoice is already in this status or is held by a
                    // trace.
                    if (iObj.StatusIsActive && (!iObj.StatusIsTrace) && iObj.StatusArticul.ToUpper() != "ACCEPTTOEXECUTION")
                    {
                        res = true;
                    }
                    break;

                case AgentInvoiceAvaliableActions.SetExecute:
                    // совершить
                    if (iObj.StatusArticul.ToUpper() == "ACCEPTTOEXECUTION")
                    {
                        res = true;
                    }
                    break;


                case AgentInvoiceAvaliableActions.Create:
                    // Always allowed; the invoice object is not inspected.
                    res = true;
                    break;

                case AgentInvoiceAvaliableActions.AddComment:

                    // Comments are allowed on a traced invoice as long as its status is active.
                    if (iObj.StatusIsActive)
                    {
                        res = true;
                    }
                    break;

                case AgentInvoiceAvaliableActions.Edit:
                    // A trace blocks editing even when the status is active.
                    if (iObj.StatusIsActive && !iObj.StatusIsTrace)
                    {
                        res = true;
                    }

                    break;

                case AgentInvoiceAvaliableActions.RemoveTrace:
                    if (iObj.StatusIsActive && (iObj.StatusIsTrace))
                    {
                        res = true;
                    }

                    break;

                case AgentInvoiceAvaliableActions.SetTrace:

                    if (iObj.StatusIsActive && (!iObj.StatusIsTrace))
                    {
                        res = true;
                    }

                    break;


            }

            return res;

        }

        /// <summary>
        /// Снять трейс со счета
        /// В случае, когда статус счета не трейсовый, возвращается исключение.
        /// Метод вызывает метод AgentInvoiceRemoveTrace(invoice, updateUserId).
        /// </summary>
        /// <param name="agentInvoiceId">ID счета</param>
        /// <param name="updateUserId">ID пользователя</param>
        public static void AgentInvoiceRemoveTrace(int agentInvoiceId, int updateUserId)
        {
            AgentInvoice agentInvoice = AgentInvoiceGetByID(agentInvoiceId);

            AgentInvoiceRemoveTrace(agentInvoice, updateUserId);
        }

        /// <summary>
        /// Снять трейс со счета
        /// В случае, когда статус счета не трейсовый, возвращается исключение.
        /// Метод вызывает метод AgentInvoiceRemoveTrace(invoice, status, updateUserId) со вторым параметром в виде предыдущего сохраненного статуса.
        /// </summary>
        /// <param name="invoice">Счет</param>
        /// <param name="updateUserId">ID пользователя</param>
        public static void AgentInvoiceRemoveTrace(AgentInvoice invoice, int updateUserId)
        {
            // Restores the status saved when the trace was set. Throws if PrevStatus is null,
            // because status.ID is read from it.
            AgentInvoiceRemoveTrace(invoice, invoice.PrevStatus, updateUserId);
        }

        /// <summary>
        /// Снять трейс со счета
        /// В случае, когда статус счета не трейсовый, возвращается исключение.
        /// </summary>
        /// <param name="invoice">Счет</param>
        /// <param name="status">Новый статус счета</param>
        /// <param name="updateUserId">ID пользователя</param>
        public static void AgentInvoiceRemoveTrace(AgentInvoice invoice, Status status, int updateUserId)
        {
            // Checks the status articul, not TraceID, so the invoice must be exactly in the
            // "trace" status.
            if (invoice.StatusArticul.ToUpper() == "TRACE")
            {

                // The trace ID, date and author are cleared, and the trace status itself becomes
                // the new previous status, so a later remove uses that saved status.
                AgentInvoiceUpd(invoice.ID, status.ID, invoice.AgentID, null, null, null, invoice.StatusID, invoice.FixedDate, updateUserId);

            }
            else
            {
                // Thrown before any write, so a failed call leaves the invoice and its history
                // unchanged.
                throw new Exception("Счет должен быть в состоянии трэйс") ;
            }
        }

        /// <summary>
        /// Выставить трейс на счет
        /// В случае, когда статус счета уже трейсовый, возвращается исключение.
        /// Новым статусом будет объект трейса, а предыдущим статусом - текущий рабочий статус счета.
        /// </summary>
        /// <param name="agentInvoiceId">ID счета</param>
        /// <param name="traceId">ID трейса</param>
        /// <param name="traceDescription">Описание трейса</param>
        /// <param name="traceAuthorId">ID автора устанавки трейса</param>
        public static void AgentInvoiceSetTrace(int agentInvoiceId, int traceId, string traceDescription, int traceAuthorId)
        {
            AgentInvoice agentInvoice = AgentInvoiceGetByID(agentInvoiceId);

            AgentInvoiceSetTrace(agentInvoice, traceId, traceDescription, traceAuthorId);
        }

        /// <summary>
        /// Выставить трейс на счет
        /// В случае, когда статус счета уже трейсовый, возвращается исключение.
        /// Новым статусом будет объект трейса, а предыдущим статусом - текущий рабочий статус счета.
        /// </summary>
        /// <param name="agentInvoice">Объект счета</param>
        /// <param name="traceId">ID трейса</param>
        /// <param name="traceDescription">Описание трейса</param>
        /// <param name="traceAuthorId">ID автора устанавки трейса</param>
        public static void AgentInvoiceSetTrace(AgentInvoice agentInvoice, int traceId, string traceDescription, int traceAuthorId)
        {

            // Setting a trace twice is refused, so the saved previous status is never overwritten
            // with the trace status.
            if (agentInvoice.StatusArticul.ToUpper() != "TRACE")
            {
                // Looked up by lower-case articul; the checks elsewhere compare in upper case.
                Status status = StatusManager.GetByArticul("trace", StatusScope.AgentInvoice);

                DateTime d = DateTime.Now;

                // The current status is saved as the previous one so RemoveTrace can restore it.
                // The trace author is also recorded as the author of the update in history.
                AgentInvoiceUpd(agentInvoice.ID, status.ID, agentInvoice.AgentID, traceId, d, traceAuthorId,
                    agentInvoice.StatusID, agentInvoice.FixedDate, traceAuthorId);
            }
            else
            {
                throw new Exception("Счет уже в состоянии трэйс");
            }
        }

        /// <summary>
        /// Выставляет статус счета прямым присваиванием
        /// Трейс так ставить нельзя, в этом случае возвращается исключение.
        /// </summary>
        /// <param name="agentInvoiceId">ID счета</param>
        /// <param name="status">Объект нового статуса</param>
        /// <param name="updateUserId">ID пользователя</param>
        public static void AgentInvoiceSetStatus(int agentInvoiceId, Status status, int updateUserId)
        {
            AgentInvoice agentInvoice = AgentInvoiceGetByID(agentInvoiceId);

            AgentInvoiceSetStatus(agentInvoice, status, updateUserId);
        }

        /// <summary>
        /// Выставляет статус счета прямым присваиванием
        /// Трейс так ставить нельзя, в этом случае возвращается исключение.
        /// </summary>
        /// <param name="invoice">Объект счета</param>
        /// <param name="status">Объект нового статуса</param>
        /// <param name="updateUserId">ID пользователя</param>
        public static void AgentInvoiceSetStatus(AgentInvoice invoice, Status status, int updateUserId)
        {
            // Rejecting "trace" here makes SetTrace the only path that saves the previous status
            // and the trace fields.
            if (status.Articul.ToUpper() != "TRACE")
            {
                // The trace fields are passed through unchanged, and the current status becomes
                // the previous one on every plain status change.
                AgentInvoiceUpd(invoice.ID, status.ID, invoice.AgentID, invoice.TraceID, invoice.TraceDate, invoice.TraceAuthorID, invoice.StatusID,
                   invoice.FixedDate, updateUserId);
            }
            else
            {
                throw new Exception("Для выставления трэйса надо воспользоваться функцией SetTrace");
            }

        }


        /// <summary>
        /// Сравнивает два объекта счетов и формирует историю изменений счета на основе различий между ними
        /// </summary>
        /// <param name="oldObj">Старый объект</param>
        /// <param name="newObj">Новый объект</param>
        /// <param name="userId">ID автора изменений</param>
        protected static void AgentInvoiceCompareChanges(AgentInvoice oldObj, AgentInvoice newObj, int userId)
        {

            // One history entry is written per detected change, not one combined entry.
            List<string> report = new List<string>();

            if (oldObj.AgentID != newObj.AgentID)
            {
                report.Add("Изменился агент счета. Был: " + oldObj.AgentName + " стал: " + newObj.AgentName);
            }

            // The bill count is compared although AgentInvoiceUpd does not write it, so it only
            // differs if bills changed between the two reads.
            if (oldObj.BillsInInvoice != newObj.BillsInInvoice)
            {
                report.Add("Изменилось количество накладных в счете. Было: " + oldObj.BillsInInvoice + " стало: " + newObj.BillsInInvoice );
            }

            // Only the assignment of a trace is reported; removing a trace shows only as a status
            // change.
            if (oldObj.TraceID == null && newObj.TraceID != null)
            {
                report.Add("Назначен трэйс. Имя трэйса: " + newObj.TraceName);
            }

            if (oldObj.StatusID != newObj.StatusID)
            {
                report.Add("Изменился статус. Был:" + oldObj.StatusName + " стал: " + newObj.StatusName);
            }

            // Only the setting of a fixed date is reported; UnfixTariff writes its own entry
            // because clearing is not detected here.
            if (oldObj.FixedDate == null && newObj.FixedDate != null)
            {
                report.Add("Тариф счета зафиксирован. Дата фиксации:" + newObj.FixedDate.Value.ToShortDateString());
            }


            foreach (string iStr in report)
            {
                // The invoice ID goes in both as the key and as the reference text.
                HistoryManager.Add(oldObj.ID, HistoryScope.AgentInvoice, iStr, userId, oldObj.ID.ToString(), false);

            }
        }

        #endregion




        /// <summary>
        /// Найти тариф для накладной
        /// </summary>
        /// <param name="contragentId">ID контрагента-агента</param>
        /// <param name="toScope">Scope места получателя</param>
        /// <param name="toId">ID места получателя</param>
        /// <param name="serviceId">ID типа услуги (Доставка, страхование, хранение-упаковка)</param>
        /// <param name="cargoTypeId">ID типа коробки</param>
        /// <returns>Найденный тариф или NULL</returns>
        public static AgentTariff FindTariffBill(int contragentId, RegionsBindingScope toScope, int toId, int serviceId, int cargoTypeId)
        {
            // Only delivery tariffs qualify, and they must be bound both to the bill's service and
            // to its cargo type. A tariff missing either binding is never chosen, even at country
            // level.
            List<AgentTariff> tColl = TariffGetByContragentID(contragentId).
                Where(p => p.IsDelivery && p.BindedServicesIDs.Contains(serviceId) && p.BindedCargoTypesIDs.Contains(cargoTypeId)).
                ToList();


            // Bills are matched on the destination place.
            return FindTariff(contragentId, toScope, toId, tColl);
        }

        /// <summary>
        /// Найти тариф для заявки
        /// </summary>
        /// <param name="contragentId">ID контрагента-агента</param>
        /// <param name="fromScope">Scope места отправителя</param>
        /// <param name="fromId">ID места отправителя</param>
        /// <returns>Найденный тариф или NULL</returns>
        public static AgentTariff FindTariffRequest(int contragentId, RegionsBindingScope fromScope, int fromId)
        {
            // Pickup tariffs are matched on the sender's place only; services and cargo types are
            // not checked for requests.
            List<AgentTariff> tColl = TariffGetByContragentID(contragentId).
                Where(p => p.IsDelivery == false).
                ToList();


            return FindTariff(contragentId, fromScope, fromId, tColl);
        }

        /// <summary>
        /// Выбрать среди множества тарифов наиболее подходящий для указанного места
        /// </summary>
        /// <param name="contragentId">ID контрагента-агента</param>
        /// <param name="fromScope">Scope места</param>
        /// <param name="fromId">ID места</param>
        /// <param name="tColl">Коллекция тарифов</param>
        /// <returns>Найденный тариф или NULL</returns>
        protected static AgentTariff FindTariff(int contragentId, RegionsBindingScope fromScope, int fromId, List<AgentTariff> tColl)
        {

            AgentTariff tObj = null;

            // First throws when nothing matches, and the catch turns that into "not found" so the
            // search can move up to the parent place.
            try
            {
                // ищем тариф, привязанный именно к указанному месту
                tObj = tColl.First(p => p.PlaceID == fromId && p.PlaceScope == fromScope);
            }
            catch
            {
                // не нашли нужный тариф, поэтому найдем вышестоящий
            }

            // не нашли тариф для указанного места
            if (tObj == null)
            {
                // если место — не страна, у которой вышестоящего нет
                if (fromScope != RegionsBindingScope.Country)
                {

                    // по умолчанию вышестоящим будет страна
                    RegionsBindingScope newScope = RegionsBindingScope.Country;
                    // For a scope with no case below, the search goes to Country with ID 0.
                    int newId = 0;

                    switch (fromScope)
                    {
                        // для города вышестоящим будет регион
                        case RegionsBindingScope.City:
                            // Loads the city to get its region; the meaning of the true argument
                            // is defined in CityManager.
                            City cObj = CityManager.GetById(fromId, true);

                            newScope = RegionsBindingScope.Region;
                            newId = cObj.RegionID;

                            break;

                        // для региона вышестоящим будет страна

                        case RegionsBindingScope.Region:
                            Region rObj = RegionManager.GetById(fromId, true);

                            newScope = RegionsBindingScope.Country;
                            newId = rObj.CountryID;

                            break;


                    }

                    // рекурсивно ищем тариф — уже для вышестоящего места
                    tObj = FindTariff(contragentId, newScope, newId, tColl);

                }
            }

            return tObj;
        }

        /// <summary>
        /// Расчитать стоимость по тарифу
        /// </summary>
        /// <param name="item">Накладная</param>
        /// <param name="tObj">Тариф</param>
        /// <returns>Расчитанная стоимость</returns>
        protected static double ComputeTariff(Bill item, AgentTariff tObj)
        {

            // The base price is always charged, even at zero weight.
            double price = tObj.PriceBase; // исходная стоимость по тарифу

            double weightFact = item.Weight ?? 0; // фактический вес отправления


            double weightVol = 0; // объемный вес отправления

            // Read on every call, including bills without dimensions, where it is not used.
            Constants parameter = ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator);

            if (item.Width != null && item.Height != null && item.Length != null)
            {
                // Volumetric weight is width × height × length divided by the denominator
                // constant. Example: 40×30×50 = 60000, and with a denominator of 5000 this gives
                // 12 kg. When any dimension is missing, the volumetric weight stays 0.
                weightVol = Convert.ToDouble(item.Width.Value * item.Height.Value * item.Length.Value) / Convert.ToDouble(parameter.Value);

            }

            // A null weight counts as 0, so a bill with neither weight nor dimensions is charged
            // the base price only.
            double weight = weightFact; // кг

            // находим расчетный вес (больший из фактического и объемного)
            if (weightVol > weightFact)
            {
                weight = weightVol;
            }

            if (weight != 0)
            {
                // Above 1 kg, the second kilo is charged at PriceOneKilo and every started kilo
                // after that at PriceNextKilo. Example: base 100, one kilo 50, next kilo 30,
                // weight 3.2: Ceiling(2.2) = 3, so 100 + 50 + 90 = 240.
                if (weight > 1)
                {
                    price += tObj.PriceOneKilo + (Math.Ceiling(weight - 1) * tObj.PriceNextKilo);
                }
                else
                {
                    price += tObj.PriceOneKilo;
                }
            }

            return price;

        }

        /// <summary>
        /// Выполняет операцию снятия фиксации счета агента
        /// </summary>
        /// <param name="iObj">Счет агента</param>
        /// <param name="authorId">Пользователь, проведший операцию</param>
        public static void UnfixTariff(AgentInvoice iObj, int authorId)
        {
            // проходим по всем позициям накладных (БИАИ)
            foreach (BillInAgentInvoice item in BillInAgentInvoiceGetByAgentInvoiceID(iObj.ID))
            {
                // сбрасываем цену
                BillInAgentInvoiceUpd(item.ID, null, authorId);
            }


            // проходим по всем позициям заявок (РИАИ)
            foreach (RequestInAgentInvoice item in RequestInAgentInvoiceGetByAgentInvoiceID(iObj.ID))
            {
                // сбрасываем цену
                RequestInAgentInvoiceUpd(item.ID, null, authorId);
            }

            // снимаем с счета отметку о фиксации
            AgentInvoiceUpd(iObj.ID, iObj.StatusID, iObj.AgentID, iObj.TraceID, iObj.TraceDate, iObj.TraceAuthorID,
                iObj.PrevStatusID, null, authorId);

            HistoryManager.Add(iObj.ID, HistoryScope.AgentInvoice, "Фиксация тарифа снята.", authorId, iObj.ID.ToString(), false);

        }




        /// <summary>
        /// Выполняет операцию фиксации счета агента
        /// </summary>
        /// <param name="iObj">Счет агента</param>
        /// <param name="authorId">Пользователь, проведший операцию</param>
        /// <returns>Произошла ли ошибка при операции</returns>
        public static bool FixTariff(AgentInvoice iObj, int authorId)
        {

            // Returns true on failure; all prices are computed first, and nothing is written
            // unless every bill and request has a tariff.
            bool error = false;

            Dictionary<int, double> billPriceColl = new Dictionary<int, double>();
            Dictionary<int, double> requestPriceColl = new Dictionary<int, double>();


            // проходим по всем позициям накладных (БИАИ)

            foreach (BillInAgentInvoice item in BillInAgentInvoiceGetByAgentInvoiceID(iObj.ID))
            {
                // получаем для БИАИ — тариф (только из доставки)

                AgentTariff tObj = AgentInvoiceModel.FindTariffBill(iObj.AgentID, item.Bill.PlaceToScope.Value, item.Bill.PlaceToID.Value,
                    item.Bill.ServiceID.Value, item.Bill.CargoTypeID.Value);

                // если тариф найден — считаем по формуле
                if (tObj != null)
                {
                    // вычисляем тариф и добавляем новую пару в словарь
                    double test = ComputeTariff(item.Bill, tObj);
                    // Keyed by the bill-in-invoice row ID, not the bill ID, because the update
                    // below takes the row ID.
                    billPriceColl.Add(item.ID, test);

                }
                else
                {
                    // если тариф НЕ найден — пишем в историю, ставим флаг ошибки, выходим
                    error = true;
                    // Only the first bill without a tariff is logged, because the loop stops at
                    // the first failure.
                    HistoryManager.Add(iObj.ID, HistoryScope.AgentInvoice, "Ошибка при попытке фиксации счета. Тариф для накладной №" + item.BillID + " не найден.",
                    authorId, iObj.ID.ToString(), false);

                    break;
                }
            }

            // если не было ошибок при вычислении всего, идем дальше
            if (error == false)
            {

                // проходим по всем позициям заявок (РИАИ)
                foreach (RequestInAgentInvoice item in RequestInAgentInvoiceGetByAgentInvoiceID(iObj.ID))
                {
                    // получаем для заявки — тариф (только из приема)

                    AgentTariff tObj = AgentInvoiceModel.FindTariffRequest(iObj.AgentID, item.Request.PlaceFromScope, item.Request.PlaceFromID);

                    // если тариф найден — вычисляем
                    if (tObj != null)
                    {

                        // для всех накладных заявки вычисляем сумму стоимости по заявке
                        double test = 0;

                        // The request price is the sum over its bills, each charged under the
                        // single pickup tariff. A request with no bills is fixed at 0.
                        foreach (Bill bill in item.Request.Bills)
                        {
                            test += ComputeTariff(bill, tObj);

                        }

                        // и добавляем новую пару в словарь
                        requestPriceColl.Add(item.ID, test);
                    }
                    else
                    {
                        // если тариф НЕ найден — пишем в историю, ставим флаг ошибки, выходим
                        error = true;
                        // The first request without a tariff ends the search; the bill prices
                        // already computed are discarded.
                        HistoryManager.Add(iObj.ID, HistoryScope.AgentInvoice, "Ошибка при попытке фиксации счета. Тариф для заявки №" + item.RequestID + " не найден.",
                        authorId, iObj.ID.ToString(), false);

                        break;
                    }
                }
            }

            // если не было ошибок при вычислении всех тарифов
            if (error == false)
            {

                // проходим по всем БИАИ
                foreach (int iID in billPriceColl.Keys )
                {
                    // Each update below writes its own history entry, so fixing logs one line per
                    // bill and per request, plus the summary line.
                    double price = billPriceColl[iID];
                    BillInAgentInvoiceUpd(iID, price, authorId);
                }

                // проходим по всем РИАИ
                foreach (int iID in requestPriceColl.Keys)
                {
                    double price = requestPriceColl[iID];
                    RequestInAgentInvoiceUpd(iID, price, authorId);
                }




                // помечаем счет как зафиксированный
                AgentInvoiceUpd(iObj.ID, iObj.StatusID, iObj.AgentID, iObj.TraceID, iObj.TraceDate, iObj.TraceAuthorID,
                    iObj.PrevStatusID, DateTime.Now, authorId);

                HistoryManager.Add(iObj.ID, HistoryScope.AgentInvoice, "Тариф зафиксирован.", authorId, iObj.ID.ToString(), false);
            }



            // This is the failure flag: true means nothing was stored.
            return error;
        }


    }
}
