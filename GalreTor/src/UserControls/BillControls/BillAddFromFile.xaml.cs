/*
 * Adds a batch of bills to one request from a filled-in Excel template. The request comes either
 * from the ID search in DoSearchRequest or from Init in dialog mode. It is held in CurrentRequest,
 * which the template, upload and add handlers all read. The template handler collects default
 * values from the form and saves a generated .xlsx file. The upload handler reads a filled copy,
 * checks every row, resolves names to IDs, computes a tariff and fills BindColl and the grid. The
 * add handler then writes each error-free row as a bill with its extra services, and then either
 * resets the form or raises OnBillsAddToRequest.
 */
using DaltaNia.Data;
using DaltaNia.ExcelReaderManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DaltaNia.Manager;
using System.Windows.Controls;
using System.Windows;
using DaltaNia.Model;
using System.Windows.Input;
using System.IO;
using GalreTor.UserControls.Custom;

namespace GalreTor.UserControls.BillControls
{
    /// <summary>
    /// Логика взаимодействия для BillAddFromFile.xaml
    /// </summary>
    public partial class BillAddFromFile : UserControl
    {
        /// <summary>
        /// Callback used to refresh journals after bills are added. This control always passes
        /// "BillJournal"; the parameter defaults to null for callers that leave it out.
        /// </summary>
        public delegate void RefreshJournalsDelegate(string targetContentId = null);

        /// <summary>
        /// User whose ID is checked against the request's edit permission and recorded on every
        /// added bill and extra service. It is set by the constructor and set again by Init.
        /// </summary>
        public User CurrentUser;
        /// <summary>
        /// Обработчик события записи в журнал операций
        /// </summary>
        public EventHandler OnWriteToOperationsJournal;
        /// <summary>
        /// Текущая заявка
        /// </summary>
        protected Request CurrentRequest;
        /// <summary>
        /// Коллекция для привязки
        /// </summary>
        protected List<BillAddFromFileObjects> BindColl;
        /// <summary>
        /// Открыть на основанной диалогов
        /// </summary>
        protected bool IsDialogBased;
        /// <summary>
        /// Обработчик нажатия кнопки "Добавить накладные" (Диалоговый режим)
        /// </summary>
        protected EventHandler OnBillsAddToRequest;

        /// <summary>
        /// Set from the constructor argument and called without a null check after bills are added,
        /// so it must be assigned before the add handler runs.
        /// </summary>
        public RefreshJournalsDelegate RefreshJournals;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="uObj">Текущий пользователь</param>
        /// <param name="refreshJournalsFunction">Функция обновления журналов</param>
        public BillAddFromFile(User uObj, RefreshJournalsDelegate refreshJournalsFunction)
        {
            // InitializeComponent must run first, because it creates the combo boxes that are
            // filled below.
            InitializeComponent();
            //Услуги
            List<Service> srvs = ServiceModel.GetAllByContragentID(null, false);
            // The service list for the template form is loaded with a null contragent ID. The
            // upload handler instead resolves each service name one at a time with
            // ServiceModel.GetByName.
            comboBoxService.ItemsSource = srvs;
            //Виды груза
            comboBoxCargoType.ItemsSource = CargoTypeManager.GetAll(false);
            //Способы оплаты
            comboBoxPayType.ItemsSource = PayTypeManager.GetAll(false);
            // The control starts in standalone mode. Only Init switches it to dialog mode, which
            // changes what the add handler does after writing the bills.
            IsDialogBased = false;
            // While this list is empty, the add handler has no rows to write. It stays empty until
            // a file is uploaded.
            BindColl = new List<BillAddFromFileObjects>();
            //Текущий пользователь
            CurrentUser = uObj;

            RefreshJournals = refreshJournalsFunction;
        }

        /// <summary>
        /// Записать в журнал операций
        /// </summary>
        /// <param name="message">Сообщение</param>
        private void WriteToOperationsJournal(string message)
        {
            // The message gets a fixed prefix and is raised only when a handler is subscribed.
            // With no subscriber the call does nothing.
            if (OnWriteToOperationsJournal != null)
            {
                WriteToOperationsJournalEventArgs e = new WriteToOperationsJournalEventArgs("Загрузка накладных на склад: " + message);        //Параметры обработчика событий
                //Событие записи в журнал операций
                OnWriteToOperationsJournal(this, e);
            }
        }

        /// <summary>
        /// Событие на записать в журнал операций
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            // The cast requires e to be a WriteToOperationsJournalEventArgs. Any other EventArgs
            // type throws InvalidCastException here.
            WriteToOperationsJournalEventArgs args = (WriteToOperationsJournalEventArgs)e;
            WriteToOperationsJournal(args.Message);
        }


