/*
 * A WPF control that lists bills in a paged grid and lets the user open or edit them. The user
 * filters by place, date range and search text. RefreshGrid copies the filter values from the
 * controls into a dictionary and runs the query on a BackgroundWorker. RefreshGrid_Complete binds
 * the returned page and recomputes the page label. The Page, PageSize and TotalBills fields are
 * shared by the paging buttons, the worker and the completion handler. Progress messages go out
 * through OnWriteToOperationsJournal, and bill edits call back through RefreshJournals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using GalreTor.UserControls.Custom;
using DaltaNia.Data;
using DaltaNia.Model;
using DaltaNia.Manager;
using GalreTor.UserForms.BillForms;

namespace GalreTor.UserControls.BillControls
{
    /// <summary>
    /// Interaction logic for BillFillHandwritten.xaml
    /// </summary>
    public partial class BillFillHandwritten : UserControl
    {
        /// <summary>
        /// Signature of the callback that reloads the host's journals; the edit handler passes
        /// "BillJournal" as the target.
        /// </summary>
        public delegate void RefreshJournalsDelegate(string targetContentId = null);

        public User CurrentUser;

        /// <summary>
        /// Raised with a WriteToOperationsJournalEventArgs by WriteToOperationsJournal; with no
        /// subscriber, messages are dropped.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;
        public RefreshJournalsDelegate RefreshJournals;

        /// <summary>
        /// Page is zero-based. TotalBills is 0 until a count has run, and a 0 here makes the worker
        /// recount.
        /// </summary>
        protected int PageSize;
        protected int Page;
        protected int TotalBills;
        protected MainWindow ParentWindow;

        protected List<Bill> BindColl;
        /// <summary>
        /// Holds the most recently started refresh worker, so results from earlier, slower workers
        /// can be told apart and ignored.
        /// </summary>
        private BackgroundWorker currentRefreshWorker;

        /// <summary>
        /// Init must run before RefreshGrid, because RefreshGrid returns early unless both date
        /// pickers hold a value, and Init is what fills them.
        /// </summary>
        public BillFillHandwritten(User uObj, RefreshJournalsDelegate refreshJournalsFunction, MainWindow parentWindow)
        {
            InitializeComponent();
            CurrentUser = uObj;
            ParentWindow = parentWindow;

            buttonPrevPage.Content = "<";
            buttonNextPage.Content = ">";
            PageSize = 50;

            RefreshJournals = refreshJournalsFunction;

            placeSelectCtrlFrom.ValueSelected += new EventHandler(placeSelectCtrlForm_ValueSelected);
            Init();
            BindColl = new List<Bill>();
            RefreshGrid(true);
            billEditCtrl.OnBillEdit += new EventHandler<BillEditEventArgs>(billEditCtrl_OnBillEdit);
        }
        /// <summary>
        /// After a bill is edited, the journals are reloaded and the current page is re-queried;
        /// isFullUpdate is false, so Page and the known TotalBills are kept.
        /// </summary>
        protected void billEditCtrl_OnBillEdit(object sender, BillEditEventArgs e)
        {
            RefreshJournals("BillJournal");
            RefreshGrid(false);
        }
        protected void placeSelectCtrlForm_ValueSelected(object sender, EventArgs e)
        {
            PlaceSelectEventArgs arg = (PlaceSelectEventArgs)e;
            int curID=arg.ID;
            RegionsBindingScope curScope=arg.Scope;
        }
        /// <summary>
        /// Adds a fixed prefix to every message before raising the event.
        /// </summary>
        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs e = new WriteToOperationsJournalEventArgs("Масс. прием на склад: "+message);
                OnWriteToOperationsJournal(this, e);
            }
        }
        /// <summary>
        /// Adapts a journal event raised by a BillDetails dialog, passing its message on through
        /// this control's own event with the prefix added.
        /// </summary>
        private void WriteToOperationsJournal(Object sender, EventArgs e){
            WriteToOperationsJournalEventArgs ws = (WriteToOperationsJournalEventArgs)e;
            WriteToOperationsJournal(ws.Message);
        }
        /// <summary>
        /// The entry with ID 0 is the placeholder prompt added by Init, so picking it leaves the
        /// place selector as it is.
        /// </summary>
        private void comboBoxAvalPlacesFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Place placeObjSelected = comboBoxAvalPlacesFrom.SelectedItem as Place;
            if (placeObjSelected.ID != 0)
            {
                placeSelectCtrlFrom.Init(placeObjSelected,Custom.PlaceSelectScope.All);
            }
        }
        /// <summary>
        /// Opens the bill card only when the element under the mouse sits directly inside a
        /// DataGridCell and exactly one row is selected.
        /// </summary>
        private void dataGridBills_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // sender // Parent of clicked element
            if (e.MouseDevice.DirectlyOver is FrameworkElement) { // Clicked element, may be TextBlock, Border (of this grid cell), ContentPresenter, etc
                if (((FrameworkElement)e.MouseDevice.DirectlyOver).Parent is DataGridCell)
                {
                    // Clicked on cell. (Including header, row header, etc - may want to check for these)
                    // Also, make sure it's in your items
                    DataGrid dg = sender as DataGrid;
                    if (dg != null && dg.SelectedItems != null && dg.SelectedItems.Count == 1)
                    {
                        Bill selectedBill = dg.SelectedItem as Bill;
                        if (selectedBill != null )
                        {
                            WriteToOperationsJournal("Карточка накладной № " + selectedBill.IDPub);
                            BillDetails wnd = new BillDetails(selectedBill, CurrentUser, ParentWindow);
                            wnd.OnWriteToOperationsJournal += new EventHandler(WriteToOperationsJournal);
                            // ShowDialog blocks until the card is closed, and the journal handler
                            // stays attached for the dialog's lifetime.
                            wnd.ShowDialog();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the place selector to its unrestricted state, builds the user's place list, clears
        /// the grid and sets the default date range.
        /// </summary>
        protected void Init()
        {
            
            // Корректировка механизма выбора места на самый простой вариант
            placeSelectCtrlFrom.Init(null, Custom.PlaceSelectScope.All);

            List<Place> placesAval = new List<Place>();
            // The placeholder always sits at index 0, which SelectedIndex = 0 below selects.
            placesAval.Add(new Place() { ID = 0, Name = "Выберите вашу привязку" });
            // Each of the user's bindings adds one City, Region or Country, looked up by its
            // scope; bindings with any other scope are skipped.
            foreach (UserInPlace uip in UserInPlaceManager.GetByUserId(CurrentUser.UserID))
            {
                int scopePlaceID = uip.PlaceID;
                string scopeString = RegionsBindingScopeManager.GetScopeString(uip.PlaceScope);
                switch (uip.PlaceScope)
                {
                    case RegionsBindingScope.City: City cityObj = CityManager.GetById(uip.PlaceID, true); placesAval.Add(cityObj); break;
                    case RegionsBindingScope.Region: Region regionObj = RegionManager.GetById(uip.PlaceID, true); placesAval.Add(regionObj); break;
                    case RegionsBindingScope.Country: Country countryObj = CountryManager.GetById(uip.PlaceID, true); placesAval.Add(countryObj); break;
                    default: break;
                }
            }

            comboBoxAvalPlacesFrom.ItemsSource = placesAval;
            comboBoxAvalPlacesFrom.SelectedIndex = 0;

            dataGridBills.ItemsSource = null;
            // The start date is seven days back, cut to midnight. For example, run at 15:30 on the
            // 10th, the range is 00:00 on the 3rd through now.
            DateTime dtYesterday = DateTime.Now.AddDays(-7);
            dateTimePickerFrom.Value = new DateTime(dtYesterday.Year, dtYesterday.Month, dtYesterday.Day, 0, 0, 0);
            dateTimePickerTo.Value = DateTime.Now;
        }

        /// <summary>
        /// Context-menu "details": the grid is found through the menu's PlacementTarget, and the
        /// bill is taken from the first selected cell.
        /// </summary>
        private void dataGridBillsContextMenu_Details_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu ctxMenu = (ContextMenu)menuItem.Parent;
            DataGrid curGrid = (DataGrid)ctxMenu.PlacementTarget;
            if (curGrid.SelectedCells.Count == 0)
            {
                return;
            }
            Bill billObj = (Bill)curGrid.SelectedCells[0].Item;
            WriteToOperationsJournal("Карточка накладной № "+ billObj.IDPub);
            BillDetails dlgWindow = new BillDetails(billObj, CurrentUser, ParentWindow);
            dlgWindow.OnWriteToOperationsJournal += new EventHandler(WriteToOperationsJournal);
            dlgWindow.ShowDialog();
        }
        
        /// <summary>
        /// A search is a full update: paging resets to the first page and the total is recounted.
        /// </summary>
        private void buttonDoSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }
        private void buttonPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (Page > 0)
            {
                Page--;
                RefreshGrid(false);
            }
        }

        private void buttonNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Advances only if another page starts before TotalBills. With PageSize 50 and
            // TotalBills 120, page 1 can move on (100 < 120), but page 2 cannot (150 < 120 is
            // false).
            if (Page * PageSize + PageSize < TotalBills)
            {
                Page++;
                RefreshGrid(false);
            }
        }

        #region Обновить таблицу накладных для обработки
        /// <summary>
        /// Returns one page of uncompleted bills for the place, or an empty list when no place is
        /// selected. The page is chosen from the Page and PageSize fields, with Page * PageSize as
        /// the row offset (page 2 gives offset 100).
        /// </summary>
        public List<Bill> GetGridViewBillsBindCollection(Place placeFromObj, DateTime from, DateTime to, int currentUserID, string searchString, int page, int pageSize)
        {
            List<Bill> result = null;
            if (placeFromObj != null)
            {

                int placeFromID = placeFromObj.ID;
                RegionsBindingScope placeFromScope = placeFromObj.Scope;
                // Administrators pass a null contragent list. Other users pass their own
                // agent-type contragents.
                bool isAdmin = (CurrentUser.Roles.Find(p => p.Articul == RoleArticul.Administrator) != null);
                List<Contragent> userContragents = ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false);
                if (isAdmin)
                {
                    result = BillModel.GetUncompleteBillsByPlaceFrom(placeFromID, placeFromScope, from, to, null, currentUserID, searchString, PageSize, Page * PageSize).ToList();
                }
                else {
                    result = BillModel.GetUncompleteBillsByPlaceFrom(placeFromID, placeFromScope, from, to, userContragents, currentUserID, searchString, PageSize, Page * PageSize);
                }
            }
            if (result != null)
            {
                return result;
            }
            else
            {
                return new List<Bill>();
            }
        }
        /// <summary>
        /// Counts matches with the same filters as the paged query, but with null page size and
        /// offset, taking the Count of the full list. Returns 0 when no place is selected.
        /// </summary>
        public int CountGridViewBillsBindCollection(Place placeFromObj, DateTime from, DateTime to, int currentUserID, string searchString)
        {
            List<Bill> result = null;
            if (placeFromObj!=null)
            {
                int placeFromID = placeFromObj.ID;
                RegionsBindingScope placeFromScope = placeFromObj.Scope;
                bool isAdmin = (CurrentUser.Roles.Find(p => p.Articul == RoleArticul.Administrator) != null);
                List<Contragent> userContragents = ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false);
                if (isAdmin)
                {
                    result = BillModel.GetUncompleteBillsByPlaceFrom(placeFromID, placeFromScope, from, to, null, currentUserID, searchString, null, null).ToList();
                }
                else
                {
                    result = BillModel.GetUncompleteBillsByPlaceFrom(placeFromID, placeFromScope, from, to, userContragents, currentUserID, searchString, null, null);
                }
            }
            if (result != null)
            {
                return result.Count;
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// A full update resets Page and TotalBills to 0, so the worker recounts. A partial update,
        /// used for paging and after edits, keeps the known total and only fetches a page.
        /// </summary>
        public void RefreshGrid(bool isFullUpdate)
        {
            if (!dateTimePickerFrom.Value.HasValue || !dateTimePickerTo.Value.HasValue)
            {
                return;
            }
            WriteToOperationsJournal("Старт обновления таблицы накладных");
            if (isFullUpdate)
            {
                Page = 0;
                TotalBills = 0;
            }

            // A new worker is created on every call and recorded as current, so only the newest
            // one's completion is applied.
            BackgroundWorker worker = new BackgroundWorker();
            currentRefreshWorker = worker;
            worker.DoWork += RefreshGrid_InProgress;
            worker.RunWorkerCompleted += RefreshGrid_Complete;
            
            // Параметры для рефреша таблицы
            string searchStr=null;
            // Search text is trimmed, and blank text becomes null instead of an empty string.
            if (!string.IsNullOrEmpty(textBoxSearchStr.Text.Trim()))
            {
                searchStr = textBoxSearchStr.Text.Trim();
            }
         
            // Both date pickers hold a value here; the refresh is skipped above while either is
            // empty.
            DateTime fromDate=dateTimePickerFrom.Value.Value;
            DateTime toDate=dateTimePickerTo.Value.Value;
            Place placeFromObj = placeSelectCtrlFrom.SelectedObj;

            // Control values are read here on the UI thread and passed as plain values, because
            // the worker thread may not touch WPF controls.
            Dictionary<string, object> dicParams = new Dictionary<string, object>();

            dicParams.Add("SearchStr", searchStr);
            dicParams.Add("From", fromDate);
            dicParams.Add("To", toDate);
            dicParams.Add("PlaceFromObj", placeFromObj);
            dicParams.Add("CurrentUserID", CurrentUser.UserID);
            dicParams.Add("TotalBills", TotalBills);
            worker.RunWorkerAsync(dicParams);
        }

        /// <summary>
        /// Runs on the background thread. It counts only when the passed total is 0, then fetches
        /// the page and returns both as a tuple.
        /// </summary>
        protected void RefreshGrid_InProgress(object sender, DoWorkEventArgs e)
        {
            Dictionary<string, object> dicParams = (Dictionary<string, object>)e.Argument;
            
            string searchStr = (string)dicParams["SearchStr"];
            DateTime fromDate = Convert.ToDateTime(dicParams["From"]);
            DateTime toDate = Convert.ToDateTime(dicParams["To"]);
            Place placeFromObj = (Place)dicParams["PlaceFromObj"];
            int currentUserID = (int)dicParams["CurrentUserID"];
            int totalBills = (int)dicParams["TotalBills"];
            
            if (totalBills == 0)
            {
                totalBills = CountGridViewBillsBindCollection(placeFromObj, fromDate, toDate, currentUserID, searchStr);
            }

            // Page and PageSize are read from the fields when the worker runs, not from the
            // captured dictionary.
            int thisPage=Page;
            int thisPageSize=PageSize;
            List<Bill> result = GetGridViewBillsBindCollection(placeFromObj, fromDate, toDate, currentUserID, searchStr, thisPage, thisPageSize);
            // The result is handed back and bound to the grid only in
            // RefreshGrid_Complete, which runs after the work is done.
            e.Result = new Tuple<int, List<Bill>>(totalBills, result);
        }

        /// <summary>
        /// Runs after the worker finishes. Results from a worker other than the latest are
        /// discarded, and on error the grid, total and label are left unchanged.
        /// </summary>
        protected void RefreshGrid_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sender != currentRefreshWorker)
            {
                return;
            }
            if (e.Error == null)
            {
                Tuple<int, List<Bill>> refreshResult = (Tuple<int, List<Bill>>)e.Result;
                TotalBills = refreshResult.Item1;
                BindColl = refreshResult.Item2;
                // Rounds total/PageSize and adds a page if bills remain beyond that. For 120
                // bills, 2.4 rounds to 2, and 120 > 100 makes 3. For 125 bills, 2.5 rounds away
                // from zero to 3, and 125 > 150 is false, so it stays 3.
                int pages = Convert.ToInt32(Math.Round(Convert.ToDouble(TotalBills) / Convert.ToDouble(PageSize), MidpointRounding.AwayFromZero));
                if (TotalBills > pages * PageSize)
                {
                    pages++;
                }

                // The page number is shown one-based. TotalBills is formatted with N0 digit
                // grouping.
                labelTotalBills.Content = "Всего накладных: " + TotalBills.ToString("N0") + " страница " + (Page + 1) + " из " + pages;

                dataGridBills.ItemsSource = BindColl;
                WriteToOperationsJournal("Обновление таблицы накладных завершено. Найдено накладных:" + BindColl.Count);
            }
        }
        #endregion

        /// <summary>
        /// Shows the edit panel loaded with the selected bill. With no selection the panel is set
        /// to Hidden, which in WPF keeps its layout space.
        /// </summary>
        private void dataGridBills_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
            if (dataGridBills.SelectedItem != null)
            {
                Bill selectedBill = (Bill)dataGridBills.SelectedItem;
                stackPanelBillEditCtrl.Visibility = System.Windows.Visibility.Visible;
                billEditCtrl.Init(selectedBill, CurrentUser);
            }
            else {
                stackPanelBillEditCtrl.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
