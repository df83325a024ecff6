/*
 * Serves bill and other statuses, mostly by forwarding to StatusManager. Two rules are added here.
 * CanSetCourierTask allows a courier task only for bills in the delivery or fence status with no
 * active courier task. GetByScope narrows bill statuses for non-managers to a fixed short list.
 */
namespace DaltaNia.Model
{
    using DaltaNia.Data;
    using DaltaNia.Manager;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    public class StatusModel
    {
        public static Status GetByID(int id)
        {
            return StatusManager.GetByID(id);
        }

        public static Status GetByArticul(string articul, StatusScope scope)
        {
            return StatusManager.GetByArticul(articul, scope);
        }

        public static List<Status> GetAll()
        {
            return StatusManager.GetAll();
        }

        [Logger]
        public static void Upd(int id, string name, string articul, bool isActive, Color color, bool isTrace, StatusScope scope, int userId)
        {
            StatusManager.Upd(id, name, articul, isActive, color, isTrace, scope, userId);
        }

        [Logger]
        public static void Add(string name, string articul, bool isActive, Color color, bool isTrace, StatusScope scope, int userId)
        {
            StatusManager.Add(name, articul, isActive, color, isTrace, scope, userId);
        }

        /// <summary>
        /// The status check is case-insensitive through ToUpper. A null StatusArticul throws before
        /// any lookup. A count of active tasks of zero or less means no active courier task exists,
        /// so the bill qualifies.
        /// </summary>
        public static bool CanSetCourierTask(Bill bObj)
        {
            if ((bObj.StatusArticul.ToUpper() != "DELIVERY") && (bObj.StatusArticul.ToUpper() != "FENCE"))
            {
                return false;
            }
            List<CourierTask> source = CourierTaskManager.GetByObjectID(bObj.ID, CourierTaskObjectScope.Bill);
            if (source.Count<CourierTask>(p => p.Status == CourierTaskStatus.Active) <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For non-managers in Bill scope, returns at most three statuses in the fixed order
        /// delivery, transitcomplete, deliverydelay, skipping any that are not found. For example,
        /// without transitcomplete the result is [delivery, deliverydelay]. Matching here is
        /// case-sensitive, unlike CanSetCourierTask. Managers and other scopes get the full list
        /// from StatusManager.
        /// </summary>
        public static List<Status> GetByScope(StatusScope scope, bool isManager)
        {
            if (!isManager && (scope == StatusScope.Bill))
            {
                List<Status> byScope = StatusManager.GetByScope(scope);
                List<Status> list2 = new List<Status>();
                Status item = byScope.Find(p => p.Articul == "delivery");
                if (item != null)
                {
                    list2.Add(item);
                }
                Status status2 = byScope.Find(p => p.Articul == "transitcomplete");
                if (status2 != null)
                {
                    list2.Add(status2);
                }
                Status status3 = byScope.Find(p => p.Articul == "deliverydelay");
                if (status3 != null)
                {
                    list2.Add(status3);
                }
                return list2;
            }
            return StatusManager.GetByScope(scope);
        }

        public static List<Status> GetByScope(StatusScope scope)
        {
            return StatusManager.GetByScope(scope);
        }
    }
}
