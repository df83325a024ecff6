/*
 * Integration tests that create agents, requests, bills and courier tasks in a shared database,
 * then check what each step changes. They cover how adding or closing a task moves its request or
 * bill to a new status, which lists and journals show the task, and which history entries are
 * written. Other tests cover agent visibility and fail-reason upkeep. Names come from
 * PlacesTests.Unique, and user and manager ids are random, so the Single and Empty checks see only
 * rows made by the test itself. Each test also gets a new city from ContragentTests.NewCity, so
 * place queries start empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Courier tasks through CourierTaskModel and their fail reasons, against MariaDB.</summary>
    public class CourierTaskTests
    {
        /// <summary>
        /// Adds an agent contragent with a unique name and fixed filler arguments, and returns its
        /// id for AddRequest and the visibility helpers.
        /// </summary>
        internal static int AddAgent()
        {
            return ContragentModel.Add(false, null, null, "", PlacesTests.Unique("Агент"), "", "", "", "", "", "", "", "", "", "", "", "", "",
                "", "", 1, false, true, false, null, "", null, null, null, true, false, 1);
        }

        /// <summary>
        /// Adds a request in the given city, at City scope and dated now, owned by agentId, and
        /// returns its id.
        /// </summary>
        internal static int AddRequest(int cityId, int agentId)
        {
            return RequestModel.Add(null, cityId, RegionsBindingScope.City, 1, 1, "ул. Отправителя, 1", "Отправитель", "111", "s@x.ru",
                "заявка", DateTime.Now, false, "ООО Отправитель", agentId);
        }

        /// <summary>
        /// Adds a bill under the request with a unique number, bound for cityId, with weight 2.5
        /// and no service, cargo type or pay type unless given. It starts at the status from
        /// GetStartBillStatus(false).
        /// </summary>
        internal static int AddBill(int requestId, int cityId, int? serviceId = null, int? cargoTypeId = null, double? weight = 2.5,
            int? payTypeId = null)
        {
            return BillModel.Add(PlacesTests.Unique("Н"), requestId, cityId, RegionsBindingScope.City, 1, "ул. Получателя, 2", "Получатель",
                "222", "r@x.ru", "груз", 1, null, weight, null, null, 1000, 900, 1, 3, cargoTypeId, payTypeId, serviceId,
                BillModel.GetStartBillStatus(false).ID, "ООО Получатель", null, null, null, null, "Проект");
        }

        /// <summary>
        /// Adds an Active task due tomorrow at 10:00, with the object id as its description. The
        /// date ranges used by the tests below are chosen to include or exclude that time.
        /// managerId defaults to 1.
        /// </summary>
        private static int AddTask(int objectId, CourierTaskObjectScope scope, int courierId, bool isDelivery, int placeId, int managerId = 1)
        {
            return CourierTaskModel.Add(objectId, scope, managerId, courierId, isDelivery, CourierTaskStatus.Active, "ул. Задачи, 3",
                DateTime.Today.AddDays(1).AddHours(10), placeId, RegionsBindingScope.City, false, "Контакт", "", "", "",
                "Компания", null, null, null, objectId.ToString(), 1);
        }

        /// <summary>Agent A's request in one city with a bill to another, brought there in a consolidation of agent B.</summary>
        private static Bill AddBillOfTwoAgents(out int agentA, out int agentB, out int cityTo)
        {
            // NewCity returns a tuple whose Item3 is used with City scope throughout, Item2 with
            // Region and Item1 with Country.
            int cityFrom = ContragentTests.NewCity().Item3;
            cityTo = ContragentTests.NewCity().Item3;
            agentA = AddAgent();
            agentB = AddAgent();
            Bill bill = BillModel.GetByID(AddBill(AddRequest(cityFrom, agentA), cityTo));
            // Puts the bill in a consolidation from cityFrom to cityTo with agentB, so its request
            // and its consolidation have different agents.
            ConsolidationModel.Add("П", cityFrom, RegionsBindingScope.City, cityTo, RegionsBindingScope.City, 0, 1, 1, "", agentB,
                null, null, null, null, null, new List<Bill> { bill }, 1, 0, 0, 0);
            // transitcomplete is one of the statuses the delivery list filters on, so the bill
            // becomes visible there.
            BillModel.SetStatus(bill.ID, StatusModel.GetByArticul("transitcomplete", StatusScope.Bill), 1, true);
            // Reads the bill again so the returned object reflects the new status and
            // consolidation.
            return BillModel.GetByID(bill.ID);
        }

        /// <summary>A new user bound to the agent, and the agents' ids as the screens take them.</summary>
        private static List<int> UserAgents(int agentId, out int userId)
        {
            // A random id from 1,000,000 up is unlikely to have bindings from other runs, so
            // GetByUserId returns only the agent bound here.
            userId = new Random().Next(1000000, int.MaxValue);
            ContragentModel.AddContragentToUser(userId, agentId, 1);
            return ContragentModel.GetByUserId(userId, ContragentType.Agent, false, false).Select(p => p.ID).ToList();
        }

        [Fact]
        public void DeliveryListShowsTheBillsOfTheConsolidationAgent()
        {
            int agentA, agentB, cityTo, userA, userB;
            Bill bill = AddBillOfTwoAgents(out agentA, out agentB, out cityTo);
            // These four statuses are the delivery-list filter; the bill is in the first of them.
            List<int> statusIDs = new[] { "transitcomplete", "deliverydelay", "deliveryexpired", "delivery" }
                .Select(a => StatusModel.GetByArticul(a, StatusScope.Bill).ID).ToList();
            List<int> agentsOfB = UserAgents(agentB, out userB), agentsOfA = UserAgents(agentA, out userA);
            // User B sees the bill through the consolidation even though the request is agent A's,
            // and user A does not.
            Assert.Contains(BillModel.GetByPlaceToAndStatusIDs(cityTo, RegionsBindingScope.City, statusIDs, agentsOfB, userB), b => b.ID == bill.ID);
            Assert.DoesNotContain(BillModel.GetByPlaceToAndStatusIDs(cityTo, RegionsBindingScope.City, statusIDs, agentsOfA, userA), b => b.ID == bill.ID);
        }

        [Fact]
        public void JournalShowsADeliveryTaskToTheBillsConsolidationAgent()
        {
            int agentA, agentB, cityTo, userA, userB;
            Bill bill = AddBillOfTwoAgents(out agentA, out agentB, out cityTo);
            List<int> agentsOfB = UserAgents(agentB, out userB), agentsOfA = UserAgents(agentA, out userA);
            // The delivery task is created with user B as its manager, in cityTo, where no other
            // task exists.
            int id = AddTask(bill.ID, CourierTaskObjectScope.Bill, CourierTests.AddCourier().ID, true, cityTo, userB);
            // The journal takes the agent ids as one semicolon-joined string. The Today to Today+2
            // window includes the task's time tomorrow at 10:00.
            Func<List<int>, List<CourierTask>> journal = agents => CourierTaskModel.CourierTaskGetToCourierTasksJournal(cityTo,
                RegionsBindingScope.City, DateTime.Today, DateTime.Today.AddDays(2), 10, 0, string.Join(";", agents), "ExecutionDate DESC",
                true, true, CourierTaskModel.GetAllActiveStatuses(), 0, "");
            // Only B's agents bring up the task, and Single checks that it is the only one in the
            // new city.
            Assert.Equal(id, journal(agentsOfB).Single().ID);
            Assert.Empty(journal(agentsOfA));
        }

        [Fact]
        public void PickupTaskStartsTheRequestAndItsSuccessClosesIt()
        {
            var places = ContragentTests.NewCity();
            Courier courier = CourierTests.AddCourier();
            int agentId = AddAgent();
            int requestId = AddRequest(places.Item3, agentId);

            // A pickup task (isDelivery false) on the request.
            int id = AddTask(requestId, CourierTaskObjectScope.Request, courier.ID, false, places.Item3);
            CourierTask task = CourierTaskModel.GetByID(id);
            // GetByID fills in the courier's name, the request's agent and the place name. An
            // empty contact e-mail comes back as an empty string, not null.
            Assert.Equal(courier.LFP, task.CourierLFP);
            Assert.Equal(agentId, task.AgentID);
            Assert.Equal(string.Empty, task.ContactEMail);
            Assert.NotNull(task.PlaceName);
            // Adding the pickup task moves the request to execute.
            Assert.Equal("execute", RequestModel.GetById(requestId).StatusArticul);
            // With no bills yet, the request keeps its status.
            bool isStatusChange;
            Assert.Equal("execute", RequestModel.GetStatus(requestId, out isStatusChange).Articul);
            Assert.Equal(id, CourierTaskModel.GetByObjectID(requestId, CourierTaskObjectScope.Request).Single().ID);
            // Adding the task writes a history entry that names the courier.
            Assert.Contains(HistoryManager.GetByCourierTaskID(id), h => h.Message.Contains(courier.FullName));

            // Closing with Success and no executed date or client name moves the request to close
            // and sets CloseDate.
            CourierTaskModel.CloseTask(task, CourierTaskStatus.Success, null, null, 1);
            task = CourierTaskModel.GetByID(id);
            Assert.Equal(CourierTaskStatus.Success, task.Status);
            Assert.NotNull(task.CloseDate);
            Assert.Equal("close", RequestModel.GetById(requestId).StatusArticul);
        }

        [Fact]
        public void DeliveryTaskPutsTheBillOnDeliveryAndItsSuccessCompletesIt()
        {
            var places = ContragentTests.NewCity();
            Courier courier = CourierTests.AddCourier();
            int billId = AddBill(AddRequest(places.Item3, AddAgent()), places.Item3);

            int id = AddTask(billId, CourierTaskObjectScope.Bill, courier.ID, true, places.Item3);
            // Adding a delivery task moves the bill to delivery.
            Assert.Equal("delivery", BillModel.GetByID(billId).StatusArticul);
            DateTime day = DateTime.Today.AddDays(1);
            // The task falls in the day to day+1 range at 10:00 and not in the next day's range.
            // Passing false returns nothing for this courier, whose only task is a delivery.
            Assert.Equal(id, CourierTaskModel.GetByCourierIDAndDateInterval(courier.ID, day, day.AddDays(1), true).Single().ID);
            Assert.Empty(CourierTaskModel.GetByCourierIDAndDateInterval(courier.ID, day, day.AddDays(1), false));
            Assert.Empty(CourierTaskModel.GetByCourierIDAndDateInterval(courier.ID, day.AddDays(1), day.AddDays(2), true));

            // The hand-over time and the client name given to CloseTask become ExecutedDate and
            // ClientLFP, and the bill moves to deliverycomplete.
            DateTime handedOver = DateTime.Today.AddHours(15);
            CourierTaskModel.CloseTask(CourierTaskModel.GetByID(id), CourierTaskStatus.Success, handedOver, "Иванов", 1);
            CourierTask task = CourierTaskModel.GetByID(id);
            Assert.Equal("Иванов", task.ClientLFP);
            Assert.Equal(handedOver, task.ExecutedDate);
            Assert.Equal("deliverycomplete", BillModel.GetByID(billId).StatusArticul);
        }

        [Fact]
        public void DeliveryWithReturnDocumentsMakesOneReturnBillWithAPickupTask()
        {
            var places = ContragentTests.NewCity();
            Courier courier = CourierTests.AddCourier();
            // Unlike the default helper bill, this one gets a new service, the Business Pack cargo
            // type, weight 1 and the first pay type.
            int serviceId = ServiceModel.Add(PlacesTests.Unique("Услуга"), 1, true, 0, 0, 0, 0, 0, 0, 0, null, 1);
            int billId = AddBill(AddRequest(places.Item3, AddAgent()), places.Item3, serviceId,
                CargoTypeManager.GetByName("Business Pack", false).ID, 1, PayTypeManager.GetAll(false).First().ID);
            Bill bill = BillModel.GetByID(billId);
            // The ReturnDocuments extra service is what makes the delivery task create a return
            // bill.
            BillExServiceModel.Add(bill, ExServiceArticul.ReturnDocuments, 1, 0);

            // The delivery task creates a return bill whose IDPub is the original's plus "v", with
            // its own request and a pickup task for the same courier.
            AddTask(billId, CourierTaskObjectScope.Bill, courier.ID, true, places.Item3);
            Bill returnBill = BillModel.GetByIDPub(bill.IDPub + "v");
            CourierTask pickup = CourierTaskModel.GetByObjectID(returnBill.RequestID, CourierTaskObjectScope.Request).Single();
            Assert.False(pickup.IsDelivery);
            Assert.Equal(courier.ID, pickup.CourierID);

            // A second delivery task on the same bill adds no second pickup; it only writes a
            // history entry saying the return bill already existed.
            AddTask(billId, CourierTaskObjectScope.Bill, courier.ID, true, places.Item3);
            Assert.Single(CourierTaskModel.GetByObjectID(returnBill.RequestID, CourierTaskObjectScope.Request));
            Assert.Contains(HistoryManager.GetByBillID(billId), h => h.Message.StartsWith("Возвратная накладная уже была"));
        }

        [Fact]
        public void FailedTaskLeavesItsObjectAndFailReasonsAreListedByDirection()
        {
            var places = ContragentTests.NewCity();
            int requestId = AddRequest(places.Item3, AddAgent());
            int id = AddTask(requestId, CourierTaskObjectScope.Request, CourierTests.AddCourier().ID, false, places.Item3);

            // Closing with Failure records the status but leaves the request in execute.
            CourierTaskModel.CloseTask(CourierTaskModel.GetByID(id), CourierTaskStatus.Failure, null, null, 1);
            Assert.Equal(CourierTaskStatus.Failure, CourierTaskModel.GetByID(id).Status);
            Assert.Equal("execute", RequestModel.GetById(requestId).StatusArticul);

            // GetAll(true) lists only delivery reasons. A reason added with the third argument
            // false appears in GetAll(false) but not in GetAll(true).
            Assert.NotEmpty(CourierTaskFailReasonModel.GetAll(false));
            Assert.All(CourierTaskFailReasonModel.GetAll(true), r => Assert.True(r.IsDelivery));
            string name = PlacesTests.Unique("Причина");
            CourierTaskFailReasonModel.Add(name, null, false, true, 1);
            CourierTaskFailReason reason = CourierTaskFailReasonModel.GetAll(false).Single(r => r.Name == name);
            Assert.DoesNotContain(CourierTaskFailReasonModel.GetAll(true), r => r.ID == reason.ID);
            // Updating with that argument true moves the reason into the delivery list and saves
            // the description.
            CourierTaskFailReasonModel.Upd(reason.ID, name, "описание", true, false, 1);
            Assert.Equal("описание", CourierTaskFailReasonModel.GetByID(reason.ID).Description);
            Assert.Contains(CourierTaskFailReasonModel.GetAll(true), r => r.ID == reason.ID);
            CourierTaskFailReasonModel.Del(reason.ID, 1);
            // After Del, GetByID returns null rather than throwing.
            Assert.Null(CourierTaskFailReasonModel.GetByID(reason.ID));
        }

        [Fact]
        public void TasksByPlaceStatusManagerAndJournalSearchThenDelete()
        {
            var places = ContragentTests.NewCity();
            Courier courier = CourierTests.AddCourier();
            // A random manager id so that GetByManagerID returns only this task.
            int managerId = new Random().Next(100000, int.MaxValue);
            int requestId = AddRequest(places.Item3, AddAgent());
            int id = AddTask(requestId, CourierTaskObjectScope.Request, courier.ID, false, places.Item3, managerId);

            Assert.Equal(id, CourierTaskModel.GetByManagerID(managerId).Single().ID);
            // Queries by the new city's region and country find the task, so place lookups include
            // tasks in cities below that place. Filtering the region by Success finds nothing
            // while the task is Active.
            Assert.Equal(id, CourierTaskModel.GetByPlaceIDAndStatus(places.Item2, RegionsBindingScope.Region, CourierTaskStatus.Active).Single().ID);
            Assert.Empty(CourierTaskModel.GetByPlaceIDAndStatus(places.Item2, RegionsBindingScope.Region, CourierTaskStatus.Success));
            Assert.Equal(id, CourierTaskModel.GetByPlaceID(places.Item1, RegionsBindingScope.Country).Single().ID);
            // Contains is used because active pickup tasks from other tests appear in this list
            // too.
            Assert.Contains(CourierTaskModel.GetByIsDeliveryAndStatus(false, CourierTaskStatus.Active), t => t.ID == id);
            Assert.DoesNotContain(CourierTaskModel.GetByIsDeliveryAndStatus(true, CourierTaskStatus.Active), t => t.ID == id);

            DateTime from = DateTime.Today, to = DateTime.Today.AddDays(2);
            // The journal search by country, manager id and courier last name finds the task. With
            // the second flag false and no last name it returns nothing.
            var journal = CourierTaskModel.CourierTaskGetToCourierTasksJournal(places.Item1, RegionsBindingScope.Country, from, to, 10, null,
                null, "id", true, true, CourierTaskModel.GetAllActiveStatuses(), managerId, courier.LastName);
            Assert.Equal(id, journal.Single().ID);
            Assert.Empty(CourierTaskModel.CourierTaskGetToCourierTasksJournal(places.Item1, RegionsBindingScope.Country, from, to, 10, null,
                null, "id", true, false, CourierTaskModel.GetAllActiveStatuses(), managerId, null));

            CourierTask task = CourierTaskModel.GetByID(id);
            // Upd takes every field, so the loaded values are passed back and only the address and
            // the comment change. The address change is written to the task's history.
            CourierTaskModel.Upd(id, task.ObjectID, task.ObjectScope, managerId, courier.ID, false, task.Status, "ул. Новая, 5",
                task.ExecutionDate, task.PlaceID, task.PlaceScope, task.IsHighPriority, task.ContactName, task.ContactEMail,
                task.ContactPhone, task.Description, "комментарий", null, false, task.ContactCompany, task.PaySumm,
                task.NumberOfSeats, task.Weight, null, null, 1);
            Assert.Equal("комментарий", CourierTaskModel.GetByID(id).Comment);
            Assert.Contains(HistoryManager.GetByCourierTaskID(id), h => h.Message.Contains("ул. Новая, 5"));

            // After Del, GetByID returns null.
            CourierTaskModel.Del(id, 1);
            Assert.Null(CourierTaskModel.GetByID(id));
        }
    }
}
