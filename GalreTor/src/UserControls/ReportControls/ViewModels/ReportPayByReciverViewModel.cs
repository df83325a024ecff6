/*
 * Drives the pay-by-receiver report. The user picks a date range and a CSV flag. The CreateReport
 * command then loads the bills created in that range on the calling thread and keeps those whose
 * pay type articul is PAYBYRECIVER. It hands them to a BackgroundWorker that builds the document.
 * When the worker finishes, OnCreateReport gives listeners the current user and the built
 * Documents, and a failure shows up through ErrorMessage and ShowTimer, both of which raise change
 * notifications for binding.
 */
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Model;
using Spectre.MicroMVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    public class ReportPayByReciverViewModel : ObservableObject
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
        public ReportPayByReciverViewModel(User currentUser)
        {
            CurrentUser = currentUser;

            // Init also runs from the constructor, so a new instance starts with the default
            // range; calling it again resets the timer, the message and both dates.
            Init();
        }
        #endregion

        #region Init
        public void Init()
        {
            ShowTimer = false;
            ErrorMessage = string.Empty;

            // The default range runs from one month back through today, widened to whole days:
            // DateFrom at 00:00:00 and DateTo at 23:59:59. AddMonths clamps the day to the last
            // day of the earlier month when that month is shorter.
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
        public event EventHandler<ReportPayByReciverViewModelEventArgs> OnCreateReport;
        #endregion

        #region Commands
        private void CreateReportExecute()
        {
            // Only the error path in bw_RunWorkerCompleted sets ShowTimer back to false; the
            // success path leaves it as set here.
            ShowTimer = true;
            ErrorMessage = "Отчет формируется в фоновом режиме.";

            // The dates are widened again because a bound value may carry a time. For example, a
            // DateTo at 10:15 becomes 23:59:59 of the same day, so bills created later that day
            // still fall inside the range.
            var obDateFrom = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day, 0, 0, 0);
            var obDateTo = new DateTime(DateTo.Year, DateTo.Month, DateTo.Day, 23, 59, 59);

            // The query and the filter run here on the calling thread, and ToList materialises the
            // result before the worker starts; only document building goes to the background.
            // Bills with no PayTypeID are dropped, and upper-casing the articul makes the match
            // ignore case.
            var bills = BillModel.GetByCreateDateInterval(obDateFrom, obDateTo).Where(p => (p.PayTypeID.HasValue) && (p.PayTypeArticul.ToUpper() == "PAYBYRECIVER")).ToList();
            // ToShortDateString drops the time and follows the current culture, so the raw
            // DateFrom and DateTo print the same as the widened values.
            var period = "c " + DateFrom.ToShortDateString() + " по " + DateTo.ToShortDateString();

            // CreateDocument receives every input through this dictionary, so these key strings
            // are how the values reach it.
            var parms = new Dictionary<string, object>();
            parms["period"] = period;
            parms["bills"] = bills;
            parms["usecsv"] = UseCSV;

            //Создаем и настраиваем BackgroundWorker
            var bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // RunWorkerAsync passes parms to bw_DoWork as e.Argument. Each execution creates its
            // own worker, so repeated runs build independently.
            bw.RunWorkerAsync(parms);
        }

        private bool CanCreateReportExecute()
        {
            // The command is always enabled.
            return true;
        }

        public ICommand CreateReport
        {
            // Each read of CreateReport wraps the same two methods in a new RelayCommand.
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
            // This runs on a thread-pool thread. BackgroundWorker catches an exception thrown here
            // and hands it to bw_RunWorkerCompleted as e.Error.
            var result = DocumentsModel.CreateDocument(parms, DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportPayByReciver);

            e.Result = result;
        }

        /// <summary>
        /// Background Worker -> Worker Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error hides the timer and shows its message; a cancellation changes nothing. Neither
            // raises the event, so listeners hear only of a successful build.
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
                    OnCreateReport(this, new ReportPayByReciverViewModelEventArgs(CurrentUser, e.Result as Documents));
            }
        }
        #endregion
    }
}
