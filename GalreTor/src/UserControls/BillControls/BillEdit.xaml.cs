/*
 * Edits an existing bill inside a WPF user control. Init stores the bill and user, fills the
 * request details control, then calls LoadData. LoadData binds an EditBillFields object to every
 * input and fills the service, pay type, cargo type and project lists, preselecting the bill's
 * stored values. Both buttons first force validation of the bound inputs and act only if
 * DataFields reports no error. One button shows a tariff calculation report; the other recomputes
 * the price, updates the bill, rewrites its extra services and raises OnBillEdit. Init must run
 * before either button, because CurrentBill and DataFields stay null until then.
 */
using DaltaNia.Data;
using DaltaNia.Model;
using GalreTor.UserControls.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GalreTor.UserControls.BillControls
{
    /// <summary>
    /// Event data for OnBillEdit subscribers, carrying the public identifier of the bill that was
    /// just saved.
    /// </summary>
    public class BillEditEventArgs : EventArgs
    {
        public string IDPub;

        public BillEditEventArgs(String idPub)
        {
            IDPub = idPub;
        }
    }

    /// <summary>
    /// Interaction logic for BillEdit.xaml
    /// </summary>
    public partial class BillEdit : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set by Init; its UserID is recorded as the author of the bill update and of each
        /// extra-service delete and add.
        /// </summary>
        protected User CurrentUser;
        /// <summary>
        /// Bill being edited; its Request supplies the client ID that selects services and
        /// projects.
        /// </summary>
        public Bill CurrentBill;
        /// <summary>
        /// Binding source rebuilt on every LoadData call; its IsError flag decides whether either
        /// button does anything.
        /// </summary>
        protected EditBillFields DataFields;

        /// <summary>
        /// Public delegate field raised after a successful save, so it is null-checked before being
        /// invoked.
        /// </summary>
        public System.EventHandler<BillEditEventArgs> OnBillEdit;

        public BillEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The request details control is filled before LoadData, which reads CurrentBill.Request
        /// for the client ID.
        /// </summary>
        public void Init(Bill currentBill, User currentUser)
        {
            CurrentUser = currentUser;
            CurrentBill = currentBill;
            requestDetailsCtrl.Init(CurrentBill.Request);
            LoadData();
        }

        /// <summary>
        /// Pushes each TextBox's text and each ComboBox's selected item back to its binding source
        /// so validation runs even on fields the user never touched. It recurses only into nested
        /// StackPanels, so inputs inside other container types are not reached. An element with no
        /// binding on that property yields a null expression, and the resulting exception is
        /// swallowed.
        /// </summary>
        private void ForceValidateElements(System.Windows.Controls.StackPanel stackPanel)
        {
            foreach (var elem in stackPanel.Children)
            {
                #region StackPanel
                if (elem is System.Windows.Controls.StackPanel)
                {
                    var stackPanel_c = elem as System.Windows.Controls.StackPanel;
                    ForceValidateElements(stackPanel_c);
                }
                #endregion
                #region PlaceSelect
                // Finding any PlaceSelect among the children triggers validation of
                // placeSelectCtrl_Bill specifically, whatever the found instance is.
                if (elem is PlaceSelect)
                {
                    try
                    {
                        placeSelectCtrl_Bill.ForceValidate();
                    }
                    catch
                    {
                    }
                }
                #endregion
                #region TextBox
                if (elem is TextBox)
                {
                    try
                    {
                        var element_c = elem as TextBox;
                        element_c.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception error_during_update)
                    {
                    }
                }
                #endregion
                #region ComboBox
                if (elem is ComboBox)
                {
                    try
                    {
                        var element_c = elem as ComboBox;
                        element_c.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
                    }
                    catch (Exception error_during_update)
                    {
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Immediate validation is switched on before the walk so the source updates below report
        /// errors. Only StackPanels that are direct children of gridMain are searched.
        /// </summary>
        private void ForceValidate()
        {
            DataFields.UseImmidiateValidation = true;
            foreach (var elem in gridMain.Children)
            {
                if (elem is System.Windows.Controls.StackPanel)
                {
                    ForceValidateElements(elem as System.Windows.Controls.StackPanel);
                }
            }
        }

        /// <summary>
        /// Each control gets its DataContext assigned one by one. A new DataFields object replaces
        /// any earlier one, so bindings from a previous LoadData no longer apply.
        /// </summary>
        public void LoadData()
        {
            DataFields = new EditBillFields(this, CurrentBill);

            textBoxIDPub.DataContext = DataFields;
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

            comboBoxBillService.DataContext = DataFields;
            List<Service> serviceList = ServiceModel.GetAllByContragentID(CurrentBill.Request.ClientID, false);
            comboBoxBillService.ItemsSource = serviceList;
            // If the stored service is absent from the client's list, or matches more than once,
            // Single throws. The catch then leaves the service unselected and no extra services
            // loaded.
            if (CurrentBill.ServiceID != null)
            {
                try
                {
                    comboBoxBillService.SelectedItem = serviceList.Single(p => p.ID == CurrentBill.ServiceID.Value);
                    var exServiceBindingList = ExServiceBindingModel.GetByServiceID(CurrentBill.ServiceID.Value, true);
                    // Setting SelectedItem above already refilled this list through
                    // SelectionChanged. Reassigning it here keeps the list in use as the same
                    // instance that Find searches below, so the added selections are items of the
                    // displayed list.
                    checkComboBoxBillExServices.ItemsSource = exServiceBindingList;
                    foreach (var BillExService in BillExServiceModel.GetByBillID(CurrentBill.ID))
                    {
                        try
                        {
                            // Find returns null when no binding has the stored articul; any
                            // failure adding one selection is ignored and the loop moves on.
                            checkComboBoxBillExServices.SelectedItems.Add(exServiceBindingList.Find(p => p.ExServiceArticul == BillExService.ExServiceArticul));
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {

                }
            }

            comboBoxBillPayType.DataContext = DataFields;
            List<PayType> payTypeList = DaltaNia.Manager.PayTypeManager.GetAll(false);
            // A placeholder with ID -1 is placed first. It is selected when the bill has no pay
            // type or its ID matches no single entry.
            PayType payType0 = new DaltaNia.Data.PayType(-1, "Выберите способ оплаты", "", false, null);
            payTypeList.Insert(0, payType0);
            comboBoxBillPayType.ItemsSource = payTypeList;
            if (CurrentBill.PayTypeID != null)
            {
                try
                {
                    comboBoxBillPayType.SelectedItem = payTypeList.Single(p => p.ID == CurrentBill.PayTypeID.Value);
                }
                catch
                {
                    comboBoxBillPayType.SelectedItem = payType0;
                }
            }
            else
            {
                comboBoxBillPayType.SelectedItem = payType0;
            }

            comboBoxBillCargoType.DataContext = DataFields;
            List<CargoType> cargoTypeList = DaltaNia.Manager.CargoTypeManager.GetAll(false);
            // Same placeholder scheme as pay types: ID -1 at index 0, chosen when the stored cargo
            // type is missing or not matched exactly once.
            CargoType cargoType0 = new DaltaNia.Data.CargoType(-1, "Выберите вид груза", false, 0, null, true);
            cargoTypeList.Insert(0, cargoType0);
            comboBoxBillCargoType.ItemsSource = cargoTypeList;
            if (CurrentBill.CargoTypeID != null)
            {
                try
                {
                    comboBoxBillCargoType.SelectedItem = cargoTypeList.Single(p => p.ID == CurrentBill.CargoTypeID.Value);
                }
                catch
                {
                    comboBoxBillCargoType.SelectedItem = cargoType0;
                }
            }
            else
            {
                comboBoxBillCargoType.SelectedItem = cargoType0;
            }

            #region ProjectItems
            comboBoxBillProject.DataContext = DataFields;
            List<ContragentProjects> projects = new List<DaltaNia.Data.ContragentProjects>();
            // With no client ID, or a client with no projects, the list holds only one placeholder
            // entry with ID 0. That guarantees projects[0] exists for the fallback below.
            int? contrAgentID = CurrentBill.Request.ClientID;
            if (contrAgentID != null)
            {
                List<ContragentProjects> zeroProjects = ContragentModel.ContragentProjectGetByContragentID(contrAgentID.Value);
                if (zeroProjects.Count > 0)
                {
                    foreach (var zeroProject in zeroProjects)
                    {
                        projects.Add(zeroProject);
                    }
                }
                else
                {
                    projects.Add(new ContragentProjects(0, 0, "Проекты отсутствуют"));
                }
            }
            else
            {
                projects.Add(new ContragentProjects(0, 0, "Проекты отсутствуют"));
            }
            comboBoxBillProject.ItemsSource = projects;
            try
            {
                // Projects are matched by name, not ID. A name matching none or several entries
                // falls back to the first item in the list.
                comboBoxBillProject.SelectedItem = projects.Single(p => p.Name == CurrentBill.ProjectName);
            }
            catch
            {
                comboBoxBillProject.SelectedItem = projects[0];
            }
            #endregion
        }

        /// <summary>
        /// Runs the tariff computation only to display its report; the returned price and out
        /// values are discarded. Unlike the save path, it passes the entered weight directly rather
        /// than a tariff weight derived from the dimensions.
        /// </summary>
        private void ButtonDoComputeTariff_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();
            if (!DataFields.IsError)
            {
                double tarif = 0;
                int opZoneID;
                StringBuilder sb = new StringBuilder();
                int DistanceBetweenPlaces;
                var d = new Dictionary<ExServiceArticul, double>();
                double ATariff = ServiceTarifModel.ComputeTarif(DataFields.Request.ClientID, DataFields.Request.PlaceFromID, DataFields.Request.PlaceFromScope, DataFields.BillPlaceToID, DataFields.BillPlaceToScope, DataFields.Service.ID, DataFields.CargoType.ID, DataFields.BillWeight_Value, out tarif, out opZoneID, out DistanceBetweenPlaces, DataFields.BillDeclaredValue_Value, DataFields.BillWidth_Value, DataFields.BillHeight_Value, DataFields.BillLength_Value, sb, DataFields.BillExServices, DataFields.BillNumberOfSeats_Value, DataFields.BillCODSumm_Value, DataFields.PayType.ID, out d);
                // The report text is wrapped in minimal HTML with a UTF-8 meta tag so its
                // non-ASCII text renders in the browser control.
                webBrowserTariffReport.NavigateToString("<head><meta http-equiv='Content-Type' content='text/html;charset=UTF-8'></head><body><small>" + sb.ToString() + "</small></body>");
            }
        }

        /// <summary>
        /// Validates, recomputes the price from the current inputs, updates the bill row, then
        /// replaces its extra services. Subscribers are notified only after all of these steps
        /// complete.
        /// </summary>
        private void ButtonDoEditBill_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();
            if (!DataFields.IsError)
            {
                Request request = CurrentBill.Request;
                StringBuilder displayComputeInfo = new StringBuilder();
                double lTariff;
                int lOpZoneID;
                int lDiastanceBetweenPlaces;
                double lResultPrice;
                var exServices = DataFields.BillExServices;
                // Volume weight comes from width, height and length. Tariff weight combines it
                // with the entered weight, and that result, not the raw weight, is what gets
                // priced.
                double volumeWeight = BillModel.GetVolumeWeight(DataFields.BillWidth_Value, DataFields.BillHeight_Value, DataFields.BillLength_Value);
                double tariffWeight = BillModel.GetTariffWeight(DataFields.BillWeight_Value, volumeWeight);
                Dictionary<ExServiceArticul, double> SpecServicesPrices = new Dictionary<ExServiceArticul, double>();
                // Besides the total price, this call fills SpecServicesPrices with a price per
                // extra-service articul, which is used when the services are re-added.
                lResultPrice = ServiceTarifModel.ComputeTarif(
                    request.ClientID, request.PlaceFromID, request.PlaceFromScope,
                    DataFields.BillPlaceToID, DataFields.BillPlaceToScope,
                    DataFields.Service.ID, DataFields.CargoType.ID, tariffWeight,
                    out lTariff, out lOpZoneID, out lDiastanceBetweenPlaces,
                    DataFields.BillDeclaredValue_Value, DataFields.BillWidth_Value, DataFields.BillHeight_Value, DataFields.BillLength_Value, displayComputeInfo,
                    exServices,
                    DataFields.BillNumberOfSeats_Value,
                    DataFields.BillCODSumm_Value,
                    DataFields.PayType.ID,
                    out SpecServicesPrices);
                // The status, trace and transit fields come from BillOriginal, so the update
                // rewrites them unchanged. The author is the current user, and the computation
                // report is stored as text.
                int billID = Convert.ToInt32(DataFields.BillOriginal.ID);
                // The bill's existing cache flag is carried through unchanged, and the two Guid
                // arguments are passed as null.
                bool oldIsCache = DataFields.BillIsCache;
                Guid? guid = null;
                BillModel.Upd(
                    billID,
                    DataFields.BillPlaceToID,
                    DataFields.BillPlaceToScope,
                    DataFields.BillAddress,
                    DataFields.BillLFP,
                    DataFields.BillPhone,
                    DataFields.BillEMail,
                    DataFields.BillDescription,
                    DataFields.BillNumberOfSeats_Value,
                    DataFields.BillWidth_Value,
                    DataFields.BillWeight_Value,
                    DataFields.BillHeight_Value,
                    DataFields.BillLength_Value,
                    lTariff,
                    lResultPrice,
                    lOpZoneID,
                    lDiastanceBetweenPlaces,
                    DataFields.CargoType.ID,
                    DataFields.PayType.ID,
                    DataFields.Service.ID,
                    DataFields.BillOriginal.StatusID,
                    CurrentUser.UserID,
                    false,
                    DataFields.BillOriginal.PrevStatusID,
                    DataFields.BillOriginal.TraceID,
                    DataFields.BillOriginal.TraceDate,
                    DataFields.BillOriginal.TraceAuthorID,
                    DataFields.BillOriginal.TraceDescription,
                    DataFields.BillReceiver,
                    DataFields.BillDeclaredValue_Value,
                    DataFields.BillOriginal.SetStatusTime,
                    oldIsCache,
                    DataFields.BillCODSumm_Value,
                    DataFields.IDPub,
                    displayComputeInfo.ToString(),
                    DataFields.ContragentProjectName,
                    DataFields.BillOriginal.IsTransit,
                    guid, guid,
                    DataFields.BillSpecialInstructions);

                // The bill's currently stored extra services are read before any deletion so the
                // delete loop knows what to remove.
                List<BillExService> BillExServicesList = BillExServiceModel.GetByBillID(billID);
                List<ExServiceArticul> exServicesStored = new List<ExServiceArticul>();
                List<ExServiceArticul> exServicesWritten = new List<ExServiceArticul>();
                foreach (var article in BillExServicesList)
                {
                    exServicesWritten.Add(article.ExServiceArticul);
                }
                foreach (var article in exServices)
                {
                    exServicesStored.Add(article);
                }
                // Every stored extra service is deleted, then every selected one is added, so
                // afterwards the stored set equals the current selection. For example, stored {A,
                // B} and selected {B, C} becomes delete A and B, then add B and C.
                foreach (var article in exServicesWritten)
                {
                    var artic = article;
                    var artBill = BillExServiceModel.GetByBilIDAndExServiceArticul(DataFields.BillOriginal.ID, artic);
                    BillExServiceModel.Del(DataFields.BillOriginal, artBill, CurrentUser.UserID);
                }
                foreach (var article in exServicesStored)
                {
                    var artic = article;
                    // Each selected articul must have an entry in SpecServicesPrices; otherwise
                    // the dictionary indexer throws after the bill has already been updated.
                    BillExServiceModel.Add(DataFields.BillOriginal, artic, CurrentUser.UserID, SpecServicesPrices[artic]);
                }

                if (OnBillEdit != null)
                {
                    OnBillEdit(this, new BillEditEventArgs(DataFields.IDPub));
                }
            }
        }

        /// <summary>
        /// A new service replaces the extra-service choices with those bound to it, so earlier
        /// selections are not carried over.
        /// </summary>
        private void comboBoxBillService_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Service service = e.AddedItems[0] as Service;
                checkComboBoxBillExServices.ItemsSource = ExServiceBindingModel.GetByServiceID(service.ID, true);
            }
        }

        /// <summary>
        /// Moves focus to the public ID box when the checkbox becomes checked, so the user can edit
        /// the identifier straight away.
        /// </summary>
        private void checkBoxNeedChangeIDPub_Checked(object sender, RoutedEventArgs e)
        {
            if (checkBoxNeedChangeIDPub.IsChecked != null && checkBoxNeedChangeIDPub.IsChecked == true)
            {
                textBoxIDPub.Focus();
            }
        }
    }
}
