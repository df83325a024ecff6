/*
 * Records one rule of a service's zone matrix: a pair of zones, from and to, maps to a result
 * zone. Each rule keeps the service ID and the three zone IDs, plus four name strings for display.
 * The constructor fills the names, and nothing here derives them from the IDs. FullName joins the
 * names into one line that reads like an equation.
 */
namespace DaltaNia.Data
{
    public class ServiceZoneMatrix
    {
        private int _id;
        private int _serviceId;

        private int _zoneFromID;
        private int _zoneToID;
        /// <summary>
        /// The zone that the from and to pair maps to. Nothing here requires it to differ from
        /// either input, or prevents two rules with the same pair.
        /// </summary>
        private int _zoneResultID;

        private string _serviceName;
        private string _zoneFromName;
        private string _zoneToName;
        private string _zoneResultName;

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

        public int ZoneFromID
        {
            get
            {
                return _zoneFromID;
            }

            set
            {
                _zoneFromID = value;
            }
        }

        public int ZoneToID
        {
            get
            {
                return _zoneToID;
            }

            set
            {
                _zoneToID = value;
            }
        }

        public int ZoneResultID
        {
            get
            {
                return _zoneResultID;
            }

            set
            {
                _zoneResultID = value;
            }
        }

        public string ServiceName
        {
            get
            {
                return _serviceName;
            }

            set
            {
                _serviceName = value;
            }
        }

        public string ZoneFromName
        {
            get
            {
                return _zoneFromName;
            }

            set
            {
                _zoneFromName = value;
            }
        }

        public string ZoneToName
        {
            get
            {
                return _zoneToName;
            }

            set
            {
                _zoneToName = value;
            }
        }

        public string ZoneResultName
        {
            get
            {
                return _zoneResultName;
            }

            set
            {
                _zoneResultName = value;
            }
        }

        public string FullName
        {
            // Example: service "S" with zones "A", "B" and "C" gives "S / A+B=C". There are no
            // spaces around + and =, and null names become empty text.
            get { return this.ServiceName + " / " + this.ZoneFromName + "+" + this.ZoneToName + "=" + this.ZoneResultName; }
        }

        /// <summary>
        /// The four IDs come first, and the four names follow in the same order: serviceName, from,
        /// to, result. A swapped pair of same-typed arguments still compiles, so callers must keep
        /// the order.
        /// </summary>
        public ServiceZoneMatrix(int id, int serviceId, int zoneFromID, int zoneToID, int zoneResultID,
            string serviceName, string zoneFromName, string zoneToName, string zoneResultName)
        {
            this.ID = id;
            this.ServiceID = serviceId;
            this.ZoneFromID = zoneFromID;
            this.ZoneToID = zoneToID;
            this.ZoneResultID = zoneResultID;

            this.ServiceName = serviceName;
            this.ZoneFromName = zoneFromName;
            this.ZoneToName = zoneToName;
            this.ZoneResultName = zoneResultName;
        }

    }
}
