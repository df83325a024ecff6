/*
 * Drives a report of the bills handled by one chosen agent. Init loads the agents sorted by name
 * behind a placeholder with ID 0 and offers three delivery modes keyed Request, Consolidation and
 * All. CreateReport first turns on IDataErrorInfo validation. If a real agent is chosen, it loads
 * the bills created in the date range and keeps those whose request agent, consolidation agent or
 * either one matches. It passes them with the agent name to a BackgroundWorker that builds the
 * document. On completion, OnCreateReport carries the user and the document, and errors land in
 * ErrorMessage.
 */
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Model;
using Spectre.MicroMVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    /// <summary>
    /// Carries the requesting user and the finished document to OnCreateReport handlers, in public
    /// fields set once by the constructor.
    /// </summary>
    public class ReportSendToAgentViewModelEventArgs : EventArgs
    {
        #region Properties
        public User CurrentUser;
        public Documents Document;
        #endregion

        public ReportSendToAgentViewModelEventArgs(User currentUser, Documents document)
        {
            CurrentUser = currentUser;
            Document = document;
        }
    }

    public class ReportSendToAgentViewModel : ObservableObject, IDataErrorInfo
    {
        #region Fields
        protected User _currentUser;
        protected DateTime _dateFrom;
        protected DateTime _dateTo;
        protected bool _useCSV;
        protected Dictionary<string, string> _agentDeliveryTypeDict;
        protected KeyValuePair<string, string> _selectedAgentDeliveryType;
        protected List<Contragent> _avaliableAgents;
        protected Contragent _selectedAgent;
        protected string _errorMessage;
        protected bool _showTimer;
        #endregion

        #region Ctor
        public ReportSendToAgentViewModel(User currentUser)
        {
            CurrentUser = currentUser;

            Init();
        }
        #endregion

        #region Init
        /// <summary>
        /// This stays false until the first CreateReport, so an untouched form reports no missing
        /// agent. ForceValidate turns it on, and only Init turns it off again.
        /// </summary>
        public bool _useImmediateValidation = false;

        public void Init()
        {
            _useImmediateValidation = false;
            ShowTimer = false;
            ErrorMessage = string.Empty;

            var stamp = DateTime.Now.AddMonths(-1);
            var toStamp = DateTime.Now;
            DateFrom = new DateTime(stamp.Year, stamp.Month, stamp.Day, 0, 0, 0);
            DateTo = new DateTime(toStamp.Year, toStamp.Month, toStamp.Day, 23, 59, 59);

            // Загрузка списка агентов
            AvaliableAgents = ContragentModel.GetByContragentType(ContragentType.Agent).OrderBy(p => p.Name).ToList();
            // The list is sorted by name before this insert, so the placeholder with ID 0 stays on
            // top. Selecting it means the indexer rejects the form until a real agent is picked.
            AvaliableAgents.Insert(0, new Contragent(0, "Агент не выбран", false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, null, null, string.Empty, string.Empty, 0, string.Empty, false, true, false, null, string.Empty, null, null, null, "Агент не выбран", false, 0, 0, false));
            SelectedAgent = AvaliableAgents.First();

            // Keys are what CreateReportExecute switches on after upper-casing them, and values
            // are the display labels. The first entry, Request, is the default selection.
            Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string, string>();
            dict.Add("Request", "На забор");
            dict.Add("Consolidation", "На доставку");
            dict.Add("All", "На забор и доставку");
            AgentDeliveryTypeDict = dict;
            SelectedAgentDeliveryType = AgentDeliveryTypeDict.First();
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

        public Contragent SelectedAgent
        {
            get { return _selectedAgent; }
            set { _selectedAgent = value; RaisePropertyChanged("SelectedAgent"); }
        }

        public List<Contragent> AvaliableAgents
        {
            get { return _avaliableAgents; }
            set { _avaliableAgents = value; RaisePropertyChanged("AvaliableAgents"); }
        }

        public Dictionary<string, string> AgentDeliveryTypeDict
        {
            get { return _agentDeliveryTypeDict; }
            set { _agentDeliveryTypeDict = value; RaisePropertyChanged("AgentDeliveryTypeDict"); }
        }

        public KeyValuePair<string, string> SelectedAgentDeliveryType
        {
            get { return _selectedAgentDeliveryType; }
            set { _selectedAgentDeliveryType = value; RaisePropertyChanged("SelectedAgentDeliveryType"); }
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
        public event EventHandler<ReportSendToAgentViewModelEventArgs> OnCreateReport;
        #endregion

        #region Commands
        private void CreateReportExecute()
        {
            // ForceValidate must come before IsError. With the flag off, the indexer returns empty
            // for every property, so IsError would always pass.
            ForceValidate();
            string errMessage = string.Empty;
            // On failure, the first validation message goes to ErrorMessage and nothing is queried
            // or started.
            if (!IsError(out errMessage))
            {
                ShowTimer = true;
                ErrorMessage = "Отчет формируется в фоновом режиме.";

                var obDateFrom = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day, 0, 0, 0);
                var obDateTo = new DateTime(DateTo.Year, DateTo.Month, DateTo.Day, 23, 59, 59);

                // The bills load on the calling thread. Each ToList in the switch evaluates its
                // filter immediately, so SelectedAgent is read now and not later on the worker.
                var bills = BillModel.GetByCreateDateInterval(obDateFrom, obDateTo);
                // The three keys match case-insensitively, and there is no default branch. For
                // example, under All, a bill whose RequestAgentID names another agent but whose
                // ConsolidationAgentID equals SelectedAgent.ID is kept; under Request it is
                // dropped.
                switch (SelectedAgentDeliveryType.Key.ToUpper())
                {
                    case "REQUEST":
                        bills = bills.Where(p => p.RequestAgentID != null && p.RequestAgentID.Value == SelectedAgent.ID).ToList();
                        break;

                    case "CONSOLIDATION":
                        bills = bills.Where(p => p.ConsolidationAgentID != null && p.ConsolidationAgentID.Value == SelectedAgent.ID).ToList();
                        break;

                    case "ALL":
                        bills = bills.Where(p => (p.RequestAgentID != null && p.RequestAgentID.Value == SelectedAgent.ID) || (p.ConsolidationAgentID != null && p.ConsolidationAgentID.Value == SelectedAgent.ID)).ToList();
                        break;
                }

                // ToShortDateString drops the time and follows the current culture, so the raw
                // dates print the same as the widened ones.
                var period = "c " + DateFrom.ToShortDateString() + " по " + DateTo.ToShortDateString();

                // Besides period, bills and usecsv, this report adds agentName, the selected
                // agent's Name, to the dictionary CreateDocument reads.
                var parms = new Dictionary<string, object>();
                parms["period"] = period;
                parms["bills"] = bills;
                parms["agentName"] = SelectedAgent.Name;
                parms["usecsv"] = UseCSV;

                //Создаем и настраиваем BackgroundWorker
                var bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

                // Each execution creates its own worker, which gets parms as e.Argument in
                // bw_DoWork.
                bw.RunWorkerAsync(parms);
            }
            else
            {
                ErrorMessage = errMessage;
            }
        }

        private bool CanCreateReportExecute()
        {
            // The command is always enabled; the real gate is the validation inside
            // CreateReportExecute.
            return true;
        }

        public ICommand CreateReport
        {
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
            // This runs on a thread-pool thread, using the ReportSendToAgent template in the
            // Report scope. An exception here reaches bw_RunWorkerCompleted as e.Error.
            var result = DocumentsModel.CreateDocument(parms, DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportSendToAgent);

            e.Result = result;
        }

        /// <summary>
        /// Background Worker -> Worker Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error hides the timer and shows its message; a cancellation raises nothing and
            // leaves the timer visible.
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
                    OnCreateReport(this, new ReportSendToAgentViewModelEventArgs(CurrentUser, e.Result as Documents));
            }
        }
        #endregion

        #region CHeck error
        protected void ForceValidate()
        {
            // Raising the change for SelectedAgent makes bindings that validate through
            // IDataErrorInfo re-query the indexer now that validation is on, so its message
            // appears at once.
            _useImmediateValidation = true;
            RaisePropertyChanged("SelectedAgent");
        }

        public string Error
        {
            // The object-level error is always empty, and every message comes per property from
            // the indexer.
            get { return string.Empty; }
        }

        public bool IsError(out string message)
        {
            message = string.Empty;
            bool result = false;

            // Walks every public instance property by reflection and asks the indexer about each
            // one. Only SelectedAgent has a rule, so any message returned is that one. A failing
            // property is queried twice: once to test it and once to copy its message.
            PropertyInfo[] propertyInfos = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                if (!string.IsNullOrEmpty(this[propertyInfo.Name]))
                {
                    result = true;
                    message = this[propertyInfo.Name];
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Проверка указанного свойства на ошибки
        /// </summary>
        /// <param name="columnName">имя свойства</param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                // With the flag off, every property reports no error, whatever its value.
                if (_useImmediateValidation)
                {
                    switch (columnName)
                    {
                        case "SelectedAgent":
                            // This rejects both a null selection and the ID-0 placeholder; once
                            // null is ruled out, the second clause reduces to SelectedAgent.ID ==
                            // 0.
                            if (SelectedAgent == null || !(SelectedAgent != null && SelectedAgent.ID != 0))
                                result = "Необходимо выбрать агента";
                            break;
                    }
                }
                return result;
            }
        }
        #endregion
    }
}
