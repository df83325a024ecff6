/*
 * Holds one invoice record: identifiers, contragent and status details and trace data are all set
 * once by the constructor. Its computed properties add display text and live lookups. Contragent,
 * Status and PrevStatus are not stored on the object; each read calls ContragentManager or
 * StatusManager with the stored ID. The StatusName, StatusColor and similar fields keep the values
 * given at construction, separate from those lookups.
 */
using DaltaNia.Manager;
using System;
using System.Data.SqlClient;
using System.Drawing;
using DaltaNia.Utils;

namespace DaltaNia.Data
{
    public class Invoice
    {
        public int ID;
        public int ContragentID;
        public string ContragentName;
        public int? TraceID;
        public DateTime? TraceDate;
        public int? TraceAuthorID;
        public string TraceName;
        public int? PrevStatusID { get; set; }
        public int StatusID;
        public string StatusName;
        public Color StatusColor;
        public Boolean StatusIsTrace;

        public string StatusArticul;
        public Boolean StatusIsActive;

        public DateTime CreateDate;
        public int AgentID;
        public int BillsInInvoice;

        /// <summary>
        /// Each read calls ContragentManager.GetById with ContragentID and true; nothing is cached,
        /// so repeated reads repeat the lookup.
        /// </summary>
        public Contragent Contragent
        {
            get
            {
                return ContragentManager.GetById(ContragentID, true);
            }
        }
        /// <summary>
        /// Returns null when PrevStatusID is null, so the int cast only runs on a present ID.
        /// </summary>
        public Status PrevStatus { 
        get{
            if (PrevStatusID != null)
                return StatusManager.GetByID((int)this.PrevStatusID);
            else
                return null;
        } 
        }
        /// <summary>
        /// Looked up by StatusID on every read; the StatusName and StatusColor fields are not
        /// refreshed by this getter.
        /// </summary>
        public Status Status
        {
            get
            {
                return StatusManager.GetByID(this.StatusID);
            }
        }
        /// <summary>
        /// ToShortDateString formats with the current culture, so the text depends on the thread's
        /// culture settings.
        /// </summary>
        public string CreateDateShort { get { return this.CreateDate.ToShortDateString(); } }
        public double CreateDateTimestamp { get { return Utils.Utils.GetTimeStamp(this.CreateDate); } }
        public string Name
        {
            get
            {
                // For ID 42 the label has "№42", then the short create date, then ContragentName;
                // a null ContragentName adds nothing, because string concatenation treats null as
                // empty.
                return "Счет №" + this.ID + " от " + this.CreateDate.ToShortDateString() + ". Контрагент " + this.ContragentName;
            }
        }

        /// <summary>
        /// prevStatusID and traceName come last, out of field order, so positional callers must
        /// match this exact sequence.
        /// </summary>
        public Invoice(int id, int contragentID, string contragentName, int? traceID, DateTime? traceDate, int? traceAuthorID, int statusID, string statusName, Color statusColor, Boolean statusIsTrace, string statusArticul, Boolean statusIsActive, DateTime createDate, int agentID, int billsInInvoice, int? prevStatusID, string traceName)
        {
            this.ID = id;
            this.ContragentID = contragentID;
            this.ContragentName = contragentName;
            this.TraceID = traceID;
            this.TraceDate = traceDate;
            this.TraceAuthorID = traceAuthorID;
            this.StatusID = statusID;
            this.StatusName = statusName;
            this.StatusColor = statusColor;
            this.StatusIsTrace = statusIsTrace;
            this.StatusArticul = statusArticul;
            this.StatusIsActive = statusIsActive;
            this.CreateDate = createDate;
            this.AgentID = agentID;
            this.BillsInInvoice = billsInInvoice;
            this.PrevStatusID = prevStatusID;
            this.TraceName = traceName;
        }
    }
}
