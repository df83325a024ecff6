/*
 * Backs the edit window: the constructor loads the original request into the form's selectors and
 * priority radio buttons and copies its contact, weight, description and date values into plain
 * properties. Agent, client, place and priority are not stored; their getters read the form's
 * controls live each time. RequestToUpdate merges the fields that cannot be edited from the
 * original request with the current values into a new Request. Validation goes through the
 * IDataErrorInfo indexer, which returns messages only once UseImmidiateValidation is true. IsError
 * asks the indexer about every public property.
 */
using System;
using System.Globalization;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using System.ComponentModel;

namespace GalreTor.UserForms.RequestForms
{
    public class EditRequestFields : IDataErrorInfo
    {
        /// <summary>
        /// Kept so that the getters can read the selector controls and radio buttons at the time
        /// they are called.
        /// </summary>
        protected EditRequest Form;
        /// <summary>
        /// Source of every Request field that the form does not let the user change.
        /// </summary>
        protected Request RequestOriginal;

        #region Request
        /// <summary>
        /// A new Request is built on every read, and each read repeats the manager and model
        /// lookups behind the company and place-name getters. In the window's flow it is read only
        /// after IsError is false, which guarantees that RequestWeight is not empty before
        /// RequestWeight_Value parses it.
        /// </summary>
        public Request RequestToUpdate
        {
            get
            {
                Request tempRequestObj = new Request
                    (
                        RequestOriginal.ID,
                        this.RequestClientID,
                        RequestOriginal.ClientName,
                        RequestOriginal.CreateDate,
                        this.RequestPlaceFromID,
                        this.RequestPlaceFromScope,
                        this.RequestPlaceFromName,
                        RequestOriginal.StatusID,
                        RequestOriginal.StatusName,
                        RequestOriginal.StatusColor,
                        RequestOriginal.UserID,
                        this.RequestCompanyID,
                        this.RequestCompanyName,
                        this.RequestAddress,
                        this.RequestLFP,
                        this.RequestPhone,
                        this.RequestEMail,
                        this.RequestDescription,
                        this.LoadingDate_Value,
                        this.RequestIsHighPriority,
                        RequestOriginal.StatusIsTrace,
                        RequestOriginal.StatusArticul,
                        RequestOriginal.StatusIsActive,
                        RequestOriginal.PrevStatusID,
                        RequestOriginal.TraceID,
                        RequestOriginal.TraceName,
                        RequestOriginal.TraceDate,
                        RequestOriginal.TraceAuthorID,
                        RequestOriginal.TraceDescription,
                        RequestOriginal.LastExecuteStatus,
                        this.RequestSender,
                        RequestOriginal.MaxRequestFenceTimeConstant,
                        this.RequestAgentID,
                        this.RequestAgentName,
                        RequestOriginal.UpdateStatusDate,
                        RequestOriginal.FRID,
                        this.RequestWeight_Value
                    );
                return tempRequestObj;
            }
        }

        #region RequestPlace
        /// <summary>
        /// Looks the name up again from the manager that matches the current scope; a scope that
        /// matches no case gives null.
        /// </summary>
        protected string RequestPlaceFromName
        {
            get
            {
                string returnValue = null;
                switch (RequestPlaceFromScope)
                {
                    case RegionsBindingScope.City:
                        returnValue = ((Place)CityManager.GetById(this.RequestPlaceFromID, true)).Name;
                        break;
                    case RegionsBindingScope.Region:
                        returnValue = ((Place)RegionManager.GetById(this.RequestPlaceFromID, true)).Name;
                        break;
                    case RegionsBindingScope.Country:
                        returnValue = ((Place)CountryManager.GetById(this.RequestPlaceFromID, true)).Name;
                        break;
                }
                return returnValue;
            }
        }
        #endregion

