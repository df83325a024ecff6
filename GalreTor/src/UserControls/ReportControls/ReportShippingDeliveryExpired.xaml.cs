/*
 * Hosts the delivery-deadline report form. A view model built for the current user becomes the
 * DataContext. When it signals a finished document, the handler either prints one copy or saves
 * it, depending on the main window's PoolDocumentsToPrinter flag. Completion is then logged, shown
 * in a modal message box, and the view model is reinitialised for another run.
 */
using DaltaNia.Data;
using GalreTor.UserControls.ReportControls.ViewModels;
using System;
using System.Windows.Controls;

namespace GalreTor.UserControls.ReportControls
{
    /// <summary>
    /// Отчет. По просроченным срокам доставки.
    /// </summary>
    public partial class ReportShippingDeliveryExpired : UserControl
    {
        /// <summary>
        /// Left null, journal messages are dropped; a subscriber gets
        /// WriteToOperationsJournalEventArgs carrying this report's prefix.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;
        public ReportShippingDeliveryExpiredViewModel viewModel;
        public MainWindow MainWindow;

        public ReportShippingDeliveryExpired(User currentUser, MainWindow mainWindow)
        {
            InitializeComponent();
            MainWindow = mainWindow;
            viewModel = new ReportShippingDeliveryExpiredViewModel(currentUser);
            viewModel.OnCreateReport += viewModel_OnCreateReport;
            DataContext = viewModel;
        }

        protected void viewModel_OnCreateReport(object sender, ReportShippingDeliveryExpiredViewModelEventArgs e)
        {
            if (MainWindow.PoolDocumentsToPrinter)
            {
                Utils.Utils.PrintDocument(DocumentTemplatesArticul.BillShippingDeliveryExpired, e.Document, 1);
            }
            else
            {
                Utils.Utils.SaveDocument(DocumentTemplatesArticul.BillShippingDeliveryExpired, e.Document);
            }

            WriteToOperationsJournal("Отчет выполнен");
            System.Windows.MessageBox.Show("Отчет выполнен");
            // MessageBox.Show blocks until it is closed, so the form is reset only after the user
            // acknowledges the message.
            viewModel.Init();
        }

        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                var eventArgs = new WriteToOperationsJournalEventArgs("Отчет. По просроченным срокам доставки: " + message);
                OnWriteToOperationsJournal(this, eventArgs);
            }
        }
    }
}