        private void textBoxRequestID_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the request number box runs the same search as the search button.
            if (e.Key == Key.Return)
            {
                DoSearchRequest();
            }
        }

        /// <summary>
        /// Действие - найти заявку
        /// </summary>
        protected void DoSearchRequest()
        {
            // Input made only of spaces counts as empty, so the prompt to enter a request number
            // is shown without touching the database.
            if (!string.IsNullOrEmpty(textBoxRequestID.Text.Trim()))
            {
                // The catch covers the whole block. Text such as "12a", or "99999999999" (too
                // large for Int32), is reported as not an integer, and so is any exception raised
                // by the lookup or the permission check.
                try
                {
                    int id = Convert.ToInt32(textBoxRequestID.Text.Trim());
                    Request req = RequestModel.GetById(id);
                    if (req != null)
                    {
                        // A request is accepted only if the current user may edit it. On success
                        // it becomes CurrentRequest, its short details are shown and the template
                        // panel is enabled.
                        if (RequestModel.CheckPossibleAction(req, RequestAvaliableActions.Edit, CurrentUser.UserID))
                        {
                            CurrentRequest = req;
                            stackPanelRequestDetails.Visibility = System.Windows.Visibility.Visible;
                            requestDetailsShortCtrl.Init(req);
                            stackPanelCreateTemplate.IsEnabled = true;
                        }
                        else
                        {
                            // A refused request leaves CurrentRequest and the panels exactly as
                            // they were before this search.
                            MessageBox.Show("К заявке со статусом " + req.StatusName + " нельзя добавить накладных");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Заявка с таким номером не найдена");
                    }
                }
                catch
                {
                    MessageBox.Show("Номер заявки должен быть целым числом");
                }
            }
            else
            {
                MessageBox.Show("Укажите номер заявки");
            }
        }

        private void buttonDoSearchRequest_Click(object sender, RoutedEventArgs e)
        {
            DoSearchRequest();
        }

        private void comboBoxService_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, such as SelectedIndex = -1 in ReturnToStartPosition, has no
            // added items. In that case the optional-service list keeps its previous contents.
            if (e.AddedItems.Count > 0)
            {
                Service s = e.AddedItems[0] as Service;  
                // The optional services offered are the ones bound to the chosen service. The
                // template handler later reads the checked entries from this list.
                checkComboBoxBillExServices.ItemsSource = ExServiceBindingModel.GetByServiceID(s.ID, true);
            }
        }

        private void buttonDoCreateTemplate_Click(object sender, RoutedEventArgs e)
        {
            //Мест в накладной
            int? numberOfSeats = null;
            // Optional numeric fields follow one pattern: empty or unparsable text leaves the
            // value null with no message. For example, "abc" seats simply means no default seat
            // count.
            if (!string.IsNullOrEmpty(textBoxNumberOfSeats.Text.Trim()))
            {
                try
                {
                    numberOfSeats = Convert.ToInt32(textBoxNumberOfSeats.Text.Trim());
                }
                catch
                { }
            }
            //Куда
            int? toID = null;
            // With no place selected, ToID stays null while ToScope is still passed as City.
            RegionsBindingScope toScope = RegionsBindingScope.City;
            if (placeSelectCtrl.SelectedObj != null)
            {
                Place p = placeSelectCtrl.SelectedObj;
                toID = p.ID;
                toScope = p.Scope;
            }
            //Услуга ID
            int? serviceIndex = null;
            string serviceName = string.Empty;
            if (comboBoxService.SelectedItem != null)
            {
                serviceIndex = (comboBoxService.SelectedItem as Service).ID;
                serviceName = (comboBoxService.SelectedItem as Service).Name;
            }
            //Опциональные услуги
            List<ExServiceArticul> exServices = new List<ExServiceArticul>();
            // Each checked binding adds its ExServiceArticul. Checking none gives an empty list,
            // not null.
            foreach (ExServiceBinding binding in checkComboBoxBillExServices.SelectedItems)
            {
                exServices.Add(binding.ExServiceArticul);
            }
            //Сумма COD
            int? codSumm = null;
            if (!string.IsNullOrEmpty(textBoxCODSumm.Text.Trim()))
            {
                try
                {
                    // Here the C.O.D. sum must be a whole number, so "1500,50" fails silently and
                    // leaves no default. The upload handler, by contrast, accepts decimals for
                    // this column.
                    codSumm = Convert.ToInt32(textBoxCODSumm.Text.Trim());
                }
                catch
                { }
            }
            //Вид груза ID
            int? cargoID = null;
            string cargoName = string.Empty;
            if (comboBoxCargoType.SelectedItem != null)
            {
                cargoID = (comboBoxCargoType.SelectedItem as CargoType).ID;
                cargoName = (comboBoxCargoType.SelectedItem as CargoType).Name;
            }
            //Вид оплаты ID
            int? payTypeID = null;
            string payTypeName = string.Empty;
            if (comboBoxPayType.SelectedItem != null)
            {
                payTypeID = (comboBoxPayType.SelectedItem as PayType).ID;
                payTypeName = (comboBoxPayType.SelectedItem as PayType).Name;
            }
            //Наличными
            bool? isCache = null;
            string isCacheName = string.Empty;
            // If no cash option is selected, the cast yields null, the resulting exception is
            // swallowed and isCache stays null. Otherwise the item's Tag is converted to bool, and
            // the item's element Name is used as the display text.
            try
            {
                isCache = Convert.ToBoolean((comboBoxIsCache.SelectedItem as ComboBoxItem).Tag);
                isCacheName = (comboBoxIsCache.SelectedItem as ComboBoxItem).Name;
            }
            catch
            { }
            //Количество накладных в шаблоне
            int? billCount = null;
            if (!string.IsNullOrEmpty(textBoxBillCount.Text.Trim()))
            {
                try
                {
                    billCount = Convert.ToInt32(textBoxBillCount.Text.Trim());
                }
                catch
                { }
            }
            // The bill count is the only required field. "0" or "-3" gives the greater-than-zero
            // message, while empty text or "abc" (already null from above) asks for the count.
            bool error = false;
            string errorStr = string.Empty;
            if (billCount != null)
            {
                if (billCount <= 0)
                {
                    error = true;
                    errorStr = "Количество накладных должно быть больше нуля";
                }
            }
            else
            {
                error = true;
                errorStr = "Укажите количество накладных";
            }

            // All collected values are passed by key, together with CurrentRequest, so a request
            // must already be chosen through the search or Init. The key BillNumber carries the
            // number of bills in the template, not the number of a bill.
            if (!error)
            {
                //CreateTemplate
                Documents doc = DocumentsModel.CreateDocument(new Dictionary<string, object>() {
                { "Request", CurrentRequest },
                { "BillNumber", billCount },
                { "ServiceID", serviceIndex },
                { "ServiceName", serviceName },
                { "ToID", toID },
                { "ToScope", toScope },
                { "ExServices", exServices },
                { "NumberOfSeats", numberOfSeats },
                { "CODSumm", codSumm },
                { "PayTypeID", payTypeID },
                { "PayTypeName", payTypeName },
                { "CargoTypeID", cargoID },
                { "CargoTypeName", cargoName },
                { "IsCache", isCache },
                { "IsCacheName", isCacheName },
            }, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillAddFromFile);

                //Сохраняем файл
                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.Filter = "Файлы Excel (*.xlsx)|*.xlsx";
                // The suggested file name ends with the request ID; for example, request 125 gives
                // a name ending in "№ 125".
                sfd.FileName = "Шаблон для загрузки накладных заявка № " + CurrentRequest.ID;
                // Cancelling the dialog discards the generated document without any message.
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string path = sfd.FileName;
                    //Запись файла
                    FileStream fs = new FileStream(path, FileMode.Create);
                    // The stream was opened with FileMode.Create, so an existing file of the same
                    // name is overwritten. The whole generated byte array is written in one call.
                    fs.Write(doc.FileData, 0, doc.FileData.Length);
                    fs.Close();
                }
            }
            else
            {
                MessageBox.Show(errorStr);
            }
        }

        /// <summary>
        /// Writes the rows prepared by the last upload as bills of CurrentRequest. It relies on
        /// BindColl and CurrentRequest as they were left by that upload and does not check the rows
        /// again.
        /// </summary>
        private void buttonDoAddBills_Click(object sender, RoutedEventArgs e)
        {
            //Результат, добавление заявки
            int id;
            Bill bill;
            double price;
            foreach (BillAddFromFileObjects item in BindColl)
            {
                // Rows marked with an error are skipped. The upload handler also enables the add
                // button only when no row has an error.
                if (!item.IsError)
                {
                    // A row without a number gets the request's next one, counting the bills added
                    // before it.
                    id = BillModel.Add(item.IDPub != string.Empty ? item.IDPub : BillModel.ComputeNewBillIDPub(CurrentRequest), CurrentRequest.ID, item.ToID, item.ToScope, CurrentUser.UserID, item.ContactAddress, item.ContactName,
                        item.ContactPhone, item.ContactEMail, item.Description, item.NumberOfSeats, item.Width, item.Weight, item.Height, item.Length, item.InitialPrice, item.DiscountPrice,
                        item.DeliveryTimeMin, item.DeliveryTimeMax, item.CargoTypeID, item.PayTypeID, item.ServiceID, item.StartStatusID, item.ContactCompany, item.DeclaredValue,
                        item.IsCache, item.CODSumm, item.TariffInfo.ToString(), null, null, null, item.SpecialInstructions);
                    //Доп. услуги
                    bill = BillModel.GetByID(id);
                    // Each extra service chosen for the row is stored with the price the tariff
                    // calculation gave for it. ExServicePrices must contain every articul listed
                    // in ExServices, or its indexer throws KeyNotFoundException.
                    foreach (var exServiceItem in item.ExServices)
                    {
                        price = item.ExServicePrices[exServiceItem];
                        BillExServiceModel.Add(bill, exServiceItem, CurrentUser.UserID, price);
                    }
                }
            }
            // The journal refresh runs once after all rows, even if every row was skipped.
            RefreshJournals("BillJournal");
            // In standalone mode the user gets a confirmation and the form is reset. In dialog
            // mode the form is left as it is, and the subscriber, if any, is notified instead.
            if (!IsDialogBased)
            {
                MessageBox.Show("Накладные добавлены к заявке");
                ReturnToStartPosition();
            }
            else
            {
                if (OnBillsAddToRequest != null)
                {
                    OnBillsAddToRequest(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Инициализация в диалоговом режиме
        /// </summary>
        /// <param name="rObj">Текущая заявка</param>
        /// <param name="currentUser">Текущий пользователь</param>
        public void Init(Request rObj, User currentUser)
        {
            // Dialog mode fixes the request. The search box and button are disabled so
            // CurrentRequest cannot be replaced, and after adding bills the control raises
            // OnBillsAddToRequest instead of resetting.
            IsDialogBased = true;
            CurrentRequest = rObj;
            CurrentUser = currentUser;
            requestDetailsShortCtrl.Init(CurrentRequest);
            textBoxRequestID.IsEnabled = false;
            buttonDoSearchRequest.IsEnabled = false;
        }

        /// <summary>
        /// Вернуть в начальное положение
        /// </summary>
        protected void ReturnToStartPosition()
        {
            // Returns the form to its state before any search. The template panel is disabled and
            // CurrentRequest is cleared, so a new search is needed before the next template or
            // upload. BindColl and the grid keep their rows, but the add button is disabled.
            stackPanelCreateTemplate.IsEnabled = false;
            stackPanelRequestDetails.Visibility = System.Windows.Visibility.Hidden;
            textBoxRequestID.Text = string.Empty;
            buttonDoAddBills.IsEnabled = false;
            CurrentRequest = null;
            textBoxBillCount.Text = string.Empty;
            // The place selector is initialised again with no place and all scopes, so the next
            // template starts with no destination.
            placeSelectCtrl.Init(null, PlaceSelectScope.All);
            comboBoxService.SelectedIndex = -1;
            textBoxBillCount.Text = string.Empty;
            textBoxCODSumm.Text = string.Empty;
            comboBoxCargoType.SelectedIndex = -1;
            comboBoxPayType.SelectedIndex = -1;
            // Index 0 selects the first cash option rather than none, so after a reset the
            // template handler finds an item selected.
            comboBoxIsCache.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads a filled template, validates each data row and builds one BindColl entry per row,
        /// with or without errors, so the grid can show each row's messages. It needs
        /// CurrentRequest for the client ID, the departure place and the tariff.
        /// </summary>
        private void buttonDoUploadTemplate_Click(object sender, RoutedEventArgs e)
        {
            // The previous upload's rows are dropped from BindColl as soon as the handler starts,
            // even if the file dialog is then cancelled.
            BindColl = new List<BillAddFromFileObjects>();
            System.Windows.Forms.OpenFileDialog sfd = new System.Windows.Forms.OpenFileDialog();
            sfd.Filter = "Файлы Excel (*.xlsx)|*.xlsx";
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filename = sfd.FileName;
                // The whole file is read into memory and handed to ExcelReaderManager as bytes.
                FileStream fi;
                try
                {
                    // FileShare.ReadWrite lets the file be read while another program still has it
                    // open. If the file cannot be opened, the error is shown and the upload ends
                    // with BindColl empty.
                    fi = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                catch (UnauthorizedAccessException ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                byte[] binImg = new byte[fi.Length];
                fi.Read(binImg, 0, (int)fi.Length);
                fi.Close();
                //Чтение файла                
                ExcelReaderManager erm = new ExcelReaderManager(binImg);
                //Считываем лист
                erm.AddIntervalCells(14, null, "A", "AC");
                // The interval is registered before ReadDocument runs. The loop below reads that
                // interval's rows through CellsInterval[0].
                erm.ReadDocument();
                //Начальный статус
                Status startStatus = BillModel.GetStartBillStatus(false);
                //Сервисы
                List<Service> srvs = ServiceModel.GetAllByContragentID(CurrentRequest.ClientID, false);
                // These name caches last for one upload only. A name that was found is reused for
                // later rows, while a name that was not found is looked up again on every row that
                // uses it.
                Dictionary<string, Service> serviceNameRelation = new Dictionary<string, Service>();
                //Страны
                Dictionary<string, Country> countryNameRelation = new Dictionary<string, Country>();
                //Виды грузов
                Dictionary<string, CargoType> cargoTypeNameRelation = new Dictionary<string, CargoType>();
                //Виды оплат
                Dictionary<string, PayType> payTypeNameRelation = new Dictionary<string, PayType>();
                //Регионы
                Dictionary<int, List<Region>> regionsNameRelation = new Dictionary<int, List<Region>>();
                //Города
                Dictionary<int, List<City>> citiesNameRelation = new Dictionary<int, List<City>>();
                //Объявленная стоимость по умолчанию
                Constants defaultDeclaredValueConstant = ConstantsModel.GetByArticul(ConstantsArticul.DefaultDeclaredValue);
                StringBuilder errorStr = new StringBuilder();
                bool haveError;
                string idPub;
                string serviceStr;
                int serviceID;
                string toCountryStr;
                int toCountryID;
                string toRegionStr;
                int toRegionID;
                string toCityStr;
                int toCityID;
                int toID;
                RegionsBindingScope toScope;
                string toName;
                string toContactFIO;
                string toAddress;
                string toPhone;
                string toEMail;
                string dcr;
                int numberOfSeats;
                string declaredValueStr;
                double declaredValue;
                string cargoType;
                int cargoTypeID;
                string widthStr;
                double? width;
                string weightStr;
                double? weight;
                string heightStr;
                double? height;
                string lengthStr;
                double? length;
                string payType;
                int payTypeID;
                string isCache;
                bool isCacheBool;
                string summStr;
                string isPallet;
                string isDocs;
                string isInsurance;
                string isSort;
                string isRepack;
                string isEmptyTravel;
                string isTakeWithOutPack;
                string codStr;
                string codSummStr;
                double codDummDouble;
                //Список дополнительных услуг
                List<ExServiceArticul> exServices;
                Bill bill;
                Service srv;
                Country cou;
                Region reg;
                List<Region> regs;
                City cit;
                List<City> cits;
                PayType payTypeItem;
                double tarif;
                int tarifIdForServices;
                int tarifIdForBill;
                Dictionary<ExServiceArticul, double> exPrices;
                StringBuilder cancelTariffReason;
                double exPricesSumm;
                BillAddFromFileObjects obj;
                // Each record holds columns A to AC read from row 14 onward, so indexes 0 to 28
                // match the template columns in that order.
                foreach (List<string> rec in erm.CellsInterval[0].Values)
                {
                    // Every per-row variable is reset here so that no value from the previous row
                    // carries over into this one.
                    haveError = false;
                    errorStr = new StringBuilder();
                    idPub = rec[0].Trim();
                    serviceStr = rec[1].Trim();
                    serviceID = 0;
                    toCountryStr = rec[2].Trim();
                    toCountryID = 0;
                    toRegionStr = rec[3].Trim();
                    toRegionID = 0;
                    toCityStr = rec[4].Trim();
                    toCityID = 0;
                    toID = 0;
                    // Country is only the starting scope. The final ID and scope are chosen after
                    // the city has been resolved.
                    toScope = RegionsBindingScope.Country;
                    toName = rec[5].Trim();
                    toContactFIO = rec[6].Trim();
                    toAddress = rec[7].Trim();
                    toPhone = rec[8].Trim();
                    toEMail = rec[9].Trim();
                    // Column 10, read into dcr, holds the number of seats; it is parsed at step 12
                    // below.
                    dcr = rec[10].Trim();
                    numberOfSeats = 0;
                    declaredValueStr = rec[11].Trim();
                    // The declared value starts as the default declared value constant, so a row
                    // with an empty declared value column is priced with that constant instead of
                    // zero.
                    declaredValue = Convert.ToDouble(defaultDeclaredValueConstant.Value);
                    cargoType = rec[12].Trim();
                    cargoTypeID = 0;
                    CargoType cargoTypeItem = null;
                    weightStr = rec[13].Trim();
                    weight = null;
                    widthStr = rec[14].Trim();
                    width = null;
                    heightStr = rec[15].Trim();
                    height = null;
                    lengthStr = rec[16].Trim();
                    length = null;
                    payType = rec[17].Trim();
                    payTypeID = 0;
                    isCache = rec[18].Trim();
                    isCacheBool = false;
                    summStr = rec[19].Trim();
                    isPallet = rec[20].Trim();
                    isSort = rec[21].Trim();
                    isRepack = rec[22].Trim();
                    isDocs = rec[23].Trim();
                    isEmptyTravel = rec[24].Trim();
                    // Indexes 25 and 26 hold the C.O.D. flag and sum, which are read further down.
                    // That is why insurance and take-out-of-pack come after them, at 27 and 28.
                    isInsurance = rec[27].Trim();
                    isTakeWithOutPack = rec[28].Trim();
                    exServices = new List<ExServiceArticul>();
                    // A yes/no column counts as yes only when its upper-cased text is "ДА". So
                    // "да" and "Да" select the service, while "Нет", empty text or anything else
                    // leaves it out.
                    if (isPallet.ToUpper() == "ДА")
                    {
                        exServices.Add(ExServiceArticul.Pallet);
                    }
                    if (isDocs.ToUpper() == "ДА")
                    {
                        exServices.Add(ExServiceArticul.ReturnDocuments);
                    }
                    if (isInsurance.ToUpper() == "ДА")
                    {
                        exServices.Add(ExServiceArticul.Insurance);
                    }
                    if (isSort.ToUpper() == "ДА")
                    {
                        exServices.Add(ExServiceArticul.Sort);
                    }
                    if (isRepack.ToUpper() == "ДА")
                    {
                        exServices.Add(ExServiceArticul.Pack);
                    }
                    if (isTakeWithOutPack.ToUpper() == "ДА")
                    {
                        exServices.Add(ExServiceArticul.TakeOutOfPack);
                    }
                    if (isEmptyTravel.ToUpper() == "ДА")
                    {
                        exServices.Add(ExServiceArticul.EmptyTravel);
                    }
                    codStr = rec[25].Trim();
                    // Commas are replaced with dots and the text is parsed with the invariant
                    // culture. As a result, "1500,50" and "1500.50" both give 1500.5 whatever the
                    // system culture is.
                    codSummStr = rec[26].Trim().Replace(",", ".");    //Сумма C.O.D.
                    codDummDouble = 0;
                    // The sum is read only when the C.O.D. flag is yes; otherwise codDummDouble
                    // stays 0 and the sum column is ignored. The C.O.D. service is added only
                    // after the sum parses.
                    if (codStr.ToUpper() == "ДА")
                    {
                        try
                        {
                            codDummDouble = Convert.ToDouble(codSummStr, CultureInfo.InvariantCulture);
                            exServices.Add(ExServiceArticul.COD);
                        }
                        catch
                        {
                            haveError = true;
                            errorStr.AppendLine("Поле сумма C.O.D. должно быть числом если вы указываете услугу C.O.D");
                        }
                    }
                    //Проверка всего того что заполняется
                    //1. Номер накладной (если указано)
                    // An empty waybill number stays empty here and is generated when the bills are
                    // added; a given number must not already exist in the database. Duplicates
                    // within the same file are not checked against each other.
                    if (idPub != string.Empty)
                    {
                        bill = BillModel.GetByIDPub(idPub);
                        if (bill != null)
                        {
                            haveError = true;
                            errorStr.AppendLine("Накладная с таким номером уже существует");
                        }
                    }
                    //2. Услуга
                    if (serviceStr != string.Empty)
                    {
                        srv = null;
                        if (serviceNameRelation.ContainsKey(serviceStr))
                        {
                            srv = serviceNameRelation[serviceStr];
                        }
                        else
                        {
                            srv = ServiceModel.GetByName(serviceStr, false);
                            if (srv != null)
                            {
                                serviceNameRelation.Add(serviceStr, srv);
                            }
                        }
                        if (srv != null)
                        {
                            serviceID = srv.ID;
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Услуга с таким именем не найдена");
                        }
                    }
                    else
                    {
                        haveError = true;
                        errorStr.AppendLine("Необходимо указать название услуги");
                    }
                    //3. Страна
                    if (toCountryStr != string.Empty)
                    {
                        cou = null;
                        if (countryNameRelation.ContainsKey(toCountryStr))
                        {
                            cou = countryNameRelation[toCountryStr];
                        }
                        else
                        {
                            cou = CountryManager.GetByName(toCountryStr, false);
                            if (cou != null)
                            {
                                countryNameRelation.Add(toCountryStr, cou);
                            }
                        }
                        if (cou != null)
                        {
                            toCountryID = cou.ID;
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Страна с таким именем не найдена");
                        }
                    }
                    else
                    {
                        haveError = true;
                        errorStr.AppendLine("Необходимо указать название страны");
                    }
                    //4. Регион (по стране)
                    if (toRegionStr != string.Empty)
                    {
                        reg = null;
                        regs = null;
                        // Region lists are cached per country ID, including empty lists. If the
                        // country was not found, toCountryID is still 0, and regions are fetched
                        // for ID 0.
                        if (regionsNameRelation.ContainsKey(toCountryID))
                        {
                            regs = regionsNameRelation[toCountryID];
                        }
                        else
                        {
                            regs = RegionManager.GetByCountryId(toCountryID, false);
                            regionsNameRelation.Add(toCountryID, regs);
                        }
                        // Region names are compared with ==, so case and spacing must match
                        // exactly; for example, "москва" does not match "Москва". Cities are
                        // matched the same way.
                        reg = regs.Find(p => p.Name == toRegionStr);
                        if (reg != null)
                        {
                            toRegionID = reg.ID;
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Регион с таким именем не найден");
                        }
                    }
                    else
                    {
                        // An empty region is allowed, and the bill is then bound to the country.
                        // If a city is given without a region, that is reported as an error below.
                        toRegionID = 0;
                    }
                    //5. Город (по региону)
                    if (toCityStr != string.Empty)
                    {
                        // A city is searched for only within the resolved region. A city given
                        // with an empty or unknown region (toRegionID 0) is rejected.
                        if (toRegionID != 0)
                        {
                            cit = null;
                            cits = null;
                            if (citiesNameRelation.ContainsKey(toRegionID))
                            {
                                cits = citiesNameRelation[toRegionID];
                            }
                            else
                            {
                                cits = CityManager.GetByRegionId(toRegionID, false);
                                citiesNameRelation.Add(toRegionID, cits);
                            }
                            cit = cits.Find(p => p.Name == toCityStr);
                            if (cit != null)
                            {
                                toCityID = cit.ID;
                            }
                            else
                            {
                                haveError = true;
                                errorStr.AppendLine("Город с таким именем не найден");
                            }
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Если указан город, то необходимо указать регион");
                        }
                    }
                    else
                    {
                        toCityID = 0;
                    }
                    // The most specific place found wins: city, then region, then country. For
                    // example, a found region with an empty city gives toID = the region's ID and
                    // scope Region.
                    if (toCityID != 0)
                    {
                        toID = toCityID;
                        toScope = RegionsBindingScope.City;
                    }
                    else
                    {
                        if (toRegionID != 0)
                        {
                            toID = toRegionID;
                            toScope = RegionsBindingScope.Region;
                        }
                        else
                        {
                            toID = toCountryID;
                            toScope = RegionsBindingScope.Country;
                        }
                    }
                    //6. Получатель
                    if (toName == string.Empty)
                    {
                        haveError = true;
                        errorStr.AppendLine("Необходимо указать получателя");
                    }
                    //7. Контактное ли инцо (ФИО)
                    if (toContactFIO == string.Empty)
                    {
                        haveError = true;
                        errorStr.AppendLine("Необходимо указать Ф.И.О. получателя");
                    }
                    //8. Адрес
                    if (toAddress == string.Empty)
                    {
                        haveError = true;
                        errorStr.AppendLine("Необходимо указать адрес получателя");
                    }
                    //9. Телефон                    
                    //10. E-Mail
                    //11. Доп. инструкции
                    //12. Количество мест
                    if (dcr != string.Empty)
                    {
                        try
                        {
                            numberOfSeats = Convert.ToInt32(dcr);
                        }
                        catch
                        {
                            haveError = true;
                            errorStr.AppendLine("Количество мест должно быть целым числом");
                        }
                    }
                    else
                    {
                        haveError = true;
                        errorStr.AppendLine("Необходимо указать количество мест");
                    }
                    //13. Объявленная стоимость
                    if (declaredValueStr != string.Empty)
                    {
                        try
                        {
                            // Unlike the C.O.D. and size fields, the declared value is parsed
                            // with the current culture and without turning commas into dots,
                            // so "1.5" may fail or be read differently depending on the culture.
                            declaredValue = Convert.ToDouble(declaredValueStr);
                        }
                        catch
                        {
                            haveError = true;
                            errorStr.AppendLine("Объявленная стоимость должна быть числом");
                        }
                    }
                    //14. Вид груза
                    if (cargoType != string.Empty)
                    {
                        if (cargoTypeNameRelation.ContainsKey(cargoType))
                        {
                            cargoTypeItem = cargoTypeNameRelation[cargoType];
                        }
                        else
                        {
                            cargoTypeItem = CargoTypeManager.GetByName(cargoType, false);
                            if (cargoTypeItem != null)
                            {
                                cargoTypeNameRelation.Add(cargoType, cargoTypeItem);
                            }
                        }
                        if (cargoTypeItem != null)
                        {
                            cargoTypeID = cargoTypeItem.ID;
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Вид груза с таким именем не найден");
                        }
                    }
                    else
                    {
                        haveError = true;
                        errorStr.AppendLine("Необходимо указать вид груза");
                    }
                    //15и 16. Вес / ширина, длина, высота (если РО)
                    if (cargoTypeItem != null && cargoTypeItem.HaveWeight)
                    {
                        if (weightStr != string.Empty)
                        {
                            try
                            {
                                weight = Convert.ToDouble(weightStr.Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                haveError = true;
                                errorStr.AppendLine("Поле вес должно быть числом");
                            }
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Поле вес обязательно для заполнения для вида груза " + cargoType);
                        }
                        if (widthStr != string.Empty)
                        {
                            try
                            {
                                width = Convert.ToDouble(widthStr.Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                haveError = true;
                                errorStr.AppendLine("Поле ширина должно быть числом");
                            }
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Поле ширина обязательно для заполнения для вида груза " + cargoType);
                        }
                        if (lengthStr != string.Empty)
                        {
                            try
                            {
                                length = Convert.ToDouble(lengthStr.Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                haveError = true;
                                errorStr.AppendLine("Поле длина должно быть числом");
                            }
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Поле длина обязательно для заполнения для вида груза " + cargoType);
                        }
                        if (heightStr != string.Empty)
                        {
                            try
                            {
                                height = Convert.ToDouble(heightStr.Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                haveError = true;
                                errorStr.AppendLine("Поле высота должно быть числом");
                            }
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Поле высота обязательно для заполнения для вида груза " + cargoType);
                        }
                    }
                    //17. Вид оплаты
                    if (payType != string.Empty)
                    {
                        payTypeItem = null;
                        if (payTypeNameRelation.ContainsKey(payType))
                        {
                            payTypeItem = payTypeNameRelation[payType];
                        }
                        else
                        {
                            // Pay types are matched by exact name against the full list. That list
                            // is fetched again for each new name that is not yet cached.
                            payTypeItem = PayTypeManager.GetAll(false).Find(p => p.Name == payType);
                            if (payTypeItem != null)
                            {
                                payTypeNameRelation.Add(payType, payTypeItem);
                            }
                        }
                        if (payTypeItem != null)
                        {
                            payTypeID = payTypeItem.ID;
                        }
                        else
                        {
                            haveError = true;
                            errorStr.AppendLine("Способ оплаты с таким именем не найден");
                        }
                    }
                    else
                    {
                        haveError = true;
                        errorStr.AppendLine("Необходимо указать способ оплаты");
                    }
                    //18. Наличными
                    if (isCache != string.Empty)
                    {
                        if (isCache.ToUpper() == "ДА")
                        {
                            isCacheBool = true;
                        }
                    }
                    else
                    {
                        haveError = true;
                        errorStr.AppendLine("Укажите оплата наличными или нет (Да/Нет)");
                    }

                    // The tariff outputs are reset for each row. A row whose tariff is not
                    // computed therefore passes zeros and empty collections to its object.
                    exPricesSumm = 0;
                    tarifIdForServices = 0;
                    tarifIdForBill = 0;
                    exPrices = new Dictionary<ExServiceArticul, double>() ;
                    cancelTariffReason = new StringBuilder();
                    tarif = 0;

                    //Вычиcление тарифа
                    if (!haveError)
                    {
                        tarif = ServiceTarifModel.ComputeTarif(CurrentRequest.ClientID, CurrentRequest.PlaceFromID, CurrentRequest.PlaceFromScope, toID,
                            toScope, serviceID, cargoTypeID, weight, out exPricesSumm, out tarifIdForServices, out tarifIdForBill, declaredValue, width, height, length, cancelTariffReason,
                            exServices, numberOfSeats, codDummDouble, payTypeID, out exPrices);
                    }

                    // A tariff of 0 counts as not found. An erroneous row keeps tarif at 0, so
                    // every row with an earlier error also gets this message.
                    if (tarif == 0)
                    {
                        haveError = true;
                        errorStr.AppendLine("Тариф не найден");
                    }

                    // A new errorStr builder is created for every row, so each row's object holds
                    // only its own error messages.
                    obj = new BillAddFromFileObjects(haveError, errorStr, cancelTariffReason, idPub, serviceStr, serviceID, toCountryStr, toCountryID, toRegionStr,
                        toRegionID, toCityStr, toCityID, toID, toScope, toName, toContactFIO, toAddress, toPhone, toEMail, dcr, numberOfSeats,
                        declaredValueStr, declaredValue, cargoType, cargoTypeID, weightStr, weight, widthStr, width, heightStr, height, lengthStr, length,
                        payType, payTypeID, isCache, isCacheBool, summStr, exPricesSumm, tarif, tarifIdForServices, tarifIdForBill, startStatus.ID, exServices, codDummDouble, 
                        exPrices, null);
                    // Rows are added in file order, whether or not they have errors, so the grid
                    // lists every row together with its messages.
                    BindColl.Add(obj);
                }

                // The add button is enabled only when no row has an error. A file with no data
                // rows also enables it, with nothing to add.
                dataGridAddedBills.ItemsSource = BindColl;
                //Проверка на ошибки
                buttonDoAddBills.IsEnabled = BindColl.Find(p => p.IsError) == null;
            }
        }
    }
}
