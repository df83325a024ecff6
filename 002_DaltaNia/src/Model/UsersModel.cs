using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PostSharp.Aspects;
using DaltaNia.Data;
using PostSharp.Aspects.Advices;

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
            return (Manager.UsersManager.GetByLogin(login));
        }

        public static DaltaNia.Data.User GetByUserID(Int32 userId)
        {
            return (Manager.UsersManager.GetByUserID(userId));
        }

        /// <summary>
        /// Only this save carries the PostSharp [Logger] aspect; the lookups above pass straight
        /// through to Manager.UsersManager.
        /// </summary>
        [Logger]
        public static void AddOrUpdate(Int32 userId, String login, String displayName, Int32 authorId)
        {
            Manager.UsersManager.AddOrUpdate(userId, login, displayName, authorId);
        }
    }
}
