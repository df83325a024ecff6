/*
 * Forwards street and house reads and inserts to StreetsManager and HousesManager. Each record can
 * be fetched by its int ID or by its Guid SSF ID, and houses are listed by the int ID of their
 * street. Only StreetsAdd carries the Logger attribute, and only it records a user ID.
 */
namespace DaltaNia.Model
{
    using DaltaNia.Data;
    using DaltaNia.Manager;
    using System;
    using System.Collections.Generic;
    public class StreetsAndHousesModel
    {
        [Logger]
        public static void StreetsAdd(string name, string socr, string kladrCode, Guid ssfId, int userId)
        {
            StreetsManager.Add(name, socr, kladrCode, ssfId, userId);
        }

        public static Streets StreetsGetBySSFID(Guid ssfid)
        {
            return StreetsManager.GetBySSFID(ssfid);
        }

        public static List<Streets> StreetsGetAll()
        {
            return StreetsManager.GetAll();
        }

        public static Streets StreetsGetByID(int id)
        {
            return StreetsManager.GetByID(id);
        }

        public static void HousesAdd(int streetId, Guid ssfid, string number, string building, string stroen)
        {
            HousesManager.Add(streetId, ssfid, number, building, stroen);
        }

        public static List<Houses> HousesGetByStreetID(int streetID)
        {
            return HousesManager.GetByStreetID(streetID);
        }

        public static Houses HousesGetByID(int id)
        {
            return HousesManager.GetByID(id);
        }

        public static Houses HousesGetBySSFID(Guid ssfid)
        {
            return HousesManager.GetBySSFID(ssfid);
        }
    }
}
