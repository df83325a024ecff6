/*
 * Hosts the ReportSendToAgent form, bound to ReportSendToAgentViewModel. When the view model
 * reports a finished document through OnCreateReport, the control prints one copy or saves the
 * file according to the main window's PoolDocumentsToPrinter flag. It then writes to the
 * operations journal, shows a modal notice and calls Init on the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using GalreTor.UserControls.ReportControls.ViewModels;

namespace GalreTor.UserControls.ReportControls
{
    /// <summary>
    /// Interaction logic for ReportSendToAgent.xaml
    /// </summary>
    public partial class ReportSendToAgent : UserControl
    {
        /// <summary>
        /// Not an event but a public delegate field; messages are dropped when nothing is assigned
        /// to it.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        public ReportSendToAgentViewModel viewModel;
        public MainWindow MainWindow;

        public ReportSendToAgent(User currentUser, MainWindow mainWindow)
        {
            InitializeComponent();
            MainWindow = mainWindow;
            viewModel = new ReportSendToAgentViewModel(currentUser);
            viewModel.OnCreateReport += new EventHandler<ReportSendToAgentViewModelEventArgs>(viewModel_OnCreateReport);
            DataContext = this.viewModel;
        }

        /// <summary>
        /// Init follows only after the modal notice closes, and MainWindow must be non-null for the
        /// flag check.
        /// </summary>
        protected void viewModel_OnCreateReport(object sender, ReportSendToAgentViewModelEventArgs e)
        {
            if (MainWindow.PoolDocumentsToPrinter)
            {
                GalreTor.Utils.Utils.PrintDocument(DocumentTemplatesArticul.ReportSendToAgent, e.Document, 1);
            }
            else
            {
                GalreTor.Utils.Utils.SaveDocument(DocumentTemplatesArticul.ReportSendToAgent, e.Document);
            }

            WriteToOperationsJournal("Отчет выполнен");
            System.Windows.MessageBox.Show("Отчет выполнен");

            viewModel.Init();
        }

        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                var args = new WriteToOperationsJournalEventArgs("Отчет. По грузам, переданным агенту: " + message);
                OnWriteToOperationsJournal(this, args);
            }
        }

    }
}
