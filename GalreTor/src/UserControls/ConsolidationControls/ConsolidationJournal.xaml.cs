/*
 * Shows a paged, filtered and grouped list of consolidations for the current user, and opens the
 * windows and dialogs that act on them. RefreshGrid reads the filter controls on the UI thread and
 * packs them into a criteria dictionary for a BackgroundWorker. RefreshGrid_InProgress recounts
 * when the total is unknown and fetches one page; RefreshGrid_Complete binds the page through a
 * grouped view. Page, PageSize and TotalConsolidations are shared by the paging buttons and the
 * refresh, and a zero total forces a recount. Windows opened through ShowWindow report their
 * outcome in Closed handlers, which log it and usually reload the current page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;

using DaltaNia.Manager;
using DaltaNia.Data;
using DaltaNia.Model;

using GalreTor.UserForms.ConsolidationForms;
using GalreTor.UserForms.Custom;
using GalreTor.Utils;
using System.Windows.Data;

namespace GalreTor.UserControls.ConsolidationControls
{
    /// <summary>
    /// Логика взаимодействия для ConsolidationJournal.xaml
    /// </summary>
    public partial class ConsolidationJournal : UserControl
    {
        /// <summary>
        /// User whose ID and places drive the filters and data-access calls. It is assigned before
        /// InitializeComponent and is also read on the worker thread in RefreshGrid_InProgress.
        /// </summary>
        protected User CurrentUser;

        /// <summary>
        /// Raised with WriteToOperationsJournalEventArgs by the private WriteToOperationsJournal.
        /// When nothing is subscribed, messages are dropped.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        /// <summary>
        /// Rows per page. It starts at 50 in the constructor and is replaced from the Tag of the
        /// page-size combo box.
        /// </summary>
        protected int PageSize;
        /// <summary>
        /// Zero-based index of the page being shown. A full refresh resets it to 0.
        /// </summary>
        protected int Page;
        /// <summary>
        /// Count of distinct matching consolidations from the last completed refresh. Zero means
        /// unknown: a full refresh sets it to 0 so the worker recounts, while paging reuses the
        /// stored value and skips the count query.
        /// </summary>
        protected int TotalConsolidations;

        protected MainWindow ParentWindow;

        /// <summary>
        /// Rows of the page currently bound to the grid, replaced in RefreshGrid_Complete.
        /// </summary>
        private List<ConsolidationJournalGridRow> BindColl;
        /// <summary>
        /// The most recently started worker. RefreshGrid_Complete drops results from any other
        /// worker, so only the latest refresh reaches the grid when several overlap.
        /// </summary>
        private BackgroundWorker RefreshWorker;
        /// <summary>
        /// Every window opened through ShowWindow, kept so CloseOpenedWindows can close them. The
        /// list is created on first use, and entries are not removed when a window closes.
        /// </summary>
        protected List<Window> OpenedWindows = null;

        protected delegate void OpenedWindowClosingDelegate(object sender, System.EventArgs e);
        /// <summary>
        /// Opens a window non-modally, records it in OpenedWindows and attaches the given handler
        /// to its Closed event. That handler is where the caller learns the window's outcome,
        /// because Show returns at once.
        /// </summary>
        protected void ShowWindow(Window window, OpenedWindowClosingDelegate closingEventFunction )
        {
            if (OpenedWindows == null)
            {
                OpenedWindows = new List<Window>();
            }

            OpenedWindows.Add(window);

            window.Closed += new EventHandler( closingEventFunction );
            window.Show();
        }

        /// <summary>
        /// Closes every window recorded by ShowWindow. It does nothing when no window was ever
        /// opened.
        /// </summary>
        public void CloseOpenedWindows()
        {
            if ( OpenedWindows != null )
            {
                foreach ( Window window in OpenedWindows)
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Fills the filter defaults and then starts the first full refresh. CurrentUser is
        /// assigned before InitializeComponent, and the date pickers, status list and place list
        /// are all filled before RefreshGrid(true) reads them.
        /// </summary>
        public ConsolidationJournal(User currentUser, MainWindow parentWindow)
        {
            this.CurrentUser = currentUser;

            InitializeComponent();

            this.ParentWindow = parentWindow;

            buttonPrevPage.Content = "<"; ;
            buttonNextPage.Content = ">";
            this.PageSize = 50;

            // The dates must be set before RefreshGrid, which skips the refresh while either is
            // empty. By default the journal shows the last two months up to today.
            datePickerDateFrom.SelectedDate = DateTime.Today.AddMonths(-2);
            datePickerDateTo.SelectedDate = DateTime.Today;

            List<Status> statuses = new List<Status>();
            List<Status> selectedStatuses = new List<Status>();

            // Every status in the consolidation scope is listed, and only those marked active
            // start checked. Example: statuses A (active), B (inactive) and C (active) all appear,
            // with A and C checked.
            foreach (Status item in StatusModel.GetByScope(StatusScope.Consolidation))
            {
                Status status = (Status)item;
                statuses.Add(status);
                if (status.IsActive)
                {
                    selectedStatuses.Add(status);
                }
            }
            checkComboboxStatuses.ItemsSource = statuses;

            // The checked entries are the same Status instances that populate the list.
            foreach (Status item in selectedStatuses)
            {
                Status status = (Status)item;
                checkComboboxStatuses.SelectedItems.Add(status);
            }

            List<UserInPlace> uipsResult = new List<UserInPlace>();
            List<UserInPlace> uipsChecked = new List<UserInPlace>();

            // Every place bound to the user is both listed and checked, so by default the search
            // covers all of them. Later queries run once per checked place.
            foreach (UserInPlace uip in this.CurrentUser.UserInPlace)
            {
                UserInPlace elem = (UserInPlace)uip;
                uipsResult.Add(elem);
                uipsChecked.Add(elem);
            }

            checkComboBoxPlaces.ItemsSource = uipsResult;

            foreach (UserInPlace uip in uipsChecked)
            {
                UserInPlace elem = (UserInPlace)uip;
                checkComboBoxPlaces.SelectedItems.Add(elem);
            }

            // Full refresh: starts at page 0 with a fresh count.
            this.RefreshGrid(true);


        }

        /// <summary>
        /// Prefixes the message with this journal's label and raises OnWriteToOperationsJournal.
        /// Messages relayed from child windows also pass through here, so they carry the prefix in
        /// front of their own text.
        /// </summary>
        private void WriteToOperationsJournal(string message)
        {
            if (this.OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs args = new WriteToOperationsJournalEventArgs("Журнал консолидаций: " + message);
                this.OnWriteToOperationsJournal(this, args);
            }
        }

        /// <summary>
        /// Relay handler attached to child windows' OnWriteToOperationsJournal. It casts to
        /// WriteToOperationsJournalEventArgs, so any other EventArgs type throws
        /// InvalidCastException.
        /// </summary>
        private void WriteToOperationsJournal(Object sender, System.EventArgs e)
        {
            WriteToOperationsJournalEventArgs args = (WriteToOperationsJournalEventArgs)e;
            this.WriteToOperationsJournal(args.Message);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.WriteToOperationsJournal("Закрытие журнала консолидаций");
        }

        /// <summary>
        /// Opens the creation window non-modally and relays its log messages.
        /// AddConsolidation_Closed handles the outcome.
        /// </summary>
        private void buttonCreateConsolidation_Click(object sender, RoutedEventArgs e)
        {
            this.WriteToOperationsJournal("Создать новую консолидацию");;

            AddConsolidation window = new AddConsolidation(this.CurrentUser, this.ParentWindow);
            window.OnWriteToOperationsJournal += WriteToOperationsJournal;
            ShowWindow(window, AddConsolidation_Closed); 
        }

        /// <summary>
        /// Runs when the creation window closes. On success the message is shown and logged, and
        /// the list is fully refreshed (page 0, new count) because the total has changed; otherwise
        /// only a cancellation is logged.
        /// </summary>
        protected void AddConsolidation_Closed(Object sender, System.EventArgs e)
        {
            AddConsolidation window = (AddConsolidation)sender;
            if (window.IsConsolidationCreated)
            {
                MessageBox.Show(window.ExecuteMessage, "Создать консолидацию");
                this.WriteToOperationsJournal("Создать консолидацию: " + window.ExecuteMessage);
                RefreshGrid(true);
            }
            else
            {
                this.WriteToOperationsJournal("Создать консолидацию: Операция отменена");
            }
        }

        /// <summary>
        /// A new search starts again from page 0 and recounts.
        /// </summary>
        private void buttonDoSearch_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshGrid(true);
        }

        private void buttonNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves on only if the next page starts before the total. Example with 120 records and
            // 50 per page: from page 0, 50 < 120, so go to page 1; from page 1, 100 < 120, so go
            // to page 2; from page 2, 150 is not below 120, so the click is ignored.
            if (((this.Page * this.PageSize) + this.PageSize) < this.TotalConsolidations)
            {
                this.Page++;
                // Partial refresh keeps TotalConsolidations, so the worker skips the count query.
                this.RefreshGrid(false);
            }
        }

        private void buttonPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Page is zero-based, so nothing happens on the first page.
            if (this.Page > 0)
            {
                this.Page--;
                this.RefreshGrid(false);
            }
        }

        /// <summary>
        /// Reads the new size from the selected item's Tag. A non-ComboBoxItem, a missing Tag or
        /// non-numeric text throws, and the empty catch swallows it. Re-selecting the current size
        /// does nothing.
        /// </summary>
        private void comboBoxPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxPageSize.SelectedItem != null)
            {
                try
                {
                    int newPageSize = Convert.ToInt32((comboBoxPageSize.SelectedItem as ComboBoxItem).Tag.ToString());

                    if (newPageSize != this.PageSize)
                    {
                        this.PageSize = newPageSize;
                        this.WriteToOperationsJournal("Отображать по " + this.PageSize.ToString() + " записей на страницу");
                        // A new size changes the page count, so the refresh restarts at page 0.
                        this.RefreshGrid(true);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Обновление списка консолидаций
        /// </summary>
        public void RefreshGrid(bool isFullUpdate)
        {
            // If the user clears either date picker, the refresh is skipped. The constructor fills
            // both before its first RefreshGrid call.
            if (!this.datePickerDateFrom.SelectedDate.HasValue || !this.datePickerDateTo.SelectedDate.HasValue)
            {
                return;
            }
            // Logged for every refresh that gets past the date check, paging included.
            this.WriteToOperationsJournal("Старт обновления таблицы консолидаций");

            if (isFullUpdate)
            {
                // Full refresh: back to the first page, and the zero total makes
                // RefreshGrid_InProgress run the count query again.
                this.Page = 0;
                this.TotalConsolidations = 0;
            }

            // A new worker is created on every call. Storing it in RefreshWorker makes the result
            // of any earlier worker still running stale.
            BackgroundWorker bw = new BackgroundWorker();
            this.RefreshWorker = bw;
            bw.DoWork += new DoWorkEventHandler(this.RefreshGrid_InProgress);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RefreshGrid_Complete);

            // All control values are read here on the UI thread, because WPF controls cannot be
            // accessed from the worker thread. The worker only sees the criteria dictionary.
            string SearchStr = textBoxSearchStr.Text.Trim();

            DateTime From = this.datePickerDateFrom.SelectedDate.Value;
            DateTime To = this.datePickerDateTo.SelectedDate.Value;

            // The SelectedItems collections are passed on without copying here and are enumerated
            // later on the worker thread.
            System.Collections.IList PlacesSelectedItems = this.checkComboBoxPlaces.SelectedItems;
            System.Collections.IList StatusesSelectedItems = this.checkComboboxStatuses.SelectedItems;

            // comboBoxGroupBy must have a selected ComboBoxItem with a Tag, or this line throws
            // and no refresh starts. The trimmed Tag goes to the model as the grouping and later
            // names the row property used to group the grid.
            ComboBoxItem selectedGroupBy = (ComboBoxItem)this.comboBoxGroupBy.SelectedItem;
            string GroupBy = selectedGroupBy.Tag.ToString().Trim();

            Dictionary<string, Object> criteria = new Dictionary<string, Object>();
            criteria.Add("SearchStr", SearchStr);
            criteria.Add("From", From);
            criteria.Add("To", To);
            criteria.Add("Places", PlacesSelectedItems);
            criteria.Add("SelectedStatuses", StatusesSelectedItems);
            criteria.Add("GroupBy", GroupBy);
            // Carries the known count, or 0 after a full refresh, so the worker can decide whether
            // to recount.
            criteria.Add("Total", this.TotalConsolidations);
            criteria.Add("Page", this.Page);
            criteria.Add("PageSize", this.PageSize);

            // The result is returned by RefreshGrid_InProgress and stored in BindColl and bound to
            // the grid in RefreshGrid_Complete, which runs on the UI thread.
            bw.RunWorkerAsync(criteria);
        }

        /// <summary>
        /// Обновление списка консолидаций - выполняется в другом потоке
        /// </summary>
        protected void RefreshGrid_InProgress(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and unpacks the same keys that RefreshGrid added.
            Dictionary<string, Object> criteria = (Dictionary<string, Object>)e.Argument;
            string SearchStr = (string)criteria["SearchStr"];
            DateTime From = (DateTime)criteria["From"];
            DateTime To = (DateTime)criteria["To"];
            System.Collections.IList PlacesSelectedItems = (System.Collections.IList)criteria["Places"];
            System.Collections.IList StatusesSelectedItems = (System.Collections.IList)criteria["SelectedStatuses"];
            string GroupBy = (string)criteria["GroupBy"];

            int total = (int)criteria["Total"];
            // A zero total means unknown, so the count query runs. Paging passes in the earlier
            // total and skips it.
            if (total == 0)
            {
                total = CountAvaliableGridViewItems(this.CurrentUser.UserID, StatusesSelectedItems, PlacesSelectedItems, SearchStr, GroupBy, From, To);
            }

            // Page and PageSize come from the moment RefreshGrid ran, not from the fields now,
            // which the UI thread may have changed since.
            int Page = (int)criteria["Page"];
            int PageSize = (int)criteria["PageSize"];

            // The page rows come from a second, independent query, so the total and the rows are
            // separate reads of the data.
            List<ConsolidationJournalGridRow> result = GetGridViewBindCollection(this.CurrentUser.UserID, StatusesSelectedItems, PlacesSelectedItems, SearchStr, GroupBy, From, To, Page, PageSize);
            // The total and rows are handed to RefreshGrid_Complete through the worker result.
            e.Result = new object[] { total, result };
        }

        /// <summary>
        /// Обновление списка консолидаций - представлено в отдельном методе,
        /// для реализации функционала навигации по страницам
        /// </summary>
        public int CountAvaliableGridViewItems(int userId, System.Collections.IList selectedStatuses, System.Collections.IList places, string searchStr, string groupBy, DateTime from, DateTime to)
        {
            // A null grouping falls back to "Status".
            if (groupBy == null)
            {
                groupBy = "Status";
            }

            // The range is widened to whole days, from 00:00:00 on the first day to 23:59:59 on
            // the last. Example: picking 5 March 14:20 to 7 March gives 5 March 00:00:00 to 7
            // March 23:59:59.
            DateTime From = new DateTime(from.Year, from.Month, from.Day, 0, 0, 0);
            DateTime To = new DateTime(to.Year, to.Month, to.Day, 23, 59, 59);

            // searchStr must not be null, since Trim is called on it. A blank string is passed on
            // to the model as null.
            if (string.IsNullOrEmpty(searchStr.Trim()))
            {
                searchStr = null;
            }

            string statuses = string.Empty;

            // Status IDs are joined with ';' and the trailing separator is cut off. Example: IDs
            // 3, 5 and 7 give "3;5;7"; with nothing checked the string stays empty.
            foreach (Status status in selectedStatuses)
            {
                statuses = statuses + status.ID + ";";
            }
            if (statuses.Length > 0)
            {
                statuses = statuses.Substring(0, statuses.Length - 1);
            }

            // Administrators query with a null contragent filter. Everyone else passes the IDs of
            // their agent contragents, joined the same way as the statuses. Both values are
            // computed once, outside the place loop.
            bool isAdmin = RoleModel.IsUserInRole(userId, RoleArticul.Administrator);
            List<Contragent> userOfficeContragents = ContragentModel.GetByUserId(userId, ContragentType.Agent, false, false);

            string officeContragents = string.Empty;

            foreach (Contragent contragent in userOfficeContragents)
            {
                officeContragents = officeContragents + contragent.ID + ";";
            }
            if (officeContragents.Length > 0)
            {
                officeContragents = officeContragents.Substring(0, officeContragents.Length - 1);
            }

            List<Consolidation> result = new List<Consolidation>();

            // One query runs per checked place, using that place's ID and scope, and results are
            // appended in place order. With no place checked the list stays empty and the count is
            // 0.
            foreach (UserInPlace place in places)
            {
                int placeId = place.PlaceID;
                RegionsBindingScope placeScope = place.PlaceScope;

                if (isAdmin)
                {
                    result.AddRange(
                        ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(
                            From, To,
                            placeId, placeScope,
                            statuses, searchStr,
                            null,
                            null, null,
                            userId,
                            groupBy)
                        );
                }
                else
                {
                    result.AddRange(
                        ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(
                            From, To,
                            placeId, placeScope,
                            statuses, searchStr,
                            officeContragents,
                            null, null,
                            userId,
                            groupBy)
                        );
                }            

            }


            // A consolidation can come back from several places, so duplicates are dropped by ID
            // and the first occurrence is kept. Example: IDs 10 and 11 from one place and 11 and
            // 12 from another give 10, 11, 12 and a count of 3.
            List<int> consolidationIds = new List<int>();
            List<Consolidation> acceptedConsolidations = new List<Consolidation>();

            foreach ( Consolidation consolidation in result)
            {
                if ( !consolidationIds.Contains( consolidation.ID ))
                {
                    acceptedConsolidations.Add(consolidation);
                    consolidationIds.Add(consolidation.ID);
                }
            }



            // Returns the distinct count. GetGridViewBindCollection repeats the same filtering and
            // de-duplication, so the total is computed on the same basis as its pages.
            return acceptedConsolidations.Count;
        }

        /// <summary>
        /// Обновление списка консолидаций - представлено в отдельном методе,
        /// для реализации функционала навигации по страницам
        /// </summary>
        public List<ConsolidationJournalGridRow> GetGridViewBindCollection(int userId, System.Collections.IList selectedStatuses, System.Collections.IList places, string searchStr, string groupBy, DateTime from, DateTime to, int page, int pageSize)
        {
            // Everything up to the de-duplication mirrors CountAvaliableGridViewItems. A change to
            // the filters in one method needs the same change in the other, or the page count and
            // the rows will disagree.
            if (groupBy == null)
            {
                groupBy = "Status";
            }

            DateTime From = new DateTime(from.Year, from.Month, from.Day, 0, 0, 0);
            DateTime To = new DateTime(to.Year, to.Month, to.Day, 23, 59, 59);

            if (string.IsNullOrEmpty(searchStr.Trim()))
            {
                searchStr = null;
            }

            string statuses = string.Empty;

            foreach (Status status in selectedStatuses)
            {
                statuses = statuses + status.ID + ";";
            }
            if (statuses.Length > 0)
            {
                statuses = statuses.Substring(0, statuses.Length - 1);
            }

            bool isAdmin = RoleModel.IsUserInRole(userId, RoleArticul.Administrator);
            List<Contragent> userOfficeContragents = ContragentModel.GetByUserId(userId, ContragentType.Agent, false, false);

            string officeContragents = string.Empty;

            foreach (Contragent contragent in userOfficeContragents)
            {
                officeContragents = officeContragents + contragent.ID + ";";
            }
            if (officeContragents.Length > 0)
            {
                officeContragents = officeContragents.Substring(0, officeContragents.Length - 1);
            }

            // One query per checked place, appended in place order, exactly as in the count.
            List<Consolidation> result = new List<Consolidation>();

            foreach (UserInPlace place in places)
            {
                int placeId = place.PlaceID;
                RegionsBindingScope placeScope = place.PlaceScope;

                if (isAdmin)
                {
                    result.AddRange(
                        ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(
                            From, To,
                            placeId, placeScope,
                            statuses, searchStr,
                            null,
                            null, null,
                            userId,
                            groupBy)
                        );
                }
                else
                {
                    result.AddRange(
                        ConsolidationModel.GetByPlaceFromAndPlaceTo_StorekeeperJournal(
                            From, To,
                            placeId, placeScope,
                            statuses, searchStr,
                            officeContragents,
                            null, null,
                            userId,
                            groupBy)
                        );
                }


            }


            // Same ID-based de-duplication as in the count, keeping the first occurrence, so pages
            // are cut from the same ordered list of distinct consolidations.
            List<int> consolidationIds = new List<int>();
            List<Consolidation> acceptedConsolidations = new List<Consolidation>();

            foreach (Consolidation consolidation in result)
            {
                if (!consolidationIds.Contains(consolidation.ID))
                {
                    acceptedConsolidations.Add(consolidation);
                    consolidationIds.Add(consolidation.ID);
                }
            }

            List<ConsolidationJournalGridRow> items = new List<ConsolidationJournalGridRow>();

            // Both bounds are clamped, so GetRange never goes out of range. Example with 120
            // distinct rows and 50 per page: page 2 gives start 100 and count min(50, 20) = 20;
            // page 3 gives start 120 and count 0, an empty page.
            int start = Math.Min(page * pageSize, acceptedConsolidations.Count);
            int count = Math.Min(pageSize, acceptedConsolidations.Count - start);

            foreach (Consolidation consolidation in acceptedConsolidations.GetRange(start, count))
            {
                // Each consolidation on the page is wrapped in a grid row.
                items.Add(new ConsolidationJournalGridRow(consolidation));
            }

            return items;
        }

        /// <summary>
        /// Обновление списка консолидаций - по окончании запроса к базе
        /// 
        /// </summary>
        protected void RefreshGrid_Complete(Object sender, RunWorkerCompletedEventArgs e)
        {
            // Results from any worker other than the latest are ignored, so an older, slower query
            // cannot overwrite a newer result.
            if (sender != this.RefreshWorker)
            {
                return;
            }

            // When the worker threw, the grid, label and total stay as they were, and no message
            // is shown.
            if (e.Error == null)
            {
                object[] workerResult = (object[])e.Result;
                // The total is stored here, so the next page change reuses it without a count
                // query.
                this.TotalConsolidations = (int)workerResult[0];
                this.BindColl = (List<ConsolidationJournalGridRow>)workerResult[1];

                // Page count: divide and round half away from zero, then add one if records are
                // left over. Example: 120 records at 50 per page gives 2.4, rounded to 2, and 120
                // > 100 adds one, so 3 pages; 130 gives 2.6, rounded to 3, and 130 is not above
                // 150, so still 3.
                int pages = System.Convert.ToInt32(Math.Round((((double)this.TotalConsolidations / (double)this.PageSize)), MidpointRounding.AwayFromZero));
                if (this.TotalConsolidations > (pages * this.PageSize))
                {
                    pages++;
                }

                // Page is zero-based, so the label shows Page + 1. The N0 format writes the total
                // with the current culture's group separators.
                this.labelTotalConsolidations.Content = "Всего консолидаций: " + this.TotalConsolidations.ToString("N0") + " страница " + (this.Page + 1).ToString() + " из " + (pages);

                // The grouping is read again on completion, so it follows the current selection
                // even if the user changed it after the query started.
                ComboBoxItem selectedGroupBy = (ComboBoxItem)this.comboBoxGroupBy.SelectedItem;
                string GroupBy = selectedGroupBy.Tag.ToString().Trim();

                /*  these lines grouping grid table */
                ListCollectionView viewConsolidations = new ListCollectionView(BindColl);
                // Rows are grouped by the ConsolidationJournalGridRow property named by that Tag.
                viewConsolidations.GroupDescriptions.Add(new PropertyGroupDescription(GroupBy));

                this.dataGridConsolidations.ItemsSource = viewConsolidations;
                /*  /these lines grouping grid table */

                this.WriteToOperationsJournal("Обновление таблицы консолидаций завершено. Найдено консолидаций:" + BindColl.Count);
            }
        }

        #region DataGrid generic events
        /// <summary>
        /// Keeps the menu closed when no cell is selected; the menu handlers depend on this because
        /// they read SelectedCells[0]. Otherwise each action is enabled only when
        /// ConsolidationModel.CheckPossibleAction allows it for that consolidation. The Details and
        /// AddComment items are not toggled here.
        /// </summary>
        private void dataGridConsolidations_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            if (this.dataGridConsolidations.SelectedCells.Count == 0)
            {
                e.Handled = true;
                return;
            }

            // With several cells or rows selected, only the first cell's row decides which items
            // are enabled and which consolidation the menu acts on.
            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)this.dataGridConsolidations.SelectedCells[0].Item;
            Consolidation consolidation = selectedRow.Consolidation;

            List<Role> roles = this.CurrentUser.Roles;

            this.dataGridConsolidationContextMenu_Edit.IsEnabled = ConsolidationModel.CheckPossibleAction(consolidation, ConsolidationAvaliableActions.Edit);
            this.dataGridConsolidationContextMenu_SetRoute.IsEnabled = ConsolidationModel.CheckPossibleAction(consolidation, ConsolidationAvaliableActions.SelectRoute);
            this.dataGridConsolidationContextMenu_SetTransit.IsEnabled = ConsolidationModel.CheckPossibleAction(consolidation, ConsolidationAvaliableActions.SetTransit);
            this.dataGridConsolidationContextMenu_AcceptToStore.IsEnabled = ConsolidationModel.CheckPossibleAction(consolidation, ConsolidationAvaliableActions.AcceptToStore);
            this.dataGridConsolidationContextMenu_SetTrace.IsEnabled = ConsolidationModel.CheckPossibleAction(consolidation, ConsolidationAvaliableActions.SetTrace);
            this.dataGridConsolidationContextMenu_RemoveTrace.IsEnabled = ConsolidationModel.CheckPossibleAction(consolidation, ConsolidationAvaliableActions.RemoveTrace);
        }

        private void dataGridConsolidations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the details only when the element directly under the pointer has a
            // DataGridCell as its parent, and only when exactly one row is selected. Double-clicks
            // elsewhere in the grid are ignored.
            IInputElement element = e.MouseDevice.DirectlyOver;

            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is DataGridCell)
                {
                    DataGrid grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        ConsolidationJournalGridRow selectedRow = grid.SelectedItem as ConsolidationJournalGridRow;
                        if (selectedRow != null)
                        {
                            this.WriteToOperationsJournal("Карточка консолидации №\u00a0" + selectedRow.Consolidation.ID.ToString());

                            // Same flow as the Details menu item: log, relay the window's
                            // messages, open non-modally, and let ConsolidationDetails_Closed
                            // decide about reloading.
                            ConsolidationDetails window = new ConsolidationDetails(selectedRow.Consolidation, this.CurrentUser, this.ParentWindow);
                            window.OnWriteToOperationsJournal += this.WriteToOperationsJournal;
                            ShowWindow(window, ConsolidationDetails_Closed);
                        }
                    }
                }
            }
        }
        #endregion

        #region DataGrid ContextMenu Actions

        /// <summary>
        /// Each menu handler reaches the grid through the item's parent ContextMenu and its
        /// PlacementTarget, then acts on the row of the first selected cell. ContextMenuOpening has
        /// already ensured that a selection exists.
        /// </summary>
        private void dataGridConsolidationContextMenu_Details_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu parentContextMenu = (ContextMenu)menuItem.Parent;
            DataGrid parentDataGrid = (DataGrid)parentContextMenu.PlacementTarget;

            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)parentDataGrid.SelectedCells[0].Item;

            this.WriteToOperationsJournal("Карточка консолидации №\u00a0" + selectedRow.Consolidation.ID.ToString());

            ConsolidationDetails window = new ConsolidationDetails(selectedRow.Consolidation, this.CurrentUser, this.ParentWindow);
            window.OnWriteToOperationsJournal += this.WriteToOperationsJournal;
            ShowWindow(window, ConsolidationDetails_Closed);
        }

        /// <summary>
        /// The details window reports whether the list needs reloading. A partial refresh keeps the
        /// current page and total.
        /// </summary>
        protected void ConsolidationDetails_Closed(object sender, System.EventArgs e)
        {
            ConsolidationDetails window = (ConsolidationDetails)sender;
            if (window.IsNeedRefreshGrid)
            {
                RefreshGrid(false);
            }
        }

        /// <summary>
        /// The edit window opens non-modally, and EditConsolidation_Closed handles its result. Its
        /// own log messages are not relayed here.
        /// </summary>
        private void dataGridConsolidationContextMenu_Edit_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu parentContextMenu = (ContextMenu)menuItem.Parent;
            DataGrid parentDataGrid = (DataGrid)parentContextMenu.PlacementTarget;

            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)parentDataGrid.SelectedCells[0].Item;
            Consolidation consolidation = selectedRow.Consolidation;

            EditConsolidation window = new EditConsolidation(consolidation, this.CurrentUser, this.ParentWindow);

            this.WriteToOperationsJournal("Изменить консолидацию " + consolidation.ID.ToString());
            ShowWindow(window, EditConsolidation_Closed);
        }

        /// <summary>
        /// On success the outcome is logged and shown, and the current page is reloaded without
        /// recounting. Otherwise only the cancellation is logged.
        /// </summary>
        protected void EditConsolidation_Closed(object sender, System.EventArgs e)
        {
            EditConsolidation window = (EditConsolidation)sender;
            if (window.IsConsolidationEdit)
            {
                this.WriteToOperationsJournal("Изменить консолидацию: " + window.ExecuteMessage);
                MessageBox.Show(window.ExecuteMessage, "Изменить консолидацию");

                RefreshGrid(false);
            }
            else
            {
                this.WriteToOperationsJournal("Изменить консолидацию: Операция отменена");
            }
        }

        /// <summary>
        /// The comment dialog is modal: ShowDialog blocks until it closes, so the result is checked
        /// right after. DialogResult is nullable and only an explicit true counts as success. No
        /// refresh follows a comment.
        /// </summary>
        private void dataGridConsolidationContextMenu_AddComment_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu parentContextMenu = (ContextMenu)menuItem.Parent;
            DataGrid parentDataGrid = (DataGrid)parentContextMenu.PlacementTarget;

            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)parentDataGrid.SelectedCells[0].Item;
            Consolidation consolidation = selectedRow.Consolidation;

            this.WriteToOperationsJournal("Добавить комментарий к консолидации " + consolidation.ID.ToString());

            AddCommentDialog dialog = new AddCommentDialog(CommentsScope.Consolidation, consolidation, this.CurrentUser);
            dialog.ShowDialog();

            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value == true)
            {
                this.WriteToOperationsJournal("Добавить комментарий: " + dialog.ExecuteMessage);
                MessageBox.Show(dialog.ExecuteMessage, "Добавить комментарий");
            }
            else
            {
                this.WriteToOperationsJournal("Добавить комментарий: Операция отменена");
            }
        }

        /// <summary>
        /// The carrier assignment window opens non-modally, and ConsolidationSetRoute_Closed
        /// handles its result.
        /// </summary>
        private void dataGridConsolidationContextMenu_SetRoute_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu parentContextMenu = (ContextMenu)menuItem.Parent;
            DataGrid parentDataGrid = (DataGrid)parentContextMenu.PlacementTarget;

            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)parentDataGrid.SelectedCells[0].Item;
            Consolidation consolidation = selectedRow.Consolidation;

            this.WriteToOperationsJournal("Назначить перевозчика к консолидации " + consolidation.ID.ToString());

            ConsolidationSetRouteDialog window = new ConsolidationSetRouteDialog(consolidation, this.CurrentUser);
            ShowWindow(window, ConsolidationSetRoute_Closed);
        }

        /// <summary>
        /// On success the outcome is logged and shown, and the current page is reloaded; otherwise
        /// only the cancellation is logged.
        /// </summary>
        protected void ConsolidationSetRoute_Closed(object sender, System.EventArgs e)
        {
            ConsolidationSetRouteDialog window = (ConsolidationSetRouteDialog)sender;
            if (window.IsConsolidationSetRoute)
            {
                this.WriteToOperationsJournal("Назначить перевозчика: " + window.ExecuteMessage);
                MessageBox.Show(window.ExecuteMessage, "Назначить перевозчика");

                RefreshGrid(false);
            }
            else
            {
                this.WriteToOperationsJournal("Назначить перевозчика: Операция отменена");
            }
        }

        /// <summary>
        /// After a Yes, looks up the consolidation status with the "transit" articul and passes it
        /// to ConsolidationModel.SetStatus with the user's ID. A No answer changes nothing.
        /// </summary>
        private void dataGridConsolidationContextMenu_SetTransit_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu parentContextMenu = (ContextMenu)menuItem.Parent;
            DataGrid parentDataGrid = (DataGrid)parentContextMenu.PlacementTarget;

            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)parentDataGrid.SelectedCells[0].Item;
            Consolidation consolidation = selectedRow.Consolidation;

            MessageBoxResult result = MessageBox.Show("Вы уверены, что хотите выполнить операцию \"Отправить\"? Будет изменен статус консолидации.", "Требуется подтверждение", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                Status status = StatusModel.GetByArticul("transit", StatusScope.Consolidation);
                // TransitDateTime is set to the local current time on the in-memory object before
                // SetStatus is called, so that call receives the updated value.
                consolidation.TransitDateTime = DateTime.Now;
                ConsolidationModel.SetStatus(consolidation, status, this.CurrentUser.UserID);
                MessageBox.Show("Консолидация отправлена");

                // A partial refresh shows the new status on the same page.
                RefreshGrid(false);
            }
        }

        /// <summary>
        /// The accept-to-store window opens non-modally, and ConsolidationAcceptToStore_Closed
        /// handles its result.
        /// </summary>
        private void dataGridConsolidationContextMenu_AcceptToStore_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu parentContextMenu = (ContextMenu)menuItem.Parent;
            DataGrid parentDataGrid = (DataGrid)parentContextMenu.PlacementTarget;

            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)parentDataGrid.SelectedCells[0].Item;
            Consolidation consolidation = selectedRow.Consolidation;

            this.WriteToOperationsJournal("Принять на склад консолидацию " + consolidation.ID.ToString());

            ConsolidationAcceptToStore window = new ConsolidationAcceptToStore(consolidation, this.CurrentUser, this.ParentWindow);
            ShowWindow(window, ConsolidationAcceptToStore_Closed);
        }

        /// <summary>
        /// On success the outcome is logged and shown, and the current page is reloaded; otherwise
        /// only the cancellation is logged.
        /// </summary>
        protected void ConsolidationAcceptToStore_Closed(object sender, System.EventArgs e)
        {
            ConsolidationAcceptToStore window = (ConsolidationAcceptToStore)sender;
            if (window.IsConsolidationAcceptToStore)
            {
                this.WriteToOperationsJournal("Принять на склад: " + window.ExecuteMessage);
                MessageBox.Show(window.ExecuteMessage, "Принять на склад");

                RefreshGrid(false);
            }
            else
            {
                this.WriteToOperationsJournal("Принять на склад: Операция отменена");
            }
        }

        /// <summary>
        /// Modal like the comment dialog, but a confirmed result also reloads the current page.
        /// </summary>
        private void dataGridConsolidationContextMenu_RemoveTrace_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu parentContextMenu = (ContextMenu)menuItem.Parent;
            DataGrid parentDataGrid = (DataGrid)parentContextMenu.PlacementTarget;

            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)parentDataGrid.SelectedCells[0].Item;
            Consolidation consolidation = selectedRow.Consolidation;

            RemoveTraceDialog window = new RemoveTraceDialog(TraceScope.Consolidation, consolidation, this.CurrentUser);

            this.WriteToOperationsJournal("Снять трэйс к консолидации " + consolidation.ID.ToString());

            window.ShowDialog();

            if (window.DialogResult.HasValue && window.DialogResult.Value == true)
            {
                this.WriteToOperationsJournal("Снять трэйс: " + window.ExecuteMessage);
                MessageBox.Show(window.ExecuteMessage, "Снять трэйс");

                RefreshGrid(false);
            }
            else
            {
                this.WriteToOperationsJournal("Снять трэйс: Операция отменена");
            }
        }

        /// <summary>
        /// Same modal flow as removing a trace, with the dialog that sets one.
        /// </summary>
        private void dataGridConsolidationContextMenu_SetTrace_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu parentContextMenu = (ContextMenu)menuItem.Parent;
            DataGrid parentDataGrid = (DataGrid)parentContextMenu.PlacementTarget;

            ConsolidationJournalGridRow selectedRow = (ConsolidationJournalGridRow)parentDataGrid.SelectedCells[0].Item;
            Consolidation consolidation = selectedRow.Consolidation;

            SetTraceDialog window = new SetTraceDialog(TraceScope.Consolidation, consolidation, this.CurrentUser);

            this.WriteToOperationsJournal("Назначить трэйс к консолидации " + consolidation.ID.ToString());

            window.ShowDialog();


            if (window.DialogResult.HasValue && window.DialogResult.Value == true)
            {
                this.WriteToOperationsJournal("Назначить трэйс: " + window.ExecuteMessage);
                MessageBox.Show(window.ExecuteMessage, "Назначить трэйс");

                RefreshGrid(false);
            }
            else
            {
                this.WriteToOperationsJournal("Назначить трэйс: Операция отменена");
            }
        }
        #endregion
        #region Hyperlinks
        /// <summary>
        /// The hyperlink's Tag holds the consolidation ID, and the consolidation is loaded again by
        /// that ID rather than taken from the grid row. The manifest also receives a fixed
        /// SenderName text. One copy is printed, or the document is saved instead, depending on
        /// ParentWindow.PoolDocumentsToPrinter. Any failure, including a Tag that does not convert
        /// to an int, is shown in a message box.
        /// </summary>
        private void buttonDoPrintManifest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int Copy = 1;
                Hyperlink tb = (Hyperlink)sender;
                int selectedConsolidationId = System.Convert.ToInt32(tb.Tag);

                string SenderName = "Не найден";

                Dictionary<string, Object> addData = new Dictionary<string, Object>();
                addData.Add("SenderName", SenderName);

                Consolidation consolidation = ConsolidationModel.GetByID(selectedConsolidationId);
                addData.Add("Consolidation", consolidation);

                Documents document = DocumentsModel.CreateDocument(addData, DocumentTemplatesScope.Consolidation, DocumentTemplatesArticul.ConsolidationManifest);
                if (ParentWindow.PoolDocumentsToPrinter)
                {
                    GalreTor.Utils.Utils.PrintDocument(DocumentTemplatesArticul.ConsolidationManifest, document, Copy);
                }
                else
                {
                    GalreTor.Utils.Utils.SaveDocument(DocumentTemplatesArticul.ConsolidationManifest, document);
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Ошибка при попытке печати документа. " + Ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the manifest, using the TTN template and without the SenderName entry.
        /// </summary>
        private void buttonDoPrintTTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int Copy = 1;
                Hyperlink tb = (Hyperlink)sender;
                int selectedConsolidationId = System.Convert.ToInt32(tb.Tag);
                
                Consolidation consolidation = ConsolidationModel.GetByID(selectedConsolidationId);

                Dictionary<string, Object> addData = new Dictionary<string, Object>();
                addData.Add("Consolidation", consolidation);

                Documents document = DocumentsModel.CreateDocument(addData, DocumentTemplatesScope.Consolidation, DocumentTemplatesArticul.ConsolidationTTN);

                if (ParentWindow.PoolDocumentsToPrinter)
                {
                    GalreTor.Utils.Utils.PrintDocument(DocumentTemplatesArticul.ConsolidationTTN, document, Copy);
                }
                else
                {
                    GalreTor.Utils.Utils.SaveDocument(DocumentTemplatesArticul.ConsolidationTTN, document);
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show("Ошибка при попытке печати документа. " + Ex.Message);
            }
        }
#endregion


        /// <summary>
        /// Enter in the search box starts a full search, like the search button.
        /// </summary>
        private void textBoxSearchStr_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.RefreshGrid(true);
            }
        }

    }
}
