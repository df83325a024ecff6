/*
 * Turns one uploaded spreadsheet template into many requests and bills that all go to a single
 * receiver. The constructor fills the lookup lists. After that, assigning Client reloads services
 * and project names, and assigning ToRegion reloads cities, so those two setters keep the
 * dependent lists in step. DoUploadTemplate fills the shared form fields from fixed cells and
 * builds one grid row per consignment row. CreateRequestsExecute first forces validation, then
 * adds a request and a bill for each grid row, pricing each bill from the shared form and the
 * row's cargo data. The download, upload and delete commands only raise events; DoDeleteRow does
 * the removal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Spectre.MicroMVVM;

using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Model;
using DaltaNia.Manager;
using DaltaNia.ExcelReaderManager;

namespace GalreTor.UserControls.RequestControls.ViewModels
{
    /// <summary>
    /// Exposes the form fields as notifying properties for binding and implements IDataErrorInfo
    /// through the string indexer. The indexer reports nothing until UseImmediateValidation is set.
    /// </summary>
    public class MassRequestToSingleReceiverViewModel : ObservableObject, System.ComponentModel.IDataErrorInfo
    {

        #region Вьюшечьи поля

        /// <summary>
        /// Set to true by DoUploadTemplate and back to false by Clear; this class does not read it
        /// otherwise.
        /// </summary>
        protected bool _isTemplateUpload;

        /// <summary>
        /// Assign through Client rather than this field, because the setter also reloads Services
        /// and ProjectNames.
        /// </summary>
        public Contragent _client;
        /// <summary>
        /// Receiver name written into every bill that CreateRequestsExecute creates.
        /// </summary>
        public string _reciverName;
        public Service _service;
        public PayType _payType;
        /// <summary>
        /// Filled from cell B10 and passed to each bill.
        /// </summary>
        public bool _isCache;
        /// <summary>
        /// ToCity and ToRegion choose the destination scope of every bill: the city wins when set,
        /// otherwise the region is used.
        /// </summary>
        public City _toCity;
        public Region _toRegion;
        /// <summary>
        /// Address, LFP, Phone and EMail are shared by all bills of one run, while each request
        /// takes its contact data from its own grid row.
        /// </summary>
        public string _address;
        public string _lfp;
        public string _phone;
        public string _email;
        public ObservableCollection<Service> _services;
        public ObservableCollection<PayType> _payTypes;
        public ObservableCollection<Region> _regionsTo;
        /// <summary>
        /// Null whenever no destination region is selected, as set by LoadCitiesTo.
        /// </summary>
        public ObservableCollection<City> _citiesTo;
        public ObservableCollection<Contragent> _clients;

        /// <summary>
        /// One entry per consignment row of the last uploaded template. It stays null until an
        /// upload, and a null grid fails IsError.
        /// </summary>
        public ObservableCollection<MassRequestToSingleRecieverData> _gridData;

        /// <summary>
        /// Drives CanDeleteRowExecute and tells DoDeleteRow which row to remove.
        /// </summary>
        public MassRequestToSingleRecieverData _selectedRow;

        /// <summary>
        /// Project names of the current client, rebuilt on every Client assignment; after the first
        /// assignment it is an empty collection rather than null when the client has none.
        /// </summary>
        protected ObservableCollection<string> _projectNames;
        /// <summary>
        /// Matched from cell B8 and stored on every bill.
        /// </summary>
        protected string _projectName;

        #endregion

        /// <summary>
        /// A plain field, so changing it raises no notification. ForceValidate sets it and then
        /// raises the property changes itself, so that bound views query the indexer again.
        /// </summary>
        public bool UseImmediateValidation = false;

        #region Конструкторы

        /// <summary>
        /// Order matters: LoadCitiesTo runs while ToRegion is still null, so CitiesTo starts as
        /// null, and LoadServices runs with no client, so it passes a null contragent ID.
        /// </summary>
        public MassRequestToSingleReceiverViewModel()
        {

            LoadServices();
            LoadPayTypes();
            LoadRegionsTo();
            LoadCitiesTo();
            LoadClients();

        }

        #endregion

        #region Оболочки (нужны для привязки к данным в вьюшечьем ксамле)

        /// <summary>
        /// Setting this changes what CanDeleteRowExecute returns.
        /// </summary>
        public MassRequestToSingleRecieverData SelectedRow
        {
            get
            {

                return _selectedRow;

            }

            set
            {

                _selectedRow = value;

                RaisePropertyChanged("SelectedRow");

            }
        }

        /// <summary>
        /// Replacing the whole collection raises GridData. Removing a single row, as DoDeleteRow
        /// does, relies on the collection's own change notifications instead.
        /// </summary>
        public ObservableCollection<MassRequestToSingleRecieverData> GridData
        {

            get
            {

                return _gridData;

            }

            set
            {

                _gridData = value;
                RaisePropertyChanged("GridData");

            }

        }

        public ObservableCollection<Region> RegionsTo
        {

            get
            {

                return _regionsTo;

            }

            set
            {

                _regionsTo = value;
                RaisePropertyChanged("RegionsTo");

            }

        }

        /// <summary>
        /// May be null when no region is selected; binding code must allow a null list.
        /// </summary>
        public ObservableCollection<City> CitiesTo
        {

            get
            {

                return _citiesTo;

            }

            set
            {

                _citiesTo = value;
                RaisePropertyChanged("CitiesTo");

            }

        }

        public ObservableCollection<PayType> PayTypes
        {

            get
            {

                return _payTypes;

            }

            set
            {

                _payTypes = value;
                RaisePropertyChanged("PayTypes");

            }

        }


        public ObservableCollection<Service> Services
        {

            get
            {

                return _services;

            }

            set
            {

                _services = value;
                RaisePropertyChanged("Services");

            }

        }

        public string EMail
        {
            get
            {

                return _email;

            }

            set
            {

                _email = value;
                RaisePropertyChanged("EMail");

            }
        }

        public string Phone
        {
            get
            {

                return _phone;

            }

            set
            {

                _phone = value;
                RaisePropertyChanged("Phone");

            }
        }

        public string LFP
        {
            get
            {

                return _lfp;

            }

            set
            {

                _lfp = value;
                RaisePropertyChanged("LFP");

            }
        }

        public string Address
        {
            get
            {

                return _address;

            }

            set
            {

                _address = value;
                RaisePropertyChanged("Address");

            }
        }

        /// <summary>
        /// Holds the destination region that, without a city, becomes the bill's destination scope.
        /// </summary>
        public Region ToRegion
        {

            get
            {

                return _toRegion;

            }

            set
            {

                _toRegion = value;
                RaisePropertyChanged("ToRegion");

                // Runs after the notification, so the view sees the new region first and then the
                // rebuilt city list. A null region sets CitiesTo to null.
                LoadCitiesTo();

            }

        }

        public City ToCity
        {

            get
            {

                return _toCity;

            }

            set
            {

                _toCity = value;
                RaisePropertyChanged("ToCity");

            }

        }

        public bool IsCache
        {

            get
            {

                return _isCache;

            }

            set
            {

                _isCache = value;
                RaisePropertyChanged("IsCache");

            }

        }

        public PayType PayType
        {

            get
            {

                return _payType;

            }

            set
            {

                _payType = value;
                RaisePropertyChanged("PayType");

            }
        }

        public Service Service
        {

            get
            {

                return _service;

            }

            set
            {

                _service = value;
                RaisePropertyChanged("Service");

            }
        }

        public String ReciverName
        {
            get
            {

                return _reciverName;

            }

            set
            {

                _reciverName = value;
                RaisePropertyChanged("ReciverName");

            }
        }

        public Contragent Client
        {

            get
            {

                return _client;

            }

            set
            {

                // Stored before LoadServices runs, because LoadServices reads the Client property
                // to pick whose services to load.
                _client = value;
                RaisePropertyChanged("Client");

                //перезагружаем доступные услуги
                LoadServices();

                // For a null client the list stays empty, so ProjectNames becomes an empty
                // collection. A later B8 lookup then finds nothing and sets ProjectName to null.
                List<string> projectNamesList = new List<string>();

                if (value != null)
                {

                    foreach (var item in ContragentModel.ContragentProjectGetByContragentID(value.ID))
                    {

                        projectNamesList.Add(item.Name);

                    }

                }

                // The collection is replaced rather than cleared, so bindings receive a single
                // ProjectNames change.
                ProjectNames = new ObservableCollection<string>(projectNamesList);

            }
        }

        public ObservableCollection<Contragent> Clients
        {

            get
            {

                return _clients;

            }

            set
            {

                _clients = value;
                RaisePropertyChanged("Clients");

            }

        }

        public ObservableCollection<string> ProjectNames
        {

            get
            {

                return _projectNames;

            }

            set
            {

                _projectNames = value;
                RaisePropertyChanged("ProjectNames");

            }


        }

        public string ProjectName
        {

            get
            {

                return _projectName;

            }

            set
            {

                _projectName = value;
                RaisePropertyChanged("ProjectName");

            }


        }

        public bool IsTemplateUpload
        {

            get
            {

                return _isTemplateUpload;

            }

            set
            {

                _isTemplateUpload = value;
                RaisePropertyChanged("IsTemplateUpload");

            }

        }

        #endregion

        #region Events

        /// <summary>
        /// Each event is raised only when it has subscribers. OnDownloadTemplate carries a new args
        /// object with nothing set on it here.
        /// </summary>
        public event EventHandler<MassRequestToSingleReceiverDownloadTemplateEventArgs> OnDownloadTemplate;
        public event EventHandler OnUploadTemplate;
        public event EventHandler OnDeleteRow;

        /// <summary>
        /// Raised by CreateRequestsExecute: OnValidationError when IsError is true, OnSuccess after
        /// the loop over GridData has finished.
        /// </summary>
        public event EventHandler OnValidationError;
        public event EventHandler OnSuccess;

        #endregion

        #region Методы вьюшечьи только

        /// <summary>
        /// UseImmediateValidation is turned off first, so the change notifications fired below make
        /// the indexer return no errors and the emptied fields are not flagged. Setting Client to
        /// null reloads Services for no client and empties ProjectNames; setting ToRegion to null
        /// sets CitiesTo to null.
        /// </summary>
        public void Clear()
        {

            UseImmediateValidation = false;
            IsTemplateUpload = false;

            Client = null;
            ReciverName = String.Empty;
            Service = null;
            PayType = null;
            IsCache = false;
            ToCity = null;
            ToRegion = null;
            Address = String.Empty;
            LFP = String.Empty;
            Phone = String.Empty;
            EMail = String.Empty;

            // With GridData null, IsError reports an error until another template is uploaded.
            GridData = null;

        }

        /// <summary>
        /// Loads only contragents of the client type and sorts them by name with the default string
        /// comparer. B4 matching in DoUploadTemplate depends on this order when names repeat.
        /// </summary>
        protected void LoadClients()
        {

            var contragents = ContragentModel.GetByContragentType(ContragentType.Client).OrderBy<Contragent, string>(p => p.Name);
            Clients = new ObservableCollection<Contragent>(contragents);

        }

        protected void LoadPayTypes()
        {

            PayTypes = new ObservableCollection<PayType>(PayTypeManager.GetAll(false));

        }

        /// <summary>
        /// A null client passes a null ID, so the list holds whatever ServiceModel returns for no
        /// contragent.
        /// </summary>
        protected void LoadServices()
        {

            var id = Client == null ? (int?)null : Client.ID;

            Services = new ObservableCollection<Service>(ServiceModel.GetAllByContragentID(id, false));

        }

        /// <summary>
        /// The destination regions are those of the country whose ID is stored under the
        /// DefaultCountryID constant. DoUploadTemplate reads the same constant again.
        /// </summary>
        protected void LoadRegionsTo()
        {

            Int32 countryId = Convert.ToInt32(ConstantsModel.GetByArticul(ConstantsArticul.DefaultCountryID).Value);

            RegionsTo = new ObservableCollection<Region>(RegionManager.GetByCountryId(countryId, false));

        }

        /// <summary>
        /// Always replaces CitiesTo, either with the selected region's cities or with null.
        /// </summary>
        protected void LoadCitiesTo()
        {

            if (ToRegion != null)
            {

                CitiesTo = new ObservableCollection<City>(CityManager.GetByRegionId(ToRegion.ID, false));

            }
            else
            {

                CitiesTo = null;

            }

        }

        #endregion

        #region

        /// <summary>
        /// Reads one uploaded template. It fills the shared form fields from fixed cells and builds
        /// a grid row for each consignment. Each form field is overwritten, either with the matched
        /// value or with an empty or null value.
        /// </summary>
        public void DoUploadTemplate(Byte[] templateData)
        {

            // Set before reading, so the flag is already true even if reading the template throws.
            IsTemplateUpload = true;

            ExcelReaderManager exRead = new ExcelReaderManager(templateData);

            // Consignment rows cover columns A to T. That gives 20 values per row, read below as
            // indices 0 to 19.
            exRead.AddIntervalCells(16, null, "A", "T");

            // The single cells registered here are exactly those the switch below handles: B4 for
            // the client, B7 to B11 for receiver name, project, service, cash flag and pay type.
            exRead.AddSingleCell(4, "B");

            exRead.AddSingleCell(7, "B");
            exRead.AddSingleCell(8, "B");
            exRead.AddSingleCell(9, "B");
            exRead.AddSingleCell(10, "B");
            exRead.AddSingleCell(11, "B");


            // Column D holds the destination: region, city, address, LFP, phone and email in rows
            // 7 to 12.
            exRead.AddSingleCell(7, "D");
            exRead.AddSingleCell(8, "D");
            exRead.AddSingleCell(9, "D");
            exRead.AddSingleCell(10, "D");
            exRead.AddSingleCell(11, "D");
            exRead.AddSingleCell(12, "D");

            // The file is read in one pass; the results are then taken from CellsSingle and
            // CellsInterval.
            exRead.ReadDocument();


            // The Client and ToRegion setters reload dependent lists. The B8 and B9 lookups
            // therefore match against the lists of whichever client is set when those cells come
            // up, and the D8 lookup against the cities of the region set at that moment.
            foreach (ExcelReaderCell item in exRead.CellsSingle)
            {

                switch (item.ColumnRow)
                {

                    case "B4":

                        // A value containing a closing bracket counts as empty here (see
                        // IsEmptyProperty), so such a cell clears the client.
                        if (!IsEmptyProperty(item.Value))
                        {

                            try
                            {

                                string upperValue = item.Value.ToUpper();

                                // Both sides are upper-cased, so the match ignores letter case.
                                // With no match, indexing [0] on the empty list throws and the
                                // catch sets Client to null. With several matches the first one in
                                // Clients order is taken.
                                Client = Clients.Where(p => p.Name.ToUpper() == upperValue).ToList()[0];

                            }
                            catch
                            {

                                Client = null;

                            }

                        }
                        else
                        {

                            Client = null;

                        }

                        break;

                    case "B7":

                        // A non-empty value is stored exactly as read, without trimming.
                        if (!IsEmptyProperty(item.Value))
                        {

                            ReciverName = item.Value;

                        }
                        else
                        {

                            ReciverName = String.Empty;

                        }

                        break;

                    case "B8":

                        if (!IsEmptyProperty(item.Value))
                        {

                            try
                            {

                                string upperVal = item.Value.ToUpper();

                                // Single throws on no match or on more than one match. In both
                                // cases the catch clears ProjectName.
                                var neededName = ProjectNames.Single<string>(p => p.ToUpper() == upperVal);

                                ProjectName = neededName;

                            }
                            catch
                            {

                                ProjectName = null;

                            }

                        }
                        else
                        {

                            ProjectName = null;

                        }

                        break;

                    case "B9":

                        if (!IsEmptyProperty(item.Value))
                        {

                            try
                            {

                                string upperVal = item.Value.ToUpper();

                                // Services holds only the services of the client set from B4.
                                // Single throws on zero or several matches, and the catch leaves
                                // Service null.
                                var neededService = Services.Single(p => p.Name.ToUpper() == upperVal);

                                Service = neededService;

                            }
                            catch
                            {

                                Service = null;

                            }

                        }
                        else
                        {

                            Service = null;

                        }

                        break;

                    case "B10":

                        if (!IsEmptyProperty(item.Value))
                        {

                            try
                            {

                                // Convert.ToBoolean accepts only "true" or "false" in any letter
                                // case. Other text, such as "1" or "да", throws, and the catch
                                // sets IsCache to false.
                                IsCache = Convert.ToBoolean(item.Value);

                            }
                            catch
                            {

                                IsCache = false;

                            }

                        }
                        else
                        {

                            IsCache = false;

                        }

                        break;

                    case "B11":

                        if (!IsEmptyProperty(item.Value))
                        {

                            try
                            {

                                string upperVal = item.Value.ToUpper();

                                // Matched by name, ignoring case, among the pay types from
                                // LoadPayTypes; zero or several matches leave PayType null.
                                var neededPayType = PayTypes.Single(p => p.Name.ToUpper() == upperVal);

                                PayType = neededPayType;

                            }
                            catch
                            {

                                PayType = null;

                            }

                        }
                        else
                        {

                            PayType = null;

                        }

                        break;

                    case "D7":

                        if (!IsEmptyProperty(item.Value))
                        {

                            try
                            {

                                string upperVal = item.Value.ToUpper();
                                // Assigning ToRegion rebuilds CitiesTo through LoadCitiesTo, which
                                // the D8 lookup then searches.
                                ToRegion = RegionsTo.Single(p => p.Name.ToUpper() == upperVal);

                            }
                            catch
                            {

                                ToRegion = null;

                            }

                        }
                        else
                        {

                            ToRegion = null;

                        }

                        break;

                    case "D8":

                        if (!IsEmptyProperty(item.Value))
                        {

                            try
                            {

                                string upperVal = item.Value.ToUpper();
                                // If ToRegion is null at this point, CitiesTo is null, Single
                                // throws, and the catch sets ToCity to null.
                                ToCity = CitiesTo.Single(p => p.Name.ToUpper() == upperVal);

                            }
                            catch
                            {

                                ToCity = null;

                            }

                        }
                        else
                        {

                            ToCity = null;

                        }

                        break;

                    case "D9":

                        if (!IsEmptyProperty(item.Value))
                        {

                            Address = item.Value;

                        }
                        else
                        {

                            Address = String.Empty;

                        }

                        break;

                    case "D10":

                        if (!IsEmptyProperty(item.Value))
                        {

                            LFP = item.Value;

                        }
                        else
                        {

                            LFP = String.Empty;

                        }

                        break;

                    case "D11":

                        if (!IsEmptyProperty(item.Value))
                        {

                            Phone = item.Value;

                        }
                        else
                        {

                            Phone = String.Empty;

                        }

                        break;

                    case "D12":

                        if (!IsEmptyProperty(item.Value))
                        {

                            EMail = item.Value;

                        }
                        else
                        {

                            EMail = String.Empty;

                        }

                        break;

                    default:

                        break;

                }

            }

            // Region, city and cargo type lists are loaded once for the whole country and handed
            // to every row, not looked up per row.
            int countryId = Convert.ToInt32(ConstantsModel.GetByArticul(ConstantsArticul.DefaultCountryID).Value);

            var namedCities = new List<MassRequestToSingleRecieverData>();

            var regiosNamed = RegionManager.GetByCountryId(countryId, false);
            var citiesNamed = CityManager.GetByCountryId(countryId, false);
            var cargoTypes = CargoTypeManager.GetAll(false);

            // CellsInterval[0] is the A-to-T range, the only interval registered above. Each entry
            // is one row given as a list of strings, read by index.
            foreach (List<string> rowValues in exRead.CellsInterval[0].Values)
            {

                // Ф.И.О. получателя/Компания
                string billCompanyName = rowValues[0].Trim();
                // Телефон получателя
                string billCompanyPhone = rowValues[1].Trim();
                // Полное название региона
                string billCompanyRegionName = rowValues[2].Trim();
                // Фильтр для региона
                string billCompanyRegionFilter = rowValues[3].Trim();
                // Полное название города
                string billCompanyCityName = rowValues[4].Trim();
                // Фильтр для города
                string billCompanyCityFilter = rowValues[5].Trim();
                //Адрес получателя
                string billAddress = rowValues[6].Trim();
                //Кв. / Офис
                string billOfficeOrKvartira = rowValues[7].Trim();

                // For example, "ул. Ленина 5" and "кв. 12" give "ул. Ленина 5 кв. 12". An empty
                // office cell leaves a trailing space, and the row receives both this combined
                // address and the bare one.
                string billCompanyAdress = billAddress + " " + billOfficeOrKvartira;

                //Имя груза
                string billCargoName = rowValues[8].Trim();
                //Отправитель
                string billSender = rowValues[9].Trim();
                //Номер накладной клиента
                string billClientBillNumber = rowValues[10].Trim();
                //Кол-во мест
                int billCargoCount = 0;

                if (!String.IsNullOrEmpty(rowValues[11].Trim()))
                {

                    try
                    {

                        // A value such as "3" gives 3. Text such as "три" or "2.5" throws, and the
                        // empty catch leaves the count at 0.
                        billCargoCount = Convert.ToInt32(rowValues[11].Trim());

                    }
                    catch { };

                }

                //Вес. ФАКТ.
                double billCargoFactWeight = 0;

                if (!String.IsNullOrEmpty(rowValues[12].Trim()))
                {

                    try
                    {

                        // Commas become dots and the parse is culture-independent: "2,5" becomes
                        // "2.5", which gives 2.5 on any machine.
                        billCargoFactWeight = Convert.ToDouble(rowValues[12].Trim().Replace(",", "."), CultureInfo.InvariantCulture);

                    }
                    catch { };

                }

                //Вес. ОБЪЕМ.
                double billCargoObemWeight = 0;

                if (!String.IsNullOrEmpty(rowValues[14].Trim()))
                {

                    try
                    {

                        // Parsed with the current culture's number format and no comma
                        // replacement; a failed parse leaves 0.
                        billCargoObemWeight = Convert.ToDouble(rowValues[14].Trim());

                    }
                    catch { };

                }

                //Объем
                double billCargoObemVal = 0;

                if (!String.IsNullOrEmpty(rowValues[15].Trim()))
                {

                    try
                    {

                        billCargoObemVal = Convert.ToDouble(rowValues[15].Trim());

                    }
                    catch { };

                }

                //Вес. ДЛЯ. ТАРИФА
                double billCargoTariffWeight = 0;

                // Column 13 is the tariff weight. It is read after columns 14 and 15; none of the
                // three is passed on to the row.
                if (!String.IsNullOrEmpty(rowValues[13].Trim()))
                {

                    try
                    {

                        billCargoTariffWeight = Convert.ToDouble(rowValues[13].Trim());

                    }
                    catch { };

                }

                // Cargo type name, passed to the row together with the country's cargo type list.
                string billCargoIntenseName = rowValues[16].Trim();

                //Ширина
                double billCargoWidth = 0;

                try
                {

                    billCargoWidth = Convert.ToDouble(rowValues[17].Trim().Replace(",", "."), CultureInfo.InvariantCulture);

                }
                catch { };

                //Высота
                double billCargoHeight = 0;

                try
                {

                    billCargoHeight = Convert.ToDouble(rowValues[18].Trim().Replace(",", "."), CultureInfo.InvariantCulture);

                }
                catch { };

                //Длина
                double billCargoLength = 0;

                try
                {

                    billCargoLength = Convert.ToDouble(rowValues[19].Trim().Replace(",", "."), CultureInfo.InvariantCulture);

                }
                catch { };

                // Each value goes to the parameter of the same meaning; the filters, the tariff and
                // volume weights and the volume have none. The file holds no loading date, so it
                // is left empty and the request gets none.
                namedCities.Add(new MassRequestToSingleRecieverData(
                    billCompanyName,
                    billSender,
                    billCompanyRegionName,
                    billCompanyCityName,
                    billAddress,
                    billCompanyAdress,
                    billCompanyPhone,
                    billCargoName,
                    billCargoIntenseName,
                    billCargoCount,
                    billCargoFactWeight,
                    billCargoWidth,
                    billCargoHeight,
                    billCargoLength,
                    billClientBillNumber
                    , regiosNamed
                    , citiesNamed
                    , cargoTypes
                    , String.Empty
                    )
                );

            }

            // The grid is replaced only once every row is built, so the view sees a single change.
            // An exception escaping the loop leaves the previous grid, while the form fields above
            // are already overwritten.
            GridData = new ObservableCollection<MassRequestToSingleRecieverData>(namedCities);

        }

        /// <summary>
        /// The pattern zero or more "[" followed by "]" matches any text that contains "]". So
        /// "[Клиент]" and "a]" count as empty, while "Москва" does not. A null value makes
        /// Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public bool IsEmptyProperty(string val)
        {

            if (System.Text.RegularExpressions.Regex.IsMatch(val, @"\[*\]"))
            {

                return true;

            }

            return false;

        }

        #endregion

        #region Команды

        #region Создать заявки

        /// <summary>
        /// Always true, so the button stays enabled; all checks happen inside
        /// CreateRequestsExecute.
        /// </summary>
        public Boolean CanCreateRequestsExecute()
        {

            return true;

        }

        public void CreateRequestsExecute()
        {

            //заставляем отобразиться все ошибки
            ForceValidate();

            // For each grid row, a request is added from the row's own name, address, phone,
            // sender and weight, together with the form's Client. A bill is then added under that
            // request's ID.
            if (!IsError)
            {

                //Создание всех заявок
                foreach (MassRequestToSingleRecieverData massReq in GridData)
                {
                    
                    //Создадим новую заявку в базе
                    Int32 requestID = DaltaNia.Model.RequestModel.Add(
                        clientID: Client.ID,
                        placeFromID: massReq.placeFromID.Value,
                        placeFromScope: massReq.placeFromScope.Value, 
                        userID: 0, //Пользователь не указан
                        companyID: Client.CompanyID, //Компания
                        contactAddress: massReq.RequestAddress, // Адрес получателя
                        contactName: massReq.RequestCompanyName, //Имя получателя
                        contactPhone: massReq.RequestPhone, //Номер телефона получателя
                        contactEMail: String.Empty, //Адрес email получателя
                        description: massReq.RequestDescription, //Описание заявки
                        loadingDateTime: massReq.RequestLoadingDateTime, //Время вывоза заявки
                        isHighPriority: false, //Обычный приоритет
                        senderName: massReq.RequestSenderName, 
                        agentId: null,
                        moscowStreetSSFID: null, 
                        moscowHouseSSFID: null, 
                        approximateWeight: massReq.BillWeigth
                    );

                    #region Автоматическое создание накладной из заявки

                    //Создаем накладную

                    Int32 billsToRegionScopeId = 0;
                    // Destination scope: the city wins, then the region, and Country with ID 0
                    // only when both are null. For example, with ToCity set the bill gets
                    // ToCity.ID and City even if ToRegion is also set.
                    RegionsBindingScope billsToRegionScope = RegionsBindingScope.Country;

                    if (ToCity != null)
                    {

                        billsToRegionScopeId = ToCity.ID;
                        billsToRegionScope = RegionsBindingScope.City;

                    }
                    else if (ToRegion != null)
                    {

                        billsToRegionScopeId = ToRegion.ID;
                        billsToRegionScope = RegionsBindingScope.Region;

                    }

                    // ComputeTarif writes into this log, and its text is stored on the bill.
                    StringBuilder log = new StringBuilder();

                    // These start at zero and are overwritten through the out arguments of
                    // ComputeTarif.
                    Double BillsTotalWeight = 0;

                    Int32 BillTariffWeightID = 0;
                    Int32 BillVolume = 0;


                    Double BillComputedTariffValue = 0.0;


                    // Despite its name, BillTariffWeight holds the volume weight from the row's
                    // width, height and length.
                    Double BillTariffWeight = DaltaNia.Model.BillModel.GetVolumeWeight(
                        massReq.BillWidth,
                        massReq.BillHeight,
                        massReq.BillLength
                    ); //Вычисление объемного веса

                    // volbillWeight is the tariff weight derived from the row's actual weight and
                    // that volume weight. It is the weight ComputeTarif receives.
                    Double volbillWeight = DaltaNia.Model.BillModel.GetTariffWeight(massReq.BillWeigth, BillTariffWeight);

                    List<ExServiceArticul> exServices = new List<ExServiceArticul>();
                    Dictionary<ExServiceArticul, Double> payments = new Dictionary<ExServiceArticul, double>();

                    // Fetched for every row, so each bill starts in the status GetStartBillStatus
                    // returns.
                    Status initStatus = DaltaNia.Model.BillModel.GetStartBillStatus(false);

                    //Вычисление стоимости доставки

                    BillComputedTariffValue = DaltaNia.Model.ServiceTarifModel.ComputeTarif(
                        Client.ID,
                        massReq.placeFromID.Value,
                        massReq.placeFromScope.Value,
                        billsToRegionScopeId,
                        billsToRegionScope,
                        Service.ID,
                        massReq.BillCargoType.ID,
                        volbillWeight,
                        out BillsTotalWeight,
                        out BillVolume,
                        out BillTariffWeightID,
                        0,
                        massReq.BillWidth,
                        massReq.BillHeight,
                        massReq.BillLength,
                        log,
                        exServices,
                        massReq.BillNumberOfSeats,
                        0,
                        PayType.ID, //Тип оплаты
                        out payments
                    );

                    // The pay type ID goes into the bill slot whose comment marks it as the pay
                    // type ID.
                    var serviceTypeId = PayType.ID;

                    // The bill's identifier is derived from the new request ID. Cargo figures come
                    // from the row, while recipient contact data, ReciverName, IsCache and
                    // ProjectName come from the shared form, so all bills of one run share them.
                    Int32 newBillID = DaltaNia.Model.BillModel.Add(
                        DaltaNia.Model.BillModel.ComputeNewBillIDPub(requestID), //Исходный идентификатор
                        requestID, //ID запроса
                        billsToRegionScopeId, //ID области куда
                        billsToRegionScope, //Тип области куда
                        0, //Компания отправитель
                        Address, //Адрес получателя
                        LFP, //Ф.И.О. получателя
                        Phone, //Телефонный адрес
                        EMail, //Электронный адрес
                        massReq.BillDescription, //Описание заявки
                        massReq.BillNumberOfSeats, //Количество мест перевозимого груза
                        massReq.BillWidth, //Ширина перевозимого груза
                        massReq.BillWeigth,  //Вес перевозимого груза
                        massReq.BillHeight, //Высота перевозимого груза
                        massReq.BillLength, //Длина перевозимого груза
                        BillsTotalWeight, //Дополнительный информационный параметр, хранит общий вес
                        BillComputedTariffValue, //Вычисленная стоимость
                        BillVolume, //ID объема
                        BillTariffWeightID, //ID тарифного веса
                        massReq.BillCargoType.ID, //Интенсивность груза
                        serviceTypeId, //ID типа оплаты
                        Service.ID, //ID услуги
                        initStatus.ID, //ID начального статуса
                        ReciverName, //Имя получателя
                        null, //Предварительная стоимость
                        IsCache, //Имеется расчетный счет
                        0, //Оплачено
                        log.ToString(), //Информация о вычислении стоимости
                        ProjectName, //Наименование договора
                        null, //ID документа WinUid с которого берется дата для связи с заявкой
                        null, //ID документа созданного WinUid из ЭТК
                        massReq.BillDescription //Описание здесь же оно и выводится в таблице
                    );

                    #endregion // Автоматическое создание накладной из заявки

                }

                //фаерим сообщение об успешном создании
                if (OnSuccess != null)
                {

                    // Raised even when GridData is empty and no request was created.
                    OnSuccess(this, new EventArgs());

                }

            }
            else
            {

                //фаерим сообщение об ошибке
                if (OnValidationError != null)
                {

                    // Validation errors are shown through the indexer after ForceValidate; this
                    // event only signals that nothing was created.
                    OnValidationError(this, new EventArgs());

                }

            }

        }

        public ICommand CreateRequests
        {

            get
            {

                // Each read of the property builds a new RelayCommand around the same two methods.
                return new RelayCommand(CreateRequestsExecute, CanCreateRequestsExecute);

            }

        }

        #endregion

        #region Скачать шаблон

        public Boolean CanDownloadTemplateExecute()
        {

            return true;

        }

        /// <summary>
        /// Only raises the event; producing the template file is left to the event's handlers.
        /// </summary>
        public void DownloadTemplateExecute()
        {

            //вызов события
            if (OnDownloadTemplate != null)
            {

                OnDownloadTemplate(this, new MassRequestToSingleReceiverDownloadTemplateEventArgs());

            }

        }

        public ICommand DownloadTemplate
        {

            get
            {

                return new RelayCommand(DownloadTemplateExecute, CanDownloadTemplateExecute);

            }

        }

        #endregion

        #region Загрузить шаблон

        public Boolean CanUploadTemplateExecute()
        {

            return true;

        }

        /// <summary>
        /// Only raises the event; DoUploadTemplate is the method that reads template bytes.
        /// </summary>
        public void UploadTemplateExecute()
        {

            //вызов события
            if (OnUploadTemplate != null)
            {

                OnUploadTemplate(this, new EventArgs());

            }

        }

        public ICommand UploadTemplate
        {

            get
            {

                return new RelayCommand(UploadTemplateExecute, CanUploadTemplateExecute);

            }

        }

        #endregion

        #region Удалить строку

        /// <summary>
        /// Deletion is offered only while a row is selected.
        /// </summary>
        public Boolean CanDeleteRowExecute()
        {

            return SelectedRow != null;

        }

        /// <summary>
        /// Only raises OnDeleteRow; the row is removed only when DoDeleteRow is called.
        /// </summary>
        public void DeleteRowExecute()
        {

            //вызов события
            if (OnDeleteRow != null)
            {

                OnDeleteRow(this, new EventArgs());

            }

        }

        /// <summary>
        /// Does nothing when no row is selected.
        /// </summary>
        public void DoDeleteRow()
        {

            if (SelectedRow != null)
            {

                // Single throws if GridData is null, or if the selected row is found there zero or
                // several times.
                MassRequestToSingleRecieverData neededRow = GridData.Single(p => p == SelectedRow);

                GridData.Remove(neededRow);

            }

        }

        public ICommand DeleteRow
        {

            get
            {

                return new RelayCommand(DeleteRowExecute, CanDeleteRowExecute);

            }

        }

        #endregion

        #endregion

        #region Поля формы

        //принудительно вытаскиваем ошибки для всех полей записей
        protected void ForceValidate()
        {

            // Turns validation on and raises a change for each validated property, so bound
            // controls ask the indexer again and show their errors. ToCity is raised as well,
            // although its rule never yields an error.
            UseImmediateValidation = true;

            RaisePropertyChanged("EMail");
            RaisePropertyChanged("Phone");
            RaisePropertyChanged("LFP");
            RaisePropertyChanged("Address");
            RaisePropertyChanged("ToCity");
            RaisePropertyChanged("ToRegion");
            RaisePropertyChanged("PayType");
            RaisePropertyChanged("Service");
            RaisePropertyChanged("ReciverName");
            RaisePropertyChanged("Client");

        }

        public string Error
        {
            // The object-level error text is always empty; only per-property errors come from the
            // indexer.
            get { return String.Empty; }
        }

        /// <summary>
        /// First checks the form through the indexer, then the grid. True when any form rule fails,
        /// when GridData is null, or when any row reports HaveError.
        /// </summary>
        public bool IsError
        {

            get
            {
                bool isErr = false;

                // Первая проверка (вьюшка)
                System.Reflection.PropertyInfo[] props = GetType().GetProperties(System.Reflection.BindingFlags.Public | BindingFlags.Instance);

                // Reflection returns every public instance property, including Item for the
                // indexer, Error and IsError itself. Only names with a case in the indexer can
                // produce an error; all others return empty.
                foreach (var item in props)
                {

                    if (!String.IsNullOrEmpty(this[item.Name]))
                    {

                        isErr = true;

                        break;

                    }

                }

                // Вторая проверка (загружаеммые данные)
                if (this.GridData == null)
                {

                    isErr = true;

                }

                // Rows are checked only when the earlier checks passed, which also keeps the loop
                // away from a null GridData. An empty grid passes.
                if (!isErr)
                {

                    foreach (MassRequestToSingleRecieverData recieverData in this.GridData)
                    {

                        // HaveError is the row's own verdict on its data.
                        if (recieverData.HaveError)
                        {

                            isErr = true;

                            break;

                        }

                    }

                }

                return isErr;

            }

        }

        /// <summary>
        /// Returns a message for LFP, Address, ToRegion, PayType, Service or Client when it is
        /// empty or null. Any other name yields an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;

                //если не заставляем немедленно проводить проверку, то просто возвращаем пустую строку
                if (!this.UseImmediateValidation)
                {

                    // Before the first create attempt, or after Clear, the form reports no errors
                    // at all.
                    return error;

                }


                switch (columnName)
                {

                    case "LFP":

                        if (String.IsNullOrEmpty(LFP))
                        {

                            error = "Укажите Ф.И.О. получателя";

                        }

                        break;

                    case "Address":

                        if (String.IsNullOrEmpty(Address))
                        {

                            error = "Укажите адрес";

                        }

                        break;

                    // ToCity has no rule, so a missing city is accepted and the bill scope falls
                    // back to the region.
                    case "ToCity":

                        break;

                    case "ToRegion":

                        if (ToRegion == null)
                        {

                            error = "Укажите регион";

                        }

                        break;

                    case "PayType":

                        if (PayType == null)
                        {

                            error = "Укажите способ оплаты";

                        }

                        break;

                    case "Service":

                        if (Service == null)
                        {

                            error = "Укажите услугу";

                        }

                        break;

                    case "Client":

                        if (Client == null)
                        {

                            error = "Укажите клиента";

                        }

                        break;

                }


                return error;
            }
        }

        #endregion

    }
}
