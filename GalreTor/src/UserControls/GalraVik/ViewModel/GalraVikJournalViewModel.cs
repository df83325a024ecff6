/*
 * A WPF view model that lets a user compose an API request for one of several named commands, read
 * its text, post it to a configured endpoint and read the raw reply. Bound form fields hold the
 * inputs. The PrepareRequest command turns the fields of the chosen command into a parameter
 * dictionary and stores the text that ApiModel builds from it in RequestString. DoRequest is
 * enabled only once RequestString is non-empty, so preparing comes before sending; it posts that
 * text and writes the reply body to ResponseString.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Windows.Input;
using DaltaNia.Data;
using GalreTor.AspnetDB;
using Spectre.MicroMVVM;

namespace GalreTor.UserControls.GalraVik.ViewModel
{
    /// <summary>
    /// Every setter below stores its value and then raises a change notification under the
    /// property's name written as a string, so renaming a property without also changing that
    /// string leaves the bound control stale.
    /// </summary>
    public class GalraVikJournalViewModel : ObservableObject
    {
        /// <summary>
        /// Backing fields for the bound form; within this class they are read and written only
        /// through their public properties, so each change reaches the view.
        /// </summary>
        protected User _currentUser;
        protected string _apiUrl;
        protected string _userPassword;
        protected bool _allowCaching;
        protected string _placeSearchString;
        protected string _requestString;
        protected string _responseString;
        protected string _contragentProjectsGetByContragentID_ContragentID;
        protected string _serviceGetAllByContragentID_ContragentID;

        /// <summary>
        /// Tariff inputs are kept as raw strings, not numbers; they are only trimmed when the
        /// request is prepared, and no parsing or range check happens here.
        /// </summary>
        protected bool _serviceComputeTariff_COD;
        protected bool _serviceComputeTariff_EmptyTravel;
        protected bool _serviceComputeTariff_ExServiceArticulReturnDocuments;
        protected bool _serviceComputeTariff_ExServiceArticulPack;
        protected bool _serviceComputeTariff_ExServiceArticulSort;
        protected bool _serviceComputeTariff_ExServiceArticulPallet;
        protected string _serviceComputeTariff_CODSumm;
        protected string _serviceComputeTariff_NumberOfSeats;
        protected string _serviceComputeTariff_DeclaredValue;
        protected string _serviceComputeTariff_Height;
        protected string _serviceComputeTariff_Width;
        protected string _serviceComputeTariff_Length;
        protected string _serviceComputeTariff_Weight;
        protected string _serviceComputeTariff_PlaceToScope;
        protected string _serviceComputeTariff_PlaceToID;
        protected string _serviceComputeTariff_PlaceFromScope;
        protected string _serviceComputeTariff_PlaceFromID;
        protected string _serviceComputeTariff_CargoTypeID;
        protected string _serviceComputeTariff_PayTypeID;
        protected string _serviceComputeTariff_ServiceID;
        protected string _serviceComputeTariff_ClientID;

        /// <summary>
        /// currentUser must not be null, because its Login is read at once to look up the password.
        /// That lookup runs before ApiUrl and AllowCaching are set, so if it throws, no object is
        /// built.
        /// </summary>
        public GalraVikJournalViewModel(User currentUser)
        {
            CurrentUser = currentUser;
            // The password is fetched once and every later prepare reuses this copy, so a password
            // changed elsewhere is seen only by a new view model.
            UserPassword = new AspnetDBManager().GetPassword(CurrentUser.Login);
            // The endpoint comes from the GalraVikDefaultURL app setting; the ApiUrl property
            // is public, so the bound form can change it afterwards.
            ApiUrl = System.Configuration.ConfigurationManager.AppSettings["GalraVikDefaultURL"];
            AllowCaching = true;
        }

        #region POST Service ComputeTariff

        /// <summary>
        /// Each of the six flags from here down adds one ExServiceArticul name to the ExServices
        /// list when it is true; a false flag is simply left out of the list.
        /// </summary>
        public bool ServiceComputeTariff_COD
        {
            get { return _serviceComputeTariff_COD; }
            set { _serviceComputeTariff_COD = value; RaisePropertyChanged("ServiceComputeTariff_COD"); }
        }

        public bool ServiceComputeTariff_EmptyTravel
        {
            get { return _serviceComputeTariff_EmptyTravel; }
            set { _serviceComputeTariff_EmptyTravel = value; RaisePropertyChanged("ServiceComputeTariff_EmptyTravel"); }
        }

        public bool ServiceComputeTariff_ExServiceArticulReturnDocuments
        {
            get { return _serviceComputeTariff_ExServiceArticulReturnDocuments; }
            set { _serviceComputeTariff_ExServiceArticulReturnDocuments = value; RaisePropertyChanged("ServiceComputeTariff_ExServiceArticulReturnDocuments"); }
        }

        public bool ServiceComputeTariff_ExServiceArticulPack
        {
            get { return _serviceComputeTariff_ExServiceArticulPack; }
            set { _serviceComputeTariff_ExServiceArticulPack = value; RaisePropertyChanged("ServiceComputeTariff_ExServiceArticulPack"); }
        }

        public bool ServiceComputeTariff_ExServiceArticulSort
        {
            get { return _serviceComputeTariff_ExServiceArticulSort; }
            set { _serviceComputeTariff_ExServiceArticulSort = value; RaisePropertyChanged("ServiceComputeTariff_ExServiceArticulSort"); }
        }

        public bool ServiceComputeTariff_ExServiceArticulPallet
        {
            get { return _serviceComputeTariff_ExServiceArticulPallet; }
            set { _serviceComputeTariff_ExServiceArticulPallet = value; RaisePropertyChanged("ServiceComputeTariff_ExServiceArticulPallet"); }
        }

        /// <summary>
        /// Unlike the other tariff fields, this one is passed on without trimming and without null
        /// replacement, so a null or space-padded value reaches the request as is.
        /// </summary>
        public string ServiceComputeTariff_CODSumm
        {
            get { return _serviceComputeTariff_CODSumm; }
            set { _serviceComputeTariff_CODSumm = value; RaisePropertyChanged("ServiceComputeTariff_CODSumm"); }
        }

        /// <summary>
        /// Sent under the key NumbersOfSeats, which is spelled differently from this property's
        /// name.
        /// </summary>
        public string ServiceComputeTariff_NumberOfSeats
        {
            get { return _serviceComputeTariff_NumberOfSeats; }
            set { _serviceComputeTariff_NumberOfSeats = value; RaisePropertyChanged("ServiceComputeTariff_NumberOfSeats"); }
        }

        public string ServiceComputeTariff_DeclaredValue
        {
            get { return _serviceComputeTariff_DeclaredValue; }
            set { _serviceComputeTariff_DeclaredValue = value; RaisePropertyChanged("ServiceComputeTariff_DeclaredValue"); }
        }

        public string ServiceComputeTariff_Height
        {
            get { return _serviceComputeTariff_Height; }
            set { _serviceComputeTariff_Height = value; RaisePropertyChanged("ServiceComputeTariff_Height"); }
        }

        public string ServiceComputeTariff_Width
        {
            get { return _serviceComputeTariff_Width; }
            set { _serviceComputeTariff_Width = value; RaisePropertyChanged("ServiceComputeTariff_Width"); }
        }

        public string ServiceComputeTariff_Length
        {
            get { return _serviceComputeTariff_Length; }
            set { _serviceComputeTariff_Length = value; RaisePropertyChanged("ServiceComputeTariff_Length"); }
        }

        public string ServiceComputeTariff_Weight
        {
            get { return _serviceComputeTariff_Weight; }
            set { _serviceComputeTariff_Weight = value; RaisePropertyChanged("ServiceComputeTariff_Weight"); }
        }

        public string ServiceComputeTariff_PlaceToScope
        {
            get { return _serviceComputeTariff_PlaceToScope; }
            set { _serviceComputeTariff_PlaceToScope = value; RaisePropertyChanged("ServiceComputeTariff_PlaceToScope"); }
        }

        public string ServiceComputeTariff_PlaceToID
        {
            get { return _serviceComputeTariff_PlaceToID; }
            set { _serviceComputeTariff_PlaceToID = value; RaisePropertyChanged("ServiceComputeTariff_PlaceToID"); }
        }

        public string ServiceComputeTariff_PlaceFromScope
        {
            get { return _serviceComputeTariff_PlaceFromScope; }
            set { _serviceComputeTariff_PlaceFromScope = value; RaisePropertyChanged("ServiceComputeTariff_PlaceFromScope"); }
        }

        public string ServiceComputeTariff_PlaceFromID
        {
            get { return _serviceComputeTariff_PlaceFromID; }
            set { _serviceComputeTariff_PlaceFromID = value; RaisePropertyChanged("ServiceComputeTariff_PlaceFromID"); }
        }

        public string ServiceComputeTariff_CargoTypeID
        {
            get { return _serviceComputeTariff_CargoTypeID; }
            set { _serviceComputeTariff_CargoTypeID = value; RaisePropertyChanged("ServiceComputeTariff_CargoTypeID"); }
        }

        public string ServiceComputeTariff_PayTypeID
        {
            get { return _serviceComputeTariff_PayTypeID; }
            set { _serviceComputeTariff_PayTypeID = value; RaisePropertyChanged("ServiceComputeTariff_PayTypeID"); }
        }

        public string ServiceComputeTariff_ServiceID
        {
            get { return _serviceComputeTariff_ServiceID; }
            set { _serviceComputeTariff_ServiceID = value; RaisePropertyChanged("ServiceComputeTariff_ServiceID"); }
        }

        public string ServiceComputeTariff_ClientID
        {
            get { return _serviceComputeTariff_ClientID; }
            set { _serviceComputeTariff_ClientID = value; RaisePropertyChanged("ServiceComputeTariff_ClientID"); }
        }

            #endregion

        #region FormData

            /// <summary>
            /// Read only when a request is prepared; toggling it afterwards does not change a
            /// RequestString that already exists.
            /// </summary>
            public bool AllowCaching
        {
            get { return _allowCaching; }
            set { _allowCaching = value; RaisePropertyChanged("AllowCaching"); }
        }

        public string ServiceGetAllByContragentID_ContragentID
        {
            get { return _serviceGetAllByContragentID_ContragentID; }
            set { _serviceGetAllByContragentID_ContragentID = value; RaisePropertyChanged("ServiceGetAllByContragentID_ContragentID"); }
        }

        public string ContragentProjectsGetByContragentID_ContragentID
        {
            get { return _contragentProjectsGetByContragentID_ContragentID; }
            set { _contragentProjectsGetByContragentID_ContragentID = value; RaisePropertyChanged("ContragentProjectsGetByContragentID_ContragentID"); }
        }

        /// <summary>
        /// The setter is public, so whatever text this holds at send time is what DoRequestExecute
        /// posts, whether or not PrepareRequestExecute wrote it.
        /// </summary>
        public string RequestString
        {
            get { return _requestString; }
            set { _requestString = value; RaisePropertyChanged("RequestString"); }
        }

        public string ResponseString
        {
            get { return _responseString; }
            set { _responseString = value; RaisePropertyChanged("ResponseString"); }
        }

        public string PlaceSearchString
        {
            get { return _placeSearchString; }
            set { _placeSearchString = value; RaisePropertyChanged("PlaceSearchString"); }
        }

        public string UserPassword
        {
            get { return _userPassword; }
            set { _userPassword = value; RaisePropertyChanged("UserPassword"); }
        }

        public User CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; RaisePropertyChanged("CurrentUser"); }
        }

        public string ApiUrl
        {
            get { return _apiUrl; }
            set { _apiUrl = value; RaisePropertyChanged("ApiUrl"); }
        }

        #endregion

        /// <summary>
        /// Builds the request text for commandName: it gathers that command's parameters, wraps
        /// them with login, password and the caching flag in an ApiRequest, and has ApiModel render
        /// the result into RequestString. Matching uses ToUpper, so "placeSearch" selects the
        /// PLACESEARCH branch, yet the ApiRequest receives the name with its original casing. A
        /// name that matches no case still yields a request, with an empty parameter dictionary.
        /// </summary>
        public void PrepareRequestExecute(string commandName)
        {
            string login = CurrentUser.Login;
            string password = UserPassword;
            string command = commandName;
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            switch (commandName.ToUpper())
            {
                case "PLACESEARCH":
                    {
                        // Trim has no null guard here; when this runs through the command,
                        // CanPrepareRequestExecute keeps it from running while the field is null
                        // or empty. A value of only spaces passes that check and is sent as an
                        // empty string, while "  abc " is sent as "abc".
                        parameters.Add("SearchString", PlaceSearchString.Trim());
                    }
                    break;

                case "CONTRAGENTPROJECTSGETBYCONTRAGENTID":
                    {
                        parameters.Add("ContragentID", ContragentProjectsGetByContragentID_ContragentID.Trim());
                    }
                    break;

                case "SERVICEGETALLBYCONTRAGENTID":
                    {
                        parameters.Add("ContragentID", ServiceGetAllByContragentID_ContragentID.Trim());
                    }
                    break;

                // No can-execute check covers this command, so any tariff field left null is
                // sent as an empty value.
                case "SERVICECOMPUTETARIFF":
                    {
                        // Dictionary.Add throws on a repeated key, so each key appears once in
                        // this branch, and a new field needs a key not already used here.
                        parameters.Add("ClientID", (ServiceComputeTariff_ClientID ?? string.Empty).Trim());
                        parameters.Add("ServiceID", (ServiceComputeTariff_ServiceID ?? string.Empty).Trim());
                        parameters.Add("PayTypeID", (ServiceComputeTariff_PayTypeID ?? string.Empty).Trim());
                        parameters.Add("CargoTypeID", (ServiceComputeTariff_CargoTypeID ?? string.Empty).Trim());
                        parameters.Add("PlaceFromID", (ServiceComputeTariff_PlaceFromID ?? string.Empty).Trim());
                        parameters.Add("PlaceFromScope", (ServiceComputeTariff_PlaceFromScope ?? string.Empty).Trim());
                        parameters.Add("PlaceToID", (ServiceComputeTariff_PlaceToID ?? string.Empty).Trim());
                        parameters.Add("PlaceToScope", (ServiceComputeTariff_PlaceToScope ?? string.Empty).Trim());
                        parameters.Add("Weight", (ServiceComputeTariff_Weight ?? string.Empty).Trim());
                        parameters.Add("Width", (ServiceComputeTariff_Width ?? string.Empty).Trim());
                        parameters.Add("Length", (ServiceComputeTariff_Length ?? string.Empty).Trim());
                        parameters.Add("Height", (ServiceComputeTariff_Height ?? string.Empty).Trim());
                        parameters.Add("DeclaredValue", (ServiceComputeTariff_DeclaredValue ?? string.Empty).Trim());
                        parameters.Add("NumbersOfSeats", (ServiceComputeTariff_NumberOfSeats ?? string.Empty).Trim());
                        parameters.Add("CODSumm", ServiceComputeTariff_CODSumm);
                        // Checked extras are listed as enum member names in a fixed order: Pallet,
                        // Sort, Pack, ReturnDocuments, EmptyTravel, COD. With Pallet and COD
                        // checked, the list is [Pallet, COD]; with nothing checked, an empty list
                        // is still added under ExServices.
                        var exServices = new List<string>();
                        if (ServiceComputeTariff_ExServiceArticulPallet)exServices.Add(ExServiceArticul.Pallet.ToString());
                        if (ServiceComputeTariff_ExServiceArticulSort)exServices.Add(ExServiceArticul.Sort.ToString());
                        if (ServiceComputeTariff_ExServiceArticulPack)exServices.Add(ExServiceArticul.Pack.ToString());
                        if (ServiceComputeTariff_ExServiceArticulReturnDocuments)exServices.Add(ExServiceArticul.ReturnDocuments.ToString());
                        if (ServiceComputeTariff_EmptyTravel)exServices.Add(ExServiceArticul.EmptyTravel.ToString());
                        // The COD flag and CODSumm are independent: the sum was added above
                        // whether or not this flag is set.
                        if (ServiceComputeTariff_COD)exServices.Add(ExServiceArticul.COD.ToString());
                        parameters.Add("ExServices", exServices);
                    
                    }
                    break;
            }

            // The login is read from CurrentUser at this moment, while the password is the copy
            // cached by the constructor.
            global::GalraVik.Data.ApiRequest request = new global::GalraVik.Data.ApiRequest(login, password, commandName, parameters, AllowCaching);

            global::GalraVik.Model.ApiModel model = new global::GalraVik.Model.ApiModel();
            // A new ApiModel is made for each call; the only state left behind is RequestString,
            // and a non-empty RequestString is what enables DoRequest.
            RequestString = model.GetRequestString(request);
        }
        /// <summary>
        /// Only the three single-field commands are guarded, each needing its field to be non-null
        /// and non-empty. Every other name, including SERVICECOMPUTETARIFF and unknown names, is
        /// always allowed.
        /// </summary>
        public bool CanPrepareRequestExecute(string commandName)
        {
            bool result = false;

            switch (commandName.ToUpper())
            {
                case "PLACESEARCH":
                    result = !string.IsNullOrEmpty(PlaceSearchString);
                    break;
                case "CONTRAGENTPROJECTSGETBYCONTRAGENTID":
                    result = !string.IsNullOrEmpty(ContragentProjectsGetByContragentID_ContragentID);
                    break;
                case "SERVICEGETALLBYCONTRAGENTID":
                    result = !string.IsNullOrEmpty(ServiceGetAllByContragentID_ContragentID);
                    break;
                default:
                    result = true;
                    break;
            }
            return result;
        }
        public ICommand PrepareRequest
        {
            get
            {
                // A new RelayCommand is built on every get. The command name arrives as the
                // command parameter, so one bound command serves every request form.
                return new RelayCommand<string>(PrepareRequestExecute, CanPrepareRequestExecute);
            }
        }

        public bool CanDoRequestExecute()
        {
            return !string.IsNullOrEmpty(RequestString);
        }
        /// <summary>
        /// Posts RequestString to ApiUrl as JSON and blocks until the whole reply has been read, so
        /// the calling thread waits for the full round trip. Proxy and credential values come from
        /// app settings, which are read again on every call.
        /// </summary>
        public void DoRequestExecute()
        {
            // Convert.ToBoolean and Convert.ToInt32 return false and 0 for a missing key, but a
            // value that is present and is not a boolean or a number throws FormatException. The
            // port is parsed even when no proxy is used.
            bool needProxy = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["NeedProxy"]);
            string ProxyName = System.Configuration.ConfigurationManager.AppSettings["ProxyName"];
            int ProxyPort = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ProxyPort"]);
            string CredentialsLogin = System.Configuration.ConfigurationManager.AppSettings["CredentialsLogin"];
            string CredentialsPassword = System.Configuration.ConfigurationManager.AppSettings["CredentialsPassword"];
            string CredentialsDomain = System.Configuration.ConfigurationManager.AppSettings["CredentialsDomain"];

            // ContentLength must be the UTF-8 byte count, not the character count: "é" is one
            // character but two bytes, so the string length would not match what gets written.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(RequestString);

            WebRequest webRequest = WebRequest.Create(ApiUrl);

            if (needProxy)
            {
                WebProxy webProxy = new WebProxy(ProxyName, ProxyPort);
                // With this set to false, local addresses also go through the proxy.
                webProxy.BypassProxyOnLocal = false;
                webRequest.Proxy = webProxy;
                // These credentials are for the proxy only; in this branch no credentials are set
                // for the target server.
                webRequest.Proxy.Credentials = new NetworkCredential(CredentialsLogin, CredentialsPassword, CredentialsDomain);
            }
            else
            {
                // Without a proxy, the server is offered the credentials of the account the
                // process runs under.
                webRequest.Credentials = CredentialCache.DefaultCredentials;   
            }

            // Method, length and content type are all set before GetRequestStream, because they
            // cannot be changed once the request stream is open.
            webRequest.Method = "POST";
            webRequest.ContentLength = bytes.Length;

            webRequest.ContentType = "application/json";

            System.IO.Stream outputSteam = webRequest.GetRequestStream();

            // The body has to be written in full and the stream closed before GetResponse is
            // called.
            outputSteam.Write(bytes, 0, bytes.Length);
            outputSteam.Close();


            // GetResponse throws WebException on a connection failure or an error HTTP status, and
            // ResponseString then keeps its previous value. The reader decodes the body as UTF-8
            // unless a byte order mark says otherwise.
            using (System.Net.WebResponse response = webRequest.GetResponse())
            using (System.IO.Stream webStream = response.GetResponseStream())
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(webStream))
                {
                    ResponseString = sr.ReadToEnd();
                }
            }
        }
        public ICommand DoRequest
        {
            get
            {
                return new RelayCommand(DoRequestExecute, CanDoRequestExecute);
            }
        }

    }
}
