/*
 * Links one service to a contragent, with a flag that marks it as the default and stored copies of
 * the service's name and deletion date. Contragent and Service are not stored: they are fetched
 * from their managers by ID on each read.
 */
using System;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    public class ContragentServiceBinding
    {
        private int id;
        private int contragentId;
        private int serviceId;
        private bool isDefault;
        private string serviceName;
        private DateTime? serviceDeleteDate;

        public int ID { get { return id; } set { id = value; } }

        public int ContragentID { get { return contragentId; } set { contragentId = value; } }

        public int ServiceID { get { return serviceId; } set { serviceId = value; } }

        /// <summary>
        /// Only stored here; no code in this class ties the flag to other bindings of the same
        /// contragent.
        /// </summary>
        public bool IsDefault { get { return isDefault; } set { isDefault = value; } }

        public string ServiceName { get { return serviceName; } set { serviceName = value; } }

        public DateTime? ServiceDeleteDate { get { return serviceDeleteDate; } set { serviceDeleteDate = value; } }

        /// <summary>
        /// True exactly when a deletion date is present; the date is not compared with the current
        /// time.
        /// </summary>
        public Boolean ServiceIsDel { get { if (!ServiceDeleteDate.HasValue) return false; else return true; } }

        public Contragent Contragent
        {
            get { return Manager.ContragentManager.GetById(this.ContragentID, true); }
        }

        public Service Service
        {
            // A new ServiceManager lookup by ServiceID on every read, independent of ServiceName.
            get { return Manager.ServiceManager.GetById(this.ServiceID, true); }
        }

        public ContragentServiceBinding(int id, int contragentId, int serviceId, bool isDefault, string serviceName, DateTime? serviceDeleteDate)
        {
            this.ID = id;
            this.ContragentID = contragentId;
            this.ServiceID = serviceId;
            this.IsDefault = isDefault;
            this.ServiceName = serviceName;
            this.ServiceDeleteDate = serviceDeleteDate;
        }
    }
}
