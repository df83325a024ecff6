/*
 * Holds the input of the add-consolidation dialog and validates it through IDataErrorInfo. Agent,
 * From, To, CarrierRoute and CarrierBillID are read live from controls on the owning form. Seat
 * count, weight, dimensions, seal number and description are kept as raw strings, with parsed
 * _Value companions for the numeric ones. The chosen bills live in AddedBills, and adding or
 * removing them through AddBill and RemoveBill rewrites the form's weight box with their summed
 * weight. The indexer returns no errors until UseImmidiateValidation is set, and IsError runs it
 * over the public properties to tell whether any field still fails.
 */
using DaltaNia.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace GalreTor.UserForms.ConsolidationForms
{
    public class AddConsolidationFields: System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Owning form, stored by the constructor. The selector-backed properties, ComputeWeight
        /// and the route check all reach through it, so it must be non-null before any of them is
        /// used.
        /// </summary>
        public GalreTor.UserForms.ConsolidationForms.AddConsolidation Form;
        /// <summary>
        /// While false, the indexer reports no errors at all, so IsError is false and nothing is
        /// flagged; set it to true to start reporting.
        /// </summary>
        public bool UseImmidiateValidation = false;

        /// <summary>
        /// Bills chosen for the consolidation. Duplicates are not prevented, so adding the same
        /// bill twice counts its weight twice.
        /// </summary>
        public List<Bill> AddedBills = null;

        public AddConsolidationFields(GalreTor.UserForms.ConsolidationForms.AddConsolidation form)
        {
            Form = form;

            AddedBills = new List<Bill>();

        }

        /// <summary>
        /// Appends one bill. Pass needComputeWeight as false when adding a batch, so the total is
        /// rewritten once at the end, as the list overload does.
        /// </summary>
        public void AddBill(Bill item, bool needComputeWeight = true)
        {
            AddedBills.Add(item);
            if (needComputeWeight)
            {
                ComputeWeight();
            }
        }

        /// <summary>
        /// Adds the whole batch without recomputing per item, then sums once. An empty list still
        /// rewrites the weight box, with the total of the bills already held.
        /// </summary>
        public void AddBill(List<Bill> items)
        {
            foreach (Bill item in items)
            {
                AddBill(item, false);
            }
            ComputeWeight();
        }
        /// <summary>
        /// Rebuilds the total from scratch over AddedBills rather than adjusting it, so it stays
        /// right after any mix of adds and removes. A bill with no weight counts as 0: bills of
        /// 1.5, null and 2 give 3.5.
        /// </summary>
        protected void ComputeWeight()
        {
            double weight = 0;
            foreach (Bill item in AddedBills)
            {
                weight += item.Weight ?? 0;
            }
            // ToString formats with the current culture, so the text may carry a decimal comma
            // such as 3,5. The comma-to-dot replacement used when parsing weights reads either
            // form.
            Form.textBoxWeight.Text = weight.ToString();
        }

        /// <summary>
        /// Removes the first matching bill. If the bill is not in the list, nothing is removed, but
        /// the total is still rewritten.
        /// </summary>
        public void RemoveBill(Bill item){ 
            AddedBills.Remove(item);
            ComputeWeight();
        }

        /// <summary>
        /// Agent, From and To keep no state of their own: each read returns the current selection
        /// of the matching control, so validation sees what the user picked last.
        /// </summary>
        public DaltaNia.Data.Contragent Agent
        {
            get
            {
                return Form.contragentSelectCtrl.SelectedObj;
            }
        }

        public DaltaNia.Data.Place From
        {
            get {
                return Form.placeSelectCtrlFrom.SelectedObj;
            }
        }

        public DaltaNia.Data.Place To
        {
            get
            {

                return Form.placeSelectCtrlTo.SelectedObj;
            }
        }

        private string _NumberOfSeats;
        public string NumberOfSeats { get { return _NumberOfSeats; } set { _NumberOfSeats = value; } }
        /// <summary>
        /// Convert.ToInt32 parses with the current culture and throws on empty or non-integer text
        /// such as 3.5, so read this only after the NumberOfSeats check passes; a null string gives
        /// 0.
        /// </summary>
        public int NumberOfSeats_Value
        {
            get
            {
                return Convert.ToInt32(NumberOfSeats);
            }
        }

        private string _Weight;
        public string Weight
        {
            get { return _Weight; }
            set { _Weight = value; }
        }

        public double Weight_Value
        {
            get
            {
                // The comma becomes a dot before parsing with the invariant culture, so "2.5" and
                // "2,5" read alike. Read Weight_Value, Width_Value, Height_Value and Length_Value
                // only after their checks pass, because empty or non-numeric text throws here.
                return Convert.ToDouble(Weight.Replace(",", "."), CultureInfo.InvariantCulture);
            }
        }

        private string _Width;
        public string Width
        {
            get { return _Width; }
            set { _Width = value; }
        }

        public double Width_Value
        {
            get
            {
                return Convert.ToDouble(Width.Replace(",", "."), CultureInfo.InvariantCulture);
            }
        }

        private string _Height;
        public string Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        public double Height_Value
        {
            get
            {
                return Convert.ToDouble(Height.Replace(",", "."), CultureInfo.InvariantCulture);
            }
        }

        private string _Length;
        public string Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        public double Length_Value
        {
            get
            {
                return Convert.ToDouble(Length.Replace(",", "."), CultureInfo.InvariantCulture);
            }
        }

        private string _SealNumber;
        public string SealNumber { get { return _SealNumber; } set { _SealNumber = value; } }

        private string _Description;
        public string Description { get { return _Description; } set { _Description = value; } }

        /// <summary>
        /// Read from the route control on each access, like the selector properties above.
        /// </summary>
        public DaltaNia.Data.CarrierRoutes CarrierRoute
        {
            get
            {
                return Form.consolidationSetRouteCtrl.SelectedRoute;
            }
        }

        public string CarrierBillID
        {
            get
            {
                return Form.consolidationSetRouteCtrl.CarrierBillID;
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Always null: this class reports no object-level error, only per-property messages
        /// through the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Calls the indexer once for each public instance property, found by reflection, and stops
        /// at the first non-null message. Names with no case, including IsError itself and the
        /// indexer's own property, give null, so the loop does not recurse.
        /// </summary>
        public bool IsError
        {
            get
            {
                bool res = false;
                foreach (PropertyInfo pi in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (this[pi.Name] != null)
                    {
                        res = true;
                        break;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Returns the error text for one property name, or null when the value is valid, when
        /// immediate validation is off, or when the name has no case. Any exception thrown while
        /// reading a property is swallowed by the outer try, and the message set up to that point
        /// is returned, which is null if none was set.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (!UseImmidiateValidation) return null;

                string result = null;
                try
                {

                    switch (columnName)
                    {
                        case "AddedBills":
                            if (AddedBills.Count == 0)
                            {
                                result = "Необходимо выбрать хотя бы одну консолидацию";
                            }
                            break;
                        case "Agent":
                            if (Agent == null)
                            {
                                result = "Выберите агента";
                            }
                            break;
                        case "From":
                            if (From == null)
                            {
                                result = "Выберите откуда";
                            }
                            break;
                        case "To":
                            if (To == null)
                            {
                                result = "Выберите куда";
                            }
                            break;
                        // Seats must be a whole number above zero. Empty text gives the
                        // required-field message, 3.5 or other text gives the whole-number
                        // message, and 0 or -2 gives the greater-than-zero message.
                        case "NumberOfSeats":
                            if (!string.IsNullOrEmpty(NumberOfSeats))
                            {
                                try
                                {
                                    int i = Convert.ToInt32(NumberOfSeats);
                                    if (i <= 0)
                                    {
                                        result = "Значение поля должно быть больше нуля";
                                    }
                                }
                                catch
                                {
                                    result = "Поле должно быть целым числом";
                                }
                            }
                            else
                            {
                                result = "Поле обязательно для заполнения";
                            }

                            break;

                        // Weight, Width, Height and Length share one rule: the text must not be
                        // empty, must be numeric once commas become dots, and must be above zero.
                        // "2,5" passes as 2.5, "0" fails as not positive, "abc" fails as not a
                        // number, and "1,000" becomes "1.000" and passes as 1.
                        case "Weight":
                            if (!string.IsNullOrEmpty(Weight))
                            {
                                try
                                {
                                    double i = Convert.ToDouble(Weight.Replace(",", "."), CultureInfo.InvariantCulture);
                                    if (i <= 0)
                                    {
                                        result = "Значение поля должно быть больше нуля";
                                    }
                                }
                                catch
                                {
                                    result = "Поле должно быть числом";
                                }
                            }
                            else
                            {
                                result = "Поле обязательно для заполнения";
                            }


                            break;
                        case "Width":

                            if (!string.IsNullOrEmpty(Width))
                            {
                                try
                                {
                                    double i = Convert.ToDouble(Width.Replace(",", "."), CultureInfo.InvariantCulture);
                                    if (i <= 0)
                                    {
                                        result = "Значение поля должно быть больше нуля";
                                    }
                                }
                                catch
                                {
                                    result = "Поле должно быть числом";
                                }
                            }
                            else
                            {
                                result = "Поле обязательно для заполнения";
                            }
                            break;

                         case "Height":
                            if (!string.IsNullOrEmpty(Height))
                            {
                                try
                                {
                                    double i = Convert.ToDouble(Height.Replace(",", "."), CultureInfo.InvariantCulture);
                                    if (i <= 0)
                                    {
                                        result = "Значение поля должно быть больше нуля";
                                    }
                                }
                                catch
                                {
                                    result = "Поле должно быть числом";
                                }
                            }
                            else
                            {
                                result = "Поле обязательно для заполнения";
                            }
                 
                            break;


                         case "Length":
                            if (!string.IsNullOrEmpty(Length))
                            {
                                try
                                {
                                    double i = Convert.ToDouble(Length.Replace(",", "."), CultureInfo.InvariantCulture);
                                    if (i <= 0)
                                    {
                                        result = "Значение поля должно быть больше нуля";
                                    }
                                }
                                catch
                                {
                                    result = "Поле должно быть числом";
                                }
                            }
                            else
                            {
                                result = "Поле обязательно для заполнения";
                            }
                 
                            break;

                        // The route is required only while the set-route checkbox is ticked. An
                        // indeterminate (null) IsChecked counts as unticked.
                        case "CarrierRoute":
                            if (Form.checkBoxNeedSetRoute.IsChecked ?? false)
                            {
                                if (CarrierRoute == null)
                                {
                                    result = "Выберите перевозчика";
                                }
                            }

                            break;

                        // The seal number only has to be non-empty; any text passes.
                        case "SealNumber":
                            if (string.IsNullOrEmpty(SealNumber))
                            {
                                result = "Поле обязательно для заполнения";
                            }
                            break;

                        // No rule applies to the carrier bill ID, so it always validates.
                        case "CarrierBillID":

                            break;
                    }
                }
                catch
                {

                }

                return result;

            }
        }
        #endregion
    }
}
