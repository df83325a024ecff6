/*
 * Exercises ContragentModel and the managers around it on fresh rows. It covers adding, editing
 * and soft deletion, name search, binding to users and places, the counterparty tree, copying from
 * a parent, service and discount bindings, projects, and reserved bill number ranges. NewCity and
 * NewContragent are also used by the carrier and courier tests. They build a country-region-city
 * chain and a counterparty with only its name, type flags and a few optional links filled. Setting
 * a delete date hides a row from lookups that exclude deleted rows, while lookups that include
 * them still return it.
 */
using System;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Counterparties with their tree, users, places, projects, services, discounts and reserved bills.</summary>
    public class ContragentTests
    {
        /// <summary>A new city in a new region of a new country: (country, region, city) ids.</summary>
        internal static (int Country, int Region, int City) NewCity()
        {
            // CountryManager.Add's result is not used, so the country is read back by name.
            // RegionManager.Add returns the ID directly, and the city is read back by name within
            // its region.
            string country = PlacesTests.Unique("Страна");
            CountryManager.Add(country, 1, true, 1);
            int countryId = CountryManager.GetByName(country, false).ID;
            int regionId = RegionManager.Add(countryId, PlacesTests.Unique("Область"), 1, 1);
            string city = PlacesTests.Unique("Город");
            CityManager.Add(regionId, city, 1, false, 1);
            return (countryId, regionId, CityManager.GetByName(regionId, city, false).ID);
        }

        /// <summary>
        /// Wraps ContragentModel.Add and passes empty strings for the address and requisite fields.
        /// The type flags default to a plain client. parId, treeId, endWorkDate and longName are
        /// the only other inputs the tests vary.
        /// </summary>
        internal static int NewContragent(string name, bool isClient = true, bool isAgent = false, bool isCarrier = false, int? parId = null,
            int? treeId = null, DateTime? endWorkDate = null, string longName = "")
        {
            return ContragentModel.Add(false, treeId, null, "", name, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", 1,
                isClient, isAgent, isCarrier, null, longName, null, endWorkDate, parId, true, false, 1);
        }

        /// <summary>
        /// Besides the name, INN, client and agent flags and delete date, this helper passes 500 in
        /// the slot the first test reads back as DefaultDeclaredValue. It always clears the carrier
        /// flag.
        /// </summary>
        static void Upd(int id, string name, string inn, bool isClient, bool isAgent, DateTime? deleteDate)
        {
            ContragentModel.Upd(id, false, null, null, "", name, "", "", "", "", "", "", inn, "", "", "", "", "", "", deleteDate, "", "", 1,
                isClient, isAgent, false, 500, "", null, null, null, true, false, 1);
        }

        [Fact]
        public void AddEditAndDeleteHidesTheRow()
        {
            string name = PlacesTests.Unique("Клиент");
            int id = NewContragent(name, longName: "ООО " + name);
            Contragent c = ContragentModel.GetById(id, false);
            Assert.Equal("ООО " + name, c.LongName);
            Assert.True(c.IsClient);
            // Without a tree node or parent, FullTreeName is just the name.
            Assert.Equal(name, c.FullTreeName);

            Upd(id, name + "2", "7701", false, true, null);
            c = ContragentModel.GetById(id, false);
            Assert.Equal(name + "2", c.Name);
            Assert.Equal("7701", c.INN);
            // The new type flags replace the old ones: the row becomes an agent and stops being a
            // client, and the type lists follow.
            Assert.True(c.IsAgent && !c.IsClient);
            Assert.Equal(500, c.DefaultDeclaredValue);
            Assert.Contains(ContragentModel.GetByContragentType(ContragentType.Agent), x => x.ID == id);
            Assert.DoesNotContain(ContragentModel.GetByContragentType(ContragentType.Client), x => x.ID == id);

            // With a delete date set, GetById with false returns null, while GetById with true
            // returns the row with DeleteDate. GetAll includes the row only when its first
            // argument is true.
            Upd(id, name + "2", "7701", false, true, DateTime.Now);
            Assert.Null(ContragentModel.GetById(id, false));
            Assert.NotNull(ContragentModel.GetById(id, true).DeleteDate);
            Assert.DoesNotContain(ContragentModel.GetAll(false, true), x => x.ID == id);
            Assert.Contains(ContragentModel.GetAll(true, true), x => x.ID == id);
        }

        [Fact]
        public void SearchMatchesPartOfShortOrLongNameOfTheTypeAndHidesExpired()
        {
            string part = PlacesTests.Unique("Поиск");
            int client = NewContragent("Клиент " + part);
            int agent = NewContragent(PlacesTests.Unique("Агент"), false, true, longName: "Агент " + part);
            int expired = NewContragent("Старый " + part, endWorkDate: DateTime.Now.AddDays(-1));

            // The search ignores case and matches either the short or the long name; the agent has
            // the search part only in its long name. With the fourth argument true, the client
            // whose end-work date was yesterday is included.
            Assert.Equal(new[] { agent, client, expired }.OrderBy(x => x), ContragentModel.Search(part.ToUpper(), ContragentType.All, false, true).Select(x => x.ID).OrderBy(x => x));
            Assert.Equal(agent, ContragentModel.Search(part, ContragentType.Agent, false, true).Single().ID);
            // With that argument false, the counterparty whose work has ended is left out.
            Assert.DoesNotContain(ContragentModel.Search(part, ContragentType.Client, false, false), x => x.ID == expired);
            // GetByName matches the exact name within one type and returns null for any other
            // type.
            Assert.Equal(client, ContragentModel.GetByName("Клиент " + part, ContragentType.Client, false).ID);
            Assert.Null(ContragentModel.GetByName("Клиент " + part, ContragentType.Agent, false));
        }

        [Fact]
        public void BoundToAUserByTypeUntilUnbound()
        {
            // A random user ID between 1000000 and int.MaxValue. The counts below assume it has no
            // bindings from earlier runs.
            int userId = new Random().Next(1000000, int.MaxValue);
            int client = NewContragent(PlacesTests.Unique("Клиент"));
            int carrier = NewContragent(PlacesTests.Unique("Перевозчик"), false, false, true);
            // This counterparty is created but never bound, so it must not appear in the user's
            // list.
            NewContragent(PlacesTests.Unique("Чужой"));
            ContragentModel.AddContragentToUser(userId, client, 1);
            ContragentModel.AddContragentToUser(userId, carrier, 1);

            Assert.Equal(2, ContragentModel.GetByUserId(userId, ContragentType.All, false, true).Count);
            Assert.Equal(carrier, ContragentModel.GetByUserId(userId, ContragentType.Carrier, false, true).Single().ID);

            ContragentModel.DelContragentToUser(userId, carrier, 1);
            Assert.Equal(client, ContragentModel.GetByUserId(userId, ContragentType.All, false, true).Single().ID);
        }

        [Fact]
        public void AgentOfACityIsFoundThroughItsRegionAndNestedPlacesGoWithTheRegion()
        {
            var place = NewCity();
            int agent = NewContragent(PlacesTests.Unique("Агент"), false, true);
            ContragentInPlaceManager.AddContragentInPlace(agent, place.Region, RegionsBindingScope.Region, 1);
            // GetByPlaceID matches only the exact place, so an agent bound to the region is not
            // returned for its city. GetAgentByPlaceID also looks at the city's region.
            Assert.Empty(ContragentModel.GetByPlaceID(place.City, RegionsBindingScope.City, false, true));
            Assert.Equal(agent, ContragentModel.GetAgentByPlaceID(place.City, RegionsBindingScope.City, true).Single().ID);

            ContragentInPlaceManager.AddContragentInPlace(agent, place.City, RegionsBindingScope.City, 1);
            ContragentInPlace inCity = ContragentInPlaceManager.GetByPlaceAndContragentId(place.City, agent, RegionsBindingScope.City);
            // FullPlaceName is composed of several place names joined by a comma and a space.
            Assert.Contains(", ", inCity.FullPlaceName);
            // The agent now has two place links, region and city, but only the city link is bound
            // at that exact place.
            Assert.Equal(2, ContragentInPlaceManager.GetByContragentId(agent).Count);
            Assert.Single(ContragentInPlaceManager.GetByPlaceId(place.City, RegionsBindingScope.City));

            // Removes the agent's links to places inside the region, here the city link, and keeps
            // the region link itself.
            ContragentInPlaceManager.DelAllNestedObjects(agent, place.Region, RegionsBindingScope.Region, 1);
            Assert.Equal(RegionsBindingScope.Region, ContragentInPlaceManager.GetByContragentId(agent).Single().PlaceScope);
            ContragentInPlaceManager.DelContragentInPlace(ContragentInPlaceManager.GetByContragentId(agent).Single().ID, 1);
            // With the region link gone, no agent is found for the city.
            Assert.Empty(ContragentModel.GetAgentByPlaceID(place.City, RegionsBindingScope.City, true));
        }

        [Fact]
        public void TreeNodesCountTheirCounterpartiesAndListThem()
        {
            string root = PlacesTests.Unique("Группа");
            // A root node has a null parent. Add's result is not used, so the root is read back by
            // name.
            ContragentTreeManager.Add(null, root, "", 1, 1);
            int rootId = ContragentTreeManager.GetByName(root, null).ID;
            ContragentTreeManager.Add(rootId, "Ветка", "описание", 4, 1);
            ContragentTree branch = ContragentTreeManager.GetByParID(rootId).Single();
            // FullName joins ancestor names with " / ".
            Assert.Equal(root + " / Ветка", branch.FullName);
            // The largest position among the root's children is the branch's own 4, and
            // GetByPosition finds the branch there.
            Assert.Equal(4, ContragentTreeManager.GetMaxPosition(rootId));
            Assert.Equal(branch.ID, ContragentTreeManager.GetByPosition(rootId, 4).ID);

            int inRoot = NewContragent(PlacesTests.Unique("Клиент"), treeId: rootId);
            NewContragent(PlacesTests.Unique("Клиент"), treeId: branch.ID);
            // TotalContragentsStr reads as direct/subtree: one counterparty sits directly in the
            // root, and the branch adds a second.
            Assert.Equal("1/2", ContragentTreeManager.GetById(rootId).TotalContragentsStr);
            // Listing by tree node returns only direct members, not those of the branch.
            Assert.Equal(inRoot, ContragentModel.GetByContragentTreeID(rootId, ContragentType.Client, false, true, null).Single().ID);

            ContragentTreeManager.Upd(branch.ID, rootId, "Ветка2", "", 5, 1);
            Assert.Equal("Ветка2", ContragentTreeManager.GetById(branch.ID).Name);
            // Deleting the branch removes it from its parent's children.
            ContragentTreeManager.Del(branch.ID, 1);
            Assert.Empty(ContragentTreeManager.GetByParID(rootId));
        }

        [Fact]
        public void ChildCopiesTheParentsPlacesServicesDiscountsAndRoutes()
        {
            // The parent gets one of each kind of link before the child exists, so each assertion
            // below checks something copied when the child is created.
            var place = NewCity();
            string parentName = PlacesTests.Unique("Головной");
            int parent = NewContragent(parentName);
            int service = ServiceModel.Add(PlacesTests.Unique("Услуга"), 1, false, 0, 0, 0, 0, 0, 0, 0, null, 1);
            string articul = PlacesTests.Unique("auto");
            RouteTypeManager.Add("Авто", articul, false, 1);
            int routeType = RouteTypeManager.GetByArticul(articul, false).ID;
            ContragentInPlaceManager.AddContragentInPlace(parent, place.City, RegionsBindingScope.City, 1);
            ContragentServiceBindingManager.Add(parent, service, true, 1);
            ContragentDiscountBindingManager.Add(parent, service, 5, true, null, null, place.City, RegionsBindingScope.City, place.Country, RegionsBindingScope.Country, null, 1);
            CarrierRoutesManager.Add(parent, routeType, place.City, RegionsBindingScope.City, place.Region, RegionsBindingScope.Region, 10, 100, 1, 5, 1, 2, 1);

            // Passing parId makes this counterparty a child of the parent. Its FullTreeName is
            // prefixed with the parent's name, and the parent's SubLevelsActive counts it.
            int child = NewContragent("Филиал", parId: parent);
            Assert.Equal(parentName + " / Филиал", ContragentModel.GetById(child, false).FullTreeName);
            Assert.Equal(1, ContragentModel.GetById(parent, false).SubLevelsActive);
            Assert.Equal(child, ContragentModel.GetByParID(parent, false).Single().ID);
            Assert.Equal(place.City, ContragentInPlaceManager.GetByContragentId(child).Single().PlaceID);
            // The copied service binding keeps its default flag, and the discount 5 and route
            // MinWeightPrice 100 match the parent's values.
            Assert.True(ContragentServiceBindingManager.GetByIsDefault(child).IsDefault);
            Assert.Equal(5, ContragentDiscountBindingManager.GetByServiceId(child, service).Single().Discount);
            Assert.Equal(100, CarrierRoutesManager.GetByContragentId(child).Single().MinWeightPrice);
        }

        [Fact]
        public void ServiceBindingsHideDeletedServicesAndTakeTheirDiscountsAlong()
        {
            var place = NewCity();
            int client = NewContragent(PlacesTests.Unique("Клиент"));
            string name = PlacesTests.Unique("Услуга");
            int service = ServiceModel.Add(name, 1, false, 0, 0, 0, 0, 0, 0, 0, null, 1);
            ContragentServiceBindingManager.Add(client, service, false, 1);
            ContragentServiceBinding binding = ContragentServiceBindingManager.GetByContragentId(client, false).Single();
            Assert.Equal(name, binding.ServiceName);
            // GetByIsDefault returns null while no binding is marked default. Upd with true then
            // marks this one.
            Assert.Null(ContragentServiceBindingManager.GetByIsDefault(client));
            ContragentServiceBindingManager.Upd(binding.ID, true, 1);
            Assert.True(ContragentServiceBindingManager.GetById(binding.ID).IsDefault);
            // A service already bound to the client is not offered among the unbound ones.
            Assert.DoesNotContain(ServiceModel.GetNotBindingByContragentID(client, false), x => x.ID == service);

            // 100 and 200 form a value range, and MaxValue reads back as 200.
            ContragentDiscountBindingManager.Add(client, service, 3, false, 100, 200, place.City, RegionsBindingScope.City, place.Region, RegionsBindingScope.Region, 1, 1);
            ContragentDiscountBinding discount = ContragentDiscountBindingManager.GetAll(client).Single();
            Assert.Equal(200, discount.MaxValue);
            // Upd moves the destination to country scope and passes null where Add passed 1. That
            // slot reads back as a null PayTypeID.
            ContragentDiscountBindingManager.Upd(discount.ID, 4, true, null, null, place.City, RegionsBindingScope.City, place.Country, RegionsBindingScope.Country, null, 1);
            discount = ContragentDiscountBindingManager.GetByID(discount.ID);
            Assert.Equal(RegionsBindingScope.Country, discount.PlaceToScope);
            Assert.Null(discount.PayTypeID);

            // Deleting a service hides its bindings from the lookup that excludes deleted
            // services. The lookup that includes them still returns the binding with
            // ServiceDeleteDate set.
            ServiceModel.Del(service, 1);
            Assert.Empty(ContragentServiceBindingManager.GetByContragentId(client, false));
            Assert.NotNull(ContragentServiceBindingManager.GetByContragentId(client, true).Single().ServiceDeleteDate);

            // Removing the binding also removes this client's discounts on that service.
            ContragentModel.DelContragentServiceBinding(binding, 1);
            Assert.Empty(ContragentServiceBindingManager.GetByContragentId(client, true));
            Assert.Empty(ContragentDiscountBindingManager.GetAll(client));
        }

        [Fact]
        public void ProjectsAddEditAndDelete()
        {
            int client = NewContragent(PlacesTests.Unique("Клиент"));
            ContragentModel.AddContragentProject(client, "Проект", 1);
            ContragentProjects project = ContragentModel.ContragentProjectGetByContragentID(client).Single();
            ContragentModel.UpdContragentProject(project.ID, "Проект 2", 1);
            Assert.Equal("Проект 2", ContragentModel.ContragentProjectGetByID(project.ID).Name);
            ContragentModel.DelContragentProject(project.ID, 1);
            Assert.Empty(ContragentModel.ContragentProjectGetByContragentID(client));
        }

        [Fact]
        public void ReservedBillIntervalIncludesBothEnds()
        {
            string name = PlacesTests.Unique("Клиент");
            int client = NewContragent(name);
            // A random start between 100000000 and 2000000000, so start + 20 stays below
            // int.MaxValue.
            int start = new Random().Next(100000000, 2000000000);
            ContragentReservedBillsManager.Add(client, start, start + 10, "");
            ContragentReservedBills interval = ContragentReservedBillsManager.GetByContragentId(client).Single();
            // The interval includes both ends: start and start + 10 find it and start + 11 does
            // not. The match carries the owner's name.
            Assert.Equal(name, ContragentReservedBillsManager.FindInBillIDInterval(start + 10).ContragentName);
            Assert.Equal(interval.ID, ContragentReservedBillsManager.FindInBillIDInterval(start).ID);
            Assert.Null(ContragentReservedBillsManager.FindInBillIDInterval(start + 11));

            // The update widens the interval to start + 20 and sets a description. After Del,
            // start is no longer matched.
            ContragentReservedBillsManager.Upd(interval.ID, client, start, start + 20, "резерв");
            Assert.Equal("резерв", ContragentReservedBillsManager.GetById(interval.ID).Description);
            ContragentReservedBillsManager.Del(interval.ID);
            Assert.Null(ContragentReservedBillsManager.FindInBillIDInterval(start));
        }
    }
}
