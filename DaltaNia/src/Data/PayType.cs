/*
 * Describes one payment type with ID, name, default flag and optional delete date. With
 * Newtonsoft.Json, only ID, Name and IsDefault are serialized; the other members carry JsonIgnore.
 */
using System;
using DaltaNia.Manager;
using System.Data.SqlClient;

namespace DaltaNia.Data
{
    public class PayType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string Articul { get; set; }
        public bool IsDefault { get; set; }
        [Newtonsoft.Json.JsonIgnore]  
        public DateTime? DeleteDate { get; set; }
        [Newtonsoft.Json.JsonIgnore]  
        public bool IsDel { get {
            if (DeleteDate == null) return false; else return true;
        } }
        [Newtonsoft.Json.JsonIgnore]  
        public string IsDefaultStr { 
            get 
            { 
                if (this.IsDefault) return "Да"; else return "Нет"; 
            } 
        }

        public PayType(int id, string name, string articul, bool isDefault, DateTime? deleteDate)
        {
            this.ID = id;
            this.Name = name;
            this.Articul = articul;
            this.IsDefault = isDefault;
            this.DeleteDate = deleteDate;
        }
    }
}
