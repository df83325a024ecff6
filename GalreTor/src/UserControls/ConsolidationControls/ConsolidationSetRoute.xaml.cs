/*
 * Lets the user pick a carrier route between two places for a consolidation, along with a shipper
 * and a carrier bill number. Init stores the places and fills the carrier combo with active
 * carriers serving that pair and the shipper combo with all shippers, each list headed by an ID 0
 * placeholder row, then loads the route grid. Route lists follow the combo's carrier once after
 * Init, and afterwards the carrier in contragentSelectCtrl, whose ValueSelected event reloads the
 * grid. ConsolidationSetRoutesFields backs the bill text box and reports IDataErrorInfo errors,
 * but only after ForceValidate switches validation on and walks the panels.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using GalreTor.UserControls.Custom;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GalreTor.UserControls.ConsolidationControls
{
    /// <summary>
    /// Interaction logic for ConsolidationSetRoute.xaml
    /// </summary>
    public partial class ConsolidationSetRoute : UserControl
    {
        /// <summary>
        /// Created in the constructor with a back reference to this control and used as the
        /// DataContext of the bill text box, so CarrierBillID returns whatever that binding last
        /// wrote.
        /// </summary>
        public ConsolidationSetRoutesFields DataFields;
        protected Place PlaceFrom;
        protected Place PlaceTo;
        /// <summary>
        /// Set to true at the end of Init and cleared by the first real carrier pick in the combo;
        /// while true, GetAvaliableRoutes takes its carrier from the combo.
        /// </summary>
        protected bool isFirstComboboxChange;

        public ConsolidationSetRoute()
        {

            InitializeComponent();
            // Subscribed once here, so every later selection in the selector rebuilds the route
            // grid.
            contragentSelectCtrl.ValueSelected += new EventHandler(contragentSelectCtrl_ValueSelected);
            DataFields = new ConsolidationSetRoutesFields(this);
            textBoxCarrierBillID.DataContext = DataFields;

            
        }

        protected void contragentSelectCtrl_ValueSelected(object sender, EventArgs e)
        {
            dataGridAvaliableRoutes.ItemsSource = GetAvaliableRoutes();
        }


        /// <summary>
        /// Must run before the lists mean anything: while either place is null the carrier combo
        /// holds only its placeholder and the route grid stays empty.
        /// </summary>
        public void Init(Place placeFrom, Place placeTo)
        {
            PlaceFrom = placeFrom;
            PlaceTo = placeTo;

            comboBoxAvaliableCarriers.ItemsSource = GetAvaliableCarriers();
            // Index 0 is the placeholder, whose ID 0 makes
            // comboBoxAvaliableCarriers_SelectionChanged do nothing.
            comboBoxAvaliableCarriers.SelectedIndex = 0;
            comboBoxAvaliableShippers.ItemsSource = GetAvaliableShippers();
            comboBoxAvaliableShippers.SelectedIndex = 0;

            contragentSelectCtrl.Init(ContragentSelectScope.Carrier, null);
            // Cleared so the first grid load uses the selector's carrier, or every carrier if it
            // has none, instead of the combo's placeholder.
            isFirstComboboxChange = false;

            dataGridAvaliableRoutes.ItemsSource = GetAvaliableRoutes();

            // Arms the one-time switch to the combo's carrier for the user's first pick.
            isFirstComboboxChange = true;
        }

        /// <summary>
        /// Lists the placeholder and then every shipper from ContragentModel, without filtering by
        /// place or by activity.
        /// </summary>
        public List<Contragent> GetAvaliableShippers()
        {
            var list = new List<Contragent>();
            list.Add(new Contragent(0, "Доступные грузоотправители", false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 
                                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 
                                    null, null, null, string.Empty, string.Empty, 0, string.Empty, false, false, false, null, string.Empty, null, null, null, 
                                    "Доступные грузоотправители", false, 0, 0, true));
            foreach (var item in ContragentModel.GetByContragentType(ContragentType.Shipper))
            {
                list.Add(item);
            }
            return list;
        }

        public List<Contragent> GetAvaliableCarriers()
        {
            var list = new List<Contragent>();
            // ID 0 marks "nothing chosen" for the selection handler, GetAvaliableRoutes and the
            // Shipper validation rule.
            list.Add(new Contragent(0, "Доступные перевозчики", false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 
                                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 
                                    null, null, null, string.Empty, string.Empty, 0, string.Empty, false, false, true, null, string.Empty, null, null, null, 
                                    "Доступные перевозчики", false, 0, 0, false));

            if (this.PlaceFrom!=null && this.PlaceTo != null)
            {
                var carrierRoutesList = CarrierRoutesManager.GetByPlaceFromAndPlaceTo(this.PlaceFrom.ID, this.PlaceFrom.Scope, this.PlaceTo.ID, this.PlaceTo.Scope);
                // Carrier IDs already added; a carrier with three routes between the two places is
                // listed once.
                var existIDs = new List<int>();
                Contragent carrier;
                foreach (var item in carrierRoutesList)
                {
                    if (!existIDs.Contains(item.ContragentID))
                    {
                        carrier = item.Contragent;
                        // Active means not deleted and either no end date or an end date after
                        // now; a carrier whose end date was yesterday is left out.
                        if (!carrier.IsDel && (!carrier.EndWorkDate.HasValue || (carrier.EndWorkDate.HasValue && carrier.EndWorkDate.Value > DateTime.Now)))
                        {
                            list.Add(carrier);
                            existIDs.Add(item.ContragentID);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// First selected grid row, or null when nothing is selected or the row is not a
        /// CarrierRoutes.
        /// </summary>
        public CarrierRoutes SelectedRoute
        {
            get
            {
                if (dataGridAvaliableRoutes.SelectedItems.Count > 0)
                {
                    var route = dataGridAvaliableRoutes.SelectedItems[0] as CarrierRoutes;
                    return route;
                }
                else
                    return null;
            }
        }

        public string CarrierBillID
        {
            get
            {
                return DataFields.CarrierBillID;
            }
        }

        /// <summary>
        /// Ignores null and the placeholder; each real pick re-inits the selector with that
        /// carrier, but only the first pick after Init reloads the grid here.
        /// </summary>
        private void comboBoxAvaliableCarriers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboBoxAvaliableCarriers.SelectedItem != null && (this.comboBoxAvaliableCarriers.SelectedItem as Contragent).ID != 0)
            {
                contragentSelectCtrl.Init(ContragentSelectScope.Carrier, comboBoxAvaliableCarriers.SelectedItem as Contragent);
                if (isFirstComboboxChange)
                {
                    dataGridAvaliableRoutes.ItemsSource = GetAvaliableRoutes();
                    isFirstComboboxChange = false;
                }
            }
        }

        /// <summary>
        /// Picks the carrier, fetches the routes between the two places for it (or for all
        /// carriers), then keeps only routes whose carrier is active.
        /// </summary>
        public List<CarrierRoutes> GetAvaliableRoutes()
        {
            if (this.PlaceFrom != null && this.PlaceTo != null)
            {
                List<CarrierRoutes> list = new List<CarrierRoutes>();
                var carrier = contragentSelectCtrl.SelectedObj;
                // Only true between Init and the first carrier-combo change: the route list then
                // follows the combo's pick rather than the selector's, and an ID of 0 (the
                // placeholder row) keeps the selector's carrier.
                if (isFirstComboboxChange)
                {
                    var comboCarrier = comboBoxAvaliableCarriers.SelectedItem as Contragent;
                    if (comboCarrier.ID != 0)
                        carrier = comboCarrier;
                }

                // With no carrier chosen, every route between the two places is fetched.
                if (carrier != null)
                {
                    list = CarrierRoutesManager.GetByPlaceFromAndPlaceToAndContragent(this.PlaceFrom.ID, this.PlaceFrom.Scope, this.PlaceTo.ID, this.PlaceTo.Scope, carrier.ID);
                }
                else
                {
                    list = CarrierRoutesManager.GetByPlaceFromAndPlaceTo(this.PlaceFrom.ID, this.PlaceFrom.Scope, this.PlaceTo.ID, this.PlaceTo.Scope);

                }

                // Caches carriers by ID so each one is loaded once; five routes from two carriers
                // cost two GetById calls.
                var carrierDict = new Dictionary<int, Contragent>();
                var result = new List<CarrierRoutes>();
                Contragent contr;
                foreach (var item in list)
                {
                    contr = null;
                    if (carrierDict.ContainsKey(item.ContragentID))
                    {
                        contr = carrierDict[item.ContragentID];
                    }
                    else
                    {
                        contr = ContragentModel.GetById(item.ContragentID, true);
                        carrierDict.Add(item.ContragentID, contr);
                    }
                    // Same activity test as GetAvaliableCarriers, so the grid shows no routes of
                    // deleted or ended carriers.
                    if (!contr.IsDel && (!contr.EndWorkDate.HasValue || (contr.EndWorkDate.HasValue && contr.EndWorkDate.Value > DateTime.Now)))
                    {
                        result.Add(item);
                    }

                }
                return result;
            }
            else
            {
                return new List<CarrierRoutes>();
            }
        }

        /// <summary>
        /// Turns validation on, then checks every control reachable through StackPanels in
        /// gridMain.
        /// </summary>
        public void ForceValidate()
        {
            // Must come before the walk: while the flag is false the indexer returns null, so
            // pushing the text bindings would report nothing.
            DataFields.UseImmidiateValidation = true;
            // Only StackPanels placed directly in gridMain are walked; controls sitting directly
            // in gridMain are skipped.
            foreach(var item in gridMain.Children)
            {
                if (item is StackPanel)
                {
                    ForceValidateElements(item as StackPanel);
                }
            }
        }

        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (var item in stackPanel.Children)
            {
                
                if (item is StackPanel)
                {
                    var panelEl = item as StackPanel;
                    // Nested panels are walked recursively, so controls at any depth of
                    // StackPanels are reached.
                    ForceValidateElements(panelEl);
                }

                if (item is ComboBox)
                {
                    try
                    {
                        ComboBox comboBox = item as ComboBox;
                        // Only the shipper combo is checked, found by its control name; ID 0 is
                        // its placeholder.
                        if(comboBox.Name == "comboBoxAvaliableShippers")
                        {
                            if((comboBox.SelectedValue as Contragent).ID == 0)
                            {
                                MessageBox.Show("Выберите грузоотправителя");
                            }
                        }

                        

                    }
                    catch { }
                }
                if (item is TextBox)
                {
                    try
                    {
                        var textBox = item as TextBox;
                        // Pushes the typed text into DataFields, which makes WPF re-query the
                        // indexer for that binding; a box without a Text binding throws here and
                        // is skipped.
                        textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception)
                    {
                        
                    }
                }

                if (item is DataGrid)
                {
                    try
                    {
                        
                        // The route message is shown once for each DataGrid found in the walk.
                        if (this.SelectedRoute == null)
                        {
                            MessageBox.Show("Выберите маршрут перевозки");
                        }
                    }
                    catch { }
                }
            }
        }
    }

    /// <summary>
    /// Holds only the bill number itself; carrier, shipper and route are read live from the form's
    /// controls each time.
    /// </summary>
    public class ConsolidationSetRoutesFields : IDataErrorInfo
    {
        public ConsolidationSetRoute Form;
        /// <summary>
        /// Off until ForceValidate sets it; nothing here clears it again.
        /// </summary>
        public bool UseImmidiateValidation;

        public ConsolidationSetRoutesFields(ConsolidationSetRoute form)
        {
            Form = form;
            CarrierBillID = string.Empty;
        }

        

        public DaltaNia.Data.Contragent Carrier
        {
            get
            {
                // Carrier comes from the selector control, not from the carrier combo.
                return Form.contragentSelectCtrl.SelectedObj;
            }
        }

        public DaltaNia.Data.Contragent Shipper
        {
            get
            {
                return Form.comboBoxAvaliableShippers.SelectedValue as DaltaNia.Data.Contragent;
            }
        }

        public string CarrierBillID
        {
            get;
            set;
        }

        public DaltaNia.Data.CarrierRoutes CarrierRoute
        {
            get
            {
                return Form.SelectedRoute;
            }
        }

        #region Implementation of IDataErrorInfo

        public string Error
        {
            get 
            {
                // No object-level error is reported; errors exist only per property.
                return null;
            }
        }

        /// <summary>
        /// Asks the indexer for each public instance property name; only Shipper and CarrierRoute
        /// yield messages, so this is true only after ForceValidate with the placeholder shipper or
        /// no selected route.
        /// </summary>
        public bool IsError
        {
            get 
            {
                var result = false;
                var props = this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                foreach (var item in props)
                {
                    if (this[item.Name] != null)
                    {
                        result = true;
                        break;
                    }
                }

                return result; 
            }
        }

        public string this[string columnName]
        {
            get
            {
                // Before ForceValidate every column reads as valid, so an untouched form shows no
                // errors.
                if (!UseImmidiateValidation)
                    return null;
                string result = null;
                // An exception raised by any check leaves result null, so that column reads as
                // valid.
                try
                {
                    switch (columnName)
                    {
                        case "Shipper":
                            if (this.Shipper.ID == 0)
                            {
                                result = "Необходимо выбрать грузоотправителя";
                            }
                            break;
                        case "CarrierRoute":
                            if (this.CarrierRoute == null)
                            {
                                result = "Необходимо выбрать перевозчика";
                            }
                            break;
                        // The bill number has no rule, so an empty value is accepted.
                        case "CarrierBillID":
                            break;
                    }
                }
                catch { }
                return result;
            }
        }
        #endregion
    }
}
