/*
 * Exercises user rows, role bindings and user-to-place bindings against the live database. Each
 * test makes its own user with a large random id from NewUserId, and unique logins and place names
 * from PlacesTests.Unique, so runs do not meet rows left by earlier ones. Nothing is removed
 * afterwards except what a test deletes itself. The role test also checks that
 * CommentsManager.ShowPrivateData follows the Manager role binding.
 */
using System;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Users, their roles and their places, against MariaDB.</summary>
    public class UsersAndRolesTests
    {
        /// <summary>
        /// Shared by every test in the process; System.Random is not thread-safe, so NewUserId
        /// locks on it because xUnit may run test classes in parallel.
        /// </summary>
        static readonly Random random = new Random();

        internal static int NewUserId()
        {
            // The upper bound is exclusive, so ids fall in 100000000..2147483646.
            lock (random) return random.Next(100000000, int.MaxValue);
        }

        [Fact]
        public void UserAddOrUpdateByLoginByUserIdAndAll()
        {
            int userId = NewUserId();
            string login = PlacesTests.Unique("login");
            UsersModel.AddOrUpdate(userId, login, "Иванов", 1);
            User u = UsersModel.GetByLogin(login);
            Assert.Equal(userId, u.UserID);
            Assert.Empty(u.Roles);
            Assert.Empty(u.UserInPlace);

            // A second call with the same user id and login updates the existing row rather than
            // adding another: the display name changes while the row ID stays the one first read.
            UsersModel.AddOrUpdate(userId, login, "Петров", 1);
            Assert.Equal("Петров", UsersModel.GetByUserID(userId).DisplayName);
            Assert.Equal(u.ID, UsersModel.GetByUserID(userId).ID);
            Assert.Equal("Петров", UsersModel.GetAllUserNames()[userId]);
            // An unknown login yields null rather than throwing.
            Assert.Null(UsersModel.GetByLogin(login + "x"));
        }

        [Fact]
        public void RolesBindUnbindAndIsUserInRole()
        {
            int userId = NewUserId();
            Role manager = RoleModel.GetByArticul(RoleArticul.Manager);
            // A fresh random user holds no roles, so Manager is both reported absent and listed
            // among the roles not yet bound.
            Assert.False(RoleModel.IsUserInRole(userId, RoleArticul.Manager));
            Assert.Contains(RoleModel.GetNonBindedRolesByUserID(userId), r => r.ID == manager.ID);

            RoleModel.AddRoleToUser(userId, manager.ID, 1);
            Assert.True(RoleModel.IsUserInRole(userId, RoleArticul.Manager));
            Assert.False(RoleModel.IsUserInRole(userId, RoleArticul.Finance));
            Assert.Equal(manager.ID, RoleModel.GetByUserID(userId).Single().ID);
            Assert.DoesNotContain(RoleModel.GetNonBindedRolesByUserID(userId), r => r.ID == manager.ID);
            // Holding the Manager role makes ShowPrivateData true for this user, and removing it
            // turns it back to false.
            Assert.True(CommentsManager.ShowPrivateData(userId));

            RoleModel.DelRoleToUser(userId, manager.ID, 1);
            Assert.Empty(RoleModel.GetByUserID(userId));
            Assert.False(CommentsManager.ShowPrivateData(userId));
        }

        [Fact]
        public void EveryRoleArticulIsShipped()
        {
            // Each enum value needs a matching role row, found both by articul and again by its
            // ID; the final count check allows extra roles beyond the enum.
            foreach (RoleArticul a in Enum.GetValues(typeof(RoleArticul)))
            {
                Role r = RoleModel.GetByArticul(a);
                Assert.Equal(a, r.Articul);
                Assert.Equal(a, RoleModel.GetByID(r.ID).Articul);
            }
            Assert.True(RoleModel.GetAll().Count >= Enum.GetValues(typeof(RoleArticul)).Length);
        }

        [Fact]
        public void UserPlacesAddUpdateDeleteWithPlaceNames()
        {
            string country = PlacesTests.Unique("Страна");
            CountryManager.Add(country, 1, true, 1);
            int countryId = CountryManager.GetByName(country, false).ID;
            int regionId = RegionManager.Add(countryId, PlacesTests.Unique("Область"), 1, 1);
            string cityName = PlacesTests.Unique("Город");
            CityManager.Add(regionId, cityName, 1, false, 1);
            int cityId = CityManager.GetByName(regionId, cityName, false).ID;

            int userId = NewUserId();
            UsersModel.AddOrUpdate(userId, PlacesTests.Unique("login"), "Сидоров", 1);
            // A null residency flag is stored and read back as null; Upd later sets it to true.
            UserInPlaceManager.AddUserInPlace(userId, cityId, RegionsBindingScope.City, null, 1);
            UserInPlace p = UserInPlaceManager.GetByPlaceAndUserId(cityId, userId, RegionsBindingScope.City);
            Assert.Equal(cityName, p.PlaceName);
            // FullPlaceName contains the city name among other parts, and UserInPlace.ToString
            // returns that same full name.
            Assert.Contains(cityName, p.FullPlaceName);
            Assert.Null(p.IsResidentPlace);
            Assert.Equal(p.ID, UsersModel.GetByUserID(userId).UserInPlace.Single().ID);
            Assert.Equal(p.FullPlaceName, UsersModel.GetByUserID(userId).UserInPlace.Single().ToString());
            Assert.Equal(userId, UserInPlaceManager.GetByPlaceId(cityId, RegionsBindingScope.City).Single().UserID);

            UserInPlaceManager.Upd(p.ID, true, 1);
            Assert.True(UserInPlaceManager.GetById(p.ID).IsResidentPlace);
            UserInPlaceManager.DelUserInPlace(p.ID, 1);
            Assert.Empty(UserInPlaceManager.GetByUserId(userId));
        }

        [Fact]
        public void DelAllNestedObjectsRemovesOnlyThePlacesInsideTheGivenOne()
        {
            // A country, a region inside it and a city inside that region.
            var (countryId, regionId, cityId) = ContragentTests.NewCity();

            int userId = NewUserId();
            UserInPlaceManager.AddUserInPlace(userId, countryId, RegionsBindingScope.Country, false, 1);
            UserInPlaceManager.AddUserInPlace(userId, regionId, RegionsBindingScope.Region, false, 1);
            UserInPlaceManager.AddUserInPlace(userId, cityId, RegionsBindingScope.City, false, 1);

            // Deleting under the region removes only the city binding; the region binding itself
            // and the country binding remain, which gives the count of 2.
            UserInPlaceManager.DelAllNestedObjects(userId, regionId, RegionsBindingScope.Region, 1);
            Assert.Equal(2, UserInPlaceManager.GetByUserId(userId).Count);
            UserInPlaceManager.AddUserInPlace(userId, cityId, RegionsBindingScope.City, false, 1);
            // With the city re-added, deleting under the country removes both region and city,
            // leaving only the country binding.
            UserInPlaceManager.DelAllNestedObjects(userId, countryId, RegionsBindingScope.Country, 1);
            Assert.Equal(RegionsBindingScope.Country, UserInPlaceManager.GetByUserId(userId).Single().PlaceScope);
        }
    }
}
