/*
 * Lets the user create a courier delivery task for a bill, with the work done by the embedded
 * createCourierTaskDeliveryCtrl. When a bill is passed in, the control is initialised with it at
 * once and the search panel is disabled. Otherwise the control stays disabled until a search by
 * bill number passes an access check and a status check. When the control raises
 * CourierTaskCreated, the dialog sets its result fields and closes, so callers read them after the
 * window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DaltaNia.Data;
using GalreTor.UserControls.CourierTasksControls;
using DaltaNia.Model;

namespace GalreTor.UserForms.CourierTasksForms
{
    /// <summary>
    /// Логика взаимодействия для CreateCourierTaskDeliveryDialog.xaml
    /// </summary>
    public partial class CreateCourierTaskDeliveryDialog : Window
    {
        protected Bill CurrentBill;
        protected User CurrentUser;
        public string ExecuteMessage;
        /// <summary>
        /// Only the CourierTaskCreated handler sets this to true, so it stays false if the window
        /// is closed any other way.
        /// </summary>
        public bool IsCourierTaskDeliveryCreated = false;
         
        public CreateCourierTaskDeliveryDialog(Bill currentBill, User currentUser)
        {
            InitializeComponent();

            CurrentUser = currentUser;
            CurrentBill = currentBill;

            // The handler is attached before any Init call, so a task created from either branch
            // closes the dialog.
            createCourierTaskDeliveryCtrl.CourierTaskCreated += new EventHandler(createCourierTaskDeliveryCtrl_CourierTaskCreated);


            if (currentBill != null)
            {
                this.Title = this.Title + " к накладной №" +  CurrentBill.IDPub; // Создание задачи курьеру
                createCourierTaskDeliveryCtrl.Init(CurrentBill, CurrentUser, null);
                stackPanelSearch.IsEnabled = false;
                textBoxBillIDPub.Text = currentBill.IDPub;
            }
            else
            {
                textBoxBillIDPub.Focus();
                // The control stays disabled until a search succeeds, because it has not been
                // initialised with a bill yet.
                createCourierTaskDeliveryCtrl.IsEnabled = false;
            }
        }

        protected void createCourierTaskDeliveryCtrl_CourierTaskCreated(object sender, EventArgs e)
        {
            ExecuteMessage = "Задача курьеру на доставку создана";
            IsCourierTaskDeliveryCreated = true;
            this.Close();
        }

        /// <summary>
        /// Checks run in this order: the number is not empty, the bill exists, the user has access,
        /// and the bill's status allows a task. Each failure shows its own message and leaves the
        /// control as it was.
        /// </summary>
        private void buttonDoSearchByBillIDPub_Click(object sender, RoutedEventArgs e)
        {
            string IDPub = textBoxBillIDPub.Text.Trim();


            if (!string.IsNullOrEmpty(IDPub))
            {
                Bill bObj = BillModel.GetByIDPub(IDPub);
                if (bObj != null)
                {
                    bool AccessControl = CurrentUser.IsUserInRole(RoleArticul.Administrator);

                    if (!AccessControl)
                    {    
                        //доступ дается только агенту-консолидатору, назначенному на этот заказ
                        List<Contragent> ContragentList = ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false);// БД, КА, Профиль
                        // A non-administrator passes only if the bill has a consolidation agent
                        // and that agent is among the user's agent contragents. A bill with no
                        // consolidation agent is refused.
                        if (bObj.ConsolidationAgentID.HasValue && ContragentList.Find(p => p.ID == bObj.ConsolidationAgentID.Value) != null)
                        {
                            AccessControl = true;
                        }
                    }

                    if (AccessControl)
                    {
                        List<string> AllowStatus = new List<string>();

                        AllowStatus.Add("transitcomplete");
                        AllowStatus.Add("deliverydelay");
                        AllowStatus.Add("deliveryexpired");
                        // For "delivery", reassignment is allowed only if the last task status is
                        // null or Success. For example, "delivery" with a last status of Success
                        // passes, while "delivery" with any other non-null last status is refused.
                        // The other three statuses pass whatever the last status is.
                        AllowStatus.Add("delivery");

                        // при повторном назначении - проверка на статус последей задачи
                        // и его возможность переназначить
                        bool IsAllow = AllowStatus.Contains(bObj.StatusArticul) &&
                            (bObj.StatusArticul != "delivery" ||
                                bObj.LastExecuteStatusEnum == null
                                || bObj.LastExecuteStatusEnum == CourierTaskStatus.Success);



                        if (IsAllow)
                        {
                            createCourierTaskDeliveryCtrl.IsEnabled = true;
                            // The control is re-initialised with the found bill, so a later search
                            // replaces an earlier one.
                            createCourierTaskDeliveryCtrl.Init(bObj, CurrentUser, null);
                        }
                        else
                        {
                            MessageBox.Show("Накладная со статусом " + bObj.StatusName + " не может быть назначена.");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Накладная назначена другому агенту");
                    }
                }
                else
                {
                    MessageBox.Show("Накладная с таким номером не найдена");
                }
            }
            else
            {
                MessageBox.Show("Введите номер накладной");
            }
        }


    }
}
