/*
 * Passes user reads and writes through to Manager.UsersManager. The single-user lookups, by login
 * or by ID, also attach the user's roles from RoleModel and their place links from
 * Manager.UserInPlaceManager before returning the record. GetAllUserNames returns the manager's
 * dictionary unchanged, and AddOrUpdate forwards its four arguments under the Logger attribute.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PostSharp.Aspects;
using DaltaNia.Data;

namespace DaltaNia.Model
{
    public class UsersModel
    {
        public static Dictionary<Int32, String> GetAllUserNames()
        {
            return (Manager.UsersManager.GetAllUserNames());
        }

        public static DaltaNia.Data.User GetByLogin(String login)
        {
            return FillRolesAndPlaces(Manager.UsersManager.GetByLogin(login));
        }

        public static DaltaNia.Data.User GetByUserID(Int32 userId)
        {
            return FillRolesAndPlaces(Manager.UsersManager.GetByUserID(userId));
        }

        /// <summary>
        /// Заполняет роли и места найденного пользователя (null остаётся null)
        /// </summary>
        private static DaltaNia.Data.User FillRolesAndPlaces(DaltaNia.Data.User user)
        {
            if (user != null)
            {
                // Both extra lookups are keyed by the UserID of the record just loaded, so they
                // run only after the base lookup has succeeded.
                user.Roles = RoleModel.GetByUserID(user.UserID);
                user.UserInPlace = Manager.UserInPlaceManager.GetByUserId(user.UserID);
            }
            return user;
        }

        [Logger]
        public static void AddOrUpdate(Int32 userId, String login, String displayName, Int32 authorId)
        {
            Manager.UsersManager.AddOrUpdate(userId, login, displayName, authorId);
        }
    }
}
