/*
 * Stores a delivery time range for a service and cargo type between two places. Each place is an
 * id plus a RegionsBindingScope that selects city, region or country. Names are kept as plain
 * fields for display, while ObjectFrom and ObjectTo fetch the place itself from the matching
 * manager on each read. Name joins the stored values into one line.
 */
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    public class ServiceDeliveryTimes
    {
        public int ID;
        public int ServiceID;
        public string ServiceName;
        
        public int CargoTypeID;
        public string CargoTypeName;

        public int ObjectFromID;
        public RegionsBindingScope FromScope;
        public string FromName;
        public object ObjectFrom
        {
            get
            {
                object response = null;
                // Picks the manager by FromScope; for example, Region with ObjectFromID 5 calls
                // RegionManager.GetById(5, true). Any scope not listed returns null. The result is
                // typed object, so a caller must cast it according to FromScope.
                switch (this.FromScope)
                {
                    case RegionsBindingScope.City:
                        response = Manager.CityManager.GetById(this.ObjectFromID,true);
                        break;
                    case RegionsBindingScope.Region:
                        response = Manager.RegionManager.GetById(this.ObjectFromID, true);
                        break;
                    case RegionsBindingScope.Country:
                        response = Manager.CountryManager.GetById(this.ObjectFromID, true);
                        break;
                }
                return response;
            }
        }

        public int ObjectToID;
        public RegionsBindingScope ToScope;
        public string ToName;
        public object ObjectTo
        {
            get
            {
                object response = null;
                // Same selection as ObjectFrom, using ToScope and ObjectToID.
                switch (this.ToScope)
                {
                    case RegionsBindingScope.City:
                        response = Manager.CityManager.GetById(this.ObjectToID, true);
                        break;
                    case RegionsBindingScope.Region:
                        response = Manager.RegionManager.GetById(this.ObjectToID, true);
                        break;
                    case RegionsBindingScope.Country:
                        response = Manager.CountryManager.GetById(this.ObjectToID, true);
                        break;
                }
                return response;
            }
        }

        /// <summary>
        /// The minimum and maximum are stored as given; this class does not check that the minimum
        /// is at most the maximum.
        /// </summary>
        public int DeliveryTimeMin;
        public int DeliveryTimeMax;
        public string Name
        {
            get
            {
                // Example: FromName "A", ToName "B", ServiceName "S", CargoTypeName "C", min 1 and
                // max 3 give "Из A в B / S / C / 1 - 3".
                return "Из " + this.FromName + " в " + this.ToName + " / " + this.ServiceName + " / " + this.CargoTypeName + " / " + this.DeliveryTimeMin + " - " + DeliveryTimeMax;
            }
        }
        public ServiceDeliveryTimes(
            int id,
            int serviceId,
            string serviceName,
            int cargoTypeID,
            string cargoTypeName,
            int objectFromID,
            RegionsBindingScope fromScope,
            string fromName,
            int objectToID,
            RegionsBindingScope toScope,
            string toName,
            int deliveryTimeMin,
            int deliveryTimeMax)
        {
            this.ID = id;
            this.ServiceID = serviceId;
            this.ServiceName = serviceName;
            this.CargoTypeID = cargoTypeID;
            this.CargoTypeName = cargoTypeName;
            this.ObjectFromID = objectFromID;
            this.FromScope = fromScope;
            this.FromName = fromName;
            this.ObjectToID = objectToID;
            this.ToScope = toScope;
            this.ToName = toName;
            this.DeliveryTimeMin = deliveryTimeMin;
            this.DeliveryTimeMax = deliveryTimeMax;

        }
    }
}
