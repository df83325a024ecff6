/*
 * Thin static facade over Manager.ExServiceBindingManager for bindings between a service and an
 * external-service articul. Conversions between articul values and their string forms, add,
 * update, delete and lookups all pass straight through. The mutating calls carry the Logger
 * aspect, so each is logged before it runs. GetByServiceID is the one method with its own logic:
 * it can hide private bindings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace DaltaNia.Model
{
    public class ExServiceBindingModel
    {

        public static Data.ExServiceArticul GetExServiceArticul(string exServiceArticulStr)
        {
            return Manager.ExServiceBindingManager.GetExServiceArticul(exServiceArticulStr);
        }

        public static string GetExServiceArticulStr(Data.ExServiceArticul exServiceArticul)
        {
            return Manager.ExServiceBindingManager.GetExServiceArticulStr(exServiceArticul);
        }

        public static string GetExServiceArticulStrDisplay(Data.ExServiceArticul exServiceArticul)
        {
            return Manager.ExServiceBindingManager.GetExServiceArticulStrDisplay(exServiceArticul);
        }

        /// <summary>
        /// Logger records this call with its arguments; userId is the last argument, so the aspect
        /// logs it as the agent ID.
        /// </summary>
        [Logger]
        public static void Add(int serviceID, Data.ExServiceArticul exServiceArticul, bool computeByServiceTarif, bool isPrivate, int userId)
        {
            Manager.ExServiceBindingManager.Add(serviceID, exServiceArticul, computeByServiceTarif, isPrivate, userId);
        }

        [Logger]
        public static void Upd(int id, int serviceID, Data.ExServiceArticul exServiceArticul, bool computeByServiceTarif, bool isPrivate, int userId)
        {
            Manager.ExServiceBindingManager.Upd(id, serviceID, exServiceArticul, computeByServiceTarif, isPrivate, userId);
        }

        public static Data.ExServiceBinding GetByID(int id)
        {
            return Manager.ExServiceBindingManager.GetByID(id);
        }

        public static Data.ExServiceBinding GetByServiceIDAndArticul(int serviceId, Data.ExServiceArticul exServiceArticul)
        {
            return Manager.ExServiceBindingManager.GetByServiceIDAndArticul(serviceId,exServiceArticul);
        }

        public static List<Data.ExServiceBinding> GetByServiceID(int serviceID, bool showIsPrivate)
        {
            List<Data.ExServiceBinding> list = Manager.ExServiceBindingManager.GetByServiceID(serviceID);
            // When showIsPrivate is false, bindings with IsPrivate set are filtered out of the
            // manager's list; otherwise the list is returned as is.
            if (!showIsPrivate)
            {
                return list.Where(p => !p.IsPrivate).ToList();
            }
            else
            {
                return list;
            }
        }

        [Logger]
        public static void Del(int id, int userId)
        {
            Manager.ExServiceBindingManager.Del(id, userId);
        }
    }
}
