/*
 * Shows the bills of one consolidation in a grid and, on confirmation, applies the outcome chosen
 * in each row. The tag of each row's DefaultTransitVariant picks that outcome: the text before the
 * first underscore selects the transit-complete status, the received status or a trace, and for a
 * trace the trace ID follows the underscore. All rows are sorted and checked before anything is
 * written; if any row fails, only a message box appears. Otherwise bill statuses, traces and
 * comments are applied, the consolidation gets the closed status, and ExecuteMessage and
 * IsConsolidationAcceptToStore are set before the window closes.
 */
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalreTor.UserForms.BillForms;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GalreTor.UserForms.ConsolidationForms
{
    /// <summary>
    /// Логика взаимодействия для ConsolidationAcceptToStore.xaml
    /// </summary>
    public partial class ConsolidationAcceptToStore : Window
    {
        /// <summary>
        /// Its UserID is recorded on every status, trace and comment written by the accept button.
        /// </summary>
        public User CurrentUser = null;
        public Consolidation CurrentConsolidation = null;

        public string ExecuteMessage = null;
        /// <summary>
        /// Raised with a WriteToOperationsJournalEventArgs; while it is null, journal messages are
        /// dropped.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal = null;

        public bool IsConsolidationAcceptToStore = false;

        protected MainWindow ParentWindow;

        /// <summary>
        /// Fills the grid from a database read of the consolidation's bills, wrapping each bill in
        /// an AcceptToStoreBill row, and appends the consolidation ID to the window title.
        /// </summary>
        public ConsolidationAcceptToStore(Consolidation cObj, User uObj, MainWindow parentWindow)
        {
            InitializeComponent();

            ParentWindow = parentWindow;

            CurrentConsolidation = cObj;
            CurrentUser = uObj;
            
            this.Title += " консолидацию №" + cObj.ID;


            List<AcceptToStoreBill> itemSource = new List<AcceptToStoreBill>();

            List<Bill> consBills = BillModel.GetByConsolidationID(cObj.ID);
            foreach (Bill bill in consBills)
            {
                itemSource.Add(new AcceptToStoreBill(bill));
            }

            this.dataGridBillsInConsolidation.ItemsSource = itemSource;
        }
        /// <summary>
        /// Adds the accept-to-store prefix and raises the event only when a handler is attached.
        /// </summary>
        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs args = new WriteToOperationsJournalEventArgs("Принять на склад: " + message);
                OnWriteToOperationsJournal(this, args);
            }
        }
        /// <summary>
        /// Relays journal events from a child BillDetails window, passing the child's message on
        /// with this window's prefix added.
        /// </summary>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            WriteToOperationsJournalEventArgs args = (WriteToOperationsJournalEventArgs)e;
            WriteToOperationsJournal(args.Message);
        }

        /// <summary>
        /// Walks from the clicked menu item to its context menu and to the grid it was opened on.
        /// It then takes the row of the first selected cell, reloads that bill by ID and opens its
        /// card as a modal dialog.
        /// </summary>
        private void dataGridAvaliableBillsContextMenu_Details_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            DataGrid dataGrid = (DataGrid)contextMenu.PlacementTarget;
            if (dataGrid.SelectedCells.Count == 0)
            {
                return;
            }

            Bill curObj = BillModel.GetByID(((AcceptToStoreBill)dataGrid.SelectedCells[0].Item).ID);

            WriteToOperationsJournal("Карточка накладной № " + curObj.IDPub);
            BillDetails BD = new BillDetails(curObj, CurrentUser, ParentWindow);
            BD.OnWriteToOperationsJournal += WriteToOperationsJournal;

            BD.ShowDialog();
        }

        /// <summary>
        /// Works in two passes. The first only sorts rows into the three groups and collects
        /// comments; the second writes to the database, so one bad row blocks all writes.
        /// </summary>
        private void buttonDoAcceptToStore_Click(object sender, RoutedEventArgs e)
        {
            bool IsError = false;
            string ErrorMessage = string.Empty;

            // Statuses are looked up once by articul and reused for every bill.
            Status statusTransitcomplete = StatusModel.GetByArticul("transitcomplete", StatusScope.Bill);
            Status statusReceived = StatusModel.GetByArticul("received", StatusScope.Bill);

            Status statusBillPresentClosed = StatusModel.GetByArticul("closed", StatusScope.Consolidation);

            List<int> toStatusTransitComplete = new List<int>();
            List<int> toStatusReceived = new List<int>();
            Dictionary<int, int> toTraceBills = new Dictionary<int, int>();
            Dictionary<int, string> allComments = new Dictionary<int, string>();

            // An exception while classifying a row marks an error for that row. Causes include a
            // variant that is not an AcceptToStoreBillComboVariant, a missing tag, or a bill ID
            // seen twice, which fails a dictionary Add. Only the last error message is kept, and a
            // tag with an unknown prefix leaves the bill untouched without error.
            foreach (AcceptToStoreBill item in this.dataGridBillsInConsolidation.Items)
            {
                try
                {

                    string comment = item.Comment;

                    AcceptToStoreBillComboVariant defaultItem = (AcceptToStoreBillComboVariant)item.DefaultTransitVariant;

                    switch (defaultItem.Tag.Split('_')[0].ToUpper())
                    {
                        case "TRANSITCOMPLETE":
                            toStatusTransitComplete.Add(item.ID);
                            allComments.Add(item.ID, comment);
                            break;

                        case "RECEIVED":
                            toStatusReceived.Add(item.ID);
                            allComments.Add(item.ID, comment);
                            break;

                        case "TRACE":
                            // For a tag such as trace_7, the part after the first underscore is
                            // parsed as trace ID 7. A missing or non-numeric part throws and is
                            // caught below.
                            int TraceID = Convert.ToInt32(defaultItem.Tag.Split('_')[1]);
                            toTraceBills.Add(item.ID, TraceID);

                            // A trace needs a comment, which is later stored both on the trace and
                            // as a bill comment.
                            if (string.IsNullOrEmpty(comment))
                            {
                                IsError = true;
                                ErrorMessage = "Укажите комментарий для трэйса к накладной " + item.IDPub;
                            }
                            else
                            {
                                allComments.Add(item.ID, comment);
                            }

                            break;
                    }

                }
                catch (Exception)
                {
                    IsError = true;
                    ErrorMessage = "Не удалось определить вариант для накладной " + item.IDPub;
                }

            }

            if (!IsError)
            {
                foreach (int billID in toStatusTransitComplete)
                {
                    Bill curBill = BillModel.GetByID(billID);
                    BillModel.SetStatus(curBill, statusTransitcomplete, CurrentUser.UserID, true);

                    string comment = allComments[billID];
                    // Comments are optional for status changes, and empty ones are not stored.
                    if (!string.IsNullOrEmpty(comment))
                    {
                        CommentsManager.Add(billID, CommentsScope.Bill, CurrentUser.UserID, comment, true, billID.ToString());
                    }
                }

                foreach (int billID in toStatusReceived)
                {
                    Bill curBill = BillModel.GetByID(billID);
                    BillModel.SetStatus(curBill, statusReceived, CurrentUser.UserID, true, true);

                    string comment = allComments[billID];
                    if (!string.IsNullOrEmpty(comment))
                    {
                        CommentsManager.Add(billID, CommentsScope.Bill, CurrentUser.UserID, comment, true, billID.ToString());
                    }
                }
                foreach (int billID in toTraceBills.Keys)
                {
                    int traceID = toTraceBills[billID];

                    Bill curBill = BillModel.GetByID(billID);
                    string comment = allComments[billID];

                    BillModel.SetTrace(curBill, traceID, comment, CurrentUser.UserID, true);

                    CommentsManager.Add(billID, CommentsScope.Bill, CurrentUser.UserID, comment, true, billID.ToString());
                }

                // The consolidation is closed only after every bill in the three groups has been
                // processed.
                ConsolidationModel.SetStatus(CurrentConsolidation.ID, statusBillPresentClosed, CurrentUser.UserID);

                ExecuteMessage = "Консолидация успешно принята на склад";
                IsConsolidationAcceptToStore = true;
                this.Close();
            }
            else
            {
                MessageBox.Show(ErrorMessage, "Ошибка");
            }
        }
    }
}
