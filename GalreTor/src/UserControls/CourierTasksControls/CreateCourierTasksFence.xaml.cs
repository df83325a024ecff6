    /*
     * Lets the user pick a courier, attach requests to new courier tasks for that courier one at a
     * time, and print a routing sheet for the batch. Couriers and requests are drawn from every
     * place linked to CurrentUser. Choosing a courier in the combo box initialises
     * courierSelectCtrl, and its ValueSelected event enables the content grid and loads the
     * eligible requests. Picking a row, or entering a request number, initialises
     * courierTaskFenceCtrl with that request and courier. Its CourierTaskCreated event adds the
     * task to CreatedCourierTasks, which the print button turns into a document and then empties.
     */
    using DaltaNia.Data;
    using DaltaNia.Manager;
    using DaltaNia.Model;
    using GalreTor.UserForms.RequestForms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Excel = Microsoft.Office.Interop.Excel;
    using System.IO;
    using System.Reflection;
    
    namespace GalreTor.UserControls.CourierTasksControls
    {
        public partial class CreateCourierTasksFence : UserControl
        {
            /// <summary>
            /// Scopes everything shown: its places choose couriers and requests, and its role and
            /// agent links decide which requests it may see.
            /// </summary>
            public User CurrentUser;
            /// <summary>
            /// Raised with WriteToOperationsJournalEventArgs, and only when something has
            /// subscribed.
            /// </summary>
            public EventHandler OnWriteToOperationsJournal;
            public RefreshJournalsDelegate RefreshJournals;
            /// <summary>
            /// Stays null until the first task is created in this control, then collects tasks for
            /// the routing sheet until a print succeeds.
            /// </summary>
            protected List<CourierTask> CreatedCourierTasks;
    
            public CreateCourierTasksFence(User uObj, RefreshJournalsDelegate refreshJournalsFunction)
            {
                InitializeComponent();
                CurrentUser = uObj;
                RefreshJournals = refreshJournalsFunction;
                courierSelectCtrl.ValueSelected += courierSelectCtrl_ValueSelected;
                List<Courier> cList = new List<Courier>();
                // A courier linked to several of the user's places is added once, with duplicates
                // detected by ID through a linear Find.
                foreach (UserInPlace upObj in UserInPlaceManager.GetByUserId(CurrentUser.UserID))
                {
                    foreach (Courier cItem in CourierManager.GetByUserInPlaceID(upObj.PlaceID, upObj.PlaceScope, false))
                    {
                        if (cList.Find(p => (p.ID == cItem.ID)) == null)
                        {
                            cList.Add(cItem);
                        }
                    }
                }
                // Sorted before the placeholder is inserted so the prompt entry stays at index 0.
                cList= cList.OrderBy(p => p.LFP).ToList();
                // The placeholder has ID 0, which the combo box selection handler treats as "no
                // courier" and ignores.
                cList.Insert(0, new Courier(0, null, "Выберите курьера из ваших привязок", string.Empty, string.Empty, string.Empty));
                comboBoxAvaliableCouriers.ItemsSource = cList;
                comboBoxAvaliableCouriers.SelectedIndex = 0;
                courierTaskFenceCtrl.CourierTaskCreated += courierTaskFenceCtrl_CourierTaskCreated;
            }
    
            protected void courierTaskFenceCtrl_CourierTaskCreated(object sender, EventArgs e)
            {
                // The cast expects CreateCourierTaskFenceEventArgs; any other argument type throws
                // InvalidCastException here.
                CreateCourierTaskFenceEventArgs p = (CreateCourierTaskFenceEventArgs)e;
                if (CreatedCourierTasks == null)
                {
                    CreatedCourierTasks = new List<CourierTask>();
                }
                // The task is fetched again by the ID reported in the event, so the printed sheet
                // uses the stored record.
                CreatedCourierTasks.Add(CourierTaskModel.GetByID(p.CourierTaskID));
                // Printing becomes possible once at least one task exists in CreatedCourierTasks.
                buttonDoPrintCourierTaskRoutingSheet.IsEnabled = true;
                // Init with a null request clears the form, which stays disabled until another
                // request is chosen.
                courierTaskFenceCtrl.Init(null, CurrentUser, null);
                courierTaskFenceCtrl.IsEnabled = false;
                // Reloaded so the grid reflects request statuses after the new task.
                dataGridAvaliableRequests.ItemsSource = GetAvaliableRequestsBindCollection();
                MessageBox.Show("Задача курьеру №" + p.CourierTaskID + " создана. Форма очищена. Можно создавать новую задачу");
            }
    
            protected void courierSelectCtrl_ValueSelected(object sender, EventArgs e)
            {
                // The content grid is disabled until a courier has been chosen here, so requests
                // can't be picked without one.
                gridContent.IsEnabled = true;
                courierTaskFenceCtrl.IsEnabled = false;
                courierTaskFenceCtrl.Init(null, CurrentUser, null);
                dataGridAvaliableRequests.ItemsSource = GetAvaliableRequestsBindCollection();
            }
    
            private void comboBoxAvaliableCouriers_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                Courier selectedItem = comboBoxAvaliableCouriers.SelectedItem as Courier;
                // Selecting the placeholder (ID 0) leaves courierSelectCtrl as it was and does not
                // reset the form.
                if (selectedItem.ID != 0)
                {
                    courierSelectCtrl.Init(selectedItem);
                }
            }
    
            /// <summary>
            /// For each of the user's places, requests in the "create" status and then in the
            /// "execute" status are gathered and merged without duplicates. Non-administrators see
            /// only requests whose AgentID is one of their agent contragents. A request is kept
            /// only when its last execute status is absent or Failure: a request whose last execute
            /// status is Failure is listed, while one with any other value is skipped.
            /// </summary>
            public List<DaltaNia.Data.Request> GetAvaliableRequestsBindCollection()
            {
                // Administrators skip the agent filter and see every request from the places.
                bool isAdmin = CurrentUser.IsUserInRole(RoleArticul.Administrator);
                Status rCreateStatus = StatusModel.GetByArticul("create", StatusScope.Request);
                Status rExecuteStatus = StatusModel.GetByArticul("execute", StatusScope.Request);
    
                List<DaltaNia.Data.Request> res = new List<DaltaNia.Data.Request>();
    
                // Fetched once and reused by the filters for every place.
                List<Contragent> currUserAgents = ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false);
                foreach (UserInPlace upObj in UserInPlaceManager.GetByUserId(CurrentUser.UserID))
                {
                    List<DaltaNia.Data.Request> clientRequestslist = null;
    
                    if (isAdmin)
                    {
                        clientRequestslist = RequestModel.GetByPlaceFromAndStatus(upObj.PlaceID, rCreateStatus.ID, upObj.PlaceScope);
                    }
    
                    else
                    {
                        clientRequestslist = RequestModel.GetByPlaceFromAndStatus(upObj.PlaceID, rCreateStatus.ID, upObj.PlaceScope).Where(p => p.AgentID.HasValue && (currUserAgents.Find(s => s.ID == p.AgentID.Value) != null)).ToList();
                    }
                    foreach (DaltaNia.Data.Request rItem in clientRequestslist)
                    {
                        // Deduplication spans both lists and all places, so a request is added
                        // only the first time it appears.
                        if (res.Find(p => (p.ID == rItem.ID)) == null)
                        {
                            if (rItem.LastExecuteStatusEnum == null || (rItem.LastExecuteStatusEnum.HasValue && rItem.LastExecuteStatusEnum.Value == CourierTaskStatus.Failure))
                            {
                                res.Add(rItem);
                            }
                        }
                    }
    
                    List<DaltaNia.Data.Request> agentRequestslist = null;
    
                    if (isAdmin)
                    {
                        agentRequestslist = RequestModel.GetByPlaceFromAndStatus(upObj.PlaceID, rExecuteStatus.ID, upObj.PlaceScope);
                    }
    
                    else
                    {
                        agentRequestslist = RequestModel.GetByPlaceFromAndStatus(upObj.PlaceID, rExecuteStatus.ID, upObj.PlaceScope).Where(p => p.AgentID.HasValue && (currUserAgents.Find(s => s.ID == p.AgentID.Value) != null)).ToList();
                    }
    
                    foreach (DaltaNia.Data.Request rItem in agentRequestslist)
                    {
                        if (res.Find(p => (p.ID == rItem.ID)) == null)
                        {
                            if (rItem.LastExecuteStatusEnum == null || (rItem.LastExecuteStatusEnum.HasValue && rItem.LastExecuteStatusEnum.Value == CourierTaskStatus.Failure))
                            {
                                res.Add(rItem);
                            }
                        }
                    }
    
                }
                return res;
            }
    
            /// <summary>
            /// Opens the request card only when the element under the pointer sits in a
            /// DataGridCell, so double-clicks on headers or empty space do nothing. Exactly one row
            /// must be selected.
            /// </summary>
            private void dataGridAvaliableRequests_MouseDoubleClick(object sender, MouseButtonEventArgs e)
            {
                IInputElement inputElement = e.MouseDevice.DirectlyOver;
                if (inputElement != null && inputElement is FrameworkElement)
                {
                    if (((FrameworkElement)inputElement).Parent is DataGridCell)
                    {
                        DataGrid grid = sender as DataGrid;
                        if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                        {
                            DaltaNia.Data.Request rObj = grid.SelectedItem as DaltaNia.Data.Request;
                            if (rObj != null)
                            {
                                WriteToOperationsJournal("Карточка заявки № " + rObj.ID);
                                RequestDetails rf = new RequestDetails(rObj, CurrentUser);
                                // Messages from the card go through the adapter overload, so they
                                // receive this control's journal prefix.
                                rf.OnWriteToOperationsJournal += WriteToOperationsJournal;
                                rf.ShowDialog();
                            }
    
                        }
                    }
                }
            }
    
            /// <summary>
            /// Finds the grid through the ContextMenu's PlacementTarget and opens the card for the
            /// item of the first selected cell. It returns silently when no cell is selected.
            /// </summary>
            private void dataGridAvaliableRequestsContextMenu_Details_Click(object sender, RoutedEventArgs e)
            {
                MenuItem item = (MenuItem)sender;
                ContextMenu ctx = (ContextMenu)item.Parent;
                DataGrid dataGrid = (DataGrid)ctx.PlacementTarget;
                if (dataGrid.SelectedCells.Count == 0)
                {
                    return;
                }
                DaltaNia.Data.Request rObj = (DaltaNia.Data.Request)dataGrid.SelectedCells[0].Item;
                WriteToOperationsJournal("Карточка заявки № " + rObj.ID);
                RequestDetails rf = new RequestDetails(rObj, this.CurrentUser);
                rf.OnWriteToOperationsJournal += WriteToOperationsJournal;
                rf.ShowDialog();
            }
    
            /// <summary>
            /// Loads one request by number into the task form, checked in this order: the text is
            /// non-empty, it parses to an int, the request exists, the user may see it
            /// (administrator, or agent match), and the request allows SetCourierTask.
            /// </summary>
            private void buttonDoAddRequestByIDPub_Click(object sender, RoutedEventArgs e)
            {
                if (!string.IsNullOrEmpty(textBoxAddRequestByID.Text.Trim()))
                {
                    // The bare catch takes every exception in this block, not just a failed
                    // Convert.ToInt32 such as on "12a" or a value beyond int range, and reports
                    // each one with the same number message.
                    try
                    {
                        int intID = Convert.ToInt32(textBoxAddRequestByID.Text.Trim());
                        DaltaNia.Data.Request rObj = RequestModel.GetById(intID);
                        if (rObj != null)
                        {
                            bool isAdmin = CurrentUser.IsUserInRole(RoleArticul.Administrator);
                            bool res = false;
                            if (isAdmin)
                            {
                                res = true;
                            }
                            else
                            {
                                List<Contragent> currUserAgents = ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false);
                                // A request without an AgentID is refused for non-administrators.
                                if (rObj.AgentID.HasValue && currUserAgents.Find(p => (p.ID == rObj.AgentID.Value)) != null)
                                {
                                    res = true;
                                }
                            }
                            if (res)
                            {
                                if (RequestModel.CheckPossibleAction(rObj, RequestAvaliableActions.SetCourierTask, CurrentUser.UserID))
                                {
                                    courierTaskFenceCtrl.IsEnabled = true;
                                    // The courier currently held by courierSelectCtrl becomes the
                                    // courier of the new task.
                                    courierTaskFenceCtrl.Init(rObj, CurrentUser, courierSelectCtrl.SelectedObj);
                                }
                                else
                                {
                                    MessageBox.Show("Заявке со статусом " + rObj.StatusName + " не может быть назначена задача");
                                }
                            }
                            else
                            {
                                MessageBox.Show("Заявка назначена другому агенту");
                            }
                        }
                        else
                        {
                            MessageBox.Show("Заявка с таким номером не найдена");
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Номер заявки должен быть числом");
                    }
                }
                else
                {
                    MessageBox.Show("Введите номер заявки");
                }
            }
    
            /// <summary>
            /// Adds a fixed prefix to every message. With no subscriber the message is dropped.
            /// </summary>
            private void WriteToOperationsJournal(string message)
            {
                if (OnWriteToOperationsJournal != null)
                {
                    WriteToOperationsJournalEventArgs arg = new WriteToOperationsJournalEventArgs("Задачи на забор (масс): " + message);
                    OnWriteToOperationsJournal(this, arg);
                }
            }
    
            /// <summary>
            /// Adapter overload with an event-handler signature, so it can subscribe to the card's
            /// journal event. The cast requires WriteToOperationsJournalEventArgs.
            /// </summary>
            private void WriteToOperationsJournal(object sender, EventArgs e)
            {
                WriteToOperationsJournalEventArgs ee = (WriteToOperationsJournalEventArgs)e;
                WriteToOperationsJournal(ee.Message);
            }
    
            private void dataGridAvaliableRequests_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // SelectedIndex is -1 when the selection is cleared, for example after ItemsSource
                // is replaced, so the form is not reset then.
                if (dataGridAvaliableRequests.SelectedIndex >= 0)
                {
                    DaltaNia.Data.Request rObj = dataGridAvaliableRequests.SelectedItem as DaltaNia.Data.Request;
                    courierTaskFenceCtrl.IsEnabled = true;
                    courierTaskFenceCtrl.Init(rObj, CurrentUser, courierSelectCtrl.SelectedObj);
                }
            }
    
            private void buttonDoRefreshJournals_Click(object sender, RoutedEventArgs e)
            {
                // Asks the host to refresh the journal identified by this key.
                RefreshJournals("CourierTasksJournal");
            }
    
            /// <summary>
            /// Builds the routing-sheet document from CreatedCourierTasks, the author's display
            /// name and fixed placeholder Basis and Office values. It writes the file to the
            /// application directory, replacing any earlier file of that name, and prints it
            /// through a hidden Excel instance.
            /// </summary>
            private void buttonDoPrintCourierTaskRoutingSheet_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    DocumentTemplatesArticul dtArticul = DocumentTemplatesArticul.CourierTaskRoutingSheetFence;
                    Documents doc = DocumentsModel.CreateDocument(
                        new Dictionary<string, object>()
                        {
                            {
                                "Tasks",
                                CreatedCourierTasks
                            },
                            {
                                "Author",
                                UsersModel.GetByUserID(CurrentUser.UserID).DisplayName
                            },
                            {
                                "Basis",
                                "Не указан"
                            },
                            {
                                "Office",
                                "Не указан"
                            }
                        }, DocumentTemplatesScope.CourierTask, dtArticul);
    
                    // Passed in the Copies position of PrintOut, which starts printing at page 1
                    // with no end page given.
                    int intPagesCnt = 1;
                    Excel.Application app = new Excel.Application();
                    // The finally block quits Excel even if writing, opening or printing throws,
                    // so no hidden Excel process is left running.
                    try
                    {
    
                    app.Visible = false;
                    // Отключить окна с предупреждениями
                    app.DisplayAlerts = false;
    
                    string filename = DocumentTemplatesModel.GetArticulStr(dtArticul) + ".xlsx";
                    string path = AppDomain.CurrentDomain.BaseDirectory + @"\" + filename;
    
                    using (FileStream stream = new FileStream(path, FileMode.Create))
                    {
                        stream.Write(doc.FileData, 0, doc.FileData.Length);
                        stream.Close();
                    }
    
                    Excel.Workbook wb = app.Workbooks.Open(path);
                    wb.PrintOut(1, Type.Missing, intPagesCnt, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    // Closed without saving, so the file on disk keeps the generated content.
                    wb.Close(false);
                    }
                    finally
                    {
                        app.Quit();
                    }
                    // Cleared only after printing succeeds. On an exception the tasks are kept, so
                    // printing can be retried.
                    CreatedCourierTasks = new List<CourierTask>();
                    MessageBox.Show("Документ отправлен на печать");   
                }
                catch (Exception ex)
                {
                    // Catches failures from document creation, file writing and Excel alike.
                    MessageBox.Show("Ошибка при попытке печати документа. " + ex.Message);
                }   
            }
    
            /// <summary>
            /// targetContentId names the journal to refresh and defaults to null.
            /// </summary>
            public delegate void RefreshJournalsDelegate(string targetContentId = null);
        }
    }
