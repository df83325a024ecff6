/*
 * Holds one named project that belongs to a contragent, identified by its own ID and the
 * contragent's ID.
 */
namespace DaltaNia.Data
{
    /// <summary>
    /// Проект контракгента
    /// </summary>
    public class ContragentProjects
    {
        private int id;
        private int contragentId;
        private string name;

        /// <summary>
        /// ID
        /// </summary>
        public int ID { get { return id; } set { id = value; } }

        /// <summary>
        /// Id Контрагента
        /// </summary>
        public int ContragentID { get { return contragentId; } set { contragentId = value; } }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get { return name; } set { name = value; } }

        public ContragentProjects(int id, int contragentId, string name)
        {
            this.ID = id;
            this.ContragentID = contragentId;
            this.Name = name;
        }


        /// <summary>
        /// Returns Name, so formatting or concatenating the object shows the project name; a null
        /// Name makes this return null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
