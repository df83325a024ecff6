/*
 * Lets a user search for bills by creation-date range and an optional contragent, prune the result
 * list, and hand every remaining bill to the Moscow delivery department in one call. The user
 * control owns the UI events, and the Fields class holds the search dates and the current bill
 * list that both the grid and the final operation read. A search reloads that list through the
 * model and re-points the grid at a copy of it. Deleting rows only drops them from the list, so
 * they are left out of the mass operation. Log messages are raised through the
 * OnWriteToOperationsJournal event.
 */
using DaltaNia.Data;
using GalreTor.UserForms.BillForms;
using GalreTor.UserControls.BillControls;
using GalreTor.UserControls.ConsolidationControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace GalreTor.UserControls.ConsolidationControls
{
    /// <summary>
    /// Interaction logic for ConsolidationSetBillsToMoscowAgentMass.xaml
    /// </summary>
    public partial class ConsolidationSetBillsToMoscowAgentMass : UserControl
    {
        /// <summary>
        /// User whose UserID is passed to the model when the bills are reassigned; also handed on
        /// to the bill details window.
        /// </summary>
        public User CurrentUser;
        /// <summary>
        /// Raised with a WriteToOperationsJournalEventArgs whose message carries this control's
        /// operation prefix; nothing is logged if no handler is attached.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        /// <summary>
        /// Holds the search dates and the working bill list; created in the constructor and used by
        /// every handler below.
        /// </summary>
        protected ConsolidationSetBillsToMoscowAgentMassFields DataFields;
        public RefreshJournalsDelegate RefreshJournals;
        protected MainWindow ParentWindow;

        public delegate void RefreshJournalsDelegate(string targetContentId = null);

        #region ctor
        /// <summary>
        /// The parent window is passed through to each BillDetails window this control opens.
        /// </summary>
        public ConsolidationSetBillsToMoscowAgentMass(User uObj, RefreshJournalsDelegate refreshJournalsFunction, MainWindow parentWindow)
        {
            InitializeComponent();
            this.CurrentUser = uObj;
            this.ParentWindow = parentWindow;
            // This runs before DataFields is built, because the Fields constructor already calls
            // Refresh, which reads this control's SelectedObj.
            this.contragentSelectCtrl.Init(UserControls.Custom.ContragentSelectScope.Client, null);

            //Инициализация и привязка класса DataFields, предназначенного для управления данными в UC
            DataFields = new ConsolidationSetBillsToMoscowAgentMassFields(this);
            //Привязка свойств полей к классу DataFields
            this.dateTimeCreateDateFrom.DataContext = DataFields;
            // Both date pickers bind to CreateDateFrom and CreateDateTo, and Refresh reads those
            // properties for the search.
            this.dateTimeCreateDateTo.DataContext = DataFields;
            //Привязка dataGrid к классу DataFields
            this.dataGridBills.ItemsSource = DataFields.AvaliableBills;

            // Stored for the owner's use; nothing else in this control calls it.
            RefreshJournals = refreshJournalsFunction;

        }
        #endregion

        #region Write to operation journal

        /// <summary>
        /// Prefixes every message with the name of the mass operation so journal entries show where
        /// they came from.
        /// </summary>
        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs e = new WriteToOperationsJournalEventArgs("Масс. назначение накладных на Отдел доставки по Москве: " + message);
                OnWriteToOperationsJournal(this, e);
            }
        }
        /// <summary>
        /// Adapter with an event-handler signature, so a child BillDetails window's messages are
        /// re-logged through this control with the prefix added again; it assumes the args are
        /// WriteToOperationsJournalEventArgs, or the cast throws.
        /// </summary>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            WriteToOperationsJournalEventArgs eTyped = (WriteToOperationsJournalEventArgs)e;
            WriteToOperationsJournal(eTyped.Message);
        }
        #endregion Write to operation journal

        /// <summary>
        /// A search reloads from the model, so any rows the user removed earlier come back if they
        /// still match.
        /// </summary>
        private void buttonDoSearchBills_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }

        #region Click dataGridBills_MouseDoubleClick
        private void dataGridBills_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The element under the mouse is checked so that double-clicks on headers, scrollbars
            // or blank grid space do nothing; only a click whose element sits directly in a
            // DataGridCell opens a bill.
            IInputElement r = e.MouseDevice.DirectlyOver;
            if (r != null && r is FrameworkElement)
            {
                if (((FrameworkElement)r).Parent is DataGridCell)
                {
                    DataGrid grid = sender as DataGrid;
                    // Only one selected row opens the details window; with several selected, the
                    // double-click is ignored.
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        BillJournalGridRow row = grid.SelectedItem as BillJournalGridRow;
                        if (row != null)
                        {
                            WriteToOperationsJournal("Карточка накладной № " + row.IDPub);
                            BillDetails w = new BillDetails(row.Bill, this.CurrentUser, this.ParentWindow);
                            w.OnWriteToOperationsJournal += WriteToOperationsJournal;
                            w.ShowDialog();
                            // The grid is redrawn from the current list without a reload, so rows
                            // the user removed stay removed.
                            if (w.IsNeedRefreshGrid)
                            {
                                RefreshGrid(false);
                            }
                        }
                    }
                }
            }
        }
        #endregion Click dataGridBills_MouseDoubleClick

        #region RefreshGrid(bool needReloadCollection)
        /// <summary>
        /// Refresh replaces the AvaliableBills instance and a plain List raises no change events,
        /// so the grid is given a fresh copy; setting ItemsSource to a new object makes the grid
        /// re-read its items.
        /// </summary>
        protected void RefreshGrid(bool needReloadCollection)
        {
            if (needReloadCollection)
            {
                DataFields.Refresh();
            }
            
            List<BillJournalGridRow> bills = new List<BillJournalGridRow>();
            foreach (var bill in DataFields.AvaliableBills)
            {
                bills.Add(bill);
            }
            this.dataGridBills.ItemsSource = bills;
        }
        #endregion RefreshGrid(bool needReloadCollection)
        #region Context Menu

        private void dataGridBillsContextMenu_Details_Click(object sender, RoutedEventArgs e)
        {
            #region Детали по накладной
            MenuItem item = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)item.Parent;
            DataGrid dataGrid = (DataGrid)contextMenu.PlacementTarget;
            // With nothing selected the menu item does nothing.
            if (dataGrid.SelectedCells.Count == 0)
            {
                return;
            }
            // Only the row of the first selected cell is used, even when several rows are
            // selected.
            BillJournalGridRow row = (BillJournalGridRow)dataGrid.SelectedCells[0].Item;

            WriteToOperationsJournal("Карточка накладной № " + row.IDPub);
            BillDetails w = new BillDetails(row.Bill, this.CurrentUser, this.ParentWindow);
            w.OnWriteToOperationsJournal += WriteToOperationsJournal;
            w.ShowDialog(); 
            #endregion
        }

        #endregion Context Menu


        private void dataGridBills_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes every selected row from the working list, which also drops those
            // bills from the mass operation; matching is by ID because grid items and list items
            // can be different instances after a redraw.
            if (e.Key == Key.Delete)
            {
                DataGrid grid = (DataGrid)sender;
                bool isChanged = false;
                foreach (var item in grid.SelectedItems)
                {
                    var row = DataFields.AvaliableBills.Find(p => p.ID == (item as BillJournalGridRow).ID);
                    DataFields.AvaliableBills.Remove(row);
                    isChanged = true;
                }
                // The grid is redrawn only if at least one row was removed.
                if (isChanged)
                {
                    RefreshGrid(false);
                }
            }
        }

        /// <summary>
        /// Removes only the row of the first selected cell and logs its public number; the row is
        /// looked up by ID in the working list before removal.
        /// </summary>
        private void dataGridBillsContextMenu_Delete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)item.Parent;
            DataGrid dataGrid = (DataGrid)contextMenu.PlacementTarget;
            if (dataGrid.SelectedCells.Count == 0)
            {
                return;
            }
            BillJournalGridRow row = (BillJournalGridRow)dataGrid.SelectedCells[0].Item;

            var deletedRow = DataFields.AvaliableBills.Find(p => p.ID == row.ID);
            DataFields.AvaliableBills.Remove(deletedRow);
            WriteToOperationsJournal("Накладная № " + deletedRow.IDPub + " удалена из списка");
            RefreshGrid(false);
        }


        /// <summary>
        /// Sends every bill in the working list, not only the selected ones, in a single model call
        /// tagged with the current user's ID.
        /// </summary>
        private void buttonDoSetToMoscowAgentBills_Click(object sender, RoutedEventArgs e)
        {
            List<Bill> bills = new List<Bill>();
            //получаем список накладных, которые будем передавать на Отдел доставки по Москве
            foreach (BillJournalGridRow row in this.DataFields.AvaliableBills)
            {
                bills.Add(row.Bill);
            }
            DaltaNia.Model.BillModel.SetBillsToMoscowAgent(bills, this.CurrentUser.UserID);
            MessageBox.Show("Накладные успешно переброшены на \"Отдел доставки по МСК\". Чтобы повторить операцию. Измените (по необходимости) условия поиска и нажмите кнопку \"Найти накладные\"",
                            "Задача выполнена", 
                            MessageBoxButton.OK, 
                            MessageBoxImage.Asterisk);
            // Only the grid is emptied; the user runs a new search to load another set.
            this.dataGridBills.ItemsSource = new List<BillJournalGridRow>();
        }
    }

    /// <summary>
    /// класс, предназначенный для манипулирования данными в UserControl
    /// реализует IDataErrorInfo для проверки данных
    /// </summary>
    public class ConsolidationSetBillsToMoscowAgentMassFields : IDataErrorInfo
    {
        //ссылка на родительский элемент
        public ConsolidationSetBillsToMoscowAgentMass Form;

        //использовать ли немедленную валидацию (разрешить при появлении сообщения о необходимости коррекции данных)
        public bool UseImmidiateValidation;

        #region Список накладных
        /// <summary>
        /// Replaced as a whole on each Refresh and shrunk in place by the delete handlers.
        /// </summary>
        private List<BillJournalGridRow> _AvaliableBills;
        public List<BillJournalGridRow> AvaliableBills
        {
            get
            {
                return _AvaliableBills;
            }

            set
            {
                _AvaliableBills = value;
            }
        }
        #endregion Список накладных


        /// <summary>
        /// Starts at midnight fourteen days before the control was created.
        /// </summary>
        private DateTime _CreateDateFrom;
        public DateTime CreateDateFrom
        {
            get
            {
                return _CreateDateFrom;
            }
            set
            {
                _CreateDateFrom = value;
            }
        }

        /// <summary>
        /// Starts at 23:59:59 on the day the control was created, so bills created at any time that
        /// day are included.
        /// </summary>
        private DateTime _CreateDateTo;
        public DateTime CreateDateTo
        {
            get
            {
                return _CreateDateTo;
            }
            set
            {
                _CreateDateTo = value;
            }
        }

        /// <summary>
        /// метод для загрузки списка накладных по условиям поиска
        /// </summary>
        public void Refresh()
        {
            int? contragentID = null;
            // With no contragent selected the ID stays null and is passed to the model as-is.
            Contragent company = Form.contragentSelectCtrl.SelectedObj;
            if (company != null)
            {
                contragentID = company.ID;
            }
            // A new list instance is made here, so anything still bound to the old list keeps the
            // old rows until RefreshGrid reassigns the grid.
            this.AvaliableBills = new List<BillJournalGridRow>();
            foreach (Bill bill in DaltaNia.Model.BillModel.GetByMassOperationSetBillsToMoscowAgent(contragentID, this.CreateDateFrom, this.CreateDateTo))
            {
                this.AvaliableBills.Add(new BillJournalGridRow(bill));
            }
        }

        #region конструктор
        public ConsolidationSetBillsToMoscowAgentMassFields(ConsolidationSetBillsToMoscowAgentMass form)
        {
            this.Form = form;
            // Example: created on day D at 10:30, From becomes day D−14 at 00:00:00 and To becomes
            // day D at 23:59:59; times are cut to whole days so the range covers full days.
            DateTime Parameter = DateTime.Now.AddDays(-14);
            CreateDateFrom = new DateTime(Parameter.Year, Parameter.Month, Parameter.Day, 00, 00, 00);
            Parameter = DateTime.Now;
            CreateDateTo = new DateTime(Parameter.Year, Parameter.Month, Parameter.Day, 23, 59, 59);
            // The list is loaded at once, so the grid is filled before the user presses search.
            this.Refresh();
        }
        #endregion

        #region методы интерфейса IDataErrorInfo

        /// <summary>
        /// Object-level error is always null; only per-property messages are reported.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Checks every public instance property by name through the indexer and stops at the first
        /// message; names the switch does not know, including Error and IsError themselves, give
        /// null.
        /// </summary>
        public bool IsError
        {
            get
            {
                bool isErr = false;
                System.Reflection.PropertyInfo[] props = this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                foreach (var prop in props)
                {
                    if (this[prop.Name] != null)
                    {
                        isErr = true;
                        break;
                    }
                }
                return isErr;
            }
        }

        /// <summary>
        /// With UseImmidiateValidation at its default false, every lookup returns null and IsError
        /// is false.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (!UseImmidiateValidation) { return null; }

                string result = null;
                try
                {
                    switch (columnName)
                    {
                        case "CreateDateFrom":
                            // The date cases only read the value and never set a message.
                            DateTime CreateDateFromDummy = CreateDateFrom;
                            break;
                        case "CreateDateTo":
                            DateTime CreateDateToDummy = CreateDateTo;
                            break;
                        case "AvaliableBills":
                            // An empty bill list is the only condition that yields a message.
                            if (this.AvaliableBills.Count == 0)
                            {
                                result = "Необходимо выбрать хотя бы одну накладную";
                            }
                            break;
                    }
                }
                catch
                {
                }
                // Any exception thrown during the checks is swallowed and reported as no error.
                return result;
            }
        }
        #endregion
    }
}
