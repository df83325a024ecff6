/*
 * A window that gathers a new consolidation: an agent, the from and to places, size, weight, seal
 * number, description and a list of waybills, optionally with a carrier route. Text boxes bind to
 * DataFields, which also keeps the waybill list. Waybills are added one at a time by public number
 * and removed with Delete, the grid being rebound after each change. buttonDoAdd_Click pushes
 * every binding through validation, saves through ConsolidationModel.Add, optionally applies the
 * route with ConsolidationModel.SelectRoute, then sets ExecuteMessage and IsConsolidationCreated
 * and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DaltaNia.Data;
using DaltaNia.Model;
using GalreTor.UserControls.Custom;

namespace GalreTor.UserForms.ConsolidationForms
{
    /// <summary>
    /// Логика взаимодействия для AddConsolidation.xaml
    /// </summary>
    public partial class AddConsolidation : Window
    {
        /// <summary>
        /// Its UserID is passed as the acting user to both Add and SelectRoute.
        /// </summary>
        protected User CurrentUser;
        protected MainWindow ParentWindow;
        /// <summary>
        /// The one object the seven text boxes bind to; at save time it also supplies the places,
        /// agent, route and waybills.
        /// </summary>
        protected AddConsolidationFields DataFields;

        public EventHandler OnWriteToOperationsJournal;
        /// <summary>
        /// Holds "Консолидация № &lt;id&gt; создана" after a successful save; it stays null on
        /// cancel.
        /// </summary>
        public string ExecuteMessage;

        /// <summary>
        /// Set only after the consolidation is created, before Close, so the journal's Closed
        /// handler can tell a creation from a cancellation.
        /// </summary>
        public bool IsConsolidationCreated = false;

        public AddConsolidation(User currentUser, MainWindow parentWindow)
        {
            InitializeComponent();
            CurrentUser = currentUser;
            ParentWindow = parentWindow;

            // DataFields receives the window itself; every box shares this one instance, so all
            // their bindings write to it.
            DataFields = new AddConsolidationFields(this);
            textBoxNumberOfSeats.DataContext = DataFields;
            textBoxWeight.DataContext = DataFields;
            textBoxWidth.DataContext = DataFields;
            textBoxHeight.DataContext = DataFields;
            textBoxLength.DataContext = DataFields;
            textBoxSealNumber.DataContext = DataFields;
            textBoxDescription.DataContext = DataFields;

            // Only agents are offered for selection.
            contragentSelectCtrl.Init(ContragentSelectScope.Agent, null);
        }

        /// <summary>
        /// The carrier routes depend on both places, so the route control is filled when the box is
        /// ticked; without both places the box is unticked again.
        /// </summary>
        private void checkBoxNeedSetRoute_Checked(object sender, RoutedEventArgs e)
        {
            if (DataFields.From != null && DataFields.To != null)
            {
                consolidationSetRouteCtrl.Init(DataFields.From, DataFields.To);
            }
            else
            {
                MessageBox.Show("Выберите откуда и куда");
                // Setting false raises Unchecked, not Checked, so this does not loop; ticking
                // again reruns the check.
                checkBoxNeedSetRoute.IsChecked = false;
            }
        }

        private void buttonDoAddBillByIDPub_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed first, so a number of spaces only counts as empty.
            string billIDPub = textBoxAddBillByIDPub.Text.Trim();
            if (string.IsNullOrEmpty(billIDPub))
            {
                MessageBox.Show("Введите номер накладной");
                return;
            }
            Bill bObj = BillModel.GetByIDPub(billIDPub);
            if (bObj == null)
            {
                MessageBox.Show("Накладная с таким номером не найдена");
            }
            // As in EditConsolidation, only waybills received in store can be consolidated.
            else if (bObj.StatusID != StatusModel.GetByArticul("received", StatusScope.Bill).ID)
            {
                // Checks run in order: not found, wrong status, then already in the list, so each
                // case shows exactly one message.
                MessageBox.Show("Накладная со статусом " + bObj.StatusName + " не может быть добавлена в консолидацию");
            }
            else if (DataFields.AddedBills.Find(p => p.ID == bObj.ID) != null)
            {
                MessageBox.Show("Накладная с таким номером уже добавлена");
            }
            else
            {
                // On success the box is cleared for the next number; on any failure it keeps the
                // text for correction.
                DataFields.AddBill(bObj);
                RefreshGrid();
                textBoxAddBillByIDPub.Text = string.Empty;
            }
        }

        private void dataGridAddedBills_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The entry removed from DataFields is the one whose ID matches the selected row.
            if (e.Key == Key.Delete && dataGridAddedBills.SelectedItem != null)
            {
                DataFields.RemoveBill(DataFields.AddedBills.Find(p => p.ID == (dataGridAddedBills.SelectedItem as Bill).ID));
                RefreshGrid();
            }
        }

        /// <summary>
        /// A fresh list is bound each time, because a plain List raises no change notifications.
        /// </summary>
        protected void RefreshGrid()
        {
            dataGridAddedBills.ItemsSource = DataFields.AddedBills.ToArray();
        }

        /// <summary>
        /// Descends into nested StackPanels and pushes each TextBox's text to its source, so
        /// validation also runs for boxes the user never touched.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement element in stackPanel.Children)
            {
                if (element is StackPanel)
                {
                    ForceValidateElements(element as StackPanel);
                }
                if (element is TextBox)
                {
                    // A TextBox without a binding returns null here and is skipped.
                    try
                    {
                        (element as TextBox).GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void ForceValidate()
        {
            // Switched on before the pushes and left on, so later edits are validated as well.
            DataFields.UseImmidiateValidation = true;
            ForceValidateElements(stackPanelFields);
            contragentSelectCtrl.ForceValidate();
            placeSelectCtrlFrom.ForceValidate();
            placeSelectCtrlTo.ForceValidate();
            // The route control is checked only when ticked, matching the check in
            // buttonDoAdd_Click.
            if (checkBoxNeedSetRoute.IsChecked ?? false)
            {
                consolidationSetRouteCtrl.ForceValidate();
            }
        }

        private void buttonDoAdd_Click(object sender, RoutedEventArgs e)
        {
            // An empty list is refused before validation, so no field errors are raised for it.
            if (DataFields.AddedBills.Count == 0)
            {
                MessageBox.Show("Консолидация должна содержать хотя бы одну накладную");
                return;
            }
            ForceValidate();
            // Read once so validation and saving both see the same state of the check box.
            bool needSetRoute = checkBoxNeedSetRoute.IsChecked ?? false;
            // Any error keeps the window open with nothing saved.
            if (DataFields.IsError || (needSetRoute && consolidationSetRouteCtrl.DataFields.IsError))
            {
                return;
            }

            // Add returns the new consolidation's ID, used both for the route and for the message.
            int id = ConsolidationModel.Add(DataFields.SealNumber, DataFields.From.ID, DataFields.From.Scope, DataFields.To.ID, DataFields.To.Scope,
                DataFields.Weight_Value, DataFields.NumberOfSeats_Value, CurrentUser.UserID, DataFields.Description, DataFields.Agent.ID,
                null, null, null, null, null, DataFields.AddedBills, CurrentUser.UserID, DataFields.Width_Value, DataFields.Height_Value, DataFields.Length_Value);

            // The carrier is set the way ConsolidationSetRouteDialog sets it, on the stored consolidation.
            if (needSetRoute)
            {
                CarrierRoutes route = DataFields.CarrierRoute;
                int shipperId = (consolidationSetRouteCtrl.comboBoxAvaliableShippers.SelectedItem as Contragent).ID;
                // Runs only after Add, because SelectRoute works on the stored consolidation
                // loaded by that ID.
                ConsolidationModel.SelectRoute(ConsolidationModel.GetByID(id), route.ContragentID, route.RouteTypeID, route.DeliveryTimeMin, route.DeliveryTimeMax,
                    route.MinWeight, route.MinWeightPrice, route.Step, route.StepPrice, DataFields.CarrierBillID, CurrentUser.UserID, shipperId);
            }

            // The message and the flag are set before Close, so the Closed handler can read both.
            ExecuteMessage = "Консолидация № " + id + " создана";
            IsConsolidationCreated = true;
            Close();
        }
    }
}
