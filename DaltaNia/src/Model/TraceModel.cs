/*
 * Forwards trace queries, updates and scope-string conversions to TraceManager. Only Del adds a
 * rule of its own. Add, Upd and Del carry the Logger attribute and take the acting user ID.
 */
namespace DaltaNia.Model
{
    using DaltaNia.Data;
    using DaltaNia.Manager;
    using System;
    using System.Collections.Generic;
    public class TraceModel
    {
        [Logger]
        public static void Upd(int id, TraceScope scope, string name, string description, bool isActive, int userId)
        {
            TraceManager.Upd(id, scope, name, description, isActive, userId);
        }

        [Logger]
        public static void Add(TraceScope scope, string name, string description, bool isActive, int userId)
        {
            TraceManager.Add(scope, name, description, isActive, userId);
        }

        /// <summary>
        /// Deletion first loads the trace and refuses while CanDelete is false. It throws a plain
        /// Exception whose message gives the ID and CountTracedObjects. TraceManager.Del is reached
        /// only when the check passes.
        /// </summary>
        [Logger]
        public static void Del(int id, int userId)
        {
            Trace byID = TraceManager.GetByID(id);
            if (!byID.CanDelete)
            {
                throw new Exception(string.Concat(new object[] { "Трэйс ID=", id, " нельзя удалять. Т.к. ", byID.CountTracedObjects, " объектов в данный момент находятся в данном состоянии" }));
            }
            TraceManager.Del(id, userId);
        }

        public static Trace GetByID(int Id)
        {
            Trace byID = TraceManager.GetByID(Id);
            return byID;
        }

        public static List<Trace> GetByScope(TraceScope scope, bool onlyActive)
        {
            return TraceManager.GetByScope(scope, onlyActive);
        }

        public static List<Trace> GetAll(bool onlyActive)
        {
            return TraceManager.GetAll(onlyActive);
        }

        public static string GetScopeString(TraceScope scope)
        {
            return TraceManager.GetScopeString(scope);
        }

        public static string GetScopeStringDisplay(TraceScope scope)
        {
            return TraceManager.GetScopeStringDisplay(scope);
        }

        public static TraceScope GetFromScopeString(string scopeString)
        {
            return TraceManager.GetFromScopeString(scopeString);
        }
    }
}
