/*
 * A WPF user control that builds a courier delivery task for a bill and stores it through
 * CourierTaskModel. Init saves the bill and user and creates a CreateCourierTaskDeliveryFields
 * object. That object pre-fills values from the bill and initializes the place and courier
 * selectors. Init then fills the courier combo box and makes the fields object the DataContext of
 * the input controls. Validation through IDataErrorInfo stays silent until the create button calls
 * ForceValidate, which enables it and pushes each control's value into its bound source. If the
 * form then has no errors and both a courier and a place are selected, the task is added and
 * CourierTaskCreated is raised with the new ID.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalreTor.UserControls.Custom;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GalreTor.UserControls.CourierTasksControls
{
    public partial class CreateCourierTaskDelivery : UserControl
    {
        /// <summary>
        /// Its UserID is passed twice to CourierTaskModel.Add when the task is created.
        /// </summary>
        protected User CurrentUser;
        protected Bill CurrentBill;

        /// <summary>
        /// Stays null until Init runs, and both ForceValidate and the click handler dereference it,
        /// so Init must come first.
        /// </summary>
        protected CreateCourierTaskDeliveryFields DataFields;

        public CreateCourierTaskDelivery()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised after a task is added, carrying a CreateCourierTaskDeliveryEventArgs with the new
        /// task ID; being a public field, callers can also assign or clear it directly.
        /// </summary>
        public EventHandler CourierTaskCreated;

        public void Init(Bill currentBill, User currentUser, Courier cObj = null)
        {
            CurrentUser = currentUser;
            CurrentBill = currentBill;

            // Constructing the fields object initializes placeSelectCtrl, so the courier list
            // built on the next line can already read the bill's destination place.
            DataFields = new CreateCourierTaskDeliveryFields(this, CurrentBill, cObj);

            comboBoxAvaliableCouriers.ItemsSource = GetComboBoxAvaliableCouriersBindCollection();
            // Index 0 is the placeholder courier with ID 0, which the selection handler ignores.
            comboBoxAvaliableCouriers.SelectedIndex = 0;

            textBoxAddress.DataContext = DataFields;
            textBoxContactName.DataContext = DataFields;
            dateTimePickedLoadingDate.DataContext = DataFields;
            textBoxContactCompany.DataContext = DataFields;
            textBoxEMail.DataContext = DataFields;
            textBoxWeight.DataContext = DataFields;
            textBoxPhone.DataContext = DataFields;
            textBoxNumberOfSeats.DataContext = DataFields;
            textBoxDescription.DataContext = DataFields;
            textBoxPaySumm.DataContext = DataFields;
        }

        /// <summary>
        /// Returns the placeholder followed by the couriers for the place currently selected in
        /// placeSelectCtrl, with the scope chosen from the place's runtime type; for example, a
        /// selected Region with ID 7 leads to GetByPlaceID(7, Region, false); with no place
        /// selected only the placeholder is returned.
        /// </summary>
        public List<Courier> GetComboBoxAvaliableCouriersBindCollection()
        {
            List<Courier> ret = new List<Courier>();

            // ID 0 marks this entry as a prompt rather than a real courier.
            ret.Add(new Courier(0, null, "Выберите курьера из списка", string.Empty, string.Empty, string.Empty, null));

            Place targetPlace = placeSelectCtrl.SelectedObj;

            if (targetPlace != null)
            {
                RegionsBindingScope ps = RegionsBindingScope.City;

                int pid = targetPlace.ID;

                // The exact type is compared, so a type that is none of the three keeps the City
                // default.
                if (targetPlace.GetType() == typeof(City))
                {
                    ps = RegionsBindingScope.City;
                }

                else if (targetPlace.GetType() == typeof(Region))
                {
                    ps = RegionsBindingScope.Region;
                }

                else if (targetPlace.GetType() == typeof(Country))
                {
                    ps = RegionsBindingScope.Country;
                }

                ret.AddRange(CourierManager.GetByPlaceID(pid, ps, false));
            }

            return ret;
        }

        /// <summary>
        /// Copies the chosen courier into courierSelectCtrl; a null selection or the ID 0
        /// placeholder leaves that control untouched.
        /// </summary>
        private void comboBoxAvaliableCouriers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Courier objCourier = comboBoxAvaliableCouriers.SelectedItem as Courier;

            if (objCourier != null)
            {
                if (objCourier.ID != 0)
                {
                    courierSelectCtrl.Init(objCourier);
                }
            }
        }

        /// <summary>
        /// Walks a panel recursively and, for each recognized child, makes the control's current
        /// value reach its source or run the selector's own validation; every exception is
        /// swallowed, including the NullReferenceException thrown when a TextBox, ComboBox or
        /// DateTimePicker has no binding on that property and GetBindingExpression returns null.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement child in stackPanel.Children)
            {
                if (child is StackPanel)
                {
                    StackPanel c = child as StackPanel;
                    ForceValidateElements(c);
                }

                // Any CourierSelect child triggers validation of this control's courierSelectCtrl
                // field, and PlaceSelect children likewise trigger placeSelectCtrl.
                if (child is CourierSelect)
                {
                    try
                    {
                        courierSelectCtrl.ForceValidate();
                    }

                    catch
                    { }
                }

                if (child is PlaceSelect)
                {
                    try
                    {
                        placeSelectCtrl.ForceValidate();
                    }

                    catch
                    { }
                }

                if (child is TextBox)
                {
                    try
                    {
                        TextBox tb = child as TextBox;

                        // UpdateSource writes the typed text into the fields property, so IsError
                        // later checks what is on screen.
                        tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }

                    catch
                    { }
                }

                if (child is ComboBox)
                {
                    try
                    {
                        ComboBox cb = child as ComboBox;

                        cb.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
                    }

                    catch
                    { }
                }

                if (child is Xceed.Wpf.Toolkit.DateTimePicker)
                {
                    try
                    {
                        Xceed.Wpf.Toolkit.DateTimePicker dtp = child as Xceed.Wpf.Toolkit.DateTimePicker;

                        dtp.GetBindingExpression(Xceed.Wpf.Toolkit.DateTimePicker.ValueProperty).UpdateSource();
                    }

                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Validation is switched on first, because until now the indexer returns null for every
        /// column and the form shows no errors while the user types; only StackPanels placed
        /// directly in gridMain are walked, and any other direct child is skipped.
        /// </summary>
        private void ForceValidate()
        {
            DataFields.UseImmidiateValidation = true;

            foreach (FrameworkElement child in gridMain.Children)
            {
                if (child is StackPanel)
                {
                    ForceValidateElements(child as StackPanel);
                }
            }
        }

        /// <summary>
        /// Nothing is saved unless IsError is false and both selectors hold a value; a null
        /// LoadingDate makes IsError true, so LoadingDate.Value is only reached when a date exists.
        /// </summary>
        private void ButtonDoCreateCourierTask_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();

            if (!DataFields.IsError && DataFields.Courier != null && DataFields.Place != null)
            {
                // The task is scoped to the bill, marked Active and passed the literal true flag;
                // the parsed numeric properties may be null when their text is empty, and the call
                // returns the new task ID.
                int newCourierTaskID = CourierTaskModel.Add(DataFields.Bill.ID, CourierTaskObjectScope.Bill, CurrentUser.UserID
                                                            , DataFields.Courier.ID, true, CourierTaskStatus.Active
                                                            , DataFields.ContactAddress, DataFields.LoadingDate.Value
                                                            , DataFields.Place.ID, DataFields.PlaceScope
                                                            , DataFields.IsHighPriority
                                                            , DataFields.ContactName, DataFields.EMail, DataFields.Phone, DataFields.Description
                                                            , DataFields.ContactCompany, DataFields.PaySumm_Value, DataFields.NumberOfSeats_Value, DataFields.Weight_Value
                                                            , DataFields.Bill.IDPub, CurrentUser.UserID);


                // The event is raised only when at least one handler is attached.
                if (CourierTaskCreated != null)
                {
                    CreateCourierTaskDeliveryEventArgs arg = new CreateCourierTaskDeliveryEventArgs(newCourierTaskID);
                    CourierTaskCreated(this, arg);
                }
            }
        }
    }

    /// <summary>
    /// Carries the ID returned by CourierTaskModel.Add to CourierTaskCreated subscribers.
    /// </summary>
    public class CreateCourierTaskDeliveryEventArgs : EventArgs
    {
        public int CourierTaskID;

        public CreateCourierTaskDeliveryEventArgs(int courierTaskId)
        {
            CourierTaskID = courierTaskId;
        }
    }

    /// <summary>
    /// Numeric inputs are kept as strings so that invalid text can be held and reported, while the
    /// *_Value properties convert them; Place, Courier and IsHighPriority are read live from the
    /// form's controls rather than stored.
    /// </summary>
    public class CreateCourierTaskDeliveryFields : System.ComponentModel.IDataErrorInfo
    {
        public Bill Bill;
        protected CreateCourierTaskDelivery Form;
        /// <summary>
        /// False by default; only ForceValidate sets it, and while it stays false the indexer
        /// reports no errors.
        /// </summary>
        public bool UseImmidiateValidation;

        public CreateCourierTaskDeliveryFields(CreateCourierTaskDelivery form, Bill bObj, Courier cObj)
        {
            this.Form = form;

            Bill = bObj;

            if (bObj != null)
            {
                ID = bObj.ID;

                Place initObj = null;

                // PlaceToScope selects which manager loads PlaceToID; when the scope is null,
                // initObj stays null and the place selector starts empty.
                if (bObj.PlaceToScope != null)
                {
                    switch (bObj.PlaceToScope.Value)
                    {
                        case RegionsBindingScope.City:
                            initObj = CityManager.GetById(bObj.PlaceToID.Value, true);
                            break;
                        case RegionsBindingScope.Region:
                            initObj = RegionManager.GetById(bObj.PlaceToID.Value, true);
                            break;
                        case RegionsBindingScope.Country:
                            initObj = CountryManager.GetById(bObj.PlaceToID.Value, true);
                            break;
                    }
                }

                form.placeSelectCtrl.Init(initObj, PlaceSelectScope.All);

                List<Courier> CouriersFromPlace = null;

                // The bill's destination couriers are loaded here only to decide whether a single
                // courier can be preselected.
                if (bObj.PlaceToID != null)
                {
                    CouriersFromPlace = CourierManager.GetByPlaceID(bObj.PlaceToID.Value, bObj.PlaceToScope.Value, false);
                }

                else
                {
                    CouriersFromPlace = new List<Courier>();
                }


                // An explicitly passed courier takes priority; otherwise a courier is preselected
                // only when exactly one is found, and with zero or several the courier selector is
                // not initialized here.
                if (cObj != null)
                {
                    form.courierSelectCtrl.Init(cObj);
                }

                else
                {
                    if (CouriersFromPlace.Count == 1)
                    {
                        form.courierSelectCtrl.Init(CouriersFromPlace[0]);
                    }
                }

                // Defaulting to now means the LoadingDate rule passes unless the user clears the
                // picker.
                LoadingDate = DateTime.Now;

                ContactAddress = bObj.ContactAddress;

                // A pay sum is prefilled only when the pay type equals "PayByReciver"; otherwise
                // PaySumm stays null and PaySumm_Value yields null.
                if (bObj.PayTypeArticul == "PayByReciver")
                {
                    PaySumm = bObj.DiscountPrice.ToString();
                }

                // The form always starts at normal priority.
                form.radioButtonIsHighPriority.IsChecked = false;
                form.radioButtonIsNormalPriority.IsChecked = true;

                ContactName = bObj.ContactName;
                EMail = bObj.ContactEMail;
                Phone = bObj.ContactPhone;
                Description = bObj.Description;
                ContactCompany = bObj.ContactCompany;

                // A null weight becomes "0"; a weight of 2.5 formatted under a comma-decimal
                // culture gives "2,5", which Weight_Value converts back to 2.5.
                Weight = ((double)(bObj.Weight == null ? 0 : bObj.Weight)).ToString();
                // A null seat count becomes "0".
                NumberOfSeats = ((int)(bObj.NumberOfSeats == null ? 0 : bObj.NumberOfSeats.Value)).ToString();
            }

            else
            {
                // Without a bill the text fields start empty and LoadingDate stays null, so the
                // required-field rules fire once validation is on.
                ID = 0;

                form.placeSelectCtrl.Init(null, PlaceSelectScope.All);
                form.courierSelectCtrl.Init(null);
                ContactAddress = string.Empty;
                form.radioButtonIsHighPriority.IsChecked = false;
                form.radioButtonIsNormalPriority.IsChecked = true;
                ContactName = string.Empty;
                EMail = string.Empty;
                Phone = string.Empty;
                Description = string.Empty;
                ContactCompany = string.Empty;

                Weight = string.Empty;
                NumberOfSeats = string.Empty;
            }
        }

        /// <summary>
        /// Holds the bill's ID, or 0 when there is no bill; nothing else in this class reads it.
        /// </summary>
        public int ID { get; set; }

        public string PaySumm { get; set; }

        public double? PaySumm_Value
        {
            get
            {
                if (PaySumm != null && PaySumm.Trim() != string.Empty)
                {
                    // Commas become dots and the invariant culture is used, so "12,5" and "12.5"
                    // parse as 12.5 under any system culture. Blank or whitespace-only input
                    // yields null.
                    return Convert.ToDouble(PaySumm.Trim().Replace(',', '.'), CultureInfo.InvariantCulture);
                }

                return null;
            }
        }

        /// <summary>
        /// Read live from the selector on each access, so it reflects the user's latest choice.
        /// </summary>
        public Place Place
        {
            get
            {
                return Form.placeSelectCtrl.SelectedObj;
            }
        }

        /// <summary>
        /// Derived from the runtime type of Place, with City as the default for any other type; it
        /// dereferences Place, and the click handler reads it only after checking that Place is not
        /// null.
        /// </summary>
        public RegionsBindingScope PlaceScope
        {
            get
            {
                RegionsBindingScope ret = RegionsBindingScope.City;

                if (Place.GetType() == typeof(Region))
                {
                    ret = RegionsBindingScope.Region;
                }

                if (Place.GetType() == typeof(Country))
                {
                    ret = RegionsBindingScope.Country;
                }

                return ret;
            }
        }

        /// <summary>
        /// Read live from courierSelectCtrl, which is set by Init, by the constructor's
        /// preselection or by the combo box handler.
        /// </summary>
        public Courier Courier
        {
            get
            {
                return Form.courierSelectCtrl.SelectedObj;
            }
        }

        public string ContactAddress { get; set; }

        public string ContactName { get; set; }

        public DateTime? LoadingDate { get; set; }

        public string ContactCompany { get; set; }

        public string EMail { get; set; }

        public string Weight { get; set; }

        /// <summary>
        /// Null or empty text gives null; otherwise the text is trimmed, commas become dots and it
        /// is parsed with the invariant culture, so "3,75" gives 3.75.
        /// </summary>
        public double? Weight_Value
        {
            get
            {
                if (!string.IsNullOrEmpty(Weight))
                {
                    return Convert.ToDouble(Weight.Trim().Replace(",", "."), CultureInfo.InvariantCulture);
                }

                return null;
            }
        }

        public string Phone { get; set; }

        public string NumberOfSeats { get; set; }

        /// <summary>
        /// Empty text gives null; otherwise Convert.ToInt32 parses it, so "12" gives 12.
        /// </summary>
        public int? NumberOfSeats_Value
        {
            get
            {
                if (!string.IsNullOrEmpty(NumberOfSeats))
                {
                    return Convert.ToInt32(NumberOfSeats);
                }

                return null;
            }
        }

        public string Description { get; set; }

        /// <summary>
        /// Only an explicitly checked normal button means normal priority; any other state of it,
        /// including unchecked or null, counts as high priority.
        /// </summary>
        public bool IsHighPriority
        {
            get
            {
                if (Form.radioButtonIsNormalPriority.IsChecked == true)
                {
                    return false;
                }

                else
                {
                    return true;
                }
            }
        }

        #region logic

        /// <summary>
        /// Uses reflection to pass every public instance property name to the indexer and stops at
        /// the first non-null message; names that have no case in the switch, such as Place or
        /// IsError itself, return null, and while UseImmidiateValidation is false the result is
        /// always false.
        /// </summary>
        public bool IsError
        {
            get
            {
                bool ret = false;

                System.Reflection.PropertyInfo[] propertyInfos = this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                foreach (System.Reflection.PropertyInfo pInfo in propertyInfos)
                {
                    if (this[pInfo.Name] != null)
                    {
                        ret = true;
                        break;
                    }
                }

                return ret;
            }
        }

        #endregion

        #region IDataErrorInfo
        /// <summary>
        /// No object-level error is reported; all messages come per property through the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Returns a message for an invalid property, or null when the value is valid, the name has
        /// no rule, or validation is still off; numeric fields may be left empty, while the
        /// contact, address and date fields are required.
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
                        case "NumberOfSeats":

                            // Empty passes, but text such as "3.5" or "abc" fails Convert.ToInt32
                            // and sets the message.
                            if (!String.IsNullOrEmpty(NumberOfSeats))
                            {
                                try
                                {
                                    Convert.ToInt32(NumberOfSeats);
                                }

                                catch
                                {
                                    result = "Поле должно быть целым числом";
                                }
                            }

                            break;

                        // A comma decimal such as "1,5" is accepted because it is turned into a
                        // dot before the invariant parse.
                        case "Weight":

                            if (!String.IsNullOrEmpty(Weight))
                            {
                                try
                                {
                                    Convert.ToDouble(Weight.Replace(",", "."), CultureInfo.InvariantCulture);
                                }

                                catch
                                {
                                    result = "Поле должно быть числом";
                                }
                            }

                            break;

                        // The only rule that is not about text: the picker must hold a value.
                        case "LoadingDate":

                            if (LoadingDate == null)
                            {
                                result = "Поле обязательно для заполнения";
                            }

                            break;

                        // Null and empty are rejected, but whitespace-only text passes this check.
                        case "ContactCompany":

                            if (String.IsNullOrEmpty(ContactCompany))
                            {
                                result = "Поле обязательно для заполнения";
                            }

                            break;

                        case "ContactName":

                            if (String.IsNullOrEmpty(ContactName))
                            {
                                result = "Поле обязательно для заполнения";
                            }

                            break;

                        case "ContactAddress":

                            if (String.IsNullOrEmpty(ContactAddress))
                            {
                                result = "Поле обязательно для заполнения";
                            }

                            break;

                        // Uses the same trim, replace and invariant parse as PaySumm_Value, so any
                        // text that passes here also converts when the task is created.
                        case "PaySumm":

                            if (!string.IsNullOrEmpty(PaySumm))
                            {
                                try
                                {
                                    Convert.ToDouble(PaySumm.Trim().Replace(',', '.'), CultureInfo.InvariantCulture);
                                }

                                catch
                                {
                                    result = "Поле должно быть числом";
                                }
                            }

                            break;
                    }

                }
                catch { }

                return result;
            }
        }
        #endregion
    }
}
