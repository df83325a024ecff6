/*
 * Handles bills: which actions a user may take given a bill's status and the user's roles, status
 * changes including trace and delivery delay, single-field edits, creation, and lookups such as
 * overdue bills or bills still open for invoicing. Most writes funnel into the full Upd. It
 * snapshots the row, saves it through BillManager, reloads it and logs each changed field via
 * CompareChanges. Unless the caller is consolidation code, it then refreshes the bill's
 * consolidation. Status writes and bill creation then let RequestModel re-derive the parent
 * request's status. Overdue reports count days missing from the SLA calendar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Manager;
using DaltaNia.Data;

namespace DaltaNia.Model
{
    /// <summary>
    /// Every member is static and nothing is kept between calls. Overloads that take a Bill write
    /// that object's property values back through Upd. If a Bill was loaded earlier and the stored
    /// row changed meanwhile, those newer stored values are replaced by the object's values for
    /// every field it copies.
    /// </summary>
    public class BillModel
    {
        public static string GetDeliveryDelayReasonDisplay(BillDeliveryDelayReasons reason)
        {
            return BillManager.GetDeliveryDelayReasonDisplay(reason);
        }

        /// <summary>
        /// Returns the client's own DefaultDeclaredValue when a client id is given, the client is
        /// found and that value is set; in every other case it returns the global constant.
        /// Example: a constant of 1000 and a client whose DefaultDeclaredValue is 2500 gives 2500.
        /// A null clientId, a client that is not found, or a client with no value gives 1000.
        /// </summary>
        public static double GetDefaultDeclaredValue(int? clientId)
        {
            Constants c = ConstantsModel.GetByArticul(ConstantsArticul.DefaultDeclaredValue);
            double res = Convert.ToDouble(c.Value);
            if (clientId.HasValue)
            {
                Contragent client = ContragentManager.GetById(clientId.Value, true);
                if (client != null)
                {
                    if (client.DefaultDeclaredValue.HasValue)
                    {
                        res = client.DefaultDeclaredValue.Value;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns 0 unless all three dimensions are given and the denominator constant exists.
        /// Otherwise it returns the product of the dimensions divided by that constant. Example: 30
        /// × 20 × 50 = 30000, which with a stored denominator of 5000 gives 6.
        /// </summary>
        public static double GetVolumeWeight(double? width, double? height, double? length)
        {
            double res = 0;
            if (width.HasValue && height.HasValue && length.HasValue)
            {
                Constants c = ConstantsManager.GetByArticul(ConstantsArticul.VolumeWeightDenominator);
                if (c != null)
                {
                    double denominator = Convert.ToDouble(c.Value);
                    res = (width.Value * length.Value * height.Value) / denominator;
                }
            }
            return res;
        }

        /// <summary>
        /// Picks the larger of the actual weight and the volume weight, and falls back to the
        /// volume weight when no weight is given. On a tie the volume weight is returned, which is
        /// the same number. Example: weight 4 and volume weight 6 gives 6; weight 7.5 and volume
        /// weight 6 gives 7.5; no weight and volume weight 0 gives 0.
        /// </summary>
        public static double GetTariffWeight(double? weight, double volumeWeight)
        {
            if (weight.HasValue)
            {
                if (weight.Value > volumeWeight)
                {
                    return weight.Value;
                }
                else
                {
                    return volumeWeight;
                }
            }
            else
            {
                return volumeWeight;
            }
        }

        /// <summary>
        /// Loads the user's roles through RoleManager and defers to the role-list overload. The
        /// same rules then apply whether the caller has a user id or already holds the roles.
        /// </summary>
        public static bool CheckPossibleAction(Bill bObj, BillAvaliableActions action, int currUserId)
        {
            List<Role> userRoles = RoleManager.GetByUserID(currUserId);
            return CheckPossibleAction(bObj, action, userRoles);
        }

        /// <summary>
        /// Starts from false and sets true only inside the matched case, so any action the switch
        /// does not handle is refused. Status checks upper-case StatusArticul before comparing,
        /// which makes them case-insensitive. Role checks search userRoles for a role whose Articul
        /// equals the required RoleArticul. userRoles is read only by Edit, EditPrice and SetTrace;
        /// the other actions do not depend on it.
        /// </summary>
        public static bool CheckPossibleAction(Bill bObj, BillAvaliableActions action, List<Role> userRoles)
        {
            bool result = false;
            switch (action)
            {
                // A delivery delay can be recorded only once transit is complete; the same single
                // status also gates SetDeliveryCompleteForce further down.
                case BillAvaliableActions.SetDeliveryDelay:
                    if (bObj.StatusArticul.ToUpper() == "TRANSITCOMPLETE")
                    {
                        result = true;
                    }
                    break;
                case BillAvaliableActions.Create:
                    result = true;
                    break;
                // Comments follow the status's IsActive flag rather than a named status, so any
                // status marked active allows them.
                case BillAvaliableActions.AddComment:
                    if (bObj.StatusIsActive)
                    {
                        result = true;
                    }
                    break;
                // Only a bill in the received status can be placed into a consolidation, and only
                // a bill in transit can be taken out again (RemoveFromConsolidation below).
                case BillAvaliableActions.AddInConsolidation:
                    if (bObj.StatusArticul.ToUpper() == "RECEIVED")
                    {
                        result = true;
                    }
                    break;
                // An uncomplete bill is always editable. Otherwise the status must be received,
                // fence, consolidation, transit or delivery. Transit complete is editable only by
                // a user holding the Manager role, and an Administrator may edit in any status.
                // Example: a bill in deliverydelay is refused for a Manager but allowed for an
                // Administrator.
                case BillAvaliableActions.Edit:
                    if (bObj.IsUncomplete)
                    {
                        result = true;
                    }
                    else
                    {
                        if (bObj.StatusArticul.ToUpper() == "RECEIVED" ||
                            bObj.StatusArticul.ToUpper() == "FENCE" ||
                            bObj.StatusArticul.ToUpper() == "CONSOLIDATION" ||
                            bObj.StatusArticul.ToUpper() == "TRANSIT" ||
                            bObj.StatusArticul.ToUpper() == "DELIVERY" ||
                            (bObj.StatusArticul.ToUpper() == "TRANSITCOMPLETE" && userRoles.Find(delegate(Role p) { return p.Articul == RoleArticul.Manager; }) != null) ||
                            userRoles.Find(delegate(Role p) { return p.Articul == RoleArticul.Administrator; }) != null)
                        {
                            result = true;
                        }
                    }
                    break;
                // Price edits need the Finance role first; without it nothing else is checked.
                // With it, an uncomplete bill passes. Otherwise the last invoice status must be
                // absent or exactly "closewithtrace". That comparison is case-sensitive, unlike
                // the upper-cased bill status checks. The same invoice rule selects bills in
                // GetAvaliableToInvoice and GetAvaliableToAgentInvoice.
                case BillAvaliableActions.EditPrice:
                    if (userRoles.Find(delegate(Role p) { return p.Articul == RoleArticul.Finance; }) != null)
                    {
                        if (bObj.IsUncomplete)
                        {
                            result = true;
                        }
                        else
                        {
                            if (bObj.LastInvoiceStatusArticul == null ||
                                (bObj.LastInvoiceStatusArticul != null && bObj.LastInvoiceStatusArticul == "closewithtrace"))
                            {
                                result = true;
                            }
                        }
                    }
                    break;
                case BillAvaliableActions.RemoveFromConsolidation:
                    if (bObj.StatusArticul.ToUpper() == "TRANSIT")
                    {
                        result = true;
                    }
                    break;
                // Removing a trace needs a status that is both active and flagged as trace; no
                // role is consulted.
                case BillAvaliableActions.RemoveTrace:
                    if (bObj.StatusIsActive &&
                        bObj.StatusIsTrace)
                    {
                        result = true;
                    }
                    break;
                // An Administrator may set a trace in any status, including one already flagged as
                // trace. Anyone else needs an active status that is not a trace. SetTrace itself
                // still throws when the articul is already trace.
                case BillAvaliableActions.SetTrace:
                    if (userRoles.Find(delegate(Role p) { return p.Articul == RoleArticul.Administrator; }) != null)
                    {
                        result = true;
                    }
                    else
                    {
                        if (bObj.StatusIsActive &&
                            !bObj.StatusIsTrace)
                        {
                            result = true;
                        }
                    }
                    break;
                case BillAvaliableActions.AcceptToStore:
                    if (bObj.StatusArticul.ToUpper() == "FENCE")
                    {
                        result = true;
                    }
                    break;
                // For a bill in delivery, a courier task is allowed when no last execution status
                // is recorded, or when the recorded one differs from CourierTaskStatus.Active. A
                // bill whose courier task is still active is therefore refused here.
                case BillAvaliableActions.SetCourierTask:
                    if (bObj.StatusArticul.ToUpper() == "DELIVERY")
                    {
                        if (bObj.LastExecuteStatusEnum != null)
                        {
                            if (bObj.LastExecuteStatusEnum != CourierTaskStatus.Active)
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }

                    // Transit complete, delivery delay and delivery expired allow a courier task
                    // regardless of any earlier task. These statuses do not overlap with the
                    // delivery check above, so the two checks never conflict.
                    if (bObj.StatusArticul.ToUpper() == "TRANSITCOMPLETE" ||
                        bObj.StatusArticul.ToUpper() == "DELIVERYDELAY" ||
                        bObj.StatusArticul.ToUpper() == "DELIVERYEXPIRED")
                    {
                        result = true;
                    }
                    break;
                case BillAvaliableActions.SetDeliveryCompleteForce:
                    if (bObj.StatusArticul.ToUpper() == "TRANSITCOMPLETE")
                    {
                        result = true;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Moves a bill to the received status while keeping its other fields, optionally
        /// correcting weight and seat count. If asked, it then closes the active courier task of
        /// the bill's request as successful. SetStatusTime becomes the current time, but
        /// PrevStatusID is kept as stored rather than set to the current status, unlike SetStatus.
        /// Going through Upd, the changes are logged by CompareChanges. No separate status entry is
        /// written and the request status is not recomputed.
        /// </summary>
        public static void AcceptToStore(Bill bill,
                                         int? numberOfSeats,
                                         double? weight,
                                         bool closeCourierTask,
                                         DateTime? executedDate,
                                         string clientLFP,
                                         int updateUserId)
        {
            // A null weight or seat count means keep the stored value, so a caller can correct
            // just one of them. Example: weight 12.5 with numberOfSeats null updates the weight
            // and leaves the seats as they are.
            double? newWeight = bill.Weight;
            if (weight.HasValue)
            {
                newWeight = weight;
            }
            int? newNumberOfSeats = bill.NumberOfSeats;
            if (numberOfSeats.HasValue)
            {
                newNumberOfSeats = numberOfSeats;
            }

            Status receivedStatus = StatusModel.GetByArticul("received", StatusScope.Bill);
            Upd(bill.ID,
                bill.PlaceToID,
                bill.PlaceToScope,
                bill.ContactAddress,
                bill.ContactName,
                bill.ContactPhone,
                bill.ContactEMail,
                bill.Description,
                newNumberOfSeats,
                bill.Width,
                newWeight,
                bill.Height,
                bill.Length,
                bill.InitialPrice,
                bill.DiscountPrice,
                bill.DeliveryTimeMin,
                bill.DeliveryTimeMax,
                bill.CargoTypeID,
                bill.PayTypeID,
                bill.ServiceID,
                receivedStatus.ID,
                updateUserId,
                false,
                bill.PrevStatusID,
                bill.TraceID,
                bill.TraceDate,
                bill.TraceAuthorID,
                bill.TraceDescription,
                bill.ContactCompany,
                bill.DeclaredValue,
                DateTime.Now,
                bill.IsCache,
                bill.CODSumm,
                bill.IDPub,
                null,
                bill.ProjectName,
                null,
                bill.MoscowStreetSSFID,
                bill.MoscowHouseSSFID,
                bill.SpecialInstructions);
            // Courier tasks are looked up by the bill's RequestID in request scope, and the first
            // one whose status is Active is closed with executedDate and clientLFP. If none is
            // active nothing happens. This runs after the bill update, so an exception here leaves
            // the bill already received.
            if (closeCourierTask)
            {
                List<CourierTask> taskColl = CourierTaskManager.GetByObjectID(bill.RequestID, CourierTaskObjectScope.Request);
                CourierTask actTask = taskColl.Find(delegate(CourierTask p) { return p.Status == CourierTaskStatus.Active; });
                if (actTask != null)
                {
                    CourierTaskModel.CloseTask(actTask, CourierTaskStatus.Success, executedDate, clientLFP, updateUserId);
                }
            }
        }

        /// <summary>
        /// Sets the deliverydelay status first, which also writes its history entry and recomputes
        /// the request. It then reloads the bill only to get its IDPub for the comment. The
        /// deliverydelay articul must exist in bill scope, since SetStatus reads the returned
        /// status's Articul.
        /// </summary>
        public static void DeliveryDelay(int billId, string comment, int authorId)
        {
            Status deliveryDelayStatus = StatusModel.GetByArticul("deliverydelay", StatusScope.Bill);
            SetStatus(billId, deliveryDelayStatus, authorId, false);
            Bill bObj = GetByID(billId);
            CommentsManager.Add(billId, CommentsScope.Bill, authorId, comment, true, bObj.IDPub);
        }

        /// <summary>
        /// Loads the bill by id and derives its status through the Bill overload.
        /// </summary>
        public static Status GetStatus(int billId)
        {
            Bill bObj = BillManager.GetByID(billId);
            return GetStatus(bObj);
        }

        /// <summary>
        /// Works out the status to show for a bill, which can differ from the stored one. Delivery
        /// complete, trace and close-with-trace are returned as stored. Otherwise, if the bill sits
        /// in a consolidation, that consolidation's status decides: create and selectroute map to
        /// consolidation, transit to transit, and closed to delivery. Any other consolidation
        /// status leaves the stored articul. Example: a bill stored as received inside a
        /// consolidation in transit yields the transit status.
        /// </summary>
        public static Status GetStatus(Bill bObj)
        {
            string articul = bObj.StatusArticul;

            switch (bObj.StatusArticul.ToUpper())
            {
                case "DELIVERYCOMPLETE":
                case "TRACE":
                case "CLOSEWITHTRACE":
                    break;
                default:
                    // A bill with no BillInConsolidation row keeps its stored articul unchanged.
                    BillInConsolidation bInC = BillInConsolidationManager.GetByBillID(bObj.ID);
                    if (bInC != null)
                    {
                        Consolidation cObj = bInC.Consolidation;
                        switch (cObj.StatusArticul.ToUpper())
                        {
                            case "CREATE":
                                articul = "consolidation";
                                break;
                            case "SELECTROUTE":
                                articul = "consolidation";
                                break;
                            case "TRANSIT":
                                articul = "transit";
                                break;
                            case "CLOSED":
                                articul = "delivery";
                                break;
                        }
                    }
                    break;
            }

            // The result is always looked up again by articul in bill scope, so each mapped
            // articul must exist as a bill status; the bill's own status object is not reused.
            Status res = StatusManager.GetByArticul(articul, StatusScope.Bill);
            return res;
        }

        /// <summary>
        /// Returns the received status when isBillReceive is true and the fence status otherwise,
        /// both looked up by articul in bill scope.
        /// </summary>
        public static Status GetStartBillStatus(bool isBillReceive)
        {
            Status res = null;
            if (isBillReceive)
            {
                res = StatusManager.GetByArticul("received", StatusScope.Bill);
            }
            else
            {
                res = StatusManager.GetByArticul("fence", StatusScope.Bill);
            }
            return res;
        }

        /// <summary>
        /// Loads the request by id and builds the next public number from it.
        /// </summary>
        public static string ComputeNewBillIDPub(int requestId)
        {
            Request rObj = RequestManager.GetById(requestId);
            return ComputeNewBillIDPub(rObj);
        }

        /// <summary>
        /// The public number is the request id padded to six digits, followed by the request's
        /// current bill count plus one padded to three. Example: request 42 with 3 bills gives
        /// "000042" + "004" = "000042004". Wider values are not cut: request 1234567 gives seven
        /// leading digits, and a thousandth bill gives four trailing ones.
        /// </summary>
        public static string ComputeNewBillIDPub(Request rObj)
        {
            string newIDPub = rObj.ID.ToString("D6") + (rObj.Bills.Count + 1).ToString("D3");
            return newIDPub;
        }

        /// <summary>
        /// Stores frId on the bill through BillManager, then writes a history entry whose text
        /// includes frId. Its fifth argument is frId as text instead of the bill's IDPub used by
        /// other entries.
        /// </summary>
        public static void AddFRID(int id, int frId, int authorId)
        {
            BillManager.AddFRID(id, frId);
            HistoryManager.Add(id, HistoryScope.Bill, "Накладная продублирована в БД Friendship. Присвоен номер " + frId, authorId, frId.ToString());
        }

        /// <summary>
        /// Creates a bill and then records it. The new id comes from BillManager.Add, and a
        /// creation entry goes to history with true as its last flag, the flag CompareChanges sets
        /// for status changes. When given, the tariff report is logged as a second entry. Finally
        /// the request's status is re-derived. tariffReport is never stored on the bill; it only
        /// becomes history text.
        /// </summary>
        public static int Add(string idPub,
                              int requestId,
                              int? placeToID,
                              RegionsBindingScope? placeToScope,
                              int userID,
                              string contactAddress,
                              string contactName,
                              string contactPhone,
                              string contactEMail,
                              string description,
                              int? numberOfSeats,
                              double? width,
                              double? weight,
                              double? height,
                              double? length,
                              double? initialPrice,
                              double? discountPrice,
                              int? deliveryTimeMin,
                              int? deliveryTimeMax,
                              int? cargoTypeID,
                              int? payTypeID,
                              int? serviceID,
                              int statusID,
                              string contactCompany,
                              double? declaredValue,
                              bool? isCache,
                              double? codSumm,
                              string tariffReport,
                              string projectName,
                              Guid? moscowStreetSSFID = null,
                              Guid? moscowHouseSSFID = null,
                              string specialInstructions = null)
        {
            int id = BillManager.Add(idPub,
                                     requestId,
                                     placeToID,
                                     placeToScope,
                                     userID,
                                     contactAddress,
                                     contactName,
                                     contactPhone,
                                     contactEMail,
                                     description,
                                     numberOfSeats,
                                     width,
                                     weight,
                                     height,
                                     length,
                                     initialPrice,
                                     discountPrice,
                                     deliveryTimeMin,
                                     deliveryTimeMax,
                                     cargoTypeID,
                                     payTypeID,
                                     serviceID,
                                     statusID,
                                     contactCompany,
                                     declaredValue,
                                     isCache,
                                     codSumm,
                                     projectName,
                                     moscowStreetSSFID,
                                     moscowHouseSSFID,
                                     specialInstructions);
            
            HistoryManager.Add(id, HistoryScope.Bill, "Создана накладная № " + idPub, userID, idPub, true);
            if (tariffReport != null)
            {
                HistoryManager.Add(id, HistoryScope.Bill, tariffReport, userID, idPub);
            }

            // RequestModel.GetStatus returns a status and sets allBillsAreExpired; the request
            // status is written only when that flag is true. SetStatus and AddHandwritten use the
            // same three steps.
            bool allBillsAreExpired;
            Status reqStatus = RequestModel.GetStatus(requestId, out allBillsAreExpired);
            if (allBillsAreExpired)
            {
                RequestModel.SetStatus(requestId, reqStatus, userID);
            }

            return id;
        }

        /// <summary>
        /// Creates a minimal bill for a request. Only the public number, seat count, status and
        /// contact company are given; every other optional field is null and specialInstructions is
        /// an empty string. Afterwards it checks the request status and, when asked, closes the
        /// request's active courier task as AcceptToStore does, finding tasks by rObj.ID.
        /// </summary>
        public static int AddHandwritten(string idPub,
                                         Request rObj,
                                         int statusID,
                                         int numberOfSeats,
                                         bool closeCourierTask,
                                         DateTime? executedDate,
                                         string clientLFP,
                                         string contactCompany,
                                         int updateUserId)
        {
            int billId = Add(idPub,
                             rObj.ID,
                             null,
                             null,
                             updateUserId,
                             null,
                             null,
                             null,
                             null,
                             null,
                             numberOfSeats,
                             null,
                             null,
                             null,
                             null,
                             null,
                             null,
                             null,
                             null,
                             null,
                             null,
                             null,
                             statusID,
                             contactCompany,
                             null,
                             null,
                             null,
                             null,
                             null,
                             null,
                             null,
                             string.Empty);
            bool allBillsAreExpired;
            Status reqStatus = RequestModel.GetStatus(rObj.ID, out allBillsAreExpired);
            if (allBillsAreExpired)
            {
                RequestModel.SetStatus(rObj.ID, reqStatus, updateUserId);
            }

            if (closeCourierTask)
            {
                List<CourierTask> taskColl = CourierTaskManager.GetByObjectID(rObj.ID, CourierTaskObjectScope.Request);
                CourierTask actTask = taskColl.Find(delegate(CourierTask p) { return p.Status == CourierTaskStatus.Active; });
                if (actTask != null)
                {
                    CourierTaskModel.CloseTask(actTask, CourierTaskStatus.Success, executedDate, clientLFP, updateUserId);
                }
            }

            return billId;
        }

        public static void SetNumberOfSeats(int billId, int numberOfSeats, int updateUserId)
        {
            Bill bill = BillManager.GetByID(billId);
            SetNumberOfSeats(bill, numberOfSeats, updateUserId);
        }

        /// <summary>
        /// Rewrites the whole bill through Upd with every value copied from the given object except
        /// the seat count. StatusID, PrevStatusID and SetStatusTime stay as stored, no tariff
        /// report is passed, and isTransit is passed as null instead of the bill's IsTransit.
        /// SetWeight, SetPrice, SetTrace and RemoveTrace follow the same full-copy pattern for
        /// their own fields.
        /// </summary>
        public static void SetNumberOfSeats(Bill bill, int numberOfSeats, int updateUserId)
        {
            Upd(bill.ID,
                bill.PlaceToID,
                bill.PlaceToScope,
                bill.ContactAddress,
                bill.ContactName,
                bill.ContactPhone,
                bill.ContactEMail,
                bill.Description,
                numberOfSeats,
                bill.Width,
                bill.Weight,
                bill.Height,
                bill.Length,
                bill.InitialPrice,
                bill.DiscountPrice,
                bill.DeliveryTimeMin,
                bill.DeliveryTimeMax,
                bill.CargoTypeID,
                bill.PayTypeID,
                bill.ServiceID,
                bill.StatusID,
                updateUserId,
                false,
                bill.PrevStatusID,
                bill.TraceID,
                bill.TraceDate,
                bill.TraceAuthorID,
                bill.TraceDescription,
                bill.ContactCompany,
                bill.DeclaredValue,
                bill.SetStatusTime,
                bill.IsCache,
                bill.CODSumm,
                bill.IDPub,
                null,
                bill.ProjectName,
                null,
                bill.MoscowStreetSSFID,
                bill.MoscowHouseSSFID,
                bill.SpecialInstructions);
        }

        public static void SetWeight(int billId, double weight, int updateUserId)
        {
            Bill bill = BillManager.GetByID(billId);
            SetWeight(bill, weight, updateUserId);
        }

        /// <summary>
        /// The same full-copy update as SetNumberOfSeats with only the weight replaced;
        /// CompareChanges logs it as a weight entry with old and new values.
        /// </summary>
        public static void SetWeight(Bill bill, double weight, int updateUserId)
        {
            Upd(bill.ID,
                bill.PlaceToID,
                bill.PlaceToScope,
                bill.ContactAddress,
                bill.ContactName,
                bill.ContactPhone,
                bill.ContactEMail,
                bill.Description,
                bill.NumberOfSeats,
                bill.Width,
                weight,
                bill.Height,
                bill.Length,
                bill.InitialPrice,
                bill.DiscountPrice,
                bill.DeliveryTimeMin,
                bill.DeliveryTimeMax,
                bill.CargoTypeID,
                bill.PayTypeID,
                bill.ServiceID,
                bill.StatusID,
                updateUserId,
                false,
                bill.PrevStatusID,
                bill.TraceID,
                bill.TraceDate,
                bill.TraceAuthorID,
                bill.TraceDescription,
                bill.ContactCompany,
                bill.DeclaredValue,
                bill.SetStatusTime,
                bill.IsCache,
                bill.CODSumm,
                bill.IDPub,
                null,
                bill.ProjectName,
                null,
                bill.MoscowStreetSSFID,
                bill.MoscowHouseSSFID,
                bill.SpecialInstructions);
        }

        /// <summary>
        /// Loads the bill by id and restores its previous status.
        /// </summary>
        public static void RemoveTrace(int billId, int updateUserId)
        {
            Bill bill = BillManager.GetByID(billId);
            RemoveTrace(bill, updateUserId);
        }

        /// <summary>
        /// Restores bill.PrevStatus, the status SetTrace recorded as previous when the trace was
        /// set.
        /// </summary>
        public static void RemoveTrace(Bill bill, int updateUserId)
        {
            RemoveTrace(bill, bill.PrevStatus, updateUserId);
        }

        /// <summary>
        /// Only a bill whose articul is trace may leave it; anything else throws. The bill takes
        /// the given status, and PrevStatusID becomes the trace status it is leaving. The trace id,
        /// date and author are cleared to null with an empty description, and SetStatusTime is set
        /// to now. Example: received, then SetTrace gives trace with PrevStatusID received, and
        /// RemoveTrace restores received and stores trace as previous.
        /// </summary>
        public static void RemoveTrace(Bill bill, Status status, int updateUserId)
        {
            if (bill.StatusArticul.ToUpper() == "TRACE")
            {
                Upd(bill.ID,
                    bill.PlaceToID,
                    bill.PlaceToScope,
                    bill.ContactAddress,
                    bill.ContactName,
                    bill.ContactPhone,
                    bill.ContactEMail,
                    bill.Description,
                    bill.NumberOfSeats,
                    bill.Width,
                    bill.Weight,
                    bill.Height,
                    bill.Length,
                    bill.InitialPrice,
                    bill.DiscountPrice,
                    bill.DeliveryTimeMin,
                    bill.DeliveryTimeMax,
                    bill.CargoTypeID,
                    bill.PayTypeID,
                    bill.ServiceID,
                    status.ID,
                    updateUserId,
                    false,
                    bill.StatusID,
                    null,
                    null,
                    null,
                    string.Empty,
                    bill.ContactCompany,
                    bill.DeclaredValue,
                    DateTime.Now,
                    bill.IsCache,
                    bill.CODSumm,
                    bill.IDPub,
                    null,
                    bill.ProjectName,
                    null,
                    bill.MoscowStreetSSFID,
                    bill.MoscowHouseSSFID,
                    bill.SpecialInstructions);
            }
            else
            {
                throw new Exception("Накладная должна быть в состоянии трэйс");
            }
        }

        /// <summary>
        /// Loads the bill by id and sets the trace on it.
        /// </summary>
        public static void SetTrace(int billId, int traceId, string traceDescription, int traceAuthorId, bool initFromConsolidationUpdateAction)
        {
            Bill bill = BillManager.GetByID(billId);
            SetTrace(bill, traceId, traceDescription, traceAuthorId, initFromConsolidationUpdateAction);
        }

        /// <summary>
        /// Puts a bill into the trace status unless it already has it, in which case it throws. The
        /// current status becomes PrevStatusID, so RemoveTrace can return to it. The trace id,
        /// description and author are stored, and both the trace date and SetStatusTime take the
        /// current time. The trace author is also the updater Upd records. Because TraceID changes
        /// from null, CompareChanges logs the trace assignment.
        /// </summary>
        public static void SetTrace(Bill bill, int traceId, string traceDescription, int traceAuthorId, bool initFromConsolidationUpdateAction)
        {
            if (bill.StatusArticul.ToUpper() != "TRACE")
            {
                Status traceStatus = StatusManager.GetByArticul("trace", StatusScope.Bill);

                Upd(bill.ID,
                    bill.PlaceToID,
                    bill.PlaceToScope,
                    bill.ContactAddress,
                    bill.ContactName,
                    bill.ContactPhone,
                    bill.ContactEMail,
                    bill.Description,
                    bill.NumberOfSeats,
                    bill.Width,
                    bill.Weight,
                    bill.Height,
                    bill.Length,
                    bill.InitialPrice,
                    bill.DiscountPrice,
                    bill.DeliveryTimeMin,
                    bill.DeliveryTimeMax,
                    bill.CargoTypeID,
                    bill.PayTypeID,
                    bill.ServiceID,
                    traceStatus.ID,
                    traceAuthorId,
                    initFromConsolidationUpdateAction,
                    bill.StatusID,
                    traceId,
                    DateTime.Now,
                    traceAuthorId,
                    traceDescription,
                    bill.ContactCompany,
                    bill.DeclaredValue,
                    DateTime.Now,
                    bill.IsCache,
                    bill.CODSumm,
                    bill.IDPub,
                    null,
                    bill.ProjectName,
                    null,
                    bill.MoscowStreetSSFID,
                    bill.MoscowHouseSSFID,
                    bill.SpecialInstructions);
            }
            else
            {
                throw new Exception("Накладная уже в состоянии трэйс");
            }
        }

        /// <summary>
        /// Loads the bill afresh and rewrites it with new initial and discount prices and payment
        /// form isCache, everything else unchanged. CompareChanges logs each price or payment-form
        /// change. A general cost-change entry is then always added, even when no value actually
        /// changed.
        /// </summary>
        public static void SetPrice(int billId, double initialPrice, double discountPrice, bool isCache, int authorId)
        {
            Bill bill = GetByID(billId);
            Upd(bill.ID,
                bill.PlaceToID,
                bill.PlaceToScope,
                bill.ContactAddress,
                bill.ContactName,
                bill.ContactPhone,
                bill.ContactEMail,
                bill.Description,
                bill.NumberOfSeats,
                bill.Width,
                bill.Weight,
                bill.Height,
                bill.Length,
                initialPrice,
                discountPrice,
                bill.DeliveryTimeMin,
                bill.DeliveryTimeMax,
                bill.CargoTypeID,
                bill.PayTypeID,
                bill.ServiceID,
                bill.StatusID,
                authorId,
                false,
                bill.PrevStatusID,
                bill.TraceID,
                bill.TraceDate,
                bill.TraceAuthorID,
                bill.TraceDescription,
                bill.ContactCompany,
                bill.DeclaredValue,
                bill.SetStatusTime,
                isCache,
                bill.CODSumm,
                bill.IDPub,
                null,
                bill.ProjectName,
                null,
                bill.MoscowStreetSSFID,
                bill.MoscowHouseSSFID,
                bill.SpecialInstructions);
            HistoryManager.Add(billId, HistoryScope.Bill, "Изменена стоимость отправки накладной", authorId, bill.IDPub);
        }

        /// <summary>
        /// Loads the bill by id and defers to the Bill overload.
        /// </summary>
        public static void SetStatus(int billId, Status status, int updateUserId, bool initFromConsolidationUpdateAction)
        {
            Bill bill = BillManager.GetByID(billId);
            SetStatus(bill, status, updateUserId, initFromConsolidationUpdateAction);
        }

        /// <summary>
        /// Passes isTransit as null to the full overload.
        /// </summary>
        public static void SetStatus(Bill bill, Status status, int updateUserId, bool initFromConsolidationUpdateAction)
        {
            SetStatus(bill, status, updateUserId, initFromConsolidationUpdateAction, null);
        }

        /// <summary>
        /// Central status change. A status with articul trace is refused with an exception pointing
        /// to SetTrace, and the articul is compared upper-cased. Otherwise the bill is rewritten
        /// with the new status, the current status becomes PrevStatusID, SetStatusTime becomes now,
        /// and isTransit is passed through. Trace fields are kept.
        /// </summary>
        public static void SetStatus(Bill bill, Status status, int updateUserId, bool initFromConsolidationUpdateAction, bool? isTransit)
        {
            if (status.Articul.ToUpper() != "TRACE")
            {
                Upd(bill.ID,
                    bill.PlaceToID,
                    bill.PlaceToScope,
                    bill.ContactAddress,
                    bill.ContactName,
                    bill.ContactPhone,
                    bill.ContactEMail,
                    bill.Description,
                    bill.NumberOfSeats,
                    bill.Width,
                    bill.Weight,
                    bill.Height,
                    bill.Length,
                    bill.InitialPrice,
                    bill.DiscountPrice,
                    bill.DeliveryTimeMin,
                    bill.DeliveryTimeMax,
                    bill.CargoTypeID,
                    bill.PayTypeID,
                    bill.ServiceID,
                    status.ID,
                    updateUserId,
                    initFromConsolidationUpdateAction,
                    bill.StatusID,
                    bill.TraceID,
                    bill.TraceDate,
                    bill.TraceAuthorID,
                    bill.TraceDescription,
                    bill.ContactCompany,
                    bill.DeclaredValue,
                    DateTime.Now,
                    bill.IsCache,
                    bill.CODSumm,
                    bill.IDPub,
                    null,
                    bill.ProjectName,
                    isTransit,
                    bill.MoscowStreetSSFID,
                    bill.MoscowHouseSSFID,
                    bill.SpecialInstructions);

                // This entry names the status by its Name and is written even when the status did
                // not actually change. When it did change, CompareChanges inside Upd has already
                // logged its own status entry.
                HistoryManager.Add(bill.ID, HistoryScope.Bill, "Выставлен статус " + status.Name, updateUserId, bill.IDPub);

                bool allBillsAreExpired;
                Status reqStatus = RequestModel.GetStatus(bill.RequestID, out allBillsAreExpired);
                if (allBillsAreExpired)
                {
                    RequestModel.SetStatus(bill.RequestID, reqStatus, updateUserId);
                }
            }
            else
            {
                throw new Exception("Для выставления трэйса надо воспользоваться функцией SetTrace");
            }
        }

        /// <summary>
        /// Changes the author through BillManager.UpdAuthor and logs differences by comparing
        /// snapshots taken before and after. It bypasses Upd, so no consolidation refresh happens.
        /// </summary>
        public static void UpdAuthor(int id, int authorId, int updateUserId)
        {
            Bill oldObj = BillManager.GetByID(id);
            BillManager.UpdAuthor(id, authorId, updateUserId);
            Bill newObj = BillManager.GetByID(id);
            CompareChanges(oldObj, newObj, updateUserId);        
        }

        /// <summary>
        /// Saves a Bill object as it stands, for callers that set its properties first. Unlike the
        /// single-field setters, it passes the object's own IsTransit and the given tariff report.
        /// PrevStatusID and SetStatusTime are kept as held on the object.
        /// </summary>
        public static void Upd(Bill bObj, int updateUserId, bool initFromConsolidationUpdateAction, string tariffReport)
        {
            Upd(bObj.ID,
                bObj.PlaceToID,
                bObj.PlaceToScope,
                bObj.ContactAddress,
                bObj.ContactName,
                bObj.ContactPhone,
                bObj.ContactEMail,
                bObj.Description,
                bObj.NumberOfSeats,
                bObj.Width,
                bObj.Weight,
                bObj.Height,
                bObj.Length,
                bObj.InitialPrice,
                bObj.DiscountPrice,
                bObj.DeliveryTimeMin,
                bObj.DeliveryTimeMax,
                bObj.CargoTypeID,
                bObj.PayTypeID,
                bObj.ServiceID,
                bObj.StatusID,
                updateUserId,
                initFromConsolidationUpdateAction,
                bObj.PrevStatusID,
                bObj.TraceID,
                bObj.TraceDate,
                bObj.TraceAuthorID,
                bObj.TraceDescription,
                bObj.ContactCompany,
                bObj.DeclaredValue,
                bObj.SetStatusTime,
                bObj.IsCache,
                bObj.CODSumm,
                bObj.IDPub,
                tariffReport,
                bObj.ProjectName,
                bObj.IsTransit,
                bObj.MoscowStreetSSFID,
                bObj.MoscowHouseSSFID,
                bObj.SpecialInstructions);
        }

        /// <summary>
        /// The full update used by most writers here. After saving, it logs the tariff report,
        /// records field differences and then, unless initFromConsolidationUpdateAction is true,
        /// refreshes the consolidation holding the bill. SetBillsToMoscowAgent passes true while it
        /// changes bills it has just put into a new consolidation.
        /// </summary>
        public static void Upd(int id,
                               int? placeToID,
                               RegionsBindingScope? placeToScope,
                               string contactAddress,
                               string contactName,
                               string contactPhone,
                               string contactEMail,
                               string description,
                               int? numberOfSeats,
                               double? width,
                               double? weight,
                               double? height,
                               double? length,
                               double? initialPrice,
                               double? discountPrice,
                               int? deliveryTimeMin,
                               int? deliveryTimeMax,
                               int? cargoTypeID,
                               int? payTypeID,
                               int? serviceID,
                               int statusID,
                               int updateUserId,
                               bool initFromConsolidationUpdateAction,
                               int? prevStatusID,
                               int? traceID,
                               DateTime? traceDate,
                               int? traceAuthorId,
                               string traceDescription,
                               string contactCompany,
                               double? declaredValue,
                               DateTime? setStatusTime,
                               bool? isCache,
                               double? codSumm,
                               string idPub,
                               string tariffReport,
                               string projectName,
                               bool? isTransit,
                               Guid? moscowStreetSSFID,
                               Guid? moscowHouseSSFID,
                               string specialInstructions)
        {
            // The old row must be read before BillManager.Upd; read afterwards, CompareChanges
            // would compare the saved row with itself and log nothing.
            Bill oldObj = BillManager.GetByID(id);
            BillManager.Upd(id,
                            placeToID,
                            placeToScope,
                            contactAddress,
                            contactName,
                            contactPhone,
                            contactEMail,
                            description,
                            numberOfSeats,
                            width,
                            weight,
                            height,
                            length,
                            initialPrice,
                            discountPrice,
                            deliveryTimeMin,
                            deliveryTimeMax,
                            cargoTypeID,
                            payTypeID,
                            serviceID,
                            statusID,
                            updateUserId,
                            initFromConsolidationUpdateAction,
                            prevStatusID,
                            traceID,
                            traceDate,
                            traceAuthorId,
                            traceDescription,
                            contactCompany,
                            declaredValue,
                            setStatusTime,
                            isCache,
                            codSumm,
                            idPub,
                            projectName,
                            isTransit,
                            moscowStreetSSFID,
                            moscowHouseSSFID,
                            specialInstructions);

            // tariffReport never reaches BillManager.Upd. Null means no entry, while an empty
            // string still writes one, and it is logged before the field-difference entries.
            if (tariffReport != null)
            {
                HistoryManager.Add(id, HistoryScope.Bill, tariffReport, updateUserId, idPub);
            }

            // The reloaded row, not the arguments, is compared, so any value the manager changes
            // or derives during the save is what gets logged.
            Bill newObj = BillManager.GetByID(id);
            CompareChanges(oldObj, newObj, updateUserId);
            if (!initFromConsolidationUpdateAction)
            {
                BillInConsolidation bIC = BillInConsolidationManager.GetByBillID(id);
                if (bIC != null)
                {
                    ConsolidationModel.UpdateNearbyObjects(bIC.ConsolidationID, updateUserId);
                }
            }
        }

        /// <summary>
        /// Writes one history entry per detected difference, using the old object's ID and IDPub,
        /// so after a renumbering the entries still carry the old public number. Each message is
        /// also a key in recs, mapped to the flag passed as the last history argument. Messages
        /// start with different text, so Dictionary.Add never meets a duplicate key. Nullable
        /// comparisons treat null and a value as different, so filling an empty field logs a change
        /// from blank.
        /// </summary>
        protected static void CompareChanges(Bill oldObj, Bill newObj, int userId)
        {
            Dictionary<string, bool> recs = new Dictionary<string, bool>();
            List<string> resList = new List<string>();
            string str = string.Empty;

            // Arrival is detected when the transit place id goes from none to some. Departure is
            // detected when the old object had a place name and the new one has no place id.
            if (!oldObj.TransitPlaceID.HasValue && newObj.TransitPlaceID.HasValue)
            {
                str = "Накладная прибыла на транзитный склад " + newObj.TransitPlaceName;
                resList.Add(str);
                recs.Add(str, false);
            }
            if (oldObj.TransitPlaceName != null && !newObj.TransitPlaceID.HasValue)
            {
                str = "Накладная покинула транзитный склад " + newObj.TransitPlaceName;
                resList.Add(str);
                recs.Add(str, false);
            }

            // For the street and house codes, only an addition or a change between two set values
            // is logged.
            if (!oldObj.MoscowStreetSSFID.HasValue && newObj.MoscowStreetSSFID.HasValue)
            {
                str = "Добавлен код улицы в москве " + newObj.MoscowStreetSSFID;
                resList.Add(str);
                recs.Add(str, false);
            }
            if (oldObj.MoscowStreetSSFID.HasValue && newObj.MoscowStreetSSFID.HasValue && oldObj.MoscowStreetSSFID != newObj.MoscowStreetSSFID)
            {
                str = "Изменен код улицы в москве. Был " + oldObj.MoscowStreetSSFID + " стал " + newObj.MoscowStreetSSFID;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (!oldObj.MoscowHouseSSFID.HasValue && newObj.MoscowHouseSSFID.HasValue)
            {
                str = "Добавлен код дома в москве " + newObj.MoscowHouseSSFID;
                resList.Add(str);
                recs.Add(str, false);
            }
            if (oldObj.MoscowHouseSSFID.HasValue && newObj.MoscowHouseSSFID.HasValue && oldObj.MoscowHouseSSFID != newObj.MoscowHouseSSFID)
            {
                str = "Изменен код дома в москве. Был " + oldObj.MoscowHouseSSFID + " стал " + newObj.MoscowHouseSSFID;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.IDPub != newObj.IDPub)
            {
                str = "Изменлся номер накладной. Был: " + oldObj.IDPub + " стал: " + newObj.IDPub;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.IsCacheDisplay != newObj.IsCacheDisplay)
            {
                str = "Изменилась форма платежа. Была: " + oldObj.IsCacheDisplay + " стала: " + newObj.IsCacheDisplay;
                resList.Add(str);
                recs.Add(str, false);
            }

            // Only a newly assigned trace is logged; switching to another trace or clearing one
            // produces no entry from this check.
            if (oldObj.TraceID == null && newObj.TraceID != null)
            {
                str = "Назначен трэйс. Имя трэйса: " + newObj.TraceName;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.PlaceToID != newObj.PlaceToID && oldObj.PlaceToScope != newObj.PlaceToScope)
            {
                str = "Изменилось место доставки. Было: " + oldObj.PlaceToNameShort + " стало: " + newObj.PlaceToNameShort;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.ContactCompany != newObj.ContactCompany)
            {
                str = "Изменилась контактная компания. Было: " + oldObj.ContactCompany + " стало " + newObj.ContactCompany;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.ContactAddress != newObj.ContactAddress)
            {
                str = "Изменился контактный адрес. Был: " + oldObj.ContactAddress + " стал: " + newObj.ContactAddress;
                resList.Add(str);
                recs.Add(str, false);
            }
           
            if (oldObj.ContactName != newObj.ContactName)
            {
                str = "Изменилось имя контакта. Было: " + oldObj.ContactName + " стало: " + newObj.ContactName;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.ContactEMail != newObj.ContactEMail)
            {
                str = "Изменился контактный EMail. Был: " + oldObj.ContactEMail + " стал: " + newObj.ContactEMail;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.ContactPhone != newObj.ContactPhone)
            {
                str = "Изменился контактный телефон. Был: " + oldObj.ContactPhone + " стал: " + newObj.ContactPhone;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.Description != newObj.Description)
            {
                str = "Изменилось описание. Было: " + oldObj.Description + " стало: " + newObj.Description;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.NumberOfSeats != newObj.NumberOfSeats)
            {
                str = "Изменилось количество мест. Было: " + oldObj.NumberOfSeats + " стало: " + newObj.NumberOfSeats;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.Weight != newObj.Weight)
            {
                str = "Изменился вес. Был: " + oldObj.Weight + " стал: " + newObj.Weight;
                resList.Add(str);
                recs.Add(str, false);
            }

            // Width, height and length share one entry, printed in length x width x height order
            // with the old and new triples. Example: 50x30x20 changing to 50x30x25 logs one entry,
            // though only the height changed.
            if (oldObj.Width != newObj.Width || oldObj.Height != newObj.Height || oldObj.Length != newObj.Length)
            {
                str = "Изменились габариты (ДхШхВ). Были: " + oldObj.Length + "x" + oldObj.Width + "x" + oldObj.Height +  " стали: " + newObj.Length + "x" + newObj.Width + "x" + newObj.Height;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.InitialPrice != newObj.InitialPrice)
            {
                str = "Изменилась цена без учета скидок. Была: " + oldObj.InitialPrice + " стала: " + newObj.InitialPrice;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.DiscountPrice != newObj.DiscountPrice)
            {
                str = "Изменилась цена с учетом скидок. Была: " + oldObj.DiscountPrice + " стала: " + newObj.DiscountPrice;
                resList.Add(str);
                recs.Add(str, false);
            }

            // Delivery time is compared through the text property DeliveryTimeStr rather than
            // DeliveryTimeMin and DeliveryTimeMax directly.
            if (oldObj.DeliveryTimeStr != newObj.DeliveryTimeStr)
            {
                str = "Изменилось время доставки (дни). Было: " + oldObj.DeliveryTimeStr + " стало: " + newObj.DeliveryTimeStr;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.CargoTypeID != newObj.CargoTypeID)
            {
                str = "Изменился вид груза. Был: " + oldObj.CargoTypeName + " стал: " + newObj.CargoTypeName;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.PayTypeID != newObj.PayTypeID)
            {
                str = "Изменился способ оплаты. Был: " + oldObj.PayTypeName + " стал: " + newObj.PayTypeName;
                resList.Add(str);
                recs.Add(str, false);
            }

            if (oldObj.ServiceID != newObj.ServiceID)
            {
                str = "Изменилась услуга. Была: " + oldObj.ServiceName + " стала: " + newObj.ServiceName;
                resList.Add(str);
                recs.Add(str, false);
            }

            // The status entry is the only one flagged true in recs; it shows the Name of both
            // statuses.
            if (oldObj.StatusID != newObj.StatusID)
            {
                str = "Изменился статус. Был:" + oldObj.StatusName + " стал: " + newObj.StatusName;
                resList.Add(str);
                recs.Add(str, true);
            }

            // Entries are written in resList order, which follows the order of the checks above;
            // recs is consulted only for each entry's flag.
            foreach (string rec in resList)
            {
                HistoryManager.Add(oldObj.ID, HistoryScope.Bill, rec, userId, oldObj.IDPub, recs[rec]);
            }
        }

        /// <summary>
        /// Получение информации о накладной по её публичному номеру
        /// </summary>
        public static Bill GetByIDPub(string idPub)
        {
            return BillManager.GetByIDPub(idPub);
        }

        /// <summary>
        /// Получение информации о накладной по её ID
        /// </summary>
        public static Bill GetByID(int id)
        {
            return BillManager.GetByID(id);
        }


        /// <summary>
        /// Получение справочника уже внесенных в заявку накладных
        /// </summary>
        public static List<Bill> GetByRequestID(int requestId)
        {
            return BillManager.GetByRequestID(requestId);
        }

        /// <summary>
        /// Получение накладных по счету без повторов
        /// </summary>
        public static List<Bill> GetByInvoiceID(int invoiceId)
        {
            // Drops repeated bills from BillManager.GetByInvoiceID, keeping the first occurrence
            // of each ID and the original order. Example: IDs 5, 7, 5, 9 yield 5, 7, 9.
            List<int> indexes = new List<int>();
            List<Bill> res = new List<Bill>();
            foreach (Bill b in BillManager.GetByInvoiceID(invoiceId))
            {
                if (!indexes.Contains(b.ID))
                {
                    res.Add(b);
                    indexes.Add(b.ID);
                }
            }
            return res;
        }

        /// <summary>
        /// Получение справочника внесенных в заявку накладных за указанный интервал дат созадния накладной
        /// </summary>
        public static List<Bill> GetByCreateDateInterval(DateTime dateFrom, DateTime dateTo)
        {
            return BillManager.GetByCreateDateInterval(dateFrom, dateTo);
        }

        /// <summary>
        /// Получение накладных по статусу
        /// </summary>
        public static List<Bill> GetByStatusID(int statusId)
        {
            return BillManager.GetByStatusID(statusId);
        }

        /// <summary>
        /// Counts the days from acceptToStoreDate up to the start of today that have no row in the
        /// SLA calendar. Each date is truncated to midnight before the lookup. Example: accepted at
        /// midnight on day D with today D+5 checks days D to D+4; if two of them appear in slaColl
        /// the result is 3. An acceptance date after today gives a negative span and so 0.
        /// </summary>
        protected static int GetDeliveryExpiredBills_Days(DateTime acceptToStoreDate, List<SLA> slaColl)
        {
            // Today at midnight, so the time of day of the call does not change the count.
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            int expiredDays = 0;
            // The span is rounded with Math.Round, which rounds halves to even: 4.4 days runs 4
            // passes, 4.6 runs 5 and 2.5 runs 2.
            for (int i = 0; i < Math.Round((now - acceptToStoreDate).TotalDays); i++)
            {
                DateTime onDate = acceptToStoreDate.AddDays(i);
                onDate = new DateTime(onDate.Year, onDate.Month, onDate.Day, 0, 0, 0);
                // A match needs CalendarDate to equal the midnight onDate exactly, so a calendar
                // row that carries a time part never matches and its day is counted.
                SLA dayInfo = slaColl.Find(delegate(SLA p){return p.CalendarDate == onDate;});
                if (dayInfo == null)
                {
                    expiredDays++;
                }
            }
            return expiredDays;
        }

        /// <summary>
        /// The same count, but ending at deliveryDate instead of today, with deliveryDate used as
        /// given, time included. Example: a start at midnight of day D+1 and a delivery at noon of
        /// D+4 span 3.5 days. That rounds to 4, so days D+1 to D+4 are checked.
        /// </summary>
        public static int GetDeliveryExpiredBills_Days(DateTime acceptToStoreDate, DateTime deliveryDate, List<SLA> slaColl)
        {
            int expiredDays = 0;
            for (int i = 0; i < Math.Round((deliveryDate - acceptToStoreDate).TotalDays); i++)
            {
                DateTime onDate = acceptToStoreDate.AddDays(i);
                onDate = new DateTime(onDate.Year, onDate.Month, onDate.Day, 0, 0, 0);
                SLA dayInfo = slaColl.Find(delegate(SLA p) { return p.CalendarDate == onDate; });
                if (dayInfo == null)
                {
                    expiredDays++;
                }
            }
            return expiredDays;
        }

        /// <summary>
        /// Reports bills created between from and to that are no longer active and were accepted to
        /// store. Only those with both DeliveryTimeMax and PODDate are counted. A bill is reported
        /// when its count exceeds DeliveryTimeMax, and expiredDays maps its ID to the excess.
        /// Example: DeliveryTimeMax 3 and a count of 5 puts the bill in the result with 2.
        /// </summary>
        public static List<Bill> GetDeliveryExpiredBills(DateTime from, DateTime to, out Dictionary<int, double> expiredDays)
        {
            List<Bill> allBills = GetByCreateDateInterval(from, to);
            allBills.RemoveAll(delegate(Bill p) { return p.StatusIsActive; }); //нам нужны только доставленные накладные
            allBills.RemoveAll(delegate(Bill p) { return p.AcceptToStoreDate == null; }); //если не выполнено "на оприходовании", то это уже не наше дело

            // Min and Max return null when every bill has been filtered out; the lifted
            // comparisons below are then false, so no SLA row is taken and the result is empty.
            DateTime? minAcceptToStoreDate = allBills.Min(delegate(Bill p) { return p.AcceptToStoreDate; });
            DateTime? maxAcceptToStoreDate = allBills.Max(delegate(Bill p) { return p.AcceptToStoreDate; });
            // Calendar rows are loaded once for all bills, from ten days before the earliest
            // acceptance to ten days after the latest. A day outside that window finds no row and
            // is counted.
            List<SLA> slaColl = DaltaNia.Manager.SLAManager.GetAll().Where(p => p.CalendarDate >= minAcceptToStoreDate?.AddDays(-10) &&
                                                                                        p.CalendarDate <= maxAcceptToStoreDate?.AddDays(10)).ToList();

            List<Bill> resColl = new List<Bill>();
            expiredDays = new Dictionary<int, double>();


            foreach (Bill bill in allBills)
            {
                DateTime? acceptToStoreDate = bill.AcceptToStoreDate;
                if(acceptToStoreDate != null)
                {
                    if (bill.DeliveryTimeMax != null)
                    {
                        try
                        {
                            if (bill.PODDate != null)
                            {
                                // AddDays(1) starts the count on the day after acceptance, so the
                                // acceptance day itself is not counted, unlike
                                // GetShippingExpiredBills.
                                int days = GetDeliveryExpiredBills_Days(acceptToStoreDate.Value.AddDays(1), bill.PODDate.Value, slaColl);
                                // The comparison is strict: a count equal to DeliveryTimeMax is
                                // not overdue, so with a maximum of 3 a count of 3 is not
                                // reported.
                                if (days > bill.DeliveryTimeMax.Value)
                                {
                                    expiredDays.Add(bill.ID, days - bill.DeliveryTimeMax.Value);
                                    resColl.Add(bill);
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            return resColl;
        }

        /// <summary>
        /// Получение списка накладных по статусам.
        /// Статусы задаются списком ID через точку с запятой
        /// </summary>
        public static List<Bill> GetByStatuses(string statuses)
        {
            return BillManager.GetByStatuses(statuses);
        }

        /// <summary>
        /// Получение ОТОБРАННЫХ из справочника просроченных накладных.
        /// </summary>
        public static List<Bill> GetShippingExpiredBills(out Dictionary<int, double> expiredDays)
        {
            // Builds a semicolon-separated list of bill status ids that are active and pass the
            // trace and fence test. Example: ids 3, 5 and 7 become "3;5;7" once the trailing
            // semicolon is removed.
            string statuses = string.Empty;
            foreach (Status s in StatusModel.GetByScope(StatusScope.Bill))
            {
                if (s.IsActive)
                {
                    if (!s.IsTrace || s.Articul != "fence")
                    {
                        statuses += s.ID + ";";
                    }
                }
            }
            // Substring drops only the final semicolon and is guarded, because Substring(0, -1) on
            // an empty string would throw.
            if (statuses.Length > 0)
            {
                statuses = statuses.Substring(0, statuses.Length - 1);
            }

            List<Bill> billColl = BillManager.GetByStatuses(statuses);
            billColl.RemoveAll(delegate(Bill p) { return p.AcceptToStoreDate == null; }); //отфильтровываем только "прибывших на оприходование"
            // As in GetDeliveryExpiredBills, an empty billColl leaves this null, and the lifted
            // comparison below then takes no SLA row.
            DateTime? minAcceptToStoreDate = billColl.Min(delegate(Bill p) { return p.AcceptToStoreDate; });
            // Calendar rows from the earliest acceptance up to the current moment are loaded once
            // and shared by every bill in the loop.
            List<SLA> slaColl = DaltaNia.Manager.SLAManager.GetAll().Where(p => p.CalendarDate >= minAcceptToStoreDate &&
                                                                                        p.CalendarDate <= DateTime.Now).ToList();

            List<Bill> resColl = new List<Bill>();
            expiredDays = new Dictionary<int, double>();

            foreach (Bill bill in billColl)
            {
                DateTime? acceptToStoreDate = bill.AcceptToStoreDate;
                if (acceptToStoreDate != null)
                {
                    if (bill.DeliveryTimeMax != null)
                    {
                        // Counting starts on the acceptance day itself and runs to the start of
                        // today. Example: DeliveryTimeMax 2 and 4 missing calendar days records
                        // the bill with an excess of 2.
                        int days = GetDeliveryExpiredBills_Days(acceptToStoreDate.Value, slaColl);
                        if (days > bill.DeliveryTimeMax.Value)
                        {
                            expiredDays.Add(bill.ID, days - bill.DeliveryTimeMax.Value);
                            resColl.Add(bill);
                        }
                    }
                }
            }
            return resColl;
        }

        /// <summary>
        /// Получение справочника неоконченных накладных
        /// </summary>
        public static List<Bill> GetUncompleteBills()
        {
            return BillManager.GetUncompleteBills();
        }


        /// <summary>
        /// Создание фиктивной консолидации и навешивание её на московского агента
        /// Предназначено для выполненных ответственнику МКАД сделать их только агентскими, что бы можно было удобно ставить по ним статусы.
        /// </summary>
        public static void SetBillsToMoscowAgent(List<Bill> bills, int currentUserID)
        {
            // The agent id and the region and zero values given to ConsolidationModel.Add are
            // fixed here. GetByMassOperationSetBillsToMoscowAgent uses the same agent id and
            // region id.
            int moscowAgentID = 332;
            Status transitCompleteSt = StatusModel.GetByArticul("transitcomplete", StatusScope.Bill);
            Status conCloseSt = StatusModel.GetByArticul("closed", StatusScope.Consolidation);

            // Creates a single consolidation holding every bill in the list, with the fixed agent
            // and the current user. Its new id is kept so it can be closed at the end.
            int moscowConsolidationID = ConsolidationModel.Add("0",
                                       80,
                                       RegionsBindingScope.Region,
                                       80,
                                       RegionsBindingScope.Region,
                                       0,
                                       0,
                                       currentUserID,
                                       "Фиктивная консолидация. Предназначена для переброса на отдел доставки по МСК",
                                       moscowAgentID,
                                       null,
                                       null,
                                       null,
                                       null,
                                       null,
                                       bills,
                                       currentUserID, 0, 0, 0);

            // Each bill moves to transit complete with initFromConsolidationUpdateAction true, so
            // Upd does not refresh the still-open consolidation for every bill. Each bill then
            // gets a comment.
            foreach (Bill b in bills)
            {
                BillModel.SetStatus(b, transitCompleteSt, currentUserID, true);

                string cmt = "Фиктивная консолидация распакована. Сделано для смены агента";
                CommentsManager.Add(b.ID, CommentsScope.Bill, currentUserID, cmt, true, b.ID.ToString());
            }

            // The consolidation is closed only after every bill is set; an exception part-way
            // leaves it open with only some bills changed.
            ConsolidationModel.SetStatus(moscowConsolidationID, conCloseSt, currentUserID);
        }

        /// <summary>
        /// Получаем неоконченные накладные для массового переноса на московского агента
        /// </summary>
        public static List<Bill> GetByMassOperationSetBillsToMoscowAgent(int? requestClientID, DateTime createDateFrom, DateTime createDateTo)
        {
            // Resolves the transit complete and received status ids by articul. It hands them,
            // with the fixed region ids, scopes and agent id, to BillManager, which does the
            // selection.
            int moscowAgentID = 332;

            int regionID_Moscow = 80;
            RegionsBindingScope scope_Moscow = RegionsBindingScope.Region;

            int regionID_RU = 82;
            RegionsBindingScope scope_ru = RegionsBindingScope.Region;

            int transitCompleteStatusID = StatusModel.GetByArticul("transitcomplete", StatusScope.Bill).ID;
            int receivedStatusID = StatusModel.GetByArticul("received", StatusScope.Bill).ID;

            return BillManager.GetByMassOperationSetBillsToMoscowAgent(transitCompleteStatusID, receivedStatusID, regionID_Moscow, scope_Moscow, regionID_RU, scope_ru, requestClientID, createDateFrom, createDateTo, moscowAgentID);
        }

        public static List<Bill> GetByUserID(int userId)
        {
            return BillManager.GetByUserID(userId);
        }

        public static List<Bill> GetByUserIDAndStatus(int userId, int statusId)
        {
            return BillManager.GetByUserIDAndStatus(userId, statusId);
        }

        /// <summary>
        /// Получение справочника внесенных в консолидацию накладных
        /// </summary>
        public static List<Bill> GetByConsolidationID(int consolidationId)
        {
            return BillManager.GetByConsolidationID(consolidationId);
        }

        


        /// <summary>
        /// Получение накладных по месту отправления
        /// </summary>
        public static List<Bill> GetByPlaceFrom(int placeFromID, RegionsBindingScope placeFromScope)
        {
            return BillManager.GetByPlaceFrom(placeFromID, placeFromScope);
        }

        /// <summary>
        /// Получение накладных по месту отправления и статусу
        /// </summary>
        public static List<Bill> GetByPlaceFromAndStatus(int placeFromID, RegionsBindingScope placeFromScope, int statusId)
        {
            return BillManager.GetByPlaceFromAndStatus(placeFromID, placeFromScope, statusId);
        }


        public static List<Bill> GetUncompleteBillsByPlaceFrom(int placeID, RegionsBindingScope placeScope, DateTime from, DateTime to, List<Contragent> userAgents, int currentUserId, string searchStr, int? take, int? skip)
        {
            // Converts a zero-based skip/take into the inclusive row bounds the manager expects.
            // Example: skip 20 and take 10 gives 21..30. With no skip, take 10 gives 1..10, because
            // takeSkip counts as 1 there.
            int? takeSkip = null;
            if (skip != null)
            {
                takeSkip = skip + 1;
            }
            int? takeTo = null;
            if (take != null)
            {
                takeTo = (takeSkip ?? 1) + take - 1;
            }
            // A null agent list is sent as an empty id list rather than null.
            List<int> userAgentsIDs = new List<int>();
            if (userAgents != null)
            {
                foreach (Contragent c in userAgents)
                {
                    userAgentsIDs.Add(c.ID);
                }
            }
            return BillManager.GetUncompleteBillsByPlaceFrom(placeID, placeScope, from, to, userAgentsIDs, currentUserId, searchStr, takeSkip, takeTo);
        }

        /// <summary>
        /// Получение накладных по месту отправления, месту доставки и статусу
        /// </summary>
        public static List<Bill> GetByPlaceFromAndPlaceToAndStatus(int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, int statusId)
        {
            return BillManager.GetByPlaceFromAndPlaceToAndStatus(placeFromID, placeFromScope, placeToID, placeToScope, statusId);
        }

        /// <summary>
        /// Joins the ids into a semicolon-separated list, so [4, 9] becomes "4;9" and an empty list
        /// gives an empty string.
        /// </summary>
        public static List<Bill> GetByPlaceFromAndPlaceToAndStatusIDs(int placeId, RegionsBindingScope placeScope, List<int> statusesIDs)
        {
            string statuses = string.Empty;
            foreach (int u in statusesIDs)
            {
                statuses = statuses + u + ";";
            }
            if (statuses.Length > 0)
            {
                statuses = statuses.Substring(0, statuses.Length - 1);
            }

            return BillManager.GetByPlaceFromAndPlaceToAndStatusIDs(placeId, placeScope, statuses);
        }

        /// <summary>
        /// Получение накладных по месту отправления и месту получения
        /// </summary>
        public static List<Bill> GetByPlaceFromAndPlaceTo(int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope)
        {
            return BillManager.GetByPlaceFromAndPlaceTo(placeFromID, placeFromScope, placeToID, placeToScope);
        }


        public static List<Bill> GetByPlaceToAndStatusIDs(int placeToID, RegionsBindingScope placeToScope, List<int> avaliableStatusIDs, List<int> userAgentsIDs, int userId)
        {
            string avaliableStatusIDsStr = string.Empty;
            foreach (int u in avaliableStatusIDs)
            {
                avaliableStatusIDsStr = avaliableStatusIDsStr + u + ";";
            }
            if (avaliableStatusIDsStr.Length > 0)
            {
                avaliableStatusIDsStr = avaliableStatusIDsStr.Substring(0, avaliableStatusIDsStr.Length - 1);
            }

            // Unlike the status list, the agent list keeps null apart from empty: null is passed
            // as null, while an empty list becomes an empty string.
            string userAgentsIDsStr = null;
            if (userAgentsIDs != null)
            {
                userAgentsIDsStr = string.Empty;
                foreach (int u in userAgentsIDs)
                {
                    userAgentsIDsStr = userAgentsIDsStr + u + ";";
                }
                if (userAgentsIDsStr.Length > 0)
                {
                    userAgentsIDsStr = userAgentsIDsStr.Substring(0, userAgentsIDsStr.Length - 1);
                }
            }
            return BillManager.GetByPlaceToAndStatusIDs(placeToID, placeToScope, avaliableStatusIDsStr, userAgentsIDsStr, userId);
        }


        /// <summary>
        /// Получение накладных по месту доставки и статусу
        /// </summary>
        public static List<Bill> GetByPlaceToAndStatus(int placeToID, RegionsBindingScope placeToScope, int statusId)
        {
            return BillManager.GetByPlaceToAndStatus(placeToID, placeToScope, statusId);
        }

        /// <summary>
        /// Получение накладных по месту доставки
        /// </summary>
        public static List<Bill> GetByPlaceTo(int placeToID, RegionsBindingScope placeToScope)
        {
            return BillManager.GetByPlaceTo(placeToID, placeToScope);
        }


        /// <summary>
        /// Получение списка накладных по статусу и заказчику.
        /// Статусы и клиенты задаются списками ID только через точку с запятой
        /// </summary>
        public static List<Bill> GetByContragentsAndStatuses(string contragents, string statuses)
        {
            return BillManager.GetByContragentsAndStatuses(contragents, statuses);
        }

        /// <summary>
        /// Получение списка накладных заявки по статусам
        /// </summary>
        public static List<Bill> GetByRequestIDAndStatuses(int requestId, string statuses)
        {
            return BillManager.GetByRequestIDAndStatuses(requestId, statuses);
        }

        /// <summary>
        /// Re-saves the bill with every value unchanged, IsTransit included, so it passes through
        /// Upd again. The manager update runs, CompareChanges finds only what the save itself
        /// altered, and a bill in a consolidation triggers the consolidation refresh.
        /// </summary>
        public static void ReindexInfoColumns(int billId, int userId)
        {
            Bill bObj = GetByID(billId);
            Upd(bObj.ID,
                bObj.PlaceToID,
                bObj.PlaceToScope,
                bObj.ContactAddress,
                bObj.ContactName,
                bObj.ContactPhone,
                bObj.ContactEMail,
                bObj.Description,
                bObj.NumberOfSeats,
                bObj.Width,
                bObj.Weight,
                bObj.Height,
                bObj.Length,
                bObj.InitialPrice,
                bObj.DiscountPrice,
                bObj.DeliveryTimeMin,
                bObj.DeliveryTimeMax,
                bObj.CargoTypeID,
                bObj.PayTypeID,
                bObj.ServiceID,
                bObj.StatusID,
                userId,
                false,
                bObj.PrevStatusID,
                bObj.TraceID,
                bObj.TraceDate,
                bObj.TraceAuthorID,
                bObj.TraceDescription,
                bObj.ContactCompany,
                bObj.DeclaredValue,
                bObj.SetStatusTime,
                bObj.IsCache,
                bObj.CODSumm,
                bObj.IDPub,
                null,
                bObj.ProjectName,
                bObj.IsTransit,
                bObj.MoscowStreetSSFID,
                bObj.MoscowHouseSSFID,
                bObj.SpecialInstructions);
        }

        /// <summary>
        /// Collects bills the agent can invoice in the period: those with no last invoice status or
        /// whose last one is "closewithtrace", with repeated IDs removed. It then recurses into
        /// each child contragent from ContragentModel.GetByParID whose AvalToInvoice is false and
        /// appends that child's bills. Children with AvalToInvoice true are left out. Example:
        /// agent 10 with child 11 marked unavailable also returns 11's bills.
        /// </summary>
        public static List<Bill> GetAvaliableToAgentInvoice(int agentId, DateTime from, DateTime to)
        {
            List<Bill> coll = BillManager.GetAvaliableToAgentInvoice(agentId, from, to);
            List<int> indexes = new List<int>();
            List<Bill> res = new List<Bill>();
            foreach (Bill b in coll)
            {
                if ((b.LastInvoiceStatusArticul == null ||
                    (b.LastInvoiceStatusArticul != null && b.LastInvoiceStatusArticul == "closewithtrace")) &&
                    !indexes.Contains(b.ID))
                {
                    res.Add(b);
                    indexes.Add(b.ID);
                }
            }

            foreach (Contragent c in ContragentModel.GetByParID(agentId, false))
            {
                if (!c.AvalToInvoice)
                {
                    res.AddRange(GetAvaliableToAgentInvoice(c.ID, from, to));
                }
            }

            return res;
        }

        /// <summary>
        /// The same selection and recursion as GetAvaliableToAgentInvoice, keyed by contragent and
        /// without a date range.
        /// </summary>
        public static List<Bill> GetAvaliableToInvoice(int contragentId)
        {
            List<Bill> coll = BillManager.GetAvaliableToInvoice(contragentId);
            List<int> indexes = new List<int>();
            List<Bill> res = new List<Bill>();
            foreach (Bill b in coll)
            {
                if ((b.LastInvoiceStatusArticul == null ||
                    (b.LastInvoiceStatusArticul != null && b.LastInvoiceStatusArticul == "closewithtrace")) &&
                    !indexes.Contains(b.ID))
                {
                    res.Add(b);
                    indexes.Add(b.ID);
                }
            }

            foreach (Contragent c in ContragentModel.GetByParID(contragentId, false))
            {
                if (!c.AvalToInvoice)
                {
                    res.AddRange(GetAvaliableToInvoice(c.ID));
                }
            }

            return res;
        }

        
        /// <summary>
        /// Получение накладных по месту отправления и месту доставки которые касательно пользователя(никторы накладные мы не видим)
        /// </summary>
        public static List<Bill> GetByPlaceFromAndPlaceTo_BillJournal(int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, int userId)
        {
            return BillManager.GetByPlaceFromAndPlaceTo_BillJournal(placeFromID, placeFromScope, placeToID, placeToScope, userId);
        }

        /// <summary>
        /// Uses the same skip and take conversion as GetUncompleteBillsByPlaceFrom. A skip of 0
        /// with take 25 gives rows 1 to 25, and a skip with no take leaves the upper bound null.
        /// </summary>
        public static List<Bill> GetByPlaceFromAndPlaceTo_BillJournal_New(int placeFromID, RegionsBindingScope placeFromScope, int userId, DateTime dateFrom, DateTime dateTo, string dateScope, int? take, int? skip, string avaliableStatusIDsStr, string searchStr, string userAgentsIDsStr)
        {
            int? takeSkip = null;
            if (skip != null)
            {
                takeSkip = skip + 1;
            }
            int? takeTo = null;
            if (take != null)
            {
                takeTo = (takeSkip ?? 1) + take - 1;
            }
            return BillManager.GetByPlaceFromAndPlaceTo_BillJournal_New(placeFromID, placeFromScope, userId,  dateFrom,  dateTo,  dateScope,  takeSkip,  takeTo,  avaliableStatusIDsStr,  searchStr,  userAgentsIDsStr);
        }
    }
}
