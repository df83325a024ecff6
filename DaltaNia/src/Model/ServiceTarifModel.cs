/*
 * Prices a shipment between two places for a service and cargo type, and reads or changes tariff
 * records through static methods that pass straight to ServiceTarifManager. ComputeTarif follows a
 * service's TariffContainsServiceID to the service whose tariffs apply and takes the larger of
 * actual and volumetric weight. It then walks origin and destination scopes to find the zones, the
 * zone-matrix entry and the weight-threshold tariff. From that tariff it builds the base price,
 * subtracts the client's place-bound discounts, and adds the fee from GetInsurancePercent and the
 * extra-service prices. Each step is appended as HTML fragments to the caller's StringBuilder,
 * while delivery times and extra-service prices come back through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DaltaNia.Data;
using DaltaNia.Manager;
using PostSharp.Aspects;

namespace DaltaNia.Model
{
    /// <summary>
    /// Holds no fields of its own; the data-access methods delegate to ServiceTarifManager, and
    /// only ComputeTarif and GetInsurancePercent contain logic of their own.
    /// </summary>
    public class ServiceTarifModel
    {
        /// <summary>
        /// Creates a tariff row for a cargo type, zone and weight threshold, passing the acting
        /// user id along. ComputeTarif later finds a single row by exactly these three keys, so the
        /// threshold is what tells tariffs of one zone and cargo type apart.
        /// </summary>
        [Logger]
        public static void Add(int cargoTypeId, int zoneId, double priceBase, double priceOneKilo, double priceNextKilo, int deliveryTimeMin, int deliveryTimeMax, int thresoldWeight, int userId)
        {
            ServiceTarifManager.Add(cargoTypeId, zoneId, priceBase, priceOneKilo, priceNextKilo, deliveryTimeMin, deliveryTimeMax, thresoldWeight, userId);
        }

        /// <summary>
        /// Changes prices, delivery times and threshold of an existing tariff found by id. Cargo
        /// type and zone are not among the arguments, so this method cannot move a tariff to
        /// another zone or cargo type.
        /// </summary>
        [Logger]
        public static void Upd(int id, double priceBase, double priceOneKilo, double priceNextKilo, int deliveryTimeMin, int deliveryTimeMax, int thresoldWeight, int userId)
        {
            ServiceTarifManager.Upd(id, priceBase, priceOneKilo, priceNextKilo, deliveryTimeMin, deliveryTimeMax, thresoldWeight, userId);
        }

        /// <summary>
        /// Removes a tariff by id, with the acting user id passed to the manager as for Add and
        /// Upd.
        /// </summary>
        [Logger]
        public static void Del(int id, int userId)
        {
            ServiceTarifManager.Del(id, userId);
        }

        /// <summary>
        /// The read methods below carry no Logger attribute, unlike the three write methods above.
        /// </summary>
        public static List<ServiceTarif> GetAll()
        {
            return ServiceTarifManager.GetAll();
        }

        public static ServiceTarif GetByID(int id)
        {
            return ServiceTarifManager.GetByID(id);
        }

        public static List<ServiceTarif> GetByCargoTypeID(int cargoTypeID)
        {
            return ServiceTarifManager.GetByCargoTypeID(cargoTypeID);
        }

        public static List<ServiceTarif> GetByServiceID(int serviceID)
        {
            return ServiceTarifManager.GetByServiceID(serviceID);
        }

        public static List<ServiceTarif> GetByZoneID(int zoneID)
        {
            return ServiceTarifManager.GetByZoneID(zoneID);
        }

        public static List<ServiceTarif> GetByServiceIDAndCargoTypeID(int serviceID, int cargoTypeID)
        {
            return ServiceTarifManager.GetByServiceIDAndCargoTypeID(serviceID, cargoTypeID);
        }

        public static List<ServiceTarif> GetByZoneIDAndCargoTypeID(int zoneID, int cargoTypeID)
        {
            return ServiceTarifManager.GetByZoneIDAndCargoTypeID(zoneID, cargoTypeID);
        }

        /// <summary>
        /// Returns one tariff rather than a list; ComputeTarif calls it once it has chosen a
        /// threshold from the zone-and-cargo-type list.
        /// </summary>
        public static ServiceTarif GetByZoneIDAndCargoTypeIDAndThresoldWeight(int zoneID, int cargoTypeID, int thresoldWeight)
        {
            return ServiceTarifManager.GetByZoneIDAndCargoTypeIDAndThresoldWeight(zoneID, cargoTypeID, thresoldWeight);
        }

        /// <summary>
        /// Returns the final charge: tariff price after discounts, plus the insurance fee, plus
        /// extra services. initialPrice receives the undiscounted tariff price, and
        /// exServicesPrices maps each priced extra service to its cost. report and exServices are
        /// dereferenced, so neither may be null. Throws when no tariff matches, or when a
        /// weight-based cargo type ends up with a computed weight of 0.
        /// </summary>
        public static double ComputeTarif(int? clientId, int fromId, RegionsBindingScope fromScope, int toId, RegionsBindingScope toScope, int serviceId, int cargoTypeId, double? weight, out double initialPrice, out int deliveryTimeMin, out int deliveryTimeMax, double declaredValue, double? width, double? height, double? length, StringBuilder report, List<ExServiceArticul> exServices, int? numberOfSeats, double? codSumm, int payTypeId, out Dictionary<ExServiceArticul, double> exServicesPrices)
        {
            // Out parameters must be assigned before the method returns; the redirect branch below
            // replaces this dictionary through its own out argument.
            exServicesPrices = new Dictionary<ExServiceArticul, double>();
            // The loaded service also supplies the COD percent, the pallet, sort and pack prices
            // and the flat extra-service prices used at the end.
            Service service = ServiceModel.GetById(serviceId, true);
            // A non-null TariffContainsServiceID restarts the calculation with that service id and
            // every other argument unchanged. Zones, discounts, insurance and extra services then
            // all come from the referenced service, and the chain is followed until a service has
            // no such reference.
            if (service.TariffContainsServiceID != null)
            {
                return ComputeTarif(clientId, fromId, fromScope, toId, toScope, service.TariffContainsServiceID.Value, cargoTypeId, weight, out initialPrice, out deliveryTimeMin, out deliveryTimeMax, declaredValue, width, height, length, report, exServices, numberOfSeats, codSumm, payTypeId, out exServicesPrices);
            }
            else
            {
                /// Вычисляем коэффициент объемного веса
                Constants volumeWeightDenominatorConst = ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator);
                // VWC is the volumetric weight and stays 0 unless all three dimensions are given.
                // For example, 40 x 30 x 50 = 60000, and with a stored denominator of 5000 that
                // gives 12.
                double VWC = 0;
                if (width != null && height != null && length != null)
                {
                    VWC = width.Value * height.Value * length.Value / Convert.ToDouble(volumeWeightDenominatorConst.Value);
                }
                // A missing weight counts as 0, so dimensions alone can still drive the price.
                double realWeight = 0;
                if (weight != null)
                {
                    realWeight = weight.Value;
                }
                // The charged weight is the greater of actual and volumetric weight: actual 8 with
                // volumetric 12 gives 12, and actual 15 gives 15.
                if (VWC > realWeight)
                {
                    realWeight = VWC;
                }
                // These stay 0 when no delivery-time row is found for the service or for the
                // default service.
                deliveryTimeMin = deliveryTimeMax = 0;
                initialPrice = 0;
                /// Перебираем все возможные области - начиная от наибольшего соответствия
                int fScope = 0;
                // Ranks the origin scope as 1 for city, 2 for region and 3 for country. Any other
                // value leaves 0, which lets every loop scope pass the comparison below.
                switch (fromScope)
                {
                    case RegionsBindingScope.City:
                        fScope = 1;
                        break;

                    case RegionsBindingScope.Region:
                        fScope = 2;
                        break;

                    case RegionsBindingScope.Country:
                        fScope = 3;
                        break;
                }

                int tScope = 0;
                switch (toScope)
                {
                    case RegionsBindingScope.City:
                        tScope = 1;
                        break;

                    case RegionsBindingScope.Region:
                        tScope = 2;
                        break;

                    case RegionsBindingScope.Country:
                        tScope = 3;
                        break;
                }

                // Stays null until a scope pair yields a zone, a matrix entry and a tariff; the
                // null check after the loops then decides between pricing and throwing.
                ServiceTarif tariff = null;
                // Enum.GetValues returns the members sorted by underlying value, so the order in
                // which origin scopes are tried, and therefore which match wins, follows the
                // numbering of RegionsBindingScope.
                foreach (RegionsBindingScope loopScopeFrom in Enum.GetValues(typeof(RegionsBindingScope)))
                {
                    int loopScope = 0;
                    switch (loopScopeFrom)
                    {
                        case RegionsBindingScope.City:
                            loopScope = 1;
                            break;

                        case RegionsBindingScope.Region:
                            loopScope = 2;
                            break;

                        case RegionsBindingScope.Country:
                            loopScope = 3;
                            break;
                    }

                    // Scopes narrower than the given origin are skipped, because a region cannot
                    // be resolved down to a city. For an origin given as a region (rank 2), only
                    // the region and country scopes pass.
                    if (loopScope >= fScope)
                    {
                        // Resolves the origin to the place id at the loop's scope. A city maps to
                        // itself, its region or its region's country, and a region to itself or
                        // its country. A country id is used as is, and any other combination
                        // leaves 0.
                        int objectFromId = 0;
                        switch (fromScope)
                        {
                            case RegionsBindingScope.City:
                                City fromCity = CityManager.GetById(fromId, true);
                                switch (loopScope)
                                {
                                    case 1:
                                        objectFromId = fromCity.ID;
                                        break;

                                    case 2:
                                        objectFromId = fromCity.RegionID;
                                        break;

                                    case 3:
                                        objectFromId = fromCity.Region.CountryID;
                                        break;
                                }
                                break;

                            case RegionsBindingScope.Region:
                                Region fromRegion = RegionManager.GetById(fromId, true);
                                switch (loopScope)
                                {
                                    case 2:
                                        objectFromId = fromRegion.ID;
                                        break;

                                    case 3:
                                        objectFromId = fromRegion.CountryID;
                                        break;
                                }
                                break;

                            case RegionsBindingScope.Country:
                                objectFromId = fromId;
                                break;
                        }

                        // Every destination scope is tried for the current origin scope before the
                        // next origin scope is taken, so a match at a narrow origin is preferred
                        // over any wider origin.
                        foreach (RegionsBindingScope loopScopeTo in Enum.GetValues(typeof(RegionsBindingScope)))
                        {
                            int loopScope2 = 0;
                            switch (loopScopeTo)
                            {
                                case RegionsBindingScope.City:
                                    loopScope2 = 1;
                                    break;

                                case RegionsBindingScope.Region:
                                    loopScope2 = 2;
                                    break;

                                case RegionsBindingScope.Country:
                                    loopScope2 = 3;
                                    break;
                            }

                            // Same narrowing rule as for the origin: a destination given as a
                            // region never tries the city scope.
                            if (loopScope2 >= tScope)
                            {
                                // Resolves the destination exactly as the origin was resolved
                                // above, using the destination's own scope.
                                int objectToId = 0;
                                switch (toScope)
                                {
                                    case RegionsBindingScope.City:
                                        City toCity = CityManager.GetById(toId, true);
                                        switch (loopScope2)
                                        {
                                            case 1:
                                                objectToId = toCity.ID;
                                                break;

                                            case 2:
                                                objectToId = toCity.RegionID;
                                                break;

                                            case 3:
                                                objectToId = toCity.Region.CountryID;
                                                break;
                                        }
                                        break;

                                    case RegionsBindingScope.Region:
                                        Region toRegion = RegionManager.GetById(toId, true);
                                        switch (loopScope2)
                                        {
                                            case 2:
                                                objectToId = toRegion.ID;
                                                break;

                                            case 3:
                                                objectToId = toRegion.CountryID;
                                                break;
                                        }
                                        break;

                                    case RegionsBindingScope.Country:
                                        objectToId = toId;
                                        break;
                                }

                                // Both resolved places must belong to a zone of this service. A
                                // missing zone, or a missing matrix entry for the pair, moves on
                                // to the next destination scope.
                                ServiceZone fromZone = ServiceZoneManager.GetByServiceAndObject(serviceId, objectFromId, loopScopeFrom);
                                ServiceZone toZone = ServiceZoneManager.GetByServiceAndObject(serviceId, objectToId, loopScopeTo);
                                if (fromZone != null && toZone != null)
                                {
                                    // The matrix maps the pair of origin and destination zones to
                                    // a result zone, and the tariffs are looked up by that zone.
                                    ServiceZoneMatrix zone = ServiceZoneMatrixManager.GetByZoneFromAndZoneTo(fromZone.ID, toZone.ID);
                                    if (zone != null)
                                    {
                                        /// Область определена, выбираем тариф с порогом максимально близким к заданному весу
                                        List<ServiceTarif> tariffsTarif = ServiceTarifManager.GetByZoneIDAndCargoTypeID(zone.ZoneResultID, cargoTypeId);
                                        // Picks the highest threshold not above the charged
                                        // weight; the cast to int? makes Max return null on an
                                        // empty sequence instead of throwing. Thresholds 0, 5 and
                                        // 10 with weight 7.2 give 5, while a zone with only
                                        // threshold 10 gives null and this scope pair is passed
                                        // over.
                                        int? thresoldWeight = (from p in tariffsTarif
                                                              where p.ThresoldWeight <= realWeight
                                                              select (int?)p.ThresoldWeight).Max();
                                        ServiceTarif tarif = thresoldWeight == null ? null : GetByZoneIDAndCargoTypeIDAndThresoldWeight(zone.ZoneResultID, cargoTypeId, thresoldWeight.Value);
                                        if (tarif != null)
                                        {
                                            tariff = tarif;
                                            // This break leaves only the destination loop; the
                                            // check below then stops the origin loop.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (tariff != null)
                        {
                            break;
                        }
                    }
                }
                if (tariff != null)
                {
                    /// Вычисляем срок доставки
                    ServiceDeliveryTimes dTimes = ServiceDeliveryTimesModel.SearchByFromAndTo(serviceId, cargoTypeId, fromId, fromScope, toId, toScope);
                    if (dTimes != null)
                    {
                        deliveryTimeMin = dTimes.DeliveryTimeMin;
                        deliveryTimeMax = dTimes.DeliveryTimeMax;
                    }
                    else
                    {
                        // Ищем в таблице по умолчанию
                        Constants defaultDeliveryTimesServiceIDConst = ConstantsModel.GetByArticul(ConstantsArticul.DefaultDeliveryTimesServiceID);
                        // Falls back to the delivery times of the service named by a stored
                        // constant; if that search also finds nothing, both times stay 0.
                        int defaultDeliveryTimesServiceID = Convert.ToInt32(defaultDeliveryTimesServiceIDConst.Value);
                        ServiceDeliveryTimes defaultDTimes = ServiceDeliveryTimesModel.SearchByFromAndTo(defaultDeliveryTimesServiceID, cargoTypeId, fromId, fromScope, toId, toScope);
                        if (defaultDTimes != null)
                        {
                            deliveryTimeMin = defaultDTimes.DeliveryTimeMin;
                            deliveryTimeMax = defaultDTimes.DeliveryTimeMax;
                        }
                    }

                    // Report lines are HTML fragments appended to the caller's builder, so earlier
                    // content there is kept and this text follows it.
                    report.AppendLine(@"<b>Найден тариф:</b>" + tariff.FullName);
                    CargoType cargoType = CargoTypeManager.GetById(cargoTypeId, true);
                    report.AppendLine(@"<b>Вид услуги:</b> " + cargoType.Name);

                    /// Вычисляем цену
                    if (cargoType.HaveWeight)
                    {
                        // realWeight becomes the excess over the chosen threshold, while oldWeight
                        // keeps the full charged weight for the zero and one-kilogram tests. The
                        // [ВЕС] report line below therefore shows the excess.
                        double oldWeight = realWeight;
                        realWeight = realWeight - tariff.ThresoldWeight;
                        // A weight-based cargo type with neither a weight nor all three dimensions
                        // arrives here with 0 and throws.
                        if (oldWeight != 0)
                        {
                            if (oldWeight > 1)
                            {
                                // The excess weight minus one is rounded up to whole kilograms.
                                // For example, a weight of 12.3 at threshold 10 gives an excess of
                                // 2.3, so the price is base + first kg + ceil(1.3)=2 x next kg. If
                                // the excess is 1 or less, the per-kilogram term is 0.
                                initialPrice = tariff.PriceBase + tariff.PriceOneKilo + (Math.Max(0, Math.Ceiling(realWeight - 1)) * tariff.PriceNextKilo);
                                report.AppendLine("<b>Вес больше 1 кг.</b> Формула расчета: [Б]+[1КГ]+[ВЕС - 1]*[СледКГ]. Где [Б] - базовая ставка, [1KГ] - цена первого киллограмма, [СледКГ] - цена за каждый следующий кг.");
                                report.AppendLine(@"[Б] = " + tariff.PriceBase.ToString() + @" руб.");
                                report.AppendLine(@"[1KГ] = " + tariff.PriceOneKilo.ToString() + @" руб.");
                                report.AppendLine(@"[СледКГ] = " + tariff.PriceNextKilo.ToString() + @" руб.");
                                report.AppendLine(@"[ВЕС] = " + realWeight.ToString() + @" кг.");
                                report.AppendLine(@"[ПОРОГ] = " + tariff.ThresoldWeight.ToString() + @" кг.");
                            }
                            else
                            {
                                // A full weight of 1 or less, but not 0, costs base plus the first
                                // kilogram whatever the threshold; 0.4 is priced the same as 1.
                                initialPrice = tariff.PriceBase + tariff.PriceOneKilo;
                                report.AppendLine("<b>Вес меньше 1 кг.</b> Формула расчета: [Б]+[1КГ]. Где [Б] - базовая ставка, [1KГ] - цена первого киллограмма.");
                                report.AppendLine(@"[Б] = " + tariff.PriceBase.ToString() + @" руб.");
                                report.AppendLine(@"[1KГ] = " + tariff.PriceOneKilo.ToString() + @" руб.");
                            }
                        }
                        else
                        {
                            throw new Exception("Вес не может быть равено 0 для вида груза " + cargoType.Name);
                        }
                    }
                    else
                    {
                        // A cargo type that ignores weight is charged the base rate alone, and a
                        // zero weight is accepted.
                        initialPrice = tariff.PriceBase;
                        report.AppendLine("<b>Данный вид груза не учитывает вес.</b> Формула расчета берет только [Б]. Где [Б] - базовая ставка");
                        report.AppendLine(@"[Б] = " + tariff.PriceBase.ToString() + @" руб.");
                    }

                    /// Проводим поиск и расчет скидок
                    double resultCharge = initialPrice;
                    if (clientId != null)
                    {
                        // No bindings for this client and service means no discount is looked for.
                        List<ContragentDiscountBinding> bindings = ContragentDiscountBindingManager.GetByServiceId(clientId.Value, serviceId);
                        if (bindings.Count > 0)
                        {
                            report.AppendLine("<b>Проверим наличие скидок:</b>");
                            // Stays null when no binding matches any scope pair, and then
                            // resultCharge keeps initialPrice with no discount summary in the
                            // report.
                            List<ContragentDiscountBinding> discounts = null;
                            // Repeats the scope walk of the tariff search but matches in memory:
                            // the first origin and destination pair whose ids and scopes equal a
                            // binding's PlaceFrom and PlaceTo wins, and all bindings of that pair
                            // are kept.
                            foreach (RegionsBindingScope loopScopeFrom in Enum.GetValues(typeof(RegionsBindingScope)))
                            {
                                int loopScope = 0;
                                switch (loopScopeFrom)
                                {
                                    case RegionsBindingScope.City:
                                        loopScope = 1;
                                        break;

                                    case RegionsBindingScope.Region:
                                        loopScope = 2;
                                        break;

                                    case RegionsBindingScope.Country:
                                        loopScope = 3;
                                        break;
                                }

                                if (loopScope >= fScope)
                                {
                                    int objectFromId = 0;
                                    switch (fromScope)
                                    {
                                        case RegionsBindingScope.City:
                                            City fromCity = CityManager.GetById(fromId, true);
                                            switch (loopScope)
                                            {
                                                case 1:
                                                    objectFromId = fromCity.ID;
                                                    break;

                                                case 2:
                                                    objectFromId = fromCity.RegionID;
                                                    break;

                                                case 3:
                                                    objectFromId = fromCity.Region.CountryID;
                                                    break;
                                            }
                                            break;

                                        case RegionsBindingScope.Region:
                                            Region fromRegion = RegionManager.GetById(fromId, true);
                                            switch (loopScope)
                                            {
                                                case 2:
                                                    objectFromId = fromRegion.ID;
                                                    break;

                                                case 3:
                                                    objectFromId = fromRegion.CountryID;
                                                    break;
                                            }
                                            break;

                                        case RegionsBindingScope.Country:
                                            objectFromId = fromId;
                                            break;
                                    }

                                    foreach (RegionsBindingScope loopScopeTo in Enum.GetValues(typeof(RegionsBindingScope)))
                                    {
                                        int loopScope2 = 0;
                                        switch (loopScopeTo)
                                        {
                                            case RegionsBindingScope.City:
                                                loopScope2 = 1;
                                                break;

                                            case RegionsBindingScope.Region:
                                                loopScope2 = 2;
                                                break;

                                            case RegionsBindingScope.Country:
                                                loopScope2 = 3;
                                                break;
                                        }

                                        if (loopScope2 >= tScope)
                                        {
                                            int objectToId = 0;
                                            switch (toScope)
                                            {
                                                case RegionsBindingScope.City:
                                                    City toCity = CityManager.GetById(toId, true);
                                                    switch (loopScope2)
                                                    {
                                                        case 1:
                                                            objectToId = toCity.ID;
                                                            break;

                                                        case 2:
                                                            objectToId = toCity.RegionID;
                                                            break;

                                                        case 3:
                                                            objectToId = toCity.Region.CountryID;
                                                            break;
                                                    }
                                                    break;

                                                case RegionsBindingScope.Region:
                                                    Region toRegion = RegionManager.GetById(toId, true);
                                                    switch (loopScope2)
                                                    {
                                                        case 2:
                                                            objectToId = toRegion.ID;
                                                            break;

                                                        case 3:
                                                            objectToId = toRegion.CountryID;
                                                            break;
                                                    }
                                                    break;

                                                case RegionsBindingScope.Country:
                                                    objectToId = toId;
                                                    break;
                                            }

                                            List<ContragentDiscountBinding> res = bindings.Where(p =>
                                                p.PlaceFromID == objectFromId &&
                                                p.PlaceFromScope == loopScopeFrom &&
                                                p.PlaceToID == objectToId &&
                                                p.PlaceToScope == loopScopeTo
                                            ).ToList();
                                            if (res.Count > 0)
                                            {
                                                discounts = res;
                                                // This break leaves only the destination loop; the
                                                // check after it stops the origin loop.
                                                break;
                                            }
                                        }
                                    }
                                    if (discounts != null && discounts.Count > 0)
                                        break;
                                }
                            }
                            if (discounts != null && discounts.Count > 0)
                            {
                                double maxFixedDiscountPercent = 0;
                                double variationFixedDiscountPercent = 0;
                                // Fixed bindings apply when their PayTypeID is null or equals
                                // payTypeId, and only the largest positive discount among them is
                                // kept; discounts are not summed.
                                foreach (ContragentDiscountBinding binding in discounts.Where(p => p.IsFixed))
                                {
                                    bool paymentMatched = false;
                                    if (binding.PayTypeID != null)
                                    {
                                        if (binding.PayTypeID.Value == payTypeId)
                                        {
                                            paymentMatched = true;
                                        }
                                    }
                                    else
                                    {
                                        paymentMatched = true;
                                    }
                                    if (paymentMatched)
                                    {
                                        if (binding.Discount > variationFixedDiscountPercent)
                                        {
                                            variationFixedDiscountPercent = binding.Discount;
                                        }
                                    }
                                }
                                // maxFixedDiscountPercent is still 0 here, so the addition just
                                // stores the largest fixed discount.
                                maxFixedDiscountPercent+=variationFixedDiscountPercent;
                                if (maxFixedDiscountPercent > 0)
                                {
                                    report.AppendLine(@"Найдена фиксированная скидка = " + maxFixedDiscountPercent.ToString() + @" %");
                                }

                                double maxIntervalDiscountPercent = 0;
                                ContragentDiscountBinding bestIntervalBindingDiscount = null;
                                // Interval bindings use the same payment-type rule as fixed ones.
                                foreach (ContragentDiscountBinding binding in discounts.Where(p => !p.IsFixed))
                                {
                                    bool paymentMatched = false;
                                    if (binding.PayTypeID != null)
                                    {
                                        if (binding.PayTypeID.Value == payTypeId)
                                        {
                                            paymentMatched = true;
                                        }
                                    }
                                    else
                                    {
                                        paymentMatched = true;
                                    }
                                    if (paymentMatched)
                                    {
                                        // An interval binding applies only when both bounds are
                                        // set and initialPrice lies within them, inclusive.
                                        // Bindings 0-500 at 3% and 500-2000 at 7% both qualify at
                                        // a price of 500, and the 7% one is kept.
                                        if (binding.MinValue <= initialPrice && binding.MinValue != null && binding.MaxValue >= initialPrice && binding.MaxValue != null)
                                        {
                                            if (maxIntervalDiscountPercent < binding.Discount)
                                            {
                                                maxIntervalDiscountPercent = binding.Discount;
                                                bestIntervalBindingDiscount = binding;
                                            }
                                        }
                                    }
                                }
                                if (bestIntervalBindingDiscount != null)
                                {
                                    report.AppendLine(@"Найна интервальная скидка = " + bestIntervalBindingDiscount.Discount.ToString() + @" %");
                                }

                                // The fixed and interval percents are added, not compounded. For
                                // example, 5% and 7% on 1000 give 1000 - 10 x 12 = 880.
                                double totalDiscountPercent = maxFixedDiscountPercent + maxIntervalDiscountPercent;
                                if (totalDiscountPercent > 0)
                                {
                                    report.AppendLine(@"<b>Общая сумма скидки</b> = " + totalDiscountPercent.ToString() + @" %");
                                }
                                else
                                {
                                    report.AppendLine(@"Скидки, удовлетворяющие условию не найдены.");
                                }

                                resultCharge = initialPrice - ((initialPrice / 100) * totalDiscountPercent);
                            }
                        }
                        else
                        {
                            report.AppendLine(@"Скидок нет");
                        }
                    }
                    else
                    {
                        report.AppendLine(@"Клиент не указан - проверка на наличие скидок не проводилась.");
                    }

                    report.AppendLine(@"<p>");
                    report.AppendLine(@"<b>Стоимость отправки без учета скидок</b> = " + initialPrice.ToString("N2") + @" руб.");
                    report.AppendLine(@"<b>Стоимость отправки с учетом всех скидок</b> = " + resultCharge.ToString("N2") + @" руб.");
                    // The insurance fee is added after discounts, so discounts never reduce it.
                    double insurancePrice = GetInsurancePercent(declaredValue, serviceId);
                    report.AppendLine(@"<b>Сумма сбора</b> = " + insurancePrice.ToString("N2") + @" руб.");
                    resultCharge += insurancePrice;
                    /// Дополнительные сервисы
                    if (exServices.Count > 0)
                    {
                        // Each extra service is priced by its articul. Listing the same articul
                        // twice makes Dictionary.Add throw ArgumentException, and an articul not
                        // handled below keeps a price of 0 and is skipped.
                        foreach (ExServiceArticul exService in exServices)
                        {
                            double priceByExserv = 0;

                            switch (exService)
                            {
                                case ExServiceArticul.COD:
                                    if (codSumm != null)
                                    {
                                        // The COD fee is CODPercent of codSumm: 20000 at 1.5 gives
                                        // 300. Without a COD amount, nothing is recorded.
                                        priceByExserv = codSumm.Value / 100 * service.CODPercent;
                                        exServicesPrices.Add(exService, priceByExserv);
                                    }
                                    break;

                                case ExServiceArticul.Pallet:
                                    if (weight != null)
                                    {
                                        // The pallet charge scales with the weight as given, not
                                        // with the volumetric charged weight; without a weight,
                                        // nothing is recorded.
                                        priceByExserv = service.PalletPrice * weight.Value;
                                        exServicesPrices.Add(exService, priceByExserv);
                                    }
                                    break;

                                case ExServiceArticul.Sort:
                                    if (numberOfSeats != null)
                                    {
                                        // Sorting, like packing below, is charged per seat, and a
                                        // missing seat count records nothing.
                                        priceByExserv = service.SortPrice * numberOfSeats.Value;
                                        exServicesPrices.Add(exService, priceByExserv);
                                    }
                                    break;

                                case ExServiceArticul.Pack:
                                    if (numberOfSeats != null)
                                    {
                                        priceByExserv = service.PackPrice * numberOfSeats.Value;
                                        exServicesPrices.Add(exService, priceByExserv);
                                    }
                                    break;

                                case ExServiceArticul.ReturnDocuments:
                                    // The service's binding for this articul decides between a
                                    // full tariff calculation and a flat price.
                                    ExServiceBinding exBinding = ExServiceBindingModel.GetByServiceIDAndArticul(serviceId, exService);
                                    if (exBinding.ComputeByServiceTarif)
                                    {
                                        Dictionary<ExServiceArticul, double> exServicesPricesByExServ = new Dictionary<ExServiceArticul, double>();
                                        int tempDeliveryTimeMin;
                                        int tempDeliveryTimeMax;
                                        double tempFinalPrice;
                                        // Prices the return of documents as a second shipment on
                                        // the same route. The nested call gets a fresh report,
                                        // which is discarded, and an empty extra-service list, so
                                        // it cannot recurse again; its result already includes
                                        // discounts and the insurance fee.
                                        priceByExserv = ComputeTarif(clientId, fromId, fromScope, toId, toScope, serviceId, cargoTypeId, weight, out tempFinalPrice, out tempDeliveryTimeMin, out tempDeliveryTimeMax, declaredValue, width, height, length, new StringBuilder(), new List<ExServiceArticul>(), numberOfSeats, codSumm, payTypeId, out exServicesPricesByExServ);
                                        exServicesPrices.Add(exService, priceByExserv);
                                    }
                                    else
                                    {
                                        // Flat price from the service record, used when the
                                        // binding does not ask for a tariff calculation.
                                        priceByExserv = service.ReturnDocumentsPrice;
                                        exServicesPrices.Add(exService, priceByExserv);
                                    }
                                    break;

                                case ExServiceArticul.EmptyTravel:
                                    ExServiceBinding exBinding2 = ExServiceBindingModel.GetByServiceIDAndArticul(serviceId, exService);
                                    if (exBinding2.ComputeByServiceTarif)
                                    {
                                        Dictionary<ExServiceArticul, double> exServicesPricesByExServ2 = new Dictionary<ExServiceArticul, double>();
                                        int tempDeliveryTimeMin2;
                                        int tempDeliveryTimeMax2;
                                        double tempFinalPrice2;
                                        // Same nested calculation as for returned documents: same
                                        // route, discarded report, no extra services, discounts
                                        // and insurance included.
                                        priceByExserv = ComputeTarif(clientId, fromId, fromScope, toId, toScope, serviceId, cargoTypeId, weight, out tempFinalPrice2, out tempDeliveryTimeMin2, out tempDeliveryTimeMax2, declaredValue, width, height, length, new StringBuilder(), new List<ExServiceArticul>(), numberOfSeats, codSumm, payTypeId, out exServicesPricesByExServ2);
                                        exServicesPrices.Add(exService, priceByExserv);
                                    }
                                    else
                                    {
                                        priceByExserv = service.EmptyTravelPrice;
                                        exServicesPrices.Add(exService, priceByExserv);
                                    }
                                    break;
                            }
                            // A zero price is neither added nor reported, but it may still have
                            // been stored in exServicesPrices above.
                            if (priceByExserv != 0)
                            {
                                resultCharge += priceByExserv;
                                report.AppendLine(@"<b>Стоимость доп. услуги " + ExServiceBindingModel.GetExServiceArticulStrDisplay(exService) + @"</b> = " + priceByExserv.ToString("N2") + @" руб.");
                            }
                        }
                    }

                    // The final figure is discounted tariff plus insurance fee plus every nonzero
                    // extra-service price.
                    report.AppendLine(@"<b>Окончательная стоимость отправки</b> = " + resultCharge.ToString("N2") + @" руб.");
                    report.AppendLine(@"</p>");

                    report.AppendLine(@"<p>");
                    // Shows 0 - 0 when neither the service nor the default service has delivery
                    // times for the route.
                    report.AppendLine(@"<b>Срок доставки</b> = " + deliveryTimeMin.ToString() + @" - " + deliveryTimeMax.ToString() + @" дни.");
                    report.AppendLine(@"</p>");

                    return resultCharge;
                }
                else
                {
                    // Reached when no scope pair yields zones for both places, a matrix entry and
                    // a tariff whose threshold is at or below the charged weight.
                    throw new Exception("Не найдено ни одного тарифа для заданных параметров.");
                }
            }
        }

        /// <summary>
        /// Returns a money amount, not a percent. The declared value counts only when it is
        /// strictly above the DefaultDeclaredValue constant, and then in full, not just the part
        /// above it. With a default of 10000 and InsurancePercent 0.5, a declared 30000 gives 150,
        /// while a declared 10000 gives 0.
        /// </summary>
        public static double GetInsurancePercent(double declaredValue, int serviceId)
        {
            double insurancePrice = 0;
            // Loads the service by id to read its InsurancePercent.
            Service service = ServiceManager.GetById(serviceId, true);
            Constants declaredValueConst = ConstantsModel.GetByArticul(ConstantsArticul.DefaultDeclaredValue);
            double declaredValueDef = Convert.ToDouble(declaredValueConst.Value);
            double declaredValueToCount = 0;
            if (declaredValue > declaredValueDef)
            {
                declaredValueToCount = declaredValue;
            }
            insurancePrice = (declaredValueToCount * service.InsurancePercent) / 100;
            return insurancePrice;
        }
    }
}
