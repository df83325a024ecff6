/*
 * Links a zone, by ZoneID, to another object by ObjectID, with a RegionsBindingScope value kept
 * alongside them. The zone and service names are carried for display. All members are plain get
 * and set pairs filled once by the constructor with no validation, so a binding whose ZoneID and
 * ZoneName disagree is stored as given.
 */
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    public class ServiceZoneBinding
    {
        private int _id;
        private int _zoneID;
        private int _objectID;
        private RegionsBindingScope _scope;
        private string _zoneName;
        private string _serviceName;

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

        public int ZoneID
        {
            get
            {
                return _zoneID;
            }

            set
            {
                _zoneID = value;
            }
        }

        public int ObjectID
        {
            get
            {
                return _objectID;
            }

            set
            {
                _objectID = value;
            }
        }

        public RegionsBindingScope Scope
        {
            get
            {
                return _scope;
            }

            set
            {
                _scope = value;
            }
        }

        public string ZoneName
        {
            get
            {
                return _zoneName;
            }

            set
            {
                _zoneName = value;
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

        /// <summary>
        /// Scope is passed between the IDs and the names. The two trailing strings are display
        /// values and are not looked up from the IDs here, so callers must supply names that match.
        /// </summary>
        public ServiceZoneBinding(int id, int zoneID, int objectID, RegionsBindingScope scope, string zoneName, string serviceName)
        {
            this.ID = id;
            this.ZoneID = zoneID;
            this.ObjectID = objectID;
            this.Scope = scope;

            this.ZoneName = zoneName;
            this.ServiceName = serviceName;
        }



    }
}
