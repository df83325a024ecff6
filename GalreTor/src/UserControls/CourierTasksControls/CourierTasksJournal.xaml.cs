/*
 * A WPF control that lists courier tasks for the places of the current user, filtered by a date
 * range, statuses, the delivery and pickup check boxes and a search string, one page at a time.
 * The constructor presets the filters and loads the first page. The search button, the Enter key,
 * the page buttons and the Closed handlers of child windows all call RefreshGrid, which rebuilds
 * the grid from the current filters and the shared Page field. Child windows opened through
 * ShowWindow are kept in OpenedWindows so CloseOpenedWindows can close them together. Every
 * message goes out through OnWriteToOperationsJournal with a journal prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DaltaNia.Data;
using DaltaNia.Model;

using GalreTor.UserForms.CourierTasksForms;

namespace GalreTor.UserControls.CourierTasksControls
{
    /// <summary>
    /// Логика взаимодействия для CourierTasksJournal.xaml
    /// </summary>
    public partial class CourierTasksJournal : UserControl
    {
        /// <summary>
        /// Gives the places listed in the filter, the role and agent list that limit the query, and
        /// the user handed to child windows.
        /// </summary>
        protected User CurrentUser;

        /// <summary>
        /// Left null, journal messages from this control and its child windows are dropped.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        protected MainWindow ParentWindow;

        /// <summary>
        /// Zero-based page; each selected place contributes up to PageSize tasks to a page.
        /// </summary>
        protected int Page;
        /// <summary>
        /// Used both as the row limit and to compute the offset Page * PageSize, e.g. Page 2 skips
        /// 200 tasks per place.
        /// </summary>
        protected const int PageSize = 100;

        /// <summary>
        /// Created on the first ShowWindow call, so it stays null until a child window has been
        /// opened.
        /// </summary>
        protected List<Window> OpenedWindows = null;

        protected delegate void OpenedWindowClosingDelegate(object sender, EventArgs e);
        /// <summary>
        /// Hooks the Closed handler before Show, so the handler runs whenever the user closes the
        /// window; the window is not modal, and this method returns at once.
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

        /// <summary>
        /// Each Close raises that window's Closed handler, which may log or refresh the grid; with
        /// no window ever opened it does nothing.
        /// </summary>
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
        /// The pickers and both selections are set before RefreshGrid(true), because RefreshGrid
        /// reads all of them.
        /// </summary>
        public CourierTasksJournal(User currentUser, MainWindow parentWindow)
        {
            InitializeComponent();
            CurrentUser = currentUser;
            ParentWindow = parentWindow;

            // A fifteen-day window centred on today: from seven days back to seven days ahead.
            datePickerDateFrom.SelectedDate = DateTime.Today.AddDays(-7);
            datePickerDateTo.SelectedDate = DateTime.Today.AddDays(7);

            // Every task status is listed; the active ones start checked.
            checkComboboxStatuses.ItemsSource = CourierTaskModel.GetAllStatuses();
            foreach (CourierTaskStatus status in CourierTaskModel.GetAllActiveStatuses())
            {
                checkComboboxStatuses.SelectedItems.Add(status);
            }

            // Every place of the current user is listed and checked.
            checkComboBoxPlaces.ItemsSource = CurrentUser.UserInPlace;
            foreach (UserInPlace place in CurrentUser.UserInPlace)
            {
                checkComboBoxPlaces.SelectedItems.Add(place);
            }

            RefreshGrid(true);
        }

        /// <summary>
        /// Every message gets the same prefix, e.g. "Журнал задач курьерам: Закрытие журнала задач
        /// курьерам".
        /// </summary>
        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                OnWriteToOperationsJournal(this, new WriteToOperationsJournalEventArgs("Журнал задач курьерам: " + message));
            }
        }

        /// <summary>
        /// Relays messages from child windows; the args must be WriteToOperationsJournalEventArgs.
        /// </summary>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            // Any other EventArgs type makes the cast throw InvalidCastException.
            WriteToOperationsJournal(((WriteToOperationsJournalEventArgs)e).Message);
        }

        /// <summary>
        /// Обновление списка задач курьерам. A full update goes back to the first page.
        /// </summary>
        public void RefreshGrid(bool isFullUpdate)
        {
            // Without both dates the grid keeps its previous rows and Page is left unchanged.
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
            // From the start of the first day to 23:59:59 of the last one, so both chosen days are
            // included whatever time the pickers hold.
            DateTime dateFrom = new DateTime(from.Year, from.Month, from.Day, 0, 0, 0);
            DateTime dateTo = new DateTime(to.Year, to.Month, to.Day, 23, 59, 59);
            List<CourierTaskStatus> statuses = checkComboboxStatuses.SelectedItems.Cast<CourierTaskStatus>().ToList();
            // Administrators see the tasks of every agent, others those of their own agents.
            string userAgents = CurrentUser.IsUserInRole(RoleArticul.Administrator) ? null
                : string.Join(";", ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false).Select(p => p.ID));

            List<CourierTask> rows = new List<CourierTask>();
            // Results are appended place by place, so the descending ExecutionDate order holds
            // within each place's block, not across the whole grid.
            foreach (UserInPlace place in checkComboBoxPlaces.SelectedItems)
            {
                foreach (CourierTask task in CourierTaskModel.CourierTaskGetToCourierTasksJournal(place.PlaceID, place.PlaceScope, dateFrom, dateTo,
                    PageSize, Page * PageSize, userAgents, "ExecutionDate DESC", checkBoxShowDelivery.IsChecked ?? false, checkBoxShowFence.IsChecked ?? false,
                    statuses, 0, textBoxSearchStr.Text.Trim()))
                {
                    // Nested places may return the same task twice.
                    if (rows.Find(p => p.ID == task.ID) == null)
                    {
                        rows.Add(task);
                    }
                }
            }
            // A new list is bound on each call, so the grid shows the fresh result.
            dataGridCourierTasks.ItemsSource = rows;
            // Page is zero-based; the label shows it one-based, e.g. Page 0 as "Страница 1".
            labelPage.Content = "Страница " + (Page + 1);
            // The count is taken after duplicates are dropped.
            WriteToOperationsJournal("Обновление таблицы задач завершено. Найдено задач: " + rows.Count);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            WriteToOperationsJournal("Закрытие журнала задач курьерам");
        }

        private void buttonDoSearch_Click(object sender, RoutedEventArgs e)
        {
            // A new search always starts again from the first page.
            RefreshGrid(true);
        }

        private void textBoxSearchStr_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Only Return triggers a search; other keys reach the text box as usual.
                RefreshGrid(true);
            }
        }

        private void buttonPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On the first page the button does nothing; otherwise the same filters are reloaded
            // for the previous page.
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
            // If the current page has 30 rows, Next moves to a page that may come back empty; from
            // that empty page Next no longer advances.
            if (dataGridCourierTasks.Items.Count > 0)
            {
                Page++;
                RefreshGrid(false);
            }
        }

        private void buttonCreateCourierTaskDelivery_Click(object sender, RoutedEventArgs e)
        {
            WriteToOperationsJournal("Создать задачу курьеру на доставку");
            // The dialog runs alongside the journal; the result is handled in
            // CreateCourierTaskDeliveryDialog_Closed.
            ShowWindow(new CreateCourierTaskDeliveryDialog(null, CurrentUser), CreateCourierTaskDeliveryDialog_Closed);
        }

        protected void CreateCourierTaskDeliveryDialog_Closed(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to that dialog type.
            CreateCourierTaskDeliveryDialog window = (CreateCourierTaskDeliveryDialog)sender;
            // A created task reloads from the first page; a closed dialog without creation is
            // logged as cancelled.
            if (window.IsCourierTaskDeliveryCreated)
            {
                MessageBox.Show(window.ExecuteMessage, "Создать задачу курьеру на доставку");
                WriteToOperationsJournal("Создать задачу курьеру на доставку: " + window.ExecuteMessage);
                RefreshGrid(true);
            }
            else
            {
                WriteToOperationsJournal("Создать задачу курьеру на доставку: Операция отменена");
            }
        }

        private void dataGridCourierTasks_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no row selected the cast yields null and ShowCourierTaskDetails does nothing.
            ShowCourierTaskDetails(dataGridCourierTasks.SelectedItem as CourierTask);
        }

        private void dataGridCourierTasksContextMenu_Details_Click(object sender, RoutedEventArgs e)
        {
            ShowCourierTaskDetails(dataGridCourierTasks.SelectedItem as CourierTask);
        }

        protected void ShowCourierTaskDetails(CourierTask task)
        {
            if (task != null)
            {
                WriteToOperationsJournal("Карточка задачи курьеру № " + task.ID);
                CourierTaskDetails window = new CourierTaskDetails(task, CurrentUser);
                // The two-argument relay overload lets the details window write through this
                // control's journal prefix.
                window.OnWriteToOperationsJournal += WriteToOperationsJournal;
                ShowWindow(window, CourierTaskDetails_Closed);
            }
        }

        protected void CourierTaskDetails_Closed(object sender, EventArgs e)
        {
            // Reloads the same page, keeping the user's place in the list.
            if (((CourierTaskDetails)sender).IsNeedRefreshGrid)
            {
                RefreshGrid(false);
            }
        }
    }
}
