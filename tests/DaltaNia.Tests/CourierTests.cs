/*
 * Tests couriers, the courier class tree and courier-to-place links through CourierManager,
 * CourierTreeManager and CourierInPlaceManager. AddCourier creates a courier with a
 * PlacesTests.Unique last name, optionally under a tree node, and rereads it by name and node. The
 * place test reuses ContragentTests.NewCity and reads its country, region and city IDs as Item1,
 * Item2 and Item3. Deletion by delete date and by tree removal is checked for what it hides and
 * what it keeps.
 */
using System;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Couriers, their class tree and the places they serve, against MariaDB.</summary>
    public class CourierTests
    {
        internal static Courier AddCourier(int? treeId = null)
        {
            string lastName = PlacesTests.Unique("Курьер");
            // The description passed is a single space, and the first test expects it back as an
            // empty string.
            CourierManager.Add(treeId, lastName, "Иван", "Петрович", " ", 1);
            // Single requires that no other courier under that node has this last name.
            return CourierManager.GetByName(lastName, treeId, false).Single();
        }

        [Fact]
        public void CourierAddEditDeleteAndSearchByName()
        {
            Courier c = AddCourier();
            Assert.Equal(string.Empty, c.Description);
            Assert.Equal("Иван", c.FirstName);

            CourierManager.Upd(c.ID, null, c.LastName, "Пётр", "Иванович", "ночной", null, 1);
            Courier edited = CourierManager.GetByID(c.ID, false);
            Assert.Equal("Пётр", edited.FirstName);
            Assert.Equal("ночной", edited.Description);
            // The search matches part of the last name, from its fourth character, together with
            // the first name. ToString gives the last, first and middle names separated by spaces.
            Assert.Equal(c.LastName + " Пётр Иванович", CourierManager.SearchByName(c.LastName.Substring(3) + " Пётр", false).Single().ToString());

            // The delete date hides the courier from lookups called with false and keeps it for
            // lookups called with true.
            CourierManager.Upd(c.ID, null, c.LastName, "Пётр", "Иванович", "ночной", DateTime.Now, 1);
            Assert.Null(CourierManager.GetByID(c.ID, false));
            Assert.NotNull(CourierManager.GetByID(c.ID, true).DeleteDate);
            Assert.Empty(CourierManager.SearchByName(c.LastName, false));
            Assert.Single(CourierManager.SearchByName(c.LastName, true));
        }

        [Fact]
        public void CourierTreeCountsCouriersOfBranchAndSubtree()
        {
            string root = PlacesTests.Unique("Отдел");
            CourierTreeManager.Add(null, root, "", 1, 1);
            CourierTree r = CourierTreeManager.GetByName(null, root).Single();
            CourierTreeManager.Add(r.ID, "Смена", "ночная", 1, 1);
            CourierTree child = CourierTreeManager.GetByParID(r.ID).Single();
            Assert.Equal(root + " / Смена", child.FullName);
            Assert.Equal(child.ID, CourierTreeManager.GetByPosition(r.ID, 1).ID);
            Assert.Equal(1, CourierTreeManager.GetMaxPosition(r.ID));

            AddCourier(r.ID);
            Courier inChild = AddCourier(child.ID);
            r = CourierTreeManager.GetByID(r.ID);
            // CouriersInBranch counts couriers directly under the node, while TotalCouriers
            // includes the subtree. One courier in the root plus one in the shift gives 2.
            Assert.Equal(1, r.CouriersInBranch);
            Assert.Equal(2, r.TotalCouriers);
            Assert.Contains(CourierTreeManager.GetAll(), t => t.ID == child.ID);
            Assert.Equal(inChild.ID, CourierManager.GetByCourierTreeID(child.ID, false).Single().ID);

            CourierTreeManager.Upd(child.ID, r.ID, "Смена 2", "", 2, 1);
            Assert.Equal("Смена 2", CourierTreeManager.GetByID(child.ID).Name);
            // Deleting a tree node keeps its couriers but clears their CourierTreeID.
            CourierTreeManager.Del(child.ID, 1);
            Assert.Null(CourierTreeManager.GetByID(child.ID));
            Assert.Null(CourierManager.GetByID(inChild.ID, false).CourierTreeID);
        }

        [Fact]
        public void CourierPlacesAndSearchByPlaceIncludePlacesInside()
        {
            var places = ContragentTests.NewCity();
            Courier inCity = AddCourier();
            Courier inRegion = AddCourier();
            CourierInPlaceManager.AddCourierInPlace(inCity.ID, places.Item3, RegionsBindingScope.City, 1);
            CourierInPlaceManager.AddCourierInPlace(inRegion.ID, places.Item2, RegionsBindingScope.Region, 1);

            CourierInPlace link = CourierInPlaceManager.GetByPlaceAndCourierId(places.Item3, inCity.ID, RegionsBindingScope.City);
            Assert.Equal(inCity.LFP, link.CourierLFP);
            Assert.Equal(RegionsBindingScope.City, CourierInPlaceManager.GetById(link.ID).PlaceScope);
            Assert.Null(CourierInPlaceManager.GetByPlaceAndCourierId(places.Item3, inCity.ID, RegionsBindingScope.Region));

            // Searching by the country returns couriers bound to any place inside it, the city and
            // the region alike.
            var inCountry = CourierManager.GetByPlaceID(places.Item1, RegionsBindingScope.Country, false).Select(c => c.ID).ToList();
            Assert.Equal(new[] { inCity.ID, inRegion.ID }.OrderBy(i => i), inCountry.OrderBy(i => i));
            // Searching by the city returns only the city courier, not the one bound to the
            // enclosing region.
            Assert.Equal(inCity.ID, CourierManager.GetByPlaceID(places.Item3, RegionsBindingScope.City, false).Single().ID);
            // For the region, GetByUserInPlaceID counts both couriers: the one bound to the region
            // and the one bound to a city inside it.
            Assert.Equal(2, CourierManager.GetByUserInPlaceID(places.Item2, RegionsBindingScope.Region, false).Count);

            // Binding the city courier to the whole region drops his narrower city link.
            CourierInPlaceManager.AddCourierInPlace(inCity.ID, places.Item2, RegionsBindingScope.Region, 1);
            CourierInPlaceManager.DelAllNestedObjects(inCity.ID, places.Item2, RegionsBindingScope.Region, 1);
            Assert.Equal(RegionsBindingScope.Region, CourierInPlaceManager.GetByCourierId(inCity.ID).Single().PlaceScope);

            // Once the region courier's only link is deleted, he is no longer found for the
            // region.
            CourierInPlaceManager.DelCourierInPlace(CourierInPlaceManager.GetByCourierId(inRegion.ID).Single().ID, 1);
            Assert.Empty(CourierInPlaceManager.GetByCourierId(inRegion.ID));
            Assert.DoesNotContain(CourierManager.GetByUserInPlaceID(places.Item2, RegionsBindingScope.Region, false),
                c => c.ID == inRegion.ID);
        }
    }
}
