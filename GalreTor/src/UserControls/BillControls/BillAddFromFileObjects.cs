/*
 * Holds the values gathered for one bill together with its error state, as a plain container with
 * no logic of its own. The constructor copies each argument into the matching property, and every
 * property is a simple get/set over a private field, so a caller can also change any value
 * afterwards. Several inputs come in pairs: a string ending in Str stored next to an ID or number,
 * and the class keeps both exactly as given without checking that they agree. Reference values
 * such as the error and tariff builders, the service list and the price dictionary are stored by
 * reference, not copied.
 */
using System.Collections.Generic;
using System.Text;

namespace GalreTor.UserControls.BillControls
{
    public class BillAddFromFileObjects
    {
        /// <summary>
        /// Public field rather than a property, and ErrorsDisplay reads it, so it must be non-null
        /// before ErrorsDisplay is used. Because this StringBuilder is held by reference, text that
        /// the code which passed it in appends later still shows up here.
        /// </summary>
        public StringBuilder Errors;

        /// <summary>
        /// Price for each extra service item; lookups use the key type's equality. If the caller
        /// passes null, it stays null, since the constructor does not replace it.
        /// </summary>
        private Dictionary<DaltaNia.Data.ExServiceArticul, double> _ExServicePrices;
        public Dictionary<DaltaNia.Data.ExServiceArticul, double> ExServicePrices
        {
            get { return _ExServicePrices; }
            set { _ExServicePrices = value; }
        }

        /// <summary>
        /// Stored as the same list instance the caller passed, so adding to or removing from it
        /// elsewhere also changes what this object holds.
        /// </summary>
        private List<DaltaNia.Data.ExServiceArticul> _ExServices;
        public List<DaltaNia.Data.ExServiceArticul> ExServices
        {
            get { return _ExServices; }
            set { _ExServices = value; }
        }

        private double _CODSumm;
        public double CODSumm
        {
            get { return _CODSumm; }
            set { _CODSumm = value; }
        }

        /// <summary>
        /// InitialPrice and DiscountPrice are two separate numbers set by the caller; nothing here
        /// computes one from the other.
        /// </summary>
        private double _InitialPrice;
        public double InitialPrice
        {
            get { return _InitialPrice; }
            set { _InitialPrice = value; }
        }

        private double _DiscountPrice;
        public double DiscountPrice
        {
            get { return _DiscountPrice; }
            set { _DiscountPrice = value; }
        }

        /// <summary>
        /// The minimum and maximum delivery times are stored as given; no relation between them is
        /// enforced in this class.
        /// </summary>
        private int _DeliveryTimeMin;
        public int DeliveryTimeMin
        {
            get { return _DeliveryTimeMin; }
            set { _DeliveryTimeMin = value; }
        }

        private int _DeliveryTimeMax;
        public int DeliveryTimeMax
        {
            get { return _DeliveryTimeMax; }
            set { _DeliveryTimeMax = value; }
        }

        private int _StartStatusID;
        public int StartStatusID
        {
            get { return _StartStatusID; }
            set { _StartStatusID = value; }
        }

        /// <summary>
        /// IsError is set independently of Errors: the class never looks at whether Errors has
        /// text, so a caller can pass true with an empty builder or false with messages in it.
        /// </summary>
        private bool _IsError;
        public bool IsError
        {
            get { return _IsError; }
            set { _IsError = value; }
        }

        /// <summary>
        /// Computed on every read by calling ToString on Errors, so it reflects all text appended
        /// so far; a null Errors field makes this getter throw NullReferenceException.
        /// </summary>
        public string ErrorsDisplay { get { return this.Errors.ToString(); } }

        private StringBuilder _TariffInfo;
        public StringBuilder TariffInfo
        {
            get { return _TariffInfo; }
            set { _TariffInfo = value; }
        }

        private string _IDPub;
        public string IDPub
        {
            get { return _IDPub; }
            set { _IDPub = value; }
        }

        /// <summary>
        /// ServiceStr and ServiceID form one of the text/value pairs; the same pattern repeats for
        /// country, region, city, seats, declared value, cargo type, dimensions, pay type and the
        /// cache flag.
        /// </summary>
        private string _ServiceStr;
        public string ServiceStr
        {
            get { return _ServiceStr; }
            set { _ServiceStr = value; }
        }

        private int _ServiceID;
        public int ServiceID
        {
            get { return _ServiceID; }
            set { _ServiceID = value; }
        }

