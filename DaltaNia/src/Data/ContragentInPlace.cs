using DaltaNia.Manager;

namespace DaltaNia.Data
{
    //привязка контрагента к месту
    public class ContragentInPlace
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
        /// PlaceID is interpreted only together with PlaceScope, since the same number can name a
        /// city, region or country.
        /// </summary>
        private int id;
        private int contragentId;
        private int placeId;
        private RegionsBindingScope placeScope;

        /// <summary>
        /// Внутренний ID
        /// </summary>
        public int ID { get { return id; } set { id = value; } }

        /// <summary>
        /// Внешний ID контрагента
        /// </summary>
        public int ContragentID { get { return contragentId; } set { contragentId = value; } }

        /// <summary>
        /// Внешний ID места
        /// </summary>
        public int PlaceID { get { return placeId; } set { placeId = value; } }

        /// <summary>
        /// Scope места
        /// </summary>
        public RegionsBindingScope PlaceScope { get { return placeScope; } set { placeScope = value; } }

        /// <summary>
        /// Names are taken as passed and are not rebuilt from PlaceID and PlaceScope.
        /// </summary>
        public ContragentInPlace(int id, 
            int contragentId, 
            int placeId, 
            RegionsBindingScope placeScope, 
            string placeName, 
            string fullPlaceName)
        {
            this.ID = id;
            this.ContragentID = contragentId;
            this.PlaceID = placeId;
            this.PlaceScope = placeScope;
            this.PlaceName = placeName;
            this.FullPlaceName = fullPlaceName;
        }
    }
}
