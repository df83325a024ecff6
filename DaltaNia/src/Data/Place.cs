/*
 * Base for cities, regions and countries: an ID and a name. Scope tells which kind an instance is,
 * and ToString returns the name.
 */
using System;
using DaltaNia.Manager;
using DaltaNia.Model;
using Newtonsoft;
using Newtonsoft.Json;

namespace DaltaNia.Data
{
    /// <summary>
    /// Место (город, регион или страна)
    /// </summary>
    [Serializable]
    public class Place
    {
        public int ID;

        public string Name { get; set; }

        [JsonIgnore]
        public RegionsBindingScope Scope
        {
            get
            {
                // Compares the exact runtime type. Only City and Region instances map to their own
                // scopes; a plain Place, or any other subclass, reports Country.
                if (GetType() == typeof(City))
                {
                    return RegionsBindingScope.City;
                }
                else if (GetType() == typeof(Region))
                {
                    return RegionsBindingScope.Region;
                }
                else
                {
                    return RegionsBindingScope.Country;
                }
            }
        }

        /// <summary>
        /// Returns Name as is, so a place with no name converts to null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public Place()
        {
        }
    }
}
