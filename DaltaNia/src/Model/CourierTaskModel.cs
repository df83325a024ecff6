/*
 * Runs the business steps around courier tasks: storage goes through CourierTaskManager, and this
 * class adds history entries and status changes on the linked bill or request. A task's objectId
 * is read as a bill ID when isDelivery is true and as a request ID otherwise. Add, Upd and Del
 * each read or write the task first and then write HistoryManager entries. CloseTask drives Upd
 * with isClose set and then moves the linked bill or request to its final status. Add may call
 * itself once to create a return-documents pickup task.
 */
namespace DaltaNia.Model
{
    using DaltaNia.Data;
    using DaltaNia.Manager;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class CourierTaskModel
    {
        public static List<CourierTaskStatus> GetAllStatuses()
        {
            // Lists every task status in a fixed order: Active, Failure, Success.
            return new List<CourierTaskStatus> { CourierTaskStatus.Active, CourierTaskStatus.Failure, CourierTaskStatus.Success };
        }

        public static List<CourierTaskStatus> GetAllActiveStatuses()
        {
            // Active is the only status counted as open.
            return new List<CourierTaskStatus> { CourierTaskStatus.Active };
        }

        public static CourierTaskStatus GetStatus(string statusStr)
        {
            return CourierTaskManager.GetStatus(statusStr);
        }

        public static string GetStatusString(CourierTaskStatus status)
        {
            return CourierTaskManager.GetStatusString(status);
        }

        public static CourierTaskObjectScope GetObjectScope(string objectScopeStr)
        {
            return CourierTaskManager.GetObjectScope(objectScopeStr);
        }

        public static string GetObjectScopeString(CourierTaskObjectScope objectScope)
        {
            return CourierTaskManager.GetObjectScopeString(objectScope);
        }

        public static CourierTask GetByID(int id)
        {
            return CourierTaskManager.GetByID(id);
        }

        public static void Del(int id, int authorId)
        {
            // The task is loaded before deletion so that its courier name and delivery flag can
            // still be read for the history entry.
            CourierTask item = GetByID(id);
            CourierTaskManager.Del(id, authorId);
            
            // sendType is the accusative form of the task kind used inside the history message. It
            // is "забор" for a pickup and "доставку" for a delivery.
            string sendType = "забор";
            if (item.IsDelivery)
            {
                sendType = "доставку";
                // Both branches write the same text apart from sendType. The history is keyed to
                // the deleted task's own ID.
                HistoryManager.Add(item.ID, HistoryScope.CourierTask, "Удалено задание курьеру "+item.CourierLFP+" на "+sendType, authorId, item.ID.ToString());
            }
            else
            {
                HistoryManager.Add(item.ID, HistoryScope.CourierTask, "Удалено задание курьеру " + item.CourierLFP + " на " + sendType, authorId, item.ID.ToString());
            }
        }

        public static int Add(
                    int objectId, CourierTaskObjectScope objectScope, int managerId,
                    int courierId, bool isDelivery, CourierTaskStatus status,
                    string address, DateTime executionDate, int placeId, RegionsBindingScope placeScope,
                    bool isHighPriority, string contactName, string contactEMail, string contactPhone, string description,
                    string contactCompany, double? paySumm, int? numberOfSeats, double? weight, string objectIDDisplay,
                    int authorId)
        {
            // The task is stored first, so ctNewId is available to key every history entry written
            // below.
            int ctNewId = CourierTaskManager.Add(
                     objectId, objectScope, managerId,
                     courierId, isDelivery, status,
                     address, executionDate, placeId, placeScope,
                     isHighPriority, contactName, contactEMail, contactPhone, description,
                     contactCompany, paySumm, numberOfSeats, weight, objectIDDisplay,
                     authorId);

            var courierObj = CourierManager.GetByID(courierId, true);

            string sendType = "забор";
            if (isDelivery)
            {
                sendType = "доставку";
                
                Status s = StatusModel.GetByArticul(StatusArticul.delivery, StatusScope.Bill);
                // For a delivery, objectId is a bill ID, and that bill moves to the delivery
                // status as soon as the task is assigned.
                BillModel.SetStatus(objectId, s, authorId, false);
            }
            //назначение задания куриеру пишется в Историю задания курьеру и в историю накладной (только для накладных)
            HistoryManager.Add(ctNewId, HistoryScope.CourierTask, "Назначено задание курьеру " + courierObj.FullName + " на " + sendType + " груза.", authorId, ctNewId.ToString());
            // For a pickup, objectId is a request ID. The request moves to the execute status only
            // when its current articul, compared in upper case, is "CREATE". A request already in
            // any other status is left unchanged.
            if (!isDelivery)
            {//в случае подачи заявки курьеру, перевести ее в статус ВЫПОЛНЯЕТСЯ, если исходно ее статус "СОЗДАНИЕ"
                Request rqForChangeStatus = RequestModel.GetById(objectId);
                if (rqForChangeStatus.StatusArticul.ToUpper() == "CREATE")
                {
                    Status s = StatusModel.GetByArticul(StatusArticul.execute, StatusScope.Request);
                    RequestModel.SetStatus(rqForChangeStatus.ID, s, authorId);
                }
            }

            //cоздание дополнительной накладной с посылкой документов
            if (isDelivery)
            {
                //при ДОСТАВКЕ
                if (BillExServiceModel.GetByBillID(objectId).Find(p => p.ExServiceArticul == ExServiceArticul.ReturnDocuments) != null)
                {
                    // Returns the bill whose ID was passed as objectId.
                    Bill bill = BillModel.GetByID(objectId);
                    //накладная заполнена на 100%
                    if (!bill.IsUncomplete)
                    {
                        // The return bill's public ID is the original one with "v" appended, so
                        // "123432" gives "123432v". Looking it up by that ID keeps a repeated
                        // assignment from creating a second copy.
                        Bill billV = BillModel.GetByIDPub(bill.IDPub + "v");
                        //только в случае, что ее не сделали ранее, если сделали - ничего не делать
                        if (billV == null)
                        {
                            //создание новой заявки
                            Request rqOld = bill.Request;
                            // Return bills use the cargo type found by the name "Business Pack".
                            CargoType cgtDoc = CargoTypeManager.GetByName("Business Pack", true);
                            // The new request is placed at the delivered bill's destination, with
                            // the bill's recipient contacts, and is dated on the same execution
                            // date as the delivery. PlaceToID and PlaceToScope must have values
                            // here, because .Value throws otherwise.
                            int rqNewId = RequestModel.Add(
                                rqOld.ClientID, bill.PlaceToID.Value, bill.PlaceToScope.Value, authorId,
                                rqOld.CompanyID, bill.ContactAddress, bill.ContactName, bill.ContactPhone, bill.ContactEMail,
                                "Возврат документов по накладной " + bill.IDPub, executionDate,
                                rqOld.IsHighPriority, bill.ContactCompany, bill.ConsolidationAgentID);

                            //создание новой накладной
                            Status billStatus = BillModel.GetStartBillStatus(false);
                            // The return bill runs from the recipient back to the original
                            // request's PlaceFrom, with the original request's contacts. Its seat
                            // count is 1, and it keeps the delivery times, pay type, service and
                            // project of the main bill.
                            int newBillID = BillModel.Add(bill.IDPub + "v", rqNewId, rqOld.PlaceFromID, rqOld.PlaceFromScope, authorId,
                                rqOld.ContactAddress, rqOld.ContactName, rqOld.ContactPhone, rqOld.ContactEMail,
                                "Возврат документов по накладной " + bill.IDPub, 1, null, null, null, null, 0, 0,
                                bill.DeliveryTimeMin, bill.DeliveryTimeMax, cgtDoc.ID, bill.PayTypeID, bill.ServiceID,
                                billStatus.ID, rqOld.SenderName, null, null, null,
                                "Накладная создана по услуге возврат документов. Ее стоимость учтена в расчете тарифа основной накладной", bill.ProjectName);

                            //создание нового задания автоматически
                            CourierTaskModel.Add(rqNewId, CourierTaskObjectScope.Request, managerId, courierId, false, CourierTaskStatus.Active,
                            address, executionDate, placeId, placeScope, isHighPriority, contactName, contactEMail, contactPhone, "Забор возвратных документов по накладной " + bill.IDPub, contactCompany, null, null, null, rqNewId.ToString(), authorId);
                            // The note goes into the original bill's history, not the new bill's.
                            // Its last argument is true here, whereas the skipped-case entries
                            // below pass no such argument.
                            HistoryManager.Add(objectId, HistoryScope.Bill, "Создана возвратная накладная " + bill.IDPub + "v. Назначено задание курьеру на забор возвратных документов", authorId, bill.IDPub + "v", true);
                        }
                        //пишется в истории следующим сообщением: Создана возвратная накладная № 123432v (или та же комментарий: Возвратная накладная уже была сформирована ранее. Этот этап пропущен)
                        else
                        {
                            HistoryManager.Add(bill.ID, HistoryScope.Bill, "Возвратная накладная уже была сформирована ранее. Этот этап пропущен", authorId, bill.IDPub);
                        }
                    }
                    //накладная не заполнена на 100%
                    else
                    {
                        //пишется в истории следующим сообщением: Не удалось автоматически сформировать возвратную накладную т.к. основная накладная заполнена не полностью
                        HistoryManager.Add(bill.ID, HistoryScope.Bill, "Не удалось автоматически сформировать возвратную накладную т.к. основная накладная заполнена не полностью", authorId, bill.IDPub);
                    }
                }
            }
            // Returns only the ID of the task requested by the caller. The ID of any return pickup
            // task created above is not returned.
            return ctNewId;
        }

        public static void Add(CourierTask addObj, int authorId)
        {
            // Goes through the full Add, so an object-based call gets the same status changes,
            // history entries and return-bill logic.
            CourierTaskModel.Add(
                 addObj.ObjectID, addObj.ObjectScope, addObj.ManagerID,
                 addObj.CourierID, addObj.IsDelivery, addObj.Status,
                 addObj.Address, addObj.ExecutionDate, addObj.PlaceID, addObj.PlaceScope,
                 addObj.IsHighPriority, addObj.ContactName, addObj.ContactEMail, addObj.ContactPhone, addObj.Description,
                 addObj.ContactCompany, addObj.PaySumm, addObj.NumberOfSeats, addObj.Weight, addObj.ObjectIDDisplay,
                 authorId);
        }
        /// <summary>
        /// закрыть сопутствующую задачу курьеру при закрытии связанной заявки, которая появилась вследствии откладывания Заявки, начатой круерами
        /// </summary>
        public static void CloseTask(CourierTask ctObj, CourierTaskStatus status, DateTime? executedDate, string clientLFP, int authorId)
        {
            // Rewrites the task with all its stored fields except status, close date and delivery
            // data. The close date is set to DateTime.Now and isClose to true. Upd therefore
            // writes a single "closed" history entry and does no field-by-field comparison.
            CourierTaskModel.Upd(
                        ctObj.ID, ctObj.ObjectID, ctObj.ObjectScope, ctObj.ManagerID, ctObj.CourierID, ctObj.IsDelivery,
                        status, ctObj.Address, ctObj.ExecutionDate, ctObj.PlaceID, ctObj.PlaceScope,
                        ctObj.IsHighPriority, ctObj.ContactName, ctObj.ContactEMail, ctObj.ContactPhone, ctObj.Description,
                        ctObj.Comment, DateTime.Now, true, ctObj.ContactCompany, ctObj.PaySumm,
                        ctObj.NumberOfSeats, ctObj.Weight, executedDate, clientLFP, authorId);

            // A successful delivery marks the bill as delivery-complete and records the
            // recipient's name in the bill history. The hand-over date is added only when
            // executedDate has a value.
            if (ctObj.IsDelivery && status == CourierTaskStatus.Success)
            {
                Status s = StatusModel.GetByArticul(StatusArticul.deliverycomplete, StatusScope.Bill);
                BillModel.SetStatus(ctObj.ObjectID, s, authorId, false);

                string text = "Груз доставлен получателю. Ф.И.О. получателя: " + clientLFP + ". ";
                if (executedDate.HasValue)
                {
                    text += "Дата вручения: " + executedDate.Value;
                }
                HistoryManager.Add(ctObj.ObjectID, HistoryScope.Bill, text, authorId, ctObj.ObjectIDDisplay, true);
            }

            // A successful pickup closes the linked request. A Failure or Active status changes
            // only the task itself.
            if (!ctObj.IsDelivery && status == CourierTaskStatus.Success)
            {
                
                Status s = StatusModel.GetByArticul(StatusArticul.close, StatusScope.Request);
                RequestModel.SetStatus(ctObj.ObjectID, s, authorId);
            }
        }

        public static void Upd(
            int id, int objectId, CourierTaskObjectScope objectScope, int managerId, int courierId, bool isDelivery, CourierTaskStatus status,
            string address, DateTime executionDate, int placeId, RegionsBindingScope placeScope, bool isHighPriority, string contactName,
            string contactEMail, string contactPhone, string description, string comment, DateTime? closeDate, bool isClose,
            string contactCompany, double? paySumm, int? numberOfSeats, double? weight, DateTime? executedDate, string clientLFP, int authorId)
        {
            // The stored task is read before the update so that CompareChanges has the old values
            // to compare against.
            CourierTask oldObj = CourierTaskModel.GetByID(id);

            CourierTaskManager.Upd(
                         id, objectId, objectScope, managerId,
                         courierId, isDelivery, status,
                         address, executionDate, placeId, placeScope,
                         isHighPriority, contactName, contactEMail, contactPhone, description, comment, closeDate, isClose,
                         contactCompany, paySumm, numberOfSeats, weight, executedDate, clientLFP, authorId);

            var courierObj = CourierManager.GetByID(courierId, true);

            string sendType = "забор";
            if (isDelivery)
            {
                sendType = "доставку";
            }

            // A close records a single "closed" entry. Any other update records a generic
            // "changed" entry followed by one entry for each field that changed.
            if (isClose)
            {
                HistoryManager.Add(id, HistoryScope.CourierTask, "Закрыто задание курьеру " + courierObj.FullName + " на " + sendType + " груза.", authorId, id.ToString());
            }
            else
            {
                HistoryManager.Add(id, HistoryScope.CourierTask, "Изменено задание курьеру " + courierObj.FullName + " на " + sendType + " груза.", authorId, id.ToString());
                // The task is reloaded from storage rather than built from the arguments, so
                // derived values such as CourierLFP and StatusString match what was actually
                // saved.
                CourierTask newObj = CourierTaskManager.GetByID(id);
                CompareChanges(oldObj, newObj, authorId);
            }
        }

        /// <summary>
        /// Each field that differs adds its own history entry, in the fixed order of the checks
        /// below. Text fields are compared with ordinal string equality, so a change in letter case
        /// alone also counts as a change.
        /// </summary>
        protected static void CompareChanges(CourierTask oldObj, CourierTask newObj, int userId)
        {
            List<string> justChanges = new List<string>();
            if (oldObj.ExecutedDateStr != newObj.ExecutedDateStr)
            {
                justChanges.Add("Дата выполнения задачи: " + newObj.ExecutedDateStr);
            }

            // A binding change is logged only when both the object ID and its scope differ. A new
            // ID under the same scope produces no entry.
            if (oldObj.ObjectID != newObj.ObjectID && oldObj.ObjectScope != newObj.ObjectScope)
            {
                justChanges.Add("Изменилась привязка к объекту задачи. Было: " + oldObj.ObjectScopeString + " №:" + oldObj.ObjectID.ToString() + " стало: " + newObj.ObjectScopeString + " №:" + newObj.ObjectID.ToString());
            }


            if (oldObj.CourierID != newObj.CourierID)
            {
                justChanges.Add("Изменился курьер. Был: " + oldObj.CourierLFP + " стал: " + newObj.CourierLFP);
            }


            if (oldObj.Status != newObj.Status)
            {
                justChanges.Add("Изменился статус задачи. Был: " + oldObj.StatusString + " стал: " + newObj.StatusString);
            }

            if (oldObj.Address != newObj.Address)
            {
                justChanges.Add("Изменился адрес. Был: " + oldObj.Address + " стал: " + newObj.Address);
            }

            if (oldObj.ExecutionDate != newObj.ExecutionDate)
            {
                justChanges.Add("Изменилось время выполнения задачи. Было: " + oldObj.ExecutionDateStr + " стало: " + newObj.ExecutionDateStr);
            }

            // Likewise, a region change is logged only when both the place ID and the place scope
            // differ.
            if (oldObj.PlaceID != newObj.PlaceID && oldObj.PlaceScope != newObj.PlaceScope)
            {
                justChanges.Add("Изменился регион задачи. Был: " + oldObj.PlaceName + " стал: " + newObj.PlaceName);
            }


            if (oldObj.IsHighPriority != newObj.IsHighPriority)
            {
                justChanges.Add("Изменился приоритет задачи. Был: " + oldObj.IsHighPriorityString + " стал: " + newObj.IsHighPriorityString);
            }

            if (oldObj.ContactName != newObj.ContactName)
            {
                justChanges.Add("Изменилось контактное лицо задачи. Было: " + oldObj.ContactName + " стало: " + newObj.ContactName);
            }

            if (oldObj.ContactEMail != newObj.ContactEMail)
            {
                justChanges.Add("Изменился EMail контактного лица задачи. Был: " + oldObj.ContactEMail + " стал: " + newObj.ContactEMail);
            }

            if (oldObj.ContactPhone != newObj.ContactPhone)
            {
                justChanges.Add("Изменился телефон контактного лица задачи. Был: " + oldObj.ContactPhone + " стал: " + newObj.ContactPhone);
            }

            if (oldObj.Description != newObj.Description)
            {
                justChanges.Add("Изменилось описание задачи. Было: " + oldObj.Description + " стало: " + newObj.Description);
            }

            //запись истории
            foreach (string change in justChanges)
            {
                HistoryManager.Add(oldObj.ID, HistoryScope.CourierTask, change, userId, oldObj.ID.ToString());
            }
        }

        public static List<CourierTask> GetByObjectID(int objectId, CourierTaskObjectScope objectScope)
        {
            return CourierTaskManager.GetByObjectID(objectId, objectScope);
        }

        public static List<CourierTask> GetByManagerID(int managerId)
        {
            return CourierTaskManager.GetByManagerID(managerId);
        }

        public static List<CourierTask> GetByPlaceIDAndStatus(int placeId, RegionsBindingScope placeScope, CourierTaskStatus status)
        {
            return CourierTaskManager.GetByPlaceIDAndStatus(placeId, placeScope, status);
        }

        public static List<CourierTask> GetByIsDeliveryAndStatus(bool isDelivery, CourierTaskStatus status)
        {
            return CourierTaskManager.GetByIsDeliveryAndStatus(isDelivery, status);
        }

        /// <summary>
        /// Converts skip and take into 1-based inclusive row bounds. For example, skip 20 and take
        /// 10 give rows 21 to 30. take without skip starts at 1, so take 10 gives rows 1 to 10.
        /// </summary>
        public static List<CourierTask> CourierTaskGetToCourierTasksJournal(int placeID, RegionsBindingScope placeScope, DateTime dateFrom, DateTime dateTo, int? take, int? skip,
            string userAgentsIDsStr, string orderBy, bool showTaskIsDelivery, bool showTaskIsFence, List<CourierTaskStatus> avalStatuses, int managerId, string searchStr)
        {
            // An empty search string becomes null before it is passed on. A string of spaces is
            // passed on unchanged.
            if (searchStr == string.Empty)
                searchStr = null;

            int? startRow = null;
            if (skip != null)
                startRow = skip + 1;

            int? endRow = null;
            if (take != null)
                endRow = (startRow ?? 1) + take - 1;

            string avalStatusesStr = string.Empty;

            // Joins the status strings with ";" and drops the trailing separator, so two statuses
            // give "a;b". An empty list gives an empty string. avalStatuses must not be null,
            // because foreach would throw.
            foreach (CourierTaskStatus ts in avalStatuses)
            {
                avalStatusesStr += GetStatusString(ts) + ";";
            }
            if (avalStatusesStr.Length > 0)
                avalStatusesStr = avalStatusesStr.Substring(0, avalStatusesStr.Length - 1);

            return CourierTaskManager.CourierTaskGetToCourierTasksJournal(placeID, placeScope, dateFrom, dateTo, startRow, endRow,
            userAgentsIDsStr, orderBy, showTaskIsDelivery, showTaskIsFence, avalStatusesStr, managerId, searchStr);

        }

        public static List<CourierTask> GetByPlaceID(int placeId, RegionsBindingScope placeScope)
        {
            return CourierTaskManager.GetByPlaceID(placeId, placeScope);
        }

        public static List<CourierTask> GetByCourierIDAndDateInterval(int courierId, DateTime dateFrom, DateTime dateTo, bool isDelivery)
        {
            return CourierTaskManager.GetByCourierIDAndDateInterval(courierId,dateFrom ,dateTo,isDelivery);
        }
    }
}
