/*
 * Holds one courier's record and builds its display name: LFP, FullName and ToString all return
 * the same string, produced on each read by the static GetLFP, which CourierTask also calls to
 * name the courier of a task. A set DeleteDate marks the courier as deleted, and the constructor
 * leaves it null unless one is passed.
 */
using System;

namespace DaltaNia.Data
{
    /// <summary>
    /// Курьер; непустая DeleteDate означает удалённого курьера.
    /// </summary>
    public class Courier
    {
        private int id;
        private int? courierTreeId;
        private string lastName;
        private string firstName;
        private string patronymic;
        private string description;
        private DateTime? deleteDate;

        public int ID { get { return id; } set { id = value; } }

        /// <summary>
        /// Ветвь дерева курьеров (null - вне дерева)
        /// </summary>
        public int? CourierTreeID { get { return courierTreeId; } set { courierTreeId = value; } }

        public string LastName { get { return lastName; } set { lastName = value; } }

        public string FirstName { get { return firstName; } set { firstName = value; } }

        public string Patronymic { get { return patronymic; } set { patronymic = value; } }

        public string Description { get { return description; } set { description = value; } }

        public DateTime? DeleteDate { get { return deleteDate; } set { deleteDate = value; } }

        /// <summary>
        /// Фамилия Имя Отчество; пустые части пропускаются
        /// </summary>
        public string LFP
        {
            get { return GetLFP(LastName, FirstName, Patronymic); }
        }

        /// <summary>
        /// Полное имя курьера
        /// </summary>
        public string FullName
        {
            get { return LFP; }
        }

        /// <summary>
        /// Номер для штрихкода на печатных формах (записывается числом)
        /// </summary>
        public string PrintID
        {
            // Uses the default int ToString, so an ID of 42 prints as "42".
            get { return ID.ToString(); }
        }

        /// <summary>
        /// Склеивает фамилию, имя и отчество через пробел, пропуская пустые части
        /// </summary>
        public static string GetLFP(string lastName, string firstName, string patronymic)
        {
            // Starts empty so the separator goes in only before the second and later kept parts;
            // when all three parts are null, empty or whitespace, the result stays an empty string
            // rather than null.
            string result = String.Empty;
            foreach (string part in new string[] { lastName, firstName, patronymic })
            {
                if (!String.IsNullOrWhiteSpace(part))
                    result += (result.Length > 0 ? " " : String.Empty) + part.Trim();
            }
            return result;
        }

        public Courier(int id, int? courierTreeId, string lastName, string firstName, string patronymic,
            string description, DateTime? deleteDate = null)
        {
            this.ID = id;
            this.CourierTreeID = courierTreeId;
            this.LastName = lastName;
            this.FirstName = firstName;
            this.Patronymic = patronymic;
            this.Description = description;
            this.DeleteDate = deleteDate;
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
