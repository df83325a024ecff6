/*
 * Passes each courier-task fail-reason operation straight to CourierTaskFailReasonManager with the
 * same arguments, adding no checks or history entries of its own. The isDelivery flag chooses
 * which set of reasons GetAll returns. The acting user's ID is forwarded on add, update and
 * delete, while reads need none.
 */
namespace DaltaNia.Model
{
    using DaltaNia.Data;
    using DaltaNia.Manager;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class CourierTaskFailReasonModel
    {
        public static void Del(int id, int userId)
        {
            CourierTaskFailReasonManager.Del(id, userId);
        }

        public static List<CourierTaskFailReason> GetAll(bool isDelivery)
        {
            return CourierTaskFailReasonManager.GetAll(isDelivery);
        }

        public static CourierTaskFailReason GetByID(int id)
        {
            return CourierTaskFailReasonManager.GetByID(id);
        }

        public static void Upd(int id, string name, string description, bool isDelivery, bool isTrace, int userId)
        {
            CourierTaskFailReasonManager.Upd(id, name, description, isDelivery, isTrace, userId);
        }

        public static void Add(string name, string description, bool isDelivery, bool isTrace, int userId)
        {
            CourierTaskFailReasonManager.Add(name, description, isDelivery, isTrace, userId);
        }


    }
}
