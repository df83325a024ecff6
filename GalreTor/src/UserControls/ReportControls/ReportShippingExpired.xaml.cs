/*
 * Follows the same pattern for the expired-shipments report. The view model, created for the
 * current user, is the DataContext. Its report-created event makes the control print one copy or
 * save the document per MainWindow.PoolDocumentsToPrinter, record completion in the operations
 * journal, show a confirmation and reinitialise the view model.
 */
using DaltaNia.Data;
using GalreTor.UserControls.ReportControls.ViewModels;
using System;
using System.Windows.Controls;

namespace GalreTor.UserControls.ReportControls
{
    /// <summary>
    /// Отчет. По просроченным доставкам.
    /// </summary>
    public partial class ReportShippingExpired : UserControl
    {
        public EventHandler OnWriteToOperationsJournal;
        public ReportShippingExpiredViewModel viewModel;
        public MainWindow MainWindow;

        public ReportShippingExpired(User currentUser, MainWindow mainWindow)
        {
            InitializeComponent();
            MainWindow = mainWindow;
            viewModel = new ReportShippingExpiredViewModel(currentUser);
            viewModel.OnCreateReport += viewModel_OnCreateReport;
            DataContext = viewModel;
        }

        protected void viewModel_OnCreateReport(object sender, ReportShippingExpiredViewModelEventArgs e)
        {
            // The flag is read when the event fires, so a change made on the main window after
            // construction still takes effect.
            if(MainWindow.PoolDocumentsToPrinter)
            {
                Utils.Utils.PrintDocument(DocumentTemplatesArticul.BillShippingExpired, e.Document, 1);
            }
            else
            {
                Utils.Utils.SaveDocument(DocumentTemplatesArticul.BillShippingExpired, e.Document);
            }

            WriteToOperationsJournal("Отчет выполнен");
            System.Windows.MessageBox.Show("Отчет выполнен");
            viewModel.Init();
        }

        private void WriteToOperationsJournal(string message)
        {
            // The journal event is raised only when someone has subscribed, and the message is
            // prefixed with the report name.
            if(OnWriteToOperationsJournal != null)
            {
                var eventArgs = new WriteToOperationsJournalEventArgs("Отчет. По просроченным доставкам: " + message);
                OnWriteToOperationsJournal(this, eventArgs);
            }
        }
    }
}
