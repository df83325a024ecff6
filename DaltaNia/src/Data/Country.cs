/*
 * Models countries and their regions as a tree: a Country owns a list of Region objects, and each
 * Region owns a list of City objects, with ID and Name inherited from Place. Removed entries
 * remain in these lists with a DeleteDate set. A Region also stores its CountryID and reaches its
 * owning Country through CountryManager, which is a fresh lookup rather than a link up the tree.
 * Most members are marked JsonIgnore, so Newtonsoft output carries little beyond the inherited
 * members and a Region's CountryID.
 */
using DaltaNia.Manager;
using DaltaNia.Model;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DaltaNia.Data
{
    [Serializable]
    public class Country:Place
    {
        /// <summary>
        /// Public field, not a property, and set only by the constructor here; like the rest, it is
        /// left out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsRegionRequired;

        private int _position;
        private List<Region> _regions;
        private DateTime? _deleteDate;

        /// <summary>
        /// Номер в списке сортировки
        /// </summary>
        [JsonIgnore]
        public int Position
        {
            get
            {
                return _position;
            }

            set
            {
                _position = value;
            }
        }

        /// <summary>
        /// Области страны
        /// </summary>
        [JsonIgnore]
        public List<Region> Regions
        {
            get
            {
                return _regions;

            }

            set
            {
                _regions = value;
            }
        }

        /// <summary>
        /// Только активные регионы - т.к. сохраняется все, в том числе и удаленный, доп свойство для удобства работы
        /// </summary>
        [JsonIgnore]
        public List<Region> RegionsActive
        {
            get
            {
                // Builds a new list on each read, so adding to the result does not change Regions.
                // It throws ArgumentNullException if Regions is null. A region counts as active
                // when its IsDel is false, that is, when its DeleteDate is null.
                return Regions.Where(p => p.IsDel == false).ToList<Region>();
            }
        }

        /// <summary>
        /// Удален
        /// </summary>
        [JsonIgnore]
        public DateTime? DeleteDate
        {
            get
            {
                return _deleteDate;
            }

            set
            {
                _deleteDate = value;
            }
        }

        [JsonIgnore]
        public bool IsDel
        {
            get
            {
                if (DeleteDate.HasValue == false)
                    return false;
                else return true;
            }
        }

        /// <summary>
        /// Stores the regions list reference as passed, without copying, so later changes the
        /// caller makes to that list show up here.
        /// </summary>
        public Country(int id, string name, int position,
            DateTime? deleteDate, List<Region> regions, bool isRegionRequired)
        {
            this.ID = id;

            this.Name = name;
            this.Position = position;
            this.Regions = regions;
            this.DeleteDate = deleteDate;
            this.IsRegionRequired = isRegionRequired;
        }
    }

    [Serializable]
    public class Region:Place
    {
        private int _countryID;
        private int _position;
        private List<City> _cities;
        private DateTime? _deleteDate;

        /// <summary>
        /// Страна-владелец
        /// </summary>
        public int CountryID
        {
            get
            {
                return _countryID;
            }

            set
            {
                _countryID = value;
            }
        }

        /// <summary>
        /// Номер в списке сортировки
        /// </summary>
        [JsonIgnore]
        public int Position
        {
            get
            {
                return _position;
            }

            set
            {
                _position = value;
            }
        }

        /// <summary>
        /// Города регионов
        /// </summary>
        [JsonIgnore]
        public List<City> Cities
        {
            get
            {
                return _cities;
            }

            set
            {
                _cities = value;
            }
        }

        /// <summary>
        /// Только активные города - т.к. сохраняется все, в том числе и удаленный, доп свойство для удобства работы
        /// </summary>
        [JsonIgnore]
        public List<City> CitiesActive
        {
            get
            {
                // Same filter as Country.RegionsActive: a fresh list of the cities whose IsDel is
                // false. A null Cities makes this throw.
                return Cities.Where(p => p.IsDel == false).ToList<City>();
            }
        }

        /// <summary>
        /// Удален
        /// </summary>
        [JsonIgnore]
        public DateTime? DeleteDate
        {
            get
            {
                return _deleteDate;
            }

            set
            {
                _deleteDate = value;
            }
        }

        [JsonIgnore]
        public bool IsDel
        {
            get
            {
                if (DeleteDate.HasValue == false)
                    return false;
                else return true;
            }
        }

        /// <summary>
        /// Unlike Country, Region takes a CountryID instead of an object for its parent, so the
        /// parent is resolved later by the Country property.
        /// </summary>
        public Region(int id, int countryID, string name,  int position, DateTime? deleteDate, List<City> cities)
        {
            this.ID = id;

            this.Position = position;

            this.CountryID = countryID;
            this.Name = name;

            this.DeleteDate = deleteDate;
            this.Cities = cities;
        }

        [JsonIgnore]
        public Country Country
        {
            get
            {
                // Calls CountryManager on every read, with no caching here. JsonIgnore keeps
                // serialization from triggering the lookup.
                return CountryManager.GetById(CountryID, true);
            }
        }
    }
}
