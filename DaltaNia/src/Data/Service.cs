/*
 * Holds a service's name, ordering, soft-delete date and general flag, plus a set of prices and
 * percentages passed in at construction. Two read-only properties query ExServiceBindingModel by
 * this service's ID on every read: one turns each binding's ExServiceArticul into a string, and
 * the other returns the bindings themselves. Most members carry JsonIgnore, so Newtonsoft output
 * holds ID, Name, IsGeneral and ExServices. Writing ExServices runs the binding lookup during
 * serialization.
 */
using DaltaNia.Model;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DaltaNia.Data
{
    public class Service
    {
        private int _id;
        private string _name;
        private bool _isGeneral;
        private double _insurancePercent;


        private int _position;
        private DateTime? _deleteDate;

        public int ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public bool IsGeneral
        {
            get
            {
                return _isGeneral;
            }

            set
            {
                _isGeneral = value;
            }
        }

        [JsonIgnore]
        public string IsGeneralStr
        {
            get
            {
                if (_isGeneral)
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
        public double InsurancePercent
        {
            get
            {
                return _insurancePercent;
            }

            set
            {
                _insurancePercent = value;
            }
        }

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
        /// Reads ID at call time, so changing ID changes which bindings come back. An empty lookup
        /// yields an empty list, not null. Example: bindings whose articuls print as A and B give
        /// ["A", "B"].
        /// </summary>
        public List<string> ExServices
        {
            get
            {
                List<string> result = new List<string>();
                foreach(ExServiceBinding bind in ExServiceBindingModel.GetByServiceID(ID, false))
                {
                    result.Add(bind.ExServiceArticul.ToString());

                }
                return result;
            }
        }

        [JsonIgnore]
        public List<ExServiceBinding> ExServiceBindings
        {
            get
            {
                // Copies the lookup result into a new list, so callers can change it without
                // touching what the model returned.
                List<ExServiceBinding> result = new List<ExServiceBinding>();
                foreach (ExServiceBinding bind in ExServiceBindingModel.GetByServiceID(ID, false))
                {
                    result.Add(bind);

                }
                return result;
            }
        }

        /// <summary>
        /// Set only from the constructor argument; TariffContainsServiceName is assigned
        /// separately, and nothing here keeps the two consistent.
        /// </summary>
        [JsonIgnore]
        public int? TariffContainsServiceID;

        [JsonIgnore]
        public string TariffContainsServiceName;

        /// <summary>
        /// These price fields and CODPercent are public fields copied from the constructor with no
        /// range checks, so zero or negative values are kept.
        /// </summary>
        [JsonIgnore]
        public double PalletPrice;

        [JsonIgnore]
        public double SortPrice;

        [JsonIgnore]
        public double PackPrice;

        [JsonIgnore]
        public double ReturnDocumentsPrice;

        [JsonIgnore]
        public double EmptyTravelPrice;

        [JsonIgnore]
        public double CODPercent;

        /// <summary>
        /// The fourteen arguments include seven consecutive doubles, insurancePercent through
        /// codPercent. Because their types match, a caller that swaps palletPrice and sortPrice,
        /// for example, still compiles and stores the wrong prices.
        /// </summary>
        public Service(int id, string name, int position, DateTime? deleteDate, bool isGeneral, double insurancePercent,
            double palletPrice, double sortPrice, double packPrice, double returnDocumentsPrice, double emptyTravelPrice, double codPercent,
            int? tariffContainsServiceID, string tariffContainsServiceName
            )
        {

            this.TariffContainsServiceName = tariffContainsServiceName;
            this.TariffContainsServiceID = tariffContainsServiceID;


            this.PalletPrice = palletPrice;
            this.SortPrice = sortPrice; 
            this.PackPrice = packPrice;
            this.ReturnDocumentsPrice = returnDocumentsPrice;
            this.EmptyTravelPrice = emptyTravelPrice;
            this.CODPercent = codPercent;

            this.ID = id;
            this.Name = name;
            this.Position = position;
            this.DeleteDate = deleteDate;

            this.IsGeneral = isGeneral;
            this.InsurancePercent = insurancePercent;
        }

        
    }
}
