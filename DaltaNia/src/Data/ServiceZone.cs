/*
 * Groups a named zone under a service by ServiceID and carries its ServiceZoneBinding list. The
 * constructor stores that list as the same reference it receives, so later changes to it show up
 * through ZoneBinding. Nothing here checks that each binding's ZoneID matches this zone's ID.
 */
using System.Collections.Generic;

namespace DaltaNia.Data
{
    public class ServiceZone
    {
        private int _id;
        private int _serviceId;
        private string _name;
        
        private List<ServiceZoneBinding> _zoneBinding;

        public int ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public int ServiceID
        {
            get
            {
                return _serviceId;
            }

            set
            {
                _serviceId = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public List<ServiceZoneBinding> ZoneBinding
        {
            get
            {
                return _zoneBinding;
            }

            set
            {
                _zoneBinding = value;
            }
        }

        public ServiceZone(int id, int serviceId, string name, List<ServiceZoneBinding> zoneBinding)
        {
            this.ID = id;
            this.ServiceID = serviceId;
            this.Name = name;
            // Null is stored if passed, so readers should check before iterating.
            this.ZoneBinding = zoneBinding;
        }

    }
}
