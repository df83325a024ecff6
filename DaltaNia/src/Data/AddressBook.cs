using DaltaNia.Manager;

namespace DaltaNia.Data
{
    /// <summary>
    /// Адресная книга для клиентов и других контрагентов.
    /// </summary>
    public class AddressBook
    {
        /// <summary>
        /// Id записи.
        /// </summary>
        public int ID;

        /// <summary>
        /// Id клиента или агента, в чьей адресной книге находится запись.
        /// </summary>
        public int SenderID;

        /// <summary>
        /// Id получателя.
        /// </summary>
        public int? ReciverID;

        /// <summary>
        /// Id населенного пункта.
        /// </summary>
        public int? PlaceToID;

        /// <summary>
        /// Уровень доставки.
        /// </summary>
        public RegionsBindingScope? PlaceToScope;

        /// <summary>
        /// Адрес доставки.
        /// </summary>
        public string ContactAddress;

        /// <summary>
        /// Контактное лицо для текущей адресной записи. 
        /// </summary>
        public string ContactName;

        /// <summary>
        /// Email для текущей адресной записи. 
        /// </summary>
        public string ContactEMail;

        /// <summary>
        /// Телефон для текущей адресной записи.
        /// </summary>
        public string ContactPhone;

        /// <summary>
        /// Комментарий.
        /// </summary>
        public string Description;

        /// <summary>
        /// Имя клиента или агента, в чьей адресной книге находится запись.
        /// </summary>
        public string SenderName;

        /// <summary>
        /// Имя получателя.
        /// </summary>
        public string ReciverName;

        /// <summary>
        /// Короткое имя населенного пункта доставки.
        /// </summary>
        public string ToName;

        /// <summary>
        /// Полное имя населенного пункта доставки.
        /// </summary>
        public string FullToName;

        /// <summary>
        /// Поле для хранения адреса.
        /// </summary>
        public string Addressee;

        /// <summary>
        /// Тип записи.
        /// </summary>
        public AddressBookScope Scope;

        /// <summary>
        /// Строка для поиска по всем полям.
        /// </summary>
        public string SearchString
        {
            get
            {
                // Null fields concatenate as empty strings, so the result is never null; a record
                // with every field null yields eight spaces. The space separators keep words from
                // adjacent fields apart, so a search term cannot match across the boundary of two
                // fields.
                return ContactName + " " +
                    ContactAddress + " " +
                    ContactEMail + " " +
                    ContactPhone + " " +
                    ReciverName + " " +
                    SenderName + " " +
                    FullToName + " " +
                    Description + " " +
                    Addressee;
            }
        }

        /// <summary>
        /// Display text for Scope comes from AddressBookManager. It is computed on every read, so
        /// it always matches the current Scope.
        /// </summary>
        public string ScopeDisplay
        {
            get
            {
                return AddressBookManager.GetAddressBookScopeStringDisplay(Scope);
            }
        }

        /// <summary>
        /// String form of Scope from AddressBookManager, kept apart from ScopeDisplay. It is
        /// recomputed on each read, like ScopeDisplay.
        /// </summary>
        public string ScopeString
        {
            get
            {
                return AddressBookManager.GetAddressBookScopeString(Scope);
            }
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public AddressBook(
            int id,
            int senderId,
            int? reciverId,
            int? placeToId,
            RegionsBindingScope? placeToScope,
            string contactAddress,
            string contactName,
            string contactEMail,
            string contactPhone,
            string description,
            string senderName,
            string reciverName,
            string toName,
            string fullToName,
            string addressee,
            AddressBookScope scope)
        {
            // Every argument is stored as given, with no check. Nullable ids and a null
            // PlaceToScope stay null, and strings may be null.
            this.ID = id;
            this.SenderID = senderId;
            this.ReciverID = reciverId;
            this.PlaceToID = placeToId;
            this.PlaceToScope = placeToScope;
            // ContactEMail is assigned before ContactName, unlike the parameter order. That is
            // harmless because each assignment is independent.
            this.ContactAddress = contactAddress;
            this.ContactEMail = contactEMail;
            this.ContactName = contactName;
            this.ContactPhone = contactPhone;
            this.Description = description;
            this.SenderName = senderName;
            this.ReciverName = reciverName;
            this.ToName = toName;
            this.FullToName = fullToName;
            this.Addressee = addressee;
            this.Scope = scope;
        }
    }
}
