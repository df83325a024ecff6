/*
 * Drives an active-bills report form. Country, region and city form a cascade: each selection
 * setter rebuilds the next list with a placeholder of ID 0 at its head and selects it, which in
 * turn resets the level below. Validation through IDataErrorInfo stays silent until a report is
 * requested. The CreateReport command validates, picks the most specific chosen place, gathers
 * bill status IDs and queries matching bills on the calling thread. It then builds the document on
 * a BackgroundWorker and raises OnCreateReport with the result. The constructor calls Init once;
 * calling it again resets the form.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Spectre.MicroMVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    /// <summary>
    /// Для передачи данных во ViewReportActiveBills.
    /// </summary>
    public class ReportActiveBillsViewModelEventArgs : EventArgs
    {
        /// <summary>
        /// Filled once by the constructor; subscribers read the user who ran the report and the
        /// generated document, which is null if the worker's result was not a Documents.
        /// </summary>
        public User CurrentUser;
        public Documents Document;

        public ReportActiveBillsViewModelEventArgs(User currentUser, Documents document)
        {
            this.CurrentUser = currentUser;
            this.Document = document;
        }
    }

    /// <summary>
    /// ViewModel для формирования отчета. Активные заявки.
    /// </summary>
    public class ReportActiveBillsViewModel : Spectre.MicroMVVM.ObservableObject, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Raised only after a background build finishes with no error and no cancellation.
        /// </summary>
        public event EventHandler<ReportActiveBillsViewModelEventArgs> OnCreateReport;
        protected User _currentUser;
        protected bool _useCSV;
        /// <summary>
        /// While false, the indexer reports no error for any property, so a fresh form shows no
        /// warnings; ForceValidate turns it on and Init turns it off again.
        /// </summary>
        public bool _useImmediateValidation = false;

        protected ObservableCollection<Country> _countries;
        protected Country _selectedCountry;
        protected ObservableCollection<Region> _regions;
        protected Region _selectedRegion;
        protected ObservableCollection<City> _cities;
        protected City _selectedCity;

        /// <summary>
        /// Serves as both status text and error text: it holds the background-build notice during a
        /// run and the exception or validation message on failure.
        /// </summary>
        protected string _errorMessage;
        /// <summary>
        /// Set true when a build starts; only an error or Init sets it back to false.
        /// </summary>
        protected bool _showTimer;

        public ReportActiveBillsViewModel(User currentUser)
        {
            CurrentUser = currentUser;
            Init();
        }

        public void Init()
        {
            // Clearing validation before reselecting the placeholder country keeps the reset from
            // flagging the empty choice as an error.
            _useImmediateValidation = false;
            ShowTimer = false;
            ErrorMessage = String.Empty;

            var countries = new List<Country>();
            // ID 0 marks "nothing chosen"; validation and the place lookup in CreateReportExecute
            // both treat ID 0 as empty.
            countries.Add(new Country(0, "Страна не выбрана", 0, null, null, false));
            foreach (Country item in CountryManager.GetAll(false))
            {
                countries.Add(item); 
            }

            Countries = new ObservableCollection<Country>(countries);
            // Going through the setter cascades: regions become just their placeholder, and
            // selecting it leaves cities as just theirs.
            SelectedCountry = Countries.First();
        }

        #region Forming

        /// <summary>
        /// Вызывается фоновым процессом, чтобы сформировать документ.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            var senderBackgroundWorker = sender as BackgroundWorker;

            // Expects the dictionary built in CreateReportExecute with the keys placeStr, bills
            // and usecsv; anything else fails the cast.
            Dictionary<string, object> args = (Dictionary<string, object>)e.Argument;

            // Runs off the UI thread; an exception thrown here does not escape but arrives as
            // e.Error in bw_RunWorkerCompleted.
            var document = DocumentsModel.CreateDocument(args, DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportActiveBills);
            e.Result = document;
        }

        /// <summary>
        /// Вызывается по завершению фонового процесса формирования документа.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error hides the timer and shows its message; OnCreateReport is not raised on
            // error or cancellation.
            if (e.Error != null)
            {
                // When the worker is started from the UI thread, as the command does, this handler
                // runs there, so bound properties can be set directly.
                ShowTimer = false;
                ErrorMessage = e.Error.Message;
            }
            else if (e.Cancelled)
            {
            }
            else
            {
                if (OnCreateReport != null)
                {
                    OnCreateReport(this, new ReportActiveBillsViewModelEventArgs(CurrentUser, e.Result as Documents));
                }
            }
        }

        /// <summary>
        /// Принудительная валидация полей.
        /// </summary>
        protected void ForceValidate() {
            // Raising the change for SelectedCountry makes bindings re-read the indexer for it, so
            // the country error appears at once.
            _useImmediateValidation = true;
            RaisePropertyChanged("SelectedCountry");
        }

        #endregion

        #region Валидация

        public string Error
        {
            // The whole-object error is always empty; per-property messages come only from the
            // indexer.
            get { return String.Empty; }
        }

        /// <summary>
        /// Есть ошибки?
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public bool IsError(out string message)
        {
            message = String.Empty;
            bool ok = false;
            // Идем по всем свойствам
            PropertyInfo[] pi = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // Every public instance property is checked, including ones with no validation rule,
            // and the first non-empty message wins. Example: after ForceValidate with the
            // placeholder country selected, this returns true with the country message.
            foreach (PropertyInfo info in pi)
            {
                // Получаем сообщение об ошибке для этого свойства
                if (!String.IsNullOrEmpty(this[info.Name]))
                {
                    ok = true;
                    message = this[info.Name];
                    break;
                }
            }
            return ok;
        }

        public string this[string columnName]
        {
            get
            {
                string result = String.Empty;
                // Until ForceValidate runs, every column name yields an empty string.
                if (_useImmediateValidation)
                {
                    switch (columnName)
                    {
                        case ("SelectedCountry"):
                            // A null country and the ID-0 placeholder are both treated as missing;
                            // region and city are optional and never produce an error.
                            if (SelectedCountry == null || SelectedCountry.ID == 0)
                            {
                                result = "Необходимо укажите страну. Для сужения области поиска можно указать регион и город.";
                            }
                            break;
                    }
                }
                return result;
            }
        }
        #endregion

        #region properties
        public ObservableCollection<Country> Countries {
            get
            {
                return _countries;
            }
            set
            {
                _countries = value;
                RaisePropertyChanged("Countries");
            }
        }

        public Country SelectedCountry
        {
            get
            {
                return _selectedCountry;
            }
            set
            {
                _selectedCountry = value;
                RaisePropertyChanged("SelectedCountry");

                var regions = new List<Region>();
                regions.Add(new Region(0, 0, "Регион не выбран", 0, null, null));
                // Regions are loaded only for a real country; otherwise the list holds just the
                // placeholder. Example: choosing country ID 5 gives the placeholder followed by
                // country 5's regions.
                if ((value != null) && (value.ID != 0))
                {
                    foreach (Region item in RegionManager.GetByCountryId(value.ID, false))
                    {
                        regions.Add(item);
                    }
                }

                Regions = new ObservableCollection<Region>(regions);
                // The placeholder guarantees at least one item, so First never throws; selecting
                // it cascades and resets the city list.
                SelectedRegion = Regions.First();
            }
        }
        public ObservableCollection<Region> Regions
        {
            get
            {
                return _regions;
            }
            set
            {
                _regions = value;
                RaisePropertyChanged("Regions");
            }
        }

        public Region SelectedRegion
        {
            get
            {
                return _selectedRegion;
            }
            set
            {
                _selectedRegion = value;
                RaisePropertyChanged("SelectedRegion");

                var cities = new List<City>();
                cities.Add(new City(0, 0, "Город не выбран", 0, false, null));
                // The same rule applies one level down: cities load only for a real region, after
                // a placeholder of ID 0.
                if ((value != null) && (value.ID != 0))
                {
                    foreach (City item in CityManager.GetByRegionId(value.ID, false))
                    {
                        cities.Add(item);
                    }
                }

                Cities = new ObservableCollection<City>(cities);
                // Selecting the placeholder city ends the cascade, since SelectedCity has no
                // dependent list.
                SelectedCity = Cities.First();
            }
        }
        public ObservableCollection<City> Cities
        {
            get
            {
                return _cities;
            }
            set
            {
                _cities = value;
                RaisePropertyChanged("Cities");
            }
        }
        public City SelectedCity
        {
            get
            {
                return _selectedCity;
            }
            set
            {
                _selectedCity = value;
                RaisePropertyChanged("SelectedCity");
            }
        }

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

        /// <summary>
        /// Forwarded to the document builder as the usecsv argument.
        /// </summary>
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

        /// <summary>
        /// Создание отчета как команда.
        /// </summary>
        private void CreateReportExecute()
        {
            // ForceValidate must come first, since IsError sees no errors while immediate
            // validation is off.
            ForceValidate();
            string validationErrorMessage = String.Empty;
            if (!IsError(out validationErrorMessage))
            {
                ShowTimer = true;
                ErrorMessage = "Отчет формируется в фоновом режиме.";
                string placeStr = String.Empty;
                int placeId = 0;
                // These defaults apply only when nothing is chosen, which validation already
                // rejects, so in practice at least the country branch below runs.
                RegionsBindingScope scope = RegionsBindingScope.Country;
                // The most specific real selection wins: city over region over country. Example:
                // country ID 1, region ID 7 and the city placeholder give placeId 7, scope Region
                // and a placeStr ending in " (регион)".
                if (SelectedCity != null && SelectedCity.ID != 0)
                {
                    placeStr = SelectedCity.ToString() + " (город)";
                    placeId = SelectedCity.ID;
                    scope = RegionsBindingScope.City;
                }
                else if (SelectedRegion != null && SelectedRegion.ID != 0)
                {
                    placeStr = SelectedRegion.ToString() + " (регион)";
                    placeId = SelectedRegion.ID;
                    scope = RegionsBindingScope.Region;
                }
                else if(SelectedCountry != null && SelectedCountry.ID != 0)
                {
                    placeStr = SelectedCountry.ToString() + " (страна)";
                    placeId = SelectedCountry.ID;
                    scope = RegionsBindingScope.Country;
                }

                List<int> statusIds = new List<int>();
                foreach (var status in StatusModel.GetByScope(StatusScope.Bill))
                {
                    // Every bill-scope status except those with these three articuls counts as
                    // active.
                    if(status.Articul != "fence" &&
                        status.Articul != "deliverycomplete" &&
                        status.Articul != "closewithtrace")
                    {
                        statusIds.Add(status.ID);
                    }
                }

                // The bill query runs on the calling thread before the worker starts; only
                // document creation is moved to the background.
                var bills = BillModel.GetByPlaceFromAndPlaceToAndStatusIDs(placeId, scope, statusIds);

                Dictionary<string, object> args = new Dictionary<string,object>();
                args["placeStr"] = placeStr;
                args["bills"] = bills;
                args["usecsv"] = UseCSV;

                // A fresh worker is made and subscribed for each request, so handlers do not pile
                // up across runs.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += bw_DoWork;
                bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                bw.RunWorkerAsync(args);
            }
            else 
            {
                ErrorMessage = validationErrorMessage;
            }
        }

        /// <summary>
        /// Можно ли создать отчет?
        /// </summary>
        /// <returns></returns>
        private bool CanCreateReportExecute()
        {
            // The command is always enabled; validation happens inside CreateReportExecute
            // instead.
            return true;
        }

        public System.Windows.Input.ICommand CreateReport
        {
            // Each read of the property builds a new RelayCommand around the same two methods.
            get { return new RelayCommand(CreateReportExecute, CanCreateReportExecute); }
        }
        #endregion
    }
}
