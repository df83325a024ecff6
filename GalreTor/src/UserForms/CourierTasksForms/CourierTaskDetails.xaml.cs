/*
 * Shows the details window for one courier task: the title gets the task number, and three child
 * controls are initialized with the task to show its short details, history and comments. When a
 * comment is added, the window reports it through OnWriteToOperationsJournal with the task number
 * in the message. Child windows opened through ShowWindow are kept in a list so that
 * CloseOpenedWindows can close them together.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;

using System.Collections.Generic;

using DaltaNia.Data;


namespace GalreTor.UserForms.CourierTasksForms
{
    /// <summary>
    /// Interaction logic for CourierTaskDetails.xaml
    /// </summary>
    public partial class CourierTaskDetails : Window
    {
        public User CurrentUser = null;
        public CourierTask CurrentCourierTask = null;
        /// <summary>
        /// Set by the owner of the window; WriteToOperationsJournal passes it a
        /// WriteToOperationsJournalEventArgs that carries the message.
        /// </summary>
        public EventHandler OnWriteToOperationsJournal = null;

        protected delegate void OpenedWindowClosingDelegate(object sender, EventArgs e);
        /// <summary>
        /// Created on the first ShowWindow call and null until then, which CloseOpenedWindows
        /// checks before looping.
        /// </summary>
        protected List<System.Windows.Window> OpenedWindows = null;
        protected void ShowWindow(System.Windows.Window window, OpenedWindowClosingDelegate closingEventFunction)
        {
            // если необходимо, добавляем форму в список ссылок
            if (OpenedWindows == null)
            { OpenedWindows = new List<System.Windows.Window>(); }
            OpenedWindows.Add(window);
            // если необходимо, регистрируем обработчик на закрытие формы
            if (closingEventFunction != null)
            { window.Closed += new EventHandler(closingEventFunction); }
            // отображаем форму
            window.Show();
        }
        public void CloseOpenedWindows()
        {
            if (OpenedWindows != null)
            {
                foreach (System.Windows.Window window in OpenedWindows)
                {
                    window.Close();
                }
            }
        }

        public bool IsNeedRefreshGrid = false;

        public CourierTaskDetails(CourierTask currentCourierTask, User currentUser)
        {
            InitializeComponent();
            this.CurrentCourierTask = currentCourierTask;
            this.CurrentUser = currentUser;
            // Appends the task ID after the "№" sign to whatever title the XAML set.
            this.Title += " № " + CurrentCourierTask.ID;                 
            
            courierTaskDetailsShortCtrl.Init(CurrentCourierTask);            
            viewHistoryCtrl.Init(HistoryScope.CourierTask, CurrentCourierTask);
            viewCommentsCtrl.Init(CommentsScope.CourierTask, CurrentCourierTask, CurrentUser);
            viewCommentsCtrl.CommentAdded += new EventHandler(viewCommentsCtrl_CommentAdded);
        }
        protected void viewCommentsCtrl_CommentAdded(object sender, EventArgs e)
        { WriteToOperationsJournal( "Комментарий добавлен"); }

        /// <summary>
        /// Does nothing when no handler is set; otherwise the handler gets this window as sender
        /// and the message prefixed with the task card label and the task ID.
        /// </summary>
        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs eventArgs = new WriteToOperationsJournalEventArgs(
                    "Карточка задачи курьеру № " + CurrentCourierTask.ID + ": " + message);
                OnWriteToOperationsJournal(this, eventArgs);
            }
        }
    }
}
