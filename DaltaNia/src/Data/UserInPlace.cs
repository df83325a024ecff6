using DaltaNia.Manager;

namespace DaltaNia.Data
{
    //привязка пользователя к месту
    public class UserInPlace
    {
        /// <summary>
        /// Название места
        /// </summary>
        public string PlaceName;

        /// <summary>
        /// Полное имя места
        /// </summary>
        public string FullPlaceName;

        /// <summary>
        /// Место проживания (null - не указано)
        /// </summary>
        public bool? IsResidentPlace;

        private int id;
        private int userId;
        private int placeId;
        private RegionsBindingScope placeScope;

        /// <summary>
        /// Внутренний ID
        /// </summary>
        public int ID { get { return id; } set { id = value; } }

        /// <summary>
        /// Внешний ID пользователя
        /// </summary>
        public int UserID { get { return userId; } set { userId = value; } }

        /// <summary>
        /// Внешний ID места
        /// </summary>
        public int PlaceID { get { return placeId; } set { placeId = value; } }

        /// <summary>
        /// Scope места
        /// </summary>
        public RegionsBindingScope PlaceScope { get { return placeScope; } set { placeScope = value; } }

        public UserInPlace(int id,
            int userId,
            int placeId,
            RegionsBindingScope placeScope,
            string placeName,
            string fullPlaceName,
            bool? isResidentPlace)
        {
            this.ID = id;
            this.UserID = userId;
            this.PlaceID = placeId;
            this.PlaceScope = placeScope;
            this.PlaceName = placeName;
            this.FullPlaceName = fullPlaceName;
            this.IsResidentPlace = isResidentPlace;
        }

        public override string ToString()
        {
            return FullPlaceName;
        }
    }
}
