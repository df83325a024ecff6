/*
 * Hosts the ReportPayByReciver form and uses its view model as DataContext. On OnCreateReport the
 * control prints one copy of the document or saves it, depending on the main window's
 * PoolDocumentsToPrinter setting. Then it writes to the operations journal, shows a blocking
 * notice and calls Init on the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using GalreTor.UserControls.ReportControls.ViewModels;

namespace GalreTor.UserControls.ReportControls
{
    /// <summary>
    /// Interaction logic for ReportPayByReciver.xaml
    /// </summary>
    public partial class ReportPayByReciver : UserControl
    {
        /// <summary>
        /// Public delegate field; when it is null, WriteToOperationsJournal does nothing, and
        /// otherwise it passes the message prefixed with this report's label.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        public ReportPayByReciverViewModel viewModel;
        public MainWindow MainWindow;

        public ReportPayByReciver(User currentUser, MainWindow mainWindow)
        {
            InitializeComponent();
            MainWindow = mainWindow;
            viewModel = new ReportPayByReciverViewModel(currentUser);
            viewModel.OnCreateReport += new EventHandler<ReportPayByReciverViewModelEventArgs>(viewModel_OnCreateReport);
            DataContext = this.viewModel;
        }

        /// <summary>
        /// The message box blocks, so Init waits until the user closes it; MainWindow must be set.
        /// </summary>
        protected void viewModel_OnCreateReport(object sender, ReportPayByReciverViewModelEventArgs e)
        {
            if (MainWindow.PoolDocumentsToPrinter)
            {
                GalreTor.Utils.Utils.PrintDocument(DocumentTemplatesArticul.ReportPayByReciver, e.Document, 1);
            }
            else
            {
                GalreTor.Utils.Utils.SaveDocument(DocumentTemplatesArticul.ReportPayByReciver, e.Document);
            }

            WriteToOperationsJournal("Отчет выполнен");
            System.Windows.MessageBox.Show("Отчет выполнен");

            viewModel.Init();
        }

        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                var args = new WriteToOperationsJournalEventArgs("Отчет. Оплата получателем: " + message);
                OnWriteToOperationsJournal(this, args);
            }
        }

    }
}
