/*
 * Builds the shipping-expired bills report for the user passed to the constructor without blocking
 * the screen. Running the CreateReport command turns on the timer flag and shows a status message.
 * It then loads the bills and their expired-day counts, and hands both to a BackgroundWorker that
 * renders the document from the bill-shipping-expired template. When the worker finishes, a
 * failure is shown through ErrorMessage. A finished document is announced through the
 * OnCreateReport event together with CurrentUser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Spectre.MicroMVVM;
using DaltaNia.Model;
using DaltaNia.Data;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    public class ReportShippingExpiredViewModel : ObservableObject
    {
        protected User _currentUser;
        protected string _errorMessage;
        protected bool _showTimer;

        /// <summary>
        /// CurrentUser is assigned before Init, so the bound properties hold their starting values
        /// as soon as the object is built.
        /// </summary>
        public ReportShippingExpiredViewModel(User currentUser)
        {
            CurrentUser = currentUser;

            Init();
        }

        /// <summary>
        /// Puts the view back in its idle state: timer hidden and message empty. The constructor
        /// calls it, and calling it again does the same reset.
        /// </summary>
        public void Init()
        {
            ShowTimer = false;
            ErrorMessage = string.Empty;
        }

        public bool ShowTimer
        {
            get { return _showTimer; }
            set
            {
                _showTimer = value;
                RaisePropertyChanged("ShowTimer");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public User CurrentUser
        {
            get { return _currentUser; }
            set
            {
                _currentUser = value;
                RaisePropertyChanged("CurrentUser");
            }
        }

        /// <summary>
        /// Raised only after the document has been built without error or cancellation; subscribers
        /// display the resulting document.
        /// </summary>
        public event EventHandler<ReportShippingExpiredViewModelEventArgs> OnCreateReport;

        /// <summary>
        /// The bill query runs on the calling thread before the worker starts, so only document
        /// building is moved off that thread. An exception from the query therefore escapes this
        /// method and never reaches ErrorMessage.
        /// </summary>
        protected void CreateReportExecute()
        {
            ShowTimer = true;
            ErrorMessage = "Отчет формируется в фоновом режиме.";

            Dictionary<int, double> expiredDays;
            List<Bill> bills = BillModel.GetShippingExpiredBills(out expiredDays);

            Dictionary<string, object> reportData = new Dictionary<string, object>();

            // The document builder receives these two lists under exactly these keys, so renaming
            // a key changes what it gets.
            reportData["bills"] = bills;
            reportData["expireddays"] = expiredDays;

            //Запуск в отдельном потоке
            System.ComponentModel.BackgroundWorker workerCommon = new System.ComponentModel.BackgroundWorker();
            workerCommon.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            workerCommon.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            // The dictionary becomes e.Argument in bw_DoWork, which casts it back to the same
            // type.
            workerCommon.RunWorkerAsync(reportData);
        }

        protected bool CanCreateReportExecute()
        {
            return true;
        }

        /// <summary>
        /// Each read creates a new RelayCommand. Its CanExecute always returns true, so the button
        /// is never disabled, even while a report is being built.
        /// </summary>
        public ICommand CreateReport
        {
            get { return new RelayCommand(CreateReportExecute, CanCreateReportExecute); }
        }

        /// <summary>
        /// Runs on a worker thread. An exception thrown by CreateDocument is not raised here;
        /// BackgroundWorker passes it to bw_RunWorkerCompleted as e.Error.
        /// </summary>
        protected void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            Dictionary<string, object> reportData;

            //Параметры, которые должны прийти в формате Dictionary<string, object>
            reportData = (Dictionary<string, object>)e.Argument;

            //Запускаем формирование документа
            DaltaNia.Data.Documents doc = DaltaNia.Model.DocumentsModel.CreateDocument(reportData, DaltaNia.Data.DocumentTemplatesScope.Bill, DaltaNia.Data.DocumentTemplatesArticul.BillShippingExpired);

            //Отдаем результат
            e.Result = doc;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync when that thread
        /// has a synchronization context, such as the WPF dispatcher, so setting the bound
        /// properties here is done on that thread.
        /// </summary>
        protected void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error is checked before anything else, because reading e.Result when Error is set
            // throws instead of returning a value.
            if (e.Error != null)
            {
                //Если ошибка асинхронного запроса, то сообщаем о ней
                ShowTimer = false;
                ErrorMessage = e.Error.Message;
                return;
            }
            else
            {
                // Reading e.Result after a cancellation would also throw, so this return has to
                // stay ahead of the event call.
                if (e.Cancelled) return;

                //Выводим результат на экран
                if (OnCreateReport != null)
                {
                    // If the result is not a Documents object, the event receives null as the
                    // document.
                    OnCreateReport(this, new ReportShippingExpiredViewModelEventArgs(CurrentUser, e.Result as Documents));
                }
            }
        }
    }
}
