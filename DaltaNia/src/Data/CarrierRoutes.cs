/*
 * Holds one carrier route: the contragent that runs it, the start and end places, weight-based
 * pricing figures, a delivery time range and the route type. Each place is stored as an ID plus a
 * RegionsBindingScope. The constructor copies every argument through its property into a backing
 * field, and most properties just read and write those fields. DeliveryTimeStr and FullName build
 * display text from the stored values each time they are read. Contragent and RouteType are not
 * stored: they are looked up through ContragentManager and RouteTypeManager by the stored ID on
 * every access, so they show whatever the managers return at that moment.
 */
using System;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    /// <summary>
    /// Данные по нашим маршругам
    /// </summary>
    public class CarrierRoutes
    {
        /// <summary>
        /// Backing fields for the properties below; values are kept exactly as set, by the
        /// constructor or by later callers through the setters.
        /// </summary>
        private int id;
        private int contragentID;
        private String contragentName;
        private int placeFromID;
        /// <summary>
        /// The scope gives the kind of place that placeFromID refers to, so the same number can
        /// mean different places under different scopes and the ID and scope should change
        /// together.
        /// </summary>
        private RegionsBindingScope placeFromScope;
        private String placeFromName;
        private int placeToID;
        private RegionsBindingScope placeToScope;
        private String placeToName;
        /// <summary>
        /// Pricing inputs are kept as given: minWeight is an integer, while step and both prices
        /// are doubles, and this class does no arithmetic with them.
        /// </summary>
        private int minWeight;
        private double minWeightPrice;
        private double step;
        private double stepPrice;
        /// <summary>
        /// DeliveryTimeStr joins the two delivery times as "min - max", so 2 and 5 give "2 - 5";
        /// the order is not checked, so 5 and 2 give "5 - 2".
        /// </summary>
        private int deliveryTimeMin;
        private int deliveryTimeMax;
        /// <summary>
        /// FullName joins routeTypeName, placeFromName and placeToName with " из " and " в ", so X,
        /// A and B give "X из A в B"; a null part prints as empty text.
        /// </summary>
        private String routeTypeName;
        /// <summary>
        /// routeTypeID drives the RouteType lookup, while routeTypeName is a separate stored copy
        /// used for display; nothing in the class keeps the two in step.
        /// </summary>
        private int routeTypeID;


        /// <summary>
        /// Id
        /// </summary>
        public int ID { get { return id; } set { id = value; } }

        /// <summary>
        /// Id Контрагента
        /// </summary>
        public int ContragentID { get { return contragentID; } set { contragentID = value; } }



        /// <summary>
        /// Название Контрагента
        /// </summary>
        public String ContragentName { get { return contragentName; } set { contragentName = value; } }

        /// <summary>
        /// Each read calls ContragentManager.GetById with ContragentID and the flag true. Changing
        /// ContragentID changes what this returns, but ContragentName keeps its stored value.
        /// </summary>
        public Contragent Contragent
        {
            get { return Manager.ContragentManager.GetById(this.ContragentID, true); }
        }

        /// <summary>
        /// ID места отправки
        /// </summary>
        public int PlaceFromID { get { return placeFromID; } set { placeFromID = value; } }

        /// <summary>
        /// Scope места отправки
        /// </summary>
        public RegionsBindingScope PlaceFromScope { get { return placeFromScope; } set { placeFromScope = value; } }

        /// <summary>
        /// Название места отправки
        /// </summary>
        public String PlaceFromName { get { return placeFromName; } set { placeFromName = value; } }

        /// <summary>
        /// ID места назначения
        /// </summary>
        public int PlaceToID { get { return placeToID; } set { placeToID = value; } }
        /// <summary>
        /// Название места назначения
        /// </summary>
        public String PlaceToName { get { return placeToName; } set { placeToName = value; } }

        /// <summary>
        /// Scope места назначения
        /// </summary>
        public RegionsBindingScope PlaceToScope { get { return placeToScope; } set { placeToScope = value; } }


        /// <summary>
        /// Минимальный вес
        /// </summary>
        public int MinWeight { get { return minWeight; } set { minWeight = value; } }

        /// <summary>
        /// Стоимость минимального веса
        /// </summary>
        public double MinWeightPrice { get { return minWeightPrice; } set { minWeightPrice = value; } }

        /// <summary>
        /// Шаг
        /// </summary>
        public double Step { get { return step; } set { step = value; } }

        /// <summary>
        /// Стоимость шага
        /// </summary>
        public double StepPrice { get { return stepPrice; } set { stepPrice = value; } }

        /// <summary>
        /// Минимальное время доставки
        /// </summary>
        public int DeliveryTimeMin { get { return deliveryTimeMin; } set { deliveryTimeMin = value; } }

        /// <summary>
        /// Максимальное время доставки
        /// </summary>
        public int DeliveryTimeMax { get { return deliveryTimeMax; } set { deliveryTimeMax = value; } }

        /// <summary>
        /// Строка с временем доставки
        /// </summary>
        public String DeliveryTimeStr { get { return DeliveryTimeMin.ToString() + " - " + DeliveryTimeMax.ToString(); } }

        /// <summary>
        /// Название типа маршрута
        /// </summary>
        public String RouteTypeName { get { return routeTypeName; } set { routeTypeName = value; } }

        /// <summary>
        /// Id типа маршрута
        /// </summary>
        public int RouteTypeID { get { return routeTypeID; } set { routeTypeID = value; } }

        /// <summary>
        /// Same pattern as Contragent: each read calls RouteTypeManager.GetById with RouteTypeID,
        /// and the result is not kept in the object.
        /// </summary>
        public RouteType RouteType
        {
            get { return Manager.RouteTypeManager.GetById(this.RouteTypeID, true); }
        }

        /// <summary>
        /// Полное название маршрута
        /// </summary>
        public String FullName { get { return RouteTypeName + " из "  + PlaceFromName + " в "  + PlaceToName; } }
       
        /// <summary>
        /// The parameter order is contragent, from place, to place, pricing, delivery times, then
        /// route type name before route type ID, so callers must follow the list and not the order
        /// of the assignments below.
        /// </summary>
        public CarrierRoutes(int id, int contragentId, String contragentName,
          int placeFromId, RegionsBindingScope placeFromScope, String placeFromName,
          int placeToId, RegionsBindingScope placeToScope, String placeToName, int minWeight,
          double minWeightPrice, double step, double stepPrice, int deliveryTimeMin,
          int deliveryTimeMax, String routeTypeName, int routeTypeId)
        {
            this.ID = id;
            this.ContragentID = contragentId;
            this.ContragentName = contragentName;
            this.PlaceFromID = placeFromId;
            this.PlaceFromScope = placeFromScope;
            this.PlaceToID = placeToId;
            this.PlaceToScope = placeToScope;
            this.PlaceFromName = placeFromName;
            this.PlaceToName = placeToName;
            this.MinWeight = minWeight;
            this.MinWeightPrice = minWeightPrice;
            this.Step = step;
            this.StepPrice = stepPrice;
            this.DeliveryTimeMin = deliveryTimeMin;
            this.DeliveryTimeMax = deliveryTimeMax;
            this.RouteTypeID = routeTypeId;
            this.RouteTypeName = routeTypeName;
        }
    }
}
