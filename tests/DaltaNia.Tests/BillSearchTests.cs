/*
 * Exercises BillModel's bill searches against a live MariaDB database. Each test builds its own
 * city, request and bills through the RequestTests and BillTests helpers. It then checks which
 * bill IDs come back when filtering by contragent, status, place, date window, public number and
 * page. Status turns an articul into its bill-scoped ID, and parameters that take several statuses
 * get those IDs as a string joined by ";". Backdate rewrites a date column straight in the Bill
 * table so the expiry searches see old bills. FullBill adds a bill with its price, seat, weight
 * and delivery-time fields filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using MySqlConnector;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>The bill searches the screens and reports use, against MariaDB.</summary>
    public class BillSearchTests
    {
        /// <summary>Moves a bill's dates back (test setup only: the code never backdates).</summary>
        internal static void Backdate(int billId, string column, int days)
        {
            // Days and ID go in as parameters, but the column name is part of the statement text,
            // so callers pass a real Bill column such as AcceptToStoreDate. The new value is the
            // database server's NOW() minus the days, so 10 means ten days before the server's
            // clock.
            using (MySqlConnection conn = new MySqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (MySqlCommand cmd = new MySqlCommand("UPDATE Bill SET " + column + " = NOW() - INTERVAL @Days DAY WHERE ID = @ID", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@Days", days);
                cmd.Parameters.AddWithValue("@ID", billId);
                cmd.ExecuteNonQuery();
            }
        }

        private static int Status(string articul)
        {
            // Returns only the ID. The tests compare it with bill fields or join several into a
            // ";" string for the searches.
            return StatusModel.GetByArticul(articul, StatusScope.Bill).ID;
        }

        private static int FullBill(int requestId, int placeToId, RegionsBindingScope scope, int deliveryTimeMax, bool received)
        {
            // Unlike BillTests.NewBill, this fills the address, contact, seats, weight, price and
            // delivery-time fields. In the tests, such a bill is left out of GetUncompleteBills,
            // and its deliveryTimeMax decides whether it counts as shipping-expired. The received
            // flag picks the start status, "received" for true and "fence" for false.
            return BillModel.Add(BillModel.ComputeNewBillIDPub(requestId), requestId, placeToId, scope, 5, "Адрес", "Контакт", null, null, null,
                1, null, 1, null, null, 10, 10, 1, deliveryTimeMax, 1, 1, 1, BillModel.GetStartBillStatus(received).ID, null, null, null, null, null, null);
        }

        [Fact]
        public void ByContragentsStatusesAndCreateDateInterval()
        {
            int regionId;
            int cityId = RequestTests.NewCity(out regionId);
            int clientId = RequestTests.UniqueId();
            int requestId = RequestTests.NewRequest(cityId, RequestTests.UniqueId(), clientId);
            // Both bills share one client but start in different statuses, so only the status
            // filter tells them apart in the asserts below.
            int fence = BillTests.NewBill(requestId, cityId, RegionsBindingScope.City, 5, false);
            int received = BillTests.NewBill(requestId, cityId, RegionsBindingScope.City, 5, true);

            // With a single status ID only the fence bill matches. Joining two IDs with ";" on the
            // next line returns both bills.
            Assert.Equal(new[] { fence }, BillModel.GetByContragentsAndStatuses(clientId.ToString(), Status("fence").ToString()).Select(b => b.ID));
            Assert.Equal(2, BillModel.GetByContragentsAndStatuses(clientId.ToString(), Status("fence") + ";" + Status("received")).Count);
            Assert.Equal(new[] { received }, BillModel.GetByRequestIDAndStatuses(requestId, Status("received").ToString()).Select(b => b.ID));
            // A window of five minutes either side of now holds the bill just created. A window
            // four to five days ago must not hold it.
            Assert.Contains(BillModel.GetByCreateDateInterval(DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5)), b => b.ID == fence);
            Assert.DoesNotContain(BillModel.GetByCreateDateInterval(DateTime.Now.AddDays(-5), DateTime.Now.AddDays(-4)), b => b.ID == fence);
        }

        [Fact]
        public void UnfilledBillsByPlaceFromArePagedAndSearched()
        {
            int regionId;
            int cityId = RequestTests.NewCity(out regionId);
            int requestId = RequestTests.NewRequest(cityId, RequestTests.UniqueId());
            // The full bill has a place-to and delivery data. The two NewBill calls leave the
            // place-to null, which is what puts them among the unfilled bills.
            int full = FullBill(requestId, cityId, RegionsBindingScope.City, 3, true);
            int first = BillTests.NewBill(requestId, null, null, 5, true);
            int second = BillTests.NewBill(requestId, null, null, 5, true);
            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddHours(1);

            // The bills start from the request's city, so searching by that city's region with
            // Region scope finds them. The IDs are sorted on both sides because the result order
            // isn't asserted.
            List<Bill> all = BillModel.GetUncompleteBillsByPlaceFrom(regionId, RegionsBindingScope.Region, from, to, null, 5, null, null, null);
            Assert.Equal(new[] { first, second }.OrderBy(x => x), all.Select(b => b.ID).OrderBy(x => x));
            Assert.Contains(BillModel.GetUncompleteBills(), b => b.ID == first);
            Assert.DoesNotContain(BillModel.GetUncompleteBills(), b => b.ID == full);
            // With 1 and 1 in the last two positions, the two matching bills shrink to one row, as
            // a single page.
            Assert.Single(BillModel.GetUncompleteBillsByPlaceFrom(regionId, RegionsBindingScope.Region, from, to, null, 5, null, 1, 1));
            // Passing a bill's public number as the search text narrows the result to that bill
            // alone.
            Assert.Equal(second, BillModel.GetUncompleteBillsByPlaceFrom(regionId, RegionsBindingScope.Region, from, to, null, 5,
                BillModel.GetByID(second).IDPub, null, null).Single().ID);
        }

        [Fact]
        public void BillJournalByPlaceStatusesAndSearchIsPaged()
        {
            int regionId;
            int cityId = RequestTests.NewCity(out regionId);
            int requestId = RequestTests.NewRequest(cityId, RequestTests.UniqueId());
            int fence = BillTests.NewBill(requestId, cityId, RegionsBindingScope.City, 5, false);
            int received = BillTests.NewBill(requestId, cityId, RegionsBindingScope.City, 5, true);
            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddHours(1);
            // Two status IDs joined with ";" make the journal accept both the fence and the
            // received bill.
            string statuses = Status("fence") + ";" + Status("received");

            // "CreateDate" names the date the from–to window applies to. Both bills were created
            // inside the past hour.
            Assert.Equal(new[] { fence, received }.OrderBy(x => x), BillModel.GetByPlaceFromAndPlaceTo_BillJournal_New(regionId, RegionsBindingScope.Region, 5,
                from, to, "CreateDate", null, null, statuses, null, null).Select(b => b.ID).OrderBy(x => x));
            Assert.Equal(new[] { received }, BillModel.GetByPlaceFromAndPlaceTo_BillJournal_New(regionId, RegionsBindingScope.Region, 5,
                from, to, "CreateDate", null, null, Status("received").ToString(), null, null).Select(b => b.ID));
            Assert.Equal(new[] { fence }, BillModel.GetByPlaceFromAndPlaceTo_BillJournal_New(regionId, RegionsBindingScope.Region, 5,
                from, to, "CreateDate", null, null, statuses, BillModel.GetByID(fence).IDPub, null).Select(b => b.ID));
            // The 1, 1 pair before the status string cuts the two matching bills to a single page
            // row.
            Assert.Single(BillModel.GetByPlaceFromAndPlaceTo_BillJournal_New(regionId, RegionsBindingScope.Region, 5, from, to, "CreateDate", 1, 1, statuses, null, null));
            Assert.Empty(BillModel.GetByPlaceFromAndPlaceTo_BillJournal_New(regionId, RegionsBindingScope.Region, 5,
                DateTime.Now.AddDays(-5), DateTime.Now.AddDays(-4), "CreateDate", null, null, statuses, null, null));
        }

        [Fact]
        public void ShippingAndDeliveryExpiredBills()
        {
            int regionId;
            int cityId = RequestTests.NewCity(out regionId);
            int requestId = RequestTests.NewRequest(cityId, RequestTests.UniqueId());
            // Both bills get an AcceptToStoreDate ten days back. Ten days exceeds a delivery time
            // of 2 but not one of 30, so only the first bill is late.
            int late = FullBill(requestId, cityId, RegionsBindingScope.City, 2, true);
            int onTime = FullBill(requestId, cityId, RegionsBindingScope.City, 30, true);
            Backdate(late, "AcceptToStoreDate", 10);
            Backdate(onTime, "AcceptToStoreDate", 10);

            Dictionary<int, double> days;
            // The out dictionary is keyed by bill ID, and the late bill's entry must be above
            // zero.
            List<Bill> shipping = BillModel.GetShippingExpiredBills(out days);
            Assert.Contains(shipping, b => b.ID == late);
            Assert.DoesNotContain(shipping, b => b.ID == onTime);
            Assert.True(days[late] > 0);

            // After deliverycomplete is set now, a window of one hour either side of now finds the
            // late bill. The on-time bill is still received and is not listed.
            BillModel.SetStatus(late, StatusModel.GetByArticul("deliverycomplete", StatusScope.Bill), 5, false);
            List<Bill> delivery = BillModel.GetDeliveryExpiredBills(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), out days);
            Assert.Contains(delivery, b => b.ID == late);
            Assert.DoesNotContain(delivery, b => b.ID == onTime);
        }

        [Fact]
        public void ByPlaceFromPlaceToAndStatuses()
        {
            int fromRegion, toRegion;
            int fromCity = RequestTests.NewCity(out fromRegion);
            int toCity = RequestTests.NewCity(out toRegion);
            int requestId = RequestTests.NewRequest(fromCity, RequestTests.UniqueId());
            // The bill leaves the request's city, fromCity, and goes to toCity, so place-from and
            // place-to filters can be checked apart.
            int id = BillTests.NewBill(requestId, toCity, RegionsBindingScope.City, 5, true);
            // The request's agent is used as the agent filter in the last two asserts.
            int agentId = RequestModel.GetById(requestId).AgentID.Value;

            // One call mixes scopes: the origin is given by region, the destination by city.
            // Asking for "fence" returns nothing because the bill was created received.
            Assert.Equal(id, BillModel.GetByPlaceFromAndPlaceToAndStatus(fromRegion, RegionsBindingScope.Region, toCity, RegionsBindingScope.City, Status("received")).Single().ID);
            Assert.Empty(BillModel.GetByPlaceFromAndPlaceToAndStatus(fromRegion, RegionsBindingScope.Region, toCity, RegionsBindingScope.City, Status("fence")));
            Assert.Equal(id, BillModel.GetByPlaceToAndStatus(toRegion, RegionsBindingScope.Region, Status("received")).Single().ID);
            Assert.Equal(id, BillModel.GetByPlaceTo(toCity, RegionsBindingScope.City).Single().ID);
            Assert.Equal(id, BillModel.GetByPlaceFrom(fromCity, RegionsBindingScope.City).Single().ID);
            Assert.Equal(id, BillModel.GetByPlaceFromAndPlaceToAndStatusIDs(toRegion, RegionsBindingScope.Region, new List<int> { Status("received") }).Single().ID);
            Assert.Equal(id, BillModel.GetByPlaceToAndStatusIDs(toRegion, RegionsBindingScope.Region, new List<int> { Status("received") }, new List<int> { agentId }, 5).Single().ID);
            // The same query with 1 instead of 5 as the last argument returns nothing, so that
            // argument also restricts the result.
            Assert.Empty(BillModel.GetByPlaceToAndStatusIDs(toRegion, RegionsBindingScope.Region, new List<int> { Status("received") }, new List<int> { agentId }, 1));
        }

        [Fact]
        public void MassHandOverToTheMoscowAgent()
        {
            int regionId;
            int cityId = RequestTests.NewCity(out regionId);
            // The code's Moscow regions are ids 80 and 82: the other bill's city must lie outside them.
            while (regionId == 80 || regionId == 82)
                cityId = RequestTests.NewCity(out regionId);
            int clientId = RequestTests.UniqueId();
            int requestId = RequestTests.NewRequest(cityId, RequestTests.UniqueId(), clientId);
            // This bill goes to region 80 with Region scope. The second bill goes to the test
            // city, and the search must skip it.
            int id = BillTests.NewBill(requestId, 80, RegionsBindingScope.Region, 5, true);
            BillTests.NewBill(requestId, cityId, RegionsBindingScope.City, 5, true);
            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddHours(1);

            List<Bill> bills = BillModel.GetByMassOperationSetBillsToMoscowAgent(clientId, from, to);
            Assert.Equal(id, bills.Single().ID);

            // The handover sets the consolidation agent, moves the bill to transitcomplete and
            // leaves its consolidation closed. Afterwards the same search returns nothing.
            BillModel.SetBillsToMoscowAgent(bills, 5);
            Bill handed = BillModel.GetByID(id);
            Assert.Equal(332, handed.ConsolidationAgentID);
            Assert.Equal("transitcomplete", handed.StatusArticul);
            Assert.Equal("closed", ConsolidationModel.GetByID(handed.ConsolidationID.Value).StatusArticul);
            Assert.Empty(BillModel.GetByMassOperationSetBillsToMoscowAgent(clientId, from, to));
        }
    }
}
