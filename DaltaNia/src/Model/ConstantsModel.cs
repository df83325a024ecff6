/*
 * Static facade that forwards every call unchanged to ConstantsManager and returns its result as
 * is. It covers converting between ConstantsArticul values and their strings, looking up Constants
 * by id, articul or scope and object id, and adding, updating and deleting them. It holds no state
 * and adds no checks, so null, missing or duplicate input is handled entirely by ConstantsManager.
 */
using DaltaNia.Manager;
using System.Collections.Generic;
using DaltaNia.Data;

namespace DaltaNia.Model
{
    public class ConstantsModel
    {
        public static string GetArticulStrDisplay(ConstantsArticul articul)
        {
            return ConstantsManager.GetArticulStrDisplay(articul);
        }
        public static ConstantsArticul GetArticul(string articulStr)
        {
            return ConstantsManager.GetArticul(articulStr);
        }
        public static string GetArticulStr(ConstantsArticul articul)
        {
            return ConstantsManager.GetArticulStr(articul);
        }
        /// <summary>
        /// Only the three mutating methods, Add, Upd and Del, carry the Logger attribute; none of
        /// the read methods do.
        /// </summary>
        [Logger]
        public static void Add(ConstantsArticul articul, string value, ConstantsScope scope, int? objectId, int userId)
        {
            ConstantsManager.Add(articul, value, scope, objectId, userId);
        }
        /// <summary>
        /// A null objectID is passed through unchanged, so what it matches is decided by
        /// ConstantsManager.
        /// </summary>
        public static List<Constants> GetByScopeAndObjectID(ConstantsScope scope, int? objectID)
        {
            return ConstantsManager.GetByScopeAndObjectID(scope, objectID);
        }
        [Logger]
        public static void Upd(int id, ConstantsArticul articul, string value, ConstantsScope scope, int? objectId, int userId)
        {
            ConstantsManager.Upd(id,   articul,   value,   scope,   objectId,   userId);
        }
        [Logger]
        public static void Del(int id, int userId)
        {
            ConstantsManager.Del(id, userId);
        }

        public static Constants GetByID(int id)
        {
            return ConstantsManager.GetByID(id);
        }
        public static Constants GetByArticul(ConstantsArticul articul)
        {
            return ConstantsManager.GetByArticul(articul);
        }
        public static System.Collections.Generic.List<Constants> GetAll()
        {
            return ConstantsManager.GetAll();
        }
        public static System.Collections.Generic.List<DaltaNia.Data.ConstantsArticul> GetAvaliableConstantsByScope(DaltaNia.Data.ConstantsScope scope)
        {
            return ConstantsManager.GetAvaliableConstantsByScope(scope);
        }
    }
}
