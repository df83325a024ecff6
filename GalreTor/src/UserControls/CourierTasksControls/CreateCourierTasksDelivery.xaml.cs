/*
 * A WPF control for assigning bills to a courier as delivery tasks, one bill at a time. A courier
 * is chosen from the couriers linked to the user's places, and the grid then lists bills awaiting
 * delivery at those places. A bill can also be added by its public number. Picking a bill loads it
 * into courierTaskDeliveryCtrl, which creates the task and raises CourierTaskCreated. Created
 * tasks build up in CreatedCourierTasks until they are printed together as one routing sheet
 * through Excel.
 */
namespace GalreTor.UserControls.CourierTasksControls {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using DaltaNia.Data;
	using GalreTor.UserForms.BillForms;
	using GalreTor.UserControls.Custom;
	using DaltaNia.Manager;
	using DaltaNia.Model;

	/// <summary>
	/// Логика взаимодействия для CreateCourierTasksDelivery.xaml
	/// </summary>
	public partial class CreateCourierTasksDelivery : UserControl {
		#region Public fields
		/// <summary>
		/// Drives every lookup here: courier list, bill list, role checks and the author name on
		/// the printed sheet.
		/// </summary>
		public User CurrentUser;
		/// <summary>
		/// Raised with WriteToOperationsJournalEventArgs, both for this control's own messages and
		/// for messages relayed from opened bill cards.
		/// </summary>
		public EventHandler OnWriteToOperationsJournal;
		public delegate void RefreshJournalsDelegate(String targetContentId = null);
		public RefreshJournalsDelegate RefreshJournals;
		#endregion

		#region Protected fields
		/// <summary>
		/// Tasks created since the last successful print; created lazily on the first task and
		/// replaced with an empty list after printing.
		/// </summary>
		protected List<CourierTask> CreatedCourierTasks;
		protected MainWindow ParentWindow;
		#endregion
		
		public CreateCourierTasksDelivery(User uObj, RefreshJournalsDelegate refreshJournalsFunction, MainWindow parentWindow) {
			InitializeComponent();
			this.ParentWindow = parentWindow;
			CurrentUser = uObj;
			RefreshJournals = refreshJournalsFunction;
			courierSelectCtrl.ValueSelected += courierSelectCtrl_ValueSelected;
			// заполняем список курьеров
			List<Courier> allAvaliableCouriers = new List<Courier>();
			// A courier reachable through several places appears once: the ID check skips repeats
			// before sorting by LFP.
			foreach (UserInPlace uip in UserInPlaceManager.GetByUserId(CurrentUser.UserID)) {
				foreach (Courier cItem in CourierManager.GetByUserInPlaceID(uip.PlaceID, uip.PlaceScope, false)) {
					if (allAvaliableCouriers.Find(p => p.ID == cItem.ID) == null) {
						allAvaliableCouriers.Add(cItem);
					}
				}
			}
			allAvaliableCouriers = allAvaliableCouriers.OrderBy(p => p.LFP).ToList();
			// Placeholder with ID 0 at index 0; comboBoxAvaliableCouriers_SelectionChanged ignores
			// it, so selecting it never initializes courierSelectCtrl.
			allAvaliableCouriers.Insert(0, new Courier(0, null, "Выберите курьера из ваших привязок", string.Empty, string.Empty, string.Empty, null));
			comboBoxAvaliableCouriers.ItemsSource = allAvaliableCouriers;
			comboBoxAvaliableCouriers.SelectedIndex = 0;
			courierTaskDeliveryCtrl.CourierTaskCreated += courierTaskDeliveryCtrl_CourierTaskCreated;
		}


