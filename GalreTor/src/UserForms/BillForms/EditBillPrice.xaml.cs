/*
 * Lets a user change a bill's initial price, discount price and cash flag. LoadData builds an
 * EditBillPriceFields object from the bill and binds the four text boxes to it; that object also
 * sets and reads the form's cash radio buttons directly. Validation stays silent until the save
 * button calls ForceValidate, which switches it on and pushes every bound text box back to its
 * source. Only when IsError finds no message is the price saved through BillModel.SetPrice, after
 * which the window closes with a success message and flag.
 */
#region

using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using DaltaNia.Model;

#endregion

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    ///     Логика взаимодействия для EditBillPrice.xaml
    /// </summary>
    public partial class EditBillPrice : Window
    {
        #region Constructors and Destructors

        public EditBillPrice(Bill currentBill, User currentUser)
        {
            InitializeComponent();

            CurrentUser = currentUser;
            CurrentBill = currentBill;
            Title = Title + " №" + CurrentBill.IDPub;

            requestDetailsCtrl.Init(CurrentBill.Request);

            LoadData();
        }

        #endregion

        #region Fields

        protected User CurrentUser;

        public Bill CurrentBill;

        public string ExecuteMessage;

        protected EditBillPriceFields DataFields;

        public bool IsBillEditPrice;

        #endregion

        /// <summary>
        /// Walks a panel recursively and calls UpdateSource on each TextBox's Text binding, so
        /// bindings that validate through IDataErrorInfo check the values again. A TextBox without
        /// a Text binding yields a null expression here; the resulting exception is swallowed so
        /// the walk goes on.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement t in stackPanel.Children)
            {
                if (t is StackPanel)
                {
                    var stackPanel1 = t as StackPanel;
                    ForceValidateElements(stackPanel1);
                }
                if (t is TextBox)
                {
                    try
                    {
                        var textBox = t as TextBox;
                        textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The flag must be set before the updates, otherwise the indexer returns null for every
        /// field and no error appears. Only StackPanels placed directly in gridMain, and the panels
        /// nested in them, are visited.
        /// </summary>
        private void ForceValidate()
        {
            DataFields.UseImmidiateValidation = true;

            foreach (FrameworkElement t in gridMain.Children)
            {
                if (t is StackPanel)
                {
                    ForceValidateElements(t as StackPanel);
                }
            }
        }

        public void LoadData()
        {
            // This must run after InitializeComponent, because the fields constructor sets the
            // form's radio buttons.
            DataFields = new EditBillPriceFields(this, CurrentBill);

            textBoxIDPub.DataContext = DataFields;
            textBoxInitialPrice.DataContext = DataFields;
            textBoxDiscountPrice.DataContext = DataFields;
            textBoxBillDescription.DataContext = DataFields;
        }

        #region Methods

        /// <summary>
        /// Nothing is saved while any field has an error; the window simply stays open.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();
            if (!DataFields.IsError)
            {
                var billID = DataFields.ID;
                var isCache = DataFields.IsCache;
                // The _Value getters are read only here, after validation has confirmed that both
                // texts parse.
                BillModel.SetPrice(billID, DataFields.InitialPrice_Value, DataFields.DiscountPrice_Value, isCache,
                                   CurrentUser.UserID);
                ExecuteMessage = "Стоимость отправки изменена успешно";
                IsBillEditPrice = true;
                Close();
            }
        }

        #endregion
    }

    /// <summary>
    /// Binding source and IDataErrorInfo validator for the price form. It holds the prices as text,
    /// so invalid input can be bound and reported.
    /// </summary>
    public class EditBillPriceFields : IDataErrorInfo
    {
        public EditBillPriceFields(EditBillPrice form, Bill currentBill)
        {
            Form = form;
            BillOriginal = currentBill;

            IDPub = currentBill.IDPub;
            ID = currentBill.ID;
            // A missing price shows as "0". The text comes from ToString in the current culture,
            // and any comma decimal separator in it is accepted by the parsers below.
            InitialPrice = (currentBill.InitialPrice.HasValue ? currentBill.InitialPrice.Value : 0).ToString();
            DiscountPrice = (currentBill.DiscountPrice.HasValue ? currentBill.DiscountPrice.Value : 0).ToString();
            Description = String.Empty;

            // A null cash flag is treated like false and selects the non-cash button.
            if (currentBill.IsCache.HasValue && currentBill.IsCache.Value)
            {
                Form.radioButtonBillIsCacheTrue.IsChecked = true;
                Form.radioButtonBillIsCacheFalse.IsChecked = false;
            }
            else
            {
                Form.radioButtonBillIsCacheTrue.IsChecked = false;
                Form.radioButtonBillIsCacheFalse.IsChecked = true;
            }
        }

        #region Fields

        protected EditBillPrice Form;

        public Bill BillOriginal;

        public string Description;

        public bool UseImmidiateValidation;

        #endregion

        #region Properties

        public string IDPub { get; set; }

        public int ID { get; set; }

        public string InitialPrice { get; set; }

        public Double InitialPrice_Value
        {
            get
            {
                // A comma is turned into a point before an invariant parse, so "12,5" and "12.5"
                // both give 12.5. NumberStyles.Float allows a sign, an exponent and surrounding
                // spaces but no group separators, so "1 200" throws.
                return Double.Parse(InitialPrice.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        public string DiscountPrice { get; set; }

        public Double DiscountPrice_Value
        {
            get
            {
                return Double.Parse(DiscountPrice.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Uses the same normalisation as the _Value getters, so text that passes here also parses
        /// there.
        /// </summary>
        private static bool IsValidPrice(string text)
        {
            double value;
            return Double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Read from the form's radio buttons at call time, not stored; an unchecked or
        /// indeterminate true button gives false.
        /// </summary>
        public bool IsCache
        {
            get
            {
                if (Form.radioButtonBillIsCacheTrue.IsChecked == true)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region IDataErrorInfo Members

        #region Public members

        /// <summary>
        /// Passes every public instance property name through the indexer, and the first non-null
        /// message makes the form invalid. Names with no case in the switch, such as ID or IsCache,
        /// return null and never count. Before ForceValidate the indexer returns null for every
        /// name, so this is false.
        /// </summary>
        public bool IsError
        {
            get
            {
                bool isError = false;

                PropertyInfo[] fields = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (PropertyInfo property in fields)
                {
                    if (this[property.Name] != null)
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
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a valid or unknown column. Otherwise it returns a message for a
        /// required field left empty, or for text that fails IsValidPrice: for example, "abc" gives
        /// the format message.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (!UseImmidiateValidation)
                    return null;

                string result = null;
                try
                {
                    switch (columnName)
                    {
                        case "InitialPrice":
                            if (string.IsNullOrEmpty(InitialPrice))
                            {
                                result = "Поле обязательно для заполнения";
                            }
                            else if (!IsValidPrice(InitialPrice))
                            {
                                result = "Неверный формат числа";
                            }
                            break;
                        case "DiscountPrice":
                            if (string.IsNullOrEmpty(DiscountPrice))
                            {
                                result = "Поле обязательно для заполнения";
                            }
                            else if (!IsValidPrice(DiscountPrice))
                            {
                                result = "Неверный формат числа";
                            }
                            break;
                        case "Description":
                            if (string.IsNullOrEmpty(Description))
                            {
                                result = "Поле обязательно для заполнения";
                            }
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

        #endregion
    }
}
