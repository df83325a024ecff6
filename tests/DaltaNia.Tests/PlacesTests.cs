/*
 * Checks the place directory of countries, regions and cities: add, edit, soft delete, lookups by
 * name, position, parent and default, and search by part of a name. Each test creates its own
 * country with names from Unique, so tests stay apart from existing rows and from each other. The
 * boolean passed to most getters chooses whether deleted rows are included. With false a deleted
 * row is gone. With true it is still returned, with DeleteDate set.
 */
using System;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Countries, regions and cities through their managers, against MariaDB.</summary>
    public class PlacesTests
    {
        /// <summary>
        /// Appends the first 10 of the 32 hex digits of a new GUID ("N" format has no hyphens),
        /// e.g. "Страна" + "3f2a9c0b1d". Other test classes use it too.
        /// </summary>
        internal static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        [Fact]
        public void CountryAddEditDeleteAndList()
        {
            string name = Unique("Страна");
            // Arguments are name, position 7, IsRegionRequired true and user 1. CountryManager.Add
            // returns nothing here, so the row is found again by its unique name.
            CountryManager.Add(name, 7, true, 1);
            Country c = CountryManager.GetByName(name, false);
            Assert.Equal(7, c.Position);
            Assert.True(c.IsRegionRequired);

            CountryManager.Upd(c.ID, name + "2", 8, null, false, 1);
            Country edited = CountryManager.GetById(c.ID, false);
            Assert.Equal(name + "2", edited.Name);
            Assert.False(edited.IsRegionRequired);
            Assert.Contains(CountryManager.GetAll(false), x => x.ID == c.ID);

            // A soft delete: by id with false the country is null, but with true it is returned
            // with DeleteDate set.
            CountryManager.Del(c.ID, 1);
            Assert.Null(CountryManager.GetById(c.ID, false));
            Assert.NotNull(CountryManager.GetById(c.ID, true).DeleteDate);
            Assert.DoesNotContain(CountryManager.GetAll(false), x => x.ID == c.ID);
        }

        [Fact]
        public void RegionAddReturnsItsIdAndListsByCountry()
        {
            string country = Unique("Страна");
            CountryManager.Add(country, 1, false, 1);
            int countryId = CountryManager.GetByName(country, false).ID;

            // Unlike CountryManager.Add, RegionManager.Add returns the new id.
            int regionId = RegionManager.Add(countryId, Unique("Область"), 3, 1);
            Assert.Equal(countryId, RegionManager.GetById(regionId, false).CountryID);
            Assert.Equal(regionId, RegionManager.GetByPosition(countryId, 3, false).ID);
            // The region is the only one in a fresh country, so the maximum position is its own 3.
            Assert.Equal(3, RegionManager.GetMaxPosition(countryId, false));

            RegionManager.Del(regionId, 1);
            Assert.Empty(RegionManager.GetByCountryId(countryId, false));
            // The deleted region is still listed when deleted rows are included.
            Assert.Single(RegionManager.GetByCountryId(countryId, true));
        }

        [Fact]
        public void CityAddEditDeleteDefaultAndByCountry()
        {
            string country = Unique("Страна");
            CountryManager.Add(country, 1, true, 1);
            int countryId = CountryManager.GetByName(country, false).ID;
            int regionId = RegionManager.Add(countryId, Unique("Область"), 1, 1);

            string name = Unique("Город");
            CityManager.Add(regionId, name, 2, false, 1);
            City city = CityManager.GetByName(regionId, name, false);
            // The city was added with the default flag false, so the region has no default city
            // until Upd sets it to true.
            Assert.Null(CityManager.GetDefaultByRegionId(regionId, false));

            CityManager.Upd(city.ID, regionId, name, 2, true, null, 1);
            Assert.Equal(city.ID, CityManager.GetDefaultByRegionId(regionId, false).ID);
            // The country's cities are reached through its regions. This fresh country has exactly
            // one.
            Assert.Equal(city.ID, CityManager.GetByCountryId(countryId, false).Single().ID);

            CityManager.Del(city.ID, 1);
            Assert.Empty(CityManager.GetByRegionId(regionId, false));
            // After the delete, the city is no longer found by its position either.
            Assert.Null(CityManager.GetByPosition(regionId, 2, false));
        }

        [Fact]
        public void SearchByNameMatchesPartOfTheNameInEachKindAndHidesDeleted()
        {
            string part = Unique("Поиск");
            CountryManager.Add("Страна " + part, 1, false, 1);
            int countryId = CountryManager.GetByName("Страна " + part, false).ID;
            int regionId = RegionManager.Add(countryId, "Область " + part, 1, 1);
            CityManager.Add(regionId, "Город " + part, 1, false, 1);

            // Every name starts with a word before part, so a match proves search finds text
            // inside a name, not only at its start.
            Assert.Single(CountryManager.Search(part, false));
            // The upper-cased query still matches the region, so search ignores case.
            Assert.Single(RegionManager.Search(part.ToUpper(), false));
            City city = CityManager.Search(part, false).Single();

            CityManager.Del(city.ID, 1);
            Assert.Empty(CityManager.Search(part, false));
            // The deleted city is still found when deleted rows are included.
            Assert.Single(CityManager.Search(part, true));
        }
    }
}
