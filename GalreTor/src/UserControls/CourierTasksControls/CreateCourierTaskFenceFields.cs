/*
 * Gathers, seeds and checks the inputs of a form for creating a courier task, and reports
 * per-field errors through IDataErrorInfo. The constructor fills the form from an optional request
 * and courier. Place, courier and priority go straight into the form's controls, while the text
 * fields live in auto-properties here. Place, Courier and IsHighPriority read the controls live on
 * every access. The indexer stays silent until UseImmidiateValidation is set, and IsError then
 * runs the indexer over every public property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using DaltaNia.Manager;
using GalreTor.UserControls.Custom;
using System.Data.Entity;
using DaltaNia.Data;
using System.ComponentModel;
using System.Reflection;

namespace GalreTor.UserControls.CourierTasksControls
{
    public class CreateCourierTaskFenceFields : IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// The owning form, whose place selector, courier selector and priority radio buttons back
        /// several properties below.
        /// </summary>
        protected CreateCourierTaskFence Form;
        /// <summary>
        /// While false, the indexer returns null for every column, so IsError is false no matter
        /// what the fields hold.
        /// </summary>
        public bool UseImmidiateValidation = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Both rObj and cObj may be null; a non-null cObj is only used when rObj is also present.
        /// </summary>
        public CreateCourierTaskFenceFields(CreateCourierTaskFence form, Request rObj, Courier cObj)
        {
            Form = form;

            if (rObj != null)
            {
                Place pl = null;
                // A scope other than City, Region or Country leaves pl null, so the place selector
                // starts empty.
                switch (rObj.PlaceFromScope)
                {
                    case RegionsBindingScope.City:
                        pl = CityManager.GetById(rObj.PlaceFromID, true);
                        break;

                    case RegionsBindingScope.Region:
                        pl = RegionManager.GetById(rObj.PlaceFromID, true);
                        break;

                    case RegionsBindingScope.Country:
                        pl = CountryManager.GetById(rObj.PlaceFromID, true);
                        break;

                }

                form.placeSelectCtrl.Init(pl, PlaceSelectScope.All);
                // A courier is preselected only when exactly one courier matches the request's
                // origin place; with zero or several matches the selector is left uninitialised.
                if (cObj == null)
                {
                    List<Courier> ccList = CourierManager.GetByPlaceID(rObj.PlaceFromID, rObj.PlaceFromScope, false);
                    if (ccList.Count == 1)
                        form.courierSelectCtrl.Init(ccList[0]);
                }
                else
                    form.courierSelectCtrl.Init(cObj);
                // Without a loading time on the request, LoadingDate keeps DateTime's default
                // value.
                if (rObj.LoadingDateTime.HasValue)
                    LoadingDate = rObj.LoadingDateTime.Value;
                ContactAddress = rObj.ContactAddress;
                if (rObj.IsHighPriority)
                {
                    form.radioButtonIsHighPriority.IsChecked = true;
                    form.radioButtonIsNormalPriority.IsChecked = false;
                }
                else
                {
                    form.radioButtonIsHighPriority.IsChecked = false;
                    form.radioButtonIsNormalPriority.IsChecked = true;
                }
                ContactName = rObj.ContactName;
                EMail = rObj.ContactEMail;
                Phone = rObj.ContactPhone;
                Description = rObj.Description;
                // A fixed placeholder company name is used for requests with no ClientID;
                // otherwise the sender's name is used.
                String cc = "Частное лицо";
                if (rObj.ClientID != null)
                {
                    cc = rObj.SenderName;
                }
                ContactCompany = cc;
                // Weight and seat count are never copied from the request, so the user always
                // enters them.
                Weight = String.Empty;
                NumberOfSeats = String.Empty;
            }
            else
            {
                // The typed null local selects the Init overload that takes a Place.
                Place pl = null;   
                form.placeSelectCtrl.Init(pl, PlaceSelectScope.All);
                form.courierSelectCtrl.Init(null);
                LoadingDate = DateTime.Now;
                ContactAddress = String.Empty;
                ContactName = String.Empty;
                EMail = String.Empty;
                Phone = String.Empty;
                Description = String.Empty;
                String cc = String.Empty;
                ContactCompany = cc;
                Weight = String.Empty;
                NumberOfSeats = String.Empty;
            }
        }

        #endregion

        #region Public properties

        public Place Place
        {
            get
            {
                return Form.placeSelectCtrl.SelectedObj;
            }
        }

        public RegionsBindingScope PlaceScope
        {
            get
            {
                // City is the fallback, so any Place that is neither a Region nor a Country
                // reports City scope.
                RegionsBindingScope res = RegionsBindingScope.City;
                if (Place.GetType() == typeof(Region))
                    res = RegionsBindingScope.Region;
                if (Place.GetType() == typeof(Country))
                    res = RegionsBindingScope.Country;
                return res;
            }
        }

        public Courier Courier
        {
            get
            {
                return Form.courierSelectCtrl.SelectedObj;
            }
        }

        public String ContactAddress { get; set; }

        public String ContactName { get; set; }

        public DateTime LoadingDate { get; set; }

        public String ContactCompany { get; set; }

        public String EMail { get; set; }

        public String Weight { get; set; }

        /// <summary>
        /// Commas are turned into dots before parsing with the invariant culture, so "1,5" and
        /// "1.5" read as 1.5 under any system culture. Unlike the validator, this getter trims
        /// first, and it throws on text that is not a number.
        /// </summary>
        public Double? Weight_Value
        {
            get
            {
                if (!String.IsNullOrEmpty(Weight))
                    return Convert.ToDouble(Weight.Trim().Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;
            }
        }

        public String Phone { get; set; }

        public String NumberOfSeats { get; set; }

        public Int32? NumberOfSeats_Value
        {
            get
            {
                // This has no trimming or comma handling, so "12" gives 12, while "1.5" or " 12"
                // throws, which the indexer's check also reports.
                if (!String.IsNullOrEmpty(NumberOfSeats))
                    return Convert.ToInt32(NumberOfSeats);
                else
                    return null;
            }
        }

        public String Description { get; set; }

        public Boolean IsHighPriority
        {
            get
            {
                // High priority is the default: a normal-priority button that is unchecked or has
                // a null IsChecked makes this true.
                if (Form.radioButtonIsNormalPriority.IsChecked ?? false)
                    return false;
                else
                    return true;
            }
        }

        #endregion

        #region Public methods

        public bool IsError
        {
            get
            {
                bool res = false;
                // The list includes IsError and Error themselves; the indexer ignores any name
                // outside its five cases, so only those can raise an error.
                PropertyInfo[] pi = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (PropertyInfo pii in pi)
                {
                    // This stops at the first property that has a message, so one error is enough
                    // to make the result true.
                    if (this[pii.Name] != null)
                    {
                        res = true;
                        break;
                    }
                }
                return res;
            }
        }

        #endregion

        public string Error
        {
            // Errors are reported only per column through the indexer; there is no object-level
            // message.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                if (!UseImmidiateValidation) return null;
                string res = null;
                // Any unexpected exception during a check is swallowed, and that column then
                // reports no error.
                try
                {
                    switch (columnName)
                    {
                        // An empty value is allowed; only non-empty text that Convert.ToInt32
                        // rejects gets the message.
                        case "NumberOfSeats":
                            if (!String.IsNullOrEmpty(NumberOfSeats))
                                try
                                {
                                    Convert.ToInt32(NumberOfSeats);
                                }
                                catch { res = "Поле должно быть целым числом"; }
                            break;

                        case "Weight":
                            if (!String.IsNullOrEmpty(Weight))
                                try
                                {
                                    // "1,5" becomes "1.5" and parses, while " 1,5" parses under
                                    // the invariant culture too, because number parsing allows
                                    // leading whitespace.
                                    Convert.ToDouble(Weight.Replace(",", "."), CultureInfo.InvariantCulture);
                                }
                                catch { res = "Поле должно быть числом"; }
                            break;

                        // Required fields count as filled when the text is non-empty, so
                        // whitespace-only input passes.
                        case "ContactCompany":
                            if (String.IsNullOrEmpty(ContactCompany)) res = "Поле обязательно для заполнения";
                            break;

                        case "ContactName":
                            if (String.IsNullOrEmpty(ContactName)) res = "Поле обязательно для заполнения";
                            break;

                        case "ContactAddress":
                            if (String.IsNullOrEmpty(ContactAddress)) res = "Поле обязательно для заполнения";
                            break;
                    }
                }
                catch { }
                return res;
            }
        }
    }
}
