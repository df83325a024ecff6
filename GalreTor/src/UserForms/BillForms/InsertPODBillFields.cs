/*
 * Holds the recipient name, delivery date and comment entered on the InsertPODBill form and
 * validates them through IDataErrorInfo. The indexer returns an error text for an empty LFP or a
 * missing DeliveryDate, but only once UseImmidiateValidation is switched on. Until then every
 * lookup is null, and IsError, which asks the indexer about each public property, stays false.
 */
using DaltaNia.Data;
using System;
using System.ComponentModel;
using System.Reflection;

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    /// Класс реализует логику валидации полей для формы вставки ПОДс на накладную
    /// </summary>
    public class InsertPODBillFields:IDataErrorInfo
    {
        protected InsertPODBill Form;
        public Bill Bill;
        /// <summary>
        /// Starts false so the form opens without required-field errors, and it must be set to true
        /// before IsError can ever return true.
        /// </summary>
        public bool UseImmidiateValidation = false;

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
        public InsertPODBillFields(InsertPODBill form, Bill currentBill)
        {
            Form = form;
            Bill = currentBill;
            // DeliveryDate starts at the current time, so the date check passes unless the user
            // clears the value.
            DeliveryDate = DateTime.Now;
        }

        public bool IsError
        {
            get
            {
                bool isError = false;
                // Reflection only lists property names and does not run their getters. Each name
                // goes to the indexer, which has checks only for LFP and DeliveryDate, so names
                // such as Comment, IsError or Error give null and cause no recursion. The loop
                // stops at the first error.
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
        /// No object-level error is reported, and every message comes per property from the
        /// indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // With validation off every field counts as valid, so an empty LFP also yields
                // null here.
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
