using System;
using System.Drawing;
using DaltaNia.Utils;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    /// <summary>
    /// Счет для агента. Состоит из накладных.
    /// </summary>
    public class AgentInvoice
    {
        /// <summary>
        /// Id счета.
        /// </summary>
        public int ID;

        /// <summary>
        /// ID работника, создавшего счет.
        /// </summary>
        public int AuthorID;

        /// <summary>
        /// Id агента, для которого выставляется счет.
        /// </summary>
        public int AgentID;

        /// <summary>
        /// Имя агента, для которого выставляется счет (для отчетов).
        /// </summary>
        public string AgentName;

        /// <summary>
        /// Id трейса, связанного со счетом.
        /// </summary>
        public int? TraceID;

        /// <summary>
        /// Время последнего изменения состояния счета.
        /// </summary>
        public DateTime? TraceDate;

        /// <summary>
        /// Id работника, изменившего последний раз состояния счета.
        /// </summary>
        public int? TraceAuthorID;

        /// <summary>
        /// Имя работника, изменившего последний раз состояния счета.
        /// </summary>
        public string TraceName;

        /// <summary>
        /// Id текущего состояния счета.
        /// </summary>
        public int StatusID;

        /// <summary>
        /// Имя текущего состояния счета.
        /// </summary>
        public string StatusName;

        /// <summary>
        /// Цвет для установки этого состояния счета в таблице накладных.
        /// </summary>
        public System.Drawing.Color StatusColor;

        /// <summary>
        /// Отображать счет в трейсе?
        /// </summary>
        public bool StatusIsTrace;

        /// <summary>
        /// Внешний код состояния. По нему система вычисляет необходимые действия.
        /// </summary>
        public string StatusArticul;

        private int? prevStatusID;

        /// <summary>
        /// Предыдущее состояние.
        /// </summary>
        public int? PrevStatusID
        {
            get { return prevStatusID; }
            set { prevStatusID = value; }
        }

        /// <summary>
        /// Активен ли текущий статус.
        /// </summary>
        public bool StatusIsActive;

        /// <summary>
        /// Агент, для которого выставляется счет.
        /// </summary>
        public Contragent Agent
        {
            get
            {
                // Each read calls ContragentManager anew with the stored AgentID, so the agent is
                // looked up every time instead of being cached on the invoice.
                return ContragentManager.GetById(this.AgentID, true);
            }
        }

        /// <summary>
        /// Предыдущее состояние счета.
        /// </summary>
        public Status PrevStatus
        {
            get
            {
                // With no previous status, this returns null without calling StatusManager.
                // Callers must handle a null Status here.
                if (this.PrevStatusID.HasValue)
                {
                    return StatusManager.GetByID(this.PrevStatusID.Value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Текущее состояние счета.
        /// </summary>
        public Status Status
        {
            get
            {
                // Looked up by StatusID on each read. StatusName, StatusColor and the other
                // Status* fields are separate copies passed to the constructor, so they can differ
                // from this object if the status changes later.
                return StatusManager.GetByID(this.StatusID);
            }
        }

        /// <summary>
        /// Дата создания счета.
        /// </summary>
        public DateTime CreateDate;

        /// <summary>
        /// Строковое представление создания счета.
        /// </summary>
        public string CreateDateShort
        {
            get
            {
                return CreateDate.ToShortDateString();
            }
        }

        /// <summary>
        /// Количество накладных в счете
        /// </summary>
        public int BillsInInvoice;

        /// <summary>
        /// Штамп времени даты создания счета.
        /// </summary>
        public double CreateDateTimestamp
        {
            get
            {
                // Derived from CreateDate through Utils.GetTimeStamp on every read. It is a
                // double, which suits sorting or client-side date handling.
                return Utils.Utils.GetTimeStamp(this.CreateDate);
            }
        }

        /// <summary>
        /// Количество заявок в счете.
        /// </summary>
        public int RequestsInInvoice;

        /// <summary>
        /// Строковое представление счета.
        /// </summary>
        public string Name
        {
            get
            {
                // For example, ID 15 created on a date whose short form is "01.02.2024", with
                // AgentName "X", gives "Счет для агента №15 от 01.02.2024. Агент X". The date
                // format follows the current culture.
                return "Счет для агента №" + this.ID + " от " + this.CreateDate.ToShortDateString() + ". Агент " + this.AgentName;
            }
        }

        /// <summary>
        /// When this is null the invoice counts as not fixed. Any non-null value, of any date,
        /// makes IsFixed true.
        /// </summary>
        public DateTime? FixedDate;

        public bool IsFixed
        {
            get
            {
                return this.FixedDate != null;
            }
        }


        /// <summary>
        /// Конструктор.
        /// </summary>
        public AgentInvoice(int id, int agentID,
            string agentName,
            int? traceID, DateTime? traceDate, int? traceAuthorID,
            int statusID, string statusName, Color statusColor,
            bool statusIsTrace, string statusArticul, bool statusIsActive,
            DateTime createDate, int billsInInvoice, int? prevStatusID,
            string traceName, int authorId, int requestsInInvoice, DateTime? fixedDate
            )
        {
            // Every argument is stored as given, with no check on counts or ids. Note that
            // authorId and traceName come late in the parameter list, so callers must match the
            // order exactly.
            this.FixedDate = fixedDate;
            this.RequestsInInvoice = requestsInInvoice;
            this.AuthorID = authorId;
            this.ID = id;
            this.AgentID = agentID;
            this.AgentName = agentName;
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
            this.BillsInInvoice = billsInInvoice;
            this.PrevStatusID = prevStatusID;
            this.TraceName = traceName;
        }
    }
}
