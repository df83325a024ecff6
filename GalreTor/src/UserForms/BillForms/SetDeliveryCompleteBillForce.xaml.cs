/*
 * Shows a window that records delivery of a bill by creating a courier task and closing it at
 * once. LoadData preselects the bill's destination in the place selector and binds the comment,
 * recipient and date inputs to a SetDeliveryCompleteBillForceFields instance. On the button click,
 * ForceValidate turns validation on and pushes the control values into those fields. If no field
 * has an error and a place is chosen, the code adds a courier task to that place, closes it as
 * Success with the entered date and recipient, and attaches an optional comment. ExecuteMessage
 * and IsSetDeliveryCompleteBillForce are set only on that path, just before the window closes.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalreTor.UserControls.Custom;
using Xceed.Wpf.Toolkit;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    /// Класс реализует функционал окна откытия накладной (без приезда курьера) и установки статуса "Доставлен"
    /// </summary>
    public partial class SetDeliveryCompleteBillForce:Window
    {
        public Bill CurrentBill;
        public User CurrentUser;
        protected SetDeliveryCompleteBillForceFields DataFields;

        public string ExecuteMessage;
        public bool IsSetDeliveryCompleteBillForce = false;

        public SetDeliveryCompleteBillForce(Bill currentBill, User currentUser)
        {
            InitializeComponent();
            this.CurrentBill = currentBill;
            this.CurrentUser = currentUser;
            // For example, a title "X" and IDPub 123 give "X №123".
            this.Title = this.Title + " №" + CurrentBill.IDPub;
            LoadData();
        }
        protected void LoadData()
        {
            //Заполнение элемента для выбора текущей локации
            Place place = null;
            if(CurrentBill.PlaceToID.HasValue)
            {
                // This reads PlaceToScope.Value, so a bill with a PlaceToID must also have a
                // scope. The scope picks the manager that resolves the ID, and any other scope
                // leaves place null.
                switch(CurrentBill.PlaceToScope.Value)
                {
                    case (RegionsBindingScope.City):
                            place = CityManager.GetById((int)CurrentBill.PlaceToID, true);
                        break;
                    case (RegionsBindingScope.Region):
                            place = RegionManager.GetById((int)CurrentBill.PlaceToID, true);
                        break;
                    case (RegionsBindingScope.Country):
                            place = CountryManager.GetById((int)CurrentBill.PlaceToID, true);
                        break;
                }
                // When the bill has no PlaceToID, the selector is not initialised here, and the
                // user has to pick a place because Button_Click requires one.
                placeSelectCtrl.Init(place, PlaceSelectScope.All);
            }
            // The fields object does not copy the selection: its Place property reads
            // placeSelectCtrl.SelectedObj live on each access.
            this.DataFields = new SetDeliveryCompleteBillForceFields(this, CurrentBill);
            this.textBoxComment.DataContext = DataFields;
            this.textBoxLFP.DataContext = DataFields;
            this.dateTimePickerDeliveryDate.DataContext = DataFields;
        }
        /// <summary>
        /// Walks a panel's children depth first and descends into nested StackPanels. For each
        /// TextBox and DateTimePicker it calls UpdateSource, so the bound field properties receive
        /// what the controls currently show. A control with no binding expression throws, and the
        /// catch passes over it.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement element in stackPanel.Children)
            {
                if (element is StackPanel)
                {
                    StackPanel inStack = element as StackPanel;
                    ForceValidateElements(inStack);
                }
                if (element is PlaceSelect)
                {
                    try
                    {
                        // Any PlaceSelect found in the tree triggers validation of the window's
                        // placeSelectCtrl.
                        placeSelectCtrl.ForceValidate();
                        placeSelectCtrl.ForceValidate();
                    }
                    catch { }
                }
                if (element is TextBox)
                {
                    try
                    {
                        var t = element as TextBox;
                        t.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception e) { }
                }
                if (element is DateTimePicker)
                {
                    try
                    {
                        var t = element as DateTimePicker;
                        t.GetBindingExpression(DateTimePicker.ValueProperty).UpdateSource();
                    }
                    catch (Exception e) { }
                }
            }
        }
        private void ForceValidate()
        {
            // Validation is turned on before the walk so that the values pushed by UpdateSource
            // are checked against the required-field rules. Once on, it stays on for the life of
            // the window.
            this.DataFields.UseImmidiateValidation = true;
            // Only StackPanels placed directly in gridMain are visited, so controls that sit
            // straight on the grid are not updated.
            foreach (FrameworkElement element in gridMain.Children)
            {
                if (element is StackPanel)
                {
                    ForceValidateElements(element as StackPanel);
                }
            }

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();
            // A validation failure or an empty place selection leaves the window open with nothing
            // saved. PlaceID and PlaceScope dereference Place, so this null check must come before
            // they are used.
            if (!this.DataFields.IsError && this.DataFields.Place != null)
            {
                //Создаем курьерскую задачу с доставкой до указанной точки назначения
                int courierTaskTypeID = Convert.ToInt32(ConstantsModel.GetByArticul(ConstantsArticul.CourierIDToBillDeliveryCompleteForce).Value);
                var bill = this.DataFields.Bill;

                // The task copies the bill's contact data, COD sum, seats, weight and IDPub, and
                // it targets the selected place. Its returned ID is needed both to close the task
                // and to attach the comment.
                int courierTaskID = CourierTaskModel.Add(bill.ID, CourierTaskObjectScope.Bill, CurrentUser.UserID,
                        courierTaskTypeID, true, CourierTaskStatus.Active, bill.ContactAddress,
                        DateTime.Now, DataFields.PlaceID, DataFields.PlaceScope, false,
                        bill.ContactName, bill.ContactEMail, bill.ContactPhone, bill.Description, bill.ContactCompany,
                        bill.CODSumm, bill.NumberOfSeats, bill.Weight, bill.IDPub, CurrentUser.UserID);
                // The task is read back by ID because CloseTask takes the task object. It is then
                // closed with status Success, the entered delivery date and the recipient.
                CourierTask courierTask = CourierTaskModel.GetByID(courierTaskID);
                CourierTaskModel.CloseTask(courierTask, CourierTaskStatus.Success, DataFields.DeliveryDate, DataFields.LFP, CurrentUser.UserID);

                //Обработка комента к задаче
                if (!string.IsNullOrEmpty(this.DataFields.Comment))
                {
                    // The comment is attached to the courier task, not to the bill, and the task
                    // ID is also passed in text form.
                    CommentsManager.Add(courierTaskID, CommentsScope.CourierTask, CurrentUser.UserID,
                        this.DataFields.Comment, true, courierTaskID.ToString());
                }
                ExecuteMessage = "Статус накладной успешно изменен. ПОДы внесены успешно.";
                this.IsSetDeliveryCompleteBillForce = true;

                // The window closes only on this success path.
                this.Close();
            }
        }
    }
}
