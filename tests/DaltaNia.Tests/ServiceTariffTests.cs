/*
 * Tests create, read, update and delete services, zones, zone matrices, tariffs, delivery times,
 * extra-service bindings and agent tariffs through the data layer, then check tariff quotes
 * against worked numbers. Each test builds its own records with unique names, using helpers from
 * other test classes, so tests do not depend on each other's data. The pricing tests share
 * NewPricedService, which sets up city A, region B and a matrix cell that turns that pair into
 * zone R with two tariff rows. They then call ComputeTarif and check the undiscounted price, the
 * discounted total, the percentage extras and the delivery-time bounds it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Services with their zones, matrix, tariffs, delivery times and extras; the tariff quote; agent tariffs.</summary>
    public class ServiceTariffTests
    {
        /// <summary>
        /// Only the general flag, the insurance percent and the COD percent vary here; every other
        /// argument to ServiceModel.Add is fixed, and the new service's ID is returned.
        /// </summary>
        static int NewService(string name, bool isGeneral = false, double insurancePercent = 0, double codPercent = 0)
        {
            return ServiceModel.Add(name, 1, isGeneral, insurancePercent, 0, 0, 0, 0, 0, codPercent, null, 1);
        }

        /// <summary>
        /// Add returns no ID, so the ID is read back by name, which relies on the name from Unique
        /// being unique.
        /// </summary>
        static int NewCargoType(bool haveWeight)
        {
            string name = PlacesTests.Unique("Груз");
            CargoTypeManager.Add(name, haveWeight, 1, false, 1);
            return CargoTypeManager.GetByName(name, false).ID;
        }

        /// <summary>
        /// A counterparty sees every general service plus the services bound to it. A null
        /// counterparty sees no bound service.
        /// </summary>
        [Fact]
        public void ServicesOfACounterpartyAreTheGeneralOnesAndItsBoundOnes()
        {
            string name = PlacesTests.Unique("Услуга");
            int general = NewService(PlacesTests.Unique("Общая"), true);
            int bound = NewService(name);
            int other = NewService(PlacesTests.Unique("Чужая"));
            int client = ContragentTests.NewContragent(PlacesTests.Unique("Клиент"));
            ContragentServiceBindingManager.Add(client, bound, false, 1);

            List<int> ids = ServiceModel.GetAllByContragentID(client, false).Select(x => x.ID).ToList();
            Assert.Contains(general, ids);
            Assert.Contains(bound, ids);
            Assert.DoesNotContain(other, ids);
            Assert.DoesNotContain(bound, ServiceModel.GetAllByContragentID(null, false).Select(x => x.ID));

            // Passing the general service's ID in this slot links it, and reading the record back
            // shows that service's name as TariffContainsServiceName.
            ServiceModel.Upd(bound, name, 2, null, false, 1.5, 0, 0, 0, 0, 0, 0, general, 1);
            Service s = ServiceModel.GetByName(name, false);
            Assert.Equal(1.5, s.InsurancePercent);
            Assert.Equal(ServiceModel.GetById(general, false).Name, s.TariffContainsServiceName);

            // Deletion is soft: with false the service is gone from lookups, while with true the
            // record still loads and has a DeleteDate.
            ServiceModel.Del(bound, 1);
            Assert.Null(ServiceModel.GetById(bound, false));
            Assert.DoesNotContain(bound, ServiceModel.GetAllByContragentID(client, false).Select(x => x.ID));
            Assert.NotNull(ServiceModel.GetById(bound, true).DeleteDate);
        }

        /// <summary>
        /// Zones are tied to places at a chosen scope, and the matrix maps a from-zone and to-zone
        /// pair of one service to a result zone.
        /// </summary>
        [Fact]
        public void ZonesBindPlacesAndTheMatrixGivesTheResultZone()
        {
            var a = ContragentTests.NewCity();
            var b = ContragentTests.NewCity();
            string serviceName = PlacesTests.Unique("Услуга");
            int service = NewService(serviceName);
            // Zone A is bound at city scope and zone B at region scope. The first matrix cell A→B
            // gives A and is later changed to R.
            int za = ServiceZoneManager.Add(service, "A", 1), zb = ServiceZoneManager.Add(service, "B", 1), zr = ServiceZoneManager.Add(service, "R", 1);
            ServiceZoneBindingManager.Add(za, RegionsBindingScope.City, a.City, 1);
            ServiceZoneBindingManager.Add(zb, RegionsBindingScope.Region, b.Region, 1);
            ServiceZoneMatrixManager.Add(service, za, zb, za, 1);

            Assert.Equal(zb, ServiceZoneManager.GetByServiceAndObject(service, b.Region, RegionsBindingScope.Region).ID);
            // GetByServiceAndObject matches only the exact object and scope: B's city is not
            // resolved to the zone bound to its region.
            Assert.Null(ServiceZoneManager.GetByServiceAndObject(service, b.City, RegionsBindingScope.City));
            ServiceZoneBinding binding = ServiceZoneBindingManager.GetByObjectId(a.City, RegionsBindingScope.City);
            Assert.Equal("A", binding.ZoneName);
            Assert.Equal(serviceName, binding.ServiceName);
            Assert.Equal(binding.ID, ServiceZoneManager.GetByName("A", service).ZoneBinding.Single().ID);
            Assert.Equal(2, ServiceZoneBindingManager.GetByServiceId(service).Count);

            ServiceZoneMatrix cell = ServiceZoneMatrixManager.GetByZoneFromAndZoneTo(za, zb);
            // Upd changes only the cell's result zone; the cell keeps its ID and its from and to
            // zones.
            ServiceZoneMatrixManager.Upd(cell.ID, zr, 1);
            Assert.Equal("R", ServiceZoneMatrixManager.GetByID(cell.ID).ZoneResultName);
            Assert.Equal(cell.ID, ServiceZoneMatrixManager.GetByServiceId(service).Single().ID);
            Assert.Single(ServiceZoneMatrixManager.GetByZoneFromId(za));
            ServiceZoneMatrixManager.Del(cell.ID, 1);
            Assert.Null(ServiceZoneMatrixManager.GetByZoneFromAndZoneTo(za, zb));

            ServiceZoneManager.Upd(zr, "R2", 1);
            Assert.Equal("R2", ServiceZoneManager.GetById(zr).Name);
            ServiceZoneBindingManager.Del(binding.ID, 1);
            ServiceZoneManager.Del(za, 1);
            // The IDs are sorted, so the check does not depend on the order in which the manager
            // returns zones.
            Assert.Equal(new[] { zb, zr }, ServiceZoneManager.GetByServiceId(service).Select(x => x.ID).OrderBy(x => x));
            Assert.Null(ServiceZoneBindingManager.GetByObjectId(a.City, RegionsBindingScope.City));
        }

        /// <summary>
        /// Delivery times are stored from region A to country B but are asked for city to city.
        /// </summary>
        [Fact]
        public void DeliveryTimesAreFoundByWideningBothPlaces()
        {
            var a = ContragentTests.NewCity();
            var b = ContragentTests.NewCity();
            int service = NewService(PlacesTests.Unique("Услуга"));
            int cargo = NewCargoType(true);
            ServiceDeliveryTimesModel.Add(service, cargo, a.Region, RegionsBindingScope.Region, b.Country, RegionsBindingScope.Country, 2, 4, 1);
            // SearchByFromAndTo widens each side from city to its region or country until it hits
            // the stored row. GetByFromAndTo below needs the exact pair, so it finds nothing.
            ServiceDeliveryTimes times = ServiceDeliveryTimesModel.SearchByFromAndTo(service, cargo, a.City, RegionsBindingScope.City, b.City, RegionsBindingScope.City);
            Assert.Equal(4, times.DeliveryTimeMax);
            Assert.Null(ServiceDeliveryTimesModel.GetByFromAndTo(service, cargo, a.City, RegionsBindingScope.City, b.City, RegionsBindingScope.City));

            ServiceDeliveryTimesModel.Upd(times.ID, 3, 5, 1);
            times = ServiceDeliveryTimesModel.GetByID(times.ID);
            Assert.Equal(3, times.DeliveryTimeMin);
            // Upd changes only the minimum and maximum; the destination keeps its country scope,
            // and ToName is the country's name.
            Assert.Equal(RegionsBindingScope.Country, times.ToScope);
            Assert.Equal(CountryManager.GetById(b.Country, false).Name, times.ToName);
            Assert.Single(ServiceDeliveryTimesModel.GetByServiceAndCargoType(service, cargo));
            Assert.Single(ServiceDeliveryTimesModel.GetByCargoType(cargo));
            ServiceDeliveryTimesModel.Del(times.ID, 1);
            Assert.Empty(ServiceDeliveryTimesModel.GetByService(service));
            Assert.Null(ServiceDeliveryTimesModel.SearchByFromAndTo(service, cargo, a.City, RegionsBindingScope.City, b.City, RegionsBindingScope.City));
        }

        [Fact]
        public void TariffsAndExtraServicesAddEditDeleteAndList()
        {
            int service = NewService(PlacesTests.Unique("Услуга"));
            int zone = ServiceZoneManager.Add(service, "Z", 1);
            int cargo = NewCargoType(true);
            // The two rows for the same cargo type and zone differ by threshold weight, 0 and 10.
            // Base price, fixed addition and per-kilo price are the third to fifth arguments, as
            // the quote tests below trace.
            ServiceTarifModel.Add(cargo, zone, 100, 50, 10, 1, 2, 0, 1);
            ServiceTarifModel.Add(cargo, zone, 200, 40, 5, 1, 2, 10, 1);
            // The lookup with threshold 10 returns the row whose threshold is 10, base price 200,
            // not the row at 0.
            ServiceTarif tariff = ServiceTarifModel.GetByZoneIDAndCargoTypeIDAndThresoldWeight(zone, cargo, 10);
            Assert.Equal(200, tariff.PriceBase);
            Assert.Equal("Z", tariff.ServiceZoneName);
            Assert.Equal(2, ServiceTarifModel.GetByServiceIDAndCargoTypeID(service, cargo).Count);
            Assert.Equal(2, ServiceTarifModel.GetByCargoTypeID(cargo).Count);

            ServiceTarifModel.Upd(tariff.ID, 250, 40, 5, 2, 3, 20, 1);
            Assert.Equal(20, ServiceTarifModel.GetByID(tariff.ID).ThresoldWeight);
            ServiceTarifModel.Del(tariff.ID, 1);
            // After the threshold-10 row is deleted, only the threshold-0 row remains for the
            // zone.
            Assert.Equal(0, ServiceTarifModel.GetByZoneID(zone).Single().ThresoldWeight);
            Assert.Single(ServiceTarifModel.GetByServiceID(service));

            // The second flag is IsPrivate: ReturnDocuments is public and Pallet private.
            ExServiceBindingModel.Add(service, ExServiceArticul.ReturnDocuments, true, false, 1);
            ExServiceBindingModel.Add(service, ExServiceArticul.Pallet, false, true, 1);
            ExServiceBinding pallet = ExServiceBindingModel.GetByServiceIDAndArticul(service, ExServiceArticul.Pallet);
            Assert.True(pallet.IsPrivate);
            // With false only non-private bindings are listed, so the private pallet is left out.
            // With true, at the end, the remaining binding is still listed.
            Assert.Equal(ExServiceArticul.ReturnDocuments, ExServiceBindingModel.GetByServiceID(service, false).Single().ExServiceArticul);
            // Upd can change the articul of an existing binding in place, keeping its ID.
            ExServiceBindingModel.Upd(pallet.ID, service, ExServiceArticul.Sort, false, false, 1);
            Assert.Equal(ExServiceArticul.Sort, ExServiceBindingModel.GetByID(pallet.ID).ExServiceArticul);
            ExServiceBindingModel.Del(pallet.ID, 1);
            Assert.Single(ExServiceBindingModel.GetByServiceID(service, true));
        }

        /// <summary>Service (insurance 1%, COD 2%) whose city A to region B pair gives zone R, with tariffs at 0 and 10 kg.</summary>
        internal static (int Service, int Cargo, (int Country, int Region, int City) A, (int Country, int Region, int City) B) NewPricedService()
        {
            // Both tariff rows sit on result zone R, so any quote from city A to anywhere in
            // region B prices through R.
            var a = ContragentTests.NewCity();
            var b = ContragentTests.NewCity();
            int service = NewService(PlacesTests.Unique("Услуга"), false, 1, 2);
            int cargo = NewCargoType(true);
            int za = ServiceZoneManager.Add(service, "A", 1), zb = ServiceZoneManager.Add(service, "B", 1), zr = ServiceZoneManager.Add(service, "R", 1);
            ServiceZoneBindingManager.Add(za, RegionsBindingScope.City, a.City, 1);
            ServiceZoneBindingManager.Add(zb, RegionsBindingScope.Region, b.Region, 1);
            ServiceZoneMatrixManager.Add(service, za, zb, zr, 1);
            ServiceTarifModel.Add(cargo, zr, 100, 50, 10, 1, 1, 0, 1);
            ServiceTarifModel.Add(cargo, zr, 200, 40, 5, 1, 1, 10, 1);
            return (service, cargo, a, b);
        }

        /// <summary>
        /// One quote covers volume weight, the discount chosen by pay type, insurance and COD; a
        /// second checks a weight exactly at the threshold.
        /// </summary>
        [Fact]
        public void ComputeTarifPricesByVolumeWeightWithDiscountInsuranceAndCod()
        {
            var p = NewPricedService();
            // Stored from city A to country B, so the city-to-city quote reaches it only by
            // widening the destination, giving 2 to 4.
            ServiceDeliveryTimesModel.Add(p.Service, p.Cargo, p.A.City, RegionsBindingScope.City, p.B.Country, RegionsBindingScope.Country, 2, 4, 1);
            int client = ContragentTests.NewContragent(PlacesTests.Unique("Клиент"));
            // Both discounts cover the same places; the one with a null last option is the one
            // that applies to the quote below.
            ContragentDiscountBindingManager.Add(client, p.Service, 10, true, null, null, p.A.City, RegionsBindingScope.City, p.B.Region, RegionsBindingScope.Region, null, 1);
            ContragentDiscountBindingManager.Add(client, p.Service, 50, true, null, null, p.A.City, RegionsBindingScope.City, p.B.Region, RegionsBindingScope.Region, 2, 1);

            // 60x50x40 / 5000 = 24 kg beats 12.3 kg; threshold 10: 200 + 40 + ceil(24 - 10 - 1) * 5 = 305;
            // 10% off (the 50% is for pay type 2) = 274.5; insurance 1% of 1000 = 10; COD 2% of 2000 = 40.
            double initial;
            int min, max;
            Dictionary<ExServiceArticul, double> extras;
            // The arguments after weight are declared value 1000, dimensions 60×50×40, the
            // requested COD extra and a COD amount of 2000. The returned price is the discounted
            // base plus the extras: 274.5 + 10 + 40 = 324.5.
            double price = ServiceTarifModel.ComputeTarif(client, p.A.City, RegionsBindingScope.City, p.B.City, RegionsBindingScope.City, p.Service, p.Cargo, 12.3,
                out initial, out min, out max, 1000, 60, 50, 40, new StringBuilder(), new List<ExServiceArticul> { ExServiceArticul.COD }, null, 2000, 1, out extras);
            // initial is the price before discount and extras.
            Assert.Equal(305, initial, 6);
            Assert.Equal(324.5, price, 6);
            // Each requested extra is reported separately in the extras dictionary, keyed by
            // articul.
            Assert.Equal(40, extras[ExServiceArticul.COD], 6);
            Assert.Equal((2, 4), (min, max));

            // 10 kg, right at the threshold, pays no next kilo: 200 + 40.
            ServiceTarifModel.ComputeTarif(null, p.A.City, RegionsBindingScope.City, p.B.City, RegionsBindingScope.City, p.Service, p.Cargo, 10,
                out initial, out min, out max, 0, null, null, null, new StringBuilder(), new List<ExServiceArticul>(), null, null, 1, out extras);
            Assert.Equal(240, initial, 6);
        }

        /// <summary>
        /// Discounts with bounds apply only when the undiscounted price lies within their range.
        /// </summary>
        [Fact]
        public void IntervalDiscountAppliesOnlyWhenThePriceIsWithinItsBounds()
        {
            var p = NewPricedService();
            int client = ContragentTests.NewContragent(PlacesTests.Unique("Клиент"));
            // The two ranges 100..190 and 191..500 do not overlap. A price of exactly 190 picks
            // the first, so the upper bound is inclusive.
            ContragentDiscountBindingManager.Add(client, p.Service, 20, false, 100, 190, p.A.City, RegionsBindingScope.City, p.B.Region, RegionsBindingScope.Region, null, 1);
            ContragentDiscountBindingManager.Add(client, p.Service, 50, false, 191, 500, p.A.City, RegionsBindingScope.City, p.B.Region, RegionsBindingScope.Region, null, 1);

            // 5 kg at threshold 0: 100 + 50 + ceil(5 - 1) * 10 = 190, inside 100..190 only: 20% off = 152.
            double initial;
            int min, max;
            Dictionary<ExServiceArticul, double> extras;
            double price = ServiceTarifModel.ComputeTarif(client, p.A.City, RegionsBindingScope.City, p.B.City, RegionsBindingScope.City, p.Service, p.Cargo, 5,
                out initial, out min, out max, 0, null, null, null, new StringBuilder(), new List<ExServiceArticul>(), null, null, 1, out extras);
            Assert.Equal(190, initial, 6);
            Assert.Equal(152, price, 6);
        }

        [Fact]
        public void ComputeTarifRefusesAPlaceNoZoneCoversAndACargoTypeWithoutTariff()
        {
            var p = NewPricedService();
            var elsewhere = ContragentTests.NewCity();
            int untariffed = NewCargoType(true);
            double initial;
            int min, max;
            Dictionary<ExServiceArticul, double> extras;
            // The other city has no zone binding for this service, so no zone pair can be formed
            // and the quote throws a plain Exception.
            Exception e = Assert.Throws<Exception>(() => ServiceTarifModel.ComputeTarif(null, p.A.City, RegionsBindingScope.City, elsewhere.City, RegionsBindingScope.City,
                p.Service, p.Cargo, 5, out initial, out min, out max, 0, null, null, null, new StringBuilder(), new List<ExServiceArticul>(), null, null, 1, out extras));
            Assert.Equal("Не найдено ни одного тарифа для заданных параметров.", e.Message);
            // The zone pair is found, but it has no tariff row for this cargo type.
            e = Assert.Throws<Exception>(() => ServiceTarifModel.ComputeTarif(null, p.A.City, RegionsBindingScope.City, p.B.City, RegionsBindingScope.City,
                p.Service, untariffed, 5, out initial, out min, out max, 0, null, null, null, new StringBuilder(), new List<ExServiceArticul>(), null, null, 1, out extras));
            // Both failures carry the same message, so a caller cannot tell from it which lookup
            // failed.
            Assert.Equal("Не найдено ни одного тарифа для заданных параметров.", e.Message);
        }

        [Fact]
        public void CloneCopiesEachTariffOnceWithItsCargoType()
        {
            var p = NewPricedService();
            int other = NewCargoType(true);
            // All tariffs of the priced service sit in zone R, so this adds a third row in R for a
            // second cargo type.
            ServiceTarifModel.Add(other, ServiceTarifModel.GetByServiceID(p.Service).First().ZoneID, 300, 20, 10, 1, 1, 0, 1);
            string name = PlacesTests.Unique("Копия");
            ServiceModel.Clone(p.Service, name, false, true, true, true, true, false, 1);
            int clone = ServiceModel.GetByName(name, false).ID;

            // Rows are compared by cargo type, threshold and base price and then sorted. Zone IDs
            // differ between source and clone, and a row copied twice or missed would make the
            // lists unequal.
            Func<int, IEnumerable<string>> rows = service => ServiceTarifModel.GetByServiceID(service)
                .Select(t => t.CargoTypeID + "/" + t.ThresoldWeight + "/" + t.PriceBase).OrderBy(x => x);
            Assert.Equal(rows(p.Service), rows(clone));
            // 5 kg of the other cargo type: 300 + 20 + ceil(5 - 1) * 10 = 360, as the source quotes it.
            double initial;
            int min, max;
            Dictionary<ExServiceArticul, double> extras;
            // The clone quotes the same city pair, which shows its zones, bindings and matrix
            // resolve those places as the source's do.
            Assert.Equal(360, ServiceTarifModel.ComputeTarif(null, p.A.City, RegionsBindingScope.City, p.B.City, RegionsBindingScope.City, clone, other, 5,
                out initial, out min, out max, 0, null, null, null, new StringBuilder(), new List<ExServiceArticul>(), null, null, 1, out extras), 6);
        }

        [Fact]
        public void AgentTariffsWithTheirServicesAndCargoTypes()
        {
            var place = ContragentTests.NewCity();
            string agentName = PlacesTests.Unique("Агент");
            int agent = ContragentTests.NewContragent(agentName, false, true);
            string serviceName = PlacesTests.Unique("Услуга");
            int service = NewService(serviceName);
            int cargo = NewCargoType(true);
            // A new agent tariff is bound to a region and starts with no bound services.
            int id = AgentInvoiceModel.TariffAdd(agent, "Тариф", 100, 20, 10, null, 3, place.Region, RegionsBindingScope.Region, true);
            Assert.Empty(AgentInvoiceModel.TariffGetByID(id).BindedServices);

            int serviceBinding = AgentInvoiceModel.ServiceBindingAdd(id, service);
            int cargoBinding = AgentInvoiceModel.CargoTypeBindingAdd(id, cargo);
            // BindedServices and BindedCargoTypes map each bound ID to its name, and the
            // contragent and place names are filled in when the tariff is read.
            AgentTariff tariff = AgentInvoiceModel.TariffGetByContragentID(agent).Single();
            Assert.Equal(serviceName, tariff.BindedServices[service]);
            Assert.Equal(CargoTypeManager.GetById(cargo, false).Name, tariff.BindedCargoTypes[cargo]);
            Assert.Equal(agentName, tariff.ContragentName);
            Assert.Equal(RegionManager.GetById(place.Region, false).Name, tariff.PlaceName);
            Assert.Equal(service, AgentInvoiceModel.ServiceBindingGetByID(serviceBinding).ServiceID);
            Assert.Equal(cargo, AgentInvoiceModel.CargoTypeGetByTariffID(id).Single().CargoTypeID);

            // Upd can move the tariff's place from region scope to city scope.
            AgentInvoiceModel.TariffUpd(id, "Тариф 2", 150, 20, 10, 1, 3, place.City, RegionsBindingScope.City, false);
            tariff = AgentInvoiceModel.TariffGetByID(id);
            Assert.Equal(150, tariff.PriceBase);
            Assert.Equal(RegionsBindingScope.City, tariff.PlaceScope);
            Assert.Contains(AgentInvoiceModel.TariffGetAll(), x => x.ID == id);

            // Each binding is removed by its own ID; the tariff itself is deleted last, after its
            // bindings.
            AgentInvoiceModel.CargoTypeDel(cargoBinding);
            Assert.Null(AgentInvoiceModel.CargoTypeGetByID(cargoBinding));
            AgentInvoiceModel.ServiceBindingDel(serviceBinding);
            Assert.Empty(AgentInvoiceModel.ServiceBindingGetByTariffID(id));
            AgentInvoiceModel.TariffDel(id);
            Assert.Null(AgentInvoiceModel.TariffGetByID(id));
        }
    }
}
