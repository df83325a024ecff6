using DaltaNia.Manager;

namespace DaltaNia.Data
{
    //привязка курьера к месту
    public class CourierInPlace
    {
        /// <summary>
        /// Фамилия Имя Отчество курьера
        /// </summary>
        public string CourierLFP;

        private int id;
        private int courierId;
        private int placeId;
        private RegionsBindingScope placeScope;

        /// <summary>
        /// Внутренний ID
        /// </summary>
        public int ID { get { return id; } set { id = value; } }

        /// <summary>
        /// Внешний ID курьера
        /// </summary>
        public int CourierID { get { return courierId; } set { courierId = value; } }

        /// <summary>
        /// Внешний ID места
        /// </summary>
        public int PlaceID { get { return placeId; } set { placeId = value; } }

        /// <summary>
        /// Scope места
        /// </summary>
        public RegionsBindingScope PlaceScope { get { return placeScope; } set { placeScope = value; } }

        public CourierInPlace(int id,
            int courierId,
            int placeId,
            RegionsBindingScope placeScope,
            string courierLFP)
        {
            this.ID = id;
            this.CourierID = courierId;
            this.PlaceID = placeId;
            this.PlaceScope = placeScope;
            this.CourierLFP = courierLFP;
        }
    }
}
