/*
 * Writes history and comment entries under a random object id, then reads them back through the
 * getter for each scope. Entries are keyed by object id and scope. One id can therefore carry a
 * bill, consolidation, courier task, invoice and agent-invoice entry at once, and each getter
 * returns only its own. Adding or deleting a comment also writes a history entry, which the tests
 * find by its message text. The last test links a real bill to a request, to show that request
 * lookups also gather the entries of the request's bills.
 */
using System;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>History and comments on the objects they are attached to, against MariaDB.</summary>
    public class HistoryAndCommentsTests
    {
        /// <summary>
        /// Shared by every test of the class and locked in NewObjectId, because Random is not
        /// thread-safe and xUnit may run test classes in parallel.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// Returns a value from 100000000 to int.MaxValue - 1, since the upper bound of Next is
        /// exclusive. That range keeps ids apart from small ids in the tables, but a clash with
        /// another run is only unlikely, not impossible.
        /// </summary>
        static int NewObjectId()
        {
            lock (random) return random.Next(100000000, int.MaxValue);
        }

        [Fact]
        public void HistoryAddAndListByBillConsolidationCourierTaskInvoiceAndAgentInvoice()
        {
            int id = NewObjectId();
            HistoryManager.Add(id, HistoryScope.Bill, "накладная", 7, "B-" + id, true);
            HistoryManager.Add(id, HistoryScope.Consolidation, "консолидация", null, "C-" + id);
            HistoryManager.Add(id, HistoryScope.CourierTask, "задача", 7, "T-" + id);
            HistoryManager.Add(id, HistoryScope.Invoice, "счет", 7, "I-" + id);
            HistoryManager.Add(id, HistoryScope.AgentInvoice, "счет агенту", 7, "A-" + id);

            // Single() would throw if two of the five entries shared a scope, so it also proves
            // that each Add landed under its own scope.
            History bill = HistoryManager.GetByBillID(id).Single();
            Assert.Equal("накладная", bill.Message);
            Assert.Equal(HistoryScope.Bill, bill.Scope);
            Assert.Equal(7, bill.AuthorID);
            Assert.Equal("B-" + id, bill.ObjectIDDisplay);
            Assert.True(bill.ShowToClient);
            History consolidation = HistoryManager.GetByConsolidationID(id).Single();
            Assert.Null(consolidation.AuthorID);
            Assert.False(consolidation.ShowToClient);
            Assert.Equal("задача", HistoryManager.GetByCourierTaskID(id).Single().Message);
            Assert.Equal("счет", HistoryManager.GetByInvoiceID(id).Single().Message);
            Assert.Equal("счет агенту", HistoryManager.GetByAgentInvoiceID(id).Single().Message);
            // The generic getter with an explicit scope returns the same entry as the
            // scope-specific getter.
            Assert.Equal(HistoryScope.CourierTask, HistoryManager.GetByObjectID(id, HistoryScope.CourierTask).Single().Scope);
        }

        [Fact]
        public void RequestHistoryAndCommentsListTheRequestsOwnEntries()
        {
            int id = NewObjectId();
            HistoryManager.Add(id, HistoryScope.Request, "заявка", 7, "R-" + id, true);
            // A bill-scope entry under the same number that must not show up in the request's
            // history, because no bill of this request has that id.
            HistoryManager.Add(id, HistoryScope.Bill, "чужая накладная", 7, "B-" + id, true);
            CommentsManager.Add(id, CommentsScope.Request, 7, "к заявке", false, "R-" + id);

            Assert.Equal(new[] { "заявка", "Добавлен комментарий" }, HistoryManager.GetByRequestID(id).Select(h => h.Message));
            Comments c = CommentsManager.GetByRequestID(id).Single();
            Assert.Equal("к заявке", c.Comment);
            // ScopeStr joins the scope label with the display id passed to Add, e.g. "Заявка №
            // R-123456789".
            Assert.Equal("Заявка № R-" + id, c.ScopeStr);
        }

        [Fact]
        public void CommentAddEditDeleteAndListByObject()
        {
            int id = NewObjectId();
            CommentsManager.Add(id, CommentsScope.Bill, 7, "первый", false, "B-" + id);
            CommentsManager.Add(id, CommentsScope.Consolidation, 7, "к консолидации", false, "C-" + id);
            CommentsManager.Add(id, CommentsScope.CourierTask, 7, "к задаче", false, "T-" + id);
            CommentsManager.Add(id, CommentsScope.Invoice, 7, "к счету", false, "I-" + id);
            CommentsManager.Add(id, CommentsScope.AgentInvoice, 7, "к счету агенту", false, "A-" + id);

            Comments c = CommentsManager.GetByBillID(id).Single();
            Assert.Equal(7, c.AuthorID);
            Assert.Equal("к консолидации", CommentsManager.GetByConsolidationID(id).Single().Comment);
            Assert.Equal("к задаче", CommentsManager.GetByCourierTaskID(id).Single().Comment);
            Assert.Equal("к счету", CommentsManager.GetByInvoiceID(id).Single().Comment);
            Assert.Equal("к счету агенту", CommentsManager.GetByAgentInvoiceID(id).Single().Comment);

            // Arguments are the comment id, the new text, the private flag and the editing user.
            CommentsManager.Upd(c.ID, "исправлен", true, 8);
            Comments edited = CommentsManager.GetById(c.ID);
            Assert.Equal("исправлен", edited.Comment);
            Assert.True(edited.IsPrivate);

            CommentsManager.Del(c.ID, 9);
            Assert.Empty(CommentsManager.GetByBillID(id));
            Assert.Empty(CommentsManager.GetByObjectID(id, CommentsScope.Bill));
            // Last(), because the deletion entry is written after any entries the earlier Add
            // produced under this bill.
            History deleted = HistoryManager.GetByBillID(id).Last();
            Assert.Equal("Удален комментарий №" + c.ID, deleted.Message);
            Assert.Equal(9, deleted.AuthorID);
            Assert.False(deleted.ShowToClient);
        }

        [Fact]
        public void RequestHistoryAndCommentsAlsoListItsBillsEntries()
        {
            int regionId;
            int city = RequestTests.NewCity(out regionId);
            int requestId = RequestTests.NewRequest(city, RequestTests.UniqueId());
            int billId = BillModel.Add(BillModel.ComputeNewBillIDPub(requestId), requestId, city, RegionsBindingScope.City, 1, null, null, null, null, null,
                1, null, null, null, null, null, null, null, null, null, null, null, BillModel.GetStartBillStatus(false).ID,
                null, null, null, null, null, null);
            // A unique mark, because the request lookups may return other entries too, so the
            // asserts use Contains rather than Single.
            string mark = PlacesTests.Unique("накладная");
            HistoryManager.Add(billId, HistoryScope.Bill, mark, 7, "B", true);
            CommentsManager.Add(billId, CommentsScope.Bill, 7, mark, false, "B");

            Assert.Contains(HistoryManager.GetByRequestID(requestId), h => h.Message == mark && h.Scope == HistoryScope.Bill);
            Assert.Contains(CommentsManager.GetByRequestID(requestId), c => c.Comment == mark && c.Scope == CommentsScope.Bill);
        }
    }
}
