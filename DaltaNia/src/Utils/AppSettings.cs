/*
 * Returns the admin page URL from appSettings, or null when the key is absent.
 */
using System;
using System.Configuration;
using System.Web;

namespace DaltaNia.Utils
{
    public class AppSettings
    {
        public static String AdminPageUrl
        {
            get { return (ConfigurationManager.AppSettings["TelbeNix_AdminPage"]); }
        }
    }
}
