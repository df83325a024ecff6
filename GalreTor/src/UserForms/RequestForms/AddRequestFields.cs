/*
 * Collects the input of a request-creation form and validates it. Some properties read the form's
 * selection controls live, others are strings or nullable values set through data binding, and the
 * `_Value` wrappers turn those strings into numbers or dates. The `IDataErrorInfo` indexer checks
 * one property by name and returns a message or null, but only after `UseImmidiateValidation` is
 * set to true. `IsError` sends every public instance property name through that indexer. The
 * constructor must receive the form before any form-backed property is read, and it seeds
 * placeholder objects whose sentinel IDs the validator treats as "not chosen".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xceed.Wpf.Toolkit;
using DaltaNia.Data;
using DaltaNia.Model;
using DaltaNia.Manager;

namespace GalreTor.UserForms.RequestForms
{
    /// <summary>
    /// Обертка для свойств формы создания заявки, инкапсулирует свойства и предоставляет возможность их проверки
    /// Свойства проверяются, если включен флаг UseImmidiateValidation
    /// </summary>
    public class AddRequestFields : System.ComponentModel.IDataErrorInfo
    {

        //Сылка на класс создания заявки
        protected AddRequest Form;

        /// <summary>
        /// Флаг задает валидацию свойств при вводе данных в контрол
        /// </summary>
        public Boolean UseImmidiateValidation = false;

        #region Специальные свойства

        /// <summary>
        /// Способ доставки, ставится в соответствии с радиобуттоном
        /// </summary>
        public DaltaNia.Data.Service BillService
        {
            // Direct cast of the combo box selection, so an item of a type other than `Service`
            // throws `InvalidCastException` instead of yielding null.
            get { return (DaltaNia.Data.Service)Form.comboBoxBillService.SelectedItem; }
        }

        /// <summary>
        /// Список всех добавленых услуг перемещения товара
        /// </summary>
        public List<DaltaNia.Data.ExServiceArticul> BillExServices
        {
            get
            {
                // A new list is built on every read, so callers get a fresh copy in
                // `SelectedItems` order and `BillCODSumm_Value` and the validator rebuild it each
                // time they look for COD.
                List<DaltaNia.Data.ExServiceArticul> b = new List<DaltaNia.Data.ExServiceArticul>();
                // The typed foreach casts each selected item to `ExServiceBinding`, and any other
                // item type throws.
                foreach (DaltaNia.Data.ExServiceBinding b_iter in Form.checkComboBoxBillExServices.SelectedItems)
                {
                    b.Add(b_iter.ExServiceArticul);
                }
                return b;
            }
        }


        /// <summary>
        /// Является ли новый запрос высокоприоритетным (привязка к раддиобуттонам вида приоритетности)
        /// </summary>
        public bool RequestIsHighPriority
        {
            get
            {
                // `IsChecked` is a nullable bool, so only an explicit true on the normal-priority
                // button gives false. A false or null (indeterminate) state reports high priority.
                if (Form.radioButtonRequestIsNormalPriority.IsChecked == true)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Является ли груз зачетом (привязка к радиобуттонам вида кэша)
        /// </summary>
        public bool BillIsCache
        {
            get
            {
                // Only an explicit true on the "cash true" button counts. A null or false
                // `IsChecked` gives false.
                if (Form.radioButtonBillIsCacheTrue.IsChecked == true)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// ID Агента, который вносит заявку (привязывается к выбранному в КонтрагентСелектКонтрол агенту)
        /// </summary>
        public int? RequestAgentID
        {
            get
            {
                // Null means no agent is selected, and the indexer's `RequestAgentID` case reports
                // it as a required field.
                Contragent c = Form.contragentSelectCtrl_Request.SelectedObj;
                if (c != null)
                    return c.ID;
                else
                    return null;
            }
        }

        /// <summary>
        /// ID клиента, которому создаётся заявка (привязка к выбранному в контрол КонтрагентСелектКнотрол подходящего контрагента)
        /// </summary>
        public int? RequestClientID
        {
            get
            {
                // Null means no client is selected. The validator allows this only while the
                // client control's private-person checkbox is checked.
                Contragent c = Form.clientSelectCtrl_Request.SelectedObj;
                if (c != null)
                    return c.ID;
                else
                    return null; 
            }
        }

        /// <summary>
        /// Айди местоположения отправителя
        /// </summary>
        public int RequestPlaceFromID
        {
            get 
            {
                // Returns 0 when nothing is selected, and the `RequestPlaceFromID` check treats 0
                // as missing.
                if (Form.placeSelectCtrl_Request.SelectedObj != null)
                    return Form.placeSelectCtrl_Request.SelectedObj.ID;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Область поиска, привязанная к местоположению отправителя
        /// </summary>
        public RegionsBindingScope RequestPlaceFromScope
        {
            get 
            {
                Place p = Form.placeSelectCtrl_Request.SelectedObj;
                if(p != null)
                {
                    // Compares exact runtime types, not `is`, so any `Place` that is neither
                    // exactly `Country` nor exactly `Region` maps to `City`. With no selection the
                    // scope is `Country`, the same as choosing a country.
                    if(p.GetType() == typeof(Country))
                        return RegionsBindingScope.Country;
                    else if(p.GetType() == typeof(Region))
                        return RegionsBindingScope.Region;
                    else
                        return RegionsBindingScope.City;
                }
                else
                    return RegionsBindingScope.Country;
            }
        }



        #endregion

        #region Свойства, привязанные к данным в формах

        /// <summary>
        /// Телефон
        /// </summary>
        public string RequestPhone { get; set; }

        /// <summary>
        /// Отправитель
        /// </summary>
        public string RequestSender { get; set; }

        /// <summary>
        /// ФИО (Agent)
        /// </summary>
        public string RequestLFP { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        public string RequestEMail { get; set; }

        /// <summary>
        /// Адрес отправителя
        /// </summary>
        public string RequestAddress { get; set; }

        /// <summary>
        /// Фактический вес груза
        /// </summary>
        public string RequestWeight { get; set; }

        /// <summary>
        /// Фактический вес груза (значение)
        /// </summary>
        public double RequestWeight_Value { get { return Convert.ToDouble(RequestWeight.Replace(",", "."), CultureInfo.InvariantCulture); } }

        /// <summary>
        /// Описание груза
        /// </summary>
        public string RequestDescription { get; set; }

        /// <summary>
        /// Является ли запрос разделительным
        /// </summary>
        public bool RequestIsDistribution { get; set; }

        /// <summary>
        /// Вид оплаты, привязанный к SelectedObj контрола
        /// </summary>
        public PayType PayType { get; set; }

        /// <summary>
        /// Вид груза, привязанный к SelectedObj контрола
        /// </summary>
        public CargoType CargoType { get; set; }

        /// <summary>
        /// Проект, привязанный к SelectedObj контрола
        /// </summary>
        public ContragentProjects ContragentProject { get; set; }

        /// <summary>
        /// Название проекта (SelectedObj.ProjectName)
        /// </summary>
        public string ContragentProjectName 
        {
            get 
            {
                // ID 0 is the placeholder project created in the constructor, so the placeholder's
                // text is replaced by an empty name.
                if (ContragentProject.ID == 0)
                    return string.Empty;
                else
                    return ContragentProject.Name; 
            }
        }

        /// <summary>
        /// Дата забора груза
        /// </summary>
        public DateTime? LoadingDate { get; set; }

        /// <summary>
        /// Дата забора груза (обертка)
        /// </summary>
        public DateTime LoadingDate_Value
        {
            get
            {
                // When the cargo is collected from the sender, the current time is used.
                // Otherwise, including when the flag is null, `LoadingDate.Value` is returned,
                // which throws `InvalidOperationException` if no date was entered.
                if (IsCargoTakeFromTheSender == true)
                {
                    return DateTime.Now;
                }
                else
                    return LoadingDate.Value;
            }
        }

        /// <summary>
        /// Будет ли груз забираться с адреса отправителя
        /// </summary>
        public bool? IsCargoTakeFromTheSender { get; set; }

        /// <summary>
        /// Id компании, в которой будет создоватся заявка (filled by RequestClientID)
        /// </summary>
        public int RequestCompanyID
        {
            get
            {
                // Each read queries again. With a client selected, the client's own `CompanyID` is
                // loaded by ID. Otherwise the company marked `IsDefault` in the full company list
                // is used.
                if (RequestClientID != null)
                    return ContragentModel.GetById(RequestClientID.Value, true).CompanyID;
                else
                    return CompanyManager.GetAll(true).Find(p => p.IsDefault).ID;
            }
        }

        /// <summary>
        /// Грузополучатель
        /// </summary>
        public string BillReceiver { get; set; }

        /// <summary>
        /// ФИО (Client)
        /// </summary>
        public string BillLFP { get; set; }

        /// <summary>
        /// EMail
        /// </summary>
        public string BillEMail { get; set; }

        /// <summary>
        /// Телефон
        /// </summary>
        public string BillPhone { get; set; }

        /// <summary>
        /// Адрес грузополучателя
        /// </summary>
        public string BillAddress { get; set; }

        /// <summary>
        /// Количество мест
        /// </summary>
        public string BillNumberOfSeats { get; set; }

        /// <summary>
        /// Сумма наложенного платежа
        /// </summary>
        public string BillCODSumm { get; set; }

        /// <summary>
        /// Сумма наложенного платежа (Значение)
        /// </summary>
        public double? BillCODSumm_Value
        {
            get
            {
                // Any exception in this block turns into null, including a failed lookup or a
                // parse error.
                try
                {
                    // `Single` throws when COD is not among the selected services or appears more
                    // than once, so a sum is returned only when COD is selected exactly once. For
                    // example, with COD selected, "250,75" becomes "250.75" and parses to 250.75.
                    BillExServices.Single(p => p == ExServiceArticul.COD);
                    if (!string.IsNullOrEmpty(BillCODSumm))
                        return Convert.ToDouble(BillCODSumm.Replace(",", "."), CultureInfo.InvariantCulture);
                    else
                        return null;
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Количество мест (Значение)
        /// </summary>
        public int BillNumberOfSeats_Value { get { return Convert.ToInt32(BillNumberOfSeats); } }

        /// <summary>
        /// Объявленная ценность
        /// </summary>
        public string BillDeclaredValue { get; set; }

        /// <summary>
        /// Объявленная ценность (Значение)
        /// </summary>
        public double BillDeclaredValue_Value { get { return Convert.ToDouble(BillDeclaredValue.Replace(",", "."), CultureInfo.InvariantCulture); } }

        //Вес в кг
        /// <summary>
        /// Вес
        /// </summary>
        public string BillWeight { get; set; }

        /// <summary>
        /// Вес
        /// </summary>
        public double? BillWeight_Value
        {
            get 
            {
                // Null or empty text gives null. Otherwise a comma is swapped for a dot and parsed
                // with the invariant culture, so "3,2" gives 3.2, while non-numeric text throws
                // `FormatException`, which is not caught here.
                if (!string.IsNullOrEmpty(BillWeight))
                    return Convert.ToDouble(BillWeight.Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;  
            }
        }

        /// <summary>
        /// Ширина
        /// </summary>
        public string BillWidth { get; set; }

        /// <summary>
        /// Ширина
        /// </summary>
        public double? BillWidth_Value
        {
            get
            {
                // Same parsing as `BillWeight_Value`: empty gives null, and "40,5" gives 40.5.
                if (!string.IsNullOrEmpty(BillWidth))
                    return Convert.ToDouble(BillWidth.Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;
            }
        }

        /// <summary>
        /// Высота
        /// </summary>
        public string BillHeight { get; set; }

        /// <summary>
        /// Высота
        /// </summary>
        public double? BillHeight_Value
        {
            get
            {
                // Same parsing as `BillWeight_Value`: empty gives null, and a comma decimal is
                // accepted.
                if (!string.IsNullOrEmpty(BillHeight))
                    return Convert.ToDouble(BillHeight.Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;
            }
        }

        /// <summary>
        /// Длина
        /// </summary>
        public string BillLength { get; set; }

        /// <summary>
        /// Длина
        /// </summary>
        public double? BillLength_Value
        {
            get
            {
                // Same parsing as `BillWeight_Value`: empty gives null, and a comma decimal is
                // accepted.
                if (!string.IsNullOrEmpty(BillLength))
                    return Convert.ToDouble(BillLength.Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;
            }
        }

        /// <summary>
        /// Описание
        /// </summary>
        public string BillDescription { get; set; }

        /// <summary>
        /// Город или страна грузополучателя
        /// </summary>
        public int BillPlaceToID 
        {
            get
            {
                // Returns 0 when no recipient place is selected. The validator requires a non-zero
                // value unless the request is a distribution.
                if (Form.placeSelectCtrl_Bill.SelectedObj != null)
                    return Form.placeSelectCtrl_Bill.SelectedObj.ID;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Область поиска, привязанная к местоположению получателя
        /// </summary>
        public RegionsBindingScope BillPlaceToScope
        {
            get
            {
                // Same mapping as `RequestPlaceFromScope`: exact `Country` or `Region` types keep
                // their scope, any other place is `City`, and no selection is `Country`.
                Place p = Form.placeSelectCtrl_Bill.SelectedObj;
                if (p != null)
                {
                    // An exact type check, so a subclass of `Country` or `Region` falls through to
                    // `City`.
                    if (p.GetType() == typeof(Country))
                        return RegionsBindingScope.Country;
                    else if (p.GetType() == typeof(Region))
                        return RegionsBindingScope.Region;
                    else
                        return RegionsBindingScope.City;
                }
                else
                    return RegionsBindingScope.Country;
            }
        }

        /// <summary>
        /// Специальные условия
        /// </summary>
        public string BillSpecialInstructions { get; set; }

        #endregion


        /// <summary>
        /// Конструктор контроллера
        /// </summary>
        public AddRequestFields(AddRequest form)
        {
            // Stored first because every selection-backed property and several validation checks
            // dereference `Form`.
            Form = form;

            //Несовместимые с NULL значения
            CargoType = new CargoType(-1, "Выберите вид груза", false, 0, null, true);
            // ID -1 is the "not chosen" sentinel that the `PayType` check in the indexer looks
            // for. The `CargoType` placeholder above uses the same -1.
            PayType = new PayType(-1, "Выберите способ оплаты", "", false, null);
            // The default project has ID 0. `ContragentProjectName` turns that into an empty name,
            // and the `ContragentProject` check, which looks for -1, lets it pass.
            ContragentProject = new ContragentProjects(0, 0, "Проекты отсутствуют");
            // Starting at false means a loading date is required by validation, and
            // `LoadingDate_Value` reads `LoadingDate` until the user switches to collection from
            // the sender.
            IsCargoTakeFromTheSender = false;
        }

        /// <summary>
        /// Возвращает TRUE если есть ошибка
        /// </summary>
        public bool IsError
        {
            get
            {
                // Starts as false, so with `UseImmidiateValidation` off every indexer call returns
                // null and `IsError` is false.
                bool ret = false;

                //Перебираем все свойства
                foreach (System.Reflection.PropertyInfo p in this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                    if (this[p.Name] != null)
                    {
                        // Stops at the first property with a message, so the result says only that
                        // some error exists, not which one.
                        ret = true;
                        break;
                    }

                return ret;
            }
        }

        /// <summary>
        /// Object-level error is always null. All messages come per property from the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Валидация данных модели доставки
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                // Lets the form be shown and filled without error markers until the caller enables
                // validation.
                if (UseImmidiateValidation == false)
                    return null;

                // Null means valid. A check sets this only when its rule fails.
                string error = null;
                // Any exception inside a check, for example a null control or a null `CargoType`,
                // is swallowed below. If it happens before `error` is set, the property is
                // reported as valid.
                try
                {
                    switch (columnName)
                    {
                        case "RequestAgentID":
                            if (RequestAgentID == null)
                                error = "Поле обязательно для заполнения";
                            break;
                        case "RequestClientID":
                            // `IsChecked == false` means an indeterminate (null) checkbox also
                            // waives the client requirement.
                            if (RequestClientID == null && Form.clientSelectCtrl_Request.IsPrivatePerson.IsChecked == false)
                                error = "Поле обязательно для заполнения";
                            break;
                        case "BillCODSumm":
                            // COD sum rules apply only to non-distribution requests.
                            if (RequestIsDistribution == false)
                            {
                                // `Single` throws when COD is not selected exactly once, and the
                                // catch leaves the switch with no error, so the sum is checked
                                // only when COD is chosen.
                                try { BillExServices.Single(p => p == ExServiceArticul.COD); }
                                catch { break; }
                                // With COD chosen, the sum is required and must parse as a double
                                // after a comma-to-dot swap. For example, "99,9" passes and "abc"
                                // fails.
                                if (string.IsNullOrEmpty(BillCODSumm))
                                    error = "Поле обязательно для заполнения";
                                else
                                    try { Convert.ToDouble(BillCODSumm.Replace(",", "."), CultureInfo.InvariantCulture); }
                                    catch { error = "Поле должно быть числом"; }
                            }
                            break;
                        case "BillPlaceToID":
                            if (RequestIsDistribution == false && BillPlaceToID == 0)
                                error = "Поле обязательно для заполнения";
                            break;
                        case "RequestPlaceFromID":
                            if (RequestPlaceFromID == 0)
                                error = "Поле обязательно для заполнения";
                            break;
                        case "BillHeight":
                            // Dimensions and weight are checked only for non-distribution requests
                            // whose cargo type has `HaveWeight` set. They must parse with
                            // `Convert.ToInt32`, so "12" passes and "12.5" fails.
                            if (RequestIsDistribution == false && CargoType.HaveWeight == true)
                                if (string.IsNullOrEmpty(BillHeight))
                                    error = "Поле обязательно для заполнения";
                                else
                                    try { Convert.ToInt32(BillHeight); }
                                    catch { error = "Поле должно быть целым числом"; }
                            break;
                        case "BillLength":
                            // Same rule as `BillHeight`: required and an integer when the cargo
                            // type has weight and the request is not a distribution.
                            if (RequestIsDistribution == false && CargoType.HaveWeight == true)
                                if (string.IsNullOrEmpty(BillLength))
                                    error = "Поле обязательно для заполнения";
                                else
                                    try { Convert.ToInt32(BillLength); }
                                    catch { error = "Поле должно быть целым числом"; }
                            break;
                        case "BillWidth":
                            // Same rule as `BillHeight`: required and an integer when the cargo
                            // type has weight and the request is not a distribution.
                            if (RequestIsDistribution == false && CargoType.HaveWeight == true)
                                if (string.IsNullOrEmpty(BillWidth))
                                    error = "Поле обязательно для заполнения";
                                else
                                    try { Convert.ToInt32(BillWidth); }
                                    catch { error = "Поле должно быть целым числом"; }
                            break;
                        case "BillWeight":
                            // Same integer rule as the dimensions. This check is separate from
                            // `BillWeight_Value`, which parses decimals.
                            if (RequestIsDistribution == false && CargoType.HaveWeight == true)
                                if (string.IsNullOrEmpty(BillWeight))
                                    error = "Поле обязательно для заполнения";
                                else
                                    try { Convert.ToInt32(BillWeight); }
                                    catch { error = "Поле должно быть целым числом"; }
                            break;
                        case "BillDeclaredValue":
                            // The else branch runs when the request is a distribution or the text
                            // is non-empty, so the integer check still applies to distributions.
                            // `Convert.ToInt32` turns null into 0 and passes it, while an empty
                            // string fails as "not an integer".
                            if (RequestIsDistribution == false && string.IsNullOrEmpty(BillDeclaredValue))
                                error = "Поле обязательно для заполнения";
                            else
                                try { Convert.ToInt32(BillDeclaredValue); }
                                catch { error = "Поле должно быть целым числом"; }
                            break;
                        case "BillNumberOfSeats":
                            // Same branch structure as `BillDeclaredValue`: required for
                            // non-distribution requests, and the integer check runs whenever the
                            // else branch is reached.
                            if (RequestIsDistribution == false && string.IsNullOrEmpty(BillNumberOfSeats))
                                error = "Поле обязательно для заполнения";
                            else
                                try { Convert.ToInt32(BillNumberOfSeats); }
                                catch { error = "Поле должно быть целым числом"; }
                            break;
                        case "BillAddress":
                            // The recipient address is required only when the request is not a
                            // distribution.
                            if (RequestIsDistribution == false && string.IsNullOrEmpty(BillAddress))
                                error = "Поле обязательно для заполнения";
                            break;
                        case "BillEMail":
                            // The email is optional. When present on a non-distribution request,
                            // the only rule is that it contains '@', so "a@" passes.
                            if (RequestIsDistribution == false)
                                if (string.IsNullOrEmpty(BillEMail) == false)
                                    if (BillEMail.Contains('@') == false)
                                        error = "Не верный EMail";
                            break;
                        case "BillLFP":
                            // The recipient's name is required only for non-distribution requests.
                            if (RequestIsDistribution == false && string.IsNullOrEmpty(BillLFP))
                                error = "Поле обязательно для заполнения";
                            break;
                        case "BillReceiver":
                            // The consignee is required only for non-distribution requests.
                            if (RequestIsDistribution == false && string.IsNullOrEmpty(BillReceiver))
                                error = "Поле обязательно для заполнения";
                            break;
                        case "RequestAddress":
                            // The sender address is required in every case, distribution or not.
                            if (string.IsNullOrEmpty(RequestAddress))
                                error = "Поле обязательно для заполнения";
                            break;
                        case "RequestWeight":
                            // Only presence is checked here. `RequestWeight_Value` parses the text
                            // later and throws on bad input.
                            if (string.IsNullOrEmpty(RequestWeight))
                                error = "Поле обязательно для заполнения";
                            break;
                        case "LoadingDate":
                            // A date is needed only when the flag is exactly false. A null flag
                            // skips the check.
                            if (IsCargoTakeFromTheSender == false)
                            {
                                if (LoadingDate == null)
                                    error = "Поле обязательно для заполнения";
                                else
                                {
                                    // Compared with `DateTime.Now`, including the time of day, so
                                    // today's date at 00:00 is already in the past and gets the
                                    // error.
                                    if (LoadingDate.Value < DateTime.Now)
                                    {
                                        error = "Дата забора груза не должна быть меньше текущей даты";
                                        // This `break` ends the switch early and has the same
                                        // effect as the final one.
                                        break;
                                    }
                                }
                            }
                            break;
                        case "ContragentProject":
                            // Fails only for ID -1. The constructor's default project has ID 0 and
                            // passes.
                            if (RequestIsDistribution == false && ContragentProject.ID == -1)
                                error = "Поле обязательно для заполнения";
                            break;
                        case "CargoType":
                            // -1 is the constructor's "choose cargo type" placeholder, so an
                            // unchanged selection fails for non-distribution requests.
                            if (RequestIsDistribution == false && CargoType.ID == -1)
                                error = "Поле обязательно для заполнения";
                            break;
                        case "PayType":
                            // -1 is the constructor's "choose payment type" placeholder, so an
                            // unchanged selection fails for non-distribution requests.
                            if (RequestIsDistribution == false && PayType.ID == -1)
                                error = "Поле обязательно для заполнения";
                            break;
                        // The sender phone has no rule and is always valid.
                        case "RequestPhone":
                            break;
                        case "RequestSender":
                            // The sender is required in every case.
                            if (string.IsNullOrEmpty(RequestSender))
                                error = "Поле обязательно для заполнения";
                            break;
                        case "RequestLFP":
                            // The sender's full name is required in every case.
                            if (string.IsNullOrEmpty(RequestLFP))
                                error = "Поле обязательно для заполнения";
                            break;
                        case "RequestEMail":
                            // Same '@' rule as `BillEMail`, but it applies to distribution
                            // requests as well.
                            if (string.IsNullOrEmpty(RequestEMail) == false)
                                if (RequestEMail.Contains('@') == false)
                                    error = "Не верный EMail";
                            break;
                    }
                }
                catch
                {
                }

                // Null means the property is valid, validation is off, or the name matched no
                // case.
                return error;
            }
        }
    }
}