		#region Protected methods
		/// <summary>
		/// Событие, возникающее при создании задачи курьеру
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void courierTaskDeliveryCtrl_CourierTaskCreated(object sender, EventArgs e) {
			// The event is expected to carry CreateCourierTaskDeliveryEventArgs; any other
			// EventArgs makes this cast throw.
			CreateCourierTaskDeliveryEventArgs args = (CreateCourierTaskDeliveryEventArgs)e;
			if (CreatedCourierTasks == null) {
				CreatedCourierTasks = new List<CourierTask>();
			}
			CreatedCourierTasks.Add(CourierTaskModel.GetByID(args.CourierTaskID));
			buttonDoPrintCourierTaskRoutingSheet.IsEnabled = true;
			// Clears the task form with a null bill and reloads the grid so the next task starts
			// from fresh data; the form stays disabled until another bill is picked.
			courierTaskDeliveryCtrl.Init(null, CurrentUser, null);
			dataGridAvaliableBills.ItemsSource = GetAvaliableBillsBindCollection();
			courierTaskDeliveryCtrl.IsEnabled = false;
			MessageBox.Show("Задача курьеру №" + args.CourierTaskID + " создана. Форма очищена. Можно создавать новую задачу");
		}

		protected void courierSelectCtrl_ValueSelected(object sender, EventArgs e) {
			// Choosing a courier unlocks the content area and resets any half-filled task, since
			// the pending bill was meant for the previous courier.
			gridContent.IsEnabled = true;
			courierTaskDeliveryCtrl.IsEnabled = false;
			courierTaskDeliveryCtrl.Init(null, CurrentUser, null);
			dataGridAvaliableBills.ItemsSource = GetAvaliableBillsBindCollection();
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Событие, обрабатывающее изменение значения в списке возможных курьеров
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void comboBoxAvaliableCouriers_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			Courier seletedCourier = comboBoxAvaliableCouriers.SelectedItem as Courier;
			if (seletedCourier.ID != 0) {
				courierSelectCtrl.Init(seletedCourier);
			}
		}

		/// <summary>
		/// Collects bills at every place linked to the user whose status is one of four
		/// delivery-stage statuses. Operators pass null agent IDs; other users are limited to
		/// agents returned by ContragentModel.GetByUserId.
		/// </summary>
		public List<Bill> GetAvaliableBillsBindCollection() {
			Status transitComplete = StatusModel.GetByArticul("transitcomplete", StatusScope.Bill);
			Status deliveryDelay = StatusModel.GetByArticul("deliverydelay", StatusScope.Bill);
			Status deliveryExpired = StatusModel.GetByArticul("deliveryexpired", StatusScope.Bill);
			Status delivery = StatusModel.GetByArticul("delivery", StatusScope.Bill);
			List<int> statusIDs = new List<int>();
			statusIDs.Add(transitComplete.ID);			
			statusIDs.Add(deliveryDelay.ID);			
			statusIDs.Add(deliveryExpired.ID);			
			statusIDs.Add(delivery.ID);			
			List<Bill> collection = new List<Bill>();
			bool isOperator = CurrentUser.IsUserInRole(RoleArticul.Operator);
			List<int> contIDs = null;
			if (!isOperator) {
				contIDs = new List<int>();
				foreach (Contragent conItem in ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false)) {
					contIDs.Add(conItem.ID);
				}
			}
			foreach (UserInPlace uipItem in UserInPlaceManager.GetByUserId(CurrentUser.UserID)) {
				collection.AddRange(BillModel.GetByPlaceToAndStatusIDs(uipItem.PlaceID, uipItem.PlaceScope, statusIDs, contIDs, CurrentUser.UserID));
			}
			List<int> chekedIDs = new List<int>();
			List<Bill> finalCollection = new List<Bill>();
			// Merges results from several places, keeping the first occurrence of each bill ID.
			foreach (Bill bItem in collection) {
				if (!chekedIDs.Contains(bItem.ID)) {
					chekedIDs.Add(bItem.ID);
					// Keeps a bill when LastExecuteStatusEnum is empty or Active. For example, a
					// bill whose last task status is anything else is dropped, even if its bill
					// status qualifies.
					if (!(bItem.LastExecuteStatusEnum.HasValue && bItem.LastExecuteStatusEnum.Value != CourierTaskStatus.Active)) {
						finalCollection.Add(bItem);
						chekedIDs.Add(bItem.ID);
					}
				}
			}
			return finalCollection;
		}

