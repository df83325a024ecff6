/*
 * Supplies and validates the values for the SetDeliveryCompleteBillForce window through
 * IDataErrorInfo. The place is not stored here: Place reads the window's selector on each access,
 * and PlaceID and PlaceScope derive the target ID and scope from it for the courier task.
 * Recipient and delivery date are required, but the indexer reports errors for them only after
 * UseImmidiateValidation is set, which the window does in ForceValidate before it checks IsError.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using System;
using System.ComponentModel;
using System.Reflection;

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    /// Класс реализует логику обработки полей для окна SetDeliveryCompleteBillForce
    /// </summary>
    public class SetDeliveryCompleteBillForceFields:IDataErrorInfo
    {
        /// <summary>
        /// The owning window is kept so that Place can read its selector, and it must be non-null
        /// for Place to work.
        /// </summary>
        protected SetDeliveryCompleteBillForce Form;
        public Bill Bill;
        public bool UseImmidiateValidation = false;

        public Place Place
        {
            get
            {
                // Both branches return the selector's current value, which is null when nothing is
                // chosen.
                Place place = Form.placeSelectCtrl.SelectedObj;
                if(place!=null)
                {
                    return place;
                }
                else
                {
                    return null;
                }
            }
        }
        public int PlaceID
        {
            get
            {
                // Throws NullReferenceException when no place is selected, so callers check Place
                // first, as Button_Click does.
                return Place.ID;
            }
        }
        public RegionsBindingScope PlaceScope
        {
            get
            {
                // Compares exact runtime types: a City maps to City and a Region maps to Region.
                // Every other type, including any subclass of City or Region, falls through to
                // Country. For example, a selected Region gives RegionsBindingScope.Region.
                var type = Place.GetType();
                if(type==typeof(City))
                {
                    return RegionsBindingScope.City;
                }
                else if (type == typeof(Region))
                {
                    return RegionsBindingScope.Region;
                }
                else
                {
                    return RegionsBindingScope.Country;
                }
            }
        }

        private string _LFP;
        /// <summary>
        /// Лицо, получивший груз
        /// </summary>        
        public string LFP
        {
            get
            {
                return _LFP;
            }
            set
            {
                _LFP = value;
            }
        }

        private DateTime? _DeliveryDate;
        /// <summary>
        /// Дата доставки накладной
        /// </summary>
        public DateTime? DeliveryDate
        {
            get
            {
                return _DeliveryDate;
            }
            set
            {
                _DeliveryDate = value;
            }
        }

        private string _Comment;
        /// <summary>
        /// Коммента
        /// </summary>
        public string Comment
        {
            get
            {
                return _Comment;
            }
            set
            {
                _Comment = value;
            }
        }

        public SetDeliveryCompleteBillForceFields(SetDeliveryCompleteBillForce form, Bill currentBill)
        {
            Form = form;
            // DeliveryDate is not preset and starts as null, so once validation is on it fails
            // until the user chooses a date.
            Bill = currentBill;
        }

        public bool IsError
        {
            get
            {
                bool isError = false;
                // GetProperties only lists names, so the getters of Place, PlaceID and PlaceScope
                // do not run here and an empty selection cannot throw. Only LFP and DeliveryDate
                // have indexer checks, and the window enforces the place requirement separately.
                foreach (PropertyInfo pi in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (this[pi.Name] != null)
                    {
                        isError = true;
                        break;
                    }
                }
                return isError;
            }
        }

        /// <summary>
        /// No object-level error is reported, and messages come from the indexer per property.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // Returns null for every field while validation is off, so a freshly opened window
                // shows no errors.
                if (!UseImmidiateValidation)
                    return null;
                string result = null;
                try
                {
                    switch (columnName)
                    {
                        case ("LFP"):
                            {
                                if (string.IsNullOrEmpty(this.LFP))
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                            }
                        case ("DeliveryDate"):
                            {
                                if (!DeliveryDate.HasValue)
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                            }
                    }
                }
                catch { }
                return result;
            }
        }
    }
}
