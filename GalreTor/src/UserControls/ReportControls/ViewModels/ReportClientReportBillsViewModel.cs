/*
 * Backs a report screen that builds a bills report for a chosen set of client contragents over a
 * date range. The user moves clients from AvaliableClients into AddedClients with the AddClient,
 * AddAllClients and RemoveAddedClient commands. Each of these assigns a new AddedClients
 * collection, and its setter rebuilds the available list so the two lists do not overlap.
 * CreateReport checks that at least one client is added and collects the matching bills on the
 * calling thread. It then hands a dictionary of report arguments to a BackgroundWorker, which
 * builds the document and leads to OnCreateReport when it finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DaltaNia.Model;
using DaltaNia.Data;
using Spectre.MicroMVVM;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    public class ReportClientReportBillsViewModel : ObservableObject, IDataErrorInfo
    {
        #region Fields
        protected User _currentUser;
        protected DateTime _dateFrom;
        protected DateTime _dateTo;
        protected bool _useCSV;
        protected List<Contragent> _avaliableClients;
        protected Contragent _selectedClient;
        protected ObservableCollection<Contragent> _addedClients;
        protected Contragent _selectedAddedClient;
        protected string _errorMessage;
        protected bool _showTimer;
        /// <summary>
        /// Stays false until the first report attempt, so the indexer reports no errors while the
        /// form is first being filled in; ForceValidate turns it on and Init turns it off again.
        /// </summary>
        protected bool _useImmediateValidation = false;

        /// <summary>
        /// Raised from the worker's completion handler only when document creation ended without an
        /// exception or cancellation; carries the current user and the produced document.
        /// </summary>
        public event EventHandler<ReportClientReportBillsViewModelEventArgs> OnCreateReport;
        #endregion

        #region Service Constructors
        public ReportClientReportBillsViewModel(User currentUser)
        {
            CurrentUser = currentUser;
            Init();
        }

        /// <summary>
        /// Resets the form: timer off, no message, validation deferred, and an empty client
        /// selection. DateFrom is set to the start of the same calendar day one month back and
        /// DateTo to 23:59:59 today. AddMonths clamps the day, so on the 31st after a 30-day month
        /// the start is the 30th.
        /// </summary>
        public void Init()
        {
            _useImmediateValidation = false;

            ShowTimer = false;

            ErrorMessage = String.Empty;

            DateTime startDate = DateTime.Now.AddMonths(-1);
            DateTime endDate = DateTime.Now;

            DateFrom = new DateTime(startDate.Year, startDate.Month, startDate.Day);
            DateTo = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

            AddedClients = new ObservableCollection<Contragent>(new List<Contragent>());

            UpdateAvaliableClients();
        }

        /// <summary>
        /// Reloads all clients sorted by name, puts a placeholder with ID 0 at the top, then drops
        /// every client whose ID is already in AddedClients. With clients 3, 5 and 7 loaded and 5
        /// and 7 added, the list becomes the placeholder and client 3. AddedClients must be
        /// non-null here, which Init ensures by assigning it first.
        /// </summary>
        public void UpdateAvaliableClients()
        {
            List<Contragent> contragents = ContragentModel.GetByContragentType(ContragentType.Client).OrderBy(p => p.Name).ToList();
            // Placeholder choice meaning no client is selected; its ID of 0 is what
            // CanAddClientExecute checks to keep it out of the added list.
            contragents.Insert(0, new Contragent(0, "Клиент не выбран", false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, null, null, string.Empty, string.Empty, 0, string.Empty, false, true, false, null, string.Empty, null, null, null, "Клиент не выбран", false, 0, 0, false));

            foreach (Contragent item in AddedClients)
            {
                Contragent avItem = contragents.Find(p => p.ID == item.ID);
                if (avItem != null)
                {
                    contragents.Remove(avItem);
                }
            }
            AvaliableClients = contragents;
            // The selection always returns to the placeholder after a rebuild, so the add command
            // is disabled until the user picks a real client.
            SelectedClient = AvaliableClients.First();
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
        public Contragent SelectedAddedClient
        {
            get
            {
                return _selectedAddedClient;
            }
            set
            {
                _selectedAddedClient = value;
                RaisePropertyChanged("SelectedAddedClient");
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

        public ObservableCollection<Contragent> AddedClients
        {
            get
            {
                return _addedClients;
            }
            set
            {
                // Replacing the collection, rather than editing it in place, keeps the available
                // list in step: the setter notifies the view and then rebuilds AvaliableClients.
                // Changes made directly to the collection's items skip that refresh.
                _addedClients = value;
                RaisePropertyChanged("AddedClients");
                UpdateAvaliableClients();
            }
        }

        public Contragent SelectedClient
        {
            get
            {
                return _selectedClient;
            }
            set
            {
                _selectedClient = value;
                RaisePropertyChanged("SelectedClient");
            }
        }

        public List<Contragent> AvaliableClients
        {
            get
            {
                return _avaliableClients;
            }
            set
            {
                _avaliableClients = value;
                RaisePropertyChanged("AvaliableClients");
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
        /// Turns on validation and stops with the first error message if no client is added.
        /// Otherwise it widens the dates to whole days, gathers bills for each added client in
        /// every bill-scope status, builds the argument dictionary and starts a BackgroundWorker.
        /// The bill queries run on the calling thread; only document creation runs in the
        /// background.
        /// </summary>
        private void CreateReportExecute()
        {
            // Must run before IsError, because the indexer returns no errors until immediate
            // validation is on.
            ForceValidate();
            string message = string.Empty;
            if (IsError(out message))
            {
                ErrorMessage = message;
                return;
            }

            // The range covers whole days inclusively: DateFrom at any time of day becomes its
            // midnight, and DateTo becomes 23:59:59 of its day.
            DateTime rFrom = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day, 0, 0, 0);
            DateTime rTo = new DateTime(DateTo.Year, DateTo.Month, DateTo.Day, 23, 59, 59);

            List<Status> statuses = StatusModel.GetByScope(StatusScope.Bill);
            string statusesString = string.Empty;

            // Joins status IDs with semicolons: IDs 2, 4 and 9 give "2;4;9;", and the trailing
            // separator is then cut to "2;4;9". With no statuses the string stays empty.
            foreach (Status item in statuses)
            {
                statusesString += item.ID + ";";
            }

            if (statusesString.Length > 0)
            {
                statusesString = statusesString.Substring(0, statusesString.Length - 1);
            }

            List<Bill> bills = new List<Bill>();
            // Queries once per client, passing that single ID as the contragent filter, and keeps
            // bills whose CreateDate falls in the range; results are concatenated in AddedClients
            // order.
            foreach (Contragent item in AddedClients)
            {
                List<Bill> sourceBills = BillModel.GetByContragentsAndStatuses(item.ID.ToString(), statusesString).Where(p => (p.CreateDate >= rFrom) && (p.CreateDate <= rTo)).ToList();
                bills.AddRange(BillModel.GetByContragentsAndStatuses(item.ID.ToString(), statusesString).Where(p => (p.CreateDate >= rFrom) && (p.CreateDate <= rTo)).ToList());
            }

            string period = "c " + rFrom.ToShortDateString() + " по " + rTo.ToShortDateString();
            string contragentsString = string.Empty;

            // Client names are joined with commas and the trailing comma is removed, so names A
            // and B give "A,B".
            foreach (Contragent item in AddedClients)
            {
                contragentsString += item.Name + ",";
            }

            if (contragentsString != string.Empty)
            {
                contragentsString = contragentsString.Substring(0, contragentsString.Length - 1);
            }

            // Passed unchanged as the worker argument to DocumentsModel.CreateDocument, which
            // receives these four keys.
            Dictionary<string, Object> args = new Dictionary<string, object>();
            args.Add("period", period);
            args.Add("contragentName", contragentsString);
            args.Add("bills", bills);
            args.Add("usecsv", UseCSV);

            // The timer and the progress message stay up while the worker runs; the error branch
            // of the completion handler turns the timer off.
            ShowTimer = true;

            ErrorMessage = "Отчет формируется в фоновом режиме.";
            
            // A new worker is created for each request, so repeated clicks start independent runs.
            BackgroundWorker bw = new BackgroundWorker();
            
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync(args);

        }
        private bool CanCreateReportExecute() { return true; }

        /// <summary>
        /// Each read returns a new RelayCommand over the same execute and can-execute methods.
        /// </summary>
        public ICommand CreateReport { get { return new RelayCommand(CreateReportExecute, CanCreateReportExecute); } }


        /// <summary>
        /// Runs on a worker thread and builds the document from the argument dictionary with the
        /// ClientReportBills template. An exception thrown here is not rethrown; it reaches the
        /// completion handler as e.Error.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {

            BackgroundWorker worker = sender as BackgroundWorker;
            Dictionary<string, Object> o = e.Argument as Dictionary<string, Object>;
            
            Documents result = DocumentsModel.CreateDocument(o, DocumentTemplatesScope.Report, DocumentTemplatesArticul.ClientReportBills);
            
            e.Result = result;
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context that was current when
        /// RunWorkerAsync was called. When the command ran on the UI thread, this handler therefore
        /// runs there too and can update bound properties.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // First, handle the case where an exception was thrown.
            if (e.Error != null)
            {
                ShowTimer = false;
                // Replaces the progress message with the exception text.
                ErrorMessage = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                // Next, handle the case where the user canceled 
                // the operation.
            }
            else
            {
                // Null when nobody has subscribed; this event is the only way the finished
                // document leaves the view model.
                if (OnCreateReport != null)
                {
                    OnCreateReport(this, new ReportClientReportBillsViewModelEventArgs(CurrentUser, e.Result as Documents));
                }
            }
        }
        
     

        #endregion

        #region AddClient

        /// <summary>
        /// Copies the added list, appends the selected client and assigns a new collection. The
        /// setter then removes that client from the available list and resets the selection to the
        /// placeholder.
        /// </summary>
        private void AddClientExecute()
        {
            List<Contragent> contragents = AddedClients.ToList();
            contragents.Add(SelectedClient);
            AddedClients = new ObservableCollection<Contragent>(contragents);
        }
        private bool CanAddClientExecute()
        {
            // Disabled when nothing is selected or the selection is the ID 0 placeholder.
            return ((SelectedClient != null) && (SelectedClient.ID!=0));
        }
        public ICommand AddClient { get { return new RelayCommand(AddClientExecute, CanAddClientExecute); } }

        #endregion

        #region AddAllClients

        /// <summary>
        /// Replaces the added list with every client sorted by name, discarding the earlier
        /// selection; after the setter's refresh only the placeholder remains available.
        /// </summary>
        private void AddAllClientsExecute()
        {
            AddedClients = new ObservableCollection<Contragent>(ContragentModel.GetByContragentType(ContragentType.Client).OrderBy(p => p.Name).ToList());
        }
        private bool CanAddAllClientsExecute() { return true; }
        public ICommand AddAllClients { get { return new RelayCommand(AddAllClientsExecute, CanAddAllClientsExecute); } }

        #endregion

        #region RemoveAddedClient

        /// <summary>
        /// Removes by matching ID rather than by reference, then reassigns so the removed client
        /// reappears in the available list in name order.
        /// </summary>
        private void RemoveAddedClientExecute()
        {
            List<Contragent> contragents = AddedClients.ToList();

            Contragent item = contragents.Find(p => p.ID == SelectedAddedClient.ID);
            contragents.Remove(item);
            AddedClients = new ObservableCollection<Contragent>(contragents);
        }
        private bool CanRemoveAddedClientExecute()
        {
            // Requires a selection in the added list, since the execute method reads
            // SelectedAddedClient.ID.
            return (SelectedAddedClient!=null);
        }
        public ICommand RemoveAddedClient { get { return new RelayCommand(RemoveAddedClientExecute, CanRemoveAddedClientExecute); } }

        #endregion

        #endregion

        #region Validation

        /// <summary>
        /// Switches validation on and raises a change for AddedClients, so a view bound through
        /// IDataErrorInfo asks the indexer again and shows the error.
        /// </summary>
        protected void ForceValidate()
        {
            _useImmediateValidation = true;
            RaisePropertyChanged("AddedClients");
        }

        /// <summary>
        /// The object-level error is always empty; errors are reported per property through the
        /// indexer and collected by IsError.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }
        /// <summary>
        /// Walks the public instance properties by reflection, asks the indexer for each name and
        /// returns the first non-empty message. Only AddedClients has a rule, so this reports an
        /// error exactly when validation is on and no client is added.
        /// </summary>
        public bool IsError(out string message)
        {
            message = string.Empty;
            
            bool result = false;
            System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            foreach (System.Reflection.PropertyInfo item in properties)
            {
                if (!string.IsNullOrEmpty(this[item.Name]))
                {
                    result = true;//если хоть одно свойство в состоянии error, значит у объекта также error
                    message = this[item.Name];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// The per-property IDataErrorInfo error is empty until immediate validation is on. After
        /// that, AddedClients reports "Клиенты не выбраны" (no clients selected) when the
        /// collection is null or empty, and every other name reports nothing.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;
                if (_useImmediateValidation)
                {
                    switch (columnName)
                    {
                        case "AddedClients":
                            if ((AddedClients == null) || (AddedClients.Count == 0))
                                error = "Клиенты не выбраны";
                            break;
                    }
                }
                return error;
            }
        }
        #endregion
    }
}
