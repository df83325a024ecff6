/*
 * Exposes delivery time records as static methods that mostly pass straight through to
 * ServiceDeliveryTimesManager. Upd first reads the stored record, so the manager gets the record's
 * own service, cargo type, endpoints and scopes back unchanged along with the two new times.
 * SearchByFromAndTo holds the real logic. It widens the origin and destination from the given
 * scope to broader ones (city, then region, then country). For each widened pair it asks the
 * manager for an exact match and returns the first one found.
 */
using System.Collections.Generic;
using DaltaNia.Data;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    public class ServiceDeliveryTimesModel
    {
        #region Add, Del, Upd

        [Logger]
        public static void Add(int serviceID, int cargoTypeID,
            int objectFromID, RegionsBindingScope objectFromScope,
            int objectToID, RegionsBindingScope objectToScope, int deliveryTimeMin, int deliveryTimeMax, int userId)
        {
            ServiceDeliveryTimesManager.Add(serviceID, cargoTypeID, objectFromID, objectFromScope,
                objectToID, objectToScope, deliveryTimeMin, deliveryTimeMax, userId);
        }

        [Logger]
        public static void Del(int id, int userId)
        {
            ServiceDeliveryTimesManager.Del(id, userId);
        }

        [Logger]
        public static void Upd(int id, int deliveryTimeMin, int deliveryTimeMax, int userId)
        {
            // Only the two delivery times change. Every other key field is copied from the current
            // record, and the method relies on GetByID returning a record for this id.
            ServiceDeliveryTimes rec = ServiceDeliveryTimesModel.GetByID(id);

            ServiceDeliveryTimesManager.Upd(id, rec.ServiceID, rec.CargoTypeID,
                rec.ObjectFromID, rec.FromScope, rec.ObjectToID, rec.ToScope,
                deliveryTimeMin, deliveryTimeMax, userId);
        }

        #endregion

        #region Get

        public static ServiceDeliveryTimes GetByID(int id)
        {
            return ServiceDeliveryTimesManager.GetByID(id);
        }

        /// <summary>
        /// Exact lookup only: the ids must already be at the given scopes. SearchByFromAndTo is the
        /// variant that widens the scopes.
        /// </summary>
        public static ServiceDeliveryTimes GetByFromAndTo(int serviceId, int cargoTypeId,
            int objectFromID, RegionsBindingScope fromScope, int objectToID, RegionsBindingScope toScope)
        {
            return ServiceDeliveryTimesManager.GetByFromAndTo(serviceId, cargoTypeId,
                objectFromID, fromScope, objectToID, toScope);
        }

        // Производит поиск для отправки и назначениия
        public static ServiceDeliveryTimes SearchByFromAndTo(int serviceId, int cargoTypeId,
            int fromId, RegionsBindingScope fromScope, int toId, RegionsBindingScope toScope)
        {
            // Stays null when no pair of scopes gives a record, and the caller then receives null.
            ServiceDeliveryTimes rev = null;

            // Ranks scopes City=1, Region=2, Country=3, and the same ranking is used for the loop
            // values below. A scope value outside these three keeps 0.
            int fromScopePrecision = 0;
            switch (fromScope)
            {
                case RegionsBindingScope.City: fromScopePrecision = 1; break;
                case RegionsBindingScope.Region: fromScopePrecision = 2; break;
                case RegionsBindingScope.Country: fromScopePrecision = 3; break;
            }

            int toScopePrecision = 0;
            switch (toScope)
            {
                case RegionsBindingScope.City: toScopePrecision = 1; break;
                case RegionsBindingScope.Region: toScopePrecision = 2; break;
                case RegionsBindingScope.Country: toScopePrecision = 3; break;
            }

            // Enum.GetValues yields the values in order of their underlying numbers. That order,
            // not the precision ranks, decides which matching pair is tried and returned first.
            foreach (RegionsBindingScope fromNewScope in RegionsBindingScope.GetValues(typeof(RegionsBindingScope)))
            {
                // Уточнение для fromScope
                int fromNewScopePrecision = 0;
                switch (fromNewScope)
                {
                    case RegionsBindingScope.City: fromNewScopePrecision = 1; break;
                    case RegionsBindingScope.Region: fromNewScopePrecision = 2; break;
                    case RegionsBindingScope.Country: fromNewScopePrecision = 3; break;
                }

                // Макс. масштаб нам не подходит. Нужно ограничить поиск
                if (fromNewScopePrecision < fromScopePrecision)
                    continue;

                // Текучий объект до уточнения
                int fromCure = 0;

                // Меняем fromScope
                switch (fromScope)
                {
                    // Maps a city to itself, its region or its country. For example, a city whose
                    // RegionID is 7 and whose region has CountryID 3 gives 7 on the Region pass
                    // and 3 on the Country pass. The city is fetched again on each outer pass.
                    case RegionsBindingScope.City:
                        {
                            // Определяем регион и страну по городу
                            City objInfo = CityManager.GetById(fromId, true);

                            // Перебор по масштабу
                            switch (fromNewScopePrecision)
                            {
                                case 1: // Город
                                    fromCure = objInfo.ID;
                                    break;
                                case 2: // Регион
                                    fromCure = objInfo.RegionID;
                                    break;
                                case 3: // Страна
                                    fromCure = objInfo.Region.CountryID;
                                    break;
                            }
                            break;
                        }
                    // A region can only be kept as itself or widened to its country, because City
                    // passes were already skipped.
                    case RegionsBindingScope.Region:
                        {
                            Region objInfo = RegionManager.GetById(fromId, true);

                            switch (fromNewScopePrecision)
                            {
                                case 2: // Регион
                                    fromCure = objInfo.ID;
                                    break;
                                case 3: // Страна
                                    fromCure = objInfo.CountryID;
                                    break;
                            }
                            break;
                        }
                    case RegionsBindingScope.Country:
                        {
                            // A country cannot be widened, so the only pass left uses the input id
                            // as is.
                            switch (fromNewScopePrecision)
                            {
                                case 3: // Страна
                                    fromCure = fromId;
                                    break;
                            }
                            break;
                        }
                }

                // For each origin scope, every allowed destination scope is tried before the
                // origin widens. For example, City to City, City to Region and City to Country
                // come before Region to City.
                foreach (RegionsBindingScope toNewScope in RegionsBindingScope.GetValues(typeof(RegionsBindingScope)))
                {
                    // Уточнение для toScope
                    int toNewScopePrecision = 0;
                    switch (toNewScope)
                    {
                        case RegionsBindingScope.City: toNewScopePrecision = 1; break;
                        case RegionsBindingScope.Region: toNewScopePrecision = 2; break;
                        case RegionsBindingScope.Country: toNewScopePrecision = 3; break;
                    }

                    // Макс. масштаб нам не подходит. Нужно ограничить поиск
                    if (toNewScopePrecision < toScopePrecision)
                        continue;

                    // Текучий объект до уточнения
                    int toCure = 0;

                    // Меняем toScope
                    switch (toScope)
                    {
                        case RegionsBindingScope.City:
                            {
                                // Определяем регион и страну по городу
                                City objInfo = CityManager.GetById(toId, true);

                                // Перебор по масштабу
                                switch (toNewScopePrecision)
                                {
                                    case 1: // Город
                                        toCure = objInfo.ID;
                                        break;
                                    case 2: // Регион
                                        toCure = objInfo.RegionID;
                                        break;
                                    case 3: // Страна
                                        toCure = objInfo.Region.CountryID;
                                        break;
                                }
                                break;
                            }
                        case RegionsBindingScope.Region:
                            {
                                Region objInfo = RegionManager.GetById(toId, true);

                                switch (toNewScopePrecision)
                                {
                                    case 2: // Регион
                                        toCure = objInfo.ID;
                                        break;
                                    case 3: // Страна
                                        toCure = objInfo.CountryID;
                                        break;
                                }
                                break;
                            }
                        case RegionsBindingScope.Country:
                            {
                                switch (toNewScopePrecision)
                                {
                                    case 3: // Страна
                                        toCure = toId;
                                        break;
                                }
                                break;
                            }
                    }

                    // The query uses the widened ids with the loop's scope values, not the
                    // caller's original scopes.
                    ServiceDeliveryTimes tme = ServiceDeliveryTimesManager.GetByFromAndTo(serviceId, cargoTypeId,
                        fromCure, fromNewScope, toCure, toNewScope);

                    if (tme != null)
                    {
                        rev = tme;
                        // This break leaves only the inner loop. The check after the inner loop
                        // then stops the outer loop too, so the first match is kept.
                        break;
                    }
                }

                if (rev != null)
                    break;
            }

            return rev;
        }

        /// <summary>
        /// The remaining getters pass their filters straight to the manager, with no widening of
        /// scope.
        /// </summary>
        public static List<Data.ServiceDeliveryTimes> GetByServiceAndCargoType(
            int serviceId, int cargoTypeId)
        {
            return ServiceDeliveryTimesManager.GetByServiceAndCargoType(serviceId, cargoTypeId);
        }

        public static List<ServiceDeliveryTimes> GetAll()
        {
            return ServiceDeliveryTimesManager.GetAll();
        }

        public static List<ServiceDeliveryTimes> GetByCargoType(int cargoTypeId)
        {
            return ServiceDeliveryTimesManager.GetByCargoType(cargoTypeId);
        }

        public static List<ServiceDeliveryTimes> GetByService(int serviceId)
        {
            return ServiceDeliveryTimesManager.GetByService(serviceId);
        }

        #endregion
    }
}
