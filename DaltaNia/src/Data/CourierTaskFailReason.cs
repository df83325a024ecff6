/*
 * Holds one reason a courier task was not done, set through the constructor and changeable later
 * through plain properties. The two flags are stored apart, so one reason can be marked for both
 * kinds of task, for one, or for neither.
 */
namespace DaltaNia.Data
{
    /// <summary>
    /// Причина невыполнения задания курьеру; IsDelivery и IsTrace - независимые признаки
    /// (доставка / забор).
    /// </summary>
    public class CourierTaskFailReason
    {
        private int id;
        private string name;
        private string description;
        private bool isDelivery;
        private bool isTrace;

        public int ID { get { return id; } set { id = value; } }

        public string Name { get { return name; } set { name = value; } }

        public string Description { get { return description; } set { description = value; } }

        public bool IsDelivery { get { return isDelivery; } set { isDelivery = value; } }

        public bool IsTrace { get { return isTrace; } set { isTrace = value; } }

        /// <summary>
        /// Arguments map to the properties of the same name, in order.
        /// </summary>
        public CourierTaskFailReason(int id, string name, string description, bool isDelivery, bool isTrace)
        {
            this.ID = id;
            this.Name = name;
            this.Description = description;
            this.IsDelivery = isDelivery;
            this.IsTrace = isTrace;
        }
    }
}
