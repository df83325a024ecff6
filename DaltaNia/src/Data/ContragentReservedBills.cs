/*
 * Records a range of bill IDs set aside for one contragent, with a free-text description. The
 * bounds and the contragent name are stored as given, and Name joins them for display. The
 * Contragent property fetches the contragent record by ID on every read.
 */
using System;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    public class ContragentReservedBills
    {
        private int id;
        private int contragentId;
        private String contragentName;
        private int startBillIDInterval;
        private int endBillIDInterval;
        private String description;

        public int ID { get { return id; } set { id = value; } }

        public int ContragentID { get { return contragentId; } set { contragentId = value; } }

        /// <summary>
        /// Looked up on every access; ContragentName is a separate stored copy and is not updated
        /// from this result.
        /// </summary>
        public Contragent Contragent
        {
            get { return Manager.ContragentManager.GetById(this.ContragentID, true); }
        }

        public String ContragentName { get { return contragentName; } set { contragentName = value; } }

        public int StartBillIDInterval { get { return startBillIDInterval; } set { startBillIDInterval = value; } }

        public int EndBillIDInterval { get { return endBillIDInterval; } set { endBillIDInterval = value; } }

        public String Description { get { return description; } set { description = value; } }

        /// <summary>
        /// For example, ContragentName "A" with bounds 100 and 199 gives "A / 100 - 199"; the
        /// bounds print in stored order and are not checked against each other.
        /// </summary>
        public String Name { get { return this.ContragentName + " / " + this.StartBillIDInterval.ToString() + " - " + this.EndBillIDInterval.ToString(); } }

        public ContragentReservedBills(int id, int contragentId, String contragentName,
            int startBillIDInterval, int endBillIDInterval, String description)
        {
            this.ID = id;
            this.ContragentName = contragentName;
            this.ContragentID = contragentId;
            this.StartBillIDInterval = startBillIDInterval;
            this.EndBillIDInterval = endBillIDInterval;
            this.Description = description;
        }	
    }
}
