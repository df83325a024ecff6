/*
 * Hosts the ReportActiveBills form, with its view model as DataContext. When the view model raises
 * OnCreateReport, the finished document is printed as one copy or saved, depending on the main
 * window's PoolDocumentsToPrinter setting. The control then writes to the operations journal,
 * shows a modal notice and calls Init on the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using GalreTor.UserControls.ReportControls.ViewModels;
using GalreTor;

namespace GalreTor.UserControls.ReportControls
{
    /// <summary>
    /// Interaction logic for ReportActiveBills.xaml
    /// </summary>
    public partial class ReportActiveBills : UserControl
    {
        /// <summary>
        /// A public delegate field rather than an event; nothing is logged unless a handler has
        /// been assigned to it.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;

        public ReportActiveBillsViewModel viewModel;
        public MainWindow MainWindow;

        public ReportActiveBills(User currentUser, MainWindow mainWindow)
        {
            InitializeComponent();
            MainWindow = mainWindow;
            viewModel = new ReportActiveBillsViewModel(currentUser);
            viewModel.OnCreateReport += new EventHandler<ReportActiveBillsViewModelEventArgs>(viewModel_OnCreateReport);
            DataContext = this.viewModel;
        }

        /// <summary>
        /// The notice is modal, so Init runs only after the user closes it; MainWindow must be
        /// non-null here.
        /// </summary>
        protected void viewModel_OnCreateReport(object sender, ReportActiveBillsViewModelEventArgs e)
        {
            if (MainWindow.PoolDocumentsToPrinter)
            {
                GalreTor.Utils.Utils.PrintDocument(DocumentTemplatesArticul.ReportActiveBills, e.Document, 1);
            }
            else
            {
                GalreTor.Utils.Utils.SaveDocument(DocumentTemplatesArticul.ReportActiveBills, e.Document);
            }

            WriteToOperationsJournal("Отчет выполнен");
            System.Windows.MessageBox.Show("Отчет выполнен");

            viewModel.Init();
        }

        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                var args = new WriteToOperationsJournalEventArgs("Отчет. По об активных накладных: " + message);
                OnWriteToOperationsJournal(this, args);
            }
        }

    }
}
