/*
 * A window for creating a bill (накладная) for an existing request: the user enters a request
 * number, fills bill fields, can preview the tariff, and then saves the bill. The constructor
 * calls LoadData with no request. DoFindRequest checks the number and the AddBill permission,
 * stores CurrentRequest and calls LoadData again, so the service list is loaded for the request's
 * client. Both buttons first call ForceValidate, which pushes every bound control into the
 * AddBillFields object, and continue only when its IsError is false. On success the create handler
 * sets the public ExecuteMessage and IsBillCreated fields and closes, so the opener reads them
 * after the window is gone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using DaltaNia.Data;

using DaltaNia.Manager;
using DaltaNia.Model;

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    /// Интерфейс взаимодействия для формы добавления накладной.
    /// </summary>
    public partial class AddBill : Window
    {
        /// <summary>
        /// Текущий пользователь.
        /// </summary>
        protected User CurrentUser = null;

        /// <summary>
        /// Сообщение, передающееся родительскому объекту при выполнении действия.
        /// </summary>
        public string ExecuteMessage;

        /// <summary>
        /// Интерфейсный класс для полей формы добавления накладной.
        /// </summary>
        protected AddBillFields DataFields;

        /// <summary>
        /// Текущая заявка, к которой привязывается накладная.
        /// </summary>
        public Request CurrentRequest = null;

        /// <summary>
        /// Флаг, указывает, создана накладная или нет.
        /// </summary>
        public bool IsBillCreated = false;

        /// <summary>
        /// Calling LoadData here, while CurrentRequest is still null, gives the combo boxes items
        /// and prompt entries before any request is found; services are then fetched with a null
        /// client ID.
        /// </summary>
        public AddBill(User currentUser)
        {
            InitializeComponent();

            CurrentUser = currentUser;
            textBoxRequestNumber.Focus();
            LoadData(); //Грузим данные по умолчанию, для предотвращения ошибок при работе с накладной.
        }

        /// <summary>
        /// Загрузка данных в элементы формы.
        /// </summary>
        public void LoadData()
        {
            // A fresh AddBillFields is built on each call, so anything typed before a request
            // lookup is discarded when DoFindRequest calls LoadData again.
            DataFields = new AddBillFields(this);

            //Привязываем поля в интерфейсном классе к элементам формы.
            comboBoxBillPayType.DataContext = DataFields;
            comboBoxBillCargoType.DataContext = DataFields;
            comboBoxBillProject.DataContext = DataFields;
            textBoxBillReceiver.DataContext = DataFields;
            textBoxBillLFP.DataContext = DataFields;
            textBoxBillEMail.DataContext = DataFields;
            textBoxBillPhone.DataContext = DataFields;
            textBoxBillAddress.DataContext = DataFields;
            textBoxBillNumberOfSeats.DataContext = DataFields;
            textBoxBillDeclaredValue.DataContext = DataFields;
            textBoxBillWeight.DataContext = DataFields;
            textBoxBillWidth.DataContext = DataFields;
            textBoxBillHeight.DataContext = DataFields;
            textBoxBillLength.DataContext = DataFields;
            textBoxBillCODSumm.DataContext = DataFields;
            textBoxBillDescription.DataContext = DataFields;
            textBoxSpecialInstructions.DataContext = DataFields;

            //Наполняем выпадющие списки
            int? currentClientID=null;
            // The client ID stays null until DoFindRequest has set CurrentRequest, which is why
            // that method assigns the request before reloading.
            if(CurrentRequest!=null)
                currentClientID=CurrentRequest.ClientID;

            List<Service> svceList = ServiceModel.GetAllByContragentID(currentClientID, false);

            // The first service flagged IsGeneral is preselected; if none is flagged, nothing is
            // selected and the extra-services list is not filled.
            var svceGeneral = svceList.Find(p => p.IsGeneral);

            comboBoxBillService.ItemsSource = svceList;
            // Setting SelectedItem raises SelectionChanged, which loads the extra services for
            // that service.
            if (svceGeneral != null) comboBoxBillService.SelectedItem = svceGeneral;

            List<PayType> pt = PayTypeManager.GetAll(false);
            // A prompt entry with ID -1 is put at index 0 of the manager's list and selected, so
            // the box opens on the prompt instead of a real pay type.
            PayType ps = new PayType(-1, "Выберите способ оплаты", "", false, null);
            pt.Insert(0, ps);
            comboBoxBillPayType.ItemsSource = pt;
            comboBoxBillPayType.SelectedItem = ps;

            List<CargoType> ct = CargoTypeManager.GetAll(false);
            // The same prompt pattern as pay types: ID -1 at index 0, selected by default.
            CargoType cs = new CargoType(-1, "Выберите вид груза", false, 0, null, true);
            ct.Insert(0, cs);
            comboBoxBillCargoType.ItemsSource = ct;
            comboBoxBillCargoType.SelectedItem = cs;

            // No projects are loaded here; the box only gets a single entry with ID 0 reading that
            // there are no projects.
            var tmpProjList = new List<ContragentProjects>();
            tmpProjList.Add(new ContragentProjects(0,0,"Проекты отсутствуют"));
            comboBoxBillProject.ItemsSource = tmpProjList;
            comboBoxBillProject.SelectedItem = tmpProjList[0];
        }

        /// <summary>
        /// Обработчик события выбора услуги. Перегенерирует спсиок допуслуг.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxBillService_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire with only removed items, for example when the selection is
            // cleared, so the list is rebuilt only when something was added.
            if (e.AddedItems.Count > 0)
            {
                Service sv = e.AddedItems[0] as Service;

                // The extra-services check list is replaced as a whole, so extra services ticked
                // for the previous service are dropped.
                checkComboBoxBillExServices.ItemsSource = ExServiceBindingModel.GetByServiceID(sv.ID, true);
            }
        }

        /// <summary>
        /// Форсированная валидация элементов StackPanel.
        /// </summary>
        /// <param name="stackPanel"></param>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            // Recurses into nested StackPanels first, then pushes each control's current value
            // into its binding source so DataFields validates fields the user never touched.
            foreach (var item in stackPanel.Children)
            {
                var stackPanelControl = item as StackPanel;
                if (stackPanelControl != null)
                {
                    ForceValidateElements(stackPanelControl);
                }

                // Any PlaceSelect child triggers validation of the form's placeSelectCtrl_Bill
                // control, and any exception from it is swallowed.
                if (item is GalreTor.UserControls.Custom.PlaceSelect)
                {

                    try
                    {
                        placeSelectCtrl_Bill.ForceValidate();
                    }
                    catch
                    {

                    }
                }

                if (item is TextBox)
                {
                    try
                    {
                        var textBox = item as TextBox;
                        // GetBindingExpression returns null for a TextBox whose Text is not bound;
                        // the resulting exception is caught, so unbound text boxes are simply
                        // skipped.
                        textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {

                    }
                }

                if (item is ComboBox)
                {
                    try
                    {
                        var comboBox = item as ComboBox;
                        // Same approach for combo boxes via SelectedItem; boxes without that
                        // binding are skipped by the catch.
                        comboBox.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }
            }
        }

        /// <summary>
        /// Форсированная валидация полей.
        /// </summary>
        private void ForceValidate()
        {
            // Switched on before the walk so the values pushed below are validated immediately;
            // nothing in this class switches it off again.
            DataFields.UseImmidiateValidation = true;

            // Only StackPanels that are direct children of gridMain are walked, so controls placed
            // straight in the grid or in other panel types are not force-updated.
            foreach (var item in gridMain.Children)
            {
                if (item is StackPanel)
                {
                    ForceValidateElements(item as StackPanel);
                }
            }
        }

        /// <summary>
        /// Обработчик события на нажатие кнопки расчета тарифа.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDoComputeTariff_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();
            // Read after ForceValidate so it reflects every field, not only the ones edited so
            // far.
            bool isError = DataFields.IsError;

            System.Text.StringBuilder htmlTarifTable = new System.Text.StringBuilder();

            if (!isError)
            {
                double tPrice;
                int tWeightCost, tExServCost;

                Dictionary<ExServiceArticul, double> exServicePriceDic;

                // Origin comes from the request and destination from the bill fields; here only
                // the HTML report is used, and the create handler repeats the same call to get the
                // numbers it stores.
                double tFinalCost = ServiceTarifModel.ComputeTarif(DataFields.Request.ClientID,
                                                 DataFields.Request.PlaceFromID,
                                                 DataFields.Request.PlaceFromScope,
                                                 DataFields.BillPlaceToID,
                                                 DataFields.BillPlaceToScope,
                                                 DataFields.BillService.ID,
                                                 DataFields.CargoType.ID,
                                                 DataFields.BillWeight_Value,
                                                 out tPrice,
                                                 out tWeightCost,
                                                 out tExServCost,
                                                 DataFields.BillDeclaredValue_Value,
                                                 DataFields.BillWidth_Value,
                                                 DataFields.BillHeight_Value,
                                                 DataFields.BillLength_Value,
                                                 report: htmlTarifTable,
                                                 exServices: DataFields.BillExServices,
                                                 numberOfSeats: DataFields.BillNumberOfSeats_Value,
                                                 codSumm: DataFields.BillCODSumm_Value,
                                                 payTypeId: DataFields.PayType.ID,
                                                 exServicesPrices: out exServicePriceDic);

                // The report is wrapped in a minimal HTML page declaring UTF-8 so non-ASCII text
                // displays correctly; on a validation error the previous report stays on screen.
                webBrowserTariffReport.NavigateToString("<head><meta http-equiv='Content-Type' content='text/html;charset=UTF-8'></head><body><small>"+htmlTarifTable.ToString()+"</small></body>");
            }
        }

        /// <summary>
        /// Обработчик события на нажатие кнопки формирования заявки.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDoCreateRequest_Click(object sender, RoutedEventArgs e)
        {
            //Форсированная валидация полей ввода
            ForceValidate();

            //Если нет ошибок валидации полей.
            if (!DataFields.IsError)
            {
                //Ищем улицу и Дом по введенной строке.
                var currStreetID = new Guid();
                // new Guid() equals Guid.Empty; that value is stored when the destination is
                // outside the default region or no street word matches.
                var currHouseID = new Guid();

                //Проверка, накладная доставляется внутри региона по умолчанию или нет.
                int defaultRegionID = Convert.ToInt32(ConstantsModel.GetByArticul(ConstantsArticul.MoscowRegionID).Value);

                //Если внутри региона по умолчанию.
                if (DataFields.BillPlaceToScope == RegionsBindingScope.Region && DataFields.BillPlaceToID == defaultRegionID)
                {
                    //Берем все улицы.
                    var streetList = StreetsAndHousesModel.StreetsGetAll();


                    // Dots and commas become spaces and empty pieces are dropped, e.g. "Lenina
                    // st., 12" gives "Lenina", "st", "12"; "st" is too short and "12" is numeric,
                    // so only "Lenina" is searched.
                    string addressLine = DataFields.BillAddress.Replace(".", " ").Replace(",", " ");
                    string[] words = addressLine.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < words.Length; i++)
                    {
                        bool wordIsStreet = true; //Слово является названием улицы. Предварительно = true
                        var item = words[i];

                        try
                        {
                            // Convert.ToInt32 throws for non-numeric text, leaving the word a
                            // street candidate; digit strings beyond the Int32 range also throw
                            // and therefore stay candidates.
                            Convert.ToInt32(item);
                            wordIsStreet = false; //Если если слово можно преобразовать в число - то улица не выбрана, вычисляем по дому.
                        }
                        catch
                        {

                        }

                        // Words shorter than three characters are never matched against street
                        // names.
                        if (item.Length < 3) wordIsStreet = false; //В случае, если длина слова меньше 3, то скорее всего это не улица.

                        //Выбираем только в случае, если слово является улицей.
                        if (wordIsStreet)
                        {
                            //Ищем совпадения слова с названием улиц. При совпадении - выходим из цикла.
                            var currStreet = streetList.Find(p => p.Name.Contains(item));

                            // The first street in list order whose name contains the word wins and
                            // ends the search; String.Contains is case-sensitive and ordinal, so
                            // the word may match inside a longer name.
                            if (currStreet != null)
                            {
                                currStreetID = currStreet.SSFID;
                                break;
                            }
                        }
                    }
                }

                // The tariff is recomputed here rather than reused from the preview, so the stored
                // price matches the fields as they are at save time.
                System.Text.StringBuilder htmlTarifTable = new System.Text.StringBuilder();

                double tPrice;
                int tWeightCost, tExServCost;

                Dictionary<ExServiceArticul,double> exServicePriceDic;

                // The out values tPrice, tWeightCost and tExServCost go into BillModel.Add, and
                // exServicePriceDic supplies each extra service's price below.
                double tFinalCost = ServiceTarifModel.ComputeTarif(DataFields.Request.ClientID,
                                                 DataFields.Request.PlaceFromID,
                                                 DataFields.Request.PlaceFromScope,
                                                 DataFields.BillPlaceToID,
                                                 DataFields.BillPlaceToScope,
                                                 DataFields.BillService.ID,
                                                 DataFields.CargoType.ID,
                                                 DataFields.BillWeight_Value,
                                                 out tPrice,
                                                 out tWeightCost,
                                                 out tExServCost,
                                                 DataFields.BillDeclaredValue_Value,
                                                 DataFields.BillWidth_Value,
                                                 DataFields.BillHeight_Value,
                                                 DataFields.BillLength_Value,
                                                 report:htmlTarifTable,
                                                 exServices:DataFields.BillExServices,
                                                 numberOfSeats: DataFields.BillNumberOfSeats_Value,
                                                 codSumm:DataFields.BillCODSumm_Value, 
                                                 payTypeId:DataFields.PayType.ID,
                                                 exServicesPrices:out exServicePriceDic);

                // The bill number is derived from the request ID before the bill row is added and
                // is also shown in ExecuteMessage.
                string tBillID = BillModel.ComputeNewBillIDPub(DataFields.Request.ID);

                // The returned int is used below as the key for BillModel.GetByID; the tariff HTML
                // report is stored with the bill, and its status comes from
                // GetStartBillStatus(false).
                int tBillAdd = BillModel.Add(tBillID, DataFields.Request.ID, DataFields.BillPlaceToID, DataFields.BillPlaceToScope,
                    CurrentUser.UserID, DataFields.BillAddress, DataFields.BillLFP, DataFields.BillPhone, DataFields.BillEMail,
                    DataFields.BillDescription, DataFields.BillNumberOfSeats_Value, DataFields.BillWidth_Value, DataFields.BillWeight_Value,
                    DataFields.BillHeight_Value , DataFields.BillLength_Value, tPrice, tFinalCost, tWeightCost, tExServCost, DataFields.CargoType.ID,
                    DataFields.PayType.ID, DataFields.BillService.ID, BillModel.GetStartBillStatus(false).ID, DataFields.BillReceiver, DataFields.BillDeclaredValue_Value,
                    DataFields.BillIsCache, DataFields.BillCODSumm_Value, htmlTarifTable.ToString(), DataFields.ContragentProjectName, currStreetID, currHouseID, DataFields.BillSpecialInstructions);

                // The opener reads this text after the window closes.
                ExecuteMessage = "Сформирована накладная № " + tBillID+". ";

                //Если у нас выбраны дополнительные услуги
                if (DataFields.BillExServices.Count > 0)
                {
                    //Получаем накладную по ID
                    var tmpBill = BillModel.GetByID(tBillAdd);

                    //Добавляем все услуги в привязку к накладной.
                    foreach (var exService in DataFields.BillExServices)
                    {
                        // Each selected extra service must be a key in the dictionary returned by
                        // ComputeTarif, otherwise the indexer throws KeyNotFoundException.
                        BillExServiceModel.Add(tmpBill, exService, CurrentUser.UserID, exServicePriceDic[exService]);
                    }
                }


                // Set before Close so the opener can tell a saved bill from a window closed by the
                // user; when validation fails the window stays open and the flag stays false.
                IsBillCreated = true;

                Close();
            }
        }

        /// <summary>
        /// Обработчик события нажатия на кнопку поиска заявки.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonDoFindRequestNumber_Click(object sender, RoutedEventArgs e)
        {
            DoFindRequest();
        }

        /// <summary>
        /// Обработчик события нажатия клавиширы в элементе ввода текста номера заявки. Реагирует только на enter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxRequestNumber_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the Return key starts a search; every other key release is ignored.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                DoFindRequest();
            }
        }

        /// <summary>
        /// Метод, отвечающий за поиск заявки. Используется в ответ на события поиска заявки.
        /// </summary>
        protected void DoFindRequest()
        {
            bool IsError = false;
            string ErrorMessage = string.Empty;

            Request tRequest = null;

            //Если данные введены
            if (!string.IsNullOrEmpty(textBoxRequestNumber.Text.Trim()))
            {
                try
                {
                    //Получаем заявку по номеру.
                    int tRequestID = Convert.ToInt32(textBoxRequestNumber.Text.Trim());
                    // The trimmed text is parsed first, so input such as "12a" fails before any
                    // lookup runs.
                    tRequest = RequestModel.GetById(tRequestID);

                    //Проверяем, можно ли для нее добавить накладную.
                    if (!RequestModel.CheckPossibleAction(tRequest, RequestAvaliableActions.AddBill, CurrentUser.UserID))
                    {
                        IsError = true;
                        ErrorMessage = "Заявке с таким номером нельзя добавить накладные";
                    }
                }
                catch
                {
                    // This catch covers every exception in the try block, so failures from the
                    // lookup or the permission check also show the numeric-format message.
                    IsError = true;
                    ErrorMessage = "Номер заявки должен быть числом";
                }
            }
            else
            {
                IsError = true;
                ErrorMessage = "Введите номер заявки";
            }

            //Если ошибок нет - делаем данные доступными и перегружаем информацию на форме.
            if (!IsError)
            {
                // Assigned before LoadData so the service list is reloaded with this request's
                // ClientID.
                CurrentRequest = tRequest;

                requestDetailsCtrl.Init(CurrentRequest);
                // The bill and request-info group boxes are enabled only after a request passes
                // both checks.
                groupBoxBill.IsEnabled = true;
                groupBoxRequestInfo.IsEnabled = true;
                labelDoFindRequestNumberError.Content = String.Empty;

                // Rebuilds DataFields and the lists, clearing values entered for a previously
                // found request.
                LoadData(); //перегружаем данные на форме накладной.
            }
            else
            {
                // On error CurrentRequest, the request details and the group boxes keep their
                // previous state; only the message label changes.
                labelDoFindRequestNumberError.Content = ErrorMessage;
            }
        }
    }
}
