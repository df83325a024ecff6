/*
 * Exercises the agent-invoice workflow. AddRows builds a fresh agent, service, cargo type, closed
 * request with a 2.5 kg bill and an invoice in status create. Each test then links bills and
 * requests to that invoice and checks which of them are still offered for agent invoicing, prices
 * lines from the agent's tariffs, or moves the invoice through trace statuses. Rows come from the
 * helpers of ContragentTests, CourierTaskTests and PlacesTests. Most date lookups use a window
 * from today to tomorrow, so they find the rows made during the run.
 */
using System;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Agent invoices, their bills and requests and the agent's tariff through AgentInvoiceModel, against MariaDB.</summary>
    public class AgentInvoiceTests
    {
        /// <summary>
        /// Ids of the rows AddRows creates; in Places, Item3 is the city and Item2 the region,
        /// which is how the tests choose where a bill, request or tariff is bound.
        /// </summary>
        private class Rows
        {
            public (int Country, int Region, int City) Places;
            public int AgentID, ServiceID, CargoTypeID, RequestID, BillID, InvoiceID, AuthorID;
        }

        /// <summary>An agent's closed request with one bill of 2.5 kg, and a new agent invoice.</summary>
        private static Rows AddRows()
        {
            Rows r = new Rows { Places = ContragentTests.NewCity(), AgentID = CourierTaskTests.AddAgent() };
            r.ServiceID = ServiceModel.Add(PlacesTests.Unique("Услуга"), 1, true, 0, 0, 0, 0, 0, 0, 0, null, 1);
            string cargoType = PlacesTests.Unique("Коробка");
            CargoTypeManager.Add(cargoType, true, 1, false, 1);
            // The cargo type's id is read back by its unique name rather than taken from Add.
            r.CargoTypeID = CargoTypeManager.GetByName(cargoType, false).ID;
            r.RequestID = CourierTaskTests.AddRequest(r.Places.Item3, r.AgentID);
            r.BillID = CourierTaskTests.AddBill(r.RequestID, r.Places.Item3, r.ServiceID, r.CargoTypeID, 2.5);
            // The request is closed before the invoice is made; the first test then expects it
            // among the requests offered to an agent invoice.
            RequestModel.SetStatus(r.RequestID, StatusModel.GetByArticul("close", StatusScope.Request), 1);
            // A random author id, from 100000 up, lets the lookups by author expect this invoice
            // alone; Single would throw if another invoice of the same author fell in the window.
            r.AuthorID = new Random().Next(100000, int.MaxValue);
            r.InvoiceID = AgentInvoiceModel.AgentInvoiceAdd(StatusModel.GetByArticul("create", StatusScope.AgentInvoice).ID, r.AgentID, r.AuthorID);
            return r;
        }

        [Fact]
        public void AgentInvoiceCreateAddAndRemoveBillsAndRequestsAndFind()
        {
            Rows r = AddRows();
            DateTime from = DateTime.Today, to = DateTime.Today.AddDays(1);
            AgentInvoice invoice = AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID);
            Assert.Equal("create", invoice.StatusArticul);
            Assert.Equal(r.AgentID, invoice.AgentID);
            Assert.Contains(RequestModel.GetAvaliableToAgentInvoice(r.AgentID, from, to), q => q.ID == r.RequestID);

            // Bill and request are linked separately; the invoice then counts one of each, and the
            // linked request stops being offered to agent invoices.
            AgentInvoiceModel.BillInAgentInvoiceAdd(r.InvoiceID, r.BillID, r.AuthorID);
            AgentInvoiceModel.RequestInAgentInvoiceAdd(r.InvoiceID, r.RequestID, r.AuthorID);
            invoice = AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID);
            Assert.Equal(1, invoice.BillsInInvoice);
            Assert.Equal(1, invoice.RequestsInInvoice);
            Assert.DoesNotContain(RequestModel.GetAvaliableToAgentInvoice(r.AgentID, from, to), q => q.ID == r.RequestID);

            BillInAgentInvoice billLine = AgentInvoiceModel.BillInAgentInvoiceGetByAgentInvoiceID(r.InvoiceID).Single();
            Assert.Equal(r.BillID, billLine.Bill.ID);
            // A line carries no price until FixTariff prices it.
            Assert.Null(billLine.Price);
            Assert.Equal(billLine.ID, AgentInvoiceModel.BillInAgentInvoiceGetByBillID(r.BillID).Single().ID);
            RequestInAgentInvoice requestLine = AgentInvoiceModel.RequestInAgentInvoiceGetByRequestID(r.RequestID).Single();
            Assert.Equal("ООО Отправитель", requestLine.Request.SenderName);
            Assert.Equal(r.InvoiceID, AgentInvoiceModel.RequestInAgentInvoiceGetByID(requestLine.ID).AgentInvoiceID);

            Assert.Equal(r.InvoiceID, AgentInvoiceModel.AgentInvoiceGetByBillID(r.BillID).Single().ID);
            Assert.Equal(r.InvoiceID, AgentInvoiceModel.AgentInvoiceGetByAgentID(r.AgentID, from, to).Single().ID);
            Assert.Equal(r.InvoiceID, AgentInvoiceModel.AgentInvoiceGetByAuthorID(r.AuthorID, from, to).Single().ID);
            // A window starting tomorrow misses an invoice created today, so the author lookup
            // filters by date as well as by author.
            Assert.Empty(AgentInvoiceModel.AgentInvoiceGetByAuthorID(r.AuthorID, to, to.AddDays(1)));
            Assert.Contains(AgentInvoiceModel.AgentInvoiceGetAll(from, to), i => i.ID == r.InvoiceID);

            // Lines are removed by line id, not by bill or request id; afterwards GetByID gives
            // null and the bill belongs to no agent invoice.
            AgentInvoiceModel.BillInAgentInvoiceDel(billLine.ID, r.AuthorID);
            AgentInvoiceModel.RequestInAgentInvoiceDel(requestLine.ID, r.AuthorID);
            Assert.Null(AgentInvoiceModel.BillInAgentInvoiceGetByID(billLine.ID));
            Assert.Empty(AgentInvoiceModel.RequestInAgentInvoiceGetByAgentInvoiceID(r.InvoiceID));
            Assert.Empty(AgentInvoiceModel.AgentInvoiceGetByBillID(r.BillID));
        }

        /// <summary>Traces the agent invoice and closes it with the trace.</summary>
        private static void CloseWithTrace(int invoiceId)
        {
            // The trace is set before the close, so the invoice is in status trace, with its
            // earlier status kept as PrevStatusID, when closewithtrace is applied.
            AgentInvoiceModel.AgentInvoiceSetTrace(invoiceId, TraceModel.GetByScope(TraceScope.AgentInvoice, true).First().ID, "", 1);
            AgentInvoiceModel.AgentInvoiceSetStatus(invoiceId, StatusModel.GetByArticul("closewithtrace", StatusScope.AgentInvoice), 1);
        }

        [Fact]
        public void BillIsOfferedByItsLastAgentInvoiceNotByClientInvoices()
        {
            Rows r = AddRows();
            DateTime from = DateTime.Today, to = DateTime.Today.AddDays(1);
            BillModel.SetStatus(r.BillID, StatusModel.GetByArticul("deliverycomplete", StatusScope.Bill), 1, false);
            // The bill is also put in a client invoice, yet the next assert still expects it among
            // the bills offered to agent invoices.
            int clientInvoiceId = InvoiceModel.Add(CourierTaskTests.AddAgent(), r.AgentID);
            InvoiceModel.AddBillInInvoice(clientInvoiceId, r.BillID, BillModel.GetByID(r.BillID).IDPub, r.ServiceID, null, r.AgentID);
            Assert.Contains(BillModel.GetAvaliableToAgentInvoice(r.AgentID, from, to), b => b.ID == r.BillID);

            // Linking the bill to an agent invoice hides it; closing that invoice with a trace
            // offers it again, so the state of the agent invoice it was last linked to decides.
            AgentInvoiceModel.BillInAgentInvoiceAdd(r.InvoiceID, r.BillID, r.AuthorID);
            Assert.DoesNotContain(BillModel.GetAvaliableToAgentInvoice(r.AgentID, from, to), b => b.ID == r.BillID);
            CloseWithTrace(r.InvoiceID);
            Assert.Contains(BillModel.GetAvaliableToAgentInvoice(r.AgentID, from, to), b => b.ID == r.BillID);
        }

        [Fact]
        public void RequestOfAnAgentInvoiceClosedWithTraceIsOfferedAgain()
        {
            Rows r = AddRows();
            AgentInvoiceModel.RequestInAgentInvoiceAdd(r.InvoiceID, r.RequestID, r.AuthorID);
            CloseWithTrace(r.InvoiceID);
            // Closing with a trace frees the linked request just as it frees a bill in the test
            // above.
            Assert.Contains(RequestModel.GetAvaliableToAgentInvoice(r.AgentID, DateTime.Today, DateTime.Today.AddDays(1)), q => q.ID == r.RequestID);
        }

        [Fact]
        public void FixTariffPricesLinesFromTheNearestTariffAndUnfixClearsThem()
        {
            Rows r = AddRows();
            // A second bill of 1 kg on the same request gives the fix two weights to price.
            int light = CourierTaskTests.AddBill(r.RequestID, r.Places.Item3, r.ServiceID, r.CargoTypeID, 1);
            AgentInvoiceModel.BillInAgentInvoiceAdd(r.InvoiceID, r.BillID, r.AuthorID);
            AgentInvoiceModel.BillInAgentInvoiceAdd(r.InvoiceID, light, r.AuthorID);
            AgentInvoiceModel.RequestInAgentInvoiceAdd(r.InvoiceID, r.RequestID, r.AuthorID);

            // No tariff yet: fixing fails and prices nothing.
            Assert.True(AgentInvoiceModel.FixTariff(AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID), r.AuthorID));
            // FixTariff returns true here, where nothing is fixed, and false below after a
            // successful fix; on failure FixedDate stays null.
            Assert.Null(AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID).FixedDate);

            // The delivery tariff is bound to the city and to the bills' service and cargo type;
            // the pickup tariff below is bound only to the region.
            int delivery = AgentInvoiceModel.TariffAdd(r.AgentID, "Доставка", 100, 50, 30, 1, 2, r.Places.Item3, RegionsBindingScope.City, true);
            AgentInvoiceModel.ServiceBindingAdd(delivery, r.ServiceID);
            AgentInvoiceModel.CargoTypeBindingAdd(delivery, r.CargoTypeID);
            int pickup = AgentInvoiceModel.TariffAdd(r.AgentID, "Забор", 10, 5, 2, 1, 2, r.Places.Item2, RegionsBindingScope.Region, false);
            Assert.Equal(delivery, AgentInvoiceModel.FindTariffBill(r.AgentID, RegionsBindingScope.City, r.Places.Item3, r.ServiceID, r.CargoTypeID).ID);
            // Asked for the city, the request lookup returns the tariff bound to the region
            // holding it, as no pickup tariff is bound to the city itself.
            Assert.Equal(pickup, AgentInvoiceModel.FindTariffRequest(r.AgentID, RegionsBindingScope.City, r.Places.Item3).ID);

            Assert.False(AgentInvoiceModel.FixTariff(AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID), r.AuthorID));
            Assert.NotNull(AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID).FixedDate);
            // 2.5 kg: base + one kilo + 2 started kilos after it; 1 kg: base + one kilo. The request sums its two bills.
            Assert.Equal(100 + 50 + 2 * 30, AgentInvoiceModel.BillInAgentInvoiceGetByBillID(r.BillID).Single().Price);
            Assert.Equal(100 + 50, AgentInvoiceModel.BillInAgentInvoiceGetByBillID(light).Single().Price);
            // With the pickup rates 10, 5 and 2, the request gets 19 for its 2.5 kg bill plus 15
            // for its 1 kg bill, 34 in all.
            Assert.Equal(10 + 5 + 2 * 2 + 10 + 5, AgentInvoiceModel.RequestInAgentInvoiceGetByAgentInvoiceID(r.InvoiceID).Single().Price);

            // Unfixing clears FixedDate and sets every bill and request line price back to null.
            AgentInvoiceModel.UnfixTariff(AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID), r.AuthorID);
            Assert.Null(AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID).FixedDate);
            Assert.All(AgentInvoiceModel.BillInAgentInvoiceGetByAgentInvoiceID(r.InvoiceID), l => Assert.Null(l.Price));
            Assert.Null(AgentInvoiceModel.RequestInAgentInvoiceGetByAgentInvoiceID(r.InvoiceID).Single().Price);
        }

        [Fact]
        public void AgentInvoiceTraceIsSetOnceAndRemovedBackToItsStatus()
        {
            Rows r = AddRows();
            int traceId = TraceModel.GetByScope(TraceScope.AgentInvoice, true).First().ID;
            AgentInvoice invoice = AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID);

            // Status trace cannot be set directly; xUnit's Throws<Exception> passes only for an
            // exception of exactly type Exception, not a subclass.
            Assert.Throws<Exception>(() => AgentInvoiceModel.AgentInvoiceSetStatus(invoice, StatusModel.GetByArticul("trace", StatusScope.AgentInvoice), 1));
            AgentInvoiceModel.AgentInvoiceSetTrace(r.InvoiceID, traceId, "", 1);
            AgentInvoice traced = AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID);
            Assert.Equal("trace", traced.StatusArticul);
            // Setting the trace moves the invoice to status trace and keeps its former status in
            // PrevStatusID.
            Assert.Equal(invoice.StatusID, traced.PrevStatusID);
            // A traced invoice cannot be edited, and a second trace is refused while one is set.
            Assert.False(AgentInvoiceModel.AgentInvoiceCheckPossibleAction(traced, AgentInvoiceAvaliableActions.Edit));
            Assert.Throws<Exception>(() => AgentInvoiceModel.AgentInvoiceSetTrace(traced, traceId, "", 1));

            // Removing the trace restores the status from before it, clears TraceID and leaves a
            // history entry recording that the trace was set.
            AgentInvoiceModel.AgentInvoiceRemoveTrace(r.InvoiceID, 1);
            AgentInvoice restored = AgentInvoiceModel.AgentInvoiceGetByID(r.InvoiceID);
            Assert.Equal(invoice.StatusID, restored.StatusID);
            Assert.Null(restored.TraceID);
            Assert.Contains(HistoryManager.GetByAgentInvoiceID(r.InvoiceID), h => h.Message.StartsWith("Назначен трэйс"));
        }
    }
}
