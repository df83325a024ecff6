/*
 * Links a bill to a consolidation, recording when and by which storekeeper it was added, with a
 * note. Only IDs are stored. The Bill and Consolidation properties look up their objects through
 * the managers each time they are read.
 */
using System;
using DaltaNia.Manager;
using DaltaNia.Model;
namespace DaltaNia.Data
{
    /// <summary>
    /// Связь заявок с консолидациями
    /// </summary>
    public class BillInConsolidation
    {

        public int ID { get; set; }

        public int BillID { get; set; }

        public int ConsolidationID { get; set; }


        public DateTime CreateDate { get; set; }

        public int StorekeeperID { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Nothing is cached here: every access calls BillManager.GetByID again with the current
        /// BillID, so reading it in a loop repeats the lookup.
        /// </summary>
        public Bill Bill
        {
            get
            {
                return BillManager.GetByID(this.BillID);
            }
        }
        /// <summary>
        /// Same pattern as Bill, using ConsolidationID and ConsolidationManager.
        /// </summary>
        public Consolidation Consolidation
        {
            get
            {
                return ConsolidationManager.GetByID(this.ConsolidationID);
            }
        }

        public BillInConsolidation(
int id,
int billId,
int consolidationId,
DateTime createDate,
int storekeeperId,
string description

)
        {
            this.ID = id;
            this.BillID = billId;
            this.ConsolidationID = consolidationId;
            this.CreateDate = createDate;
            this.StorekeeperID = storekeeperId;
            this.Description = description;
        }
    }
}
