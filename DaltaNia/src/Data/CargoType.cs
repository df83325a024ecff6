/*
 * A cargo type record: name, whether weight is entered for it, sort position, soft-delete date and
 * a default flag. Members marked JsonIgnore are left out when Newtonsoft.Json serializes it:
 * position, delete date, and the derived flag and "Да"/"Нет" texts. JSON therefore carries
 * IsDefault, ID, Name and HaveWeight.
 */
using System;
using DaltaNia.Manager;
using DaltaNia.Model;
using Newtonsoft;
using Newtonsoft.Json;
namespace DaltaNia.Data
{
    /// <summary>
    /// Типы грузов
    /// </summary>
    public class CargoType
    {
        /// <summary>
        /// A public field rather than a property, yet Newtonsoft.Json still writes it, unlike its
        /// display text IsDefaultStr.
        /// </summary>
        public bool IsDefault;

        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Добавлять ли вес для этого типа
        /// </summary>
        public bool HaveWeight { get; set; }


        [JsonIgnore]
        public int Position { get; set; }

        [JsonIgnore]
        public DateTime? DeleteDate { get; set; }

        /// <summary>
        /// Deletion is soft: a type counts as deleted exactly when DeleteDate has a value, whatever
        /// that value is.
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

        /// <summary>
        /// Fixed Russian yes/no text for display, chosen only by the HaveWeight flag.
        /// </summary>
        [JsonIgnore]
        public string HaveWeightStr
        {
            get
            {
                if (HaveWeight)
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

        /// <summary>
        /// Copies the arguments without checks. Passing a non-null deleteDate yields an object
        /// whose IsDel is already true.
        /// </summary>
        public CargoType(int id,
            string name,
            bool haveWeight,
            int position,
            DateTime? deleteDate,
            bool isDefault
            )
        {
            this.IsDefault = isDefault;
            this.ID = id;
            this.Name = name;
            this.HaveWeight = haveWeight;
            this.Position = position;
            this.DeleteDate = deleteDate;
        }


    }
}
