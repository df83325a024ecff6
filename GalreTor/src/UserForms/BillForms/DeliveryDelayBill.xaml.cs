/*
 * Dialog that postpones delivery of a bill. A combo box filled from the BillDeliveryDelayReasons
 * enum can prefill the description text box. On confirm, the form pushes the bound text boxes into
 * DeliveryDelayBillFields, checks IsError and only then calls BillModel.DeliveryDelay. Before
 * closing, it stores ExecuteMessage and IsBillDeliveryDelay for the owner's Closed handler to
 * read. The nested fields class reports errors only after UseImmidiateValidation is switched on by
 * the first confirm.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using DaltaNia.Data;
using DaltaNia.Model;

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    /// Interaction logic for DeliveryDelayBill.xaml
    /// </summary>
    public partial class DeliveryDelayBill : Window
    {
        protected User CurrentUser;

        /// <summary>
        /// Read by the owner after close, together with ExecuteMessage and IsBillDeliveryDelay.
        /// </summary>
        public Bill CurrentBill;

        public string ExecuteMessage;

        protected DeliveryDelayBillFields DataFields;

        /// <summary>
        /// Stays false unless the confirm button succeeds, so any other way of closing counts as a
        /// cancel.
        /// </summary>
        public bool IsBillDeliveryDelay = false;

        public DeliveryDelayBill(Bill currentBill, User currentUser)
        {
            InitializeComponent();
            this.CurrentUser = currentUser;
            this.CurrentBill = currentBill;

            // Appends the bill's public number to the window title.
            this.Title = this.Title + " №" + this.CurrentBill.IDPub;

            // Shows the details of the request the bill belongs to.
            requestDetailsCtrl.Init(this.CurrentBill.Request);

            this.LoadData();
        }

        public void LoadData()
        {
            // Every call starts with a fresh fields object whose Description is empty.
            this.DataFields = new DeliveryDelayBillFields(this, this.CurrentBill);

            // Only the description text box is bound to the fields object; the combo box selection
            // is not part of validation.
            this.textBoxBillDescription.DataContext = this.DataFields;

            comboBoxDelayReason.ItemsSource = this.GetDDLDelayReasonBindCollection().DefaultView;
            // Index 0 is the placeholder row, whose ID "0" the selection handler ignores, so the
            // description stays empty on open.
            comboBoxDelayReason.SelectedIndex = 0;
        }

        /// <summary>
        /// Получить список причин отсрочки доставки для выпадающего списка
        /// </summary>
        /// <returns></returns>
        public DataTable GetDDLDelayReasonBindCollection()
        {
            // Rows are (ID, Name). The first row is the placeholder "0"; each enum member follows,
            // with its name as ID and BillModel's display text as Name.
            DataTable list = new DataTable();
            list.Columns.Add("ID");
            list.Columns.Add("Name");

            list.Rows.Add("0", "Выберите причину");

            foreach (BillDeliveryDelayReasons Obj in Enum.GetValues(typeof(BillDeliveryDelayReasons)))
            {
                list.Rows.Add(Obj.ToString(), BillModel.GetDeliveryDelayReasonDisplay(Obj));
            }
            return list;
        }

        /// <summary>
        /// Процедура проверки корректности заполнения формы
        /// вызывает program.validation - аналог Page.validate на asp.net
        /// за счёт этого можно проверить на корректность валидационные контролы
        /// </summary>
        /// <param name="stackPanel"></param>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            StackPanel stackPanelCurrent;
            TextBox textBoxCurrent;

            // Рекурсивный проход всех элементов упаковщиков стека контролов
            foreach (FrameworkElement ctrl in stackPanel.Children)
            {
                // Если в данном стэковом контроле лежит ещё один стэковый
                if (ctrl is StackPanel)
                {
                    stackPanelCurrent = ctrl as StackPanel;
                    // Nested panels are walked recursively, so text boxes at any panel depth are
                    // reached.
                    this.ForceValidateElements(stackPanelCurrent);
                }
                // Если данный контрол валидационный, то вызывается его событие валидации
                if (ctrl is TextBox)
                {
                    try
                    {
                        textBoxCurrent = ctrl as TextBox;
                        // UpdateSource pushes the text into the bound property, which makes WPF
                        // query the IDataErrorInfo indexer. A text box with no binding gets a null
                        // expression, and the resulting exception is caught and skipped.
                        textBoxCurrent.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception)
                    {
                    }
                }

            }
        }

        // Проверка корректности заполнения формы
        private void ForceValidate()
        {
            // Must be set before the updates below; until then the indexer returns null, so an
            // empty field is not flagged while the user is still filling the form.
            this.DataFields.UseImmidiateValidation = true;

            // Only panels that sit directly in gridMain are walked; controls placed straight in
            // the grid are not updated.
            foreach (FrameworkElement obj in this.gridMain.Children)
            {
                if (obj is StackPanel)
                {
                    this.ForceValidateElements(obj as StackPanel);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.ForceValidate();

            // IsError re-queries the indexer for every property, so it sees the state produced by
            // the forced updates.
            if (this.DataFields.IsError == false)
            {
                string DelayDescription = this.textBoxBillDescription.Text.Trim();

                // The trimmed text box value is what gets stored. An exception from DeliveryDelay
                // is not caught here, so in that case the form stays open with the success flag
                // unset.
                BillModel.DeliveryDelay(this.CurrentBill.ID, DelayDescription, this.CurrentUser.UserID);

                this.ExecuteMessage = "Доставка накладной № " + this.CurrentBill.IDPub + " отложена";
                // The flag is set before Close because Close raises Closed, whose handler reads it
                // at once.
                this.IsBillDeliveryDelay = true;
                this.Close();
            }
        }

        private void comboBoxDelayReason_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are DataRowView because ItemsSource is the table's DefaultView.
            DataRowView SelectedItem = (DataRowView)this.comboBoxDelayReason.SelectedItem;

            // Prefills only an empty description and only for a real reason. After choosing one
            // reason, picking another keeps the first text, and typed text is never overwritten.
            if (String.IsNullOrEmpty(textBoxBillDescription.Text.Trim()) && SelectedItem.Row.ItemArray[0].ToString() != "0")
            {
                textBoxBillDescription.Text = SelectedItem.Row.ItemArray[1].ToString();
            }
        }

        /// <summary>
        /// Validation model for the form. Its string indexer returns an error text or null for each
        /// property name.
        /// </summary>
        public class DeliveryDelayBillFields : System.ComponentModel.IDataErrorInfo
        {
            protected DeliveryDelayBill Form;

            /// <summary>
            /// Оригинал накладной
            /// </summary>
            public Bill BillOriginal;

            /// <summary>
            /// Немедленно обновлять событие ошибочности заполнения полей
            /// </summary>
            public bool UseImmidiateValidation;

            /// <summary>
            /// The ID is copied from the bill; the description starts empty, so it fails validation
            /// until filled.
            /// </summary>
            public DeliveryDelayBillFields(DeliveryDelayBill form, Bill currentBill)
            {
                this.Form = form;

                this.BillOriginal = currentBill;

                this.ID = currentBill.ID;

                this.Description = String.Empty;
            }

            /// <summary>
            /// Ссылка на накладную
            /// </summary>
            private int _ID;
            public int ID
            {
                get
                {
                    return this._ID;
                }
                set
                {
                    this._ID = value;
                }
            }

            /// <summary>
            /// Описание причины отсрочки доставки
            /// </summary>
            private string _Description;
            public string Description
            {
                get
                {
                    return this._Description;
                }
                set
                {
                    this._Description = value;
                }
            }


            /// <summary>
            /// Проверка корректности заполнения формы. Доступно только для чтения
            /// </summary>
            public bool IsError
            {
                get
                {
                    bool isError = false;

                    // Public instance properties include ID, Description, IsError, Error and the
                    // indexer. Only "Description" can yield a message, so the loop reports an
                    // error only when the description is empty and validation is on.
                    System.Reflection.PropertyInfo[] props = this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

                    foreach (System.Reflection.PropertyInfo prop in props)
                    {
                        if (this[prop.Name] != null)
                        {
                            isError = true;
                            break;
                        }
                    }

                    return isError;
                }
            }

            /// <summary>
            /// Системное свойство. Вывод ошибки. Доступно только для чтения
            /// </summary>
            public string Error
            {
                get
                {
                    // Always null, so no object-level error is ever reported.
                    return null;
                }
            }


            /// <summary>
            /// Обработчик установки свойства. Обработчик проверки корректного заполнения свойства
            /// </summary>
            /// <param name="columnName">Свойство формы для проверки</param>
            /// <returns>возвращает системный объект ошибки</returns>
            public string this[string columnName]
            {
                get
                {
                    string result = null;
                    // While immediate validation is off, every property name yields null.
                    if (this.UseImmidiateValidation)
                    {
                        try
                        {
                            switch (columnName)
                            {
                                case "Description":
                                {
                                    // Null and "" both count as missing.
                                    if (String.IsNullOrEmpty(this.Description))
                                    {
                                        result = "Поле обязательно для заполнения";
                                    }
                                }
                                break;
                            }
                        }
                        catch { ;}
                    }
                    return result;
                }
            }
        }
    }
}
