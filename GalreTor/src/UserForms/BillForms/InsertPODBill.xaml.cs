/*
 * Records proof of delivery for a bill. The constructor binds the comment box, the LFP box and the
 * delivery date picker to an InsertPODBillFields object seeded from the bill. The insert button
 * calls ForceValidate, which turns validation on and pushes each bound text box and date picker to
 * its source. If no errors remain, the bill's last active courier task is closed as successful
 * with the entered date and LFP, and a non-empty comment is attached to that task. The window then
 * closes with a message and flag.
 */
#region

using System;
using System.ComponentModel; 
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

#endregion

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    ///     Логика взаимодействия для InsertPODBill.xaml
    /// </summary>
    public partial class InsertPODBill : Window
    {
        #region Constructors and Destructors

        public InsertPODBill(Bill currentBill, User currentUser)
        {
            InitializeComponent();

            CurrentBill = currentBill;
            CurrentUser = currentUser;
            Title = Title + " №" + CurrentBill.IDPub;

            DataFields = new InsertPODBillFields(this, CurrentBill);
            textBoxComment.DataContext = DataFields;
            textBoxLFP.DataContext = DataFields;
            dateTimePickerDeliveryDate.DataContext = DataFields;
        }

        #endregion

        #region Fields

        protected Bill CurrentBill;

        protected User CurrentUser;

        public bool IsInsertPODBill;

        public string ExecuteMessage;

        protected InsertPODBillFields DataFields; 

        #endregion

        private void buttonDoInsertPOD_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();
            if (!DataFields.IsError)
            {
                try
                {
                    // Last throws when the bill has no task with Active status. That, or any
                    // failure while closing the task or adding the comment, is swallowed by the
                    // catch below, and the window stays open without setting the flag.
                    var task = CourierTaskModel.GetByObjectID(CurrentBill.ID, CourierTaskObjectScope.Bill).Last(p => p.Status == CourierTaskStatus.Active);
                    // DeliveryDate.Value cannot be null here, because validation rejects a null
                    // date.
                    CourierTaskModel.CloseTask(task, CourierTaskStatus.Success, DataFields.DeliveryDate.Value, DataFields.LFP, CurrentUser.UserID);

                    // An empty comment is skipped. The task ID is passed twice, once as a number
                    // and once as text.
                    if (DataFields.Comment != string.Empty)
                    {
                        CommentsManager.Add(task.ID, CommentsScope.CourierTask, CurrentUser.UserID, DataFields.Comment, true, task.ID.ToString());
                    }

                    ExecuteMessage = "ПОД внесен";
                    IsInsertPODBill = true;
                    Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Like the price form's walk, but it also pushes a DateTimePicker's Value binding, so a
        /// cleared date reaches DeliveryDate and is reported. Controls whose binding is missing
        /// throw, and the exception is ignored.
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
                    catch (Exception exc)
                    {
                    }
                }
                if (t is DateTimePicker)
                {
                    try
                    {
                        var dateTimePicker = t as DateTimePicker;
                        dateTimePicker.GetBindingExpression(UpDownBase<DateTime?>.ValueProperty).
                                       UpdateSource();
                    }
                    catch (Exception exc)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The validation flag is set before the source updates, so the indexer actually checks the
        /// values they push. Only StackPanels directly under gridMain are searched.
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
    }

    /// <summary>
    /// Binding source and validator for the proof-of-delivery form. Only LFP and DeliveryDate are
    /// checked, so the comment is optional.
    /// </summary>
    public class InsertPODBillFields : IDataErrorInfo
    {
        public InsertPODBillFields(InsertPODBill form, Bill currentBill)
        {
            Form = form;
            BillOriginal = currentBill;
            IDPub = currentBill.IDPub;
            ID = currentBill.ID;
            LFP = string.Empty;
            // Defaults to the bill's own delivery date, or to the current local time when the bill
            // has none.
            DeliveryDate = currentBill.DeliveryDate == null
                               ? DateTime.Now
                               : currentBill.DeliveryDate;
            Comment = string.Empty;
        }

        #region Fields

        protected InsertPODBill Form;

        public Bill BillOriginal;

        #endregion

        #region Properties

        public string IDPub { get; set; }

        public int ID { get; set; }

        public string LFP { get; set; }

        public DateTime? DeliveryDate { get; set; }

        public string Comment { get; set; }

        public bool UseImmidiateValidation;

        #endregion

        #region IDataErrorInfo Members

        #region Public members

        /// <summary>
        /// Runs the same reflection scan as the price form: each public property name goes through
        /// the indexer, and the first non-null message makes the form invalid. Comment has no case
        /// and never fails.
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
        /// Only null or empty text is rejected, so an LFP made only of spaces passes, and any date
        /// that is not null is accepted.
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
                        case "LFP":
                            if (string.IsNullOrEmpty(LFP))
                            {
                                result = "Поле обязательно для заполнения";
                            }
                            break;
                        case "DeliveryDate":
                            if (DeliveryDate == null)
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
