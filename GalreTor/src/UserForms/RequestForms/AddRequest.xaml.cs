/*
 * Runs a window that collects a cargo request and, unless the request is marked as distribution, a
 * bill for it, then stores both through the data model classes. The constructor fills the combo
 * boxes and binds most inputs to one AddRequestFields object, whose values every later step reads.
 * Picking a client reloads services and projects and fills empty request fields, and picking a
 * pickup place may preselect the only agent serving it. Both buttons first force bound controls to
 * push their values into that object and go on only when it reports no error. Creating stores the
 * request, then the bill and its extra services, records the numbers in ExecuteMessage and closes
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalreTor.UserControls.Custom;
using DateTimePicker = Xceed.Wpf.Toolkit.DateTimePicker;

namespace GalreTor.UserForms.RequestForms
{
    public partial class AddRequest : Window
    {
        /// <summary>
        /// Becomes true only at the very end of a successful create, just before the window closes;
        /// it stays false if validation fails or the window is closed any other way.
        /// </summary>
        public bool IsRequestCreated = false;
        /// <summary>
        /// Built while creating: the request number first, then the bill number appended when a
        /// bill is also made.
        /// </summary>
        public String ExecuteMessage;

        #region Properties
        protected User CurrentUser;
        /// <summary>
        /// Shared state for the whole form: every bound control uses it as DataContext, validation
        /// reads its IsError, and both buttons take their inputs from it.
        /// </summary>
        protected AddRequestFields arfItem;
        #endregion

        /// <summary>
        /// InitializeComponent must run first so the named controls exist before loadData touches
        /// them.
        /// </summary>
        public AddRequest(User currentUser)
        {
            InitializeComponent();
            this.CurrentUser = currentUser;
            this.loadData();

            // Handlers are attached only after loadData, so a ValueSelected raised during the
            // initial setup reaches no handler in this class.
            this.placeSelectCtrl_Request.ValueSelected += new EventHandler(this.placeSelectCtrl_Request_ValueSelected);
            this.clientSelectCtrl_Request.ValueSelected += new EventHandler(this.clientSelectCtrl_Request_ValueSelected);
        }
        #region loadData
        private void loadData()
        {
            #region Init AddRequestFields
            // The fields object gets a reference to this window, and the same instance is assigned
            // to every control below, so all bindings read and write one shared object.
            this.arfItem = new AddRequestFields(this);

            /* Подключаем данные для элементов формы */
            this.textBoxRequestPhone.DataContext = this.arfItem;
            this.textBoxRequestSender.DataContext = this.arfItem; 
            this.textBoxRequestLFP.DataContext = this.arfItem;
            this.textBoxRequestEMail.DataContext = this.arfItem;
            this.textBoxRequestAddress.DataContext = this.arfItem;
            this.textBoxRequestWeight.DataContext = this.arfItem;
            this.textBoxRequestDescription.DataContext = this.arfItem;
            this.checkBoxRequestIsDistribution.DataContext = this.arfItem;

            this.comboBoxBillPayType.DataContext = this.arfItem;
            this.comboBoxBillCargoType.DataContext = this.arfItem;
            this.comboBoxBillProject.DataContext = this.arfItem;
            this.dateTimePickedRequestLoadingDate.DataContext = this.arfItem;
            this.checkBoxRequestIsCargoTakeFromTheSender.DataContext = this.arfItem;

            this.textBoxBillReceiver.DataContext = this.arfItem;
            this.textBoxBillLFP.DataContext = this.arfItem;
            this.textBoxBillEMail.DataContext = this.arfItem;
            this.textBoxBillPhone.DataContext = this.arfItem;
            this.textBoxBillAddress.DataContext = this.arfItem;
            this.textBoxBillNumberOfSeats.DataContext = this.arfItem;
            this.textBoxBillDeclaredValue.DataContext = this.arfItem;
            this.textBoxBillWeight.DataContext = this.arfItem;
            this.textBoxBillWidth.DataContext = this.arfItem;
            this.textBoxBillHeight.DataContext = this.arfItem;
            this.textBoxBillLength.DataContext = this.arfItem;
            this.textBoxBillCODSumm.DataContext = this.arfItem;
            this.textBoxBillDescription.DataContext = this.arfItem;
            this.textBoxSpecialInstructions.DataContext = this.arfItem;
            #endregion

            #region Init Services
            // A null contragent ID loads the services with no client chosen yet; the client
            // handler repeats this with the chosen client's ID.
            List<Service> serviceList = ServiceModel.GetAllByContragentID(null, false);
            // The first service with IsGeneral set becomes the default; if none has it, the combo
            // box starts with nothing selected.
            Service defautlService = serviceList.Find(p => p.IsGeneral == true);

            this.comboBoxBillService.ItemsSource = serviceList;
            if (defautlService != null)
            {
                this.comboBoxBillService.SelectedItem = defautlService;
            }
            #endregion

            #region Init PayType
            List<PayType> payTypeList = PayTypeManager.GetAll(false);
            // The placeholder uses ID -1 and is inserted at index 0, so the combo box opens on a
            // prompt rather than on a real pay type.
            PayType defaultPayType = new PayType(-1, "Выберите способ оплаты", null, false, null);
            payTypeList.Insert(0, defaultPayType);

            this.comboBoxBillPayType.ItemsSource = payTypeList;
            this.comboBoxBillPayType.SelectedItem = defaultPayType;
            #endregion

            #region Init CargoType
            List<CargoType> cargoTypeList = CargoTypeManager.GetAll(false);
            // Same pattern as pay types: a -1 entry at the top, preselected.
            CargoType defaultCargoType = new CargoType(-1, "Выберите вид груза", false, 0, null, false);
            cargoTypeList.Insert(0, defaultCargoType);

            this.comboBoxBillCargoType.ItemsSource = cargoTypeList;
            this.comboBoxBillCargoType.SelectedItem = defaultCargoType;
            #endregion

            #region Init Projects
            // No client is chosen yet, so the list holds only one entry with ID 0, shown as the
            // "no projects" text; the client handler rebuilds it.
            List<ContragentProjects> billProjectList = new List<ContragentProjects>();
            billProjectList.Add(new ContragentProjects(0, 0, "Проекты отсутствуют"));

            this.comboBoxBillProject.ItemsSource = billProjectList;
            this.comboBoxBillProject.SelectedItem = billProjectList[0];
            #endregion

            #region Init agent contragent
            // Starts the agent picker in agent scope with no preselected value, which is what lets
            // the place handler fill it in later.
            this.contragentSelectCtrl_Request.Init(ContragentSelectScope.Agent, null);
            #endregion
        }
        #endregion
        #region Events

        /// <summary>
        /// Runs when a client is picked or cleared; a null Client is treated as "no client", giving
        /// a null ID, the default service list, the no-projects entry and no prefilling.
        /// </summary>
        protected void clientSelectCtrl_Request_ValueSelected(Object sender, EventArgs e)
        {
            ClientSelectEventArgs csea = (ClientSelectEventArgs) e;

            int? clientID = null;
            if (csea.Client != null)
            {
                clientID = csea.Client.ID;
            }

            #region Set Service
            // Reloads services for this client and reapplies the IsGeneral default; if the new
            // list has no general service, the combo box keeps no default selection.
            List<Service> serviceList = ServiceModel.GetAllByContragentID(clientID, false);

            Service defautlService = serviceList.Find(p => p.IsGeneral == true);

            this.comboBoxBillService.ItemsSource = serviceList;
            if (defautlService != null)
            {
                this.comboBoxBillService.SelectedItem = defautlService;
            }
            #endregion

            #region Set Projects
            List<ContragentProjects> projects = null;
            if (clientID != null)
            {
                // Projects are fetched only for a real client; with a null ID the list stays null
                // and falls into the no-projects branch.
                projects = ContragentModel.ContragentProjectGetByContragentID(clientID.Value);
            }

            // A client with projects gets a -1 prompt entry carrying its ID at the top; otherwise
            // a single ID 0 entry replaces whatever list was there before.
            if (projects != null && projects.Count > 0)
            {
                ContragentProjects projectDefault = new ContragentProjects(-1, clientID ?? 0, "Выберите проект");
                projects.Insert(0, projectDefault);

                this.comboBoxBillProject.ItemsSource = projects;
                this.comboBoxBillProject.SelectedItem = projectDefault;
            }
            else
            {
                ContragentProjects projectDefault = new ContragentProjects(0, 0, "Проекты отсутствуют");
                List<ContragentProjects> billProjectList = new List<ContragentProjects>();
                billProjectList.Add(projectDefault);

                this.comboBoxBillProject.ItemsSource = billProjectList;
                this.comboBoxBillProject.SelectedItem = projectDefault;
            }
            #endregion

            #region Set Request Data If Emty
            // Each request field is filled from the client only when it is blank after Trim, so
            // text the user already typed is never overwritten; whitespace-only text counts as
            // blank.
            if (this.textBoxRequestEMail.Text.Trim() == String.Empty && csea.Client != null)
            {
                this.textBoxRequestEMail.Text = csea.Client.EMail;
            }
            if (this.textBoxRequestAddress.Text.Trim() == String.Empty && csea.Client != null)
            {
                this.textBoxRequestAddress.Text = csea.Client.PhysicalAddress;
            }
            if (this.textBoxRequestLFP.Text.Trim() == String.Empty && csea.Client != null)
            {
                // The client's Name fills both the LFP field and the sender field.
                this.textBoxRequestLFP.Text = csea.Client.Name;
            }
            if (this.textBoxRequestPhone.Text.Trim() == String.Empty && csea.Client != null)
            {
                this.textBoxRequestPhone.Text = csea.Client.Phone;
            }
            if (this.textBoxRequestSender.Text.Trim() == String.Empty && csea.Client != null)
            {
                this.textBoxRequestSender.Text = csea.Client.Name;
            }
            #endregion
            #region Set Bill Default
            // Unlike the fields above there is no Trim here, so a value of only spaces is left as
            // it is; the default comes from BillModel for this client ID, which may be null.
            if (this.textBoxBillDeclaredValue.Text == String.Empty)
            {
                this.textBoxBillDeclaredValue.Text = BillModel.GetDefaultDeclaredValue(clientID).ToString();
            }
            #endregion
        }

        /// <summary>
        /// Tries to preselect an agent from the pickup place, but only while no agent is chosen, so
        /// a manual choice is never replaced.
        /// </summary>
        protected void placeSelectCtrl_Request_ValueSelected(Object sender, EventArgs e)
        {
            PlaceSelectEventArgs psea = (PlaceSelectEventArgs)e;
            if (this.contragentSelectCtrl_Request.SelectedObj == null)
            {
                List<Contragent> agents = ContragentModel.GetAgentByPlaceID(psea.ID, psea.Scope, false);
                // Exactly one agent must match: with zero or several the picker is left empty for
                // the user to choose.
                if (agents.Count == 1)
                {
                    // Re-initialises the picker with its current scope and that agent as the
                    // selected value.
                    this.contragentSelectCtrl_Request.Init(this.contragentSelectCtrl_Request.Scope, agents[0]);
                }
            }
        }

        private void comboBoxBillService_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, in which case the extra-service
            // list keeps its old contents.
            if (e.AddedItems.Count > 0)
            {
                Service selectedService = e.AddedItems[0] as Service;

                // The extra services offered always follow the chosen service, so changing the
                // service replaces the whole checklist.
                this.checkComboBoxBillExServices.ItemsSource = ExServiceBindingModel.GetByServiceID(selectedService.ID, true);
            }
        }

        #endregion

        #region ValidateControls
        /// <summary>
        /// Walks a panel recursively and makes each input report its value so validation runs even
        /// on fields the user never touched.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement element in stackPanel.Children)
            {
                if (element is StackPanel)
                {
                    StackPanel item = (StackPanel)element;
                    ForceValidateElements(item);
                }

                // Finding a ClientSelect anywhere in the tree validates the one named request
                // client control, not the found element itself; the same holds for the two pickers
                // below.
                if (element is ClientSelect)
                {
                    try { this.clientSelectCtrl_Request.ForceValidate(); }
                    catch { }
                }

                if (element is ContragentSelect)
                {
                    try {this.contragentSelectCtrl_Request.ForceValidate();}
                    catch{}
                }

                if (element is PlaceSelect)
                {
                    try
                    {
                        this.placeSelectCtrl_Request.ForceValidate();

                        // The destination place is required only when a bill will be made, that is
                        // when the request is not marked as distribution.
                        if (!this.arfItem.RequestIsDistribution)
                        {
                            this.placeSelectCtrl_Bill.ForceValidate();
                        }
                    }
                    catch { }
                }

                if (element is TextBox)
                {
                    try 
                    {
                        TextBox item = (TextBox)element;
                        // UpdateSource pushes the text into arfItem so its validation runs; a
                        // TextBox with no Text binding yields a null expression, and the resulting
                        // exception is caught so the walk goes on.
                        item.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception ex) {}
                }

                if (element is ComboBox)
                {
                    try
                    {
                        ComboBox item = (ComboBox)element;
                        // Same as for text boxes, but pushes SelectedItem, which is how the -1 and
                        // 0 placeholder entries reach the fields object.
                        item.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
                    }
                    catch (Exception ex) {}
                }

                if (element is DateTimePicker)
                {
                    try
                    {
                        DateTimePicker item = (DateTimePicker)element;
                        item.GetBindingExpression(DateTimePicker.ValueProperty).UpdateSource();
                    }
                    catch (Exception ex) { }
                }
            }
        }

        /// <summary>
        /// Switching on immediate validation before pushing values is what makes arfItem check
        /// every field now, not only the ones already edited.
        /// </summary>
        private void ForceValidate()
        {
            this.arfItem.UseImmidiateValidation = true;

            // Only direct StackPanel children of the main grid are walked; controls placed
            // directly in the grid are not pushed.
            foreach (FrameworkElement element in this.gridMain.Children)
            {
                if (element is StackPanel)
                {
                    this.ForceValidateElements(element as StackPanel);
                }
            }
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Previews the tariff only: nothing is saved, and the result shown is the text
        /// ComputeTarif writes into the logger.
        /// </summary>
        private void ButtonDoComputeTariff_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();
            bool IsError = arfItem.IsError;

            StringBuilder logger = new StringBuilder();

            if (!IsError)
            {
                double baseTariff;
                int zoneFrom;
                int zoneTo;
                Dictionary<ExServiceArticul, double> exServicePrices;
                double computeTarif = ServiceTarifModel.ComputeTarif(arfItem.RequestClientID, arfItem.RequestPlaceFromID, arfItem.RequestPlaceFromScope, arfItem.BillPlaceToID, arfItem.BillPlaceToScope, arfItem.BillService.ID, arfItem.CargoType.ID, arfItem.BillWeight_Value, out baseTariff, out zoneFrom, out zoneTo, arfItem.BillDeclaredValue_Value, arfItem.BillWidth_Value, arfItem.BillHeight_Value, arfItem.BillLength_Value, logger, arfItem.BillExServices, arfItem.BillNumberOfSeats_Value, arfItem.BillCODSumm_Value, arfItem.PayType.ID, out exServicePrices);
                // The log is wrapped in a small HTML page with a UTF-8 meta tag so the browser
                // control renders its text in that encoding.
                this.webBrowserTariffReport.NavigateToString("<head><meta http-equiv='Content-Type' content='text/html;charset=UTF-8'></head><body><small>" + logger.ToString() + "</small></body>");
            }
        }

        private void ButtonDoCreateRequest_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is stored unless arfItem reports no error after every bound value has been
            // pushed.
            ForceValidate();
            bool IsError = arfItem.IsError;

            if (!IsError)
            {
                Guid StreetsSettlementsFederationsIDStrathFrom = Guid.Empty;
                Guid StreetsSettlementsFederationsIDStrathTo = Guid.Empty;

                // Street matching below is done only for places in the local zone, whose city ID
                // is read from a stored constant.
                int IDLocalZone = Convert.ToInt32(ConstantsModel.GetByArticul(ConstantsArticul.CommonLocalZone).Value);

                if (arfItem.RequestPlaceFromScope == RegionsBindingScope.City && arfItem.RequestPlaceFromID == IDLocalZone)
                {
                    List<Streets> Streets = StreetsAndHousesModel.StreetsGetAll();
                    // Dots and commas become spaces, then the address splits into non-empty words.
                    string[] Items = this.arfItem.RequestAddress.Replace(".", " ").Replace(",", " ").Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string item in Items)
                    {
                        bool IsCorrect = true;
                        try
                        {
                            // Any word that parses as a whole number, such as a house number, is
                            // skipped, and so is any word shorter than three characters.
                            int b = Convert.ToInt32(item);
                            IsCorrect = false;
                        }
                        catch { }

                        if (item.Length < 3)
                        {
                            IsCorrect = false;
                        }

                        if (IsCorrect)
                        {
                            // The first street whose name contains the word (case-sensitive) wins
                            // and ends the search. For example, "Main St., 12" gives the words
                            // Main, St and 12: 12 is numeric, St is too short, so only Main is
                            // looked up. With no match the ID stays Guid.Empty.
                            Streets StreetsDef = Streets.Find(p => p.Name.Contains(item));

                            if (StreetsDef != null)
                            {
                                StreetsSettlementsFederationsIDStrathFrom = StreetsDef.SSFID;
                                break;
                            }
                        }
                    }
                }

                // The request is saved first because its returned ID is needed for the bill number
                // and the bill record.
                int requestID = RequestModel.Add(arfItem.RequestClientID, 
                                                 arfItem.RequestPlaceFromID, 
                                                 arfItem.RequestPlaceFromScope,
                                                 CurrentUser.UserID, 
                                                 arfItem.RequestCompanyID, 
                                                 arfItem.RequestAddress,
                                                 arfItem.RequestLFP, 
                                                 arfItem.RequestPhone, 
                                                 arfItem.RequestEMail, 
                                                 arfItem.RequestDescription, 
                                                 arfItem.LoadingDate_Value, 
                                                 arfItem.RequestIsHighPriority, 
                                                 arfItem.RequestSender, 
                                                 arfItem.RequestAgentID, 
                                                 StreetsSettlementsFederationsIDStrathFrom, 
                                                 StreetsSettlementsFederationsIDStrathTo,
                                                 arfItem.RequestWeight_Value);

                this.ExecuteMessage = "Сформирована заявка № " + requestID + ". ";

                // A distribution request is saved without a bill; otherwise a bill is built from
                // the Bill fields.
                if (!arfItem.RequestIsDistribution)
                {
                    Guid StreetsSettlementsFederationsIDEndTo = Guid.Empty;
                    Guid StreetsSettlementsFederationsIDEndFrom = Guid.Empty;

                    // Same word-by-word street match as for the pickup address, applied to the
                    // bill's delivery address.
                    if (arfItem.BillPlaceToScope == RegionsBindingScope.City && arfItem.BillPlaceToID == IDLocalZone)
                    {
                        List<Streets> Streets = StreetsAndHousesModel.StreetsGetAll();
                        string[] Items = this.arfItem.BillAddress.Replace(".", " ").Replace(",", " ").Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string item in Items)
                        {
                            bool IsCorrect = true;
                            try
                            {
                                int b = Convert.ToInt32(item);
                                IsCorrect = false;
                            }
                            catch { }

                            if (item.Length < 3)
                            {
                                IsCorrect = false;
                            }

                            if (IsCorrect)
                            {
                                Streets StreetsDef = Streets.Find(p => p.Name.Contains(item));

                                if (StreetsDef != null)
                                {
                                    StreetsSettlementsFederationsIDEndTo = StreetsDef.SSFID;
                                    break;
                                }
                            }
                        }
                    }

                    StringBuilder logger = new StringBuilder();
                    double baseTariff;
                    int zoneFrom;
                    int zoneTo;
                    Dictionary<ExServiceArticul, double> exServicePrices;
                    // The tariff is computed again at save time from the current inputs, so the
                    // stored prices, zones and log match what is saved rather than any earlier
                    // preview.
                    double computeTarif = ServiceTarifModel.ComputeTarif(arfItem.RequestClientID, arfItem.RequestPlaceFromID, arfItem.RequestPlaceFromScope, arfItem.BillPlaceToID, arfItem.BillPlaceToScope, arfItem.BillService.ID, arfItem.CargoType.ID, arfItem.BillWeight_Value, out baseTariff, out zoneFrom, out zoneTo, arfItem.BillDeclaredValue_Value, arfItem.BillWidth_Value, arfItem.BillHeight_Value, arfItem.BillLength_Value, logger, arfItem.BillExServices, arfItem.BillNumberOfSeats_Value, arfItem.BillCODSumm_Value, arfItem.PayType.ID, out exServicePrices);

                    // The bill number is derived from the new request ID and is a string, separate
                    // from the integer record ID that Add returns.
                    String newBillID = BillModel.ComputeNewBillIDPub(requestID);

                    // Stores both the base and the computed tariff, the zones found, and the
                    // calculation log text as part of the bill.
                    int billID = BillModel.Add(newBillID,
                                       requestID, 
                                       arfItem.BillPlaceToID, 
                                       arfItem.BillPlaceToScope,
                                       CurrentUser.UserID,
                                       arfItem.BillAddress,
                                       arfItem.BillLFP,
                                       arfItem.BillPhone,
                                       arfItem.BillEMail,
                                       arfItem.BillDescription,
                                       arfItem.BillNumberOfSeats_Value,
                                       arfItem.BillWidth_Value,
                                       arfItem.BillWeight_Value,
                                       arfItem.BillHeight_Value,
                                       arfItem.BillLength_Value,
                                       baseTariff,
                                       computeTarif,
                                       zoneFrom, 
                                       zoneTo,
                                       arfItem.CargoType.ID,
                                       arfItem.PayType.ID,
                                       arfItem.BillService.ID,
                                       BillModel.GetStartBillStatus(arfItem.IsCargoTakeFromTheSender.Value).ID, 
                                       arfItem.BillReceiver,
                                       arfItem.BillDeclaredValue_Value,
                                       arfItem.BillIsCache,
                                       arfItem.BillCODSumm_Value,
                                       logger.ToString(),
                                       arfItem.ContragentProjectName,
                                       StreetsSettlementsFederationsIDEndTo,
                                       StreetsSettlementsFederationsIDEndFrom,
                                       arfItem.BillSpecialInstructions);
                    // Uses the bill number string rather than the record ID, so the message shows
                    // the number the user will see on the bill.
                    this.ExecuteMessage += "Сформирована накладная № " + newBillID + ". ";

                    // Extra services need the saved bill object, so it is reloaded by its record
                    // ID only when at least one is checked.
                    if (arfItem.BillExServices.Count > 0)
                    {
                        Bill BillItem = BillModel.GetByID(billID);
                        foreach (ExServiceArticul item in arfItem.BillExServices)
                        {
                            // Each service's price comes from the dictionary ComputeTarif filled
                            // above, keyed by the same articul.
                            DaltaNia.Model.BillExServiceModel.Add(BillItem, item, CurrentUser.UserID, exServicePrices[item]);
                        }
                    }
                }

                // Set only after everything is saved, so code holding this window can read the
                // flag and ExecuteMessage once it closes.
                this.IsRequestCreated = true;

                this.Close();
            }
        }

        #endregion
    }
}
