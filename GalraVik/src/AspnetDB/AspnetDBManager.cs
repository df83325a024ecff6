/*
 * Checks a login against the ASP.NET membership tables and returns the application's User for it,
 * or null. The login must match exactly one lowered user name, whose stored Password equals the
 * given one byte for byte as UTF-8, and the account must be approved and not locked out.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DaltaNia.Data;
using DaltaNia.Model;

namespace GalraVik.AspnetDB
{
  public class AspnetDBManager
  {
    public User TryToLogin(String login, String password)
    {
      var dbModel = new aspnetdbEntitiesApi();

      Boolean hasErrors = false;

      aspnet_Users user;

      try
      {
        user = dbModel.aspnet_Users.Single(p => p.LoweredUserName == login.ToLower());
      
        if (!CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(user.aspnet_Membership.Password), Encoding.UTF8.GetBytes(password)))
        {
          hasErrors = true;
        }
        else
        {
          if (!user.aspnet_Membership.IsApproved)
          {
            hasErrors = true;
          }
          else
          {
            if (user.aspnet_Membership.IsLockedOut)
            {
              hasErrors = true;
            }
          }
        }        
      }
      catch
      {
        // Any exception in the lookup, such as no user or several with that name, counts as a
        // failed login.
        hasErrors = true;
      }

      User retUser = null;

      if (!hasErrors)
      {
        retUser = UsersModel.GetByLogin(login);
      }

      return retUser;
    }
  }
}
