/*
 * Shows one consolidation's card: its summary, the bills in it, trace controls, print buttons and
 * buttons that open dialogs for changing it. Refresh reloads the consolidation by ID, rebinds the
 * summary and bills grid, and enables each action button only when ConsolidationModel allows that
 * action in the current state. Dialogs and bill cards open without blocking through ShowWindow,
 * which records them in OpenedWindows so that Window_Closed can close them too. When a dialog
 * closes, its Closed handler reads the dialog's result flag and message, logs the outcome, sets
 * IsNeedRefreshGrid and calls Refresh. Comments, trace changes, opened bills and dialog outcomes
 * are reported through WriteToOperationsJournal, which adds the consolidation number and raises
 * OnWriteToOperationsJournal.
 */
using DaltaNia.Data;
using DaltaNia.Model;
using GalreTor.UserForms.BillForms;
using GalreTor.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalreTor.UserForms.ConsolidationForms
{
	/// <summary>
	/// Логика взаимодействия для ConsolidationDetails.xaml
	/// </summary>
	public partial class ConsolidationDetails : Window
	{
		/// <summary>
		/// Replaced by a freshly loaded copy on each Refresh, so code that runs after Refresh works
		/// with the reloaded object rather than the one passed to the constructor.
		/// </summary>
		protected Consolidation CurrentConsolidation = null;
		protected User CurrentUser = null;

		/// <summary>
		/// Has the same signature as EventHandler, so ShowWindow can wrap a handler of this type
		/// and attach it to a window's Closed event.
		/// </summary>
		protected delegate void OpenedWindowClosingDelegate(object sender, EventArgs e);

		/// <summary>
		/// Raised only by WriteToOperationsJournal, with a WriteToOperationsJournalEventArgs whose
		/// message already carries this card's consolidation number.
		/// </summary>
		public EventHandler OnWriteToOperationsJournal;
		/// <summary>
		/// Created on first use by ShowWindow and read by CloseOpenedWindows when this window
		/// closes.
		/// </summary>
		protected List<Window> OpenedWindows = null;

		protected MainWindow ParentWindow = null;

		/// <summary>
		/// Set to true after a trace change, an edit, a route change, a transit or an acceptance to
		/// store; it is public so the code that opened this card can check whether anything
		/// changed.
		/// </summary>
		public bool IsNeedRefreshGrid = false;

		public ConsolidationDetails(Consolidation currentConsolidation, User currentUser, MainWindow parentWindow)
		{
			InitializeComponent();

			ParentWindow = parentWindow;

			this.CurrentConsolidation = currentConsolidation;
			this.CurrentUser = currentUser;

			this.Title += " №" + this.CurrentConsolidation.ID;

			// Runs before the controls below are initialised, so they receive the reloaded
			// consolidation rather than the constructor argument.
			Refresh();



			// The first entry has ID 0 and means "no sender". It is selected by default, and
			// buttonDoPrintManifest_Click treats ID 0 as "sender not found" when building the
			// manifest.
			List<Contragent> avaliableSenders = new List<Contragent>();
			avaliableSenders.Add(new Contragent(0, "Не указывать", false,
				string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
				string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
				null, null, null, string.Empty, string.Empty, 0, string.Empty, false, true, false, null,
				"Не указывать", null, null, null, "Не указывать", false, 0, 0, false));

			foreach (Contragent contragent in ContragentModel.GetByUserId(this.CurrentUser.UserID, ContragentType.Agent, false, false))
			{
				avaliableSenders.Add(contragent);
			}
			this.comboBoxAvaliableAgents.ItemsSource = avaliableSenders;
			this.comboBoxAvaliableAgents.SelectedIndex = 0;

			this.viewHistoryCtrl.Init(HistoryScope.Consolidation, this.CurrentConsolidation);

			this.viewCommentsCtrl.Init(CommentsScope.Consolidation, this.CurrentConsolidation, this.CurrentUser);
			this.viewCommentsCtrl.CommentAdded += viewCommentsCtrl_CommentAdded;

			//Поставить / Снять трейс
			if (ConsolidationModel.CheckPossibleAction(this.CurrentConsolidation, ConsolidationAvaliableActions.SetTrace))
			{
				// Only the control that is shown is initialised here; the other one is initialised
				// later by the trace handlers, after the toggle.
				this.setTraceCtrl.Visibility = Visibility.Visible;
				this.setTraceCtrl.Init(TraceScope.Consolidation, this.CurrentConsolidation, this.CurrentUser);

				this.removeTraceCtrl.Visibility = Visibility.Hidden;
			}
			// Checked after SetTrace, so if both actions are allowed the remove control ends up
			// visible.
			if (ConsolidationModel.CheckPossibleAction(this.CurrentConsolidation, ConsolidationAvaliableActions.RemoveTrace))
			{
				this.setTraceCtrl.Visibility = Visibility.Hidden;

				this.removeTraceCtrl.Visibility = Visibility.Visible;
				this.removeTraceCtrl.Init(TraceScope.Consolidation, this.CurrentConsolidation, this.CurrentUser);
			}

			// Both handlers are attached whichever control is visible, so the set and remove
			// controls can keep swapping for as long as the card is open.
			this.setTraceCtrl.TraceSetted += setTraceCtrl_TraceSetted;
			this.removeTraceCtrl.TraceRemoved += removeTraceCtrl_TraceRemoved;

		}

		/// <summary>
		/// Reloads the consolidation, then rebinds the summary and the bills grid, then recomputes
		/// the enabled state of the edit, accept-to-store, route and transit buttons from the
		/// reloaded state. The print buttons are not changed here.
		/// </summary>
		protected void Refresh()
		{
			CurrentConsolidation = ConsolidationModel.GetByID(CurrentConsolidation.ID);

			this.consolidationDetailsShortCtrl.Init(CurrentConsolidation);

			this.dataGridBillsInConsolidation.ItemsSource = BillModel.GetByConsolidationID(this.CurrentConsolidation.ID);

			this.buttonDoEdit.IsEnabled = ConsolidationModel.CheckPossibleAction(this.CurrentConsolidation, ConsolidationAvaliableActions.Edit);
			this.buttonDoAcceptToStore.IsEnabled = ConsolidationModel.CheckPossibleAction(this.CurrentConsolidation, ConsolidationAvaliableActions.AcceptToStore);
			this.buttonDoSetRoute.IsEnabled = ConsolidationModel.CheckPossibleAction(this.CurrentConsolidation, ConsolidationAvaliableActions.SelectRoute);
			this.buttonDoSetTransit.IsEnabled = ConsolidationModel.CheckPossibleAction(this.CurrentConsolidation, ConsolidationAvaliableActions.SetTransit);

		}

		/// <summary>
		/// The window is recorded before Show, so it is closed with this card even if it was opened
		/// without a closing handler. Show does not block: the method returns at once, and any
		/// result is handled later in closingEventFunction.
		/// </summary>
		protected void ShowWindow(Window window, OpenedWindowClosingDelegate closingEventFunction)
		{
			if (OpenedWindows == null)
			{
				OpenedWindows = new List<Window>();
			}
			OpenedWindows.Add(window);

			if (closingEventFunction != null)
			{
				window.Closed += new EventHandler(closingEventFunction);
			}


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

		protected void viewCommentsCtrl_CommentAdded(object sender, System.EventArgs e)
		{
			WriteToOperationsJournal("Комментарий добавлен");
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			WriteToOperationsJournal("Закрытие карточки консолидации");
			
		}

		protected void setTraceCtrl_TraceSetted(object sender, EventArgs e)
		{
			// The visibility swap comes first, then Refresh reloads the consolidation. Only after
			// that is removeTraceCtrl initialised, so it gets the reloaded object and not the
			// stale one.
			setTraceCtrl.Visibility = Visibility.Hidden;
			removeTraceCtrl.Visibility = Visibility.Visible;

			IsNeedRefreshGrid = true;
			Refresh();

			removeTraceCtrl.Init(TraceScope.Consolidation, this.CurrentConsolidation, this.CurrentUser);

			WriteToOperationsJournal("Назначен трэйс");
		}

		protected void removeTraceCtrl_TraceRemoved(object sender, EventArgs e)
		{
			removeTraceCtrl.Visibility = Visibility.Hidden;
			setTraceCtrl.Visibility = Visibility.Visible;

			IsNeedRefreshGrid = true;
			Refresh();

			// The same order as in setTraceCtrl_TraceSetted: Refresh first, so setTraceCtrl is
			// initialised with the reloaded consolidation.
			setTraceCtrl.Init(TraceScope.Consolidation, this.CurrentConsolidation, this.CurrentUser);

			WriteToOperationsJournal("Снят трэйс");
		}

		private void dataGridBillsInConsolidation_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A bill opens only when the element under the mouse sits directly inside a
			// DataGridCell and exactly one row is selected. Double-clicks on headers or empty grid
			// space do nothing.
			IInputElement originalSource = e.MouseDevice.DirectlyOver;

			if (originalSource != null && originalSource is FrameworkElement)
			{

				if (((FrameworkElement)originalSource).Parent is DataGridCell)
				{

					DataGrid grid = sender as DataGrid;
					if ((grid != null) && (grid.SelectedItems != null) && (grid.SelectedItems.Count == 1))
					{
						Bill billObj = grid.SelectedItem as Bill;
						if (billObj != null)
						{
							WriteToOperationsJournal("Карточка накладной № " + billObj.IDPub);

							BillDetails dlg = new BillDetails(billObj, this.CurrentUser, ParentWindow);

							// The bill card's journal messages come back through the (object,
							// EventArgs) overload and are re-raised with this card's prefix.
							dlg.OnWriteToOperationsJournal += WriteToOperationsJournal;

							ShowWindow(dlg, null);
						}
					}

				}
			}
		}

		/// <summary>
		/// Reaches the grid through the menu item's parent ContextMenu and its PlacementTarget,
		/// then opens the bill in the first selected cell's row. The casts assume the menu is
		/// attached to a grid of Bill rows.
		/// </summary>
		private void dataGridAvaliableBillsContextMenu_Details_Click(object sender, RoutedEventArgs e)
		{

			MenuItem _sender = (MenuItem)sender;

			ContextMenu _cMenu = (ContextMenu)_sender.Parent;

			DataGrid _dataGrid = (DataGrid)_cMenu.PlacementTarget;

			if (_dataGrid.SelectedCells.Count == 0)
			{
				return;
			}
			Bill billObj = (Bill)_dataGrid.SelectedCells[0].Item;

			WriteToOperationsJournal("Карточка накладной № " + billObj.IDPub);

			BillDetails dlg = new BillDetails(billObj, this.CurrentUser, ParentWindow);

			dlg.OnWriteToOperationsJournal += WriteToOperationsJournal;

			ShowWindow(dlg, null);

		}

		

		/// <summary>
		/// Adds a prefix to the message. With ID 42, "Снят трэйс" becomes "Карточка консолидации №
		/// 42: Снят трэйс". Nothing is sent when there is no subscriber.
		/// </summary>
		private void WriteToOperationsJournal(string message)
		{
			if (OnWriteToOperationsJournal != null)
			{
				WriteToOperationsJournalEventArgs e = new WriteToOperationsJournalEventArgs("Карточка консолидации № " + CurrentConsolidation.ID + ": " + message);

				OnWriteToOperationsJournal.Invoke(this, e);
			}
		}

		private void WriteToOperationsJournal(object sender, EventArgs e)
		{
			// Relays messages from child windows; the cast assumes the sender always passes
			// WriteToOperationsJournalEventArgs.
			WriteToOperationsJournalEventArgs e1 = (WriteToOperationsJournalEventArgs)e;
			WriteToOperationsJournal(e1.Message);
		}


		private void buttonDoPrintManifest_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Text that is not a number makes Convert throw; the catch below shows the error.
				// The copy count is used only when printing, not when saving.
				int copies = Convert.ToInt32(textBoxPrintCopies.Text);

				string senderName = "Не найден";
				Contragent _tmpSenderObj = this.comboBoxAvaliableAgents.SelectedItem as Contragent;
				// ID 0 is the default "no sender" entry added in the constructor; in that case the
				// manifest gets "Не найден".
				if(_tmpSenderObj.ID != 0)
				{
					senderName = _tmpSenderObj.Name;
				}

				Dictionary<string, object> data = new Dictionary<string, object>()
			{
				{"SenderName", senderName},
				{"Consolidation", this.CurrentConsolidation}
			};

				Documents documentOutFile = DocumentsModel.CreateDocument(
				data,
				DocumentTemplatesScope.Consolidation,
				DocumentTemplatesArticul.ConsolidationManifest
				);

				// The parent window's setting decides whether the generated document goes to the
				// printer or is saved.
				bool isPoolDocumentsToPrinter = ParentWindow.PoolDocumentsToPrinter;

				if (isPoolDocumentsToPrinter)
				{
					Utils.Utils.PrintDocument(DocumentTemplatesArticul.ConsolidationManifest, documentOutFile, copies);
				}
				else
				{
					Utils.Utils.SaveDocument(DocumentTemplatesArticul.ConsolidationManifest, documentOutFile);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка при попытке печати документа. " + ex.Message);
			}

		}

		private void buttonDoPrintTTN_Click(object sender, RoutedEventArgs e)
		{

			try
			{
				// Follows the same flow as the manifest, but the template data holds only the
				// consolidation.
				int copies = Convert.ToInt32(textBoxPrintCopies.Text);

				Dictionary<string, object> data = new Dictionary<string, object>()
			{
				{"Consolidation", this.CurrentConsolidation}
			};

				Documents documentOutFile = DocumentsModel.CreateDocument(
				data,
				DocumentTemplatesScope.Consolidation,
				DocumentTemplatesArticul.ConsolidationTTN
				);

				bool isPoolDocumentsToPrinter = ParentWindow.PoolDocumentsToPrinter;

				if (isPoolDocumentsToPrinter)
				{
					Utils.Utils.PrintDocument(DocumentTemplatesArticul.ConsolidationTTN, documentOutFile, copies);
				}
				else
				{
					Utils.Utils.SaveDocument(DocumentTemplatesArticul.ConsolidationTTN, documentOutFile);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка при попытке печати документа. " + ex.Message);
			}
			
		}

		private void buttonDoPrintLabel_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Follows the same flow as the other print buttons, using the label template.
				int copies = Convert.ToInt32(textBoxPrintCopies.Text);

				Dictionary<string, object> data = new Dictionary<string, object>()
			{
				{"Consolidation", this.CurrentConsolidation}
			};

				Documents documentOutFile = DocumentsModel.CreateDocument(
				data,
				DocumentTemplatesScope.Consolidation,
				DocumentTemplatesArticul.ConsolidationLabel
				);

				bool isPoolDocumentsToPrinter = ParentWindow.PoolDocumentsToPrinter;

				if (isPoolDocumentsToPrinter)
				{
					Utils.Utils.PrintDocument(DocumentTemplatesArticul.ConsolidationLabel, documentOutFile, copies);
				}
				else
				{
					Utils.Utils.SaveDocument(DocumentTemplatesArticul.ConsolidationLabel, documentOutFile);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка при попытке печати документа. " + ex.Message);
			}
		}
		private void buttonDoPrintVnukovoCargo_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Follows the same flow as the other print buttons, using the
				// ConsolidationVnukovoCargo template.
				int copies = Convert.ToInt32(textBoxPrintCopies.Text);

				Dictionary<string, object> data = new Dictionary<string, object>()
			{
				{"Consolidation", this.CurrentConsolidation}
			};

				Documents documentOutFile = DocumentsModel.CreateDocument(
				data,
				DocumentTemplatesScope.Consolidation,
				DocumentTemplatesArticul.ConsolidationVnukovoCargo
				);

				bool isPoolDocumentsToPrinter = ParentWindow.PoolDocumentsToPrinter;

				if (isPoolDocumentsToPrinter)
				{
					Utils.Utils.PrintDocument(DocumentTemplatesArticul.ConsolidationVnukovoCargo, documentOutFile, copies);
				}
				else
				{
					Utils.Utils.SaveDocument(DocumentTemplatesArticul.ConsolidationVnukovoCargo, documentOutFile);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка при попытке печати документа. " + ex.Message);
			}
		}

		private void buttonDoEdit_Click(object sender, RoutedEventArgs e)
		{
			EditConsolidation dlg = new EditConsolidation(this.CurrentConsolidation, this.CurrentUser, ParentWindow);
			WriteToOperationsJournal("Изменить консолидацию " + CurrentConsolidation.ID);

			// The result is handled in EditConsolidation_Closed once the dialog is closed.
			ShowWindow(dlg, EditConsolidation_Closed);
		}
		protected void EditConsolidation_Closed(object sender, EventArgs e)
		{
			// The sender is the dialog itself, because this handler was attached to that dialog's
			// Closed event. Closing it without confirming leaves IsConsolidationEdit false, which
			// is logged as a cancellation.
			EditConsolidation childWindow = (EditConsolidation)sender;

			if (childWindow.IsConsolidationEdit)
			{
				WriteToOperationsJournal("Изменить консолидацию: " + childWindow.ExecuteMessage);

				MessageBox.Show(childWindow.ExecuteMessage, "Изменить консолидацию");

				IsNeedRefreshGrid = true;
				Refresh();
			}
			else
			{
				WriteToOperationsJournal("Изменить консолидацию: Операция отменена");
			}
		}

		private void buttonDoSetRoute_Click(object sender, RoutedEventArgs e)
		{
			ConsolidationSetRouteDialog dlg = new ConsolidationSetRouteDialog(this.CurrentConsolidation, this.CurrentUser);
			WriteToOperationsJournal("Назначить перевозчика для консолидации " + CurrentConsolidation.ID);

			ShowWindow(dlg, ConsolidationSetRoute_Closed);
		}

		protected void ConsolidationSetRoute_Closed(object sender, EventArgs e)
		{
			// IsConsolidationSetRoute becomes true only after a route is saved, so any other way
			// of closing is logged as cancelled.
			ConsolidationSetRouteDialog childWindow = (ConsolidationSetRouteDialog)sender;

			if (childWindow.IsConsolidationSetRoute)
			{
				WriteToOperationsJournal("Назначить перевозчика: " + childWindow.ExecuteMessage);

				MessageBox.Show(childWindow.ExecuteMessage, "Назначить перевозчика");

				IsNeedRefreshGrid = true;
				Refresh();
			}
			else
			{
				WriteToOperationsJournal("Назначить перевозчика: Операция отменена");
			}
		}

		private void buttonDoSetTransit_Click(object sender, RoutedEventArgs e)
		{
			MessageBoxResult result = MessageBox.Show(
				"Вы уверены, что хотите выполнить операцию \"Отправить\"? Будет изменен статус консолидации.",
				"Требуется подтверждение",
				MessageBoxButton.YesNo);

			if (result == MessageBoxResult.Yes)
			{
				Status statusTransit = StatusModel.GetByArticul("transit", StatusScope.Consolidation);

				// The transit time is stamped on the in-memory object just before SetStatus is
				// called with it; Refresh then reloads the consolidation by ID.
				this.CurrentConsolidation.TransitDateTime = DateTime.Now;
				ConsolidationModel.SetStatus(this.CurrentConsolidation, statusTransit, this.CurrentUser.UserID);

				MessageBox.Show("Консолидация отправлена");

				IsNeedRefreshGrid = true;
				Refresh();
			}
		}

		private void buttonDoAcceptToStore_Click(object sender, RoutedEventArgs e)
		{
			ConsolidationAcceptToStore dlg = new ConsolidationAcceptToStore(this.CurrentConsolidation, this.CurrentUser, ParentWindow);
			WriteToOperationsJournal("Принять на склад " + CurrentConsolidation.ID);

			ShowWindow(dlg, ConsolidationAcceptToStore_Closed);
		}

		protected void ConsolidationAcceptToStore_Closed(object sender, EventArgs e)
		{
			// The same pattern as the other dialogs: a true flag means success, and then the
			// message is shown and the card refreshed.
			ConsolidationAcceptToStore childWindow = (ConsolidationAcceptToStore)sender;

			if (childWindow.IsConsolidationAcceptToStore)
			{
				WriteToOperationsJournal("Принять на склад: " + childWindow.ExecuteMessage);

				MessageBox.Show(childWindow.ExecuteMessage, "Принять на склад");

				IsNeedRefreshGrid = true;
				Refresh();
			}
			else
			{
				WriteToOperationsJournal("Принять на склад: Операция отменена");
			}
		}
		private void Window_Closed(object sender, EventArgs e)
		{
			// Closes the bill cards and dialogs this card opened, so they do not outlive it.
			CloseOpenedWindows();
		}




	}
}
