/*
 * Checks that carrier routes are stored and filtered by origin, destination, route type and
 * carrier. The test builds fresh places, two route types and two carriers. It then adds three
 * routes whose differences make each lookup return a known subset, edits one route and deletes it.
 */
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Carriers' routes between two places, as the consolidation screens look them up.</summary>
    public class CarrierRoutesTests
    {
        /// <summary>
        /// Adds a route type and reads it back by articul to get its ID, because the Add result is
        /// not used. The "Маршрут " name prefix is what the RouteTypeName assertion checks later.
        /// </summary>
        static int NewRouteType()
        {
            string articul = PlacesTests.Unique("route");
            RouteTypeManager.Add("Маршрут " + articul, articul, false, 1);
            return RouteTypeManager.GetByArticul(articul, false).ID;
        }

        [Fact]
        public void RoutesBetweenTwoPlacesByRouteTypeAndCarrier()
        {
            var from = ContragentTests.NewCity();
            var to = ContragentTests.NewCity();
            int auto = NewRouteType(), avia = NewRouteType();
            string carrierName = PlacesTests.Unique("Перевозчик");
            int carrier = ContragentTests.NewContragent(carrierName, false, false, true);
            int other = ContragentTests.NewContragent(PlacesTests.Unique("Перевозчик"), false, false, true);
            // This route and the next share the city-to-region pair but differ in carrier and
            // type. The third route has the same carrier and type but ends at the city, so it
            // counts for the carrier and not for the pair.
            int id = CarrierRoutesManager.Add(carrier, auto, from.City, RegionsBindingScope.City, to.Region, RegionsBindingScope.Region, 10, 500, 1, 20, 2, 3, 1);
            CarrierRoutesManager.Add(other, avia, from.City, RegionsBindingScope.City, to.Region, RegionsBindingScope.Region, 5, 900, 1, 50, 1, 1, 1);
            CarrierRoutesManager.Add(carrier, auto, from.City, RegionsBindingScope.City, to.City, RegionsBindingScope.City, 5, 900, 1, 50, 1, 1, 1);

            CarrierRoutes route = CarrierRoutesManager.GetById(id);
            Assert.Equal(carrierName, route.ContragentName);
            Assert.Equal(RegionManager.GetById(to.Region, false).Name, route.PlaceToName);
            Assert.StartsWith("Маршрут ", route.RouteTypeName);
            // The pair lookup matches place and scope together. It returns the two city-to-region
            // routes and leaves out the city-to-city one.
            Assert.Equal(2, CarrierRoutesManager.GetByPlaceFromAndPlaceTo(from.City, RegionsBindingScope.City, to.Region, RegionsBindingScope.Region).Count);
            Assert.Equal(id, CarrierRoutesManager.GetByPlaceFromAndPlaceToAndContragent(from.City, RegionsBindingScope.City, to.Region, RegionsBindingScope.Region, carrier).Single().ID);
            Assert.Equal(id, CarrierRoutesManager.GetByPlaceFromAndPlaceToAndRouteType(from.City, RegionsBindingScope.City, to.Region, RegionsBindingScope.Region, auto).Single().ID);
            Assert.Empty(CarrierRoutesManager.GetByPlaceFromAndPlaceToAndRouteTypeAndConragent(from.City, RegionsBindingScope.City, to.Region, RegionsBindingScope.Region, avia, carrier));
            Assert.Equal(2, CarrierRoutesManager.GetByContragentId(carrier).Count);

            // The update switches the route to avia and changes its second number from 500 to 600.
            // The avia-and-carrier lookup, empty before, now returns this route with
            // MinWeightPrice 600.
            CarrierRoutesManager.Upd(id, carrier, avia, from.City, RegionsBindingScope.City, to.Region, RegionsBindingScope.Region, 10, 600, 1, 20, 2, 3, 1);
            Assert.Equal(600, CarrierRoutesManager.GetByPlaceFromAndPlaceToAndRouteTypeAndConragent(from.City, RegionsBindingScope.City, to.Region, RegionsBindingScope.Region, avia, carrier).Single().MinWeightPrice);
            CarrierRoutesManager.Del(id, 1);
            Assert.Null(CarrierRoutesManager.GetById(id));
            // After the deletion the carrier has only its city-to-city route left.
            Assert.Single(CarrierRoutesManager.GetByContragentId(carrier));
        }
    }
}
