/*
 * Shows a journal of requests in a WPF grid, filtered by a date range, statuses, departure and
 * destination places and a search string, and opens windows and dialogs for actions on the
 * selected request. The constructor fills the filter controls from the current user and starts a
 * first refresh. RefreshGrid copies the filter values on the UI thread, GetGridViewBindCollection
 * runs on a BackgroundWorker to query, merge, filter and sort requests into rows, and
 * RefreshGrid_Complete binds them grouped by the chosen column. Modeless child windows are kept in
 * OpenedWindows so they can be closed together, and their close handlers refresh the grid when the
 * child reports a change. User actions and refresh progress are reported through
 * OnWriteToOperationsJournal with a fixed journal prefix.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalreTor.UserForms.CourierTasksForms;
using GalreTor.UserForms.Custom;
using GalreTor.UserForms.RequestForms;
using GalreTor.UserControls.RequestControls.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace GalreTor.UserControls.RequestControls
{
    public partial class RequestJournal : UserControl
    {
        #region Members
        /// <summary>
        /// Текущий пользователь системы
        /// </summary>
        protected User CurrentUser;
        /// <summary>
        /// Наполнение таблицы заявок
        /// </summary>
        protected List<RequestJournalGridRow> BindColl;
        /// <summary>
        /// Overwritten by every RefreshGrid call and never cleared; RefreshGrid_Complete accepts
        /// results only from the worker this field holds at completion time.
        /// </summary>
        private System.ComponentModel.BackgroundWorker RefreshWorker;
        /// <summary>
        /// Событие вызываемое при создании записи в журнал действий пользователя
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;
        /// <summary>
        /// Ссылка на главное окно приложения
        /// </summary>
        protected MainWindow MainWindow;
        /// <summary>
        /// Открытые дочерние окна
        /// </summary>
        protected List<System.Windows.Window> OpenedWindows;
        #endregion

        #region Delegates
        /// <summary>
        /// Обработчик события закрытия окна
        /// </summary>
        protected delegate void OpenedWindowClosingDelegate(object sender, EventArgs e);
        /// <summary>
        /// Opens a child window modelessly and records it. The list is created on first use, so
        /// OpenedWindows stays null until a window has been shown, which is why CloseOpenedWindows
        /// checks for null.
        /// </summary>
        protected void ShowWindow(System.Windows.Window window, OpenedWindowClosingDelegate closingEventFunction)
        {
            if (OpenedWindows == null)
                OpenedWindows = new List<System.Windows.Window>();

            OpenedWindows.Add(window);
            // The handler gets the window as sender and casts it back to its concrete type, so
            // each handler must be paired with the matching window type. It is attached before
            // Show so no close is missed.
            window.Closed += new EventHandler(closingEventFunction);
            window.Show();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Закрыть все открытые дочерние формы
        /// </summary>
        public void CloseOpenedWindows()
        {
            if (OpenedWindows != null)
                foreach (System.Windows.Window window in OpenedWindows)
                {
                    // Closing raises each window's Closed handler, so handlers such as
                    // AddRequest_Closed or RequestDetails_Closed still run here and may start a
                    // refresh.
                    window.Close();
                }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Создать компонент журнала заявок
        /// </summary>
        /// <param name="currentUser">Текущий пользователь системы</param>
        public RequestJournal(User currentUser, MainWindow mainWindow)
        {
            // Must run first, because the Init methods and RefreshGrid use the named XAML
            // controls.
            InitializeComponent();

            this.MainWindow = mainWindow;
            // Set before InitMCPlacesFrom and InitMCPlacesTo, which read CurrentUser.UserInPlace.
            CurrentUser = currentUser;
            InitMCStatuses();
            InitMCPlacesFrom();
            InitMCPlacesTo();
            InitOther();

            // RefreshGrid casts comboBoxGroupBy.SelectedItem to ComboBoxItem, so the group-by
            // combo needs an initial selection by this point.
            RefreshGrid();
        }
        #endregion

        #region Events
        /// <summary>
        /// Событие при загрузке контрола на страницу
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Прочии элементы интерфеса
        /// </summary>
        protected void InitOther()
        {
            // Default window is 40 days back through today; GetGridViewBindCollection drops the
            // times, so the first search covers 41 whole days, from 00:00:00 of the first to
            // 23:59:59 of today.
            datePickerDateFrom.SelectedDate = DateTime.Today.AddDays(-40);
            datePickerDateTo.SelectedDate = DateTime.Today;
        }
        /// <summary>
        /// Инициализировать контрол выпадающего списка статусов
        /// </summary>
        protected void InitMCStatuses()
        {
            List<Status> bindColl = new List<Status>();
            List<Status> selectedItems = new List<Status>();

            // All request-scope statuses are offered; only those whose IsActive is true start
            // checked, the rest are listed but unchecked.
            foreach (var s in StatusModel.GetByScope(StatusScope.Request))
            {
                bindColl.Add(s);

                if (s.IsActive == true)
                {
                    selectedItems.Add(s);
                }
            }

            // ItemsSource is set before SelectedItems is filled, and the same Status instances go
            // into both, so each checked item is an element of the list.
            checkComboboxStatuses.ItemsSource = bindColl;

            foreach (var s in selectedItems)
            {
                checkComboboxStatuses.SelectedItems.Add(s);
            }
        }
        /// <summary>
        /// Инициализировать контрол выпадающего списка отправления
        /// </summary>
        protected void InitMCPlacesFrom()
        {
            List<UserInPlace> bindColl = new List<UserInPlace>();
            List<UserInPlace> selectedItems = new List<UserInPlace>();

            // Every place the user is linked to is both offered and checked. With no linked places
            // the combo is empty, the place queries run zero times, and only the user's own
            // requests from GetByUserID can appear.
            foreach (UserInPlace pl in CurrentUser.UserInPlace)
            {
                bindColl.Add(pl);
                selectedItems.Add(pl);
            }

            checkComboBoxPlacesFrom.ItemsSource = bindColl;

            foreach (var s in selectedItems)
            {
                checkComboBoxPlacesFrom.SelectedItems.Add(s);
            }
        }
        /// <summary>
        /// Инициализировать контрол выпадающего списка назначения
        /// </summary>
        protected void InitMCPlacesTo()
        {
            // Same source as the departure combo, but built into separate lists so the two
            // controls don't share a collection and are checked independently.
            List<UserInPlace> bindColl = new List<UserInPlace>();
            List<UserInPlace> selectedItems = new List<UserInPlace>();

            foreach (UserInPlace pl in CurrentUser.UserInPlace)
            {
                bindColl.Add(pl);
                selectedItems.Add(pl);
            }

            checkComboBoxPlacesTo.ItemsSource = bindColl;

            foreach (var s in selectedItems)
            {
                checkComboBoxPlacesTo.SelectedItems.Add(s);
            }
        }
        /// <summary>
        /// Обновление таблицы
        /// </summary>
        public void RefreshGrid()
        {
            // If the user clears either date picker, the refresh is skipped; InitOther sets both
            // dates before the first refresh.
            if (!datePickerDateFrom.SelectedDate.HasValue || !datePickerDateTo.SelectedDate.HasValue)
                return;
            // Logged before the worker starts; the matching completion entry, with the row count,
            // is written by RefreshGrid_Complete.
            WriteToOperationsJournal("Старт обновления таблицы заявок");
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            RefreshWorker = worker;
            worker.DoWork += RefreshGrid_InProgress;
            worker.RunWorkerCompleted += RefreshGrid_Complete;

            // Filter values are read here on the UI thread and packed into a dictionary for the
            // worker. Text is trimmed, so an empty box gives an empty string, not null. The place
            // and status lists passed on are the controls' SelectedItems collections themselves.
            string searchStr = textBoxSearchStr.Text.Trim();
            DateTime from = datePickerDateFrom.SelectedDate.Value;
            DateTime to = datePickerDateTo.SelectedDate.Value;
            IList placesFrom = checkComboBoxPlacesFrom.SelectedItems;
            IList placesTo = checkComboBoxPlacesTo.SelectedItems;
            IList selectedStatuses = checkComboboxStatuses.SelectedItems;
            // The group key is the selected item's Tag trimmed, e.g. a Tag of " Client " becomes
            // "Client"; it is both the grouping property name and, uppercased, the sort selector.
            var groupByVal = ((ComboBoxItem)comboBoxGroupBy.SelectedItem).Tag;
            string groupBy = groupByVal.ToString().Trim();
            // Keys must match the ones RefreshGrid_InProgress reads, or its lookups throw
            // KeyNotFoundException.
            Dictionary<string, object> dowork_arg = new Dictionary<string, object>();
            dowork_arg.Add("SearchStr", searchStr);
            dowork_arg.Add("From", from);
            dowork_arg.Add("To", to);
            dowork_arg.Add("PlacesFrom", placesFrom);
            dowork_arg.Add("PlacesTo", placesTo);
            dowork_arg.Add("SelectedStatuses", selectedStatuses);
            dowork_arg.Add("GroupBy", groupBy);

            // Each call starts a new BackgroundWorker. If refreshes overlap, only the completion of
            // the latest one rebinds the grid.
            worker.RunWorkerAsync(dowork_arg);
        }
        /// <summary>
        /// Обновление таблицы
        /// </summary>
        protected void RefreshGrid_InProgress(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on the worker thread. An exception here, including one from the data queries,
            // is caught by BackgroundWorker and reaches RefreshGrid_Complete as e.Error.
            Dictionary<string, object> arg = (Dictionary<string, object>)e.Argument;

            string searchStr = (string)arg["SearchStr"];
            DateTime from = (DateTime)arg["From"];
            DateTime to = (DateTime)arg["To"];
            IList placesFrom = (IList)arg["PlacesFrom"];
            IList placesTo = (IList)arg["PlacesTo"];
            IList selectedStatuses = (IList)arg["SelectedStatuses"];
            string groupBy = (string)arg["GroupBy"];

            List<RequestJournalGridRow> bindColl = GetGridViewBindCollection(searchStr, from, to, placesFrom, placesTo, selectedStatuses, groupBy);
            
            // The rows are handed to RefreshGrid_Complete through the worker result.
            e.Result = bindColl;
        }
        /// <summary>
        /// Обновление таблицы (завершение)
        /// </summary>
        protected void RefreshGrid_Complete(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A completion from any earlier worker is dropped, so a slower, older refresh can't
            // replace rows produced by a newer one.
            if (sender != RefreshWorker)
            {
                return;
            }
            // e.Result is read only when Error is null, because reading it after a failure throws.
            // On error nothing is rebound and no completion entry is written, so the grid keeps
            // its previous rows.
            if (e.Error == null)
            {
                // Read again from the combo at completion time, so grouping follows the selection
                // current now, while the sort used the value captured when the refresh started.
                var groupByVal = ((ComboBoxItem)comboBoxGroupBy.SelectedItem).Tag;
                string groupBy = groupByVal.ToString().Trim();

                BindColl = (List<RequestJournalGridRow>)e.Result;
                // PropertyGroupDescription treats the key as a property name on
                // RequestJournalGridRow, so each combo Tag must name such a property. Groups
                // follow the order in which their first items occur, so sorting by the same key
                // orders the groups.
                ListCollectionView theView = new ListCollectionView(BindColl);
                theView.GroupDescriptions.Add(new PropertyGroupDescription(groupBy));

                dataGridRequests.ItemsSource = theView;
                WriteToOperationsJournal("Обновление таблицы заявок завершено. Найдено заявок:" + BindColl.Count);
            }
        }
        /// <summary>
        /// Обработчик события нажатия кнопки начала поиска
        /// </summary>
        private void buttonDoSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshGrid();
        }
        /// <summary>
        /// Получить наполнение грида
        /// </summary>
        public List<RequestJournalGridRow> GetGridViewBindCollection(string searchStr, DateTime from, DateTime to, IList placesFrom, IList placesTo, IList selectedStatuses, string groupBy)
        {
            // Start of the elapsed-time measurement that ends after the rows are built.
            DateTime dtPrepare = DateTime.Now;

            int userId = CurrentUser.UserID;
            // Widens the range to whole days: a From value at 14:30 becomes 00:00:00 of that day,
            // and a To value at any time becomes 23:59:59 of its day.
            DateTime rFrom = new DateTime(from.Year, from.Month, from.Day, 0, 0, 0);
            DateTime rTo = new DateTime(to.Year, to.Month, to.Day, 23, 59, 59);

            string selectedStatusesIDsStr = string.Empty;
            var selectedStatusIDs = new List<int>();

            // Every selected item is cast to Status. With IDs 3, 7 and 12 the string becomes
            // "3;7;12;" and the trailing separator is cut below, giving "3;7;12".
            foreach (Status s in selectedStatuses)
            {
                selectedStatusIDs.Add(s.ID);

                selectedStatusesIDsStr += s.ID + ";";
            }

            // With no selected status the string stays empty and is not cut, so Substring never
            // gets a negative length.
            if (selectedStatusesIDsStr != string.Empty)
                selectedStatusesIDsStr = selectedStatusesIDsStr.Substring(0, selectedStatusesIDsStr.Length - 1);

            // Administrators see every request of the queried places with a selected status; other
            // users see only those whose agent is one of the agents returned for them here.
            bool isAdmin = CurrentUser.IsUserInRole(RoleArticul.Administrator);
            var currUserAgents = ContragentModel.GetByUserId(userId, ContragentType.Agent, false, false);

            List<Request> listAll = null;
            // Base set: the requests GetByUserID returns for this user, with a selected status. No
            // date range is passed here, so the date filter further down also trims this set. With
            // no status checked, this and every later query come back empty.
            listAll = RequestModel.GetByUserID(userId).Where(p => selectedStatusIDs.Contains(p.StatusID)).ToList();

            /// Места отправления, которым пользователь привязан
            List<Request> listFrom = new List<Request>();

            // First pass: one GetByPlaceFrom call per checked departure place, with its ID, scope
            // and the day-aligned range.
            foreach (var pl in placesFrom)
            {
                UserInPlace userInPlace = (UserInPlace)pl;
                int placeId = userInPlace.PlaceID;
                RegionsBindingScope placeScope = userInPlace.PlaceScope;

                if (isAdmin == true)
                {
                    listFrom.AddRange(RequestModel.GetByPlaceFrom(placeId, placeScope, rFrom, rTo).Where(p => selectedStatusIDs.Contains(p.StatusID)).ToList());
                }
                else
                {
                    // A request without AgentID is dropped for non-admins; otherwise its agent
                    // must be found by ID in currUserAgents.
                    listFrom.AddRange(RequestModel.GetByPlaceFrom(placeId, placeScope, rFrom, rTo)
                    .Where(p => selectedStatusIDs.Contains(p.StatusID) && p.AgentID.HasValue &&
           currUserAgents.Find(s => s.ID == p.AgentID.Value) != null).ToList());
                }
            }

            /// Места назначения, которым пользователь привязан
            foreach (var plf in placesFrom)
            {
                // Second pass queries every departure and destination pair: with 2 departure and 3
                // destination places checked it makes 6 calls, on top of 2 and 3 calls in the
                // other passes, 11 in all. All passes add into listFrom, so one request can appear
                // there several times.
                UserInPlace inPlaceFrom = (UserInPlace)plf;
                int placeTFromId = inPlaceFrom.PlaceID;
                RegionsBindingScope placeFromScope = inPlaceFrom.PlaceScope;

                foreach (var plt in placesTo)
                {
                    UserInPlace inPlaceTo = (UserInPlace)plt;
                    int placeToId = inPlaceTo.PlaceID;
                    RegionsBindingScope placeToScope = inPlaceTo.PlaceScope;

                    if (isAdmin == true)
                    {
                        listFrom.AddRange(RequestModel.GetByPlaceFromAndPlaceTo(placeTFromId, placeFromScope, placeToId, placeToScope, rFrom, rTo).Where(p => selectedStatusIDs.Contains(p.StatusID)).ToList());
                    }
                    else
                    {
                        listFrom.AddRange(RequestModel.GetByPlaceFromAndPlaceTo(placeTFromId, placeFromScope, placeToId, placeToScope, rFrom, rTo)
                            .Where(p => selectedStatusIDs.Contains(p.StatusID) && p.AgentID.HasValue && 
                    currUserAgents.Find(s => s.ID == p.AgentID.Value) != null).ToList());
                    }
                }
            }

            /// Места назначения, которым пользователь привязан
            foreach (var pl in placesTo)
            {
                // Third pass: one GetByPlaceTo call per checked destination place, with the same
                // admin and agent filtering as the other passes.
                UserInPlace userInPlace = (UserInPlace)pl;
                int placeId = userInPlace.PlaceID;
                RegionsBindingScope placeScope = userInPlace.PlaceScope;

                if (isAdmin == true)
                {
                    listFrom.AddRange(RequestModel.GetByPlaceTo(placeId, placeScope, rFrom, rTo).Where(p => selectedStatusIDs.Contains(p.StatusID)).ToList());
                }
                else
                {
                    listFrom.AddRange(RequestModel.GetByPlaceTo(placeId, placeScope, rFrom, rTo)
                    .Where(p => selectedStatusIDs.Contains(p.StatusID) && p.AgentID.HasValue && 
                currUserAgents.Find(s => s.ID == p.AgentID.Value) != null).ToList());
                }
            }

            List<int> listAllID = new List<int>();

            List<Request> lResult = new List<Request>();

            // The user's own requests go in first, then listFrom requests whose ID isn't present
            // yet. For listAll IDs 5 and 8 and listFrom IDs 8, 9, 9 the result is 5, 8, 9, keeping
            // the first object seen for each ID.
            foreach (Request rq in listAll)
            {
                lResult.Add(rq);
                listAllID.Add(rq.ID);
            }

            if (listFrom != null)
            {
                foreach (Request rq in listFrom)
                {
                    if (!listAllID.Contains(rq.ID))
                    {
                        lResult.Add(rq);
                        listAllID.Add(rq.ID);
                    }
                }
            }

            // Matches the name case-insensitively or any digits of the ID; uppercasing leaves
            // digits unchanged, so "12" matches IDs 12, 120 and 312. An empty string is contained
            // in every name, so an empty search keeps all rows.
            if (searchStr != null)
                lResult = lResult.Where(p => p.Name.ToUpper().Contains(searchStr.ToUpper().Trim()) || p.ID.ToString().Contains(searchStr.ToUpper().Trim())).ToList();

            if (groupBy != null)
            {
                // The key is compared uppercased, so case in the Tag doesn't matter. Status,
                // creation date, priority and fence-expired display sort descending; client and
                // departure names sort ascending; any other key leaves the merge order.
                switch (groupBy.ToUpper())
                {
                    case "REQUESTSTATUS":
                        lResult = lResult.OrderByDescending(p => p.StatusID).ToList();
                        break;
                    case "CREATEDATESHORT":
                        lResult = lResult.OrderByDescending(p => p.CreateDate).ToList();
                        break;
                    case "ISHIGHPRIORITY":
                        lResult = lResult.OrderByDescending(p => p.IsHighPriority).ToList();
                        break;
                    case "CLIENT":
                        lResult = lResult.OrderBy(p => p.ClientName).ToList();
                        break;
                    case "FROM":
                        lResult = lResult.OrderBy(p => p.FromName).ToList();
                        break;
                    case "ISFENCEEXPIREDDISPLAY":
                        lResult = lResult.OrderByDescending(p => p.IsFenceExpiredDisplay).ToList();
                        break;
                }
            }
            else
            {
                lResult = lResult.OrderByDescending(p => p.StatusID).ToList();
            }

            var roles = CurrentUser.Roles;
            // Inclusive on both ends; this is what limits the base set from GetByUserID to the
            // chosen days.
            lResult = lResult.Where(p => p.CreateDate >= rFrom && p.CreateDate <= rTo).ToList();

            List<RequestJournalGridRow> bind = new List<RequestJournalGridRow>();

            foreach (var r in lResult)
            {
                string agentName = string.Empty;

                // The status color is turned into an HTML color string for the row to carry.
                string colorVal = ColorTranslator.ToHtml(r.StatusColor);

                // "D6" pads the number to at least six digits: 42 becomes "000042", while 1234567
                // keeps all seven. The row also keeps the Request itself, which the menu and
                // double-click handlers read back.
                bind.Add(new RequestJournalGridRow(r.ID, r.ID.ToString("D6"), r.Name, r.ClientName, r.StatusName, colorVal, r.FromName, r.CreateDate,
                    r.IsHighPriorityStr, r.LastExecuteStatusDisplay, r.LoadingDateTime, r.ContactAddress, r.IsFenceExpired, r.IsFenceExpiredDisplay,
                       r.AgentName, r));
            }
            // Elapsed build time in milliseconds and seconds; 1.5 s gives 1500 and 1.5.
            DateTime dtProcess = DateTime.Now;
            double mSecs = (dtProcess - dtPrepare).TotalMilliseconds;
            double secs = (dtProcess - dtPrepare).TotalSeconds;

            return bind;
        }
        /// <summary>
        /// Обработчик события нажатия кнопки создания новой заявки
        /// </summary>
        private void buttonCreateRequest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WriteToOperationsJournal("Создать новую заявку");
            // Opened modelessly; the result is handled in AddRequest_Closed when the window
            // closes.
            AddRequest f = new AddRequest(CurrentUser);
            ShowWindow(f, AddRequest_Closed);
        }
        /// <summary>
        /// Обработчик события закрытия окна создания заявки
        /// </summary>
        protected void AddRequest_Closed(object sender, EventArgs e)
        {
            // The grid is refreshed only when the window reports that a request was created; any
            // other close is logged as cancelled.
            var f = (AddRequest)sender;
            if (f.IsRequestCreated)
            {
                System.Windows.MessageBox.Show(f.ExecuteMessage, "Создать заявку");
                WriteToOperationsJournal("Создать заявку: " + f.ExecuteMessage);
                RefreshGrid();
            }
            else
            {
                WriteToOperationsJournal("Создать заявку: Операция отменена");
            }
        }
        /// <summary>
        /// Обработчик события нажатия на контекстное меню "посмотреть детали заявки"
        /// </summary>
        private void dataGridRequestsContextMenu_Details_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Walks from the clicked item to its menu and the menu's PlacementTarget to reach the
            // grid, so the menu must be the item's direct Parent. SelectedCells[0] exists because
            // the menu is cancelled when nothing is selected.
            System.Windows.Controls.MenuItem mi = (System.Windows.Controls.MenuItem)sender;
            System.Windows.Controls.ContextMenu cm = (System.Windows.Controls.ContextMenu)mi.Parent;
            System.Windows.Controls.DataGrid dg = (System.Windows.Controls.DataGrid)cm.PlacementTarget;

            RequestJournalGridRow c = (RequestJournalGridRow)dg.SelectedCells[0].Item;

            WriteToOperationsJournal("Карточка заявки № " + c.Request.ID);

            RequestDetails f = new RequestDetails(c.Request, CurrentUser);
            // The details window's journal entries pass through the object/EventArgs overload,
            // which adds this journal's prefix before its text.
            f.OnWriteToOperationsJournal += WriteToOperationsJournal;
            ShowWindow(f, RequestDetails_Closed);
        }
        /// <summary>
        /// Обработчик события закрытия окна детального просмотра заявки
        /// </summary>
        protected void RequestDetails_Closed(object sender, EventArgs e)
        {
            var f = (RequestDetails)sender;
            // The details window decides whether the journal needs reloading; nothing is logged
            // here on close.
            if (f.IsNeedRefreshGrid)
            {
                RefreshGrid();
            }
        }

        /// <summary>
        /// Обработчик события двойного клика для перехода к детальному просмотру элемента
        /// </summary>
        private void dataGridRequests_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens details only when the element under the mouse sits directly in a DataGridCell,
            // so double-clicks on headers or empty grid space do nothing.
            var dependencyObject = e.MouseDevice.DirectlyOver;

            if (dependencyObject != null && dependencyObject is System.Windows.FrameworkElement)
            {
                var parent = ((System.Windows.FrameworkElement)dependencyObject).Parent;
                if (parent is System.Windows.Controls.DataGridCell)
                {
                    var grid = sender as System.Windows.Controls.DataGrid;
                    // Requires exactly one selected row; a multi-row selection opens nothing.
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        var rowview = grid.SelectedItem as RequestJournalGridRow;
                        if (rowview != null)
                        {
                            WriteToOperationsJournal("Карточка заявки № " + rowview.Request.ID);

                            RequestDetails f = new RequestDetails(rowview.Request, CurrentUser);
                            f.OnWriteToOperationsJournal += WriteToOperationsJournal;
                            ShowWindow(f, RequestDetails_Closed);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Обработчик события перед открытием контекстного меню
        /// </summary>
        private void dataGridRequests_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Cancelling the menu when no cell is selected guarantees that every menu handler
            // below can read SelectedCells[0].
            if (dataGridRequests.SelectedCells.Count == 0)
            {
                e.Handled = true;
                return;
            }

            RequestJournalGridRow c = (RequestJournalGridRow)dataGridRequests.SelectedCells[0].Item;
            Request rq = c.Request;

            var roles = CurrentUser.Roles;

            // Each item is enabled by CheckPossibleAction for the row's Request, as loaded by the
            // last refresh, and the user's roles; this runs on every opening, so it follows the
            // current selection.
            dataGridRequestsContextMenu_SetTaskFence.IsEnabled = RequestModel.CheckPossibleAction(rq, RequestAvaliableActions.SetCourierTask, roles);

            dataGridRequestsContextMenu_Edit.IsEnabled = RequestModel.CheckPossibleAction(rq, RequestAvaliableActions.Edit, roles);
            dataGridRequestsContextMenu_AddComment.IsEnabled = RequestModel.CheckPossibleAction(rq, RequestAvaliableActions.AddComment, roles);
            dataGridRequestsContextMenu_SetAgent.IsEnabled = RequestModel.CheckPossibleAction(rq, RequestAvaliableActions.SetAgent, roles);
            dataGridRequestsContextMenu_SetTrace.IsEnabled = RequestModel.CheckPossibleAction(rq, RequestAvaliableActions.SetTrace, roles);
            dataGridRequestsContextMenu_RemoveTrace.IsEnabled = RequestModel.CheckPossibleAction(rq, RequestAvaliableActions.RemoveTrace, roles);
        }

        private void dataGridRequestsContextMenu_AddComment_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RequestJournalGridRow c = (RequestJournalGridRow)dataGridRequests.SelectedCells[0].Item;
            Request rq = c.Request;

            WriteToOperationsJournal("Добавить комментарий к заявке " + rq.ID);
            // Modal; on success the result is logged and shown, but the grid is not refreshed.
            AddCommentDialog f = new AddCommentDialog(CommentsScope.Request, rq, CurrentUser);
            f.ShowDialog();

            // DialogResult is nullable; null or false both count as cancelled.
            if (f.DialogResult.HasValue == true && f.DialogResult.Value == true)
            {
                WriteToOperationsJournal("Добавить комментарий: " + f.ExecuteMessage);
                System.Windows.MessageBox.Show(f.ExecuteMessage, "Добавить комментарий");
            }
            else
            {
                WriteToOperationsJournal("Добавить комментарий: Операция отменена");
            }
        }

        /// <summary>
        /// Обработчик события нажатия на контекстное меню "редактировать заявку"
        /// </summary>
        private void dataGridRequestsContextMenu_Edit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RequestJournalGridRow c = (RequestJournalGridRow)dataGridRequests.SelectedCells[0].Item;
            Request rq = c.Request;

            // Opened modelessly like the create window; EditRequest_Closing refreshes only when
            // the edit succeeded.
            EditRequest f = new EditRequest(CurrentUser, rq);
            WriteToOperationsJournal("Изменить заявку " + rq.ID);
            ShowWindow(f, EditRequest_Closing);
        }
        /// <summary>
        /// Обработчик события закрытия окна редактирования заявки
        /// </summary>
        protected void EditRequest_Closing(object sender, EventArgs e)
        {
            var f = (EditRequest)sender;
            if (f.IsEditSuccess)
            {
                WriteToOperationsJournal("Изменить заявку: " + f.ExecuteMessage);
                System.Windows.MessageBox.Show(f.ExecuteMessage, "Изменить заявку");
                RefreshGrid();
            }
            else
            {
                WriteToOperationsJournal("Изменить заявку: Операция отменена");
            }
        }

        /// <summary>
        /// Обработчик события нажатия на контекстное меню "назначить трейс"
        /// </summary>
        private void dataGridRequestsContextMenu_SetTrace_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RequestJournalGridRow c = (RequestJournalGridRow)dataGridRequests.SelectedCells[0].Item;
            Request rq = c.Request;

            // Modal; a confirmed result triggers a refresh so the grid reflects the change.
            SetTraceDialog f = new SetTraceDialog(TraceScope.Request, rq, CurrentUser);

            WriteToOperationsJournal("Назначить трэйс к заявке " + rq.ID);
            f.ShowDialog();

            if (f.DialogResult.HasValue == true && f.DialogResult.Value == true)
            {
                WriteToOperationsJournal("Назначить трэйс: " + f.ExecuteMessage);
                System.Windows.MessageBox.Show(f.ExecuteMessage, "Назначить трэйс");
                RefreshGrid();
            }
            else
            {
                WriteToOperationsJournal("Назначить трэйс: Операция отменена");
            }
        }

        /// <summary>
        /// Обработчик события нажатия на контекстное меню "Снятия трейса"
        /// </summary>
        private void dataGridRequestsContextMenu_RemoveTrace_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RequestJournalGridRow c = (RequestJournalGridRow)dataGridRequests.SelectedCells[0].Item;
            Request rq = c.Request;

            // Same flow as setting a trace: modal dialog, then log, message and refresh only on
            // confirmation.
            RemoveTraceDialog f = new RemoveTraceDialog(TraceScope.Request, rq, CurrentUser);

            WriteToOperationsJournal("Снять трэйс к заявке " + rq.ID);
            f.ShowDialog();

            if (f.DialogResult.HasValue == true && f.DialogResult.Value == true)
            {
                WriteToOperationsJournal("Снять трэйс: " + f.ExecuteMessage);
                System.Windows.MessageBox.Show(f.ExecuteMessage, "Снять трэйс");
                RefreshGrid();
            }
            else
            {
                WriteToOperationsJournal("Снять трэйс: Операция отменена");
            }
        }
        /// <summary>
        /// Обработчик события нажатия на контекстное меню "Назначить задачу курьеру на забор"
        /// </summary>
        private void dataGridRequestsContextMenu_SetTaskFence_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RequestJournalGridRow c = (RequestJournalGridRow)dataGridRequests.SelectedCells[0].Item;
            Request rq = c.Request;
            // Modal; success is logged and shown, with no grid refresh afterwards.
            CreateCourierTaskFenceDIalog f = new CreateCourierTaskFenceDIalog(rq, CurrentUser);

            WriteToOperationsJournal("Назначить задачу курьеру на забор к заявке " + rq.ID);
            f.ShowDialog();

            if (f.DialogResult.HasValue == true && f.DialogResult.Value == true)
            {
                WriteToOperationsJournal("Задача курьеру на забор: " + f.ExecuteMessage);
                System.Windows.MessageBox.Show(f.ExecuteMessage, "Назначить задачу курьеру");
            }
            else
            {
                WriteToOperationsJournal("Задача курьеру на забор: Операция отменена");
            }
        }
        /// <summary>
        /// Обработчик события нажатия на контекстное меню "Назначить агента"
        /// </summary>
        private void dataGridRequestsContextMenu_SetAgent_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RequestJournalGridRow c = (RequestJournalGridRow)dataGridRequests.SelectedCells[0].Item;
            Request rq = c.Request;
            // Modal; success is logged and shown, with no grid refresh afterwards.
            SetAgent f = new SetAgent(rq, CurrentUser);

            WriteToOperationsJournal("Назначить агента к заявке " + rq.ID);
            f.ShowDialog();

            if (f.DialogResult.HasValue == true && f.DialogResult.Value == true)
            {
                WriteToOperationsJournal("Назначить агента: " + f.ExecuteMessage);
                System.Windows.MessageBox.Show(f.ExecuteMessage, "Назначить агента");
            }
            else
            {
                WriteToOperationsJournal("Назначить агента: Операция отменена");
            }
        }
        /// <summary>
        /// Событие при выгрузке контрола
        /// </summary>
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Logged on every unload of the control.
            WriteToOperationsJournal("Закрытие журнала заявок");
        }

        private void WriteToOperationsJournal(string message)
        {
            // Without a subscriber the message is dropped. Each message gets the journal's prefix,
            // so entries from this control are told apart in the shared journal.
            if (OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs e = new WriteToOperationsJournalEventArgs("Журнал заявок: " + message);
                OnWriteToOperationsJournal.Invoke(this, e);
            }
        }

        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            // Adapter for child windows' journal events; the cast throws InvalidCastException for
            // any other EventArgs type. The child's text is passed on with this journal's prefix
            // added in front.
            WriteToOperationsJournalEventArgs arg = (WriteToOperationsJournalEventArgs)e;
            WriteToOperationsJournal(arg.Message);
        }

        private void textBoxSearchStr_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown fires before the TextBox handles the key, so Enter starts the same
            // refresh as the search button.
            if (e.Key == Key.Return)
                RefreshGrid();
        }
        #endregion
    }
}
