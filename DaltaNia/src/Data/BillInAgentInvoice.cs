/*
 * Links a bill to an agent invoice by their IDs, and carries the Bill object and an optional price
 * alongside.
 */
using DaltaNia.Manager;
using DaltaNia.Model;
namespace DaltaNia.Data
{
    /// <summary>
    /// Связь заявок с агентскими счетами
    /// </summary>
    public class BillInAgentInvoice
    {
        public int ID;

        public int BillID;

        public int AgentInvoiceID;

        /// <summary>
        /// Nullable, so a link can exist with no price set.
        /// </summary>
        public double? Price;

        public Bill Bill;

        public BillInAgentInvoice(
int id,
int billID,
int agentInvoiceID,
Bill bObj,
double? price
)
        {
            this.ID = id;
            this.AgentInvoiceID = agentInvoiceID;
            this.BillID = billID;
            // Stored as passed in, with no check that it matches billID.
            this.Bill = bObj;
            this.Price = price;
        }
    }
}
