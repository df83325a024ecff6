/*
 * Lets a user accept many handwritten bills into store at once, all against one chosen request.
 * The user narrows a grid of requests by client and a day range. Each filter change makes
 * GetAvaliableRequests rebuild that list from the user's places. Bill numbers and seat counts are
 * typed in, checked, and gathered in DataFields.AddedBills, which feeds the second grid through
 * copies made by GetAddedBills. The accept button forces validation. Only when
 * BillAcceptToStoreMassHandwrittenFields reports no error does it save every gathered bill against
 * the selected request, clear the form and refresh the main journals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using System.ComponentModel;
using GalreTor.UserControls.Custom;
using MessageBox = System.Windows.MessageBox;

namespace GalreTor.UserControls.BillControls
{
    public partial class BillAcceptToStoreMass_Handwritten : UserControl
    {
        /// <summary>
        /// Supplies the user ID that picks the places whose requests are listed. The same ID is
        /// recorded as the author of each saved bill.
        /// </summary>
        public User CurrentUser;

        /// <summary>
        /// May be null; WriteToOperationsJournal then drops the message. When set, it receives a
        /// WriteToOperationsJournalEventArgs whose text already carries the form prefix.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;
        
        /// <summary>
        /// Holds the filter and collected bills, and answers validation through IDataErrorInfo; it
        /// is created with a back reference to this control so it can read the request grid.
        /// </summary>
        protected BillAcceptToStoreMassHandwrittenFields DataFields;

        public delegate void RefreshJournalsDelegate(string targetContentId = null);
        
        /// <summary>
        /// Invoked with "BillJournal" once bills are saved, so the host form can reload that
        /// journal.
        /// </summary>
        public RefreshJournalsDelegate RefreshJournals;

        public BillAcceptToStoreMass_Handwritten(User uObj, RefreshJournalsDelegate refreshJournalsFunction)
        {
            InitializeComponent();

            this.CurrentUser = uObj;

            // GetAvaliableRequests reads both CurrentUser and DataFields, so both are assigned
            // before the date pickers get values that may reload the grid.
            DataFields = new BillAcceptToStoreMassHandwrittenFields(this);

            this.RefreshJournals = refreshJournalsFunction;

            // Устанавливаем дату приема на склад как текущую дату
            DateTime now = DateTime.Now;
            // Defaults the range to the whole current day, from 00:00:00 to 23:59:59.
            dateTimePickerAcceptToStoreDateFrom.Value = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            dateTimePickerAcceptToStoreDateTo.Value = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);

            clientSelectCtrl.ValueSelected += clientSelectCtrl_ValueSelected;
        }

        /// <summary>
        /// Reloads requests only when the selected client really changes: null to a client, a
        /// client to null, or one client ID to another. Re-selecting the same client ID does
        /// nothing.
        /// </summary>
        public void clientSelectCtrl_ValueSelected(object sender, EventArgs e)
        {
            ClientSelectEventArgs eClientSelect = (ClientSelectEventArgs)e;
            bool update = false;
            if ((eClientSelect.Client != null)&&(DataFields.SelectedClient == null))
            {
                update = true;
            }
            else if ((eClientSelect.Client == null) && (DataFields.SelectedClient != null))
            {
                update = true;
            }
            else if ((eClientSelect.Client != null) && (DataFields.SelectedClient != null))
            {
                if (eClientSelect.Client.ID != DataFields.SelectedClient.ID)
                {
                    update = true;
                }
            }
            if (update)
            {
                // При любом изменении любого из полей фильтра перезагружаем список заявок
                // В случае, если заявка не выбрана, не указана дата приема на склад, показываем все заявки
                DataFields.SelectedClient = eClientSelect.Client;
                this.dataGridRequests.ItemsSource = GetAvaliableRequests();
            }
        }

        /// <summary>
        /// Returns an empty list when either date picker has no value. Otherwise it collects
        /// requests in the four statuses for each of the user's places, each request listed once.
        /// </summary>
        public List<Request> GetAvaliableRequests()
        {
            List<Request> requests = new List<Request>();

            if (dateTimePickerAcceptToStoreDateFrom.Value.HasValue && dateTimePickerAcceptToStoreDateTo.Value.HasValue)
            {
                // Сначала выбираем все места приема
                List<UserInPlace> userInPlaces = UserInPlaceManager.GetByUserId(CurrentUser.UserID);

                // Получаем статусы создания, выполнения и отработки заявок
                Status statusCreatedRequest = StatusModel.GetByArticul("create", StatusScope.Request);
                // The status lookups by articul feed one ID list, so a request in any of the four
                // statuses matches.
                Status statusActiveRequest = StatusModel.GetByArticul("execute", StatusScope.Request);
                Status statusFinishedRequest = StatusModel.GetByArticul("close", StatusScope.Request);
                Status statusTraceRequest = StatusModel.GetByArticul("trace", StatusScope.Request);
                List<int> statusIDs = new List<int>();
                statusIDs.Add(statusCreatedRequest.ID);
                statusIDs.Add(statusActiveRequest.ID);
                statusIDs.Add(statusFinishedRequest.ID);
                statusIDs.Add(statusTraceRequest.ID);

                // A null clientID is passed through unchanged, so with no client chosen the query
                // is not narrowed by client.
                int? clientID = null;
                if (DataFields.SelectedClient != null)
                {
                    clientID = DataFields.SelectedClient.ID;
                }

                // Times typed into the pickers are dropped and the range is widened to whole days.
                // For example, From 10:30 on day 5 becomes 00:00:00 on day 5, and To 09:00 on day
                // 7 becomes 23:59:59 on day 7.
                DateTime from = new DateTime(dateTimePickerAcceptToStoreDateFrom.Value.Value.Year, dateTimePickerAcceptToStoreDateFrom.Value.Value.Month, dateTimePickerAcceptToStoreDateFrom.Value.Value.Day, 0, 0, 0);
                DateTime to = new DateTime(dateTimePickerAcceptToStoreDateTo.Value.Value.Year, dateTimePickerAcceptToStoreDateTo.Value.Value.Month, dateTimePickerAcceptToStoreDateTo.Value.Value.Day, 23, 59, 59);

                // Для каждого места приема выбираем заявки
                foreach (UserInPlace userInPlace in userInPlaces)
                {
                    // Queried once per place, so the cost grows with the number of places assigned
                    // to the user.
                    List<Request> currentRequests = RequestModel.GetByClientIDAndPlaceFromAndStatuses(clientID, statusIDs, userInPlace.PlaceID, userInPlace.PlaceScope, from, to);

                    // Проверяем что заявок с таким ID еще не было выбрано
                    foreach (Request item in currentRequests)
                    {
                        // A request reachable from two of the user's places is returned by both
                        // queries but kept only once, matched by ID.
                        if (requests.Find(p => p.ID == item.ID) == null)
                        {
                            requests.Add(item);
                        }
                    }
                }
            }

            return requests;
        }

        /// <summary>
        /// Prefixes every message with the form name before raising the event.
        /// </summary>
        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs e = new WriteToOperationsJournalEventArgs("Масс. прием на склад р/п: " + message);
                OnWriteToOperationsJournal(this, e);
            }
        }

        /// <summary>
        /// Relays journal events from a child RequestDetails window. The child's message passes
        /// through the one-argument overload, so it also gets this form's prefix.
        /// </summary>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            WriteToOperationsJournalEventArgs eWrite = (WriteToOperationsJournalEventArgs)e;
            this.WriteToOperationsJournal(eWrite.Message);
        }

        /// <summary>
        /// Opens the request card only when the element under the mouse sits inside a DataGridCell
        /// and exactly one Request is selected. Double-clicks on headers or empty grid space are
        /// ignored.
        /// </summary>
        private void dataGridRequests_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement originalSource = e.MouseDevice.DirectlyOver;

            if (originalSource != null)
            {
                if (originalSource is FrameworkElement)
                {
                    if ((originalSource as FrameworkElement).Parent is DataGridCell)
                    {
                        DataGrid grid = sender as DataGrid;
                        if ((grid != null) && (grid.SelectedItems != null))
                        {
                            if ((grid.SelectedItems.Count == 1) && (grid.SelectedItem is Request))
                            {
                                Request selectedItem = (Request)grid.SelectedItem;
                                this.WriteToOperationsJournal("Карточка заявки № " + selectedItem.ID);
                                GalreTor.UserForms.RequestForms.RequestDetails requestDetailsWindow = 
                                    new GalreTor.UserForms.RequestForms.RequestDetails(selectedItem, CurrentUser);
                                requestDetailsWindow.OnWriteToOperationsJournal += this.WriteToOperationsJournal;
                                // ShowDialog blocks this control until the request card is closed.
                                requestDetailsWindow.ShowDialog();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the grid through the context menu's PlacementTarget and opens the card for the
        /// item of the first selected cell. It does nothing when no cell is selected.
        /// </summary>
        private void dataGridRequestsContextMenu_Details_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;

            DataGrid grid = (DataGrid)contextMenu.PlacementTarget;
            if (grid.SelectedCells.Count == 0)
            {
                return;
            }
            Request selected = (Request)grid.SelectedCells[0].Item;

            this.WriteToOperationsJournal("Карточка заявки № " + selected.ID);
            GalreTor.UserForms.RequestForms.RequestDetails requestDetailsWindow =
                new GalreTor.UserForms.RequestForms.RequestDetails(selected, CurrentUser);
            requestDetailsWindow.OnWriteToOperationsJournal += this.WriteToOperationsJournal;
            requestDetailsWindow.ShowDialog();
        }

        private void dateTimePickerAcceptToStoreDate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // При любом изменении любого из полей фильтра перезагружаем список заявок
            // В случае, если заявка не выбрана, не указана дата приема на склад, показываем все заявки
            this.dataGridRequests.ItemsSource = GetAvaliableRequests();
        }

        /// <summary>
        /// Delete removes every selected row from DataFields.AddedBills, matching rows by IDPub.
        /// The grid is then rebound to a new copy, because a plain List raises no change
        /// notifications.
        /// </summary>
        private void dataGridAddedBills_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DataGrid grid = (DataGrid)sender;
                bool reBind = false;
                foreach (Object item in grid.SelectedItems)
                {
                    Bill selItem = DataFields.AddedBills.Find(p => p.IDPub == (item as Bill).IDPub);
                    DataFields.AddedBills.Remove(selItem);
                    reBind = true;
                }

                if (reBind)
                {
                    this.dataGridAddedBills.ItemsSource = GetAddedBills();
                }
            }
        }

        /// <summary>
        /// Switches DataFields to immediate validation so its indexer starts reporting errors. It
        /// then walks the top-level layout, pushing bound picker values and showing hints for empty
        /// grids.
        /// </summary>
        public void ForceValidate()
        {
            this.DataFields.UseImmidiateValidation = true;
            foreach (FrameworkElement item in this.gridMain.Children)
            {
                if (item is StackPanel)
                {
                    this.ForceValidateElements(item as StackPanel);
                }
                if (item is DataGrid)
                {
                    try
                    {
                        if (this.DataFields.AddedBills.Count == 0)
                        {
                            MessageBox.Show("Добавьте хотя бы одну накладную");
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Recurses into nested StackPanels, so controls at any nesting depth are reached. The
        /// message boxes here only inform the user; whether saving goes ahead is decided later by
        /// DataFields.IsError.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement item in stackPanel.Children)
            {
                if (item is StackPanel)
                {
                    StackPanel itemStackPanel = item as StackPanel;
                    this.ForceValidateElements(itemStackPanel);
                }
                if (item is DateTimePicker)
                {
                    try
                    {
                        DateTimePicker dateTimePicer = item as DateTimePicker;
                        // Pushes the picker's current value into its binding source so validation
                        // runs now. A picker without a binding returns null here, and the
                        // exception that follows is ignored.
                        dateTimePicer.GetBindingExpression(Xceed.Wpf.Toolkit.DateTimePicker.ValueProperty).UpdateSource();
                    }
                    catch (Exception)
                    {

                    }
                }
                if (item is DataGrid)
                {
                    if ((item as DataGrid).Name == "dataGridRequests")
                    {
                        if (dataGridRequests.SelectedItem == null)
                        {
                            MessageBox.Show("Выберите заявку");
                        }
                    }
                    if ((item as DataGrid).Name == "dataGridAddedBills")
                    {
                        if (dataGridAddedBills.Items.Count == 0)
                        {
                            MessageBox.Show("Добавьте хотя бы одну накладную");
                        }
                    }
                }
            }
        }

        private void buttonDoAcceptToStore_Click(object sender, RoutedEventArgs e)
        {
            // Форсируем валидацию полей формы
            this.ForceValidate();

            // IsError is read after ForceValidate has turned on immediate validation; before that
            // the indexer always returns null and no error could be seen.
            if (!DataFields.IsError)
            {                
                // Добавляем записи в БД
                // Получаем статус приема на склад
                Status acceptStatus = StatusModel.GetByArticul("received", StatusScope.Bill);

                // Формируем необходимые результирующие параметры
                Request requestObj = DataFields.SelectedRequest;

                // Every collected bill is saved with the same request and received status. A bill
                // with no seat count is saved with 0.
                foreach (Bill item in DataFields.AddedBills)
                {
                    BillModel.AddHandwritten(item.IDPub, requestObj, acceptStatus.ID, item.NumberOfSeats ?? 0, true, null, String.Empty, String.Empty, CurrentUser.UserID);
                }

                // Обновляем источники данных формы
                DataFields.AddedBills.Clear();
                // Setting both sources to null empties the grids. The request list stays empty
                // until the next filter change calls GetAvaliableRequests.
                dataGridRequests.ItemsSource = null;
                dataGridAddedBills.ItemsSource = null;

                // Сбрасываем выбранное значение по клиенту
                this.clientSelectCtrl.Init(null, false);

                // Обновляем журналы на основной форме
                RefreshJournals("BillJournal");

                System.Windows.MessageBox.Show("Накладные приняты на склад");
            }
        }
        /// <summary>
        /// Copies DataFields.AddedBills into a new list, so each assignment to ItemsSource is a
        /// fresh instance and the grid redraws. Later edits to the copy do not reach DataFields.
        /// </summary>
        public List<Bill> GetAddedBills()
        {
            // Передаем в datagrid коллекцию, сформированную DataFields
            List<Bill> items = new List<Bill>();
            foreach (Bill item in DataFields.AddedBills)
            {
                items.Add(item);
            }
            return items;
        }

        private void buttonDoAddBill_Click(object sender, RoutedEventArgs e)
        {
            // Проверяем, что номер накладной и кол-во заполнены корректно
            string idpub = textBoxBillIDPub.Text.Trim();

            // Checks run in order, and the first failure shows its message and stops: number
            // present, seats present, seats an integer, seats above zero, number not in the
            // database, number not already collected.
            if (!String.IsNullOrEmpty(idpub))
            {
                string numberOfSeatsStr = textBoxNumberOfSeats.Text.Trim();
                if (!String.IsNullOrEmpty(numberOfSeatsStr))
                {
                    try
                    {
                        // Convert.ToInt32 throws for text such as "abc" or for values beyond the
                        // Int32 range; the catch below turns either case into the integer message.
                        // For example, " 12 " is trimmed to "12" and gives 12.
                        Int32 numberOfSeats = Convert.ToInt32(numberOfSeatsStr);

                        if (numberOfSeats > 0)
                        {
                            // Проверяем что такой накладной нет в БД
                            Bill bill = BillModel.GetByIDPub(idpub);
                            // A null result means no bill with this number exists yet; an existing
                            // number is refused.
                            if (bill == null)
                            {
                                // Проверяем что накладная не была добавлена ранее
                                if (DataFields.AddedBills.Find(p => p.IDPub == idpub) == null)
                                {
                                    // After adding, both text boxes are cleared and focus goes
                                    // back to the number box so the next bill can be typed at
                                    // once.
                                    DataFields.AddedBills.Add(new Bill(idpub, null, numberOfSeats, DateTime.Now) );
                                    textBoxBillIDPub.Text = String.Empty;
                                    textBoxNumberOfSeats.Text = String.Empty;
                                    dataGridAddedBills.ItemsSource = GetAddedBills();
                                    textBoxBillIDPub.Focus();
                                }
                                else
                                {
                                    MessageBox.Show("Вы уже приняли накладную с таким номером");
                                }
                            }
                            else
                            {
                                MessageBox.Show("В системе уже заведена накладная с таким номером");
                            }
                        }
                        else
                        {
                            MessageBox.Show("Количество мест должно быть больше нуля");
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Количество мест должно быть целым числом");
                    }
                }
                else
                {
                    MessageBox.Show("Укажите количество мест");
                }
            }
            else
            {
                MessageBox.Show("Укажите номер накладной");
            }
        }
    }

    /// <summary>
    /// Serves as the form's data holder and IDataErrorInfo source. Errors are reported only after
    /// UseImmidiateValidation is set to true.
    /// </summary>
    public class BillAcceptToStoreMassHandwrittenFields : IDataErrorInfo
    {
        public BillAcceptToStoreMass_Handwritten Form;

        /// <summary>
        /// While false, the indexer returns null for every name and IsError stays false.
        /// </summary>
        public Boolean UseImmidiateValidation;

        private Contragent selectedClient;
        public Contragent SelectedClient { 
            get
            {
                return selectedClient;
            }
            set
            {
                selectedClient = value;
            }
        }

        private List<Bill> addedBills;
        public List<Bill> AddedBills
        {
            get
            {
                return addedBills;
            }
            set
            {
                addedBills = value;
            }
        }

        /// <summary>
        /// Not stored: it reads the request grid's selection on each access, so it follows the
        /// user's current choice.
        /// </summary>
        public Request SelectedRequest
        {
            get
            {
                return Form.dataGridRequests.SelectedItem as Request;
            }
        }

        public BillAcceptToStoreMassHandwrittenFields(BillAcceptToStoreMass_Handwritten form)
        {
            this.Form = form;
            this.AddedBills = new List<Bill>();
        }

        /// <summary>
        /// Always null; errors are given per property through the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Asks the indexer about each public instance property by name and stops at the first
        /// error. Only "SelectedRequest" and "AddedBills" can yield one; names such as "Error",
        /// "IsError" and the indexer's "Item" fall to the default case.
        /// </summary>
        public bool IsError
        {
            get
            {
                Boolean isError = false;
                System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                foreach (System.Reflection.PropertyInfo prInfo in properties)
                {
                    if (this[prInfo.Name] != null)
                    {
                        isError = true;
                        break;
                    }
                }
                return isError;
            }
        }

        /// <summary>
        /// Returns a message for a property name that is invalid, or null when valid or not yet
        /// validating. Any exception while checking is swallowed and yields null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (!this.UseImmidiateValidation)
                {
                    return null;
                }
                String result = null;
                try
                {
                    switch (columnName)
                    {
                        case "SelectedRequest":
                            {
                                if (this.SelectedRequest == null)
                                {
                                    result = "Выберите заявку";
                                }
                            }
                            break;
                        case "AddedBills":
                            {
                                if (this.AddedBills.Count == 0)
                                {
                                    result = "Необходимо выбрать хотя бы одну накладную";
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch
                {

                }
                return result;
            }
        }
    }
}
