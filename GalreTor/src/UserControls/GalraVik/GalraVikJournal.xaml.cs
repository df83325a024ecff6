/*
 * Hosts a journal view whose data comes from a GalraVikJournalViewModel created for the current
 * user and set as DataContext, keeping the main window reference for callers.
 * WriteToOperationsJournal prefixes each message with a fixed label and passes it to
 * OnWriteToOperationsJournal when something is subscribed.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalreTor.UserControls.GalraVik.ViewModel;
using System.Threading;

using ThreadState = System.Threading.ThreadState;

namespace GalreTor.UserControls.GalraVik
{
    /// <summary>
    /// Interaction logic for GalraVikJournal.xaml
    /// </summary>
    public partial class GalraVikJournal : System.Windows.Controls.UserControl
    {
        #region События
        /// <summary>
        /// Событие записи в журнал операций
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;
        #endregion

        #region Открытые свойства
        public MainWindow MainWindow;
        #endregion

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        protected GalraVikJournalViewModel viewModel;

        public GalraVikJournal(User currentUser, MainWindow mainWindow)
        {
            InitializeComponent();
            this.MainWindow = mainWindow;

            viewModel = new GalraVikJournalViewModel(currentUser);
            this.DataContext = viewModel;
        }

        #region Методы
        /// <summary>
        /// Метод записи в журнал операций
        /// </summary>
        /// <param name="message"></param>
        private void WriteToOperationsJournal(string message)
        {
            // With no subscriber the message is dropped.
            if (OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs arg =
                    new WriteToOperationsJournalEventArgs("Журнал тестирования API: " + message);
                OnWriteToOperationsJournal(this, arg);
            }
        }
        #endregion

        /// <summary>
        /// Leaves MainWindow, viewModel and DataContext unset.
        /// </summary>
        public GalraVikJournal()
        {
            InitializeComponent();
        }
    }
}
