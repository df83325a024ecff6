/*
 * Exposes role operations as static methods that pass straight through to RoleManager. The calls
 * that change data (Add, AddRoleToUser, DelRoleToUser) carry the Logger attribute and take the
 * acting user's id as a last argument. IsUserInRole is the only method with its own logic, and it
 * is built on GetByUserID and GetRoleArticulString.
 */
using System.Collections.Generic;

using DaltaNia.Data;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    public class RoleModel
    {
        public static RoleArticul GetRoleArticul(string roleArticulStr)
        {
            return RoleManager.GetRoleArticul(roleArticulStr);
        }

        public static string GetRoleArticulString(RoleArticul roleArticul)
        {
            return RoleManager.GetRoleArticulString(roleArticul);
        }

        [Logger]
        public static void Add(RoleArticul articul, int userId)
        {
            RoleManager.Add(articul, userId);
        }

        [Logger]
        public static void AddRoleToUser(int userID, int roleID, int authorId)
        {
            RoleManager.AddRoleToUser(userID, roleID, authorId);
        }

        [Logger]
        public static void DelRoleToUser(int userId, int roleId, int authorId)
        {
            RoleManager.DelRoleToUser(userId, roleId, authorId);
        }

        public static List<Role> GetAll()
        {
            return RoleManager.GetAll();
        }

        public static List<Role> GetByUserID(int userId)
        {
            return RoleManager.GetByUserID(userId);
        }
        
        public static List<Role> GetNonBindedRolesByUserID(int userId)
        {
            return RoleManager.GetNonBindedRolesByUserID(userId);
        }

        public static Role GetByID(int id)
        {
            return RoleManager.GetByID(id);
        }

        public static Role GetByArticul(RoleArticul articul)
        {
            return RoleManager.GetByArticul(articul);
        }

        // Может ли пользователь работать в этом разделе
        public static bool IsUserInRole(int userId, RoleArticul articul)
        {
            // Loads every role bound to the user. An empty list makes the Find below return null,
            // so the result is false.
            List<Role> roles = GetByUserID(userId);

            string articulStr = GetRoleArticulString(articul);

            // Roles are matched by the string form of their articul, not by the enum value, so two
            // articuls that map to the same string count as the same role.
            if (roles.Find(p => RoleModel.GetRoleArticulString(p.Articul) == articulStr) != null)
                return true;
            return false;
        }
    }
}
