/*
 * Checks logins against the ASP.NET membership tables like the GalraVik manager, but also sets a
 * Russian message in the out parameter saying why a login failed. GetPassword reads a user's
 * stored Password. Both find the user with Single on the lowered name, so a missing or duplicate
 * user throws and is caught. GetPassword then returns null, and TryToLogin reports the user as not
 * found.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalreTor.AspnetDB;
using GalraVik.AspnetDB;
using DaltaNia.Data;
using DaltaNia.Model;

namespace GalreTor.AspnetDB
{
    public class AspnetDBManager
    {
        public string GetPassword(string login)
        {
            aspnetdbEntitiesApi aspnetdb = new aspnetdbEntitiesApi();

            try
            {
                var item = aspnetdb.aspnet_Users.Single(p => 
                    p.LoweredUserName == login.ToLower());

                return item.aspnet_Membership.Password;
            }
            catch
            {
                return null;
            }
        }

        public User TryToLogin(string login, string password, out string message)
        {
            aspnetdbEntitiesApi aspnetdb = new aspnetdbEntitiesApi();

            bool isError = false;
            message = null;
            User retUser = null;
            try
            {
                var item = aspnetdb.aspnet_Users.Single(p =>
                    p.LoweredUserName == login.ToLower());

                //пароли сошлись
                if (CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(item.aspnet_Membership.Password), Encoding.UTF8.GetBytes(password)))
                {
                    //пользователь не утвержден
                    if (item.aspnet_Membership.IsApproved == false)
                    {
                        isError = true;
                        message = "Пользовтель не утвержден";
                    }

                    //Пользователь заблокирован
                    if (item.aspnet_Membership.IsLockedOut == true)
                    {
                        isError = true;
                        message = "Пользователь заблокирован";
                    }
                }
                else
                {
                    isError = true;
                    message = "Пароль указан неверно";
                }

            }
            catch
            {
                // Every exception in the try yields the not-found message, not only a missing
                // user.
                isError = true;
                message = "Пользователь с таким логином не найден";
            }

            // A User is loaded only when no check failed; otherwise the caller gets null and the
            // message holds the last reason set.
            if (isError == false)
            {
                retUser = UsersModel.GetByLogin(login);     
            }

            return retUser;
        }
    }
}
