/*
 * Holds one shipment record as plain fields and derives display text, timestamps and checks from
 * them on each read. The long constructor fills every stored value in one call; the short one sets
 * only four, and the rest keep their defaults. Derived getters read other members: place-name
 * parts come from splitting the full place names, Discount combines the prices with an insurance
 * value from ServiceTarifModel, and the weight getters delegate to BillModel. Status, Service,
 * CargoType, Request, PayType, PrevStatus and Trace hold no object of their own; each read passes
 * the stored ID to a manager, so the object caches nothing.
 */
using System;
using System.Drawing;
using DaltaNia.Model;
using DaltaNia.Manager;
using DaltaNia.Utils;

namespace DaltaNia.Data
{
    /// <summary>
    /// Serializable covers the fields, including the hidden backing fields of the auto-properties.
    /// The lookup properties store nothing, so after deserialization related objects are fetched
    /// again from their IDs.
    /// </summary>
    [Serializable]
    public class Bill
    {
        private string _ProjectName;
        public string ProjectName
        {
            get { return _ProjectName; }
            set { _ProjectName = value; }
        }
        /// <summary>
        /// True only when three conditions hold together: the status articul is TRANSITCOMPLETE or
        /// DELIVERY, SetStatusTime has a value, and more than 36 hours have passed since that time.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                // The articul is upper-cased before comparing, so "Delivery" also matches. Elapsed
                // time is measured against the local DateTime.Now. Example: status set at 10:00 on
                // one day and read at 23:00 the next day gives 37 hours, so the result is true. At
                // exactly 36 hours it is false, because the test is strictly greater. A null
                // StatusArticul throws at ToUpper before the time is checked.
                if ((this.StatusArticul.ToUpper() == "TRANSITCOMPLETE" || this.StatusArticul.ToUpper() == "DELIVERY") && this.SetStatusTime.HasValue && (DateTime.Now - this.SetStatusTime.Value).TotalHours > 36)
                    return true;
                else
                    return false;
            }
        }

        #region Обязательные поля

        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        private int _ID;
        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        /// <summary>
        /// Уникальный публичный идентификатор (Номер накладной)
        /// </summary>
        private string _IDPub;
        /// <summary>
        /// Уникальный публичный идентификатор (Номер накладной)
        /// </summary>
        public string IDPub
        {
            get { return _IDPub; }
            set { _IDPub = value; }
        }

        /// <summary>
        /// Дата создания
        /// </summary>
        private DateTime _CreateDate;
        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime CreateDate
        {
            get { return _CreateDate; }
            set { _CreateDate = value; }
        }

        /// <summary>
        /// Дата создания
        /// </summary>
        public double CreateDateTimestamp
        {
            get
            {
                // Computed on each read, so it always follows the current CreateDate. The unit and
                // the conversion come from Utils.GetTimeStamp.
                return Utils.Utils.GetTimeStamp(CreateDate);
            }
        }

        /// <summary>
        /// Уникальный идентификатор заявки
        /// </summary>
        private int _RequestID;
        /// <summary>
        /// Уникальный идентификатор заявки
        /// </summary>
        public int RequestID
        {
            get { return _RequestID; }
            set { _RequestID = value; }
        }
        /// <summary>
        /// наименование заявки
        /// </summary>
        public string RequestName
        {
            get
            {
                // C# concatenation turns null into an empty string. A null ClientName with a short
                // place name of "X" therefore gives " / из: X" rather than throwing.
                return ClientName + " / из: " + PlaceFromNameShort;
            }
        }
        /// <summary>
        /// Уникальный идентификатор локации, куда прибыл груз
        /// </summary>
        private int? _PlaceToID;
        /// <summary>
        /// Уникальный идентификатор локации, куда прибыл груз
        /// </summary>
        public int? PlaceToID
        {
            // Nullable, unlike PlaceFromID. IsUncomplete requires it together with PlaceToScope.
            get { return _PlaceToID; }
            set { _PlaceToID = value; }
        }
        /// <summary>
        /// Фильтр локации, куда прибыл груз
        /// </summary>
        private RegionsBindingScope? _PlaceToScope;
        /// <summary>
        /// Фильтр локации, куда прибыл груз
        /// </summary>
        public RegionsBindingScope? PlaceToScope
        {
            // Stays null when the short constructor is used, which alone makes IsUncomplete true.
            get { return _PlaceToScope; }
            set { _PlaceToScope = value; }
        }

        /// <summary>
        /// Only the first three parts of the split are used. "A, B, C, D" gives "C", and anything
        /// after the third part is ignored.
        /// </summary>
        public string CityToName
        {
            get
            {
                string rezult = string.Empty;
                // PlaceToNameFull is read as "country, region, city" (PlaceFullName), split on ", ".
                // A missing part gives an empty string, but a null full name throws.
                string[] strs = PlaceToNameFull.Split(new string[] { ", " }, StringSplitOptions.None);
                // The city is the third part. With only "country, region" the result is an empty
                // string.
                if(strs.Length > 2)
                    rezult = strs[2];
                return rezult;
            }
        }
        public string RegionToName
        {
            get
            {
                string rezult = string.Empty;
                // The separator must be a comma followed by a space. "A,B" stays one part, so the
                // region is empty and the country becomes the whole "A,B". "A, B" gives "B".
                string[] strs = PlaceToNameFull.Split(new string[] { ", " }, StringSplitOptions.None);
                if (strs.Length > 1)
                    rezult = strs[1];
                return rezult;
            }
        }
        public string CountryToName
        {
            get
            {
                string rezult = string.Empty;
                // An empty PlaceToNameFull splits into a single empty part, so the country is an
                // empty string rather than an error.
                string[] strs = PlaceToNameFull.Split(new string[] { ", " }, StringSplitOptions.None);
                // Split always returns at least one element, so this check always passes. The
                // whole string is returned when it has no ", ".
                if (strs.Length > 0)
                    rezult = strs[0];
                return rezult;
            }
        }

        #endregion

        #region Информация о локациях

        /// <summary>
        /// Короткое наименование локации, куда прибыл груз
        /// </summary>
        private string _PlaceToNameShort;
        /// <summary>
        /// Короткое наименование локации, куда прибыл груз
        /// </summary>
        public string PlaceToNameShort
        {
            get { return _PlaceToNameShort; }
            set { _PlaceToNameShort = value; }
        }
        /// <summary>
        /// Полное наименование локации, куда прибыл груз
        /// </summary>
        private string _PlaceToNameFull;
        /// <summary>
        /// Полное наименование локации, куда прибыл груз
        /// </summary>
        public string PlaceToNameFull
        {
            get { return _PlaceToNameFull; }
            set { _PlaceToNameFull = value; }
        }

        /// <summary>
        /// Уникальный идентификатор локации, откуда отпраляем груз
        /// </summary>
        private int _PlaceFromID;
        /// <summary>
        /// Уникальный идентификатор локации, откуда отпраляем груз
        /// </summary>
        public int PlaceFromID
        {
            // Non-nullable, so the short constructor leaves it at 0.
            get { return _PlaceFromID; }
            set { _PlaceFromID = value; }
        }
        /// <summary>
        /// Фильтр локации, откуда отпраляем груз
        /// </summary>
        private RegionsBindingScope _PlaceFromScope;
        /// <summary>
        /// Фильтр локации, откуда отпраляем груз
        /// </summary>
        public RegionsBindingScope PlaceFromScope
        {
            // Non-nullable, so without the long constructor it holds the enum's zero value.
            get { return _PlaceFromScope; }
            set { _PlaceFromScope = value; }
        }
        public string CityFromName
        {
            get
            {
                string rezult = string.Empty;
                // The "from" names follow the same "country, region, city" layout as
                // PlaceToNameFull, and a null full name throws in the same way.
                string[] strs = PlaceFromNameFull.Split(new string[] { ", " }, StringSplitOptions.None);
                if (strs.Length > 2)
                    rezult = strs[2];

                return rezult;
            }
        }
        public string RegionFromName
        {
            get
            {
                string rezult = string.Empty;
                // Same rule as RegionToName: "A, B, C" gives "B", and a string with no ", " gives
                // an empty region.
                string[] strs = PlaceFromNameFull.Split(new string[] { ", " }, StringSplitOptions.None);
                if (strs.Length > 1)
                    rezult = strs[1];
                return rezult;
            }
        }
        public string CountryFromName
        {
            get
            {
                string rezult = string.Empty;
                // The whole from-name is returned when it contains no ", ", so a single-part name
                // counts as the country.
                string[] strs = PlaceFromNameFull.Split(new string[] { ", " }, StringSplitOptions.None);
                if (strs.Length > 0)
                    rezult = strs[0];
 
                return rezult;
            }
        }

        /// <summary>
        /// Короткое наименование локации, откуда отпраляем груз
        /// </summary>
        private string _PlaceFromNameShort;
        /// <summary>
        /// Короткое наименование локации, откуда отпраляем груз
        /// </summary>
        public string PlaceFromNameShort
        {
            get { return _PlaceFromNameShort; }
            set { _PlaceFromNameShort = value; }
        }
        /// <summary>
        /// Полное наименование локации, откуда отпраляем груз
        /// </summary>
        private string _PlaceFromNameFull;
        /// <summary>
        /// Полное наименование локации, откуда отпраляем груз
        /// </summary>
        public string PlaceFromNameFull
        {
            get { return _PlaceFromNameFull; }
            set { _PlaceFromNameFull = value; }
        }

        /// <summary>
        /// Уникальный идентификатор пользователя, создавшего накладную
        /// </summary>
        private int? _UserID;
        /// <summary>
        /// Уникальный идентификатор пользователя, создавшего накладную
        /// </summary>
        public int? UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }
        #endregion

        #region Контактная информация

        /// <summary>
        /// Компания отправителя
        /// </summary>
        private string _ContactCompany;
        /// <summary>
        /// Компания отправителя
        /// </summary>
        public string ContactCompany
        {
            get { return _ContactCompany; }
            set { _ContactCompany = value; }
        }
        /// <summary>
        /// Адрес приема-сдачи груза у отправителя
        /// </summary>
        private string _ContactAddress;
        /// <summary>
        /// Адрес приема-сдачи груза у отправителя
        /// </summary>
        public string ContactAddress
        {
            // IsUncomplete tests this only against null, so an empty string counts as filled in.
            get { return _ContactAddress; }
            set { _ContactAddress = value; }
        }
        /// <summary>
        /// ФИО лица, осуществляющего сдачу груза
        /// </summary>
        private string _ContactName;
        /// <summary>
        /// ФИО лица, осуществляющего сдачу груза
        /// </summary>
        public string ContactName
        {
            // Checked only for null by IsUncomplete, the same as ContactAddress.
            get { return _ContactName; }
            set { _ContactName = value; }
        }
        /// <summary>
        /// Телефон лица, осуществляющего сдачу груза
        /// </summary>
        private string _ContactPhone;
        /// <summary>
        /// Телефон лица, осуществляющего сдачу груза
        /// </summary>
        public string ContactPhone
        {
            get { return _ContactPhone; }
            set { _ContactPhone = value; }
        }
        /// <summary>
        /// e-mail лица, осуществляющего сдачу груза
        /// </summary>
        private string _ContactEMail;
        /// <summary>
        /// e-mail лица, осуществляющего сдачу груза
        /// </summary>
        public string ContactEMail
        {
            get { return _ContactEMail; }
            set { _ContactEMail = value; }
        }
        #endregion

        #region Информация о грузе

        /// <summary>
        /// Описание груза
        /// </summary>
        private string _Description;
        /// <summary>
        /// Описание груза
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        /// <summary>
        /// Кол-во мест
        /// </summary>
        private int? _NumberOfSeats;
        /// <summary>
        /// Кол-во мест
        /// </summary>
        public int? NumberOfSeats
        {
            // One of the twelve values IsUncomplete requires. Weight and the dimensions are not
            // among them.
            get { return _NumberOfSeats; }
            set { _NumberOfSeats = value; }
        }
        /// <summary>
        /// Вес груза
        /// </summary>
        private double? _Weight;
        /// <summary>
        /// Вес груза
        /// </summary>
        public double? Weight
        {
            get { return _Weight; }
            set { _Weight = value; }
        }

        /// <summary>
        /// Вес груза
        /// </summary>
        public double VolumeWeight
        {
            get
            {
                // The arguments are passed in the order Width, Height, Length, and still as
                // nullables. How a missing dimension is handled is left to
                // BillModel.GetVolumeWeight. The value is recomputed on every read.
                return DaltaNia.Model.BillModel.GetVolumeWeight(Width, Height, Length);
            }
        }

        public double TariffWeight
        {
            get
            {
                // Recomputes VolumeWeight on each read and passes it together with the possibly
                // null Weight to BillModel.GetTariffWeight. That method decides which of the two
                // is used.
                return DaltaNia.Model.BillModel.GetTariffWeight(Weight, VolumeWeight);
            }
        }

        /// <summary>
        /// Ширина груза
        /// </summary>
        private double? _Width;
        /// <summary>
        /// Ширина груза
        /// </summary>
        public double? Width
        {
            get { return _Width; }
            set { _Width = value; }
        }
        /// <summary>
        /// Длина груза
        /// </summary>
        private double? _Length;
        /// <summary>
        /// Длина груза
        /// </summary>
        public double? Length
        {
            get { return _Length; }
            set { _Length = value; }
        }
        /// <summary>
        /// Высота груза
        /// </summary>
        private double? _Height;
        /// <summary>
        /// Высота груза
        /// </summary>
        public double? Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        public string SizeStr
        {
            get
            {
                string rezult = string.Empty;
                // Empty unless all three dimensions are present. The text is in the order Width x
                // Height x Length, which differs from the constructor's width, length, height
                // parameter order. Double.ToString uses the current culture. Example: Width 10,
                // Height 20, Length 30.5 gives "10 x 20 x 30.5" under a culture that uses a dot as
                // the decimal separator.
                if (this.Width.HasValue && this.Height.HasValue && this.Length.HasValue)
                    rezult = this.Width.Value.ToString() + " x " + this.Height.Value.ToString() + " x " + this.Length.Value.ToString();

                return rezult;
            }
        }

        #endregion

        #region Стоимость доставки
        /// <summary>
        /// Процент скидки
        /// </summary>
        public int Discount
        {
            get
            {
                int rezult = 0;
                // All four values must be present, otherwise the discount is 0. DeclaredValue and
                // ServiceID feed the insurance value taken from ServiceTarifModel.
                if (this.InitialPrice.HasValue && this.DiscountPrice.HasValue && this.ServiceID.HasValue && this.DeclaredValue.HasValue)
                {
                    double insPers = ServiceTarifModel.GetInsurancePercent(this.DeclaredValue.Value, this.ServiceID.Value);
                    // The insurance value is taken off DiscountPrice, and the rest is compared
                    // with InitialPrice as a percentage. Example: InitialPrice 1000, DiscountPrice
                    // 850, insurance 50 gives (85000 - 5000) / 1000 = 80, so the discount is 20.
                    // Convert.ToInt32 rounds half to even, so 12.5 becomes 12. An InitialPrice of
                    // 0 makes the quotient infinite or NaN, which Convert.ToInt32 rejects with an
                    // OverflowException.
                    rezult = Convert.ToInt32(100 - (100 * DiscountPrice.Value - 100 * insPers) / this.InitialPrice.Value);
                }

                return rezult;
            }
        }

        /// <summary>
        /// Стоимость по прайсу
        /// </summary>
        private double? _InitialPrice;
        /// <summary>
        /// Стоимость по прайсу
        /// </summary>
        public double? InitialPrice
        {
            // Read by Discount as the denominator, and required by IsUncomplete.
            get { return _InitialPrice; }
            set { _InitialPrice = value; }
        }
        /// <summary>
        /// Стоимость со скидкой
        /// </summary>
        private double? _DiscountPrice;
        /// <summary>
        /// Стоимость со скидкой
        /// </summary>
        public double? DiscountPrice
        {
            // Read by Discount after the insurance value is subtracted from it. Also required by
            // IsUncomplete.
            get { return _DiscountPrice; }
            set { _DiscountPrice = value; }
        }
        #endregion

        #region Сроки доставки
        /// <summary>
        /// Срок доставки, часов, мин
        /// </summary>
        private int? _DeliveryTimeMin;
        /// <summary>
        /// Срок доставки, часов, мин
        /// </summary>
        public int? DeliveryTimeMin
        {
            get { return _DeliveryTimeMin; }
            set { _DeliveryTimeMin = value; }
        }
        /// <summary>
        /// Срок доставки, часов, макс
        /// </summary>
        private int? _DeliveryTimeMax;
        /// <summary>
        /// Срок доставки, часов, макс
        /// </summary>
        public int? DeliveryTimeMax
        {
            get { return _DeliveryTimeMax; }
            set { _DeliveryTimeMax = value; }
        }

        /// <summary>
        /// Срок доставки, часов, дата/часы
        /// </summary>
        public string DeliveryTimeStr
        {
            get
            {
                // Both bounds are needed, otherwise the result is empty. Example: Min 2 and Max 5
                // give "2 - 5 дней". The suffix is the same for every number.
                if (this.DeliveryTimeMin.HasValue && this.DeliveryTimeMax.HasValue)
                    return this.DeliveryTimeMin.Value.ToString() + " - " + this.DeliveryTimeMax.Value.ToString() + " дней";
                else
                    return string.Empty;
            }
        }
        #endregion

        #region Тип груза
        /// <summary>
        /// Уникальный идентификатор вида груза
        /// </summary>
        private int? _CargoTypeID;
        /// <summary>
        /// Уникальный идентификатор вида груза
        /// </summary>
        public int? CargoTypeID
        {
            // Drives the CargoType lookup. CargoTypeName is a separate stored copy and is not
            // refreshed from it.
            get { return _CargoTypeID; }
            set { _CargoTypeID = value; }
        }
        /// <summary>
        /// Наименование вида груза
        /// </summary>
        private string _CargoTypeName;
        /// <summary>
        /// Наименование вида груза
        /// </summary>
        public string CargoTypeName
        {
            get { return _CargoTypeName; }
            set { _CargoTypeName = value; }
        }
        #endregion

        #region Оплата услуг
        /// <summary>
        /// Уникальный идентификатор схемы оплаты
        /// </summary>
        private int? _PayTypeID;
        /// <summary>
        /// Уникальный идентификатор схемы оплаты
        /// </summary>
        public int? PayTypeID
        {
            get { return _PayTypeID; }
            set { _PayTypeID = value; }
        }
        /// <summary>
        /// Наименование схемы оплаты
        /// </summary>
        private string _PayTypeName;
        /// <summary>
        /// Наименование схемы оплаты
        /// </summary>
        public string PayTypeName
        {
            get { return _PayTypeName; }
            set { _PayTypeName = value; }
        }
        #endregion

        #region Вид услуг
        /// <summary>
        /// Уникальный идентификатор вида услуги
        /// </summary>
        private int? _ServiceID;
        /// <summary>
        /// Уникальный идентификатор вида услуги
        /// </summary>
        public int? ServiceID
        {
            get { return _ServiceID; }
            set { _ServiceID = value; }
        }
        /// <summary>
        /// Наименование вида услуги
        /// </summary>
        private string _ServiceName;
        /// <summary>
        /// Наименование вида услуги
        /// </summary>
        public string ServiceName
        {
            get { return _ServiceName; }
            set { _ServiceName = value; }
        }
        #endregion

        #region Текущий статус
        /// <summary>
        /// Уникальный идентификатор текущего статуса
        /// </summary>
        private int _StatusID;
        /// <summary>
        /// Уникальный идентификатор текущего статуса
        /// </summary>
        public int StatusID
        {
            // StatusName, StatusColor, StatusIsActive, StatusIsTrace and StatusArticul are stored
            // separately from this ID. Changing StatusID updates none of them; only the Status
            // lookup follows it.
            get { return _StatusID; }
            set { _StatusID = value; }
        }

        public Status Status
        {
            get
            {
                // Calls StatusManager on every read, with no null guard, because StatusID is not
                // nullable. An object from the short constructor therefore asks for ID 0.
                return StatusManager.GetByID(this.StatusID);
            }
        }
        /// <summary>
        /// Наименование текущего статуса
        /// </summary>
        private string _StatusName;
        /// <summary>
        /// Наименование текущего статуса
        /// </summary>
        public string StatusName
        {
            get { return _StatusName; }
            set { _StatusName = value; }
        }
        /// <summary>
        /// Цвет текущего статуса
        /// </summary>
        private Color _StatusColor;
        /// <summary>
        /// Цвет текущего статуса
        /// </summary>
        public Color StatusColor
        {
            get { return _StatusColor; }
            set { _StatusColor = value; }
        }
        /// <summary>
        /// Показывает статус трассировки груза
        /// </summary>
        private bool _StatusIsTrace;
        /// <summary>
        /// Показывает статус трассировки груза
        /// </summary>
        public bool StatusIsTrace
        {
            get { return _StatusIsTrace; }
            set { _StatusIsTrace = value; }
        }
        /// <summary>
        /// Показывает статус накладной 
        /// </summary>
        private bool _StatusIsActive;
        /// <summary>
        /// Показывает статус накладной 
        /// </summary>
        public bool StatusIsActive
        {
            get { return _StatusIsActive; }
            set { _StatusIsActive = value; }
        }

        /// <summary>
        /// Статус, указывающий публичный/служебный статус
        /// </summary>
        private string _StatusArticul;
        /// <summary>
        /// Статус, указывающий публичный/служебный статус
        /// </summary>
        public string StatusArticul
        {
            // Read by IsExpired through ToUpper, so it must be non-null whenever IsExpired is
            // read.
            get { return _StatusArticul; }
            set { _StatusArticul = value; }
        }

        public Service Service
        {
            get
            {
                // Without a ServiceID the result is null and ServiceManager is not called. The
                // same pattern is used by CargoType, PayType, PrevStatus and Trace.
                if (this.ServiceID.HasValue)
                    return ServiceManager.GetById(this.ServiceID.Value, true);
                else
                    return null;
            }
        }

        /// <summary>
        /// Наименование клиента, создавшего накладную
        /// </summary>
        private string _ClientName;
        /// <summary>
        /// Наименование клиента, создавшего накладную
        /// </summary>
        public string ClientName
        {
            get { return _ClientName; }
            set { _ClientName = value; }
        }

        public CargoType CargoType
        {
            get
            {
                if (this.CargoTypeID.HasValue)
                    return Manager.CargoTypeManager.GetById(this.CargoTypeID.Value, true);
                else
                    return null;
            }
        }

        public Request Request
        {
            get
            {
                // Unlike the other lookups there is no HasValue guard, because RequestID is a
                // plain int. The manager is asked even for the default 0.
                return RequestManager.GetById(this.RequestID);
            }
        }

        public PayType PayType
        {
            get
            {
                if (this.PayTypeID.HasValue)
                    return PayTypeManager.GetById(this.PayTypeID.Value, true);
                else
                    return null;
            }
        }

        #endregion

        public string Name
        {
            get
            {
                // Null parts become empty text. Example: from "X", to "Y", with no service or
                // cargo type gives "Из X / в Y / услуга  / вид груза ".
                return "Из " + this.PlaceFromNameShort + " / в " + this.PlaceToNameShort + " / услуга " + this.ServiceName + " / вид груза " + this.CargoTypeName;
            }
        }

        /// <summary>
        /// Заполненность накладной
        /// </summary>
        public bool IsUncomplete
        {
            get
            {
                // Returns false only when all twelve values are present. The reference fields are
                // tested only for null. Weight, the dimensions, phone and e-mail are not checked.
                // An object from the short constructor always reports true.
                if (this.CargoTypeID.HasValue && this.ContactAddress != null && this.ContactName != null &&
                    this.DeliveryTimeMax.HasValue && this.DeliveryTimeMin.HasValue && this.DiscountPrice.HasValue &&
                    this.InitialPrice.HasValue && this.NumberOfSeats.HasValue && this.PayTypeID.HasValue &&
                    this.PlaceToID.HasValue && this.PlaceToScope.HasValue && this.ServiceID.HasValue)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Feeds PrevStatus, which looks the status up by this ID on every read.
        /// </summary>
        public int? PrevStatusID { get; set; }

        public Status PrevStatus
        {
            get
            {
                if (this.PrevStatusID.HasValue)
                    return StatusManager.GetByID(this.PrevStatusID.Value);
                else
                    return null;
            }
        }

        public int? TraceID { get; set; }

        public Trace Trace
        {
            get
            {
                // TraceName, TraceDate, TraceAuthorID and TraceDescription are stored copies. They
                // are not taken from this lookup.
                if (this.TraceID.HasValue)
                    return TraceManager.GetByID(this.TraceID.Value);
                else
                    return null;
            }
        }

        public DateTime? TraceDate { get; set; }

        public string TraceDateStr
        {
            get
            {
                // Combines the culture-dependent short date and short time with a single space. It
                // is empty when TraceDate is null.
                if (this.TraceDate.HasValue)
                    return this.TraceDate.Value.ToShortDateString() + " " + this.TraceDate.Value.ToShortTimeString();
                else
                    return string.Empty;
            }
        }

        public int? TraceAuthorID { get; set; }

        public string TraceName { get; set; }

        public string TraceDescription { get; set; }

        /// <summary>
        /// Neither constructor assigns it, so it stays null until a caller sets it.
        /// </summary>
        public DateTime? DeliveryDate { get; set; }

        public int? FRID;

        public string SenderName;

        private string _LastExecuteStatus;

        public string LastExecuteStatus
        {
            get { return _LastExecuteStatus; }
            set { _LastExecuteStatus = value; }
        }

        public CourierTaskStatus? LastExecuteStatusEnum
        {
            get
            {
                if (this.LastExecuteStatus != null)
                {
                    // The stored text is converted by CourierTaskManager on every read. A null
                    // text gives null without calling the manager.
                    return CourierTaskManager.GetStatus(this.LastExecuteStatus);
                }
                return null;
            }
        }

        public bool IsSetTask //признак того, что ранее была "Установка курьерской задачи"
        {
            get
            {
                // Only CourierTaskStatus.Active gives true. A missing status or any other enum
                // value gives false.
                if(this.LastExecuteStatusEnum.HasValue)
                {
                    if (this.LastExecuteStatusEnum.Value == CourierTaskStatus.Active)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Высокий приоритет
        /// </summary>
        public bool? IsHighPriority
        {
            get;
            set;
        }

        /// <summary>
        /// Высокий приоритет
        /// </summary>
        public string IsHighPriorityStr
        {
            get
            {
                // Three outcomes: null gives an empty string, true gives "Высокая", false gives
                // "Обычная".
                if (this.IsHighPriority.HasValue)
                {
                    if (this.IsHighPriority.Value)
                        return "Высокая";
                    else
                        return "Обычная";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Дата/время погрузки
        /// </summary>
        private DateTime? _LoadingDateTime;
        /// <summary>
        /// Дата/время погрузки
        /// </summary>
        public DateTime? LoadingDateTime
        {
            get { return _LoadingDateTime; }
            set { _LoadingDateTime = value; }
        }
        /// <summary>
        /// Дата/время погрузки
        /// </summary>
        public string LoadingDateTimeStr
        {
            get
            {
                // Never empty: a missing loading time falls back to CreateDate, which every
                // constructor sets, in the same short-date, space, short-time layout.
                if (this.LoadingDateTime.HasValue)
                    return this.LoadingDateTime.Value.ToShortDateString() + " " + this.LoadingDateTime.Value.ToShortTimeString();
                else
                    return this.CreateDate.ToShortDateString() + " " + this.CreateDate.ToShortTimeString();
            }
        }

        public double? SLA { get; set; }

        public string SLAStr
        {
            get
            {
                // "N2" rounds to two decimals and adds the culture's group separators. The value
                // is not multiplied by 100 as the "P" format would do. Example: 97.456 gives
                // "97.46%" under an English culture.
                if (this.SLA.HasValue)
                    return this.SLA.Value.ToString("N2") + "%";
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Read by Discount, which needs it together with ServiceID to get the insurance value.
        /// </summary>
        public double? DeclaredValue { get; set; }

        public Guid? MoscowStreetSSFID;

        public Guid? MoscowHouseSSFID;

        public double SetStatusTimeTimestamp
        {
            get
            {
                // A missing SetStatusTime gives 0, so it cannot be told apart from a time that
                // converts to 0.
                if (this.SetStatusTime.HasValue)
                    return Utils.Utils.GetTimeStamp(this.SetStatusTime.Value);
                else
                    return 0;
            }
        }

        /// <summary>
        /// A plain field, shared by IsExpired, SetStatusTimeTimestamp and
        /// SetStatusTimeDisplayShort.
        /// </summary>
        public DateTime? SetStatusTime;

        public string SetStatusTimeDisplayShort
        {
            get
            {
                if (this.SetStatusTime.HasValue)
                    return this.SetStatusTime.Value.ToShortDateString();
                else
                    return string.Empty;
            }
        }

        public bool? IsCache;

        public string IsCacheDisplay
        {
            get
            {
                // Three outcomes: true gives "Наличными", false gives "Безналичными", null gives
                // "Не указана". So unlike the other display properties, this one is never empty.
                if (IsCache.HasValue)
                {
                    if (this.IsCache.Value)
                        return "Наличными";
                    else
                        return "Безналичными";
                }
                else
                {
                    return "Не указана";
                }
            }
        }

        public double? CODSumm;

        public int? ConsolidationID;

        public int? ConsolidationAgentID;

        public string ConsolidationAgentName;

        public string LastInvoiceStatusArticul;

        public int? RequestAgentID;

        public string PayTypeArticul;

        public bool? IsTransit;

        public int? TransitPlaceID;
        public RegionsBindingScope? TransitPlaceScope;
        public string TransitPlaceName;
        public string SpecialInstructions;

        public DateTime? AcceptToStoreDate { get; set; }

        public string AcceptToStoreDateFull
        {
            get
            {
                // Same short-date, space, short-time layout as TraceDateStr. It is empty when the
                // date is null.
                if (this.AcceptToStoreDate.HasValue)
                    return this.AcceptToStoreDate.Value.ToShortDateString() + " " + this.AcceptToStoreDate.Value.ToShortTimeString();
                else
                    return string.Empty;
            }
        }

        public string AcceptToStoreDateShort
        {
            get
            {
                if (this.AcceptToStoreDate.HasValue)
                    return this.AcceptToStoreDate.Value.ToShortDateString();
                else
                    return string.Empty;
            }
        }

        public double AcceptToStoreDateTimeStamp
        {
            get
            {
                // Like SetStatusTimeTimestamp, a missing date yields 0 instead of null.
                if (this.AcceptToStoreDate.HasValue)
                    return Utils.Utils.GetTimeStamp(this.AcceptToStoreDate.Value);
                else
                    return 0;
            }
        }

        public DateTime? PODDate;

        /// <summary>
        /// Takes every stored value positionally and assigns each one as given, with no checks or
        /// conversions. Many neighbouring parameters share a type, such as weight, width, length
        /// and height, which are all double?. Swapping arguments at a call site compiles and stores
        /// the values under the wrong names. DeliveryDate is the one stored value it does not
        /// assign.
        /// </summary>
        public Bill(int id, string idPub, DateTime createDate, int requestID, 
            int? placeToID, RegionsBindingScope? placeToScope,
            int placeFromID, RegionsBindingScope placeFromScope,
            int? userID, string contactAddress, string contactName,
            string contactPhone, string contactEMail, string description,
            int? numberOfSeats, double? weight, double? width, double? length, double? height,
            double? initialPrice, double? discountPrice,
            int? deliveryTimeMin, int? deliveryTimeMax,
            int? cargoTypeID, string cargoTypeName, int? payTypeID, string payTypeName, int? serviceID, string serviceName,
            string placeFromNameShort, string placeToNameShort, int statusID, string statusName, 
            Color statusColor, bool statusIsActive, bool statusIsTrace, string statusArticul,
            string lastExecuteStatus, bool? isHighPriority, DateTime? loadingDateTime, double? sla,
            string clientName, int? prevStatusId, int? traceId, string traceName, DateTime? traceDate, int? traceAuthorId, string traceDescription,
            string placeFromNameFull, string placeToNameFull, string contactCompany,

            double? declaredValue, DateTime? setStatusTime, bool? isCache, double? codSumm, 
            int? consolidationID, int? consolidationAgentID, string lastInvoiceStatusArticul, int? requestAgentID, string payTypeArticul,
            string consolidationAgentName, DateTime? acceptToStoreDate,
            string projectName, bool? isTransit, int? transitPlaceID, RegionsBindingScope? transitPlaceScope, string transitPlaceName,
            int? frID, Guid? moscowStreetSSFID, Guid? moscowHouseSSFID, string specialInstructions, DateTime? podDate, string senderName)
        {
            // The setters only store their value and trigger nothing, so the order of these
            // assignments does not affect the result.
            this.SenderName = senderName;
            this.PODDate = podDate;

            this.SpecialInstructions = specialInstructions;

            this.MoscowStreetSSFID = moscowStreetSSFID;
            this.MoscowHouseSSFID = moscowHouseSSFID;

            this.FRID = frID;

            this.TransitPlaceName = transitPlaceName;

            this.IsTransit = isTransit;
            this.TransitPlaceID = transitPlaceID;
            this.TransitPlaceScope = transitPlaceScope;
          
            this.ProjectName = projectName;
            this.AcceptToStoreDate = acceptToStoreDate;
            this.ConsolidationAgentName = consolidationAgentName;
            this.RequestAgentID = requestAgentID;
            this.PayTypeArticul = payTypeArticul;
            this.LastInvoiceStatusArticul = lastInvoiceStatusArticul;

            this.ConsolidationID = consolidationID;
            this.ConsolidationAgentID = consolidationAgentID;

            this.CODSumm = codSumm;

            this.IDPub = idPub;
            this.IsCache = isCache;
            this.SetStatusTime = setStatusTime;

            this.DeclaredValue = declaredValue;

            this.ContactCompany = contactCompany;

            this.ClientName = clientName;
            this.SLA = sla;
            this.IsHighPriority = isHighPriority;
            this.LoadingDateTime = loadingDateTime;

            this.LastExecuteStatus = lastExecuteStatus;

            this.StatusID = statusID;
            this.StatusName = statusName;
            this.StatusColor = statusColor;
            this.StatusIsActive = statusIsActive;
            this.StatusIsTrace = statusIsTrace;
            this.StatusArticul = statusArticul;

            this.ID = id;
            this.CreateDate = createDate;

            this.RequestID = requestID;

            this.PlaceToID = placeToID;
            this.PlaceToScope = placeToScope;

            this.PlaceFromID = placeFromID;
            this.PlaceFromScope = placeFromScope;

            this.UserID = userID;

            this.ContactAddress = contactAddress;
            this.ContactName = contactName;
            this.ContactPhone = contactPhone;
            this.ContactEMail = contactEMail;

            this.Description = description;
            this.NumberOfSeats = numberOfSeats;
            this.Weight = weight;
            // The parameters arrive as width, length, height, while the assignments pair them by
            // name. SizeStr later prints them in width, height, length order.
            this.Width = width;
            this.Height = height;
            this.Length = length;

            this.InitialPrice = initialPrice;
            this.DiscountPrice = discountPrice;
            this.DeliveryTimeMin = deliveryTimeMin;
            this.DeliveryTimeMax = deliveryTimeMax;

            this.CargoTypeID = cargoTypeID;
            this.CargoTypeName = cargoTypeName;
            this.PayTypeID = payTypeID;
            this.PayTypeName = payTypeName;
            this.ServiceID = serviceID;
            this.ServiceName = serviceName;

            this.PlaceToNameShort = placeToNameShort;
            this.PlaceFromNameShort = placeFromNameShort;

            // These two full names feed every Country, Region and City getter. Passing null here
            // makes those getters throw when read.
            this.PlaceToNameFull = placeToNameFull;
            this.PlaceFromNameFull = placeFromNameFull;

            this.PrevStatusID = prevStatusId;
            this.TraceID = traceId;
            this.TraceName = traceName;
            this.TraceDate = traceDate;
            this.TraceAuthorID = traceAuthorId;
            this.TraceDescription = traceDescription;
        }

        /// <summary>
        /// Sets only the public number, weight, seat count and creation date. Other strings and
        /// nullables stay null, and the non-nullable IDs stay 0. On such an object the place-name
        /// getters and IsExpired throw, IsUncomplete is always true, and LoadingDateTimeStr shows
        /// the creation date.
        /// </summary>
        public Bill(string idPub, double? weight, int? numberOfSeats, DateTime createDate)
        {
            this.IDPub = idPub;
            this.CreateDate = createDate;
            this.Weight = weight;
            this.NumberOfSeats = numberOfSeats;
        }
    }
}
