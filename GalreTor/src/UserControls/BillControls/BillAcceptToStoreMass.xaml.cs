/*
 * Lets a user gather several bills by public number into a grid, enter the real weight and seat
 * count for each, and accept them all to the store in one action. Found bills are wrapped as
 * BillAcceptToStore rows in DataFields.AddedBills, which every handler reads and changes, and
 * RefreshGrid copies that list into the grid after each change. The accept button parses every row
 * before accepting any, so one bad row stops the whole batch. Bills whose real weight differs have
 * their tariff and extra services recomputed. Detail forms opened from the grid send their journal
 * messages through this control.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace GalreTor.UserControls.BillControls
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using DaltaNia.Model;
	using Xceed.Wpf.Toolkit;
	using MessageBox = System.Windows.MessageBox;

	/// <summary>
	/// Interaction logic for BillAcceptToStoreMass.xaml
	/// </summary>
	public partial class BillAcceptToStoreMass : UserControl
	{
		public DaltaNia.Data.User CurrentUser;
		/// <summary>
		/// Raised with a WriteToOperationsJournalEventArgs; when no handler is attached, journal
		/// messages are dropped.
		/// </summary>
		public EventHandler OnWriteToOperationsJournal;
		/// <summary>
		/// Holds the added rows and the validation switch; the grid only ever shows a copy of
		/// AddedBills.
		/// </summary>
		protected BillAcceptToStoreMassFields DataFields;
		public delegate void RefreshJournalsDelegate (string targetContentId = null);
		/// <summary>
		/// Called after a successful batch with a content id, so the host reloads that journal.
		/// </summary>
		public RefreshJournalsDelegate RefreshJournals;
		protected MainWindow ParentWindow;

		#region Constructor

		public BillAcceptToStoreMass (DaltaNia.Data.User uObj, RefreshJournalsDelegate refreshJournalsFunction, MainWindow parentWindow) 
		{
			InitializeComponent();
			ParentWindow = parentWindow;
			CurrentUser = uObj;
			// Built after InitializeComponent with a reference back to this control; its
			// AddedBills starts empty.
			DataFields = new BillAcceptToStoreMassFields(this);
			RefreshJournals = refreshJournalsFunction;
		}

		#endregion

		#region Noty

		private void WriteToOperationsJournal(string message) 
		{
			if (OnWriteToOperationsJournal != null) {
				// Every message, including those relayed from detail forms, gets the same prefix
				// before the handler sees it.
				WriteToOperationsJournalEventArgs eventArgs = new WriteToOperationsJournalEventArgs(@"Масс. прием на склад: " + message);
				OnWriteToOperationsJournal(this, eventArgs);
			}
		}

		/// <summary>
		/// Attached to BillDetails forms so their messages pass through the prefixing overload
		/// above; it casts the args to WriteToOperationsJournalEventArgs.
		/// </summary>
		private void WriteToOperationsJournal (object sender, EventArgs e) 
		{
			WriteToOperationsJournalEventArgs eventArgs = (WriteToOperationsJournalEventArgs) e;
			WriteToOperationsJournal(eventArgs.Message);
		}

		#endregion

		public void ForceValidate () 
		{
			// From now on the DataFields indexer returns real error texts instead of null.
			DataFields.UseImmidiateValidation = true;
			// Only direct StackPanel and DataGrid children of gridMain are handled here; nested
			// panels are walked by ForceValidateElements.
			foreach (FrameworkElement child in gridMain.Children) {
				if (child is StackPanel) {
					ForceValidateElements(child as StackPanel);
				}
				if (child is DataGrid) {
					try {
						if (DataFields.AddedBills.Count == 0) {
							MessageBox.Show(@"Добавьте хотя бы одну накладную");
						}
					} catch {
					}
				}
			}
		}

		/// <summary>
		/// Walks a panel recursively and pushes each DateTimePicker value back to its binding
		/// source, which runs that binding's validation.
		/// </summary>
		private void ForceValidateElements (StackPanel stackPanel) {
			foreach (FrameworkElement child in stackPanel.Children) {
				if (child is StackPanel) {
					StackPanel childSP = child as StackPanel;
					ForceValidateElements(childSP);
				}
				if (child is DateTimePicker) {
					// A picker whose Value has no binding gives a null binding expression; the
					// empty catch skips it and any failed update.
					try {
						DateTimePicker childWTK = child as DateTimePicker;
						childWTK.GetBindingExpression(DateTimePicker.ValueProperty).UpdateSource();
					}
					catch (Exception) {
					}
				}
			}
		}

		/// <summary>
		/// Works in two passes over the grid rows: the first parses every row into weights and
		/// numberOfSeats keyed by bill ID, the second runs only if all rows passed, so no bill is
		/// accepted when any row is bad.
		/// </summary>
		private void buttonDoAcceptToStore_Click (object sender, RoutedEventArgs e) {
			bool error = false;
			string errorText = string.Empty;

			Dictionary<int, double> weights = new Dictionary<int, double>();
			Dictionary<int, int> numberOfSeats = new Dictionary<int, int>();

			//выполним проверки на заполнение полей
			foreach (BillAcceptToStore row in dataGridAddedBills.Items) {
				// These hold what the user typed in the grid; each row starts with the bill's own
				// weight and seats as text.
				string tmpWeight = row.RealWeight;
				string tmpNumberOfSeats = row.RealNumberOfSeats;
				try {
					// The comma is turned into a dot so "1.5" and "1,5" read the same under any
					// system culture.
					double tmpDouble = Convert.ToDouble(tmpWeight.Replace(@",", @"."), CultureInfo.InvariantCulture);
					// A weight of 0 passes; only a negative value such as -1 stops the loop here.
					if (tmpDouble < 0) {
						errorText = @"Реальный вес должен быть положительным числом для накладной № " + row.IDPub;
						error = true;
						// The break stops at the first bad row, so one click shows only one error
						// text.
						break;
					}
					weights.Add(row.ID, tmpDouble);
				}
				catch {
					error = true;
					errorText = @"Реальный вес должен быть числом для накладной № " + row.IDPub;
					break;
				}
				try {
					// Text such as "2.5" or "" cannot be read as an int and lands in the catch
					// with the whole-number message; "0" parses but fails the positive check.
					int tmpInt = Convert.ToInt32(tmpNumberOfSeats);
					if (!(tmpInt > 0)) {
						error = true;
						errorText = @"Реальное количество мест должно быть положительным цислом для накладной № " + row.IDPub;
						break;
					}
					numberOfSeats.Add(row.ID, tmpInt);
				}
				catch {
					error = true;
					errorText = @"Реальное количество мест должно быть целым числом для накладной № " + row.IDPub;
					break;
				}
			}

			//проверки пройдены, существенных проблем не выявлено 
			if (!error) {

				//для всех выбранных накладных проставим реальные вес и количество мест
				//и принтяем их на склад
				foreach (BillAcceptToStore row in dataGridAddedBills.Items) {
					DaltaNia.Data.Bill bObj = row.Bill;
					BillModel.AcceptToStore(bObj, numberOfSeats[row.ID], weights[row.ID], true, null, string.Empty, CurrentUser.UserID);

					//если вес в накладной не равен весу по накладной, то возможно что-то пошло не так
					//пересчитаем тариф и обновим сервисы
					if (row.Bill.Weight != weights[row.ID]) {
						// Any failure while recalculating is reported; the bill stays accepted.
						try {
							//тариф
							StringBuilder tarifCalcProtocol = new StringBuilder();

							//получим допуслуги
							List<ExServiceArticul> exServicesArticulList = new List<ExServiceArticul>();
							// The current extra services are read before the delete loop below,
							// since ComputeTarif prices exactly this list.
							foreach (BillExService billExservice in BillExServiceModel.GetByBillID(row.ID)) {
								exServicesArticulList.Add(billExservice.ExServiceArticul);
							}

							Dictionary<ExServiceArticul, double> billExServicesPriceDict = new Dictionary<ExServiceArticul, double>();

							//сделаем пересчет тарифа
							Bill billForUpd = BillModel.GetByID(row.Bill.ID);
							billForUpd.Weight = weights[row.ID];
							billForUpd.NumberOfSeats = numberOfSeats[row.ID];
							Request billRequestObj = row.Bill.Request;
							// Besides the tariff, ComputeTarif gives the client tariff weight, the
							// declared value and insurance tariffs, and a price per extra service,
							// and writes its steps into tarifCalcProtocol, which Upd then stores.
							double tarifResult = ServiceTarifModel.ComputeTarif(
								billRequestObj.ClientID,
								billRequestObj.PlaceFromID,
								billRequestObj.PlaceFromScope,
								(int)billForUpd.PlaceToID, (RegionsBindingScope)billForUpd.PlaceToScope,
								(int)billForUpd.ServiceID,
								(int)billForUpd.CargoTypeID, billForUpd.TariffWeight,
								out double tariffWeightClient,
								out int declaredValueTarif,
								out int insuranceTarif,
								(double)billForUpd.DeclaredValue,
								billForUpd.Width, billForUpd.Height, billForUpd.Length,
								tarifCalcProtocol, exServicesArticulList, billForUpd.NumberOfSeats, billForUpd.CODSumm, (int)billForUpd.PayTypeID,
								out billExServicesPriceDict
							);

							// обновляется только тариф и вес, остальное нет
							BillModel.Upd(billForUpd.ID,
								billForUpd.PlaceToID, billForUpd.PlaceToScope,
								billForUpd.ContactAddress, billForUpd.ContactName, billForUpd.ContactPhone, billForUpd.ContactEMail,
								billForUpd.Description, billForUpd.NumberOfSeats, billForUpd.Width, billForUpd.Weight, billForUpd.Height, billForUpd.Length,
								tariffWeightClient, tarifResult,
								declaredValueTarif, insuranceTarif,
								billForUpd.CargoTypeID, 
								billForUpd.PayTypeID, billForUpd.ServiceID,
								billForUpd.StatusID, CurrentUser.UserID,
								false, billForUpd.PrevStatusID, billForUpd.TraceID, billForUpd.TraceDate, billForUpd.TraceAuthorID, billForUpd.TraceDescription,
								billForUpd.ContactCompany, billForUpd.DeclaredValue, billForUpd.SetStatusTime, billForUpd.IsCache, billForUpd.CODSumm, billForUpd.IDPub,
								tarifCalcProtocol.ToString(), billForUpd.ProjectName, billForUpd.IsTransit, billForUpd.MoscowStreetSSFID, billForUpd.MoscowHouseSSFID,
								billForUpd.SpecialInstructions);

							// Extra services are replaced wholesale: all current ones are deleted,
							// then each key of the price dictionary is added back with its new
							// price.
							foreach (BillExService billExservice in BillExServiceModel.GetByBillID(billForUpd.ID)) {
								BillExServiceModel.Del(billForUpd, billExservice, CurrentUser.UserID);
							}
							foreach (ExServiceArticul exServicesArticul in billExServicesPriceDict.Keys) {
								double priceOfExService = billExServicesPriceDict[exServicesArticul];
								BillExServiceModel.Add(billForUpd, exServicesArticul, CurrentUser.UserID, priceOfExService);
							}
						}
						catch (Exception ex) {
							MessageBox.Show(@"Не удалось пересчитать тариф и допуслуги для накладной № " + row.IDPub + @": " + ex.Message, @"Ошибка");
						}
					}
				}
				//Обнулим
				DataFields.AddedBills = new List<BillAcceptToStore>();
				RefreshGrid();
				RefreshJournals(@"BillJournal");
				MessageBox.Show(@"Накладные приняты на склад");
			}
			else {
				MessageBox.Show(errorText, @"Ошибка");
			}
		}

		#region Мегастыковка в конфронтации!!!

		private void textBoxBillIDPub_PreviewKeyDown (object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				DoSearchBill();
			}
		}

		private void buttonDoSearchBill_Click (object sender, RoutedEventArgs e) {
			DoSearchBill();
		}

		protected void DoSearchBill () {
			// The trimmed text is used for lookup; blank input only shows a prompt.
			if (!string.IsNullOrEmpty(textBoxBillIDPub.Text.Trim())) {
				Bill bObj = BillModel.GetByIDPub(textBoxBillIDPub.Text.Trim());
				if (bObj != null) {
					// A row is added only when the bill exists, the user may accept it to store,
					// and its ID is not yet in the list.
					if (BillModel.CheckPossibleAction(bObj, BillAvaliableActions.AcceptToStore, CurrentUser.UserID)) {
						if (DataFields.AddedBills.Find(p => p.ID == bObj.ID) == null) {
							DataFields.AddedBills.Add(new BillAcceptToStore(bObj));
							RefreshGrid();
							textBoxBillIDPub.Focus();
							// After a successful add the box is cleared and focused, so the next
							// number can be entered and Enter pressed again.
							textBoxBillIDPub.Text = string.Empty;
						}
						else {
							MessageBox.Show(@"Накладная с номером " + bObj.IDPub + @" уже добавлена");
						}
					}
					else {
						MessageBox.Show(@"Накладная со статусом " + bObj.StatusName + @" не может быть принята на склад");
					}

				}
				else {
					MessageBox.Show(@"Накладная с номером " + textBoxBillIDPub.Text + @" не найдена");
				}
			}
			else {
				MessageBox.Show(@"Введите номер накладной");
			}
		}

		private void dataGridAddedBills_MouseDoubleClick (object sender, MouseButtonEventArgs e) {
			// Details open only when the click landed on content whose parent is a DataGridCell,
			// so header or empty-area clicks do nothing, and only with exactly one row selected.
			IInputElement element = e.MouseDevice.DirectlyOver;
			if (element != null &&
				element is FrameworkElement) {
				if (((FrameworkElement) element).Parent is DataGridCell) {
					var grid = sender as DataGrid;
					if ((grid != null) && (grid.SelectedItems != null) && (grid.SelectedItems.Count == 1)) {
						BillAcceptToStore row = grid.SelectedItem as BillAcceptToStore;
						if (row != null) {
							WriteToOperationsJournal(@"Карточка накладной № " + row.IDPub);
							GalreTor.UserForms.BillForms.BillDetails formBillDetails = new GalreTor.UserForms.BillForms.BillDetails(row.Bill, CurrentUser, ParentWindow);
							formBillDetails.OnWriteToOperationsJournal += WriteToOperationsJournal;
							formBillDetails.ShowDialog();
							// The details form says whether the grid should be redrawn.
							if (formBillDetails.IsNeedRefreshGrid) {
								RefreshGrid();
							}
						}
					}
				}
			}
		}

		private void dataGridAddedBills_PreviewKeyDown (object sender, KeyEventArgs e) {
			if (e.Key == Key.Delete) {
				System.Windows.Controls.DataGrid grid = (System.Windows.Controls.DataGrid) sender;
				bool refreshGrid = false;
				// Removing from AddedBills inside this loop leaves SelectedItems unchanged,
				// because the grid is bound to a copy and rebound only after the loop.
				foreach (Object item in grid.SelectedItems) {
					BillAcceptToStore row = DataFields.AddedBills.Find(p=>p.ID == (item as BillAcceptToStore).ID);
					DataFields.AddedBills.Remove(row);
					refreshGrid = true;
				}
				if (refreshGrid)
				{
					RefreshGrid();
				}
			}
		}

		/// <summary>
		/// Binds a new list each time; setting ItemsSource to the same List reference again would
		/// not show additions or removals.
		/// </summary>
		private void RefreshGrid () {
			List<BillAcceptToStore> listForBinding = new List<BillAcceptToStore>();
			foreach (var item in DataFields.AddedBills) {
				listForBinding.Add(item);
			}
			dataGridAddedBills.ItemsSource = listForBinding;
		}

		private void dataGridAddedBillsContextMenu_Details_Click (object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem) sender;
			ContextMenu contextMenu = (ContextMenu) menuItem.Parent;
			DataGrid dataGrid = (DataGrid) contextMenu.PlacementTarget;
			// Acts on the row of the first selected cell, and a click with nothing selected is
			// ignored. Unlike the double-click path, this one does not redraw the grid after the
			// form closes.
			if (dataGrid.SelectedCells.Count == 0) {
				return;
			}
			BillAcceptToStore selectedRow = (BillAcceptToStore) dataGrid.SelectedCells[0].Item;
			WriteToOperationsJournal(@"Карточка накладной № " + selectedRow.IDPub);
			GalreTor.UserForms.BillForms.BillDetails formBillDetails = new GalreTor.UserForms.BillForms.BillDetails(selectedRow.Bill, CurrentUser, ParentWindow);
			formBillDetails.OnWriteToOperationsJournal += WriteToOperationsJournal;
			formBillDetails.ShowDialog();
		}

		private void dataGridAddedBillsContextMenu_Delete_Click (object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem) sender;
			ContextMenu contextMenu = (ContextMenu) menuItem.Parent;
			DataGrid dataGrid = (DataGrid) contextMenu.PlacementTarget;
			if (dataGrid.SelectedCells.Count == 0) {
				return;
			}
			BillAcceptToStore row = (BillAcceptToStore) dataGrid.SelectedCells[0].Item;
			// The row is found again by ID in AddedBills, removed, and its number written to the
			// journal.
			BillAcceptToStore tmpBObj = DataFields.AddedBills.Find(p => p.ID == row.ID);
			DataFields.AddedBills.Remove(tmpBObj);
			WriteToOperationsJournal(@"Накладная № " + tmpBObj.IDPub + @" удалена из списка");
			RefreshGrid();
		}

		#endregion    
	}
}
