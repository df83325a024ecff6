/*
 * Holds the editable fields of one bill for a WPF edit form and validates them through
 * IDataErrorInfo. The constructor copies the bill's values into mostly string-typed properties and
 * pushes the cash flag and the destination place into the form's controls. Text properties are
 * then edited through binding, while the extra services, cash flag and place are read live from
 * the form's controls on each access. The *_Value properties turn the edited text into numbers,
 * and the string indexer checks one property by name, but only once UseImmidiateValidation is set;
 * IsError runs that indexer over every public property.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalreTor.UserControls;
using GalreTor.UserControls.Custom;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Primitives;

namespace GalreTor.UserControls.BillControls
{
    /// <summary>
    /// Implements only IDataErrorInfo, so errors reach the form only when it queries the indexer
    /// for a bound property name.
    /// </summary>
    public class EditBillFields : IDataErrorInfo
    {
        /// <summary>
        /// Several getters read this form's controls on every access, so this object only works
        /// while the form and its controls exist.
        /// </summary>
        protected BillEdit Form;
        /// <summary>
        /// The bill as loaded; the IDPub check uses its IDPub to skip unchanged numbers and its ID
        /// to ignore the bill itself when looking for duplicates.
        /// </summary>
        public Bill BillOriginal;
        /// <summary>
        /// False by default, so the indexer and IsError report no errors until the form sets this
        /// to true; a freshly opened form therefore shows no validation messages.
        /// </summary>
        public bool UseImmidiateValidation;

        // Идентификатор накладной
        string _IDPub;
        /// <summary>
        /// The edited bill number; the indexer compares it with BillOriginal.IDPub before looking
        /// for duplicates.
        /// </summary>
        public string IDPub
        {
            get { return _IDPub; }
            set { _IDPub = value; }
        }

        /// <summary>
        /// Read from the form's current bill on each access rather than from BillOriginal, so it
        /// follows whatever bill the form holds at that moment.
        /// </summary>
        public Request Request
        {
            get { return Form.CurrentBill.Request; }
        }

        // Статус услуги
        private Service _Service;
        /// <summary>
        /// Copied from the bill in the constructor and not checked by the indexer.
        /// </summary>
        public Service Service
        {
            get { return _Service; }
            set { _Service = value; }
        }

        // Специальные указания
        string _BillSpecialInstructions;
        public string BillSpecialInstructions
        {
            get { return _BillSpecialInstructions; }
            set { _BillSpecialInstructions = value; }
        }

        // Дополнительные услуги
        public List<ExServiceArticul> BillExServices
        {
            get
            {
                // A new list is built from the combo box's selected items on every read, so
                // callers get a snapshot; each item is cast to ExServiceBinding and unwrapped to
                // its articul, and repeated reads during validation rebuild it each time.
                List<ExServiceArticul> ex = new List<ExServiceArticul>();
                foreach (ExServiceBinding p in Form.checkComboBoxBillExServices.SelectedItems)
                {
                    ex.Add(p.ExServiceArticul);
                }
                return ex;
            }
        }

        // Нал. или бнал
        public bool BillIsCache
        {
            get
            {
                // Only the "true" button is read; a null IsChecked counts as non-cash. The
                // constructor sets both buttons so they start consistent with the bill.
                bool? state = Form.radioButtonBillIsCacheTrue.IsChecked;
                if (state.HasValue && state.Value)
                    return true;
                else
                {
                    return false;
                }
            }
        }

        // Условия доставки
        private PayType _PayType;
        public PayType PayType
        {
            get { return _PayType; }
            set { _PayType = value; }
        }

        // Тип отправления
        private CargoType _CargoType;
        public CargoType CargoType
        {
            get { return _CargoType; }
            set { _CargoType = value; }
        }

        // Проект
        private ContragentProjects _ContragentProject;
        public ContragentProjects ContragentProject
        {
            get 
            {
                return _ContragentProject;
            }
            set 
            {
                _ContragentProject = value;
            }
        }
        public string ContragentProjectName
        {
            get
            {
                // ID 0 marks the default project the constructor creates, whose fixed name is
                // hidden by returning an empty string; any other ID shows the project's Name. A
                // null ContragentProject makes this getter throw.
                if (ContragentProject.ID == 0)
                    return string.Empty;
                else
                    return ContragentProject.Name;
            }
        }

        // Получатель
        string _BillReceiver;
        public string BillReceiver
        {
            get { return _BillReceiver; }
            set { _BillReceiver = value; }
        }

        // Контактное лицо
        string _BillLFP;
        public string BillLFP
        {
            get { return _BillLFP; }
            set { _BillLFP = value; }
        }

        // Почта
        string _BillEMail;
        public string BillEMail
        {
            get { return _BillEMail; }
            set { _BillEMail = value; }
        }

        // Телефон
        string _BillPhone;
        public string BillPhone
        {
            get { return _BillPhone; }
            set { _BillPhone = value; }
        }

        // Адрес получателя
        string _BillAddress;
        public string BillAddress
        {
            get { return _BillAddress; }
            set { _BillAddress = value; }
        }

        // Место (получателя или точка самовывоза)
        public int BillPlaceToID
        {
            get
            {
                // Returns 0 when nothing is selected in the place control, and the BillPlaceToID
                // validation case treats 0 as a missing value.
                Place p = Form.placeSelectCtrl_Bill.SelectedObj;
                if (p != null)
                {
                    return p.ID;
                }
                return 0;
            }
        }
        public RegionsBindingScope BillPlaceToScope
        {
            get
            {
                Place p = Form.placeSelectCtrl_Bill.SelectedObj;
                if (p != null)
                {
                    // Uses exact type comparison: Country and Region map to their own scopes, and
                    // every other Place type, including any subclass of Country or Region, maps to
                    // City. With no selection Country is returned, alongside the ID 0 from
                    // BillPlaceToID.
                    if (p.GetType() == typeof(Country))
                        return RegionsBindingScope.Country;
                    else
                        if (p.GetType() == typeof(Region))
                            return RegionsBindingScope.Region;
                        else
                            return RegionsBindingScope.City;
                }
                return RegionsBindingScope.Country;
            }
        }

        // Количество мест
        string _BillNumberOfSeats;
        /// <summary>
        /// Numbers are kept as text so binding can hold any input, including invalid input that the
        /// indexer then reports; the *_Value properties do the conversion.
        /// </summary>
        public string BillNumberOfSeats
        {
            get { return _BillNumberOfSeats; }
            set { _BillNumberOfSeats = value; }
        }

        // Сумма наложенного платежа
        string _BillCODSumm;
        public string BillCODSumm
        {
            get { return _BillCODSumm; }
            set { _BillCODSumm = value; }
        }
        public double? BillCODSumm_Value
        {
            get
            {
                try
                {
                    // Single throws unless exactly one selected service is COD, and the catch
                    // turns that, as well as any parse failure, into null. Example: with COD
                    // selected, "150,5" becomes "150.5" and returns 150.5; without COD the result
                    // is null even when text is present.
                    ExServiceArticul ex = BillExServices.Single(p => p == ExServiceArticul.COD);
                    if (!string.IsNullOrEmpty(BillCODSumm))
                        return Convert.ToDouble(BillCODSumm.Replace(",", "."), CultureInfo.InvariantCulture);
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }
        public int BillNumberOfSeats_Value
        {
            get
            {
                // Convert.ToInt32 returns 0 for a null string and throws FormatException on text
                // such as "2.5"; the BillNumberOfSeats validation case uses the same conversion,
                // so text it accepts converts here.
                return Convert.ToInt32(BillNumberOfSeats);
            }
        }

        // Заявленная стоимость
        string _BillDeclaredValue;
        public string BillDeclaredValue
        {
            get { return _BillDeclaredValue; }
            set { _BillDeclaredValue = value; }
        }
        public double BillDeclaredValue_Value
        {
            get
            {
                // Unlike the nullable getters there is no empty check: null throws on Replace and
                // an empty string throws FormatException. Example: "1000,50" becomes "1000.50" and
                // parses to 1000.5.
                return Convert.ToDouble(BillDeclaredValue.Replace(",", "."), CultureInfo.InvariantCulture);
            }
        }

        // Вес
        string _BillWeight;
        public string BillWeight
        {
            get { return _BillWeight; }
            set 
            {
                _BillWeight = value;
            }
        }
        public double? BillWeight_Value
        {
            get
            {
                // The comma is swapped for a point and parsed with the invariant culture, so "2,5"
                // and "2.5" both give 2.5 and empty text gives null; text with both separators,
                // such as "1.200,5", becomes "1.200.5" and throws FormatException.
                if(!string.IsNullOrEmpty(BillWeight))
                    return Convert.ToDouble(BillWeight.Replace(",", "."), CultureInfo.InvariantCulture);
                return null;
            }
        }

        // Ширина
        string _BillWidth;
        public string BillWidth
        {
            get { return _BillWidth; }
            set 
            {
                _BillWidth = value;
            }
        }
        public double? BillWidth_Value
        {
            get
            {
                // Same empty check and comma-to-point invariant parse as BillWeight_Value.
                if(!string.IsNullOrEmpty(BillWidth))
                    return Convert.ToDouble(BillWidth.Replace(",", "."), CultureInfo.InvariantCulture);
                return null;
            }
        }

        // Высота
        string _BillHeight;
        public string BillHeight
        {
            get { return _BillHeight; }
            set 
            { 
                _BillHeight = value;
            }
        }
        public double? BillHeight_Value
        {
            get
            {
                if(!string.IsNullOrEmpty(BillHeight))
                    return Convert.ToDouble(BillHeight.Replace(",", "."), CultureInfo.InvariantCulture);
                return null;
            }
        }

        // Длинна
        string _BillLength;
        public string BillLength
        {
            get { return _BillLength; }
            set 
            { 
                _BillLength = value; 
            }
        }
        public double? BillLength_Value
        {
            get
            {
                if (!string.IsNullOrEmpty(BillLength))
                    return Convert.ToDouble(BillLength.Replace(",", "."), CultureInfo.InvariantCulture);
                return null;
            }
        }

        // Описание
        string _BillDescription;
        public string BillDescription
        {
            get { return _BillDescription; }
            set { _BillDescription = value; }
        }

        /// <summary>
        /// Конструктор, подготавливает необходимую информацию
        /// </summary>
        /// <param name="form">Создающая данный объект форма</param>
        /// <param name="currentBill">Текущая накладная</param>
        public EditBillFields(BillEdit form, Bill currentBill)
        {
            // Assigned first because the radio buttons and the place control below are reached
            // through the form.
            Form = form;

            CargoType = currentBill.CargoType;
            PayType = currentBill.PayType;
            Service = currentBill.Service;
            // Set regardless of the bill; ContragentProjectName shows this ID 0 project as an
            // empty string, and the ContragentProject check, which flags only ID -1, lets it pass.
            ContragentProject = new ContragentProjects(0, 0, "Проекты отсутствуют");

            BillOriginal = currentBill;

            IDPub = currentBill.IDPub;
            // A null IsCache is treated like false, so the non-cash button ends up checked.
            if (currentBill.IsCache != null && currentBill.IsCache.Value)
            {
                Form.radioButtonBillIsCacheTrue.IsChecked = true;
                Form.radioButtonBillIsCacheFalse.IsChecked = false;
            }
            else
            {
                Form.radioButtonBillIsCacheTrue.IsChecked = false;
                Form.radioButtonBillIsCacheFalse.IsChecked = true;
            }
            BillSpecialInstructions = currentBill.SpecialInstructions;
            BillReceiver = currentBill.ContactCompany;
            BillLFP = currentBill.ContactName;
            BillEMail = currentBill.ContactEMail;
            BillPhone = currentBill.ContactPhone;
            BillAddress = currentBill.ContactAddress;
            // Missing numeric values become 0, and each value is formatted with the current
            // culture; for example a weight of 2.5 becomes "2,5" under a comma-decimal culture,
            // and BillWeight_Value swaps the comma back to give 2.5.
            BillNumberOfSeats = (currentBill.NumberOfSeats ?? 0).ToString();
            BillCODSumm = (currentBill.CODSumm ?? 0).ToString();
            BillDeclaredValue = (currentBill.DeclaredValue ?? 0).ToString();
            BillWeight = (currentBill.Weight ?? 0).ToString();
            BillWidth = (currentBill.Width ?? 0).ToString();
            BillHeight = (currentBill.Height ?? 0).ToString();
            BillLength = (currentBill.Length ?? 0).ToString();
            BillDescription = currentBill.Description;
            // The place control is initialised only when the bill has a destination; otherwise it
            // keeps its existing state, and BillPlaceToID reads whatever it holds.
            if (currentBill.PlaceToID != null)
            {
                Place p = null;
                // PlaceToScope chooses which manager loads the place by PlaceToID; a scope outside
                // these three cases leaves p null, and Init is still called with it.
                switch (currentBill.PlaceToScope.Value)
                {
                    case RegionsBindingScope.City:
                        p = CityManager.GetById(currentBill.PlaceToID.Value, true);
                        break;
                    case RegionsBindingScope.Country:
                        p = CountryManager.GetById(currentBill.PlaceToID.Value, true);
                        break;
                    case RegionsBindingScope.Region:
                        p = RegionManager.GetById(currentBill.PlaceToID.Value, true);
                        break;
                }
                Form.placeSelectCtrl_Bill.Init(p, PlaceSelectScope.All);
            }
        }

        #region IDataErrorInfo
        public bool IsError
        {
            get
            {
                bool isError = false;
                // Reflection lists every public instance property, including IsError, Error and
                // the indexer itself, but only names matched by a case in the indexer can produce
                // a message, so the rest return null. The loop stops at the first failing field,
                // and with UseImmidiateValidation false the result is always false.
                var props = GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                foreach (var p in props)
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

        public string Error
        {
            // The object-level error is always null; all messages come per property from the
            // indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // With validation off every column reports no error.
                if (this.UseImmidiateValidation)
                {
                    string result = null;

                    // The outer catch swallows any exception from a check and returns whatever
                    // result held before it; for instance a null CargoType throws in the size
                    // cases and yields null.
                    try
                    {
                        switch (columnName)
                        {
                            case "IDPub":
                                // An unchanged number skips the database lookup. Example: original
                                // "A1" edited to "A2", which exists under another ID, gives the
                                // duplicate message; reverting to "A1" clears it.
                                if (IDPub == BillOriginal.IDPub)
                                    break;
                                // проверка на копии накладных
                                try
                                {
                                    // Any exception from the lookup is swallowed and leaves no
                                    // error.
                                    Bill bill = BillModel.GetByIDPub(IDPub);
                                    if (bill != null && bill.ID != BillOriginal.ID)
                                        result = "Такая накладная уже есть";
                                }
                                catch
                                {
                                    // если не найдено записи в базе
                                }
                                break;
                            // наложенный платеж
                            case "BillCODSumm":
                                try
                                {
                                    // Single acts as the condition: the sum is required and must
                                    // parse only when COD is among the selected services;
                                    // otherwise Single throws, and the catch leaves result null.
                                    ExServiceArticul ex = BillExServices.Single(p => p == ExServiceArticul.COD);
                                    if (string.IsNullOrEmpty(BillCODSumm))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Same comma-to-point invariant parse as
                                            // BillCODSumm_Value, so any text accepted here also
                                            // converts there.
                                            var t = Convert.ToDouble(BillCODSumm.Replace(",", "."), CultureInfo.InvariantCulture);
                                        }
                                        catch
                                        {
                                            result = "Поле должно быть числом";
                                        }
                                    }
                                }
                                catch
                                {
                                    // услуга не выбрана
                                }
                                break;
                            case "BillPlaceToID":
                                // 0 is what BillPlaceToID returns when no place is selected.
                                if (BillPlaceToID == 0)
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                            case "BillHeight":
                                // The size and weight fields are required only when the cargo
                                // type's HaveWeight is true; otherwise any text, including empty
                                // text, passes.
                                if (CargoType.HaveWeight)
                                {
                                    if (String.IsNullOrEmpty(BillHeight))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Convert.ToInt32 parses with the current culture, so
                                            // "12" passes while "12.5" or "12,5" fails.
                                            var t = Convert.ToInt32(BillHeight);
                                        }
                                        catch
                                        {
                                            result = "Поле должно быть целым числом";
                                        }
                                    }
                                }
                                break;

                            case "BillLength":
                                if (CargoType.HaveWeight)
                                {
                                    if (String.IsNullOrEmpty(BillLength))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                    else
                                    {
                                        try
                                        {
                                            var t = Convert.ToInt32(BillLength);
                                        }
                                        catch
                                        {
                                            result = "Поле должно быть целым числом";
                                        }
                                    }
                                }
                                break;

                            case "BillWidth":
                                if (CargoType.HaveWeight)
                                {
                                    if (String.IsNullOrEmpty(BillWidth))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                    else
                                    {
                                        try
                                        {
                                            var t = Convert.ToInt32(BillWidth);
                                        }
                                        catch
                                        {
                                            result = "Поле должно быть целым числом";
                                        }
                                    }
                                }
                                break;

                            case "BillWeight":
                                if (CargoType.HaveWeight)
                                {
                                    if (String.IsNullOrEmpty(BillWeight))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Parsed the same way as BillWeight_Value, so "3,75"
                                            // and "3.75" both pass.
                                            var t = Convert.ToDouble(BillWeight.Replace(",", "."), CultureInfo.InvariantCulture);
                                        }
                                        catch
                                        {
                                            result = "Поле должно быть целым числом";
                                        }
                                    }
                                }
                                break;

                            case "BillDeclaredValue":
                                if (String.IsNullOrEmpty(BillDeclaredValue))
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                else
                                {
                                    try
                                    {
                                        // Declared value must be a whole number here, but
                                        // BillDeclaredValue_Value parses it as a double after the
                                        // comma-to-point swap.
                                        var t = Convert.ToInt32(BillDeclaredValue);
                                    }
                                    catch
                                    {
                                        result = "Поле должно быть целым числом";
                                    }
                                }
                                break;

                            case "BillNumberOfSeats":
                                if (String.IsNullOrEmpty(BillNumberOfSeats))
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                else
                                {
                                    try
                                    {
                                        // Only the format is checked, so "0" and negative whole
                                        // numbers such as "-2" pass.
                                        var t = Convert.ToInt32(BillNumberOfSeats);
                                    }
                                    catch
                                    {
                                        result = "Поле должно быть целым числом";
                                    }
                                }
                                break;
                            case "BillAddress":
                                // Address, contact name and receiver are checked only for being
                                // non-empty; whitespace-only text passes.
                                if (String.IsNullOrEmpty(BillAddress))
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                            case "BillEMail":
                                // The email is optional and only the presence of '@' is checked,
                                // so "a@" passes and "ab" fails.
                                if (!String.IsNullOrEmpty(BillEMail))
                                { 
                                    if (!BillEMail.Contains('@'))
                                    {
                                        result = "Не верный EMail";
                                    }
                                }
                                break;
                            case "BillLFP":
                                if (String.IsNullOrEmpty(BillLFP))
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                            case "BillReceiver":
                                if (String.IsNullOrEmpty(BillReceiver))
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                            case "ContragentProject":
                                // ID -1 means "not chosen" for project, cargo type and pay type
                                // alike; the ID 0 project set in the constructor passes.
                                if (ContragentProject.ID == -1)
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                            case "CargoType":
                                if (CargoType.ID == -1)
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                            case "PayType":
                                if (PayType.ID == -1)
                                {
                                    result = "Поле обязательно для заполнения";
                                }
                                break;
                        }
                    }
                    catch
                    {
                    }
                    // A null result means the field is valid.
                    return result;
                }
                return null;
            }
        }
        #endregion
    }
}
