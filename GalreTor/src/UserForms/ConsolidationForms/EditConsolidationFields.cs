/*
 * Holds the editable text of a consolidation's fields for a form and validates it through
 * IDataErrorInfo. The constructor copies the consolidation's values into string properties and
 * loads its bills by consolidation ID. The form edits the strings, and the *_Value getters parse
 * them back into numbers. The indexer returns a message for a field name only while
 * UseImmidiateValidation is true. IsError runs that indexer over every public property and then
 * the bill list, so nothing is reported until the flag is switched on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


using DaltaNia.Data;
using System.ComponentModel;
using DaltaNia.Model;

namespace GalreTor.UserForms.ConsolidationForms
{
    public class EditConsolidationFields : IDataErrorInfo
    {
        /// <summary>
        /// Read by the CarrierBillID check to see whether the carrier bill text box is enabled; if
        /// it is null while validation is on, that check throws and the outer catch makes the
        /// result null.
        /// </summary>
        public EditConsolidation Form = null;
        /// <summary>
        /// Gates every check in the indexer: while it is false each field reports no error, so
        /// IsError is false as well.
        /// </summary>
        public bool UseImmidiateValidation = false;
        public Consolidation EditConsolidation = null;
        public List<Bill> BillsInConsolidation = null;

        public EditConsolidationFields(EditConsolidation form, Consolidation editConsolidation)
        {
            this.Form = form;
            this.EditConsolidation = editConsolidation;

            // Loaded once here; the bill-count check in the indexer reads this list and does not
            // reload it.
            this.BillsInConsolidation = BillModel.GetByConsolidationID(editConsolidation.ID);

            // Numbers become text with the current culture, so 12.5 may show as "12,5"; the
            // *_Value getters and the checks accept either separator, so the value reads back the
            // same.
            NumberOfSeats = editConsolidation.NumberOfSeats.ToString();
            Weight = editConsolidation.Weight.ToString();
            Width = editConsolidation.Width.ToString();
            Height = editConsolidation.Height.ToString();
            Length = editConsolidation.Length.ToString();
            SealNumber = editConsolidation.SealNumber;
            Description = editConsolidation.Description;

            CarrierBillID = editConsolidation.CarrierBillID;
        }

        private string _carrierBillID = null;
        public string CarrierBillID
        {
            get { return _carrierBillID; }
            set { _carrierBillID = value; }
        }

        private string _NumberOfSeats = null;
        public string NumberOfSeats
        {
            get { return _NumberOfSeats; }
            set { _NumberOfSeats = value; }
        }
        /// <summary>
        /// Convert.ToInt32 parses with the current culture: null gives 0, and text such as "2.5" or
        /// "abc" throws, so this is meant to be read only after the NumberOfSeats check passes.
        /// </summary>
        public int NumberOfSeats_Value
        {
            get { return Convert.ToInt32(NumberOfSeats); }
        }

        private string _Weight = null;
        public string Weight
        {
            get { return _Weight; }
            set { _Weight = value; }
        }
        public double Weight_Value
        {
            // Either separator is accepted: "," becomes "." before parsing with the invariant
            // culture. For example, "12,5" becomes "12.5", which reads as 12.5 under any system
            // culture. Throws on text that does not parse.
            get { return Convert.ToDouble(Weight.Replace(",", "."), CultureInfo.InvariantCulture); }
        }

        private string _Width = null;
        public string Width
        {
            get { return _Width; }
            set { _Width = value; }
        }
        public double Width_Value
        {
            // Parsed the same way as Weight_Value; a null Width throws on Replace.
            get { return Convert.ToDouble(Width.Replace(",", "."), CultureInfo.InvariantCulture); }
        }

        private string _Height = null;
        public string Height
        {
            get { return _Height; }
            set { _Height = value; }
        }
        public double Height_Value
        {
            get { return Convert.ToDouble(Height.Replace(",", "."), CultureInfo.InvariantCulture); }
        }

        private string _Length = null;
        public string Length
        {
            get { return _Length; }
            set { _Length = value; }
        }
        public double Length_Value
        {
            get { return Convert.ToDouble(Length.Replace(",", "."), CultureInfo.InvariantCulture); }
        }

        private string _SealNumber = null;
        public string SealNumber
        {
            get { return _SealNumber; }
            set { _SealNumber = value; }
        }

        private string _Description = null;
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        /// <summary>
        /// No object-level error is reported; all messages come per field through the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }
        public bool IsError
        {
            get
            {
                bool res = false;
                // Reflection also returns the indexer, IsError, Error and the *_Value getters;
                // their names match no case in the indexer's switch, so they yield null and only
                // the named fields can raise an error.
                var properties = this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                foreach (var p in properties)
                {
                    if (this[p.Name] != null)
                    {
                        res = true;
                        break;
                    }
                }
                // BillsInConsolidation is a field, not a property, so the reflection loop never
                // passes its name and it has to be checked here separately.
                if (res == false && this["BillsInConsolidation"] != null)
                { res = true; }

                return res;
            }
        }
        public string this[string columnName]
        {
            get
            {
                // With the flag off no field is checked at all, so no error is reported until the
                // flag is set.
                if (UseImmidiateValidation == false)
                { return null; }
                else
                {
                    string err = null;
                    // The exceptions that reach the outer catch come from reading Form or the bill
                    // list before err is set, so in those cases the method returns null instead of
                    // throwing.
                    try
                    {
                        int intv;
                        double doublev;
                        switch (columnName)
                        {
                            case "CarrierBillID":
                                // The carrier bill ID is required only while its text box is
                                // enabled; with the box disabled it may stay empty.
                                if (Form.textBoxCarrierBillID.IsEnabled == true)
                                {
                                    if (String.IsNullOrEmpty(CarrierBillID) == true)
                                    { err = "Поле обязательно для заполнения"; }
                                }
                                break;
                            case "SealNumber":
                                if (String.IsNullOrEmpty(SealNumber) == true)
                                { err = "Поле обязательно для заполнения"; }
                                break;
                            case "BillsInConsolidation":
                                // At least one bill must belong to the consolidation.
                                if (BillsInConsolidation.Count == 0)
                                { err = "Необходимо выбрать хотя бы одну консолидацию"; }
                                break;
                            // Null or empty text gives the required-field message; otherwise the
                            // text must parse as an integer under the current culture and be above
                            // zero. For example, "3" passes, "0" gives the greater-than-zero
                            // message, and "2.5" or "abc" gives the integer message.
                            case "NumberOfSeats":
                                if (String.IsNullOrEmpty(NumberOfSeats) == false)
                                {
                                    try
                                    {
                                        intv = Convert.ToInt32(NumberOfSeats);
                                        if (intv <= 0)
                                        { err = "Значение поля должно быть больше нуля"; }
                                    }
                                    catch
                                    { err = "Поле должно быть целым числом"; }
                                }
                                else
                                { err = "Поле обязательно для заполнения"; }
                                break;
                            // Same rule as NumberOfSeats but for a decimal: "," becomes "." before
                            // an invariant-culture parse, so "12,5" passes as 12.5, "0" or "-1"
                            // gives the greater-than-zero message, and "abc" gives the number
                            // message.
                            case "Weight":
                                if (String.IsNullOrEmpty(Weight) == false)
                                {
                                    try
                                    {
                                        doublev = Convert.ToDouble(Weight.Replace(",", "."), CultureInfo.InvariantCulture);
                                        if (doublev <= 0)
                                        { err = "Значение поля должно быть больше нуля"; }
                                    }
                                    catch
                                    { err = "Поле должно быть числом"; }
                                }
                                else
                                { err = "Поле обязательно для заполнения"; }
                                break;
                            // Width, Height and Length follow the same steps as Weight.
                            case "Width":
                                if (String.IsNullOrEmpty(Width) == false)
                                {
                                    try
                                    {
                                        doublev = Convert.ToDouble(Width.Replace(",", "."), CultureInfo.InvariantCulture);
                                        if (doublev <= 0)
                                        { err = "Значение поля должно быть больше нуля"; }
                                    }
                                    catch
                                    { err = "Поле должно быть числом"; }
                                }
                                else
                                { err = "Поле обязательно для заполнения"; }
                                break;
                            case "Height":
                                if (String.IsNullOrEmpty(Height) == false)
                                {
                                    try
                                    {
                                        doublev = Convert.ToDouble(Height.Replace(",", "."), CultureInfo.InvariantCulture);
                                        if (doublev <= 0)
                                        { err = "Значение поля должно быть больше нуля"; }
                                    }
                                    catch
                                    { err = "Поле должно быть числом"; }
                                }
                                else
                                { err = "Поле обязательно для заполнения"; }
                                break;
                            case "Length":
                                if (String.IsNullOrEmpty(Length) == false)
                                {
                                    try
                                    {
                                        doublev = Convert.ToDouble(Length.Replace(",", "."), CultureInfo.InvariantCulture);
                                        if (doublev <= 0)
                                        { err = "Значение поля должно быть больше нуля"; }
                                    }
                                    catch
                                    { err = "Поле должно быть числом"; }
                                }
                                else
                                { err = "Поле обязательно для заполнения"; }
                                break;                            
                        }
                    }
                    catch
                    {
                    }
                    return err;
                }
            }
        }
    }
}
