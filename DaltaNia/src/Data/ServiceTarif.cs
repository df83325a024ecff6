/*
 * Holds one tariff row for a service: the IDs of its zone and cargo type, a base price plus
 * PriceOneKilo and PriceNextKilo, a delivery time range and a threshold weight. It also carries
 * the service, zone and cargo type names for display. The names are stored as passed and
 * separately from the IDs, so nothing ties them together here. Two read-only properties build
 * display strings from these values, and no price is computed in this class.
 */
namespace DaltaNia.Data
{
    public class ServiceTarif
    {
        /// <summary>
        /// Stored as an int, unlike the double prices, and not checked against any range.
        /// </summary>
        private int _thresoldWeight;

        private int _id;
        private int _zoneId;
        private int _cargoTypeId;
        private double _priceBase;
        private double _priceOneKilo;
        private double _priceNextKilo;

        private int _deliveryTimeMin;
        private int _deliveryTimeMax;

        private string _cargoTypeName;
        private string _serviceZoneName;
        private string _serviceName;

        public int ThresoldWeight { get { return _thresoldWeight; } set { _thresoldWeight = value; } }

        public int ID { get { return _id; } set { _id = value; } }
        public int ZoneID { get { return _zoneId; } set { _zoneId = value; } }
        public int CargoTypeID { get { return _cargoTypeId; } set { _cargoTypeId = value; } }
        public double PriceBase { get { return _priceBase; } set { _priceBase = value; } }
        public double PriceOneKilo
        {
            get
            {
                return _priceOneKilo;
            }

            set
            {
                _priceOneKilo = value;
            }
        }
        public double PriceNextKilo
        {
            get
            {
                return _priceNextKilo;
            }

            set
            {
                _priceNextKilo = value;
            }
        }

        public int DeliveryTimeMin
        {
            get
            {
                return _deliveryTimeMin;
            }

            set
            {
                _deliveryTimeMin = value;
            }
        }

        public int DeliveryTimeMax
        {
            get
            {
                return _deliveryTimeMax;
            }

            set
            {
                _deliveryTimeMax = value;
            }
        }

        public string CargoTypeName { get { return _cargoTypeName; } set { _cargoTypeName = value; } }
        public string ServiceZoneName { get { return _serviceZoneName; } set { _serviceZoneName = value; } }
        public string ServiceName { get { return _serviceName; } set { _serviceName = value; } }


        public string DeliveryTimeStr
        {
            get
            {
                // Joins the two bounds without checking their order: Min 2 and Max 5 give "2 - 5",
                // and Min 5 with Max 2 gives "5 - 2".
                return DeliveryTimeMin.ToString() + " - " + DeliveryTimeMax.ToString();
            }
        }

        public string FullName
        {
            // Concatenation turns null names into empty text, so service "S", a null zone and
            // cargo type "C" give "S /  / C".
            get { return this.ServiceName + " / " + this.ServiceZoneName + " / " + this.CargoTypeName; }
        }

        /// <summary>
        /// Argument order differs from property order: the names come before the delivery times,
        /// and thresoldWeight comes last even though it is assigned first.
        /// </summary>
        public ServiceTarif(int id, int zoneId, int cargoTypeId, double priceBase, double priceOneKilo, double priceNextKilo,
            string cargoTypeName, string serviceZoneName, string serviceName, int deliveryTimeMin, int deliveryTimeMax, int thresoldWeight)
        {
            this.ThresoldWeight = thresoldWeight;
            this.ID = id;
            this.ZoneID = zoneId;
            this.CargoTypeID = cargoTypeId;
            this.PriceBase = priceBase;
            this.PriceOneKilo = priceOneKilo;
            this.PriceNextKilo = priceNextKilo;

            this.CargoTypeName = cargoTypeName;
            this.ServiceZoneName = serviceZoneName;
            this.ServiceName = serviceName;

            this.DeliveryTimeMin = deliveryTimeMin;
            this.DeliveryTimeMax = deliveryTimeMax;

        }

    }
}
