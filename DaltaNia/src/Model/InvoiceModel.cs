/*
 * Business rules for invoices, built on InvoiceManager, BillInInvoiceManager and HistoryManager.
 * An invoice starts in the "create" status and changes status through SetStatus. It enters or
 * leaves the "trace" status only through SetTrace and RemoveTrace, and each of these records the
 * status it left. Every update goes through Upd, which reads the invoice before and after the
 * write so that CompareChanges can turn the differences into history entries. Adding or removing a
 * bill writes history on both the invoice and the bill, and CheckPossibleAction tells callers
 * which actions the invoice's current status allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Manager;


namespace DaltaNia.Model
{
    public class InvoiceModel
    {

        /// <summary>
        /// Decides from the invoice's status flags and articul whether an action is allowed;
        /// articul checks compare upper-cased text, so "trace" and "Trace" both count as TRACE. Any
        /// action not handled in the switch returns false, and Create is allowed for every invoice.
        /// Example: an active invoice that is not in trace, with articul "create", may be edited,
        /// traced or accepted to execution, but not executed.
        /// </summary>
        public static bool CheckPossibleAction(Data.Invoice iObj, Data.InvoiceAvaliableActions action)
        {
            bool res = false;

            switch (action)
            {
                case Data.InvoiceAvaliableActions.CloseWithTrace:
                    if (iObj.StatusArticul.ToUpper() == "TRACE")
                    {
                        res = true;
                    }
                    break;
                case Data.InvoiceAvaliableActions.SetAcceptToExecution:
                    if (iObj.StatusIsActive && !iObj.StatusIsTrace && iObj.StatusArticul.ToUpper() != "ACCEPTTOEXECUTION")
                    {
                        res = true;
                    }
                    break;
                case Data.InvoiceAvaliableActions.SetExecute:
                    if (iObj.StatusArticul.ToUpper() == "ACCEPTTOEXECUTION")
                    {
                        res = true;
                    }
                    break;
                case Data.InvoiceAvaliableActions.Create:
                    res = true;
                    break;
                case Data.InvoiceAvaliableActions.AddComment:
                    if (iObj.StatusIsActive)
                    {
                        res = true;
                    }
                    break;
                case Data.InvoiceAvaliableActions.Edit:
                    if (iObj.StatusIsActive && !iObj.StatusIsTrace)
                    {
                        res = true;
                    }
                    break;
                case Data.InvoiceAvaliableActions.RemoveTrace:
                    if (iObj.StatusIsActive && iObj.StatusIsTrace)
                    {
                        res = true;
                    }
                    
                    break;
                case Data.InvoiceAvaliableActions.SetTrace:
                    if (iObj.StatusIsActive && !iObj.StatusIsTrace)
                    {
                        res = true;
                    }
                    break;
            }

            return res;

        }

        public static Data.Status GetStartInvoiceStatus()
        {
            string startInvoteStatus = "create";
            return Model.StatusModel.GetByArticul(startInvoteStatus, DaltaNia.Data.StatusScope.Invoice);
        }

        /// <summary>
        /// Inserts the invoice in the start status, then writes a creation history entry under the
        /// new ID, with agentID as the author.
        /// </summary>
        public static int Add(int contragentID, int agentID)
        {

            int status = GetStartInvoiceStatus().ID;

            int id = InvoiceManager.Add(status, contragentID, agentID);
            HistoryManager.Add(id, Data.HistoryScope.Invoice, "Создан счет № " + id.ToString(), agentID, id.ToString(), false);
            return id;
        }


        /// <summary>
        /// Links the bill to the invoice and writes one history entry on the invoice and one on the
        /// bill, which uses billIdPub as its display key. Then it calls
        /// BillModel.ReindexInfoColumns for the bill.
        /// </summary>
        public static void AddBillInInvoice(int invoiceId, int billId, string billIdPub, int? serviceId, Data.ExServiceArticul? exServiceArticul, int agentId)
        {
            BillInInvoiceManager.Add(invoiceId, billId, serviceId, exServiceArticul);
            HistoryManager.Add(invoiceId, Data.HistoryScope.Invoice, "Добавлена накладная №" + billIdPub + " к счету №" + invoiceId.ToString(), agentId, invoiceId.ToString(), false);
            HistoryManager.Add(billId, Data.HistoryScope.Bill, "Выставлен счет №" + invoiceId.ToString(), agentId, billIdPub, false);
            BillModel.ReindexInfoColumns(billId, agentId);

        }

        public static void RemoveBillInInvoice(int invoiceId, int billId, string billIdPub, int agentId)
        {
            // Every BillInInvoice row for billId is deleted, whichever invoice it names; invoiceId
            // is used only in the history text.
            System.Collections.Generic.List<DaltaNia.Data.BillInInvoice> lst = BillInInvoiceManager.GetByBillID(billId);

            foreach (DaltaNia.Data.BillInInvoice item in lst)
            {
                BillInInvoiceManager.Del(item.ID);
            }

            HistoryManager.Add(invoiceId, Data.HistoryScope.Invoice, "Удалена накладная №" + billIdPub + " из счета №" + invoiceId.ToString(), agentId, invoiceId.ToString(), false);
            HistoryManager.Add(billId, Data.HistoryScope.Bill, "Изменен счет №" + invoiceId.ToString() + ". Накладная удалена из счета", agentId, billIdPub, false);

        }


        public static List<Data.Invoice> GetByAgentID(int agentID, DateTime from, DateTime to)
        {
            return InvoiceManager.GetByAgentID(agentID, from, to);
        }

        public static List<Data.Invoice> GetByContragentID(int contragentID, DateTime from, DateTime to)
        {
            return InvoiceManager.GetByContragentID(contragentID, from, to);
        }

        public static List<Data.Invoice> GetByBillID(int billID)
        {
            return InvoiceManager.GetByBillID(billID);
        }

        public static Data.Invoice GetByID(int id)
        {
            return InvoiceManager.GetByID(id);
        }

        public static List<Data.Invoice> GetAll(DateTime from, DateTime to)
        {
            return InvoiceManager.GetAll(from, to);
        }

        public static void Upd(int id, int statusID, int contragentID, int? traceID, DateTime? traceDate, int? traceAuthorID, int? prevStatusID, int updateUserId)
        {

            // The before and after snapshots must be read on either side of the write, because
            // CompareChanges builds history only from their differences; if both were read after
            // the write, nothing would be recorded.
            Data.Invoice oObj = InvoiceManager.GetByID(id);

            InvoiceManager.Upd(id, statusID, contragentID, traceID, traceDate, traceAuthorID, prevStatusID);

            Data.Invoice nObj = InvoiceManager.GetByID(id);
            CompareChanges(oObj, nObj, updateUserId);



        }


        public static void RemoveTrace(int invoiceId, int updateUserId)
        {
            Data.Invoice iObj = InvoiceManager.GetByID(invoiceId);

            RemoveTrace(iObj, updateUserId);
        }

        public static void RemoveTrace(Data.Invoice invoice, int updateUserId)
        {

            // Returns the invoice to PrevStatus, which SetTrace filled with the status the invoice
            // had before the trace.
            RemoveTrace(invoice, invoice.PrevStatus, updateUserId);

        }


        public static void RemoveTrace(Data.Invoice invoice, Data.Status status, int updateUserId)
        {
            // Only an invoice in TRACE can leave it. The trace ID, date and author are cleared to
            // null, and the trace status becomes the new previous status. Example: create, then
            // SetTrace gives trace (previous create), then RemoveTrace gives create (previous
            // trace).
            if (invoice.StatusArticul.ToUpper() == "TRACE")
            {
                Upd(invoice.ID, status.ID, invoice.ContragentID, null, null, null, invoice.StatusID, updateUserId);
            }
            else
            {
                throw new Exception("Счет должен быть в состоянии трэйс");
            }


        }

        public static void SetTrace(int invoiceId, int traceId, string traceDescription, int traceAuthorId)
        {
            Data.Invoice iObj = InvoiceManager.GetByID(invoiceId);
            SetTrace(iObj, traceId, traceDescription, traceAuthorId);
        }

        public static void SetTrace(Data.Invoice invoice, int traceId, string traceDescription, int traceAuthorId)
        {
            // Refuses an invoice already in TRACE. Otherwise it switches to the "trace" status,
            // stamps the trace ID, the current local time and the author, and saves the current
            // status as previous so that RemoveTrace can restore it. The trace author is also the
            // user credited in history.
            if (invoice.StatusArticul.ToUpper() != "TRACE")
            {
                Data.Status status = Manager.StatusManager.GetByArticul("trace", DaltaNia.Data.StatusScope.Invoice);
                Upd(invoice.ID, status.ID, invoice.ContragentID, traceId, DateTime.Now, traceAuthorId, invoice.StatusID, traceAuthorId);

            }
            else
            {
                throw new Exception("Счет уже в состоянии трэйс");
            }


        }

        public static void SetStatus(int invoiceId, Data.Status status, int updateUserId)
        {
            Data.Invoice iObj = InvoiceManager.GetByID(invoiceId);
            SetStatus(iObj, status, updateUserId);
        }

        public static void SetStatus(Data.Invoice invoice, Data.Status status, int updateUserId)
        {
            // A TRACE target is rejected, so SetTrace stays the only way into it. Any other status
            // keeps the invoice's existing trace fields and records the current status as
            // previous.
            if (status.Articul.ToUpper() != "TRACE")
            {
                Upd(invoice.ID, status.ID, invoice.ContragentID, invoice.TraceID, invoice.TraceDate, invoice.TraceAuthorID, invoice.StatusID, updateUserId);
            }
            else
            {
                throw new Exception("Для выставления трэйса надо воспользоваться функцией SetTrace");
            }
        }


        /// <summary>
        /// Checks four things (contragent, bill count, trace assignment and status) and writes one
        /// history entry for each difference, all under the invoice's ID. A trace is noted only
        /// when TraceID goes from empty to set, so removing a trace shows up only as a status
        /// change. Example: SetTrace on an invoice without a trace writes two entries, one for the
        /// trace and one for the status.
        /// </summary>
        protected static void CompareChanges(Data.Invoice oldObj, Data.Invoice newObj, int userId)
        {
            List<string> comments = new List<string>();
            if (oldObj.ContragentID != newObj.ContragentID)
            {
                comments.Add("Изменился контрагент счета. Был: " + oldObj.ContragentName + " стал: " + newObj.ContragentName);
            }
            if (oldObj.BillsInInvoice != newObj.BillsInInvoice)
            {
                comments.Add("Изменилось количество накладных в счете. Было: " + oldObj.BillsInInvoice.ToString() + " стало: " + newObj.BillsInInvoice.ToString());
            }
            if (!oldObj.TraceID.HasValue && newObj.TraceID.HasValue)
            {
                comments.Add("Назначен трэйс. Имя трэйса: " + newObj.TraceName);
            }
            if (oldObj.StatusID != newObj.StatusID)
            {
                comments.Add("Изменился статус. Был:" + oldObj.StatusName + " стал: " + newObj.StatusName);
            }


            foreach (string item in comments)
            {
                HistoryManager.Add(oldObj.ID, Data.HistoryScope.Invoice, item, userId, oldObj.ID.ToString(), false);
            }


        }


    }
}
