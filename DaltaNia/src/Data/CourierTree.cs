/*
 * Holds one node of the courier tree as its caller gives it; nothing here links nodes, so the tree
 * shape comes only from matching each ParID against another node's ID.
 */
namespace DaltaNia.Data
{
    /// <summary>
    /// Узел дерева курьеров; ParID = null означает корень.
    /// </summary>
    public class CourierTree
    {
        private int id;
        private int? parId;
        private string name;
        private string description;
        private int position;
        /// <summary>
        /// Stored as passed in, not built from Name and the parents' names, so it changes only when
        /// set.
        /// </summary>
        private string fullName;
        private int couriersInBranch;
        /// <summary>
        /// Both counters are stored as given; nothing here keeps TotalCouriers at least as large as
        /// CouriersInBranch or updates either when couriers change.
        /// </summary>
        private int totalCouriers;

        public int ID { get { return id; } set { id = value; } }

        public int? ParID { get { return parId; } set { parId = value; } }

        public string Name { get { return name; } set { name = value; } }

        public string Description { get { return description; } set { description = value; } }

        public int Position { get { return position; } set { position = value; } }

        public string FullName { get { return fullName; } set { fullName = value; } }

        /// <summary>
        /// Курьеров в текущей ветви
        /// </summary>
        public int CouriersInBranch { get { return couriersInBranch; } set { couriersInBranch = value; } }

        /// <summary>
        /// Всего курьеров
        /// </summary>
        public int TotalCouriers { get { return totalCouriers; } set { totalCouriers = value; } }

        public CourierTree(int id, int? parId, string name, string description, int position, string fullName,
            int couriersInBranch, int totalCouriers)
        {
            this.ID = id;
            this.ParID = parId;
            this.Name = name;
            this.Description = description;
            this.Position = position;
            this.FullName = fullName;
            this.CouriersInBranch = couriersInBranch;
            this.TotalCouriers = totalCouriers;
        }
    }
}
