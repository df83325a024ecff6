/*
 * Shows a paged journal of bills, filtered by a date range, a date scope, search text, statuses
 * and the current user's places, and opens windows to create a bill or view one. RefreshGrid reads
 * every filter control, queries BillModel once per selected place with the same page offset,
 * merges the results without repeating a bill ID, and reports the count through
 * OnWriteToOperationsJournal. Page is the state shared by the handlers: a full refresh resets it
 * to zero, while the page buttons move it and then refresh without resetting it. Child windows are
 * kept in OpenedWindows so that CloseOpenedWindows can close them together, and their Closed
 * handlers refresh the grid when the window reports a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DaltaNia.Data;
using DaltaNia.Model;

using GalreTor.UserForms.BillForms;

namespace GalreTor.UserControls.BillControls
{
    /// <summary>
    /// Логика взаимодействия для BillJournal.xaml
    /// </summary>
    public partial class BillJournal : UserControl
    {
        protected User CurrentUser;

        /// <summary>
        /// Raised with a WriteToOperationsJournalEventArgs whose message carries this journal's
        /// prefix; while it is null, messages are dropped.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        protected MainWindow ParentWindow;

        /// <summary>
        /// Zero-based page; each selected place contributes up to PageSize bills to a page.
        /// </summary>
        protected int Page;
        /// <summary>
        /// Used as the take count for each place, with Page * PageSize as the skip count: page 2
        /// asks every place for bills from offset 200.
        /// </summary>
        protected const int PageSize = 100;

        /// <summary>
        /// Stays null until the first ShowWindow, so CloseOpenedWindows does nothing before any
        /// window has been opened.
        /// </summary>
        protected List<Window> OpenedWindows = null;

        protected delegate void OpenedWindowClosingDelegate(object sender, EventArgs e);
        /// <summary>
        /// Adds the window to OpenedWindows, hooks the given handler to its Closed event and shows
        /// it non-modally, so the journal stays usable while the window is open.
        /// </summary>
        protected void ShowWindow(Window window, OpenedWindowClosingDelegate closingEventFunction)
        {
            if (OpenedWindows == null)
            {
                OpenedWindows = new List<Window>();
            }
            OpenedWindows.Add(window);
            window.Closed += new EventHandler(closingEventFunction);
            window.Show();
        }

        public void CloseOpenedWindows()
        {
            if (OpenedWindows != null)
            {
                foreach (Window window in OpenedWindows)
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// The filters get their defaults before RefreshGrid(true) runs, so the first page loads at
        /// once; RefreshGrid would load nothing if either date picker were still empty.
        /// </summary>
        public BillJournal(User currentUser, MainWindow parentWindow)
        {
            InitializeComponent();
            CurrentUser = currentUser;
            ParentWindow = parentWindow;

            // The default range runs from the same day last month to today.
            datePickerDateFrom.SelectedDate = DateTime.Today.AddMonths(-1);
            datePickerDateTo.SelectedDate = DateTime.Today;

            // Every bill status is listed; the active ones start checked.
            List<Status> statuses = StatusModel.GetByScope(StatusScope.Bill);
            // Statuses not marked IsActive are still listed, so the user can check them.
            checkComboboxStatuses.ItemsSource = statuses;
            foreach (Status status in statuses.Where(p => p.IsActive))
            {
                checkComboboxStatuses.SelectedItems.Add(status);
            }

            // Every place of the current user is listed and checked.
            checkComboBoxPlaces.ItemsSource = CurrentUser.UserInPlace;
            // Checking every place means the first load queries all of the user's places.
            foreach (UserInPlace place in CurrentUser.UserInPlace)
            {
                checkComboBoxPlaces.SelectedItems.Add(place);
            }

            RefreshGrid(true);
        }

        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                // Every message gets the "Журнал накладных: " prefix, including the ones relayed
                // from child windows.
                OnWriteToOperationsJournal(this, new WriteToOperationsJournalEventArgs("Журнал накладных: " + message));
            }
        }

        /// <summary>
        /// Relays messages from child windows; the args must be WriteToOperationsJournalEventArgs.
        /// </summary>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            // The cast throws if a sender passes any other EventArgs type.
            WriteToOperationsJournal(((WriteToOperationsJournalEventArgs)e).Message);
        }

        /// <summary>
        /// Обновление списка накладных. A full update goes back to the first page.
        /// </summary>
        public void RefreshGrid(bool isFullUpdate)
        {
            // If either date is cleared, the grid and Page are left unchanged.
            if (!datePickerDateFrom.SelectedDate.HasValue || !datePickerDateTo.SelectedDate.HasValue)
            {
                return;
            }
            if (isFullUpdate)
            {
                Page = 0;
            }

            DateTime from = datePickerDateFrom.SelectedDate.Value;
            DateTime to = datePickerDateTo.SelectedDate.Value;
            // The range covers whole days: from 5 to 7 March gives 5 March 00:00:00 through 7
            // March 23:59:59.
            DateTime dateFrom = new DateTime(from.Year, from.Month, from.Day, 0, 0, 0);
            DateTime dateTo = new DateTime(to.Year, to.Month, to.Day, 23, 59, 59);
            // The Tag text of the selected ComboBoxItem is passed as the date scope.
            string dateScope = ((ComboBoxItem)comboBoxDateScope.SelectedItem).Tag.ToString();
            string searchStr = textBoxSearchStr.Text.Trim();
            // A blank or whitespace-only search is passed as null, not as an empty string.
            if (searchStr == string.Empty)
            {
                searchStr = null;
            }
            // Selected status IDs joined with ";", for example "3;5"; with nothing checked this is
            // an empty string.
            string statuses = string.Join(";", checkComboboxStatuses.SelectedItems.Cast<Status>().Select(p => p.ID));
            // Administrators see the bills of every agent, others those of their own agents.
            string userAgents = CurrentUser.IsUserInRole(RoleArticul.Administrator) ? null
                : string.Join(";", ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false).Select(p => p.ID));

            List<BillJournalGridRow> rows = new List<BillJournalGridRow>();
            // Each place is asked for the same page, so one page can hold up to PageSize bills per
            // selected place.
            foreach (UserInPlace place in checkComboBoxPlaces.SelectedItems)
            {
                foreach (Bill bill in BillModel.GetByPlaceFromAndPlaceTo_BillJournal_New(place.PlaceID, place.PlaceScope, CurrentUser.UserID,
                    dateFrom, dateTo, dateScope, PageSize, Page * PageSize, statuses, searchStr, userAgents))
                {
                    // Nested places may return the same bill twice.
                    if (rows.Find(p => p.ID == bill.ID) == null)
                    {
                        rows.Add(new BillJournalGridRow(bill));
                    }
                }
            }
            // A new list is assigned on every refresh, so the grid rebinds.
            dataGridBills.ItemsSource = rows;
            // Page is zero-based; the label shows it one-based.
            labelPage.Content = "Страница " + (Page + 1);
            WriteToOperationsJournal("Обновление таблицы накладных завершено. Найдено накладных: " + rows.Count);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            WriteToOperationsJournal("Закрытие журнала накладных");
        }

        private void buttonDoSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }

        private void textBoxSearchStr_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RefreshGrid(true);
            }
        }

        private void buttonPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first page; Page never goes below zero.
            if (Page > 0)
            {
                Page--;
                RefreshGrid(false);
            }
        }

        /// <summary>
        /// An empty page is the last one.
        /// </summary>
        private void buttonNextPage_Click(object sender, RoutedEventArgs e)
        {
            // If page 3 has rows and page 4 is empty, Next moves to page 4 and then does nothing
            // more until Prev is used.
            if (dataGridBills.Items.Count > 0)
            {
                Page++;
                RefreshGrid(false);
            }
        }

        private void buttonCreateBill_Click(object sender, RoutedEventArgs e)
        {
            WriteToOperationsJournal("Создать накладную");
            // The window is tracked in OpenedWindows, and AddBill_Closed runs when it closes.
            ShowWindow(new AddBill(CurrentUser), AddBill_Closed);
        }

        protected void AddBill_Closed(object sender, EventArgs e)
        {
            // The sender is the AddBill window that just closed; its result is read from its
            // properties.
            AddBill window = (AddBill)sender;
            if (window.IsBillCreated)
            {
                MessageBox.Show(window.ExecuteMessage, "Создать накладную");
                WriteToOperationsJournal("Создать накладную: " + window.ExecuteMessage);
                // A created bill triggers a full refresh, which returns to the first page.
                RefreshGrid(true);
            }
            else
            {
                WriteToOperationsJournal("Создать накладную: Операция отменена");
            }
        }

        private void dataGridBills_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowBillDetails(dataGridBills.SelectedItem as BillJournalGridRow);
        }

        private void dataGridBillsContextMenu_Details_Click(object sender, RoutedEventArgs e)
        {
            ShowBillDetails(dataGridBills.SelectedItem as BillJournalGridRow);
        }

        protected void ShowBillDetails(BillJournalGridRow row)
        {
            // Does nothing when no row is selected or the selection is not a BillJournalGridRow.
            if (row != null)
            {
                WriteToOperationsJournal("Карточка накладной № " + row.IDPub);
                BillDetails window = new BillDetails(row.Bill, CurrentUser, ParentWindow);
                // The details window's journal messages pass through this control and get its
                // prefix.
                window.OnWriteToOperationsJournal += WriteToOperationsJournal;
                ShowWindow(window, BillDetails_Closed);
            }
        }

        protected void BillDetails_Closed(object sender, EventArgs e)
        {
            // Refreshes only when the details window asks for it, and stays on the current page.
            if (((BillDetails)sender).IsNeedRefreshGrid)
            {
                RefreshGrid(false);
            }
        }
    }
}
