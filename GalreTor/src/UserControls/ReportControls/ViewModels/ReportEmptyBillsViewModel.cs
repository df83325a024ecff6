/*
 * Backs a report screen for uncompleted bills that were accepted to the store within a date range.
 * CreateReportExecute widens the chosen dates to whole days and filters the bills on the calling
 * thread. It then passes the period, the bills and the CSV flag to a BackgroundWorker that builds
 * the document. The completion handler shows any exception message or raises OnCreateReport with
 * the document, carried by the event args class declared here. No input check runs before the
 * report starts.
 */
using DaltaNia.Model;
using DaltaNia.Data;
using Spectre.MicroMVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    /// <summary>
    /// Payload of OnCreateReport: the requesting user and the built document, which is null if the
    /// worker's result is not a Documents instance.
    /// </summary>
    public class ReportEmptyBillsViewModelEventArgs : EventArgs
    {
        public User CurrentUser;
        public Documents Document;

        public ReportEmptyBillsViewModelEventArgs(User currentUser, Documents document)
        {
            CurrentUser = currentUser;
            Document = document;
        }
    }


    /// <summary>
    /// Same worker flow as the client bills report, without client selection or validation.
    /// </summary>
    public class ReportEmptyBillsViewModel : ObservableObject
    {
        #region Fields
        protected User _currentUser;
        protected DateTime _dateFrom;
        protected DateTime _dateTo;
        protected bool _useCSV;
        protected string _errorMessage;
        protected bool _showTimer;

        public event EventHandler<ReportEmptyBillsViewModelEventArgs> OnCreateReport;
        #endregion

        public ReportEmptyBillsViewModel(User currentUser)
        {
            CurrentUser = currentUser;
            Init();
        }

        #region Service Constructors
        /// <summary>
        /// Resets the form: timer off, no message, DateFrom at the start of the same day one month
        /// back and DateTo at 23:59:59 today.
        /// </summary>
        public void Init()
        {
            ShowTimer = false;

            ErrorMessage = String.Empty;

            DateTime startDate = DateTime.Now.AddMonths(-1);
            DateTime endDate = DateTime.Now;

            DateFrom = new DateTime(startDate.Year, startDate.Month, startDate.Day);
            DateTo = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
        }
        #endregion

        #region Properties
        public bool ShowTimer
        {
            get
            {
                return _showTimer;
            }
            set
            {
                _showTimer = value;
                RaisePropertyChanged("ShowTimer");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public DateTime DateFrom
        {
            get
            {
                return _dateFrom;
            }
            set
            {
                _dateFrom = value;
                RaisePropertyChanged("DateFrom");
            }
        }

        public DateTime DateTo
        {
            get
            {
                return _dateTo;
            }
            set
            {
                _dateTo = value;
                RaisePropertyChanged("DateTo");
            }
        }

        public bool UseCSV
        {
            get
            {
                return _useCSV;
            }
            set
            {
                _useCSV = value;
                RaisePropertyChanged("UseCSV");
            }
        }

        public User CurrentUser
        {
            get
            {
                return _currentUser;
            }
            set
            {
                _currentUser = value;
                RaisePropertyChanged("CurrentUser");
            }
        }
        #endregion

        #region Commands

        #region CreateReport

        /// <summary>
        /// Sets the progress state first, then queries and filters the bills before the worker
        /// starts, so the query runs on the calling thread.
        /// </summary>
        private void CreateReportExecute()
        {
            ShowTimer = true;

            ErrorMessage = "Отчет формируется в фоновом режиме.";

            DateTime fDate = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day, 0, 0, 0);
            DateTime tDate = new DateTime(DateTo.Year, DateTo.Month, DateTo.Day, 23, 59, 59);

            string period = "c " + fDate.ToShortDateString() + " по " + tDate.ToShortDateString();
            // Bills with no AcceptToStoreDate are dropped; the rest are kept when that date lies
            // within the whole-day range, with both ends inclusive.
            List<Bill> bills = BillModel.GetUncompleteBills().Where(p => (p.AcceptToStoreDate!=null) && ((p.AcceptToStoreDate.Value >= fDate) && (p.AcceptToStoreDate.Value <= tDate))).ToList();
            Dictionary<string, Object> args = new Dictionary<string, object>();
            args.Add("period", period);
            args.Add("bills", bills);
            args.Add("usecsv", UseCSV);

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync(args);

        }
        private bool CanCreateReportExecute() { return true; }

        public ICommand CreateReport { get { return new RelayCommand(CreateReportExecute, CanCreateReportExecute); } }


        /// <summary>
        /// Runs on a worker thread and builds the document with the ReportEmptyBills template;
        /// exceptions surface as e.Error in the completion handler.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {

            BackgroundWorker worker = sender as BackgroundWorker;
            Dictionary<string, Object> o = e.Argument as Dictionary<string, Object>;

            Documents result = DocumentsModel.CreateDocument(o, DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportEmptyBills);

            e.Result = result;
        }

        /// <summary>
        /// On error, stops the timer and shows the exception text; on success, hands the document
        /// to OnCreateReport subscribers.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // First, handle the case where an exception was thrown.
            if (e.Error != null)
            {
                ShowTimer = false;
                ErrorMessage = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                // Next, handle the case where the user canceled 
                // the operation.
            }
            else
            {
                if (OnCreateReport != null)
                {
                    OnCreateReport(this, new ReportEmptyBillsViewModelEventArgs(CurrentUser, e.Result as Documents));
                }
            }
        }

        #endregion
        #endregion
    }
}
