/*
 * Describes one discount a contragent gets for a service, limited to a route between two places
 * and tied to an optional payment type. The discount size, fixed-or-interval mode, bounds, service
 * name and deletion date sit behind properties. The place data and PayTypeID are public fields.
 * Related objects are not held: Contragent, Service, PlaceFromObj and PlaceToObj query their
 * managers by the stored IDs on every read. IsFixedStr and FullName turn the mode and values into
 * Russian display text.
 */
using System;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    //привязка скидки контрагента к услуге и маршруту
    public class ContragentDiscountBinding
    {
        /// <summary>
        /// Nullable public field, set from the last constructor argument; no member of this class
        /// reads it.
        /// </summary>
        public int? PayTypeID;

        private int id;
        private int contragentId;
        private int serviceId;
        private double discount;
        private bool isFixed;
        private double? minValue;
        private double? maxValue;
        private String serviceName;
        private DateTime? serviceDeleteDate;

        /// <summary>
        /// Each place is an ID plus a scope, and PlaceFromObj and PlaceToObj use the scope to pick
        /// which manager resolves the ID. Name and NameFull are stored text copies and are not
        /// refreshed from the looked-up object.
        /// </summary>
        public int PlaceFromID;
        public RegionsBindingScope PlaceFromScope;
        public String PlaceFromName;
        public String PlaceFromNameFull;
        public int PlaceToID;
        public RegionsBindingScope PlaceToScope;
        public String PlaceToName;
        public String PlaceToNameFull;

        public int ID { get { return id; } set { id = value; } }

        public int ContragentID { get { return contragentId; } set { contragentId = value; } }

        public int ServiceID { get { return serviceId; } set { serviceId = value; } }

        public double Discount { get { return discount; } set { discount = value; } }

        public bool IsFixed { get { return isFixed; } set { isFixed = value; } }

        public double? MinValue { get { return minValue; } set { minValue = value; } }

        public double? MaxValue { get { return maxValue; } set { maxValue = value; } }

        public String ServiceName { get { return serviceName; } set { serviceName = value; } }

        public DateTime? ServiceDeleteDate { get { return serviceDeleteDate; } set { serviceDeleteDate = value; } }

        /// <summary>
        /// True exactly when ServiceDeleteDate has a value; the date itself is not compared with
        /// anything.
        /// </summary>
        public Boolean ServiceIsDel { get { if (!ServiceDeleteDate.HasValue) return false; else return true; } }

        public Contragent Contragent
        {
            get { return Manager.ContragentManager.GetById(this.ContragentID, true); }
        }

        /// <summary>
        /// Fetched from ServiceManager by ServiceID on every read, separately from the stored
        /// ServiceName.
        /// </summary>
        public Service Service
        {
            get { return Manager.ServiceManager.GetById(this.ServiceID, true); }
        }

        public String IsFixedStr
        {
            // The label shows the mode: fixed when IsFixed is true, interval otherwise.
            get { if (IsFixed) return "Фиксированная"; else return "Интервальная"; }
        }

        /// <summary>
        /// Mode, service name and discount always appear. For example, IsFixed false, ServiceName
        /// "S", Discount 5, MinValue 10 and MaxValue 20 give "Интервальная / S / 5 / от 10 до 20";
        /// a null bound prints as empty text.
        /// </summary>
        public String FullName { get { String result = this.IsFixedStr + " / " + this.ServiceName + " / " + this.Discount;
        // Fixed bindings leave the bounds out even when MinValue or MaxValue are set.
        if (!this.IsFixed) result = result + " / от " + MinValue.ToString() + " до " + MaxValue;
        return result;  } }

        public Object PlaceFromObj
        {
            get
            {
                Object Res = null;
                // City, Country and Region each map to their own manager. Any other scope value
                // leaves Res null, so callers must handle a null result.
                switch (this.PlaceFromScope)
                {
                    case RegionsBindingScope.City: Res = CityManager.GetById(this.PlaceFromID, true); break;
                    case RegionsBindingScope.Country: Res = CountryManager.GetById(this.PlaceFromID, true); break;
                    case RegionsBindingScope.Region: Res = RegionManager.GetById(this.PlaceFromID, true); break;
                }
                return Res;
            }
        }

        /// <summary>
        /// Same selection as PlaceFromObj, driven by PlaceToScope and PlaceToID. The result is
        /// typed Object, so callers must cast it to the type that matches the scope.
        /// </summary>
        public Object PlaceToObj
        {
            get
            {
                Object Res = null;
                switch (this.PlaceToScope)
                {
                    case RegionsBindingScope.City: Res = CityManager.GetById(this.PlaceToID, true); break;
                    case RegionsBindingScope.Country: Res = CountryManager.GetById(this.PlaceToID, true); break;
                    case RegionsBindingScope.Region: Res = RegionManager.GetById(this.PlaceToID, true); break;
                }
                return Res;
            }
        }

        /// <summary>
        /// Copies every argument unchanged. The assignments don't depend on each other, so
        /// PayTypeID being set first, though it comes last in the list, has no effect.
        /// </summary>
        public ContragentDiscountBinding(int id,
            int contragentId,
            int serviceId,
            double discount,
            bool isFixed,
            double? minValue,
            double? maxValue,
            String serviceName,
            DateTime? serviceDeleteDate,
            int placeFromID,
            RegionsBindingScope placeFromScope, 
            String placeFromName,
            String placeFromNameFull,
            int placeToID,
            RegionsBindingScope placeToScope,
            String placeToName,
            String placeToNameFull,
            int? payTypeId)
        {
            this.PayTypeID = payTypeId;
            this.ID = id;
            this.ContragentID = contragentId;
            this.ServiceID = serviceId;
            this.Discount = discount;
            this.IsFixed = isFixed;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.ServiceName = serviceName;
            this.ServiceDeleteDate = serviceDeleteDate;
            this.PlaceFromID = placeFromID;
            this.PlaceFromScope = placeFromScope;
            this.PlaceFromName = placeFromName;
            this.PlaceFromNameFull = placeFromNameFull;
            this.PlaceToID = placeToID;
            this.PlaceToScope = placeToScope;
            this.PlaceToName = placeToName;
            this.PlaceToNameFull = placeToNameFull;
        }
    }
}
