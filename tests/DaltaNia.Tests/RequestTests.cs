using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Requests through RequestModel, against MariaDB.</summary>
    public class RequestTests
    {
        private static readonly Random rnd = new Random();

        /// <summary>A number no other test uses, for users, clients and agents that need no row.</summary>
        internal static int UniqueId()
        {
            lock (rnd) return rnd.Next(1000000, int.MaxValue);
        }

        /// <summary>A new region with one city in it; returns the city id.</summary>
        internal static int NewCity(out int regionId)
        {
            string country = PlacesTests.Unique("Страна");
            CountryManager.Add(country, 1, false, 1);
            regionId = RegionManager.Add(CountryManager.GetByName(country, false).ID, PlacesTests.Unique("Область"), 1, 1);
            string name = PlacesTests.Unique("Город");
            CityManager.Add(regionId, name, 1, false, 1);
            return CityManager.GetByName(regionId, name, false).ID;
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
            Assert.Equal(CityManager.GetById(cityId, false).Name, r.FromName);
            Assert.Equal("Частное лицо", r.ClientName);

            r.ContactName = "Другой";
            r.IsHighPriority = true;
            RequestModel.Upd(r, userId);
            Request edited = RequestModel.GetById(id);
            Assert.Equal("Другой", edited.ContactName);
            Assert.True(edited.IsHighPriority);
            Assert.Contains(HistoryManager.GetByObjectID(id, HistoryScope.Request), h => h.Message.Contains("Другой"));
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
            BillModel.Add(BillModel.ComputeNewBillIDPub(id), id, toCity, RegionsBindingScope.City, userId, null, null, null, null, null,
                1, null, null, null, null, null, null, null, null, null, null, null, BillModel.GetStartBillStatus(false).ID,
                null, null, null, null, null, null);
            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddHours(1);
            int create = StatusModel.GetByArticul("create", StatusScope.Request).ID;

            // A request from a city is found by the city's region too.
            Assert.Equal(new[] { id }, RequestModel.GetByPlaceFrom(fromRegion, RegionsBindingScope.Region, from, to).Select(p => p.ID));
            Assert.Empty(RequestModel.GetByPlaceFrom(fromRegion, RegionsBindingScope.Region, to, to.AddHours(1)));
            Assert.Equal(new[] { id }, RequestModel.GetByPlaceTo(toRegion, RegionsBindingScope.Region, from, to).Select(p => p.ID));
            Assert.Equal(new[] { id }, RequestModel.GetByPlaceFromAndPlaceTo(fromCity, RegionsBindingScope.City, toCity, RegionsBindingScope.City, from, to).Select(p => p.ID));
            Assert.Equal(new[] { id }, RequestModel.GetByPlaceFromAndPlaceToAndStatus(fromCity, RegionsBindingScope.City, toCity, RegionsBindingScope.City, create).Select(p => p.ID));
            Assert.Equal(new[] { other, id }.OrderBy(x => x), RequestModel.GetByUserID(userId).Select(p => p.ID).OrderBy(x => x));
            Assert.Equal(2, RequestModel.GetByUserIDAndStatus(userId, create).Count);

            List<Request> byClient = RequestModel.GetByClientIDAndPlaceFromAndStatuses(clientId, new List<int> { create }, fromRegion, RegionsBindingScope.Region, from, to);
            Assert.Equal(id, byClient.Single().ID);
            int execute = StatusModel.GetByArticul("execute", StatusScope.Request).ID;
            Assert.Empty(RequestModel.GetByClientIDAndPlaceFromAndStatuses(clientId, new List<int> { execute }, fromRegion, RegionsBindingScope.Region, from, to));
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
            Assert.Throws<Exception>(() => RequestModel.SetTrace(traced, traceId, "ещё", 5));

            RequestModel.RemoveTrace(id, 5);
            Request back = RequestModel.GetById(id);
            Assert.Equal("create", back.StatusArticul);
            Assert.Null(back.TraceID);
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
        public void CheckPossibleActionFollowsTheStatus()
        {
            int regionId;
            int id = NewRequest(NewCity(out regionId), UniqueId());
            List<Role> clerk = new List<Role> { new Role(1, RoleArticul.Storekeeper) };
            List<Role> manager = new List<Role> { new Role(2, RoleArticul.Manager) };

            Request created = RequestModel.GetById(id);
            Assert.True(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.Edit, clerk));
            Assert.True(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.AddBill, clerk));
            Assert.True(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.SetAgent, manager));
            Assert.False(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.SetAgent, clerk));
            Assert.False(RequestModel.CheckPossibleAction(created, RequestAvaliableActions.RemoveTrace, clerk));

            RequestModel.SetStatus(id, StatusModel.GetByArticul("close", StatusScope.Request), 5);
            Request closed = RequestModel.GetById(id);
            Assert.False(RequestModel.CheckPossibleAction(closed, RequestAvaliableActions.Edit, clerk));
            Assert.False(RequestModel.CheckPossibleAction(closed, RequestAvaliableActions.AddComment, clerk));
            Assert.False(RequestModel.CheckPossibleAction(closed, RequestAvaliableActions.SetAgent, manager));
            Assert.True(RequestModel.CheckPossibleAction(closed, RequestAvaliableActions.SetTrace, clerk));

            RequestModel.SetTrace(closed, TraceModel.GetByScope(TraceScope.Request, true).First().ID, "т", 5);
            Request traced = RequestModel.GetById(id);
            Assert.True(RequestModel.CheckPossibleAction(traced, RequestAvaliableActions.RemoveTrace, clerk));
            Assert.False(RequestModel.CheckPossibleAction(traced, RequestAvaliableActions.AddBill, clerk));
            Assert.Throws<Exception>(() => RequestModel.SetStatus(id, StatusModel.GetByArticul("trace", StatusScope.Request), 5));
        }
    }
}
