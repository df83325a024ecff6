/*
 * Exercises the consolidation lifecycle through ConsolidationModel: creating it with bills,
 * editing, replacing bills, special markings, route selection, transit, closing, traces, the
 * storekeeper journal and the status-based action check. Each test builds a consolidation between
 * two fresh cities with NewConsolidation and rereads the row after each change, so assertions see
 * stored state and not the in-memory object. Bills follow the consolidation: their status and
 * ConsolidationID change as it gains, loses or moves them.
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
    /// <summary>Consolidations through ConsolidationModel, against MariaDB.</summary>
    public class ConsolidationTests
    {
        /// <summary>
        /// Creates two new cities and a city-to-city consolidation holding the given bills. It then
        /// rereads the consolidation by the returned ID, so fields the model fills, such as the
        /// status and place names, are present. The city IDs come back through out parameters for
        /// tests that query by place.
        /// </summary>
        private static Consolidation NewConsolidation(List<Bill> bills, out int fromCity, out int toCity)
        {
            int fromRegion, toRegion;
            fromCity = RequestTests.NewCity(out fromRegion);
            toCity = RequestTests.NewCity(out toRegion);
            int id = ConsolidationModel.Add(PlacesTests.Unique("П"), fromCity, RegionsBindingScope.City, toCity, RegionsBindingScope.City, 0, 2,
                RequestTests.UniqueId(), "Описание", RequestTests.UniqueId(), null, null, null, null, null, bills, 5, 1, 1, 1);
            return ConsolidationModel.GetByID(id);
        }

        /// <summary>
        /// Overload for tests that do not need the city IDs.
        /// </summary>
        private static Consolidation NewConsolidation(List<Bill> bills)
        {
            int fromCity, toCity;
            return NewConsolidation(bills, out fromCity, out toCity);
        }

        [Fact]
        public void CreateWithBillsEditAndGetById()
        {
            Bill b = BillTests.NewBill(true, 2, 3.0);
            int fromCity, toCity;
            Consolidation c = NewConsolidation(new List<Bill> { b }, out fromCity, out toCity);
            // A new consolidation starts in status create. Adding a bill to it moves the bill to
            // status consolidation and links it by ConsolidationID.
            Assert.Equal("create", c.StatusArticul);
            Assert.Equal(CityManager.GetById(toCity, false).Name, c.PlaceToName);
            Assert.Equal(b.ID, BillModel.GetByConsolidationID(c.ID).Single().ID);
            Bill inside = BillModel.GetByID(b.ID);
            Assert.Equal("consolidation", inside.StatusArticul);
            Assert.Equal(c.ID, inside.ConsolidationID);

            // Upd takes every field. All are passed back from the reread row except the seal
            // number, the seat count and the description, so only those three should change.
            ConsolidationModel.Upd(c.ID, "Пломба", c.PlaceFromID, c.PlaceFromScope, c.PlaceToID, c.PlaceToScope, c.Weight, 5, c.StorekeeperID,
                "Другое", c.StatusID, 5, c.AgentID, c.CarrierID, c.RouteTypeID, c.Price, c.DeliveryTimeMin, c.DeliveryTimeMax, c.MinWeight,
                c.MinWeightPrice, c.Step, c.StepPrice, c.CarrierBillID, c.PrevStatusID, c.TraceID, c.TraceDate, c.TraceAuthorID,
                c.TraceDescription, c.TransitDateTime, c.Width, c.Height, c.Length, c.CloseDate, c.ShipperID);
            Consolidation edited = ConsolidationModel.GetByID(c.ID);
            Assert.Equal("Пломба", edited.SealNumber);
            Assert.Equal("Другое", edited.Description);
            Assert.Equal(5, edited.NumberOfSeats);
            Assert.Contains(ConsolidationModel.GetByStorekeeperID(c.StorekeeperID), x => x.ID == c.ID);
        }

        [Fact]
        public void UpdateNearbyObjectsAddsAndRemovesBillsAndRecomputesTheWeight()
        {
            Bill first = BillTests.NewBill(true, 1, 2.0);
            Bill second = BillTests.NewBill(true, 1, 5.0);
            Consolidation c = NewConsolidation(new List<Bill> { first });

            // The given list replaces the current bills rather than adding to them. The first bill
            // (2.0) goes back to received with no ConsolidationID and the second joins. The weight
            // is recomputed from the bills that remain: 5.0, not 7.0.
            ConsolidationModel.UpdateNearbyObjects(c.ID, new List<Bill> { second }, new List<ConsolidationSpecialMarking>(), 5);
            Assert.Equal(second.ID, BillModel.GetByConsolidationID(c.ID).Single().ID);
            Assert.Equal("received", BillModel.GetByID(first.ID).StatusArticul);
            Assert.Null(BillModel.GetByID(first.ID).ConsolidationID);
            Assert.Equal("consolidation", BillModel.GetByID(second.ID).StatusArticul);
            Assert.Equal(5.0, ConsolidationModel.GetByID(c.ID).Weight);
        }

        [Fact]
        public void SpecialMarkingsAddAndDelete()
        {
            Consolidation c = NewConsolidation(new List<Bill>());
            ConsolidationModel.AddSpecialMarking(c.ID, SpecialMarkingTypes.FragileGoods, 5);
            ConsolidationModel.AddSpecialMarking(c.ID, SpecialMarkingTypes.Perishable, 5);
            List<ConsolidationSpecialMarking> marks = ConsolidationModel.GetByID(c.ID).SpecialMarkings;
            // Markings come back in the order they were added.
            Assert.Equal(new[] { SpecialMarkingTypes.FragileGoods, SpecialMarkingTypes.Perishable }, marks.Select(m => m.Type));
            Assert.Equal(5, ConsolidationSpecialMarkingManager.GetAll().Count(m => m.Type != SpecialMarkingTypes.Unknown));

            // Deletion is by marking ID, so removing marks[0] drops FragileGoods and leaves only
            // Perishable.
            ConsolidationModel.DelSpecialMarking(c.ID, marks[0].ID, 5);
            Assert.Equal(SpecialMarkingTypes.Perishable, ConsolidationModel.GetByID(c.ID).SpecialMarkings.Single().Type);
        }

        [Fact]
        public void SelectRouteSetTransitAndAcceptToStore()
        {
            Bill b = BillTests.NewBill(true, 1, 12.0);
            Consolidation c = NewConsolidation(new List<Bill> { b });
            int carrierId = RequestTests.UniqueId();
            // The carrier ID is random. The fifth argument after the consolidation, 10, is read
            // back as MinWeight. Price is only checked for being set, because the model fills it.
            ConsolidationModel.SelectRoute(c, carrierId, 1, 2, 4, 10, 100, 1, 5, "ТТН-1", 5, carrierId);
            Consolidation routed = ConsolidationModel.GetByID(c.ID);
            Assert.Equal("selectroute", routed.StatusArticul);
            Assert.Equal(carrierId, routed.CarrierID);
            Assert.Equal("ТТН-1", routed.CarrierBillID);
            Assert.Equal(10, routed.MinWeight);
            Assert.NotNull(routed.Price);

            // Moving the consolidation to transit takes its bills to transit too.
            ConsolidationModel.SetStatus(routed, StatusModel.GetByArticul("transit", StatusScope.Consolidation), 5);
            Assert.Equal("transit", ConsolidationModel.GetByID(c.ID).StatusArticul);
            Assert.Equal("transit", BillModel.GetByID(b.ID).StatusArticul);

            // Accepting a consolidation to store: its bills stay at the transit store, then it closes.
            BillModel.SetStatus(BillModel.GetByID(b.ID), StatusModel.GetByArticul("received", StatusScope.Bill), 5, true, true);
            // Closing sets CloseDate. The bill's TransitPlaceID becomes the consolidation's
            // destination, and BillModel.GetStatus reports the bill as delivery.
            ConsolidationModel.SetStatus(c.ID, StatusModel.GetByArticul("closed", StatusScope.Consolidation), 5);
            Consolidation closed = ConsolidationModel.GetByID(c.ID);
            Assert.Equal("closed", closed.StatusArticul);
            Assert.NotNull(closed.CloseDate);
            Bill atTransit = BillModel.GetByID(b.ID);
            Assert.Equal(c.PlaceToID, atTransit.TransitPlaceID);
            Assert.Equal("delivery", BillModel.GetStatus(atTransit).Articul);
        }

        [Fact]
        public void SetAndRemoveTraceReachTheBills()
        {
            Bill b = BillTests.NewBill(true);
            Consolidation c = NewConsolidation(new List<Bill> { b });
            // Needs at least one consolidation-scope trace in the database, or First throws.
            int traceId = TraceModel.GetByScope(TraceScope.Consolidation, true).First().ID;

            // Setting a trace puts both the consolidation and its bills in status trace.
            ConsolidationModel.SetTrace(c.ID, traceId, "вскрыта", 5);
            Consolidation traced = ConsolidationModel.GetByID(c.ID);
            Assert.Equal("trace", traced.StatusArticul);
            Assert.Equal("trace", BillModel.GetByID(b.ID).StatusArticul);
            // A second trace on a consolidation that already has one is refused. Assert.Throws
            // requires exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => ConsolidationModel.SetTrace(traced, traceId, "ещё", 5));

            // Removing the trace restores the earlier statuses: create for the consolidation and
            // consolidation for the bill. Removing it again, when no trace is set, is refused.
            ConsolidationModel.RemoveTrace(traced, 5);
            Assert.Equal("create", ConsolidationModel.GetByID(c.ID).StatusArticul);
            Assert.Equal("consolidation", BillModel.GetByID(b.ID).StatusArticul);
            Assert.Throws<Exception>(() => ConsolidationModel.RemoveTrace(ConsolidationModel.GetByID(c.ID), 5));
        }

        [Fact]
        public void StorekeeperJournalFiltersSearchesAndPages()
        {
            Bill b = BillTests.NewBill(true);
            int fromCity, toCity;
            Consolidation c = NewConsolidation(new List<Bill> { b }, out fromCity, out toCity);
            int fromRegion = CityManager.GetById(fromCity, false).RegionID;
            // A second consolidation with the same storekeeper and cities but no bills, so place
            // and status filters alone return both.
            int other = ConsolidationModel.Add("x", fromCity, RegionsBindingScope.City, toCity, RegionsBindingScope.City, 0, 0, c.StorekeeperID,
                null, RequestTests.UniqueId(), null, null, null, null, null, new List<Bill>(), 5, 0, 0, 0);
            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddHours(1);
            // The status filter is a string of status IDs. Here it holds the create status of c,
            // which the new second consolidation also has.
            string create = c.StatusID.ToString();

            // The origin city lies in fromRegion, so a region-scope filter matches consolidations
            // from any city inside it. The later arguments are the bill's public ID, the agent ID
            // as text, two numeric filters, page 1 and the sort column.
            List<Consolidation> all = ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(from, to, fromRegion, RegionsBindingScope.Region, create, null, null, null, null, 1, "Status");
            Assert.Equal(new[] { c.ID, other }.OrderBy(x => x), all.Select(x => x.ID).OrderBy(x => x));
            // Setting the two numeric filters to 1 and 0 leaves only one of the two
            // consolidations.
            Assert.Single(ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(from, to, fromRegion, RegionsBindingScope.Region, create, null, null, 1, 0, 1, "Status"));
            // The place filter also matches the destination, so toCity finds c. The bill's IDPub
            // narrows the result to the consolidation that holds that bill.
            Assert.Equal(c.ID, ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(from, to, toCity, RegionsBindingScope.City, create, b.IDPub, null, null, null, 1, "Status").Single().ID);
            // The agent filter is passed as the agent ID turned into text.
            Assert.Equal(c.ID, ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(from, to, fromCity, RegionsBindingScope.City, create, null, c.AgentID.ToString(), null, null, 1, "Status").Single().ID);
            // A status list of "0" matches no status, so the journal comes back empty.
            Assert.Empty(ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(from, to, fromCity, RegionsBindingScope.City, "0", null, null, null, null, 1, "Status"));
        }

        [Fact]
        public void CheckPossibleActionFollowsTheStatus()
        {
            // Each status permits a fixed set of actions. Among those checked, create allows only
            // route selection, selectroute allows transit and transit allows accepting to store.
            // Closed allows none of edit, trace or acceptance.
            Consolidation c = NewConsolidation(new List<Bill>());
            Assert.True(ConsolidationModel.CheckPossibleAction(c, ConsolidationAvaliableActions.SelectRoute));
            Assert.False(ConsolidationModel.CheckPossibleAction(c, ConsolidationAvaliableActions.SetTransit));
            Assert.False(ConsolidationModel.CheckPossibleAction(c, ConsolidationAvaliableActions.AcceptToStore));

            // The carrier bill ID is empty because only the status change matters here.
            ConsolidationModel.SelectRoute(c, 1, 1, 1, 2, 1, 10, 1, 1, string.Empty, 5, 1);
            Consolidation routed = ConsolidationModel.GetByID(c.ID);
            Assert.True(ConsolidationModel.CheckPossibleAction(routed, ConsolidationAvaliableActions.SetTransit));
            Assert.False(ConsolidationModel.CheckPossibleAction(routed, ConsolidationAvaliableActions.SelectRoute));

            ConsolidationModel.SetStatus(routed, StatusModel.GetByArticul("transit", StatusScope.Consolidation), 5);
            Consolidation transit = ConsolidationModel.GetByID(c.ID);
            Assert.True(ConsolidationModel.CheckPossibleAction(transit, ConsolidationAvaliableActions.AcceptToStore));

            ConsolidationModel.SetStatus(transit, StatusModel.GetByArticul("closed", StatusScope.Consolidation), 5);
            Consolidation closed = ConsolidationModel.GetByID(c.ID);
            Assert.False(ConsolidationModel.CheckPossibleAction(closed, ConsolidationAvaliableActions.Edit));
            Assert.False(ConsolidationModel.CheckPossibleAction(closed, ConsolidationAvaliableActions.SetTrace));
            Assert.False(ConsolidationModel.CheckPossibleAction(closed, ConsolidationAvaliableActions.AcceptToStore));
        }
    }
}
