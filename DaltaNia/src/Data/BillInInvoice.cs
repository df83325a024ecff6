/*
 * A flat record of one bill as it appears in an incoming invoice: route ends, sender and receiver,
 * payment type, service, cargo sizes, prices and the date it was accepted to store. The
 * constructor copies each argument into its field, with no checks or derived values. Three
 * read-only properties compute from those fields. Two format the optional store-acceptance date as
 * text. The third asks ServiceTarifModel for the insurance percent when both a declared value and
 * a service are known.
 */
using System;
using DaltaNia.Manager;
using DaltaNia.Model;
namespace DaltaNia.Data
{
    /// <summary>
    /// Связь заявок с входящими счетами
    /// </summary>
    public class BillInInvoice
    {
        public string SpecialInstructions;

        public int ID;

        public int BillID;

        public int InvoiceID;

        public int PlaceFromID;

        /// <summary>
        /// Pairs with PlaceFromID to say what kind of place that ID names. It uses the same
        /// RegionsBindingScope values that Place.Scope returns for cities, regions and countries.
        /// </summary>
        public RegionsBindingScope PlaceFromScope;

        public string FromName;

        public string FullFromName;

        public string SenderName;

        public string SenderContactName;

        public int PlaceToID;

        /// <summary>
        /// Plays the same role for PlaceToID as PlaceFromScope does for PlaceFromID.
        /// </summary>
        public RegionsBindingScope PlaceToScope;

        public string ToName;

        public string FullToName;

        public string ContactCompany;

        public bool IsHighPriority;

        public string CargoTypeName;

        public string PayTypeName;

        public int PayTypeID;

        public string PayTypeArticul;


        /// <summary>
        /// Nullable. When it is null, InsurancePercentValue returns 0 without calling the tariff
        /// model.
        /// </summary>
        public int? ServiceID;


        public string ServiceName;

        /// <summary>
        /// Nullable, unlike the articul in BillExService, so an invoice line may carry no extra
        /// service.
        /// </summary>
        public ExServiceArticul? ExServiceArticul;

        public string BillIDPub;

        public DateTime LoadingDate;

        public string FromAddress;

        public string ToAddress;

        public int? NumberOfSeats;

        public double? Weight;

        public double? TotalPrice;


        public double? ExServicePrice;


        public double? DeclaredValue;

        public double? InitialPrice;


        public double? Width;

        public double? Length;

        public double? Height;

        public DateTime? AcceptToStoreDate;

        /// <summary>
        /// Joins the date and the time with one space, each in the current culture's short pattern.
        /// Returns an empty string, not null, when no date is set.
        /// </summary>
        public string AcceptToStoreDateFull
        {
            get
            {
                if (AcceptToStoreDate.HasValue)
                {
                    return AcceptToStoreDate.Value.ToShortDateString() + " " + AcceptToStoreDate.Value.ToShortTimeString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Date part only, with the same empty-string result as AcceptToStoreDateFull when the date
        /// is missing.
        /// </summary>
        public string AcceptToStoreDateShort
        {
            get
            {
                if (AcceptToStoreDate.HasValue)
                {
                    return AcceptToStoreDate.Value.ToShortDateString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Description;

        public string ReciverContactName;


        public string ProjectName;

        public string SenderParName;


        /// <summary>
        /// Calls ServiceTarifModel.GetInsurancePercent only when both DeclaredValue and ServiceID
        /// have values. If either is null the result is 0, so here 0 also stands for missing input.
        /// </summary>
        public double InsurancePercentValue
        {
            get
            {
                if (DeclaredValue.HasValue && ServiceID.HasValue)
                {
                    return ServiceTarifModel.GetInsurancePercent(DeclaredValue.Value, ServiceID.Value);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Plain assignments in an order unlike the parameter list. The order has no effect, since
        /// no assignment reads another field.
        /// </summary>
        public BillInInvoice(
int id,
int billID,
int? serviceID,
string serviceName,
int invoiceID,
int placeFromID,
RegionsBindingScope placeFromScope,
string fromName,
string fullFromName,
int placeToID,
RegionsBindingScope placeToScope,
string toName,
string fullToName,
bool isHighPriority,
string cargoTypeName,
string payTypeName,
int payTypeID,
string payTypeArticul,
ExServiceArticul? exServiceArticul,
string billIdPub,
DateTime loadingDate,
string fromAddress,
string toAddress,
int? numberOfSeats,
double? weight,
double? totalPrice,
double? exServicePrice,
string senderName,
string contactCompany,
double? width,
double? length,
double? height,
double? initialPrice,
double? declaredValue,
DateTime? acceptToStoreDate,
string senderContactName,
string description,
string reciverContactName,
string projectName,
string senderParName,
string specialInstructions
)
        {
            this.SpecialInstructions = specialInstructions;
            this.ProjectName = projectName;
            this.SenderParName = senderParName;

            this.ReciverContactName = reciverContactName;
            this.Description = description;
            this.SenderContactName = senderContactName;
            this.AcceptToStoreDate = acceptToStoreDate;
            this.DeclaredValue = declaredValue;


            this.Width = width;
            this.Length = length;
            this.Height = height;
            this.InitialPrice = initialPrice;
            this.ContactCompany = contactCompany;
            this.SenderName = senderName;
            this.ExServicePrice = exServicePrice;
            this.Weight = weight;
            this.TotalPrice = totalPrice;

            this.NumberOfSeats = numberOfSeats;
            this.ToAddress = toAddress;
            this.FromAddress = fromAddress;
            this.LoadingDate = loadingDate;
            this.BillIDPub = billIdPub;
            this.ExServiceArticul = exServiceArticul;
            this.ID = id;
            this.BillID = billID;
            this.ServiceID = serviceID;
            this.ServiceName = serviceName;
            this.InvoiceID = invoiceID;
            this.PlaceFromID = placeFromID;
            this.PlaceFromScope = placeFromScope;
            this.FromName = fromName;
            this.FullFromName = fullFromName;
            this.PlaceToID = placeToID;
            this.PlaceToScope = placeToScope;
            this.ToName = toName;
            this.FullToName = fullToName;
            this.IsHighPriority = isHighPriority;
            this.CargoTypeName = cargoTypeName;
            this.PayTypeName = payTypeName;
            this.PayTypeID = payTypeID;
            this.PayTypeArticul = payTypeArticul;
        }
    }
}
