/*
 * Tests requests: creation and editing, journal searches by place, user, client and status,
 * setting and removing traces, changing the agent, the actions allowed per status and role, and a
 * mass import from the Excel template. The static helpers UniqueId, NewCity and NewRequest are
 * shared with other test classes to build a request in a fresh city. The import test fills the
 * template's cells and reads them back with ExcelReaderManager. It then carries out, inside the
 * test, the row checks and the creation of requests and bills, so the models get the values an
 * import passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;
using Reader = DaltaNia.ExcelReaderManager.ExcelReaderManager;

namespace DaltaNia.Tests
{
    /// <summary>Requests through RequestModel, against MariaDB.</summary>
    public class RequestTests
    {
        /// <summary>
        /// Shared and locked in UniqueId, because Random is not thread-safe.
        /// </summary>
        private static readonly Random rnd = new Random();

        /// <summary>A number no other test uses, for users, clients and agents that need no row.</summary>
        internal static int UniqueId()
        {
            lock (rnd) return rnd.Next(1000000, int.MaxValue);
        }

        /// <summary>A new region with one city in it; returns the city id.</summary>
        internal static int NewCity(out int regionId)
        {
            var place = ContragentTests.NewCity();
            regionId = place.Region;
            return place.City;
        }

        internal static int NewRequest(int cityId, int userId, int? clientId = null, int? agentId = null)
        {
            return RequestModel.Add(clientId, cityId, RegionsBindingScope.City, userId, 1, "Адрес", "Контакт", "123", "a@b.c",
                "Описание", DateTime.Now, false, "Отправитель", agentId ?? UniqueId());
        }

        [Fact]
        public void AddEditAndGetById()
        {
            int regionId;
            int cityId = NewCity(out regionId);
            int userId = UniqueId();
            int id = NewRequest(cityId, userId);

            Request r = RequestModel.GetById(id);
            Assert.Equal("create", r.StatusArticul);
            // FromName is the name of the city the request comes from.
            Assert.Equal(CityManager.GetById(cityId, false).Name, r.FromName);
            Assert.Equal("Частное лицо", r.ClientName);

            r.ContactName = "Другой";
            r.IsHighPriority = true;
            RequestModel.Upd(r, userId);
            Request edited = RequestModel.GetById(id);
            Assert.Equal("Другой", edited.ContactName);
            Assert.True(edited.IsHighPriority);
            // The edit is written to the request's history with the new value in its message.
            Assert.Contains(HistoryManager.GetByObjectID(id, HistoryScope.Request), h => h.Message.Contains("Другой"));
            // An id with no row gives null, not an exception.
            Assert.Null(RequestModel.GetById(int.MaxValue));
        }

        [Fact]
        public void JournalSearchesByPlaceFromPlaceToUserAndClientStatuses()
        {
            int fromRegion, toRegion;
            int fromCity = NewCity(out fromRegion);
            int toCity = NewCity(out toRegion);
            int userId = UniqueId();
            int clientId = UniqueId();
            int id = NewRequest(fromCity, userId, clientId);
            int other = NewRequest(toCity, userId);
            // Only the first request gets a bill, and it goes to toCity. The place-to searches
            // below therefore find that request only.
            BillModel.Add(BillModel.ComputeNewBillIDPub(id), id, toCity, RegionsBindingScope.City, userId, null, null, null, null, null,
                1, null, null, null, null, null, null, null, null, null, null, null, BillModel.GetStartBillStatus(false).ID,
                null, null, null, null, null, null);
            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddHours(1);
            int create = StatusModel.GetByArticul("create", StatusScope.Request).ID;

            // A request from a city is found by the city's region too.
            Assert.Equal(new[] { id }, RequestModel.GetByPlaceFrom(fromRegion, RegionsBindingScope.Region, from, to).Select(p => p.ID));
            // A window that starts an hour from now excludes the request created just now.
            Assert.Empty(RequestModel.GetByPlaceFrom(fromRegion, RegionsBindingScope.Region, to, to.AddHours(1)));
            // Place-to comes from the request's bills. A search by toCity's region matches the
            // bill bound to that city.
            Assert.Equal(new[] { id }, RequestModel.GetByPlaceTo(toRegion, RegionsBindingScope.Region, from, to).Select(p => p.ID));
            Assert.Equal(new[] { id }, RequestModel.GetByPlaceFromAndPlaceTo(fromCity, RegionsBindingScope.City, toCity, RegionsBindingScope.City, from, to).Select(p => p.ID));
            Assert.Equal(new[] { id }, RequestModel.GetByPlaceFromAndPlaceToAndStatus(fromCity, RegionsBindingScope.City, toCity, RegionsBindingScope.City, create).Select(p => p.ID));
            // Both lists are sorted, so the comparison ignores the order the search returns.
            Assert.Equal(new[] { other, id }.OrderBy(x => x), RequestModel.GetByUserID(userId).Select(p => p.ID).OrderBy(x => x));
            Assert.Equal(2, RequestModel.GetByUserIDAndStatus(userId, create).Count);

            List<Request> byClient = RequestModel.GetByClientIDAndPlaceFromAndStatuses(clientId, new List<int> { create }, fromRegion, RegionsBindingScope.Region, from, to);
            Assert.Equal(id, byClient.Single().ID);
            int execute = StatusModel.GetByArticul("execute", StatusScope.Request).ID;
            Assert.Empty(RequestModel.GetByClientIDAndPlaceFromAndStatuses(clientId, new List<int> { execute }, fromRegion, RegionsBindingScope.Region, from, to));
            // Takes semicolon-separated lists, e.g. "clientId;randomId" and "createId;executeId".
            // The random id matches no request.
            Assert.Equal(id, RequestModel.GetByContragentsAndStatuses(clientId + ";" + UniqueId(), create + ";" + execute).Single().ID);
        }

        [Fact]
        public void SetAndRemoveTraceRestoresThePreviousStatus()
        {
            int regionId;
            int id = NewRequest(NewCity(out regionId), UniqueId());
            int traceId = TraceModel.GetByScope(TraceScope.Request, true).First().ID;

            RequestModel.SetTrace(id, traceId, "потерян", 5);
            Request traced = RequestModel.GetById(id);
            Assert.Equal("trace", traced.StatusArticul);
            Assert.Equal(traceId, traced.TraceID);
            Assert.Equal("потерян", traced.TraceDescription);
            // A second SetTrace, through the overload that takes the request object, throws on a
            // request that is already traced.
            Assert.Throws<Exception>(() => RequestModel.SetTrace(traced, traceId, "ещё", 5));

            RequestModel.RemoveTrace(id, 5);
            Request back = RequestModel.GetById(id);
            // RemoveTrace restores "create", the status the request had before the trace.
            Assert.Equal("create", back.StatusArticul);
            Assert.Null(back.TraceID);
            // RemoveTrace on a request that is not traced throws.
            Assert.Throws<Exception>(() => RequestModel.RemoveTrace(back, 5));
        }

        [Fact]
        public void SetAgentChangesTheAgent()
        {
            int regionId;
            int id = NewRequest(NewCity(out regionId), UniqueId());
            int agentId = UniqueId();
            RequestModel.SetAgent(id, agentId, 5);
            Assert.Equal(agentId, RequestModel.GetById(id).AgentID);
        }

        [Fact]
        public void MassRequestsToOneReceiverFromTheTemplateCarryTheirPlacesCargoAndWeights()
        {
            // ru-RU reads a comma as the decimal separator. The loop turns "." into "," before
            // converting, e.g. "12.5" → "12,5" → 12.5.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            var p = ServiceTariffTests.NewPricedService();
            int client = ContragentTests.NewContragent(PlacesTests.Unique("Клиент"));
            CargoType cargo = CargoTypeManager.GetById(p.Cargo, false);

            // The template of "Массовый сбор грузов" filled from row 16: two rows from city A, the third from a region that does not exist.
            Dictionary<string, object> cells = new Dictionary<string, object>();
            for (int row = 16; row <= 18; row++)
            {
                cells["A" + row] = "ООО Склад " + row; cells["B" + row] = "111-" + row; cells["C" + row] = RegionManager.GetById(p.A.Region, false).Name;
                cells["E" + row] = CityManager.GetById(p.A.City, false).Name; cells["G" + row] = "ул. Ленина, 1"; cells["H" + row] = "оф. 2";
                cells["I" + row] = "Коробки"; cells["J" + row] = "Петров"; cells["K" + row] = "К-" + row; cells["L" + row] = 2; cells["M" + row] = 12.5;
                cells["Q" + row] = cargo.Name; cells["R" + row] = 30; cells["S" + row] = 20; cells["T" + row] = 10;
            }
            cells["C18"] = "Нет такого региона";
            // Fill writes the cells into the bytes of the shipped template, and the reader opens
            // the filled workbook.
            Reader exRead = new Reader(BillTests.Fill(DocumentTemplatesModel.GetByArticul(DocumentTemplatesArticul.MassRequestToSingleReceiver).FileData, cells));
            exRead.AddIntervalCells(16, null, "A", "T");
            exRead.AddIntervalCells(15, 15, "R", "T");
            exRead.ReadDocument();
            Assert.Equal(new[] { "Ширина, см", "Высота, см", "Длина, см" }, exRead.CellsInterval[1].Values[0]);

            // DoUploadTemplate and MassRequestToSingleRecieverData: the places of the country, matched by name; CheckIsError.
            List<Region> regions = RegionManager.GetByCountryId(p.A.Country, false);
            List<City> cities = CityManager.GetByCountryId(p.A.Country, false);
            List<int> requests = new List<int>();
            // Each row is a list with one entry per column from A, so column C is v[2], E is v[4],
            // L is v[11], M is v[12], Q is v[16] and R–T are v[17]–v[19].
            foreach (List<string> v in exRead.CellsInterval[0].Values)
            {
                // Names are matched trimmed and upper-cased. SingleOrDefault gives null for row
                // 18's unknown region, and the city is then not looked up.
                Region region = regions.SingleOrDefault(x => x.Name.ToUpper() == v[2].Trim().ToUpper());
                City city = region == null ? null : cities.SingleOrDefault(x => x.RegionID == region.ID && x.Name.ToUpper() == v[4].Trim().ToUpper());
                CargoType cargoType = CargoTypeManager.GetAll(false).SingleOrDefault(x => x.Name.ToUpper() == v[16].Trim().ToUpper());
                int seats = Convert.ToInt32(v[11].Trim());
                double weight = Convert.ToDouble(v[12].Trim().Replace(".", ","));
                double width = Convert.ToDouble(v[17].Trim().Replace(".", ",")), height = Convert.ToDouble(v[18].Trim().Replace(".", ",")), length = Convert.ToDouble(v[19].Trim().Replace(".", ","));
                // A row is skipped if column A or J is empty, the region or cargo type is unknown,
                // seats are 0, or the cargo type has no weight or weight, length or height is 0.
                // Only row 18 fails here.
                if (v[0].Trim() == "" || v[9].Trim() == "" || region == null || cargoType == null || seats == 0 || !(cargoType.HaveWeight && weight != 0 && length != 0 && height != 0))
                {
                    continue;   // the row is marked in error
                }

                // CreateRequestsExecute: the request from the row's place, its bill to the receiver's region B.
                int requestId = RequestModel.Add(client, city.ID, RegionsBindingScope.City, 0, ContragentModel.GetById(client, false).CompanyID,
                    v[6].Trim() + " " + v[7].Trim(), v[0].Trim(), v[1].Trim(), String.Empty, v[8].Trim(), null, false, v[9].Trim(), null, null, null, weight);
                StringBuilder log = new StringBuilder();
                double initial;
                int min, max;
                Dictionary<ExServiceArticul, double> payments;
                // The tariff weight is taken from the actual weight and the volume weight of the
                // row's dimensions. The initial, minimum and maximum values and the payments come
                // back through out parameters, and log collects the calculation text stored on the
                // bill.
                double tariff = ServiceTarifModel.ComputeTarif(client, city.ID, RegionsBindingScope.City, p.B.Region, RegionsBindingScope.Region, p.Service, cargoType.ID,
                    BillModel.GetTariffWeight(weight, BillModel.GetVolumeWeight(width, height, length)), out initial, out min, out max, 0, width, height, length, log,
                    new List<ExServiceArticul>(), seats, 0, 1, out payments);
                // The bill goes to region B with the row's seats, dimensions, weight and cargo,
                // and with the computed tariff values and log. Column K is its description.
                BillModel.Add(BillModel.ComputeNewBillIDPub(requestId), requestId, p.B.Region, RegionsBindingScope.Region, 0, "ул. Получателя, 2", "Иванов", "222",
                    "r@x.ru", v[10].Trim(), seats, width, weight, height, length, initial, tariff, min, max, cargoType.ID, 1, p.Service,
                    BillModel.GetStartBillStatus(false).ID, "ООО Получатель", null, false, 0, log.ToString(), null, null, null, v[10].Trim());
                requests.Add(requestId);
            }

            // All three rows are read, but only the two valid ones produce requests.
            Assert.Equal(3, exRead.CellsInterval[0].Values.Count);
            Assert.Equal(2, requests.Count);
            for (int i = 0; i < 2; i++)
            {
                Request r = RequestModel.GetById(requests[i]);
                // A tuple comparison checks four fields at once, against values that depend on the
                // row, e.g. "ООО Склад 16" and "111-16" for the first row.
                Assert.Equal((p.A.City, "ООО Склад " + (16 + i), "Петров", "111-" + (16 + i)), (r.PlaceFromID, r.ContactName, r.SenderName, r.ContactPhone));
                Assert.Equal(12.5, r.ApproximateWeight);
                Bill b = r.Bills.Single();
                Assert.Equal(p.B.Region, b.PlaceToID);
                Assert.Equal(p.Cargo, b.CargoTypeID);
                Assert.Equal(2, b.NumberOfSeats);
                Assert.Equal(12.5, b.Weight);
                Assert.Equal(30, b.Width);
                Assert.Equal("К-" + (16 + i), b.Description);
            }
        }

        [Fact]
        public void CheckPossibleActionFollowsTheStatus()
        {
            int regionId;
            int id = NewRequest(NewCity(out regionId), UniqueId());
            List<Role> clerk = new List<Role> { new Role(1, RoleArticul.Storekeeper) };
            // Two role lists with different role ids, so the checks below differ only by role.
            List<Role> manager = new List<Role> { new Role(2, RoleArticul.Manager) };

            Request created = RequestModel.GetById(id);
            Assert.True(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.Edit, clerk));
            Assert.True(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.AddBill, clerk));
            Assert.True(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.SetAgent, manager));
            // SetAgent is allowed to the manager but not to the storekeeper.
            Assert.False(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.SetAgent, clerk));
            Assert.False(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.RemoveTrace, clerk));

            // Once closed, the request can no longer be edited, commented on or given an agent,
            // but it can still be traced.
            RequestModel.SetStatus(id, StatusModel.GetByArticul("close", StatusScope.Request), 5);
            Request closed = RequestModel.GetById(id);
            Assert.False(RequestModel.CheckPossibleAction(closed, RequestAvaliableActions.Edit, clerk));
            Assert.False(RequestModel.CheckPossibleAction(closed, RequestAvaliableActions.AddComment, clerk));
            Assert.False(RequestModel.CheckPossibleAction(closed, RequestAvaliableActions.SetAgent, manager));
            Assert.True(RequestModel.CheckPossibleAction(closed, RequestAvaliableActions.SetTrace, clerk));

            // Tracing works on a closed request. The traced request allows RemoveTrace but not
            // AddBill.
            RequestModel.SetTrace(closed, TraceModel.GetByScope(TraceScope.Request, true).First().ID, "т", 5);
            Request traced = RequestModel.GetById(id);
            Assert.True(RequestModel.CheckPossibleAction(traced, RequestAvaliableActions.RemoveTrace, clerk));
            Assert.False(RequestModel.CheckPossibleAction(traced, RequestAvaliableActions.AddBill, clerk));
            // As with invoices, SetStatus refuses the trace status, which can be entered only
            // through SetTrace.
            Assert.Throws<Exception>(() => RequestModel.SetStatus(id, StatusModel.GetByArticul("trace", StatusScope.Request), 5));
        }
    }
}
