/*
 * Runs the business rules for consolidations, which are groups of bills shipped together: creating
 * them, moving them through statuses, setting and removing trace, choosing a carrier route and
 * keeping their bill and special-marking sets in step with the caller's input. Reads and writes go
 * through ConsolidationManager. Almost every change is funnelled into Upd. Upd reads the record
 * before and after the write, turns the differences into history entries through CompareChanges,
 * and then cascades the new consolidation status onto the member bills through BillModel. Status
 * transitions are keyed on status articul strings, compared in upper case. CheckPossibleAction
 * states which transitions are allowed, but the mutating methods do not call it themselves.
 */
using System;
using System.Collections.Generic;
using DaltaNia.Data;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    /// <summary>
    /// Stateless static facade; every method works on ids or on Consolidation objects passed in, so
    /// any cached Consolidation a caller holds can be stale after a call here.
    /// </summary>
    public class ConsolidationModel
    {
        #region Операции с консолидациями

        /// <summary>
        /// Проверка допустимости выполнения действия
        /// </summary>
        /// <param name="cObj"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static bool CheckPossibleAction(Consolidation cObj, ConsolidationAvaliableActions action)
        {
            // Starts as false, so any action value not handled by the switch is reported as not
            // allowed.
            bool res = false;

            switch (action)
            {
                case (ConsolidationAvaliableActions.AcceptToStore):
                    // ToUpper makes the articul match case-insensitive, so a stored "transit" or
                    // "Transit" both qualify; only a consolidation currently in transit can be
                    // accepted to the store.
                    if (cObj.StatusArticul.ToUpper() == "TRANSIT")
                        res = true;
                    break;
                // Creation does not depend on the object's state, so cObj is not read for this
                // action.
                case (ConsolidationAvaliableActions.Create):
                    res = true;
                    break;
                case (ConsolidationAvaliableActions.Edit):
                    // Edit is allowed for an active consolidation that is not in trace; SetTrace
                    // below uses exactly the same condition.
                    if (cObj.StatusIsActive && !cObj.StatusIsTrace)
                        res = true;
                    break;
                case (ConsolidationAvaliableActions.RemoveTrace):
                    // RemoveTrace is the mirror of SetTrace: the consolidation must be active and
                    // currently traced.
                    if (cObj.StatusIsActive && cObj.StatusIsTrace)
                        res = true;
                    break;
                case (ConsolidationAvaliableActions.SetTrace):
                    if (cObj.StatusIsActive && !cObj.StatusIsTrace)
                        res = true;
                    break;
                case (ConsolidationAvaliableActions.SelectRoute):
                    // Route selection is allowed only straight after creation; SelectRoute itself
                    // then moves the status to SELECTROUTE.
                    if (cObj.StatusArticul.ToUpper() == "CREATE")
                        res = true;
                    break;
                case (ConsolidationAvaliableActions.SetTransit):
                    // Going to transit requires a chosen route first, so the expected order is
                    // CREATE, then SELECTROUTE, then TRANSIT, then AcceptToStore.
                    if (cObj.StatusArticul.ToUpper() == "SELECTROUTE")
                        res = true;
                    break;
            }

            // The result is only a permission check; nothing is written here.
            return res;
        }

        /// <summary>
        /// Добавляет специальную маркировку
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="updateUserId"></param>
        public static void AddSpecialMarking(int id, SpecialMarkingTypes type, int updateUserId)
        {
            // The marking is written first. The type's definition is then looked up only to get a
            // readable name for the history line.
            ConsolidationManager.AddSpecialMarking(id, type, updateUserId);

            // The definition is fetched by the type articul, not by a record id; its Name goes
            // into the history text.
            ConsolidationSpecialMarking sm = ConsolidationSpecialMarkingManager.GetByArticul(type);
            // History is recorded under the consolidation scope with the consolidation id as both
            // the owner and the reference string.
            HistoryManager.Add(id, HistoryScope.Consolidation, "Добавлена спец. маркировка " + sm.Name, updateUserId, id.ToString(), false);
        }

        /// <summary>
        /// Удаляет спец. маркер
        /// </summary>
        /// <param name="consolidationId"></param>
        /// <param name="specialMarkingId"></param>
        /// <param name="updateUserId"></param>
        public static void DelSpecialMarking(int consolidationId, int specialMarkingId, int updateUserId)
        {
            // After deletion, the marking's definition is still fetched by specialMarkingId to
            // name it in the history entry, so that id must identify a record GetByID can return.
            ConsolidationManager.DelSpecialMarking(consolidationId, specialMarkingId, updateUserId);

            ConsolidationSpecialMarking sm = ConsolidationSpecialMarkingManager.GetByID(specialMarkingId);
            HistoryManager.Add(consolidationId, HistoryScope.Consolidation, "Удлена спец. маркировка " + sm.Name, updateUserId, consolidationId.ToString(), false);
        }

        /// <summary>
        /// Ставит FriendShipId
        /// </summary>
        /// <param name="id"></param>
        /// <param name="frId"></param>
        /// <param name="authorId"></param>
        public static void AddFRID(int id, int frId, int authorId)
        {
            // Stores the external number first, then logs it.
            ConsolidationManager.AddFRID(id, frId);
            // Unlike the other history calls here, the reference string is the external number
            // frId rather than the consolidation id.
            HistoryManager.Add(id, HistoryScope.Consolidation, "Консолидация продублирована в БД Friendship. Присвоен номер " + frId.ToString(), authorId, frId.ToString(), false);
        }

        /// <summary>
        /// Добавляет консолидацию
        /// </summary>
        /// <param name="sealNumber"></param>
        /// <param name="placeFromID"></param>
        /// <param name="placeFromScope"></param>
        /// <param name="placeToID"></param>
        /// <param name="placeToScope"></param>
        /// <param name="weight"></param>
        /// <param name="numberOfSeats"></param>
        /// <param name="storekeeperID"></param>
        /// <param name="description"></param>
        /// <param name="agentId"></param>
        /// <param name="carrierId"></param>
        /// <param name="routeTypeId"></param>
        /// <param name="price"></param>
        /// <param name="deliveryTimeMin"></param>
        /// <param name="deliveryTimeMax"></param>
        /// <param name="billsInConsolidation"></param>
        /// <param name="currUserId"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static int Add(string sealNumber, int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, double weight, int numberOfSeats, int storekeeperID, string description, int agentId, int? carrierId, int? routeTypeId, double? price, int? deliveryTimeMin, int? deliveryTimeMax, List<Bill> billsInConsolidation, int currUserId, double width, double height, double length)
        {
            // The manager creates the record and returns the new id, which is also this method's
            // return value.
            int id = ConsolidationManager.Add(sealNumber, placeFromID, placeFromScope, placeToID, placeToScope, weight, numberOfSeats, storekeeperID, description, agentId, carrierId, routeTypeId, price, deliveryTimeMin, deliveryTimeMax, billsInConsolidation, currUserId, width, height, length);
            // The creation entry is attributed to storekeeperID, not to currUserId, even though
            // currUserId is passed to the manager as the creating user.
            HistoryManager.Add(id, HistoryScope.Consolidation, "Создана консолидация № " + id.ToString(), storekeeperID, id.ToString(), false);
            
            // Reloads the new record so the links below use the stored consolidation's ID.
            Consolidation cObj = ConsolidationManager.GetByID(id);

            // Each bill is linked one by one. An empty list yields a consolidation with no links
            // and no bill status changes.
            foreach (Bill bObj in billsInConsolidation)
            {
                // добавляем накладную в консолидацию
                BillInConsolidationManager.Add(bObj.ID, cObj.ID, currUserId, description);

                // и переключаем накладную в состояние "Консолидирована"
                Status s = BillModel.GetStatus(bObj);
                // The status applied comes from BillModel.GetStatus for that same bill object, and
                // is written with the two flags true and false.
                BillModel.SetStatus(bObj, s, currUserId, true, false);
            }

            // The id is returned even if a later link or status call would throw, so by then the
            // record and its creation history already exist.
            return id;
        }

        /// <summary>
        /// Устанавливает статус
        /// </summary>
        /// <param name="consolidationId"></param>
        /// <param name="status"></param>
        /// <param name="updateUserId"></param>
        public static void SetStatus(int consolidationId, Status status, int updateUserId)
        {
            // Convenience overload: loads the consolidation by id and delegates, so a missing id
            // ends in whatever the object overload does with the returned value.
            Consolidation cObj = ConsolidationManager.GetByID(consolidationId);
            // All status changes except trace go through the object overload, which writes via
            // Upd.
            SetStatus(cObj, status, updateUserId);
        }

        /// <summary>
        /// Устанавливает статус
        /// </summary>
        /// <param name="cObj"></param>
        /// <param name="status"></param>
        /// <param name="updateUserId"></param>
        public static void SetStatus(Consolidation cObj, Status status, int updateUserId)
        {
            // Trace cannot be entered through this path, because it needs a trace id, date, author
            // and description; those are written only by SetTrace.
            if (status.Articul.ToUpper() != "TRACE")
            {
                // CloseDate is kept as stored unless the new status is a closing one, so reopening
                // does not clear it.
                DateTime? closeDate = cObj.CloseDate;
                // УСТАНАВЛИВАЕМ CloseDate
                if (status.Articul.ToUpper() == "CLOSED" || status.Articul.ToUpper() == "CLOSEWITHTRACE")
                { closeDate = DateTime.Now; }
                // The current StatusID is passed as prevStatusId, so after the write the old
                // status becomes the previous status; RemoveTrace(cObj, updateUserId) later
                // restores from that PrevStatus. All trace fields are kept unchanged.
                ConsolidationModel.Upd(cObj.ID, cObj.SealNumber, cObj.PlaceFromID, cObj.PlaceFromScope, cObj.PlaceToID, cObj.PlaceToScope, cObj.Weight, cObj.NumberOfSeats, cObj.StorekeeperID, cObj.Description, status.ID, updateUserId,
                                cObj.AgentID, cObj.CarrierID, cObj.RouteTypeID, cObj.Price, cObj.DeliveryTimeMin, cObj.DeliveryTimeMax, cObj.MinWeight, cObj.MinWeightPrice, cObj.Step, cObj.StepPrice, cObj.CarrierBillID,
                                cObj.StatusID, cObj.TraceID, cObj.TraceDate, cObj.TraceAuthorID, cObj.TraceDescription, cObj.TransitDateTime, cObj.Width, cObj.Height, cObj.Length, closeDate, cObj.ShipperID);
            }
            else
                throw new Exception("Для выставления трэйса надо воспользоваться функцией SetTrace");
        }

        /// <summary>
        /// Снимает статус траблы
        /// </summary>
        /// <param name="consolidationId"></param>
        /// <param name="updateUserId"></param>
        public static void RemoveTrace(int consolidationId, int updateUserId)
        {
            // Only loads the consolidation; the loaded object is not used further inside this
            // overload.
            Consolidation cObj = ConsolidationModel.GetByID(consolidationId);
        }

        /// <summary>
        /// Снимает статус траблы
        /// </summary>
        /// <param name="cObj"></param>
        /// <param name="updateUserId"></param>
        public static void RemoveTrace(Consolidation cObj, int updateUserId)
        {
            // Restores the status saved as previous when SetTrace ran, because SetTrace stores the
            // pre-trace StatusID in prevStatusId.
            RemoveTrace(cObj, cObj.PrevStatus, updateUserId);
        }

        /// <summary>
        /// Снимает статус траблы
        /// </summary>
        /// <param name="cObj"></param>
        /// <param name="status"></param>
        /// <param name="updateUserId"></param>
        public static void RemoveTrace(Consolidation cObj, Status status, int updateUserId)
        {
            // Guard: only a consolidation whose current articul is TRACE can leave trace. Any
            // other state throws, so calling this twice in a row fails the second time.
            if (cObj.StatusArticul.ToUpper() == "TRACE")
            {
                // As in SetStatus, CloseDate is set to now only when the target status is CLOSED
                // or CLOSEWITHTRACE; otherwise the stored value is kept.
                DateTime? closeDate = cObj.CloseDate;
                // УСТАНАВЛИВАЕМ CloseDate
                if (status.Articul.ToUpper() == "CLOSED" || status.Articul.ToUpper() == "CLOSEWITHTRACE")
                { closeDate = DateTime.Now; }

                // Trace id, date and author are cleared to null and the description to an empty
                // string. The trace status id becomes prevStatusId. In Upd, the old TRACE to new
                // non-TRACE change then makes ChangeStatusToRelationElements remove trace from
                // bills that are still traced.
                ConsolidationModel.Upd(cObj.ID, cObj.SealNumber, cObj.PlaceFromID, cObj.PlaceFromScope, cObj.PlaceToID, cObj.PlaceToScope, cObj.Weight, cObj.NumberOfSeats, cObj.StorekeeperID, cObj.Description, status.ID, updateUserId,
                    cObj.AgentID, cObj.CarrierID, cObj.RouteTypeID, cObj.Price, cObj.DeliveryTimeMin, cObj.DeliveryTimeMax, cObj.MinWeight, cObj.MinWeightPrice, cObj.Step, cObj.StepPrice, cObj.CarrierBillID, cObj.StatusID, null, null, null, string.Empty, cObj.TransitDateTime, cObj.Width, cObj.Height, cObj.Length, closeDate, cObj.ShipperID);
            }
            else
                throw new Exception("Консолидация должна быть в состоянии трэйс");
        }

        /// <summary>
        /// Устанавливает трэйс
        /// </summary>
        /// <param name="consolidationId"></param>
        /// <param name="traceId"></param>
        /// <param name="traceDescription"></param>
        /// <param name="traceAuthorId"></param>
        public static void SetTrace(int consolidationId, int traceId, string traceDescription, int traceAuthorId)
        {
            // Loads by id and delegates to the object overload.
            Consolidation cObj = ConsolidationManager.GetByID(consolidationId);

            // The object overload performs the state check, so the id overload does not check
            // anything itself.
            SetTrace(cObj, traceId, traceDescription, traceAuthorId);
        }

        /// <summary>
        /// Устанавливает трэйс
        /// </summary>
        /// <param name="cObj"></param>
        /// <param name="traceId"></param>
        /// <param name="traceDescription"></param>
        /// <param name="traceAuthorId"></param>
        public static void SetTrace(Consolidation cObj, int traceId, string traceDescription, int traceAuthorId)
        {
            // Guard against setting trace twice; an already traced consolidation throws instead of
            // overwriting the first trace's details.
            if (cObj.StatusArticul.ToUpper() != "TRACE")
            {
                // The status is looked up by the lowercase articul "trace" in the consolidation
                // scope; the check above compares the upper-cased articul, so both refer to the
                // same status whatever case is stored.
                Status statusTrace = StatusManager.GetByArticul("trace", StatusScope.Consolidation);

                // traceAuthorId is used both as the updating user and as the trace author, and the
                // trace date is set to now. The current StatusID is saved as prevStatusId for a
                // later RemoveTrace. Because the new articul is TRACE, Upd then traces every
                // member bill with the same traceId and description.
                ConsolidationModel.Upd(cObj.ID, cObj.SealNumber, cObj.PlaceFromID, cObj.PlaceFromScope, cObj.PlaceToID, cObj.PlaceToScope, cObj.Weight, cObj.NumberOfSeats, cObj.StorekeeperID, cObj.Description, statusTrace.ID, traceAuthorId,
                    cObj.AgentID, cObj.CarrierID, cObj.RouteTypeID, cObj.Price, cObj.DeliveryTimeMin, cObj.DeliveryTimeMax, cObj.MinWeight, cObj.MinWeightPrice, cObj.Step, cObj.StepPrice, cObj.CarrierBillID, cObj.StatusID, traceId, DateTime.Now, traceAuthorId, traceDescription, cObj.TransitDateTime, cObj.Width, cObj.Height, cObj.Length, cObj.CloseDate, cObj.ShipperID);
            }
            else
                throw new Exception("Консолидация уже в состоянии трэйс");
        }

        /// <summary>
        /// Выбор перевозчика с маршрутом
        /// </summary>
        /// <param name="cObj"></param>
        /// <param name="carrierId"></param>
        /// <param name="routeTypeId"></param>
        /// <param name="deliveryTimeMin"></param>
        /// <param name="deliveryTimeMax"></param>
        /// <param name="minWeight"></param>
        /// <param name="minWeightPrice"></param>
        /// <param name="step"></param>
        /// <param name="stepPrice"></param>
        /// <param name="carrierBillId"></param>
        /// <param name="updateUserId"></param>
        /// <param name="shipperId"></param>
        public static void SelectRoute(Consolidation cObj, int carrierId, int routeTypeId, int deliveryTimeMin, int deliveryTimeMax, int minWeight, double minWeightPrice, double step, double stepPrice, string carrierBillId, int updateUserId, int shipperId)
        {
            // The target status is fetched by articul, so the articul "selectroute" must exist in
            // the consolidation scope.
            Status status = StatusManager.GetByArticul("selectroute", StatusScope.Consolidation);
                // надо сделать перерасчет цены 
                double res =  CarrierRoutesManager.ComputePrice(cObj.Weight, minWeight, minWeightPrice, step, stepPrice);

            // Collects the member bills from the loaded links; this list is not passed to the
            // write below.
            List<Bill> billsInConsolidation = new List<Bill>();
            
            foreach (BillInConsolidation bic in cObj.BillsInConsolidation)
            {
                billsInConsolidation.Add(bic.Bill);
            }
            
            // Writes the chosen carrier, route type, delivery times, formula parameters, carrier
            // bill number and shipper together with the new status. The price is the value
            // computed above from the consolidation's stored Weight. The stored PrevStatusID is
            // passed through as the previous status. No CheckPossibleAction test is made here;
            // that test allows SelectRoute only from CREATE.
            ConsolidationModel.Upd(cObj.ID, cObj.SealNumber, cObj.PlaceFromID, cObj.PlaceFromScope, cObj.PlaceToID, cObj.PlaceToScope, cObj.Weight, cObj.NumberOfSeats, cObj.StorekeeperID, cObj.Description, status.ID, updateUserId,
                cObj.AgentID, carrierId, routeTypeId, res, deliveryTimeMin, deliveryTimeMax, minWeight, minWeightPrice, step, stepPrice, carrierBillId, cObj.PrevStatusID, cObj.TraceID, cObj.TraceDate, cObj.TraceAuthorID, cObj.TraceDescription, cObj.TransitDateTime, cObj.Width, cObj.Height, cObj.Length, cObj.CloseDate, shipperId);
        }

        /// <summary>
        /// Подсчет мест
        /// </summary>
        /// <returns></returns>
        public static int ComputeNumberOfSeats(int consolidationId)
        {
            // Sum of seats across member bills; a consolidation with no links returns 0.
            int result = 0;
            // Reads the links from a fresh load by id rather than from an object supplied by the
            // caller.
            Consolidation cObj = ConsolidationManager.GetByID(consolidationId);

            foreach (BillInConsolidation bic in cObj.BillsInConsolidation)
            {
                // Bills with no seat count are skipped rather than counted as zero; for example,
                // bills with 2, null and 3 seats give 5.
                if (bic.Bill.NumberOfSeats.HasValue)
                    result += bic.Bill.NumberOfSeats.Value;
            }

            // The value is only returned. Nothing here writes it, and UpdateNearbyObjects keeps
            // the stored NumberOfSeats when it writes.
            return result;
        }

        /// <summary>
        /// Подсчет веса
        /// </summary>
        /// <returns></returns>
        public static double ComputeWeight(int consolidationId)
        {
            // Sum of member bill weights; a consolidation with no links returns 0.
            double result = 0;

            // Loaded by id, so the result reflects whatever links GetByID returns at the time of
            // the call.
            Consolidation cObj = ConsolidationManager.GetByID(consolidationId);

            foreach (BillInConsolidation bic in cObj.BillsInConsolidation)
            {
                // A bill with no weight adds nothing; for example, weights of 1.5, null and 2.0
                // give 3.5.
                if (bic.Bill.Weight.HasValue)
                    result += bic.Bill.Weight.Value;
            }

            return result;
        }

        /// <summary>
        /// Обновляет объекты, связанные с консолидацией
        /// </summary>
        /// <param name="consolidationId"></param>
        /// <param name="updateUserId"></param>
        public static void UpdateNearbyObjects(int consolidationId, int updateUserId)
        {
            // Builds the "desired" bill list from the current links, so the sync below keeps the
            // current bills and markings as they are and only recomputes the derived values.
            Consolidation cObj = ConsolidationManager.GetByID(consolidationId);

            List<Bill> bills = new List<Bill>();
            foreach(BillInConsolidation bic in cObj.BillsInConsolidation)
            {
                // Each link's Bill object is taken as loaded with the consolidation.
                bills.Add(bic.Bill);
            }

            // The consolidation's current special markings are passed as the desired set, so that
            // part of the sync does not change them either.
            UpdateNearbyObjects(consolidationId, bills, cObj.SpecialMarkings, updateUserId);
        }

        /// <summary>
        /// Обновляет объекты, связанные с консолидацией
        /// </summary>
        /// <param name="consolidationId"></param>
        /// <param name="billsInConsolidation"></param>
        /// <param name="specialMarkingItems"></param>
        /// <param name="updateUserId"></param>
        public static void UpdateNearbyObjects(int consolidationId, List<Bill> billsInConsolidation, List<ConsolidationSpecialMarking> specialMarkingItems, int updateUserId)
        {
            // Snapshot of the state before syncing. Its link and marking lists are used to compute
            // the differences, and it is the "old" side of the final history comparison.
            Consolidation cObj = ConsolidationManager.GetByID(consolidationId);

            // сравниваем
            Status statusReceived = StatusManager.GetByArticul("received", StatusScope.Bill);
            // Bills leaving the consolidation get the bill "received" status; bills joining get
            // the bill "consolidation" status.
            Status statusIsConsolidation = StatusManager.GetByArticul("consolidation", StatusScope.Bill);

            // удалить у консолидации те накладные, который нет в соответствии с входными данными
            foreach (BillInConsolidation bic in cObj.BillsInConsolidation)
            {
                // Bills are matched by ID, so a linked bill whose ID is absent from the input list
                // is detached.
                if (billsInConsolidation.Find(p => p.ID == bic.BillID) == null)
                {
                    // The link record is deleted by its own ID (bic.ID), not by the bill's ID.
                    BillInConsolidationManager.Del(bic.ID, updateUserId);
                    // The detached bill is addressed by id, and its status goes back to received.
                    BillModel.SetStatus(bic.BillID, statusReceived, updateUserId, true);
                }
            }

            // добавить в консолидацию те накладные, который нет в ней, но есть в соответствии с входными данными
            foreach (Bill bObj in billsInConsolidation)
            {
                // A bill from the input is linked only when the snapshot has no link for its ID,
                // so bills that are already linked are neither duplicated nor re-stated.
                if (cObj.BillsInConsolidation.Find(p => p.BillID == bObj.ID) == null)
                {
                    // New links get an empty description, unlike links made in Add, which get the
                    // consolidation description.
                    BillInConsolidationManager.Add(bObj.ID, consolidationId, updateUserId, string.Empty);
                    // Only newly linked bills are moved to the consolidation status; bills that
                    // were already linked keep theirs.
                    BillModel.SetStatus(bObj, statusIsConsolidation, updateUserId, true);
                }
            }

            // удаляем спец. маркировку, которой нет в соответствии с входными данными            
            List<ConsolidationSpecialMarking> csmList = cObj.SpecialMarkings;

            // Markings are matched by ID against the input; a marking not in the input is removed.
            foreach (ConsolidationSpecialMarking csm in csmList)
            {
                if (specialMarkingItems.Find(p => p.ID == csm.ID) == null)
                {
                    // Deleting through the manager directly writes no "marking removed" history
                    // line, unlike DelSpecialMarking.
                    ConsolidationManager.DelSpecialMarking(cObj.ID, csm.ID, updateUserId);
                }
            }

            // добавляем спец. маркировку которой нет в консолидации
            foreach (ConsolidationSpecialMarking csm in specialMarkingItems)
            {
                // Input markings not already present are added by their Type rather than by ID,
                // again without a history line.
                if (csmList.Find(p => p.ID == csm.ID) == null)
                {
                    ConsolidationManager.AddSpecialMarking(cObj.ID, csm.Type, updateUserId);
                }
            }

            // The weight is recomputed from a fresh load of the links and replaces the stored
            // weight in the write below.
            double weight = ComputeWeight(consolidationId);

            // The price stays null unless all four route-formula parameters are set, so a
            // consolidation without a selected route formula has its price written as null.
            double? price = null;
            // The stored MinWeight, MinWeightPrice, Step and StepPrice are used with the new total
            // weight.
            if (cObj.MinWeight.HasValue && cObj.MinWeightPrice.HasValue && cObj.StepPrice.HasValue && cObj.Step.HasValue)
                price = CarrierRoutesManager.ComputePrice(weight, cObj.MinWeight.Value, cObj.MinWeightPrice.Value, cObj.Step.Value, cObj.StepPrice.Value);

            // обновляем объект консолидации
            ConsolidationModel.Upd(cObj.ID, cObj.SealNumber, cObj.PlaceFromID, cObj.PlaceFromScope, cObj.PlaceToID, cObj.PlaceToScope, weight, cObj.NumberOfSeats, cObj.StorekeeperID, cObj.Description, cObj.StatusID, updateUserId,
                 cObj.AgentID, cObj.CarrierID, cObj.RouteTypeID, price, cObj.DeliveryTimeMin, cObj.DeliveryTimeMax, cObj.MinWeight, cObj.MinWeightPrice, cObj.Step, cObj.StepPrice, cObj.CarrierBillID, cObj.PrevStatusID, cObj.TraceID, cObj.TraceDate, cObj.TraceAuthorID, cObj.TraceDescription, cObj.TransitDateTime, cObj.Width, cObj.Height, cObj.Length, cObj.CloseDate, cObj.ShipperID);

            // Reloaded after the write so the history comparison below sees the stored result.
            Consolidation newcObj = ConsolidationManager.GetByID(consolidationId);

            // строим историю
            CompareChanges(cObj, newcObj, updateUserId);
        }

        /// <summary>
        /// Обновляет объект
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sealNumber"></param>
        /// <param name="placeFromID"></param>
        /// <param name="placeFromScope"></param>
        /// <param name="placeToID"></param>
        /// <param name="placeToScope"></param>
        /// <param name="weight"></param>
        /// <param name="numberOfSeats"></param>
        /// <param name="storekeeperID"></param>
        /// <param name="description"></param>
        /// <param name="statusId"></param>
        /// <param name="updateUserId"></param>
        /// <param name="agentId"></param>
        /// <param name="carrierId"></param>
        /// <param name="routeTypeId"></param>
        /// <param name="price"></param>
        /// <param name="deliveryTimeMin"></param>
        /// <param name="deliveryTimeMax"></param>
        /// <param name="minWeight"></param>
        /// <param name="minWeightPrice"></param>
        /// <param name="step"></param>
        /// <param name="stepPrice"></param>
        /// <param name="carrierBillId"></param>
        /// <param name="prevStatusId"></param>
        /// <param name="traceId"></param>
        /// <param name="traceDate"></param>
        /// <param name="traceAuthorId"></param>
        /// <param name="traceDescription"></param>
        /// <param name="transitDateTime"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="length"></param>
        /// <param name="closeDate"></param>
        /// <param name="shipperId"></param>
        public static void Upd(int id, string sealNumber, int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, double weight, int numberOfSeats, int storekeeperID, string description, int statusId, int updateUserId,
                int agentId, int? carrierId, int? routeTypeId, double? price, int? deliveryTimeMin, int? deliveryTimeMax, int? minWeight, double? minWeightPrice, double? step, double? stepPrice, string carrierBillId,
                int? prevStatusId, int? traceId, DateTime? traceDate, int? traceAuthorId, string traceDescription, DateTime? transitDateTime, double width, double height, double length, DateTime? closeDate, int? shipperId)
        {
            // The old state must be read before the manager write. CompareChanges and
            // ChangeStatusToRelationElements both need it to detect what changed.
            Consolidation oldObj = ConsolidationManager.GetByID(id);
            // Every field is overwritten with the values passed in, so callers must pass through
            // the current values of any fields they do not mean to change; the other methods here
            // do this by copying from cObj.
            ConsolidationManager.Upd(id, sealNumber, placeFromID, placeFromScope, placeToID, placeToScope, weight, numberOfSeats, storekeeperID, description, statusId, updateUserId,
                agentId, carrierId, routeTypeId, price, deliveryTimeMin, deliveryTimeMax, minWeight, minWeightPrice, step, stepPrice, carrierBillId,
                prevStatusId, traceId, traceDate, traceAuthorId, traceDescription, transitDateTime, width, height, length, closeDate, shipperId);

            // делаем историю
            Consolidation newObj = ConsolidationManager.GetByID(id);
            // History entries are made from the field-by-field comparison of the stored states
            // before and after the write.
            CompareChanges(oldObj, newObj, updateUserId);
            // Runs after every write, even when the status did not change. A consolidation that
            // stays in TRANSIT or TRACE therefore re-applies that status to all its bills each
            // time Upd is called.
            ChangeStatusToRelationElements(oldObj, newObj, updateUserId, traceId, traceDescription);
        }

        /// <summary>
        /// Меняет статус накладных, входящих в консолидацию
        /// </summary>
        /// <param name="oldObj"></param>
        /// <param name="newObj"></param>
        /// <param name="updateUserId"></param>
        /// <param name="traceId"></param>
        /// <param name="traceDescription"></param>
        protected static void ChangeStatusToRelationElements(Consolidation oldObj, Consolidation newObj, int updateUserId, int? traceId, string traceDescription)
        {
            // Chosen only from the new consolidation status articul; the old status matters only
            // for the trace-removal branch below.
            Status s;

            // The first two cases end the method with return, so the trace-removal check below
            // runs only when the new status is neither TRANSIT nor TRACE.
            switch (newObj.StatusArticul.ToUpper())
            {
                case ("TRANSIT"):
                    // Every linked bill is moved to the bill-scope transit status.
                    s = StatusManager.GetByArticul("transit", StatusScope.Bill);
                    foreach (BillInConsolidation bic in newObj.BillsInConsolidation)
                    {
                        BillModel.SetStatus(bic.Bill, s, updateUserId, true);
                    }
                    return;
                case ("TRACE"):
                    // Precondition: traceId must have a value whenever the new status is TRACE,
                    // because traceId.Value throws InvalidOperationException on null; SetTrace
                    // always supplies one.
                    s = StatusManager.GetByArticul("trace", StatusScope.Bill);
                    foreach (BillInConsolidation bic in newObj.BillsInConsolidation)
                    {
                        // Each bill receives the consolidation's trace id and description.
                        BillModel.SetTrace(bic.Bill, traceId.Value, traceDescription, updateUserId, true);
                    }
                    return;
            }

            // Handles leaving trace: bills that are still traced are untraced, and bills already
            // moved on are left alone.
            if (oldObj.StatusArticul.ToUpper() == "TRACE" && newObj.StatusArticul.ToUpper() != "TRACE")
            {
                foreach (BillInConsolidation bic in newObj.BillsInConsolidation)
                {
                    // Each bill is reloaded by id, so its current status is checked rather than
                    // the status on the loaded link.
                    Bill b = BillModel.GetByID(bic.BillID);
                    // A link whose bill cannot be loaded is skipped.
                    if (b != null)
                        if (b.StatusArticul.ToUpper() == "TRACE")
                            BillModel.RemoveTrace(b, updateUserId); 
                }
            }
        }

        /// <summary>
        /// Сравнивает объекты и создает историю
        /// </summary>
        /// <param name="oldObj"></param>
        /// <param name="newObj"></param>
        /// <param name="userId"></param>
        protected static void CompareChanges(Consolidation oldObj, Consolidation newObj, int userId)
        {
            // Messages are collected first and written afterwards, one history entry each; no
            // change means no entries.
            List<string> messages = new List<string>();


            // Compared through the display string, so a change that does not alter the formatted
            // text produces no entry.
            if (oldObj.TransitDateTimeDisplayFull != newObj.TransitDateTimeDisplayFull)
                messages.Add("Время отправки консолидации:" + newObj.TransitDateTimeDisplayFull);


            // A place change is logged only when both the id and the displayed name differ; a move
            // to a different place with the same name is not recorded.
            if (oldObj.PlaceFromID != newObj.PlaceFromID && oldObj.PlaceFromName != newObj.PlaceFromName)
                messages.Add("Изменилось место отправки. Было: " + oldObj.PlaceFromName + " стало: " + newObj.PlaceFromName);

            // Same rule as for the departure place: both the id and the name must differ.
            if (oldObj.PlaceToID != newObj.PlaceToID && oldObj.PlaceToName != newObj.PlaceToName)
                messages.Add("Изменилось место доставки. Было: " + oldObj.PlaceToName + " стало: " + newObj.PlaceToName);

            // Seal number compared as strings.
            if (oldObj.SealNumber != newObj.SealNumber)
                messages.Add("Изменился номер пломбы. Был: " + oldObj.SealNumber.ToString() + " стал: " + newObj.SealNumber.ToString());

            // Weight, seat count and description are logged as old and new values.
            if (oldObj.Weight != newObj.Weight)
                messages.Add("Изменился вес. Был: " + oldObj.Weight.ToString() + " стал: " + newObj.Weight.ToString());

            if (oldObj.NumberOfSeats != newObj.NumberOfSeats)
                messages.Add("Изменилось количество мест. Было: " + oldObj.NumberOfSeats.ToString() + " стало: " + newObj.NumberOfSeats.ToString());

            if (oldObj.Description != newObj.Description)
                messages.Add("Изменилось описание. Было: " + oldObj.Description + " стало: " + newObj.Description);

            // Compared by status id; the message shows the status names.
            if (oldObj.StatusID != newObj.StatusID)
                messages.Add("Изменился статус. Был:" + oldObj.StatusName + " стал: " + newObj.StatusName);

            // Logged only on first assignment, when the value goes from null to set; a later
            // change of carrier or route type writes no entry.
            if (newObj.CarrierID != null && oldObj.CarrierID == null)
                messages.Add("Назначен перевозчик " + newObj.CarrierName);

            if (newObj.RouteTypeID != null && oldObj.RouteTypeID == null)
                messages.Add("Выбран способ доставки " + newObj.RouteTypeName);

            // Requires both the min and the max delivery time to go from null to set in the same
            // update; setting only one writes nothing.
            if (newObj.DeliveryTimeMin != null && oldObj.DeliveryTimeMin == null && newObj.DeliveryTimeMax != null && oldObj.DeliveryTimeMax == null)
                messages.Add("Планируемое время доставки консолидации " + newObj.DeliveryTimeStr); 


            // The formula parameters are logged when they differ, but only their new non-null
            // value is shown, so clearing a parameter to null writes no entry.
            if(newObj.MinWeight != oldObj.MinWeight || ((newObj.MinWeight == null) != (oldObj.MinWeight == null)))
            {
                if (newObj.MinWeight != null)
                    messages.Add("Минимальный вес пакета стал равен " + newObj.MinWeight.Value);
            }

            // Same rule as for MinWeight.
            if (newObj.MinWeightPrice != oldObj.MinWeightPrice || ((newObj.MinWeightPrice == null) != (oldObj.MinWeightPrice == null)))
            {
                if (newObj.MinWeightPrice != null)
                    messages.Add("Базовая ставка формулы маршрута стала равна " + newObj.MinWeightPrice.Value);
            }

            // Same rule as for MinWeight.
            if (newObj.Step != oldObj.Step || ((newObj.Step == null) != (oldObj.Step == null)))
            {
                if (newObj.Step != null)
                    messages.Add("Шаг приращения формулы маршрута стал равен " + newObj.Step.Value);
            }

            // Same rule as for MinWeight.
            if (newObj.StepPrice != oldObj.StepPrice || ((newObj.StepPrice == null) != (oldObj.StepPrice == null)))
            {
                if (newObj.StepPrice != null)
                    messages.Add("Цена шага приращения формулы маршрута стала равна " + newObj.StepPrice.Value);
            }

            // A change to an empty string is not logged; any other new value is written with its
            // text.
            if (newObj.CarrierBillID != oldObj.CarrierBillID)
                if(newObj.CarrierBillID != string.Empty)
                    messages.Add("Номер ТТН перевозчика " + newObj.CarrierBillID);

            // --------------------- Генерация сообщений --------------------- 

            foreach (string s in messages)
            {
                // Entries are keyed by the old object's ID; old and new are the same record, so
                // either ID would do.
                HistoryManager.Add(oldObj.ID, HistoryScope.Consolidation, s, userId, oldObj.ID.ToString(), false);
            }
        }

        /// <summary>
        /// Возвращает объект по его идентификатору
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Consolidation GetByID(int id)
        {
            // Thin pass-through to the manager; no history is written on reads.
            return ConsolidationManager.GetByID(id);
        }

        /// <summary>
        /// Возвращает коллекцию объектов по статусу
        /// </summary>
        /// <param name="statusId"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByStatusID(int statusId)
        {
            // Pass-through query by status id.
            return ConsolidationManager.GetByStatusID(statusId);
        }

        /// <summary>
        /// Возвращает коллекцию объектов по кладовщику
        /// </summary>
        /// <param name="storekeeperId"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByStorekeeperID(int storekeeperId)
        {
            // Pass-through query by storekeeper.
            return ConsolidationManager.GetByStorekeeperID(storekeeperId);
        }
        
        /// <summary>
        /// Возвращает коллекцию объектов по кладовщику и статусу
        /// </summary>
        /// <param name="storekeeperId"></param>
        /// <param name="statusId"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByStorekeeperIDAndStatus(int storekeeperId, int statusId)
        {
            // Pass-through query by storekeeper and status.
            return ConsolidationManager.GetByStorekeeperIDAndStatus(storekeeperId, statusId);
        }

        /// <summary>
        /// Возвращает коллекцию объектов по точке отправки, точке назначения и статусу
        /// </summary>
        /// <param name="placeFromId"></param>
        /// <param name="placeFromScope"></param>
        /// <param name="placeToId"></param>
        /// <param name="placeToScope"></param>
        /// <param name="statusId"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByPlaceFromAndPlaceToAndStatus(int placeFromId, RegionsBindingScope placeFromScope, int placeToId, RegionsBindingScope placeToScope, int statusId)
        {
            // Pass-through query by departure place, destination and status; each place is
            // identified by its id together with its scope.
            return ConsolidationManager.GetByPlaceFromAndPlaceToAndStatus(placeFromId, placeFromScope, placeToId, placeToScope, statusId);
        }

        /// <summary>
        /// Возвращает коллекцию объектов по точке отправки, точке назначения, статусу и агенту
        /// </summary>
        /// <param name="placeFromId"></param>
        /// <param name="placeFromScope"></param>
        /// <param name="placeToId"></param>
        /// <param name="placeToScope"></param>
        /// <param name="statusId"></param>
        /// <param name="agentId"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByPlaceFromAndPlaceToAndStatusAndAgent(int placeFromId, RegionsBindingScope placeFromScope, int placeToId, RegionsBindingScope placeToScope, int statusId, int agentId)
        {
            // Same as above, narrowed by agent.
            return ConsolidationManager.GetByPlaceFromAndPlaceToAndStatusAndAgent(placeFromId, placeFromScope, placeToId, placeToScope, statusId, agentId);
        }

        /// <summary>
        /// Возвращает коллекцию объектов по точке отправки и назначения
        /// </summary>
        /// <param name="placeFromId"></param>
        /// <param name="placeToId"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByPlaceFromAndPlaceTo(int placeFromId, RegionsBindingScope placeFromScope, int placeToId, RegionsBindingScope placeToScope)
        {
            // Pass-through query by both places, without a status filter.
            return ConsolidationManager.GetByPlaceFromAndPlaceTo(placeFromId, placeFromScope, placeToId, placeToScope);
        }

        /// <summary>
        /// Возвращает коллекцию объектов по точке отправки 
        /// </summary>
        /// <param name="placeFromId"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByPlaceFrom(int placeFromId, RegionsBindingScope placeFromScope)
        {
            // Pass-through query by departure place only.
            return ConsolidationManager.GetByPlaceFrom(placeFromId, placeFromScope);
        }

        /// <summary>
        /// Возвращает коллекцию объектов по точке назначения
        /// </summary>
        /// <param name="placeToId"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByPlaceTo(int placeToId, RegionsBindingScope placeToScope)
        {
            // Pass-through query by destination only.
            return ConsolidationManager.GetByPlaceTo(placeToId, placeToScope);
        }

        /// <summary>
        /// Возвращает коллекцию объектов по параметрам журнала кладовщика
        /// </summary>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="placeID"></param>
        /// <param name="placeScope"></param>
        /// <param name="avaliableStatusIDsStr"></param>
        /// <param name="searchStr"></param>
        /// <param name="userAgentsIDsStr"></param>
        /// <param name="take"></param>
        /// <param name="skip"></param>
        /// <param name="storekeeperId"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public static List<Consolidation> GetByPlaceFromAndPlaceTo_StorekeeperJournal(DateTime dateFrom, DateTime dateTo, int placeID, RegionsBindingScope placeScope, string avaliableStatusIDsStr, string searchStr, string userAgentsIDsStr, int? take, int? skip, int storekeeperId, string orderBy)
        {
            // Converts the caller's offset and page size into first and last row positions counted
            // from one. For example, skip 20 and take 10 give 21 and 30.
            int? skip2 = null;
            // When no skip is given, the first position stays null.
            if (skip != null)
                skip2 = skip + 1;

            // A null take leaves the last position null, so no upper bound is passed on.
            int? take2 = null;
            // With no skip, counting starts at 1, so take 10 alone gives a last position of 10.
            if(take != null)
                take2 = (skip2 ?? 1) + take - 1;

            // The converted first and last positions are passed before the filter strings, an
            // order that differs from this method's own parameter list.
            return ConsolidationManager.GetByPlaceFromAndPlaceTo_StorekeeperJournal(dateFrom, dateTo, placeID, placeScope, skip2, take2, avaliableStatusIDsStr, searchStr, userAgentsIDsStr, storekeeperId, orderBy);
        }

        #endregion
    }
}
