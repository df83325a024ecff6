/*
 * Static entry point for working with contragents, their projects, service bindings and user
 * links, mostly forwarding each call to a matching manager class. Add creates a contragent and,
 * when a parent id is given, copies the parent's place links, service bindings with their
 * discounts, and carrier routes to the new record. The list getters can drop records outside their
 * start/end work dates after the manager returns them. GetAgentByPlaceID widens an empty search
 * from city to region to country. The class keeps no state of its own.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace DaltaNia.Model
{
    public class ContragentModel
    {
        #region ContragentProject
        /// <summary>
        /// Project calls pass straight to ContragentProjectsManager, with the acting user id passed
        /// along on every change.
        /// </summary>
        public static void AddContragentProject(int contragentId, string name, int userId)
        {
            ContragentProjectsManager.Add(contragentId, name, userId);
        }

        public static void UpdContragentProject(int id, string name, int userId)
        {
            ContragentProjectsManager.Upd(id, name, userId);
        }
        
        public static void DelContragentProject(int id, int userId)
        {
            ContragentProjectsManager.Del(id, userId);
        }

        /// <summary>
        /// Discounts are looked up by the binding's contragent and service ids rather than by the
        /// binding id, so every discount for that pair is deleted before the binding itself is
        /// removed.
        /// </summary>
        public static void DelContragentServiceBinding(ContragentServiceBinding cObj, int userId)
        {
            foreach (var item in ContragentDiscountBindingManager.GetByServiceId(cObj.ContragentID, cObj.ServiceID))
            {
                ContragentDiscountBindingManager.Del(item.ID, userId);
            }
            ContragentServiceBindingManager.Del(cObj.ID, userId);
        }
        
        public static ContragentProjects ContragentProjectGetByID(int id)
        {
            return ContragentProjectsManager.GetByID(id); 
        }

        public static List<ContragentProjects> ContragentProjectGetByContragentID(int contragentId)
        {
            return ContragentProjectsManager.GetByContragentID(contragentId);
        }

        #endregion

        /// <summary>
        /// Returns the id that ContragentManager.Add gives the new record; the copies below are
        /// keyed by that id.
        /// </summary>
        public static int Add(bool isIndividual, int? contragentTreeId, int? cityId, string passport, string name, string registeredOffice, string physicalAddress, string director, string phone, string fax, string bin, string inn, string kpp, string okpo, string nace, string pa, string ca, string bic, string eMail, string contractNumber, int companyID, bool isClient, bool isAgent, bool isCarrier, double? defaultDeclaredValue, string longName, DateTime? startWorkDate, DateTime? endWorkDate, int? parId, bool avalToInvoice, bool isShipper, int userId)
        {
            var result = ContragentManager.Add(isIndividual, contragentTreeId, cityId, passport, name, registeredOffice, physicalAddress, director, phone, fax, bin, inn, kpp, okpo, nace, pa, ca, bic, eMail, contractNumber, companyID, isClient, isAgent, isCarrier, defaultDeclaredValue, longName, startWorkDate, endWorkDate, parId, avalToInvoice, isShipper, userId);

            // With no parent id, only the bare record is created and nothing is inherited.
            if (parId != null)
            {
                // Each place link of the parent is added again under the new id, keeping the same
                // place id and scope.
                foreach (var item in ContragentInPlaceManager.GetByContragentId((int)parId))
                {
                    ContragentInPlaceManager.AddContragentInPlace(result, item.PlaceID, item.PlaceScope, userId);
                }

                // The false argument is passed to the manager as given; each service binding found
                // is re-added with the parent's IsDefault flag.
                foreach (var item in ContragentServiceBindingManager.GetByContragentId((int)parId, false))
                {
                    ContragentServiceBindingManager.Add(result, item.ServiceID, item.IsDefault, userId);
                    // Discounts are read from the parent for this service and re-added to the new
                    // contragent with their ranges, places and pay type unchanged.
                    foreach (var discount in ContragentDiscountBindingManager.GetByServiceId((int)parId, item.ServiceID))
                    {
                        ContragentDiscountBindingManager.Add(result, item.ServiceID, discount.Discount, discount.IsFixed, discount.MinValue, discount.MaxValue, discount.PlaceFromID, discount.PlaceFromScope, discount.PlaceToID, discount.PlaceToScope, discount.PayTypeID, userId);
                    }
                }

                // Carrier routes are duplicated field by field, including weight and step pricing
                // and delivery times.
                foreach (var item in CarrierRoutesManager.GetByContragentId((int)parId))
                {
                    CarrierRoutesManager.Add(result, item.RouteTypeID, item.PlaceFromID, item.PlaceFromScope, item.PlaceToID, item.PlaceToScope, item.MinWeight, item.MinWeightPrice, item.Step, item.StepPrice, item.DeliveryTimeMin, item.DeliveryTimeMax, userId);
                }
            }

            return result;
        }

        /// <summary>
        /// userId is the user being linked to the contragent; authorId is passed separately as the
        /// acting user.
        /// </summary>
        public static void AddContragentToUser(int userId, int contragentId, int authorId)
        {
            DaltaNia.Manager.ContragentManager.AddContragentToUser(userId, contragentId, authorId);
        }

        public static void DelContragentToUser(int userId, int contragentId, int authorId)
        {
            DaltaNia.Manager.ContragentManager.DelContragentToUser(userId, contragentId, authorId);
        }

        /// <summary>
        /// Only updates the record itself: unlike Add, a changed parId does not copy anything from
        /// the new parent.
        /// </summary>
        public static void Upd(int id, bool isIndividual, int? contragentTreeId, int? cityId, string passport, string name, string registeredOffice, string physicalAddress, string director, string phone, string fax, string bin, string inn, string kpp, string okpo, string nace, string pa, string ca, string bic, DateTime? deleteDate, string eMail, string contractNumber, int companyID, bool isClient, bool isAgent, bool isCarrier, double? defaultDeclaredValue, string longName, DateTime? startWorkDate, DateTime? endWorkDate, int? parId, bool avalToInvoice, bool isShipper, int userId)
        {
            ContragentManager.Upd(id, isIndividual, contragentTreeId, cityId, passport, name, registeredOffice, physicalAddress, director, phone, fax, bin, inn, kpp, okpo, nace, pa, ca, bic, deleteDate, eMail, contractNumber, companyID, isClient, isAgent, isCarrier, defaultDeclaredValue, longName, startWorkDate, endWorkDate, parId, avalToInvoice, isShipper, userId);
        }

        public static List<Contragent> GetByParID(int? parId, bool showDel)
        {
            return ContragentManager.GetByParID(parId, showDel);
        }

        public static Contragent GetById(int id, bool showDel)
        {
            Contragent result = ContragentManager.GetById(id, showDel);

            return result;
        }

        /// <summary>
        /// The date filter runs in memory on the list the manager returns. When showExpired is
        /// true, that list is returned unfiltered.
        /// </summary>
        public static List<Contragent> GetByUserId(int userId, ContragentType contragentType, bool showDel,bool showExpired)
        {
            var result = ContragentManager.GetByUserId(userId,contragentType,showDel);

            if (!showExpired)
            {
                DateTime currTime = DateTime.Now;
                // A record is kept when now is between its start and end work dates, inclusive,
                // and a null date leaves that side open. For example, a start date of yesterday
                // with no end date passes, and an end date earlier than now is dropped.
                result = result.Where(p => (p.StartWorkDate == null || (p.StartWorkDate != null && currTime >= p.StartWorkDate.Value)) && (p.EndWorkDate == null || (p.EndWorkDate != null && p.EndWorkDate.Value >= currTime))).ToList();
            }
            return result;
        }

        public static Contragent GetByName(string name, ContragentType contragentType, bool showDel)
        {
            return ContragentManager.GetByName(name, contragentType, showDel);
        }

        public static List<Contragent> Search(string name, ContragentType contragentType, bool showDel, bool showExpired)
        {
            var result = ContragentManager.Search(name, contragentType, showDel);

            if (!showExpired)
            {
                DateTime currTime = DateTime.Now;
                // Same inclusive work-date window as GetByUserId, applied to the search results.
                result = result.Where(p => (p.StartWorkDate == null || (p.StartWorkDate!=null && currTime >= p.StartWorkDate.Value)) && (p.EndWorkDate == null || (p.EndWorkDate!=null && p.EndWorkDate.Value >= currTime))).ToList();
            }
            return result;
        }

        public static List<Contragent> GetByContragentType(ContragentType contragentType)
        {
            return ContragentManager.GetByContragentType(contragentType);
        }

        public static List<Contragent> GetByContragentTreeID(int? contragentTreeId, ContragentType contragentType, bool showDel, bool showExpired, int? contragentParId)
        {
            // contragentParId goes only to the manager; the date window is applied afterwards in
            // the same way.
            var result = ContragentManager.GetByContragentTreeID(contragentTreeId, contragentType, showDel, contragentParId);
            if (!showExpired)
            {
                DateTime currTime = DateTime.Now;
                result = result.Where(p => (p.StartWorkDate == null || (p.StartWorkDate != null && currTime >= p.StartWorkDate.Value)) && (p.EndWorkDate == null || (p.EndWorkDate != null && p.EndWorkDate.Value >= currTime))).ToList();
            }
            return result;
        }

        public static ContragentType GetConrtagentType(string contragentTypeStr)
        {
            return ContragentManager.GetConrtagentType(contragentTypeStr);
        }

        public static List<Contragent> GetAll(bool showDel, bool showExpired)
        {
            // Same in-memory work-date filter as the other list getters.
            var result = ContragentManager.GetAll(showDel);
            if (!showExpired)
            {
                DateTime currTime = DateTime.Now;
                result = result.Where(p => (p.StartWorkDate == null || (p.StartWorkDate != null && currTime >= p.StartWorkDate.Value)) && (p.EndWorkDate == null || (p.EndWorkDate != null && p.EndWorkDate.Value >= currTime))).ToList();
            }
            return result;
        }

        public static List<Contragent> GetByPlaceID(int placeID, RegionsBindingScope placeScope, bool showDel, bool showExpired)
        {
            if (showExpired)
            {
                return ContragentManager.GetByPlaceID(placeID, placeScope, showDel);
            }
            else
            {
                // This filter checks only the end date and keeps a record only when that date is
                // strictly after now. The start date is not checked, so a record whose work starts
                // later is still returned.
                return ContragentManager.GetByPlaceID(placeID, placeScope, showDel).Where(p => p.EndWorkDate == null || (p.EndWorkDate!=null && p.EndWorkDate > DateTime.Now)).ToList();
            }
        }

        public static List<Contragent> GetAgentByPlaceID(int placeID, RegionsBindingScope placeScope, bool showExpired)
        {
            // Deleted contragents are always excluded here, because showDel is fixed to false.
            var result = GetByPlaceID(placeID, placeScope, false, showExpired);

            // An empty result triggers a search at the next wider scope. For example, a city with
            // no contragents is retried as its region, then as that region's country.
            if (result.Count == 0)
            {
                switch (placeScope)
                {
                    case RegionsBindingScope.City:
                        {
                            // CityManager.GetById is called with true as its second argument, and
                            // the city's RegionID becomes the next search key.
                            int regionId = CityManager.GetById(placeID, true).RegionID;
                            result = GetAgentByPlaceID(regionId, RegionsBindingScope.Region, showExpired);
                            break;
                        }
                    case RegionsBindingScope.Region:
                        {
                            // The region's CountryID is used for the final attempt. Country scope
                            // has no case in the switch, so the recursion stops there and may
                            // return an empty list.
                            int countryId = RegionManager.GetById(placeID, true).CountryID;
                            result = GetAgentByPlaceID(countryId, RegionsBindingScope.Country, showExpired);
                            break;
                        }
                }

                return result;
            }
            else
            {
                return result;
            }
        }
        
        /// <summary>
        /// Passes the date interval and showDel to the manager unchanged; no work-date filter is
        /// applied here.
        /// </summary>
        public static List<Contragent> GetAvaliableToInvoiceByDateInterval(DateTime dateFrom, DateTime dateTo, bool showDel)
        {
            return ContragentManager.GetAvaliableToInvoiceByDateInterval(dateFrom, dateTo, showDel);
        }
    }
}
