/*
 * Represents one node in a tree of contragent groups, linked to its parent by ParID. Name,
 * description, position, full name and the two contragent counts are stored as supplied. Parent
 * and Child query ContragentTreeManager each time they are read, so walking the tree does a fresh
 * lookup at every step.
 */
using System.Collections.Generic;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    public class ContragentTree
    {
        private int id;
        private int? parId;
        private string name;
        private string description;
        private int position;
        private string fullName;
        private int contragentsInBranch;
        private int totalContragents;

        public int ID { get { return id; } set { id = value; } }

        public int? ParID { get { return parId; } set { parId = value; } }

        public ContragentTree Parent
        {
            // A null ParID marks a root and returns null without a lookup; otherwise the cast
            // cannot throw because null was handled first.
            get { if (ParID != null) return ContragentTreeManager.GetById((int)ParID); else return null; }
        }

        public List<ContragentTree> Child
        {
            // Passes this node's ID to GetByParID, so the list is rebuilt on every read and never
            // cached in the node.
            get { return ContragentTreeManager.GetByParID(ID); }
        }

        public string Name { get { return name; } set { name = value; } }

        public string Description { get { return description; } set { description = value; } }

        public int Position { get { return position; } set { position = value; } }

        public string FullName { get { return fullName; } set { fullName = value; } }

        /// <summary>
        /// Контрагентов в текущей ветви
        /// </summary>
        public int ContragentsInBranch { get { return contragentsInBranch; } set { contragentsInBranch = value; } }

        /// <summary>
        /// Всего контрагентов
        /// </summary>
        public int TotalContragents { get { return totalContragents; } set { totalContragents = value; } }

        /// <summary>
        /// Строка вида "2/7", где 2 - количество контрагентов в данной ветви, а 7 - всего контрагентов
        /// </summary>
        public string TotalContragentsStr
        {
            get { return this.ContragentsInBranch.ToString() + "/" + this.TotalContragents.ToString(); }
        }

        /// <summary>
        /// fullName comes before position in the parameter list, the reverse of the property order
        /// above.
        /// </summary>
        public ContragentTree(int id, int? parId, string name, string description, string fullName, int position,
            int contragentsInBranch, int totalContragents)
        {
            this.ID = id;
            this.ParID = parId;
            this.Name = name;
            this.Description = description;
            this.FullName = fullName;
            this.Position = position;
            this.ContragentsInBranch = contragentsInBranch;
            this.TotalContragents = totalContragents;
        }
    }
}
