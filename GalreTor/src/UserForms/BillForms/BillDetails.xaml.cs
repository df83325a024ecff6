/*
 * Shows one bill and lets the user act on it. The constructor fills the child controls and turns
 * features on or off by permission checks in BillModel. Edit, price, delay, forced-delivery and
 * POD actions open non-modal child windows through ShowWindow. When a child window closes and
 * reports success, its handler re-reads the bill with BillModel.GetByID, re-initialises
 * billDetailsShortCtrl and sets IsNeedRefreshGrid. User actions are reported through the
 * OnWriteToOperationsJournal event, and closing this window closes every child window it opened.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;



using DaltaNia.Data;
using DaltaNia.Model;
using GalreTor.UserForms.RequestForms;

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    /// Interaction logic for BillDetails.xaml
    /// </summary>
    public partial class BillDetails : Window
    {

        #region Установка данных
        /// <summary>
        /// Replaced by a freshly loaded copy after every successful change, so later actions and
        /// printing always work on the reloaded bill.
        /// </summary>
        protected Bill CurrentBill;
        protected User CurrentUser;

        /// <summary>
        /// Subscribers receive WriteToOperationsJournalEventArgs with the prefixed message; when no
        /// handler is attached, journal messages are simply dropped.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        /// <summary>
        /// Used only to read PoolDocumentsToPrinter, which decides whether the print buttons print
        /// or save.
        /// </summary>
        protected MainWindow ParentWindow;
        #endregion

        /// <summary>
        /// Инициализация формы
        /// </summary>
        public BillDetails(Bill currentBill, User currentUser, MainWindow parentWindow)
        {
            // Must run before any named control below is touched, because those fields are filled
            // by it.
            InitializeComponent();
            ParentWindow = parentWindow;

            // The title shows the public number IDPub, while journal messages use the internal ID.
            this.Title = this.Title + " №" + currentBill.IDPub;

            this.CurrentBill = currentBill;
            this.CurrentUser = currentUser;

            billDetailsShortCtrl.Init(currentBill);

            viewHistoryCtrl.Init(HistoryScope.Bill, CurrentBill);

            viewCommentsCtrl.Init(CommentsScope.Bill, CurrentBill, this.CurrentUser);


            // Проверяем возможность назначения трейса
            if (BillModel.CheckPossibleAction(CurrentBill, BillAvaliableActions.SetTrace, CurrentUser.UserID))
            {
                // When only SetTrace is allowed, the set control is shown and the remove control
                // hidden.
                setTraceCtrl.Visibility = Visibility.Visible;
                setTraceCtrl.Init(TraceScope.Bill, CurrentBill, CurrentUser);

                removeTraceCtrl.Visibility = Visibility.Hidden;
            }

            // Проверяем возможность снятия трейса
            if (BillModel.CheckPossibleAction(CurrentBill, BillAvaliableActions.RemoveTrace, CurrentUser.UserID))
            {
                // When both checks pass, this block runs second and wins, leaving only the remove
                // control visible; when neither passes, both keep the visibility declared in
                // markup and neither is initialised.
                setTraceCtrl.Visibility = Visibility.Hidden;
                removeTraceCtrl.Visibility = Visibility.Visible;
                removeTraceCtrl.Init(TraceScope.Bill, CurrentBill, CurrentUser);
            }

            // Both handlers are subscribed whatever the checks said, because each handler swaps to
            // the other control after it acts.
            setTraceCtrl.TraceSetted += setTraceCtrl_TraceSetted;
            removeTraceCtrl.TraceRemoved += removeTraceCtrl_TraceRemoved;

            // Проверка возможности создать/изменить курьерскую задачу на доставку
            if (BillModel.CheckPossibleAction(CurrentBill, BillAvaliableActions.SetCourierTask, CurrentUser.UserID))
            {
                // With SetCourierTask allowed, the creation control replaces the read-only task
                // list, and only in this case is CourierTaskCreated handled.
                courierTasksDetailsShortCtrl.Visibility = Visibility.Hidden;

                createCourierTaskDeliveryCtrl.Visibility = Visibility.Visible;
                createCourierTaskDeliveryCtrl.Init(CurrentBill, CurrentUser, null);

                createCourierTaskDeliveryCtrl.CourierTaskCreated += createCourierTaskDeliveryCtrl_CourierTaskCreated;
            }
            else
            {
                // Otherwise the existing courier tasks for this bill are shown read-only and the
                // creation control takes no layout space.
                courierTasksDetailsShortCtrl.Visibility = Visibility.Visible;
                createCourierTaskDeliveryCtrl.Visibility = Visibility.Collapsed;

                courierTasksDetailsShortCtrl.Init(CurrentBill, CourierTaskObjectScope.Bill);
            }

            viewCommentsCtrl.CommentAdded += viewCommentsCtrl_CommentAdded;

            // Права на редактирование
            List<Role> CurrentUserRoles = this.CurrentUser.Roles;
            // These checks pass the user's role list, whereas the trace and courier checks above
            // pass the user ID.
            ButtonDoEdit.IsEnabled = BillModel.CheckPossibleAction(CurrentBill, BillAvaliableActions.Edit, CurrentUserRoles);
            ButtonDoEditPrice.IsEnabled = BillModel.CheckPossibleAction(CurrentBill, BillAvaliableActions.EditPrice, CurrentUserRoles);
            ButtonDoDeliveryCompleteForce.IsEnabled = BillModel.CheckPossibleAction(CurrentBill, BillAvaliableActions.SetDeliveryCompleteForce, CurrentUserRoles);
            // Enabled whenever the last execution status is anything other than Success, including
            // when no status is set.
            ButtonDoInsertPOD.IsEnabled = CurrentBill.LastExecuteStatusEnum != CourierTaskStatus.Success || CurrentBill.LastExecuteStatusEnum == null;
            ButtonDoDelay.IsEnabled = BillModel.CheckPossibleAction(CurrentBill, BillAvaliableActions.SetDeliveryDelay, CurrentUserRoles);
        }

        protected void createCourierTaskDeliveryCtrl_CourierTaskCreated(object sender, EventArgs e)
        {
            this.WriteToOperationsJournal("Задача курьеру на доставку создана");
        }

        protected void viewCommentsCtrl_CommentAdded(object sender, EventArgs e)
        {
            this.WriteToOperationsJournal("Комментарий добавлен");
        }

        /// <summary>
        /// After a trace is set, the controls swap, and the bill is reloaded so the short details
        /// show the new state. The remove control is then initialised with the reloaded bill rather
        /// than the stale one.
        /// </summary>
        protected void setTraceCtrl_TraceSetted(object sender, EventArgs e)
        {
            setTraceCtrl.Visibility = Visibility.Hidden;
            removeTraceCtrl.Visibility = Visibility.Visible;

            this.IsNeedRefreshGrid = true; // Перезагрузить список в родительском окне
            CurrentBill = BillModel.GetByID(CurrentBill.ID);
            billDetailsShortCtrl.Init(CurrentBill);

            removeTraceCtrl.Init(TraceScope.Bill, CurrentBill, CurrentUser);

            this.WriteToOperationsJournal("Назначен трэйс");
        }

        /// <summary>
        /// Mirror of the trace-set handler: swap back, reload the bill and re-initialise the set
        /// control with it.
        /// </summary>
        protected void removeTraceCtrl_TraceRemoved(object sender, EventArgs e)
        {
            removeTraceCtrl.Visibility = Visibility.Hidden;
            setTraceCtrl.Visibility = Visibility.Visible;

            this.IsNeedRefreshGrid = true; // Перезагрузить список в родительском окне
            CurrentBill = BillModel.GetByID(CurrentBill.ID);
            billDetailsShortCtrl.Init(CurrentBill);

            setTraceCtrl.Init(TraceScope.Bill, CurrentBill, CurrentUser);

            this.WriteToOperationsJournal("Снят трэйс");
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Logs the closing of the card; child windows are closed separately in Window_Closed.
            this.WriteToOperationsJournal("Закрытие карточки накладной");
        }

        #region  Изменить накладную

        private void ButtonDoEdit_Click(object sender, RoutedEventArgs e)
        {
            // The edit form gets the current, possibly reloaded, bill; the journal entry is
            // written before the form is shown.
            EditBill EditBillForm = new EditBill(CurrentBill, CurrentUser);

            this.WriteToOperationsJournal("Изменить накладную " + CurrentBill.IDPub);

            this.ShowWindow(EditBillForm, EditBill_Closed);
        }

        /// <summary>
        /// Событие закрытия формы подробного просмотра
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void EditBill_Closed(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to the EditBill window in
            // ButtonDoEdit_Click.
            EditBill Form = (EditBill)sender;

            // Если накладная была отредактирована, то вывести сообщение
            if (Form.IsBillEdit == true)
            {
                // On success the form's own result text is logged and shown, then the bill is
                // reloaded so the card reflects the edit.
                this.WriteToOperationsJournal("Изменить накладную: " + Form.ExecuteMessage);

                MessageBox.Show(Form.ExecuteMessage, "Изменить накладную");
                this.IsNeedRefreshGrid = true;
                CurrentBill = BillModel.GetByID(CurrentBill.ID);
                billDetailsShortCtrl.Init(CurrentBill);
            }
            else
            {
                // Any close without a successful edit, including closing the window directly, is
                // logged as cancelled.
                this.WriteToOperationsJournal("Изменить накладную: Операция отменена");
            }
        }

        #endregion


        private void ButtonDoShowRequestDetails_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally with ShowDialog and not added to OpenedWindows, so CloseOpenedWindows
            // does not track it.
            RequestDetails RequestDetailsForm = new RequestDetails(CurrentBill.Request, CurrentUser);
            RequestDetailsForm.ShowDialog();
        }

        /// <summary>
        /// Печать стандартной накладной
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonPrintWayBill_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The copy count falls back to 1 when parsing fails. For example, " 3 " gives 3,
                // while "abc" or an empty box throws inside the inner try and leaves 1.
                int copies = 1;
                try
                {
                    copies = Convert.ToInt32(this.textBoxPrintCopies.Text.Trim());
                }
                catch { ;}

                // The document is built from the bill template; any failure here or in printing or
                // saving ends in the message box below.
                Documents doc = DocumentsModel.CreateDocument(this.CurrentBill, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.Bill);
                // With pooling on, the document goes to the printer with the copy count; otherwise
                // it is saved, and the copy count is not used.
                if (ParentWindow.PoolDocumentsToPrinter)
                {
                    Utils.Utils.PrintDocument(DocumentTemplatesArticul.Bill, doc, copies);
                }
                else
                {
                    Utils.Utils.SaveDocument(DocumentTemplatesArticul.Bill, doc);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при попытке печати документа. " + ex.Message);
            }
        }

        /// <summary>
        /// Печать двойной накладной
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonPrintWayBillDouble_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int copies = 1;
                try
                {
                    copies = Convert.ToInt32(this.textBoxPrintCopies.Text.Trim());
                }
                catch { ;}

                // Same flow as the standard bill, with the double-bill template.
                Documents doc = DocumentsModel.CreateDocument(CurrentBill, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillDouble);
                if (this.ParentWindow.PoolDocumentsToPrinter)
                {
                    Utils.Utils.PrintDocument(DocumentTemplatesArticul.BillDouble, doc, copies);
                }
                else
                {
                    Utils.Utils.SaveDocument(DocumentTemplatesArticul.BillDouble, doc);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при попытке печати документа. " + ex.Message);
            }
        }

        /// <summary>
        /// Печать бирки для накладной
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonPrintWayBillLabel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int copies = 1;
                try
                {
                    copies = Convert.ToInt32(this.textBoxPrintCopies.Text.Trim());
                }
                catch { ;}


                // Same flow again, with the label template.
                Documents doc = DocumentsModel.CreateDocument(CurrentBill, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillLabel);
                if (ParentWindow.PoolDocumentsToPrinter)
                {
                    Utils.Utils.PrintDocument(DocumentTemplatesArticul.BillLabel, doc, copies);
                }
                else
                {
                    Utils.Utils.SaveDocument(DocumentTemplatesArticul.BillLabel, doc);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при попытке печати документа. " + ex.Message);
            }
        }

        #region  Изменить стоимость доставки

        private void ButtonDoEditPrice_Click(object sender, RoutedEventArgs e)
        {
            // Same open-log-show pattern as editing, with the price form and its own closed
            // handler.
            EditBillPrice EditBillPriceForm = new EditBillPrice(CurrentBill, CurrentUser);

            this.WriteToOperationsJournal("Изменить стоимость доставки накладной " + CurrentBill.IDPub);

            this.ShowWindow(EditBillPriceForm, EditBillPrice_Closed);
        }

        /// <summary>
        /// Событие закрытия формы подробного просмотра
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void EditBillPrice_Closed(object sender, EventArgs e)
        {
            // The cast holds because ShowWindow attached this handler only to an EditBillPrice
            // window.
            EditBillPrice Form = (EditBillPrice)sender;

            // Если накладная была отредактирована, то вывести сообщение
            if (Form.IsBillEditPrice == true)
            {
                this.WriteToOperationsJournal("Изменить стоимость доставки накладной: " + Form.ExecuteMessage);

                MessageBox.Show(Form.ExecuteMessage, "Изменить стоимость доставки накладной");
                this.IsNeedRefreshGrid = true;

                // Reloading the bill is what makes the new price appear in billDetailsShortCtrl.
                CurrentBill = BillModel.GetByID(CurrentBill.ID);

                billDetailsShortCtrl.Init(CurrentBill);
            }
            else
            {
                this.WriteToOperationsJournal("Изменить стоимость доставки накладной: Операция отменена");
            }
        }

        #endregion

        #region  Отложить накладную

        private void ButtonDoDelay_Click(object sender, RoutedEventArgs e)
        {
            // Opens the delay form, whose Closed event is routed to DeliveryDelayBill_Closed.
            DeliveryDelayBill DeliveryDelayBillForm = new DeliveryDelayBill(CurrentBill, CurrentUser);

            this.WriteToOperationsJournal("Отложить накладную " + CurrentBill.IDPub);

            this.ShowWindow(DeliveryDelayBillForm, DeliveryDelayBill_Closed);
        }

        /// <summary>
        /// Событие закрытия формы подробного просмотра
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DeliveryDelayBill_Closed(object sender, EventArgs e)
        {
            // Reads the public result fields that DeliveryDelayBill sets before it closes itself.
            DeliveryDelayBill Form = (DeliveryDelayBill)sender;

            // Если накладная была отредактирована, то вывести сообщение
            if (Form.IsBillDeliveryDelay == true)
            {
                this.WriteToOperationsJournal("Отложить накладную: " + Form.ExecuteMessage);

                MessageBox.Show(Form.ExecuteMessage, "Отложить накладную");
                this.IsNeedRefreshGrid = true;
                CurrentBill = BillModel.GetByID(CurrentBill.ID);
                billDetailsShortCtrl.Init(CurrentBill);
            }
            else
            {
                this.WriteToOperationsJournal("Отложить накладную: Операция отменена");
            }
        }

        #endregion

        #region  Груз доставлен (без курьера)

        private void ButtonDoDeliveryCompleteForce_Click(object sender, RoutedEventArgs e)
        {
            // Opens the form that marks the cargo delivered without a courier.
            SetDeliveryCompleteBillForce SetDeliveryCompleteBillForceForm = new SetDeliveryCompleteBillForce(CurrentBill, CurrentUser);

            this.WriteToOperationsJournal("Груз доставлен (без курьера) " + CurrentBill.IDPub);

            this.ShowWindow(SetDeliveryCompleteBillForceForm, SetDeliveryCompleteBillForce_Closed);
        }

        /// <summary>
        /// Событие закрытия формы подробного просмотра
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SetDeliveryCompleteBillForce_Closed(object sender, EventArgs e)
        {
            // A success flag of false covers both a cancel and a close without confirming.
            SetDeliveryCompleteBillForce Form = (SetDeliveryCompleteBillForce)sender;

            // Если накладная была отредактирована, то вывести сообщение
            if (Form.IsSetDeliveryCompleteBillForce == true)
            {
                this.WriteToOperationsJournal("Груз доставлен (без курьера): " + Form.ExecuteMessage);

                MessageBox.Show(Form.ExecuteMessage, "Груз доставлен (без курьера)");
                this.IsNeedRefreshGrid = true;
                CurrentBill = BillModel.GetByID(CurrentBill.ID);
                billDetailsShortCtrl.Init(CurrentBill);
            }
            else
            {
                this.WriteToOperationsJournal("Груз доставлен (без курьера): Операция отменена");
            }
        }

        #endregion

        #region  Внести ПОД

        private void ButtonDoInsertPOD_Click(object sender, RoutedEventArgs e)
        {
            // Opens the POD entry form for this bill.
            InsertPODBill InsertPODBillForm = new InsertPODBill(CurrentBill, CurrentUser);

            this.WriteToOperationsJournal("Внести ПОД " + CurrentBill.IDPub);

            this.ShowWindow(InsertPODBillForm, InsertPODBill_Closed);
        }

        /// <summary>
        /// Событие закрытия формы подробного просмотра
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void InsertPODBill_Closed(object sender, EventArgs e)
        {
            // On success, the same reload-and-refresh sequence as the other actions follows.
            InsertPODBill Form = (InsertPODBill)sender;

            // Если накладная была отредактирована, то вывести сообщение
            if (Form.IsInsertPODBill == true)
            {
                this.WriteToOperationsJournal("Внести ПОД: " + Form.ExecuteMessage);

                MessageBox.Show(Form.ExecuteMessage, "Внести ПОД");
                this.IsNeedRefreshGrid = true;
                CurrentBill = BillModel.GetByID(CurrentBill.ID);
                billDetailsShortCtrl.Init(CurrentBill);
            }
            else
            {
                this.WriteToOperationsJournal("Внести ПОД: Операция отменена");
            }
        }

        #endregion

        /// <summary>
        /// Has the same signature as EventHandler, which lets ShowWindow wrap it in one when
        /// subscribing to Closed.
        /// </summary>
        protected delegate void OpenedWindowClosingDelegate(object sender, EventArgs e);

        /// <summary>
        /// Список открытых дочерних окон
        /// </summary>
        protected List<Window> OpenedWindows;

        /// <summary>
        /// Добавить дочернее окно в список открытых
        /// </summary>
        /// <param name="window"></param>
        protected void ShowWindow(Window window, OpenedWindowClosingDelegate closingEventFunction)
        {
            // The list is created on first use, so it stays null until some child window has been
            // opened.
            if (this.OpenedWindows == null)
            {
                this.OpenedWindows = new List<Window>();
            }
            this.OpenedWindows.Add(window);
            // The close handler is attached before Show, and Show is non-modal, so this card stays
            // usable while the child window is open.
            window.Closed += new EventHandler(closingEventFunction);
            window.Show();
        }

        /// <summary>
        /// Закрыть все дочерние формы
        /// </summary>
        public void CloseOpenedWindows()
        {
            // Nothing happens if no child window was ever opened.
            if (this.OpenedWindows != null)
            {
                foreach (Window openedWindow in OpenedWindows)
                {
                    openedWindow.Close();
                }
            }
        }

        /// <summary>
        /// Записать действие пользователя в операторский журнал окна приема заявок AcceptRequests
        /// </summary>
        /// <param name="message">Сообщение</param>
        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                // Every message is prefixed with the internal bill ID. For example, ID 42 and
                // "Снят трэйс" give "Карточка накладной № 42: Снят трэйс".
                WriteToOperationsJournalEventArgs e = new WriteToOperationsJournalEventArgs("Карточка накладной № " + this.CurrentBill.ID + ": " + message);
                OnWriteToOperationsJournal(this, e);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the card also closes every child window opened through ShowWindow.
            this.CloseOpenedWindows();
        }


        /// <summary>
        /// Starts false and is set to true by every handler that changes the bill; nothing in this
        /// class resets it.
        /// </summary>
        public bool IsNeedRefreshGrid = false;




    }
}
