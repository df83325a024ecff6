/*
 * A house on a street, identified by its own ID, the street's ID and a Guid named SSFID. It holds
 * number, building (корпус) and structure (строение) parts. FullName joins those parts into one
 * address string each time it is read.
 */
using System;
using System.Linq;
using System.Text;
using DaltaNia.Manager;
using DaltaNia.Model;
using Newtonsoft;
using Newtonsoft.Json;
namespace DaltaNia.Data
{
    public class Houses
    {
        public int ID;

        public int StreetID;

        public Guid SSFID;

        /// <summary>
        /// Номер дома
        /// </summary>
        public string Number;

        /// <summary>
        /// Корпус
        /// </summary>
        public string Building;

        /// <summary>
        /// Строение
        /// </summary>
        public string Stroen;

        /// <summary>
        /// Полное название
        /// </summary>
        public string FullName
        {
            get
            {
                // With Number "12", Building "3" and Stroen "1" this gives "12 корп. 3 стр. 1". A
                // null Building or Stroen drops its label, but an empty string still appends the
                // label with nothing after it.
                StringBuilder sb = new StringBuilder();

                sb.Append(Number);
                if (Building != null)
                    sb.Append(" корп. " + Building);
                if (Stroen != null)
                    sb.Append(" стр. " + Stroen);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Stores the parts as given. Null is how a missing building or structure is represented,
        /// which is what FullName tests for.
        /// </summary>
        public Houses(int id, int streetID, Guid ssfid, string number, string building, string stroen
            )
        {
            this.ID = id;
            this.StreetID = streetID;
            this.SSFID = ssfid;
            this.Number = number;
            this.Building = building;
            this.Stroen = stroen;
        }
    }
}
