/*
 * Holds the fields of one request to a single receiver. The region, city and cargo type arrive as
 * names and are resolved against lists handed in by the caller, while a HaveError flag is kept
 * current. Each setter of a field that takes part in validation stores its value and reruns
 * CheckIsError, which raises a change notification only for HaveError. The name lookups need the
 * lists assigned first and the region resolved before the city, which is the order the constructor
 * follows. placeFromID and placeFromScope report the most specific place that was resolved, and a
 * small event-args class carries the document template for this request type.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Spectre.MicroMVVM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalreTor.UserControls.RequestControls.ViewModels
{
    /// <summary>
    /// Event data whose Template is looked up by its articul as soon as the args are created, so
    /// every instance already carries the template for this request type.
    /// </summary>
    public class MassRequestToSingleReceiverDownloadTemplateEventArgs : EventArgs
    {
        public DocumentTemplates Template;

        public MassRequestToSingleReceiverDownloadTemplateEventArgs()
        {
            Template = DocumentTemplatesModel.GetByArticul(DocumentTemplatesArticul.MassRequestToSingleReceiver);
        }
    }

    public class MassRequestToSingleRecieverData : ObservableObject
    {
        protected bool _haveError;
        protected String _loadingDateTimeStr;
        protected String _requestCompanyName;
        protected String _requestSenderName;
        protected Region _requestRegion;
        protected String _requestRegionName;
        protected String _requestCityName;
        protected CargoType _billCargoType;
        protected String _billCargoTypeName;
        protected int _billNumberOfSeats;
        protected double _billWeight;
        protected double _billWidth;
        protected double _billHeight;
        protected double _billLength;
        protected List<Region> allRegions;
        protected List<City> allCities;
        protected List<CargoType> allCargoTypes;

        /// <summary>
        /// City wins over region: with a city resolved its ID is returned, with only a region the
        /// region's ID, and null when neither name matched. placeFromScope follows the same order,
        /// so the ID and scope always describe the same place.
        /// </summary>
        public int? placeFromID
        {
            get
            {
                if (RequestCity != null)
                {
                    return RequestCity.ID;
                }
                else if (RequestRegion != null)
                {
                    return RequestRegion.ID;
                }
                return null;
            }
        }

        public RegionsBindingScope? placeFromScope
        {
            get
            {
                if (RequestCity != null)
                {
                    return RegionsBindingScope.City;
                }
                else if (RequestRegion != null)
                {
                    return RegionsBindingScope.Region;
                }
                return null;
            }
        }

        public bool HaveError
        {
            get
            {
                return _haveError;
            }
            set
            {
                _haveError = value;
                // Among the validated properties only HaveError raises a change notification; the
                // other setters reach the view through this one via CheckIsError.
                RaisePropertyChanged("HaveError");
            }
        }

        /// <summary>
        /// Recomputes HaveError in three stages, each run only while no error has been found:
        /// required fields, then the loading date, then the cargo measures. Required means a
        /// non-empty company and sender, a resolved region and cargo type, and a seat count other
        /// than zero, so a negative count passes. The city is not required, and width takes no part
        /// in the test. Stage one always assigns HaveError, so a notification is raised on every
        /// call even when the value stays the same.
        /// </summary>
        protected void CheckIsError()
        {
            HaveError = String.IsNullOrEmpty(RequestCompanyName) || String.IsNullOrEmpty(RequestSenderName) || RequestRegion == null || BillCargoType == null || BillNumberOfSeats == 0;

            // для отправления проверяем дату
            if (!HaveError)
            {
                // A blank date string is allowed; only a non-empty string that fails to parse,
                // such as "abc", marks an error.
                if (!String.IsNullOrEmpty(LoadingDateTimeStr) && !this.RequestLoadingDateTime.HasValue)
                {
                    HaveError = true; //дата указана неверно
                }
            }

            // груз с весом, проверим что посылка не нулевая - заполнена вся нужная информация по грузу
            if (!HaveError)
            {
                // This stage marks the row as an error when the cargo type has HaveWeight and any of
                // weight, length or height is zero. For example, weight 5, length 2, height 0 is an
                // error, while any cargo type whose HaveWeight is false passes this stage.
                if (BillCargoType == null || !BillCargoType.HaveWeight || (BillWeigth != 0 && BillLength != 0 && BillHeight != 0))
                {
                    HaveError = false;
                }
                else
                    HaveError = true;
            }
        }

        public DateTime? RequestLoadingDateTime
        {
            get
            {
                try
                {
                    // Parses with Convert.ToDateTime under the current culture; any exception, as
                    // for an empty or malformed string, yields null. A null string does not throw
                    // but gives DateTime.MinValue, which CheckIsError never sees because it skips
                    // empty strings.
                    return Convert.ToDateTime(LoadingDateTimeStr);
                }
                catch
                {
                    return null;
                }
            }
        }

        public String LoadingDateTimeStr
        {
            get
            {
                return _loadingDateTimeStr;
            }
            // Stores and notifies but does not rerun CheckIsError, so a new date shows in
            // HaveError only after another validated setter runs.
            set
            {
                _loadingDateTimeStr = value;
                RaisePropertyChanged("LoadingDateTimeStr");
            }

        }

        public String RequestCompanyName
        {
            get
            {
                return _requestCompanyName;
            }
            set
            {
                _requestCompanyName = value;
                CheckIsError();
            }
        }

        public String RequestSenderName
        {
            get
            {
                return _requestSenderName;
            }
            set
            {
                _requestSenderName = value;
                CheckIsError();
            }
        }

        public Region RequestRegion
        {
            get
            {
                return _requestRegion;
            }
            set
            {
                _requestRegion = value;
                CheckIsError();
            }
        }
        public String RequestRegionName
        {
            get
            {
                return _requestRegionName;
            }
            set
            {
                _requestRegionName = value;
                try
                {
                    // Single throws when no region or more than one region matches, and also when
                    // value, the list or a region name is null. Each of these cases lands in the
                    // catch and clears RequestRegion, and either way that setter reruns
                    // validation.
                    RequestRegion = allRegions.Single(p => p.Name.ToUpper() == value.ToUpper());
                }
                catch
                {
                    RequestRegion = null;
                }


            }
        }

        /// <summary>
        /// Setting this runs no validation, since the city is not part of CheckIsError.
        /// </summary>
        public City RequestCity { get; set; }
        public String RequestCityName
        {
            get
            {
                return _requestCityName;
            }
            set
            {
                _requestCityName = value;
                // The city is searched only among the cities of the region already resolved, so
                // the region must be set first. With no region, or with no single match,
                // RequestCity is null. Changing RequestRegion later does not re-resolve the city.
                if (RequestRegion != null)
                {
                    try
                    {
                        RequestCity = allCities.Single(p => p.RegionID == RequestRegion.ID && p.Name.ToUpper() == value.ToUpper());
                    }
                    catch
                    {
                        RequestCity = null;
                    }
                }
                else
                    RequestCity = null;
            }
        }
        public String RequestStreet { get; set; }
        public String RequestAddress { get; set; }
        public String RequestPhone { get; set; }
        public String RequestDescription { get; set; }

        public CargoType BillCargoType
        {
            get
            {
                return _billCargoType;
            }
            set
            {
                _billCargoType = value;
                CheckIsError();
            }
        }
        public String BillCargoTypeName
        {
            get
            {
                return _billCargoTypeName;
            }
            set
            {
                _billCargoTypeName = value;
                try
                {
                    // Same lookup rule as the region: no match, several matches or a null name all
                    // leave BillCargoType null, and its setter then reruns validation.
                    BillCargoType = allCargoTypes.Single(p => p.Name.ToUpper() == value.ToUpper());
                }
                catch
                {
                    BillCargoType = null;
                }
            }
        }
        public int BillNumberOfSeats
        {
            get
            {
                return _billNumberOfSeats;
            }
            set
            {
                _billNumberOfSeats = value;
                CheckIsError();
            }
        }
        public double BillWeigth
        {
            get
            {
                return _billWeight;
            }
            set
            {
                _billWeight = value;
                CheckIsError();
            }
        }
        public double BillWidth
        {
            get
            {
                return _billWidth;
            }
            set
            {
                _billWidth = value;
                CheckIsError();
            }
        }
        public double BillHeight
        {
            get
            {
                return _billHeight;
            }
            set
            {
                _billHeight = value;
                CheckIsError();
            }
        }
        public double BillLength
        {
            get
            {
                return _billLength;
            }
            set
            {
                _billLength = value;
                CheckIsError();
            }
        }

        public String BillDescription { get; set; }

        public MassRequestToSingleRecieverData(String requestCompanyName, String requestSenderName, String requestRegionName, String requestCityName, String requestStreet, String requestAddress, String requestPhone, String requestDescription, String billCargoTypeName, int billNumberOfSeats,
                                                double billWeigth, double billWidth, double billHeight, double billLength, String billDescription, List<Region> allRegions, List<City> allCities, List<CargoType> allCargoTypes, String loadingDateTimeStr)
        {
            // Setting the date first means every later validation already sees it. The lists must
            // be assigned before the name setters below, and the region name before the city name.
            LoadingDateTimeStr = loadingDateTimeStr;
            this.allRegions = allRegions;
            this.allCities = allCities;
            this.allCargoTypes = allCargoTypes;
            // Each validated setter from here on reruns CheckIsError on a half-filled object, so
            // HaveError may read true until the later fields are assigned.
            RequestCompanyName = requestCompanyName;
            RequestSenderName = requestSenderName;
            RequestRegionName = requestRegionName;
            RequestCityName = requestCityName;
            RequestStreet = requestStreet;
            RequestAddress = requestAddress;
            RequestPhone = requestPhone;
            RequestDescription = requestDescription;
            BillCargoTypeName = billCargoTypeName;
            BillNumberOfSeats = billNumberOfSeats;
            BillWeigth = billWeigth;
            BillWidth = billWidth;
            BillHeight = billHeight;
            BillLength = billLength;
            BillDescription = billDescription;
            // Recomputes once more with every field assigned, giving the state the caller sees
            // after construction.
            CheckIsError();
        }
    }
}