        private string _ToCountryStr;
        public string ToCountryStr
        {
            get { return _ToCountryStr; }
            set { _ToCountryStr = value; }
        }

        private int _ToCountryID;
        public int ToCountryID
        {
            get { return _ToCountryID; }
            set { _ToCountryID = value; }
        }

        private string _ToRegionStr;
        public string ToRegionStr
        {
            get { return _ToRegionStr; }
            set { _ToRegionStr = value; }
        }

        private int _ToRegionID;
        public int ToRegionID
        {
            get { return _ToRegionID; }
            set { _ToRegionID = value; }
        }

        private string _ToCityStr;
        public string ToCityStr
        {
            get { return _ToCityStr; }
            set { _ToCityStr = value; }
        }

        private int _ToCityID;
        public int ToCityID
        {
            get { return _ToCityID; }
            set { _ToCityID = value; }
        }

        /// <summary>
        /// ToID is an integer separate from the country, region and city IDs, and ToScope is stored
        /// beside it; this class does not choose between them, it only keeps all of them.
        /// </summary>
        private int _ToID;
        public int ToID
        {
            get { return _ToID; }
            set { _ToID = value; }
        }

        private DaltaNia.Manager.RegionsBindingScope _ToScope;
        public DaltaNia.Manager.RegionsBindingScope ToScope
        {
            get { return _ToScope; }
            set { _ToScope = value; }
        }

        private string _ContactCompany;
        public string ContactCompany
        {
            get { return _ContactCompany; }
            set { _ContactCompany = value; }
        }

        private string _ContactName;
        public string ContactName
        {
            get { return _ContactName; }
            set { _ContactName = value; }
        }

        private string _ContactAddress;
        public string ContactAddress
        {
            get { return _ContactAddress; }
            set { _ContactAddress = value; }
        }

        private string _ContactPhone;
        public string ContactPhone
        {
            get { return _ContactPhone; }
            set { _ContactPhone = value; }
        }

        private string _ContactEMail;
        public string ContactEMail
        {
            get { return _ContactEMail; }
            set { _ContactEMail = value; }
        }

        private string _NumberOfSeatsStr;
        public string NumberOfSeatsStr
        {
            get { return _NumberOfSeatsStr; }
            set { _NumberOfSeatsStr = value; }
        }

        /// <summary>
        /// NumberOfSeats is a plain int, so it always has a value (0 by default), unlike the
        /// nullable weight and size fields below.
        /// </summary>
        private int _NumberOfSeats;
        public int NumberOfSeats
        {
            get { return _NumberOfSeats; }
            set { _NumberOfSeats = value; }
        }

        private string _DeclaredValueStr;
        public string DeclaredValueStr
        {
            get { return _DeclaredValueStr; }
            set { _DeclaredValueStr = value; }
        }

        private double _DeclaredValue;
        public double DeclaredValue
        {
            get { return _DeclaredValue; }
            set { _DeclaredValue = value; }
        }
        
        private string _CargoTypeStr;
        public string CargoTypeStr
        {
            get { return _CargoTypeStr; }
            set { _CargoTypeStr = value; }
        }

        private int _CargoTypeID;
        public int CargoTypeID
        {
            get { return _CargoTypeID; }
            set { _CargoTypeID = value; }
        }

        private string _WeightStr;
        public string WeightStr
        {
            get { return _WeightStr; }
            set { _WeightStr = value; }
        }

        /// <summary>
        /// Weight, Width, Height and Length are nullable, so a caller can store null here while
        /// still keeping the text in the matching Str field, for example WeightStr holding some
        /// text and Weight null.
        /// </summary>
        private double? _Weight;
        public double? Weight
        {
            get { return _Weight; }
            set { _Weight = value; }
        }

        private string _WidthStr;
        public string WidthStr
        {
            get { return _WidthStr; }
            set { _WidthStr = value; }
        }

        private double? _Width;
        public double? Width
        {
            get { return _Width; }
            set { _Width = value; }
        }

        private string _HeightStr;
        public string HeightStr
        {
            get { return _HeightStr; }
            set { _HeightStr = value; }
        }

        private double? _Height;
        public double? Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        private string _LengthStr;
        public string LengthStr
        {
            get { return _LengthStr; }
            set { _LengthStr = value; }
        }

        private double? _Length;
        public double? Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        private string _PayTypeStr;
        public string PayTypeStr
        {
            get { return _PayTypeStr; }
            set { _PayTypeStr = value; }
        }

