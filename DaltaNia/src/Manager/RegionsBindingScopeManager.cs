/*
 * Converts RegionsBindingScope values to and from the text form used in stored procedure
 * parameters and result columns.
 */
using System;
using DaltaNia.Data;

namespace DaltaNia.Manager
{
    public class RegionsBindingScopeManager
    {
        /// <summary>
        /// City, Country and Region map to their names. Any other value returns an empty string,
        /// which GetScope reads back as City.
        /// </summary>
        public static String GetScopeString(RegionsBindingScope scope)
        {
            String scopeStr = String.Empty;

            switch (scope)
            {
                case RegionsBindingScope.City:
                    scopeStr = "City";
                    break;
                case RegionsBindingScope.Country:
                    scopeStr = "Country";
                    break;
                case RegionsBindingScope.Region:
                    scopeStr = "Region";
                    break;
            }

            return scopeStr;
        }

        /// <summary>
        /// Matching ignores case through ToUpper, so "city" gives City. Unknown text falls back to
        /// City, and a null argument throws NullReferenceException.
        /// </summary>
        public static RegionsBindingScope GetScope(String scopeStr)
        {
            RegionsBindingScope scope = RegionsBindingScope.City;

            switch (scopeStr.ToUpper())
            {
                case "CITY":
                    scope = RegionsBindingScope.City;
                    break;
                case "REGION":
                    scope = RegionsBindingScope.Region;
                    break;
                case "COUNTRY":
                    scope = RegionsBindingScope.Country;
                    break;
            }

            return scope;
        }
    }
}
