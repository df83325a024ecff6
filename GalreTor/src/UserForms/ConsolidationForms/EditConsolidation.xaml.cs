/*
 * Edits one consolidation in a dialog. It loads the editable values into an
 * EditConsolidationFields object bound to the text boxes, lists all special markings with the
 * linked ones preselected, and shows the bills held in DataFields.BillsInConsolidation in a grid.
 * Bills are added by public number only if their status is "received" and they are not already
 * listed, and the Delete key removes selected rows. Saving forces every text binding to validate,
 * requires at least one bill, writes the consolidation and its bills and markings through
 * ConsolidationModel, then closes. Journal messages, including those relayed from child bill
 * windows, go out through OnWriteToOperationsJournal prefixed with the consolidation number.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DaltaNia.Data;
using DaltaNia.Model;
using DaltaNia.Manager;

namespace GalreTor.UserForms.ConsolidationForms
{
    /// <summary>
    /// Логика взаимодействия для EditConsolidation.xaml
    /// </summary>
    public partial class EditConsolidation : Window
    {

        /// <summary>
        /// Its ID is used for the title, the journal prefix, the marking lookup and both save
        /// calls.
        /// </summary>
        protected Consolidation CurrentConsolidation;
        protected User CurrentUser;
        /// <summary>
        /// Set only after a successful save; it stays null if the window is closed any other way.
        /// </summary>
        public string ExecuteMessage;
        /// <summary>
        /// Raised with WriteToOperationsJournalEventArgs; when nothing is subscribed, journal
        /// writes do nothing.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        /// <summary>
        /// Поля соновного окна
        /// </summary>
        protected EditConsolidationFields DataFields;

        public EditConsolidation(Consolidation currentConsolidation, User currentUser,MainWindow parentWindow)
        {
            // InitializeComponent must run before LoadData, because LoadData touches the named
            // controls created by it.
            InitializeComponent();
            ParentWindow = parentWindow;
            CurrentConsolidation = currentConsolidation;
            CurrentUser = currentUser;           
            // For consolidation 42 the existing title gets " №42" appended.
            this.Title += " №" + CurrentConsolidation.ID;
            LoadData();
        }

        /// <summary>
        /// Загрузка данных
        /// </summary>
        protected void LoadData()
        {
            // DataFields holds the working bill list that the grid shows and that save writes
            // back, so additions and deletions stay in memory until save.
            DataFields = new EditConsolidationFields(this,CurrentConsolidation);

            List<ConsolidationSpecialMarking> SelectedSpecialMarkings = GetCheckComboboxSpecialMarkingBindCollection();

            List<ConsolidationSpecialMarking> ConsolidationSpecialMarkings = ConsolidationSpecialMarkingManager.GetByConsolidationID(CurrentConsolidation.ID);
            // The combobox offers every marking from GetAll; the loop then adds each marking
            // linked to this consolidation to SelectedItems, which save later reads back.
            checkComboboxSpecialMarking.ItemsSource = this.GetCheckComboboxSpecialMarkingBindCollection();
            foreach (ConsolidationSpecialMarking _SpecialMarking in ConsolidationSpecialMarkings)
            {
                checkComboboxSpecialMarking.SelectedItems.Add(_SpecialMarking);
            }

            // All text boxes share DataFields as DataContext so their XAML bindings read and write
            // its properties; ForceValidate later pushes these same bindings.
            textBoxNumberOfSeats.DataContext = DataFields;
            textBoxWeight.DataContext = DataFields;
            textBoxWidth.DataContext = DataFields;
            textBoxHeight.DataContext = DataFields;
            textBoxLength.DataContext = DataFields;
            textBoxSealNumber.DataContext = DataFields;
            textBoxDescription.DataContext = DataFields;           
            textBoxCarrierBillID.DataContext = DataFields;

            // The comparison uses ToUpper, so any letter case of "selectroute" enables the carrier
            // bill box; for other statuses it keeps the state set in XAML.
            if (CurrentConsolidation.StatusArticul.ToUpper() == "SELECTROUTE")
            {
                textBoxCarrierBillID.IsEnabled = true;
            }

            // Fills the grid with the bills already in DataFields.
            RefreshGrid();           
        }

        /// <summary>
        /// Список для привязки к combobox
        /// </summary>
        /// <returns></returns>
        public List<ConsolidationSpecialMarking> GetCheckComboboxSpecialMarkingBindCollection()
        {
            // Queried again on every call, so each call returns a fresh list.
            List<ConsolidationSpecialMarking> SpecialMarkings = ConsolidationSpecialMarkingManager.GetAll();
            return SpecialMarkings;
        }
  

        /// <summary>
        /// Запись в журнал операций
        /// </summary>
        /// <param name="message"></param>
        private void WriteToOperationsJournal(string message)
        {
            // The null check keeps the write silent when no one listens.
            if (this.OnWriteToOperationsJournal != null)
            {
                // With ID 42 and message "X", the journal text becomes "Редактировать консолидацию
                // № 42: X".
                var args = new WriteToOperationsJournalEventArgs("Редактировать консолидацию № " + CurrentConsolidation.ID + ": " + message);
                this.OnWriteToOperationsJournal(this, args);
            }
        }

        /// <summary>
        /// This overload matches EventHandler so child windows can be wired to it; e must be
        /// WriteToOperationsJournalEventArgs or the cast throws, and the relayed message gets this
        /// consolidation's prefix added on top of the child's text.
        /// </summary>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            WriteToOperationsJournalEventArgs eventArgs = (WriteToOperationsJournalEventArgs)e;
            WriteToOperationsJournal(eventArgs.Message);
        }

        /// <summary>
        /// Обработка клика на меню "Карточка накладной"
        /// </summary>
        private void dataGridBillsInConsolidationContextMenu_Details_Click(object sender, RoutedEventArgs e)
        {
            // Walks from the clicked item to its ContextMenu and then to the grid the menu is
            // placed on, so the handler works for whichever grid owns the menu.
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            DataGrid dataGridAvaliablebills = (DataGrid)contextMenu.PlacementTarget;
            // With no selection the handler returns before writing to the journal or opening
            // anything.
            if (dataGridAvaliablebills.SelectedCells.Count == 0)
            {
                return;
            }
            // The bill is the row item of the first selected cell.
            Bill bill = (Bill)dataGridAvaliablebills.SelectedCells[0].Item;

            // The journal entry is written before the dialog opens.
            WriteToOperationsJournal("Карточка накладной № " + bill.IDPub);
            GalreTor.UserForms.BillForms.BillDetails billDetail = new UserForms.BillForms.BillDetails(bill,CurrentUser,ParentWindow);
            // Wiring the child to the relay overload makes its journal messages pass through this
            // window's prefix and event.
            billDetail.OnWriteToOperationsJournal += new EventHandler(this.WriteToOperationsJournal);
            // ShowDialog blocks until the bill card is closed.
            billDetail.ShowDialog();
        }

        /// <summary>
        /// Обработка клика на кнопке "Добавить" 
        /// </summary>
        private void buttonDoAddBillByIDPub_Click(object sender, RoutedEventArgs e)
        {
            // The text is trimmed, so input made only of spaces counts as empty.
            if (!string.IsNullOrEmpty(textBoxAddBillByIDPub.Text.Trim()))
            {
                var BillIDPub = textBoxAddBillByIDPub.Text.Trim();
                var bObj = BillModel.GetByIDPub(BillIDPub);
                if (bObj != null)
                {
                    // Only a bill whose StatusID equals the bill-scope status with articul
                    // "received" may be added.
                    var _status = StatusModel.GetByArticul("received", StatusScope.Bill);
                    if (bObj.StatusID == _status.ID)
                    {
                        // Duplicates are detected by ID, not by object reference.
                        if (DataFields.BillsInConsolidation.Find(p => p.ID == bObj.ID) == null)
                        {
                            DataFields.BillsInConsolidation.Add(bObj);
                            RefreshGrid();
                        }
                        else
                        {
                            MessageBox.Show("Накладная с таким номером уже добавлена");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Накладная со статусом " + bObj.StatusName + " не может быть добавлена в консолидацию");
                    }                    
                }
                else
                {
                    MessageBox.Show("Накладная с таким номером не найдена");
                }
            }
            else
            {
                MessageBox.Show("Введите номер накладной");
            }
        }

        /// <summary>
        /// Обновление таблицы
        /// </summary> 
        protected void RefreshGrid()
        {           
            // A new list is assigned each time because a plain List raises no change
            // notifications, so reassigning ItemsSource is what makes additions and removals show
            // up.
            this.dataGridBillsInConsolidation.ItemsSource = this.GetBillsInConsolidationBindCollection();            
        }


        /// <summary>
        /// Список для привязки к гриду
        /// </summary>
        /// <returns></returns>
        public List<Bill> GetBillsInConsolidationBindCollection()
        {
            // The grid gets a copy, so the working list in DataFields is never itself the
            // ItemsSource.
            List<Bill> _Data = new List<Bill>();

            foreach (var item in DataFields.BillsInConsolidation)
            {
                _Data.Add(item);
            }


            return _Data;
        }




        ////Parent window
        protected MainWindow ParentWindow;

        /// <summary>
        /// Признак безошибочного редактирования
        /// </summary>
        public bool IsConsolidationEdit = false;

        /// <summary>
        /// Обработка нажатия кнопки DELETE в таблице BillsInConsolidation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridBillsInConsolidation_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Delete key is handled; other keys reach the grid untouched.
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                DataGrid dataGrid = (DataGrid)sender;
                bool deleted = false;
                // Removal happens on DataFields' list, not on the grid's source, so enumerating
                // SelectedItems is not disturbed.
                foreach (var item in dataGrid.SelectedItems)
                {
                    // The matching bill is found by ID.
                    Bill bill = DataFields.BillsInConsolidation.Find(p => p.ID == (item as Bill).ID);
                    DataFields.BillsInConsolidation.Remove(bill);
                    deleted = true;
                }
                // The grid is rebuilt only when at least one row was removed.
                if (deleted)
                {
                    RefreshGrid();
                }
            }       
        }


        /// <summary>
        /// Обработка валидации
        /// </summary>
        /// <param name="stackPanel"></param>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            // Nested StackPanels are visited recursively; children of other container types are
            // not visited.
            foreach (FrameworkElement element in stackPanel.Children)
            {
                if (element is StackPanel)
                {
                    StackPanel sp = element as StackPanel;
                    this.ForceValidateElements(sp);
                }
                if (element is TextBox)
                {
                    // A text box without a Text binding yields null here; the exception is caught
                    // and that box is skipped.
                    try
                    {
                        TextBox textBox = element as TextBox;
                        // UpdateSource pushes the current text into DataFields, so validation runs
                        // even for fields the user never touched.
                        textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception)
                    {
                        
                    }
                    
                }
            }
        }


        /// <summary>
        /// Обработка валидации
        /// </summary>
        private void ForceValidate()
        {
            // Set before pushing the bindings and left on afterwards.
            DataFields.UseImmidiateValidation = true;
            // Only StackPanels placed directly in gridMain are walked.
            foreach (FrameworkElement element in gridMain.Children)
            {
                if (element is StackPanel)
                {
                    this.ForceValidateElements(element as StackPanel);
                }
            }
        }

        private void buttonDoEdit_Click(object sender, RoutedEventArgs e)
        {
            this.ForceValidate();
            // IsError is read only after the forced validation above has updated it.
            if (!DataFields.IsError)
            {
                if (DataFields.BillsInConsolidation.Count > 0)
                {
                    // SelectedItems is copied into a typed list for the save call.
                    List<ConsolidationSpecialMarking> SelectedSpecialMarkings = new List<ConsolidationSpecialMarking>();
                    foreach (ConsolidationSpecialMarking SpecialMarking in checkComboboxSpecialMarking.SelectedItems)
                    {
                        SelectedSpecialMarkings.Add(SpecialMarking);
                    }

                    // Seal number, weight, seat count, dimensions, description and carrier bill ID
                    // come from the edited fields; every other value is passed on from
                    // DataFields.EditConsolidation, and the current user is sent as the editor.
                    ConsolidationModel.Upd(CurrentConsolidation.ID, DataFields.SealNumber, DataFields.EditConsolidation.PlaceFromID, DataFields.EditConsolidation.PlaceFromScope,
                                           DataFields.EditConsolidation.PlaceToID, DataFields.EditConsolidation.PlaceToScope, DataFields.Weight_Value, DataFields.NumberOfSeats_Value,
                                           DataFields.EditConsolidation.StorekeeperID, DataFields.Description, DataFields.EditConsolidation.StatusID, CurrentUser.UserID,
                                           DataFields.EditConsolidation.AgentID, DataFields.EditConsolidation.CarrierID, DataFields.EditConsolidation.RouteTypeID, DataFields.EditConsolidation.Price, 
                                           DataFields.EditConsolidation.DeliveryTimeMin, DataFields.EditConsolidation.DeliveryTimeMax, DataFields.EditConsolidation.MinWeight, DataFields.EditConsolidation.MinWeightPrice,
                                           DataFields.EditConsolidation.Step, DataFields.EditConsolidation.StepPrice, DataFields.CarrierBillID,
                                           DataFields.EditConsolidation.PrevStatusID, DataFields.EditConsolidation.TraceID, DataFields.EditConsolidation.TraceDate,
                                           DataFields.EditConsolidation.TraceAuthorID, DataFields.EditConsolidation.TraceDescription, DataFields.EditConsolidation.TransitDateTime, DataFields.Width_Value, DataFields.Height_Value, DataFields.Length_Value, DataFields.EditConsolidation.CloseDate, DataFields.EditConsolidation.ShipperID);

                    // Bills and markings are written after the main record, using the in-memory
                    // bill list and the copied marking selection.
                    ConsolidationModel.UpdateNearbyObjects(CurrentConsolidation.ID, DataFields.BillsInConsolidation, SelectedSpecialMarkings,CurrentUser.UserID);
                    this.ExecuteMessage = "Консолидация " + CurrentConsolidation.ID + " успешно изменена";
                    // This flag and ExecuteMessage let the opener tell a saved close from a
                    // cancelled one.
                    IsConsolidationEdit = true;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Консолидация должна содержать хотя бы одну накладную");
                }
            }
        }
    }
}
