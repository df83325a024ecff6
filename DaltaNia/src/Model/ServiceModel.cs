/*
 * Static pass-through methods over ServiceManager and a service copier built on several other
 * managers. Clone creates a new service from an existing one's prices, then copies whichever
 * dependent records its flags select. Cloning zones builds a map from old to new zone ids, which
 * the zone matrix and tariff copies then use to repoint their rows. GetAllByContragentID narrows
 * the full service list to general services plus those bound to a given contragent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DaltaNia.Data;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    public class ServiceModel
    {
        [Logger]
        public static void Clone(int oldServiceID, string serviceName, bool needCloneExServices, bool needCloneZones, bool needServiceZoneBinding, bool needServiceZoneMatrix, bool needServiceTariff, bool needServiceDeliveryTimes, int userId)
        {
            // If no service is returned for oldServiceID, reading old.IsGeneral below throws
            // before anything is created.
            Service old = GetById(oldServiceID, true);

            // The copy keeps every price and flag of the old service; only the name and user are
            // new. Its position is one past the current maximum, e.g. a maximum of 7 gives 8.
            int newID = Add(serviceName, GetMaxPosition(true) + 1, old.IsGeneral, old.InsurancePercent, old.PalletPrice, old.SortPrice, old.PackPrice, old.ReturnDocumentsPrice, old.EmptyTravelPrice, old.CODPercent, old.TariffContainsServiceID, userId);
            
            
            if (needCloneExServices)
            {
                foreach (ExServiceBinding exService in ExServiceBindingManager.GetByServiceID(oldServiceID))
                {
                    ExServiceBindingManager.Add(newID, exService.ExServiceArticul, exService.ComputeByServiceTarif, exService.IsPrivate, userId);
                }
            }

            if (needCloneZones)
            {
                // Maps each old zone id to its clone's id, e.g. old zone 12 cloned as 40 stores
                // 12→40. It must be filled before the matrix and tariff loops, which translate
                // zone ids through it.
                Dictionary<int, int> zonesID = new Dictionary<int, int>();
                foreach (ServiceZone zone in ServiceZoneManager.GetByServiceId(oldServiceID))
                {
                    int neZoneId = ServiceZoneManager.Add(newID, zone.Name, userId);
                    zonesID.Add(zone.ID, neZoneId);

                    // Bindings are copied inside the zone loop because the new zone id is only
                    // known here.
                    if (needServiceZoneBinding)
                    {
                        foreach (ServiceZoneBinding serviceZoneBind in ServiceZoneBindingManager.GetByZoneId(zone.ID))
                        {
                            ServiceZoneBindingManager.Add(neZoneId, serviceZoneBind.Scope, serviceZoneBind.ObjectID, userId);
                        }
                    }
                }

                // Nested under needCloneZones, so this flag and needServiceTariff do nothing when
                // zones are not cloned. A matrix row pointing at a zone missing from the map
                // throws KeyNotFoundException.
                if (needServiceZoneMatrix)
                {
                    foreach (ServiceZoneMatrix zoneMatrix in ServiceZoneMatrixManager.GetByServiceId(oldServiceID))
                    {
                        ServiceZoneMatrixManager.Add(newID, zonesID[zoneMatrix.ZoneFromID], zonesID[zoneMatrix.ZoneToID], zonesID[zoneMatrix.ZoneResultID], userId);
                    }
                }

                if (needServiceTariff)
                {
                    foreach (ServiceTarif serviceTarif in ServiceTarifManager.GetByServiceID(oldServiceID))
                    {
                        // No service id is passed here; the copied tariff reaches the new service
                        // only through its new zone.
                        ServiceTarifManager.Add(serviceTarif.CargoTypeID, zonesID[serviceTarif.ZoneID], serviceTarif.PriceBase, serviceTarif.PriceOneKilo, serviceTarif.PriceNextKilo, serviceTarif.DeliveryTimeMin, serviceTarif.DeliveryTimeMax, serviceTarif.ThresoldWeight, userId);
                    }
                }
            }

            // Delivery times do not depend on zones, so this runs whatever needCloneZones is. Rows
            // are read per cargo type returned by GetAll(false) and copied with newID.
            if (needServiceDeliveryTimes)
            {
                foreach (CargoType cargotype in CargoTypeManager.GetAll(false))
                {
                    CargoType c = cargotype;

                    foreach (ServiceDeliveryTimes serviceDelivery in ServiceDeliveryTimesManager.GetByServiceAndCargoType(oldServiceID, c.ID))
                    {

                        ServiceDeliveryTimesManager.Add(newID, c.ID, serviceDelivery.ObjectFromID, serviceDelivery.FromScope, serviceDelivery.ObjectToID, serviceDelivery.ToScope, serviceDelivery.DeliveryTimeMin, serviceDelivery.DeliveryTimeMax, userId);                    
                    }
                }
            }

        }

        [Logger]
        public static int Add(string name, int position, bool isGeneral, double insurancePercent, double palletPrice, double sortPrice, double packPrice, double returnDocumentsPrice, double emptyTravelPrice, double codPercent, int? tariffContainsServiceID, int userId)
        {
            // Returns the id ServiceManager assigns, which Clone uses to attach every copied
            // record.
            int res = ServiceManager.Add(name, position, isGeneral, insurancePercent, palletPrice, sortPrice, packPrice, returnDocumentsPrice, emptyTravelPrice, codPercent, tariffContainsServiceID, userId);
            return res;
        }

        [Logger]
        public static void Upd(int id, string name, int position, DateTime? deleteDate, bool isGeneral, double insurancePercent, double palletPrice, double sortPrice, double packPrice, double returnDocumentsPrice, double emptyTravelPrice, double codPercent, int? tariffContainsServiceID, int userId)
        {
            ServiceManager.Upd(id, name, position, deleteDate, isGeneral, insurancePercent, palletPrice, sortPrice, packPrice, returnDocumentsPrice, emptyTravelPrice, codPercent, tariffContainsServiceID, userId);
        }

        public static Service GetById(int id, bool showDel)
        {
            return ServiceManager.GetById(id, showDel);
        }

        public static Service GetByPosition(int position, bool showDel)
        {
            return ServiceManager.GetByPosition(position, showDel);
        }

        public static Service GetByName(string name,bool showDel)
        {
            return ServiceManager.GetByName(name,showDel);        
        }

        [Logger]
        public static void Del(int id, int userId)
        {
            ServiceManager.Del(id, userId);
        }

        public static int GetMaxPosition(bool showDel)
        {
            return ServiceManager.GetMaxPosition(showDel);
        }

        public static List<Service> GetNotBindingByContragentID(int contragentID, bool showDel)
        {
            return ServiceManager.GetNotBindingByContragentID(contragentID, showDel);
        }

        /// <summary>
        /// A null contragentId returns only general services. Otherwise the result holds general
        /// services plus those bound to the contragent, e.g. bindings to ids 3 and 5 with general
        /// service 1 give 1, 3 and 5, if GetAll(showDel) returns them.
        /// </summary>
        public static List<Service> GetAllByContragentID(int? contragentId, bool showDel)
        {
            List<Service> resultList = ServiceManager.GetAll(showDel);
            if (contragentId != null)
            {
                List<int> bindedServicesId = new List<int>();
                // Bindings are always read with false, whatever showDel the caller passed.
                foreach (var bind in ContragentServiceBindingManager.GetByContragentId((int)contragentId, false))
                {
                    bindedServicesId.Add(bind.ServiceID);
                }
                // With no bindings both branches return the general services only.
                resultList = bindedServicesId.Count>0 ? resultList.Where(p => bindedServicesId.Contains(p.ID) || p.IsGeneral).ToList() : resultList.Where(p => p.IsGeneral).ToList();
            }
            else
            {
                resultList = resultList.Where(p => p.IsGeneral).ToList();
            }
            return resultList;
        }

        public static List<Service> GetAll(bool showDel)
        {
            // Unlike GetAllByContragentID, nothing is filtered out here.
            List<Service> resList = ServiceManager.GetAll(showDel);
            return resList;
        }
    }
}
