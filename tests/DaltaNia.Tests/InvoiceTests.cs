/*
 * Takes a client invoice through creation, adding bill lines, lookups by bill, agent, contragent
 * and period, and removal of lines. It then checks the trace and status rules. The first test
 * builds what an invoice needs through helpers of other test classes: a city, two contragents, a
 * service, a request with one bill, and a pallet extra service on that bill. The second test uses
 * a bare invoice to show three things: the trace status is entered only through SetTrace and left
 * only through RemoveTrace, the status before the trace is kept, and that status is restored on
 * removal.
 */
using System;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Client invoices and their bills through InvoiceModel, against MariaDB.</summary>
    public class InvoiceTests
    {
        [Fact]
        public void InvoiceCreateAddAndRemoveBillsAndFindByBillAgentAndContragent()
        {
            var places = ContragentTests.NewCity();
            int agentId = CourierTaskTests.AddAgent();
            // The same helper that makes the agent also makes a second contragent, which serves as
            // the invoice's client.
            int clientId = CourierTaskTests.AddAgent();
            int serviceId = ServiceModel.Add(PlacesTests.Unique("Услуга"), 1, true, 0, 0, 0, 0, 0, 0, 0, null, 1);
            int billId = CourierTaskTests.AddBill(CourierTaskTests.AddRequest(places.Item3, agentId), places.Item3, serviceId);
            Bill bill = BillModel.GetByID(billId);
            BillExServiceModel.Add(bill, ExServiceArticul.Pallet, 1, 150);

            // A new invoice starts in "create" with no bills and logs "Создан счет № " plus its id
            // in its history.
            int id = InvoiceModel.Add(clientId, agentId);
            Invoice invoice = InvoiceModel.GetByID(id);
            Assert.Equal("create", invoice.StatusArticul);
            Assert.Equal(0, invoice.BillsInInvoice);
            Assert.Contains(HistoryManager.GetByInvoiceID(id), h => h.Message == "Создан счет № " + id);

            // One bill is added twice: first with the service id for its main line, then with the
            // pallet articul for its extra line. BillsInInvoice then counts 1 bill, while
            // BillInInvoice holds 2 rows.
            InvoiceModel.AddBillInInvoice(id, billId, bill.IDPub, serviceId, null, agentId);
            InvoiceModel.AddBillInInvoice(id, billId, bill.IDPub, null, ExServiceArticul.Pallet, agentId);
            Assert.Equal(1, InvoiceModel.GetByID(id).BillsInInvoice);
            var lines = BillInInvoiceModel.GetByInvoiceID(id);
            Assert.Equal(2, lines.Count);
            BillInInvoice main = lines.Single(l => l.ServiceID.HasValue);
            Assert.Equal(bill.IDPub, main.BillIDPub);
            Assert.Equal(900, main.TotalPrice);
            Assert.Equal("Получатель", main.ReciverContactName);
            Assert.Equal("Отправитель", main.SenderContactName);
            BillInInvoice extra = lines.Single(l => !l.ServiceID.HasValue);
            Assert.Equal(150, extra.ExServicePrice);
            // The extra line carries the service name of the bill's main line.
            Assert.Equal(main.ServiceName, extra.ServiceName);

            Assert.Equal(id, InvoiceModel.GetByBillID(billId).Single().ID);
            DateTime from = DateTime.Today, to = DateTime.Today.AddDays(1);
            Assert.Equal(id, InvoiceModel.GetByAgentID(agentId, from, to).Single().ID);
            Assert.Equal(id, InvoiceModel.GetByContragentID(clientId, from, to).Single().ID);
            Assert.Empty(InvoiceModel.GetByContragentID(clientId, to, to.AddDays(1)));
            Assert.Contains(InvoiceModel.GetAll(from, to), i => i.ID == id);

            // Removing the bill takes both of its lines out, and GetByBillID no longer finds the
            // invoice.
            InvoiceModel.RemoveBillInInvoice(id, billId, bill.IDPub, agentId);
            Assert.Empty(BillInInvoiceModel.GetByInvoiceID(id));
            Assert.Empty(InvoiceModel.GetByBillID(billId));
        }

        [Fact]
        public void InvoiceTraceIsSetOnceRemovedBackToItsStatusAndRefusedAsPlainStatus()
        {
            int id = InvoiceModel.Add(CourierTaskTests.AddAgent(), CourierTaskTests.AddAgent());
            // Takes the first active invoice trace, so at least one must be shipped in that scope.
            int traceId = TraceModel.GetByScope(TraceScope.Invoice, true).First().ID;
            Status create = InvoiceModel.GetByID(id).Status;

            // SetStatus refuses the trace status, so the trace status can only be set through
            // SetTrace. Assert.Throws requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => InvoiceModel.SetStatus(id, StatusModel.GetByArticul("trace", StatusScope.Invoice), 1));
            InvoiceModel.SetTrace(id, traceId, "", 1);
            Invoice traced = InvoiceModel.GetByID(id);
            Assert.Equal("trace", traced.StatusArticul);
            Assert.Equal(traceId, traced.TraceID);
            Assert.Equal(create.ID, traced.PrevStatusID);
            Assert.True(InvoiceModel.CheckPossibleAction(traced, InvoiceAvaliableActions.RemoveTrace));
            // A second SetTrace on an invoice that is already traced throws.
            Assert.Throws<Exception>(() => InvoiceModel.SetTrace(id, traceId, "", 1));

            InvoiceModel.RemoveTrace(id, 1);
            Invoice restored = InvoiceModel.GetByID(id);
            Assert.Equal(create.ID, restored.StatusID);
            Assert.Null(restored.TraceID);
            // RemoveTrace on an invoice that is not traced throws.
            Assert.Throws<Exception>(() => InvoiceModel.RemoveTrace(id, 1));

            // Other statuses go through SetStatus, which logs a history message beginning
            // "Изменился статус".
            InvoiceModel.SetStatus(id, StatusModel.GetByArticul("accepttoexecution", StatusScope.Invoice), 1);
            Assert.Equal("accepttoexecution", InvoiceModel.GetByID(id).StatusArticul);
            Assert.Contains(HistoryManager.GetByInvoiceID(id), h => h.Message.StartsWith("Изменился статус"));
        }
    }
}