		/// <summary>
		/// Событие, работающее при открытии формы документа по двойному нажатию на datagrid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void dataGridAvaliableBills_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			IInputElement o = e.MouseDevice.DirectlyOver;
			// Acts only when the pointer is over an element inside a DataGridCell, so
			// double-clicks on headers or empty space do nothing. Exactly one row must be
			// selected.
			if (o != null && o is FrameworkElement) {
				if (((FrameworkElement)o).Parent is DataGridCell) {
					DataGrid sndr = sender as DataGrid;
					if (sndr != null && sndr.SelectedItems != null && sndr.SelectedItems.Count == 1) {
						Bill selItem = sndr.SelectedItem as Bill;
						if (selItem != null) {
							WriteToOperationsJournal("Карточка накладной № " + selItem.IDPub);
							BillDetails cForm = new BillDetails(selItem, CurrentUser, ParentWindow);
							cForm.OnWriteToOperationsJournal += WriteToOperationsJournal;
							cForm.ShowDialog();
						}
					}
				}
			}
		}

		private void dataGridAvaliableBillsContextMenu_Details_Click(object sender, RoutedEventArgs e) {
			MenuItem mi = (MenuItem)sender;
			// Walks from the menu item to the grid the context menu was opened on, then uses the
			// row of the first selected cell.
			ContextMenu cm = (ContextMenu)mi.Parent;
			DataGrid grid = (DataGrid)cm.PlacementTarget;
			if (grid.SelectedCells.Count == 0) {
				return;
			}
			Bill item = (Bill)grid.SelectedCells[0].Item;
			WriteToOperationsJournal("Карточка накладной № " + item.IDPub);
			BillDetails cForm = new BillDetails(item, CurrentUser, ParentWindow);
			cForm.OnWriteToOperationsJournal += WriteToOperationsJournal;
			cForm.ShowDialog();
		}

		private void buttonDoAddBillByIDPub_Click(object sender, RoutedEventArgs e) {
			// The number is trimmed first, so input made only of spaces gets the "enter a number"
			// message.
			String newIDPub = this.textBoxAddBillByIDPub.Text.Trim();
			if (!String.IsNullOrEmpty(newIDPub)) {
				Bill bObj = BillModel.GetByIDPub(newIDPub);
				if (bObj != null) {
					bool isOperator = CurrentUser.IsUserInRole(RoleArticul.Operator);
					bool isAvaliableBill = false;
					if (isOperator) {
						isAvaliableBill = true;
					} else {
						List<Contragent> avaliableContragents = ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false);
						// For non-operators, a bill with no ConsolidationAgentID, or one whose
						// agent is not among the user's agents, is reported as assigned to another
						// agent.
						if (bObj.ConsolidationAgentID.HasValue && avaliableContragents.Find(p => p.ID == bObj.ConsolidationAgentID.Value) != null) {
							isAvaliableBill = true;
						}
					}
					if (isAvaliableBill) {
						String transitComplete = "transitcomplete";
						String deliveryDelay = "deliverydelay";
						String deliveryExpired = "deliveryexpired";
						String delivery = "delivery";
						// Compares status articul strings rather than the status IDs used by the
						// grid. The last-task check applies only to "delivery"; the other three
						// statuses pass whatever their last task status is.
						if (bObj.StatusArticul == transitComplete || bObj.StatusArticul == deliveryDelay
							|| bObj.StatusArticul == deliveryExpired || (bObj.StatusArticul == delivery && (!bObj.LastExecuteStatusEnum.HasValue || (bObj.LastExecuteStatusEnum.HasValue && bObj.LastExecuteStatusEnum.Value == CourierTaskStatus.Active)))
						) {
							courierTaskDeliveryCtrl.IsEnabled = true;
							// The bill is handed over with the courier currently held by
							// courierSelectCtrl.
							courierTaskDeliveryCtrl.Init(bObj, CurrentUser, courierSelectCtrl.SelectedObj);
						} else {
							MessageBox.Show("Накладная со статусом " + bObj.StatusName + " не может быть назначена.");
						}
					} else {
						MessageBox.Show("Накладная назначена другому агенту");
					}
				} else {
					MessageBox.Show("Накладная с таким номером не найдена");
				}
			} else {
				MessageBox.Show("Введите номер накладной");
			}
		}

		/// <summary>
		/// Событие создающее запись в журнале операций
		/// </summary>
		/// <param name="message"></param>
		private void WriteToOperationsJournal(String message) {
			if (OnWriteToOperationsJournal != null) {
				// Every message gets this prefix, and nothing is sent when there are no
				// subscribers.
				WriteToOperationsJournalEventArgs args = new WriteToOperationsJournalEventArgs("Задачи на доставку (масс): " + message);
				OnWriteToOperationsJournal(this, args);
			}
		}

		/// <summary>
		/// событие, создающее запись в журнале операций
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WriteToOperationsJournal(object sender, EventArgs e) {
			// Adapts the event raised by BillDetails. The message is prefixed again on the way
			// through, and any other EventArgs type makes the cast throw.
			WriteToOperationsJournalEventArgs args = (WriteToOperationsJournalEventArgs)e;
			WriteToOperationsJournal(args.Message);
		}

		private void dataGridAvaliableBills_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// When the selection is cleared, SelectedIndex is -1; the guard keeps the task form
			// from being initialized without a bill.
			if(dataGridAvaliableBills.SelectedIndex >= 0){
				Bill selBill = dataGridAvaliableBills.SelectedItem as Bill;
				courierTaskDeliveryCtrl.IsEnabled = true;
				courierTaskDeliveryCtrl.Init(selBill, CurrentUser, courierSelectCtrl.SelectedObj);
			}
		}

		private void buttonDoRefreshJournals_Click(object sender, RoutedEventArgs e) {
			// Passes the content ID so the owner refreshes the courier tasks journal.
			RefreshJournals("CourierTasksJournal");
		}

		private void buttonDoPrintCourierTaskRoutingSheet_Click(object sender, RoutedEventArgs e) {
			try {
				DocumentTemplatesArticul dtArticul = DocumentTemplatesArticul.CourierTaskRoutingSheetDelivery;
				Dictionary<String, Object> data = new Dictionary<string, object>();
				// The template receives the accumulated task list; Basis and Office are fixed to
				// "not specified".
				data.Add("Tasks", CreatedCourierTasks);
				data.Add("Author", UsersModel.GetByUserID(CurrentUser.UserID).DisplayName);
				data.Add("Basis", "Не указан");
				data.Add("Office", "Не указан");
				Documents docObj = DocumentsModel.CreateDocument(data, DocumentTemplatesScope.CourierTask, dtArticul);
				int copyCount = 1;
				// Excel runs hidden with alerts off so that no dialogs interrupt printing. The
				// finally block quits it even when opening or printing fails.
				Microsoft.Office.Interop.Excel.Application xlApp = new Microsoft.Office.Interop.Excel.Application();
				try {
				xlApp.Visible = false;
				xlApp.DisplayAlerts = false;
				String outFileName = DocumentTemplatesModel.GetArticulStr(DocumentTemplatesArticul.CourierTaskRoutingSheetDelivery) + ".xlsx";
				// Writes the generated workbook into the application's base directory under a name
				// taken from the template articul. FileMode.Create overwrites the previous print
				// file.
				String printFile = AppDomain.CurrentDomain.BaseDirectory + "\\" + outFileName;
				using (System.IO.FileStream fs = new System.IO.FileStream(printFile, System.IO.FileMode.Create)) {
					fs.Write(docObj.FileData, 0, docObj.FileData.Length);
					fs.Close();
				}
				Microsoft.Office.Interop.Excel.Workbook xlWorkbook = xlApp.Workbooks.Open(printFile);
				// Prints copyCount copies, here one, to the default printer; the workbook is
				// closed without saving.
				xlWorkbook.PrintOut(1, System.Reflection.Missing.Value, copyCount, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
				xlWorkbook.Close(false);
				} finally {
					xlApp.Quit();
				}
				// The list is cleared only after printing succeeds. On an exception the catch
				// block keeps the tasks, so the same sheet can be printed again.
				CreatedCourierTasks = new List<CourierTask>();
				MessageBox.Show("Документ отправлен на печать");
			} catch (Exception exc) {
				MessageBox.Show("Ошибка при попытке печати документа. " + exc.Message);
			}
		}
		#endregion
	}
}
