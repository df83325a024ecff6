/*
 * Links an outgoing request to an agent invoice, with the Request object and an optional price. It
 * has the same shape as BillInAgentInvoice has for bills.
 */
using DaltaNia.Manager;
using DaltaNia.Model;
namespace DaltaNia.Data
{
    /// <summary>
    /// Связь исх. заявок с агентскими счетами
    /// </summary>
    public class RequestInAgentInvoice
    {
        public int ID;

        /// <summary>
        /// Backing field for RequestID; the property adds no logic of its own.
        /// </summary>
        private int _RequestID;

        public int RequestID
        {
            get { return _RequestID; }
            set { _RequestID = value; }
        }


        public int AgentInvoiceID;


        /// <summary>
        /// Stored as passed in and not re-read when RequestID changes.
        /// </summary>
        public Request Request;


        public double? Price;

        public RequestInAgentInvoice(
int id,
int agentInvoiceID,
int requestId,
Request rObj,
double? price
)
        {
            this.ID = id;
            this.AgentInvoiceID = agentInvoiceID;
            this.RequestID = requestId;
            this.Request = rObj;
            this.Price = price;
        }
    }
}
