/*
 * Describes a route type with a name, an articul and a default flag. Deletion is recorded by
 * DeleteDate instead of removal, and the string properties give yes/no display text.
 */
using System;

namespace DaltaNia.Data
{
    public class RouteType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Articul { get; set; }
        public bool IsDefault { get; set; }
        public DateTime? DeleteDate { get; set; }
        public bool IsDel
        {
            get
            {
                // True whenever DeleteDate holds any value, whatever the date; only null counts as
                // not deleted.
                if (DeleteDate == null)
                {
                    return false;
                }
                return true;
            }
        }
        public string IsDefaultStr
        {
            get
            {
                // Maps the default flag to a Russian "yes" or "no".
                if (IsDefault)
                {
                    return "Да";
                }
                return "Нет";
            }
        }

        public RouteType(int id, string name, string articul, bool isDefault, DateTime? deleteDate)
        {
            this.ID = id;
            this.Name = name;
            this.Articul = articul;
            this.IsDefault = isDefault;
            this.DeleteDate = deleteDate;
        }
    }
}
