/*
 * Drives the report of bills whose delivery has expired within a date range. CreateReport widens
 * the range to whole days. On the calling thread, it asks BillModel for the expired bills together
 * with a dictionary keyed by int. It hands both, plus the CSV flag, to a BackgroundWorker that
 * builds the document from a Bill-scope template. On completion, OnCreateReport carries the user
 * and the document to listeners, and an error goes to ErrorMessage and hides the timer.
 */
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Model;
using Spectre.MicroMVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    /// <summary>
    /// Event data for OnCreateReport: the requesting user and the built document, held in public
    /// fields that the constructor sets.
    /// </summary>
    public class ReportShippingDeliveryExpiredViewModelEventArgs : EventArgs
    {
        #region Properties
        public User CurrentUser;
        public Documents Document;
        #endregion

        public ReportShippingDeliveryExpiredViewModelEventArgs(User currentUser, Documents document)
        {
            CurrentUser = currentUser;
            Document = document;
        }
    }

    public class ReportShippingDeliveryExpiredViewModel : ObservableObject
    {
        #region Fields
        protected User _currentUser;
        protected DateTime _dateFrom;
        protected DateTime _dateTo;
        protected bool _useCSV;
        protected string _errorMessage;
        protected bool _showTimer;
        #endregion

        #region Ctor
        public ReportShippingDeliveryExpiredViewModel(User currentUser)
        {
            CurrentUser = currentUser;

            Init();
        }
        #endregion

        #region Init
        /// <summary>
        /// The constructor calls Init, and calling it again resets the timer, the message and the
        /// default range.
        /// </summary>
        public void Init()
        {
            ShowTimer = false;
            ErrorMessage = string.Empty;

            // The default range runs from one month back through today, from 00:00:00 to 23:59:59.
            // AddMonths clamps the day when the earlier month is shorter.
            var stamp = DateTime.Now.AddMonths(-1);
            var toStamp = DateTime.Now;
            DateFrom = new DateTime(stamp.Year, stamp.Month, stamp.Day, 0, 0, 0);
            DateTo = new DateTime(toStamp.Year, toStamp.Month, toStamp.Day, 23, 59, 59);
        }
        #endregion

        #region Properties
        public bool ShowTimer
        {
            get { return _showTimer; }
            set { _showTimer = value; RaisePropertyChanged("ShowTimer"); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; RaisePropertyChanged("ErrorMessage"); }
        }

        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set { _dateFrom = value; RaisePropertyChanged("DateFrom"); }
        }

        public DateTime DateTo
        {
            get { return _dateTo; }
            set { _dateTo = value; RaisePropertyChanged("DateTo"); }
        }

        public bool UseCSV
        {
            get { return _useCSV; }
            set { _useCSV = value; RaisePropertyChanged("UseCSV"); }
        }

        public User CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; RaisePropertyChanged("CurrentUser"); }
        }
        #endregion

        #region Actions
        /// <summary>
        /// Вызывается по окончании формирования отчета
        /// </summary>
        public event EventHandler<ReportShippingDeliveryExpiredViewModelEventArgs> OnCreateReport;
        #endregion

        #region Commands
        private void CreateReportExecute()
        {
            // Only the error path in bw_RunWorkerCompleted sets ShowTimer back to false.
            ShowTimer = true;
            ErrorMessage = "Отчет формируется в фоновом режиме.";

            // The dates are widened again in case the bound values carry a time. For example, a
            // DateTo at 08:30 becomes 23:59:59 of that day.
            var obDateFrom = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day, 0, 0, 0);
            var obDateTo = new DateTime(DateTo.Year, DateTo.Month, DateTo.Day, 23, 59, 59);

            Dictionary<int, double> ed;
            // One call fills both the bill list and ed, on the calling thread before the worker
            // starts. ed is passed on unchanged under the "expireddays" key.
            var bills = BillModel.GetDeliveryExpiredBills(obDateFrom, obDateTo, out ed);

            var parms = new Dictionary<string, object>();
            // This dictionary holds only three keys; the flag's key is spelled "useCSV", and no
            // period text is added.
            parms["useCSV"] = UseCSV;
            parms["bills"] = bills;
            parms["expireddays"] = ed;

            //Создаем и настраиваем BackgroundWorker
            var bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // Each execution creates its own worker, which receives parms as e.Argument in
            // bw_DoWork.
            bw.RunWorkerAsync(parms);
        }

        private bool CanCreateReportExecute()
        {
            // The command is always enabled.
            return true;
        }

        public ICommand CreateReport
        {
            // Each read wraps the same two methods in a new RelayCommand.
            get { return new RelayCommand(CreateReportExecute, CanCreateReportExecute); }
        }
        #endregion

        #region Background operations
        /// <summary>
        /// Background Worker ->DoWork
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as System.ComponentModel.BackgroundWorker;

            var parms = (Dictionary<string, object>)e.Argument;
            // This runs on a thread-pool thread and uses the Bill scope, not Report. An exception
            // here reaches bw_RunWorkerCompleted as e.Error.
            var result = DocumentsModel.CreateDocument(parms, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillShippingDeliveryExpired);

            e.Result = result;
        }

        /// <summary>
        /// Background Worker -> Worker Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error hides the timer and shows its message; a cancellation leaves the timer
            // visible. Neither raises anything, so listeners hear only of a successful build.
            if (e.Error != null)
            {
                ShowTimer = false;
                ErrorMessage = e.Error.Message;
            }
            else if (e.Cancelled)
            {
            }
            else
            {
                // The handler is skipped when nobody has subscribed. The "as" cast yields a null
                // Document if the result is not a Documents.
                if (OnCreateReport != null)
                    OnCreateReport(this, new ReportShippingDeliveryExpiredViewModelEventArgs(CurrentUser, e.Result as Documents));
            }
        }
        #endregion
    }
}
