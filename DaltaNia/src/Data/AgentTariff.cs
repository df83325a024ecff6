using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    /// <summary>
    /// Тариф для агента.
    /// </summary>
    public class AgentTariff
    {
        /// <summary>
        /// Id тарифа.
        /// </summary>
        public int ID;

        /// <summary>
        /// Id агента, которому принадлежит тариф.
        /// </summary>
        public int ContragentID;

        /// <summary>
        /// Базовая цена.
        /// </summary>
        public double PriceBase;

        /// <summary>
        /// Цена первого килограмма.
        /// </summary>
        public double PriceOneKilo;

        /// <summary>
        /// Цена следующего килограмма.
        /// </summary>   
        public double PriceNextKilo;

        /// <summary>
        /// Минимально время доставки (в днях).
        /// </summary>
        public int? DeliveryTimeMin;

        /// <summary>
        /// Максимальное время доставки (в днях).
        /// </summary>
        public int? DeliveryTimeMax;

        /// <summary>
        /// Имя тарифа.
        /// </summary>
        public string Name;

        /// <summary>
        /// Имя агента, которому принадлежит тариф.
        /// </summary>
        public string ContragentName;

        /// <summary>
        /// Id населенного пункта, к которому привязан тариф.
        /// </summary>
        public int PlaceID;

        /// <summary>
        /// Тип населенного пункта, к  которому привязан тариф.
        /// </summary>
        public RegionsBindingScope PlaceScope;

        /// <summary>
        /// Имя населенного пункта, к  которому привязан тариф.
        /// </summary>
        public string PlaceName;

        /// <summary>
        /// Привязанные услуги.
        /// </summary>
        public Dictionary<int, string> BindedServices;

        /// <summary>
        /// Строка для поиска по тарифу.
        /// </summary>
        public string SearchString
        {
            get
            {
                return this.Name + " " + this.ContragentName;
            }
        }

        /// <summary>
        /// Привязанные услуги для вывода на лист.
        /// </summary>
        public string BindedServicesDisplay
        {
            get
            {
                string str = string.Empty;
                // Names follow the order of the dictionary's keys, which Dictionary does not
                // guarantee to be insertion or id order. The getter throws if BindedServices is
                // null.
                foreach (int i in BindedServices.Keys)
                    str += BindedServices[i] + ",";

                // This drops the trailing comma. With no services the string stays empty.
                if (str.Length > 0)
                { str = str.Substring(0, str.Length - 1); }

                // Commas become HTML line breaks for list display. A comma inside a service name
                // is also turned into a break, splitting that name across lines.
                str = str.Replace(",", "<br>");
                return str;
            }
        }

        /// <summary>
        /// Id привязанных услуг.
        /// </summary>
        public List<int> BindedServicesIDs
        {
            get
            {
                // This is a new list on each read, so changing it does not change BindedServices.
                return BindedServices.Keys.ToList<int>();
            }
        }

        /// <summary>
        /// Привязанные типы грузов.
        /// </summary>
        public Dictionary<int, string> BindedCargoTypes;

        /// <summary>
        /// Привязанные типы грузы для вывода на лист.
        /// </summary>
        public string BindedCargoTypesDisplay
        {
            get
            {
                string str = string.Empty;
                // This works the same way as BindedServicesDisplay. Order depends on the
                // dictionary, and a null BindedCargoTypes throws.
                foreach (int i in BindedCargoTypes.Keys)
                    str += BindedCargoTypes[i] + ",";
                if (str.Length > 0)
                { str = str.Substring(0, str.Length - 1); }
                // As with services, commas inside a cargo type name also become "<br>".
                str = str.Replace(",", "<br>");
                return str;
            }
        }

        /// <summary>
        /// Id привязанных типов грузов.
        /// </summary>
        public List<int> BindedCargoTypesIDs
        {
            get
            {
                // This copies the keys, so edits to the returned list do not reach
                // BindedCargoTypes.
                return BindedCargoTypes.Keys.ToList<int>();
            }
        }

        /// <summary>
        /// Для перевозки заявок или накладных?
        /// </summary>
        public bool IsDelivery;

        /// <summary>
        /// Для перевозки заявок или накладных для вывода на лист
        /// </summary>
        public string IsDeliveryDisplay
        {
            get
            {
                // True means the tariff is for bills (накладные), and false means it is for
                // requests (заявки).
                return IsDelivery ? "Тариф на накладные" : "Тариф на заявки";
            }
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="id">Id тарифа.</param>
        /// <param name="contragentId">Id контрагента.</param>
        /// <param name="priceBase">Базовая цена.</param>
        /// <param name="priceOneKilo">Цена первого килограмма.</param>
        /// <param name="priceNextKilo">Цена следующего килограмма.</param>
        /// <param name="deliveryTimeMin">Минимальное время доставки (в днях).</param>
        /// <param name="deliveryTimeMax">Максимальное время доставки (в днях).</param>
        /// <param name="name">Имя тарифа.</param>
        /// <param name="contragentName">Имя контрагента.</param>
        /// <param name="bindedServices">Привязанные услуги.</param>
        /// <param name="bindedCargoTypes">Привязанные типы грузов.</param>
        /// <param name="placeId">Id населенного пункта привязки.</param>
        /// <param name="placeScope">Тип населенного пункта привязки.</param>
        /// <param name="placeName">Имя населенного пункта привязки.</param>
        /// <param name="isDelivery">Тариф для перевозки заявок или накладных.</param>
        public AgentTariff(int id, int contragentId, double priceBase, double priceOneKilo, double priceNextKilo,
            int? deliveryTimeMin, int? deliveryTimeMax, string name, string contragentName,
            Dictionary<int, string> bindedServices, Dictionary<int, string> bindedCargoTypes,
            int placeId, RegionsBindingScope placeScope, string placeName, bool isDelivery)
        {

            // The dictionaries are stored by reference, not copied. Changes the caller makes later
            // show up in the tariff, and null makes the display and id properties throw.
            this.BindedCargoTypes = bindedCargoTypes;
            this.BindedServices = bindedServices;

            this.Name = name;
            this.ContragentName = contragentName;
            this.ID = id;
            this.ContragentID = contragentId;
            // Prices and delivery times are stored unchecked. Nothing here enforces that
            // DeliveryTimeMin is at most DeliveryTimeMax, or that prices are non-negative.
            this.PriceBase = priceBase;
            this.PriceOneKilo = priceOneKilo;
            this.PriceNextKilo = priceNextKilo;
            this.DeliveryTimeMin = deliveryTimeMin;
            this.DeliveryTimeMax = deliveryTimeMax;
            this.PlaceID = placeId;
            this.PlaceScope = placeScope;
            this.PlaceName = placeName;
            this.IsDelivery = isDelivery;
        }
    }

    /// <summary>
    /// Привязка агентского тарифа к типу груза.
    /// </summary>
    public class AgentTariffCargoTypeBinding
    {
        /// <summary>
        /// Id привязки.
        /// </summary>
        public int ID;

        /// <summary>
        /// Id агентского тарифа.
        /// </summary>
        public int TariffID;

        /// <summary>
        /// Id типа груза.
        /// </summary>
        public int CargoTypeID;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="id">Id привязи.</param>
        /// <param name="tariffID">Id агентского тарифа.</param>
        /// <param name="cargoTypeID">Id типа груза.</param>
        public AgentTariffCargoTypeBinding(int id, int tariffID, int cargoTypeID)
        {
            // This is a link row between a tariff and a cargo type. Nothing here prevents a
            // duplicate pair with another ID.
            this.ID = id;
            this.TariffID = tariffID;
            this.CargoTypeID = cargoTypeID;
        }
    }

    /// <summary>
    /// Привязка агентского тарифа к услуге.
    /// </summary>
    public class AgentTariffServiceBinding
    {
        /// <summary>
        /// Id привязки.
        /// </summary>
        public int ID;

        /// <summary>
        /// Id агентского тарифа.
        /// </summary>
        public int TariffID;

        /// <summary>
        /// Id услуги.
        /// </summary>
        public int ServiceID;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="id">Id привязи.</param>
        /// <param name="tariffID">Id агентского тарифа.</param>
        /// <param name="serviceID">Id услуги.</param>
        public AgentTariffServiceBinding(int id, int tariffID, int serviceID)
        {
            // This is a link row between a tariff and a service. A duplicate TariffID and
            // ServiceID pair is not rejected here.
            this.ID = id;
            this.TariffID = tariffID;
            this.ServiceID = serviceID;
        }
    }
}
