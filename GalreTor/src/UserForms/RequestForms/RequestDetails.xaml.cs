/*
 * Card window for one request. It fills the short details, the bills grid, history, comments,
 * trace and courier-task controls, and RequestModel.CheckPossibleAction for the current user
 * decides which controls are shown. Trace changes and a successful edit reload the request from
 * RequestModel, re-init the short details and set IsNeedRefreshGrid. Each action raises
 * OnWriteToOperationsJournal with a message prefixed by the request number. Windows opened from
 * the card are tracked in OpenedWindows and closed when the card unloads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DaltaNia.Model;
using DaltaNia.Data;
using GalreTor.UserControls.RequestControls;
using GalreTor.UserControls.Custom;
using GalreTor.UserControls.CourierTasksControls;

namespace GalreTor.UserForms.RequestForms
{
    /// <summary>
    /// Interaction logic for RequestDetails.xaml
    /// </summary>
    public partial class RequestDetails : Window
    {
        /// <summary>
        /// Текущая заявка
        /// </summary>
        protected Request CurrentRequest;

        /// <summary>
        /// Текущий пользователь
        /// </summary>
        protected User CurrentUser;

        /// <summary>
        /// Raised with WriteToOperationsJournalEventArgs as e, so subscribers read the text by
        /// casting e.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        /// <summary>
        /// Открытые из карточки окна
        /// </summary>
        protected List<Window> OpenedWindows;

        protected delegate void OpenedWindowClosingDelegate(object sender, EventArgs e);

        /// <summary>
        /// Tracks the window so Window_Unloaded can close it, hooks closingEventFunction to its
        /// Closed event, then shows it non-modally.
        /// </summary>
        protected void ShowWindow(Window window, OpenedWindowClosingDelegate closingEventFunction)
        {
            OpenedWindows.Add(window);
            window.Closed += new EventHandler(closingEventFunction);
            window.Show();
        }

        private void WriteToOperationsJournal(string message)
        {
            // With no subscriber the message is dropped.
            if (OnWriteToOperationsJournal != null)
            {
                // Example: for request 42 and "Снят трэйс" the text becomes "Карточка зявки № 42:
                // Снят трэйс".
                WriteToOperationsJournalEventArgs args = new WriteToOperationsJournalEventArgs("Карточка зявки № " + CurrentRequest.ID + ": " + message);
                OnWriteToOperationsJournal(this, args);
            }
        }

        /// <summary>
        /// Признак - нужно обновить сетку
        /// </summary>
        public bool IsNeedRefreshGrid = false;

        public RequestDetails(Request currentRequest, User currentUser)
        {
            InitializeComponent();

            OpenedWindows = new List<Window>();

            Title = Title + " №" + currentRequest.ID;
            CurrentRequest = currentRequest;
            CurrentUser = currentUser;

            // CurrentRequest must be assigned before these calls, because the bills grid query
            // reads its ID.
            requestDetailsShortCtrl.Init(CurrentRequest);
            dataGridBills.ItemsSource = GetDataGridBillsBindCollection();
            viewHistoryCtrl.Init(HistoryScope.Request, CurrentRequest);
            viewCommentsCtrl.Init(CommentsScope.Request, CurrentRequest, CurrentUser);
            // If both the SetTrace and RemoveTrace checks pass, the second block wins and only the
            // remove control is shown. If neither passes, both controls keep their XAML visibility
            // and are never initialised.
            if (RequestModel.CheckPossibleAction(CurrentRequest, RequestAvaliableActions.SetTrace, CurrentUser.UserID))
            {
                setTraceCtrl.Visibility = System.Windows.Visibility.Visible;
                setTraceCtrl.Init(TraceScope.Request, CurrentRequest, CurrentUser);
                removeTraceCtrl.Visibility = System.Windows.Visibility.Hidden;
            }

            if (RequestModel.CheckPossibleAction(CurrentRequest, RequestAvaliableActions.RemoveTrace, CurrentUser.UserID))
            {
                setTraceCtrl.Visibility = System.Windows.Visibility.Hidden;
                removeTraceCtrl.Visibility = System.Windows.Visibility.Visible;
                removeTraceCtrl.Init(TraceScope.Request, CurrentRequest, CurrentUser);
            }

            // These handlers are attached whether or not the trace controls were initialised.
            setTraceCtrl.TraceSetted += new EventHandler(setTraceCtrl_TraceSetted);
            removeTraceCtrl.TraceRemoved += new EventHandler(removeTraceCtrl_TraceRemoved);
            ButtonDoEdit.IsEnabled = RequestModel.CheckPossibleAction(CurrentRequest, RequestAvaliableActions.Edit, CurrentUser.UserID);

            // Shows either the creation control, initialised with a null third argument, or the
            // task summary, never both. The creation control is collapsed rather than hidden, so
            // it takes no layout space.
            if (RequestModel.CheckPossibleAction(CurrentRequest, RequestAvaliableActions.SetCourierTask, CurrentUser.UserID))
            {
                courierTasksDetailsShortCtrl.Visibility = Visibility.Hidden;
                createCourierTaskFenceCtrl.Visibility = Visibility.Visible;
                createCourierTaskFenceCtrl.Init(CurrentRequest, CurrentUser, null);
                createCourierTaskFenceCtrl.CourierTaskCreated += new EventHandler(createCourierTaskFenceCtrl_CourierTaskCreated);
            }
            else
            {
                courierTasksDetailsShortCtrl.Visibility = Visibility.Visible;
                createCourierTaskFenceCtrl.Visibility = Visibility.Collapsed;
                courierTasksDetailsShortCtrl.Init(CurrentRequest, CourierTaskObjectScope.Request);
            }

            viewCommentsCtrl.CommentAdded += new EventHandler(viewCommentsCtrl_CommentAdded);
        }

        protected void createCourierTaskFenceCtrl_CourierTaskCreated(object sender, EventArgs e)
        {
            WriteToOperationsJournal("Задача курьеру на доставку создана");
        }

        protected void viewCommentsCtrl_CommentAdded(object sender, EventArgs e)
        {
            WriteToOperationsJournal("Комментарий добавлен");
        }

        /// <summary>
        /// Данные для грида артиклей
        /// </summary>
        /// <returns></returns>
        public List<RequestDetailsBillGridRow> GetDataGridBillsBindCollection()
        {
            List<RequestDetailsBillGridRow> retList = new List<RequestDetailsBillGridRow>();
            string statusColor;
            // Adds one row per bill found for the request. The System.Drawing status colour
            // becomes an HTML string the grid can bind, such as "#FF0000" or a name like "Red" for
            // a known colour.
            foreach (Bill row in BillModel.GetByRequestID(CurrentRequest.ID))
            {
                statusColor = System.Drawing.ColorTranslator.ToHtml(row.StatusColor);
                retList.Add(new RequestDetailsBillGridRow(row.ID, row.IDPub, row.CreateDate, row.StatusName, statusColor, row.PlaceToNameShort, row.ContactAddress, row.ContactName, row.CargoTypeName, row.Weight));
            }

            return retList;
        }

        /// <summary>
        /// After a trace is set the two controls swap. The request is reloaded so the short details
        /// and the remove control see the new state, and the owner is flagged to refresh its grid.
        /// </summary>
        protected void setTraceCtrl_TraceSetted(object sender, EventArgs e)
        {
            setTraceCtrl.Visibility = Visibility.Hidden;
            removeTraceCtrl.Visibility = Visibility.Visible;

            IsNeedRefreshGrid = true;
            CurrentRequest = RequestModel.GetById(CurrentRequest.ID);
            requestDetailsShortCtrl.Init(CurrentRequest);
            removeTraceCtrl.Init(TraceScope.Request, CurrentRequest, CurrentUser);
            WriteToOperationsJournal("Назначен трэйс");
        }

        /// <summary>
        /// Mirror of setTraceCtrl_TraceSetted: the controls swap back and the reloaded request goes
        /// to the set control.
        /// </summary>
        protected void removeTraceCtrl_TraceRemoved(object sender, EventArgs e)
        {
            removeTraceCtrl.Visibility = Visibility.Hidden;
            setTraceCtrl.Visibility = Visibility.Visible;

            IsNeedRefreshGrid = true;
            CurrentRequest = RequestModel.GetById(CurrentRequest.ID);
            requestDetailsShortCtrl.Init(CurrentRequest);
            setTraceCtrl.Init(TraceScope.Request, CurrentRequest, CurrentUser);
            WriteToOperationsJournal("Снят трэйс");
        }

        /// <summary>
        /// The journal entry is written when the edit window opens; EditRequest_Closed later writes
        /// the outcome.
        /// </summary>
        private void ButtonDoEdit_Click(object sender, RoutedEventArgs e)
        {
            EditRequest win = new EditRequest(CurrentUser, CurrentRequest);
            WriteToOperationsJournal("Изменить заявку " + CurrentRequest.ID);
            ShowWindow(win, EditRequest_Closed);
        }

        protected void EditRequest_Closed(object sender, EventArgs e)
        {
            // sender is the EditRequest that ButtonDoEdit_Click passed to ShowWindow, so the cast
            // holds.
            EditRequest win = (EditRequest)sender;
            // Only a successful edit reloads the request and flags a grid refresh; any other close
            // is journaled as cancelled.
            if (win.IsEditSuccess == true)
            {
                WriteToOperationsJournal("Изменить заявку: " + win.ExecuteMessage);
                MessageBox.Show(win.ExecuteMessage, "Изменить заявку");
                IsNeedRefreshGrid = true;
                CurrentRequest = RequestModel.GetById(CurrentRequest.ID);
                requestDetailsShortCtrl.Init(CurrentRequest);
            }
            else
            {
                WriteToOperationsJournal("Изменить заявку: Операция отменена");
            }
        }

        //На закрытии окна, закрыть все окна, которые открыты
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            WriteToOperationsJournal("Закрытие карточки заявки");
            // The card's own journal entry comes first; closing a child then runs that child's
            // Closed handler, which may journal as well.
            foreach (Window window in OpenedWindows)
            {
                window.Close();   
            }
        }
    }

    /// <summary>
    /// Flat row for the bills grid: the colour is already an HTML string, and the weight may be
    /// null.
    /// </summary>
    public class RequestDetailsBillGridRow
    {
        public RequestDetailsBillGridRow(int id, string idPub, DateTime createDate, string billStatus, string billStatusColor, string placeToName, string address, string contactName, string cargoType, double? weight)
        {
            PlaceToName = placeToName;
            Address = address;
            ContactName = contactName;
            CargoType = cargoType;
            Weight = weight;
            ID = id;
            IDPub = idPub;
            CreateDate = createDate;
            BillStatus = billStatus;
            BillStatusColor = billStatusColor;
        }

        public int ID { get; set; }
        public string IDPub { get; set; }
        public DateTime CreateDate { get; set; }
        public string BillStatus { get; set; }
        public string BillStatusColor { get; set; }
        public string PlaceToName { get; set; }
        public string Address { get; set; }
        public string ContactName { get; set; }
        public string CargoType { get; set; }
        public double? Weight { get; set; }
    }
}