        /// <summary>
        /// Any state of the normal-priority button other than checked, including null, counts as
        /// high priority.
        /// </summary>
        public bool RequestIsHighPriority
        {
            get
            {
                if (Form.radioButtonRequestIsNormalPriority.IsChecked == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Expects the form's controls to exist already, because it initializes them directly.
        /// </summary>
        public EditRequestFields(DaltaNia.Data.Request rObj, EditRequest form)
        {
            RequestOriginal = rObj;
            Form = form;

            DaltaNia.Data.Contragent tempContragent = null;
            if (rObj.AgentID.HasValue)
            {
                tempContragent = DaltaNia.Model.ContragentModel.GetById(rObj.AgentID.Value, false);
            }

            Form.contragentSelectCtrl_Request.Init(UserControls.Custom.ContragentSelectScope.Agent, tempContragent);

            DaltaNia.Data.Contragent tempClient = null;
            if (rObj.ClientID.HasValue)
            {
                tempClient = DaltaNia.Model.ContragentModel.GetById(rObj.ClientID.Value, false);
            }
            // The second argument is true exactly when no client was loaded, for example for a
            // request whose ClientID is null.
            Form.clientSelectCtrl_Request.Init(tempClient, tempClient == null);


            DaltaNia.Data.Place tempPlace = null;
            // A scope value not listed here leaves tempPlace null, so the place selector starts
            // empty.
            switch (rObj.PlaceFromScope)
            {
                case DaltaNia.Manager.RegionsBindingScope.City:
                    tempPlace = DaltaNia.Manager.CityManager.GetById(rObj.PlaceFromID, true);
                    break;
                case DaltaNia.Manager.RegionsBindingScope.Region:
                    tempPlace = DaltaNia.Manager.RegionManager.GetById(rObj.PlaceFromID, true);
                    break;
                case DaltaNia.Manager.RegionsBindingScope.Country:
                    tempPlace = DaltaNia.Manager.CountryManager.GetById(rObj.PlaceFromID, true);
                    break;
            }
            Form.placeSelectCtrl_Request.Init(tempPlace, UserControls.Custom.PlaceSelectScope.All);

            // Both radio buttons are set explicitly so that the form shows the request's priority
            // whatever their initial state in the markup.
            if (rObj.IsHighPriority)
            {
                Form.radioButtonRequestIsNormalPriority.IsChecked = false;
                Form.radioButtonRequestIsHighPriority.IsChecked = true;
            }
            else
            {
                Form.radioButtonRequestIsNormalPriority.IsChecked = true;
                Form.radioButtonRequestIsHighPriority.IsChecked = false;
            }

            this.RequestPhone = rObj.ContactPhone;
            this.RequestSender = rObj.SenderName;
            this.RequestLFP = rObj.ContactName;
            this.RequestEMail = rObj.ContactEMail;
            this.RequestAddress = rObj.ContactAddress;

            // Formatting uses the current culture: 12.5 under a comma culture becomes "12,5",
            // which RequestWeight_Value turns back into 12.5. With no weight the text stays null,
            // which the validation reports as required.
            if (rObj.ApproximateWeight.HasValue)
            {
                this.RequestWeight = rObj.ApproximateWeight.ToString();
            }

            this.RequestDescription = rObj.Description;

            this.LoadingDate = rObj.LoadingDateTime;
        }


        #region Request
        #region RequestAgentID
        /// <summary>
        /// Read live from the agent selector; null when nothing is selected, which the validation
        /// reports as required.
        /// </summary>
        public int? RequestAgentID
        {
            get
            {
                DaltaNia.Data.Contragent tempContragent = Form.contragentSelectCtrl_Request.SelectedObj;
                if (tempContragent != null)
                {
                    return tempContragent.ID;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        #region RequestName
        /// <summary>
        /// Gives an empty string rather than null when no agent is selected.
        /// </summary>
        public string RequestAgentName
        {
            get
            {
                DaltaNia.Data.Contragent tempContragent = Form.contragentSelectCtrl_Request.SelectedObj;
                if (tempContragent != null)
                {
                    return tempContragent.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        #endregion

        #region RequestClientID
        public int? RequestClientID
        {
            get
            {
                DaltaNia.Data.Contragent tempContragent = Form.clientSelectCtrl_Request.SelectedObj;
                if (tempContragent != null)
                {
                    return tempContragent.ID;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
        #region RequestPlace
        /// <summary>
        /// 0 stands for nothing selected, and the validation treats 0 as a missing place.
        /// </summary>
        public int RequestPlaceFromID
        {
            get
            {
                DaltaNia.Data.Place tempPlace = Form.placeSelectCtrl_Request.SelectedObj;
                if (tempPlace != null)
                {
                    return tempPlace.ID;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Matches the exact runtime type: Country gives Country, Region gives Region, and any
        /// other type gives City. An empty selector also gives Country.
        /// </summary>
        public DaltaNia.Manager.RegionsBindingScope RequestPlaceFromScope
        {
            get
            {
                DaltaNia.Data.Place tempPlace = Form.placeSelectCtrl_Request.SelectedObj;

                if (tempPlace != null)
                {
                    if (tempPlace.GetType() == typeof(DaltaNia.Data.Country))
                    {
                        return DaltaNia.Manager.RegionsBindingScope.Country;
                    }
                    else
                    {
                        if (tempPlace.GetType() == typeof(DaltaNia.Data.Region))
                        {
                            return DaltaNia.Manager.RegionsBindingScope.Region;
                        }
                        else
                        {
                            return DaltaNia.Manager.RegionsBindingScope.City;
                        }
                    }
                }
                else
                {
                    return DaltaNia.Manager.RegionsBindingScope.Country;
                }
            }
        }
        #endregion
        public string RequestPhone
        {
            get;
            set;
        }
        public string RequestSender
        {
            get;
            set;
        }
        public string RequestLFP
        {
            get;
            set;
        }
        public string RequestEMail
        {
            get;
            set;
        }
        public string RequestAddress
        {
            get;
            set;
        }
        public string RequestWeight
        {
            get;
            set;
        }
        /// <summary>
        /// Commas are turned into dots before conversion with the invariant culture, so "12,5"
        /// becomes "12.5" and parses as 12.5 under any system culture.
        /// </summary>
        public double RequestWeight_Value
        {
            get
            {
                return Convert.ToDouble(this.RequestWeight.Replace(",", "."), CultureInfo.InvariantCulture);
            }
        }
        public string RequestDescription
        {
            get;
            set;
        }
        public DateTime? LoadingDate
        {
            get;
            set;
        }
        /// <summary>
        /// When IsCargoTakeFromTheSender is true, the current time replaces whatever date was
        /// entered; in every other case, including null, the stored LoadingDate is used.
        /// </summary>
        public DateTime LoadingDate_Value
        {
            get
            {
                if (this.IsCargoTakeFromTheSender == true)
                {
                    return DateTime.Now;
                }
                else
                {
                    return LoadingDate.Value; 
                }
            }
        }
        #region RequestForecastStatusDate
        /// <summary>
        /// The LoadingDate check runs only when this is exactly false; a null value skips that
        /// check.
        /// </summary>
        public bool? IsCargoTakeFromTheSender
        {
            get;
            set;
        }
        #endregion
        #region RequestCompany
        /// <summary>
        /// Taken from the selected client's record. Without a client, the first company flagged
        /// IsDefault in CompanyManager's list is used.
        /// </summary>
        public int RequestCompanyID
        {
            get
            {
                if (this.RequestClientID.HasValue)
                {
                    return DaltaNia.Model.ContragentModel.GetById(this.RequestClientID.Value, true).CompanyID;
                }
                else
                {
                    return DaltaNia.Manager.CompanyManager.GetAll(true).Find(p => p.IsDefault).ID;
                }
            }
        }

        public string RequestCompanyName
        {
            get
            {
                if (this.RequestClientID.HasValue)
                {
                    return DaltaNia.Model.ContragentModel.GetById(this.RequestClientID.Value, true).CompanyName;
                }
                else
                {
                    return DaltaNia.Manager.CompanyManager.GetAll(true).Find(p => p.IsDefault).Name;
                }
            }
        }
        #endregion
        #endregion

        #region IDataErrorInfo
        /// <summary>
        /// GetProperties also returns the indexer and members such as Error or RequestToUpdate;
        /// their names fall to the indexer's default case and give null. Only the property names
        /// listed in the switch can produce an error, and the loop stops at the first message
        /// found.
        /// </summary>
        public bool IsError
        {
            get
            {
                bool isError = false;
                foreach (System.Reflection.PropertyInfo p in this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    if (this[p.Name] != null)
                    {
                        isError = true;
                        break;
                    }
                }
                return isError;
            }
        }

        /// <summary>
        /// Always null: errors are reported per property only.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Declared as a field, so the reflection in IsError does not list it. While it is false,
        /// every property counts as valid.
        /// </summary>
        public bool UseImmidiateValidation;

        public string this[string columnName]
        {
            get
            {
                if (UseImmidiateValidation)
                {
                    string result = null;
                    // Any exception thrown by a getter is swallowed, and the property is then
                    // reported as valid.
                    try
                    {
                        switch (columnName)
                        {
                            case "RequestAgentID":
                                {
                                    if (this.RequestAgentID == null)
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                }
                                break;
                            case "RequestClientID":
                                {
                                    // The client may stay empty only while the private-person box
                                    // is checked; an indeterminate (null) state also leaves the
                                    // field optional.
                                    if (this.RequestClientID == null && this.Form.clientSelectCtrl_Request.IsPrivatePerson.IsChecked == false)
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                }
                                break;
                            case "RequestPlaceFromID":
                                {
                                    if (this.RequestPlaceFromID == 0)
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                }
                                break;
                            case "RequestAddress":
                                {
                                    if (String.IsNullOrEmpty(this.RequestAddress))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                }
                                break;
                            case "RequestWeight":
                                {
                                    if (String.IsNullOrEmpty(this.RequestWeight))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                }
                                break;
                            case "LoadingDate":
                                {
                                    if (this.IsCargoTakeFromTheSender == false)
                                    {
                                        if (this.LoadingDate == null)
                                        {
                                            result = "Поле обязательно для заполнения";
                                        }
                                        else
                                        {
                                            // Compares against the current moment, time included,
                                            // so an earlier hour of today already counts as a past
                                            // date.
                                            if ((this.LoadingDate) < DateTime.Now)
                                            {
                                                result = "Дата забора груза не должна быть меньше текущей даты";
                                            }
                                        }
                                    }
                                }
                                break;
                            case "RequestSender":
                                {
                                    if (String.IsNullOrEmpty(this.RequestSender))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                }
                                break;
                            case "RequestLFP":
                                {
                                    if (String.IsNullOrEmpty(this.RequestLFP))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                }
                                break;
                            case "RequestEMail":
                                {
                                    // The e-mail is optional; when it is given, the only check is
                                    // for an '@', so "a@" passes.
                                    if (!String.IsNullOrEmpty(RequestEMail))
                                    {
                                        if (!RequestEMail.Contains('@'))
                                        {
                                            result = "Не верный EMail";
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch
                    {
                    }
                    return result;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
    }
}