        private int _PayTypeID;
        public int PayTypeID
        {
            get { return _PayTypeID; }
            set { _PayTypeID = value; }
        }

        private string _IsCacheStr;
        public string IsCacheStr
        {
            get { return _IsCacheStr; }
            set { _IsCacheStr = value; }
        }

        /// <summary>
        /// A bool has no null state, so IsCache is false unless the caller passes true, while
        /// IsCacheStr keeps the text separately.
        /// </summary>
        private bool _IsCache;
        public bool IsCache
        {
            get { return _IsCache; }
            set { _IsCache = value; }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        private string _SpecialInstructions;
        public string SpecialInstructions
        {
            get { return _SpecialInstructions; }
            set { _SpecialInstructions = value; }
        }

        /// <summary>
        /// Takes every value by position, and many parameters share a type (string, int, double),
        /// so swapping two arguments of the same type still compiles and stores the values in the
        /// wrong properties.
        /// </summary>
        public BillAddFromFileObjects(
            bool isError,
            StringBuilder errors,
            StringBuilder tariffInfo,
            string idPub,
            string serviceStr,
            int serviceID,
            string toCountryStr,
            int toCountryID,
            string toRegionStr,
            int toRegionID,
            string toCityStr,
            int toCityID,
            int toID,
            DaltaNia.Manager.RegionsBindingScope toScope,
            string contactCompany,
            string contactName,
            string contactAddress,
            string contactPhone,
            string contactEMail,
            string numberOfSeatsStr,
            int numberOfSeats,
            string declaredValueStr,
            double declaredValue,
            string cargoTypeStr,
            int cargoTypeID,
            string weightStr,
            double? weight,
            string widthStr,
            double? width,
            string heightStr,
            double? height,
            string lengthStr,
            double? length,
            string payTypeStr,
            int payTypeID,
            string isCacheStr,
            bool isCache,
            string description,
            double initialPrice,
            double discountPrice,
            int deliveryTimeMin,
            int deliveryTimeMax,
            int startStatusID,
            List<DaltaNia.Data.ExServiceArticul> exServices,
            double codSumm,
            Dictionary<DaltaNia.Data.ExServiceArticul, double> exServicePrices,
            string specialInstructions
            )
        {
            // Each assignment goes through a setter that only stores the value, so the order of
            // these lines has no effect on the result.
            this.SpecialInstructions = specialInstructions;
            
            this.ExServicePrices = exServicePrices;
            
            this.ExServices = exServices;
            this.CODSumm = codSumm;

            this.InitialPrice = initialPrice;
            this.DiscountPrice = discountPrice;
            this.DeliveryTimeMin = deliveryTimeMin;
            this.DeliveryTimeMax = deliveryTimeMax;
            this.StartStatusID = startStatusID;

            
            this.IDPub = idPub;
            this.ServiceStr = serviceStr;

            this.ServiceID = serviceID;
            this.ToCountryStr = toCountryStr;
            this.ToCountryID = toCountryID;
            this.ToRegionStr = toRegionStr;
            this.ToRegionID = toRegionID;
            this.ToCityStr = toCityStr;
            this.ToCityID = toCityID;
            this.ToID = toID;
            this.ToScope = toScope;

            this.ContactCompany = contactCompany;
            this.ContactName = contactName;
            this.ContactAddress = contactAddress;
            this.ContactEMail = contactEMail;
            this.ContactPhone = contactPhone;

            this.NumberOfSeatsStr = numberOfSeatsStr;
            this.NumberOfSeats = numberOfSeats;

            this.DeclaredValueStr = declaredValueStr;
            this.DeclaredValue = declaredValue;

            this.CargoTypeStr = cargoTypeStr;
            this.CargoTypeID = cargoTypeID;

            this.WeightStr = weightStr;
            this.Weight = weight;
            this.WidthStr = widthStr;
            this.Width = width;
            this.HeightStr = heightStr;
            this.Height = height;
            this.LengthStr = lengthStr;
            this.Length = length;

            this.PayTypeStr = payTypeStr;
            this.PayTypeID = payTypeID;
            this.IsCacheStr = isCacheStr;
            this.IsCache = isCache;
            this.Description = description;

            // The error and tariff builders are kept as the caller's own instances, so their
            // contents can keep changing after construction.
            this.IsError = isError;
            this.Errors = errors;
            this.TariffInfo = tariffInfo;
        }
    }
}
