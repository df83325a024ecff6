/*
 * The control lists the bills of one selected contragent whose creation date falls in a picked
 * range, lets the user drop rows, and prints or saves the rest. A search click forces validation
 * through DataClass, clears DeletedRows and binds the grid to a fresh list from
 * GetDataGridBillsBindCollection. Pressing Delete adds the selected IDs to DeletedRows and
 * rebuilds the list, so dropped bills stay hidden until the next search. A print click builds the
 * same list again and passes it to a BackgroundWorker, which either prints each document at once
 * or gathers them for Print_Complete to save on the UI thread.
 */
using DaltaNia.Data;
using DaltaNia.Model;
using GalreTor.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalreTor.UserControls.BillControls
{
    public partial class BillMassPrinting : UserControl
    {
        /// <summary>
        /// Holds the bound form values (contragent, dates, copies) and the validation state; it is
        /// created in the constructor with a reference to this control.
        /// </summary>
        protected BillMassPrintingFields DataClass;

        /// <summary>
        /// IDs of bills the user removed with Delete; GetDataGridBillsBindCollection skips them,
        /// and a new search replaces the list with an empty one.
        /// </summary>
        protected List<int> DeletedRows;

        /// <summary>
        /// Receives every status message as a WriteToOperationsJournalEventArgs; when no handler is
        /// attached the messages are dropped.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        /// <summary>
        /// Supplies the PoolDocumentsToPrinter setting, read when printing starts and again when it
        /// completes.
        /// </summary>
        protected MainWindow ParentWindow;

        /// <summary>
        /// Запись в журнал действий клиента. Отображается в статус-строке
        /// </summary>
        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                // Every message gets the same prefix so the host's status line shows where it came
                // from.
                var p1 = new WriteToOperationsJournalEventArgs("Масс. печать накладных: " + message);
                OnWriteToOperationsJournal(this, p1);
            }
        }

        /// <summary>
        /// Запись в журнал действий клиента. Альтернативная форма вызова, чтобы контрол можно было сделать в конструкторе
        /// </summary>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if e is any other EventArgs type.
            var obj = (WriteToOperationsJournalEventArgs)e;
            WriteToOperationsJournal(obj.Message);
        }

        /// <summary>
        /// Создание списка обрабатываемых данных для DataGrid в форме массовой печати ТН
        /// </summary>
        public List<BillMassPrintingBillGridRow> GetDataGridBillsBindCollection()
        {
            var rows = new List<BillMassPrintingBillGridRow>();
            Contragent contragentTelbeNix = DataClass.Contragent;

            // Only one contragent is queried, so its ID alone forms the ID list string.
            string clientIDs = contragentTelbeNix.ID.ToString();

            string billStatusIDs = string.Empty;
            // Builds a semicolon-separated list of all bill-scope status IDs, so bills of every
            // status are fetched; statuses 3, 5 and 8 give "3;5;8;", trimmed below to "3;5;8".
            foreach (Status status in StatusModel.GetByScope(StatusScope.Bill))
            {
                billStatusIDs += status.ID + ";";
            }
            // With no statuses the string stays empty, and without this check Substring would get
            // a length of -1.
            if (billStatusIDs.Length > 0)
            {
                billStatusIDs = billStatusIDs.Substring(0, billStatusIDs.Length - 1);
            }

            //Прием из дат. Время ставим начало для
            var dateFrom = new DateTime(
                    ((DateTime)datePickerFrom.SelectedDate).Year,
                    ((DateTime)datePickerFrom.SelectedDate).Month,
                    ((DateTime)datePickerFrom.SelectedDate).Day,
                    0, 0, 0);

            //И конец для
            var dateTo = new DateTime(
                    ((DateTime)datePickerTo.SelectedDate).Year,
                    ((DateTime)datePickerTo.SelectedDate).Month,
                    ((DateTime)datePickerTo.SelectedDate).Day,
                    23, 59, 59);

            // Both pickers must hold a date, since casting a null SelectedDate to DateTime throws
            // InvalidOperationException. The date filter runs in memory on what the model returns;
            // with 00:00:00 and 23:59:59 both picked days are inclusive, so a range from the 1st
            // to the 3rd keeps a bill created on the 3rd at 18:00.
            foreach (Bill bill in BillModel.GetByContragentsAndStatuses(clientIDs, billStatusIDs).Where(p => (p.CreateDate >= dateFrom) && (p.CreateDate <= dateTo)))
            {
                if (DeletedRows.Contains(bill.ID)) continue;
                // The status color becomes an HTML color string so the grid can bind it.
                string bcolor = System.Drawing.ColorTranslator.ToHtml(bill.StatusColor);
                var row = new BillMassPrintingBillGridRow(
                    bill.ID,
                    bill.IDPub,
                    bill.CreateDate,
                    bill.StatusName,
                    bcolor,
                    bill.PlaceToNameShort,
                    bill.ContactAddress,
                    bill.ContactName,
                    bill.CargoTypeName,
                    bill.Weight,
                    bill);

                rows.Add(row);
            }

            // Each call returns a new list, so callers never share rows.
            return rows;
        }

        public BillMassPrinting(MainWindow parentWindow)
        {
            // InitializeComponent must run first so the named pickers and text box exist before
            // their DataContext is set.
            InitializeComponent();
            ParentWindow = parentWindow;
            DataClass = new BillMassPrintingFields(this);
            datePickerFrom.DataContext = DataClass;
            datePickerTo.DataContext = DataClass;
            textBoxCopies.DataContext = DataClass;
            DeletedRows = new List<int>();
        }

        /// <summary>
        /// Непосредственно подача на печать, обработчик, для компонента BackgroundWorker
        /// </summary>
        protected void Print_InProgress(object sender, DoWorkEventArgs e)
        {
            // The keys must match those added in ButtonDoPrint_Click; a missing key throws
            // KeyNotFoundException, which reaches Print_Complete as e.Error.
            var arguments = (Dictionary<string, object>)e.Argument;
            var poolDocumentsToPrinter = (bool)arguments["PoolDocumentsToPrinter"];
            List<BillMassPrintingBillGridRow> billsToPrint = (List<BillMassPrintingBillGridRow>)arguments["BillsToPrint"];

            foreach (BillMassPrintingBillGridRow bill in billsToPrint)
            {
                // One document is built from each row's bill with the bill template.
                Documents doc = DocumentsModel.CreateDocument(
                    bill.Bill,
                    DocumentTemplatesScope.Bill,
                    DocumentTemplatesArticul.Bill);
                if (poolDocumentsToPrinter)
                {
                    // The copy count is read from DataClass at the moment each document is
                    // printed.
                    Utils.Utils.PrintDocument(DocumentTemplatesArticul.Bill, doc, DataClass.Copies_Value);
                }
                else
                {
                    // Each worker gathers its own documents in its result, so two batches never
                    // share a list.
                    if (e.Result == null) e.Result = new List<Documents>();
                    ((List<Documents>)e.Result).Add(doc);
                }
            }
        }

        /// <summary>
        /// Завершение подачи на печать, обработчик, для компонента BackgroundWorker
        /// </summary>
        protected void Print_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            // The message appears only when the worker finished without an exception; after an
            // exception nothing gathered is saved and the error is shown.
            if (e.Error == null)
            {
                // Gathered documents are saved one by one on the UI thread when the window's
                // pooling setting is off and the worker returned a list.
                if (!ParentWindow.PoolDocumentsToPrinter && e.Result != null)
                {
                    foreach (Documents d in (List<Documents>)e.Result)
                    {
                        Utils.Utils.SaveDocument(DocumentTemplatesArticul.Bill, d);
                    }
                }
                WriteToOperationsJournal("Все накладные сохранены / поставлены в очередь печати");
                MessageBox.Show("Все накладные сохранены / поставлены в очередь печати");
            }
            else
            {
                MessageBox.Show(e.Error.Message, "Массовая печать накладных. Ошибка.");
            }
        }

        private void ButtonDoPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each click creates its own worker, so repeated clicks run separate batches. The
                // catch covers only building the list and starting the worker; failures inside the
                // worker arrive in Print_Complete.
                var worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(Print_InProgress);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Print_Complete);
                var arguments = new Dictionary<string, object>();
                // The bills are rebuilt from the current pickers and DeletedRows rather than read
                // from the grid.
                arguments.Add("BillsToPrint", GetDataGridBillsBindCollection());
                arguments.Add("PoolDocumentsToPrinter", ParentWindow.PoolDocumentsToPrinter);
                worker.RunWorkerAsync(arguments);
                // This message is written as soon as the worker starts, before any document is
                // printed or saved.
                WriteToOperationsJournal("Все накладные успешно посланы в очередь печати");
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "Массовая печать накладных. Ошибка.");
            }
        }

        /// <summary>
        /// Walks the panel recursively and pushes each TextBox and DatePicker binding to its
        /// source, so DataClass checks values the user never edited; exceptions, such as an element
        /// with no binding, are swallowed. For any ClientSelect child it validates the named
        /// clientSelectCtrl.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement element in stackPanel.Children)
            {
                if (element is StackPanel)
                {
                    var sp = element as StackPanel;
                    this.ForceValidateElements(sp);
                }
                if (element is UserControls.Custom.ClientSelect)
                {
                    try
                    {
                        clientSelectCtrl.ForceValidate();
                    }
                    catch
                    {
                    }
                }
                if (element is TextBox)
                {
                    try
                    {
                        var tb = element as TextBox;
                        tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                if (element is DatePicker)
                {
                    try
                    {
                        var tb = element as DatePicker;
                        tb.GetBindingExpression(DatePicker.SelectedDateProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        private void ForceValidate()
        {
            // Immediate validation is switched on before the values are pushed, so errors are
            // evaluated now; only the StackPanels directly inside gridMain are walked.
            this.DataClass.UseImmidiateValidation = true;
            foreach (FrameworkElement e in gridMain.Children)
            {
                if (e is StackPanel)
                {
                    this.ForceValidateElements(e as StackPanel);
                }
            }
        }

        private void ButtonDoFind_Click(object sender, RoutedEventArgs e)
        {
            this.ForceValidate();
            // IsError is read after the forced pushes, so it reflects every field.
            bool isError = DataClass.IsError;
            if (!isError)
            {
                ButtonDoPrint.IsEnabled = true;
                // A new search forgets rows deleted under the previous one.
                DeletedRows = new List<int>();
                //Создаем данные для DataGrid в форме массовой печати ТН
                List<BillMassPrintingBillGridRow> bills = GetDataGridBillsBindCollection();
                dataGridBills.ItemsSource = bills;
                WriteToOperationsJournal("Обновление списка накладных. Найдено записей " + bills.Count());
            }
            else
            {
                // On a validation error printing is disabled and the grid keeps its previous rows.
                ButtonDoPrint.IsEnabled = false;
            }
        }

        private void dataGridBills_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                if (e.Key == Key.Delete)
                {
                    string ids = string.Empty;
                    foreach (BillMassPrintingBillGridRow row in dataGrid.SelectedItems)
                    {
                        DeletedRows.Add(row.ID);
                        // Collects public IDs for the log; rows "A1" and "A2" give "A1,A2" after
                        // the trailing comma is trimmed.
                        ids += row.IDPub + ",";
                    }
                    if (ids.Length > 0) ids = ids.Substring(0, ids.Length - 1);
                    if (ids.Length > 0)
                    {
                        WriteToOperationsJournal("Удалили из списка следующие накладные: " + ids);
                    }

                    //Создаем данные для DataGrid в форме массовой печати ТН
                    List<BillMassPrintingBillGridRow> bills = GetDataGridBillsBindCollection();
                    // The whole list is rebuilt from the pickers rather than edited in place, so
                    // DeletedRows decides which rows return.
                    WriteToOperationsJournal("Обновление списка накладных. Найдено записей " + bills.Count());
                    dataGridBills.ItemsSource = bills;
                }
            }
        }
    }
}
