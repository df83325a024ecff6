/*
 * A city, built on Place, so it inherits ID, Name and a Scope that reports City for this type. It
 * adds the owning region's ID, a sort position, a default flag and a soft-delete date, each behind
 * a plain backing field. Its Region is fetched from RegionManager on each read. Only RegionID and
 * the inherited ID and Name reach Newtonsoft.Json output. The other members are JsonIgnore.
 */
using System;
using DaltaNia.Manager;
using DaltaNia.Model;
using Newtonsoft;
using Newtonsoft.Json;

namespace DaltaNia.Data
{
    /// <summary>
    /// Город
    /// </summary>
    [Serializable]
    public class City : Place
    {
        private int _RegionID;
        private int _Position;
        private bool _IsDefault;
        private DateTime? _DeleteDate;

        public int RegionID
        {
            get { return _RegionID; }
            set { _RegionID = value; }
        }

        [JsonIgnore]
        public int Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        [JsonIgnore]
        public bool IsDefault
        {
            get { return _IsDefault; }
            set { _IsDefault = value; }
        }

        [JsonIgnore]
        public string IsDefaultStr
        {
            get
            {
                if (IsDefault)
                {
                    return "Да";
                }
                else
                {
                    return "Нет";
                }
            }
        }

        [JsonIgnore]
        public DateTime? DeleteDate
        {
            get { return _DeleteDate; }
            set { _DeleteDate = value; }
        }

        /// <summary>
        /// Same soft-delete rule as CargoType: true as soon as DeleteDate holds any value.
        /// </summary>
        [JsonIgnore]
        public bool IsDel
        {
            get
            {
                if (!DeleteDate.HasValue)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public City(
int id,
int regionID,
string name,
int position,
bool isDefault,
DateTime? deleteDate
)
        {
            // The constructor writes _RegionID directly but sets the other members through their
            // properties. Those setters only store the value, so both paths have the same effect.
            this.ID = id;
            this._RegionID = regionID;
            this.Name = name;
            this.Position = position;
            this.DeleteDate = deleteDate;
            this.IsDefault = isDefault;

        }

        [JsonIgnore]
        public Region Region
        {
            get
            {
                // Looked up anew on every access, using RegionID as it is at that moment. Nothing
                // is cached in the city.
                return RegionManager.GetById(RegionID,true);
            }
        }



    }
}
