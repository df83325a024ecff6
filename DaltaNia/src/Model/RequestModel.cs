using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DaltaNia.Data;
using System.Data.SqlClient;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    /// <summary>
    /// Модель для бизнес-операций с заявками
    /// </summary>
    public class RequestModel
    {
        #region Действия над заявкой

        /// <summary>
        /// Можно ли просматривать заявку пользователю /Пользователь относится к контрагенту клиенту для заявки/
        /// </summary>
        /// <param name="rObj">Заявка</param>
        /// <param name="userId">ID пользователя</param>
        /// <param name="contragentType">Тип контрагента</param>
        /// <returns></returns>
        public static bool CanViewRequest(Request rObj, int userId, ContragentType contragentType)
        {
            // A user may view a request only when one of the contragents returned for the user and
            // contragentType is the request's client; an empty list or a request with no client
            // gives false.
            bool canView = false;
            List<Contragent> conts = ContragentModel.GetByUserId(userId, contragentType, false, true);
            foreach (Contragent cont in conts)
            {
                if (rObj.ClientID == cont.ID)
                {
                    canView = true;
                    break;
                }
            }
            return canView;
        }
        /// <summary>
        /// Проверка возможности действия над заявкой
        /// </summary>
        /// <param name="rObj">Объект заявки</param>
        /// <param name="action">Проверяемое действие</param>
        /// <param name="currUserId">ID пользователя для определения прав дуступа</param>
        /// <returns></returns>
        public static bool CheckPossibleAction(Request rObj, RequestAvaliableActions action, int currUserId)
        {
            List<Role> roles = RoleManager.GetByUserID(currUserId);
            return CheckPossibleAction(rObj, action, roles);
        }

        /// <summary>
        /// Проверка возможности действия над заявкой
        /// </summary>
        /// <param name="rObj">Объект заявки</param>
        /// <param name="action">Проверяемое действие</param>
        /// <param name="userRoles">Роли текущего пользователя</param>
        /// <returns></returns>
        public static bool CheckPossibleAction(Request rObj, RequestAvaliableActions action, List<Role> userRoles)
        {
            bool canDo = false;
            switch (action)
            {
                case RequestAvaliableActions.SetAgent:
                    // Only a manager can set the agent: freely while no agent is assigned, and
                    // once assigned only while the request is still in CREATE.
                    if (userRoles.Find(p=>p.Articul==RoleArticul.Manager) != null)
                    {
                        if (!rObj.AgentID.HasValue)
                        {
                            canDo = true;
                        }
                        else
                        {
                            if (rObj.StatusArticul.ToUpper()=="CREATE")
                            {
                                canDo = true;
                            }
                        }
                    }
                    break;
                case RequestAvaliableActions.AddBill:
                    // Bills can be added only to an active request that is not in trace.
                    if (rObj.StatusIsActive && !rObj.StatusIsTrace)
                    {
                        canDo = true;
                    }
                    break;
                case RequestAvaliableActions.AddComment:
                    if (rObj.StatusIsActive)
                    {
                        canDo = true;
                    }
                    break;
                case RequestAvaliableActions.Create:
                    // Managers and administrators may always create; otherwise the user must hold
                    // both the agent and the client role, either one alone is not enough.
                    if (userRoles.Find(p => p.Articul == RoleArticul.Manager || p.Articul == RoleArticul.Administrator) != null)
                    {
                        canDo = true;
                    }
                    else
                    {
                        if (userRoles.Find(p => p.Articul == RoleArticul.Agent) != null &&
                            userRoles.Find(p=>p.Articul==RoleArticul.Client)!=null)
                        {
                            canDo = true;
                        }
                    }
                    break;
                case RequestAvaliableActions.Edit:
                    // Administrators may edit in any status. Others may edit in CREATE, or in
                    // EXECUTE while there is no courier task yet or the last one ended in Failure.
                    if (userRoles.Find(p => p.Articul == RoleArticul.Administrator) != null)
                    {
                        canDo = true;
                    }
                    else
                    {
                        if (rObj.StatusArticul.ToUpper() == "CREATE")
                        {
                            canDo = true;
                        }
                        else if (rObj.StatusArticul.ToUpper() == "EXECUTE")
                        {
                            if (!rObj.LastExecuteStatusEnum.HasValue)
                            {
                                canDo = true;
                            }
                            else
                            {
                                if (rObj.LastExecuteStatusEnum.Value == CourierTaskStatus.Failure)
                                {
                                    canDo = true;
                                }
                            }
                        }
                    }
                    break;
                case RequestAvaliableActions.RemoveTrace:
                    if (rObj.StatusIsActive && rObj.StatusIsTrace)
                    {
                        canDo = true;
                    }
                    break;
                case RequestAvaliableActions.SetTrace:
                    // This check does not look at StatusIsActive, so trace is offered for closed
                    // requests too; SetTrace itself only rejects a request already in TRACE.
                    if (!rObj.StatusIsTrace)
                    {
                        canDo = true;
                    }
                    break;

                case RequestAvaliableActions.SetCourierTask:
                    // A new courier task is allowed in CREATE or EXECUTE only when there is none
                    // yet or the last one is no longer Active, so at most one task is active at a
                    // time.
                    if (rObj.StatusArticul.ToUpper() == "CREATE" || rObj.StatusArticul.ToUpper() == "EXECUTE")
                    {
                        if (rObj.LastExecuteStatusEnum.HasValue)
                        {
                            if (rObj.LastExecuteStatusEnum.Value != CourierTaskStatus.Active)
                            {
                                canDo = true;
                            }
                        }
                        else
                        {
                            canDo = true;
                        }
                    }
                    break;
            }

            return canDo;
        }
        #endregion Действия над заявкой

        #region Вспомогательные методы

        /// <summary>
        /// Поакзывает, должна ли быть автоматическая смена статуса. После выполнения функции происходит лишь определение.
        /// Не происходит выставления статуса в объекте заявки
        /// </summary>
        /// <param name="requestID"></param>
        /// <param name="isStatusChange"></param>
        public static Status GetStatus(int? requestID, out bool isStatusChange)
        {
            isStatusChange = false;
            if (requestID.HasValue)
            {
                Request rObj = RequestManager.GetById(requestID.Value);
                Status rStatus = rObj.Status;
                Status retValue = null;
                // Status articuls are compared after ToUpper, so stored articuls match in any
                // letter case; statuses not listed fall to the default branch and are returned
                // unchanged with isStatusChange left false.
                switch (rStatus.Articul.ToUpper())
                {
                    #region TRACE
                    // TRACE, CLOSED and CLOSEWITHTRACE are final for this method: the request
                    // keeps its current status whatever its bills or courier tasks show.
                    case "TRACE":
                        retValue = rStatus;
                        break;
                    #endregion TRACE

                    #region CLOSED
                    case "CLOSED":
                        retValue = rStatus;
                        break;
                    #endregion CLOSED

                    #region CLOSEWITHTRACE
                    case "CLOSEWITHTRACE":
                        retValue = rStatus;
                        break;
                    #endregion CLOSEWITHTRACE

                    #region EXECUTE
                    // With no bills the request keeps its current status.
                    case "EXECUTE":
                        retValue = rStatus;
                        List<Bill> bills = rObj.Bills;
                        // The status is looked up again even when it stays "execute", so retValue
                        // is a fresh Status object, not rObj.Status.
                        if (bills.Count > 0)
                        {
                            string newStatusArticul = "execute";
                            // The request closes only when none of its bills is active. Example:
                            // three bills, all inactive, one in trace gives "closewithtrace"; all
                            // inactive with none in trace gives "close"; any active bill keeps
                            // "execute".
                            if (bills.Count(p => p.StatusIsActive) == 0)
                            {
                                if (bills.Count(p => p.StatusIsTrace) > 0)
                                {
                                    newStatusArticul = "closewithtrace";
                                    isStatusChange = true;
                                }
                                else
                                {
                                    newStatusArticul = "close";
                                    isStatusChange = true;
                                }
                            }
                            retValue = StatusManager.GetByArticul(newStatusArticul, StatusScope.Request);
                        }
                        break;
                    #endregion EXECUTE

                    #region CREATE
                    // CREATE moves to "execute" whenever a courier task status exists, whether or
                    // not any bill is in FENCE.
                    case "CREATE":
                        retValue = rStatus;
                        bills = rObj.Bills;
                        if (bills.Count > 0)
                        {
                            // With bills present, a bill in FENCE holds the request in CREATE
                            // until a courier task appears.
                            if (bills.Where(p => p.StatusArticul.ToUpper() == "FENCE").Count() > 0)
                            {
                                if (rObj.LastExecuteStatus!=null)
                                {
                                    string newStatusArticul = "execute";
                                    retValue = StatusManager.GetByArticul(newStatusArticul, StatusScope.Request);
                                    isStatusChange = true;
                                }
                            }
                            else
                            {
                                // Bills present, none in FENCE and no courier task closes the
                                // request straight from CREATE.
                                if (rObj.LastExecuteStatus!=null)
                                {
                                    string newStatusArticul = "execute";
                                    retValue = StatusManager.GetByArticul(newStatusArticul, StatusScope.Request);
                                    isStatusChange = true;
                                }
                                else
                                {
                                    string newStatusArticul = "close";
                                    retValue = StatusManager.GetByArticul(newStatusArticul, StatusScope.Request);
                                    isStatusChange = true;
                                }
                            }
                        }
                        else
                        {
                            // Without bills the request leaves CREATE only once a courier task
                            // status is recorded.
                            if (rObj.LastExecuteStatus != null)
                            {
                                string newStatusArticul = "execute";
                                retValue = StatusManager.GetByArticul(newStatusArticul, StatusScope.Request);
                                isStatusChange = true;
                            }
                        }
                        break;
                    #endregion CREATE

                    default:
                        retValue = rStatus;
                        break;
                }
                return retValue;
            }
            else
            {
                // A null requestID means a new request, which always starts in "create"; Add
                // relies on this branch.
                return StatusManager.GetByArticul("create", StatusScope.Request);
            }
        }
        #endregion Вспомогательные методы

        #region Add
        /// <summary>
        /// Добавление заявки. Можно указать пустое значение агента. Если агент не указан, то он будет выбран автоматически.
        /// </summary>
        /// <param name="clientID">ИД клиента</param>
        /// <param name="placeFromID">ИД регионального объекта /город/деревня/регион/район/объект, из которого забираются груз</param>
        /// <param name="placeFromScope">Вид регионального объекта /город/деревня/регион/район/объект</param>
        /// <param name="userID">ИД пользователя /текущего/</param>
        /// <param name="companyID">ИД компании, которая принимает груз /филиал/сокращение</param>
        /// <param name="contactAddress">Контактный адрес</param>
        /// <param name="contactName">Контактное имя</param>
        /// <param name="contactPhone">Контактный телефон</param>
        /// <param name="contactEMail">Контактный элетронный адрес</param>
        /// <param name="description">Описание заявки, дополнительные детали</param>
        /// <param name="loadingDateTime">Дата и время загрузки</param>
        /// <param name="isHighPriority">Является ли заявка высокоприоритетной?</param>
        /// <param name="senderName">Имя юридического лица - отправителя</param>
        /// <returns></returns>
        public static int Add(int? clientID, int placeFromID, RegionsBindingScope placeFromScope, int userID, int companyID, string contactAddress, string contactName, string contactPhone, string contactEMail, string description, DateTime? loadingDateTime, bool isHighPriority, string senderName, int? agentId, Guid? moscowStreetSSFID = null, Guid? moscowHouseSSFID = null, double? approximateWeight = null)
        {
            #region Status
            bool isStatusChange;
            Contragent client = null;
            // An agent is picked automatically only when exactly one agent serves the pickup
            // place; with none or several the request is created with no agent.
            if (!agentId.HasValue)
            {
                List<Contragent> possibleConts = ContragentModel.GetAgentByPlaceID(placeFromID, placeFromScope, false);
                if (possibleConts.Count == 1)
                {
                    agentId = possibleConts[0].ID;
                    // client holds the auto-picked agent, not the request's client; it is non-null
                    // only when the agent was assigned here, and it drives the extra history
                    // entry.
                    client = possibleConts[0];
                }
            }
            Status rStatus = GetStatus(null, out isStatusChange);
            #endregion Status
            // moscowStreetSSFID and moscowHouseSSFID are accepted but not passed on, so they are
            // not stored by this call.
            int requestID = RequestManager.Add(clientID, placeFromID, placeFromScope, rStatus.ID, userID, companyID, contactAddress, contactName, contactPhone, contactEMail, description, loadingDateTime, isHighPriority, senderName, approximateWeight, agentId);
            #region History
            // The creation entry is written after the insert because it needs the new request
            // number.
            HistoryManager.Add(requestID, HistoryScope.Request, "Заявка создана. Присвоен номер " + requestID.ToString(), userID, requestID.ToString(), true);
            if (client != null)
            {
                HistoryManager.Add(requestID, HistoryScope.Request, "Система автоматически назначила агента \"" + client.Name + "\" для выполнения данной заявки", userID, requestID.ToString(), false);
            }
            #endregion History

            return requestID;
        }
        #endregion Add

        #region Upd
        /// <summary>
        /// Обновление свойств заявки
        /// </summary>
        /// <param name="rObj">Объект заявки</param>
        /// <param name="updateUserId">ИД пользователя обновляющего заявку</param>
        public static void Upd(Request rObj, int updateUserId)
        {
            // A missing ApproximateWeight is saved as 0, so after this call the weight is no
            // longer null.
            Upd(rObj.ID, rObj.ClientID, rObj.PlaceFromID, rObj.PlaceFromScope, rObj.StatusID, rObj.UserID, rObj.CompanyID, rObj.ContactAddress, rObj.ContactName, rObj.ContactPhone, rObj.ContactEMail, rObj.Description, rObj.LoadingDateTime, rObj.IsHighPriority, updateUserId, rObj.PrevStatusID, rObj.TraceID, rObj.TraceDate, rObj.TraceAuthorID, rObj.TraceDescription, rObj.SenderName, rObj.AgentID, rObj.UpdateStatusDate, rObj.ApproximateWeight.HasValue?rObj.ApproximateWeight.Value:0);
        }

        /// <summary>
        /// Обновление свойств заявки
        /// </summary>
        /// <param name="requestID"></param>
        /// <param name="clientID"></param>
        /// <param name="placeFromID"></param>
        /// <param name="placeFromScope"></param>
        /// <param name="statusID"></param>
        /// <param name="userID"></param>
        /// <param name="companyID"></param>
        /// <param name="contactAddress"></param>
        /// <param name="contactName"></param>
        /// <param name="contactPhone"></param>
        /// <param name="contactEMail"></param>
        /// <param name="description"></param>
        /// <param name="loadingDateTime"></param>
        /// <param name="isHighPriority"></param>
        /// <param name="editUserId">ИД пользователя обновляющего заявку</param>
        public static void Upd(int requestID, int? clientID, int placeFromID, RegionsBindingScope placeFromScope, int statusID, int userID, int companyID, string contactAddress, string contactName, string contactPhone, string contactEMail, string description, DateTime? loadingDateTime, bool isHighPriority, int editUserId, int? prevStatusId, int? traceId, DateTime? traceDate, int? traceAuthorId, string traceDescription, string senderName, int? agentId, DateTime? updateStatusDate, double approximateWeight)
        {
            // The request is read before and after the update so that CompareChanges records what
            // the stored row actually became, not what was passed in.
            Request oldReq = RequestManager.GetById(requestID);
            RequestManager.Upd(requestID, clientID, placeFromID, placeFromScope, statusID, userID, companyID, contactAddress, contactName, contactPhone, contactEMail, description, loadingDateTime, isHighPriority, editUserId, prevStatusId, traceId, traceDate, traceAuthorId, traceDescription, senderName, agentId, updateStatusDate, approximateWeight);
            Request newReq = RequestManager.GetById(requestID);
            CompareChanges(oldReq, newReq, editUserId);
        }
        #endregion Upd

        #region Действия над заявкой

        /// <summary>
        /// Снять статус трейс
        /// </summary>
        /// <param name="rObj">Заявка</param>
        /// <param name="status">Новый статус</param>
        /// <param name="updateUserId">ИД пользователя, запустившего действие</param>
        public static void RemoveTrace(Request rObj, Status status, int updateUserId)
        {
            if (rObj.StatusArticul.ToUpper() == "TRACE")
            {
                // The status to restore is passed in; the current status goes to PrevStatusID, and
                // the trace ID, date, author and description are all cleared.
                Upd(rObj.ID, rObj.ClientID, rObj.PlaceFromID, rObj.PlaceFromScope, status.ID, rObj.UserID, rObj.CompanyID, rObj.ContactAddress, rObj.ContactName, rObj.ContactPhone, rObj.ContactEMail, rObj.Description, rObj.LoadingDateTime, rObj.IsHighPriority, updateUserId, rObj.StatusID, null, null, null, string.Empty, rObj.SenderName, rObj.AgentID, DateTime.Now, rObj.ApproximateWeight.HasValue ? rObj.ApproximateWeight.Value : 0);
            }
            else
            {
                // Removing trace from a request not in TRACE throws instead of doing nothing.
                throw new Exception("Заявка должна быть в состоянии трэйс");
            }
        }

        public static void RemoveTrace(Request rObj, int updateUserId)
        {
            // Restores the status held before the trace was set.
            RemoveTrace(rObj, rObj.PrevStatus, updateUserId);
        }
        /// <summary>
        /// Снять статус трейс
        /// </summary>
        /// <param name="requestId">ИД заявки</param>
        /// <param name="updateUserId">ИД пользователя, запустившего действие</param>
        public static void RemoveTrace(int requestId, int updateUserId)
        {
            Request rObj = RequestModel.GetById(requestId);
            RemoveTrace(rObj, updateUserId);
            
        }

        /// <summary>
        /// Назначить агента
        /// </summary>
        /// <param name="requestId"></param>
        /// <param name="agentId"></param>
        /// <param name="updateUserId"></param>
        public static void SetAgent(int requestId, int agentId, int updateUserId)
        {
            Request rObj = RequestModel.GetById(requestId);
            // Only the agent changes; CompareChanges logs it as assigned or changed. The weight
            // null becomes 0 as elsewhere.
            Upd(rObj.ID, rObj.ClientID, rObj.PlaceFromID, rObj.PlaceFromScope, rObj.StatusID, rObj.UserID, rObj.CompanyID, rObj.ContactAddress, rObj.ContactName, rObj.ContactPhone, rObj.ContactEMail, rObj.Description, rObj.LoadingDateTime, rObj.IsHighPriority, updateUserId, rObj.PrevStatusID, rObj.TraceID, rObj.TraceDate, rObj.TraceAuthorID, rObj.TraceDescription, rObj.SenderName, agentId, rObj.UpdateStatusDate, rObj.ApproximateWeight.HasValue ? (double)rObj.ApproximateWeight : 0);
        }
        /// <summary>
        /// Выставить статус трэйс
        /// </summary>
        /// <param name="requestId">ИД заявки</param>
        /// <param name="traceId">ИД трэйса</param>
        /// <param name="traceDescription">Описание трэйса</param>
        /// <param name="traceAuthorId">ИД пользователя, запустившего действие</param>
        public static void SetTrace(int requestId, int traceId, string traceDescription, int traceAuthorId)
        {
            Request rObj = RequestModel.GetById(requestId);
            SetTrace(rObj, traceId, traceDescription, traceAuthorId);
        }

        /// <summary>
        /// Выставить статус трэйс
        /// </summary>
        /// <param name="rObj">Заявка</param>
        /// <param name="traceId">ИД трэйса</param>
        /// <param name="traceDescription">Описание трэйса</param>
        /// <param name="traceAuthorId">ИД пользователя, запустившего действие</param>
        public static void SetTrace(Request rObj, int traceId, string traceDescription, int traceAuthorId)
        {
            // The status before trace is kept in PrevStatusID so RemoveTrace can return to it;
            // trace date and status date are both set to now.
            if (rObj.StatusArticul.ToUpper() != "TRACE")
            {
                Status status = StatusManager.GetByArticul("trace", StatusScope.Request);
                Upd(rObj.ID, rObj.ClientID, rObj.PlaceFromID, rObj.PlaceFromScope, status.ID, rObj.UserID, rObj.CompanyID, rObj.ContactAddress, rObj.ContactName, rObj.ContactPhone, rObj.ContactEMail, rObj.Description, rObj.LoadingDateTime, rObj.IsHighPriority, traceAuthorId, rObj.StatusID, traceId, DateTime.Now, traceAuthorId, traceDescription, rObj.SenderName, rObj.AgentID, DateTime.Now, rObj.ApproximateWeight.HasValue ? rObj.ApproximateWeight.Value : 0);
            }
            else
            {
                throw new Exception("Заявка уже в состоянии трэйс");
            }
        }

        /// <summary>
        /// Установка нового статуса
        /// </summary>
        /// <param name="rObj">Заявка</param>
        /// <param name="status">Новый статус</param>
        public static void SetStatus(Request rObj, Status status, int editUserId)
        {
            // Trace cannot be set here because it also needs trace ID, author and description; use
            // SetTrace. Trace fields are left as they are.
            if (status.Articul.ToUpper() != "TRACE")
            {
                Upd(rObj.ID, rObj.ClientID, rObj.PlaceFromID, rObj.PlaceFromScope, status.ID, rObj.UserID, rObj.CompanyID, rObj.ContactAddress, rObj.ContactName, rObj.ContactPhone, rObj.ContactEMail, rObj.Description, rObj.LoadingDateTime, rObj.IsHighPriority, editUserId, rObj.StatusID, rObj.TraceID, rObj.TraceDate, rObj.TraceAuthorID, rObj.TraceDescription, rObj.SenderName, rObj.AgentID, DateTime.Now, rObj.ApproximateWeight.HasValue ? rObj.ApproximateWeight.Value : 0);
            }
            else
            {
                throw new Exception("Для выставления трэйса надо воспользоваться функцией SetTrace");
            }
        }

        /// <summary>
        /// Установка нового статуса
        /// </summary>
        /// <param name="requestID"></param>
        /// <param name="status"></param>
        public static void SetStatus(int requestID, Status status, int editUserId)
        {
            Request rObj = RequestManager.GetById(requestID);
            SetStatus(rObj, status, editUserId);
        }
        #endregion Действия над заявкой

        /// <summary>
        /// Writes one history entry per changed field, each with the same user and request number.
        /// </summary>
        protected static void CompareChanges(Request oldObj, Request newObj, int userId)
        {
            List<string> changes = new List<string>();
            // Only assigning and switching agents are logged; removing an agent adds no entry.
            if (!oldObj.AgentID.HasValue && newObj.AgentID.HasValue)
            {
                changes.Add("Назначен агент. " + newObj.AgentName);
            }
            if (oldObj.AgentID.HasValue && newObj.AgentID.HasValue && oldObj.AgentID!=newObj.AgentID)
            {
                changes.Add("Изменился агент. Был: " + oldObj.AgentName + " стал: " + newObj.AgentName);
            }
            if (oldObj.SenderName != newObj.SenderName)
            {
                changes.Add("Изменился отправитель. Был:" + oldObj.SenderName + " стал:" + newObj.SenderName);
            }
            // Only setting a trace is logged; clearing it shows up only as the status change.
            if (!oldObj.TraceID.HasValue && newObj.TraceID.HasValue)
            {
                changes.Add("Назначен трэйс. Имя трэйса: " + newObj.TraceName);
            }
            if (oldObj.ClientID != newObj.ClientID)
            {
                string oldClientName = "Не привязан";
                if (oldObj.ClientID.HasValue)
                {
                    oldClientName = oldObj.ClientName;
                }
                string newClientName = "Не привязан";
                if (newObj.ClientID.HasValue)
                {
                    newClientName = newObj.ClientName;
                }
                changes.Add("Изменился клиент. Был: " + oldClientName + " стал: " + newClientName);
            }

            // Both ID and scope must differ for the place change to be logged; a change of only
            // one of them adds no entry.
            if (oldObj.PlaceFromID != newObj.PlaceFromID && oldObj.PlaceFromScope != newObj.PlaceFromScope)
            {
                changes.Add("Изменилось место отправки. Было: " + oldObj.FromName + " стало: " + newObj.FromName);
            }
            if (oldObj.StatusID != newObj.StatusID)
            {
                changes.Add("Изменился статус заявки. Был: " + oldObj.StatusName + " стал: " + newObj.StatusName);
            }
            if (oldObj.CompanyID != newObj.CompanyID)
            {
                changes.Add("Изменилась компания - оператор. Была: " + oldObj.CompanyName + " стала: " + newObj.CompanyName);
            }
            if (oldObj.ContactAddress != newObj.ContactAddress)
            {
                changes.Add("Изменился контактный адрес. Был: " + oldObj.ContactAddress + " стал: " + newObj.ContactAddress);
            }
            if (oldObj.ContactName != newObj.ContactName)
            {
                changes.Add("Изменилось имя контакта. Было: " + oldObj.ContactName + " стало: " + newObj.ContactName);
            }
            if (oldObj.ContactEMail != newObj.ContactEMail)
            {
                changes.Add("Изменился контактный EMail. Был: " + oldObj.ContactEMail + " стал: " + newObj.ContactEMail);
            }
            if (oldObj.ContactPhone != newObj.ContactPhone)
            {
                changes.Add("Изменился контактный телефон. Был: " + oldObj.ContactPhone + " стал: " + newObj.ContactPhone);
            }
            if (oldObj.Description != newObj.Description)
            {
                changes.Add("Изменилось описание. Было: " + oldObj.Description + " стало: " + newObj.Description);
            }
            // Loading time is compared as text, so changes that do not show in LoadingDateTimeStr
            // are not logged.
            if (oldObj.LoadingDateTimeStr != newObj.LoadingDateTimeStr)
            {
                changes.Add("Изменилась дата и время забора груза. Была: " + oldObj.LoadingDateTimeStr + " стала: " + newObj.LoadingDateTimeStr);
            }
            if (oldObj.IsHighPriority != newObj.IsHighPriority)
            {
                changes.Add("Изменилась важность заявки. Была: " + oldObj.IsHighPriorityStr + " стала: " + newObj.IsHighPriorityStr);
            }
            foreach (string message in changes)
            {
                HistoryManager.Add(oldObj.ID, HistoryScope.Request, message, userId, oldObj.ID.ToString(), true);
            }
        }
        #region GetBy... & others

        /// <summary>
        /// Получить список заявок по ID кома, создавшего задявку
        /// </summary>
        /// <param name="userID">ID пользователя, создавшего заявки</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByUserID(int userID)
        {
            return RequestManager.GetByUserID(userID);
        }

        /// <summary>
        /// Получить список заявок соз заданным ID кома, создавшего задявку, и конкретного статуса
        /// </summary>
        /// <param name="userID">ID пользователя, создавшего заявки</param>
        /// <param name="statusID">ID статуса заявки</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByUserIDAndStatus(int userID, int statusID)
        {
            return RequestManager.GetByUserIDAndStatus(userID, statusID);
        }

        /// <summary>
        /// Получить список заявок по заданным ID клиента, конкретному статусу, ID объекта вывоза и его типу
        /// </summary>
        /// <param name="clientID">ID клиента</param>
        /// <param name="statusID">ID статуса заявки</param>
        /// <param name="placeFromID">ID объекта вывоза</param>
        /// <param name="placeFromScope">тип объекта вывоза</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByClientIDAndStatusAndPlaceFrom(int? clientID, int statusID, int placeFromID, RegionsBindingScope placeFromScope)
        {
            return RequestManager.GetByClientIDAndStatusAndPlaceFrom(clientID, statusID, placeFromID, placeFromScope);
        }

        /// <summary>
        /// Получить список заявок по заданным ID клиента, конкретному статусу, ID объекта вывоза и его типу
        /// </summary>
        /// <param name="clientID">ID клиента</param>
        /// <param name="statusesIDs">Список ID статусов заявки</param>
        /// <param name="placeFromID">ID объекта вывоза</param>
        /// <param name="placeFromScope">тип объекта вывоза</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByClientIDAndPlaceFromAndStatuses(int? clientID, List<int> statusesIDs, int placeFromID, RegionsBindingScope placeFromScope,DateTime loadingDateTimeFrom,DateTime loadingDateTimeTo)
        {
            return RequestManager.GetByClientIDAndPlaceFromAndStatuses(clientID, statusesIDs, placeFromID, placeFromScope,loadingDateTimeFrom,loadingDateTimeTo);
        }

        /// <summary>
        /// Получить список заявок по ID и типу объекта вывоза и дате заявки
        /// </summary>
        /// <param name="placeFromID">ID объекта вывоза</param>
        /// <param name="placeFromScope">тип объекта вывоза</param>
        /// <param name="startDate">Дата начала периода</param>
        /// <param name="endDate">Дата окончания периода</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByPlaceFrom(int placeFromID, RegionsBindingScope placeFromScope, DateTime startDate, DateTime endDate)
        {
            return RequestManager.GetByPlaceFrom(placeFromID, placeFromScope, startDate, endDate);
        }

        /// <summary>
        /// Получить список заявок по ID и типу объекта вывоза и ID и типу объекта назначения за указанный период
        /// </summary>
        /// <param name="placeFromID">ID объекта вывоза</param>
        /// <param name="placeFromScope">тип объекта вывоза</param>
        /// <param name="placeToID">ID объекта назначения</param>
        /// <param name="placeToScope">тип объекта назначения</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByPlaceFromAndPlaceTo(int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, DateTime startDate, DateTime endDate)
        {
            return RequestManager.GetByPlaceFromAndPlaceTo(placeFromID, placeFromScope, placeToID, placeToScope, startDate, endDate);
        }
        /// <summary>
        /// Получить список заявок по ID и типу объекта назначения и дате заявки
        /// </summary>
        /// <param name="placeToID">ID объекта назначения</param>
        /// <param name="placeToScope">тип объекта назначения</param>
        /// <param name="startDate">Дата начала периода</param>
        /// <param name="endDate">Дата окончания периода</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByPlaceTo(int placeToID, RegionsBindingScope placeToScope, DateTime startDate, DateTime endDate)
        {
            return RequestManager.GetByPlaceTo(placeToID, placeToScope, startDate, endDate);
        }

        /// <summary>
        /// Получить список заявок по ID и типу объекта вывоза, а также ID статуса
        /// </summary>
        /// <param name="placeFromID">ID объекта вывоза</param>
        /// <param name="statusId">ID статуса</param>
        /// <param name="placeFromScope">тип объекта вывоза</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByPlaceFromAndStatus(int placeFromID, int statusId, RegionsBindingScope placeFromScope)
        {
            return RequestManager.GetByPlaceFromAndStatus(placeFromID, statusId, placeFromScope);
        }

        /// <summary>
        /// Получить список заявок по ID и типу объекта назначения, а также ID статуса
        /// </summary>
        /// <param name="placeToID">ID объекта назначения</param>
        /// <param name="statusId">ID статуса</param>
        /// <param name="placeToScope">тип объекта назначения</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByPlaceToAndStatus(int placeToID, int statusId, RegionsBindingScope placeToScope)
        {
            return RequestManager.GetByPlaceToAndStatus(placeToID, statusId, placeToScope);
        }

        /// <summary>
        /// Получить список заявок по списку статусов
        /// </summary>
        /// <param name="statuses">список статусов</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByStatuses(string statuses)
        {
            return RequestManager.GetByStatuses(statuses);
        }

        /// <summary>
        /// Получить список заявок по списку статусов
        /// </summary>
        /// <param name="statuses">список статусов</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByStatusesAndDateInterval(string statuses, DateTime startDate, DateTime endDate)
        {
            return RequestManager.GetByStatusesAndDateInterval(statuses, startDate, endDate);
        }

        /// <summary>
        /// Получить заявку по ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Request GetById(int id)
        {
            return RequestManager.GetById(id);
        }

        /// <summary>
        /// Получить заявки по ID и типу объекта вывоза и ID и типу объекта назначения и ID статуса
        /// </summary>
        /// <param name="placeFromID">ID объекта вывоза</param>
        /// <param name="placeFromScope">тип объекта вывоза</param>
        /// <param name="placeToID">ID объекта назначения</param>
        /// <param name="placeToScope">тип объекта назначения</param>
        /// <param name="statusID">ID статуса</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByPlaceFromAndPlaceToAndStatus(int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, int statusID)
        {
            return RequestManager.GetByPlaceFromAndPlaceToAndStatus(placeFromID, placeFromScope, placeToID, placeToScope, statusID);
        }
        /// <summary>
        /// Получить список заявок по ID пользователей клиента/агента и статусам
        /// </summary>
        /// <param name="contragents">строка с ID пользователей /например, "1,2,3"/, разделенными запятыми</param>
        /// <param name="statuses">строка с ID статусов /например, "1,2,3"/, разделенными запятыми</param>
        /// <returns>Список заявок</returns>
        public static List<Request> GetByContragentsAndStatuses(string contragents, string statuses)
        {
            return RequestManager.GetByContragentsAndStatuses(contragents, statuses);
        }
        /// <summary>
        /// Получить заявки, выполненые агентом, для включения в счет
        /// </summary>
        /// <param name="agentId">ИД агента</param>
        /// <returns></returns>
        public static List<Request> GetAvaliableToAgentInvoice(int agentId, DateTime from, DateTime to)
        {
            return RequestManager.GetAvaliableToAgentInvoice(agentId, from, to);
        }
        #endregion GetBy... & others

    }
}
