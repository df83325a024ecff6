/*
 * Drives the API end to end through ApiModel.Eval and its JSON answers, against MariaDB. Helpers
 * insert a membership user straight into aspnet_Users and aspnet_Membership together with a
 * matching Users row, create uniquely named places, contragents and services, and pull names or
 * IDs out of ResponseData lists. The tests cover commands and parameter names given in any case,
 * rights limited to the user's own contragents, tariff pricing, refusals with their ErrorCode or
 * ErrorName, and the response cache turned on by allowCaching.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalraVik.Data;
using GalraVik.Model;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalraVik.Tests
{
    /// <summary>The API's commands and refusals through ApiModel.Eval, against MariaDB.</summary>
    public class ApiTests
    {
        /// <summary>
        /// Written as-is into aspnet_Membership.Password and sent by Eval by default, so every
        /// helper user signs in with it unless a test passes another password.
        /// </summary>
        internal const string Password = "secret";

        internal static string Unique(string prefix)
        {
            // Ten lower-case hex characters of a new GUID keep names apart across tests and runs;
            // "api" plus such a suffix is already lower case.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>A new user with its membership rows and its Users row; returns the login as it is sent.</summary>
        internal static string NewUser(out int userId, bool approved = true, bool lockedOut = false)
        {
            string login = Unique("api");
            // The Users id is a separate random number from 1000000 up, unrelated to the GUID
            // written as the membership UserId.
            userId = new Random().Next(1000000, int.MaxValue);
            using (var conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["aspnetdbEntitiesApi"].ConnectionString))
            using (var cmd = new MySqlCommand("INSERT INTO aspnet_Users (ApplicationId, UserId, UserName, LoweredUserName) VALUES (@App, @Id, @Login, @Login);" +
                "INSERT INTO aspnet_Membership (ApplicationId, UserId, Password, IsApproved, IsLockedOut) VALUES (@App, @Id, @Password, @Approved, @Locked)", conn))
            {
                cmd.Parameters.AddWithValue("@App", Guid.Empty);
                cmd.Parameters.AddWithValue("@Id", Guid.NewGuid());
                // The same login fills UserName and LoweredUserName, which matches because
                // Unique("api") yields only lower-case characters.
                cmd.Parameters.AddWithValue("@Login", login);
                cmd.Parameters.AddWithValue("@Password", Password);
                cmd.Parameters.AddWithValue("@Approved", approved);
                cmd.Parameters.AddWithValue("@Locked", lockedOut);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            // The Users row holds the upper-cased login under the random id, with the login as
            // sent kept as the display name.
            UsersModel.AddOrUpdate(userId, login.ToUpper(), login, 1);
            return login;
        }

        internal static string NewUser()
        {
            int userId;
            return NewUser(out userId);
        }

        internal static JObject Eval(string login, string command, Dictionary<string, object> parameters = null, bool allowCaching = false, string password = Password)
        {
            // Wraps the arguments in an ApiRequest, evaluates it and parses the returned string,
            // so tests read ErrorCode, ErrorName, IsCachedData and ResponseData as JSON tokens.
            return JObject.Parse(new ApiModel().Eval(new ApiRequest(login, password, command, parameters, allowCaching)));
        }

        /// <summary>A country, a region and a city whose names all hold the returned token.</summary>
        internal static string NewPlaces()
        {
            // One token shared by all three names lets a search for it find exactly these places,
            // one of each kind.
            string token = Unique("Место");
            CountryManager.Add("Страна" + token, 1, true, 1);
            int countryId = CountryManager.GetByName("Страна" + token, false).ID;
            int regionId = RegionManager.Add(countryId, "Область" + token, 1, 1);
            CityManager.Add(regionId, "Город" + token, 1, false, 1);
            return token;
        }

        private static List<string> Names(JObject resp, string list)
        {
            // A missing list gives an empty list, so Contains and Equal checks fail as assertions
            // instead of throwing.
            return resp["ResponseData"][list] == null ? new List<string>() : resp["ResponseData"][list].Select(p => (string)p["Name"]).ToList();
        }

        [Fact]
        public void PlaceGetAllAndPlaceSearch()
        {
            string login = NewUser();
            string token = NewPlaces();

            JObject all = Eval(login, "PLACEGETALL");
            Assert.Equal(0, (int)all["ErrorCode"]);
            Assert.Contains("Страна" + token, Names(all, "Countries"));
            Assert.Contains("Область" + token, Names(all, "Regions"));
            Assert.Contains("Город" + token, Names(all, "Cities"));

            JObject found = Eval(login, "placesearch", new Dictionary<string, object> { { "SearchString", token } });
            Assert.Equal(new[] { "Страна" + token }, Names(found, "Countries"));
            Assert.Equal(new[] { "Область" + token }, Names(found, "Regions"));
            Assert.Equal(new[] { "Город" + token }, Names(found, "Cities"));
        }

        private static int NewContragent(bool isClient, bool isCarrier = false)
        {
            // Only the client and carrier flags vary; the name is unique and the other arguments
            // are blanks, nulls and fixed flags.
            return ContragentModel.Add(false, null, null, "", Unique("Контрагент"), "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", 1,
                isClient, false, isCarrier, null, "", null, null, null, true, false, 1);
        }

        private static List<int> Ids(JObject resp, string list)
        {
            // Unlike Names, Select on a missing list throws ArgumentNullException.
            return resp["ResponseData"][list].Select(p => (int)p["ID"]).ToList();
        }

        [Fact]
        public void ContragentGetAllAndProjectsOfTheUsersOwnContragents()
        {
            int userId;
            string login = NewUser(out userId);
            // The user is bound to mine only, so CONTRAGENTGETALL must list exactly mine although
            // it is a carrier rather than a client, and projects of other are refused with
            // InsufficientRights.
            int mine = NewContragent(false, isCarrier: true);
            int other = NewContragent(true);
            ContragentModel.AddContragentToUser(userId, mine, 1);
            string project = Unique("Проект");
            ContragentModel.AddContragentProject(mine, project, 1);

            Assert.Equal(new[] { mine }, Ids(Eval(login, "CONTRAGENTGETALL"), "Contragents"));
            JObject projects = Eval(login, "CONTRAGENTPROJECTSGETBYCONTRAGENTID", new Dictionary<string, object> { { "ContragentID", mine } });
            Assert.Equal(project, (string)projects["ResponseData"]["ContragentProjects"].Single()["Name"]);
            Assert.Equal("InsufficientRights", (string)Eval(login, "CONTRAGENTPROJECTSGETBYCONTRAGENTID",
                new Dictionary<string, object> { { "ContragentID", other } })["ErrorName"]);
        }

        [Fact]
        public void ServiceGetAllByContragentIdListsTheClientsBoundServices()
        {
            int userId;
            string login = NewUser(out userId);
            int client = NewContragent(true);
            ContragentModel.AddContragentToUser(userId, client, 1);
            string bound = Unique("Услуга");
            string notBound = Unique("Услуга");
            // Only the first service is bound to the client; the second exists in the catalogue
            // but must not appear in the answer.
            ContragentServiceBindingManager.Add(client, ServiceModel.Add(bound, 1, false, 0, 0, 0, 0, 0, 0, 0, null, 1), false, 1);
            ServiceModel.Add(notBound, 1, false, 0, 0, 0, 0, 0, 0, 0, null, 1);

            List<string> names = Names(Eval(login, "SERVICEGETALLBYCONTRAGENTID", new Dictionary<string, object> { { "ContragentID", client } }), "Services");
            Assert.Contains(bound, names);
            Assert.DoesNotContain(notBound, names);
        }

        [Fact]
        public void ServiceComputeTariffPricesFromTheZoneTariff()
        {
            int userId;
            string login = NewUser(out userId);
            int client = NewContragent(true);
            ContragentModel.AddContragentToUser(userId, client, 1);
            int service = ServiceModel.Add(Unique("Услуга"), 1, false, 0, 2, 0, 0, 0, 0, 0, null, 1);
            ContragentServiceBindingManager.Add(client, service, false, 1);
            // Pricing a route needs the client binding, a zone covering the city, a zone matrix
            // mapping that zone to itself, a cargo type with a tariff, and delivery times for the
            // city-to-city pair.
            int city = CityManager.Search(NewPlaces(), false).Single().ID;
            int zone = ServiceZoneManager.Add(service, "Зона", 1);
            ServiceZoneBindingManager.Add(zone, RegionsBindingScope.City, city, 1);
            ServiceZoneMatrixManager.Add(service, zone, zone, zone, 1);
            string cargoType = Unique("Груз");
            CargoTypeManager.Add(cargoType, true, 1, false, 1);
            int cargoTypeId = CargoTypeManager.GetByName(cargoType, false).ID;
            ServiceTarifModel.Add(cargoTypeId, zone, 100, 10, 5, 0, 0, 0, 1);
            ServiceDeliveryTimesModel.Add(service, cargoTypeId, city, RegionsBindingScope.City, city, RegionsBindingScope.City, 2, 4, 1);

            // Values go as strings, with empty strings for the unknown dimensions and COD sum; the
            // two place scopes differ in case, "City" and "city", and both are accepted.
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "ClientID", client.ToString() }, { "ServiceID", service.ToString() }, { "PayTypeID", "1" }, { "CargoTypeID", cargoTypeId.ToString() },
                { "PlaceFromID", city.ToString() }, { "PlaceFromScope", "City" }, { "PlaceToID", city.ToString() }, { "PlaceToScope", "city" },
                { "Weight", "3" }, { "Width", "" }, { "Length", "" }, { "Height", "" }, { "DeclaredValue", "0" }, { "NumbersOfSeats", "1" },
                { "CODSumm", "" }, { "ExServices", new JArray("Pallet") }
            };
            JObject resp = Eval(login, "SERVICECOMPUTETARIFF", parameters);
            // 3 kg over threshold 0: base 100 + first kg 10 + 2 more kg at 5; the pallet costs 2 a kg.
            Assert.Equal(120, (double)resp["ResponseData"]["InitialPrice"]);
            // Three kilograms at 2 a kilogram gives 6 for the pallet.
            Assert.Equal(6, (double)resp["ResponseData"]["ExServicePrices"]["Pallet"]);
            // The minimum and maximum come straight from the 2 and 4 stored for this service,
            // cargo type and city pair.
            Assert.Equal(2, (int)resp["ResponseData"]["DeliveryTimeMin"]);
            Assert.Equal(4, (int)resp["ResponseData"]["DeliveryTimeMax"]);

            // Extra services sent as a plain string instead of an array are a format error.
            parameters["ExServices"] = "Pallet";
            Assert.Equal("IncorrectParameterFormat", (string)Eval(login, "SERVICECOMPUTETARIFF", parameters)["ErrorName"]);
        }

        [Fact]
        public void CargoTypeGetAllAndPayTypeGetAll()
        {
            string login = NewUser();
            string cargoType = Unique("Груз");
            string payType = Unique("Оплата");
            CargoTypeManager.Add(cargoType, true, 1, false, 1);
            PayTypeManager.Add(payType, Unique("A"), false, 1);

            Assert.Contains(cargoType, Names(Eval(login, "CARGOTYPEGETALL"), "CargoTypes"));
            Assert.Contains(payType, Names(Eval(login, "PAYTYPEGETALL"), "PayTypes"));
        }

        [Fact]
        public void RequestWithoutLoginPasswordOrCommandOrWithBadCredentialsIsRefused()
        {
            string login = NewUser();
            // A null login or an empty password is a format error, and a missing command is
            // checked by ErrorCode 1.
            Assert.Equal("InvalidRequestFormat", (string)Eval(null, "PLACEGETALL")["ErrorName"]);
            Assert.Equal("InvalidRequestFormat", (string)Eval(login, "PLACEGETALL", password: "")["ErrorName"]);
            Assert.Equal(1, (int)Eval(login, null)["ErrorCode"]);

            int userId;
            // A wrong password gives ErrorCode 4, while an unapproved user, a locked-out user and
            // a login with no membership row all get AuthorizationError.
            Assert.Equal(4, (int)Eval(login, "PLACEGETALL", password: "wrong")["ErrorCode"]);
            Assert.Equal("AuthorizationError", (string)Eval(NewUser(out userId, approved: false), "PLACEGETALL")["ErrorName"]);
            Assert.Equal("AuthorizationError", (string)Eval(NewUser(out userId, lockedOut: true), "PLACEGETALL")["ErrorName"]);
            Assert.Equal("AuthorizationError", (string)Eval(Unique("nobody"), "PLACEGETALL")["ErrorName"]);
        }

        [Fact]
        public void LoginTypedInAnotherCaseSignsIn()
        {
            string login = NewUser();
            // The membership row holds the lower-case login, yet the upper-cased one signs in.
            Assert.Equal("NoErrors", (string)Eval(login.ToUpper(), "PAYTYPEGETALL")["ErrorName"]);
        }

        [Fact]
        public void UnknownCommandAndMissingParameterAreRefused()
        {
            string login = NewUser();
            Assert.Equal("CommandNotFound", (string)Eval(login, "NOSUCHCOMMAND")["ErrorName"]);

            // With no search string the refusal carries ErrorCode 3 and names the parameter
            // upper-cased in ErrorDescription; other tests send it as SearchString and as
            // SEARCHSTRING, so parameter names match without regard to case.
            JObject resp = Eval(login, "PLACESEARCH", new Dictionary<string, object>());
            Assert.Equal(3, (int)resp["ErrorCode"]);
            Assert.Equal("SEARCHSTRING", (string)resp["ErrorDescription"]);
        }

        [Fact]
        public void AllowCachingAnswersTheSecondRequestFromTheCache()
        {
            string login = NewUser();
            string token = NewPlaces();
            // The same user and parameters are used for both cached calls, so the second one can
            // be answered from the first.
            var parameters = new Dictionary<string, object> { { "SEARCHSTRING", token } };

            JObject first = Eval(login, "PLACESEARCH", parameters, true);
            // The first call finds nothing cached yet and computes the answer.
            Assert.False((bool)first["IsCachedData"]);

            // A city added meanwhile is not in the cached answer.
            CityManager.Add(RegionManager.Search(token, false)[0].ID, "Новый" + token, 2, false, 1);
            JObject second = Eval(login, "PLACESEARCH", parameters, true);
            Assert.True((bool)second["IsCachedData"]);
            Assert.Equal(new[] { "Город" + token }, Names(second, "Cities"));

            // Without allowCaching the request reads current data and sees both cities.
            Assert.Equal(2, Names(Eval(login, "PLACESEARCH", parameters), "Cities").Count);
        }

        [Fact]
        public void CachedAnswerGoesBackOnlyToTheUserItWasMadeFor()
        {
            int firstId, secondId;
            string first = NewUser(out firstId), second = NewUser(out secondId);
            int mine = NewContragent(true);
            ContragentModel.AddContragentToUser(firstId, mine, 1);
            var parameters = new Dictionary<string, object> { { "ContragentID", mine } };
            // The first user fills the cache for both commands on its own contragent.
            Assert.Equal("NoErrors", (string)Eval(first, "CONTRAGENTPROJECTSGETBYCONTRAGENTID", parameters, true)["ErrorName"]);
            Assert.Equal(new[] { mine }, Ids(Eval(first, "CONTRAGENTGETALL", null, true), "Contragents"));

            // The second user sends the same parameters but is refused rather than served the
            // first user's cached projects, and its CONTRAGENTGETALL is computed afresh without
            // the first user's contragent.
            Assert.Equal("InsufficientRights", (string)Eval(second, "CONTRAGENTPROJECTSGETBYCONTRAGENTID", parameters, true)["ErrorName"]);
            JObject all = Eval(second, "CONTRAGENTGETALL", null, true);
            Assert.False((bool)all["IsCachedData"]);
            Assert.DoesNotContain(mine, Ids(all, "Contragents"));
        }
    }
}
