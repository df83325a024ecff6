/*
 * Backs the bill-entry form with bindable values and per-field validation through IDataErrorInfo.
 * Some properties read straight from controls on the AddBill form: the service combo box, the
 * extra-service list, the cash radio button and the place selector. The string properties hold raw
 * user text, and the matching *_Value properties convert that text to numbers when read. WPF
 * binding calls the indexer with a property name to get an error message, and the indexer returns
 * null for every name until UseImmidiateValidation is set to true. IsError runs the same indexer
 * over all public properties, so it also reports no errors while that flag is false.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    /// Содержит поля и методы для корректного ввода экспедиторских расписок в Add_bill
    /// </summary>
    public class AddBillFields : IDataErrorInfo
    {
        /// <summary>
        /// Основная форма, к которой привязывается класс
        /// </summary>
        protected AddBill Form;
        /// <summary>
        /// true - если вызывается немедленная валидация полей 
        /// </summary>
        public bool UseImmidiateValidation = false;

        #region Свойства

        /// <summary>
        /// Ссылка на текущий объект заявки
        /// </summary>
        public Request Request => Form.CurrentRequest;

        /// <summary>
        /// Вид перевозимого груза
        /// </summary>
        public Service BillService => (Service)Form.comboBoxBillService.SelectedItem;

        /// <summary>
        /// Список выбраных доп. услуг (артикул)
        /// </summary>
        public List<ExServiceArticul> BillExServices
        {
            get
            {
                // A new list is built on every read, so adding to or removing from the returned
                // list does not change what is selected in the control; order follows
                // SelectedItems.
                List<ExServiceArticul> exServices = new List<ExServiceArticul>();
                // Each selected item is cast to ExServiceBinding by the foreach, so an item of any
                // other type would throw InvalidCastException here.
                foreach (ExServiceBinding exServiceBinding in Form.checkComboBoxBillExServices.SelectedItems)
                {
                    exServices.Add(exServiceBinding.ExServiceArticul);
                }
                return exServices;
            }
        }

        /// <summary>
        /// true - если оплата наличными
        /// </summary>
        public bool BillIsCache
        {
            get
            {
                // IsChecked is a nullable bool, so comparing with true makes both the unchecked
                // and the indeterminate state give false.
                if (Form.radioButtonBillIsCacheTrue.IsChecked == true)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Вид оплаты
        /// </summary>
        public PayType PayType { get; set; }

        /// <summary>
        /// Вид груза
        /// </summary>
        public CargoType CargoType { get; set; }

        /// <summary>
        /// Проект контрагента
        /// </summary>
        public ContragentProjects ContragentProject { get; set; }

        /// <summary>
        /// Название выбранного проекта контрагента
        /// </summary>
        public string ContragentProjectName
        {
            get
            {
                // ID 0 marks the placeholder project set in the constructor, so no name is shown
                // for it; any other ID yields its Name. A null ContragentProject would throw here.
                if (this.ContragentProject.ID == 0)
                    return string.Empty;
                else
                    return this.ContragentProject.Name;
            }
        }

        /// <summary>
        /// Особые заметки(на обороте)
        /// </summary>
        public string BillSpecialInstructions { get; set; }

        /// <summary>
        /// Получатель
        /// </summary>
        public string BillReceiver { get; set; }

        /// <summary>
        /// ЛПФ - Личность передавшего груз
        /// </summary>
        public string BillLFP { get; set; }

        /// <summary>
        /// E-mail получателя
        /// </summary>
        public string BillEMail { get; set; }

        /// <summary>
        /// Телефон получателя
        /// </summary>
        public string BillPhone { get; set; }

        /// <summary>
        /// Адрес получателя
        /// </summary>
        public string BillAddress { get; set; }

        /// <summary>
        /// Количество мест
        /// </summary>
        public string BillNumberOfSeats { get; set; }

        /// <summary>
        /// Получение суммы наложки
        /// </summary>
        public string BillCODSumm { get; set; }

        /// <summary>
        /// Получение суммы наложки от строки к double (если есть)
        /// </summary>
        public double? BillCODSumm_Value
        {
            get
            {
                try
                {
                    // Single acts as a guard: it throws when cash-on-delivery is not among the
                    // selected extra services, or appears more than once, and the catch below
                    // turns that into null. The returned value itself is not used.
                    ExServiceArticul exService = BillExServices.Single(p => p == ExServiceArticul.COD);
                    // The comma is swapped for a dot before invariant parsing, so "1500,5" and
                    // "1500.5" both give 1500.5.
                    if (!string.IsNullOrEmpty(BillCODSumm))
                        return Convert.ToDouble(BillCODSumm.Replace(",", "."), CultureInfo.InvariantCulture);
                    else
                        return null;
                }
                catch
                {
                    // Also reached when the text is not a number, so an unparsable sum reads as
                    // null just like a missing one.
                    return null;
                }
            }
        }

        /// <summary>
        ///  Получение кол-во мест от строки к целочисленному
        /// </summary>
        public int BillNumberOfSeats_Value
        {
            get
            {
                // Convert.ToInt32 returns 0 for a null string and throws FormatException for text
                // such as "2.5" or "abc", so this getter gives a usable number only after the
                // BillNumberOfSeats check passes.
                return Convert.ToInt32(BillNumberOfSeats);
            }
        }

        /// <summary>
        /// Объявленая ценность
        /// </summary>
        public string BillDeclaredValue { get; set; }

        /// <summary>
        /// Объявленая ценность (конвертирование строки в число)
        /// </summary>
        public double BillDeclaredValue_Value
        {
            get
            {
                // Unlike the nullable siblings there is no empty check: null text throws
                // NullReferenceException at Replace, and empty text throws FormatException.
                return Convert.ToDouble(this.BillDeclaredValue.Replace(",", "."), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Вес, кг
        /// </summary>
        public string BillWeight { get; set; }

        /// <summary>
        /// Вес, кг
        /// </summary>
        public double? BillWeight_Value
        {
            get
            {
                // Empty or null text gives null rather than zero; otherwise "3,25" becomes "3.25"
                // and parses to 3.25. Width, height and length below follow the same pattern.
                if (!string.IsNullOrEmpty(BillWeight))
                    return Convert.ToDouble(BillWeight.Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;
            }
        }

        /// <summary>
        /// Ширина, см
        /// </summary>
        public string BillWidth { get; set; }

        /// <summary>
        /// Ширина, см
        /// </summary>
        public double? BillWidth_Value {
            get
            {
                // Only emptiness is handled; text that is not a number throws FormatException out
                // of this getter instead of returning null.
                if (!string.IsNullOrEmpty(BillWidth))
                    return Convert.ToDouble(BillWidth.Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;
            }
        }

        /// <summary>
        /// Высота, см
        /// </summary>
        public string BillHeight { get; set; }

        /// <summary>
        /// Высота, см
        /// </summary>
        public double? BillHeight_Value
        {
            get
            {
                if (!string.IsNullOrEmpty(BillHeight))
                    return Convert.ToDouble(BillHeight.Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;
            }
        }

        /// <summary>
        /// Длинна, см
        /// </summary>
        public string BillLength { get; set; }
        /// <summary>
        /// Длинна, см
        /// </summary>
        public double? BillLength_Value
        {
            get
            {
                if (!string.IsNullOrEmpty(BillLength))
                    return Convert.ToDouble(BillLength.Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    return null;
            }
        }
        /// <summary>
        /// Описание груза
        /// </summary>
        public string BillDescription { get; set; }
        /// <summary>
        /// Местоположение
        /// </summary>
        public int BillPlaceToID
        {
            get
            {
                // 0 stands for "nothing selected", which the indexer treats as a missing required
                // place.
                Place p = Form.placeSelectCtrl_Bill.SelectedObj;
                if (p != null)
                    return p.ID;
                else
                    return 0;
            }
        }
        /// <summary>
        /// Область поиска подключения
        /// </summary>
        public RegionsBindingScope BillPlaceToScope
        {
            get
            {
                Place p = Form.placeSelectCtrl_Bill.SelectedObj;
                if(p != null)
                {
                    // This is an exact runtime-type comparison, so only an object whose type is
                    // exactly Country or Region gets those scopes; every other Place type,
                    // subclasses included, maps to City. With nothing selected the result is
                    // Country.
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
        #endregion
        
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="form">Основная форма</param>
        public AddBillFields(AddBill form)
        {
            Form = form;

            // The -1 IDs make these placeholders fail the CargoType and PayType checks in the
            // indexer until real items are assigned.
            this.CargoType = new CargoType(-1, "Выберите вид груза", false, 0, null, true);
            this.PayType = new PayType(-1, "Выберите способ оплаты", "", false, null);
            // ID 0 is the value ContragentProjectName treats as "no project", returning an empty
            // string for it.
            this.ContragentProject = new ContragentProjects(0, 0, "Проекты отсутствуют");
        }

        #region Валидация

        /// <summary>
        /// Проверка всех полей на наличие ошибок
        /// </summary>
        public bool IsError
        {
            get
            {
                bool isError = false;
                // The indexer itself appears in this list under the name "Item"; it and every
                // property without a case in the indexer give null, so only the names handled
                // there can set the flag.
                PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo p in properties)
                {
                    // Only the indexer is evaluated, not each property's getter, so for example
                    // BillDeclaredValue_Value is never invoked by this loop. The loop stops at the
                    // first name that returns text.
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
        /// Свойство со списком ошибок. Не имеет смысла, т.к. нет возможности скопировать строку из attached property.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Валидация полей
        /// </summary>
        /// <param name="columnName">Имя валидируемого поля</param>
        /// <returns>Если есть ошибка - текст ошибка, иначе null</returns>
        public string this[string columnName]
        {
            get
            {
                // While the flag is false every field reports as valid, so no error markers appear
                // and IsError stays false.
                if (!UseImmidiateValidation)
                    return null;

                string error = null;
                try
                {
                    // Cases match the property names passed by WPF binding or by IsError; an
                    // unknown name falls through with error still null.
                    switch (columnName)
                    {
                        case "BillCODSumm":
                            try
                            {
                                // Same guard as in BillCODSumm_Value: if cash-on-delivery is not
                                // selected exactly once, Single throws, the empty catch below
                                // skips the remaining checks, and the sum is not required.
                                ExServiceArticul exService = this.BillExServices.Single(p => p == ExServiceArticul.COD);

                                if (string.IsNullOrEmpty(BillCODSumm))
                                    error = "Поле обязательно для заполнения";
                                else
                                {
                                    try
                                    {
                                        Convert.ToDouble(BillCODSumm.Replace(",", "."), CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                        error = "Поле должно быть числом";
                                    }
                                }

                            }
                            catch { }
                            break;

                        // Relies on BillPlaceToID returning 0 when the place selector has no
                        // selection.
                        case "BillPlaceToID": if (BillPlaceToID == 0) error = "Поле обязательно для заполнения"; break;
                        case "BillHeight":
                            // The height, length, width and weight fields are required only when
                            // the chosen cargo type has HaveWeight set; otherwise they pass
                            // whatever text they hold.
                            if (this.CargoType.HaveWeight)
                            {
                                if (string.IsNullOrEmpty(BillHeight))
                                    error = "Поле обязательно для заполнения";
                                else
                                {
                                    try
                                    {
                                        // Convert.ToInt32 parses with the current culture and
                                        // accepts whole numbers only, so "12" passes while decimal
                                        // text such as "12,5" gets the integer error message, even
                                        // though BillHeight_Value would read it as 12.5.
                                        Convert.ToInt32(BillHeight);
                                    }
                                    catch
                                    {
                                        error = "Поле должно быть целым числом";
                                    }
                                }
                            }
                            break;

                        case "BillLength":
                            if (this.CargoType.HaveWeight)
                            {
                                if (string.IsNullOrEmpty(BillLength))
                                    error = "Поле обязательно для заполнения";
                                else
                                {
                                    try
                                    {
                                        Convert.ToInt32(BillLength);
                                    }
                                    catch
                                    {
                                        error = "Поле должно быть целым числом";
                                    }
                                }
                            }

                            break;
                        case "BillWidth":
                            if (this.CargoType.HaveWeight)
                            {
                                if (string.IsNullOrEmpty(BillWidth))
                                    error = "Поле обязательно для заполнения";
                                else
                                {
                                    try
                                    {
                                        Convert.ToInt32(BillWidth);
                                    }
                                    catch
                                    {
                                        error = "Поле должно быть целым числом";
                                    }
                                }
                            }

                            break;
                        case "BillWeight":
                            if (this.CargoType.HaveWeight)
                            {
                                if (string.IsNullOrEmpty(BillWeight))
                                    error = "Поле обязательно для заполнения";
                                else
                                {
                                    try
                                    {
                                        // Weight must be whole-number text here as well, so "0,5"
                                        // is rejected by this check.
                                        Convert.ToInt32(BillWeight);
                                    }
                                    catch
                                    {
                                        error = "Поле должно быть целым числом";
                                    }
                                }
                            }

                            break;
                        // The declared value is required for every cargo type, not only weighed
                        // ones, and must be whole-number text.
                        case "BillDeclaredValue":
                            if (string.IsNullOrEmpty(BillDeclaredValue))
                                error = "Поле обязательно для заполнения";
                            else
                            {
                                try
                                {
                                    Convert.ToInt32(BillDeclaredValue);
                                }
                                catch
                                {
                                    error = "Поле должно быть целым числом";
                                }
                            }
                            break;
                        case "BillNumberOfSeats":
                            // Seats are always required; a check that passes guarantees that
                            // BillNumberOfSeats_Value will not throw.
                            if (string.IsNullOrEmpty(BillNumberOfSeats))
                                error = "Поле обязательно для заполнения";
                            else
                            {
                                try
                                {
                                    Convert.ToInt32(BillNumberOfSeats);
                                }
                                catch
                                {
                                    error = "Поле должно быть целым числом";
                                }
                            }

                            break;
                        case "BillAddress":
                            if (string.IsNullOrEmpty(BillAddress))
                                error = "Поле обязательно для заполнения";
                            break;
                        case "BillEMail":
                            // An empty e-mail is allowed. A non-empty value only needs to contain
                            // '@', so "a@" passes and "mail.example" fails.
                            if (!string.IsNullOrEmpty(BillEMail))
                            {
                                if (!BillEMail.Contains('@'))
                                    error = "Не верный EMail";
                            }
                            break;

                        case "BillLFP": if (string.IsNullOrEmpty(BillLFP)) error = "Поле обязательно для заполнения"; break;
                        case "BillReceiver": if (string.IsNullOrEmpty(BillReceiver)) error = "Поле обязательно для заполнения"; break;

                        // Only ID -1 counts as unset for these three selections; any other ID
                        // passes.
                        case "ContragentProject": if (this.ContragentProject.ID == -1) error = "Поле обязательно для заполнения"; break;
                        case "CargoType": if (this.CargoType.ID == -1) error = "Поле обязательно для заполнения"; break;
                        case "PayType": if (this.PayType.ID == -1) error = "Поле обязательно для заполнения"; break;
                    }

                }
                catch
                {
                }
                // Any exception thrown inside the switch, such as one from a null CargoType, lands
                // in the empty catch above, and the method returns whatever error was set before
                // the throw, often null.
                return error;

            }
        }
        #endregion
    }
}
