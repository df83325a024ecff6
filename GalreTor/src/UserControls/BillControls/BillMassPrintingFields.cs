/*
 * Holds a date range, a copy count as text and the contragent chosen in the owning form's client
 * selector, and checks them through IDataErrorInfo. The indexer returns a message for each
 * property name, but only once UseImmidiateValidation is set, so fields show no errors before
 * that. IsError asks the indexer about every public instance property found by reflection, so it
 * also reports false while the flag is off.
 */
using DaltaNia;
using DaltaNia.Data;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace GalreTor.UserControls.BillControls
{
    public class BillMassPrintingFields : IDataErrorInfo
    {
        /*----------------------------------------------------------------------------------------*/
        protected BillMassPrinting Form;

        public BillMassPrintingFields(BillMassPrinting form)
        {
            Form = form;

            // Starts at "1" so Copies_Value parses before the user edits the field.
            Copies = "1";
        }

        /*----------------------------------------------------------------------------------------*/
        public bool UseImmidiateValidation;

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        public Contragent Contragent
        {
            get
            {
                // Read from the form's control on each access rather than stored, so validation
                // sees the current selection.
                return Form.clientSelectCtrl.SelectedObj; 
            }
        }

        public string Copies { get; set; }

        public int Copies_Value
        {
            get
            {
                // Throws FormatException on non-numeric text, so check the indexer first.
                return Convert.ToInt32(Copies);
            }
        }
        /*----------------------------------------------------------------------------------------*/
        public bool IsError
        {
            get
            {
                // Properties with no rule, such as Copies_Value or Error, fall through the switch
                // and count as valid.
                var flag = false;
                // перебираем все свойства
                foreach (var p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                // если есть хоть одна ошибка, то обрываем цикл и выходим
                    if (this[p.Name] != null)
                    {
                        flag = true;
                        break;
                    }

                return flag;
            }
        }

        public string Error
        {
            get
            {
                // Always null, so only per-property errors are reported.
                return null;
            }
        }

        public string this[string columnName]
        {
            get
            {
                if (!UseImmidiateValidation)
                    return null;

                var result = (string)null;

                // Any exception while checking a rule is swallowed and the result so far is
                // returned.
                try
                {
                    switch (columnName)
                    {
                        case "DateFrom":
                            if (DateFrom == null) result = "Поле обязательно для заполнения";
                            break;
                        case "DateTo":
                            // Order is checked only under DateTo: From 5th and To 4th fails, equal
                            // dates pass.
                            if (DateTo == null) result = "Поле обязательно для заполнения";
                            else if (DateFrom != null && DateFrom > DateTo)
                                result = "Дата конца периода должна быть больше или равна дате начала периода";
                            break;
                        case "Contragent":
                            if (Contragent == null) result = "Поле обязательно для заполнения";
                            break;
                        case "Copies":
                            // Only parsing is checked, so "0" or "-3" pass while "abc" fails.
                            if (!String.IsNullOrEmpty(Copies))
                                try
                                {
                                    Convert.ToInt32(Copies);
                                }
                                catch
                                {
                                    result = "Поле должно быть числом";
                                }
                            else result = "Поле обязательно для заполнения";
                            break;
                    }
                }
                catch
                {
                }

                return result;
            }
        }
    }
}
